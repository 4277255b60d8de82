// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer /
// AudioMixerGroup: plain state, no sound. A source plays from Play until Stop, or until its clip's length has
// passed in unscaled time (a looping source wraps round); each start is logged as the record of what plays
// ("[Audio stand-in] Music plays MainMenuTheme"); a mixer keeps the values set on its parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float _length;

        /// <summary>Seconds; a blank placeholder clip lasts 0 s.</summary>
        public float length => _length;
    }

    public class AudioListener : Behaviour
    {
        /// <summary>The master volume, 0 to 1.</summary>
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        private static readonly HashSet<AudioSource> Playing = new HashSet<AudioSource>();

        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private float _panStereo;
        [SerializeField] private bool _loop;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private Audio.AudioMixerGroup _outputAudioMixerGroup;
        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private bool _isPaused;
        [NonSerialized] private float _time;

        static AudioSource()
        {
            PlayerLoop.LateTick += AdvanceAll;
        }

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => _pitch;
            set => _pitch = value;
        }

        public float panStereo
        {
            get => _panStereo;
            set => _panStereo = Mathf.Clamp(value, -1f, 1f);
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        public bool playOnAwake
        {
            get => _playOnAwake;
            set => _playOnAwake = value;
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get => _outputAudioMixerGroup;
            set => _outputAudioMixerGroup = value;
        }

        /// <summary>False while paused, after Stop, and once a non-looping clip has run its length.</summary>
        public bool isPlaying => _isPlaying && !_isPaused;

        /// <summary>Starts the clip from the beginning, or resumes it after Pause. Without a clip nothing plays.</summary>
        public void Play()
        {
            if (_clip == null)
            {
                return;
            }
            if (!_isPaused)
            {
                _time = 0f;
                Debug.Log($"[Audio stand-in] {name} plays {_clip.name}{(_loop ? " (loop)" : "")}");
            }
            _isPaused = false;
            _isPlaying = true;
            Playing.Add(this);
        }

        public void Stop()
        {
            _isPlaying = false;
            _isPaused = false;
            _time = 0f;
            Playing.Remove(this);
        }

        public void Pause()
        {
            if (_isPlaying)
            {
                _isPaused = true;
            }
        }

        private static void AdvanceAll()
        {
            foreach (var source in Playing.ToList())
            {
                if (source == null || source._clip == null)
                {
                    source?.Stop();
                    Playing.Remove(source);
                    continue;
                }
                if (source._isPaused || !source.enabled || source.gameObject == null || !source.gameObject.activeInHierarchy)
                {
                    continue;
                }
                source._time += Time.unscaledDeltaTime * Math.Abs(source._pitch);
                var length = source._clip.length;
                if (source._time < length)
                {
                    continue;
                }
                if (source._loop)
                {
                    source._time = length > 0f ? source._time % length : 0f;
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        [NonSerialized] private Dictionary<string, float> _values;

        private Dictionary<string, float> Values => _values ??= new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter (decibels for volumes).</summary>
        public bool SetFloat(string name, float value)
        {
            Values[name] = value;
            return true;
        }

        /// <summary>False, with 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return Values.TryGetValue(name, out value);
        }
    }
}
