/*
 * Plays a subclass-defined sound when the attached particle system gains particles and the object
 * lies vertically within the screen. Start wires the game manager's pause, game-over, restart,
 * stage-loaded and stage-completed events to an enable flag that Update checks.
 */
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public abstract class ParticleSystemAudioEmitter : MonoBehaviour
    {
        private int _numberOfParticles;
        private bool _enabled = true;
        private Camera _camera;

        protected ParticleSystem ParticleSystem;
        protected ISoundManager SoundManager;

        private void Start()
        {
            ParticleSystem = GetComponent<ParticleSystem>();
            SoundManager = this.GetSoundManager();
            _camera = this.GetGameManager().Session.GameCamera.Camera;

            var gameManager = this.GetGameManager();
            gameManager.Paused += o => { _enabled = false; };
            gameManager.UnPaused += () => { _enabled = true; };

            gameManager.GameOver += o => { _enabled = false; };
            gameManager.SessionRestarted += o => { _enabled = true; };

            gameManager.StageLoaded += o => { _enabled = true; };
            gameManager.StageCompleted += o => { _enabled = false; };
        }

        private void Update()
        {
            // Fires at most once per frame however many particles appeared. For example, going
            // from 3 to 5 particles plays one sound.
            if (_enabled && ParticleSystem.particleCount > _numberOfParticles)
            {
                // Divides the screen-space y by the screen height, so 0 to 1 means inside the
                // screen vertically.
                var screenPoint = _camera.WorldToScreenPoint(transform.position).y / Screen.height;
                if (screenPoint >= 0 && screenPoint <= 1)
                {
                    PlaySFX();
                }
            }

            // Updated even while disabled, so particles emitted during a pause do not trigger a
            // sound on resume.
            _numberOfParticles = ParticleSystem.particleCount;
        }

        protected abstract void PlaySFX();
    }
}
