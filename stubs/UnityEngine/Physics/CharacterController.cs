// Stand-in for Unity's CharacterController, ControllerColliderHit and CollisionFlags: a Y capsule whose Move stops on floors and ceilings.
using System;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    public class ControllerColliderHit
    {
        internal CharacterController m_Controller;
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal, m_MoveDirection;
        internal float m_MoveLength;

        public CharacterController controller => m_Controller;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Vector3 moveDirection => m_MoveDirection;
        public float moveLength => m_MoveLength;
    }

    // Move applies the horizontal part freely (no side collisions), then sweeps the bottom (or top) hemisphere along the
    // vertical part against the other non-trigger colliders: it stops on the first surface, sets Below/Above and sends
    // OnControllerColliderHit to this GameObject.
    public class CharacterController : Collider
    {
        /// <summary>
        /// The skin is a fixed constant in this stub; Unity exposes it as the settable skinWidth
        /// property.
        /// </summary>
        const float Skin = 0.02f;
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] CollisionFlags m_Flags;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector3 velocity => m_Velocity;
        public bool isGrounded => (m_Flags & CollisionFlags.Below) != 0;
        public CollisionFlags collisionFlags => m_Flags;

        internal void Segment(out Vector3 a, out Vector3 b, out float r) => Capsule.World(transform, m_Center, m_Radius, m_Height, 1, out a, out b, out r);
        internal override Bounds WorldBounds() { Segment(out var a, out var b, out float r); return Capsule.Bounds(a, b, r); }
        internal override Vector3 ClosestPointInternal(Vector3 p) { Segment(out var a, out var b, out float r); return Capsule.Closest(a, b, r, p); }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            Segment(out var a, out var b, out float R);
            return Capsule.Cast(this, a, b, R, o, d, r, maxDist, out hit, out startInside);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            m_Flags = CollisionFlags.None;
            if (!IsLive) { transform.position = start + motion; return m_Flags; }
            // The horizontal part never collides, so walls do not stop it and Sides is never set,
            // unlike Unity, which slides the controller along walls and applies slopeLimit and
            // stepOffset.
            transform.position = start + new Vector3(motion.x, 0f, motion.z);
            float dy = motion.y;
            Collider hitCol = null; RaycastHit hit = default;
            if (dy != 0f)
            {
                Segment(out var a, out var b, out float r);
                // a is the lower sphere centre when the capsule is upright (segment runs along the transform's up).
                Vector3 dir = dy < 0f ? Vector3.down : Vector3.up;
                Vector3 from = (dy < 0f ? (a.y <= b.y ? a : b) : (a.y <= b.y ? b : a)) - dir * Skin;
                float reach = Mathf.Abs(dy) + Skin, best = float.PositiveInfinity;
                foreach (var other in Physics.LiveColliders())
                {
                    if (ReferenceEquals(other, this) || other.isTrigger) continue;
                    if (!other.Cast(from, dir, r * 0.999f, reach, out RaycastHit h, out bool inside) || inside) continue;
                    if (h.distance < best) { best = h.distance; hit = h; hitCol = other; }
                }
                if (hitCol != null)
                {
                    dy = dir.y * (best - Skin);   // may back off slightly when already within the skin
                    m_Flags = dir.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                }
            }
            transform.position += new Vector3(0f, dy, 0f);
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            if (hitCol != null)
            {
                var info = new ControllerColliderHit
                {
                    m_Controller = this, m_Collider = hitCol, m_Point = hit.point, m_Normal = hit.normal,
                    m_MoveDirection = motion.normalized, m_MoveLength = motion.magnitude
                };
                gameObject.SendMessage("OnControllerColliderHit", info, SendMessageOptions.DontRequireReceiver);
            }
            return m_Flags;
        }
    }
}
