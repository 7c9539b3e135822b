// Stand-in for Unity's GameObject: components, active state, tag/layer, scene membership, lookup and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_Active = true;
        [NonSerialized] internal string m_Tag = "Untagged";
        [NonSerialized] internal int m_Layer;
        [NonSerialized] internal int m_Scene;      // scene handle; 0 = no scene (a prefab asset)

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_Name = name ?? "";
            m_Scene = SceneManager.CreationHandle;
            m_Transform = (Transform)AddComponentRaw(typeof(Transform));
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        internal void Check()
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
        }

        internal bool IsAsset => m_Scene == 0;

        public Transform transform { get { Check(); return m_Transform; } }
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored here, while Unity accepts only layers 0 to 31 and reports an error
        /// for other values.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any string is accepted here and null or empty becomes "Untagged", while Unity throws
        /// when a tag is not defined in the Tag Manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !m_Destroyed && m_Scene != 0 && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        public Scene scene => new Scene(m_Scene);

        /// <summary>
        /// This is a plain string comparison, so an undefined tag gives false here, while Unity
        /// reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            Check();
            if (m_Active == value) return;
            m_Active = value;
            Native.RefreshTree(this);
        }

        // ---- components
        internal Component AddComponentRaw(Type t)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        // Swaps the Transform for a subclass (RectTransform), keeping pose, parent and children.
        internal void ReplaceTransform(Type t)
        {
            var old = m_Transform;
            var nt = (Transform)Activator.CreateInstance(t, true);
            nt.m_GameObject = this;
            nt.m_LocalPosition = old.m_LocalPosition; nt.m_LocalRotation = old.m_LocalRotation; nt.m_LocalScale = old.m_LocalScale;
            nt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = nt;
            nt.m_Children.AddRange(old.m_Children);
            foreach (var ch in nt.m_Children) ch.m_Parent = nt;
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = nt;
            m_Transform = nt;
            old.m_Destroyed = true;
        }

        public Component AddComponent(Type componentType) { Check(); return Native.AddComponent(this, componentType); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>()
        {
            Check();
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            Check();
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            Check();
            foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { Check(); return m_Components.OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { Check(); return m_Components.Where(type.IsInstanceOfType).ToArray(); }

        // Depth-first: this object, then its children; inactive objects (and their children) only when asked. In a prefab
        // asset (in no scene) an object counts as active by its own flag, as Unity lists a loaded prefab's renderers.
        internal IEnumerable<Component> ComponentsInChildren(bool includeInactive)
        {
            Check();
            var stack = new Stack<Transform>();
            stack.Push(m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var go = t.m_GameObject;
                if (!includeInactive && !(go.IsAsset ? go.m_Active : go.activeInHierarchy)) continue;
                foreach (var c in go.m_Components.ToArray()) yield return c;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        internal IEnumerable<Component> ComponentsInParent(bool includeInactive)
        {
            Check();
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (var c in t.m_GameObject.m_Components.ToArray()) yield return c;
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => ComponentsInChildren(includeInactive).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(includeInactive).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(includeInactive).OfType<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => ComponentsInChildren(includeInactive).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => ComponentsInParent(false).OfType<T>().FirstOrDefault();
        public Component GetComponentInParent(Type type) => ComponentsInParent(false).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => ComponentsInParent(includeInactive).OfType<T>().ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive) => ComponentsInParent(includeInactive).Where(type.IsInstanceOfType).ToArray();

        // ---- messages (to MonoBehaviours, active objects only)
        public void SendMessage(string methodName) => Native.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver, 0);
        public void SendMessage(string methodName, object value) => Native.SendMessage(this, methodName, true, value, SendMessageOptions.RequireReceiver, 0);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Native.SendMessage(this, methodName, true, value, options, 0);
        public void SendMessage(string methodName, SendMessageOptions options) => Native.SendMessage(this, methodName, false, null, options, 0);
        public void SendMessageUpwards(string methodName) => Native.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver, 1);
        public void SendMessageUpwards(string methodName, object value) => Native.SendMessage(this, methodName, true, value, SendMessageOptions.RequireReceiver, 1);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => Native.SendMessage(this, methodName, true, value, options, 1);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => Native.SendMessage(this, methodName, false, null, options, 1);
        public void BroadcastMessage(string methodName) => Native.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver, 2);
        public void BroadcastMessage(string methodName, object parameter) => Native.SendMessage(this, methodName, true, parameter, SendMessageOptions.RequireReceiver, 2);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Native.SendMessage(this, methodName, true, parameter, options, 2);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => Native.SendMessage(this, methodName, false, null, options, 2);

        // ---- lookup (active objects in loaded scenes)
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
                return Native.SceneGameObjects().FirstOrDefault(g => g.m_Name == name && g.activeInHierarchy);
            bool rootOnly = name[0] == '/';
            var parts = name.Trim('/').Split('/');
            foreach (var g in Native.SceneGameObjects())
            {
                if (g.m_Name != parts[0] || (rootOnly && g.m_Transform.m_Parent != null)) continue;
                var t = g.m_Transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.m_Children.FirstOrDefault(c => c.m_GameObject.m_Name == parts[i]);
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag gives null here, while Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Native.SceneGameObjects().FirstOrDefault(g => g.m_Tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Native.SceneGameObjects().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();
    }
}
