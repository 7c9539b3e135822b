// Stand-in for Unity's Canvas, CanvasGroup, CanvasRenderer and RenderMode: plain state; an overlay canvas drives its RectTransform to the screen as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private bool m_PixelPerfect;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set { m_RenderMode = value; DriveOverlayRect(); }
        }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        /// <summary>
        /// Always reads "Default" and ignores assignment, whereas Unity keeps the chosen sorting
        /// layer's name.
        /// </summary>
        public string sortingLayerName { get => "Default"; set { } }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public bool pixelPerfect { get => m_PixelPerfect; set => m_PixelPerfect = value; }
        /// <summary>
        /// Fixed at 0 in this stub; Unity reports the order in which the canvas is emitted.
        /// </summary>
        public int renderOrder => 0;

        // The nearest enabled Canvas above this one is its parent canvas; the root has none.
        public bool isRootCanvas => ParentCanvas() == null;
        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var p = ParentCanvas(); p != null; p = p.ParentCanvas()) c = p;
                return c;
            }
        }

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        private Canvas ParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        // Unity keeps a root screen-space-overlay canvas at the screen: pixel-sized, centred, unrotated, scale = scaleFactor.
        internal void DriveOverlayRect()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas) return;
            if (!(transform is RectTransform rt)) return;
            float s = m_ScaleFactor <= 0f ? 1f : m_ScaleFactor;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.rotation = Quaternion.identity;
            rt.localScale = new Vector3(s, s, s);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        public static Material GetDefaultCanvasMaterial() => UI.Graphic.defaultGraphicMaterial;
        /// <summary>
        /// Does nothing here; Unity forces a layout and canvas update.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_Cull;

        public bool cull { get => m_Cull; set => m_Cull = value; }
        /// <summary>
        /// Always false in this stub; Unity reports whether the renderer moved.
        /// </summary>
        public bool hasMoved => false;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    if (g.ignoreParentGroups) return a;
                }
            }
            return a;
        }
        /// <summary>
        /// These three ignore their input, whereas Unity clears or sets the renderer's drawing
        /// data.
        /// </summary>
        public void Clear() { }
        public void SetMaterial(Material material, int index) { }
        public void SetTexture(Texture texture) { }
    }
}
