/*
 * Implements a gift pickup that spins and pulses in place until Consume runs. Consume then
 * attaches it to the game camera, enlarges it and plays the reveal sounds. Every visual update
 * tests the lift's bounds against the gift-area border, and GiftArea raises GiftAreaReached and
 * starts the celebration effects only once. After Consume, the first left click stops the reveal
 * audio, turns the gift to face forward and replaces it with either the awarded lift visual or the
 * pickup's prefab, then hides it and raises ReadyToClaim. Claim comes after that: it plays the
 * claim sounds, fades the celebration audio and hands the final outcome to the base Consume.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;
using Extensions = Valdaro.Core.Extensions;

namespace Valdaro.Gameplay
{
    public class GiftItem : GenericPickupItem<IGift, GiftPickupEventData>
    {
        /// <summary>
        /// Its renderer bounds are tested against the lift's bounds on every visual update to
        /// detect that the lift has reached the gift area.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Renderer _giftAreaBorder = default;

        [UsedImplicitly]
        [SerializeField]
        private Transform _cameraEndPosition = default;

        [UsedImplicitly]
        [SerializeField]
        private List<GameObject> _stageCelebrationParticles = default;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _newLiftRevealFX = default;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _collectedFX = default;

        /// <summary>
        /// Set by Consume. Until it is true, clicks in VisualUpdate are ignored.
        /// </summary>
        private bool _collected;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        /// <summary>
        /// Makes GiftArea's effects and events run once, although the lift's bounds overlap the
        /// border on many updates.
        /// </summary>
        private bool _giftAreaPassed;
        /// <summary>
        /// Holds the spawned reward (a lift visual or the pickup prefab). Because it is reparented
        /// away from the gift, OnDestroy destroys it explicitly, and Claim only spawns the
        /// collected effect when it exists.
        /// </summary>
        private GameObject _giftedGameObject;
        /// <summary>
        /// Set at the start of EnableClaiming, so further clicks during the half-second rotation
        /// cannot start a second claim.
        /// </summary>
        private bool _userClicked;
        private bool _finishLinePassed;
        /// <summary>
        /// These sources are kept so that later steps can stop them or fade them out.
        /// </summary>
        private AudioSource _fireWorksAudioSource;
        private AudioSource _giftRevealAudioSource;
        private AudioSource _giftRotateAudioSource;
        private AudioSource _celebrationAudioSource;

        public Transform CameraEndPosition
        {
            get { return _cameraEndPosition; }
        }

        public event Action<GiftItem> GiftAreaReached;

        public event Action<GiftItem> Collected;

        public event Action<GiftItem> ReadyToClaim;

        [UsedImplicitly]
        private void Awake()
        {
            // The managers are cached here because Consume, VisualUpdate, GiftArea and Claim all
            // depend on them.
            _gameManager = Extensions.GetGameManager(this);
            _soundManager = Extensions.GetSoundManager(this);

            // Idle spin: adds 359 degrees about the local Y axis every 3 seconds, linear and
            // relative, and restarts forever (-1 loops).
            transform
                .DOLocalRotate(new Vector3(0, 359, 0), 3f, RotateMode.LocalAxisAdd)
                .SetRelative()
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Restart);

            // A pulse runs alongside the spin, punching the scale by 0.1 over 0.85 s with 4
            // vibrations. Consume kills both tweens with DOKill.
            transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.85f, 4, 0.7f)
                .SetEase(Ease.InOutQuad)
                .SetLoops(-1, LoopType.Restart);
        }

        protected override void Consume(GiftPickupEventData eventData)
        {
            // The current lift is told that the gift sequence has started before Collected
            // subscribers are notified.
            _gameManager.CurrentLift.GiftSequenceStarted();

            Collected.SafeInvoke(this);

            // Killing the idle tweens first stops them from fighting the new move, spin and scale
            // tweens.
            transform.DOKill();
            // SetParent keeps the world position here. The local tweens then slide the gift to 1
            // unit below and 5 units ahead in camera space over one second.
            transform.SetParent(_gameManager.GameCamera.transform);
            transform
                .DOLocalMoveY(-1f, 1f, false);
            transform
                .DOLocalMoveZ(5f, 1f, false);

            _collected = true;

            // The spin is now twice as fast (1.5 s per turn) while the gift grows to double size
            // over one second.
            transform.DOLocalRotate(new Vector3(0, 359, 0), 1.5f, RotateMode.LocalAxisAdd)
                .SetRelative()
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Restart);

            transform.DOScale(new Vector3(2f, 2f, 2f), 1f);
            _giftRevealAudioSource = _soundManager.PlayClip("GiftReveal");
            _giftRotateAudioSource = _soundManager.PlayClip("GiftRotating");
        }

        protected override void VisualUpdate(IStageSession session, float deltaTime)
        {
            // This is checked on every update. GiftArea ignores repeat overlaps through
            // _giftAreaPassed.
            if (_giftAreaBorder.bounds.Intersects(session.Lift.Bounds))
            {
                GiftArea();
            }

            // Only the first left click after consumption starts claiming. Clicks before Consume,
            // or after the first click, do nothing.
            if (Input.GetMouseButtonDown(0) && _collected && !_userClicked)
            {
                EnableClaiming();
                return;
            }
        }

        private void GiftArea()
        {
            if (_giftAreaPassed)
            {
                return;
            }

            GiftAreaReached.SafeInvoke(this);

            // The fireworks sound only plays when celebration particles are configured, but the
            // clapping below always plays.
            if (_stageCelebrationParticles.Count > 0)
            {
                foreach (var t in _stageCelebrationParticles)
                {
                    t.SetActive(true);
                }

                _fireWorksAudioSource = _soundManager.PlayClip("StageCompleteFireworks");
            }

            _celebrationAudioSource = _soundManager.PlayClip("ClappingMultiple");

            _giftAreaPassed = true;
        }

        private void EnableClaiming()
        {
            _userClicked = true;
            if (_giftRevealAudioSource != null && _giftRevealAudioSource.isPlaying)
            {
                _giftRevealAudioSource.Stop();
            }

            if (_giftRotateAudioSource != null && _giftRotateAudioSource.isPlaying)
            {
                _giftRotateAudioSource.Stop();
            }

            // Whatever fireworks source exists is stopped and replaced by the dull fireworks clip.
            // Claim later fades that clip out.
            if (_fireWorksAudioSource != null)
            {
                _fireWorksAudioSource.Stop();
            }

            _fireWorksAudioSource = _soundManager.PlayClip("StageCompleteFireworksDull");
            _soundManager.PlayClip("GiftCollect");

            // The gift rotates back to zero rotation over 0.5 s, and the reward is spawned only
            // after it faces forward.
            transform.DORotate(Vector3.zero, 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                // A null result means the gift awards no lift, and the pickup's own prefab is
                // shown instead.
                var awardedLift = _gameManager.GetActualLiftToClaim(Pickup);

                if (awardedLift != null)
                {
                    // The lift visual is created under the gift so it starts at the gift's pose.
                    // It is then moved to the gift's parent (the camera), so hiding the gift below
                    // does not hide it, and its scale is reset to one.
                    var liftVisual = Instantiate(awardedLift.Visual, transform, false);
                    var visual = liftVisual.GetComponent<LiftVisual>();

                    visual.DisplayCapacitySlots(awardedLift.Capacity);

                    liftVisual.transform.SetParent(transform.parent);
                    liftVisual.transform.localScale = Vector3.one;

                    if (visual.LiftSpecialEffects != null)
                    {
                        visual.LiftSpecialEffects.ShowGiftRevealEffect();
                    }

                    _giftedGameObject = liftVisual;

                    if (_newLiftRevealFX != null)
                    {
                        // The reveal effect sits at local offset (0, 1, -2) on the new lift visual
                        // and moves with it.
                        var newLiftRevealFX = Instantiate(_newLiftRevealFX, liftVisual.transform, false);
                        newLiftRevealFX.transform.SetParent(liftVisual.transform);
                        newLiftRevealFX.transform.localScale = Vector3.one;
                        newLiftRevealFX.transform.localPosition = new Vector3(0, 1f, -2f);
                    }
                }
                else
                {
                    // With no lift award, the prefab is spawned under the camera and snapped
                    // (zero-duration tweens) to local Z 5 and Y -1.6.
                    var toClaim = Instantiate(Pickup.Prefab, transform.parent, false);
                    toClaim.transform.SetParent(transform.parent);
                    toClaim
                        .transform
                        .DOLocalMoveZ(5f, 0f, false);
                    toClaim
                        .transform
                        .DOLocalMoveY(-1.6f, 0f, false);
                    _giftedGameObject = toClaim;
                }

                // The gift is hidden rather than destroyed, so the spawned reward stays under its
                // control until OnDestroy.
                gameObject.SetActive(false);

                // Raised only after the reward object exists, so listeners can call Claim right
                // away.
                ReadyToClaim.SafeInvoke(this);
            });
        }

        public void Claim(bool wasDoubled, ILiftProfile actualAwardedLift)
        {
            // Coin sounds play only for gifts that award coins and no lift. Exactly one coin uses
            // the single count-up clip, and any other amount uses the count-up and end clips.
            if (Pickup.HasCoinAward && !Pickup.HasLiftAward)
            {
                if (Pickup.AwardedCoins == 1)
                {
                    _soundManager.PlayClip("CoinCountUpSingle");
                }
                else
                {
                    _soundManager.PlayClip("CoinCountUp",0f, 0.82f);
                    _soundManager.PlayClip("CoinCountUpEnd", 0.82f);
                }
            }

            _soundManager.PlayClip("GiftClaim");
            // Fireworks fade out over 4 s and clapping over 1 s, and each source is stopped once
            // it is silent.
            if (_fireWorksAudioSource != null)
            {
                _fireWorksAudioSource.DOFade(0f, 4f).OnComplete(() =>
                {
                    _fireWorksAudioSource.Stop();
                });
            }

            if (_celebrationAudioSource != null)
            {
                _celebrationAudioSource.DOFade(0f, 1f).OnComplete(() =>
                {
                    _celebrationAudioSource.Stop();
                });
            }

            // The caller's final outcome (whether the gift was doubled and which lift was actually
            // given) goes to the base pickup consumption, bypassing this class's Consume override.
            base.Consume(new GiftPickupEventData
            {
                WasDoubled = wasDoubled,
                ActualGiftedLift = actualAwardedLift,
            });

            // No collected effect is spawned when no reward object was created, for example when
            // Claim runs before the click sequence has finished.
            if (_giftedGameObject == null)
            {
                return;
            }

            // The effect is spawned under the camera at unit scale, so it stays in view regardless
            // of where the gift was.
            var collectedFX = Instantiate(_collectedFX, _gameManager.GameCamera.transform);
            collectedFX.transform.SetParent(_gameManager.GameCamera.transform);
            collectedFX.transform.localScale = Vector3.one;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();


            // The reward was moved out from under the gift, so destroying the gift does not remove
            // it.
            if (_giftedGameObject != null)
            {
                Destroy(_giftedGameObject);
            }

            // This stops tweens still targeting this transform, such as the endless spin started
            // in Consume.
            transform.DOKill();
        }

        protected override void OnCollected(IGift pickup, GiftPickupEventData eventData)
        {
            // Only gifts that award coins and no lift, and that have a trail prefab configured,
            // spawn a coin trail.
            if (!pickup.HasCoinAward || pickup.HasLiftAward)
            {
                return;
            }
            
            if (pickup.Trail == null || pickup.Trail.Prefab == null)
            {
                return;
            }

            // The trail starts at the renderer's centre flattened to z = 0 and flies to the coin
            // target from TrailManager.
            var bounds = _renderer.bounds;
            var target = new Vector3(bounds.center.x,bounds.center.y,0);

            Transform targetTransform = TrailManager.GetCoinTarget();

            const float speed = 0.75f;
            PickupParticles.SpawnParticleTrail(pickup.Trail, target, targetTransform, speed, null);
            // The same 0.75 is used as the trail speed and stored as CollectDelay, so the two
            // values stay equal.
            eventData.CollectDelay = speed;
        }
    }

    /// <summary>
    /// Carries a gift's outcome. DidReceiveAnyLift is true only when ActualGiftedLift was set, as
    /// Claim does.
    /// </summary>
    public class GiftPickupEventData : IPickupEventData
    {
        public float CollectDelay { get; set; }
        public bool WasDoubled { get; set; }
        public ILiftProfile ActualGiftedLift { get; set; }
        public bool DidReceiveAnyLift
        {
            get { return ActualGiftedLift != null; }
        }
    }
}
