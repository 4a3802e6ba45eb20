/*
 * Turns this camera to face part of the spawned robot, choosing the target each frame from the
 * outtake and intake states. The robot is looked up by name until found. Destroyed Unity objects
 * compare equal to null, so the lookup runs again after the robot is replaced.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private string robotName = "Robot(Clone)";

    public float rotationSpeed = 5f;
    private Transform defaultTarget;
    private Outtake outtakeScript;
    private Absorption absorptionScript;

    private Transform target;
    private bool isFollowingTarget;

    void Start()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
        if (defaultTarget == null || outtakeScript == null || absorptionScript == null)
        {
            FindRobotComponents();
        }

        if (outtakeScript != null && absorptionScript != null)
        {
            UpdateTarget();
            FollowTarget();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    void FindRobotComponents()
    {
        GameObject robot = GameObject.Find(robotName);
        if (robot != null)
        {
            if (defaultTarget == null)
            {
                defaultTarget = robot.transform;
            }
            if (outtakeScript == null)
            {
                outtakeScript = robot.GetComponentInChildren<Outtake>();
            }
            if (absorptionScript == null)
            {
                absorptionScript = robot.GetComponentInChildren<Absorption>();
            }
        }
    }

    void UpdateTarget()
    {
        // Priority order: with the outtake raised and the intake extended, the camera frames the
        // whole robot. Otherwise it frames the raised outtake's arm, then the extended intake
        // slide, then the robot body.
        if (outtakeScript.currentState != Outtake.outtakeState.Down && absorptionScript.IsExtended())
        {
            target = defaultTarget;
            isFollowingTarget = true;
            return;
        }

        if (outtakeScript.currentState != Outtake.outtakeState.Down)
        {
            target = outtakeScript.mainArm;
            isFollowingTarget = true;
        }
        else if (absorptionScript.IsExtended())
        {
            target = absorptionScript.abs;
            isFollowingTarget = true;
        }
        else
        {
            target = defaultTarget;
            isFollowingTarget = true; 
        }
    }

    void FollowTarget()
    {
        if (isFollowingTarget && target != null)
        {
            Quaternion targetRotation = Quaternion.LookRotation(target.position - transform.position);
            // Lerp by rotationSpeed * deltaTime closes a fixed fraction of the remaining angle
            // each frame, about 8% at 60 frames per second with the default 5, so the turn slows
            // as it nears the target.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }
    }
}
