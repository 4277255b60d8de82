/*
 * Runs the main menu screen. A coroutine wires the start, tower, endless, settings and coin store
 * buttons, then fades the start button in and enables it once the game manager reports ready.
 * Initialize fetches the services and the mode buttons' parent transforms, which Show and
 * ToggleGameModeButtonState scale to expand or collapse the two mode choices. Each Show builds a
 * new LiftSelector, handed the lift Hide removed when returning by back navigation, and fills the
 * record-floor labels. Outside the early tutorial case it also queues the notification
 * pre-permission and app-sharing popups, which pause the lift selector while open.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.Services;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using Valdaro.Core;
using Valdaro.Core.ViewModels;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class SelectionPanel : ScreenBaseOverride
    {
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _floorNumberLabel;
        [UsedImplicitly][SerializeField] private Image _valdaroKingImage;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _floorInfoLabel;
        [UsedImplicitly][SerializeField] private Button _startGameButton;
        [UsedImplicitly][SerializeField] private Button _towermodeButton;
        /// <summary>
        /// Parent of the tower button; this is the transform that gets scaled to show or hide the
        /// option, assigned in Initialize.
        /// </summary>
        private Transform _towermodeButtonTransform;
        [UsedImplicitly][SerializeField] private Button _endlessmodeButton;
        private Transform _endlessmodeButtonTransform;
        [UsedImplicitly][SerializeField] private CanvasGroup _startGameCanvasGroup;
        [UsedImplicitly][SerializeField] private Button _settingsButton;
        [UsedImplicitly][SerializeField] private GameObject _coinGiftButton;
        [UsedImplicitly][SerializeField] private Button _coinStoreButton;
        [UsedImplicitly][SerializeField] private Image _gameModesBackground;
        [UsedImplicitly][SerializeField] private LiftSelectorConfiguration _selectorConfig;
        [UsedImplicitly][SerializeField] private FirstRunGiftTutorial _firstRunGiftTutorial;
        [UsedImplicitly][SerializeField] private NoAdsButton _noAdsButton;
        
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private IGameManager _gameManager;
        private LiftSelector _liftSelector;
        private ICoinManager _coinManager;
        private IPushService _pushManager;
        private INotificationManager _notificationsManager;
        private ILeaderboardManager _leaderboardManager;
        private IValdaroAppServices _appServices;
        
        /// <summary>
        /// Lift taken out of the selector on Hide and passed to the next selector only when Show is
        /// a back navigation.
        /// </summary>
        private ILiftProfile _currentSelectedLift;
        /// <summary>
        /// Seconds before lifts animate in: 0.5 on the first Show, 0 after any Hide, and 0.65 when
        /// arriving from the stage-completed or game-over screen.
        /// </summary>
        private float _delay = 0.5f;

        /// <summary>
        /// Popup opened by this panel, closed by Hide and Hidden so it does not outlive the screen.
        /// </summary>
        private PopupBase _currentPopup;
        private RectTransform _claimGiftButtonRect;

        private IAdsManager _adsManager;
        private AnalyticsManager _analyticsManager;
        private bool _isDoubled;
        /// <summary>
        /// True when the next start tap should open the mode buttons, false when it should close
        /// them.
        /// </summary>
        private bool _gamemodesOpen;

        [UsedImplicitly]
        private System.Collections.IEnumerator Start()
        {
            _noAdsButton.NoAdButtonPressed += ToggleAdButton;
            // On the first start tap before the intro has been seen, the selector is paused and
            // the intro popup is shown; its close callback opens the modes, records the popup as
            // seen and resumes the selector.
            _startGameButton.SafeAddListenerWithTap(() =>
            {
                if (!_gameManager.UserStats.HasSeenGameModesPopup)
                {
                    _liftSelector.Pause();
                    _screenManager.ShowPopup<GameModesIntroPopup>().Init(() =>
                    {
                        ToggleGameModeButtonState(true);
                        _gameManager.ConfirmGameModesPopupSeen();
                        _liftSelector.Resume();
                    });
                    return;
                }
                // Example: after Show the flag is true, so the first tap opens the modes and the
                // flag flips to false; the next tap passes false, closes them and leaves the flag
                // true again.
                ToggleGameModeButtonState(_gamemodesOpen);
            });
            _towermodeButton.SafeAddListenerWithTap(() =>
            {
                // Collapses the mode buttons and disables all three buttons so a second tap cannot
                // start twice; reopening the modes re-enables tower and endless, and Show
                // re-enables start.
                LiftSelectionChanged();
                _startGameButton.interactable = false;
                _endlessmodeButton.interactable = false;
                _towermodeButton.interactable = false;
                _gameManager.UpdatePlayButtonPressesStats();
                // Once a checkpoint past the first stage is saved, the first tower tap offers to
                // resume from it or restart; closing the popup goes on to the stage selection.
                if (!_gameManager.UserStats.HasSeenCheckpointPopup && _gameManager.UserStats.CheckpointStage != "Gold Mine")
                {
                    _gameManager.ConfirmCheckpointPopupSeen();
                    // Marked seen before showing, so the popup appears once; the stage is looked
                    // up by the saved checkpoint id, and Find gives null when no tower stage
                    // matches.
                    _screenManager.ShowPopup<CheckpointPopup>().Init(ContentManager.Stages.TowerStages.Find(s => s.Id == _gameManager.UserStats.CheckpointStage),
                        () => _screenManager.ShowScreen<TowerStageSelectionPanel>());
                    return;
                }
                _screenManager.ShowScreen<TowerStageSelectionPanel>();
            });
            _endlessmodeButton.SafeAddListenerWithTap(() =>
            {
                LiftSelectionChanged();
                _startGameButton.interactable = false;
                _endlessmodeButton.interactable = false;
                _towermodeButton.interactable = false;
                _gameManager.UpdatePlayButtonPressesStats();
                var startStage = ContentManager.Stages.EndlessStage;
                // Example: with the press count at 3 or more, ads not disabled and the constant
                // enabled, an ad plays first, and its callback resets the count and starts the
                // endless stage whatever the show result; otherwise play starts at once.
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                   
                    _adsManager.ShowAd(null, (session, showResult) =>
                    {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>(); 
                        _gameManager.StartNextObjective(startStage);
                    }, false);
                    
                    return;
                }

                _soundManager.PlayClip("MainMenuPlay");
                _screenManager.ShowScreen<HUDPanel>();
                _gameManager.StartNextObjective(startStage);
            });
            // Turning the component off keeps the start button from reacting until the game
            // manager is ready.
            _startGameButton.enabled = false;
            _settingsButton.SafeAddListenerWithTap(() => { NavigateTo<SettingsPanel>(); });
            _coinStoreButton.SafeAddListenerWithTap(() =>
            {
                _soundManager.PlayClip("CoinStoreOpen");
                _screenManager.ShowScreenNoAudio<CoinStorePanel>(null);
            });
            
            // The start button's parent image is hidden here and faded in once data is ready.
            var startGameButtonImage = _startGameButton.transform.parent.GetComponent<Image>();
            startGameButtonImage.SetAlpha(0);
            // Polls once per frame; relies on Initialize having already set _gameManager.
            while (!_gameManager.IsReady)
                yield return null;

            // show the labels only once data is ready, otherwise it can flick
            startGameButtonImage.DOFade(1, 0.3f);
            _startGameButton.enabled = true;
            // The store service is initialized only after the game manager is ready.
            this.GetStoreService().Initialize();
        }

        /// <summary>
        /// Pauses the lift selector while the no-ads UI is open and resumes it when that UI reports
        /// it was closed.
        /// </summary>
        private void ToggleAdButton(bool wasClosed)
        {
            if (wasClosed)
            {
                _liftSelector.Resume();
            }
            else
            {
                _liftSelector.Pause();
            }
        }

        [UsedImplicitly]private void Update()
        {
            // The back key opens a quit confirmation, but only while the screen manager's canvas
            // accepts input and no popup is open; confirming calls Application.Quit.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
            {
                _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.QuitGameHead,
                                                                      ScriptLocalization.Popups.QuitValdaroText, ScriptLocalization.Popups.QuitGameOKButton, ScriptLocalization.Popups.QuitGameCancelButton, Application.Quit, null);
            }
        }

        /// <summary>
        /// Resolves every service once; the tap listeners and Show read these fields later.
        /// </summary>
        protected override void Initialize()
        {
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _gameManager = this.GetGameManager();
            _coinManager  = this.GetCoinManager();
            _pushManager = this.GetPushService();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _notificationsManager = this.GetNotificationManager();
            _leaderboardManager = this.GetLeaderboardManager();
            _appServices = this.GetAppServices();
            _towermodeButtonTransform = _towermodeButton.transform.parent;
            _endlessmodeButtonTransform = _endlessmodeButton.transform.parent;
        }
        
        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            // The mode buttons start collapsed and _gamemodesOpen is true, so the next start tap
            // opens them.
            _endlessmodeButtonTransform.localScale = Vector3.zero;
            _towermodeButtonTransform.localScale = Vector3.zero;
            _gamemodesOpen = true;
            _startGameCanvasGroup.DOFade(1, 0.1f);
            _currentPopup = null;
            // A new selector is built on every Show and keeps the previous lift only on back
            // navigation; Hide removes the lift from the old one.
            _liftSelector = new LiftSelector(_selectorConfig, isBackNav ? _currentSelectedLift : null, 0);

            // Once all stages are complete the floor number is blanked and the king label and
            // image replace the highest-floor record.
            if (_gameManager.UserStats.HasCompletedAllStages())
            {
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

            // The mode background stays invisible until ToggleGameModeButtonState opens the modes.
            _gameModesBackground.SetAlpha(0);

            // in case we just got a perfect, delay the enter menu
            if (_screenManager.WasShowingScreen<StageCompletedPanel>()
                || _screenManager.WasShowingScreen<GameOverPanel>())
            {
                _delay = 0.65f;
            }
            // Example: returning from game over after a Hide sets 0.65, so lifts start animating
            // 0.65 s in; any other Show after a Hide uses 0.
            Delay(_delay, () => _liftSelector.InitLifts(0.35f, false, null));
            
            // a dirty hack to not show gift stuff
            if (_gameManager.Session != null && _gameManager.Session.PreviousStage.Stage.IsTutorial && ShowCount < 2)
            {
                _coinGiftButton.SetActive(false);
                _firstRunGiftTutorial.Init(_screenManager);
                _screenManager.ToggleLiftSelectorInteraction(false);
                return;
            }
            
            _leaderboardManager.GlobalLeaderboard.Init(false, null);
            _coinGiftButton.SetActive(true);
            _firstRunGiftTutorial.gameObject.SetActive(false);
            // Changing the lift collapses the open mode buttons.
            _liftSelector.SelectionChanged += LiftSelectionChanged;
            // Staggered by 0.1 s; since the sharing check bails while any popup shows, it is
            // skipped whenever the permission popup opened first.
            Delay(1.5f, TryShowPermissionPopup);
            Delay(1.6f, ()=>
            {
                TryShowSharingPopup();
            });
            
            _screenManager.ToggleLiftSelectorInteraction(true);
            _startGameButton.interactable = true;
        }
        
        private void LiftSelectionChanged()
        {
            ToggleGameModeButtonState(false);
        }

        private void ToggleGameModeButtonState(bool on)
        {
            // Stops running tweens first so a quick open-then-close does not leave two scale or
            // fade tweens fighting.
            _towermodeButtonTransform.DOKill();
            _endlessmodeButtonTransform.DOKill(); 
            _gameModesBackground.DOKill();
            if (on)
            {
                // Z 0 with raycasts on lets the background catch taps behind the open mode
                // buttons; closing pushes it to z 500 and turns raycasts off.
                _gameModesBackground.transform.DOLocalMoveZ(0,0);
                _gameModesBackground.raycastTarget = true;
                _gameModesBackground.DOFade(1, 0.3f);
                // Endless is only tappable once all stages are complete, though its button still
                // scales in.
                _endlessmodeButton.interactable = _gameManager.UserStats.HasCompletedAllStages();
                _towermodeButton.interactable = true;
                _towermodeButtonTransform.DOScale(1, 0.75f)
                                         .SetDelay(0)
                                         .SetEase(_screenManager.ButtonAnimationCurve)
                                         .OnStart(() =>
                                          {
                                              _soundManager.PlayClip("PlayOptionsSingles1"); 
                                          });
                // The 0.1 s delay staggers the endless button behind the tower button, each with
                // its own sound at animation start.
                _endlessmodeButtonTransform.DOScale(1, 0.75f)
                                         .SetDelay(0.1f)
                                         .SetEase(_screenManager.ButtonAnimationCurve)
                                         .OnStart(() =>
                                          {
                                              _soundManager.PlayClip("PlayOptionsSingles2"); 
                                          });
            }
            else
            {
                _gameModesBackground.transform.DOLocalMoveZ(500,0);
                _gameModesBackground.raycastTarget = false;
                _gameModesBackground.DOFade(0, 0.3f);
                // Set false here so the flip below always leaves it true after closing.
                _gamemodesOpen = false;
                _towermodeButtonTransform.DOScale(0, 0.25f).SetEase(Ease.OutSine);
                _endlessmodeButtonTransform.DOScale(0, 0.25f).SetEase(Ease.OutSine);
            }

            // After opening, this flips the flag; after closing it turns the false set above into
            // true.
            _gamemodesOpen = !_gamemodesOpen;
        }
        
        /// <summary>
        /// Skips when the notification manager has nothing to ask or when a loading panel or popup
        /// is already up.
        /// </summary>
        private void TryShowPermissionPopup()
        {
            if (!_notificationsManager.CanShowPrePermissionPopup 
                || _screenManager.IsShowingLoadingPanel 
                || _screenManager.IsShowingAnyPopup())
            {
                return;
            }
            
            _liftSelector.Pause();

            var req = _notificationsManager.GetPrePermissionRequest();
            var popup = _screenManager.ShowPopup<GenericPopup>();
            _currentPopup = popup;
            popup.Init(
                LocalizationManager.GetTranslation("Popups/PrePermissionHead" + req.TriggerValue),
                LocalizationManager.GetTranslation("Popups/PrePermissionText" + req.TriggerValue),
                LocalizationManager.GetTranslation("Popups/PrePermissionSubmit" + req.TriggerValue), 
                LocalizationManager.GetTranslation("Popups/PrePermissionCancel" + req.TriggerValue), () =>
                {
                    // The request is consumed on both answers; on accept the push pre-permission
                    // is confirmed half a second later.
                    _notificationsManager.ConsumeQueuedNotification(req, true);
                    Delay(0.5f, ()=>
                    {
                        _pushManager.ConfirmPrePermission(true);
                    });
                    _liftSelector.Resume();
                    _currentPopup = null;
                }, () =>
                {
                    _notificationsManager.ConsumeQueuedNotification(req, false);
                    _liftSelector.Resume();
                    _currentPopup = null;
                });
        }

        /// <summary>
        /// Offers a coin reward for sharing the app, under the same loading-panel and popup checks
        /// as the permission popup.
        /// </summary>
        private void TryShowSharingPopup()
        {
            
            if (!_appServices.CanAskForSharing
                || _screenManager.IsShowingLoadingPanel 
                || _screenManager.IsShowingAnyPopup())
            {
                return;
            }
            
            _liftSelector.Pause();
            var popup = _screenManager.ShowPopup<GenericPopup>();
            _currentPopup = popup;
            popup.Init(
                ScriptLocalization.Misc.ShareHead,
                                    string.Format(ScriptLocalization.Misc.ShareText, ContentManager.GameConstants.CoinsGivenOnShare), 
                                    ScriptLocalization.Misc.ShareOK, ScriptLocalization.Misc.ShareCancel, 
                () => 
                {
                    // After the share sheet closes the selector resumes and, 1 s later, the coins
                    // are credited; the count-up clip is stopped 0.82 s after it starts and the
                    // end clip plays.
                    _appServices.ShowShareAppSheet(() =>
                    {
                        _liftSelector.Resume();
                        Delay(1f, () =>
                        {
                            _coinManager.AddBalance(ContentManager.GameConstants.CoinsGivenOnShare, BalanceChangeReason.CoinGift);
                            var countUpSfx = _soundManager.PlayClip("CoinCountUp");
                            Delay(0.82f, () =>
                            {
                                if (countUpSfx != null)
                                {
                                    countUpSfx.Stop();
                                }
                                _soundManager.PlayClip("CoinCountUpEnd");
                            });
                        });
                    }, false);
                }, () =>
                {
                    // Declining reports the dismissal to the app services and grants nothing.
                    _appServices.SharingDismissed();
                    _liftSelector.Resume();
                });
        }
        
        public override void Hide(bool wasBack)
        {
            // A popup left open is closed before the base hide runs.
            if (_currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
            base.Hide(wasBack);
            _startGameCanvasGroup.DOFade(0f, 0.4f);
            // Zeroed so later Shows animate lifts in at once unless arriving from a result screen.
            _delay = 0;
            _currentSelectedLift = _liftSelector.RemoveLift();
        }
        
        public override void Hidden()
        {
            // Closes the tracked popup again after the base Hidden runs.
            base.Hidden();

            if ( _currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
        }
    }
}
