// Stand-in for the Unity editor's UnityEditor.Events.UnityEventTools: adds persistent (serialized) listeners to a UnityEvent, as
// wiring an event in the inspector does; a host or test building a prefab in code uses it, so Instantiate copies the wiring.
// The call's target must be a UnityEngine.Object and the method one of its instance methods; the argument of the
// Object/Int/Float/String/Bool forms is stored with the call.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistentListener(call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistentListener(call);
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.Void, UnityEventCallState.RuntimeOnly);

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            unityEvent.AddPersistent(call, PersistentListenerMode.Object, UnityEventCallState.RuntimeOnly);
            unityEvent.Persistent[unityEvent.Persistent.Count - 1].m_ObjectArgument = argument;
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, PersistentListenerMode.Bool, UnityEventCallState.RuntimeOnly);
            unityEvent.Persistent[unityEvent.Persistent.Count - 1].m_BoolArgument = argument;
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(call, PersistentListenerMode.Int, UnityEventCallState.RuntimeOnly);
            unityEvent.Persistent[unityEvent.Persistent.Count - 1].m_IntArgument = argument;
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.AddPersistent(call, PersistentListenerMode.String, UnityEventCallState.RuntimeOnly);
            unityEvent.Persistent[unityEvent.Persistent.Count - 1].m_StringArgument = argument;
        }
    }
}
