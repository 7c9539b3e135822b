// Stand-in for Unity's UI Graphic family (Graphic, MaskableGraphic, Text, Image, RawImage) and CanvasUpdate/ICanvasElement: no drawing; colour, material, raycast target and cross-fades on the CanvasRenderer.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [System.NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [System.NonSerialized] private Coroutine m_ColorTween;

        protected Graphic() { }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public RectTransform rectTransform => transform as RectTransform;

        // The nearest enabled Canvas on this object or above it.
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) return c;
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // Draw order within its canvas: position among the canvas's active graphics in hierarchy order; -1 when not drawn.
        public int depth
        {
            get
            {
                // Unity reads canvasRenderer.absoluteDepth, which the native canvas batching sets.
                // This stub instead counts the graphic's place among its canvas's active graphics
                // on every call, so the value is only a hierarchy index.
                var c = canvas;
                if (c == null || !IsActive()) return -1;
                int i = 0;
                foreach (var g in c.GetComponentsInChildren<Graphic>())
                {
                    if (!g.IsActive() || g.canvas != c) continue;
                    if (g == this) return i;
                    i++;
                }
                return -1;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        /// <summary>
        /// Unity passes the material through each IMaterialModifier on the object (a Mask, for one)
        /// before rendering; this stub returns material unchanged.
        /// </summary>
        public virtual Material materialForRendering => material;
        /// <summary>
        /// Unity's base Graphic returns a white texture here; this stub returns null, and only
        /// RawImage overrides it.
        /// </summary>
        public virtual Texture mainTexture => null;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These do nothing in this stub. In Unity they queue the graphic with the canvas update
        /// registry for a layout or graphic rebuild and fire the dirty callbacks. So here, changing
        /// color, material, sprite or text redraws nothing.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }

        // True unless a raycast filter on this object or above (e.g. a CanvasGroup with blocksRaycasts off) rejects the point.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!IsActive()) return false;
            bool ignoreParentGroups = false;
            for (var t = transform; t != null;)
            {
                bool continueTraversal = true;
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is Canvas c && c.overrideSorting) continueTraversal = false;
                    if (!(component is ICanvasRaycastFilter filter)) continue;
                    if (component is Behaviour b && !b.enabled) continue;
                    bool valid = true;
                    if (component is CanvasGroup group)
                    {
                        if (!ignoreParentGroups && group.ignoreParentGroups) { ignoreParentGroups = true; valid = filter.IsRaycastLocationValid(sp, eventCamera); }
                        else if (!ignoreParentGroups) valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }
                    else valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    if (!valid) return false;
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        // Tweens the CanvasRenderer colour (not Graphic.color) towards targetColor; instant when duration <= 0 or inactive.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
            Color start = canvasRenderer.GetColor();
            StopColorTween();
            if (start.Equals(targetColor)) return;
            if (duration <= 0f || !gameObject.activeInHierarchy || !enabled)
            {
                canvasRenderer.SetColor(TweenColor(start, targetColor, 1f, useAlpha, useRGB));
                return;
            }
            m_ColorTween = StartCoroutine(ColorTween(start, targetColor, duration, ignoreTimeScale, useAlpha, useRGB));
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) =>
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        private void StopColorTween()
        {
            if (m_ColorTween != null) StopCoroutine(m_ColorTween);
            m_ColorTween = null;
        }

        private static Color TweenColor(Color start, Color target, float t, bool useAlpha, bool useRGB)
        {
            var c = Color.Lerp(start, target, t);
            if (!useRGB) { c.r = start.r; c.g = start.g; c.b = start.b; }
            if (!useAlpha) c.a = start.a;
            return c;
        }

        private IEnumerator ColorTween(Color start, Color target, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetColor(TweenColor(start, target, Mathf.Clamp01(elapsed / duration), useAlpha, useRGB));
                yield return null;
            }
            canvasRenderer.SetColor(TweenColor(start, target, 1f, useAlpha, useRGB));
            m_ColorTween = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private bool m_RichText = true;

        protected Text() { }

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; SetVerticesDirty(); }
                else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
    }

    public class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;

        protected Image() { }

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }

        /// <summary>
        /// Always true in this stub. Unity also tests the sprite's alpha at the point against
        /// alphaHitTestMinimumThreshold when that threshold is above zero; its default is zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        public override Texture mainTexture => m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
    }
}
