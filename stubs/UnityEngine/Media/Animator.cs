// Stand-in for Unity's Animator (+ AnimatorStateInfo, AnimatorControllerParameter, StateMachineBehaviour): a tiny state machine
// keeping parameters, one current state per layer with its time, layer weights; nothing is animated.
// Stand-in additions (in Unity these come from an AnimatorController asset), called by a host or test:
//   AddParameter(string name, AnimatorControllerParameterType type) / AddParameter(AnimatorControllerParameter p)
//       declares a parameter; its value starts at the parameter's default.
//   AddState(string name, float length = 1, int layer = 0, params StateMachineBehaviour[] behaviours)
//       declares a state of `length` seconds; layers up to `layer` are created ("Base Layer", "Layer 1", ...);
//       the first state of a layer is its default state. The behaviours get OnStateEnter/Update/Exit.
//   AddTransition(string fromState, string toState, string parameter = null)   fromState null = any state
//       taken on an animator update when `parameter` holds (bool/trigger true - a trigger is consumed -, int != 0, float > 0), or when
//       `parameter` is null once the from-state has played to its end (normalizedTime >= 1). Taken at once (no blending).
// Time: the engine loop calls Animator.UpdateAll() once a frame (after Update, before LateUpdate); it runs Update(Time.deltaTime)
// (Unity's own API) on every active, enabled Animator: state time advances by deltaTime × speed, transitions are checked,
// then OnStateExit/OnStateEnter (if the state changed) and OnStateUpdate run. Play/CrossFade switch the state at once (its
// OnStateEnter runs at the next update). An Animator used again after being inactive or disabled starts from its defaults.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_ShortName; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_ShortName;
        public int tagHash => m_Tag;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => false;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        protected StateMachineBehaviour() { }
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        // The controller (Unity's asset): serialized, so a copy made by Instantiate has it too.
        [Serializable] sealed class StateDef { public string name; public int layer, shortHash, fullHash; public float length; public StateMachineBehaviour[] behaviours; }
        [Serializable] sealed class TransitionDef { public int from, to; public string parameter; }   // from -1 = any state
        [SerializeField] List<AnimatorControllerParameter> m_ParamDecls = new List<AnimatorControllerParameter>();
        [SerializeField] List<string> m_LayerNames = new List<string>();
        [SerializeField] List<StateDef> m_States = new List<StateDef>();
        [SerializeField] List<TransitionDef> m_Transitions = new List<TransitionDef>();
        [SerializeField] float m_Speed = 1f;

        // Runtime values, rebuilt from the controller's defaults when missing.
        sealed class LayerRun { public int current = -1, entered = -1; public float time, weight; }   // time: seconds in `current`
        [NonSerialized] List<float> m_F;
        [NonSerialized] List<int> m_I;
        [NonSerialized] List<bool> m_B;
        [NonSerialized] List<LayerRun> m_Run;
        [NonSerialized] bool? m_SeenLive;   // active and enabled when last used; null = never used

        // CRC-32 of the UTF-8 bytes, as Unity's own hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        // ---- stand-in additions ----
        public void AddParameter(string name, AnimatorControllerParameterType type) =>
            AddParameter(new AnimatorControllerParameter { name = name, type = type });

        public void AddParameter(AnimatorControllerParameter parameter)
        {
            var d = Copy(parameter);
            int k = m_ParamDecls.FindIndex(p => p.name == d.name);
            if (k < 0) { m_ParamDecls.Add(d); return; }
            m_ParamDecls[k] = d;
            if (m_F != null && k < m_F.Count) { m_F[k] = d.defaultFloat; m_I[k] = d.defaultInt; m_B[k] = d.defaultBool; }
        }

        public void AddState(string name, float length = 1f, int layer = 0, params StateMachineBehaviour[] behaviours)
        {
            while (m_LayerNames.Count <= layer) m_LayerNames.Add(m_LayerNames.Count == 0 ? "Base Layer" : "Layer " + m_LayerNames.Count);
            m_States.Add(new StateDef
            {
                name = name, layer = layer, length = length, behaviours = behaviours ?? new StateMachineBehaviour[0],
                shortHash = StringToHash(name), fullHash = StringToHash(m_LayerNames[layer] + "." + name),
            });
        }

        public void AddTransition(string fromState, string toState, string parameter = null)
        {
            int from = fromState == null ? -1 : Find(StringToHash(fromState), -1), to = Find(StringToHash(toState), -1);
            if ((fromState != null && from < 0) || to < 0) throw new ArgumentException("AddTransition: unknown state " + (to < 0 ? toState : fromState));
            m_Transitions.Add(new TransitionDef { from = from, to = to, parameter = parameter });
        }

        // ---- Unity API ----
        public float speed { get => m_Speed; set => m_Speed = value; }
        public int layerCount => m_LayerNames.Count;
        bool hasController => m_LayerNames.Count > 0 || m_ParamDecls.Count > 0;
        public bool isInitialized => hasController && isActiveAndEnabled;
        public int parameterCount => m_ParamDecls.Count;

        public AnimatorControllerParameter[] parameters => m_ParamDecls.ConvertAll(Copy).ToArray();
        static AnimatorControllerParameter Copy(AnimatorControllerParameter d) => new AnimatorControllerParameter
            { name = d.name, type = d.type, defaultFloat = d.defaultFloat, defaultInt = d.defaultInt, defaultBool = d.defaultBool };

        // Builds missing runtime values. As Unity re-initializes an Animator that is enabled again after being disabled or
        // inactive, values seen while it was not live are dropped once it is live again (parameters back to defaults,
        // layers to their default states).
        void Ensure()
        {
            bool live = isActiveAndEnabled;
            if (live && m_SeenLive == false) m_F = null;
            m_SeenLive = live;
            if (m_F == null) { m_F = new List<float>(); m_I = new List<int>(); m_B = new List<bool>(); m_Run = new List<LayerRun>(); }
            while (m_F.Count < m_ParamDecls.Count) { var d = m_ParamDecls[m_F.Count]; m_F.Add(d.defaultFloat); m_I.Add(d.defaultInt); m_B.Add(d.defaultBool); }
            while (m_Run.Count < m_LayerNames.Count) m_Run.Add(new LayerRun { weight = m_Run.Count == 0 ? 1f : 0f });
            for (int k = 0; k < m_Run.Count; k++)
                if (m_Run[k].current < 0) m_Run[k].current = m_States.FindIndex(s => s.layer == k);
        }

        // Index of the parameter with this hash and a matching type, or -1 (with Unity's warning).
        int Param(int hash, AnimatorControllerParameterType type, bool write)
        {
            if (!hasController) { Debug.LogWarning("Animator is not playing an AnimatorController"); return -1; }
            Ensure();
            int k = m_ParamDecls.FindIndex(p => p.nameHash == hash);
            if (k < 0) { Debug.LogWarning("Parameter '" + (s_Names.TryGetValue(hash, out var n) ? n : "Hash " + hash) + "' does not exist."); return -1; }
            var t = m_ParamDecls[k].type;
            bool boolish = t == AnimatorControllerParameterType.Bool || t == AnimatorControllerParameterType.Trigger;
            bool askBoolish = type == AnimatorControllerParameterType.Bool || type == AnimatorControllerParameterType.Trigger;
            if (t == type || (!write && boolish && askBoolish)) return k;
            Debug.LogWarning("Parameter type '" + type + "' does not match.");
            return -1;
        }
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static int H(string name) { int h = StringToHash(name); lock (s_Names) s_Names[h] = name; return h; }

        public void SetBool(string name, bool value) => SetBool(H(name), value);
        public void SetBool(int id, bool value) { int k = Param(id, AnimatorControllerParameterType.Bool, true); if (k >= 0) m_B[k] = value; }
        public bool GetBool(string name) => GetBool(H(name));
        public bool GetBool(int id) { int k = Param(id, AnimatorControllerParameterType.Bool, false); return k >= 0 && m_B[k]; }

        public void SetFloat(string name, float value) => SetFloat(H(name), value);
        public void SetFloat(int id, float value) { int k = Param(id, AnimatorControllerParameterType.Float, true); if (k >= 0) m_F[k] = value; }
        public float GetFloat(string name) => GetFloat(H(name));
        public float GetFloat(int id) { int k = Param(id, AnimatorControllerParameterType.Float, false); return k >= 0 ? m_F[k] : 0f; }

        public void SetInteger(string name, int value) => SetInteger(H(name), value);
        public void SetInteger(int id, int value) { int k = Param(id, AnimatorControllerParameterType.Int, true); if (k >= 0) m_I[k] = value; }
        public int GetInteger(string name) => GetInteger(H(name));
        public int GetInteger(int id) { int k = Param(id, AnimatorControllerParameterType.Int, false); return k >= 0 ? m_I[k] : 0; }

        public void SetTrigger(string name) => SetTrigger(H(name));
        public void SetTrigger(int id) { int k = Param(id, AnimatorControllerParameterType.Trigger, true); if (k >= 0) m_B[k] = true; }
        public void ResetTrigger(string name) => ResetTrigger(H(name));
        public void ResetTrigger(int id) { int k = Param(id, AnimatorControllerParameterType.Trigger, true); if (k >= 0) m_B[k] = false; }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) { Debug.LogError("Invalid Layer Index '" + layerIndex + "'"); return; }
            Ensure();
            m_Run[layerIndex].weight = weight;
        }
        public float GetLayerWeight(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) return 0f;
            Ensure();
            return m_Run[layerIndex].weight;
        }
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount ? m_LayerNames[layerIndex] : null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) { Debug.LogError("Invalid Layer Index '" + layerIndex + "'"); return default; }
            Ensure();
            return Info(m_Run[layerIndex], m_Run[layerIndex].current);
        }

        AnimatorStateInfo Info(LayerRun l, int state)
        {
            if (state < 0) return default;
            var s = m_States[state];
            float nt = state != l.current ? 1f : s.length > 0f ? l.time / s.length : 0f;
            return new AnimatorStateInfo { m_FullPath = s.fullHash, m_ShortName = s.shortHash, m_Length = s.length, m_Speed = 1f, m_NormalizedTime = nt };
        }

        int Find(int hash, int layer) => m_States.FindIndex(s => (layer < 0 || s.layer == layer) && (s.fullHash == hash || s.shortHash == hash));

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(H(stateName), layer, normalizedTime);

        // NegativeInfinity keeps the time if the state is already current, otherwise starts it from 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!hasController) { Debug.LogWarning("Animator is not playing an AnimatorController"); return; }
            int k = Find(stateNameHash, layer);
            if (k < 0) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            Ensure();
            var l = m_Run[m_States[k].layer];
            if (float.IsNegativeInfinity(normalizedTime)) { if (l.current != k) { l.current = k; l.time = 0f; } }
            else { l.current = k; l.time = normalizedTime * m_States[k].length; }
        }

        // No blending: the state is switched at once.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) =>
            Play(H(stateName), layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);

        public void Update(float deltaTime)
        {
            Ensure();
            for (int k = 0; k < m_Run.Count; k++)
            {
                var l = m_Run[k];
                if (l.current < 0) continue;
                if (l.entered == l.current) l.time += deltaTime * m_Speed;
                foreach (var t in m_Transitions)
                {
                    if (m_States[t.to].layer != k || (t.from >= 0 ? t.from != l.current : t.to == l.current) || !Holds(t, l)) continue;
                    l.current = t.to; l.time = 0f;
                    break;
                }
                if (l.entered != l.current)
                {
                    if (l.entered >= 0) foreach (var b in m_States[l.entered].behaviours) b.OnStateExit(this, Info(l, l.entered), k);
                    l.entered = l.current;
                    foreach (var b in m_States[l.current].behaviours) b.OnStateEnter(this, Info(l, l.current), k);
                }
                else foreach (var b in m_States[l.current].behaviours) b.OnStateUpdate(this, Info(l, l.current), k);
            }
        }

        bool Holds(TransitionDef t, LayerRun l)
        {
            if (t.parameter == null)
                return l.entered == l.current && (m_States[l.current].length <= 0f || l.time >= m_States[l.current].length);
            int k = m_ParamDecls.FindIndex(p => p.name == t.parameter);
            if (k < 0) return false;
            switch (m_ParamDecls[k].type)
            {
                case AnimatorControllerParameterType.Trigger: if (!m_B[k]) return false; m_B[k] = false; return true;
                case AnimatorControllerParameterType.Bool: return m_B[k];
                case AnimatorControllerParameterType.Int: return m_I[k] != 0;
                default: return m_F[k] > 0f;
            }
        }

        // Called by the engine's frame loop once a frame, after Update and before LateUpdate: updates each active, enabled
        // Animator and notes which ones are inactive (see Ensure).
        internal static void UpdateAll()
        {
            foreach (var o in Native.s_All.ToArray())
            {
                if (!(o is Animator a) || a.m_Destroyed) continue;
                if (!a.isActiveAndEnabled) { a.m_SeenLive = false; continue; }
                try { a.Update(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
