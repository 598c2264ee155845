// Stand-in for Unity (UnityEngine): audio sources that play, loop and stop; nothing is heard.
using System.Linq;

namespace UnityEngine
{
    /// <summary>A placeholder clip: only its length in seconds is kept.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;

        public float length => m_Length;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;

        float m_PlayedTime;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled)
                return;
            isPlaying = true;
            m_PlayedTime = 0f;
        }

        public void Stop() => isPlaying = false;

        /// <summary>A non-looping play ends after its clip's length; a paused listener holds every source.</summary>
        internal static void StepAll(float deltaTime)
        {
            if (AudioListener.pause)
                return;
            foreach (AudioSource source in Simulation.Live<AudioSource>().Where(s => s.isPlaying && !s.m_Loop).ToList())
            {
                source.m_PlayedTime += deltaTime;
                if (source.m_Clip == null || source.m_PlayedTime >= source.m_Clip.length)
                    source.isPlaying = false;
            }
        }
    }
}
