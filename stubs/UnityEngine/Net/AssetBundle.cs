// Stand-in for Unity's AssetBundle, AssetBundleCreateRequest and AssetBundleRequest: a bundle is a JSON file listing its assets.
// Stand-in bundle format (what LoadFromFileAsync, WWW.assetBundle and DownloadHandlerAssetBundle read), UTF-8 JSON:
//   { "assetBundle": "standard",                       <- marks the file as a bundle; the bundle's name (AssetBundle.name)
//     "assets": [
//       { "name": "MS_ClassLibrary.bytes", "type": "TextAsset", "base64": "TVqQAAMA..." },   TextAsset from base64 bytes
//       { "name": "notes.txt", "type": "TextAsset", "text": "hello" },                        TextAsset from UTF-8 text
//       { "name": "Chair", "type": "GameObject", "factory": "Chair" } ] }                      made by a registered factory
// "type" is a type name (UnityEngine types by short name, others by full name); "factory" defaults to the asset's name.
// Assets are made on first load and kept while the bundle is loaded; their name is the asset name without its extension.
// LoadAsset matches the asset name with or without extension, ignoring case. As in Unity, a bundle whose name is already
// loaded fails to load until Unload (or UnloadAllAssetBundles); bytes that are not a bundle give null and an error.
// Stand-in addition: AssetBundle.RegisterAssetFactory(string factory, Func<Object> create) - builds a non-TextAsset asset;
// build GameObjects with EngineHost.CreatePrefab so they are assets in no scene, as in Unity.
// The requests are done at once (a coroutine yielding one resumes next frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        sealed class Entry { public string name, type, factory, text, base64; public Object loaded; }

        static readonly Dictionary<string, Func<Object>> s_Factories = new Dictionary<string, Func<Object>>();
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly List<Entry> m_Entries = new List<Entry>();

        AssetBundle() { }

        public static void RegisterAssetFactory(string factory, Func<Object> create)
        {
            if (create == null) s_Factories.Remove(factory); else s_Factories[factory] = create;
        }

        // Reads a stand-in bundle; null (with Unity's error) if the bytes are not one or its name is already loaded.
        internal static AssetBundle FromBytes(byte[] bytes, string source)
        {
            string bundleName = null;
            var entries = new List<Entry>();
            try
            {
                using var doc = JsonDocument.Parse(bytes);
                var root = doc.RootElement;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("assetBundle", out var n) && n.ValueKind == JsonValueKind.String)
                {
                    bundleName = n.GetString();
                    if (root.TryGetProperty("assets", out var list) && list.ValueKind == JsonValueKind.Array)
                        foreach (var a in list.EnumerateArray())
                        {
                            string S(string key) => a.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
                            var e = new Entry { name = S("name") ?? "", type = S("type") ?? "Object", text = S("text"), base64 = S("base64") };
                            e.factory = S("factory") ?? e.name;
                            entries.Add(e);
                        }
                }
            }
            catch (JsonException) { }
            catch (ArgumentException) { }
            if (bundleName == null)
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded because it was not built with the right version or build target.");
                return null;
            }
            s_Loaded.RemoveAll(b => b == null);
            if (s_Loaded.Any(b => string.Equals(b.name, bundleName, StringComparison.OrdinalIgnoreCase)))
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { name = bundleName };
            bundle.m_Entries.AddRange(entries);
            s_Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle bundle = null;
            byte[] bytes = null;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception) { Debug.LogError("Unable to open archive file: " + path); }
            if (bytes != null) bundle = FromBytes(bytes, path);
            return new AssetBundleCreateRequest(bundle);
        }

        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));

        public Object[] LoadAllAssets(Type type)
        {
            var result = new List<Object>();
            foreach (var e in m_Entries)
            {
                var o = Load(e, type);
                if (o != null) result.Add(o);
            }
            return result.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest(LoadAllAssets(typeof(T)));

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (name.Length == 0) throw new ArgumentException("The input asset name cannot be empty.");
            foreach (var e in m_Entries)
                if (string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(e.name), name, StringComparison.OrdinalIgnoreCase))
                {
                    var o = Load(e, type);
                    if (o != null) return o;
                }
            return null;
        }

        // Makes the entry's asset on first use; null if it is not of `type`.
        Object Load(Entry e, Type type)
        {
            if (e.loaded != null) return type.IsInstanceOfType(e.loaded) ? e.loaded : null;
            var declared = ResolveType(e.type);
            if (declared != null && !type.IsAssignableFrom(declared) && !declared.IsAssignableFrom(type)) return null;
            Object o;
            if (declared == typeof(TextAsset))
            {
                byte[] data;
                try { data = e.base64 != null ? Convert.FromBase64String(e.base64) : System.Text.Encoding.UTF8.GetBytes(e.text ?? ""); }
                catch (FormatException) { Debug.LogError("AssetBundle " + name + ": asset '" + e.name + "' has bad base64"); return null; }
                o = new TextAsset(data, "");
            }
            else if (s_Factories.TryGetValue(e.factory, out var make)) o = make();
            else { Debug.LogError("AssetBundle " + name + ": no factory registered for asset '" + e.name + "'"); return null; }
            if (o == null) return null;
            o.name = Path.GetFileNameWithoutExtension(e.name);
            e.loaded = o;
            return type.IsInstanceOfType(o) ? o : null;
        }

        static Type ResolveType(string typeName)
        {
            var t = typeof(Object).Assembly.GetType("UnityEngine." + typeName) ?? typeof(Object).Assembly.GetType(typeName);
            if (t != null) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType(typeName);
                if (t != null) return t;
            }
            return null;
        }

        // false keeps the assets made from the bundle; true destroys them. The bundle object itself is destroyed.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var e in m_Entries) if (e.loaded != null) DestroyImmediate(e.loaded, true);
            m_Entries.Clear();
            s_Loaded.Remove(this);
            DestroyImmediate(this);
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in s_Loaded.ToArray()) if (b != null) b.Unload(unloadAllObjects);
            s_Loaded.Clear();
        }

        internal override void OnDestroyedByEngine() => s_Loaded.Remove(this);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) { m_Bundle = bundle; Complete(); }
        public AssetBundle assetBundle => m_Bundle;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] m_Assets;
        internal AssetBundleRequest(Object[] assets) { m_Assets = assets; Complete(); }
        public Object asset => m_Assets.Length > 0 ? m_Assets[0] : null;
        public Object[] allAssets => m_Assets;
    }
}
