// Stand-in for Unity's engine API (UnityEngine): Rigidbody (mass 1, linear drag, no angular motion); Physics.Simulate
// integrates it each fixed step.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public float drag;
        public RigidbodyConstraints constraints;
        public Vector3 centerOfMass;
        [NonSerialized] internal Vector3 _velocity, _acceleration;
        [NonSerialized] bool _registered;

        public Vector3 velocity { get => _velocity; set => _velocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation => transform.rotation;

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        // Force and Acceleration act over the next step; Impulse and VelocityChange change the velocity at once
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) _acceleration += force;
            else _velocity += force;
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);

        // linear fall-off to zero at the radius (a radius of 0 means full force everywhere)
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            var d = position - explosionPosition;
            float m = d.magnitude;
            if (explosionRadius > 0 && m > explosionRadius) return;
            AddForce(d.normalized * explosionForce * (explosionRadius > 0 ? 1 - m / explosionRadius : 1));
        }

        internal Vector3 Freeze(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            return v;
        }

        internal void Integrate(float dt)
        {
            var a = _acceleration;
            _acceleration = Vector3.zero;
            if (isKinematic) return;
            // drag takes that share of the velocity per second, as Unity applies it each step
            _velocity = Freeze(_velocity + (useGravity ? a + Physics.Gravity : a) * dt) * Mathf.Clamp01(1 - drag * dt);
            if (_velocity.sqrMagnitude > 0) transform.position += _velocity * dt;
        }

        void OnEnable()
        {
            if (_registered) return;
            _registered = true;
            Physics.Bodies.Add(this);
        }

        void OnDisable()
        {
            if (!_registered) return;
            _registered = false;
            Physics.Bodies.Remove(this);
        }

        void OnDestroy() => OnDisable();
    }
}
