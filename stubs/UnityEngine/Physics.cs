// Stand-in for the game engine, not the engine: box colliders, materials and rigidbodies that move by
// their forces and velocities. No gravity and no contacts between solid bodies.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Acceleration,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        ContinuousDynamic,
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
    }

    public enum PhysicsMaterialCombine
    {
        Average,
        Minimum,
    }

    public class PhysicsMaterial : Object
    {
        public float staticFriction, dynamicFriction, bounciness;
        public PhysicsMaterialCombine frictionCombine, bounceCombine;

        public PhysicsMaterial(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A box given in its object's local space.</summary>
    public class Collider : Component
    {
        /// <summary>
        /// Collider itself is a box here, with a center and a size, while in Unity those belong to
        /// BoxCollider and Collider is only the shared base.
        /// </summary>
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public bool isTrigger;
        public PhysicsMaterial material;

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center, half = size / 2;
            return transform.TransformPoint(center + new Vector3(Mathf.Clamp(local.x, -half.x, half.x),
                Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z)));
        }

        /// <summary>The world box that holds the turned and scaled local box.</summary>
        internal Bounds worldBounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min, half = size / 2;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 point = transform.TransformPoint(center + new Vector3((corner & 1) == 0 ? -half.x : half.x,
                        (corner & 2) == 0 ? -half.y : half.y, (corner & 4) == 0 ? -half.z : half.z));
                    min = Vector3.Min(min, point);
                    max = Vector3.Max(max, point);
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }

        /// <summary>The rigidbody on this object or the nearest parent, which the collider moves with.</summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        /// <summary>
        /// Never read: the stub has no contacts between bodies, so turning this off changes
        /// nothing, unlike Unity.
        /// </summary>
        public bool detectCollisions = true;
        /// <summary>
        /// Never read: Step adds no gravity, so a body with this left true does not fall as it
        /// would in Unity.
        /// </summary>
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyInterpolation interpolation;
        /// <summary>
        /// Step never uses centerOfMass and turns every body about its transform's origin, where
        /// Unity turns it about its center of mass.
        /// </summary>
        public Vector3 centerOfMass;
        public Vector3 linearVelocity;
        /// <summary>Radians per second about each world axis.</summary>
        public Vector3 angularVelocity;
        internal Vector3 acceleration;

        public bool freezeRotation
        {
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode) => acceleration += force;

        /// <summary>One physics step: forces, then constraints, then the move and the turn.</summary>
        internal void Step(float deltaTime)
        {
            Vector3 pushed = acceleration;
            acceleration = Vector3.zero;
            if (isKinematic) return;
            linearVelocity += pushed * deltaTime;
            int frozen = (int)constraints;
            if ((frozen & 2) != 0) linearVelocity.x = 0;
            if ((frozen & 4) != 0) linearVelocity.y = 0;
            if ((frozen & 8) != 0) linearVelocity.z = 0;
            if ((frozen & 16) != 0) angularVelocity.x = 0;
            if ((frozen & 32) != 0) angularVelocity.y = 0;
            if ((frozen & 64) != 0) angularVelocity.z = 0;
            transform.position += linearVelocity * deltaTime;
            float degrees = angularVelocity.magnitude * deltaTime * Mathf.Rad2Deg;
            if (degrees > 0) transform.rotation = Quaternion.AngleAxis(degrees, angularVelocity) * transform.rotation;
        }
    }
}
