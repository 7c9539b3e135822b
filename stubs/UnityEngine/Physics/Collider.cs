// Stand-in for Unity's Collider base class: enabled/isTrigger/attachedRigidbody/bounds, plus the shape queries Physics runs on every collider.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space axis-aligned bounds; empty when the collider is disabled or its GameObject inactive, as in Unity.
        public Bounds bounds => IsLive ? WorldBounds() : new Bounds();

        // Like Unity: ignores layers and triggers settings, misses when the ray starts inside the collider.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsLive || ray.direction == Vector3.zero) return false;
            if (!Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo, out bool inside) || inside) { hitInfo = default; return false; }
            return true;
        }

        internal bool IsLive => this != null && m_Enabled && gameObject.activeInHierarchy;

        // Shape hooks (world space). A plain Collider has no volume: a point at its position.
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        internal virtual Vector3 ClosestPointInternal(Vector3 p) => transform.position;

        // Sweeps a sphere of radius r (0 = ray) from o along the unit direction d up to maxDist.
        // startInside is true (and the hit has distance 0) when the sphere already overlaps the shape at o.
        internal virtual bool Cast(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            hit = default; startInside = false;
            Vector3 c = transform.position;
            if ((c - o).sqrMagnitude <= r * r) { startInside = true; hit = StartHit(d); return true; }
            if (r <= 0f) return false;
            if (!Geometry.RaySphere(o, d, c, r, out float t) || t > maxDist) return false;
            Vector3 at = o + d * t;
            hit = MakeHit(c, (at - c).normalized, t, -1);
            return true;
        }

        internal RaycastHit MakeHit(Vector3 point, Vector3 normal, float distance, int triangle)
        {
            var h = new RaycastHit { point = point, normal = normal, distance = distance };
            h.m_Collider = this; h.m_Triangle = triangle;
            return h;
        }
        internal RaycastHit StartHit(Vector3 d) => MakeHit(Vector3.zero, -d, 0f, -1);

        // Shared sphere-cast against a box given by its local bounds and local-to-world matrix (OBB, scale and shear included).
        internal bool CastBox(Matrix4x4 toWorld, Bounds local, Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit, out bool startInside)
        {
            hit = default; startInside = false;
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 closest = toWorld.MultiplyPoint3x4(local.ClosestPoint(toLocal.MultiplyPoint3x4(o)));
            if ((closest - o).sqrMagnitude <= r * r) { startInside = true; hit = StartHit(d); return true; }
            Bounds grown = local;
            if (r > 0f)
            {
                Vector3 scale = new Vector3(((Vector3)toWorld.GetColumn(0)).magnitude, ((Vector3)toWorld.GetColumn(1)).magnitude, ((Vector3)toWorld.GetColumn(2)).magnitude);
                grown.extents += new Vector3(r / Mathf.Max(scale.x, 1e-6f), r / Mathf.Max(scale.y, 1e-6f), r / Mathf.Max(scale.z, 1e-6f));
            }
            Vector3 lo = toLocal.MultiplyPoint3x4(o), ld = toLocal.MultiplyVector(d);
            if (!Geometry.Slab(lo, ld, grown, out float tIn, out float tOut, out int axisIn, out _)) return false;
            if (tIn < 0f || tIn > maxDist) return false;
            Vector3 ln = Vector3.zero; ln[axisIn] = ld[axisIn] > 0f ? -1f : 1f;
            Vector3 faceNormal = Geometry.NormalToWorld(toLocal, ln);
            Vector3 center = o + d * tIn;
            if (r <= 0f) { hit = MakeHit(center, faceNormal, tIn, -1); return true; }
            Vector3 contact = toWorld.MultiplyPoint3x4(local.ClosestPoint(toLocal.MultiplyPoint3x4(center)));
            Vector3 n = center - contact;
            hit = MakeHit(contact, n.sqrMagnitude > 1e-12f ? n.normalized : faceNormal, tIn, -1);
            return true;
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            Vector3 ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    // Plain geometry used by the colliders (all world space, d a unit direction unless said otherwise).
    internal static class Geometry
    {
        // Slab test on an axis-aligned box; dir need not be unit (t is in units of dir). axisIn/axisOut: the faces crossed.
        public static bool Slab(Vector3 o, Vector3 dir, Bounds b, out float tIn, out float tOut, out int axisIn, out int axisOut)
        {
            tIn = float.NegativeInfinity; tOut = float.PositiveInfinity; axisIn = 0; axisOut = 0;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t0 = (mn[i] - o[i]) / dir[i], t1 = (mx[i] - o[i]) / dir[i];
                if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
                if (t0 > tIn) { tIn = t0; axisIn = i; }
                if (t1 < tOut) { tOut = t1; axisOut = i; }
                if (tIn > tOut) return false;
            }
            return tOut >= 0f && !float.IsNegativeInfinity(tIn);
        }

        // Normal transform: inverse-transpose of the local-to-world matrix, i.e. the transpose of toLocal.
        public static Vector3 NormalToWorld(Matrix4x4 toLocal, Vector3 n) => new Vector3(
            toLocal.m00 * n.x + toLocal.m10 * n.y + toLocal.m20 * n.z,
            toLocal.m01 * n.x + toLocal.m11 * n.y + toLocal.m21 * n.z,
            toLocal.m02 * n.x + toLocal.m12 * n.y + toLocal.m22 * n.z).normalized;

        // Entry distance of a ray into a sphere (false when behind or missing; origin assumed outside).
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            float h = b * b - cc;
            if (h < 0f) return false;
            t = -b - Mathf.Sqrt(h);
            return t >= 0f;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // Entry distance of a ray into a capsule (segment a-b, radius r); origin assumed outside.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            if (baba > 1e-12f && k2 > 1e-9f)
            {
                float k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = k1 * k1 - k2 * k0;
                if (h >= 0f)
                {
                    float tb = (-k1 - Mathf.Sqrt(h)) / k2, y = baoa + tb * bard;
                    if (tb >= 0f && y > 0f && y < baba) t = tb;
                }
            }
            if (RaySphere(o, d, a, r, out float ta) && ta < t) t = ta;
            if (RaySphere(o, d, b, r, out float tc) && tc < t) t = tc;
            return !float.IsPositiveInfinity(t);
        }

        // Möller–Trumbore; dir need not be unit. Returns t in units of dir and the (unnormalized) face normal cross(e1, e2).
        public static bool RayTriangle(Vector3 o, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2, out float t, out Vector3 faceNormal)
        {
            t = 0f;
            Vector3 e1 = v1 - v0, e2 = v2 - v0;
            faceNormal = Vector3.Cross(e1, e2);
            Vector3 p = Vector3.Cross(dir, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(dir, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }
}
