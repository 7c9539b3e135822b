// Stand-in for Unity's Instantiate: a deep copy of the hierarchy with serialized fields copied (Unity's rules for scripts, all non-[NonSerialized] fields for engine types) and references inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject root;
            Native.s_Suspend++;
            try
            {
                root = CloneGameObject(srcGo, map, pairs);
                foreach (var (s, d) in pairs) CopyComponent(s, d, map);
                root.m_Name = srcGo.m_Name + "(Clone)";
                var st = srcGo.m_Transform;
                var rt = root.m_Transform;
                if (hasPose)
                {
                    if (parent != null) rt.SetParentRaw(parent);
                    rt.position = pos;
                    rt.rotation = rot;
                }
                else if (parent != null)
                {
                    rt.SetParentRaw(parent);
                    if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
                }
                else
                {
                    rt.m_LocalPosition = st.position;
                    rt.m_LocalRotation = st.rotation;
                }
            }
            finally { Native.s_Suspend--; }
            Native.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.m_Name) { m_Active = src.m_Active, m_Tag = src.m_Tag, m_Layer = src.m_Layer, m_HideFlags = src.m_HideFlags };
            var st = src.m_Transform;
            if (st.GetType() != typeof(Transform)) g.ReplaceTransform(st.GetType());
            var t = g.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[src] = g;
            map[st] = t;
            pairs.Add((st, t));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = g.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in st.m_Children.ToArray())
                CloneGameObject(child.m_GameObject, map, pairs).m_Transform.SetParentRaw(t);
            return g;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            BeforeSerialize(src);
            CopyFields(src, dst, src.GetType(), map, 0);
            AfterDeserialize(dst);
        }

        static void BeforeSerialize(object o)
        {
            if (o is ISerializationCallbackReceiver r)
                try { r.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void AfterDeserialize(object o)
        {
            if (o is ISerializationCallbackReceiver r)
                try { r.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); }
        }

        // Non-scene objects (ScriptableObject, Material, ...): a member-wise copy with collections and serializable objects deep-copied.
        static Object CloneAsset(Object original)
        {
            var n = original.CloneShallow();
            n.m_InstanceID = Object.NextInstanceID();
            n.m_Destroyed = false;
            n.m_Name = original.m_Name + "(Clone)";
            Native.Register(n);
            var empty = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // Unity builds the copy from serialized data only, so it leaves out private script
            // fields without SerializeField, dictionaries and script fields marked
            // [NonSerialized]; this loop copies every such field by value (dictionaries
            // deep-copied) and skips only delegate fields and [NonSerialized] fields declared in
            // the engine assembly.
            for (var t = n.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(kDeclared))
                    if (!f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !(NotSerialized(f) && t.Assembly == s_Engine))
                        f.SetValue(n, CopyValue(f.GetValue(original), empty, 0));
            if (n is ScriptableObject)
            {
                Native.Send(n, "Awake");
                Native.Send(n, "OnEnable");
            }
            return n;
        }

        static bool NotSerialized(FieldInfo f) => (f.Attributes & FieldAttributes.NotSerialized) != 0;
        static bool SerializableAttr(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        static bool IsCoreType(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);

        static bool IsSystemType(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");

        // The fields Instantiate copies for a type: engine-declared ones unless [NonSerialized]; script-declared ones by Unity's serialization rules.
        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsCoreType(t)) continue;
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(kDeclared))
                {
                    if (NotSerialized(f) || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType))) continue;
                    list.Add(f);
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        // Unity's rule for what a script field may hold and still be serialized.
        static bool Serializable(Type t)
        {
            if (s_Serializable.TryGetValue(t, out var ok)) return ok;
            s_Serializable[t] = false;  // guards recursion
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) ok = true;
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) ok = false;
            else if (t.IsArray) ok = t.GetArrayRank() == 1 && ElementOk(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ok = ElementOk(t.GetGenericArguments()[0]);
            else if (t.IsAbstract || IsSystemType(t)) ok = false;
            else if (t.Assembly == s_Engine) ok = true;
            else ok = SerializableAttr(t);
            return s_Serializable[t] = ok;
        }

        // As Unity's serializer does for a new script instance: a null serialized field of a script type gets an empty
        // string, array or list, or a new instance of its serializable class (UnityEvent included), down to depth 7.
        internal static void FillNullSerialized(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == s_Engine) continue;
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract) continue;
                    else if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                    else v = Activator.CreateInstance(t, true);
                    f.SetValue(obj, v);
                }
                if (!t.IsValueType && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t))
                    FillNullSerialized(v, depth + 1);
            }
        }

        static bool ElementOk(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(e);

        static bool HasRefs(Type t)
        {
            if (s_HasRefs.TryGetValue(t, out var r)) return r;
            s_HasRefs[t] = false;
            r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                 .Any(f => f.FieldType != typeof(string) && (!f.FieldType.IsValueType || (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HasRefs(f.FieldType))));
            return s_HasRefs[t] = r;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(type))
            {
                try { f.SetValue(dst, CopyValue(f.GetValue(src), map, depth)); }
                catch (Exception e) { Debug.LogWarning("Instantiate: could not copy " + type.Name + "." + f.Name + ": " + e.Message); }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return null;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return v;
            if (depth > 10) return t.IsValueType ? v : null;
            if (t.IsArray)
            {
                var a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsValueType) return HasRefs(t) ? CopyObject(v, t, map, depth) : v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(CopyValue(x, map, depth + 1));
                return l;
            }
            if (IsSystemType(t))
            {
                if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in d) nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                    return nd;
                }
                return v;   // other framework objects are shared
            }
            if (t.Assembly == s_Engine || SerializableAttr(t)) return CopyObject(v, t, map, depth);
            return v;
        }

        static object CopyObject(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            object n;
            if (t.IsValueType) n = Activator.CreateInstance(t);
            else
            {
                try { n = Activator.CreateInstance(t, true); }
                catch { n = RuntimeHelpers.GetUninitializedObject(t); }
            }
            BeforeSerialize(v);
            CopyFields(v, n, t, map, depth + 1);
            AfterDeserialize(n);
            return n;
        }
    }
}
