// Stand-in for Unity's Physics queries and step (plus RaycastHit, Collision, QueryTriggerInteraction): ray/sphere casts over the live colliders, and Simulate sending trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        Vector3 m_Point, m_Normal;
        float m_Distance;
        internal Collider m_Collider;
        internal int m_Triangle;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        // As in Unity: the rigidbody's transform when there is one, else the collider's.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
        // Index of the hit triangle for non-convex mesh colliders, -1 otherwise.
        public int triangleIndex => m_Triangle;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 relativeVelocity => m_RelativeVelocity;
    }

    public class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get => s_Gravity; set => s_Gravity = value; }
        /// <summary>
        /// Unity exposes queriesHitTriggers as a public static property that game code can set.
        /// Here it is an internal field, so outside code cannot change it, and UseGlobal queries
        /// always hit triggers.
        /// </summary>
        internal static bool queriesHitTriggers = true;

        // ---- Queries ----
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        // Unordered, like Unity (callers sort by distance themselves).
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => All(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false);

        // SphereCast misses colliders the sphere already overlaps at its start, as in Unity.
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        // Colliders overlapping the sphere at its start are included with distance 0, point zero and normal -direction, as in Unity.
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => All(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, true);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var c in LiveColliders())
                if (Passes(c, layerMask, queryTriggerInteraction) && (c.ClosestPointInternal(position) - position).sqrMagnitude <= radius * radius)
                    result.Add(c);
            return result.ToArray();
        }

        internal static Collider[] LiveColliders()
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>()) if (c.IsLive) list.Add(c);
            return list.ToArray();
        }

        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && !(q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers))) return false;
            return true;
        }

        static bool Nearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (direction == Vector3.zero || maxDistance < 0f) return false;
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (var c in LiveColliders())
            {
                if (!Passes(c, layerMask, q)) continue;
                if (!c.Cast(origin, d, radius, maxDistance, out RaycastHit h, out bool inside) || inside) continue;
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            }
            return found;
        }

        static RaycastHit[] All(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStartInside)
        {
            var result = new List<RaycastHit>();
            if (direction == Vector3.zero || maxDistance < 0f) return result.ToArray();
            Vector3 d = direction.normalized;
            foreach (var c in LiveColliders())
            {
                if (!Passes(c, layerMask, q)) continue;
                if (!c.Cast(origin, d, radius, maxDistance, out RaycastHit h, out bool inside)) continue;
                if (inside && !keepStartInside) continue;
                result.Add(h);
            }
            return result.ToArray();
        }

        // ---- Simulation step ----
        // Pairs touching in the previous step: key is the unordered collider pair, value whether it is a trigger pair.
        static Dictionary<Pair, bool> s_Touching = new Dictionary<Pair, bool>();

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider A, B;
            public Pair(Collider a, Collider b) { A = a; B = b; }
            public bool Equals(Pair o) => (ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B)) || (ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A));
            public override bool Equals(object obj) => obj is Pair p && Equals(p);
            public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(A) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(B);
        }

        // Called by the frame loop after FixedUpdate: moves non-kinematic rigidbodies, then sends
        // OnTriggerEnter/Stay/Exit(Collider) for overlapping pairs where at least one collider is a trigger, and
        // OnCollisionEnter/Stay/Exit(Collision) for solid pairs where one side has a non-kinematic Rigidbody.
        // Overlap is by world bounds. Pairs on the same GameObject or the same Rigidbody never interact. A pair ends
        // (Exit) when the bounds part, or a collider is disabled, deactivated or destroyed.
        public static void Simulate(float step)
        {
            Collider[] all = LiveColliders();
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                if (body != null && body.gameObject.activeInHierarchy) body.Step(step, all);

            all = LiveColliders();
            int n = all.Length;
            var bounds = new Bounds[n];
            var bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++) { bounds[i] = all[i].WorldBounds(); bodies[i] = all[i].attachedRigidbody; }

            var now = new Dictionary<Pair, bool>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Pairs are found when their world axis-aligned bounds overlap, but Unity
                    // tests the actual shapes. Rotated boxes, spheres and capsules can therefore
                    // get Enter and Stay messages here while their shapes are still apart.
                    if (!bounds[i].Intersects(bounds[j]) || ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
                    // A trigger pair is recorded even when neither collider has a Rigidbody, but
                    // Unity sends trigger messages only when at least one side has one. Two static
                    // colliders can therefore trade OnTrigger messages here that Unity never
                    // sends.
                    if (a.isTrigger || b.isTrigger) now[new Pair(a, b)] = true;
                    else if ((bodies[i] != null && !bodies[i].isKinematic) || (bodies[j] != null && !bodies[j].isKinematic)) now[new Pair(a, b)] = false;
                }

            var events = new List<(Pair pair, bool trigger, string phase)>();
            foreach (var kv in s_Touching) if (!now.ContainsKey(kv.Key)) events.Add((kv.Key, kv.Value, "Exit"));
            foreach (var kv in now) events.Add((kv.Key, kv.Value, s_Touching.ContainsKey(kv.Key) ? "Stay" : "Enter"));
            s_Touching = now;

            foreach (var (pair, trigger, phase) in events)
            {
                if (trigger) { SendTrigger(pair.A, pair.B, "OnTrigger" + phase); SendTrigger(pair.B, pair.A, "OnTrigger" + phase); }
                else { SendCollision(pair.A, pair.B, "OnCollision" + phase); SendCollision(pair.B, pair.A, "OnCollision" + phase); }
            }
        }

        static IEnumerable<GameObject> Receivers(Collider self)
        {
            if (self == null || self.gameObject == null) yield break;
            GameObject go = self.gameObject;
            yield return go;
            Rigidbody body = self.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, go)) yield return body.gameObject;
        }

        // A destroyed collider is passed as it is (it compares equal to null, as in Unity).
        static void SendTrigger(Collider self, Collider other, string message)
        {
            foreach (var go in Receivers(self)) Send(go, message, other);
        }

        static void SendCollision(Collider self, Collider other, string message)
        {
            Vector3 vSelf = self != null && self.attachedRigidbody != null ? self.attachedRigidbody.velocity : Vector3.zero;
            Vector3 vOther = other != null && other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero;
            var info = new Collision { m_Collider = other, m_RelativeVelocity = vOther - vSelf };
            foreach (var go in Receivers(self)) Send(go, message, info);
        }

        // Like Unity, an exception in a handler is logged and the step goes on.
        static void Send(GameObject go, string message, object arg)
        {
            if (go == null) return;
            try { go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
