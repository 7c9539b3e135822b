// Stand-in for Unity's BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: exact box/sphere/capsule shapes, meshes by triangles or bounds.
using System;

namespace UnityEngine
{
    // Box, sphere and capsule size themselves to the MeshFilter's mesh on first use when nothing was set, as AddComponent does in Unity.
    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        [SerializeField] bool m_Fitted;

        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public Vector3 size { get { Fit(); return m_Size; } set { Fit(); m_Size = value; } }

        void Fit()
        {
            if (m_Fitted) return;
            m_Fitted = true;
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { m_Center = mesh.bounds.center; m_Size = mesh.bounds.size; }
        }

        Bounds Local => new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
        internal override Bounds WorldBounds() => TransformBounds(transform.localToWorldMatrix, Local);
        internal override Vector3 ClosestPointInternal(Vector3 p)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            return m.MultiplyPoint3x4(Local.ClosestPoint(m.inverse.MultiplyPoint3x4(p)));
        }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
            => CastBox(transform.localToWorldMatrix, Local, o, d, r, maxDist, out hit, out startInside);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] bool m_Fitted;

        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public float radius { get { Fit(); return m_Radius; } set { Fit(); m_Radius = value; } }

        void Fit()
        {
            if (m_Fitted) return;
            m_Fitted = true;
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { Vector3 e = mesh.bounds.extents; m_Center = mesh.bounds.center; m_Radius = Mathf.Max(e.x, Mathf.Max(e.y, e.z)); }
        }

        // Unity scales the radius by the largest absolute axis of the lossy scale.
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));
        internal override Vector3 ClosestPointInternal(Vector3 p)
        {
            Vector3 c = WorldCenter, v = p - c;
            float r = WorldRadius;
            return v.sqrMagnitude <= r * r ? p : c + v.normalized * r;
        }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            hit = default; startInside = false;
            Vector3 c = WorldCenter;
            float R = WorldRadius;
            if ((o - c).sqrMagnitude <= (R + r) * (R + r)) { startInside = true; hit = StartHit(d); return true; }
            if (!Geometry.RaySphere(o, d, c, R + r, out float t) || t > maxDist) return false;
            Vector3 n = (o + d * t - c).normalized;
            hit = MakeHit(c + n * R, n, t, -1);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        [SerializeField] bool m_Fitted;

        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public float radius { get { Fit(); return m_Radius; } set { Fit(); m_Radius = value; } }
        public float height { get { Fit(); return m_Height; } set { Fit(); m_Height = value; } }
        public int direction { get => m_Direction; set => m_Direction = value; }

        void Fit()
        {
            if (m_Fitted) return;
            m_Fitted = true;
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { Vector3 e = mesh.bounds.extents; m_Center = mesh.bounds.center; m_Height = e.y * 2f; m_Radius = Mathf.Max(e.x, e.z); }
        }

        internal override Bounds WorldBounds() { Capsule.World(transform, center, radius, height, direction, out var a, out var b, out float r); return Capsule.Bounds(a, b, r); }
        internal override Vector3 ClosestPointInternal(Vector3 p) { Capsule.World(transform, center, radius, height, direction, out var a, out var b, out float r); return Capsule.Closest(a, b, r, p); }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            Capsule.World(transform, center, radius, height, direction, out var a, out var b, out float R);
            return Capsule.Cast(this, a, b, R, o, d, r, maxDist, out hit, out startInside);
        }
    }

    // Capsule maths shared by CapsuleCollider and CharacterController.
    internal static class Capsule
    {
        public static void World(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = t.lossyScale;
            int ax = Mathf.Clamp(direction, 0, 2);
            float axisScale = Mathf.Abs(s[ax]);
            float other = 0f;
            for (int i = 0; i < 3; i++) if (i != ax) other = Mathf.Max(other, Mathf.Abs(s[i]));
            r = Mathf.Abs(radius) * other;
            float half = Mathf.Max(0f, Mathf.Abs(height) * axisScale * 0.5f - r);
            Vector3 axis = Vector3.zero; axis[ax] = 1f;
            Vector3 c = t.TransformPoint(center), dir = (t.rotation * axis).normalized;
            a = c - dir * half; b = c + dir * half;
        }

        public static Bounds Bounds(Vector3 a, Vector3 b, float r)
        {
            var bb = new Bounds(a, Vector3.zero);
            bb.Encapsulate(b);
            bb.Expand(2f * r);
            return bb;
        }

        public static Vector3 Closest(Vector3 a, Vector3 b, float r, Vector3 p)
        {
            Vector3 q = Geometry.ClosestOnSegment(a, b, p), v = p - q;
            return v.sqrMagnitude <= r * r ? p : q + v.normalized * r;
        }

        public static bool Cast(Collider col, Vector3 a, Vector3 b, float R, Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            hit = default; startInside = false;
            if ((Geometry.ClosestOnSegment(a, b, o) - o).sqrMagnitude <= (R + r) * (R + r)) { startInside = true; hit = col.StartHit(d); return true; }
            if (!Geometry.RayCapsule(o, d, a, b, R + r, out float t) || t > maxDist) return false;
            Vector3 at = o + d * t, q = Geometry.ClosestOnSegment(a, b, at), n = (at - q).normalized;
            hit = col.MakeHit(q + n * R, n, t, -1);
            return true;
        }
    }

    // Non-convex meshes are hit on their front-facing triangles (one-sided, with triangleIndex); convex meshes and
    // meshes without triangles are treated as their bounds box. Like Unity, the mesh defaults to the MeshFilter's.
    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_MeshAssigned;
        [SerializeField] bool m_Convex;

        public Mesh sharedMesh
        {
            get
            {
                if (!m_MeshAssigned) { m_MeshAssigned = true; m_Mesh = GetComponent<MeshFilter>()?.sharedMesh; }
                return m_Mesh;
            }
            set { m_MeshAssigned = true; m_Mesh = value; }
        }
        public bool convex { get => m_Convex; set => m_Convex = value; }

        Bounds Local => sharedMesh != null ? sharedMesh.bounds : new Bounds();
        internal override Bounds WorldBounds() => sharedMesh != null ? TransformBounds(transform.localToWorldMatrix, Local) : new Bounds(transform.position, Vector3.zero);
        internal override Vector3 ClosestPointInternal(Vector3 p)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            return m.MultiplyPoint3x4(Local.ClosestPoint(m.inverse.MultiplyPoint3x4(p)));
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            hit = default; startInside = false;
            Mesh mesh = sharedMesh;
            if (mesh == null) return false;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            // Convex meshes are cast against their bounds box here, but Unity casts against a
            // convex hull built from the mesh. Rays can therefore hit empty corners of the box
            // that Unity would miss.
            if (m_Convex) return CastBox(toWorld, Local, o, d, r, maxDist, out hit, out startInside);
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 lo = toLocal.MultiplyPoint3x4(o), ld = toLocal.MultiplyVector(d);
            float t; Vector3 n; int tri = -1;
            int[] tris = mesh.TrianglesNoCopy;
            if (tris.Length >= 3)
            {
                if (!RayTriangles(mesh.VerticesNoCopy, tris, lo, ld, out t, out Vector3 ln, out tri)) return false;
                n = Geometry.NormalToWorld(toLocal, ln);
            }
            else
            {
                // No triangles: the bounds box; from inside it the far side is hit (so a room's floor is found from within).
                if (!Geometry.Slab(lo, ld, Local, out float tIn, out float tOut, out int axIn, out int axOut)) return false;
                Vector3 ln = Vector3.zero;
                if (tIn >= 0f) { t = tIn; ln[axIn] = ld[axIn] > 0f ? -1f : 1f; }
                else { t = tOut; ln[axOut] = ld[axOut] > 0f ? -1f : 1f; }
                n = Geometry.NormalToWorld(toLocal, ln);
            }
            // Unity sweeps the sphere itself, but here a sphere cast against triangles or the box
            // only follows the centre's ray. The ray's distance is then pulled back by the radius
            // over the cosine to the normal. An edge the sphere would graze but the ray misses
            // gives no hit, and point stays where the ray met the surface rather than at the
            // contact.
            Vector3 point = o + d * t;
            // A sphere stops where its surface meets the hit plane.
            if (r > 0f) t = Mathf.Max(0f, t - r / Mathf.Max(Mathf.Abs(Vector3.Dot(n, d)), 1e-3f));
            if (t > maxDist) return false;
            hit = MakeHit(point, n, t, tri);
            return true;
        }

        static bool RayTriangles(Vector3[] v, int[] tris, Vector3 o, Vector3 dir, out float best, out Vector3 normal, out int index)
        {
            best = float.PositiveInfinity; normal = Vector3.zero; index = -1;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int i0 = tris[i], i1 = tris[i + 1], i2 = tris[i + 2];
                if (i0 >= v.Length || i1 >= v.Length || i2 >= v.Length) continue;
                if (!Geometry.RayTriangle(o, dir, v[i0], v[i1], v[i2], out float t, out Vector3 fn)) continue;
                if (Vector3.Dot(fn, dir) >= 0f) continue;   // back face (the test holds in local space for any transform)
                if (t < best) { best = t; normal = fn; index = i / 3; }
            }
            return index >= 0;
        }
    }
}
