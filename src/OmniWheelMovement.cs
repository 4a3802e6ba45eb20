/*
 * Drives the robot body as an omni-wheel base. Update merges stick, d-pad, keyboard and trigger
 * input into a direction and a turn rate, converting the direction into world space relative to
 * either the field or the robot. FixedUpdate turns these shared values into Rigidbody forces and a
 * yaw angular velocity, using the latest frame's input. Start limits the body to yaw and
 * horizontal motion and gives every child collider a high-friction material.
 */
using UnityEngine;

public class OmniWheelMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    public float maxSpeed = 9f;
    public float acceleration = 3f;    // Acceleration rate
    public float deceleration = 20f;
    public float brakeForce = 10f;
    public float passiveFriction = 0.5f; // Passive friction coefficient

    [Header("Rotation Settings")]
    public float maxRotationSpeed = 10f;
    public float rotationAcceleration = 12f;   // Acceleration for rotation
    public float rotationDeceleration = 20f;   // Deceleration for rotation

    [Header("Field-Centric Settings")]
    public bool useFieldCentric = true;
    public Transform terrainReference;

    [Header("D-Pad Settings")]
    public float dpadSpeedMultiplier = 0.25f;

    [Header("Keyboard Settings")]
    public float keyboardSpeedMultiplier = 1f;

    private Rigidbody rb;
    private Vector3 movementInput;
    private float rotationInput;
    private float currentAngularVelocity;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        
        // Rigidbody-only physics settings
        rb.freezeRotation = true;
        // Only yaw and horizontal movement stay free, and Y position is held, so the robot keeps
        // its spawn height.
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.centerOfMass = Vector3.zero;

        // Set up terrain reference
        if (terrainReference == null)
        {
            // If no reference is assigned and no object named "Field" exists, Update falls back to
            // robot-relative driving.
            GameObject field = GameObject.Find("Field");
            if (field != null)
            {
                terrainReference = field.transform;
            }
        }

        ApplyDefaultFrictionMaterial();
    }

    private void ApplyDefaultFrictionMaterial()
    {
        PhysicsMaterial highFrictionMaterial = new PhysicsMaterial("HighFriction")
        {
            dynamicFriction = 1.0f,
            staticFriction = 1.0f,
            bounciness = 0.0f
        };

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            col.material = highFrictionMaterial;
        }
    }

    void Update()
    {
        // Controller input
        float verticalInput = Input.GetAxis("vertical");
        float horizontalInput = Input.GetAxis("horizontal");
        // Rotation sums stick, keyboard and both triggers without clamping. Full stick, E and a
        // full left trigger give 3, a target turn rate of three times maxRotationSpeed.
        rotationInput = -Input.GetAxis("rotation");

        // D-pad
        float dpadVertical = -Input.GetAxis("verticalDpad");
        float dpadHorizontal = Input.GetAxis("horizontalDpad");

        // Keyboard
        float keyboardVertical = Input.GetKey(KeyCode.W) ? 1 : (Input.GetKey(KeyCode.S) ? -1 : 0);
        float keyboardHorizontal = Input.GetKey(KeyCode.D) ? 1 : (Input.GetKey(KeyCode.A) ? -1 : 0);
        float keyboardRotation = 0;

        if (Input.GetKey(KeyCode.Q))
        {
            keyboardRotation = -1f;
        }
        else if (Input.GetKey(KeyCode.E))
        {
            keyboardRotation = 1f;
        }

        rotationInput += keyboardRotation;

        float triggerLeft = Input.GetAxis("LeftTrigger");
        float triggerRight = Input.GetAxis("RightTrigger");
        rotationInput += triggerLeft - triggerRight;

        // Combine movement input
        movementInput = new Vector3(horizontalInput, 0, verticalInput);

        // Handle d-pad and keyboard movement
        if (Mathf.Abs(dpadHorizontal) > 0 || Mathf.Abs(dpadVertical) > 0)
        {
            Vector3 dpadMovement = new Vector3(dpadHorizontal, 0, dpadVertical) * dpadSpeedMultiplier;
            movementInput += dpadMovement;
        }
        if (Mathf.Abs(keyboardVertical) > 0 || Mathf.Abs(keyboardHorizontal) > 0)
        {
            Vector3 keyboardMovement = new Vector3(keyboardHorizontal, 0, keyboardVertical) * keyboardSpeedMultiplier;
            movementInput += keyboardMovement;
        }

        // Translation is capped at length 1. A diagonal (1, 0, 1) becomes about (0.71, 0, 0.71),
        // so speed never exceeds maxSpeed, while smaller inputs keep a proportional speed.
        if (movementInput.magnitude > 1)
        {
            movementInput.Normalize();
        }

        // Handle field-centric 
        if (useFieldCentric && terrainReference != null)
        {
            movementInput = terrainReference.TransformDirection(movementInput);
            // The field frame is remapped by swapping axes, which turns the direction 90 degrees
            // about Y and keeps its length, so stick and d-pad magnitude set the speed.
            movementInput = new Vector3(movementInput.z, 0, -movementInput.x);
        }
        else
        {
            movementInput = transform.TransformDirection(movementInput);
            // Y is dropped after TransformDirection so a tilted body cannot push the base
            // vertically.
            movementInput = new Vector3(movementInput.x, 0, movementInput.z);
        }
    }

    void FixedUpdate()
    {
        // Translation:
        Vector3 targetVelocity = movementInput * maxSpeed;
        Vector3 velocityError = targetVelocity - rb.linearVelocity;

        if (movementInput.magnitude > 0.01f)
        {
            // Accelerate
            Vector3 acceleratedVelocity = velocityError.normalized * acceleration;
            // The push toward the target velocity always has magnitude acceleration, whatever the
            // size of the error.
            rb.AddForce(acceleratedVelocity, ForceMode.Acceleration);
        }
        else
        {
            // Active braking
            Vector3 brakingVelocity = -rb.linearVelocity.normalized * Mathf.Min(brakeForce, rb.linearVelocity.magnitude / Time.fixedDeltaTime);
            // Braking is capped at speed / fixedDeltaTime, the deceleration that stops the body in
            // one step. At 0.1 units per second and a 0.02 s step that cap is 5, below brakeForce
            // 10, so the last step does not reverse direction.
            rb.AddForce(brakingVelocity, ForceMode.Acceleration);

            // Final full stop
            if (rb.linearVelocity.magnitude < 0.05f)
            {
                rb.linearVelocity = Vector3.zero;
            }
        }

        // Rotation
        float targetAngularVelocity = rotationInput * maxRotationSpeed;

        if (Mathf.Abs(rotationInput) > 0.0f)
        {
            // The turn rate ramps toward its target at rotationAcceleration per second, so
            // reaching 10 from rest with the default 12 takes about 0.83 s. With no input it falls
            // back to zero at rotationDeceleration instead.
            currentAngularVelocity = Mathf.MoveTowards(currentAngularVelocity, targetAngularVelocity,
                Time.fixedDeltaTime * rotationAcceleration);
        }
        else
        {
            currentAngularVelocity = Mathf.MoveTowards(currentAngularVelocity, 0f,
                Time.fixedDeltaTime * rotationDeceleration);
        }

        rb.angularVelocity = new Vector3(0, currentAngularVelocity, 0);

        // Zeroing X and Z tilt every step keeps the body upright even if contacts have rotated it.
        Vector3 currentEuler = rb.rotation.eulerAngles;
        currentEuler.x = 0;
        currentEuler.z = 0;
        rb.rotation = Quaternion.Euler(currentEuler);
    }
}
