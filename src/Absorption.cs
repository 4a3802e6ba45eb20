/*
 * Drives the robot's intake from button input. Each frame Update reads the Extendo, Cuva and
 * bumper buttons, flips target states, and eases the slide and ramp toward those targets with
 * MoveTowards and RotateTowards, while FixedUpdate spins the two shurikens. The bumper handlers
 * also write the absorbing and ejecting flags on the shared AbsorptionSystem. Retracting forces
 * the ramp back up and, when AbsorptionSystem reports no sample at point 2, calls the Outtake to
 * set its claw state.
 */
using UnityEngine;

public class Absorption : MonoBehaviour
{
    [Header("Abs reference")]
    public Transform abs;
    public bool isExtended;

    [Tooltip("Retracted poz")]
    public Vector3 localRetractedPosition = new Vector3(0, 0, 0);
    [Tooltip("Extended poz")]
    public Vector3 localExtendedPosition = new Vector3(-0.251f, 0, 0);
    [Tooltip("Extendo speed")]
    public float movementSpeed = 1f;

    /// <summary>
    /// Start sets this to the retracted pose, and ToggleExtendo flips it between the two poses.
    /// </summary>
    private Vector3 targetLocalPosition;

    [Header("Ramp Rotation")]
    public Transform ramp;

    public Vector3 rotationUp = new Vector3(90, 90, 0);
    public Vector3 rotationDown = new Vector3(60, 90, 0);

    [Header("Ramp speed")]
    public float rotationSpeed = 100f;

    /// <summary>
    /// Start snaps the ramp to rotationUp, so this initial value matches the real rotation.
    /// </summary>
    private bool isRampUp = true;
    private Quaternion targetRampRotation;

    [Header("Shuriken Rotation")]
    public Transform shuriken1;
    public Transform shuriken2;
    public float shurikenRotationSpeed = 800f;

    /// <summary>
    /// These handlers never leave both directions set, because each toggle clears the other when
    /// turning itself on.
    /// </summary>
    private bool isRotatingForward;
    private bool isRotatingBackward;

    public AbsorptionSystem sample;
    public Outtake outtake;

    void Start()
    {
        targetLocalPosition = localRetractedPosition;
        abs.localPosition = localRetractedPosition;

        if (ramp != null)
        {
            targetRampRotation = Quaternion.Euler(rotationUp);
            ramp.localRotation = targetRampRotation;
        }
    }
    public bool IsExtended()
    {
        return isExtended;
    }
    void Update()
    {
        if (Input.GetButtonDown("Extendo"))
        {
            ToggleExtendo();
        }
        if (abs != null)
        {
            // MoveTowards covers at most movementSpeed units per second and never overshoots, so
            // with the defaults the 0.251 travel takes about a quarter of a second.
            abs.localPosition = Vector3.MoveTowards(abs.localPosition, targetLocalPosition, movementSpeed * Time.deltaTime);
        }

        if (Input.GetButtonDown("Cuva"))
        {
            ToggleRamp();
        }
        if (ramp != null)
        {
            ramp.localRotation = Quaternion.RotateTowards(ramp.localRotation, targetRampRotation, rotationSpeed * Time.deltaTime);
        }

        if (Input.GetButtonDown("RightBumper"))
        {
            ToggleShurikenRotationBackward();
            // Spin direction and the absorbing flag flip together. Turning absorbing on also
            // clears ejecting, so a bumper press never leaves both set.
            sample.isAbsorbingPoint1 = !sample.isAbsorbingPoint1;

            if (sample.isAbsorbingPoint1)
            {
                sample.isEjectingPoint1 = false;
            }
        }

        if (Input.GetButtonDown("LeftBumper"))
        {
            ToggleShurikenRotationForward();
            sample.isEjectingPoint1 = !sample.isEjectingPoint1;

            if (sample.isEjectingPoint1)
            {
                sample.isAbsorbingPoint1 = false;
            }
        }
    }

    void FixedUpdate()
    {
        if (isRotatingForward)
        {
            // Time.deltaTime inside FixedUpdate equals the fixed timestep, so at 800 degrees per
            // second and a 0.02 s step each shuriken turns 16 degrees per physics step.
            RotateShurikens(shurikenRotationSpeed);
        }
        else if (isRotatingBackward)
        {
            RotateShurikens(-shurikenRotationSpeed);
        }
    }

    private void ToggleExtendo()
    {
        isExtended = !isExtended;
        targetLocalPosition = isExtended ? localExtendedPosition : localRetractedPosition;

        // Retracting always raises the ramp, so whenever the intake is retracted the ramp is up.
        if (!isExtended && !isRampUp)
        {
            isRampUp = true;
            targetRampRotation = Quaternion.Euler(rotationUp);
        }
        if (!isExtended && !sample.HasSampleAtPoint2())
        {
            outtake.SetClawState(true);
        }
    }

    private void ToggleRamp()
    {
        // Because a retracted intake always has its ramp up, Cuva presses do nothing until the
        // intake extends.
        if (!isExtended && isRampUp)
        {
            return;
        }

        isRampUp = !isRampUp;
        targetRampRotation = isRampUp ? Quaternion.Euler(rotationUp) : Quaternion.Euler(rotationDown);
    }

    private void ToggleShurikenRotationForward()
    {
        if (isRotatingForward)
        {
            isRotatingForward = false;
        }
        else
        {
            isRotatingForward = true;
            isRotatingBackward = false;
        }
    }

    private void ToggleShurikenRotationBackward()
    {
        if (isRotatingBackward)
        {
            isRotatingBackward = false;    
        }
        else
        {
            isRotatingBackward = true;
            isRotatingForward = false;
        }
       
    }

    private void RotateShurikens(float speed)
    {
        if (shuriken1 != null)
        {
            shuriken1.Rotate(Vector3.forward, speed * Time.deltaTime, Space.Self);
        }
        if (shuriken2 != null)
        {
            shuriken2.Rotate(Vector3.forward, speed * Time.deltaTime, Space.Self);
        }
    }

}
