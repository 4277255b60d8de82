/*
 * Drives the in-stage heads-up display by reacting to game-manager and tutorial-manager events.
 * Each event rebuilds hearts and passenger counters, slides the top bar, power-up bar and
 * objective window in or out, flashes a coloured screen border, plays sounds, or runs the
 * stage-complete and gift sequences. Steering EventTriggers and the pause, skip, claim and
 * double-coins buttons send input back to the game manager. Handlers share state through private
 * fields such as _timerUpdateEnabled, _userSkippingObjective, _currentFlasherMode and
 * _uiPassengers. Most ordering comes from DOTween delays, Delay callbacks and coroutines, not from
 * per-frame logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using static iOSHapticFeedback;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.User;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UIExtensions = Fox.Extensions.UIExtensions;

namespace Valdaro.UI
{
    /// <summary>
    /// Screen shown while a stage is played. Show tells apart a return from the coin store, a
    /// return from the pause or new-record panels, and a fresh entry. Initialize subscribes every
    /// handler below to the managers it resolves.
    /// </summary>
    public class HUDPanel : ScreenBaseOverride
    {
        #region Inspector Fields

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private bool _useLeftHanded;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _feedbackLabel;

        /// <summary>
        /// _toplistRectTransform holds timer, hearts and passenger counters. It rests at
        /// SafeAreaTopOffset while hidden and is shown by animating its Y to -280
        /// (HideDisplayAsync, SessionRevived).
        /// </summary>
        [Header("Top Bar")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _toplistRectTransform;

        /// <summary>
        /// Countdown seconds label. Its parent is registered with TrailManager, toggled per
        /// objective, and pulsed by TimeAdded, so Initialize and OnDestroy must use the same parent
        /// transform.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _timeSecLabel;

        /// <summary>
        /// Receives one UIPassenger counter per objective requirement in PopulateTopBar;
        /// ClearTopBar destroys them.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _topBarPassengerParent;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _passengerPrefab;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _coinTally;

        /// <summary>
        /// Heart row made of UILife children. Consumed hearts always sit before filled ones, so the
        /// last child is the final heart and is the one given the one-life heartbeat tween.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _topBarLivesParent;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _livesPrefab;

        /// <summary>
        /// Shown only when the loaded objective has PlayerCanFail set (PopulateTopBar).
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _lifeAndPassengerPanel;

        /// <summary>
        /// _powerupsRectTransform parents the PowerUpButton instances rebuilt on each fresh Show.
        /// Its Y is 0 while hidden and 260 while shown.
        /// </summary>
        [Header("Powerup Bar")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _powerupsRectTransform;

        [Header("Steering and Pause")]
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _pauseButton;

        /// <summary>
        /// Anchors are rewritten by FlipControls; the LayoutGroup on the same object gets its child
        /// alignment flipped too.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _steeringButtonsRect;

        /// <summary>
        /// The steering arrows are EventTriggers. Initialize fetches the Button and CanvasGroup on
        /// the same objects, and the Toggle methods use those for enabled and faded states.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private EventTrigger _upButton;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private EventTrigger _downButton;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _upButtonImage;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _downButtonImage;

        /// <summary>
        /// On/off sprite pairs, swapped by the press, enter and release handlers.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _upButtonOn;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _upButtonOff;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _downButtonOn;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _downButtonOff;

        [Header("Objective Window")]
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _objectiveWindowPassengerPrefab;

        /// <summary>
        /// One instance per requirement is placed under _objectiveWindowPassengerParent and spun
        /// through its LevelInfoPassengerSlot.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _objectiveWindowPassengerSlotPrefab;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _objectiveWindowPassengerParent;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _objectiveWindowLifePrefab;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _objectiveWindowLifeParent;

        /// <summary>
        /// The time-only group and the time-and-life group are alternatives:
        /// PopulateAndAnimateObjectiveWindow activates at most one, depending on HasTimeLimit and
        /// HasLifeLimit.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _objectiveWindowTimeOnlyGO;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowTimeOnlyTimeLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _objectiveWindowTimeAndLifeGO;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowTimeAndLifeTimeLabel;

        /// <summary>
        /// Fades in with the window; its fade-out completion calls ResetObjectiveWindow.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _objectiveWindowCanvasGroup;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowStageNameLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowStageNameShadowLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowStageNameBackLabel;

        /// <summary>
        /// Window Y is 0 when shown, 200 while leaving, and is reset to -200 for the next entrance.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _objectiveWindowRectTransform;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _objectiveWindowBackgroundFade;

        /// <summary>
        /// Value is the stage progression remapped from 0..1 into 0.1..0.97. It is set instantly,
        /// or tweened over 1.5s during a skip.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Slider _objectiveWindowProgressSlider;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _objectiveWindowProgressLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _skipObjectiveButton;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _skipObjectiveButtonLabel;

        /// <summary>
        /// Enabled only during a skip rewind, and disabled again once _rewindCanvas has faded back
        /// out.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RewindController _rewindController;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _rewindCanvas;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _objectiveWindowPassengersCanvas;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _objectiveWindowsLifeAndTimeCanvas;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _skipObjectiveCanvasGroup;

        /// <summary>
        /// Only raises _hideObjectiveWindowUserInput, which HideDisplayAsync polls every frame.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _hideObjectiveWindowButton;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private ParticleSystem _skipProgressBarParticles;

        /// <summary>
        /// Preferred height of the ad area: tweened to 510 when an ad is shown, to 0 otherwise, and
        /// snapped to 0 first when a previous objective exists.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private LayoutElement _adAndObjectiveLayoutElement;

        /// <summary>
        /// Sprite is picked at random from _slappyAdsImages each time an ad is shown; the list must
        /// not be empty then.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _slappyAdsHeroImage;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private List<Sprite> _slappyAdsImages;

        /// <summary>
        /// Parked at Y -540 off-screen; slid in only when an ad is shown.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _animatedAdRect;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _chickenPoxAdButton;

        /// <summary>
        /// Completion badge: switched on 0.7s after an objective or stage completes, then faded out
        /// and switched off.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _objectiveCompletedCanvasGroup;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private ParticleSystem _objectiveCompletedSparklesEffect;

        /// <summary>
        /// _counterLabel and _counterBackground show the 3-2-1 countdown that
        /// ResumeFromPauseCountdownAsync runs before unpausing.
        /// </summary>
        [Header("Pause")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _counterLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _counterBackground;

        [Header("Stage Completed and Gift")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _nextStageArrowImage;

        /// <summary>
        /// Its tap listener is attached only after the claim panel has faded in, in
        /// EnableAndShowClaimGiftUi.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _claimGiftButton;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _claimGiftCanvasGroup;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _giftBackground;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _newGiftCanvasGroup;

        /// <summary>
        /// Reward label holder: Y 630 for coin rewards, 790 for a lift reward, which leaves room
        /// for _liftAttributes.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _newGiftHolder;

        /// <summary>
        /// _newGiftLabel, _newGiftShadowLabel and _newGiftBackLabel always get the same text, and
        /// all three count up together when coins are doubled.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _newGiftLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _newGiftShadowLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _newGiftBackLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _newGiftSubLabel;

        /// <summary>
        /// The parent of this button is the object toggled; it is visible only for coin gifts that
        /// carry no lift.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _doubleCoinsButton;

        /// <summary>
        /// Holds the speed and capacity slot rows built in ShowClaimButton for a lift reward.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _liftAttributes;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _speedParent;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _capacityParent;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _speedSlotPrefab;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _capacitySlotPrefab;

        /// <summary>
        /// _stageCompletedFeedback is the result board. It rests at SafeAreaTopOffset, slides to Y
        /// -850 to show the stats, and slides back after the total score is shown.
        /// </summary>
        [Header("Stage Completed")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _stageCompletedFeedback;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _stageCompletedFeedbackHeadLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsFloorReachedLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsReachedValueLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsDeliveryLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsDeliveredValueLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsSurvivedLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _statsSurvivedValueLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _stageCompletedFeedbackTotalScoreLabel;

        /// <summary>
        /// Positive and negative colours are shared by the survivors value label and the endless
        /// score delta label.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Color _positiveLabelColor;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Color _negativeLabelColor;

        /// <summary>
        /// Summary overlay, used only the first time a stage is completed.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private SummaryOverlay _summaryOverlay;

        /// <summary>
        /// Tutorial hint elements: ShowButtonFx fades them in and KillThrustTween fades them out.
        /// </summary>
        [Header("Intro Sequence")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _showhrustUpBackground;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _holdLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _thrustUpParticleSystem;

        /// <summary>
        /// Game-over graphic: its sprite depends on the fail reason and GameOver scales it in.
        /// </summary>
        [Header("Game Over")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Transform _gameOverTransform;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _gameOverImage;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _outOfLivesSprite;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Sprite _outOfTimeSprite;

        /// <summary>
        /// Shown only for FailReason.TimeDepleted.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _gameOverClockLabel;

        /// <summary>
        /// Full-screen border tinted with _outOfTimeColor or _outOfLivesColor and animated by
        /// FlashBorder.
        /// </summary>
        [Header("Flashing Border")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _flashingBorder;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Color _outOfTimeColor;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Color _outOfLivesColor;

        /// <summary>
        /// Outro masking: the inverted mask starts at scale 6 and shrinks to 0.03 in
        /// StageOutroCompleted; _blacker is then made opaque.
        /// </summary>
        [Header("Masking")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Image _blacker;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private GameObject _invertedMaskGO;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private CanvasGroup _invertedMaskCanvas;

        /// <summary>
        /// Endless mode shows the running score, a transient +n/-n delta, and elapsed time split
        /// into whole seconds and a fractional part.
        /// </summary>
        [Header("Endless mode")]

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _endlessScoreLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _endlessScoreCurrentPassengersLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _endlessTimeLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _endlessTimeEndLabel;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private RectTransform _endlessClock;

        /// <summary>
        /// Debug gift button, enabled and wired only in non-release builds (see Start).
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField] private Button _debugGiftButton;

        #endregion

        #region Private Variables
        public Func<bool> SkipCallback { get; set; }

        private IGameManager _gameManager;
        private ITutorialManager _tutorialManager;
        private ValdaroScreenManager _screenManager;
        private IValdaroAppServices _appServices;
        private RectTransform _pauseButtonRect;
        private RectTransform _claimGiftButtonRect;
        /// <summary>
        /// Cached from _steeringButtonsRect in Initialize so FlipControls can change its child
        /// alignment.
        /// </summary>
        private LayoutGroup _steeringLayoutGroup;
        private bool _thrustSliderAnimating;
        /// <summary>
        /// Lives on the pause button's parent. Update treats alpha above 0.9 as "pause button
        /// visible".
        /// </summary>
        private CanvasGroup _pauseCanvasGroup;
        private CanvasGroup _downButtonCanvasGroup;
        private CanvasGroup _upButtonCanvasGroup;
        private Button _thrustUpButton;
        private Button _thrustDownButton;
        /// <summary>
        /// Swedish culture formats decimals with a comma, which SessionUpdate splits on. This keeps
        /// the split independent of the device culture.
        /// </summary>
        private readonly CultureInfo _cultureInfo = new CultureInfo("sv-SE");

        #endregion

        #region Events
        /// <summary>
        /// Raised on an up-arrow press and when a held pointer slides onto the up arrow.
        /// </summary>
        public event Action ThrustUpButtonPressed;
        #endregion

        #region MonoBehaviour Methods

        /// <summary>
        /// Wires button listeners once. Each listener reads _gameManager or _screenManager only
        /// when tapped, so Initialize must have resolved them first.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            if (_pauseButton != null)
            {
                // ShowPauseScreen, the Paused handler, opens PausePanel only when
                // PausedData.UsePausePanel is true and the stage is not a tutorial.
                _pauseButton.SafeAddListenerWithTap(() =>
                {
                    _gameManager.Pause(true);
                });
            }
            _skipObjectiveButton.SafeAddListenerWithTap(() =>
            {
                // When the game manager refuses the skip, the coin store opens instead. The
                // objective-window coroutine is stopped first so the window stays up; Show
                // restarts it when returning from CoinStorePanel.
                if (_gameManager.TrySkipObjective(_gameManager.Session.CurrentStage.CurrentObjective.Objective))
                {
                    _gameManager.SkipObjective();
                    _skipObjectiveButton.interactable = false;

                    // The skip area is fully faded out before it is deactivated, so it is never
                    // cut off mid-fade.
                    _skipObjectiveCanvasGroup.DOFade(0, 0.2f).OnComplete(() =>
                    {
                        _skipObjectiveCanvasGroup.gameObject.SetActive(false);
                    });
                }
                else
                {
                    StopCoroutine(HideDisplayAsync);
                    _screenManager.ShowScreen<CoinStorePanel>();
                }
            });

            // Store identifier chosen per platform and captured by the listener below.
            var chickenPoxStoreId = Application.platform == RuntimePlatform.Android ? "com.lorvevia.chickenpox" : "951003542";
            _chickenPoxAdButton.SafeAddListenerWithTap(() =>
            {
                NPBinding.Utility.OpenStoreLink(chickenPoxStoreId);
            });
            _hideObjectiveWindowButton.SafeAddListener(() =>
            {
                _hideObjectiveWindowUserInput = true;
            });
            // PointerDown starts a move. PointerUp and PointerExit both release. PointerEnter
            // restarts a move when a finger that is already held slides onto an arrow; the Enter
            // handlers check this.
            _upButton.AddListener(EventTriggerType.PointerDown, UpButtonPressed);
            _downButton.AddListener(EventTriggerType.PointerDown, DownButtonPressed);
            _upButton.AddListener(EventTriggerType.PointerUp, ButtonReleased);
            _downButton.AddListener(EventTriggerType.PointerUp, ButtonReleased);
            _upButton.AddListener(EventTriggerType.PointerExit, ButtonReleased);
            _downButton.AddListener(EventTriggerType.PointerExit, ButtonReleased);
            _upButton.AddListener(EventTriggerType.PointerEnter, UpButtonEnter);
            _downButton.AddListener(EventTriggerType.PointerEnter, DownButtonEnter);

            // Release builds return here, so the debug gift button is neither activated nor wired.
            if (ContentManager.GameConstants.IsReleaseBuild) return;
            _debugGiftButton.gameObject.SetActive(true);
            _debugGiftButton.SafeAddListener(() => _gameManager.SpawnGiftBox());
        }

        /// <summary>
        /// StopAllCoroutines ends any running resume countdown or HideDisplayAsync, so none of them
        /// resumes the game after the HUD is hidden.
        /// </summary>
        public override void Hide(bool wasBack)
        {
            transform.gameObject.SetActive(false);
            StopAllCoroutines();
            base.Hide(wasBack);
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            // Back from the coin store, reached after a refused skip: the objective window is
            // still up, so only its hide countdown and hide button are restored.
            if (UIBase.ScreenManager.WasShowingScreen<CoinStorePanel>())
            {
                base.Show(previousPanelResult, theme, isBackNav);
                StartCoroutine(HideDisplayAsync);
                _hideObjectiveWindowButton.interactable = true;
            }
            else if (UIBase.ScreenManager.WasShowingScreen<PausePanel>() || UIBase.ScreenManager.WasShowingScreen<NewFloorRecordPanel>())
            {
                base.Show(previousPanelResult, theme, isBackNav);

                if (_gameManager.StageSession != null && _gameManager.StageSession.State == SessionState.GameOver)
                {
                    Hide(false);
                }
                else
                {
                    ResumeFromPauseCountdown();
                }

            }
            else
            {
                // Fresh entry: isBackNav is forced to false, and every transient visual from a
                // previous stage is reset to its start state before the power-up buttons are
                // rebuilt.
                base.Show(previousPanelResult, theme, false);
                FlipControls(_gameManager.IsLeftHanded);

                _objectiveCompletedCanvasGroup.gameObject.SetActive(false);
                // Top bar and power-up bar start at their hidden positions. HideDisplayAsync
                // slides them in later.
                _toplistRectTransform.anchoredPosition = new Vector2(0, 0 + SafeAreaTopOffset);
                _powerupsRectTransform.anchoredPosition = new Vector2(0, 0);
                _claimGiftCanvasGroup.alpha = 0;
                _claimGiftCanvasGroup.gameObject.SetActive(false);
                _claimGiftCanvasGroup.interactable = false;
                // Endless score panel and clock start at scale zero; StartEndlessMode scales them
                // up.
                _endlessScoreLabel.transform.parent.localScale = Vector3.zero;
                _endlessClock.transform.localScale = Vector3.zero;
                ResetFlashingBorder();
                _newGiftLabel.text = "";
                _endlessScoreLabel.text = "0";
                _newGiftBackLabel.text = "";
                _newGiftShadowLabel.text = "";
                _newGiftSubLabel.text = "";
                _newGiftCanvasGroup.alpha = 0;
                // Half scale is only a starting value; ShowRewardLabelAnim sets scale to zero
                // before animating anyway.
                _newGiftHolder.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                // Mask fully open at scale 6; StageOutroCompleted shrinks it to 0.03 to close the
                // view.
                _invertedMaskGO.transform.localScale = new Vector3(6f, 6f, 1f);
                _counterBackground.SetAlpha(0);
                _counterBackground.transform.localScale = Vector3.one;
                // Stops the endless up-arrow pulse from ShowStageOutro or HideThrustControls and
                // restores normal scale.
                _thrustUpButton.transform.DOKill();
                _thrustUpButton.transform.localScale = Vector3.one;
                _stageCompletedFeedback.anchoredPosition = new Vector2(15f, 0 + SafeAreaTopOffset);
                _holdLabel.SetAlpha(0);
                // Clears the doubled-coins choice, so a new gift cannot inherit a previous ad
                // reward.
                _isDoubled = false;
                _summaryOverlay.gameObject.SetActive(false);

                InstatiatePowerUpButtons();
            }
        }

        /// <summary>
        /// Unity passes the focus state here, so the argument is false when the app loses focus. A
        /// running, non-tutorial session is then paused with the pause panel requested.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationFocus(bool paused)
        {
            if (!paused)
            {
                if (_gameManager.StageSession != null && _gameManager.StageSession.IsRunning && !_gameManager.StageSession.Stage.IsTutorial)
                {
                    _gameManager.Pause(true);
                }
            }
        }

        /// <summary>
        /// Resolves services, subscribes every handler to game and tutorial events, caches
        /// components from the serialized references, and leaves all controls hidden and
        /// unclickable until an objective enables them.
        /// </summary>
        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _tutorialManager = this.GetTutorialManager();
            _appServices = this.GetAppServices();
            _gameManager.SettingsChanged += SettingsChanged;

            _screenManager = this.GetScreenManager();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();

            _gameManager.ObjectiveLoaded += ObjectiveLoaded;
            _gameManager.ObjectiveCompleted += ObjectiveCompleted;
            _gameManager.GameOver += GameOver;
            _gameManager.StageCompleted += StageCompleted;
            _gameManager.StageOutroCompleted += StageOutroCompleted;
            _gameManager.PassengersSaved += PassengersSaved;
            _gameManager.PassengerDied += PassengerDied;
            _gameManager.Paused += ShowPauseScreen;
            _gameManager.SessionUpdate += SessionUpdate;
            _gameManager.PickupConfirmed += PickupConfirmed;
            _gameManager.NewPickupSpawned += NewPickupSpawned;
            _gameManager.SessionRevived += SessionRevived;
            _gameManager.SessionRestarted += SessionRestarted;
            _tutorialManager.TutorialStarted += HideThrustControls;
            _tutorialManager.ReadyForInput += ShowTutorialButtons;
            _tutorialManager.ShowButtonFx += ShowButtonFx;
            _tutorialManager.PassengerReadyForDropoff += KillThrustTween;

            // The pause button's parent carries the RectTransform and CanvasGroup used for
            // anchoring and fading, not the button itself.
            _pauseButtonRect = _pauseButton.transform.parent.GetComponent<RectTransform>();
            _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();
            _steeringLayoutGroup = _steeringButtonsRect.GetComponent<LayoutGroup>();
            _pauseCanvasGroup = _pauseButton.transform.parent.GetComponent<CanvasGroup>();
            _upButtonCanvasGroup = _upButton.GetComponent<CanvasGroup>();
            _downButtonCanvasGroup = _downButton.GetComponent<CanvasGroup>();
            _thrustDownButton = _downButton.GetComponent<Button>();
            _thrustUpButton = _upButton.GetComponent<Button>();

            _toplistRectTransform.anchoredPosition = new Vector2(0, 0 + SafeAreaTopOffset);
            _powerupsRectTransform.anchoredPosition = new Vector2(0, 0);
            // Alpha 0 alone would still catch taps, so blocksRaycasts is cleared alongside it.
            _downButtonCanvasGroup.alpha = 0;
            _downButtonCanvasGroup.blocksRaycasts = false;
            _upButtonCanvasGroup.alpha = 0;
            _upButtonCanvasGroup.blocksRaycasts = false;
            _pauseCanvasGroup.alpha = 0;
            _pauseCanvasGroup.blocksRaycasts = false;

            _thrustDownButton.interactable = false;
            _thrustUpButton.interactable = false;
            ToggleThrustDownButton(false, false);
            ToggleThrustUpButton(false, false);

            // Registered with TrailManager here and deregistered in OnDestroy; both must use this
            // same parent transform.
            TrailManager.RegisterTimeTransform(_timeSecLabel.transform.parent);
        }
        
        private void OnDestroy()
        {
            TrailManager.DeregisterTimeTransform(_timeSecLabel.transform.parent);
        }


        /// <summary>
        /// Runs on every session tick; deltaTime is not used. Endless stages show elapsed time,
        /// other stages show remaining whole seconds. Both are gated by _timerUpdateEnabled, which
        /// is off while the objective window or a completion is on screen.
        /// </summary>
        private void SessionUpdate(IStageSession session, float deltaTime)
        {
            if (session == null) return;
            int seconds;
            if (session.Stage.IsEndlessModeStage)
            {
                if (_timerUpdateEnabled)
                {
                    // "00.00" keeps at least two integer digits and rounds to two decimals.
                    // Example: 7.456 becomes "07,46", which is shown as "07" and ".46".
                    var time = string.Format(_cultureInfo, "{0:00.00}", session.ElapsedTime);
                    var timeSplit = time.Split(',');
                    _endlessTimeLabel.text = timeSplit[0];
                    _endlessTimeEndLabel.text = "." + timeSplit[1];
                }
            }
            else
            {
                if (session.CurrentObjective.Objective.HasTimeLimit && _timerUpdateEnabled)
                {
                    // The cast truncates toward zero, so 10.9 seconds shows as 10 and 0.4 as 0.
                    seconds = (int)session.RemainingTimeInSeconds;
                    // From 10 seconds down, the label gets a red material tag once. Each newly
                    // reached second then gets a punch, a tick sound and a border flash.
                    if (seconds < 11)
                    {
                        if (!_timerColorChanged)
                        {
                            _timePrefix = "<material=\"digital-red\">";
                            _timerColorChanged = true;
                        }
                        if (_lastSecond != seconds)
                        {
                            _timeSecLabel.transform.DOPunchScale(new Vector3(0.7f, 0.7f, 1), 0.7f, 2);
                            _soundManager.PlayClip("TimerCountdown");
                            if (session.RemainingTimeInSeconds > 0)
                            {
                                // Time-only warning while more than one life is left or the
                                // objective has no death limit. On the last life the border
                                // alternates between both colours (Mix).
                                if (session.CurrentObjective.RemainingLives > 1 ||
                                    session.CurrentObjective.Objective.MaximumDeathCount == 0)
                                    FlashBorder(FlasherMode.OutOfTime);
                                else
                                    FlashBorder(FlasherMode.Mix);
                            }
                        }
                    }
                    else
                    {
                        // Time rose back above 10, e.g. from a time pickup: drop the red tag and
                        // stop the warning border.
                        if (_timerColorChanged)
                        {
                            _timePrefix = "";
                            _timerColorChanged = false;
                            ResetFlashingBorder();
                        }
                    }
                    // _lastSecond drives the once-per-second effects above. _lastSeconds
                    // separately limits label rewrites to actual changes.
                    _lastSecond = seconds;
                    if (seconds != _lastSeconds)
                    {
                        _timeSecLabel.text = _timePrefix + seconds.ToString("00");
                        _lastSeconds = seconds;
                    }
                }
            }
        }

        /// <summary>
        /// A restart drops any pending skip, so the next objective window opens normally.
        /// </summary>
        private void SessionRestarted(IStageSession obj)
        {
            _userSkippingObjective = false;
        }

        /// <summary>
        /// Rebuilds the heart row from scratch after a revive. If the fail was running out of time,
        /// the timer counts up from "00" and the hearts appear filled at once. Otherwise the
        /// remaining hearts refill one by one before the countdown resumes play.
        /// </summary>
        private void SessionRevived(IStageSession session)
        {
            _timePrefix = "";
            _timerColorChanged = false;
            _topBarLivesParent.DestroyAllChildren(true);
            var outOfTime = _lastFailReason == FailReason.TimeDepleted;

            if (outOfTime)
            {
                // Delay(0, ...) writes "00" on a later callback, after the count-up below has been
                // started.
                Delay(0, () =>
                {
                    _timeSecLabel.text = "00";
                });
                _timeSecLabel.CountTimeLabelToValue(0, (int)session.RemainingTimeInSeconds, 0.75f, 1f, false, "",
     "", null, () =>
     {
         _soundManager.PlayClip("TimerCountUp");
     });
                
            }

            var totalLives = session.CurrentObjective.Objective.MaximumDeathCount;

            for (var i = 0; i < totalLives; i++)
            {
                var life = Instantiate(_livesPrefab);
                life.transform.SetParent(_topBarLivesParent, false);
                life.name = "life";
                var uiLife = life.GetComponent<UILife>();
                // Hearts with index below RemainingLives are filled. Each new heart is moved to
                // the front, so creation order is reversed and consumed hearts end up first.
                // Example: 3 allowed deaths, 2 lives left gives order [consumed, filled, filled].
                if (i <= session.CurrentObjective.RemainingLives - 1)
                {
                    uiLife.FillImage.SetAlpha(0);
                    if (!outOfTime)
                    {
                        // Staggered refill: hearts 0, 1 and 2 start at 1s, 1.333s and 1.666s, each
                        // with a punch, fade and sound.
                        float delay = 1 + 0.333f * i;
                        uiLife.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(delay);
                        uiLife.FillImage.DOFade(1, 0.35f)
                            .SetDelay(delay);
                        _soundManager.PlayClip("PlayOnHeartFill", delay);
                    }
                    else
                        uiLife.FillImage.SetAlpha(1);
                }
                else
                {
                    uiLife.Consumed = true;
                    uiLife.FillImage.DOFade(0, 0.2f);
                }

                life.transform.SetAsFirstSibling();
            }

            // The 3-2-1 countdown starts 1.75s after the revive, then unpauses the game.
            Delay(1.75f, () =>
            {
                StartCoroutine(ResumeFromPauseCountdownAsync(3, 0.65f));
            });

            // One life left: the last heart gets a repeating heartbeat (DORestart on completion)
            // and the border flashes in last-life mode.
            if (session.CurrentObjective.RemainingLives == 1)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1).SetDelay(0.65f).OnComplete(() =>
                {
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DORestart();
                });
                FlashBorder(FlasherMode.LastLife);
            }

            // Snaps the top bar and power-up bar to their shown positions instantly (duration 0).
            if (session.CurrentObjective.Objective.PlayerCanFail)
            {
                _toplistRectTransform.DOAnchorPosY(-280f, 0f);
                _powerupsRectTransform.DOAnchorPosY(260f, 0);
            }
        }

        /// <summary>
        /// Runs only for objectives that use patience and show the pause button. Endless stages
        /// adjust the score display. Other stages consume one heart and react to the remaining life
        /// count.
        /// </summary>
        private void PassengerDied(IPassenger passenger)
        {
            if (_gameManager.Session.CurrentStage.CurrentObjective.Objective.UsePatience && _gameManager.Session.CurrentStage.CurrentObjective.Objective.ShowPauseButton)
            {
                if (_gameManager.Session.CurrentStage.Stage.IsEndlessModeStage)
                {
                    // The low-score border appears only after the score has first reached 5
                    // (PassengersSaved sets the flag) and has then fallen below 5 again.
                    if (_canShowEndlessFailBorder && _gameManager.EndlessScore < 5)
                    {
                        FlashBorder(FlasherMode.LowScoreInEndless);
                    }
                    UpdateEndlessModeScoreCurrentLabel(passenger.Type.Weight, true);
                    _endlessScoreLabel.text = _gameManager.EndlessScore.ToString();

                }
                else
                {
                    // While a delayed life-pickup refill is pending, that refill is cancelled and
                    // this death consumes no heart in the display.
                    if (_lifePickupCoroutine != null)
                    {
                        Debug.LogError("Pickup coroutine not null");
                        this.StopCoroutine(_lifePickupCoroutine);
                        _lifePickupCoroutine = null;
                        return;
                    }

                    // Consumes the first unconsumed heart in sibling order. Because consumed
                    // hearts sit at the front, the last child is always the last heart left.
                    foreach (Transform tr in _topBarLivesParent)
                    {
                        var life = tr.GetComponent<UILife>();
                        if (!life.Consumed)
                        {
                            life.Consumed = true;
                            tr.localScale = Vector3.one;
                            tr.DOKill();
                            tr.DOPunchScale(new Vector3(-0.5f, -0.5f, 1), 0.3f, 1, 0);
                            life.FillImage.DOFade(0, 0.2f);
                            break;
                        }
                    }
                    // RemainingLives is read after the game manager has counted the death. At 0
                    // the heartbeat on the last heart stops. At 1 it starts after 0.65s and
                    // repeats while one life remains and the panel is active; the beat sound is
                    // skipped while paused.
                    switch (_gameManager.Session.CurrentStage.CurrentObjective.RemainingLives)
                    {
                        case 0:
                            _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).DOKill();
                            _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.localScale = Vector3.one;
                            break;
                        case 1:
                            _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1).SetDelay(0.65f).OnPlay(() =>
                            {
                                if (!_gameManager.StageSession.IsPaused && isActiveAndEnabled)
                                    _soundManager.PlayClip("LifeHeartBeat");
                            }).OnComplete(() =>
                            {
                                if (isActiveAndEnabled && _gameManager.Session.CurrentStage.CurrentObjective.RemainingLives == 1)

                                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DORestart();
                            });
                            FlashBorder(FlasherMode.LastLife);
                            break;
                    }
                }
            }
        }

            /// <summary>
            /// Shows a signed weight such as "+3" or "-2" in the positive or negative colour. It
            /// fades in over 0.15s, punches for 0.2s, then fades out after a 0.3s hold. DOKill
            /// restarts the sequence when deltas arrive quickly.
            /// </summary>
            private void UpdateEndlessModeScoreCurrentLabel(int weight, bool death = false)
            {
                _endlessScoreCurrentPassengersLabel.color = death ? _negativeLabelColor : _positiveLabelColor;
                var sign = death ? "-" : "+";
            _endlessScoreCurrentPassengersLabel.alpha = 0;
            _endlessScoreCurrentPassengersLabel.DOKill();
            _endlessScoreCurrentPassengersLabel.text = $"{sign}{weight}";
            _endlessScoreCurrentPassengersLabel.DOFade(1, 0.15f).OnComplete(() =>
            {
                _endlessScoreCurrentPassengersLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.2f, 1, 0).OnComplete(() =>
                {
                    _endlessScoreCurrentPassengersLabel.DOFade(0, 0.2f).SetDelay(0.3f);
                });
            });
        }

        /// <summary>
        /// Endless stages add the summed weight of correct arrivers to the score display. Other
        /// stages decrement the matching top-bar counters, one per arriving passenger.
        /// </summary>
        private void PassengersSaved(PassengerSavedData obj)
        {
            if (obj.IsEndless)
            {
                // A zero total returns before any label or sound changes, including the drop-off
                // sound.
                var total = obj.CorrectArrivers.Sum(pas => pas.Type.Weight);
                if (total <= 0)
                {
                    return;
                }

                UpdateEndlessModeScoreCurrentLabel(total);
                // The first time the score reaches 5, the low-score border is armed and any
                // current border is cleared. The mode is reset to None so a later flash is not
                // skipped as a repeat.
                if (_gameManager.EndlessScore >= 5)
                {
                    _canShowEndlessFailBorder = true;
                    _currentFlasherMode = FlasherMode.None;
                    ResetFlashingBorder();
                }
                // Count duration is 0.3s per unit of weight, and the sound index is capped at 6.
                // TrimEnd('1') removes the trailing 1, so a total of 4 plays
                // ObjectivePopUpHeartAppear4 and a total of 9 plays ObjectivePopUpHeartAppear6.
                var duration = total * 0.3f;
                var soundIndex = total;
                if (total > 6)
                {
                    soundIndex = 6;
                }
                _endlessScoreLabel.DOKill();
                _endlessScoreLabel.transform.localScale = Vector3.one;
                // The count starts from the value the label currently shows, so the label must
                // hold an integer; Show and GameOver reset it to "0".
                _endlessScoreLabel.CountLabelToValue(int.Parse(_endlessScoreLabel.text), _gameManager.EndlessScore, duration, 0f, false, false, "", "", null, () =>
                {
                    _soundManager.PlayClip("ObjectivePopUpHeartAppear1".TrimEnd('1') + soundIndex);
                    _endlessScoreLabel.transform.DOPunchScale(new Vector3(0.7f, 0.7f, 1), 0.2f, 1, 0);
                });
                PlayDropOffSfx(obj);
                return;
            }

            foreach (var passenger in obj.CorrectArrivers)
            {
                // A counter matches when the profiles are equal and the type is the same object.
                // Arrivals without a counter, or whose counter is already at zero, are ignored.
                var uiPassenger = _uiPassengers.FirstOrDefault(c =>
                    Equals(c.Profile, passenger.Profile) && ReferenceEquals(c.Type, passenger.Type));

                if (uiPassenger == null || uiPassenger.Count <= 0)
                    continue;

                uiPassenger.transform.localScale = Vector3.one;
                uiPassenger.transform.DOKill();
                uiPassenger.transform.DOPunchScale(new Vector3(0.8f, 0.4f, 1), 0.45f, 1, 0);
                uiPassenger.Count--;

                // A counter that reaches zero shows its check image, hides its number, slides up
                // 360 after 1s, collapses to zero width and is deactivated. It stays in
                // _uiPassengers until ClearTopBar.
                if (uiPassenger.Count <= 0)
                {
                    uiPassenger.ToggleImage.gameObject.SetActive(true);
                    uiPassenger.ToggleImage.transform.localScale = Vector3.one;
                    uiPassenger.ToggleImage.transform.DOKill();
                    uiPassenger.ToggleImage.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(0.4f);
                    uiPassenger.CountLabel.gameObject.SetActive(false);
                    uiPassenger.Offset.DOAnchorPosY(360f, 0.65f)
                        .SetEase(Ease.InOutQuad)
                        .SetDelay(1f)
                        .OnComplete(() =>
                        {
                            uiPassenger.Layout.DOMinSize(new Vector2(0, uiPassenger.Layout.minHeight),
                                    0.5f)
                                .SetEase(Ease.InOutSine);
                            uiPassenger.Layout.DOPreferredSize(new Vector2(0, uiPassenger.Layout.minHeight),
                                    0.5f)
                                .SetEase(Ease.InOutSine)
                                .OnComplete(() =>
                                {
                                    uiPassenger.transform.gameObject.SetActive(false);
                                });
                        });
                }
                else
                {
                    uiPassenger.CountLabel.text = uiPassenger.Count.ToString();
                    uiPassenger.CountLabel.transform.localScale = Vector3.one;
                    uiPassenger.CountLabel.transform.DOKill();
                    uiPassenger.CountLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(0.4f);
                }
            }
            PlayDropOffSfx(obj);
        }

        /// <summary>
        /// Chooses a drop-off sound from the total delivered weight. A load equal to lift capacity
        /// plays a "Complete" clip: 2 and 3 have their own, any other full load plays _4Complete.
        /// Partial loads play _1, _2, _3, or _4 for 4 and above. Example: capacity 3, weight 2
        /// plays PassengerDropOff_2. Weight 0 is silent.
        /// </summary>
        private void PlayDropOffSfx(PassengerSavedData obj)
        {
            var delivered = obj.CorrectArrivers.Select(p => p.Type.Weight).Sum();
            if (delivered == _gameManager.CurrentLift.Capacity)
            {
                switch (delivered)
                {
                    case 0:
                        break;

                    case 2:
                        _soundManager.PlayClip("PassengerDropOff_2Complete");
                        break;

                    case 3:
                        _soundManager.PlayClip("PassengerDropOff_3Complete");
                        break;

                    default:
                        _soundManager.PlayClip("PassengerDropOff_4Complete");
                        break;
                }
            }
            else
            {
                switch (delivered)
                {
                    case 1:
                        _soundManager.PlayClip("PassengerDropOff_1");
                        break;

                    case 2:
                        _soundManager.PlayClip("PassengerDropOff_2");
                        break;

                    case 3:
                        _soundManager.PlayClip("PassengerDropOff_3");
                        break;

                    case 0:
                        break;

                    default:
                        _soundManager.PlayClip("PassengerDropOff_4");
                        break;
                }
            }
        }

        /// <summary>
        /// Disables every control, stops timer and score tweens, records the fail reason for
        /// SessionRevived, and animates the game-over graphic with a persistent border chosen by
        /// reason.
        /// </summary>
        private void GameOver(ObjectiveFailedData obj)
        {
            TogglePauseButton(false, false);
            ToggleThrustDownButton(false, false);
            ToggleThrustUpButton(false, false);
            _gameOverTransform.gameObject.SetActive(true);
            _gameOverClockLabel.SetActive(false);
            _endlessScoreLabel.DOKill();
            _endlessScoreCurrentPassengersLabel.DOKill();
            _timeSecLabel.transform.DOKill();
            _endlessTimeLabel.DOKill();
            _endlessTimeEndLabel.DOKill();
            _timeSecLabel.transform.localScale = Vector3.one;
            _timerColorChanged = false;
            ResetFlashingBorder();
            _powerupsRectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.InOutSine).SetDelay(0.5f);
            _timeSecLabel.transform.DOKill();
            _timeSecLabel.transform.localScale = Vector3.one;
            // Life-based reasons use a 1.75 scale multiplier; time depletion keeps 1.
            var scale = 1f;
            _gameOverImage.GetComponent<CanvasGroup>().alpha = 1;
            _lastFailReason = obj.Reason;
            switch (obj.Reason)
            {
                case FailReason.TooManyDead:
                    _gameOverImage.sprite = _outOfLivesSprite;
                    scale = 1.75f;
                    FlashBorder(FlasherMode.LastLifePersistent);
                    break;

                case FailReason.TimeDepleted:
                    _gameOverClockLabel.SetActive(true);
                    _gameOverImage.sprite = _outOfTimeSprite;
                    FlashBorder(FlasherMode.OutOfTimePersistent);
                    break;

                case FailReason.EndlessModeDeath:
                    _endlessScoreLabel.text = "0";
                    _endlessTimeLabel.transform.localScale = Vector3.one;
                    _endlessScoreLabel.transform.DOPunchScale(new Vector3(1.5f, 1.5f, 1), 0.5f, 1, 0);
                    _gameOverImage.sprite = _outOfLivesSprite;
                    scale = 1.75f;
                    break;
            }
            // Waits 0.75s, snaps to 5x scale, shrinks to 1.4x over 0.4s while fading in, holds
            // 1.6s, fades out over 0.5s, then hides the graphic and border. Example for
            // TooManyDead: 8.75 then 2.45.
            DOTween.Sequence()
                .AppendInterval(0.75f)
                .Append(_gameOverTransform.DOScale(5 * scale, 0))
                .Append(_gameOverTransform.DOScale(1.4f * scale, 0.4f).SetEase(Ease.InQuart))
                .Join(_gameOverImage.GetComponent<CanvasGroup>().DOFade(0, 0.25f).From())
                .AppendInterval(1.6f)
                .Append(_gameOverImage.GetComponent<CanvasGroup>().DOFade(0, 0.5f))
                .OnComplete(() =>
                {
                    _gameOverTransform.gameObject.SetActive(false);
                    ResetFlashingBorder();
                });
        }

        /// <summary>
        /// The object is activated on every call, but when the mode equals _currentFlasherMode the
        /// running tween is kept and nothing restarts. ObjectiveLoaded and PassengersSaved reset
        /// the mode to None so the next call starts fresh.
        /// </summary>
        private void FlashBorder(FlasherMode mode)
        {
            _flashingBorder.gameObject.SetActive(true);
            if (_currentFlasherMode == mode)
                return;
            _flashingBorder.DOKill();
            _flashingBorder.SetAlpha(0.5f);
            // Looping modes fade from 0.5 alpha to 0 and restart, with no loop limit.
            // LowScoreInEndless plays a heartbeat on each loop. Mix swaps colours on each loop.
            // The persistent modes fade from 0 to 0.5 once and hold.
            switch (mode)
            {
                case FlasherMode.LastLife:
                    _flashingBorder.color = _outOfLivesColor;
                    _flashingBorder.SetAlpha(0.5f);
                    _flashingBorder.DOFade(0, 1.25f).SetEase(Ease.InOutSine).SetLoops(-1);
                    _currentFlasherMode = FlasherMode.LastLife;
                    break;
                case FlasherMode.LowScoreInEndless:
                    _flashingBorder.color = _outOfLivesColor;
                    _flashingBorder.SetAlpha(0.5f);
                    _flashingBorder.DOFade(0, 1.25f).SetEase(Ease.InOutSine).SetLoops(-1).OnStepComplete(()=> {
                        _soundManager.PlayClip("LifeHeartBeat");
                    });
                    _currentFlasherMode = FlasherMode.LowScoreInEndless;
                    break;
                case FlasherMode.OutOfTime:
                    _flashingBorder.color = _outOfTimeColor;
                    _flashingBorder.SetAlpha(0.5f);
                    _flashingBorder.DOFade(0, 1).SetEase(Ease.InOutSine).SetLoops(-1);
                    _currentFlasherMode = FlasherMode.OutOfTime;
                    break;
                case FlasherMode.Mix:
                    _flashingBorder.SetAlpha(0.5f);
                    _flashingBorder.DOFade(0, 1).SetEase(Ease.InOutSine).SetLoops(-1).OnStepComplete(() =>
                    {
                        _flashingBorder.color = _colOn ? _outOfTimeColor : _outOfLivesColor;
                        _colOn = !_colOn;
                    });
                    _currentFlasherMode = FlasherMode.Mix;
                    break;
                case FlasherMode.LastLifePersistent:
                    _flashingBorder.color = _outOfLivesColor;
                    _flashingBorder.SetAlpha(0f);
                    _flashingBorder.DOFade(0.5f, 0.5f).SetEase(Ease.InOutSine);
                    _currentFlasherMode = FlasherMode.LastLifePersistent;
                    break;
                case FlasherMode.OutOfTimePersistent:
                    _flashingBorder.color = _outOfTimeColor;
                    _flashingBorder.SetAlpha(0f);
                    _flashingBorder.DOFade(0.5f, 0.5f).SetEase(Ease.InOutSine);
                    _currentFlasherMode = FlasherMode.LastLifePersistent;
                    break;
            }
        }

        /// <summary>
        /// Kills the border tween and hides the border, but leaves _currentFlasherMode as it was.
        /// </summary>
        private void ResetFlashingBorder()
        {
            _flashingBorder.DOKill();
            _flashingBorder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Cancels pending delayed pickup updates so they do not animate the top bar of the next
        /// objective. Then it either starts the skip rewind or plays the normal completion
        /// sequence.
        /// </summary>
        private void ObjectiveCompleted(ObjectiveCompletedData obj)
        {
            if (_timePickupCoroutine != null)
            {
                StopCoroutine(_timePickupCoroutine);
                _timePickupCoroutine = null;
            }

            if (_lifePickupCoroutine != null)
            {
                StopCoroutine(_lifePickupCoroutine);
                _lifePickupCoroutine = null;
            }

            _analyticsManager.ReportProgress(obj);

            // Skip path: _userSkippingObjective is set, which ObjectiveLoaded, the
            // window-population methods and HideDisplayAsync all read. The window contents are
            // cleared under the rewind overlay, and the next objective starts at once with the
            // window still up.
            if (obj.WasSkipped)
            {
                _userSkippingObjective = true;
                _skipObjectiveButton.interactable = false;
                _skipObjectiveCanvasGroup.DOFade(0, 0.2f).OnComplete(() =>
                {
                    _skipObjectiveCanvasGroup.gameObject.SetActive(false);
                });
                _skipProgressBarParticles.Play();
                ResetObjectiveWindowOnSkip();
                _rewindController.enabled = true;
                _soundManager.PlayClip("ObjectiveRewind");
                _rewindCanvas.DOFade(1, 0.3f);
                _gameManager.StartNextObjective(null);
            }
            else
            {
                TogglePauseButton(false, false);
                ToggleThrustUpButton(false, true);
                ToggleThrustDownButton(false, true);
                _timerUpdateEnabled = false;
                ResetFlashingBorder();
                if (_topBarLivesParent.childCount > 0)
                {
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOKill();
                } 

                _objectiveCompletedCanvasGroup.alpha = 1;

                Delay(0.7f, () =>
                {
                    _objectiveCompletedCanvasGroup.gameObject.SetActive(true);
                    _soundManager.PlayClip("ObjectiveCompleteBadgeAppear");
                });
                _objectiveCompletedCanvasGroup.DOFade(0, 0.2f).SetDelay(1.6f).OnComplete(() =>
                {
                    _objectiveCompletedCanvasGroup.gameObject.SetActive(false);
                });

                _toplistRectTransform.DOAnchorPosY(0f + SafeAreaTopOffset, 1f).SetEase(Ease.OutBounce).SetDelay(0.5f).OnComplete(ClearTopBar);
                Delay(0.5f, () =>
                {
                    _gameManager.StartNextObjective(null);
                });
                _powerupsRectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.InOutSine).SetDelay(0.5f);
                _soundManager.PlayClip("ClappingMultiple", 0f, 4f);
            }
        }

        /// <summary>
        /// The pause button is always disabled. Tutorials and pauses that do not ask for the panel
        /// stop there. Otherwise the arrows hide, PausePanel opens, and any last-heart heartbeat is
        /// paused until the countdown resumes it.
        /// </summary>
        private void ShowPauseScreen(PausedData data)
        {
            TogglePauseButton(false, false);
            if (_gameManager.StageSession.Stage.IsTutorial || data.UsePausePanel == false) return;
            ToggleThrustUpButton(false, false);
            ToggleThrustDownButton(false, false);
            NavigateTo<PausePanel>();
            if (_topBarLivesParent.childCount > 0)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOPause();
            }
        }

        /// <summary>
        /// Callback handed to popups; it does nothing unless the HUD is the screen currently shown.
        /// </summary>
        private void ResumeFromPauseCountdown()
        {
            if (!_screenManager.IsShowingScreen<HUDPanel>())
                return;
            StartCoroutine(ResumeFromPauseCountdownAsync(3, 0.65f));
        }

        /// <summary>
        /// Shows each step with ShowFeedback, 0.65s apart. With 3 steps the game unpauses after
        /// 1.95s. Each new digit's ShowFeedback kills the previous digit's pending zoom-out. Then
        /// controls return and the paused heartbeat resumes.
        /// </summary>
        private IEnumerator ResumeFromPauseCountdownAsync(int steps, float timerUpdateRate)
        {
            int stepsLeft = steps;

            _counterBackground.DOFade(1, 0.25f);
            _counterLabel.DOFade(1, 0.25f);
            _soundManager.PlayClip("UnPauseCountdown");

            while (stepsLeft > 0)
            {
                ShowFeedback(stepsLeft.ToString("F0"), _counterLabel, 0, 0.35f, 0.8f, stepsLeft != 1);
                stepsLeft--;
                _counterBackground.transform.localScale = Vector3.one;
                _counterBackground.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.1f, 10, 1);
                yield return new WaitForSeconds(timerUpdateRate);
            }
            _counterLabel.transform.localScale = Vector3.one;
            _counterLabel.DOFade(0, 0f);
            _gameManager.UnPause();
            _counterBackground.DOFade(0, 0.1f).OnComplete(() =>
            {
                _counterBackground.transform.localScale = Vector3.one;
            });
            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);
            TogglePauseButton(true, true);
            if (_topBarLivesParent.childCount > 0)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOPlay();
            }
        }

        /// <summary>
        /// Pauses without the pause panel and shows the pickup popup; closing it runs the resume
        /// countdown.
        /// </summary>
        private void NewPickupSpawned(IPickup pickup)
        {
            _gameManager.Pause(false);
            _screenManager.ShowPopup<PickupPopup>().Init(pickup, ResumeFromPauseCountdown);
        }

        private void PickupConfirmed(IPickup pickup, PickupEventData eventData)
        {
            // Gift-sharing pickups outside endless mode open a send-gift popup; both of its
            // callbacks resume through the countdown. Other pickups apply lives and/or time. Time
            // applies only when the session has a time limit.
            if (pickup.Type == PickupType.GiftSharing && !_gameManager.StageSession.Stage.IsEndlessModeStage)
            {
                _gameManager.Pause(false);
                _screenManager.ShowPopup<SendGiftPopup>().Init(ResumeFromPauseCountdown, ResumeFromPauseCountdown);
            }
            else
            {
                if (pickup.Lives > 0)
                {
                    HandleLivesPickup(pickup, eventData);
                }

                if (pickup.ExtraSeconds > 0 && _gameManager.StageSession.HasTimeLimit)
                {
                    HandleTimePickup(pickup, eventData);
                }
            }
        }

        /// <summary>
        /// With a collect delay, the remaining time is read when the delay ends, not at pickup. The
        /// bonus is therefore added to whatever time is left at that moment.
        /// </summary>
        private void HandleTimePickup(IPickup pickup, PickupEventData eventData)
        {
            if (eventData.CollectDelay > 0f)
            {
                var seconds = pickup.ExtraSeconds;
                _timePickupCoroutine = StartCoroutine(MiscExtensions.DelayInvoke(() =>
                {
                    var oldTime = _gameManager.StageSession.RemainingTimeInSeconds;
                    TimeAdded(oldTime, seconds);
                }, eventData.CollectDelay));
            }
            else
            {
                float oldTime = _gameManager.StageSession.RemainingTimeInSeconds;
                TimeAdded(oldTime, pickup.ExtraSeconds);
            }
        }

        /// <summary>
        /// The session gets its new life count at once, while the hearts update only after the
        /// collect delay. The handle is kept so PassengerDied and ObjectiveCompleted can cancel the
        /// delayed update.
        /// </summary>
        private void HandleLivesPickup(IPickup pickup, PickupEventData eventData)
        {
            var oldLives = _gameManager.StageSession.CurrentObjective.RemainingLives;
            _gameManager.StageSession.SetRemainingLives(oldLives + pickup.Lives);

            if (eventData.CollectDelay > 0f)
            {
                int lives = pickup.Lives;
                _lifePickupCoroutine = StartCoroutine(MiscExtensions.DelayInvoke(() =>
                {
                    LivesChanged(oldLives, lives);
                }, eventData.CollectDelay));
            }
            else
            {
                LivesChanged(oldLives, pickup.Lives);
            }
        }

        /// <summary>
        /// newLives receives the number of lives gained. Hearts are sorted by world x, rightmost
        /// first, and one consumed heart is refilled per life gained until none are left. Example:
        /// 3 hearts, 2 consumed, +1 life refills the rightmost consumed heart.
        /// </summary>
        private void LivesChanged(int oldLives, int newLives)
        {
            var sortedArray = _topBarLivesParent.GetComponentsInChildren<UILife>().OrderByDescending(t =>
                t.transform.position.x).ToArray();
            bool healPunched = false;
            if (newLives > 0)
            {

                ResetFlashingBorder();
            }
            for (var i = 0; i < newLives; i++)
            {
                bool replacedOne = false;
                for (var j = 0; j < sortedArray.Length; j++)
                {
                    var uiLife = sortedArray[j];
                    if (uiLife.Consumed)
                    {
                        // On the first refill with oldLives above 1, all heart scales and tweens
                        // are reset. This also stops a running heartbeat.
                        if (oldLives > 1 && !healPunched)
                        {
                            healPunched = true;
                            ResetFlashingBorder();
                            for (var m = 0; m < sortedArray.Length; m++)
                            {
                                sortedArray[m].transform.localScale = Vector3.one;
                                sortedArray[m].transform.DOKill();
                            }


                        }
                        uiLife.Consumed = false;
                        uiLife.transform.localScale = Vector3.one;
                        uiLife.transform.DOKill();
                        uiLife.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0);
                        uiLife.FillImage.DOFade(1, 0.35f);
                        replacedOne = true;
                        break;
                    }
                }
                if (!replacedOne)
                    break;
            }
            // Clears the handle whether this ran directly or from the delayed coroutine.
            _lifePickupCoroutine = null;
        }
        /// <summary>
        /// Writes the new total to the session and counts the label up between whole seconds.
        /// Example: 8.6 + 10 = 18.6, so the label counts from 8 to 18 over 0.75s. Label and parent
        /// grow to 1.3x over 0.4s, then shrink back.
        /// </summary>
        private void TimeAdded(float oldTime, float additionalTime)
        {
            float newValue = oldTime + additionalTime;
            _gameManager.StageSession.SetRemainingTime(newValue);
            _timeSecLabel.CountTimeLabelToValue((int)oldTime, (int)newValue, 0.75f, 0f, false, "", "", null, () =>
             {
                 _soundManager.PlayClip("TimerCountUp");
             });

            var childT = _timeSecLabel.transform;
            var parent = childT.parent;
            parent.localScale = Vector3.one;
            childT.localScale = Vector3.one;
            var sequence = DOTween.Sequence();
            sequence.Append(parent.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutSine))
                 .Join(childT.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutSine));
            sequence.Append(parent.DOScale(Vector3.one, 0.4f).SetEase(Ease.InSine))
                .Join(childT.DOScale(Vector3.one, 0.3f).SetEase(Ease.InSine));
        }

        private void StageCompleted(StageCompletedData data)
        {
            // First-completion status is read when the event arrives and used 2.6s later to decide
            // whether the summary overlay is shown.
            var hasCompletedThisStageBefore = _gameManager.UserStats.HasCompletedStage(_gameManager.StageSession.Stage);
            _analyticsManager.ReportProgress(data);
            // Gift events drive the outro: reaching the gift area hides the arrow, a hit stops the
            // music and spins, and ReadyToClaim both shows the claim UI and calls CollectGift.
            if (data.HasGiftToClaim)
            {
                data.Gift.ReadyToClaim += ShowClaimButton;
                data.Gift.Collected += GiftHitByLift;
                data.Gift.GiftAreaReached += GiftAreaReached;
                data.Gift.ReadyToClaim += (obj) =>
                {
                    _gameManager.CollectGift();
                };
            }
            ResetFlashingBorder();
            HideThrustControls();
            TogglePauseButton(false, false);
            _toplistRectTransform.DOAnchorPosY(0f + SafeAreaTopOffset, 1f).SetEase(Ease.OutBounce).SetDelay(1f).OnComplete(ClearTopBar);
            _powerupsRectTransform.DOAnchorPosY(0f, 1f).SetEase(Ease.OutSine).SetDelay(1f);
            _objectiveCompletedCanvasGroup.alpha = 1;

            Delay(0.7f, () =>
            {
                _objectiveCompletedCanvasGroup.gameObject.SetActive(true);
                _soundManager.PlayClip("ObjectiveCompleteLastBadgeAppear");
                _objectiveCompletedSparklesEffect?.Play();
            });

            // When the badge fades at 2.6s, a first completion mutes the lift and shows the
            // summary overlay, which opens the result board when it closes. Repeat completions
            // open the board directly.
            _objectiveCompletedCanvasGroup.DOFade(0, 0.2f).SetDelay(2.6f).OnComplete(() =>
            {
                if (!hasCompletedThisStageBefore)
                {
                    _gameManager.CurrentLift.Visual.Mute();
                    _summaryOverlay.Init(data, _soundManager, _screenManager, _coinTally, () =>
                    {
                        ShowResultBoard(data);
                    });
                }
                else
                    ShowResultBoard(data);

                _objectiveCompletedCanvasGroup.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Fills the result board. The headline is the tutorial text, the no-life-lost text, or one
        /// random entry from a comma-separated localized list. The stats rows are filled, then the
        /// board slides down to -850 over 0.6s before the count-up outro.
        /// </summary>
        private void ShowResultBoard(StageCompletedData data)
        {
            _statsSurvivedValueLabel.text = "";
            _statsDeliveredValueLabel.text = "";
            _statsReachedValueLabel.text = "";
            _stageCompletedFeedbackHeadLabel.text = "";
            _stageCompletedFeedbackTotalScoreLabel.alpha = 0;

            if (data.DeadPassengers == 0)
            {
                _stageCompletedFeedbackHeadLabel.text = data.StageSession.Stage.IsTutorial
                    ? ScriptLocalization.GamePanel.FeedbackTutorial
                    : ScriptLocalization.GamePanel.FeedbackHeadNoLifeLost;
                _statsSurvivedValueLabel.color = _positiveLabelColor;
            }
            else
            {
                _statsSurvivedValueLabel.color = _negativeLabelColor;
                if (data.StageSession.Stage.IsTutorial)
                {
                    _stageCompletedFeedbackHeadLabel.text = ScriptLocalization.GamePanel.FeedbackTutorial;
                }
                else
                {
                    var text = ScriptLocalization.GamePanel.RandomFeedback;
                    text = text.Split(',').GetRandomElement();
                    _stageCompletedFeedbackHeadLabel.text = text;
                }
            }

            // Only the minutes and seconds parts are passed to the format string; whole hours are
            // dropped.
            var timeSpan = TimeSpan.FromSeconds(data.StageSession.ElapsedTime);
            _statsFloorReachedLabel.text = string.Format(ScriptLocalization.GamePanel.StatsFloorReached,
                data.StageSession.HighestFloorWithArrivers,
                timeSpan.Minutes,
                timeSpan.Seconds);

            _statsDeliveryLabel.text = string.Format(ScriptLocalization.GamePanel.StatsPassengerDelivered,
                data.PassengersDelivered);

            var localization = "";
            switch (data.DeadPassengers)
            {
                case 0:
                    localization = ScriptLocalization.GamePanel.StatsSurvivorsNoDead;
                    break;
                case 1:
                    localization = ScriptLocalization.GamePanel.StatsSurvivorsOneDead;
                    break;
                default:
                    localization = string.Format(ScriptLocalization.GamePanel.StatsSurvivorsMultipleDeaths,
                        data.DeadPassengers);
                    break;
            }

            _statsSurvivedLabel.text = localization;

            // The "n0" format groups thousands with the current culture's separator. Cultures that
            // group with a no-break space are converted to commas, so 12 345 displays as 12,345.
            _stageCompletedFeedbackTotalScoreLabel.text = string.Format(ScriptLocalization.GamePanel.YourScore,
                    $"{data.Score:n0}")
                .Replace("\u00A0", ",");

            _stageCompletedFeedback.DOAnchorPosY(-850f, 0.6f).SetEase(Ease.InOutCubic).OnStart(() =>
            {
                _soundManager.PlayClip("ScoreScoreIn");
            }).OnComplete(() =>
            {
                ShowStageOutro(data);
            });
        }

        /// <summary>
        /// Counts the three bonus rows up in turn, starting at 0s, 0.75s and 1.5s and lasting 0.75s
        /// each, then writes the final "+ 1,234" style text with a punch. At 3s the total score
        /// appears and the up arrow starts pulsing toward the gift.
        /// </summary>
        private void ShowStageOutro(StageCompletedData data)
        {
            // delayAndCount plays the count-up sound for 0.75s only when the value is non-zero.
            // The end sound always plays 0.75s after the delay.
            System.Action<float, float> delayAndCount = (delay, newValue) =>
            {
                Delay(delay, () =>
                {
                    if (!Mathf.Approximately(0, newValue))
                    {
                        var countUp = _soundManager.PlayClip("StageCompleteScoreCountUp");
                        Delay(0.75f, () =>
                        {
                            if (countUp != null)
                            {
                                countUp.Stop();
                            }
                        });
                    }
                    Delay(0.75f, () =>
                    {
                        _soundManager.PlayClip("StageCompleteScoreCountUpEnd");
                    });
                });
            };
            delayAndCount(0f, data.FloorBonus);
            _statsReachedValueLabel.CountLabelToValue(0, data.FloorBonus, 0.75f, 0, true, false, "", "", null, null);
            Delay(0.75f, () =>
            {
                _statsReachedValueLabel.text = "+ " + string.Format("{0:n0}", data.FloorBonus).Replace("\u00A0", ",");
                _statsReachedValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1);
            });

            delayAndCount(0.75f, data.DeliveredPassengersBonus);
            _statsDeliveredValueLabel.CountLabelToValue(0, data.DeliveredPassengersBonus, 0.75f, 0.75f, true, false, "", "", null, null);
            Delay(1.5f, () =>
            {
                _statsDeliveredValueLabel.text = "+ " + string.Format("{0:n0}", data.DeliveredPassengersBonus)
                    .Replace("\u00A0", ",");
                _statsDeliveredValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1);
            });

            // The sign follows the dead count, and the magnitude is always shown positive.
            var deathPrefix = data.DeadPassengers > 0 ? "- " : "+ ";
            delayAndCount(1.5f, data.DeadPassengersBonus);
            _statsSurvivedValueLabel.CountLabelToValue(0, data.DeadPassengersBonus, 0.75f, 1.5f, true, false, "", "", null, null);
            Delay(2.25f, () =>
            {
                _statsSurvivedValueLabel.text = deathPrefix +
                                                string.Format("{0:n0}", Mathf.Abs(data.DeadPassengersBonus))
                                                    .Replace("\u00A0", ",");
                _statsSurvivedValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1);
            });

            Delay(3f, () =>
            {
                _soundManager.PlayClip("StageCompleteScoreCountUpFinalScore");

                Delay(1.75f, () =>
                {
                    // The stinger starts at 4.75s, fading in from silence. The handle is kept so
                    // GiftHitByLift can fade it out.
                    _stageCompletedStinger = _soundManager.PlayStinger("StageCompleteProgressToGift");
                    if (_stageCompletedStinger != null)
                    {
                        _stageCompletedStinger.DOFade(0, 1f).From();
                    }
                });

                _stageCompletedFeedbackTotalScoreLabel.DOFade(1, 0.4f).OnComplete(() =>
                {
                    _stageCompletedFeedbackTotalScoreLabel.transform
                        .DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1).OnComplete(() =>
                        {
                            Delay(1f, () =>
                            {
                                _stageCompletedFeedback
                                    .DOAnchorPosY(0f + SafeAreaTopOffset, 0.6f)
                                    .SetEase(Ease.InOutCubic);
                                _soundManager.PlayClip("ScoreScoreOut");
                            });
                        });
                });

                if (data.StageSession.Stage.IsTutorial)
                {
                    Delay(2, () =>
                    {
                        ShowButtonFx(false);
                    });
                }

                ToggleThrustUpButton(true, true);
                _gameManager.CurrentLift.Visual.ShowMoveUpArrow();
                // Pulses the up arrow with no loop limit until KillThrustTween or a fresh Show
                // kills it.
                _thrustUpButton.transform.DOPunchScale(new Vector3(0.125f, 0.125f), 0.85f, 1, 0).SetEase(Ease.OutQuad).SetLoops(-1);
            });
        }

        private void GiftAreaReached(GiftItem obj)
        {
            _gameManager.CurrentLift.Visual.HideMoveUpArrow();
        }

        /// <summary>
        /// Fades and stops the stinger, ends the arrow pulse, locks the up arrow, darkens the
        /// background and starts the spin sound that ShowClaimButton stops.
        /// </summary>
        private void GiftHitByLift(GiftItem obj)
        {
            if (_stageCompletedStinger != null)
            {
                _stageCompletedStinger.DOFade(0, 0.2f).OnComplete(() =>
                {
                    _stageCompletedStinger.Stop();
                });
            }

            KillThrustTween();
            ToggleThrustUpButton(false, false);
            _giftBackground.DOFade(1f, 0.75f).SetDelay(0.5f);
            _giftSpinAudioSource = _soundManager.PlayClip("StageCompleteGiftSpin");
        }

        /// <summary>
        /// Builds the reward display. A lift reward gets speed and capacity slot rows (holder at
        /// 790, claim at -560). A coin reward gets the double-coins ad option (holder at 630, claim
        /// at -665). A gift with neither keeps empty labels and claim at -260.
        /// </summary>
        private void ShowClaimButton(GiftItem gift)
        {
            if (_giftSpinAudioSource != null)
            {
                _giftSpinAudioSource.Stop();
            }
            _speedParent.DestroyAllChildren(false);
            _capacityParent.DestroyAllChildren(false);
            _soundManager.PlayClip("StageCompleteGiftOpen");
            string head = "";
            string sub = "";
            var claimGiftY = -260;
            var liftToClaim = _gameManager.GetActualLiftToClaim(gift.Pickup);
            _doubleCoinsButton.transform.parent.transform.gameObject
           .SetActive(gift.Pickup.AwardedCoins > 0 && liftToClaim == null);
            _newGiftHolder.DOAnchorPosY(630f, 0f);

            _liftAttributes.SetActive(false);

            if (liftToClaim != null)
            {
                // Filled speed slots are moved last and empty ones first, so the filled slots form
                // the end of the row. Example: MaxSpeed 5, Speed 3 gives two empty slots then
                // three filled.
                for (var i = 0; i < liftToClaim.MaxSpeed; i++)
                {
                    var cloned = Instantiate(_speedSlotPrefab).GetComponent<UIAttributeSlot>();
                    cloned.transform.SetParent(_speedParent, false);
                    cloned.name = "SpeedParent";
                    if (i < liftToClaim.Speed)
                    {
                        cloned.FillImage.DOFade(1, 0.2f);
                        cloned.transform.SetAsLastSibling();
                    }
                    else
                        cloned.transform.SetAsFirstSibling();
                }

                // Capacity slots keep creation order, so the first Capacity slots are the filled
                // ones.
                for (var i = 0; i < liftToClaim.MaxCapacity; i++)
                {
                    var cloned = Instantiate(_capacitySlotPrefab).GetComponent<UIAttributeSlot>();
                    cloned.transform.SetParent(_capacityParent, false);
                    cloned.name = "capacitySlot";
                    if (i < liftToClaim.Capacity)
                    {
                        cloned.FillImage.DOFade(1, 0.2f);
                    }
                }

                _liftAttributes.SetActive(true);
                _newGiftHolder.DOAnchorPosY(790f, 0f);
                head = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Name");
                sub = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Description");
                ShowRewardLabel(head, sub);
                claimGiftY = -560;
            }
            else if (gift.Pickup.AwardedCoins > 0)
            {
                head = gift.Pickup.AwardedCoins + " " + ScriptLocalization.CoinStore.Coins;
                sub = ScriptLocalization.GamePanel.CoinsSubLabel;
                claimGiftY = -665;
                // Tapping shows an ad for the current session; HandleDoubleUpAdResult decides the
                // outcome.
                _doubleCoinsButton.SafeAddListenerWithTap(() =>
                {
                    _adsManager.ShowAd(_gameManager.StageSession, (relatedSession, result) =>
                    {
                        HandleDoubleUpAdResult(gift.Pickup, relatedSession, result);
                    }, true);
                });

                ShowRewardLabel(head, sub);
            }

            EnableAndShowClaimGiftUi(gift, claimGiftY, liftToClaim);
        }

        /// <summary>
        /// When rating cannot be requested, or a loading panel is up, callback runs at once.
        /// Otherwise a popup opens. Its first action opens the platform rate dialog after 0.5s. Its
        /// second records the dismissal, then runs callback.
        /// </summary>
        private void TryShowRateUsPopup(Action callback)
        {
            if (!_appServices.CanAskForRating || _screenManager.IsShowingLoadingPanel)
            {
                callback.SafeInvoke();
                return;
            }

            _screenManager.ShowPopup<GenericPopup>().Init(
                    ScriptLocalization.Popups.RatePopupHead,
                    ScriptLocalization.Popups.RatePopupText,
                    ScriptLocalization.Popups.RatePopupOKButton,
                    ScriptLocalization.Popups.RatePopupCancelButton,
                    () =>
                    {
                        Delay(0.5f, () =>
                        { 
                            _appServices.ShowRateDialog();
                        });
                    },
                    () =>
                    {
                        _appServices.RatingDismissed();
                        callback.SafeInvoke();
                    });
        }

        /// <summary>
        /// Places the claim panel at claimGiftY and fades it in after 2.5s. The tap listener and
        /// interactable flag are set only once the fade completes, so the gift cannot be claimed
        /// early. Claim receives the current _isDoubled.
        /// </summary>
        private void EnableAndShowClaimGiftUi(GiftItem gift, float claimGiftY, ILiftProfile liftToClaim)
        {
            _claimGiftCanvasGroup.gameObject.SetActive(true);
            _claimGiftButtonRect.DOAnchorPosY(claimGiftY, 0f);
            _claimGiftCanvasGroup.DOFade(1, 0.5f).SetDelay(2.5f).OnComplete(() =>
            {
                _claimGiftButton.SafeAddListenerWithTap(() =>
                {
                    TryShowRateUsPopup(() =>
                    {
                        gift.Claim(_isDoubled, liftToClaim);
                        _claimGiftCanvasGroup.interactable = false;
                    });
                });
                _claimGiftCanvasGroup.interactable = true;
            });
        }

        /// <summary>
        /// Only ShowResult.Finished doubles the coins: the claim button moves to -335, the double
        /// button hides, _isDoubled is set for Claim, and all three labels count from the coin
        /// amount to twice it. Any other result shows the ads-failed popup.
        /// </summary>
        private void HandleDoubleUpAdResult(IGift gift, IStageSession relatedSession, ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    _claimGiftButtonRect.DOAnchorPosY(-335f, 0f);
                    _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);
                    _isDoubled = true;
                    _newGiftLabel.CountLabelToValue(gift.AwardedCoins, gift.AwardedCoins * 2, 1f, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins, null, null);
                    _newGiftBackLabel.CountLabelToValue(gift.AwardedCoins, gift.AwardedCoins * 2, 1f, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins, null, null);
                    _newGiftShadowLabel.CountLabelToValue(gift.AwardedCoins, gift.AwardedCoins * 2, 1f, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins, null, null);

                    Delay(0.4f, () =>
                    {
                        // The count-up sound is stopped after 0.85s and followed by the end clip,
                        // roughly matching the 1s label count that started at the same 0.4s delay.
                        AudioSource _sfx = _soundManager.PlayClip("CounterUp");
                        Delay(0.85f, () =>
                        {
                            if (_sfx != null)
                            {
                                _sfx.Stop();
                            }
                            _soundManager.PlayClip("CounterUpEnd");
                        });
                        _analyticsManager.ReportAdWatchToDoubleGift(gift.AwardedCoins, relatedSession.Stage);
                    });
                    break;

                default:
                    _screenManager.ShowPopup<GenericPopup>().Init(
                        ScriptLocalization.Popups.AdsFailedHead,
                        ScriptLocalization.Popups.AdsTFailedext,
                        null,
                        ScriptLocalization.Popups.IAPSuccessButton);
                    break;
            }
        }

        private void ShowRewardLabel(string head, string sub)
        {
            _newGiftHolder.gameObject.SetActive(true);
            _newGiftLabel.text = head;
            _newGiftShadowLabel.text = head;
            _newGiftBackLabel.text = head;
            _newGiftSubLabel.text = sub;
            ShowRewardLabelAnim();
        }

        /// <summary>
        /// Escape, which is also the Android back button, presses pause only when all of these
        /// hold: the pause button is visible, screen input is enabled, no popup is showing, and the
        /// objective is running.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && _pauseCanvasGroup.alpha > 0.9f && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup() && _gameManager.Session.CurrentStage.CurrentObjective.IsActiveAndRunning)
            {
                _pauseButton.onClick.Invoke();
            }
        }
        

        /// <summary>
        /// Pops the holder from zero scale to (2, 1.8) and back to 1 over 0.5s, while rotating from
        /// -30 to 15 to 0 degrees.
        /// </summary>
        private void ShowRewardLabelAnim()
        {
            _newGiftSubLabel.alpha = 0;
            _newGiftSubLabel.DOFade(1, 1f).SetDelay(0.5f);
            _newGiftCanvasGroup.DOFade(1, 0);
            _newGiftHolder.transform.localScale = Vector3.zero;
            _newGiftHolder.transform.DOScale(new Vector3(2, 1.8f, 1), 0.25f).OnComplete(() =>
            {
                _newGiftHolder.transform.DOScale(Vector3.one, 0.25f);
            });
            _newGiftHolder.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -30));
            _newGiftHolder.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.25f).OnComplete(() =>
                    _newGiftHolder.transform.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.InOutBounce));
        }

        /// <summary>
        /// Hides the claim UI, clears the doubled flag, and closes the inverted mask. After the
        /// mask closes, the blacker goes opaque and the gift background is cleared.
        /// </summary>
        private void StageOutroCompleted(StageOutroCompletedData obj)
        {
            _claimGiftCanvasGroup.interactable = false;
            _claimGiftCanvasGroup.DOFade(0, 0.3f);
            _claimGiftCanvasGroup.gameObject.SetActive(false);

            _isDoubled = false;
            _newGiftCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
            {
                _newGiftHolder.gameObject.SetActive(false);
            });
            _invertedMaskGO.transform.DOScale(0.03f, 0.5f).SetDelay(0.2f).OnComplete(() =>
            {
                _blacker.SetAlpha(1);
                _giftBackground.SetAlpha(0);
            });
        }

        /// <summary>
        /// Shows the coin tally outside tutorials and clears the border mode. Objectives without
        /// pause or steering buttons resume at once. Endless stages take their own path. All others
        /// open the objective window after a delay.
        /// </summary>
        private void ObjectiveLoaded(ObjectiveLoadedData data)
        {
            _coinTally.SetActive(!data.StageSession.Stage.IsTutorial);
            _currentFlasherMode = FlasherMode.None;
            if (!data.StageSession.CurrentObjective.Objective.ShowPauseButton || !data.StageSession.CurrentObjective.Objective.ShowSteeringButtons)
            {
                _gameManager.Resume();
                return;
            }
            if (data.StageSession.Stage.IsEndlessModeStage)
            {
                StartEndlessMode();
                return;
            }

            // The window delay is 0s for level 1, 2s for later levels, 0s after a revive, and 0.2s
            // when arriving through a skip. The skip case also stops a still-running hide
            // coroutine.
            var initialDelay = data.LevelNumber == 1 ? 0f : 2f;
            if (data.StageSession.CurrentObjective.WasRevived)
            {
                initialDelay = 0;
            }
            if (_userSkippingObjective)
            {
                StopCoroutine(HideDisplayAsync);
                initialDelay = 0.2f;
            }

            ShowObjectiveWindow(initialDelay, data);
        }

        /// <summary>
        /// Enables controls and slides the power-ups in after 2s. The score panel scales up from
        /// 1s; when that starts, the one-time tutorial popup or the clock starts timing and play
        /// resumes.
        /// </summary>
        private void StartEndlessMode()
        {
            if (_gameManager.StageSession.CurrentObjective.Objective.ShowPauseButton)
            {
                TogglePauseButton(true, true);
            }

            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);
            _powerupsRectTransform.DOAnchorPosY(260f, 0.75f).SetDelay(2).SetEase(Ease.OutBounce);
            _endlessScoreCurrentPassengersLabel.text = "";
            _canShowEndlessFailBorder = false;
            _endlessScoreLabel.transform.parent.DOScale(1, 0.75f).SetEase(_screenManager.ButtonAnimationCurve).SetDelay(1).OnStart(() =>
            {
                if (!_gameManager.UserStats.HasSeenEndlessTutorialPopup)
                {
                    // First visit: the popup's close callback runs the countdown, turns on the
                    // timer and shows the clock. The seen flag is stored right away, not when the
                    // popup closes.
                    _screenManager.ShowPopup<EndlessTutorialPopup>().Init(() =>
                    {
                        ResumeFromPauseCountdown();
                        _timerUpdateEnabled = true;
                        _endlessClock.transform.DOScale(1, 1).SetEase(_screenManager.ButtonAnimationCurve);
                    });

                    _gameManager.ConfirmEndlessTutorialPopupSeen();
                }
                else
                {
                    _endlessClock.transform.DOScale(1, 1).SetEase(_screenManager.ButtonAnimationCurve);
                    _timerUpdateEnabled = true;
                    _gameManager.Resume();
                }
            });
        }

        /// <summary>
        /// Locks the skip and hide buttons, then animates the ad area and objective window. The
        /// background fades at initialDelay and fills the window. The window slides in 0.25s later,
        /// then the top bar is built, power-up buttons refresh, and the auto-hide countdown begins.
        /// </summary>
        private void ShowObjectiveWindow(float initialDelay, ObjectiveLoadedData data)
        {
            _skipObjectiveButton.interactable = false;
            _hideObjectiveWindowButton.interactable = false;
            _hideObjectiveWindowButton.gameObject.SetActive(true);
            _skipObjectiveCanvasGroup.alpha = 0;
            _skipObjectiveCanvasGroup.gameObject.SetActive(false);
            _animatedAdRect.DOAnchorPosY(-540f, 0);
            if (_gameManager.Session.CurrentStage.PreviousObjective != null)
            {
                _adAndObjectiveLayoutElement.preferredHeight = 0;
            }
            // An ad is shown only when the objective asks for one, the user has not disabled ads,
            // and the game constants allow it. The ad slides in at 2.4s, offset by
            // SafeAreaParent's Y so it sits at the unsafe-area edge.
            if (data.Objective.ShowSlappyAd && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseSlappyAds)
            {
                _slappyAdsHeroImage.sprite = _slappyAdsImages[UnityEngine.Random.Range(0, _slappyAdsImages.Count)];
                _adAndObjectiveLayoutElement.DOPreferredSize(new Vector2(_adAndObjectiveLayoutElement.preferredWidth, 510f), 1f).SetEase(Ease.InOutSine);
                _animatedAdRect.DOAnchorPosY(0 - SafeAreaParent.anchoredPosition.y, 0.6f).SetDelay(2.4f).SetEase(Ease.InOutSine);
            }
            else
            {
                _adAndObjectiveLayoutElement.DOPreferredSize(new Vector2(_adAndObjectiveLayoutElement.preferredWidth, 0), 1f).SetEase(Ease.InOutSine);
                _animatedAdRect.DOAnchorPosY(-540f, 0.7f).SetDelay(2).SetEase(Ease.InOutSine);
            }
            _objectiveWindowBackgroundFade.DOFade(1, 0.25f).SetDelay(initialDelay).OnComplete(() =>
            {
                PopulateAndAnimateObjectiveWindow(data);
            });
            _objectiveWindowRectTransform.DOAnchorPosY(0, 0.55f).SetEase(Ease.OutBack).SetDelay(initialDelay + 0.25f).OnComplete(() =>
            {
                _pauseCanvasGroup.interactable = false;
                PopulateTopBar(data);
                foreach (Transform tr in _powerupsRectTransform)
                {
                    var button = tr.GetComponent<PowerUpButton>();
                    button.UpdatePowerUpButton();
                }
                StartCoroutine(HideDisplayAsync);
            });
            _objectiveWindowCanvasGroup.DOFade(1, 0.25f).SetDelay(initialDelay + 0.25f);
        }

        private void PopulateAndAnimateObjectiveWindow(ObjectiveLoadedData data)
        {
            var stageName = LocalizationManager.GetTranslation("Stages/" + data.StageSession.Stage.Id);
            // The stage name is written only on level 1; later objectives keep the text already in
            // the labels.
            if (data.Objective.LevelNumber == 1)
            {
                _objectiveWindowStageNameLabel.SetText(stageName);
                _objectiveWindowStageNameShadowLabel.SetText(stageName);
                _objectiveWindowStageNameBackLabel.SetText(stageName);
            }

            _objectiveWindowProgressLabel.text = data.StageProgressionLabel;
            // Arriving through a skip, the content faded out by ResetObjectiveWindowOnSkip fades
            // back in. The rewind overlay ends after 0.8s, and the progress bar animates instead
            // of jumping.
            if (_userSkippingObjective)
            {
                _objectiveWindowProgressLabel.DOFade(1, 0.3f);
                _objectiveWindowPassengersCanvas.DOFade(1, 0.2f);
                _objectiveWindowsLifeAndTimeCanvas.DOFade(1, 0.2f);

                _rewindCanvas.DOFade(0, 0.3f).SetDelay(0.5f).OnComplete(() =>
                {
                    _rewindController.enabled = false;
                    _skipProgressBarParticles.Stop();
                });
                _objectiveWindowProgressSlider.DOValue(FoxUtilities.RemapValue(data.StageProgression, 0f, 1f, 0.1f, 0.97f, false, true), 1.5f);
            }
            else
            {
                _objectiveWindowProgressSlider.value = FoxUtilities.RemapValue(data.StageProgression, 0f, 1f, 0.1f, 0.97f, false, true);
            }

            // The time label counts from 00 up to MaxTime over 0.7s after 0.5s. Only one of the
            // two time groups is used.
            if (data.Objective.HasTimeLimit && data.Objective.HasLifeLimit)
            {
                _objectiveWindowTimeAndLifeTimeLabel.SetText("00");
                _objectiveWindowTimeAndLifeGO.SetActive(true);
                _objectiveWindowTimeAndLifeTimeLabel.CountLabelToValue(0, data.Objective.MaxTime, 0.7f, 0.5f, false, false, "", "", null, null);
            }
            else if (data.Objective.HasTimeLimit)
            {
                _objectiveWindowTimeOnlyTimeLabel.SetText("00");
                _objectiveWindowTimeOnlyGO.SetActive(true);
                _objectiveWindowTimeOnlyTimeLabel.CountLabelToValue(0, data.Objective.MaxTime, 0.7f, 0.5f, false, false, "", "", null, () =>
                {
                    _soundManager.PlayClip("TimerCountUp");
                });
            }

            if (data.Objective.HasLifeLimit)
            {
                _objectiveWindowLifeParent.parent.gameObject.SetActive(true);

                // Hearts pop in 0.15s apart from 0.3s. Each plays ObjectivePopUpHeartAppear
                // followed by its 1-based index: the first heart plays ...Appear1, the third
                // ...Appear3.
                var counterBeat = 0.3f;
                for (var i = 0; i < data.Objective.MaximumDeathCount; i++)
                {
                    var clipNum = i + 1;
                    var life = Instantiate(_objectiveWindowLifePrefab);
                    life.transform.SetParent(_objectiveWindowLifeParent, false);
                    life.name = "life";
                    life.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.35f, 3, 1)
                        .SetEase(Ease.InOutSine).SetDelay(counterBeat).OnStart(()=> {
                            _soundManager.PlayClip("ObjectivePopUpHeartAppear1".TrimEnd('1') + clipNum);
                        });
                    counterBeat += 0.15f;
                }
            }

            // At 0.3s one reel sound starts and each requirement slot spins with a 1-based index
            // and the total count. Every slot's completion calls EnableSkipArea, so it runs once
            // per requirement.
            var lift = 1;
            Delay(0.3f, () =>
            {
                var reelSfx = _soundManager.PlayClip("PokerReelSpin");
                foreach (var requirement in data.Requirements)
                {
                    var passenger = Instantiate(_objectiveWindowPassengerSlotPrefab);
                    passenger.transform.SetParent(_objectiveWindowPassengerParent, false);
                    passenger.name = "Passenger";
                    var slot = passenger.transform.GetComponent<LevelInfoPassengerSlot>();
                    slot.Spin(lift, data.Requirements.Count(), requirement, _soundManager, reelSfx, () =>
                    {
                        EnableSkipArea(data);
                    });
                    lift++;
                }
            });
        }

        /// <summary>
        /// Offers a skip only when the stage was completed before, this is not the last objective,
        /// and no skip is under way. While skipping, the early return leaves the hide button
        /// locked; HideDisplayAsync re-offers skip and unlocks it after 2.2s.
        /// </summary>
        private void EnableSkipArea(ObjectiveLoadedData data)
        {
            if (_userSkippingObjective && !data.StageSession.CurrentObjective.IsLastObjective)
            {
                return;
            }

            //Dont allow skipping if there are no more objectives AND gift in the level
            if (_gameManager.UserStats.HasCompletedStage(data.StageSession.Stage) && !data.StageSession.CurrentObjective.IsLastObjective && !_userSkippingObjective)
            {
                _skipObjectiveCanvasGroup.DOFade(1, 0.2f).OnStart(() =>
                {
                    _skipObjectiveButtonLabel.text = data.Objective.SkipCost.ToString();
                    _skipObjectiveCanvasGroup.gameObject.SetActive(true);

                }).OnComplete(() =>
                    {
                        _skipObjectiveButton.interactable = true;
                    });
            }

            _hideObjectiveWindowButton.interactable = true;
        }

        /// <summary>
        /// Kills counter tweens before destroying them, empties _uiPassengers, hides the timer, and
        /// destroys all counters and hearts.
        /// </summary>
        private void ClearTopBar()
        {
            foreach (var uiPassenger in _uiPassengers)
            {
                uiPassenger.DOKill();
                uiPassenger.Offset.DOKill();
                uiPassenger.Layout.DOKill();
            }

            _uiPassengers.Clear();
            _timeSecLabel.transform.parent.gameObject.SetActive(false);
            _topBarPassengerParent.gameObject.transform.DestroyAllChildren(true);
            _topBarLivesParent.DestroyAllChildren(true);
        }

        private void ClearPowerUpBar()
        {
            _powerupsRectTransform.DestroyAllChildren(false);
        }

        /// <summary>
        /// Rebuilds one PowerUpButton per ContentManager.PowerUps entry, set up with the user's
        /// state for that power-up.
        /// </summary>
        private void InstatiatePowerUpButtons()
        {
            ClearPowerUpBar();
            foreach (var powerUpEntry in ContentManager.PowerUps)
            {
                var cloned = Instantiate(powerUpEntry.ButtonPrefab);
                cloned.transform.SetParent(_powerupsRectTransform, false);
                cloned.name = "PowerUpButton";
                cloned.GetComponent<PowerUpButton>().Setup(powerUpEntry, _gameManager.GetUserPowerup(powerUpEntry), _gameManager, _screenManager);
            }
        }

        /// <summary>
        /// Resets the red timer state, clears the bar, and rebuilds it for the objective. The timer
        /// appears only with a time limit, and the heart and passenger panel only when the player
        /// can fail.
        /// </summary>
        private void PopulateTopBar(ObjectiveLoadedData data)
        {
            _timerColorChanged = false;
            _timePrefix = "";
            ClearTopBar();
            _timeSecLabel.transform.parent.gameObject.SetActive(data.Objective.HasTimeLimit);
            _lifeAndPassengerPanel.SetActive(data.Objective.PlayerCanFail);
            for (var i = 0; i < data.Objective.MaximumDeathCount; i++)
            {
                var life = Instantiate(_livesPrefab);
                life.transform.SetParent(_topBarLivesParent, false);
                life.name = "life";
                var uiLife = life.GetComponent<UILife>();
                // Lives lost in the earlier objectives of the stage stay lost: those hearts (the first
                // ones, which PassengerDied consumes first) start consumed.
                if (i < data.Objective.MaximumDeathCount - data.RemainingLives)
                {
                    uiLife.Consumed = true;
                    uiLife.FillImage.SetAlpha(0);
                }
            }
            // With one life left, the last child (always a filled heart) starts the heartbeat.
            // Example: 3 allowed deaths, 1 left gives hearts 0 and 1 consumed and heart 2 beating.
            if (data.RemainingLives == 1)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1).SetDelay(0.65f).OnComplete(() =>
                {
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DORestart();
                });
            }

            foreach (var requirement in data.Requirements)
            {
                var passenger = Instantiate(_passengerPrefab);
                passenger.transform.SetParent(_topBarPassengerParent, false);
                passenger.name = $"{requirement.Profile.Id}/{requirement.Type.Id}";
                var uip = passenger.GetComponent<UIPassenger>();
                uip.Profile = requirement.Profile;
                uip.Type = requirement.Type;
                uip.CountLabel.text = requirement.Count.ToString();
                uip.TypeImage.sprite = requirement.Profile.NormalSprite;
                uip.Count = requirement.Count;

                // Every passenger type needs a matching UIPassengerSetup on the prefab, which
                // gives the counter width; a missing one throws and stops building the bar.
                var conf = uip.PassengerSetups.FirstOrDefault(c => c.Type == uip.Type.Id);
                if (conf == null)
                    throw new InvalidOperationException("No UIPassengerSetup found for: " + uip.Type.Id);

                uip.Layout.preferredWidth = conf.Size;
                uip.Layout.minWidth = conf.Size;

                _uiPassengers.Add(uip);
            }
        }

        /// <summary>
        /// Keeps the objective window up for at most 5s of Time.time or until the hide button is
        /// tapped, checking each frame. It then hides the window, shows the bars and controls,
        /// turns on the timer, and resumes play.
        /// </summary>
        private IEnumerator HideDisplayAsync()
        {
            float start = Time.time;
            // While skipping to a non-last objective, the skip offer returns after 2.2s with the
            // new SkipCost, unless the objective reached by then is the last one.
            if (_userSkippingObjective && !_gameManager.Session.CurrentStage.CurrentObjective.IsLastObjective)
            {
                Delay(2.2f, () =>
                {
                    if (_gameManager.Session.CurrentStage.CurrentObjective.IsLastObjective)
                    {
                        return;
                    }

                    _skipObjectiveButtonLabel.text =
                        _gameManager.Session.CurrentStage.CurrentObjective.Objective.SkipCost.ToString();
                    _skipObjectiveCanvasGroup.gameObject.SetActive(true);
                    _skipObjectiveCanvasGroup.DOFade(1, 0.2f).OnComplete(() =>
                    {
                        _skipObjectiveButton.interactable = true;
                        _hideObjectiveWindowButton.interactable = true;
                    });
                });
            }

            while (true)
            {
                if ((Time.time - start > 5f) || _hideObjectiveWindowUserInput)
                {
                    break;
                }
                yield return null;
            }

            _hideObjectiveWindowButton.gameObject.SetActive(false);
            _hideObjectiveWindowButton.interactable = false;
            _hideObjectiveWindowUserInput = false;

            _skipObjectiveButton.interactable = false;
            if (_gameManager.StageSession.CurrentObjective.Objective.ShowPauseButton)
            {
                TogglePauseButton(true, true);
            }

            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);

            _animatedAdRect.DOAnchorPosY(-540f, 0.5f);
            // Shown positions: top bar at -280, power-ups at 260. The window exits to 200 and is
            // reset on fade-out.
            _toplistRectTransform.DOAnchorPosY(0f - 280f, 0.75f).SetEase(Ease.OutBounce);
            _powerupsRectTransform.DOAnchorPosY(260f, 0.75f).SetEase(Ease.OutBounce);
            _objectiveWindowRectTransform.DOAnchorPosY(200f, 0.55f).SetEase(Ease.OutBack);

            _objectiveWindowCanvasGroup.DOFade(0, 0.25f).OnComplete(ResetObjectiveWindow);
            _objectiveWindowBackgroundFade.DOFade(0, 0.25f).OnComplete(() =>
            {
                _pauseCanvasGroup.interactable = true;
            });

            _timerUpdateEnabled = true;

            // Entering an objective on one life restarts the last-life border. The mode was reset
            // in ObjectiveLoaded, so the flash restarts.
            if (_gameManager.Session.CurrentStage.CurrentObjective.RemainingLives == 1)
            {
                FlashBorder(FlasherMode.LastLife);
            }

            _gameManager.Resume();
        }

        /// <summary>
        /// During a skip, the window contents fade out and are destroyed while the window itself
        /// stays up, ready for the next objective to fill it.
        /// </summary>
        private void ResetObjectiveWindowOnSkip()
        {
            _objectiveWindowProgressLabel.DOFade(0, 0.3f);
            _objectiveWindowPassengersCanvas.DOFade(0, 0.3f);
            _objectiveWindowsLifeAndTimeCanvas.DOFade(0, 0.2f);
            _objectiveWindowTimeOnlyGO.SetActive(false);
            _objectiveWindowTimeAndLifeGO.SetActive(false);
            _objectiveWindowLifeParent.parent.gameObject.SetActive(false);
            _objectiveWindowPassengerParent.gameObject.transform.DestroyAllChildren(true);
            _objectiveWindowLifeParent.gameObject.transform.DestroyAllChildren(true);
        }

        /// <summary>
        /// Restores the hidden window state at -200 and clears the skip flag. If unseen gift codes
        /// exist, play pauses without the panel and the gift popup opens, resuming through the
        /// countdown.
        /// </summary>
        private void ResetObjectiveWindow()
        {
            _objectiveWindowTimeOnlyGO.SetActive(false);
            _objectiveWindowTimeAndLifeGO.SetActive(false);
            _objectiveWindowLifeParent.parent.gameObject.SetActive(false);
            _objectiveWindowTimeAndLifeTimeLabel.SetText("00");
            _objectiveWindowTimeOnlyTimeLabel.SetText("00");
            _objectiveWindowRectTransform.anchoredPosition = new Vector2(0, -200f);
            _objectiveWindowCanvasGroup.alpha = 0;
            _objectiveWindowRectTransform.DOKill();
            _objectiveWindowCanvasGroup.DOKill();
            _objectiveWindowPassengerParent.gameObject.transform.DestroyAllChildren(true);
            _objectiveWindowLifeParent.gameObject.transform.DestroyAllChildren(true);
            _userSkippingObjective = false;
            if (!_screenManager.HasAnyUnseenGiftCodes()) return;
            _gameManager.Pause(false);
            _screenManager.ShowGiftInfoPopup(ResumeFromPauseCountdown);
        }

        /// <summary>
        /// Sets the text, then punches and fades the label in over inDur after initDelay. At
        /// initDelay + readDur it zooms to 3.5x and fades out over 0.2s. The DOKill calls at the
        /// start cancel any earlier pending zoom-out on the same label.
        /// </summary>
        private void ShowFeedback(string text, TextMeshProUGUI label, float initDelay = 0.5f, float inDur = 0.35f, float readDur = 0.8f, bool playTextOut = true)
        {
            label.transform.DOKill();
            label.DOKill();
            label.transform.localScale = Vector3.one;
            var delay = initDelay;
            label.SetText(text);
            label.alpha = 0;

            label.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), inDur, 10, 1).SetDelay(delay);
            label.DOFade(1, inDur).SetDelay(delay);

            var timeout = readDur + delay;
            label.transform.DOScale(3.5f, 0.2f).SetDelay(timeout);
            label.DOFade(0, 0.2f).SetDelay(timeout);
        }

        /// <summary>
        /// With the debug transparent-UI option, the top list, coin tally and steering area are
        /// made invisible, adding a CanvasGroup where none exists. OnDisable sets them back to
        /// opaque.
        /// </summary>
        [UsedImplicitly]
        private void OnEnable()
        {
            if (_screenManager.UseDebugTransparentUI)
            {
                var canvasGroup = _toplistRectTransform.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _toplistRectTransform.gameObject.AddComponent<CanvasGroup>();
                }
                canvasGroup.alpha = 0;

                canvasGroup = _coinTally.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _coinTally.gameObject.AddComponent<CanvasGroup>();
                }
                canvasGroup.alpha = 0;

                canvasGroup = _steeringButtonsRect.parent.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _steeringButtonsRect.parent.gameObject.AddComponent<CanvasGroup>();
                }
                canvasGroup.alpha = 0;
            }
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            if (_screenManager.UseDebugTransparentUI)
            {
                var canvasGroup = _toplistRectTransform.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }

                canvasGroup = _coinTally.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }

                canvasGroup = _steeringButtonsRect.parent.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }
            }
        }

        /// <summary>
        /// One entry per requirement of the current objective, filled in PopulateTopBar. Counters
        /// that reach zero are hidden but kept here until ClearTopBar.
        /// </summary>
        private List<UIPassenger> _uiPassengers = new List<UIPassenger>();

        /// <summary>
        /// Shared by both arrows for PointerUp and PointerExit, so both sprites return to off and
        /// the move request is reset.
        /// </summary>
        private void ButtonReleased(PointerEventData obj)
        {
            _downButtonImage.sprite = _downButtonOff;
            _upButtonImage.sprite = _upButtonOff;
            _soundManager.PlayClip("ArrowRelease");
            _gameManager.TriggerHapticFeedback(iOSFeedbackType.ImpactLight);
            _gameManager.ResetMove();
        }

        /// <summary>
        /// ResetMove before RequestDownMove, so a press replaces any move already requested instead
        /// of adding to it.
        /// </summary>
        private void DownButtonPressed(PointerEventData obj)
        {
            _downButtonImage.sprite = _downButtonOn;
            _soundManager.PlayClip("ArrowDownPress");
            _gameManager.TriggerHapticFeedback(iOSFeedbackType.ImpactLight);

            _gameManager.ResetMove();
            _gameManager.RequestDownMove();
        }

        private void UpButtonPressed(PointerEventData obj)
        {
            _upButtonImage.sprite = _upButtonOn;
            _soundManager.PlayClip("ArrowUpPress");
            _gameManager.TriggerHapticFeedback(iOSFeedbackType.ImpactLight);

            _gameManager.ResetMove();
            _gameManager.RequestUpMove();
            ThrustUpButtonPressed.SafeInvoke();
        }

        /// <summary>
        /// Only a pointer entering this exact image while Input.anyKey reports something held
        /// restarts the move. Unlike a press, this path gives no haptic feedback.
        /// </summary>
        private void DownButtonEnter(PointerEventData obj)
        {
            if (obj.pointerEnter != _downButtonImage.gameObject || !Input.anyKey)
                return;

            _downButtonImage.sprite = _downButtonOn;
            _soundManager.PlayClip("ArrowDownPress");

            _gameManager.ResetMove();
            _gameManager.RequestDownMove();
        }

        private void UpButtonEnter(PointerEventData obj)
        {
            if (obj.pointerEnter != _upButtonImage.gameObject || !Input.anyKey)
                return;

            _upButtonImage.sprite = _upButtonOn;
            _soundManager.PlayClip("ArrowUpPress");

            _gameManager.ResetMove();
            _gameManager.RequestUpMove();
            ThrustUpButtonPressed.SafeInvoke();
        }

        /// <summary>
        /// Shows the tutorial hint: an optional background dim, the hold label, then the particles
        /// once the label has faded in. The arrow sound is kept so KillThrustTween can stop it.
        /// </summary>
        private void ShowButtonFx(bool useBackground = true)
        {
            if (useBackground)
                _showhrustUpBackground.DOFade(0.25f, 0.25f);

            _holdLabel.DOFade(1, 0.25f).OnComplete(() =>
            {
                _thrustUpParticleSystem.SetActive(true);
            });
            _tutorialArrowAudioSource = _soundManager.PlayClip("TutorialUpArrow");
        }

        /// <summary>
        /// Ends the up-arrow pulse, eases scale back to 1, and hides every tutorial hint element.
        /// </summary>
        private void KillThrustTween()
        {
            _thrustUpButton.transform.DOKill();
            _thrustUpButton.transform.DOScale(Vector3.one, 0.5f);
            _showhrustUpBackground.DOFade(0, 0.25f);

            _thrustUpParticleSystem.SetActive(false);
            _holdLabel.DOFade(0, 0.25f);
            if (_tutorialArrowAudioSource != null)
            {
                _tutorialArrowAudioSource.Stop();
            }
        }

        /// <summary>
        /// Tutorial input phase: arrows on, pause button disabled and faded out.
        /// </summary>
        private void ShowTutorialButtons()
        {
            TogglePauseButton(false, false);
            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);
        }

        /// <summary>
        /// Both arrows are hidden and locked, while the up arrow starts a pulse with no loop limit
        /// that KillThrustTween later ends.
        /// </summary>
        private void HideThrustControls()
        {
            ToggleThrustUpButton(false, false);
            ToggleThrustDownButton(false, false);
            _thrustUpButton.transform.DOPunchScale(new Vector3(0.125f, 0.125f), 0.85f, 1, 0).SetEase(Ease.OutQuad).SetLoops(-1);
        }

        /// <summary>
        /// Turning on fades to full and accepts taps. Turning off always blocks taps, but fades out
        /// only when visible is false; otherwise the current alpha stays.
        /// </summary>
        private void TogglePauseButton(bool on, bool visible = true)
        {
            if (on == true)
            {
                _pauseCanvasGroup.blocksRaycasts = true;
                _pauseButton.interactable = true;
                _pauseCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _pauseCanvasGroup.blocksRaycasts = false;
                _pauseButton.interactable = false;
                if (visible == false)
                {
                    _pauseCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }

        /// <summary>
        /// Off with visible true dims to 0.6. Off with visible false also starts a fade to 0.
        /// </summary>
        private void ToggleThrustUpButton(bool on, bool visible = true)
        {
            if (on == true)
            {
                _upButtonCanvasGroup.blocksRaycasts = true;
                _thrustUpButton.interactable = true;
                _upButtonCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _upButtonCanvasGroup.blocksRaycasts = false;
                _thrustUpButton.interactable = false;
                _upButtonCanvasGroup.DOFade(0.6f, 0.3f);
                if (visible == false)
                {
                    _upButtonCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }
        private void ToggleThrustDownButton(bool on, bool visible = true)
        {
            if (on == true)
            {
                _downButtonCanvasGroup.blocksRaycasts = true;
                _thrustDownButton.interactable = true;
                _downButtonCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _downButtonCanvasGroup.blocksRaycasts = false;
                _thrustDownButton.interactable = false;
                _downButtonCanvasGroup.DOFade(0.6f, 0.3f);
                if (visible == false)
                {
                    _downButtonCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }

        /// <summary>
        /// Mirrors the layout for left-handed play. The pause button moves to the other bottom
        /// corner, 115 units in from it. The steering area moves from the x band 0.725..0.95 to
        /// 0.05..0.275, keeping its 0.075..0.3 vertical band.
        /// </summary>
        public void FlipControls(bool leftHanded)
        {
            _pauseButtonRect.anchorMin = leftHanded ? new Vector2(1, 0) : new Vector2(0, 0);
            _pauseButtonRect.anchorMax = leftHanded ? new Vector2(1, 0) : new Vector2(0, 0);
            _pauseButtonRect.anchoredPosition = leftHanded ? new Vector2(-115, 94) : new Vector2(115, 94);

            _steeringButtonsRect.anchorMin = leftHanded ? new Vector2(0.05f, 0.075f) : new Vector2(0.725f, 0.075f);
            _steeringButtonsRect.anchorMax = leftHanded ? new Vector2(0.275f, 0.3f) : new Vector2(0.95f, 0.3f);
            _steeringLayoutGroup.childAlignment = leftHanded ? TextAnchor.LowerLeft : TextAnchor.LowerRight;
        }

        private void SettingsChanged(IUserSettings settings)
        {
            FlipControls(settings.UseLeftHandedMode);
        }

        /// <summary>
        /// Rich-text material tag put before the seconds; empty until the last 10 seconds.
        /// </summary>
        private string _timePrefix;
        private bool _timerColorChanged;
        /// <summary>
        /// Last second that fired the per-second warning effects in SessionUpdate.
        /// </summary>
        private int _lastSecond;
        /// <summary>
        /// Flipped on each Mix border loop to alternate colours.
        /// </summary>
        private bool _colOn;
        /// <summary>
        /// Mode the border is currently animating; FlashBorder skips requests for the same mode.
        /// </summary>
        private FlasherMode _currentFlasherMode;

        private enum FlasherMode
        {
            None,
            LastLife,
            OutOfTime,
            Mix,
            LastLifePersistent,
            OutOfTimePersistent,
            LowScoreInEndless
        }
        #endregion
        private ISoundManager _soundManager;
        private AudioSource _giftSpinAudioSource;
        private AudioSource _tutorialArrowAudioSource;
        private int _lastSeconds;
        private IAdsManager _adsManager;
        private AnalyticsManager _analyticsManager;
        private bool _isDoubled;
        private AudioSource _stageCompletedStinger;
        /// <summary>
        /// Gates SessionUpdate. It is off from objective completion until HideDisplayAsync or
        /// StartEndlessMode turns it on.
        /// </summary>
        private bool _timerUpdateEnabled;
        /// <summary>
        /// Reason from the last GameOver; SessionRevived uses it to tell a time revive from a lives
        /// revive.
        /// </summary>
        private FailReason _lastFailReason;
        /// <summary>
        /// Handles to delayed pickup updates, stopped on objective completion; the life one also on
        /// death.
        /// </summary>
        private Coroutine _timePickupCoroutine;
        private Coroutine _lifePickupCoroutine;
        /// <summary>
        /// True from a skipped completion until ResetObjectiveWindow or a session restart.
        /// </summary>
        private bool _userSkippingObjective;
        /// <summary>
        /// Set by the hide button and cleared by HideDisplayAsync once the window is hidden.
        /// </summary>
        private bool _hideObjectiveWindowUserInput;
        
        /// <summary>
        /// Starts false each endless run and turns true once the score first reaches 5.
        /// </summary>
        private bool _canShowEndlessFailBorder;
    }
}
