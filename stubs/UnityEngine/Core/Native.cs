// Stand-in for Unity's native engine core: object registry, message dispatch by reflection, activation (Awake/OnEnable/OnDisable), destroy queue and the frame loop (OnGUI once a frame, after LateUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static partial class Native
    {
        internal static readonly List<Object> s_All = new List<Object>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static int s_Suspend;          // > 0 while a scene is built or a hierarchy cloned: Awake/OnEnable wait
        internal static bool s_InFrame;
        static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();

        internal static void Register(Object o)
        {
            s_All.Add(o);
            if (o is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        // ---- queries
        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            foreach (var o in s_All.ToArray())
                if (o is GameObject g && !g.m_Destroyed && g.m_Scene != 0) yield return g;
        }

        // What FindObjectsOfType returns: scene objects on active GameObjects, plus loaded non-scene objects; no prefabs, no DontSave.
        internal static bool IsFindable(Object o)
        {
            if (o.m_Destroyed || (o.m_HideFlags & HideFlags.DontSave) == HideFlags.DontSave) return false;
            if (o is GameObject g) return g.activeInHierarchy;
            if (o is Component c) return c.m_GameObject != null && c.m_GameObject.activeInHierarchy;
            return true;
        }

        // ---- messages
        const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Method0 = new Dictionary<(Type, string), MethodInfo>();

        static bool IsCoreBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject) || t == typeof(Object);

        // Methods by name with 0 or 1 parameters, any access level, most derived first (overridden ones once).
        internal static MethodInfo[] Methods(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                foreach (var m in t.GetMethods(kDeclared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length > 1) continue;
                    if (list.Any(x => x.GetParameters().Select(p => p.ParameterType).SequenceEqual(ps.Select(p => p.ParameterType)))) continue;
                    list.Add(m);
                }
            return s_Methods[(type, name)] = list.ToArray();
        }

        internal static MethodInfo Method0(Type type, string name)
        {
            if (s_Method0.TryGetValue((type, name), out var m)) return m;
            return s_Method0[(type, name)] = Methods(type, name).FirstOrDefault(x => x.GetParameters().Length == 0);
        }

        // Calls a script method, logging its exception as Unity does; an IEnumerator result is run as a coroutine if asked.
        internal static object Call(Object target, MethodInfo m, object[] args, bool startCoroutine = true)
        {
            try
            {
                var r = m.Invoke(target, args);
                if (startCoroutine && r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }

        // Parameterless message (Awake, Update, ...); false if the type has no such method.
        internal static bool Send(Object target, string name)
        {
            var m = Method0(target.GetType(), name);
            if (m == null) return false;
            Call(target, m, null);
            return true;
        }

        // Message with an optional argument, as SendMessage does; false if no method of that name exists.
        internal static bool Send(Object target, string name, bool hasArg, object arg)
        {
            var ms = Methods(target.GetType(), name);
            if (ms.Length == 0) return false;
            MethodInfo m = null;
            if (hasArg)
                m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && Accepts(x.GetParameters()[0].ParameterType, arg));
            if (m == null) m = ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null)
            {
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + "\n" +
                               (hasArg ? "Calling function " + name + " with an argument of the wrong type." : "Calling function " + name + " with no parameters but the function requires 1."));
                return true;
            }
            Call(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            return true;
        }

        static bool Accepts(Type p, object arg) =>
            arg == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(arg);

        // mode: 0 = this object, 1 = upwards, 2 = broadcast to children.
        internal static void SendMessage(GameObject go, string name, bool hasArg, object arg, SendMessageOptions options, int mode)
        {
            go.Check();
            if (!go.activeInHierarchy) return;
            IEnumerable<GameObject> targets = new[] { go };
            if (mode == 1) { var l = new List<GameObject>(); for (var t = go.m_Transform; t != null; t = t.m_Parent) l.Add(t.m_GameObject); targets = l; }
            else if (mode == 2) { var l = new List<GameObject>(); Collect(go.m_Transform, l); targets = l; }
            bool received = false;
            foreach (var g in targets)
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) received |= Send(mb, name, hasArg, arg);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // Sends a message to every behaviour whose OnEnable has run (OnLevelWasLoaded, OnApplicationQuit).
        internal static void SendToAll(string name, bool hasArg = false, object arg = null)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_OnEnableSent && !mb.m_Destroyed) Send(mb, name, hasArg, arg);
        }

        internal static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.m_GameObject);
            foreach (var c in t.m_Children.ToArray()) Collect(c, into);
        }

        // ---- activation
        internal static Component AddComponent(GameObject go, Type t)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type" + (t == null ? "" : " '" + t.Name + "'"));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (go.m_Transform.GetType() == t || t == typeof(Transform))
                {
                    Debug.LogError("Can't add component '" + t.Name + "' to " + go.m_Name + " because such a component is already added to the game object!");
                    return null;
                }
                go.ReplaceTransform(t);
                return go.m_Transform;
            }
            var single = DisallowMultipleBase(t);
            if (single != null && go.m_Components.Any(single.IsInstanceOfType))
            {
                Debug.LogError("Can't add component '" + t.Name + "' to " + go.m_Name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && typeof(Component).IsAssignableFrom(req) && !go.m_Components.Any(req.IsInstanceOfType))
                        AddComponent(go, req);
            var c = go.AddComponentRaw(t);
            if (c is MonoBehaviour) Cloner.FillNullSerialized(c);
            if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            return c;
        }

        static Type DisallowMultipleBase(Type t)
        {
            Type found = null;
            for (var b = t; b != null && b != typeof(Component); b = b.BaseType)
                if (b.IsDefined(typeof(DisallowMultipleComponent), false)) found = b;
            return found;
        }

        // After an active/parent change: Awake/OnEnable/OnDisable down the hierarchy.
        internal static void RefreshTree(GameObject go)
        {
            if (s_Suspend > 0) return;
            var list = new List<GameObject>();
            Collect(go.m_Transform, list);
            foreach (var g in list) RefreshObject(g);
        }

        internal static void RefreshObject(GameObject g)
        {
            if (g.m_Destroyed) return;
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour mb) RefreshBehaviour(mb);
        }

        internal static void RefreshAll()
        {
            foreach (var o in s_All.ToArray())
                if (o is GameObject g) RefreshObject(g);
        }

        // Awake when its GameObject is first active; OnEnable/OnDisable when (active && enabled) changes.
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (s_Suspend > 0 || mb.m_Destroyed || mb.m_GameObject == null) return;
            var go = mb.m_GameObject;
            if (!mb.m_Awoken && go.activeInHierarchy)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool live = mb.m_Awoken && mb.m_Enabled && go.activeInHierarchy;
            if (live && !mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!live && mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Send(mb, "OnDisable");
            }
            if (!go.activeInHierarchy) StopCoroutines(mb, null);
        }

        // ---- destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            s_PendingDestroy.Add((obj, Time.s_Time + Math.Max(0f, t)));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_PendingDestroy.Count;)
            {
                var (obj, due) = s_PendingDestroy[i];
                if (due <= Time.s_Time || obj.m_Destroyed)
                {
                    s_PendingDestroy.RemoveAt(i);
                    DestroyNow(obj);
                }
                else i++;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.m_Destroyed) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) Shutdown(mb);
                    c.m_GameObject?.m_Components.Remove(c);
                    Finish(c);
                    break;
                default:
                    if (o is ScriptableObject)
                    {
                        Send(o, "OnDisable");
                        Send(o, "OnDestroy");
                    }
                    Finish(o);
                    break;
            }
        }

        static void Shutdown(MonoBehaviour mb)
        {
            if (mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Send(mb, "OnDisable");
            }
            if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
        }

        static void Finish(Object o)
        {
            if (o.m_Destroyed) return;
            o.m_Destroyed = true;
            if (o is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                foreach (var e in s_Invokes) if (ReferenceEquals(e.owner, mb)) e.cancelled = true;
            }
            try { o.OnDestroyedByEngine(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go.m_Transform, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_OnEnableSent && !mb.m_Destroyed)
                    {
                        mb.m_OnEnableSent = false;
                        Send(mb, "OnDisable");
                    }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
            if (go.m_Destroyed) return;
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray()) Finish(c);
                Finish(g);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null || go.m_Destroyed) return;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != 0) go.m_Transform.SetSceneRecursive(SceneManager.DontDestroyHandle);
        }

        // ---- Invoke timers
        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public float due, rate;
            public bool cancelled;
        }

        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                int guard = 0;
                while (!e.cancelled && Time.s_Time >= e.due && guard++ < 100)
                {
                    if (e.owner.m_Destroyed) { e.cancelled = true; break; }
                    if (e.rate <= 0f) e.cancelled = true;
                    else e.due += e.rate;
                    if (!Send(e.owner, e.name))
                        Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                }
            }
            s_Invokes.RemoveAll(x => x.cancelled);
        }

        // ---- frame loop
        static void Broadcast(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.m_OnEnableSent || mb.m_Destroyed) continue;
                var m = Method0(mb.GetType(), message);
                if (m != null) Call(mb, m, null);
            }
        }

        static void RunStarts()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_OnEnableSent || mb.m_Destroyed) continue;
                mb.m_Started = true;
                Send(mb, "Start");
            }
        }

        static float s_FixedTimeDue;

        internal static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame.");
            s_InFrame = true;
            try
            {
                Input.BeginFrame();
                SceneManager.ProcessPendingLoads();
                Time.Advance(EngineHost.FrameDelta);
                RunStarts();
                // Fixed steps as Unity takes them: as many as fit into the game time gone by.
                s_FixedTimeDue += Time.deltaTime;
                while (Time.s_TimeScale > 0f && s_FixedTimeDue >= Time.fixedDeltaTime)
                {
                    s_FixedTimeDue -= Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        Broadcast("FixedUpdate");
                        try { Physics.Simulate(Time.fixedDeltaTime); }
                        catch (Exception e) { Debug.LogException(e); }
                        ResumeCoroutines(Phase.Fixed);
                    }
                    finally { Time.s_InFixed = false; }
                }
                RunStarts();
                Broadcast("Update");
                ResumeCoroutines(Phase.Update);
                RunInvokes();
                Animator.UpdateAll();
                Broadcast("LateUpdate");
                UI.LayoutGroup.LayoutAll();
                GUI.BeginFrame();
                // This stub makes a single OnGUI call per frame, whereas Unity calls OnGUI several
                // times a frame, once for the layout event, once for repaint and once for each
                // input event.
                Broadcast("OnGUI");
                ResumeCoroutines(Phase.EndOfFrame);
                ProcessDestroys();
                s_All.RemoveAll(o => o.m_Destroyed);
                s_Behaviours.RemoveAll(o => o.m_Destroyed);
                s_Coroutines.RemoveAll(c => c.m_Done);
            }
            finally { s_InFrame = false; }
        }

        // Destroys every object now (with OnDisable/OnDestroy) and clears the engine's state.
        internal static void ResetAll()
        {
            foreach (var o in s_All.ToArray())
                if (o is GameObject g && !g.m_Destroyed && g.m_Transform.m_Parent == null) DestroyNow(g);
            foreach (var o in s_All.ToArray())
                if (!o.m_Destroyed && !(o is Transform)) DestroyNow(o);
            s_All.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_Suspend = 0;
            s_FixedTimeDue = 0;
            SceneManager.ResetScenes();
            Time.ResetTime();
            Input.ResetInput();
            // A reset sets a fixed 1920 by 1080 screen here, whereas in Unity Screen.width and
            // Screen.height report the real window or display size.
            Screen.s_Width = 1920;
            Screen.s_Height = 1080;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.s_QuitRequested = false;
            PlayerPrefs.Unload();
        }
    }
}
