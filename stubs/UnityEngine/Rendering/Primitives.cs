// Stand-in for Unity's PrimitiveType and GameObject.CreatePrimitive: a GameObject with a shared simple mesh, a MeshRenderer with the default material and the matching collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public partial class GameObject
    {
        // Meshes: Cube/Plane/Quad are the real shapes (Plane 10x10 facing +Y, Quad 1x1 facing -Z); Sphere, Capsule
        // and Cylinder are boxes of their bounds (1x1x1, 1x2x1, 1x2x1). Colliders as in Unity: Sphere/Capsule/Box,
        // a capsule for the cylinder, a MeshCollider for Plane and Quad.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Primitives.Mesh(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Primitives.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }

    internal static class Primitives
    {
        static Material s_Default;
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();

        public static Material DefaultMaterial
        {
            get
            {
                if (s_Default == null) s_Default = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return s_Default;
            }
        }

        public static Mesh Mesh(PrimitiveType type)
        {
            if (s_Meshes.TryGetValue(type, out var m) && m != null) return m;
            m = type switch
            {
                PrimitiveType.Plane => Flat(new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5) }, new[] { 0, 2, 1, 2, 3, 1 }, Vector3.up),
                PrimitiveType.Quad => Flat(new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) }, new[] { 0, 3, 1, 3, 0, 2 }, Vector3.back),
                PrimitiveType.Sphere or PrimitiveType.Cube => Box(Vector3.one),
                _ => Box(new Vector3(1f, 2f, 1f)),
            };
            m.name = type.ToString();
            s_Meshes[type] = m;
            return m;
        }

        static Mesh Flat(Vector3[] v, int[] t, Vector3 n)
        {
            var m = new Mesh { vertices = v, triangles = t };
            m.normals = new[] { n, n, n, n };
            return m;
        }

        // 8 corners, 12 outward-facing triangles (front face = clockwise seen from outside, as in Unity).
        static Mesh Box(Vector3 size)
        {
            var v = new Vector3[8];
            var n = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var c = new Vector3((i & 1) != 0 ? .5f : -.5f, (i & 2) != 0 ? .5f : -.5f, (i & 4) != 0 ? .5f : -.5f);
                v[i] = Vector3.Scale(c, size);
                n[i] = c.normalized;
            }
            var tris = new List<int>();
            int[][] faces = { new[] { 0, 2, 6, 4 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 0, 1, 3, 2 }, new[] { 4, 5, 7, 6 } };
            foreach (var f in faces)
            {
                Vector3 centre = (v[f[0]] + v[f[2]]) * 0.5f;
                foreach (var (a, b, c) in new[] { (f[0], f[1], f[2]), (f[0], f[2], f[3]) })
                {
                    bool outward = Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), centre) > 0f;
                    tris.AddRange(outward ? new[] { a, b, c } : new[] { a, c, b });
                }
            }
            var m = new Mesh { vertices = v, triangles = tris.ToArray() };
            m.normals = n;
            return m;
        }
    }
}
