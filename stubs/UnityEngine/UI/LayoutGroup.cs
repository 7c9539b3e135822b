// Stand-in for Unity's LayoutGroup, GridLayoutGroup and TextAnchor: once a frame, after LateUpdate (where Unity rebuilds layouts before
// rendering the canvases), each active group places its active RectTransform children by sibling index in cells of cellSize,
// from its start corner, row by row, the block of cells aligned in its rect by childAlignment; no padding.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour
    {
        private static readonly List<LayoutGroup> s_Groups = new List<LayoutGroup>();

        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        protected LayoutGroup() { }

        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren
        {
            get
            {
                var children = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                    if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeInHierarchy) children.Add(rt);
                return children;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Groups.Add(this);
        }

        protected override void OnDisable()
        {
            s_Groups.Remove(this);
            base.OnDisable();
        }

        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        // Where the children's block starts along the axis: the rect's room left over, shared by the alignment (left/top, middle, right/bottom).
        protected float GetStartOffset(int axis, float requiredSpace)
        {
            float alignment = axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;
            return (rectTransform.rect.size[axis] - requiredSpace) * alignment;
        }

        // Puts the child at inset pos from the parent's left (axis 0) or top (axis 1) edge, size wide along that axis.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            Vector2 anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, sizeDelta = rect.sizeDelta;
            anchorMin[axis] = anchorMax[axis] = axis == 0 ? 0f : 1f;
            sizeDelta[axis] = size;
            (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (anchorMin, anchorMax, sizeDelta);
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = anchoredPosition;
        }

        // Called by the engine's frame loop once a frame, after LateUpdate.
        internal static void LayoutAll()
        {
            foreach (var group in s_Groups.ToArray())
            {
                if (group == null || !group.IsActive()) continue;
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }

        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);
        public override void SetLayoutVertical() => SetCellsAlongAxis(1);

        // Columns: the constraint's count, or as many cells as fit across the rect; rows follow from the children's count.
        private void SetCellsAlongAxis(int axis)
        {
            var children = rectChildren;
            if (children.Count == 0) return;
            Vector2 size = rectTransform.rect.size;
            int cellCountX = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount
                : Mathf.Max(1, Mathf.FloorToInt((size.x + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            int cellCountY = m_Constraint == Constraint.FixedColumnCount ? Mathf.CeilToInt(children.Count / (float)cellCountX - 0.001f)
                : Mathf.Max(1, Mathf.FloorToInt((size.y + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            int actualCellCountX = Mathf.Clamp(cellCountX, 1, children.Count);
            int actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(children.Count / (float)cellCountX));
            int actualCellCount = axis == 0 ? actualCellCountX : actualCellCountY;
            float startOffset = GetStartOffset(axis, actualCellCount * m_CellSize[axis] + (actualCellCount - 1) * m_Spacing[axis]);
            for (int i = 0; i < children.Count; i++)
            {
                int positionX = i % cellCountX, positionY = i / cellCountX;
                if ((int)m_StartCorner % 2 == 1) positionX = actualCellCountX - 1 - positionX;
                if ((int)m_StartCorner / 2 == 1) positionY = actualCellCountY - 1 - positionY;
                int position = axis == 0 ? positionX : positionY;
                SetChildAlongAxis(children[i], axis, startOffset + (m_CellSize[axis] + m_Spacing[axis]) * position, m_CellSize[axis]);
            }
        }
    }
}
