// Stand-in for Unity's Rigidbody and ForceMode: plain velocity integration with gravity, drag and forces, stepped by Physics.Simulate.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [NonSerialized] Vector3 m_Velocity, m_AngularVelocity, m_Force, m_Torque;

        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public float drag { get => m_Drag; set => m_Drag = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * m_Mass; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }

        // The torque about the body's position turns it too (unit inertia per mass).
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 torque = Vector3.Cross(position - transform.position, force);
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_Torque += torque * m_Mass; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m_Mass; break;
                case ForceMode.VelocityChange: m_AngularVelocity += torque; break;
            }
        }

        // One integration step: gravity and accumulated forces, drag, move, then a simple landing on the collider found
        // straight below each of the body's own colliders.
        internal void Step(float dt, Collider[] all)
        {
            if (m_IsKinematic) { m_Force = m_Torque = Vector3.zero; return; }
            if (m_UseGravity) m_Velocity += Physics.gravity * dt;
            m_Velocity += m_Force / m_Mass * dt;
            m_AngularVelocity += m_Torque / m_Mass * dt;
            m_Force = m_Torque = Vector3.zero;
            if (m_Drag > 0f) m_Velocity *= Mathf.Clamp01(1f - m_Drag * dt);

            Vector3 move = m_Velocity * dt;
            // Unlike Unity, which resolves contacts in every direction with friction and bounce,
            // this only stops downward motion: each of the body's own colliders casts down from
            // its bounds centre, the move is lifted by the largest overlap found, and vertical
            // velocity is zeroed.
            if (move.y < 0f)
            {
                float fall = -move.y, lift = 0f;
                bool landed = false;
                foreach (var own in GetComponentsInChildren<Collider>())
                {
                    if (!own.IsLive || own.isTrigger || own.attachedRigidbody != this) continue;
                    Bounds b = own.WorldBounds();
                    float half = b.extents.y;
                    foreach (var other in all)
                    {
                        if (other.isTrigger || !other.IsLive || other.attachedRigidbody == this) continue;
                        if (!other.Cast(b.center, Vector3.down, 0f, half + fall, out RaycastHit h, out bool inside) || inside) continue;
                        landed = true;
                        lift = Mathf.Max(lift, half + fall - h.distance);
                    }
                }
                if (landed) { move.y += lift; m_Velocity.y = 0f; }
            }
            transform.position += move;
            float w = m_AngularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;
        }
    }
}
