// Stand-in for Unity's Mesh and MeshFilter: vertex/triangle/normal arrays with bounds; MeshFilter.mesh hands out a per-filter instance.
using System;

namespace UnityEngine
{
    // One sub-mesh. Array properties copy in and out, as in Unity. Assigning vertices or triangles recalculates the bounds.
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] int[] m_Triangles = new int[0];
        [SerializeField] Bounds m_Bounds;

        public Mesh() { name = ""; }

        internal Vector3[] VerticesNoCopy => m_Vertices;
        internal int[] TrianglesNoCopy => m_Triangles;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            // Any array length is kept here; Unity logs an error and rejects a normals array whose
            // length differs from the vertex count.
            set => m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0];
        }
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                var t = value ?? new int[0];
                foreach (int i in t)
                    if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                m_Triangles = (int[])t.Clone();
                RecalculateBounds();
            }
        }
        /// <summary>
        /// Always one sub-mesh and no setter in this stub, unlike Unity, whose subMeshCount can be
        /// set so a mesh holds several index lists.
        /// </summary>
        public int subMeshCount => 1;
        public int[] GetTriangles(int submesh)
        {
            if (submesh != 0) { Debug.LogError("Failed getting triangles. Submesh index is out of bounds."); return new int[0]; }
            return triangles;
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }

        internal Mesh Copy(string copyName)
        {
            var m = new Mesh { name = copyName };
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Triangles = (int[])m_Triangles.Clone();
            m.m_Bounds = m_Bounds;
            return m;
        }
    }

    // Like Unity: reading `mesh` copies a shared mesh this filter did not make ("<name> Instance"), or makes an empty one.
    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] Mesh m_Instance;   // the mesh this filter's `mesh` getter made

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = m_Instance = new Mesh();
                else if (!ReferenceEquals(m_Mesh, m_Instance)) m_Mesh = m_Instance = m_Mesh.Copy(m_Mesh.name + " Instance");
                return m_Mesh;
            }
            set => m_Mesh = value;
        }
    }
}
