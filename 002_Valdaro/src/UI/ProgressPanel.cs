/*
 * Drives the screen shown after a stage. Show prepares session state and decides whether a
 * checkpoint save is offered. AnimateIntro or AnimateProgress then plays the tween sequences, and
 * AnimateProgress starts a timed coroutine that opens PassengerUnlockPanel. In the progress flow
 * the zoomed tower scrolls toward the pointer and the slider arrow wobbles; when the scroll
 * completes, a tap-to-skip button appears, plus the save-checkpoint button when
 * _checkpointSaveAvailable is set. Tapping save stops the pending hide timer and plays an ad; a
 * finished ad saves the checkpoint and restarts the timer. _buttonClicked is shared by every exit,
 * so each Show opens the next screen once.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class ProgressPanel : ScreenBaseOverride
    {
        [UsedImplicitly]
        [SerializeField] private Button _menuButton = null;
        [UsedImplicitly]
        [SerializeField] private Button _invisibleMenuButton = null;
        [UsedImplicitly]
        [SerializeField] private RectTransform _movableRect = null;
        [UsedImplicitly]
        [SerializeField] private RectTransform _pointerRect = null;
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _titleLabel = null;
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _titleBackLabel = null;
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _subLabel = null;
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _subLabelBack = null;
        [UsedImplicitly]
        [SerializeField] private Button _saveCheckpointButton = null;
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _saveCheckpointCostLabel = null;
        [UsedImplicitly]
        [SerializeField] private RectTransform _saveCheckpointRect = null;
        [UsedImplicitly]
        [SerializeField] private TowerProgressVisualiser _towerProgressVisualizer = null;
        [UsedImplicitly]
        [SerializeField] private ParticleSystem _saveCheckpointParticleSystem = null;

        /// <summary>
        /// The tower's magnified scale during the intro and progress animations, also reused in
        /// AnimateProgress as 1.5 extra seconds before auto-hide when a save is offered.
        /// </summary>
        private const float ZoomScale = 1.5f;
        private const float TowerMovementDelay = 1f;
        private const float TowerMovementDuration = 1.6f;
        /// <summary>
        /// Passed as the duration to TowerProgressVisualiser.Fade together with LevelFadeDelay
        /// (2.1) as its delay; LevelFadeDelay is also handed to PlayClip for the progress sound.
        /// </summary>
        private const float LevelFadeDuration = 0f;
        private const float LevelFadeDelay = 2.1f;
        
        private AnimationCurve _menuButtonAnimationCurve;
        /// <summary>
        /// Set once HideProgressPanel runs so later timers or taps do not open PassengerUnlockPanel
        /// a second time; cleared again in Show.
        /// </summary>
        private bool _buttonClicked = false;
        
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private IAdsManager _adsManager;

        private float _saveDelay = 0;
        /// <summary>
        /// True when the stored checkpoint stage comes before the current stage in order; it gates
        /// the save button, lengthens the auto-hide wait and adds the button's shrink step before
        /// hiding.
        /// </summary>
        private bool _checkpointSaveAvailable = false;
        private bool _wasStageRecentlyUnlocked;
        private StageOutroCompletedData _currentStageOutroCompletedData;
        /// <summary>
        /// Handle of the pending auto-hide coroutine; the save button stops it before showing an ad
        /// and each ad result path later replaces it.
        /// </summary>
        private Coroutine _hideCoroutine = null;

        protected override void Initialize()
        {
            base.Initialize();

            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            PanelCanvasGroup.alpha = 1;
            _screenManager.AddBlackBackground();
            
            _gameManager.GameCamera.SetCameraToLiftSelectorValues(0, 0);
            base.Show(previousPanelResult, theme, isBackNav);

            // Returning from the coin store leaves the session as it is and only restarts a
            // 5-second hide timer with the outro data stored by the last AnimateProgress; any
            // other entry prepares the next stage.
            if (!_screenManager.WasShowingScreen<CoinStorePanel>())
            {
                // Read before PrepareForNextStage so the flag reflects the unlock state prior to
                // that call; AnimateProgress uses it to decide whether to fade in the stage.
                _wasStageRecentlyUnlocked = _gameManager.Session.HasMoreStages && !_gameManager.UserStats.HasUnlockedStage(_gameManager.Session.NextStage);
                _gameManager.PrepareForNextStage();
                
                var saveStage = ContentManager.Stages.TowerStages
                    .FirstOrDefault(x => x.Id == _gameManager.UserStats.CheckpointStage);
                    
                // When no tower stage matches the checkpoint id, _checkpointSaveAvailable keeps
                // whatever value it already had.
                if (saveStage != null)
                {
                    // Example: checkpoint stage Order 3 and current stage Order 5 give true; an
                    // equal or later order gives false.
                    _checkpointSaveAvailable = saveStage.Order < _gameManager.StageSession.Stage.Order;
                }
            }
            else
            {
                _hideCoroutine = StartCoroutine(HideProgressPanelAsync(5f, _currentStageOutroCompletedData));
            }
            
            _buttonClicked = false;
            
            // Overshoot curve for the menu button's pop-in: scale rises to 1.222 at 18% of the
            // time, dips to 0.8, then settles through 1.034, 0.979 and 1.01 to 1.
            _menuButtonAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.183f, 1.222f, 
                0f, 0f), new Keyframe(0.333f, 0.8f, 0f, 0f), new Keyframe(0.517f, 1.034f, 0f, 0f), new Keyframe(0.65f, 
                .979f, 0f, 0f), new Keyframe(0.8f, 1.01f, 0f, 0f), new Keyframe(1f, 1f, 
                0f, 0f));
        }

        public override void Hide(bool isBackNav = false)
        {
            base.Hide(isBackNav);
            _screenManager.RemoveBlackbackground();
        }

        public void AnimateIntro()
        {
            _soundManager.PlayStinger("TowerReveal");
            
            _saveCheckpointButton.gameObject.SetActive(false);
            _titleLabel.gameObject.SetActive(true);
            _titleBackLabel.gameObject.SetActive(true);

            // With From, each label starts at the given y (400 for titles, 300 for sub labels) and
            // slides to its laid-out position over 0.35 s after a 0.5 s delay.
            _titleLabel.rectTransform.DOAnchorPosY(400, .35f)
                .From().SetEase(Ease.OutCubic).SetDelay(.5f);
            _titleBackLabel.rectTransform.DOAnchorPosY(400, .35f)
                .From().SetEase(Ease.OutCubic).SetDelay(.5f);
            
            _subLabel.rectTransform.DOAnchorPosY(300, .35f)
                .From().SetEase(Ease.OutCubic).SetDelay(.5f);
            _subLabelBack.rectTransform.DOAnchorPosY(300, .35f)
                .From().SetEase(Ease.OutCubic).SetDelay(.5f);

            _invisibleMenuButton.gameObject.SetActive(false);
            _menuButton.gameObject.SetActive(true);
            // Here PassengerUnlockPanel gets null outro data, unlike the hide path in
            // AnimateProgress, which passes the stage data.
            _menuButton.SafeAddListenerWithTap(() => _screenManager.ShowScreen<PassengerUnlockPanel>().Init(null));
            
            // Moving the pivot near the top keeps the upper tower in place during the zoom-out
            // below; the sequence snaps the pivot back to the centre afterwards.
            _movableRect.pivot = new Vector2(.5f, .85f);
            // Timeline: 2 s wait, 3 s shrink from ZoomScale to the current scale, an instant pivot
            // reset, then a 1 s pop-in of the menu button on the overshoot curve.
            var seq = DOTween.Sequence()
              .AppendInterval(2f)
              .Append(_movableRect.DOScale(ZoomScale, 3f).From().SetEase(Ease.InOutSine))
              .Append(_movableRect.DOPivotY(.5f, 0f))
              .Append(_menuButton.transform.DOScale(0f, 1f).From().SetEase(_menuButtonAnimationCurve));
        }

        public void AnimateProgress(StageOutroCompletedData data)
        {
            _currentStageOutroCompletedData = data;
            
            // Clears leftover position and scale so MoveTower's offsets start from a known state.
            _movableRect.anchoredPosition = Vector2.zero;
            _movableRect.localScale = Vector3.one;
            _menuButton.gameObject.SetActive(false);
            
            _titleLabel.gameObject.SetActive(false);
            _titleBackLabel.gameObject.SetActive(false);
            _subLabel.gameObject.SetActive(false);
            _subLabelBack.gameObject.SetActive(false);
            _saveCheckpointButton.gameObject.SetActive(false);

            _invisibleMenuButton.gameObject.SetActive(false);
            // Zero scale lets ShowAndEnableSaveCheckpointButton grow the button from nothing.
            _saveCheckpointButton.transform.localScale = Vector3.zero;

            // Toggles without a checkpoint object are skipped, and the remaining toggles are
            // still updated.
            foreach (var t in _towerProgressVisualizer.StageToggles)
            {
                if (t.CheckpointGameObject == null) continue;
                
                t.CheckpointGameObject.SetActive(false);

                // Only the toggle for the stored checkpoint stage shows its flag.
                if (t.Stage == _gameManager.UserStats.CheckpointStage)
                {
                    t.CheckpointGameObject.SetActive(true);
                }
            }
            
            System.Action buttonAction = () =>
            {
                HideProgressPanel(_currentStageOutroCompletedData);
            };
            // The invisible button skips the wait and hides the panel at once; MoveTower activates
            // it only after the tower scroll ends.
            _invisibleMenuButton.SafeAddListenerWithTap(delegate
            {
                buttonAction.Invoke();
            });

            MoveTower();
            MoveArrow();
            
            _soundManager.PlayClip("TowerProgress", LevelFadeDelay);

            // Fades the current stage on the tower only when Show found it had not been unlocked
            // before.
            if (_wasStageRecentlyUnlocked)
            {
                var towerProgressVisualiser = GetComponentInChildren<TowerProgressVisualiser>();
                
                if (towerProgressVisualiser != null)
                    towerProgressVisualiser.Fade(_gameManager.StageSession.Stage.Id, LevelFadeDuration, LevelFadeDelay);
            }

            _saveCheckpointButton.SafeAddListenerWithTap(() =>
            {
                // Stopping the pending timer keeps the panel open while the ad plays; each result
                // path below starts a new one.
                StopCoroutine(_hideCoroutine);
                _adsManager.ShowAd(_gameManager.StageSession, delegate(IStageSession related, ShowResult res)
                {
                    if (res == ShowResult.Finished)
                    {
                        _saveCheckpointButton.interactable = false;
                        _saveCheckpointButton.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutBounce);
                        _saveCheckpointParticleSystem.gameObject.SetActive(true);

                        // The flag animation runs before TrySaveCheckpoint, so
                        // ShowTowerCheckpointFlag still reads the previous checkpoint stage and
                        // shrinks its flag.
                        ShowTowerCheckpointFlag(data);
                        _gameManager.TrySaveCheckpoint(data.Session.CurrentStage.Stage);
                        
                        _hideCoroutine = StartCoroutine(HideProgressPanelAsync(2f, data));
                    }
                    else
                    {
                        // Any result other than Finished shows a popup, and the panel hides 4
                        // seconds after that popup is submitted.
                        _screenManager.ShowPopup<GenericPopup>().Init(
                            ScriptLocalization.Popups.AdsFailedHead,
                            ScriptLocalization.Popups.AdsTFailedext,
                            ScriptLocalization.Popups.IAPSuccessButton,
                            submitAction: () =>
                            {
                                _hideCoroutine = StartCoroutine(HideProgressPanelAsync(4f, data));
                            });
                    }
                }, true);
            });

            // Example: with a save offered the timer is 5.1 + 1.5 = 6.6 s, and
            // HideProgressPanelAsync then adds 1 s for the button shrink; without one it is 5.1 s.
            _saveDelay = _checkpointSaveAvailable ? ZoomScale : 0f;
            _hideCoroutine = StartCoroutine(HideProgressPanelAsync(5.1f + _saveDelay, _currentStageOutroCompletedData));
        }

        private void ShowTowerCheckpointFlag(StageOutroCompletedData data)
        {
            string checkpointStage = _gameManager.UserStats.CheckpointStage;
            _soundManager.PlayClip("Checkpoint");

            foreach (var t in _towerProgressVisualizer.StageToggles)
            {
                // The old checkpoint's flag shrinks away while the current stage's flag pops in
                // from zero scale; other toggles are left as they are.
                if (t.Stage == checkpointStage)
                {
                    t.CheckpointGameObject.transform.DOScale(Vector3.zero, 0.5f);
                }
                else if (t.Stage == data.Session.CurrentStage.Stage.Id)
                {
                    t.CheckpointGameObject.transform.localScale = Vector3.zero;
                    t.CheckpointGameObject.SetActive(true);
                    t.CheckpointGameObject.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
                }
            }
        }

        private IEnumerator HideProgressPanelAsync(float delay, StageOutroCompletedData data)
        {
            yield return new WaitForSeconds(delay);

            // When a save was offered, the button is disabled and shrunk first, and the extra
            // second lets that 0.3 s tween finish before the next screen opens.
            if (_checkpointSaveAvailable)
            {
                _saveCheckpointButton.interactable = false;
                _saveCheckpointButton.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutSine);

                yield return new WaitForSeconds(1f);

                HideProgressPanel(data);
            }
            else
            {
                HideProgressPanel(data);
            }
        }

        private void HideProgressPanel(StageOutroCompletedData data)
        {
            // Stops the tower's running tweens where they are, without jumping them to their end
            // values.
            _movableRect.DOKill(false);

            if (!_buttonClicked)
            {
                _screenManager.ShowScreen<PassengerUnlockPanel>().Init(data);
            }

            _buttonClicked = true;
        }

        private void MoveTower()
        {
            // Builds the offset that brings the pointer into view. It starts from half the movable
            // rect's height, then, for each level from the pointer up to this panel, adds the
            // parent's height times the negated anchorMin.y, plus -10% of the pointer's parent
            // height. Each ancestor must have a RectTransform, and _pointerRect must sit under
            // this panel.
            var accumulatedOffset = _movableRect.rect.height / 2f;
            var child = _pointerRect;
            while (child.transform != transform)
            {
                var parent = child.transform.parent.GetComponent<RectTransform>();
                
                accumulatedOffset += parent.rect.height * -child.anchorMin.y;
                if (child == _pointerRect)
                {
                    accumulatedOffset += parent.rect.height * -.1f;
                }
                
                child = parent;
            }
            // After the loop, child is this panel's RectTransform, so the end offset uses its
            // anchorMin.y; example: anchorMin.y 0 and pointer parent height 1000 give 200, then
            // 300 after scaling.
            var endPosition = -_pointerRect.parent.GetComponent<RectTransform>().rect.height * (child.anchorMin.y - .2f);

            // Both values are multiplied by ZoomScale because the rect is displayed at that scale.
            accumulatedOffset *= ZoomScale;
            endPosition *= ZoomScale;
            
            _movableRect.localScale = new Vector3(ZoomScale, ZoomScale, ZoomScale);
            _movableRect.anchoredPosition += new Vector2(0f, accumulatedOffset);
            // With From(true) the tween starts at the current position plus endPosition and eases
            // back to the offset position over 1.6 s after a 1 s delay.
            _movableRect.DOAnchorPosY(endPosition, TowerMovementDuration).From(true)
                .SetEase(Ease.InOutSine).SetDelay(TowerMovementDelay)
                .OnComplete(() =>
                {
                    _invisibleMenuButton.gameObject.SetActive(true);
                    // This calls ShowAndEnableSaveCheckpointButton, which reveals and enables the
                    // save button so the checkpoint is saved after the ad.
                    if (!_checkpointSaveAvailable) return;

                    ShowAndEnableSaveCheckpointButton();
                });
        }

        private void ShowAndEnableSaveCheckpointButton()
        {
            _saveCheckpointButton.gameObject.SetActive(true);
            _saveCheckpointButton.interactable = true;
            _saveCheckpointButton.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
        }

        private void MoveArrow()
        {
            // The pointer's idle animation is paused while the slider bounces and is restarted by
            // the callback passed to Delay with 10f.
            var pointerAnimation = _pointerRect.GetComponentInChildren<DOTweenAnimation>();
            pointerAnimation.DOPause();
            var slider = _pointerRect.GetComponentInParent<Slider>();
            // Example: value 0.40 becomes 0.42, and the From tween starts at 0.37 and eases
            // elastically up to 0.42 over 2.5 s after a 2.5 s delay.
            slider.value += 0.02f;
            slider.DOValue(slider.value - 0.05f, 2.5f).SetEase(Ease.OutElastic).SetDelay(2.5f).From();
            
            Delay(10f, () =>
            {
                pointerAnimation.DORestart();
            });
        }

        public override void Hidden()
        {
            base.Hidden();

            // Turns the save particle effect off so a later showing does not start with it active.
            _saveCheckpointParticleSystem.gameObject.SetActive(false);
        }
    }
}
