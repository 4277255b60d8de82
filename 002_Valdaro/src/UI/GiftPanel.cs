/*
 * Runs the gift menu screen. Its three buttons pop in one after another, and the daily-gift button
 * starts a reveal in which a coin prefab is placed in front of the game camera, along with the
 * bonus amount, an optional ad to double it and a claim button. The reveal shares state across
 * DisplayDailyGift, ClaimDailyCoin and HideDailyGift: the spawned coin object, a showing flag and
 * a doubled flag. Show starts a label and button refresh every 10 seconds, and Hide cancels it.
 * The Escape key acts as the back button while that button is interactable.
 */
using System;
using DG.Tweening;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.Visuals;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Valdaro.UI
{
    public class GiftPanel : ScreenBaseOverride
    {
        #region Serialized Fields

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _giftButtonsCanvas;

        [UsedImplicitly]
        [SerializeField]
        private Button _goBackButton;

        [UsedImplicitly]
        [SerializeField]
        private Button _dailyGiftButton;
        
        [UsedImplicitly]
        [SerializeField]
        private Image _dailyGiftFill;

        [UsedImplicitly]
        [SerializeField]
        private Button _spinWheelButton;
        
        [UsedImplicitly]
        [SerializeField]
        private Button _giftCodeButton;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _dailyGiftPrefab;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _claimGiftCanvasGroup;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _dailyGiftLabelCanvasGroup;
        
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _dailyCoinLabel;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _priceWheelCostLabel;

        [UsedImplicitly]
        [SerializeField]
        private Button _claimGiftButton;

        [UsedImplicitly]
        [SerializeField]
        private Button _doubleCoinsButton;

        [UsedImplicitly]
        [SerializeField]
        private Button _coinTallyButton;

        [UsedImplicitly]
        [SerializeField]
        private Image _coinTallyAdButton;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _nextDailyGiftTimeLabel;

        [UsedImplicitly]
        [SerializeField]
        private DOTweenAnimation _nextGifTween;

        [UsedImplicitly]
        [SerializeField]
        private ParticleSystem _dailyGiftParticleSystem;

        #endregion

        #region Private Variables

        /// <summary>
        /// Coin instance created by DisplayDailyGift. ClaimDailyCoin and HideDailyGift read its
        /// children and destroy it one second after hiding.
        /// </summary>
        private GameObject _dailyGiftCoin;
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private ICoinManager _coinManager;
        private IAdsManager _adsManager;
        private AnalyticsManager _analyticsManager;
        private RectTransform _claimGiftButtonRect;

        /// <summary>
        /// True while the daily-gift reveal is on screen. The back button checks it to tear the
        /// reveal down before navigating.
        /// </summary>
        private bool _isShowingDailyGift;
        /// <summary>
        /// Set only by a finished double-up ad. It is passed to ClaimDailyBonus and cleared right
        /// after, so a doubled claim never carries over to the next gift.
        /// </summary>
        private bool _isDoubled;

        #endregion

        #region Panel Methods

        /// <summary>
        /// Resolves the managers once and wires every button. Show and the handlers rely on these
        /// fields being set here first.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _coinManager = this.GetCoinManager();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();

            _dailyGiftButton.SafeAddListenerWithTap(DisplayDailyGift);

            _giftCodeButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.ShowScreenNoAudio<GiftCodesPanel>().Init(false);
            });
            
            // Plays an ad tied to the current stage session. Its result goes to
            // HandleDoubleUpAdResult, which doubles the shown amount only when the ad finished.
            _doubleCoinsButton.SafeAddListenerWithTap(() =>
            {
                _adsManager.ShowAd(_gameManager.StageSession, (relatedSession, result) =>
                {
                    HandleDoubleUpAdResult(_dailyCoinLabel, relatedSession, result);
                }, true);
            });

            // If TrySpinPriceWheel returns false, the player is sent to the coin store instead of
            // the wheel. After any wheel prize, this panel is shown again and the prize value is
            // ignored here.
            _spinWheelButton.SafeAddListenerWithTap(() =>
            {
                if (_gameManager.TrySpinPriceWheel())
                {
                    _screenManager.ShowScreen<PrizeWheelPanel>().Init(prize =>
                    {
                        _screenManager.ShowScreen<GiftPanel>();
                    });
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            _claimGiftButton.SafeAddListenerWithTap(ClaimDailyCoin);
            
            // Hides an open reveal before navigating back, so the coin and its labels are not left
            // on screen.
            _goBackButton.SafeAddListenersWithTap(() =>
            {
                if (_isShowingDailyGift)
                {
                    HideDailyGift();
                }
                
                _screenManager.NavigateBack();
            });
        }

        /// <summary>
        /// Resets the panel to the button state each time it opens: the claim group is hidden and
        /// transparent, the buttons are visible, and the daily button is enabled only when a bonus
        /// can be claimed.
        /// </summary>
        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            // Runs the first refresh right away, then every 10 seconds until Hide cancels it.
            InvokeRepeating(UpdateGiftLabelAndButton, 0f, 10f);

            _claimGiftCanvasGroup.gameObject.SetActive(false);
            _claimGiftCanvasGroup.alpha = 0;

            _isShowingDailyGift = false;  
            _dailyGiftButton.interactable = _coinManager.HasBonusToClaim;

            _giftButtonsCanvas.alpha = 1;
            _giftButtonsCanvas.interactable = true;

            _coinTallyAdButton.SetAlpha(1);
            _coinTallyButton.interactable = true;
            _goBackButton.interactable = true;
            
            _priceWheelCostLabel.text = ContentManager.GameConstants.SpinWheelCost.ToString();

            AnimateGiftButtons();

            if (_screenManager.HasAnyUnseenGiftCodes())
            {
                _screenManager.ShowGiftInfoPopup();
            }
        }

        /// <summary>
        /// Keeps the daily button, the countdown label, its tween and the fill image in step with
        /// the coin manager. When no bonus is ready, the countdown and the fill show. When a bonus
        /// is ready, the tween plays and the label is cleared.
        /// </summary>
        private void UpdateGiftLabelAndButton()
        {
            _dailyGiftButton.interactable = _coinManager.HasBonusToClaim;
            
            _nextDailyGiftTimeLabel.gameObject.SetActive(!_coinManager.HasBonusToClaim);
            if (!_coinManager.HasBonusToClaim)
            {
                _nextGifTween.DORewind();
               
                // Uses only the Hours and Minutes parts of the remaining time, with two digits
                // each. For example, 3 h 7 min becomes "03" and "07" in the localized format.
                var hoursText = $"{_coinManager.TimeTillNextBonus.Value.Hours:00}";
                var minText = $"{_coinManager.TimeTillNextBonus.Value.Minutes:00}";
               
                _nextDailyGiftTimeLabel.text = string.Format(ScriptLocalization.GiftPanel.NextGiftIn,  hoursText, minText);
            }
            else
            {
                _nextGifTween.DOPlay();
                _nextDailyGiftTimeLabel.text = "";
            }
            
            _dailyGiftFill.gameObject.SetActive(!_coinManager.HasBonusToClaim);
            if (!_coinManager.HasBonusToClaim)
            {
                // Binary minus binds tighter than ??, so this is (1 - elapsed) ?? 0. An elapsed
                // value of 0.25 gives a fill of 0.75, and a null elapsed gives a fill of 0.
                _dailyGiftFill.fillAmount = 1 - _coinManager.DailyBonusIntervalElapsed ?? 0;
            }
        }

        /// <summary>
        /// Collapses the parents of the three buttons to zero scale and grows each back over 0.7 s.
        /// The delays are 0.55, 0.65 and 0.75 s, so they pop 0.1 s apart, each with its own sound,
        /// and the last one finishes at 1.45 s.
        /// </summary>
        private void AnimateGiftButtons()
        {
            _dailyGiftButton.transform.parent.localScale = Vector3.zero;
            _spinWheelButton.transform.parent.localScale = Vector3.zero;
            _giftCodeButton.transform.parent.localScale = Vector3.zero;

            _dailyGiftButton.transform.parent.DOScale(1, .7f).SetDelay(.55f)
                .SetEase(_screenManager.ButtonAnimationCurve).OnStart(() =>
                {
                    _soundManager.PlayClip("GiftOpen_PopsSingles1");
                });
            
            _spinWheelButton.transform.parent.DOScale(1, .7f).SetDelay(.65f)
                .SetEase(_screenManager.ButtonAnimationCurve).OnStart(() =>
                {
                    _soundManager.PlayClip("GiftOpen_PopsSingles2");
                });
            
            _giftCodeButton.transform.parent.DOScale(1, .7f).SetDelay(.75f)
                .SetEase(_screenManager.ButtonAnimationCurve).OnStart(() =>
                {
                    _soundManager.PlayClip("GiftOpen_PopsSingles3");
                });
        }

        /// <summary>
        /// Returns early when no bonus is ready. Otherwise it fades out and locks the menu, tally
        /// and back button, spawns the coin, and animates the amount label before revealing the
        /// claim group.
        /// </summary>
        private void DisplayDailyGift()
        {
            if (!_coinManager.HasBonusToClaim)
                return;
            
            _dailyGiftButton.interactable = false;
                
            _isShowingDailyGift = true;
            _goBackButton.interactable = false;
            _soundManager.PlayClip("DailyGiftOpen");
            _giftButtonsCanvas.DOFade(0, .3f);
            _giftButtonsCanvas.interactable = false;
            _coinTallyButton.interactable = false;
            _coinTallyAdButton.DOFade(0, .5f);
            // Parented to the game camera so that the local offsets below place it relative to the
            // view.
            _dailyGiftCoin = Instantiate(_dailyGiftPrefab, _gameManager.GameCamera.transform);

            // Zero-duration tweens place the coin at once, at local Z 5 and Y -1.6.
            _dailyGiftCoin.transform.DOLocalMoveZ(5, 0f);
            _dailyGiftCoin.transform.DOLocalMoveY(-1.6f, 0f);

            _dailyGiftParticleSystem.Play();

            _doubleCoinsButton.transform.parent.gameObject.SetActive(true);

            _dailyCoinLabel.gameObject.SetActive(true);
            _dailyCoinLabel.text = ContentManager.GameConstants.DailyBonusCoins.ToString() + " " + ScriptLocalization.CoinStore.Coins;

            // Expects a TextMeshProUGUI on the first child of the amount label. It fades in over 1
            // s after a 0.5 s delay.
            var childLabel = _dailyCoinLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            childLabel.alpha = 0;
            childLabel.DOFade(1, 1).SetDelay(.5f);

            // Scale punch from zero to (2, 1.8, 1) in 0.25 s, then back to one in another 0.25 s.
            _dailyCoinLabel.transform.localScale = Vector3.zero;
            _dailyCoinLabel.transform.DOScale(new Vector3(2, 1.8f, 1), .25f).OnComplete(() =>
            {
                _dailyCoinLabel.transform.DOScale(Vector3.one, .25f);
            });

            // Starts tilted at -30 degrees, swings to 15, then settles at 0 with a bounce. This
            // runs in parallel with the scale punch.
            _dailyCoinLabel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -30));
            _dailyCoinLabel.transform.DOLocalRotate(new Vector3(0, 0, 15), .25f).OnComplete(() =>
            {
                _dailyCoinLabel.transform.DOLocalRotate(Vector3.zero, .25f).SetEase(Ease.InOutBounce);
            });

            _dailyGiftLabelCanvasGroup.alpha = 1;
            _claimGiftCanvasGroup.gameObject.SetActive(true);
            // Back and claim stay locked until this fade ends, 1.5 s after the reveal starts (1 s
            // delay plus 0.5 s fade). This keeps either from firing mid-animation.
            _claimGiftCanvasGroup.DOFade(1, .5f).SetDelay(1f).OnComplete(() =>
                {
                    _goBackButton.interactable = true;
                    _claimGiftCanvasGroup.interactable = true;
                });
        }

        /// <summary>
        /// Plays the claim effects, sends a particle trail from the coin's sphere to the coin
        /// tally, and credits the bonus once the trail's 0.65 s travel time has passed. The menu
        /// buttons come back through HideDailyGift(true).
        /// </summary>
        private void ClaimDailyCoin()
        {
            _soundManager.PlayClip("DailyGiftClaim");
            _dailyGiftParticleSystem.Play(true);
            _goBackButton.interactable = false;
            _claimGiftCanvasGroup.interactable = false;

            var gift = ContentManager.Gifts.GetItemById("DailyGift");
            
            // Temporary parent for the trail, destroyed after 1.75 s, which is longer than the
            // 0.65 s shrink applied to it below.
            var movingParticle = new GameObject("ParticleParent").transform;
            Destroy(movingParticle.gameObject, 1.75f);

            // Child 0 of the coin is treated as the visible sphere, and its child 1 is a particle
            // object.
            var sphere = _dailyGiftCoin.transform.GetChild(0);
            
            PickupParticles.SpawnParticleTrail(gift.Trail, sphere.position, _coinTallyButton.transform.GetChild(0),
                0.65f, movingParticle);

            var particle = sphere.GetChild(1);
            if (particle != null)
            {
                // Moved up to the coin root before the sphere is scaled to zero, so the particle
                // stays visible.
                particle.SetParent(_dailyGiftCoin.transform);
                particle.SetAsLastSibling();
                particle.gameObject.SetActive(true);
            }

            sphere.localScale = Vector3.zero;
            
            movingParticle.localScale = Vector3.one * 5;
            movingParticle.DOScale(Vector3.one, 0.65f);
            
            // The same 0.65 s as the trail, so coins are credited as the trail arrives. The
            // doubled flag is read and then reset.
            Delay(.65f, () =>
            {
                _coinManager.ClaimDailyBonus(_isDoubled);
                _isDoubled = false;
            });

            // Finishes 1.5 s after the claim. Only then is the tally re-enabled and the reveal
            // flag cleared, and a refresh updates the daily button and countdown.
            _coinTallyAdButton.DOFade(1, .25f).SetDelay(1.25f).OnComplete(() =>
            {
                _isShowingDailyGift = false;
                _coinTallyButton.interactable = true;
                
                UpdateGiftLabelAndButton();
            });

            HideDailyGift(true);
        }

        /// <summary>
        /// Used both on claim and on back. Without a claim, only the sphere shrinks. With a claim,
        /// the menu is restored after 1 s and the buttons are animated in again.
        /// </summary>
        private void HideDailyGift(bool wasClaimed = false)
        {
            if (!wasClaimed)
            {
                _dailyGiftCoin.transform.GetChild(0).DOScale(0f, .5f);
            }
            else
            {
                Delay(1, () =>
                {
                    _dailyGiftButton.transform.parent.localScale = Vector3.zero;
                    _spinWheelButton.transform.parent.localScale = Vector3.zero;
                    _giftCodeButton.transform.parent.localScale = Vector3.zero;
                    
                    _giftButtonsCanvas.DOFade(1, .3f)
                        .OnComplete(AnimateGiftButtons);
                    _giftButtonsCanvas.interactable = true;
                    _dailyGiftButton.interactable = true;
                    _goBackButton.interactable = true;
                });  
            }

            _claimGiftCanvasGroup.DOFade(0, .25f).OnComplete(() =>
            {
                // Moves the claim button back to Y -665, undoing the -270 set after a doubled ad,
                // so the next reveal starts from the base layout.
                _claimGiftButtonRect.DOAnchorPosY(-665f, 0f);
                _claimGiftCanvasGroup.gameObject.SetActive(false);
            });

            _dailyGiftLabelCanvasGroup.DOFade(0, .25f).OnComplete(() =>
            {
                _dailyCoinLabel.gameObject.SetActive(false);
            });

            _isShowingDailyGift = false;

            // The coin is destroyed after 1 s in both paths, giving the shrink and fade tweens
            // time to finish.
            Destroy(_dailyGiftCoin, 1f);
        }

        /// <summary>
        /// Only ShowResult.Finished counts as success. Any other result shows a failure popup and
        /// leaves the amount and doubled flag unchanged.
        /// </summary>
        private void HandleDoubleUpAdResult(TextMeshProUGUI label, IStageSession relatedSession, ShowResult result)
        {
            if (result == ShowResult.Finished)
            {
                // Hides the double button so the bonus can be doubled only once per reveal, and
                // moves the claim button up to Y -270.
                _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);
                _claimGiftButtonRect.DOAnchorPosY(-270, 0f);

                _isDoubled = true;
                
                // Counts the label from DailyBonusCoins up to twice that amount, keeping the
                // localized coins suffix.
                label.CountLabelToValue(ContentManager.GameConstants.DailyBonusCoins, ContentManager.GameConstants.DailyBonusCoins * 2, 1f, .4f, true,
                    false, "", " " + ScriptLocalization.CoinStore.Coins);

                // Starts the counter sound 0.4 s in, matching the count's start delay. The sound
                // is stopped and replaced by the end clip 0.85 s later. The analytics report sends
                // the base amount, not the doubled one.
                Delay(.4f, () =>
                    {
                        var sfx = _soundManager.PlayClip("CounterUp");
                        
                        Delay(.85f, () =>
                        {
                            if (sfx != null)
                            {
                                sfx.Stop();
                            }
                            
                            _soundManager.PlayClip("CounterUpEnd");    
                        });
                        
                        _analyticsManager.ReportAdWatchToDoubleGift(ContentManager.GameConstants.DailyBonusCoins);
                    }
                );
            }
            else
            {
                _screenManager
                    .ShowPopup<GenericPopup>()
                    .Init(ScriptLocalization.Popups.AdsFailedHead,
                        ScriptLocalization.Popups.AdsTFailedext,
                        null,
                        ScriptLocalization.Popups.IAPSuccessButton,
                        null,
                        null);
            }
        }
        
        [UsedImplicitly]
        private void Update()
        {
            // Ignores Escape while the screen canvas is not interactable or any popup is showing.
            if (!Input.GetKeyDown(KeyCode.Escape) || !_screenManager.CanvasGroup.interactable ||
                _screenManager.IsShowingAnyPopup())
                return;

            // Goes through the button's own handler, so Escape follows the same teardown and
            // navigation path, and does nothing while the back button is locked.
            if (_goBackButton.interactable)
            {
                _goBackButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// Stops the repeating refresh started in Show so it does not keep running while the panel
        /// is hidden.
        /// </summary>
        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            CancelInvoke(UpdateGiftLabelAndButton);
        }

        #endregion
    }
}
