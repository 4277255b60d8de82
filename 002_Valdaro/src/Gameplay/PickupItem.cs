/*
 * Drives one collectible pickup's on-screen life. Setup subscribes to game-end events, plays an
 * appear sound chosen by the pickup id, shows the time badge matching its extra seconds and scales
 * the item in. VisualUpdate counts running time and, 0.3 s before expiry, shrinks the item to
 * nothing, with a disappear sound unless it was collected. OnCollected stops the scale-in, plays a
 * trail sound, spawns the collect effect and a particle trail tied to a TrailManager target for
 * coins, lives or time, and writes the trail delay into the event data. Lightning and Snail keep
 * scheduled sound tasks that are cancelled when the game is over or the objective is completed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class PickupItem : GenericPickupItem<IPickup, PickupEventData>, IPickupItem
    {
        #region Serialized

        /// <summary>
        /// Each entry's Object is shown only when its Seconds equals the pickup's ExtraSeconds;
        /// pickups with no extra seconds leave every Object as the prefab has it.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly, SerializeField]
        private List<TimePickupSetup> _timeSetups;

        [Serializable]
        public class TimePickupSetup
        {
            public int Seconds;
            public GameObject Object;
        }

        #endregion

        private string _id;
        /// <summary>
        /// Seconds of running session time since Setup, compared against Pickup.ExpiryInSeconds in
        /// VisualUpdate.
        /// </summary>
        private float _time;
        /// <summary>
        /// Latch so the shrink tween and disappear sound start once, not on every later frame.
        /// </summary>
        private bool _almostExpired;
        /// <summary>
        /// Set on collection so an expiry that still arrives afterwards plays no disappear sound.
        /// </summary>
        private bool _collected;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        /// <summary>
        /// Only Lightning and Snail assign these two tasks; they stay null for other ids, hence the
        /// null-conditional Cancel.
        /// </summary>
        private PlayClipTask _activeTrailSfxTask;
        private PlayClipTask _endTrailSfxTask;

        public float YPosition => transform.position.y;


        private void GameOver(ObjectiveFailedData data)
        {
            CancelSfxTasks();
        }
        
        private void ObjectiveCompleted(ObjectiveCompletedData data)
        {
            CancelSfxTasks();
        }

        /// <summary>
        /// Runs for whichever of GameOver or ObjectiveCompleted fires first, and drops both
        /// handlers so neither runs again for this item.
        /// </summary>
        private void CancelSfxTasks()
        {
            _activeTrailSfxTask?.Cancel();
            _endTrailSfxTask?.Cancel();
            _gameManager.GameOver -= GameOver;
            _gameManager.ObjectiveCompleted -= ObjectiveCompleted;
        }

        public override void Setup(IPickup pickup)
        {
            // Managers are cached first because PlayAppearSfx just below already needs
            // _soundManager, and CancelSfxTasks, OnCollected and OnDestroy use _gameManager.
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _gameManager.GameOver += GameOver;
            _gameManager.ObjectiveCompleted += ObjectiveCompleted;
            _id = pickup.Id;
            
            PlayAppearSfx();
            
            base.Setup(pickup);
            // Only time pickups toggle badges; e.g. ExtraSeconds 10 activates the entry with
            // Seconds 10 and deactivates all others.
            if (pickup.ExtraSeconds > 0)
            {
                foreach (var setup in _timeSetups)
                    setup.Object.SetActive(setup.Seconds == pickup.ExtraSeconds);
            }

            // Starts at 80% size, overshoots to 120% over 0.5 s, then settles at 100% over 0.3 s,
            // 0.8 s in total; the sequence is kept so OnCollected can kill it.
            transform.localScale = Vector3.one * 0.8f;
            _scaleInAnimation = DOTween.Sequence();
            _scaleInAnimation.Append(transform.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutBack));
            _scaleInAnimation.Append(transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad));
        }

        private Sequence _scaleInAnimation;

        protected override void VisualUpdate(
            IStageSession session, float deltaTime)
        {
            base.VisualUpdate(session, deltaTime);
            if (!session.IsRunning)
                return;

            // Time accrues only while the session runs, so pauses do not bring expiry closer.
            _time += deltaTime;
            // The ratio reaches zero 0.3 s before expiry so the 0.3 s shrink below ends exactly at
            // ExpiryInSeconds; e.g. expiry 5 s gives a divisor of 4.7, so the shrink starts once
            // _time reaches 4.7.
            var ratio = 1f - _time / (Pickup.ExpiryInSeconds - 0.3f);
            if (ratio > 0 || _almostExpired)
                return;

            _almostExpired = true;
            transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
            if (!_collected)
            {
                PlayDisappearSfx();
            }
        }

        protected override void OnCollected(IPickup pickup, PickupEventData eventData)
        {
            // Killing without completing leaves the scale wherever the intro had reached, and the
            // DOKill below also stops any expiry shrink.
            _scaleInAnimation.Kill(false);
            _collected = true;
            PlayTrailSfx();
            
            transform.DOKill(false);

            // Effects spawn at the renderer's visual centre flattened to z = 0, not at the
            // transform pivot.
            var center = _renderer.bounds.center;

            center = new Vector3(center.x, center.y, 0);

            if (pickup.CollectEffectPrefab != null)
            {
                PickupParticles.SpawnCollectParticle(
                    pickup.CollectEffectPrefab, center);
            }

            // The trail target and delay follow the first positive reward in the order coins,
            // lives, extra seconds; a trail on a pickup with none of them throws
            // NotImplementedException.
            if (pickup.Trail != null
                && pickup.Trail.Prefab != null)
            {
                Transform from;

                float delay = 0.75f;

                if (pickup.Coins > 0)
                {
                    delay = 0.65f;
                    from = TrailManager.GetCoinTarget();
                }
                else if (pickup.Lives > 0)
                {
                    from = TrailManager.GetHeartTarget();
                }
                else if (pickup.ExtraSeconds > 0)
                {
                    from = TrailManager.GetTimeTarget();
                    // Time pickups also hold the countdown for 1.55 s while their trail plays.
                    _gameManager.PauseCountdown(1.55f);
                }
                else
                {
                    throw new NotImplementedException();
                }

                PickupParticles.SpawnParticleTrail(
                    pickup.Trail,
                    center,
                    from,
                    delay);

                // Only set when a trail spawns; otherwise CollectDelay keeps whatever value
                // eventData already had.
                eventData.CollectDelay = delay;
            }
        }

        protected override void OnDestroy()
        {
            // Transform tweens are killed first, then the item leaves the game manager's lists,
            // and finally any tween targeting a child component is killed as well.
            transform.DOKill(false);
            _gameManager.EnsureRemovedFromLists(this);
            base.OnDestroy();

            // GetComponentsInChildren also returns this object's own components and those of
            // active children, so tweens started on the renderer or child parts are stopped too.
            var tweens = GetComponentsInChildren<Component>();
            foreach (var tween in tweens)
            {
                tween.DOKill();
            }
        }
        
        private void PlayAppearSfx()
        {
            // Ids not listed here play no appear sound; the three sound helpers switch on the same
            // set of ids.
            switch (_id)
            {
                case "Coins":
                case "CoinsEndless":
                    _soundManager.PlayClip("PickUpCoinAppear");
                    break;
                case "Lives":
                    _soundManager.PlayClip("PickUpHeartAppear");
                    break;
                case "Time20":
                case "Time15":
                case "Time10":
                case "Time5":
                    _soundManager.PlayClip("PickUpWatchAppear");
                    break;
                case "Lightning":
                    _soundManager.PlayClip("PickUpLightningAppear");
                    break;
                case "Snail":
                    _soundManager.PlayClip("PickUpSnailAppear");
                    break;
                case "Colorwheel":
                    _soundManager.PlayClip("PickUpColorSwapAppear");
                    break;
            }
        }
        
        private void PlayDisappearSfx()
        {
            switch (_id)
            {
                case "Coins":
                case "CoinsEndless":
                    _soundManager.PlayClip("PickUpCoinDisappear");
                    break;
                case "Lives":
                    _soundManager.PlayClip("PickUpHeartDisappear");
                    break;
                case "Time20":
                case "Time15":
                case "Time10":
                case "Time5":
                    _soundManager.PlayClip("PickUpWatchDisappear");
                    break;
                // Lightning and Snail have no disappear clip.
                case "Lightning":
                    break;
                case "Snail":
                    break;
                case "Colorwheel":
                    _soundManager.PlayClip("PickUpColorSwapDisappear");
                    break;
            }
        }
        
        private void PlayTrailSfx()
        {
            switch (_id)
            {
                case "Coins":
                case "CoinsEndless":
                    _soundManager.PlayClip("PickUpCoinTrail");
                    break;
                case "Lives":
                    _soundManager.PlayClip("PickUpHeartTrail");
                    break;
                case "Time20":
                case "Time15":
                case "Time10":
                case "Time5":
                    _soundManager.PlayClip("PickUpWatchTrail");
                    break;
                // Lightning and Snail play a collect clip plus an active and an end clip timed
                // from Pickup.ActiveDuration, e.g. 6 s passes 0.3 and 5.7 for the active clip and
                // 6 for the end clip; both tasks are stored so CancelSfxTasks can stop them when
                // the game ends early.
                case "Lightning":
                    _soundManager.PlayClip("PickUpLightningCollect");
                    _activeTrailSfxTask = _soundManager.PlayClip("PickUpLightningActive", 0.3f, Pickup.ActiveDuration - 0.3f);
                    _endTrailSfxTask = _soundManager.PlayClip("PickUpLightningEnd", Pickup.ActiveDuration);
                    break;
                case "Snail":
                    _soundManager.PlayClip("PickUpSnailCollect");
                    _activeTrailSfxTask = _soundManager.PlayClip("PickUpSnailActive", 0.3f, Pickup.ActiveDuration - 0.3f);
                    _endTrailSfxTask = _soundManager.PlayClip("PickUpSnailEnd", Pickup.ActiveDuration);
                    break;
                case "Colorwheel":
                    _soundManager.PlayClip("PickUpColorSwapActive");
                    break;
            }
        }
    }
}
