// Stand-in for Unity's AudioSource: plays no sound; keeps its settings and a play position that advances with game time × pitch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Tracks playback with a clock that advances by elapsed Time.time times pitch and halts while
    /// paused. Play stores the clock value at clip position 0, and Rebase folds elapsed time into
    /// the base before a pitch or pause change. isPlaying, time, Play, PlayOneShot and Pause first
    /// run Refresh to end a finished clip and drop finished one-shots.
    /// </summary>
    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_MinDistance = 1f, m_MaxDistance = 500f;
        [SerializeField] bool m_Loop, m_Mute, m_PlayOnAwake = true;
        [SerializeField] AnimationCurve m_RolloffCurve = new AnimationCurve(new Keyframe(0f, 1f, 0f, -1f), new Keyframe(1f, 0f, -1f, 0f));
        [SerializeField] AnimationCurve m_SpatialCurve, m_ReverbCurve, m_SpreadCurve;

        // Audio clock: seconds of playback (scaled by pitch) that stands still while paused.
        [NonSerialized] float m_ClockBase, m_ClockTime;
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_ClipStart;   // clock value at which the clip's position was 0
        [NonSerialized] float m_Seek;        // position while stopped (where the next Play starts)
        [NonSerialized] List<float> m_OneShotEnds;

        public AudioClip clip { get => m_Clip; set { if (m_Clip != value) { Stop(); m_Clip = value; } } }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set { Rebase(); m_Pitch = value; } }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = Mathf.Max(0f, value); }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = Mathf.Max(m_MinDistance, value); }

        /// <summary>
        /// The clock follows Time.time, so Time.timeScale speeds or slows playback here, unlike
        /// Unity, whose audio does not follow timeScale; a negative pitch freezes this clock rather
        /// than playing backwards as Unity does.
        /// </summary>
        float Clock() => m_ClockBase + (m_Paused ? 0f : (Time.time - m_ClockTime) * Mathf.Max(0f, m_Pitch));
        void Rebase() { m_ClockBase = Clock(); m_ClockTime = Time.time; }
        float ClipLength => m_Clip != null ? m_Clip.length : 0f;

        // Ends the clip once its length has passed (unless looping) and drops finished one-shots; a disabled source is stopped.
        void Refresh()
        {
            if (!isActiveAndEnabled) { if (m_Playing || m_Paused || m_OneShotEnds != null) Stop(); return; }
            float now = Clock();
            if (m_Playing && !m_Loop && now - m_ClipStart >= ClipLength) { m_Playing = false; m_Seek = 0f; }
            m_OneShotEnds?.RemoveAll(end => end <= now);
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return !m_Paused && (m_Playing || (m_OneShotEnds != null && m_OneShotEnds.Count > 0));
            }
        }

        // Position in the clip in seconds; 0 when stopped or after the clip has ended.
        public float time
        {
            get
            {
                Refresh();
                if (!m_Playing) return m_Seek;
                float pos = Clock() - m_ClipStart, len = ClipLength;
                return m_Loop && len > 0f ? pos % len : Mathf.Min(pos, len);
            }
            set
            {
                Refresh();
                float pos = Mathf.Clamp(value, 0f, ClipLength);
                if (m_Playing) m_ClipStart = Clock() - pos; else m_Seek = pos;
            }
        }

        public void Play()
        {
            Refresh();
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (m_Clip == null) return;
            if (m_Paused && m_Playing) { UnPause(); return; }   // Play on a paused source resumes it
            Rebase();
            m_Paused = false;
            m_ClipStart = Clock() - m_Seek;
            m_Seek = 0f;
            m_Playing = true;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Refresh();
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            (m_OneShotEnds ??= new List<float>()).Add(Clock() + clip.length);
        }

        public void Pause()
        {
            Refresh();
            if (m_Paused) return;
            Rebase();
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            Rebase();
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Seek = 0f;
            m_OneShotEnds = null;
        }

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
        {
            AnimationCurve c = type switch
            {
                AudioSourceCurveType.CustomRolloff => m_RolloffCurve,
                AudioSourceCurveType.SpatialBlend => m_SpatialCurve ?? AnimationCurve.Constant(0f, 1f, m_SpatialBlend),
                AudioSourceCurveType.ReverbZoneMix => m_ReverbCurve ?? AnimationCurve.Constant(0f, 1f, 1f),
                _ => m_SpreadCurve ?? AnimationCurve.Constant(0f, 1f, 0f),
            };
            return new AnimationCurve(c.keys);
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            var copy = curve != null ? new AnimationCurve(curve.keys) : null;
            switch (type)
            {
                case AudioSourceCurveType.CustomRolloff: m_RolloffCurve = copy ?? new AnimationCurve(); break;
                case AudioSourceCurveType.SpatialBlend: m_SpatialCurve = copy; break;
                case AudioSourceCurveType.ReverbZoneMix: m_ReverbCurve = copy; break;
                default: m_SpreadCurve = copy; break;
            }
        }
    }
}

// The project only has `using UnityEngine.Audio;`: this one Unity type of that namespace makes the namespace exist.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}
