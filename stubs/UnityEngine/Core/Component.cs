// Stand-in for Unity's Component, Behaviour and MonoBehaviour: access to the owning GameObject, enabled state, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public Component() { }

        internal void Check()
        {
            if (m_Destroyed || m_GameObject == null)
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        public GameObject gameObject { get { Check(); return m_GameObject; } }
        public Transform transform { get { Check(); return m_GameObject.m_Transform; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => gameObject.GetComponentInChildren(t, false);
        public Component GetComponentInChildren(Type t, bool includeInactive) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => gameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type t) => gameObject.GetComponentsInChildren(t, false);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type t) => gameObject.GetComponentInParent(t);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type t) => gameObject.GetComponentsInParent(t, false);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => gameObject.GetComponentsInParent(t, includeInactive);

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
        public void SendMessageUpwards(string methodName) => gameObject.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => gameObject.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, options);
        public void BroadcastMessage(string methodName) => gameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => gameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                // Only MonoBehaviours are refreshed on a change; for any other Behaviour this stub
                // just stores the new value.
                if (this is MonoBehaviour mb) Native.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_OnEnableSent, m_Started;

        public MonoBehaviour() { }

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines
        public Coroutine StartCoroutine(IEnumerator routine) => Native.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Native.Methods(GetType(), methodName).FirstOrDefault(x => x.GetParameters().Length == (value == null ? 0 : 1))
                    ?? Native.Methods(GetType(), methodName).FirstOrDefault();
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            if (!(Native.Call(this, m, args, false) is IEnumerator routine)) return null;
            return Native.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { if (routine != null) Native.StopCoroutines(this, c => ReferenceEquals(c.m_Routine, routine)); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Native.StopCoroutines(this, c => ReferenceEquals(c, routine)); }
        public void StopCoroutine(string methodName) => Native.StopCoroutines(this, c => c.m_Method == methodName);
        public void StopAllCoroutines() => Native.StopCoroutines(this, null);

        // ---- Invoke
        public void Invoke(string methodName, float time) => Native.s_Invokes.Add(new Native.InvokeEntry { owner = this, name = methodName, due = Time.time + time, rate = -1f });

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // The check is at zero here, so a rate of 0 throws in this stub, while Unity lets 0
            // through and throws only for other rates at or below 0.00001.
            if (repeatRate <= 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            Native.s_Invokes.Add(new Native.InvokeEntry { owner = this, name = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { foreach (var e in Native.s_Invokes) if (ReferenceEquals(e.owner, this)) e.cancelled = true; }
        public void CancelInvoke(string methodName) { foreach (var e in Native.s_Invokes) if (ReferenceEquals(e.owner, this) && e.name == methodName) e.cancelled = true; }
        public bool IsInvoking() => Native.s_Invokes.Any(e => !e.cancelled && ReferenceEquals(e.owner, this));
        public bool IsInvoking(string methodName) => Native.s_Invokes.Any(e => !e.cancelled && ReferenceEquals(e.owner, this) && e.name == methodName);
    }
}
