// Stand-in for the engine's audio: sources keep clip, volume, pitch, time and playing state, mixers keep exposed floats; no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        // Playing follows the frame loop's unscaled clock: the position runs at the pitch, wraps when looping,
        // and a clip that isn't looping stops at its end.
        bool m_Playing;
        float m_StartClock, m_StartPosition;

        float Elapsed => m_StartPosition + (Time.unscaledTime - m_StartClock) * pitch;
        bool Finished => !loop && clip != null && Elapsed >= clip.length;

        public bool isPlaying => m_Playing && !Finished;

        public float time
        {
            get
            {
                if (!m_Playing) return m_StartPosition;
                float t = Mathf.Max(0f, Elapsed);
                if (clip == null || clip.length <= 0f) return t;
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                m_StartPosition = value;
                m_StartClock = Time.unscaledTime;
            }
        }

        public void Play()
        {
            // Restarts a playing source; a stopped one starts from its kept position.
            if (m_Playing) m_StartPosition = 0f;
            m_StartClock = Time.unscaledTime;
            m_Playing = clip != null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop()
        {
            m_Playing = false;
            m_StartPosition = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Exposed = new Dictionary<string, float>();

        // Keeps the value of an exposed parameter; always accepted, as no mixer asset lists them here.
        public bool SetFloat(string name, float value)
        {
            m_Exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_Exposed.TryGetValue(name, out value);
    }
}
