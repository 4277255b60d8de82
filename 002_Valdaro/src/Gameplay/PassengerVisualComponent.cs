/*
 * Holds the inspector-assigned renderers, particles, animator, props and audio settings of a
 * pooled passenger visual, and exposes them read-only except for the audio source. Awake builds an
 * audio source pool only when clips and a source exist. Start caches the game camera, which
 * PlayClip uses to vary playback by screen position. The pool hooks park and deactivate the
 * object, then reactivate it.
 */
using System.Collections.Generic;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class PassengerVisualComponent : PoolableNorreVio
    {
        [UsedImplicitly, SerializeField]
        private List<Renderer> _tintRenders;
        [UsedImplicitly, SerializeField]
        private List<Renderer> _additionalIceRenders;
        [UsedImplicitly, SerializeField]
        private GameObject _deathParticles;
        [UsedImplicitly, SerializeField]
        private GameObject _freezeParticles;
        [UsedImplicitly, SerializeField]
        private Animator _animator;
        [UsedImplicitly, SerializeField]
        private GameObject _runningParticles;
        [UsedImplicitly, SerializeField]
        private List<GameObject> _props;
        [UsedImplicitly, SerializeField]
        private Renderer _topMostRenderer;
        [UsedImplicitly, SerializeField]
        private Texture _texture;
        [UsedImplicitly, SerializeField]
        private bool _useTint;
        [UsedImplicitly, SerializeField]
        private AnimationSetupLibrary _animationLibrary;
        [UsedImplicitly, SerializeField]
        private AnimationSettings _animationSettings;
        [UsedImplicitly, SerializeField]
        private bool _faceCameraInLift = true;
        [UsedImplicitly, SerializeField]
        private AudioClipDictionary _clips;
        [UsedImplicitly, SerializeField]
        private AudioSource _audioSource;
        [UsedImplicitly, SerializeField]
        private Vector3 _seatOffset;

        /// <summary>
        /// Stays null when Awake finds no clips or no audio source; PoolNow tolerates that.
        /// </summary>
        private AudioSourcePool _sourcePool;
        private Camera _gameCamera;

        public Vector3 SeatOffset => _seatOffset;

        public bool FaceCameraInLift => _faceCameraInLift;

        public AudioClipDictionary Clips => _clips;

        public List<Renderer> TintRenderers => _tintRenders;

        public List<Renderer> AdditionalIceRenders => _additionalIceRenders;

        public GameObject DeathParticles => _deathParticles;

        public GameObject FreezeParticles => _freezeParticles;

        public Animator Animator => _animator;

        public GameObject RunningParticles => _runningParticles;

        public List<GameObject> Props => _props;

        public Renderer TopMostRenderer => _topMostRenderer;

        public Texture Texture => _texture;

        public bool UseTint => _useTint;

        public AnimationSetupLibrary AnimationLibrary => _animationLibrary;

        public AnimationSettings AnimationSettings => _animationSettings;

        public AudioSource AudioSource
        {
            get => _audioSource;
            set => _audioSource = value;
        }

        public AudioSourcePool SourcePool => _sourcePool;

        [UsedImplicitly]
        private void Awake()
        {
            if (Clips.Count <= 0 || _audioSource == null)
                return;

            _sourcePool = new AudioSourcePool(gameObject, _audioSource.SafeGet());
            // Clips draw their sources from this pool through GetSource.
            _clips.Init(_sourcePool.GetSource);
        }

        [UsedImplicitly]
        private void Start()
        {
            _gameCamera = this.GetGameManager().GameCamera.Camera;
        }

        /// <summary>
        /// The object's viewport x on the game camera, 0 at the left edge and 1 at the right, is
        /// remapped to a pitch of -0.8 to 0.8, so a centred object gets 0. Without a camera, as
        /// before Start runs, the pitch stays 0.
        /// </summary>
        [UsedImplicitly]
        public AudioSource PlayClip(string clipName)
        {
            var pitch = 0f;
            if (_gameCamera != null)
            {
                pitch = FoxUtilities.RemapValue(_gameCamera.WorldToViewportPoint(transform.position).x, 0f, 1f,
                    -.8f,
                    .8f);
            }

            return _clips.SafePlayClip(clipName, pitch);
        }

        /// <summary>
        /// Parents the object under the pool root, deactivates it and stops any audio from its
        /// source pool.
        /// </summary>
        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);
            transform.parent = poolRoot;
            gameObject.SetActive(false);
            _sourcePool?.StopAll();
        }

        /// <summary>
        /// Reactivates the object with its local transform reset and the animator speed set back to
        /// 1, so a speed set during its previous use does not carry over.
        /// </summary>
        public override void ResumePooledObject()
        {
            base.ResumePooledObject();
            transform.ResetLocal();
            gameObject.SetActive(true);
            _animator.speed = 1f;
        }
    }
}
