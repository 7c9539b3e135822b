// Stand-in for Unity's Material and Shader: named shaders kept by name; materials keep their properties and keywords in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Find returns the shader of that name, creating it on first request (every shader "exists" here).
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader(string shaderName) { name = shaderName; }

        /// <summary>
        /// Unity returns null for a shader name it cannot find; here any non-null name yields a
        /// shader.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out var shader) || shader == null) s_Shaders[name] = shader = new Shader(name);
            return shader;
        }
    }

    // Unset properties read as the usual shader defaults: "_Color" white, other colours/vectors/floats zero,
    // texture scale (1,1) and offset (0,0). color/mainTexture/mainTextureOffset/Scale are "_Color" and "_MainTex".
    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        [SerializeField] Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [SerializeField] Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        [SerializeField] Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        [SerializeField] Dictionary<string, Vector4> m_TextureST = new Dictionary<string, Vector4>();
        [SerializeField] List<string> m_Keywords = new List<string>();
        [SerializeField] int m_RenderQueue = -1;

        public Material(Shader shader) { m_Shader = shader; name = ""; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyFrom(source);
        }

        void CopyFrom(Material s)
        {
            m_Shader = s.m_Shader;
            m_Colors = new Dictionary<string, Color>(s.m_Colors);
            m_Floats = new Dictionary<string, float>(s.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(s.m_Vectors);
            m_Textures = new Dictionary<string, Texture>(s.m_Textures);
            m_TextureST = new Dictionary<string, Vector4>(s.m_TextureST);
            m_Keywords = new List<string>(s.m_Keywords);
            m_RenderQueue = s.m_RenderQueue;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get => m_RenderQueue; set => m_RenderQueue = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : (name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => m_Floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out var v) ? v : (m_Colors.TryGetValue(name, out var c) ? (Vector4)c : Vector4.zero);
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;

        Vector4 ST(string name) => m_TextureST.TryGetValue(name, out var st) ? st : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureOffset(string name, Vector2 value) { var st = ST(name); m_TextureST[name] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) { var st = ST(name); m_TextureST[name] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }

        /// <summary>
        /// Unity answers from the shader's declared properties; here "_Color" and "_MainTex" always
        /// exist and any other name exists only once something has been set for it.
        /// </summary>
        public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name)
            || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name) || m_TextureST.ContainsKey(name);

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get => m_Keywords.ToArray();
            set { m_Keywords = new List<string>(); foreach (var k in value ?? new string[0]) EnableKeyword(k); }
        }

        public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) { var keep = m_Shader; CopyFrom(mat); m_Shader = keep; } }

        /// <summary>
        /// Always returns true and activates nothing, whereas Unity sets up the shader pass for
        /// drawing and can return false when that pass should not be rendered.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
