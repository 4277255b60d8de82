/*
 * Drives the screen shown when a stage ends. It has two layouts: a tower stage with revive, retry
 * and lift-change controls, and an endless run with its time, record, reward offers and a lift
 * selector. Initialize fetches the services, Start wires the buttons to them, and
 * Init(ObjectiveFailedData) resets and lays out the panel for the failure and builds a new
 * LiftSelector. Show and Hide then replay or reverse animations as the player leaves for other
 * screens and comes back. One mode field, set by Init and by opening or closing the selector,
 * decides what Show, Hide and the Escape key do. The rewarded-ad coin offer runs as a chain: watch
 * ad, reveal coin, optional double-up ad, claim, then reopen the selector.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using Valdaro.Visuals;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Valdaro.UI
{
  using Animation = UnityEngine.Animation;

  public class GameOverPanel : ScreenBaseOverride
  {
    /// <summary>
    /// Layout state read by Show, Hide and Update. Init sets EndlessMode or TowerWithoutSelector,
    /// ShowLiftSelector switches a tower panel to TowerWithLiftSelector, and HideLiftSelector
    /// always writes TowerWithoutSelector, including when the endless play button calls it.
    /// </summary>
    private enum GameOverPanelScreenMode
    {
      TowerWithLiftSelector,
      TowerWithoutSelector,
      EndlessMode
    }

    /// <summary>
    /// Pairs a lift id with the thumbnail object that UpdateLiftButton shows when that lift is the
    /// current selection.
    /// </summary>
    [Serializable]
    public class Thumb
    {
      [LiftId] public string LiftId;
      public GameObject ThumbGameObject;
    }

    [UsedImplicitly,SerializeField] private TextMeshProUGUI _gameOverReasonLabel;
    [UsedImplicitly,SerializeField] private Button _restartButton;
    [UsedImplicitly,SerializeField] private Button _menuButton;
    [UsedImplicitly,SerializeField] private Button _changeLiftButton;
    [UsedImplicitly,SerializeField] private Button _adLivesButton;
    [UsedImplicitly,SerializeField] private Button _coinLivesButton;
    [UsedImplicitly,SerializeField] private Button _coinTimeButton;
    [UsedImplicitly,SerializeField] private Button _adTimeButton;
    [UsedImplicitly,SerializeField] private Button _shareButton;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _coinLivesLabel;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _coinTimeLabel;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _endlessScoreLabel;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _endlessScoreBackLabel;
    [UsedImplicitly,SerializeField] private RectTransform _keepGoingTransform;
    [UsedImplicitly,SerializeField] private RectTransform _towerTransform;
    [UsedImplicitly,SerializeField] private Button _hideLiftSelectorButton;
    [UsedImplicitly,SerializeField] private Button _liftSelectorPlayButton;
    [UsedImplicitly,SerializeField] private CanvasGroup _liftSelectorTintImage;
    [UsedImplicitly,SerializeField] private LiftSelectorConfiguration _selectorConfig;
    [UsedImplicitly,SerializeField] private Animation _titleAnimation;
    [UsedImplicitly,SerializeField] private CanvasGroup _subtitleCanvasGroup;
    [UsedImplicitly,SerializeField] private CanvasGroup _noUndergroundCanvasGroup;
    [UsedImplicitly,SerializeField] private GameObject _cityBackground;
    [UsedImplicitly,SerializeField] private RectTransform _rightPanelTransform;
    [UsedImplicitly,SerializeField] private RectTransform _changeLiftButtonTransform;
    [UsedImplicitly,SerializeField] private RectTransform _retryButtonTransform;
    [UsedImplicitly,SerializeField] private Slider _progressSlider;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _progressLabel;
    [UsedImplicitly,SerializeField] private List<Thumb> _liftThumbs;
    [UsedImplicitly,SerializeField] private TowerProgressVisualiser _towerProgressVisualiser;
    [UsedImplicitly,SerializeField] private GameObject _bottomMenu;

    [UsedImplicitly,SerializeField] private Button _coinStoreButton;
    [UsedImplicitly,SerializeField] private Button _coinGiftButton;
    [UsedImplicitly,SerializeField] private Button _endlessMainMenuButton;
    [UsedImplicitly,SerializeField] private GameObject _newGiftAvailable;
    [UsedImplicitly,SerializeField] private NoAdsButton _noAdsButton;
    [UsedImplicitly,SerializeField] private GameObject _endlessClock;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _endlessTimeLabel;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _endlessTimeLabelEnd;

    [UsedImplicitly,SerializeField] private RectTransform _offerButtonArea;
    [UsedImplicitly,SerializeField] private RectTransform _parentRect;
    [UsedImplicitly,SerializeField] private LayoutGroup _offerLayoutGroup;
    [UsedImplicitly,SerializeField] private GameObject _adOfferGO;
    [UsedImplicitly,SerializeField] private GameObject _spinOfferGO;
    [UsedImplicitly,SerializeField] private Button _spinButton;
    [UsedImplicitly,SerializeField] private Button _watchAdButton;
    [UsedImplicitly,SerializeField] private TextMeshProUGUI _spinWheelCostLabel;

    [UsedImplicitly, SerializeField] private Button _claimAdOfferButton;
    [UsedImplicitly, SerializeField] private Button _doubleCoinsButton;
    [UsedImplicitly, SerializeField] private CanvasGroup _claimOfferCanvasGroup;
    [UsedImplicitly, SerializeField] private TextMeshProUGUI _adOfferCoinLabel;
    [UsedImplicitly, SerializeField] private CanvasGroup _claimGiftCanvasGroup;
    [UsedImplicitly, SerializeField] private GameObject _adCoinPrefab;
    [UsedImplicitly, SerializeField] private Button _coinTallyButton;
    [UsedImplicitly, SerializeField] private Image _coinTallyAdButton;
    [UsedImplicitly, SerializeField] private ParticleSystem _adOfferParticleSystem;
    [UsedImplicitly, SerializeField] private CanvasGroup _adOfferLabelCanvasGroup;
    /// <summary>
    /// Cached in Start from _claimGiftCanvasGroup so the claim button can be moved to y -270 after
    /// a double-up and back to -665 after a claim.
    /// </summary>
    private RectTransform _claimGiftButtonRect;
    /// <summary>
    /// True from ShowAdOfferCoin until the tally button fades back in after a claim; while set,
    /// Update ignores Escape so the reward sequence can't be left halfway.
    /// </summary>
    private bool _isShowingAdOfferCoin;
    /// <summary>
    /// Set by a finished double-up ad and read and cleared by ClaimAdOffer 0.65 s after the claim,
    /// so a doubled bonus counts only once.
    /// </summary>
    private bool _isDoubled;

    /// <summary>
    /// Coin object spawned under the game camera by ShowAdOfferCoin; ClaimAdOffer reads its
    /// children for the particle trail and destroys it after one second.
    /// </summary>
    private GameObject _adOfferGiftCoin;

    [UsedImplicitly] private IGameManager _gameManager;
    [UsedImplicitly] private ValdaroScreenManager _screenManager;
    [UsedImplicitly] private ISoundManager _soundManager;
    [UsedImplicitly] private GameOverPanelScreenMode _currentGameOverPanelMode;
    private IAdsManager _adsManager;
    private ICoinManager _coinManager;
    private IValdaroAppServices _appServices;
    private AnalyticsManager _analyticsManager;
    private RectTransform _mainMenuRectTransform;
    private RectTransform _hideLiftSelectorRectTransform;
    /// <summary>
    /// Recreated on every Init; Show, Hide, the gift popups and the no-ads toggle all use the
    /// instance from the latest Init, so Init must run before the panel is shown.
    /// </summary>
    private LiftSelector _liftSelector;
    /// <summary>
    /// Lift the player has chosen. Show takes it from the game manager, and HideLiftSelector and
    /// Hide may replace it with the lift the selector returns. Init passes the value left from the
    /// previous showing into the new LiftSelector.
    /// </summary>
    private ILiftProfile _currentSelectedLift;
    private ILeaderboardManager _leaderboardManager;

    [UsedImplicitly]
    private void Start()
    {
      _noAdsButton.NoAdButtonPressed += ToggleAdButton;

      _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();

      // Banner height is the parent rect's pixel height minus the safe-area parent's height and y
      // offset, i.e. the strip below the safe area; the offer area is shortened by that amount so
      // its buttons stay clear of it.
      var bannerSize = RectTransformUtility.PixelAdjustRect(_parentRect, _screenManager.Canvas).height -
                       (SafeAreaParent.sizeDelta.y + SafeAreaParent.anchoredPosition.y);

      _offerButtonArea.sizeDelta = new Vector2(_offerButtonArea.sizeDelta.x, _offerButtonArea.sizeDelta.y - bannerSize);

      _spinWheelCostLabel.text = ContentManager.GameConstants.SpinWheelCost.ToString();

      _coinStoreButton.SafeAddListenerWithTap(() =>
      {
        _soundManager.PlayClip("CoinStoreOpen");
        _screenManager.ShowScreenNoAudio<CoinStorePanel>();
      });

      _coinGiftButton.SafeAddListenerWithTap(() =>
      {
        NavigateTo<GiftPanel>();
      });

      // A restart may first show a forced ad when ads are enabled and the restart-ad constant is
      // on. HandleForcedAdResult restarts whatever the ad result, so the player is never stuck on
      // this screen.
      _restartButton.SafeAddListenerWithTap(() =>
      {
        _restartButton.interactable = false;

        if (!_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXRestart)
        {
          _adsManager.ShowAd(_gameManager.StageSession, HandleForcedAdResult, false);
        }
        else
        {
          Restart();
        }
      });

      // Opens a confirmation popup; only its confirm callback reports the quit to analytics, ends
      // the game and returns to the selection screen.
      _menuButton.SafeAddListenerWithBackTap(() =>
      {
        _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.QuitGameHead, ScriptLocalization.Popups.QuitAreYouSure,
          ScriptLocalization.Popups.QuitGameOKButton, ScriptLocalization.Popups.QuitGameCancelButton, () =>
          {
            _analyticsManager.ReportQuit(true, _gameManager.StageSession.Stage,
              _gameManager.StageSession.CurrentObjective
                .Objective);
            _gameManager.QuitCurrentGame();
            NavigateTo<SelectionPanel>();
            _soundManager.PlayClip("PauseQuit");
          });
      });

      // The endless-mode menu button does the same quit as the tower confirm callback, without a
      // confirmation popup.
      _endlessMainMenuButton.SafeAddListenerWithBackTap(() =>
      {
        _analyticsManager.ReportQuit(true, _gameManager.StageSession.Stage, _gameManager.StageSession.CurrentObjective
          .Objective);
        _gameManager.QuitCurrentGame();
        NavigateTo<SelectionPanel>();
        _soundManager.PlayClip("PauseQuit");
      });

      // In endless mode the play button closes the selector, adopts the lift picked in it
      // (keepCurrentLift false) and starts a new endless run. Each press is counted. From the
      // third counted press on, with ads enabled and the play-ad constant on, an ad runs first,
      // and its callback resets the count and starts the run whatever the result. On a tower panel
      // the button only closes the selector and adopts the lift.
      _liftSelectorPlayButton.SafeAddListenerWithBackTap(() =>
      {
        if (_gameManager.StageSession.Stage.IsEndlessModeStage)
        {
          HideLiftSelector(false);

          _gameManager.UpdatePlayButtonPressesStats();

          if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXPlay)
          {
            _soundManager.PlayClip("MainMenuPlay");

            _adsManager.ShowAd(null, (session, result) =>
            {
              _gameManager.ResetPlayButtonPressesStats();
              _screenManager.ShowScreen<HUDPanel>();
              _gameManager.ResetToFirstStage(ContentManager.Stages.EndlessStage);
            }, false);
          }
          else
          {
            _soundManager.PlayClip("MainMenuPlay");
            _screenManager.ShowScreen<HUDPanel>();
            _gameManager.ResetToFirstStage(ContentManager.Stages.EndlessStage);
          }
        }
        else
        {
          HideLiftSelector(false);
        }
      });

      // ShowLiftSelector does the tower slide-out only when the mode is not EndlessMode; for
      // endless it just reinitialises the lift carousel.
      _changeLiftButton.SafeAddListenerWithTap(ShowLiftSelector);

      // Closing the selector this way discards the browsed lift and re-applies the one selected
      // before (keepCurrentLift true).
      _hideLiftSelectorButton.SafeAddListenerWithBackTap(() =>
      {
        HideLiftSelector(true);
      });

      // The share button stays disabled until the share sheet invokes its completion callback.
      _shareButton.SafeAddListenerWithTap(() =>
      {
        _shareButton.interactable = false;
        _appServices.ShowEndlessScoreShareSheet(_gameManager.StageSession.ElapsedTime, () => _shareButton.interactable = true);
      });

      // Coin revive: TryRevive takes the coins and revives. The cost reported afterwards is read
      // from the session after that call. If the player can't pay, the coin store opens and this
      // panel stays underneath.
      _coinLivesButton.SafeAddListenerWithTap(() =>
      {
        if (_gameManager.TryRevive(ReviveMethod.UseCoins))
        {
          var session = _gameManager.Session;
          var stageSession = session.CurrentStage;

          _analyticsManager.ReportSpendCoinsToPlayOn(stageSession.Stage, stageSession.CurrentObjective.Objective,
            session.CurrentReviveCost);
          ReviveConfirmed();
        }
        else
        {
          _soundManager.PlayClip("CoinStoreOpen");
          _screenManager.ShowScreenNoAudio<CoinStorePanel>();
        }
      });

      // Same coin revive flow as the lives button, used when the failure was running out of time.
      _coinTimeButton.SafeAddListenerWithTap(() =>
      {
        if (_gameManager.TryRevive(ReviveMethod.UseCoins))
        {
          var session = _gameManager.Session;
          var stageSession = session.CurrentStage;

          _analyticsManager.ReportSpendCoinsToPlayOn(stageSession.Stage, stageSession.CurrentObjective.Objective,
            session.CurrentReviveCost);
          ReviveConfirmed();
        }
        else
        {
          _soundManager.PlayClip("CoinStoreOpen");
          _screenManager.ShowScreenNoAudio<CoinStorePanel>();
        }

      });

      // Ad revive for the lives failure. The button stays disabled until HandleAdResult re-enables
      // it after a skipped or failed ad, or until the next Show.
      _adLivesButton.SafeAddListenerWithTap(() =>
      {
        _adLivesButton.interactable = false;
        _adsManager.ShowAd(_gameManager.StageSession, HandleAdResult);
      });

      _adTimeButton.SafeAddListenerWithTap(() =>
      {
        _adTimeButton.interactable = false;
        _adsManager.ShowAd(_gameManager.StageSession, HandleAdResult);
      });

      // Rewarded-ad coin offer, step one; HandleOfferAdResult continues the chain when the ad
      // finishes.
      _watchAdButton.SafeAddListenerWithTap(() =>
      {
        _watchAdButton.interactable = false;
        _adsManager.ShowAd(_gameManager.StageSession, HandleOfferAdResult);
      });
      
      // On a successful spin purchase the prize wheel opens and returns here when done, and the
      // spin offer is removed from the layout. On failure the coin store opens and the spin button
      // stays disabled until Show re-enables it after coming back from that store in endless mode.
      _spinButton.SafeAddListenerWithTap(() =>
      {
        _spinButton.interactable = false;

        if (_gameManager.TrySpinPriceWheel())
        {
          var prizeWheelPanel = _screenManager.ShowScreen<PrizeWheelPanel>();
          prizeWheelPanel.Init(_ =>
          {
            _screenManager.ShowScreen<GameOverPanel>();
          });

          _spinOfferGO.SetActive(false);
          _offerLayoutGroup.ForceRefresh();
        }
        else
        {
          _soundManager.PlayClip("CoinStoreOpen");
          _screenManager.ShowScreenNoAudio<CoinStorePanel>();
        }
      });

      _claimAdOfferButton.SafeAddListenerWithTap(ClaimAdOffer);

      // Double-up ad for the coin offer; the label passed through is the one
      // HandleDoubleUpAdResult counts up.
      _doubleCoinsButton.SafeAddListenerWithTap(() =>
      {
        _adsManager.ShowAd(_gameManager.StageSession, (relatedSession, result) =>
        {
          HandleDoubleUpAdResult(_adOfferCoinLabel, relatedSession, result);
        });
      });
    }

    /// <summary>
    /// Fetches every service used by the handlers and caches the rect transforms of the menu and
    /// hide-selector buttons, which ShowLiftSelector and HideLiftSelector slide horizontally.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();

      _leaderboardManager = this.GetLeaderboardManager();
      _gameManager = this.GetGameManager();
      _adsManager = this.GetAdsManager();
      _analyticsManager = this.GetAnalyticsManager();
      _screenManager = this.GetScreenManager();
      _soundManager = this.GetSoundManager();
      _appServices = this.GetAppServices();
      _coinManager = this.GetCoinManager();
      _mainMenuRectTransform = _menuButton.GetComponent<RectTransform>();
      _hideLiftSelectorRectTransform = _hideLiftSelectorButton.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Swedish culture uses a comma as decimal separator, which Init relies on to split the elapsed
    /// time into whole and fractional parts.
    /// </summary>
    private readonly System.Globalization.CultureInfo _cultureInfo = new System.Globalization.CultureInfo("sv-SE");

    /// <summary>
    /// Resets every animated element to its hidden starting state, then lays out the panel for the
    /// given failure. Revive buttons are hidden, offers and score labels get scale zero, keep-going
    /// moves to x 900 and the tower to y -2500, so the tweens below can bring them in. Endless or
    /// tower layout is chosen by the failed stage's flag.
    /// </summary>
    public void Init(ObjectiveFailedData failedData)
    {
      var isEndless = failedData.Stage.IsEndlessModeStage;

      _coinTimeButton.transform.gameObject.SetActive(false);
      _coinLivesButton.transform.gameObject.SetActive(false);
      _adTimeButton.transform.gameObject.SetActive(false);
      _adLivesButton.transform.gameObject.SetActive(false);

      _endlessClock.SetActive(isEndless);

      _endlessScoreLabel.text = "";
      _endlessScoreLabel.gameObject.SetActive(isEndless);
      _endlessScoreLabel.transform.localScale = Vector3.zero;

      _offerLayoutGroup.gameObject.SetActive(false);
      _adOfferGO.SetActive(false);
      _spinOfferGO.SetActive(false);
      _adOfferGO.transform.localScale = Vector3.zero;
      _spinOfferGO.transform.localScale = Vector3.zero;

      _keepGoingTransform.anchoredPosition = new Vector2(900, _keepGoingTransform.anchoredPosition.y);
      _towerTransform.anchoredPosition = new Vector2(_towerTransform.anchoredPosition.x, -2500);

      _claimOfferCanvasGroup.alpha = 0f;
      _claimOfferCanvasGroup.interactable = false;
      _claimOfferCanvasGroup.blocksRaycasts = false;

      _endlessScoreBackLabel.text = "";
      _endlessScoreBackLabel.gameObject.SetActive(isEndless);
      _endlessScoreBackLabel.transform.localScale = Vector3.zero;

      _bottomMenu.SetActive(isEndless);

      _liftSelectorTintImage.alpha = isEndless ? 1 : 0;
      _noUndergroundCanvasGroup.alpha = isEndless ? 0 : 1;
      _keepGoingTransform.gameObject.SetActive(!isEndless);
      _towerTransform.gameObject.SetActive(!isEndless);
      _menuButton.gameObject.SetActive(!isEndless);

      _cityBackground.SetActive(!isEndless);
      _titleAnimation.gameObject.SetActive(!isEndless);
      _hideLiftSelectorRectTransform.gameObject.SetActive(!isEndless);

      // Endless: reveal whichever reward offers the game manager allows, queue a gift popup two
      // seconds in (pausing the selector until it closes), show the run time and record, and build
      // the selector with InitLifts(0.5f, ...).
      if (isEndless)
      {
        bool added = false;

        // Each offer grows in from scale zero after 1.75 s; the layout group is only shown and
        // refreshed if at least one offer was added, and the pop sound is delayed by the same 1.75
        // s.
        if (_gameManager.TryShowAdButtonOffer())
        {
          _watchAdButton.interactable = true;
          _adOfferGO.SetActive(true);
          added = true;
          _adOfferGO.transform.DOScale(1f, 1f).SetDelay(1.75f).SetEase(_screenManager.ButtonAnimationCurve);
        }

        if (_gameManager.TryShowPrizeWheelOffer())
        {
          _spinButton.interactable = true;
          _spinOfferGO.SetActive(true);
          added = true;
          _spinOfferGO.transform.DOScale(1f, 1f).SetDelay(1.75f).SetEase(_screenManager.ButtonAnimationCurve);
        }

        if (added)
        {
          _offerLayoutGroup.gameObject.SetActive(true);
          _offerLayoutGroup.ForceRefresh();
          _soundManager.PlayClip("GiftOpen_PopsSingles1", 1.75f);
        }

        // A gift earned in this run takes precedence over unseen gift codes; only one of the two
        // popups is queued.
        if (failedData.HasGift)
        {
          Delay(2f, () =>
          {
            _liftSelector.Pause();
            _screenManager.ShowPopup<SendGiftPopup>().Init(_liftSelector.Resume);
          });
        }
        else if (_screenManager.HasAnyUnseenGiftCodes())
        {
          Delay(2f, () =>
          {
            _liftSelector.Pause();
            _screenManager.ShowGiftInfoPopup(_liftSelector.Resume);
          });
        }

        _endlessClock.transform.localScale = Vector3.zero;

        // "{0:00.00}" pads to two integer digits and rounds to two decimals, and the sv-SE culture
        // writes a comma, e.g. 7.456 gives "07,46". Split on ',' yields "07" and "46", shown as
        // "07" and ".46" in the two labels.
        var times = String.Format(_cultureInfo, "{0:00.00}", failedData.StageSession.ElapsedTime)
          .Split(new char[] {','});
        _endlessTimeLabel.text = times[0];
        _endlessTimeLabelEnd.text = "." + times[1];

        _currentGameOverPanelMode = GameOverPanelScreenMode.EndlessMode;

        // Without a new record the stored best is shown with up to two decimals, e.g. 42.5 renders
        // "42.5" and 42 renders "42".
        var text = failedData.HasNewEndlessRecord
          ? ScriptLocalization.GameOverPanel.EndlessNewRecord
          : String.Format(ScriptLocalization.GameOverPanel.EndlessYourRecord,
            $"{_gameManager.UserStats.HighestEndlessScore:0.##}");
        
        _endlessScoreLabel.text = text;
        _endlessScoreBackLabel.text = text;

        _liftSelector = new LiftSelector(_selectorConfig, _currentSelectedLift);
        _liftSelector.InitLifts(0.5f, false, _currentSelectedLift);

        _endlessScoreLabel.transform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
        _endlessScoreBackLabel.transform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
        _endlessClock.transform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
      }
      else
      {
        _analyticsManager.ReportGameOver(failedData);

        _currentGameOverPanelMode = GameOverPanelScreenMode.TowerWithoutSelector;

        _liftSelector = new LiftSelector(_selectorConfig, _currentSelectedLift, failedData.StageSession.Lift.CurrentLoad);

        _hideLiftSelectorRectTransform.DOAnchorPosX(-345.0f, 0f);

        string reason;

        switch (failedData.Reason)
        {
          case FailReason.TooManyDead:
            reason = ScriptLocalization.GameOverPanel.TooManyDead;
            if (failedData.CanReviveUsingAds)
            {
              _adLivesButton.transform.gameObject.SetActive(true);
            }

            if (failedData.CanReviveUsingCoins)
            {
              // "{0:n0}" adds group separators in the current culture; where that separator is a
              // non-breaking space it becomes a comma, so 12500 shows "12,500".
              _coinLivesLabel.text = string.Format("{0:n0}", failedData.CurrentReviveCost).Replace("\u00A0", ",");
              _coinLivesButton.transform.gameObject.SetActive(true);
            }

            break;
          case FailReason.TimeDepleted:
            reason = ScriptLocalization.GameOverPanel.TimeDepleted;
            if (failedData.CanReviveUsingAds)
            {
              _adTimeButton.transform.gameObject.SetActive(true);
            }

            if (failedData.CanReviveUsingCoins)
            {
              _coinTimeLabel.text = string.Format("{0:n0}", failedData.CurrentReviveCost).Replace("\u00A0", ",");
              _coinTimeButton.transform.gameObject.SetActive(true);
            }

            break;
          default:
            reason = "no reason at all";
            break;
        }

        _gameOverReasonLabel.text = reason;

        _titleAnimation.transform.localScale = Vector3.zero;
        _subtitleCanvasGroup.alpha = 0f;
        _changeLiftButtonTransform.localScale = Vector3.zero;
        _retryButtonTransform.localScale = Vector3.zero;

        // Unlike endless mode, the tower gift-code popup is shown at once with no pause callback,
        // because no selector is running yet.
        if (_screenManager.HasAnyUnseenGiftCodes())
        {
          _screenManager.ShowGiftInfoPopup();
        }

        // Entrance timeline: title animation at 0.5 s, tower and keep-going panel slide in over
        // 0.5 s from 1 s, subtitle fades in at 1.3 s, change-lift button grows at 1.5 s and retry
        // at 1.6 s.
        Delay(0.5f, () => { _titleAnimation.Play(); });
        DOTweenModuleUI.DOFade(_subtitleCanvasGroup, 1f, 0.5f).SetDelay(1.3f);
        _towerTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutCubic).SetDelay(1f);
        _keepGoingTransform.DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutCubic).SetDelay(1f);

        _changeLiftButtonTransform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
        _retryButtonTransform.DOScale(1f, 1f).SetDelay(1.6f).SetEase(_screenManager.ButtonAnimationCurve);
      }
    }

    /// <summary>
    /// Runs each time the panel appears, including returns from screens opened from it. Coming back
    /// to an endless panel from the coin store, gift panel or prize wheel regrows what Hide shrank,
    /// re-enables spinning, reopens the selector and returns early. Other cases refresh the tower
    /// progress display and re-enable the buttons turned off by earlier taps.
    /// </summary>
    public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
    {
      base.Show(previousPanelResult, theme, isBackNav);

      if (_currentGameOverPanelMode == GameOverPanelScreenMode.EndlessMode)
      {
        if (_screenManager.WasShowingScreen<CoinStorePanel>() || _screenManager.WasShowingScreen<GiftPanel>() ||
            _screenManager.WasShowingScreen<PrizeWheelPanel>())
        {
          _endlessScoreLabel.transform.DOScale(1f, 0.3f).SetEase(_screenManager.ButtonAnimationCurve).SetDelay(1f);
          _endlessScoreBackLabel.transform.DOScale(1f, 0.3f).SetEase(_screenManager.ButtonAnimationCurve).SetDelay(1f);

          if (_adOfferGO.activeSelf)
          {
            _adOfferGO.transform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
          }

          if (_spinOfferGO.activeSelf)
          {
            _spinOfferGO.transform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(_screenManager.ButtonAnimationCurve);
          }

          _spinButton.interactable = true;

          ShowLiftSelector();
          return;
        }
      }

      // A back navigation while the selector was open reopens it, since Hide removed the
      // selector's lift.
      if (isBackNav && _currentGameOverPanelMode == GameOverPanelScreenMode.TowerWithLiftSelector)
      {
        ShowLiftSelector();
      }

      // The game-over stinger plays only on a fresh tower game over, not on returns.
      if (!isBackNav && !_gameManager.StageSession.Stage.IsEndlessModeStage)
      {
        _soundManager.PlayStinger("GameOverMenu");
      }

      var retryButtonLabel = _retryButtonTransform.GetComponentInChildren<TextMeshProUGUI>();

      if (retryButtonLabel != null)
      {
        // The retry button shows the localized stage name found under the "Stages/" term prefix
        // and the stage id.
        retryButtonLabel.text = LocalizationManager.GetTranslation("Stages/" + _gameManager.StageSession.Stage.Id);
      }

      var objective = _gameManager.StageSession.CurrentObjective.Objective;
      var stage = _gameManager.StageSession.Stage;

      // Percentage of the current objective (0 to 1) is remapped onto the 0.1 to 0.97 range before
      // it goes to the slider.
      _progressSlider.value =
        Fox.FoxUtilities.RemapValue(stage.GetPercentageOfObjective(objective), 0f, 1f, 0.1f, 0.97f);

      _progressLabel.text = stage.GetProgressLabelText(objective);

      // Only the toggle whose stage matches the player's checkpoint stage shows its checkpoint
      // marker.
      foreach (var toggleSetup in _towerProgressVisualiser.StageToggles)
      {
        toggleSetup.CheckpointGameObject.SetActive(toggleSetup.Stage == _gameManager.UserStats.CheckpointStage);
      }

      _currentSelectedLift = _gameManager.CurrentLift.Profile;

      UpdateLiftButton();

      _restartButton.interactable = true;
      _adTimeButton.interactable = true;
      _adLivesButton.interactable = true;
    }

    /// <summary>
    /// Restart resets to the first stage before switching to the HUD, and the restart counter is
    /// updated last.
    /// </summary>
    private void Restart()
    {
      _gameManager.ResetToFirstStage();

      NavigateTo<HUDPanel>();

      _gameManager.UpdateRestartStats();
    }

    /// <summary>
    /// Second step of the coin offer: spawns the reward coin 5 units in front of the game camera
    /// and 1.6 below centre. It shows the double-up button, shrinks the spin offer out of the way
    /// and pops the coin-count label in. The claim button fades in after 1 s and becomes
    /// interactable only when that fade ends.
    /// </summary>
    private void ShowAdOfferCoin()
    {
      _isShowingAdOfferCoin = true;
      _soundManager.PlayClip("DailyGiftOpen");

      _coinTallyButton.interactable = false;
      _coinTallyAdButton.DOFade(0f, 0.5f);
      _adOfferGiftCoin = Instantiate(_adCoinPrefab, _gameManager.GameCamera.transform);
      _adOfferGiftCoin.transform.DOLocalMoveZ(5f, 0f);
      _adOfferGiftCoin.transform.DOLocalMoveY(-1.6f, 0f);

      _adOfferParticleSystem.Play();

      _doubleCoinsButton.transform.parent.gameObject.SetActive(true);

      if (_spinOfferGO.activeSelf)
      {
        _spinOfferGO.transform.DOScale(Vector3.zero, 0.3f);
      }

      _adOfferCoinLabel.gameObject.SetActive(true);

      _adOfferCoinLabel.text = string.Format("{0} {1}", ContentManager.GameConstants.AdOfferCoinsGiven, ScriptLocalization.CoinStore.Coins);

      // The label's first child holds the coin icon text, faded in separately after half a second.
      var coinIcon = _adOfferCoinLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
      coinIcon.alpha = 0f;
      coinIcon.DOFade(1f, 1f).SetDelay(0.5f);

      _adOfferCoinLabel.transform.localScale = Vector3.zero;
      // Squash-and-stretch: scales to 2 x 1.8 in 0.25 s then settles to 1; the rotation below
      // swings from -30 to 15 degrees and back to 0 over the same half second.
      _adOfferCoinLabel.transform.DOScale(new Vector3(2f, 1.8f, 1f), 0.25f).OnComplete(() => _adOfferCoinLabel.transform.DOScale(Vector3.one, 0.25f));

      _adOfferCoinLabel.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -30f));

      _adOfferCoinLabel.transform
        .DOLocalRotate(new Vector3(0f, 0f, 15f), 0.25f)
        .OnComplete(() =>
        {
          _adOfferCoinLabel.transform
            .DOLocalRotate(Vector3.zero, 0.25f)
            .SetEase(Ease.InOutBounce);
        });

      _adOfferLabelCanvasGroup.alpha = 1f;
      _claimGiftCanvasGroup.gameObject.SetActive(true);
      _claimGiftCanvasGroup.DOFade(1f, 0.5f)
        .SetDelay(1f)
        .OnComplete(() => _claimGiftCanvasGroup.interactable = true);
    }

    /// <summary>
    /// Escape acts only when the screen accepts input, no popup is open and no coin reward is in
    /// progress. With the selector open it closes it and keeps the previous lift. Otherwise it
    /// invokes the menu button's click listeners directly, which runs the quit confirmation even in
    /// endless mode where that button is hidden.
    /// </summary>
    [UsedImplicitly]
    private void Update()
    {
      if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable &&
          !_screenManager.IsShowingAnyPopup() && !_isShowingAdOfferCoin)
      {
        if (_currentGameOverPanelMode == GameOverPanelScreenMode.TowerWithLiftSelector)
        {
          HideLiftSelector(true);
          return;
        }
        
        _menuButton.onClick.Invoke();
      }
    }

    private void ReviveConfirmed()
    {
      NavigateTo<HUDPanel>();
    }

    /// <summary>
    /// Turns off input on the whole screen before the slide animation. For tower panels it moves
    /// the menu button to x -116, brings the hide-selector button in to x 10, and sends the tower
    /// down and the keep-going panel right. The lift carousel is reinitialised in both modes.
    /// </summary>
    private void ShowLiftSelector()
    {
      _screenManager.CanvasGroup.interactable = false;
      const float seconds = 0.5f;
      const Ease ease = Ease.InSine;

      if (_currentGameOverPanelMode != GameOverPanelScreenMode.EndlessMode)
      {
        _mainMenuRectTransform.DOAnchorPosX(-116f, seconds).SetEase(ease);
        _currentGameOverPanelMode = GameOverPanelScreenMode.TowerWithLiftSelector;
        _noUndergroundCanvasGroup.DOFade(1f, 0.5f);
        _hideLiftSelectorRectTransform.DOAnchorPosX(10f, seconds).SetEase(ease);
        _towerTransform.DOAnchorPosY(-2500f, seconds).SetEase(ease);
        _keepGoingTransform.DOAnchorPosX(900f, seconds).SetEase(ease);
        _liftSelectorTintImage.DOFade(1f, seconds);
      }

      _liftSelector.InitLifts(0f, false, _currentSelectedLift);
    }

    /// <summary>
    /// Reverses ShowLiftSelector over 0.5 s and turns screen input back on when the keep-going
    /// slide completes. With keepCurrentLift false the lift returned by RemoveLift becomes the
    /// selection. With true it is discarded and the earlier selection is applied to the game
    /// manager again.
    /// </summary>
    private void HideLiftSelector(bool keepCurrentLift)
    {
      const float seconds = 0.5f;
      const Ease ease = Ease.OutSine;

      _screenManager.CanvasGroup.interactable = false;
      _currentGameOverPanelMode = GameOverPanelScreenMode.TowerWithoutSelector;
      _liftSelectorTintImage.DOFade(0f, seconds);
      _towerTransform.DOAnchorPosY(0f, seconds).SetEase(ease);
      _keepGoingTransform.DOAnchorPosX(0f, seconds).SetEase(ease).OnComplete(() => _screenManager.CanvasGroup.interactable = true);
      _mainMenuRectTransform.DOAnchorPosX(116f, seconds).SetEase(ease);
      _hideLiftSelectorRectTransform.DOAnchorPosX(-345.0f, seconds).SetEase(ease);

      StopAllCoroutines();

      _liftSelector.HideSelectorUI();

      if (!keepCurrentLift)
      {
        _currentSelectedLift = _liftSelector.RemoveLift();
      }
      else
      {
        _liftSelector.RemoveLift();
        _gameManager.SetCurrentLift(_currentSelectedLift, true);
      }

      _noUndergroundCanvasGroup.DOFade(0f, 0.5f);

      UpdateLiftButton();
    }

    /// <summary>
    /// Final step of the coin offer. It sends a particle trail from the coin to the tally button,
    /// grants the coins at 0.65 s when the trail arrives using the double-up flag, and restores the
    /// tally button at 1.5 s. It fades the claim controls out, brings the spin offer back and
    /// reopens the selector after 1 s.
    /// </summary>
    private void ClaimAdOffer()
    {
      _soundManager.PlayClip("DailyGiftClaim");
      _adOfferParticleSystem.Play(true);

      _claimGiftCanvasGroup.interactable = false;
      _claimOfferCanvasGroup.blocksRaycasts = false;

      var gift = ContentManager.Gifts.GetItemById("DailyGift");

      // Temporary parent for the trail, destroyed after 1.75 s; scaling it from 5 to 1 over 0.65 s
      // matches the 0.65 s trail duration.
      var particleParent = new GameObject("ParticleParent");
      Destroy(particleParent.gameObject, 1.75f);

      var pParent = particleParent.transform;

      // This local named transform hides the component's own transform within the method; it is
      // the coin's first child, which is scaled to zero after the trail starts.
      var transform = _adOfferGiftCoin.transform.GetChild(0);
      PickupParticles.SpawnParticleTrail(gift.Trail, transform.position, _coinTallyButton.transform.GetChild(0), 0.65f, pParent);

      var thumb = transform.GetChild(1);

      if (thumb != null)
      {
        // The second child is moved up to the coin root so it stays visible after the first child
        // is scaled to zero.
        thumb.SetParent(_adOfferGiftCoin.transform);
        thumb.SetAsLastSibling();
        thumb.gameObject.SetActive(true);
      }

      transform.localScale = Vector3.zero;

      pParent.localScale = Vector3.one * 5f;
      pParent.DOScale(Vector3.one, 0.65f);
      
      Delay(0.65f, () =>
      {
        _coinManager.ClaimAdOffer(_isDoubled);
        _isDoubled = false;
      });

      _coinTallyAdButton.DOFade(1f, 0.25f).SetDelay(1.25f).OnComplete(() =>
      {
        _isShowingAdOfferCoin = false;
        _coinTallyButton.interactable = true;
      });

      _claimGiftCanvasGroup.DOFade(0f, 0.25f).OnComplete(() =>
      {
        _claimGiftButtonRect.DOAnchorPosY(-665f, 0f);
        _claimGiftCanvasGroup.gameObject.SetActive(false);
      });

      if (_spinOfferGO.activeSelf)
      {
        _spinOfferGO.transform.DOScale(1f, 1f).SetDelay(0.75f).SetEase(_screenManager.ButtonAnimationCurve);
      }

      _adOfferLabelCanvasGroup.DOFade(0f, 0.25f).OnComplete(() => _adOfferCoinLabel.gameObject.SetActive(false));

      Destroy(_adOfferGiftCoin, 1f);
      
      Delay(1f, ShowLiftSelector);
    }

    /// <summary>
    /// Handles the ad revive. A finished ad revives only if TryRevive accepts it, and analytics is
    /// told only then. A skipped or failed ad shows an error popup whose close re-enables both ad
    /// revive buttons.
    /// </summary>
    private void HandleAdResult(IStageSession relatedSession, ShowResult result)
    {
      switch (result)
      {
        case ShowResult.Finished:

          if (_gameManager.TryRevive(ReviveMethod.WatchedAd))
          {
            ReviveConfirmed();
            _analyticsManager.ReportWatchAdToPlayOn(relatedSession.Stage, relatedSession.CurrentObjective.Objective);
          }

          break;

        case ShowResult.Skipped:
        case ShowResult.Failed:
          _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext,
            null, ScriptLocalization.Popups.IAPSuccessButton, null, () =>
            {
              _adTimeButton.interactable = true;
              _adLivesButton.interactable = true;
            });
          break;
      }
    }

    /// <summary>
    /// A finished offer ad starts the coin reveal. It closes the selector without using the lift it
    /// returns, fades in the claim group and then makes it clickable, and removes the ad offer from
    /// the layout. Skip or failure re-enables the watch button once the error popup closes.
    /// </summary>
    private void HandleOfferAdResult(IStageSession session, ShowResult result)
    {
      switch (result)
      {
        case ShowResult.Finished:
          _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(true);
          ShowAdOfferCoin();
          _liftSelector.HideSelectorUI();
          _liftSelector.RemoveLift();
          _claimOfferCanvasGroup.DOFade(1f, 0.3f).OnComplete(() =>
          {
            _claimOfferCanvasGroup.blocksRaycasts = true;
            _claimOfferCanvasGroup.interactable = true;
          });
          _adOfferGO.SetActive(false);
          _offerLayoutGroup.ForceRefresh();
          break;

        case ShowResult.Skipped:
        case ShowResult.Failed:
          _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext,
            null, ScriptLocalization.Popups.IAPSuccessButton, null, () =>
            {
              _watchAdButton.interactable = true;
            });
          break;
      }
    }

    /// <summary>
    /// A finished double-up ad hides the double button, moves the claim button up to y -270 and
    /// sets the flag ClaimAdOffer reads. It counts the label from the offer amount to twice that,
    /// e.g. 50 to 100. The counter sound starts at 0.4 s and is swapped for its end clip 0.85 s
    /// later.
    /// </summary>
    private void HandleDoubleUpAdResult(TextMeshProUGUI label, IStageSession relatedSession, ShowResult result)
    {
      switch (result)
      {
        case ShowResult.Finished:
          _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);
          _claimGiftButtonRect.DOAnchorPosY(-270f, 0f);
          _isDoubled = true;

          label.CountLabelToValue(ContentManager.GameConstants.AdOfferCoinsGiven, ContentManager.GameConstants.AdOfferCoinsGiven * 2, 1f, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins);

          Delay(0.4f, () =>
          {
            var _sfx = _soundManager.PlayClip("CounterUp");

            Delay(0.85f, () =>
            {
              if (_sfx != null)
              {
                _sfx.Stop();
              }
              
              _soundManager.PlayClip("CounterUpEnd");
            });

            _analyticsManager.ReportAdWatchToDoubleGift(ContentManager.GameConstants.AdOfferCoinsGiven);
          });
          break;

        case ShowResult.Skipped:
        case ShowResult.Failed:
          // Unlike the other ad handlers, nothing is re-enabled here; the double button was never
          // disabled.
          _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton);
          break;
      }
    }

    /// <summary>
    /// The ad result is ignored, so a skipped or failed forced ad still restarts.
    /// </summary>
    private void HandleForcedAdResult(IStageSession session, ShowResult result)
    {
      Restart();
    }

    /// <summary>
    /// Activates only the thumbnails whose lift id equals the selected lift's id; with no match
    /// every thumbnail stays hidden.
    /// </summary>
    private void UpdateLiftButton()
    {
      foreach (var thumb in _liftThumbs)
      {
        thumb.ThumbGameObject.SetActive(false);

        if (thumb.LiftId == _currentSelectedLift.Id)
        {
          thumb.ThumbGameObject.SetActive(true);
        }
      }
    }

    /// <summary>
    /// Shrinks the endless labels and offers over 0.3 s so Show can regrow them on return. In
    /// endless or selector mode the selector is closed and the lift it returns becomes the
    /// selection, so it is kept when the panel comes back.
    /// </summary>
    public override void Hide(bool wasBack)
    {
      base.Hide(wasBack);

      if (_currentGameOverPanelMode == GameOverPanelScreenMode.EndlessMode)
      {
        _endlessScoreLabel.transform.DOScale(0f, 0.3f);
        _endlessScoreBackLabel.transform.DOScale(0f, 0.3f);

        if (_adOfferGO.activeSelf)
        {
          _adOfferGO.transform.DOScale(0f, 0.3f);
        }

        if (_spinOfferGO.activeSelf)
        {
          _spinOfferGO.transform.DOScale(0f, 0.3f);
        }
      }

      if (_currentGameOverPanelMode != GameOverPanelScreenMode.EndlessMode && _currentGameOverPanelMode != GameOverPanelScreenMode.TowerWithLiftSelector)
        return;

      _liftSelector.HideSelectorUI();
      _currentSelectedLift = _liftSelector.RemoveLift();
    }

    /// <summary>
    /// Listens to the no-ads button: the selector pauses while that button's dialog is open and
    /// resumes when it closes.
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
  }
}
