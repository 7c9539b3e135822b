// Stand-in for Unity's AudioClip: a named clip with a length (no sample data); made with AudioClip.Create.
namespace UnityEngine
{
    /// <summary>
    /// Keeps only sample count, channels and frequency; stream is ignored and no sample data
    /// exists.
    /// </summary>
    public sealed class AudioClip : Object
    {
        int m_Samples, m_Channels, m_Frequency;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new System.ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new System.ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new System.ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
    }
}
