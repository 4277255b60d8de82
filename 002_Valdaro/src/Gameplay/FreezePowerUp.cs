/*
 * A power-up that, once activated, waits for a tap on a platform, freezes that platform for the
 * configured time and places an ice visual over it. Activate starts the tap-polling coroutine.
 * Complete stops that coroutine, unfreezes the active platform and plays the deactivate effects
 * before running the base completion. Tapping the frozen platform again ends the power-up early.
 * Once a platform is active, taps on any other platform are ignored.
 */
using System.Collections;
using System.Linq;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valdaro.Gameplay
{
    using Animation = UnityEngine.Animation;

    public class FreezePowerUp : PowerUpImplementation
    {
        [SerializeField] private Transform _icePlatformTransform;
        [SerializeField] private GameObject _visual;
        [SerializeField] private ParticleSystem _activateParticles, _deactivateParticles;
        [SerializeField] private AnimationClip _activateAnimation, _deactivateAnimation;
        [SerializeField] private Animation _platformAnimation;

        private PowerUpConstants _powerUpConstants;

        private IPlatform _activePlatform;

        private Vector3 _icePlatformPosition, _icePlatformScale;

        /// <summary>
        /// Read from constants loaded in Activate, so it is not usable before activation.
        /// </summary>
        protected override float PowerUpDuration => _powerUpConstants.PassengerFreezeTime;
        protected override bool IsReadyToBeDestroyed { get; set; }

        public override void Activate(IStageSession session, IPowerUp powerUp)
        {
            base.Activate(session, powerUp);
            // Stage offsets are cached here and applied to the ice transform when a platform is
            // tapped.
            _icePlatformPosition = session.Stage.IcePlatformPosOffset;
            _icePlatformScale = session.Stage.IcePlatformSizeOffset;
            
            _powerUpConstants = ContentManager.PowerUps.Constants;
            // The visual stays hidden until a platform is chosen.
            _visual.SetActive(false);
            this.GetSoundManager().PlayClip(AudioClips.Game.PowerUpFreezeActivate);
            
            this.StartCoroutine(CheckForTap);
        }

        protected override void Complete()
        {
            this.StopCoroutine(CheckForTap);
            if (_activePlatform != null)
            {
                _activePlatform.Unfreeze();
            }
            _deactivateParticles.Play();
            _platformAnimation.Play(_deactivateAnimation.name);

            base.Complete();
        }

        private IEnumerator CheckForTap()
        {
            var cam = Session.GameCamera.Camera;
            
            while (true)
            {
                // A tap counts only while no UI element is selected, so presses on the interface
                // do not reach platforms.
                if (Input.GetMouseButton(0) && EventSystem.current.currentSelectedGameObject == null)
                {
                    var pos = Input.mousePosition;
                    // The depth is the negated camera z: for an unrotated camera at z = -10, the
                    // tap is projected 10 units ahead, onto the z = 0 plane.
                    var normalizedPos = cam.ScreenToWorldPoint(
                        new Vector3(pos.x, pos.y, -cam.transform.position.z));

                    //Check collision
                    foreach (var level in ObjectiveSession.Levels)
                    {
                        foreach (var platform in level.Platforms)
                        {
                            // Rect.Contains uses only the x and y of the world point.
                            if (platform.BoundingRect.Contains(normalizedPos))
                            {
                                PlatformTapped(platform);
                                //Wait for the finger to lift before polling for the next tap
                                while (Input.GetMouseButton(0))
                                {
                                    yield return null;
                                }
                            }
                        }
                    }
                }
                
                yield return null;
            }
        }

        private void PlatformTapped(IPlatform platform)
        {
            //Check if we alread activated, then this is the second tap.
            if (_activePlatform != null && platform != _activePlatform)
            {
                return;
            }
            if (_activePlatform != null)
            {
                //When powerup is still running, but platform is tapped, it gets deactivated
                platform.Unfreeze();
                // Complete stops the CheckForTap coroutine that is running this call and plays the
                // deactivate effects.
                Complete();
            }
            else
            {
                //Powerup is consumed and is being applied to platform
                Consume();

                // The power-up object takes the platform's position, rotation and visual scale, so
                // the ice offsets below apply relative to the platform.
                transform.position = platform.Position;
                transform.rotation = platform.Transform.rotation;
                transform.localScale = platform.Visual.Transform.localScale;

                _icePlatformTransform.localPosition = _icePlatformPosition;
                _icePlatformTransform.localScale = _icePlatformScale;
                
                _visual.SetActive(true);

                _activateParticles.Play();
                _platformAnimation.Play(_activateAnimation.name);
                _activePlatform = platform;
                // The platform is frozen for the same duration that drives the completion timer
                // below.
                platform.Freeze(_powerUpConstants.PassengerFreezeTime);
            }

            // Both branches reach this call, which schedules completion after the freeze time.
            CompleteInSeconds(_powerUpConstants.PassengerFreezeTime);
        }
    }
}
