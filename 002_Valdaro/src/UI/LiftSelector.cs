/*
 * Drives a lift picker menu: one pooled visual per available lift is laid out in a row under the
 * LiftScroller, and the selected lift's name, description, capacity and speed slots, upgrade costs
 * and play or buy button are shown. The constructor wires the upgrade and buy buttons and snaps
 * every panel offscreen. InitLifts builds the row and animates it and the panels in, after which
 * the scroller reports swipes to LiftChanged and confirmations to LiftConfirmed. An owned lift
 * becomes the game's current lift as soon as it is swiped to, but the profile is saved only on
 * confirmation. RemoveLift animates the row away and returns visuals and attribute slots to the
 * pool, so the next InitLifts prewarms fresh slots. SelectableMenuLift bundles one user lift with
 * its holder object and visual for the scroller.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Valdaro.Core;
using Fox;
using Valdaro.Visuals;
using Valdaro.Services;
using I2.Loc;
using UnityEngine.UI;
using Valdaro.User;
using System.Linq;
using Fox.Extensions;

namespace Valdaro.UI
{
    public class LiftSelector
    {
        private readonly ValdaroScreenManager _screenManager;
        private readonly IGameManager _gameManager;
        private ISoundManager _soundManager;

        private readonly TextMeshProUGUI _liftNameLabel;
        private readonly TextMeshProUGUI _liftNameBackLabel;
        private readonly TextMeshProUGUI _liftNameShadowLabel;
        private readonly TextMeshProUGUI _liftDescLabel;

        /// <summary>
        /// Read once from the game manager in the constructor; PrewarmSlotPool and InitLifts both
        /// walk it, so its order sets each lift's position in the row.
        /// </summary>
        private readonly List<UserLift> _userLifts;
        private GameObject                _liftParent;
        /// <summary>
        /// Rebuilt on every InitLifts, in the same order as _userLifts.
        /// </summary>
        private List<SelectableMenuLift> _menuLifts;
        /// <summary>
        /// Set by InitLifts and by LiftChanged; the cost properties and every UI refresh read it,
        /// so they need InitLifts to have run first.
        /// </summary>
        private SelectableMenuLift _currentSelected;

        private Button _upgradeSpeedButton;
        private Button _upgradeCapacityButton;

        private TextMeshProUGUI _upgradeSpeedCostLabel;
        private TextMeshProUGUI _upgradeCapacityCostLabel;

        /// <summary>
        /// Sized by PrewarmSlotPool to the largest MaxCapacity and MaxSpeed over all lifts so any
        /// lift can index them directly; emptied by RemoveLift.
        /// </summary>
        private List<UIAttributeSlot> _speedAttributes;
        private List<UIAttributeSlot> _capacityAttributes;

        private LiftScroller _liftScroller;

        /// <summary>
        /// Horizontal distance between neighbouring lift holders, applied as index times spacing in
        /// InitLifts.
        /// </summary>
        private float _spacing;
        /// <summary>
        /// Vertical screen coordinate used with a horizontal 0.5 when placing the placement dummy
        /// that the lift row lines up with.
        /// </summary>
        private float _yPosition;

        private GameObject _buyLiftGO;
        private Button     _buyLiftButton;
        private TextMeshProUGUI _liftPriceLabel;
        private GameObject _noInternetGO;
        private GameObject _playButton;

        /// <summary>
        /// Becomes true only when the play button finishes sliding in at the end of InitLifts;
        /// RemoveLift clears it again.
        /// </summary>
        private bool _initComplete;

        private IStoreService _storeService;
        private IObjectPoolHandler _poolHandler;

        /// <summary>
        /// Set when swiping lands on an owned lift, which changes the current lift; LiftConfirmed
        /// saves the profile only while this is set.
        /// </summary>
        private bool _hasPendingChanges;

        /// <summary>
        /// Looks up the cost in the content constants for the selected lift, passing 1 as the
        /// second argument; only read when an upgrade is possible.
        /// </summary>
        private int SpeedUpgradeCost
        { get
            {
                return ContentManager.Lifts.Constants.GetSpeedUpgradeCost(_currentSelected.Lift, 1);
            }
        }

        private int CapacityUpgradeCost
        {
            get
            {
                return ContentManager.Lifts.Constants.GetCapacityUpgradeCost(_currentSelected.Lift, 1);
            }
        }

        /// <summary>
        /// Raised at the start of every UpdateCurrentLiftUI, so it fires on swipes, successful
        /// upgrades and successful purchases alike.
        /// </summary>
        public event Action SelectionChanged;

        private LiftSelectorConfiguration _configuration;
        /// <summary>
        /// Lift given at construction; InitLifts prefers its own argument, then this, then the game
        /// manager's current lift.
        /// </summary>
        private ILiftProfile _currentSelectedProfile;
        /// <summary>
        /// With the default of 0, an owned lift always gets the play button; a higher value hides
        /// both play and buy for lifts whose total capacity falls short.
        /// </summary>
        private int _minCapacity;
        /// <summary>
        /// Union of both slot lists, used to reset every slot at once; null means slots must be
        /// prewarmed before the next InitLifts.
        /// </summary>
        private UIAttributeSlot[] _allAttributes;
        /// <summary>
        /// Guards RemoveLift so the slots of one prewarm are handed back to the pool a single time.
        /// </summary>
        private bool _hasPooledAttributeSlots;
        private CanvasGroup _liftInfoLabelsCanvasGroup;


        /// <summary>
        /// Only stores references and sets up the starting visual state; the lift row and selection
        /// do not exist until InitLifts is called.
        /// </summary>
        public LiftSelector(LiftSelectorConfiguration configuration,ILiftProfile currentProfile, int minCapacity = 0)
        {
            _storeService = this.GetStoreService();
            _poolHandler = this.GetPoolHandler();
            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();

            _liftNameLabel        = configuration.NameLabel;
            _liftNameBackLabel        = configuration.NameBackLabel;
            _liftNameShadowLabel        = configuration.NameShadowLabel;
            _liftDescLabel        = configuration.DescLabel;
            _liftInfoLabelsCanvasGroup = configuration.LiftInfoLabelsCanvasGroup;

            _userLifts = _gameManager.AvailableLifts;

            _speedAttributes    = new List<UIAttributeSlot>();
            _capacityAttributes = new List<UIAttributeSlot>();

            _spacing              = configuration.Spacing;

            _upgradeCapacityButton = configuration.UpgradeCapacityButton;
            _upgradeSpeedButton = configuration.UpgradeSpeedButton;

            _yPosition = configuration.YPosition;

            _buyLiftGO = configuration.BuyButton;
            _playButton = configuration.PlayButton;
            // Each cost label is the first TextMeshProUGUI found under its upgrade button.
            _upgradeCapacityCostLabel = _upgradeCapacityButton.GetComponentInChildren<TextMeshProUGUI>();
            _upgradeSpeedCostLabel = _upgradeSpeedButton.GetComponentInChildren<TextMeshProUGUI>();

            // Searches inactive children too, since the buy object can be hidden when this runs.
            _buyLiftButton = configuration.BuyButton.GetComponentInChildren<Button>(true);
            _liftPriceLabel = configuration.LiftPriceLabel;
            _noInternetGO = configuration.NoInternetGO;

            _configuration = configuration;
            _currentSelectedProfile = currentProfile;
            _minCapacity = minCapacity;
            _hasPooledAttributeSlots = false;

            // A successful upgrade fills the next capacity slot and refreshes the UI; any failed
            // attempt opens the coin store instead.
            configuration.UpgradeCapacityButton.SafeAddListener(() =>
            {
                if (_gameManager.TryUpgradeLiftCapacity())
                {
                    UpdateLiftStats();
                    _soundManager.PlayClip("UpgradeCapacity");
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            // Same flow as capacity, but UpdateLiftStats(true) animates the speed slots.
            configuration.UpgradeSpeedButton.SafeAddListener(() =>
            {
                if (_gameManager.TryUpgradeLiftSpeed())
                {
                    UpdateLiftStats(true);
                    _soundManager.PlayClip("UpgradeSpeed");
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            // The purchase finishes asynchronously: the game manager calls LiftPurchaseAttemptDone
            // with the profile and the result.
            _buyLiftButton.SafeAddListenerWithTap(() =>
            {
                // While the no-internet marker is shown, which UpdateCurrentLiftUI does when there
                // is no connection or no store price, taps are ignored.
                if (_noInternetGO.activeSelf)
                {
                    return;
                }

                _screenManager.ShowValdaroLoader(true,HideAnimationDuration);
                _gameManager.BuyLiftForMoney(_currentSelected.Profile, LiftPurchaseAttemptDone);
            });

            // Its GameObject is reused as the parent of the lift row in InitLifts.
            _liftScroller = NorreVio.GetObject<LiftScroller>();

            // InitLifts later slides the panels back using InitialCapacityGroupPosX and
            // InitialSpeedGroupPosX, which the configuration must hold by then.
            _configuration.Init();

            // Zero-duration tweens snap the panels offscreen at once: capacity 800 to the right,
            // speed 800 to the left, play and buy 1000 down; InitLifts and HideSelectorUI use the
            // same offsets.
            _configuration.CapacityGroupRect.DOAnchorPosX(800f, 0f);
            _configuration.SpeedGroupRect.DOAnchorPosX(-800f, 0f);
            _configuration.PlayButtonRect.DOAnchorPosY(-1000f, 0f);
            _configuration.BuyButtonRect.DOAnchorPosY(-1000f, 0f);

            _liftInfoLabelsCanvasGroup.alpha = 0f;

            if (_configuration.TopBGRect != null)
            {
                _configuration.TopBGRect.DOAnchorPosY(1200f, 0f);
            }

            if (_configuration.CoinTallyCanvasGroup != null)
            {
                _configuration.CoinTallyCanvasGroup.alpha = 0f;
            }

            if (_configuration.BottomButtonsRect != null)
            {
                // Bottom buttons start at zero scale and are scaled back to 1 one by one at the
                // end of InitLifts.
                for (int i = 0; i < _configuration.BottomButtonsRect.childCount; i++)
                {
                    _configuration.BottomButtonsRect.GetChild(i).localScale = Vector3.zero;
                }
            }

            if (_configuration.LogoAnimation != null)
            {
                _configuration.LogoAnimation.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Takes enough slots from the pool for the largest lift, e.g. lifts with MaxCapacity 4 and
        /// 6 give six capacity slots, so UpdateCurrentLiftUI can index slots by level for every
        /// lift.
        /// </summary>
        private void PrewarmSlotPool()
        {
            var maxCapacity = _userLifts.Max(l=>l.Profile.MaxCapacity);
            var maxSpeed = _userLifts.Max(l => l.Profile.MaxSpeed);

            for (int i = 0; i < maxCapacity; i++)
            {
                var instance = _poolHandler.GetInstance<UIAttributeSlot>(_configuration.CapacitySlot);

                instance.transform.SetParent(_configuration.CapacitySlotParent, false);
                instance.name = "CapacitySlot";

                // A slot joins the list only if the list has no entry at this index yet.
                if (_capacityAttributes.Count <= i)
                {
                    _capacityAttributes.Add(instance);
                }
            }

            for (int i = 0; i < maxSpeed; i++)
            {
                var instance = _poolHandler.GetInstance<UIAttributeSlot>(_configuration.SpeedSlot);

                instance.transform.SetParent(_configuration.SpeedSlotParent, false);
                instance.name = "SpeedSlot";

                if (_speedAttributes.Count <= i)
                {
                    _speedAttributes.Add(instance);
                }
            }

            // Union also drops duplicates, so each slot appears once in the combined array.
            _allAttributes = _capacityAttributes.Union(_speedAttributes).ToArray();
        }

        /// <summary>
        /// Runs as the BuyLiftForMoney callback; on failure it only re-enables the buy button.
        /// </summary>
        private void LiftPurchaseAttemptDone(ILiftProfile lift, bool succeeded)
        {
            _buyLiftButton.interactable = true;

            if (succeeded)
            {
                if (_configuration.NewLiftRevealFX != null)
                {
                    // The reveal effect is parented to the bought lift's visual and placed one
                    // unit up and one forward in its local space; the added
                    // ParticleSystemDestroyer component goes with it.
                    var newFX = UnityEngine.Object.Instantiate(_configuration.NewLiftRevealFX, _currentSelected.Visual.GameObject.transform, false);
                    newFX.AddComponent<ParticleSystemDestroyer>();

                    newFX.transform.localPosition = new Vector3(0, 1, 1);
                }

                // Punch tween with vibrato 1 and elasticity 0 gives one grow-and-return pulse over
                // 0.75 seconds.
                _currentSelected.Visual.GameObject.transform.DOPunchScale(Vector3.one, 0.75f, 1, 0f);

                _soundManager.PlayClip("GiftCollect");
                // The lift is now owned, so the refresh swaps the buy button for the play button.
                UpdateCurrentLiftUI();

                //lift bought, set it as active
                _gameManager.SetCurrentLift(_currentSelected.Profile, true);
            }
        }

        /// <summary>
        /// Scroller callback for each newly centred lift; unowned lifts are shown but leave the
        /// game's current lift unchanged.
        /// </summary>
        private void LiftChanged(SelectableMenuLift lift)
        {
            _currentSelected = lift;

            if(_currentSelected.Lift.IsOwned)
            {
                _gameManager.SetCurrentLift(lift.Profile,false);
                _hasPendingChanges = true;
            }

            UpdateCurrentLiftUI();
        }

        /// <summary>
        /// Scroller callback on confirmation; several swipes between confirmations cause a single
        /// save.
        /// </summary>
        private void LiftConfirmed(SelectableMenuLift confirmedLift)
        {
            if(_hasPendingChanges)
            {
                _gameManager.SaveProfile();
            }

            _hasPendingChanges = false;
        }

        /// <summary>
        /// Animates only the first unfilled slot of the chosen list, matching a single upgrade
        /// step, then rebuilds all slots through UpdateCurrentLiftUI.
        /// </summary>
        private void UpdateLiftStats(bool isSpeed = false)
        {
            var attributes = isSpeed ? _speedAttributes : _capacityAttributes;

            foreach (var item in attributes)
            {
                if (!item.Filled)
                {
                    item.FillImage.DOColor(Color.green, 0f);
                    item.transform.DOPunchScale(new Vector3(0.2f,0.2f,1f), 0.3f, 1, 0f);
                    item.FillImage.DOFade(1f, 0.5f);

                    item.Filled = true;

                    break;
                }
            }

            UpdateCurrentLiftUI();
        }

        /// <summary>
        /// Both buttons are disabled and show "-" for unowned lifts or lifts that cannot be
        /// upgraded further; otherwise they show the cost.
        /// </summary>
        private void RefreshUpgradButtons()
        {
            var canUpgradeSpeed = _currentSelected.Lift.IsOwned && _currentSelected.Lift.CanUpgradeSpeed;
            var canUpgradeCapacity = _currentSelected.Lift.IsOwned && _currentSelected.Lift.CanUpgradeCapacity;

            _upgradeCapacityButton.interactable = canUpgradeCapacity;
            _upgradeSpeedButton.interactable = canUpgradeSpeed;

            _upgradeCapacityCostLabel.text = canUpgradeCapacity ? CapacityUpgradeCost.ToString() : "-";
            _upgradeSpeedCostLabel.text = canUpgradeSpeed ? SpeedUpgradeCost.ToString() : "-";
        }

        /// <summary>
        /// Slots are prewarmed whenever none are held. Every call rebuilds the holders from
        /// _userLifts, picks the selection, then raises the row and slides in the panels.
        /// </summary>
        public void InitLifts(float showDelay = 0.35f, bool noSFX = false, ILiftProfile liftProfile = null)
        {
            // The first call and every call after RemoveLift pooled the slots find this null and
            // prewarm; clearing the flag lets the next RemoveLift return the new slots.
            if (_allAttributes == null)
            {
                PrewarmSlotPool();
                _hasPooledAttributeSlots = false;
            }

            // Placing the dummy in screen space moves it on all axes, so its local z is saved here
            // and put back afterwards.
            float initialPlatformZ = _screenManager.PlacementDummy.transform.localPosition.z;
           
            _screenManager.PlacementDummy.PlaceInScreenSpace(new Vector2(0.5f, _yPosition), _screenManager.Canvas.worldCamera);;
           
            _screenManager.PlacementDummy.localPosition = new Vector3(_screenManager.PlacementDummy.localPosition.x, _screenManager.PlacementDummy.localPosition.y, initialPlatformZ);

            // Old SelectableMenuLift objects are dropped here; their holders and visuals are
            // cleaned up by RemoveLift, not by this call.
            _menuLifts?.Clear();
            _menuLifts = new List<SelectableMenuLift>();

            int liftIndex = 0;

            _liftParent = _liftScroller.gameObject;
            _liftParent.name = "Lifts";
            // The row takes the dummy's world y while keeping its own x and z; this y is also the
            // target of the rise-in tween below.
            var liftsPosition = new Vector3(_liftParent.transform.position.x, _screenManager.PlacementDummy.position.y, _liftParent.transform.position.z);
            _liftParent.transform.position = liftsPosition;
           
            foreach (var l in _userLifts)
            {
                var profile = l.Profile;

                var lift = new GameObject("liftHolder" + liftIndex);

                // Each visual comes from the pool with the new holder's transform passed as the
                // parent, and is switched into its menu setup.
                var visual = _poolHandler.GetInstance<LiftVisual>(profile.Visual, lift.transform);
                visual.SetupForMenu();

                // Visuals without HasBeenResumed are moved up in world space by their
                // PivotCenterDiff.
                if (!visual.HasBeenResumed)
                {
                    var visualGO = visual.gameObject;
                    visualGO.transform.localPosition = new Vector3(visualGO.transform.localPosition.x, visualGO.transform.localPosition.y, visualGO.transform.localPosition.z);
                    visualGO.transform.Translate(0, visual.PivotCenterDiff, 0, Space.World);
                }

                // Holders are shown at 0.45 scale; SelectableMenuLift records this as its
                // DefaultScale.
                lift.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);

                // A new GameObject starts at the origin, so the holder ends at x = index times
                // spacing, e.g. index 2 with spacing 3 gives x 6; the z term stays 0.
                lift.transform.localPosition = new Vector3(lift.transform.localPosition.x + (liftIndex * _spacing), lift.transform.localPosition.y, lift.transform.localPosition.z + lift.transform.localPosition.z);

                // worldPositionStays false keeps the local offset and scale just set, now relative
                // to the row.
                lift.transform.SetParent(_liftParent.transform, false);

                var selectableLift = new SelectableMenuLift(l,lift, visual);
                _menuLifts.Add(selectableLift);

                liftIndex++;
            }

            // Explicit argument first, then the profile from the constructor, then the game
            // manager's current lift.
            var selectedProfile = liftProfile ?? _currentSelectedProfile ?? _gameManager.CurrentLiftProfile;

            if (selectedProfile == null)
            {
                selectedProfile = _gameManager.DefaultLift;
                this.GetAnalyticsManager().ReportError("Had to revert to the default lift when setting up current lift, this should not happen");
            }

            // Matches by profile reference; a missing match falls back to the first lift, so at
            // least one lift must exist or First throws.
            _currentSelected = _menuLifts.FirstOrDefault(l => l.Profile == selectedProfile);

            if (_currentSelected == null)
            {
                _currentSelected = _menuLifts.First();
                this.GetAnalyticsManager().ReportError($"The current selected lift ({selectedProfile}) could not be found among the menu lifts. This should not happen.");
            }

            // Drops the row to y -5 so it can rise back to the dummy's height.
            _liftParent.transform.position = new Vector3(liftsPosition.x, -5f, liftsPosition.z);

            // Hands the holders, the starting lift and both callbacks to the scroller.
            _liftScroller.Setup(_menuLifts,_currentSelected,LiftChanged,LiftConfirmed);

            if(!noSFX)
                _soundManager.PlayClip("LiftTransitionLiftsIn");

            // After showDelay the row rises over 0.6 seconds; all panel and button animations
            // start only when it lands.
            _liftParent.transform.DOMoveY(liftsPosition.y, 0.6f).SetDelay(showDelay).SetEase(Ease.OutBack).OnComplete(() =>
            {
                _liftScroller.Resume();
           
                // Slides the attribute groups back from their offscreen offsets to the positions
                // held by the configuration.
                _configuration.CapacityGroupRect.DOAnchorPosX(_configuration.InitialCapacityGroupPosX.Value, 0.35f).SetEase(Ease.OutBack);
                _configuration.SpeedGroupRect.DOAnchorPosX(_configuration.InitialSpeedGroupPosX.Value, 0.35f).SetEase(Ease.OutBack);

                // Finishing this 0.65 second slide marks setup complete and makes the screen's
                // canvas interactable again.
                _configuration.PlayButtonRect.DOAnchorPosY(-175, 0.65f).SetEase(Ease.InOutBack).OnComplete(() =>
                {
                    _initComplete = true;
                    _screenManager.CanvasGroup.interactable = true;
                }); ;

                if (!noSFX)
                {
                    _soundManager.PlayClip("LiftTransitionLiftAttributesIn");
                    _soundManager.PlayClip("LiftTransitionPlayIn");
                }

                _configuration.BuyButtonRect.DOAnchorPosY(-175f, 0.65f).SetEase(Ease.InOutBack);

                _liftInfoLabelsCanvasGroup.DOFade(1f, 0.3f);

                if(_configuration.TopBGRect != null)
                {
                    _configuration.TopBGRect.DOAnchorPosY(212f, 0.65f).SetEase(Ease.OutBack);
                }

                if (_configuration.CoinTallyCanvasGroup != null)
                {
                    _configuration.CoinTallyCanvasGroup.interactable = true;
                    _configuration.CoinTallyCanvasGroup.DOFade(1f, 0.65f);
                }

                if (_configuration.LogoAnimation != null)
                {
                    _configuration.LogoAnimation.Play();
                }

                // Menu music and the icon sound play only when the configuration has a bottom
                // button row.
                if(_configuration.BottomButtonsRect != null)
                {
                    _soundManager.PlayMusic("MainMenuTheme", 0.728f);
                    _soundManager.PlayClip("MainMenuIconsAppear");

                    for (int i = 0; i < _configuration.BottomButtonsRect.childCount; i++)
                    {
                        _configuration.BottomButtonsRect.GetChild(i).DOKill(false);
                        // Each child waits 0.1 seconds more than the previous one, e.g. the third
                        // child starts after 0.2 seconds, using the screen manager's button curve.
                        _configuration.BottomButtonsRect.GetChild(i).DOScale(1f, 1f).SetDelay(0.1f * i).SetEase(_screenManager.ButtonAnimationCurve);
                    }
                }
            });
        }
        
        /// <summary>
        /// Central refresh for the selected lift: event, feedback, texts, play or buy state and the
        /// attribute slots.
        /// </summary>
        private void UpdateCurrentLiftUI()
        {
            this.SelectionChanged?.SafeInvoke();

            _gameManager.TriggerHapticFeedback();
            _soundManager.PlayClip("LiftSelectorSwipe");

            var selectedProfile = _currentSelected.Profile;
            var liftProfile = _currentSelected.Lift;

            RefreshUpgradButtons();

            // Localization keys are built from the profile Id, e.g. Id 3 gives "Lifts/Lift3Name"
            // and "Lifts/Lift3Description"; the same name goes into the front, back and shadow
            // labels.
            var bigName = LocalizationManager.GetTranslation("Lifts/Lift" + _currentSelected.Profile.Id + "Name");

            _liftNameLabel.SetText(bigName);
            _liftNameBackLabel.SetText(bigName);
            _liftNameShadowLabel.SetText(bigName);
            _liftDescLabel.SetText(LocalizationManager.GetTranslation("Lifts/Lift" + _currentSelected.Profile.Id + "Description"));

            // Hidden on every refresh and shown again only when the buy branch finds no connection
            // or no price.
            _noInternetGO.SetActive(false);

            var seq = DOTween.Sequence();

            // The unavailable label is reset to invisible and its running fades stopped, so only
            // the below-capacity case shows it.
            if (_configuration.UnavailableInfoLabel != null)
            {
                _configuration.UnavailableInfoLabel.DOKill(false);
                _configuration.UnavailableInfoLabel.SetAlpha(0f);
            }

            // An owned lift that falls below _minCapacity also takes the else branch and shows the
            // unavailable label rather than a buy button.
            if (_currentSelected.Lift.IsOwned && _currentSelected.Lift.TotalCapacity >= _minCapacity)
            {
                _buyLiftGO.gameObject.SetActive(false);

                // Before _initComplete is set, tweens on the play button's transform are not
                // killed, so any InitLifts tween on that transform keeps running.
                if (_initComplete)
                {
                    _playButton.transform.DOKill(false);
                }
                _playButton.transform.localScale = Vector3.one;
                seq.Kill();
                _playButton.SetActive(true);
                seq.Append(_playButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 1f), 0.3f,5));
            }
            else
            {
                // The price label is filled first and cleared again when the device is offline or
                // the store returns no price for the lift's ReadableId.
                _liftPriceLabel.text = _storeService.GetLocalizedPrice(selectedProfile.ReadableId);

                if (Application.internetReachability == NetworkReachability.NotReachable || string.IsNullOrEmpty(_storeService.GetLocalizedPrice(selectedProfile.ReadableId)))
                {
                    _liftPriceLabel.text = "";
                    _noInternetGO.SetActive(true);
                }

                _playButton.SetActive(false);

                if (_initComplete)
                {
                    _buyLiftGO.transform.DOKill(false);
                }

                // For lifts below the required capacity neither button is shown, only the
                // unavailable label.
                if (_currentSelected.Lift.TotalCapacity < _minCapacity)
                {
                    _buyLiftGO.SetActive(false);

                    _configuration.UnavailableInfoLabel.DOFade(1f, 0.2f);
                }
                else
                {

                    _buyLiftGO.transform.localScale = Vector3.one;
                    seq.Kill();
                    _buyLiftGO.gameObject.SetActive(true);
                    seq.Append(_buyLiftGO.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 1f), 0.3f, 5));
                }
            }

            // Empty after RemoveLift has returned the slots to the pool, so slot display is
            // skipped until InitLifts prewarms again.
            if (_capacityAttributes.Count < 1)
                return;

            var delay = 0f;

            // Every slot is reset first, so slots beyond the selected lift's maximums stay
            // cleared.
            foreach (var item in _allAttributes)
                item.Reset();

            // Levels below the profile's base Capacity are built in, levels at or above it are
            // upgradable; e.g. Capacity 2, TotalCapacity 3, MaxCapacity 5 fills slots 0 to 2,
            // marks 2 to 4 upgradable, with delays 0 to 0.16 seconds.
            for (int i = 0; i < _currentSelected.Profile.MaxCapacity; i++)
            {
                var upgradePossible = i >= _currentSelected.Profile.Capacity;
                var filled = i < _currentSelected.Lift.TotalCapacity;

                _capacityAttributes[i].Show(filled, upgradePossible, delay);

                delay += 0.04f;
            }

            delay = 0f;

            // Same rule for speed, with its own delay stagger restarting from 0 and the final
            // argument set to true.
            for (int i = 0; i < _currentSelected.Profile.MaxSpeed; i++)
            {
                var upgradePossible = i >= _currentSelected.Profile.Speed;
                var filled = i < _currentSelected.Lift.TotalSpeed;

                _speedAttributes[i].Show(filled, upgradePossible, delay,true);

                delay += 0.04f;
            }
        }

        /// <summary>
        /// Stops interaction, animates the row away and returns the selected profile; pooling and
        /// destruction of the holders happen when the drop tween completes.
        /// </summary>
        public ILiftProfile RemoveLift()
        {
            _initComplete = false;

            _soundManager.PlayClip("LiftTransitionLiftsIn");
           
            _liftScroller.Disable();

            // Without a lift row, meaning InitLifts never ran, only the selected profile is
            // returned.
            if (_liftParent == null)
                return _currentSelected.Profile;

            float initialZ = _liftParent.transform.localPosition.z;
            // Snapshot of the current holders, so the completion callbacks still clean up these
            // lifts even if InitLifts has replaced _menuLifts by then.
            var removedLifts = _menuLifts.ToArray();
            // The row moves back by 5 on z while dropping, and its z is restored at the end so the
            // next InitLifts starts from the same depth.
            _liftParent.transform.DOMoveZ(_liftParent.transform.localPosition.z + 5f, 0.5f).OnComplete(() =>
            {
                _liftParent.transform.localPosition = new Vector3(_liftParent.transform.localPosition.x, _liftParent.transform.localPosition.y, initialZ);
            });

            // Visuals are pooled first and their holder objects are destroyed after, once the row
            // has dropped to y -5.
            _liftParent.transform.DOMoveY(-5f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                foreach (var item in removedLifts)
                {
                    _poolHandler.AddInstanceToPool((LiftVisual)item.Visual);
                }

                foreach (var i in removedLifts)
                {
                    GameObject.Destroy(i.Transform.gameObject);
                }
            });
            // The selected holder grows to 1.5 times over 0.3 seconds while the row falls away.
            _currentSelected.RootGO.transform.DOScale(new Vector3(1.5f,1.5f,1.5f),0.3f);

            // Slots are handed back to the pool once per prewarm.
            if(!_hasPooledAttributeSlots)
            {
                _hasPooledAttributeSlots = true;

                foreach (var item in _allAttributes)
                {
                    _poolHandler.AddInstanceToPool(item);
                }

                _capacityAttributes.Clear();
                _speedAttributes.Clear();
                // Null forces PrewarmSlotPool on the next InitLifts; the empty lists make
                // UpdateCurrentLiftUI skip slot display until then.
                _allAttributes = null;
            }

            return _currentSelected.Profile;
        }

        /// <summary>
        /// Forwards to the scroller; the lift row and selection are left as they are.
        /// </summary>
        public void Pause()
        {
            _liftScroller.Pause();
        }

        public void Resume()
        {
            _liftScroller.Resume();
        }

        /// <summary>
        /// Moves everything back to the same offscreen offsets the constructor uses, but animated;
        /// bottom buttons snap to zero scale at once.
        /// </summary>
        public void HideSelectorUI()
        {
            _configuration.CapacityGroupRect.DOAnchorPosX(800, 0.35f).SetEase(Ease.OutBack);
            _configuration.SpeedGroupRect.DOAnchorPosX(-800, 0.35f).SetEase(Ease.OutBack);
            _configuration.PlayButtonRect.DOAnchorPosY(-1000, 0.45f).SetEase(Ease.InOutBack);
            _configuration.BuyButtonRect.DOAnchorPosY(-1000, 0.45f).SetEase(Ease.InOutBack);

            if(_configuration.TopBGRect != null)
            {
                _configuration.TopBGRect.DOAnchorPosY(1200, 0.45f).SetEase(Ease.OutBack);
            }

            // Uses Unity's object truth test, which is false for a missing or destroyed transform.
            if (_configuration.BottomButtonsRect)
            {
                for (int i = 0; i < _configuration.BottomButtonsRect.childCount; i++)
                {
                    _configuration.BottomButtonsRect.GetChild(i).DOKill(false);
                    _configuration.BottomButtonsRect.GetChild(i).DOScale(0f, 0f);
                }
            }

            if (_configuration.UnavailableInfoLabel != null)
            {
                _configuration.UnavailableInfoLabel.DOFade(0f,0.35f);
            }

            _liftInfoLabelsCanvasGroup.DOFade(0f,0.3f);

            if(_configuration.CoinTallyCanvasGroup != null)
            {
                _configuration.CoinTallyCanvasGroup.DOFade(0f,0.3f);
            }
        }

        /// <summary>
        /// Passed to the loader shown while a lift purchase is in progress.
        /// </summary>
        public const float HideAnimationDuration = 0.5f;
    }

    /// <summary>
    /// Scroller item for one lift, joining the user's lift data, the holder GameObject placed in
    /// the row and its pooled visual.
    /// </summary>
    public class SelectableMenuLift : IScrollableItem
    {
        public SelectableMenuLift(UserLift lift, GameObject go, ILiftVisual visual)
        {
            _lift = lift;
            _rootGO = go;
            _visual = visual;

            // Captured at construction, which InitLifts does after setting the holder to 0.45
            // scale, so this is 0.45 on each axis.
            this.DefaultScale = _rootGO.transform.localScale;
        }

        public void UpdateVisual()
        {

        }

        private LiftProfile _profile;
        private GameObject _rootGO;
        private ILiftVisual _visual;
        private UserLift     _lift;

        /// <summary>
        /// Read through the wrapped UserLift each time, so it follows that object.
        /// </summary>
        public LiftProfile Profile
        {
            get
            {
                return _lift.Profile;
            }
        }

        /// <summary>
        /// Exposes the same UserLift object through its ILiftUpgrade interface.
        /// </summary>
        public ILiftUpgrade Upgrades
        {
            get
            {
                return _lift;
            }
        }

        public GameObject RootGO
        {
            get
            {
                return _rootGO;
            }
        }

        public ILiftVisual Visual
        {
            get
            {
                return _visual;
            }
        }

        public UserLift Lift
        {
            get
            {
                return _lift;
            }
        }

        /// <summary>
        /// The holder's transform; RemoveLift destroys the holder through it.
        /// </summary>
        public Transform Transform
        {
            get
            {
                return RootGO.transform;
            }
        }

        public Vector3 DefaultScale
        {
            get;
            private set;
        }
    }
}
