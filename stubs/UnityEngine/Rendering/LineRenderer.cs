// Stand-in for Unity's LineRenderer: keeps its positions, widths and colours (with the old numPositions/SetVertexCount/SetColors/SetWidth names).
using System;

namespace UnityEngine
{
    // A new LineRenderer has two positions, (0,0,0) and (0,0,1), width 1, white, in world space, as in Unity.
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] bool m_UseWorldSpace = true;
        [NonSerialized] Vector3[] m_OwnedPositions;   // copy-on-write guard so an Instantiate'd copy never shares the array

        Vector3[] Writable()
        {
            if (!ReferenceEquals(m_OwnedPositions, m_Positions)) m_Positions = m_OwnedPositions = (Vector3[])m_Positions.Clone();
            return m_Positions;
        }

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var p = new Vector3[Mathf.Max(0, value)];
                Array.Copy(m_Positions, p, Mathf.Min(p.Length, m_Positions.Length));
                m_Positions = m_OwnedPositions = p;
            }
        }
        [Obsolete("Use positionCount instead (UnityUpgradable) -> positionCount")]
        public int numPositions { get => positionCount; set => positionCount = value; }
        [Obsolete("Use positionCount instead.")]
        public void SetVertexCount(int count) => positionCount = count;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            Writable()[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }
        // Sets as many positions as fit in positionCount, as Unity does.
        public void SetPositions(Vector3[] positions)
        {
            var p = Writable();
            Array.Copy(positions, p, Mathf.Min(positions.Length, p.Length));
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        /// <summary>
        /// Only start and end widths exist in this stub; there is no widthCurve or colorGradient.
        /// </summary>
        [Obsolete("Use startWidth, endWidth or widthCurve instead.")]
        public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        [Obsolete("Use startColor, endColor or colorGradient instead.")]
        public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }

        // Bounds of the points (through the transform when not in world space), widened by the larger width.
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 First(int i) => m_UseWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]);
                var b = new Bounds(First(0), Vector3.zero);
                for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(First(i));
                b.Expand(Mathf.Max(m_StartWidth, m_EndWidth));
                return b;
            }
        }
    }
}
