/*
 * Drives the in-game pause screen. Initialize caches the services, prepares the settings section
 * and wires the menu and back input to a quit confirmation; confirming reports analytics, ends the
 * game and returns to the selection panel. Show darkens the backdrop, refreshes settings and snaps
 * the tower expander to its collapsed state. It also re-spaces the layout rows from the screen
 * width and shows either the record floor or the completed-all-stages badge. The expander's open
 * and close methods share _towerIsShowing and lock screen input during their slides, while Hide
 * and Hidden undo the backdrop and the flag.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class PausePanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField] 
        private TextMeshProUGUI _floorNumberLabel;
        
        [UsedImplicitly, SerializeField]
        private Image _valdaroKingImage;
        
        [UsedImplicitly, SerializeField] 
        private TextMeshProUGUI _floorInfoLabel;

        [UsedImplicitly, SerializeField]
        private Button _menuButton;
        
        [UsedImplicitly, SerializeField]
        private Button _towerExpanderButton;
        
        [UsedImplicitly, SerializeField]
        private RectTransform _expanderHolder;
        
        [UsedImplicitly, SerializeField]
        private Image _towerExpanderArrowImage;
        
        [UsedImplicitly, SerializeField]
        private Image _towerExpanderBackground;
        
        [UsedImplicitly, SerializeField]
        private Button _towerExpanderCloseButton;
        
        [UsedImplicitly, SerializeField]
        private Image _blackBackground;

        [UsedImplicitly, SerializeField]
        private SettingsSection _settingsSection;
        
        [UsedImplicitly, SerializeField]
        private List<HorizontalLayoutGroup> _layoutGroups;

        private IGameManager _gameManager;
        private ScreenManager _screenManager;
        private ISoundManager _soundManager;
        private IDeeplinksHandler _deeplinksHandler;
        /// <summary>
        /// Tracks whether the tower expander is open. It is reset in Hidden, so a reopened panel
        /// starts with it false.
        /// </summary>
        private bool _towerIsShowing;

        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _deeplinksHandler = this.GetDeeplinksHandler();
            
            _settingsSection.Setup();
            
            _menuButton.SafeAddListenerWithBackTap(delegate
            {
                _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.QuitGameHead,
                    ScriptLocalization.Popups.QuitAreYouSure, ScriptLocalization.Popups.QuitGameOKButton,
                    ScriptLocalization.Popups.QuitGameCancelButton, delegate
                    {
                        var analytics = this.GetAnalyticsManager();
                        // The stage and objective are read from the session before QuitCurrentGame
                        // runs.
                        analytics.ReportQuit(false, _gameManager.StageSession.Stage,
                            _gameManager.StageSession.CurrentObjective.Objective);
                        _gameManager.QuitCurrentGame();
                        NavigateTo<SelectionPanel>();
                        _soundManager.PlayClip("PauseQuit");
                    });
            });
        }

        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            // The backdrop fades to 70% opacity over 0.5s, and Hide fades it back out over 0.3s.
            _blackBackground.DOFade(0.7f, 0.5f);
            
            _settingsSection.Update();
            
            base.Show(result, theme, isBackNav);
            
            // Zero-duration tweens snap the expander closed whenever the panel opens, whatever
            // state it was left in. The holder goes to y -40, the arrow is unrotated, and the
            // background is transparent and lets taps through.
            _expanderHolder.DOAnchorPosY(-40f, 0f).SetEase(Ease.InOutBack);
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0f, 0f, 0f), 0f);
            _towerExpanderBackground.DOFade(0f, 0f);
            _towerExpanderBackground.raycastTarget = false;
            
            foreach (var layoutGroup in _layoutGroups)
            {
                // Spacing scales with screen width, so a 1080-pixel-wide screen gives 43.2. Each
                // group is then refreshed.
                layoutGroup.spacing = Screen.width/25f;
                layoutGroup.ForceRefresh();
            }

            if (_gameManager.UserStats.HasCompletedAllStages())
            {
                // Players who finished every stage see the king image and label instead of a floor
                // number.
                _floorNumberLabel.text = "";
                _floorInfoLabel.text = ScriptLocalization.MainPanel.ValdaroKing;
                _valdaroKingImage.gameObject.SetActive(true);
            }
            else
            {
                _floorNumberLabel.text = _gameManager.RecordFloor.ToString();
                _floorInfoLabel.text = ScriptLocalization.MainPanel.HighestFloor;
                _valdaroKingImage.gameObject.SetActive(false);
            }
        }

        void ShowTowerExpander()
        {
            _towerIsShowing = true;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0f, 0f, -180f), 0.5f);
            
            // Input is blocked for the 0.5s slide and restored in OnComplete, so the expander
            // cannot be toggled mid-animation.
            _screenManager.CanvasGroup.interactable = false;
            _towerExpanderBackground.DOFade(0.7f, 0.5f);
            // The darkened background becomes a raycast target while the expander is open, so it
            // catches taps meant for elements behind the tower.
            _towerExpanderBackground.raycastTarget = true;
            _expanderHolder.DOAnchorPosY(1990f, 0.5f).SetEase(Ease.InOutBack).OnComplete(delegate
            {
                _screenManager.CanvasGroup.interactable = true;
            });
        }

        void HideTowerExpander()
        {
            _towerIsShowing = false;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0f, 0f, 0f), 0.5f);
            
            _towerExpanderBackground.DOFade(0f, 0.5f);
            _towerExpanderBackground.raycastTarget = false;
            _screenManager.CanvasGroup.interactable = false;
            _expanderHolder.DOAnchorPosY(-40f, 0.5f).SetEase(Ease.InOutBack).OnComplete(delegate
            {
                _screenManager.CanvasGroup.interactable = true;
            });
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            
            _blackBackground.DOFade(0f, 0.3f);
        }

        public override void Hidden()
        {
            base.Hidden();
            
            _towerIsShowing = false;
        }
    }
}
