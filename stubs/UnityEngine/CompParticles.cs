// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer: no drawing, but a playing system
// really emits particles (rate per second, lifetime, start speed along the object's forward axis) in game
// time, so particleCount and GetParticles follow it; playOnAwake starts a system once its object is active.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> Created = new List<ParticleSystem>();
        private static readonly HashSet<ParticleSystem> Running = new HashSet<ParticleSystem>();

        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _looping = true;
        [SerializeField] private bool _prewarm;
        [SerializeField] private float _duration = 5f;
        [SerializeField] private float _startLifetime = 5f;
        [SerializeField] private float _startSpeed = 5f;
        [SerializeField] private float _rateOverTime = 10f;
        [SerializeField] private Color _startColor = Color.white;
        [NonSerialized] private readonly List<Particle> _particles = new List<Particle>();
        [NonSerialized] private bool _awoken;
        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private bool _isEmitting;
        [NonSerialized] private float _time;
        [NonSerialized] private float _toEmit;

        static ParticleSystem()
        {
            PlayerLoop.LateTick += AdvanceAll;
        }

        public ParticleSystem()
        {
            Created.Add(this);
        }

        /// <summary>
        /// Unlike Unity's particle, this one carries only age, lifetime and velocity, with no
        /// position or color. Its velocity is set once at emission and never changes.
        /// </summary>
        public struct Particle
        {
            internal float Age;
            internal float Lifetime;

            public Vector3 velocity { get; set; }
        }

        /// <summary>The main module: a view on its system's settings.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            /// <summary>
            /// Only prewarm and startColor are exposed here. Looping, duration, start lifetime,
            /// start speed and rate are set only through serialized fields, whereas Unity exposes
            /// them on its main and emission modules.
            /// </summary>
            public bool prewarm
            {
                get => _system._prewarm;
                set => _system._prewarm = value;
            }

            /// <summary>
            /// Here this is a plain Color, where Unity's startColor is a MinMaxGradient.
            /// </summary>
            public Color startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public MainModule main => new MainModule(this);

        /// <summary>True from Play until Stop, or until a non-looping system has emitted for its duration and its particles have died.</summary>
        public bool isPlaying => _isPlaying;

        public int particleCount => _particles.Count;

        public int GetParticles(Particle[] particles)
        {
            var count = Math.Min(particles.Length, _particles.Count);
            for (var i = 0; i < count; i++)
            {
                particles[i] = _particles[i];
            }
            return count;
        }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                system.StartPlaying();
            }
        }

        /// <summary>Stops emitting; the particles already out live out their lifetime.</summary>
        public void Stop(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                system._isPlaying = false;
                system._isEmitting = false;
            }
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        private void StartPlaying()
        {
            _awoken = true;
            if (_isPlaying)
            {
                return;
            }
            _isPlaying = true;
            _isEmitting = true;
            _time = 0f;
            _toEmit = 0f;
            Running.Add(this);
            if (_prewarm && _looping)
            {
                for (var t = 0f; t < _duration; t += 0.05f)
                {
                    Simulate(0.05f);
                }
            }
        }

        private void Simulate(float deltaTime)
        {
            for (var i = _particles.Count - 1; i >= 0; i--)
            {
                var p = _particles[i];
                p.Age += deltaTime;
                if (p.Age >= p.Lifetime)
                {
                    _particles.RemoveAt(i);
                }
                else
                {
                    _particles[i] = p;
                }
            }
            if (_isEmitting)
            {
                _time += deltaTime;
                _toEmit += _rateOverTime * deltaTime;
                var velocity = (transform != null ? transform.forward : Vector3.forward) * _startSpeed;
                while (_toEmit >= 1f)
                {
                    _toEmit -= 1f;
                    _particles.Add(new Particle { Lifetime = _startLifetime, velocity = velocity });
                }
                if (!_looping && _time >= _duration)
                {
                    _isEmitting = false;
                }
            }
            if (!_isEmitting && _particles.Count == 0)
            {
                _isPlaying = false;
            }
        }

        private static void AdvanceAll()
        {
            Created.RemoveAll(s => s == null);
            foreach (var system in Created.Where(s => !s._awoken && s.gameObject != null && s.gameObject.activeInHierarchy).ToList())
            {
                system._awoken = true;
                if (system._playOnAwake)
                {
                    system.StartPlaying();
                }
            }
            foreach (var system in Running.ToList())
            {
                if (system == null)
                {
                    Running.Remove(system);
                    continue;
                }
                if (!system.gameObject.activeInHierarchy)
                {
                    continue;
                }
                system.Simulate(Time.deltaTime);
                if (!system._isPlaying && system._particles.Count == 0)
                {
                    Running.Remove(system);
                }
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
