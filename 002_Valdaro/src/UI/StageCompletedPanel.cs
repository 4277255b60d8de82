namespace Valdaro.UI
{
    using DG.Tweening;
    using Valdaro.Core;
    using Valdaro.Gameplay;
    using Valdaro.Services;
    using Fox.UI;
    using I2.Loc;
    using JetBrains.Annotations;
    using TMPro;
    using UnityEngine;
    using Animation = UnityEngine.Animation;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// End-of-stage screen: shows the stage reached and either the record floor or the
    /// completed-all-stages badge, animates its buttons in, and offers continue or quit.
    /// </summary>
    public class StageCompletedPanel : ScreenBaseOverride
    {
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _stageCompletedHeadLabel;

        [UsedImplicitlyAttribute]
        [SerializeField]
        private TextMeshProUGUI _stageCompletedHeadBackLabel;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _floorNumberLabel;

        [UsedImplicitly]
        [SerializeField]
        private Image _valdaroKingImage;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _floorInfoLabel;

        [UsedImplicitly]
        [SerializeField]
        private Button _towerExpanderButton;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _expanderHolder;

        [UsedImplicitly]
        [SerializeField]
        private Image _towerExpanderArrowImage;

        [UsedImplicitly]
        [SerializeField]
        private Image _towerExpanderBackground;

        [UsedImplicitly]
        [SerializeField]
        private Button _towerExpanderCloseButton;

        [UsedImplicitly]
        [SerializeField]
        private Slider _towerExpanderSlider;

        [UsedImplicitly]
        [SerializeField]
        private Button _resumeGameButton;

        [UsedImplicitly]
        [SerializeField]
        private Button _menuButton;

        [UsedImplicitly]
        [SerializeField]
        private CoinTally _coinTally;

        [UsedImplicitly]
        [SerializeField]
        private LiftSelectorConfiguration _selectorConfig;

        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private LiftSelector _liftSelector;
        private ILiftProfile _currentSelectedLift;
        private bool _towerIsShowing = false;

        [UsedImplicitly]
        [SerializeField]
        private ParticleSystem _particles;
        
        /// <summary>
        /// Overshooting scale curve for the menu button, peaking at 1.222 near 18% of the tween and
        /// settling at 1 by the end.
        /// </summary>
        private readonly AnimationCurve _menuButtonCurve = new AnimationCurve(new[]
                                                                               {
                                                                                   new Keyframe(0f     , 0f   ), 
                                                                                   new Keyframe(0.183f , 1.222f), 
                                                                                   new Keyframe(0.333f , 0.8f  ), 
                                                                                   new Keyframe(0.517f , 1.034f), 
                                                                                   new Keyframe(0.65f  , 0.979f), 
                                                                                   new Keyframe(0.8f   , 1.01f ), 
                                                                                   new Keyframe(1      , 1f    ), 
                                                                               });

        [UsedImplicitly]
        private void Start()
        {
            this.GetStoreService().Initialize();
        }

        public void Init(StageOutroCompletedData data)
        {
            // Duration 0 snaps the arrow back to its unrotated pose at once instead of tweening
            // it.
            this._towerExpanderArrowImage.transform.DORotate(Vector3.zero, 0);
        }

        protected override void Initialize()
        {
            this._gameManager       = this.GetGameManager();
            this._screenManager     = this.GetScreenManager();
            this._soundManager      = this.GetSoundManager();

            // Pauses the lift selector while the quit confirmation is open; both popup answers
            // resume it, so every pause is matched.
            this._menuButton.SafeAddListenerWithBackTap(() =>
                                                        {
                                                        	this._liftSelector.Pause();
                                                            this._screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.QuitGameHead, ScriptLocalization.Popups.QuitAreYouSure, ScriptLocalization.Popups.QuitGameOKButton, ScriptLocalization.Popups.QuitGameCancelButton, () =>
                                                                                                                                       {
                                                                                                                                           // Quit runs in this order: sound, end the game,
                                                                                                                                           // navigate to selection, then resume the selector
                                                                                                                                           // paused when the popup opened.
                                                                                                                                           this._soundManager.PlayClip("PauseQuit");
                                                                                                                                       	this._gameManager.QuitCurrentGame();
                                                                                                                                       	this.NavigateTo<SelectionPanel>();
                                                                                                                                           this._liftSelector.Resume();
                                                                                                                                       }, () => { this._liftSelector.Resume(); });
                                                        });

            this._resumeGameButton.SafeAddListenerWithTap(() =>
                                                          {
                                                          	// Navigates to the HUD before advancing, so the next
                                                          	// stage starts with the HUD as the active screen.
                                                          	this.NavigateTo<HUDPanel>();
                                                          	this._gameManager.ResumeToNextStage();
                                                          });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            // Collapses the mask before the base show runs, so the panel starts from zero scale.
            this.Mask.localScale = Vector3.zero;

            base.Show(previousPanelResult, theme, isBackNav);

            if (this._screenManager.HasAnyUnseenGiftCodes())
            {
                    // Waits 2 seconds before the gift popup; the selector is paused while the
                    // popup is up and resumed by its close callback.
                    this.Delay(2, () =>
                                 {
                                     this._liftSelector.Pause();
                                     this._screenManager.ShowGiftInfoPopup(this._liftSelector.Resume);
                                 });
            }

            // On back navigation the lift that Hide stored is restored; otherwise the selector
            // starts with no lift chosen.
            this._liftSelector = new LiftSelector(this._selectorConfig, isBackNav ? this._currentSelectedLift : null, 0);

            // Update labels and floor
            if (this._gameManager.UserStats.HasCompletedAllStages())
            {
                // With every stage done the floor number is blanked and the badge stands in for
                // the record floor.
                this._floorNumberLabel.text       = "";
                this._floorInfoLabel.text         = ScriptLocalization.MainPanel.ValdaroKing;
                this._valdaroKingImage.gameObject.SetActive(true);
            }
            else
            {
                this._floorNumberLabel.text       = this._gameManager.RecordFloor.ToString();
                this._floorInfoLabel.text         = ScriptLocalization.MainPanel.HighestFloor;
                this._valdaroKingImage.gameObject.SetActive(false);
            }

            // Stage names are looked up under the "Stages/" term prefix plus the stage id, e.g.
            // "Stages/" + id.
            var titleText = string.Format(ScriptLocalization.StageCompletedPanel.StageReached, LocalizationManager.GetTranslation("Stages/" + this._gameManager.Session.CurrentStage.Stage.Id));
            this._stageCompletedHeadLabel.text = titleText;
            this._stageCompletedHeadBackLabel.text = titleText;

            this._stageCompletedHeadLabel.GetComponent<Animation>()    .Play();
            this._stageCompletedHeadBackLabel.GetComponent<Animation>().Play();

            // Particles only play on a fresh arrival, not when returning to this screen.
            if (!isBackNav)
            {
                this._particles.Play();
            }

            this._soundManager.PlayClip("StageCompletedHeadingAppear");

            var expanderRectTransform = this._towerExpanderButton.GetComponent<RectTransform>();
            var coinCanvasGroup       = this._coinTally.GetComponent<CanvasGroup>();

            // Parks the expander 400 units below its slot, hides the coin tally and shrinks the
            // menu button, so the tween below always starts from the same pose.
            expanderRectTransform.anchoredPosition = new Vector2(this._expanderHolder.anchoredPosition.x, -400);
            coinCanvasGroup.alpha                  = 0;

            this._menuButton.transform.localScale = Vector3.zero;

            expanderRectTransform.DOAnchorPosY(0, .75f)
                                 .SetEase(Ease.OutSine)
                                 .OnComplete(() =>
                                             {
                                                 // The menu button and coin tally only appear after
                                                 // the expander has finished sliding in.
                                                 this._menuButton.transform.DOScale(1, 1)
                                                                   .SetEase(this._menuButtonCurve);

                                                 coinCanvasGroup.DOFade(1, .75f);
                                             });
        }

        public override void Shown(bool isBackNav = false)
        {
            base.Shown(isBackNav);

            // Lifts are created only once the panel has finished showing; the sound uses the same
            // 0.65 delay so the two stay in step.
            this._liftSelector.InitLifts(0.65f);
            this._soundManager.PlayClip("StageCompletedLiftsAppear", 0.65f);
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);

            this.StopAllCoroutines();

            // Keeps the removed lift so a later back navigation into this panel can restore it.
            this._currentSelectedLift = this._liftSelector.RemoveLift();
        }
        private void ShowTowerExpander()
        {
            // Opening the tower hides the lifts and selector and disables the screen canvas so
            // nothing behind the expander takes input.
            this._towerIsShowing = true;
            
            this._towerExpanderArrowImage.transform.DORotate(new Vector3(0f, 0f, -180f), .5f);
            
            this._liftSelector.RemoveLift();
            this._liftSelector.HideSelectorUI();
            // Also blocks the Escape shortcut in Update, which checks this flag.
            this._screenManager.CanvasGroup.interactable = false;
            
            this._towerExpanderBackground.DOFade(1, .5f);
            this._towerExpanderBackground.raycastTarget = true;
        }

        private void HideTowerExpander()
        {
            this._towerIsShowing = false;
            
            this._towerExpanderArrowImage.transform.DORotate(Vector3.zero, .5f);
            // Lifts come back with a shorter 0.35 delay than on first show, matched by the sound
            // delay.
            this._liftSelector.InitLifts(.35f);
            this._soundManager.PlayClip("StageCompletedLiftsAppear", 0.35f);
            this._towerExpanderBackground.DOFade(0, .5f);
            this._towerExpanderBackground.raycastTarget = false;

            this._screenManager.CanvasGroup.interactable = false;
            this._expanderHolder
                .DOAnchorPosY(-400, .5f)
                .SetEase(Ease.InSine);
        }
        
        public override void Hidden()
        {
            base.Hidden();
            // Clears the flag so the next showing starts with the tower closed.
            this._towerIsShowing = false;
        }

        [UsedImplicitly]
        private void Update()
        {
            // Escape acts like the menu button, but only while the screen takes input and no popup
            // is open, so it cannot stack quit popups.
            if (Input.GetKeyDown(KeyCode.Escape) && this._screenManager.CanvasGroup.interactable &&
                !this._screenManager.IsShowingAnyPopup())
            {
                this._menuButton.onClick.Invoke();
            }
        }
    }
}
