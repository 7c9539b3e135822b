// Stand-in for Unity's Renderer and MeshRenderer: enabled flag, shared/instanced materials and world bounds (draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] List<Material> m_Instances = new List<Material>();   // the materials this renderer's getters made

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var mats = (Material[])m_Materials.Clone();
                if (mats.Length == 0) mats = new Material[1];
                mats[0] = value;
                m_Materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // Like Unity: the first read clones a material this renderer did not make ("<name> (Instance)") and keeps the clone.
        public Material material
        {
            get { MakeInstance(0); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) MakeInstance(i); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        void MakeInstance(int index)
        {
            if (index >= m_Materials.Length) return;
            Material m = m_Materials[index];
            if (m == null || m_Instances.Exists(x => ReferenceEquals(x, m))) return;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_Instances.Add(copy);
            var mats = (Material[])m_Materials.Clone();
            mats[index] = copy;
            m_Materials = mats;
        }

        // World bounds: the MeshFilter's mesh bounds through the transform, else a unit box at the transform.
        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Collider.TransformBounds(transform.localToWorldMatrix, local);
            }
        }
    }

    public class MeshRenderer : Renderer { }
}
