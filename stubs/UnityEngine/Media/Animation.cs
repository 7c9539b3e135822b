// Stand-in for Unity's legacy Animation, AnimationClip and PlayMode: clips are timed by game time (nothing is animated).
// A clip's length comes from the curves given to AnimationClip.SetCurve (Unity's own API); clips join an Animation by its
// `clip` property or AddClip (both Unity API), so no stand-in additions are needed here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        [SerializeField] List<AnimationCurve> m_Curves = new List<AnimationCurve>();
        [SerializeField] float m_FrameRate = 60f;
        [SerializeField] bool m_Legacy;

        public AnimationClip() { }

        public float frameRate { get => m_FrameRate; set => m_FrameRate = value; }
        public bool legacy { get => m_Legacy; set => m_Legacy = value; }

        // Seconds from the first key to the last key over all curves.
        public float length
        {
            get
            {
                float min = float.PositiveInfinity, max = float.NegativeInfinity;
                foreach (var c in m_Curves)
                    if (c.length > 0) { min = Mathf.Min(min, c[0].time); max = Mathf.Max(max, c[c.length - 1].time); }
                return max >= min ? max - min : 0f;
            }
        }

        // Only the curve's keys are kept (for length); the property is not animated.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null) m_Curves.Add(curve);
        }
        public void ClearCurves() => m_Curves.Clear();
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] List<string> m_ClipNames = new List<string>();
        [SerializeField] bool m_PlayAutomatically = true;

        [NonSerialized] Dictionary<string, float> m_Started;   // state name -> Time.time it started

        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }
        public bool playAutomatically { get => m_PlayAutomatically; set => m_PlayAutomatically = value; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            int i = m_ClipNames.IndexOf(newName);
            if (i >= 0) m_Clips[i] = clip; else { m_ClipNames.Add(newName); m_Clips.Add(clip); }
        }

        public AnimationClip GetClip(string name)
        {
            int i = m_ClipNames.IndexOf(name);
            if (i >= 0) return m_Clips[i];
            return m_Clip != null && m_Clip.name == name ? m_Clip : null;
        }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => m_Clip != null && Play(m_Clip.name, mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);

        // Every state is on layer 0, so both modes stop the other states. A state that is still playing is not rewound.
        public bool Play(string animation, PlayMode mode)
        {
            if (GetClip(animation) == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            bool running = IsPlaying(animation);
            float start = running ? m_Started[animation] : Time.time;
            m_Started ??= new Dictionary<string, float>();
            m_Started.Clear();
            m_Started[animation] = start;
            return true;
        }

        public bool IsPlaying(string name)
        {
            if (m_Started == null || !m_Started.TryGetValue(name, out float start)) return false;
            var c = GetClip(name);
            if (c != null && Time.time - start < c.length) return true;
            m_Started.Remove(name);
            return false;
        }

        public bool isPlaying
        {
            get
            {
                if (m_Started == null) return false;
                foreach (var name in new List<string>(m_Started.Keys)) if (IsPlaying(name)) return true;
                return false;
            }
        }
    }
}
