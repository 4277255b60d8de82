/*
 * Runs a prize-wheel screen from spin to claim. Show instantiates the wheel prefab under this
 * panel and fetches the managers. Init uses that wheel, so it has to be called after Show. Init
 * makes a pointer-down on the spin button start one spin and hooks the wheel's tick and finish
 * events. When the wheel finishes, AwardPrize builds the reveal: either a lift with speed and
 * capacity slots, or a coin amount with an optional ad to double it. It then reveals a claim
 * button, which goes through Claim and DoActualClaim to unlock the lift or add coins and hide the
 * panel, while Hidden destroys the wheel.
 */
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.Visuals;
using System;
using System.Collections.Generic;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Valdaro.UI
{
    public class PrizeWheelPanel : ScreenBaseOverride
    {
        /// <summary>
        /// Instantiated again on every Show and destroyed in Hidden, so each showing gets a fresh
        /// wheel.
        /// </summary>
        [SerializeField, UsedImplicitly] private GameObject _wheelPrefab = default;

        [SerializeField, UsedImplicitly] private Button _spinButton = default;

        /// <summary>
        /// Faded to 0.25 alpha once a prize is won, dimming the wheel behind the reveal.
        /// </summary>
        [SerializeField, UsedImplicitly] private List<CanvasGroup> _wheelCanvasGroups = default;

        private PrizeWheelBehaviour _wheel;

        private GameObject _wheelGameObject;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;

        /// <summary>
        /// Cycles 0 to 3 to choose one of four tick clips; it is never reset, so the sequence
        /// carries over between spins.
        /// </summary>
        private int _tickSoundIndex;

        /// <summary>
        /// Adds a PointerDown entry to the spin button's EventTrigger and subscribes to the wheel's
        /// events. onSpinFinished is not called when the wheel stops; it is passed on and invoked
        /// half a second after the player presses the claim button.
        /// </summary>
        public void Init(Action<IGift> onSpinFinished = null)
        {
            EventTrigger buttonTrigger = _spinButton.GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerDown};
            // Shared by both closures so the win handler can cancel the looping snare roll that
            // the pointer-down handler starts.
            PlayClipTask snareClipTask = null;
            
            entry.callback.AddListener(data =>
            {
                // Disabling the button and clearing every trigger entry, including this one,
                // limits each showing to a single spin.
                _spinButton.interactable = false;
                buttonTrigger.triggers.Clear();
                _wheel.Spin();
                _soundManager.PlayClip("PrizeWheelStart");
                snareClipTask = _soundManager.PlayClip("PrizeWheelSnareRoll_Loop", 0.3f);
            });
            
            buttonTrigger.triggers.Add(entry);

            Action onNeedleTicked = () =>
            {
                // The increment happens before the modulo: starting from 0, successive ticks give
                // 1, 2, 3, 0, which the next line turns into clip suffixes 2, 3, 4, 1.
                _tickSoundIndex = ++_tickSoundIndex % 4;
                var clipName = ("PrizeWheelPin1".TrimEnd('1') + (_tickSoundIndex + 1));
                _soundManager.PlayClip(clipName);
            };

            Action<IGift> onPrizeWon = gift =>
            {
                snareClipTask?.Cancel();
                _soundManager.PlayClip("PrizeWheelWin");
                // Each wheel group fades to a quarter alpha over half a second.
                _wheelCanvasGroups.ForEach(c => c.DOFade(0.25f, 0.5f));
                
                AwardPrize(gift, onSpinFinished);
            };

            _wheel.NeedleTicked += onNeedleTicked;
            _wheel.SpinFinished += onPrizeWon;
        }

        /// <summary>
        /// The managers are fetched here rather than in Init, and Init then relies on them. Passing
        /// true to SetParent keeps the wheel's world position when it moves under the panel.
        /// </summary>
        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _wheelGameObject = Instantiate(_wheelPrefab);
            _wheel = _wheelGameObject.GetComponentInChildren<PrizeWheelBehaviour>();
            _wheelGameObject.transform.SetParent(transform, true);
            _spinButton.interactable = true;
        }

        public override void Hidden()
        {
            // The references are cleared so that nothing later reaches a destroyed wheel.
            Destroy(_wheelGameObject);
            _wheelGameObject = null;
            _wheel = null;
            base.Hidden();
        }

        [Header("Gift - HUDPanel")]
        [SerializeField, UsedImplicitly] private Image _nextStageArrowImage = default;
        [SerializeField, UsedImplicitly] private Button _claimGiftButton = default;
        [SerializeField, UsedImplicitly] private CanvasGroup _claimGiftCanvasGroup = default;
        [SerializeField, UsedImplicitly] private Image _giftBackground = default;
        [SerializeField, UsedImplicitly] private CanvasGroup _newGiftCanvasGroup = default;
        [SerializeField, UsedImplicitly] private RectTransform _newGiftHolder = default;
        [SerializeField, UsedImplicitly] private TextMeshProUGUI _newGiftLabel = default;
        [SerializeField, UsedImplicitly] private TextMeshProUGUI _newGiftShadowLabel = default;
        [SerializeField, UsedImplicitly] private TextMeshProUGUI _newGiftBackLabel = default;
        [SerializeField, UsedImplicitly] private TextMeshProUGUI _newGiftSubLabel = default;
        [SerializeField, UsedImplicitly] private Button _doubleCoinsButton = default;
        [SerializeField, UsedImplicitly] private GameObject _liftAttributes = default;
        [SerializeField, UsedImplicitly] private Transform _speedParent = default;
        [SerializeField, UsedImplicitly] private Transform _capacityParent = default;
        [SerializeField, UsedImplicitly] private GameObject _speedSlotPrefab = default;
        [SerializeField, UsedImplicitly] private GameObject _capacitySlotPrefab = default;

        private RectTransform _claimGiftButtonRect;
        private bool _isDoubled;

        /// <summary>
        /// Chooses a lift or coin presentation and then shows the claim UI. A null gift only logs
        /// an error, so no claim button appears and onFinished is never called.
        /// </summary>
        private void AwardPrize(IGift gift, Action<IGift> onFinished)
        {
            // Cached because EnableAndShowClaimGiftUi and HandleDoubleUpAdResult both move this
            // rect.
            _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();
            // Reset on every award so a doubling from an earlier award does not carry into this
            // claim.
            _isDoubled = false;

            if (gift != null)
            {
                var liftToClaim = _gameManager.GetActualLiftToClaim(gift);
                var optionLabel = "";
                var optionSub = "";
                // Default claim button height. It is used when the gift is neither a lift nor
                // coins; lifts use -560, coins -880, and a successful doubling later moves it to
                // -500.
                var claimGiftY = -260f;

                EnableClaiming(gift);
                
                // The double-coins option appears only for coin gifts that do not resolve to a
                // lift.
                _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(gift.AwardedCoins > 0 && liftToClaim == null);

                // A zero-duration tween snaps the label holder into place; a lift raises it to 790
                // to make room for the attribute rows.
                _newGiftHolder.DOAnchorPosY(630f,0f);
                _liftAttributes.SetActive(false);

                if (liftToClaim != null)
                {
                    // Only children that carry a UIAttributeSlot are removed, which clears slots
                    // from an earlier award and leaves any other children in place.
                    foreach (var slotParent in new[] { _speedParent, _capacityParent })
                    {
                        foreach (Transform oldSlot in slotParent)
                        {
                            if (oldSlot.GetComponent<UIAttributeSlot>() != null) Destroy(oldSlot.gameObject);
                        }
                    }

                    // Filled speed slots go to the end and empty ones to the front. With MaxSpeed
                    // 5 and Speed 2, the order becomes U4, U3, U2, F0, F1. Capacity slots keep
                    // their creation order, so filled ones come first.
                    for (var i = 0; i < liftToClaim.MaxSpeed; i++)
                    {
                        var speedSlot = Instantiate(_speedSlotPrefab).GetComponent<UIAttributeSlot>();
                        speedSlot.transform.SetParent(_speedParent, false);
                        speedSlot.name = "SpeedParent";

                        if (i < liftToClaim.Speed)
                        {
                            speedSlot.FillImage.DOFade(1f, 0.2f);
                            speedSlot.transform.SetAsLastSibling();
                        }
                        else
                        {
                            speedSlot.transform.SetAsFirstSibling();
                        }
                    }

                    for (var i = 0; i < liftToClaim.MaxCapacity; i++)
                    {
                        var capacitySlot = Instantiate(_capacitySlotPrefab).GetComponent<UIAttributeSlot>();
                        capacitySlot.transform.SetParent(_capacityParent, false);
                        capacitySlot.name = "capacitySlot";

                        if (i < liftToClaim.Capacity)
                        {
                            capacitySlot.FillImage.DOFade(1f, 0.2f);
                        }
                    }

                    _liftAttributes.SetActive(true);

                    _newGiftHolder.DOAnchorPosY(790f,0f);
                    // Keys are built from the lift id; for example, id 3 reads "Lifts/Lift3Name"
                    // and "Lifts/Lift3Description".
                    optionLabel = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Name");
                    optionSub = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Description");
                    ShowRewardLabel(optionLabel, optionSub);
                    claimGiftY = -560f;
                }
                else if (gift.AwardedCoins > 0)
                {
                    optionLabel = gift.AwardedCoins + " " + ScriptLocalization.CoinStore.Coins;
                    optionSub = ScriptLocalization.GamePanel.CoinsSubLabel;
                    claimGiftY = -880f;

                    // The ad callback ignores the session it is handed and only forwards the show
                    // result.
                    _doubleCoinsButton.SafeAddListenerWithTap(() =>
                    {
                        this.GetAdsManager().ShowAd(_gameManager.StageSession, (relatedSession, result) =>
                        {
                            HandleDoubleUpAdResult(gift, result);
                        }, true);
                    });

                    ShowRewardLabel(optionLabel, optionSub);
                }
                
                // Reached for every non-null gift, including one with neither a lift nor coins; in
                // that case no reward label is shown.
                EnableAndShowClaimGiftUi(gift, claimGiftY, liftToClaim, onFinished);
            }
            else
            {
                Debug.LogError("Something went very wrong when trying to gift the wheel prize.");
            }
        }
        
        /// <summary>
        /// The head text is written to three stacked labels (main, shadow and back) so they render
        /// as one styled title.
        /// </summary>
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
        /// The sub label is hidden, then fades in over one second after a half-second delay. At the
        /// same time the holder pops from zero scale to a stretched 2 by 1.8 and settles to 1. It
        /// also swings from -30 to 15 degrees and bounces back to 0, each stage taking a quarter
        /// second.
        /// </summary>
        private void ShowRewardLabelAnim()
        {
            _newGiftSubLabel.alpha = 0.0f;
            _newGiftSubLabel.DOFade(1f, 1.0f).SetDelay(0.5f);
            _newGiftCanvasGroup.DOFade(1f, 0);
            
            _newGiftHolder.transform.localScale = Vector3.zero;
            _newGiftHolder.transform.DOScale(new Vector3(2f, 1.8f, 1), 0.25f).OnComplete(() =>
            {
                _newGiftHolder.transform.DOScale(Vector3.one, 0.25f);
            });
            
            _newGiftHolder.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -30));
            _newGiftHolder.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.25f).OnComplete(() =>
            {
                _newGiftHolder.transform.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.InOutBounce);
            });
        }

        /// <summary>
        /// The claim group fades in over half a second after a 2.5-second delay. The tap listener
        /// is attached and the group made interactable only when that fade completes, so claiming
        /// cannot happen in the first three seconds.
        /// </summary>
        private void EnableAndShowClaimGiftUi(IGift gift, float claimGiftY, ILiftProfile liftToClaim, Action<IGift> onClaimed)
        {
            _claimGiftCanvasGroup.gameObject.SetActive(true);
            _claimGiftButtonRect.DOAnchorPosY(claimGiftY,0f);
            
            _claimGiftCanvasGroup.DOFade(1f, 0.5f).SetDelay(2.5f).OnComplete(() =>
            {
                _claimGiftButton.SafeAddListenerWithTap(() =>
                {
                    // The current value of _isDoubled is read at the moment of the tap, so a
                    // doubling has to finish before the player claims. Claim hides the panel
                    // before onClaimed runs half a second later.
                    Claim(gift, _isDoubled, liftToClaim);
                    _claimGiftCanvasGroup.interactable = false;
                    Delay(0.5f, () => onClaimed?.Invoke(gift));
                });
                _claimGiftCanvasGroup.interactable = true;
            });
        }
        
        /// <summary>
        /// Only a Finished ad doubles the gift. Any other result shows a failure popup and leaves
        /// the double button visible, so the player can try again.
        /// </summary>
        private void HandleDoubleUpAdResult(IGift gift, ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    // The claim button moves up to -500 because the double button above it is now
                    // hidden.
                    _claimGiftButtonRect.DOAnchorPosY(-500f,0f);
                    _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);
                    _isDoubled = true;
                    
                    // Each of the three title labels counts from the awarded amount to twice that
                    // amount, with the coin word as a suffix. For example, 50 rises to 100.
                    _newGiftLabel.CountLabelToValue(gift.AwardedCoins, (gift.AwardedCoins * 2), 1, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins);
                    _newGiftBackLabel.CountLabelToValue(gift.AwardedCoins, (gift.AwardedCoins * 2), 1, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins);
                    _newGiftShadowLabel.CountLabelToValue(gift.AwardedCoins, (gift.AwardedCoins * 2), 1, 0.4f, true, false, "", " " + ScriptLocalization.CoinStore.Coins);
                    
                    // The count-up sound starts after 0.4 seconds, is stopped 0.85 seconds later
                    // and is followed by the end clip. Analytics receives the original, undoubled
                    // amount.
                    Delay(0.4f, () =>
                    {
                        AudioSource _sfx = _soundManager.PlayClip("CounterUp");
                        
                        Delay(0.85f, () =>
                        {
                            if (_sfx != null)
                                _sfx.Stop();
                            _soundManager.PlayClip("CounterUpEnd");
                        });
                        this.GetAnalyticsManager().ReportAdWatchToDoubleGift(gift.AwardedCoins);
                    });
                    break;
                default:
                    this.GetScreenManager().ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton, null, null);
                    break;
            }
        }

        [Header("Gift - GiftItem")]
        [SerializeField, UsedImplicitly] private Transform _giftPosition = default;
        [SerializeField, UsedImplicitly] private GameObject _newLiftRevealFX = default;
        [SerializeField, UsedImplicitly] private GameObject _collectedFX = default;

        private GameObject _giftedGameObject;
        
        /// <summary>
        /// Places a preview of the gift under _giftPosition and keeps it in _giftedGameObject,
        /// which DoActualClaim later scales away. A lift gets its visual with capacity slots and an
        /// optional reveal effect; any other gift instantiates its own prefab.
        /// </summary>
        public void EnableClaiming(IGift gift)
        {
            // Cleared first so a preview from an earlier award cannot be reused.
            _giftedGameObject = null;

            var liftToClaim = _gameManager.GetActualLiftToClaim(gift);

            if (liftToClaim != null)
            {
                var go = Instantiate(liftToClaim.Visual);
                var liftVisual = go.GetComponent<LiftVisual>();

                liftVisual.DisplayCapacitySlots(liftToClaim.Capacity);

                go.transform.SetParent(_giftPosition, false);
                go.transform.localScale = Vector3.one;

                if (liftVisual.LiftSpecialEffects != null)
                {
                    liftVisual.LiftSpecialEffects.ShowGiftRevealEffect();
                }

                _giftedGameObject = go;

                if (_newLiftRevealFX != null)
                {
                    var newLiftRevealFX = Instantiate(_newLiftRevealFX, go.transform, false);
                    newLiftRevealFX.transform.SetParent(go.transform);
                    newLiftRevealFX.transform.localScale = Vector3.one;
                    // Offsets the reveal effect one unit up and two units toward the camera side
                    // of the lift's local space.
                    newLiftRevealFX.transform.localPosition = new Vector3(0, 1, -2);
                }
            }
            else
            {
                var go = Instantiate(gift.Prefab, transform.parent, false);
                go.transform.SetParent(_giftPosition, false);
                // A zero-duration tween snaps the prefab to local y -1.6 below the gift position.
                go.transform.DOLocalMoveY(-1.6f, 0, false);
                _giftedGameObject = go;
            }
        }

        /// <summary>
        /// Coin sounds play only when no lift is awarded: a single-coin clip when exactly one coin
        /// is awarded, otherwise the count-up clip followed by its end clip, both timed at 0.82.
        /// </summary>
        public void Claim(IGift gift, bool wasDoubled, ILiftProfile actualAwardedLift)
        {
            if (actualAwardedLift == null)
            {
                if (gift.AwardedCoins == 1)
                {
                    _soundManager.PlayClip("CoinCountUpSingle");
                }
                else
                {
                    _soundManager.PlayClip("CoinCountUp", 0f, 0.82f);
                    _soundManager.PlayClip("CoinCountUpEnd", 0.82f);
                }
            }

            DoActualClaim(gift, wasDoubled, actualAwardedLift);

            _soundManager.PlayClip("GiftClaim");
          
            if (_giftedGameObject == null)
            {
                return;
            }
          
            // The collected effect is parented to the game camera's transform, which is reached by
            // casting the camera to Component.
            var fx = Instantiate(_collectedFX, (_gameManager.GameCamera as Component).transform);
            fx.transform.SetParent((_gameManager.GameCamera as Component).transform);
            fx.transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// A lift takes priority over coins. Coins are multiplied by 2 when doubled, so 50 becomes
        /// 100. The preview then shrinks to nothing over half a second and the panel hides.
        /// </summary>
        private void DoActualClaim(IGift gift, bool wasDoubled, ILiftProfile lift)
        {
            if (lift != null)
            {
                _gameManager.TryUnlockLift(lift);
            }
            else if (gift.HasCoinAward)
            {
                this.GetCoinManager().AddBalance(gift.AwardedCoins * (wasDoubled ? 2 : 1),
                    BalanceChangeReason.WheelSpin);
            }
            
            _giftedGameObject.transform.DOScale(0, 0.5f);
            Hide(true);
        }
    }
}
