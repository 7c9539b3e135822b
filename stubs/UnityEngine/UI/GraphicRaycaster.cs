// Stand-in for Unity's GraphicRaycaster: hits the canvas's active raycast-target Graphics under the pointer (screen rect for overlay canvases, the event camera's ray against the rect plane for world-space ones), optionally blocked by 3D colliders.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected const int kNoEventMaskSet = -1;

        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = kNoEventMaskSet;

        protected GraphicRaycaster() { }

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }

        private Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
        public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null) return null;
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            c.DriveOverlayRect();

            var currentEventCamera = eventCamera;
            // Unity first maps the position to a display and returns nothing when it lies on a
            // different display from the canvas's; this stub takes the position as it is.
            Vector2 eventPosition = eventData.position;

            // Outside the camera's (or the screen's) viewport: nothing.
            float w = currentEventCamera != null ? currentEventCamera.pixelWidth : Screen.width;
            float h = currentEventCamera != null ? currentEventCamera.pixelHeight : Screen.height;
            if (w <= 0 || h <= 0) return;
            float vx = eventPosition.x / w, vy = eventPosition.y / h;
            if (vx < 0f || vx > 1f || vy < 0f || vy > 1f) return;

            float hitDistance = float.MaxValue;
            Ray ray = new Ray();
            if (currentEventCamera != null) ray = currentEventCamera.ScreenPointToRay(eventPosition);

            if (c.renderMode != RenderMode.ScreenSpaceOverlay && blockingObjects != BlockingObjects.None && currentEventCamera != null)
            {
                float projectionDirection = ray.direction.z;
                float distanceToClipPlane = Mathf.Approximately(0f, projectionDirection)
                    ? Mathf.Infinity
                    : Mathf.Abs((currentEventCamera.farClipPlane - currentEventCamera.nearClipPlane) / projectionDirection);
                // Only 3D blockers are tested here. In Unity, TwoD and All also cast against 2D
                // colliders through Physics2D, which this stub skips, so TwoD blocks nothing.
                if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All)
                {
                    if (Physics.Raycast(ray, out RaycastHit hit, distanceToClipPlane, m_BlockingMask)) hitDistance = hit.distance;
                }
            }

            // Candidate graphics of this canvas under the pointer, topmost (highest depth) first.
            var found = new List<KeyValuePair<Graphic, int>>();
            int depth = 0;
            foreach (var graphic in c.GetComponentsInChildren<Graphic>())
            {
                if (!graphic.IsActive() || graphic.canvas != c) continue;
                // Unity takes candidates from its graphic registry and orders them by the depth
                // the native renderer assigns; this stub uses the same hierarchy count that
                // Graphic.depth computes.
                int d = depth++;
                if (!graphic.raycastTarget || graphic.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventPosition, currentEventCamera)) continue;
                if (currentEventCamera != null && currentEventCamera.WorldToScreenPoint(graphic.rectTransform.position).z > currentEventCamera.farClipPlane) continue;
                if (graphic.Raycast(eventPosition, currentEventCamera)) found.Add(new KeyValuePair<Graphic, int>(graphic, d));
            }
            found.Sort((a, b) => b.Value.CompareTo(a.Value));

            foreach (var pair in found)
            {
                var go = pair.Key.gameObject;
                var trans = go.transform;
                Vector3 transForward = trans.forward;
                bool appendGraphic = true;
                if (ignoreReversedGraphics)
                {
                    if (currentEventCamera == null) appendGraphic = Vector3.Dot(Vector3.forward, trans.rotation * Vector3.forward) > 0;
                    else
                    {
                        var cameraForward = currentEventCamera.transform.rotation * Vector3.forward * currentEventCamera.nearClipPlane;
                        appendGraphic = Vector3.Dot(go.transform.position - currentEventCamera.transform.position - cameraForward, transForward) >= 0;
                    }
                }
                if (!appendGraphic) continue;

                float distance = 0f;
                if (currentEventCamera != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    distance = Vector3.Dot(transForward, trans.position - ray.origin) / Vector3.Dot(transForward, ray.direction);
                    if (distance < 0) continue;
                }
                if (distance >= hitDistance) continue;

                resultAppendList.Add(new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = eventPosition,
                    index = resultAppendList.Count,
                    depth = pair.Value,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder,
                    worldPosition = ray.origin + ray.direction * distance,
                    worldNormal = -transForward
                });
            }
        }
    }
}
