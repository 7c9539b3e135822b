// Stand-in for Unity's ScriptableObject, TextAsset and Resources: "assets" are the loaded objects that live in no scene (prefabs, ScriptableObjects, materials...), found by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(string className)
        {
            var t = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => { try { return a.GetTypes().FirstOrDefault(x => x.Name == className || x.FullName == className); } catch { return null; } })
                .FirstOrDefault(x => x != null);
            return t == null ? null : CreateInstance(t);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Native.Send(so, "Awake");
            Native.Send(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public class TextAsset : Object
    {
        [NonSerialized] internal byte[] m_Bytes = Array.Empty<byte>();

        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes ?? Array.Empty<byte>(); m_Name = name ?? ""; }

        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public sealed class Resources
    {
        // Loaded objects in no scene: prefab roots, ScriptableObjects, TextAssets, materials, ...
        static IEnumerable<Object> Assets()
        {
            foreach (var o in Native.s_All.ToArray())
            {
                if (o.m_Destroyed || o is Component) continue;
                if (o is GameObject g && (g.m_Scene != 0 || g.m_Transform.m_Parent != null)) continue;
                yield return o;
            }
        }

        static string LastSegment(string path) => path.Replace('\\', '/').Split('/').Last();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        // An asset object named like the path (or its last segment); else a TextAsset from <dataPath>/Resources/<path>.*.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var found = Assets().FirstOrDefault(o => systemTypeInstance.IsInstanceOfType(o) && (o.m_Name == path || o.m_Name == LastSegment(path)));
            if (found != null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return found;
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllBytes(file), Path.GetFileName(full));
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// Only filters objects already loaded, by name, and reads no files, unlike Load above;
        /// Unity's LoadAll loads the assets in that Resources folder.
        /// </summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Trim('/');
            return Assets().Where(o => systemTypeInstance.IsInstanceOfType(o) &&
                                       (path.Length == 0 || o.m_Name == path || o.m_Name.StartsWith(path + "/"))).ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Native.s_All.Where(o => !o.m_Destroyed && type.IsInstanceOfType(o)).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Native.s_All.Where(o => !o.m_Destroyed).OfType<T>().ToArray();

        /// <summary>
        /// Empty body: Unity frees the asset's memory, but here the object is untouched and Load
        /// still finds it.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
