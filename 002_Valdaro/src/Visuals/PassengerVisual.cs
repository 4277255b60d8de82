/*
 * Drives the on-screen body of one passenger. It picks a character prefab that matches the
 * passenger's profile, tints and animates it, and moves it along platforms and into and out of
 * lift seats. It also shows a patience clock, a panic marker and a negative score popup. Gameplay
 * code calls Setup first, then per-frame methods such as Walk, Run, Leave, Enter and Refresh, and
 * reports state changes through StateChanged, which sets animator flags and starts DOTween
 * rotations. Boarding has two steps: Load picks an enter animation and starts a tween or records a
 * start time, and Enter then advances the movement each frame. Destroy kills tweens, returns the
 * pooled model and removes the object, and the _isDestroyed flag makes most later calls return
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.Visuals;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Setup or SetupForCelebration must run before any other member, because nearly every member
    /// reads _currentVisual, _animator or _session, which only those two methods assign.
    /// </summary>
    public class PassengerVisual : NorreVio, IPassengerVisual, IGameComponent
    {
        /// <summary>
        /// Shared passenger constants, read here for the frozen material in Freeze and the material
        /// that UnFreeze puts back on the extra ice renderers.
        /// </summary>
        private static PassengerConstants Constants => ContentManager.Passengers.Constants;
        public Transform Transform => transform;
        public float ActualSpeed => _actualSpeed;
        /// <summary>
        /// Explicit interface members forward to the inherited position properties, so callers
        /// going through the interface read the same values.
        /// </summary>
        Vector3 IPassengerVisual.Position => base.Position;
        Vector3 IPassengerVisual.LocalPosition => base.LocalPosition;
        public Vector3 SeatOffset => _currentVisual.SeatOffset;
        public Animator Animator => _animator;
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Only Setup assigns _topMostRenderer, so Bounds is usable after Setup but not after
        /// SetupForCelebration alone.
        /// </summary>
        public Bounds Bounds => _topMostRenderer.bounds;
        public bool IsDestroyed => _isDestroyed;
        public AudioSourcePool Audio => _currentVisual.SourcePool;
        public IPassenger Passenger => _passenger;
        
        /// <summary>
        /// AssignSeat reparents the passenger under the seat transform, so local position is
        /// measured from the seat origin and arrival means being within 0.005 units of it. Without
        /// a seat this is false, and Exit clears the seat.
        /// </summary>
        public bool HasArrivedAtSeat
        {
            get
            {
                if (_currentSeat == null)
                {
                    return false;
                }

                return Vector3.Distance(LocalPosition, Vector3.zero) < 0.005f;
            }
        }
        
        private float Patience => _passenger.Patience;

        /// <summary>
        /// Child that holds the pooled character model. It is rotated to face the walking
        /// direction, while the root transform is the one that moves.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private Transform _visualTransform;
        [UsedImplicitly, SerializeField]
        private Canvas _uiCanvas;
        [UsedImplicitly, SerializeField]
        private Image _timeImage;
        /// <summary>
        /// Colour that the clock and its border fade to once Refresh finds less than 15% of the
        /// patience left.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private Color _almostDeadFadeColor;
        /// <summary>
        /// Panic marker. Panic treats its active state as "already panicking", and HideHealthUI and
        /// Kill shrink it away.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private GameObject _almostDeadGameObject;
        [UsedImplicitly, SerializeField]
        private Image _deadMark;
        [UsedImplicitly, SerializeField]
        private Image _deadBorder;
        [UsedImplicitly, SerializeField]
        private Image _clockBorder;
        /// <summary>
        /// When set, Panic and WaitingStarted skip their UI changes and the state label is shown.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private bool _showDebugStates;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _stateLabel;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _negativeScoreLabel;
        /// <summary>
        /// Matched by Name against the profile Id to choose the prefab. If no entry matches, Setup
        /// and SetupForCelebration throw.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private List<PassengerVisualSetup> _visualSetups;
        [UsedImplicitly, SerializeField]
        private RendererHandler _monitoredRenderer;
    
        private IPassengerProfile _profile;
        private PassengerVisualComponent _currentVisual;
        /// <summary>
        /// Sign along the x axis, taken from platform directions. It multiplies every translation,
        /// and the code compares it with 1 and -1 to choose mirroring and facing.
        /// </summary>
        private int _direction;
        private bool _isDestroyed;
        private bool _dyingAnimationTriggered;
        private bool _angryTriggered;
        private IStageSession _session;
        private float _actualSpeed;
        /// <summary>
        /// Speed captured on entering ReachedLift and reset to zero on Waiting. Load divides by it,
        /// falling back to 1 when it is near zero.
        /// </summary>
        private float _speedWhenEnteringLift;
        /// <summary>
        /// Session elapsed time when Load ran. Enter uses it to measure progress along the enter
        /// curve.
        /// </summary>
        private float _loadStartingTime;
        private Vector3 _loadingStartPosition;
        private PassengerAnimationData _currentAnimationData;
        private List<int> _idleStates;
        private Animator _animator;
        private List<Renderer> _tintRenderers;
        private Renderer _topMostRenderer;
        private bool _alertFaded;
        private Vector3 _clockBorderStartSize;
        /// <summary>
        /// Which enter animation family Load picked from the animator's Standing and Running flags.
        /// </summary>
        private EnterAnimationState _enterState = EnterAnimationState.EnterFromWalking;
        /// <summary>
        /// Per-passenger factor between 0.8 and 1.2 applied to exit speeds in Leave and Unload, so
        /// passengers leaving together spread out.
        /// </summary>
        private float _exitSpeedRandomValue;
        /// <summary>
        /// Random factor between 0.8 and 1.2 that scales the curve-driven enter distance in Load
        /// and Enter.
        /// </summary>
        private float _landingPositionRandomValue;
        private ISoundManager _soundManager;
        /// <summary>
        /// Kept so that Pause, HideHealthUI and Kill can stop the expiry sound that Refresh
        /// started.
        /// </summary>
        private AudioSource _passengerTimerExpiryAudioSource;
        private IPassenger _passenger;
        private Vector3 _timerStartSize;
        private LiftSeat _currentSeat;
        /// <summary>
        /// Per-instance tinted copy that Setup builds, kept so UnFreeze can restore it after Freeze
        /// swaps in the frozen material.
        /// </summary>
        private Material _tintedMaterial;

        #region Animation IDs

        /// <summary>
        /// Animator parameter names. They must match the parameters defined in the prefab animator
        /// controllers.
        /// </summary>
        private const string WalkAnimationSpeed = "WalkAnimationSpeed";
        private const string RunAnimationSpeed = "RunAnimationSpeed";
        private const string Dying = "Dying";
        private const string Idle = "Idle";
        private const string Running = "Running";
        private const string Riding = "Riding";
        private const string PanicTrigger = "Panic";
        private const string CelebrationTrigger = "Celebrate";

        /// <summary>
        /// Integer parameters that select a clip variant. Setup fills them with a random entry from
        /// the visual's AnimationSettings lists.
        /// </summary>
        private const string CelebrationAnimID = "celebrationAnimID";
        private const string DyingAnimID = "dyingAnimID";
        private const string LiftExitAnimID = "exitFromLiftAnimID";
        private const string IdleAnimID = "idleAnimID";
        private const string ExitTrigger = "Exit";

        private const string WalkNow = "WalkNow";
        private const string RunNow = "RunNow";
        private const string NeutralPose = "NeutralPose";
        private const string Standing = "Standing";
        private const string EnterTrigger = "Enter";
        private const string Mirror = "Mirror";
        private const string EnterState = "EnterState";
        private const string RefuseBoardingTrigger = "RefuseBoarding";

        private const string Turn = "Turn";

        #endregion

        /// <summary>
        /// The score label's resting position, stored the first time a popup runs so that later
        /// popups rise from and return to the same spot.
        /// </summary>
        private bool _playerDeadScoreDefaultLocationStored;
        private Vector3 _playerDeadScoreDefaultLocation;
        private string _stackTraceOnDestroy;
        private IObjectiveSession _objectiveSession;
        private bool _isRefusing;

        /// <summary>
        ///     Called to activate the passenger on the given platform.
        /// </summary>
        /// <param name="session">The stage session that is currently running</param>
        /// <param name="passenger">The passenger.</param>
        /// <param name="platform">The platform the passenger should be placed on.</param>
        /// <param name="direction">The direction of the passenger.</param>
        public void Setup(IStageSession session, IPassenger passenger, IPlatform platform, int direction)
        {
            _passenger = passenger;
            _session = session;
            _profile = passenger.Profile;
            _direction = direction;
            _soundManager = this.GetSoundManager();
            // Per-passenger factor between 0.8 and 1.2 used for every exit speed.
            _exitSpeedRandomValue = Random.Range(0.8f, 1.2f);
            // Remembers the clock's scale so WaitingStarted can restore it after HideHealthUI has
            // shrunk it to zero.
            _timerStartSize = _timeImage.transform.parent.localScale;

            // Looks up the visual setup whose Name equals the profile Id. FirstOrDefault returns
            // null when nothing matches, which the next check turns into an exception.
            var settings = _visualSetups.FirstOrDefault(v => v.Name == _profile.Id);

            if (settings == null)
            {
                throw new InvalidOperationException($"Could not find a matching prefab for {_profile.Id} ");
            }

            // The model comes from the session pool and is parented under _visualTransform.
            // Destroy hands the same component back to the pool.
            _currentVisual = _session.PoolHandler.GetInstance<PassengerVisualComponent>(settings.Prefab, _visualTransform);
        
            if (_currentVisual == null)
            {
                throw new InvalidOperationException("Missing a VisualComponent on " + _profile.Id);
            }

            _idleStates = new List<int>();
            _idleStates = _currentVisual.AnimationSettings.IdleClips;
            _animator = _currentVisual.Animator;
            _tintRenderers = _currentVisual.TintRenderers;
            _topMostRenderer = _currentVisual.TopMostRenderer;
            // Random.Range with int bounds excludes the upper bound, so the index is always valid:
            // for example, a Count of 3 yields 0, 1 or 2. An empty clip list would throw here.
            _animator.SetInteger(LiftExitAnimID, _currentVisual.AnimationSettings.LiftExitClips[Random.Range(0, _currentVisual.AnimationSettings.LiftExitClips.Count)]);
            _animator.SetInteger(CelebrationAnimID, _currentVisual.AnimationSettings.CelebrationClips[Random.Range(0, _currentVisual.AnimationSettings.CelebrationClips.Count)]);
            _animator.SetInteger(DyingAnimID, _currentVisual.AnimationSettings.DyingClips[Random.Range(0, _currentVisual.AnimationSettings.DyingClips.Count)]);
        
            // Builds a new material from the first tint renderer's material so the tint does not
            // alter other passengers. The colour is white when UseTint is off, which leaves the
            // texture colours unchanged. An empty renderer list makes First throw.
            _tintedMaterial = new Material(_tintRenderers.First().material)
            {
                color = _currentVisual.UseTint ? _profile.BaseColor : Color.white, 
                mainTexture = _currentVisual.Texture
            };

            foreach (var prop in _currentVisual.Props)
            {
                prop.SetActive(true);
            }

            foreach (var renderer in _tintRenderers)
            {
                renderer.material = _tintedMaterial;
            }

            // The patience clock stays hidden until WaitingStarted shows it.
            _timeImage.transform.parent.gameObject.SetActive(false);

            // With _direction 1 the animator mirrors and the model looks along negative x; with -1
            // it looks along positive x without mirroring.
            _animator.SetBool(Mirror, _direction == 1);

            _visualTransform.rotation = Quaternion.LookRotation(Vector3.right * -_direction);

            // Passing the current state as both new and old applies that state's animator flags
            // and effects once at spawn.
            StateChanged(passenger.State, passenger.State);

            name = passenger.ToString();
            _timeImage.color = _profile.BaseColor;
            // Stored so the TurnAndEnqueue state can put the clock border back to its original
            // size.
            _clockBorderStartSize = _clockBorder.transform.localScale;
            _stateLabel.gameObject.SetActive(_showDebugStates);
        }
        
        /// <summary>
        /// Lighter setup for the celebration scene. It instantiates the prefab directly rather than
        /// using the pool, and sets up only tint, props, the celebration clip and audio routing.
        /// Members that read _passenger, the clock UI or _topMostRenderer are not prepared by it.
        /// </summary>
        public void SetupForCelebration(IStageSession stageSession, IPassengerProfile profile, AudioMixerGroup endSectionGroup, bool inEndScene)
        {
            _session = stageSession;
            _profile = profile;

            var settings = _visualSetups.FirstOrDefault(v => v.Name == profile.Id);

            if (settings == null)
            {
                throw new InvalidOperationException($"Could not find a matching prefab for {_profile.Id} ");
            }

            var go = Instantiate(settings.Prefab, _visualTransform);
        
            _currentVisual = go.GetComponent<PassengerVisualComponent>();
        
            if (_currentVisual == null)
            {
                throw new InvalidOperationException("Missing a VisualComponent on " + _profile.Id);
            }

            _animator = _currentVisual.Animator;
            _animator.SetInteger(CelebrationAnimID, _currentVisual.AnimationSettings.CelebrationClips[Random.Range(0, _currentVisual.AnimationSettings.CelebrationClips.Count)]);

            _tintRenderers = _currentVisual.TintRenderers;
        
            var material = new Material(_tintRenderers.First().material)
            {
                color = _currentVisual.UseTint ? _profile.BaseColor : Color.white, 
                mainTexture = _currentVisual.Texture
            };

            foreach (var prop in _currentVisual.Props)
            {
                prop.SetActive(true);
            }

            foreach (var renderer in _tintRenderers)
            {
                renderer.material = material;
            }

            // Clears any pending celebration trigger first, then starts the celebration after a
            // random 0 to 2 second delay at 0.9 to 1.1 playback speed, so a crowd of these does
            // not move in sync.
            _animator.ResetTrigger(CelebrationTrigger);
            var delay = Random.Range(0.0f, 2.0f);
            var animSpeed = Random.Range(0.9f, 1.1f);
            _animator.speed = animSpeed;
            Delay(delay, () =>
            {
                _animator.SetTrigger(CelebrationTrigger);
            });

            // The audio pool is optional on a prefab. When it is present, its output is routed to
            // the given mixer group.
            if (_currentVisual.SourcePool != null)
            {
                _currentVisual.SourcePool.SetMixerGroup(endSectionGroup);
            }
        }

        /// <summary>
        /// The fill is 1 - elapsed / (Patience - PanicTime). For example, with Patience 10,
        /// PanicTime 2 and elapsed 6 it is 1 - 6/8 = 0.25, and it drops below 0.15 just after
        /// elapsed 6.8. The alert then runs once, guarded by _alertFaded.
        /// </summary>
        public void Refresh(float deltaTime, PassengerState state, float elapsed)
        {
            float remaining = 1 - elapsed / (Patience - _session.PassengerConstants.PanicTime);
        
            if (_timeImage == null)
            {
                return;
            }
        
            _timeImage.fillAmount = remaining;
        
            if (remaining < 0.15f && !_alertFaded)
            {
                if (_session.CurrentObjective.Objective.UsePatience)
                {
                    // Maps the passenger's viewport x (0 at the left edge, 1 at the right) to a
                    // stereo pan from -0.8 to 0.8, so a passenger in the centre pans to 0.
                    var pan = FoxUtilities.RemapValue(_session.GameCamera.Camera.WorldToViewportPoint(transform.position).x, 0, 1, -0.8f, 0.8f, false, true);
                    _passengerTimerExpiryAudioSource = _soundManager.PlayClipWithPan("PassengerTimerExpiry", pan);
                }

                _clockBorder.DOColor(_almostDeadFadeColor, 0.7f);
                _timeImage.DOColor(_almostDeadFadeColor, 0.7f);
                _alertFaded = true;
            }
        }

        /// <summary>
        /// The marker's active state makes repeat calls return at once, and the Dying trigger is
        /// set at most once per passenger. In debug mode the animation still plays but the UI is
        /// left alone.
        /// </summary>
        public void Panic(float remaingTime)
        {
            if (_almostDeadGameObject.activeSelf)
            {
                return;
            }
        
            if (!_dyingAnimationTriggered)
            {
                _animator.SetTrigger(Dying);
                _dyingAnimationTriggered = true;
            }
        
            if (_showDebugStates)
            {
                return;
            }

            _timeImage.transform.parent.gameObject.SetActive(false);
            _almostDeadGameObject.SetActive(true);
            // Swaps the clock for the panic marker and gives the marker a short punch-scale pop.
            _almostDeadGameObject.transform.DOPunchScale(new Vector3(0.15f, 0.15f, 1), 0.5f, 4);
        }

        /// <summary>
        /// Triggers are sent only while the animator's parent object is active, so bodies that have
        /// been hidden receive none.
        /// </summary>
        public void ClosePassengerInPanic(IPassenger panicingPassenger)
        {
            if (_animator.transform.parent.gameObject.activeSelf)
            {
                _animator.SetTrigger(PanicTrigger);
            }
        }

        public void ClosePassengerDied(IPassenger dyingPassenger)
        {
            if (_animator.transform.parent.gameObject.activeSelf)
            {
                _animator.SetTrigger(WalkNow);
            }
        }

        /// <summary>
        /// Only records the new direction. StateChanged's TurnAndEnqueue case turns the model using
        /// _direction, so it sees the new value only if this runs first.
        /// </summary>
        public void TurnAndEnqueue(IPlatform platform)
        {
            _direction = platform.Direction;
        }

        /// <summary>
        /// Passengers already leaving are left alone. Those not on the top floor are destroyed at
        /// once. The rest turn around, run off screen and are destroyed when the move completes.
        /// </summary>
        public void Hibernate()
        {
            if (_isDestroyed || _passenger.State == PassengerState.ExitingLift || _passenger.State == PassengerState.WalkingAway)
            {
                return;
            }
        
            if (!_passenger.Platform.IsTopFloor)
            {
                Destroy();
                return;
            }
        
            // Faces along +_direction, the opposite of the facing that Setup used, so the
            // passenger turns back the way it came.
            var angle = Quaternion.LookRotation(Vector3.right * _direction, Vector3.up).eulerAngles;

            _visualTransform.DORotate(angle, 0.2f).SetEase(Ease.InOutSine);
            _animator.SetTrigger(NeutralPose);
            _animator.SetBool(Running, true);
            _animator.SetTrigger(RunNow);
            _animator.SetBool(Mirror, _direction == -1);
            _animator.SetFloat("Offset", _direction == -1 ? 0.5f : 0);

            // Duration grows with the distance to the off-screen edge, clamped to at least 1. For
            // example, OutsideViewDistance 10 and local x 4 give a distance of 6 and a 9 second
            // run. The target for _direction 1 is world x -12.
            var walkDistance = _session.GameCamera.OutsideViewDistance - transform.localPosition.x;

            if (walkDistance < 1)
            {
                walkDistance = 1;
            }

            transform
                .DOMoveX(-_direction * _session.GameCamera.OutsideViewDistance - _direction * 2, walkDistance * 1.5f, false)
                .OnComplete(Destroy);
        }

        /// <summary>
        /// Unity's parent setter keeps the world position, so the passenger keeps its place and its
        /// local position becomes its offset from the seat.
        /// </summary>
        public void AssignSeat(LiftSeat liftSeat)
        {
            _currentSeat = liftSeat;
            transform.parent = liftSeat.Transform;
        }

        public void RefuseBoarding()
        {
            _animator.SetTrigger(RefuseBoardingTrigger);
        }

        /// <summary>
        /// Speed is capped by the passenger in front so the queue never overtakes. For example, own
        /// speed 2, front speed 1.5, deltaTime 0.1 and _direction -1 give a translation of -0.15
        /// before the session multiplier.
        /// </summary>
        public void Walk(float deltaTime, IPassenger passengerInFront)
        {
            var mySpeed = _passenger.WalkSpeed;

            if (passengerInFront != null)
            { 
                mySpeed = Mathf.Min(mySpeed, passengerInFront.WalkSpeed);
            }
            
            var translation = mySpeed * deltaTime * _direction;

            Move(translation, deltaTime);
        }


        /// <summary>
        /// Same as Walk but with run speeds, again capped by the passenger in front.
        /// </summary>
        public void Run(float deltaTime, IPassenger passengerInFront)
        {
            var mySpeed = _passenger.RunSpeed;

            if (passengerInFront != null)
            {
                mySpeed = Mathf.Min(mySpeed, passengerInFront.RunSpeed);
            }
            
            var translation = mySpeed * deltaTime * _direction;

            Move(translation, deltaTime);
        }

        /// <summary>
        /// Runs toward the platform end at the passenger's own run speed, ignoring anyone in front,
        /// and stops moving once the end is reached.
        /// </summary>
        public void PrepareForBoarding(float deltaTime, bool reachedPlatformEnd)
        {
            if (reachedPlatformEnd)
            {
                return;
            }

            var translation = _passenger.RunSpeed * deltaTime * _direction;

            Move(translation, deltaTime);
        }

        public void UnsuccessfulBoarding(ILift lift)
        {
        }

        /// <summary>
        /// Shrinks the panic marker and the clock to zero scale over 0.3 seconds and then
        /// deactivates them. WaitingStarted and TurnAndEnqueue restore the scales.
        /// </summary>
        private void HideHealthUI()
        {
            if (IsDestroyed)
            {
                return;
            }

            if (_passengerTimerExpiryAudioSource != null)
            {
                _passengerTimerExpiryAudioSource.Stop();
            }

            _almostDeadGameObject.transform.DOScale(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                _almostDeadGameObject.SetActive(false);
            });

            _timeImage.transform.parent.transform.DOScale(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                _timeImage.transform.parent.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// The single place that moves the root on platforms. The animation rates follow the real
        /// speed: translation 0.15 over deltaTime 0.1 with multiplier 2 gives a speed of 3, and a
        /// walk reference value of 1.5 then gives a walk animation rate of 2.
        /// </summary>
        private void Move(float translation, float deltaTime)
        {
            _actualSpeed = Mathf.Abs(translation / deltaTime) * _session.SpeedMultiplier;

            // Transform.Translate defaults to local space, so the move is along the root's own x
            // axis scaled by the session multiplier.
            transform.Translate(translation * _session.SpeedMultiplier, 0, 0);

            _animator.SetFloat(WalkAnimationSpeed, _actualSpeed / _session.PassengerConstants.WalkSpeedReferenceValue);
            _animator.SetFloat(RunAnimationSpeed, _actualSpeed / _session.PassengerConstants.RunSpeedReferenceValue);
        }

        /// <summary>
        /// Chooses one of the visual's idle clips at random, with an index from 0 up to Count - 1.
        /// </summary>
        public void RandomIdleState()
        {
            _animator.SetInteger(IdleAnimID, _idleStates[Random.Range(0, _idleStates.Count)]);
        }

        /// <summary>
        /// Stored for Leave, which checks whether the objective is completed while the session is
        /// paused.
        /// </summary>
        public void StartObjective(IObjectiveSession session)
        {
            _objectiveSession = session;
        }
        
        /// <summary>
        /// Freezes the animator and both transforms' tweens, and stops the expiry sound, which
        /// Resume does not restart.
        /// </summary>
        public void Pause()
        {
            if (IsDestroyed)
            {
                return;
            }
            
            _animator.speed = 0;
            _visualTransform.DOPause();
            transform.DOPause();

            if (_passengerTimerExpiryAudioSource != null)
            {
                _passengerTimerExpiryAudioSource.Stop();
            }
        }

        /// <summary>
        /// A frozen passenger stays paused until it is unfrozen. Otherwise the animator speed is
        /// set to exactly 1, replacing any earlier custom speed.
        /// </summary>
        public void Resume()
        {
            if (IsDestroyed || _passenger.IsFrozen)
            {
                return;
            }
            
            _animator.speed = 1;
            _visualTransform.DOPlay();
            transform.DOPlay();
        }

        public void Revive(IReviveData data)
        {
        }

        /// <summary>
        /// A restart removes this visual completely rather than resetting it.
        /// </summary>
        public void Restart()
        {
            Destroy();
        }

        /// <summary>
        ///     Called when an objective is completed.
        /// </summary>
        /// <param name="data">The data.</param>
        public void FinishObjective(IObjectiveCompletedData data)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            // Each step is null-conditional because the model or its audio pool may be missing.
            _currentVisual?.SourcePool?.StopAll();
            HideHealthUI();
        }

        /// <summary>
        ///     Called when the stage is won.
        /// </summary>
        /// <param name="data">The data.</param>
        public void FinishStage(IStageCompletedData data)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            _currentVisual?.SourcePool?.StopAll();
            HideHealthUI();
        }

        /// <summary>
        ///     Called when an objective fails.
        /// </summary>
        /// <param name="failedData">The failed data.</param>
        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            // Because && binds tighter than ||, this freezes everyone except passengers exiting
            // the lift or walking away, and it freezes those too when they are confused.
            if (_passenger.State != PassengerState.ExitingLift && _passenger.State != PassengerState.WalkingAway || _passenger.IsConfused)
            {
                _animator.speed = 0;
                _visualTransform.DOPause();
                transform.DOPause();
            }

            HideHealthUI();
            _currentVisual?.SourcePool?.StopAll();
        }

        /// <summary>
        /// Safe to call more than once; after the first call it returns at once. Tweens on the
        /// root, the UI and every child component are killed before the model is returned to the
        /// pool, so no tween keeps running on the pooled object. _isDestroyed is set before the
        /// object is destroyed, so delayed callbacks that check it do nothing.
        /// </summary>
        public void Destroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            
            transform.DOKill(false);
            _negativeScoreLabel.transform.DOKill();
            _negativeScoreLabel.DOKill();
            _almostDeadGameObject.transform.DOKill();
            _timeImage.transform.parent.transform.DOKill();

            var components = transform.GetComponentsInChildren<Component>();

            foreach (var component in components)
            {
                component.DOKill();
            }
            
            _isDestroyed = true;
            _session.PoolHandler.AddInstanceToPool(_currentVisual);
            // Passing gameObject resolves to UnityEngine.Object.Destroy, which destroys the whole
            // passenger object rather than calling this method again.
            Destroy(gameObject);
        }

        //Sets the passenger to leaving mode
        public void Leave(float deltaTime, IPlatform platform)
        {
            // While the session is paused, leaving continues only once the objective is completed.
            if (_isDestroyed || _session.IsPaused && !_objectiveSession.IsCompleted)
            {
                return;
            }

            _direction = -platform.Direction;
        
            // Leaving speed is the run speed times ExitSpeedMultiplier times the per-passenger
            // random factor, moving opposite to the platform's direction.
            float walkDist = _passenger.RunSpeed * _session.PassengerConstants.ExitSpeedMultiplier * deltaTime * -platform.Direction * _exitSpeedRandomValue;

            Move(walkDist, deltaTime);
        
            // Footstep volume fades from LastSpecifiedVolume at the platform end to 0 at |x| = 5.
            float volume = FoxUtilities.RemapValue(Mathf.Abs(Position.x), GameConstants.EndOfPlatform, 5, _currentVisual.Clips.LastSpecifiedVolume, 0.0f, false,true);
            _currentVisual.SourcePool?.SetVolumeMultiplier(volume);

            // While the objective is active and running, a confused passenger is never removed off
            // screen.
            if (_passenger.IsConfused && _session.CurrentObjective.IsActiveAndRunning)
            {
                return;
            }

            // Destroyed once more than one unit past the camera's outside-view distance on either
            // side.
            if (Mathf.Abs(Position.x) > _session.GameCamera.OutsideViewDistance + 1)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Renderers whose names contain "Eyes" keep their material. The materials are swapped
        /// before the particle check, so a missing particle prefab throws with the frozen look
        /// already applied.
        /// </summary>
        public void Freeze()
        {
            foreach (var renderer in _tintRenderers)
            {
                if (renderer.name.Contains("Eyes"))
                {
                    continue;
                }
                renderer.material = Constants.FrozenMaterial;
            }

            foreach (var additionalRenderer in _currentVisual.AdditionalIceRenders)
            {
                additionalRenderer.material = Constants.FrozenMaterial;
            }

            if (_currentVisual.FreezeParticles == null)
            {
                throw new MissingReferenceException($"The passenger visual with name {_currentVisual} is missing freeze particles.");
            }
            
            // Freeze particles are parented to the passenger and raised 0.5 units in local y.
            var go = Instantiate(_currentVisual.FreezeParticles, _currentVisual.transform.position, Quaternion.identity, Transform);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y + 0.5f, go.transform.localPosition.z);
        }

        /// <summary>
        /// Plays the same particle burst, then puts the tinted copy back on the tint renderers and
        /// the car material on the extra ice renderers.
        /// </summary>
        public void UnFreeze()
        {
            var go = Instantiate(_currentVisual.FreezeParticles, _currentVisual.transform.position, Quaternion.identity, Transform);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y + 0.5f, go.transform.localPosition.z);

            foreach (var tintRenderer in _tintRenderers)
            {
                tintRenderer.material = _tintedMaterial;
            }

            foreach (var additionalRenderer in _currentVisual.AdditionalIceRenders)
            {
                additionalRenderer.material = Constants.CarMaterial;
            }
        }

        /// <summary>
        /// Plays the death burst, shows the score change, hides the body at once, and removes
        /// everything two seconds later.
        /// </summary>
        public void Kill()
        {
            if (_passengerTimerExpiryAudioSource != null)
            {
                _passengerTimerExpiryAudioSource.Stop();
            }

            var deathGo = Instantiate(_currentVisual.DeathParticles, _currentVisual.transform.position, _currentVisual.transform.rotation, Transform);
            var score = 0;

            // Endless stages show the negative passenger weight in a 40-point font. Other stages
            // show the fixed died bonus from the session constants.
            if (_session.Stage.IsEndlessModeStage)
            {
                _negativeScoreLabel.fontSize = 40;
                score = 0 - Passenger.Type.Weight;
            }
            else
            {
                score = _session.Constants.ScoreBonuses.PassengerDied;
            }
            
            AnimateNegativeScore(score);
            
            foreach (var particle in deathGo.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                
                // For particle renderers whose names start with "Flying", the y component of the
                // body's local rotation quaternion replaces the particle's own y component, and
                // the other three components are kept.
                if (particle.name.StartsWith("Flying"))
                {
                    var currentParticle = particle.transform;
                    
                    
                    currentParticle.localRotation = new Quaternion(
                        currentParticle.localRotation.x,
                        _visualTransform.localRotation.y,
                        currentParticle.localRotation.z,
                        currentParticle.localRotation.w);
                }
            }

            // Dropping the last character of "Explode1" gives "Explode", so any clip whose key
            // contains that word is a candidate. Count enumerates the lazy query, and a random
            // match is played with the same screen-position pan as Refresh.
            var explode = "Explode1".Remove("Explode1".Length - 1);

            var sounds = _currentVisual.Clips
                .Where(c => c.Key.Contains(explode))
                .Select(c => c.Value);

            if (sounds.Count() > 0)
            {
                var pan = FoxUtilities.RemapValue(_session.GameCamera.Camera.WorldToViewportPoint(transform.position).x, 0, 1, -0.8f, 0.8f, false, true);
                _soundManager.PlayClipWithPan(sounds.GetRandomElement(), pan);
            }

            // Hiding the body makes ClosePassengerInPanic and ClosePassengerDied skip their
            // triggers, assuming the animator sits under this object.
            _visualTransform.gameObject.SetActive(false);

            _almostDeadGameObject.transform.DOScale(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                _almostDeadGameObject.SetActive(false);
            });

            Delay(2.0f, () =>
            {
                Destroy(deathGo);
                Destroy();
            });
        }

        /// <summary>
        /// Reparenting keeps the world position, so the local position read afterwards is relative
        /// to the platform. The target x is SafeEndOfPlatform + 0.05, with a random z between -0.25
        /// and 0.45 times _direction.
        /// </summary>
        public void Unload(IPlatform platform)
        {
            if (HasBeenDestroyed())
            {
                return;
            }

            Transform.parent = platform.Transform;
            transform.DOKill(false);

            Vector3 positionWanted = transform.localPosition;
            positionWanted.z = Random.Range(-0.25f, 0.45f) * _direction;
            positionWanted.x = platform.SafeEndOfPlatform + 0.05f;
        
            // Time is distance over exit speed. For example, a distance of 3 with RunSpeed 2,
            // ExitSpeedMultiplier 1.5, a random factor of 1 and multiplier 1 gives speed 3 and a 1
            // second move, which starts after 0.15 seconds.
            var dist = Mathf.Abs(positionWanted.x - transform.localPosition.x);
            var platformSpeed = _passenger.RunSpeed * _session.PassengerConstants.ExitSpeedMultiplier * _exitSpeedRandomValue * _session.SpeedMultiplier;
            var timeWanted = dist / platformSpeed;

            transform.DOLocalMove(positionWanted, timeWanted).SetEase(Ease.Linear).SetDelay(0.15f);
            _animator.SetFloat(RunAnimationSpeed, platformSpeed / _session.PassengerConstants.RunSpeedReferenceValue);
        }

        /// <summary>
        /// Resets what HideHealthUI and Refresh changed, namely the marker scale, clock scale and
        /// colours, then shows the clock with a small pop.
        /// </summary>
        public void WaitingStarted()
        {
            if (_showDebugStates)
            {
                return;
            }
            _almostDeadGameObject.transform.localScale = Vector3.one;
            _timeImage.transform.parent.localScale = _timerStartSize;
            _clockBorder.color = Color.white;
            _timeImage.color = _profile.BaseColor;
            _timeImage.transform.parent.gameObject.SetActive(true);
            _timeImage.transform.parent.transform.DOPunchScale(new Vector3(0.05f, 0.05f, 1), 0.5f, 4);
        }

        private void PlayerDeadScoreStoreDefaultLocation()
        {
            if (_playerDeadScoreDefaultLocationStored)
            {
                return;
            }

            _playerDeadScoreDefaultLocationStored = true;
            _playerDeadScoreDefaultLocation = _negativeScoreLabel.transform.localPosition;
        }
        
        /// <summary>
        /// Pops the label from scale 0 to 1 while it rises 10 units and fades in over 0.5 seconds,
        /// then shrinks, sinks back to the stored position and fades out over 1 second. Moving
        /// relative to the stored position, not the current one, keeps repeated popups from
        /// drifting.
        /// </summary>
        private void AnimateNegativeScore(int score)
        {
            _negativeScoreLabel.alpha = 0f;
            _negativeScoreLabel.SetText(score);

            PlayerDeadScoreStoreDefaultLocation();

            var defaultPosition = _playerDeadScoreDefaultLocation;
            _negativeScoreLabel.transform.localScale = Vector3.zero;
            
            _negativeScoreLabel.transform.DOScale(Vector3.one, 0.5f).OnComplete(() =>
            {
                _negativeScoreLabel.transform.DOScale(0.0f, 1);
            });
            _negativeScoreLabel.transform.DOLocalMoveY(defaultPosition.y + 10, 0.5f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                _negativeScoreLabel.transform.DOLocalMoveY(defaultPosition.y, 1).SetEase(Ease.InOutSine);
            });
            _negativeScoreLabel.DOFade(1, 0.5f).OnComplete(() =>
            {
                _negativeScoreLabel.DOFade(0, 1);
            });
        }


        /// <summary>
        /// After the state-specific changes, every state change sets the patience canvas visibility
        /// from the current objective and resets _actualSpeed to zero. Unknown states throw.
        /// </summary>
        public void StateChanged(PassengerState newState, PassengerState oldState)
        {
            switch (newState)
            {
                case PassengerState.Walking:
                    _currentVisual.RunningParticles.SetActive(false);
                    _animator.SetBool(Running, false);
                    _animator.SetBool(Standing, false);
                    break;
                
                case PassengerState.Running:
                    // Coming out of the queue, the passenger is started with the WalkNow trigger
                    // and Running left false; from any other state it switches to running with
                    // dust particles.
                    if (oldState == PassengerState.Queued)
                    {
                        _animator.SetTrigger(WalkNow);
                        _animator.SetBool(Running, false);
                        _animator.SetBool(Standing, false);
                    }
                    else
                    {
                        _animator.SetBool(Running, true);
                        _animator.SetBool(Standing, false);
                        _currentVisual.RunningParticles.SetActive(true);
                    }
                    
                    break;

                case PassengerState.Queued:
                    _animator.SetBool(Standing, true);
                    _animator.SetBool(Running, false);
                    _animator.SetTrigger(Idle);
                    break;

                case PassengerState.Waiting:
                    // Reset so that a Load without a prior ReachedLift falls back to speed 1.
                    _speedWhenEnteringLift = 0;
                    _animator.SetBool(Standing, true);
                    _animator.SetBool(Running, false);
                    _animator.SetTrigger(Idle);
                    break;
            
                // Turns to face away from the lift, then after a random 0 to 0.75 second pause
                // fires the exit animation. The callbacks check confusion, destruction and
                // animator activity first, because the rotation and delay can finish after the
                // passenger is gone.
                case PassengerState.ExitingLift:
                    _visualTransform.DOKill();
                    var walkAngle = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up).eulerAngles;
                    _animator.SetBool(Running, true);
                    _animator.SetBool(Standing, false);
                    MirrorDelayed(RunNow);
                    _visualTransform.DOKill();
                    _visualTransform.DORotate(walkAngle, 0.2f).SetEase(Ease.InOutSine).OnComplete(() =>
                    {
                        if (!_passenger.IsConfused && !_isDestroyed)
                        {
                            Delay(Random.Range(0.0f, 0.75f), () =>
                            {
                                if (_animator.gameObject.activeSelf && !_isDestroyed)
                                {
                                    _animator.SetTrigger(ExitTrigger);
                                }
                            });
                        }
                    });
                    break;

                case PassengerState.EnteringLift:
                    _animator.SetBool(Standing, false);
                    _currentVisual.RunningParticles.SetActive(false);
                    break;

                case PassengerState.RidingLift:
                    // Models flagged to face the camera in the lift rotate to zero over 0.3
                    // seconds.
                    if (_currentVisual.FaceCameraInLift)
                    {
                        _visualTransform.DORotate(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InOutSine);
                    }

                    _animator.SetBool(Standing, true);
                    _animator.SetTrigger(Riding);
                    break;

                case PassengerState.WalkingAway:
                    // Turns to face -_direction. Mirroring and a half-cycle animation offset apply
                    // only when _direction is 1.
                    var angle = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up).eulerAngles;
                    _visualTransform.DORotate(angle, 0.2f).SetEase(Ease.InOutSine);
                    _animator.SetBool(Mirror, _direction == 1);
                    _animator.SetFloat("Offset", _direction == 1 ? 0.5f : 0);
                    break;

                case PassengerState.ReachedLift:
                    // Captured here because StateChanged zeroes _actualSpeed right afterwards, and
                    // Load needs this value.
                    _speedWhenEnteringLift = ActualSpeed;
                    break;

                case PassengerState.Celebrating:
                    // Stops all movement tweens, then starts the celebration after a random 0 to
                    // 0.7 second delay so neighbours do not act in sync.
                    transform.DOKill();
                    _visualTransform.DOKill();
                    _animator.SetTrigger(Idle);
                   
                    var randomStart = Random.Range(0f, 0.7f);
                    
                    Delay(randomStart, () =>
                    {
                        _animator.SetTrigger(CelebrationTrigger);
                    });
                    
                    break;

                case PassengerState.TurnAndEnqueue:
                    // Restores the clock UI to its starting size and colours and turns the model
                    // to face -_direction.
                    _almostDeadGameObject.transform.localScale = Vector3.one;
                    _clockBorder.transform.localScale = _clockBorderStartSize;
                    _clockBorder.color = Color.white;
                    _timeImage.color = _profile.BaseColor;
                    var angleWanted = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up).eulerAngles;
                    MirrorDelayed(RunNow);
                    _visualTransform.DOLocalRotate(angleWanted, 0.2f).SetEase(Ease.InOutSine).OnComplete(() =>
                    {
                    });
                    
                    break;
                case PassengerState.Inactive:
                case PassengerState.Dying:
                case PassengerState.PrepareForBoarding:
                    break;

                // Resume itself returns early while the passenger is still frozen.
                case PassengerState.Frozen:
                    Pause();
                    break;
                
                case PassengerState.Unfrozen:
                    Resume();
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }

            _uiCanvas.gameObject.SetActive(_session.CurrentObjective.Objective.UsePatience);
            _actualSpeed = 0;
        }

        /// <summary>
        /// Sends NeutralPose at once, then after the delay (0.1 seconds by default) the target
        /// trigger together with the Mirror flag and offset for the current _direction.
        /// </summary>
        private void MirrorDelayed(string targetTrigger, float delay = 0.1f)
        {
            _animator.SetTrigger(NeutralPose);
            Delay(delay, () =>
            {
                _animator.SetTrigger(targetTrigger);
                _animator.SetBool(Mirror, _direction == 1);
                _animator.SetFloat("Offset", _direction == 1 ? 0.5f : 0);
            });
        }

        /// <summary>
        /// A call on a destroyed passenger is reported to analytics rather than thrown, and true is
        /// returned so the caller can skip its work.
        /// </summary>
        private bool HasBeenDestroyed()
        {
            if (!_isDestroyed)
            {
                return false;
            }

            var exception = new InvalidOperationException($"Trying to access {_profile.Id} passenger when it's already destroyed. Current state is {_passenger.State}");
            _session.AnalyticsHandler.ReportException(exception);
            return true;
        }
        
        /// <summary>
        /// Boarding setup, called once before Enter runs each frame. It reads Standing and Running
        /// from the animator, so it must follow the state change that set them.
        /// </summary>
        public void Load()
        {
            _loadingStartPosition = LocalPosition;
            
            HideHealthUI();

            _enterState = EnterAnimationState.EnterFromStanding;

            // Standing wins; otherwise Running chooses running and anything else chooses walking.
            if (!_animator.GetBool(Standing))
            {
                _enterState = _animator.GetBool(Running) ? EnterAnimationState.EnterFromRunning : EnterAnimationState.EnterFromWalking;
            }

            float distance = Mathf.Abs(transform.localPosition.x);

            var speed = _speedWhenEnteringLift;

            // Speeds below 0.01 are replaced by 1. For example, a distance of 2 at speed 4 gives a
            // 0.5 second tween.
            if (Math.Abs(speed) < 0.01f)
            {
                speed = 1;
            }
            var timeWanted = distance / speed;

            _loadStartingTime = _session.ElapsedTime;
            IsLoading = true;

            // First throws when the animation library has no setup for the chosen enter state.
            var setup = _currentVisual.AnimationLibrary.Setups.First(s => s.Animation == _enterState);

            var idClips = new List<int>();
        
            switch (_enterState)
            {
                case EnterAnimationState.EnterFromStanding:
                    // The EnterState integer codes used are 0 for running, 1 for standing and 2
                    // for walking.
                    _animator.SetInteger(EnterState, 1);
                    idClips = _currentVisual.AnimationSettings.EnterFromStandingClips;
                    break;
                
                case EnterAnimationState.EnterFromRunning:
                    _animator.SetInteger(EnterState, 0);
                    idClips = _currentVisual.AnimationSettings.EnterFromRunningClips;
                    break;
                
                case EnterAnimationState.EnterFromWalking:
                    _animator.SetInteger(EnterState, 2);
                    idClips = _currentVisual.AnimationSettings.EnterFromWalkingClips;
                    break;
                 
                default:
                    throw new InvalidOperationException("EnterState not found: " + _enterState);
            }

            // The stage with Id "Tutorial" always uses enter animation 10; other stages pick a
            // random clip from the list for the enter state.
            if (_session.Stage.Id == "Tutorial")
            {
                _currentAnimationData = setup.Animations.First(s => s.AnimationNumber == 10);
                _animator.SetInteger(setup.RandomIndexName, 10);
            }
            else
            {
                var animationIndex = idClips[Random.Range(0, idClips.Count)];
                _currentAnimationData = setup.Animations.First(s => s.AnimationNumber == animationIndex);
                _animator.SetInteger(setup.RandomIndexName, animationIndex);
            }
        
            _animator.SetTrigger(EnterTrigger);
        
            if (_currentAnimationData == null)
            {
                throw new InvalidOperationException("No animation data found for: " + setup.Animation);
            }
            
            switch (_currentAnimationData.Type)
            {
                case EnterAnimationType.ControlledByCurve:
                    _animator.SetFloat(WalkAnimationSpeed, ActualSpeed / _session.PassengerConstants.WalkSpeedReferenceValue);
                    _landingPositionRandomValue = Random.Range(0.8f, 1.2f);
                    // The seat tween covers whatever distance is left after the curve's scaled
                    // distance. For example, |x| 2 with CurrentDistance 1.5 and factor 1 leaves
                    // 0.5, and at speed 1 that gives |0.5 / 1 * 2| = 1 second, never less than
                    // 0.5. A negative value means the curve carries the passenger past the seat.
                    var walkBackDistance = Mathf.Abs(transform.localPosition.x) - _currentAnimationData.CurrentDistance * _landingPositionRandomValue;
                    var sizingSpeed = Mathf.Abs(walkBackDistance / speed * 2.0f);

                    if (sizingSpeed < 0.5)
                    {
                        sizingSpeed = 0.5f;
                    }

                    // The seat tween starts after BoardingDelay plus 0.2 seconds. When the
                    // remainder is under 0.1 the model turns to face the camera; when it is
                    // negative the model's y angle is set from its local y position plus 45 times
                    // _direction.
                    transform.DOLocalMove(Vector3.zero, sizingSpeed).SetEase(Ease.Linear).SetDelay(_currentAnimationData.BoardingDelay + 0.2f).OnStart(() =>
                    {
                        if (!_currentVisual.FaceCameraInLift)
                        {
                            return;
                        }
       
                        if (Mathf.Abs(walkBackDistance) < 0.1)
                        {
                            _visualTransform.DORotate(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InOutSine);
                        }
                        else if (walkBackDistance < 0)
                        {
                            _visualTransform.DORotate(new Vector3(0, _visualTransform.localPosition.y + 45 * _direction, 0), 0.25f).SetEase(Ease.Linear);
                        }
                    });
                    break;
                
                case EnterAnimationType.ControlledByTween:
                    _animator.SetBool(Running, false);
                    _animator.SetFloat(WalkAnimationSpeed, ActualSpeed / _session.PassengerConstants.WalkSpeedReferenceValue);
                    // In this mode the tween moves straight to the seat over distance / speed, and
                    // IsLoading clears after BoardingDelay.
                    transform.DOLocalMove(Vector3.zero, timeWanted).SetEase(Ease.Linear);
                    
                    Delay(_currentAnimationData.BoardingDelay, () =>
                    {
                        IsLoading = false;
                    });
                    break;
                
                default:
                    throw new InvalidOperationException("Enter Animation Type not found: " + _currentAnimationData.Type);
            }
        }

        /// <summary>
        /// Per-frame boarding step after Load. The curve mode moves the passenger itself, while the
        /// tween mode only updates the walk animation rate.
        /// </summary>
        public void Enter(float deltaTime)
        {
            if (HasBeenDestroyed())
            {
                return;
            }

            switch (_currentAnimationData.Type)
            {
                case EnterAnimationType.ControlledByCurve:
                    _actualSpeed = Math.Abs(_passenger.WalkSpeed * _session.SpeedMultiplier);
                    _animator.SetFloat(WalkAnimationSpeed, ActualSpeed / _session.PassengerConstants.WalkSpeedReferenceValue);
                    _animator.SetBool(Running, false);

                    // Progress is the time since Load divided by BoardingDelay. For example, 0.5
                    // seconds into a 1 second delay evaluates the curve at 0.5.
                    var time = (_session.ElapsedTime - _loadStartingTime) / _currentAnimationData.BoardingDelay;
                    var walkLerp = _currentAnimationData.CurrentCurve.Evaluate(time);

                    // Once the curve reaches 1 this step stops setting the position.
                    if (walkLerp >= 1)
                    {
                        return;
                    }

                    // Interpolates from the load start toward a point CurrentDistance times the
                    // random factor along _direction, with y forced to 0 and z kept.
                    LocalPosition = Vector3.Lerp(_loadingStartPosition, new Vector3(_loadingStartPosition.x + _direction * _currentAnimationData.CurrentDistance * _landingPositionRandomValue, 0, _loadingStartPosition.z), walkLerp);

                    // Loading counts as finished once the curve passes 0.2.
                    if (walkLerp > 0.2f)
                    {
                        IsLoading = false;
                    }

                    break;
                case EnterAnimationType.ControlledByTween:
                    _actualSpeed = Math.Abs(_passenger.WalkSpeed * _session.SpeedMultiplier);
                    _animator.SetFloat(WalkAnimationSpeed, ActualSpeed / _session.PassengerConstants.WalkSpeedReferenceValue);
                    break;
                default:
                    throw new InvalidOperationException("Enter Animation Type not found: " + _currentAnimationData.Type);
            }
        }

        /// <summary>
        /// Clearing the seat makes HasArrivedAtSeat false, and the direction points away from the
        /// platform's direction for the walk off.
        /// </summary>
        public void Exit(float deltaTime, IPlatform platform)
        {
            _currentSeat = null;
            _direction = -platform.Direction;
        }
    }
}
