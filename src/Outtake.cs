/*
 * Animates the outtake arm from a second controller: face buttons pick a target pose, the bumper
 * forwards to AbsorptionSystem.handleclaw, and the right trigger flips thing. A pose sets target
 * Euler angles for mainArm, seArm and thing, plus a lift height sent to LiftController. Claw
 * targets are set separately by ToggleClaw and SetClawState, which AbsorptionSystem also calls.
 * Each frame UpdateOuttake moves each stored current angle toward its target at a fixed
 * degrees-per-second rate and writes it to the transform, so targets can change at any time and
 * the motion follows smoothly.
 */
using UnityEngine;

public class Outtake : MonoBehaviour
{
    public enum outtakeState
    {
        Down,
        Perete,
        Pit,
        Basket,
    }

    [Header("Main Arm Rotation")]
    public Transform mainArm;

    [Header("Sec Arm Rotation")]
    public Transform seArm;

    [Header("Claw Settings")]
    public Transform clawLeft;
    public Transform clawRight;

    [Header("Thing Settings")]
    public Transform thing;

    [Header("Lift Settings")]
    public LiftController liftController;

    [Header("Outtake Speed")]
    public float outtakeSpeed = 250f;

    // Unghiuri principale (mâna)
    public Vector3 mainArmRotationDown = new Vector3(-180f, 0f, 0f);
    /// <summary>
    /// Angles are raw Euler values moved axis by axis, so a move follows the numeric difference,
    /// e.g. z from 0 to 250 turns 250 degrees rather than the shorter 110 the other way.
    /// </summary>
    public Vector3 mainArmRotationPit = new Vector3(-180f, 0f, 140f);
    public Vector3 mainArmRotationBasket = new Vector3(-180f, 0f, 140f);
    public Vector3 mainArmRotationPerete = new Vector3(-180f, 0f, 250f);

    // Unghiuri secundaru (al doilea mâner)
    public Vector3 seArmRotationDown = new Vector3(0f, 0f, 0f);
    public Vector3 seArmRotationPit = new Vector3(0f, 0f, 10f);
    public Vector3 seArmRotationBasket = new Vector3(0f, 0f, 50f);
    public Vector3 seArmRotationPerete = new Vector3(0f, 0f, 20f);

    // Claw rotations
    public Vector3 clawOpenRotation = new Vector3(-45f, 0f, 0f);
    /// <summary>
    /// The left claw uses these values and the right claw uses their negation, e.g. open (-45,0,0)
    /// becomes (45,0,0), so the two jaws mirror each other.
    /// </summary>
    public Vector3 clawClosedRotation = new Vector3(-90f, 0f, 0f);
    public float clawSpeed = 250f;

    // Thing rotations
    public Vector3 thingStraightRotation = new Vector3(0f, 0f, 0f);
    public Vector3 thingTurnedRotation = new Vector3(0f, 180f, 0f);
    public float thingSpeed = 400f;

    // Variabile pentru liftu-ul irelevant pentru intake si peretele 
    public float liftPit = 0.14f;
    /// <summary>
    /// Lift heights passed to LiftController.MoveLiftSmooth for each state; Down uses 0.
    /// </summary>
    public float lifBasket = 0.1f;
    public float liftPerete = 0f;

    /// <summary>
    /// Mirrors currentState == Down but is refreshed only in UpdateOuttake, so handleclaw, called
    /// earlier in the same Update, sees the value from the previous frame.
    /// </summary>
    public bool isOuttakeDown;
    public outtakeState currentState;

    // creier
    [SerializeField]
    public bool isClawOpen = true;
    private bool isThingStraight = true;

    // Unghiuri actuale si tinta main
    private Vector3 mainArmCurrentRotation;
    private Vector3 mainArmTargetRotation;

    // Unghiuri actuale si tinta sec
    private Vector3 secArmCurrentRotation;
    private Vector3 secArmTargetRotation;

    // Unghiuri actuale si tinta Claw
    private Vector3 clawLeftCurrentRotation;
    private Vector3 clawLeftTargetRotation;
    private Vector3 clawRightCurrentRotation;
    private Vector3 clawRightTargetRotation;

    // Unghiuri actuale si tinta Thing
    private Vector3 thingCurrentRotation;
    private Vector3 thingTargetRotation;

    // trigger resetting atat de rau ca nu stiu ce sa zic
    private bool triggerPreviouslyPressed = false;


    public AbsorptionSystem absorptionSystem;

    /// <summary>
    /// Current and target values start equal at Down, claw open and thing straight, so nothing
    /// moves on the first frame. The claw pair is set only if both transforms exist, while
    /// UpdateOuttake handles each claw on its own.
    /// </summary>
    void Start()
    {
        if (mainArm != null)
        {
            mainArmCurrentRotation = mainArmRotationDown;
            mainArmTargetRotation = mainArmRotationDown;
            mainArm.localEulerAngles = mainArmCurrentRotation;
        }
        if (seArm != null)
        {
            secArmCurrentRotation = seArmRotationDown;
            secArmTargetRotation = seArmRotationDown;
            seArm.localEulerAngles = secArmCurrentRotation;
        }
        if (clawLeft != null && clawRight != null)
        {
            clawLeftCurrentRotation = clawOpenRotation;
            clawLeftTargetRotation = clawOpenRotation;
            clawLeft.localEulerAngles = clawLeftCurrentRotation;

            clawRightCurrentRotation = -clawOpenRotation;
            clawRightTargetRotation = -clawOpenRotation;
            clawRight.localEulerAngles = clawRightCurrentRotation;
        }
        if (thing != null)
        {
            thingCurrentRotation = thingStraightRotation;
            thingTargetRotation = thingStraightRotation;
            thing.localEulerAngles = thingCurrentRotation;
        }
    }

    void Update()
    {
        // At most one state button counts per frame, with Y checked before A and A before X.
        if (Input.GetButtonDown("YP2"))
        {
            ChangeState(outtakeState.Basket);
        }
        else if (Input.GetButtonDown("AP2"))
        {
            ChangeState(outtakeState.Perete);
        }
        else if (Input.GetButtonDown("XP2"))
        {
            ChangeState(outtakeState.Pit);
        }

        if (Input.GetButtonDown("RightBumperP2"))
        {
            absorptionSystem.handleclaw();
        }

        // The trigger counts as pressed past half travel in either direction, and only the press
        // edge toggles, so holding it flips thing once.
        bool triggerPressed = Mathf.Abs(Input.GetAxis("RightTriggerP2")) > 0.5f;
        if (triggerPressed && !triggerPreviouslyPressed)
        {
            ToggleThing();
        }
        triggerPreviouslyPressed = triggerPressed;

        UpdateOuttake();
    }

    /// <summary>
    /// Pressing the current state's button again returns to Down, e.g. a second Pit press while in
    /// Pit. Each case sets arm targets, thing direction and a lift height, and the arms then move
    /// over the following frames.
    /// </summary>
    public void ChangeState(outtakeState newState)
    {
        if (currentState == newState)
        {
            newState = outtakeState.Down;
        }
        currentState = newState;

        switch (newState)
        {
            case outtakeState.Perete:
                mainArmTargetRotation = mainArmRotationPerete;
                secArmTargetRotation = seArmRotationPerete;
                SetThingTurned();

                // Mișcăm lift-ul smooth
                liftController.MoveLiftSmooth(liftPerete);

                break;

            case outtakeState.Down:
                mainArmTargetRotation = mainArmRotationDown;
                secArmTargetRotation = seArmRotationDown;
                SetThingStraight();

                // Dacă avem o mostră atașată la punctul 2 (din claw), NU deschidem claw-ul.
                if (absorptionSystem != null && absorptionSystem.HasSampleAtPoint2())
                {
                    // no-op
                }
                else
                {
                    SetClawState(true);
                }

                // Readucem lift-ul la 0
                liftController.MoveLiftSmooth(0f);

                break;

            case outtakeState.Pit:
                mainArmTargetRotation = mainArmRotationPit;
                secArmTargetRotation = seArmRotationPit;
                SetThingTurned();

                // Mișcăm lift-ul smooth
                liftController.MoveLiftSmooth(liftPit);

                break;

            case outtakeState.Basket:
                mainArmTargetRotation = mainArmRotationBasket;
                secArmTargetRotation = seArmRotationBasket;
                SetThingTurned();

                // Mișcăm lift-ul smooth
                liftController.MoveLiftSmooth(lifBasket);

                break;

            default:
                break;
        }
    }

    private void SetThingStraight()
    {
        isThingStraight = true;
        thingTargetRotation = thingStraightRotation;
    }

    private void SetThingTurned()
    {
        isThingStraight = false;
        thingTargetRotation = thingTurnedRotation;
    }

    private void ToggleThing()
    {
        // thing cannot be flipped in Down, so it stays straight there.
        if (currentState == outtakeState.Down) return;

        if (isThingStraight)
        {
            SetThingTurned();
        }
        else
        {
            SetThingStraight();
        }
    }

    /// <summary>
    /// Flips the flag and sets the matching targets; SetClawState does the same for an explicit
    /// value, so calling it with the current value changes nothing.
    /// </summary>
    public void ToggleClaw()
    {
        isClawOpen = !isClawOpen;

        if (isClawOpen)
        {
            clawLeftTargetRotation = clawOpenRotation;
            clawRightTargetRotation = -clawOpenRotation;
        }
        else
        {
            clawLeftTargetRotation = clawClosedRotation;
            clawRightTargetRotation = -clawClosedRotation;
        }
    }

    public void SetClawState(bool open)
    {
        isClawOpen = open;
        if (isClawOpen)
        {
            clawLeftTargetRotation = clawOpenRotation;
            clawRightTargetRotation = -clawOpenRotation;
        }
        else
        {
            clawLeftTargetRotation = clawClosedRotation;
            clawRightTargetRotation = -clawClosedRotation;
        }
    }

    /// <summary>
    /// Stored current angles are what move, not the transforms' own, so any outside change to these
    /// local angles is overwritten on the next frame. At outtakeSpeed 250 and 0.02 s frames each
    /// axis moves 5 degrees, so main arm z from 0 to 250 takes 50 frames, about one second.
    /// </summary>
    private void UpdateOuttake()
    {
        if (currentState == outtakeState.Down)
        {
            isOuttakeDown = true;
        }
        else
        {
            isOuttakeDown = false;
        }

        if (mainArm != null)
        {
            mainArmCurrentRotation = IncrementalRotate(mainArmCurrentRotation, mainArmTargetRotation, outtakeSpeed * Time.deltaTime);
            mainArm.localEulerAngles = mainArmCurrentRotation;
        }

        if (seArm != null)
        {
            secArmCurrentRotation = IncrementalRotate(secArmCurrentRotation, secArmTargetRotation, outtakeSpeed * Time.deltaTime);
            seArm.localEulerAngles = secArmCurrentRotation;
        }

        if (clawLeft != null)
        {
            clawLeftCurrentRotation = IncrementalRotate(clawLeftCurrentRotation, clawLeftTargetRotation, clawSpeed * Time.deltaTime);
            clawLeft.localEulerAngles = clawLeftCurrentRotation;
        }

        if (clawRight != null)
        {
            clawRightCurrentRotation = IncrementalRotate(clawRightCurrentRotation, clawRightTargetRotation, clawSpeed * Time.deltaTime);
            clawRight.localEulerAngles = clawRightCurrentRotation;
        }

        if (thing != null)
        {
            thingCurrentRotation = IncrementalRotate(thingCurrentRotation, thingTargetRotation, thingSpeed * Time.deltaTime);
            thing.localEulerAngles = thingCurrentRotation;
        }
    }

    /// <summary>
    /// Each axis is capped at the same step on its own, so axes with smaller gaps finish first and
    /// the path is not a straight interpolation; values do not wrap at 360.
    /// </summary>
    private Vector3 IncrementalRotate(Vector3 current, Vector3 target, float maxDegreesDelta)
    {
        current.x = Mathf.MoveTowards(current.x, target.x, maxDegreesDelta);
        current.y = Mathf.MoveTowards(current.y, target.y, maxDegreesDelta);
        current.z = Mathf.MoveTowards(current.z, target.z, maxDegreesDelta);
        return current;
    }
}
