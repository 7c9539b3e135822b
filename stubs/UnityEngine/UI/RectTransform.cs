// Stand-in for Unity's RectTransform and RectTransformUtility: anchors/pivot/sizeDelta with a plain layout (rect from sizeDelta plus the parent's rect between the anchors) and screen<->rect plane conversions.
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Setting an anchor here only stores it, and localPosition stays where it was, so
        /// anchoredPosition changes instead; Unity keeps anchoredPosition and sizeDelta and moves
        /// the object to the new anchors.
        /// </summary>
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // Where anchoredPosition is measured from, in the parent's local space (anchors lerped by the pivot when apart).
        private Vector2 AnchorReference()
        {
            var pr = ParentRect;
            var a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        // The pivot's position relative to the anchor reference point (kept in localPosition, as in Unity).
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference(); }
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); var lp = localPosition; localPosition = new Vector3(lp.x, lp.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(m_SizeDelta.x + pr.width * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y + pr.height * (m_AnchorMax.y - m_AnchorMin.y));
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot));
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            var sd = m_SizeDelta;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
        }
    }

    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        // No camera (screen-space overlay): a ray straight into the screen through the pixel.
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            Vector3 pos = screenPos;
            pos.z -= 100f;
            return new Ray(pos, Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float dist)) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint)) return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
