// Stand-in for Unity's Texture, Texture2D and Sprite: sizes and a CPU pixel array (rows bottom to top), nothing uploaded or drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
            m_Pixels = new Color[Mathf.Max(0, width) * Mathf.Max(0, height)];
            name = "";
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            // Out-of-range coordinates are always clamped here; Unity clamps or repeats them
            // according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) { Debug.LogError("Texture2D.SetPixels: size of data to be filled was larger than possible"); return; }
            m_Pixels = (Color[])colors.Clone();
        }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit;

        Sprite() { }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        // pivot is relative (0..1) as passed; Sprite.pivot reports it in pixels, as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsPerUnit = pixelsPerUnit, name = "" };
    }
}
