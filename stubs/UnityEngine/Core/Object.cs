// Stand-in for Unity's UnityEngine.Object: instance ids, Unity null semantics for destroyed objects, Destroy, Instantiate and FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";
        [NonSerialized] internal HideFlags m_HideFlags;
        static int s_NextInstanceID;

        public Object()
        {
            m_InstanceID = NextInstanceID();
            Native.Register(this);
        }

        internal static int NextInstanceID() => ++s_NextInstanceID;

        // A component's name is its GameObject's name.
        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public HideFlags hideFlags { get => m_HideFlags; set => m_HideFlags = value; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, other as Object);
        }

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // Called once when the object is destroyed (after OnDestroy); engine types may override it to drop runtime state.
        internal virtual void OnDestroyedByEngine() { }

        internal Object CloneShallow() => (Object)MemberwiseClone();

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null, rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return lhs.m_Destroyed;
            if (lhsNull) return rhs.m_Destroyed;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public static void Destroy(Object obj) => Native.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Native.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Native.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so both DestroyImmediate overloads
        /// destroy the object at once, whereas Unity refuses to destroy an asset unless this flag
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Native.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Native.DontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Native.s_All.ToArray()) if (type.IsInstanceOfType(o) && Native.IsFindable(o)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (var o in Native.s_All.ToArray()) if (type.IsInstanceOfType(o) && Native.IsFindable(o)) list.Add(o);
            return list.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Native.s_All.ToArray()) if (o is T t && Native.IsFindable(o)) list.Add(t);
            return list.ToArray();
        }
    }

    public class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingComponentException : SystemException
    {
        public MissingComponentException() : base("A Unity Runtime error occurred!") { }
        public MissingComponentException(string message) : base(message) { }
        public MissingComponentException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() : base("A Unity Runtime error occurred!") { }
        public MissingReferenceException(string message) : base(message) { }
        public MissingReferenceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
