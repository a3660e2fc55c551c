// Stand-in for UnityEngine's Rigidbody: velocity, forces and moves that Physics.Simulate integrates each fixed
// step (gravity, constraints); no collision response.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;

        private RigidbodyConstraints m_Constraints;
        public RigidbodyConstraints constraints
        {
            get => m_Constraints;
            set
            {
                m_Constraints = value;
                m_Velocity = Constrain(m_Velocity, 2);
                m_AngularVelocity = Constrain(m_AngularVelocity, 16);
            }
        }

        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;
        [NonSerialized] private Vector3 m_Acceleration;        // from Force/Acceleration, used up by the next step
        [NonSerialized] private Vector3 m_AngularAcceleration;
        [NonSerialized] private bool m_HasTargetPosition;
        [NonSerialized] private Vector3 m_TargetPosition;
        [NonSerialized] private bool m_HasTargetRotation;
        [NonSerialized] private Quaternion m_TargetRotation;

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = Constrain(value, 2);
        }

        // Radians per second, around world axes.
        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = Constrain(value, 16);
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Acceleration += force / mass; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: velocity = m_Velocity + force / mass; break;
                case ForceMode.VelocityChange: velocity = m_Velocity + force; break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.rotation * force, mode);
        }

        // The stand-in's bodies have a unit inertia per unit of mass.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_AngularAcceleration += torque / mass; break;
                case ForceMode.Acceleration: m_AngularAcceleration += torque; break;
                case ForceMode.Impulse: angularVelocity = m_AngularVelocity + torque / mass; break;
                case ForceMode.VelocityChange: angularVelocity = m_AngularVelocity + torque; break;
            }
        }

        // Applied at the next physics step.
        public void MovePosition(Vector3 position)
        {
            m_HasTargetPosition = true;
            m_TargetPosition = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            m_HasTargetRotation = true;
            m_TargetRotation = rot;
        }

        // One physics step of this body.
        internal void Step(float dt)
        {
            if (m_HasTargetPosition)
            {
                transform.position = m_TargetPosition;
                m_HasTargetPosition = false;
            }
            if (m_HasTargetRotation)
            {
                transform.rotation = m_TargetRotation;
                m_HasTargetRotation = false;
            }
            if (isKinematic)
            {
                m_Acceleration = m_AngularAcceleration = Vector3.zero;
                return;
            }
            var acc = m_Acceleration + (useGravity ? Physics.gravity : Vector3.zero);
            velocity = m_Velocity + acc * dt;
            angularVelocity = m_AngularVelocity + m_AngularAcceleration * dt;
            m_Acceleration = m_AngularAcceleration = Vector3.zero;

            if (m_Velocity.sqrMagnitude > 0f)
                transform.position = transform.position + m_Velocity * dt;
            float w = m_AngularVelocity.magnitude;
            if (w > 0f)
                transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;
        }

        // Zeroes the components frozen by the constraints (firstFlag: X flag of the position or rotation group).
        private Vector3 Constrain(Vector3 v, int firstFlag)
        {
            int c = (int)m_Constraints;
            if ((c & firstFlag) != 0) v.x = 0f;
            if ((c & (firstFlag << 1)) != 0) v.y = 0f;
            if ((c & (firstFlag << 2)) != 0) v.z = 0f;
            return v;
        }
    }
}
