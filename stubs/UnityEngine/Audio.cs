// Stand-in for the game engine (UnityEngine, UnityEngine.Audio): audio as plain state; a source plays for its clip's length on engine time, nothing is heard. The engine is a host and is not rebuilt.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }

        /// <summary>A clip of the given length; no samples are kept.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float _startTime = float.NegativeInfinity;
        bool _playing;

        [SerializeField] AudioClip m_audioClip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public bool isPlaying
        {
            get
            {
                if (!_playing || clip == null) return false;
                var now = Time.unscaledTime;
                if (now < _startTime) return true;
                if (loop) return true;
                var speed = Mathf.Abs(pitch);
                return speed > 0f && (now - _startTime) * speed < clip.length;
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            _playing = true;
            _startTime = Time.unscaledTime + delay;
        }

        public void Stop() { _playing = false; }

        /// <summary>
        /// Both overloads do nothing here; Unity creates a temporary object with an AudioSource
        /// that plays the clip and destroys it when done.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AudioListener : Behaviour
    {
        static AudioListener() { EngineHost.Resetting += () => volume = 1f; }
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    // Exposed parameters are kept by name.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Accepts any name and returns true; Unity returns false when the mixer exposes no
        /// parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
    }
}
