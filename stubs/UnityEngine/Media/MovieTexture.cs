// Stand-in for Unity's MovieTexture: shows nothing; isPlaying stays true until `duration` seconds of game time have played (or while looping).
// Stand-in addition: the constructor MovieTexture(float duration, AudioClip audioClip = null) (Unity makes them only from imported movie files).
using System;

namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        [SerializeField] float m_Duration;
        [SerializeField] AudioClip m_AudioClip;
        [SerializeField] bool m_Loop;

        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Position, m_StartTime;   // position while paused/stopped; Time.time at position 0 while playing

        public MovieTexture(float duration, AudioClip audioClip = null) { m_Duration = duration; m_AudioClip = audioClip; }

        public float duration => m_Duration;
        public AudioClip audioClip => m_AudioClip;
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isReadyToPlay => true;

        public bool isPlaying
        {
            get
            {
                if (m_Playing && !m_Loop && Time.time - m_StartTime >= m_Duration) { m_Playing = false; m_Position = 0f; }
                return m_Playing;
            }
        }

        public void Play()
        {
            if (isPlaying) return;
            m_StartTime = Time.time - m_Position;
            m_Playing = true;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            float pos = Time.time - m_StartTime;
            m_Position = m_Loop && m_Duration > 0f ? pos % m_Duration : pos;
            m_Playing = false;
        }

        // Stops and rewinds to the start.
        public void Stop()
        {
            m_Playing = false;
            m_Position = 0f;
        }
    }
}
