/*
 * Coin store screen that lists paid and free coin offers, refreshes each offer's label, price and
 * availability whenever it is shown, and routes taps to the in-app store, the ads manager or an
 * external page. Initialize resolves the services and shrinks every offer so that Show can tween
 * it in and Hide can tween it back out. Show wires a tap handler for each offer that branches on
 * its CoinPurchaseGroup. Free rewards call AddBalance after a short delay, while paid tiers go
 * through BuyProduct and block the button with a loader until a result callback arrives.
 * CoinStoreButton maps each group to the balance change reason and enable state the panel uses.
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
using Valdaro.Visuals;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class CoinStorePanel : ScreenBaseOverride
    {
        /// <summary>
        /// Offer entries set up in the inspector. Initialize, Show and Hide each iterate this list,
        /// so every entry needs a Button whose transform has a parent.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private List<CoinStoreButton> _coinButtons;
        /// <summary>
        /// Effect prefab spawned by PlayFX. When it is unassigned, purchases and rewards run
        /// without the effect.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private GameObject _purchaseFX;
        
        private ICoinManager _coinManager;
        private IFacebookService _facebook;
        private IAdsManager _adsManager;
        
        private AnalyticsManager _analyticsManager;
        private IStoreService _storeService;
        private ISoundManager _soundManager;
        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;

        protected override void Initialize()
        {
            base.Initialize();
            _coinManager = this.GetCoinManager();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _storeService = this.GetStoreService();
            _soundManager = this.GetSoundManager();
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();

            // Each offer starts at 1% scale so the bounce tween in Show grows it from almost
            // nothing. ParticlesRoot is optional and is only scaled when set.
            foreach (var b in _coinButtons)
            {
                b.Button.transform.parent.localScale = new Vector3(0.01f,0.01f,0.01f);
                if (b.ParticlesRoot != null)
                {
                    b.ParticlesRoot.localScale = new Vector3(0.01f,0.01f,0.01f);
                }
            }
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            // When the screen manager reports that ProgressPanel was showing, this panel moves to
            // the end of its parent's children so it draws over that panel.
            if (_screenManager.WasShowingScreen<ProgressPanel>())
            {
                transform.SetAsLastSibling();
            }
            
            foreach (var button in _coinButtons)
            {
                var coinSetup = _coinManager.GetCoinsForGroup(button.Group);
				
                // The n0 format adds group separators, which some cultures write as a non-breaking
                // space. Replacing it keeps a comma everywhere: 12345 in French culture becomes
                // "12,345" instead of "12 345".
                button.CoinsLabel.text = $"{coinSetup.Coins:n0}".Replace("\u00A0", ",");
                // Offers are swapped for the no-internet object when the device is offline. Paid
                // tiers are also swapped when the store returns an empty localized price for their
                // StoreId, so a paid offer is never shown without a price.
                if (Application.internetReachability == NetworkReachability.NotReachable || button.IsRealMoneyButton && string.IsNullOrEmpty(_storeService.GetLocalizedPrice(coinSetup.StoreId)))
                {
                    button.Button.gameObject.SetActive(false);
                    button.NoInternetGO.SetActive(true);
                }
                else
                {
                    button.Button.gameObject.SetActive(true);
                    button.NoInternetGO.SetActive(false);
                    if (button.IsRealMoneyButton)
                    {
                        button.PriceLabel.text = _storeService.GetLocalizedPrice(coinSetup.StoreId);
                    }
                }
                // Grows the offer from the scale left by Initialize or Hide to full size over 0.75
                // s, after a 0.2 s delay. The particles follow on a shorter 0.5 s tween.
                button.Button.transform.parent.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBounce).SetDelay(0.2f);
                if (button.ParticlesRoot != null)
                {
                    button.ParticlesRoot.DOScale(Vector3.one, 0.5f).SetDelay(0.2f);
                }

                // One-time rewards that were already claimed are greyed out. FacebookShare is the
                // only group switched back on here, based on the login state.
                switch (button.Group)
                {
                    case CoinPurchaseGroup.FacebookConnect:
                        if (_facebook.IsLoggedIn)
                        {
                            button.Disable();
                        }
                        break;
                    case CoinPurchaseGroup.FacebookShare:
                        if (!_facebook.IsLoggedIn)
                        {
                            button.Disable();
                        }
                        else
                        {
                            button.Enable();
                        }
                        break;
                    case CoinPurchaseGroup.WatchAd:
                        if (_coinManager.HasClaimedAdsBonus)
                        {
                            button.Disable();
                        }
                        break;
                    case CoinPurchaseGroup.InstagramFollow:
                        if (_coinManager.HasClaimedInstagramFollowBonus)
                        {
                            button.Disable();
                        }
                        break;
                    case CoinPurchaseGroup.FacebookLike:
                        if (_coinManager.HasClaimedFacebookLikeBonus)
                        {
                            button.Disable();
                        }
                        break;
                }
                
                var storeButton = button;
                // The tap handler captures this iteration's button and coinSetup, so each offer
                // awards the coin amount read during this Show.
                button.Button.SafeAddListenerWithTap(() =>
                {
                    switch (storeButton.Group)
                    {
                        case CoinPurchaseGroup.FacebookConnect:
                            // Connecting disables the button and requests publish permissions on
                            // success. A failure is reported as FacebookConnectFailed.
                            _facebook.Init(() => FacebookInitSucceeded(storeButton), () => { this.HandleError(Errors.FacebookConnectFailed); });
                            break;
                        case CoinPurchaseGroup.FacebookShare:
                            Debug.LogWarning("Facebook share not implemented yet");
                            break;
                        case CoinPurchaseGroup.WatchAd:
                            // HandleAdResult decides the reward from the ad result and also
                            // receives the coinSetup read above.
                            _adsManager.ShowAd(null, (relatedSession, result) => HandleAdResult(storeButton, coinSetup, relatedSession, result));
                            break;
                        case CoinPurchaseGroup.InstagramFollow:
                            // The reward does not depend on the page actually being followed: the
                            // button is disabled at once and the coins arrive 1 s later.
                            Application.OpenURL("http://instagram.com/examplegame");
                            storeButton.Disable();
                            Delay(1, () =>
                            {
                                PlaySfx();
                                PlayFX(storeButton.Button.transform);
                                _coinManager.AddBalance(coinSetup.Coins, storeButton.ChangeReason);
                                _analyticsManager.ReportInstagramFollow(coinSetup.Coins);
                            });
                            break;
                        case CoinPurchaseGroup.FacebookLike:
                            // Same flow as InstagramFollow, with its own analytics report.
                            Application.OpenURL("http://facebook.com/examplegame");
                            storeButton.Disable();
                            Delay(1, () =>
                            {
                                PlaySfx();
                                PlayFX(storeButton.Button.transform);
                                _coinManager.AddBalance(coinSetup.Coins, storeButton.ChangeReason);
                                _analyticsManager.ReportFacebookLike(coinSetup.Coins);
                            });
                            break;
                        // Every group not listed above, which includes the paid tiers, buys its
                        // StoreId product. The button is disabled and the loader shown so the
                        // purchase can't be started twice. Both the success and the failure
                        // callback undo both steps.
                        default:
                            storeButton.Disable();
							
                            _screenManager.ShowValdaroLoader();
							
                            _storeService.BuyProduct(coinSetup.StoreId, success =>
                            {
                                storeButton.Enable();
                                _screenManager.HideValdaroLoader();
                                Debug.Log($"reason was: {storeButton.ChangeReason}");

                                // On success the effect plays on the offer's particles root. One
                                // second later the purchase is reported and the count-up sound is
                                // played.
                                PlayFX(button.ParticlesRoot);
                                Delay(1, () =>
                                {
                                    _analyticsManager.ReportCoinPurchase(coinSetup.Coins);
                                    PlaySfx();
                                });
                            }, (product, reason) =>
                            {
                                storeButton.Enable();
                                _screenManager.HideValdaroLoader();
                            });
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Ad callback from the WatchAd offer. Only a Finished result credits setup.Coins and
        /// disables the button, so the bonus can't be taken again in this showing. Any other result
        /// shows the ads-failed popup and leaves the button usable.
        /// </summary>
        private void HandleAdResult(CoinStoreButton coinBtn, CoinGroupSetup setup, IStageSession session, ShowResult result)
        {
            if (result == ShowResult.Finished)
            {
                PlaySfx();
                PlayFX(coinBtn.Button.transform);
                _coinManager.AddBalance(setup.Coins, coinBtn.ChangeReason);
                coinBtn.Disable();
                _analyticsManager.ReportAdWatchForCoins(setup.Coins);
            }
            else
            {
                _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton);
            }
        }

        /// <summary>
        /// Plays the coin count-up clip and cuts it after 0.82 s, then plays the closing clip. The
        /// null check covers PlayClip returning no source.
        /// </summary>
        private void PlaySfx()
        {
            var countUpSfx = _soundManager.PlayClip("CoinCountUp");
            Delay(0.82f, () =>
            {
                if (countUpSfx != null)
                {
                    countUpSfx.Stop();
                }
                _soundManager.PlayClip("CoinCountUpEnd");
            });
        }

        /// <summary>
        /// Spawns the effect as a child of t with worldPositionStays false, so the position set
        /// below is local to t. Each call makes a new instance.
        /// </summary>
        private void PlayFX(Transform t)
        {
            if (_purchaseFX != null)
            {
                var fx = Instantiate(_purchaseFX, t, false);
                fx.AddComponent<ParticleSystemDestroyer>();
                fx.transform.localPosition = new Vector3(0, 160, 1);
            }
        }

        /// <summary>
        /// Shrinks every offer to zero in 0.3 s, which is the starting point the next Show tweens
        /// up from.
        /// </summary>
        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            foreach (var button in _coinButtons)
            {
                button.Button.transform.parent.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InSine);
                if (button.ParticlesRoot != null)
                {
                    button.ParticlesRoot.DOScale(Vector3.zero, 0.3f);
                }
            }
        }
        
        /// <summary>
        /// Success callback of the FacebookConnect tap, run after the Facebook init call succeeds.
        /// </summary>
        private void FacebookInitSucceeded(CoinStoreButton storeButton)
        {
            //Disable the selected button
            storeButton.Disable();

            //Ask user permissions for publishing
            _facebook.AskForPublishPermissions(null, null);
        }
        
        /// <summary>
        /// Inspector-configured description of one offer. The panel reads its widgets through the
        /// properties and drives its interactable state through Disable and Enable.
        /// </summary>
        [Serializable]
        public class CoinStoreButton
        {
            [UsedImplicitly, SerializeField]
            private CoinPurchaseGroup _group;
            [UsedImplicitly, SerializeField]
            private TextMeshProUGUI _currencyLabel;
            [UsedImplicitly, SerializeField]
            private TextMeshProUGUI _priceLabel;
            [UsedImplicitly, SerializeField]
            private TextMeshProUGUI _coinsLabel;
            [UsedImplicitly, SerializeField]
            private Button _button;
            [UsedImplicitly, SerializeField]
            private Transform _particlesRoot;
            [UsedImplicitly, SerializeField]
            private GameObject _noInternetGO;

            public Button Button => _button;
            public TextMeshProUGUI CoinsLabel => _coinsLabel;
            public TextMeshProUGUI CurrencyLabel => _currencyLabel;
            public TextMeshProUGUI PriceLabel => _priceLabel;
            public CoinPurchaseGroup Group => _group;
            public Transform ParticlesRoot => _particlesRoot;
            public GameObject NoInternetGO => _noInternetGO;
            /// <summary>
            /// Relies on enum order: every group declared at or before ExtraLarge counts as a paid
            /// tier. Such a group gets a price label and is hidden when no localized price exists.
            /// </summary>
            public bool IsRealMoneyButton => Group <= CoinPurchaseGroup.ExtraLarge;

            /// <summary>
            /// Reason passed to AddBalance for this offer. FacebookConnect, FacebookShare and
            /// FacebookLike share FacebookConnection, and any group not listed throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public BalanceChangeReason ChangeReason
            {
                get
                {
                    switch (Group)
                    {
                        case CoinPurchaseGroup.Small:
                        case CoinPurchaseGroup.Medium:
                        case CoinPurchaseGroup.Large:
                        case CoinPurchaseGroup.ExtraLarge:
                            return BalanceChangeReason.Purchase;
                        case CoinPurchaseGroup.FacebookConnect:
                        case CoinPurchaseGroup.FacebookShare:
                            return BalanceChangeReason.FacebookConnection;
                        case CoinPurchaseGroup.WatchAd:
                            return BalanceChangeReason.WatchedAd;
                        case CoinPurchaseGroup.InstagramFollow:
                            return BalanceChangeReason.InstagramConnection;
                        case CoinPurchaseGroup.FacebookLike:
                            return BalanceChangeReason.FacebookConnection;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            /// <summary>
            /// Only the Button's interactable flag changes; the offer stays visible.
            /// </summary>
            public void Disable()
            {
                _button.interactable = false;
            }

            public void Enable()
            {
                _button.interactable = true;
            }
        }
    }
}
