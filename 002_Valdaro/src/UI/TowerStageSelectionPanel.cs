/*
 * Drives the tower stage picker. Show clears the selection, locks stages the player has not
 * unlocked and positions the progression slider, and Shown then freezes the layout.
 * ToggleStageSelection enlarges the chosen toggle and moves the play button onto it. The play
 * button handler resolves the selected stage and starts it, first playing a non-rewarded ad when
 * the press counter and settings call for one. Initialize caches the services and the play
 * button's original anchored position, which the other methods rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class TowerStageSelectionPanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField] private Button _menuButton;
        [UsedImplicitly, SerializeField] private Button _playButton;
        [UsedImplicitly, SerializeField] private List<StageToggleSetup> _stageToggles;
        [UsedImplicitly, SerializeField] private LayoutGroup _towerLayout;
        [UsedImplicitly, SerializeField] private ToggleGroup _toggleGroup;

        [UsedImplicitly, SerializeField] private Slider _progressionSlider;

        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private IAdsManager _adsManager;
        private Stage _startStage;
        private RectTransform _playButtonRect;
        private Toggle _currentToggle;
        /// <summary>
        /// Cached once so the play button sits at the same anchored offset under whichever toggle
        /// it is reparented to.
        /// </summary>
        private Vector2 _playButtonAnchorPos;

        protected override void Initialize()
        {
            base.Initialize();

            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();

            _playButtonRect = _playButton.GetComponent<RectTransform>();
            _playButtonAnchorPos = _playButtonRect.anchoredPosition;

            _playButton.SafeAddListenerWithTap(() =>
            {
                // Disabled at once so further taps cannot start the stage again while the ad or
                // the screen change is pending.
                _playButton.interactable = false;
                // First throws if no setup matches; in this class the play button only becomes
                // interactable at the end of ToggleStageSelection, which also sets _currentToggle.
                var t = _stageToggles.First(s => s.Toggle == _currentToggle);
                var stageId = t.Stage;
                _startStage = ContentManager.Stages.TowerStages.First(s => s.Id == stageId);
                // The ad is requested once at least three presses have been counted, ads are not
                // disabled and the global flag is on; with a counter of 2 the ad is skipped and
                // the stage starts directly.
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled &&
                    ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    // The result is ignored, so the stage starts after a finished, skipped or
                    // failed ad alike, including the immediate Failed call when no ad is ready;
                    // the press counter is reset only on this path.
                    _adsManager.ShowAd(null, (_, result) =>
                    {
                        _gameManager.ResetPlayButtonPressesStats();
                        _soundManager.PlayClip("MainMenuPlay");
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective(_startStage);
                    }, false);
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    _gameManager.StartNextObjective(_startStage);
                }
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            // Clears any selection left from the last visit and hides the play button (scale zero,
            // not interactable) until a toggle is chosen.
            _toggleGroup.SetAllTogglesOff();
            _progressionSlider.gameObject.SetActive(false);

            _playButton.interactable = false;
            _playButton.transform.localScale = Vector3.zero;

            foreach (var stage in _stageToggles)
            {
                // First throws if a toggle's stage id is missing from the tower stages.
                var s = ContentManager.Stages.TowerStages.First(x => x.Id == stage.Stage);
                if (_gameManager.UserStats.HasUnlockedStage(s))
                {
                    stage.Toggle.interactable = true;
                    stage.LockedGO.SetActive(false);
                }
                else
                {
                    stage.Toggle.interactable = false;
                    stage.LockedGO.SetActive(true);
                }
            }

            var maxStage =
                ContentManager.Stages.TowerStages.FirstOrDefault(x => x.Id == _gameManager.LastPlayedStage);
            // With no last played tower stage the slider stays hidden.
            if (maxStage == null)
                return;

            _progressionSlider.gameObject.SetActive(true);
            // Maps stage order linearly: order 2 gives 0, order 9 gives 1, and order 5 gives 3/7,
            // about 0.43.
            _progressionSlider.value = (maxStage.Order - 2f) / 7f;
        }

        public override void Shown(bool isBackNav = false)
        {
            base.Shown(isBackNav);

            // Disabled once shown, so the layout group stops repositioning children when
            // ToggleStageSelection changes their sibling order.
            _towerLayout.enabled = false;
        }

        public void ToggleStageSelection(Toggle toggle)
        {
            // Tweens the toggle to 1.3 times its size when selected and back to normal when
            // deselected, over 0.25 seconds.
            toggle.transform.DOScale(toggle.isOn ? new Vector3(1.3f, 1.3f, 1f) : Vector3.one, 0.25f).SetEase(Ease.InSine);

            if (toggle.isOn is true)
            {
                _currentToggle = toggle;
                // The selected toggle is made non-interactable so clicking it again cannot switch
                // it off; it becomes interactable again in the else branch when another selection
                // turns it off.
                toggle.interactable = false;


                _playButton.interactable = false;
                // Restarts the pop-in each time: the button shrinks to zero, grows over 0.35 s and
                // only becomes clickable once the tween completes.
                _playButton.transform.localScale = Vector3.zero;
                _playButton.transform.DOScale(1, 0.35f).SetEase(Ease.InOutSine).OnComplete(() =>
                    _playButton.interactable = true);
                // Reparenting moves the button under the selected toggle, and restoring the cached
                // anchored position places it at the same spot relative to that toggle.
                _playButton.transform.SetParent(toggle.transform);
                _playButtonRect.anchoredPosition = _playButtonAnchorPos;
                // The last sibling is drawn on top, so the enlarged toggle and its play button are
                // not covered by neighbouring toggles.
                toggle.transform.SetAsLastSibling();
            }
            else
            {
                toggle.interactable = true;
            }
        }

        [Serializable]
        public class StageToggleSetup
        {
            [StageId, UsedImplicitly, SerializeField]
            private string _stage;

            [UsedImplicitly, SerializeField] private Toggle _toggle;
            [UsedImplicitly, SerializeField] private GameObject _lockedGO;

            public string Stage => _stage;
            public Toggle Toggle => _toggle;
            public GameObject LockedGO => _lockedGO;
        }
    }
}
