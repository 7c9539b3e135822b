// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction, persistent calls): runtime and persistent listeners invoked in Unity's order.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    // One persistent (serialized) call: a target object and a method name, resolved by reflection when invoked.
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
        // The argument set in the inspector for the Object/Int/Float/String/Bool modes (Unity's ArgumentCache).
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        internal void Invoke(object[] args)
        {
            // RuntimeOnly and EditorAndRuntime calls run alike here, while Unity skips RuntimeOnly
            // persistent calls when the application is not playing. In both, a call that is Off or
            // has no target or method name is skipped.
            if (m_CallState == UnityEventCallState.Off || m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            object[] callArgs = m_Mode switch
            {
                PersistentListenerMode.Void => Array.Empty<object>(),
                PersistentListenerMode.Object => new object[] { m_ObjectArgument },
                PersistentListenerMode.Int => new object[] { m_IntArgument },
                PersistentListenerMode.Float => new object[] { m_FloatArgument },
                PersistentListenerMode.String => new object[] { m_StringArgument },
                PersistentListenerMode.Bool => new object[] { m_BoolArgument },
                _ => args
            };
            var types = m_Mode == PersistentListenerMode.Object ? new[] { m_ObjectArgument == null ? typeof(Object) : m_ObjectArgument.GetType() }
                : Array.ConvertAll(callArgs, a => a == null ? typeof(object) : a.GetType());
            // Unity looks a persistent method up only by the signature its mode implies, takes the
            // Object-mode parameter type from the serialized type name, and skips the call if
            // nothing matches. This stub uses the runtime types of the arguments it built, and if
            // no method matches it falls back to a parameterless method of the same name, which it
            // calls without arguments.
            var method = UnityEventBase.GetValidMethodInfo(m_Target, m_MethodName, types)
                         ?? UnityEventBase.GetValidMethodInfo(m_Target, m_MethodName, Type.EmptyTypes);
            if (method == null) return;
            try { method.Invoke(m_Target, method.GetParameters().Length == 0 ? null : callArgs); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_RuntimeCalls = new List<Delegate>();

        internal List<Delegate> Runtime => m_RuntimeCalls ??= new List<Delegate>();
        internal List<PersistentCall> Persistent => m_PersistentCalls ??= new List<PersistentCall>();

        public int GetPersistentEventCount() => Persistent.Count;
        public Object GetPersistentTarget(int index) => index >= 0 && index < Persistent.Count ? Persistent[index].m_Target : null;
        public string GetPersistentMethodName(int index) => index >= 0 && index < Persistent.Count ? Persistent[index].m_MethodName : string.Empty;

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index < 0 || index >= Persistent.Count) return;
            Persistent[index].m_CallState = state;
        }

        // Removes the runtime (non-persistent) listeners only, as Unity does.
        public void RemoveAllListeners() => Runtime.Clear();

        internal void AddRuntime(Delegate call) { if (call != null) Runtime.Add(call); }
        internal void RemoveRuntime(Delegate call)
        {
            for (int i = Runtime.Count - 1; i >= 0; i--)
                if (Runtime[i].Equals(call)) Runtime.RemoveAt(i);
        }

        internal void AddPersistent(Delegate call, PersistentListenerMode mode, UnityEventCallState state)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            if (!(call.Target is Object target) || target == null)
                throw new ArgumentException(string.Format("Could not register callback {0} on {1}. The class {2} does not derive from UnityEngine.Object",
                    call.Method.Name, call.Target, call.Target == null ? "null" : call.Target.GetType().ToString()));
            if (call.Method.IsStatic)
                throw new ArgumentException(string.Format("Could not register listener {0} on {1} static functions are not supported.", call.Method, GetType()));
            Persistent.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name, m_Mode = mode, m_CallState = state });
        }

        internal void RemovePersistent(int index) { if (index >= 0 && index < Persistent.Count) Persistent.RemoveAt(index); }

        // Persistent calls first, then runtime listeners (on a snapshot, so listeners may add/remove during Invoke).
        internal void InvokeAll(object[] args, Action<Delegate> call)
        {
            foreach (var p in Persistent.ToArray()) p.Invoke(args);
            foreach (var d in Runtime.ToArray()) call(d);
        }

        /// <summary>
        /// Unity's version stops its walk up the base types before UnityEngine.Object and rejects a
        /// match whose parameters differ from the requested types in being primitive. This stub
        /// walks up to System.Object and has no such primitive check.
        /// </summary>
        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes)
        {
            for (var type = obj?.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                var m = type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, argumentTypes, null);
                if (m != null && m.ReturnType == typeof(void)) return m;
            }
            return null;
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddRuntime(call);
        public void RemoveListener(UnityAction call) => RemoveRuntime(call);
        internal void AddPersistentListener(UnityAction call) => AddPersistentListener(call, UnityEventCallState.RuntimeOnly);
        internal void AddPersistentListener(UnityAction call, UnityEventCallState callState) => AddPersistent(call, PersistentListenerMode.Void, callState);
        internal void RemovePersistentListener(int index) => RemovePersistent(index);
        public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveRuntime(call);
        internal void AddPersistentListener(UnityAction<T0> call, UnityEventCallState callState = UnityEventCallState.RuntimeOnly) => AddPersistent(call, PersistentListenerMode.EventDefined, callState);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveRuntime(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveRuntime(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveRuntime(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => InvokeAll(new object[] { arg0, arg1, arg2, arg3 }, d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
    }
}
