/*
 * Keeps the player's coin balance in a CoinStore that is read from and written to a file under the
 * game manager's data path. Start caches the game, store, sound and analytics services, subscribes
 * to pickups, gift claims, gift-code redemptions and store purchases, and loads the store. Each
 * change to the balance goes through the CoinStore, raises BalanceChanged with the data it
 * returns, and then saves the file. Several paths also play coin count-up sounds and report to
 * AnalyticsManager. Daily bonus availability and progress come from the store's last bonus
 * timestamp and the configured hours between bonuses.
 */
using System;
using System.IO;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Core.ViewModels;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Valdaro.Services
{
    public class CoinManager : Singleton<CoinManager>, ICoinManager
    {
        public int CurrentBalance => _coinStore.Balance;
        
        public bool HasBonusToClaim => !_coinStore.HasGivenDailyBonus;

        /// <summary>
        /// Null while the bonus can be claimed. Otherwise it is the last bonus time plus the
        /// configured interval, minus the current UTC time.
        /// </summary>
        public TimeSpan? TimeTillNextBonus
        {
            get
            {
                if (HasBonusToClaim)
                {
                    return null;
                }

                return _coinStore.LastDailyBonus.TimeStamp.AddHours(ContentManager.GameConstants.HoursBetweenBonuses) -
                       DateTime.UtcNow;
            }
        }

        public float? DailyBonusIntervalElapsed
        {
            get
            {
                var timeTillNextBonus = TimeTillNextBonus;
                if (timeTillNextBonus == null)
                {
                    return null;
                }

                // The fraction of the interval already passed. For example, with a 24-hour
                // interval and 6 hours left, 1 − 6/24 = 0.75.
                return 1 - (float)(timeTillNextBonus.Value.TotalHours / ContentManager.GameConstants.HoursBetweenBonuses);
            }
        }

        public bool HasClaimedAdsBonus => _coinStore.HasGivenAdsBonus;
        public bool HasClaimedInstagramFollowBonus => _coinStore.HasGivenInstagramFollowBonus;
        public bool HasClaimedFacebookLikeBonus => _coinStore.HasGivenFacebookLikeBonus;

        public event Action<CoinBalanceChangedData> BalanceChanged;
        
        private CoinStore _coinStore;

        private IGameManager _gameManager;
        /// <summary>
        /// Recomputed from the game manager on every access, so it needs _gameManager, which Start
        /// assigns.
        /// </summary>
        private FileInfo CoinStoreFile => _gameManager.GetFilePath("ucs");
        private IStoreService _storeService;
        private ISoundManager _soundManager;
        private AnalyticsManager _analyticsManager;

        
        [UsedImplicitly]
        private void Start()
        {
            _gameManager = this.GetGameManager();
            _gameManager.PickupConfirmed += PickupConfirmed;
            _gameManager.GiftClaimed += CoinGiftClaimed;
            _storeService = this.GetStoreService();
            _soundManager = this.GetSoundManager();
            _analyticsManager = this.GetAnalyticsManager();
            this.GetGiftCodeService().GiftRedeemed += GiftRedeemed;
            
            // The store is loaded after the pickup, gift and gift-code handlers are attached, so
            // those handlers rely on no event firing before this line.
            LoadOrCreateCoinStore();
            _storeService.PurchaseSucceeded += StorePurchaseSucceeded;
        }

        private void GiftRedeemed(IGiftView gift)
        {
            // Gifts that carry no in-game currency, or a negative amount, leave the balance
            // unchanged.
            if (gift.InGameCurrency <= 0)
            {
                return;
            }
            
            AddBalance(gift.InGameCurrency, BalanceChangeReason.CoinGift);
        }

        private void StorePurchaseSucceeded(string id, PurchaseEventArgs arg2)
        {
            // Product ids with no coin setup leave the balance unchanged.
            var coins = GetCoinsForProductId(id);
            if (coins != null)
            {
                AddBalance(coins.Coins, BalanceChangeReason.Purchase);
            }
        }
        
        private void CoinGiftClaimed(IGift gift, GiftPickupEventData pickupEventData)
        {
            // Coins are paid only for coin-award gifts where no lift was received. A doubled
            // pickup pays twice, e.g. 50 becomes 100.
            if (!gift.HasCoinAward || pickupEventData.DidReceiveAnyLift)
            {
                return;
            }
            
            var coinAmount = gift.AwardedCoins * (pickupEventData.WasDoubled ? 2 : 1);
            AddBalance(coinAmount, BalanceChangeReason.CoinGift);
        }

        private void LoadOrCreateCoinStore()
        {
            // When the call returns true, the initial coin balance is added. Going through
            // AddBalance also raises BalanceChanged and saves the file.
            if (this.ReadDataOrDefault(CoinStoreFile, out _coinStore, _gameManager.UseReleaseSecurity))
            {
                AddBalance(ContentManager.GameConstants.StartValues.InitialCoinBalance, BalanceChangeReason.InitialCoins);
            }
        }
        
        private void PickupConfirmed(IPickup pickup, IPickupEventData eventData)
        {
            if (pickup.Coins <= 0)
            {
                return;
            }

            // With a delay, the amount is captured and credited later together with a sound chosen
            // by count: a single clip for 1, a double clip for 2, and count-up plus end clip
            // otherwise. Without a delay, the coins are credited immediately with no sound.
            if (eventData.CollectDelay > 0)
            {
                var coinCount = pickup.Coins;
                StartCoroutine(MiscExtensions.DelayInvoke(() =>
                {
                    AddBalance(coinCount, BalanceChangeReason.CoinPickup);

                    switch (coinCount)
                    {
                        case 1:
                            _soundManager.PlayClip("CoinCountUpSingle");
                            return;
                        case 2:
                            _soundManager.PlayClip("CoinCountUpDouble", 0.4f);
                            return;
                        default:
                            _soundManager.PlayClip("CoinCountUp", 0f, 0.82f);
                            _soundManager.PlayClip("CoinCountUpEnd", 0.82f);
                            return;
                    }
                    
                }, eventData.CollectDelay));
            }
            else
            {
                AddBalance(pickup.Coins, BalanceChangeReason.CoinPickup);
            }

            // Analytics is reported at once in both cases, before any delayed credit. It reads
            // StageSession and its CurrentObjective without null checks.
            var stage = _gameManager.StageSession.Stage;
            var objective = _gameManager.StageSession.CurrentObjective.Objective;
            _analyticsManager.ReportCoinPickup(pickup.Coins, stage, objective);
        }

        private void SaveStore()
        {
            this.WriteData(CoinStoreFile, _coinStore, _gameManager.UseReleaseSecurity);
        }

        private CoinGroupSetup GetCoinsForProductId(string id)
        {
            return ContentManager.GameConstants.GetCoinsForProductId(id);
        }
        
        public void ClaimDailyBonus(bool wasDoubled)
        {
            // For example, a daily bonus of 20 doubled gives 40. The award goes through
            // AddDailyBonus rather than AddBalance, and it is reported to analytics with no stage,
            // so it is labelled "DailyGift".
            var award = ContentManager.GameConstants.DailyBonusCoins * (wasDoubled ? 2 : 1);
            var newBalanceData = _coinStore.AddDailyBonus(award);
            
            if (award == 1)
            {
                _soundManager.PlayClip("CoinCountUpSingle");
            }
            else
            {
                // For more than one coin, the count-up clip plays from 0 to 0.82 s and the end
                // clip starts at 0.82 s.
                _soundManager.PlayClip("CoinCountUp", 0f, 0.82f);
                _soundManager.PlayClip("CoinCountUpEnd", 0.82f);
            }
            
            BalanceChanged.SafeInvoke(newBalanceData);
            SaveStore();
            
            _analyticsManager.ReportCoinGiftClaim(award);
        }

        public void ClaimAdOffer(bool wasDoubled)
        {
            var award = ContentManager.GameConstants.AdOfferCoinsGiven * (wasDoubled ? 2 : 1);
            // The ad offer is saved with reason CoinGift and reported as a gift claim with no
            // stage, so analytics also labels it "DailyGift".
            var newBalanceData = _coinStore.Save(award, BalanceChangeReason.CoinGift);
            
            if (award == 1)
            {
                _soundManager.PlayClip("CoinCountUpSingle");
            }
            else
            {
                _soundManager.PlayClip("CoinCountUp", 0f, 0.82f);
                _soundManager.PlayClip("CoinCountUpEnd", 0.82f);
            }
            
            BalanceChanged.SafeInvoke(newBalanceData);
            SaveStore();
            
            _analyticsManager.ReportCoinGiftClaim(award);
        }

        public void ClaimPassengerBonus(int amount, float duration)
        {
            var newBalanceData = _coinStore.AddPassengerBonus(amount, duration);
            // The clip timing follows the duration. The count-up stops and the end clip starts
            // 0.18 s before it ends, e.g. at 0.82 s for a duration of 1.0.
            _soundManager.PlayClip("CoinCountUp", 0f, duration - 0.18f);
            _soundManager.PlayClip("CoinCountUpEnd", duration - 0.18f);
            BalanceChanged.SafeInvoke(newBalanceData);
            SaveStore();
        }

        public bool CanAffordCost(int cost)
        {
            return _coinStore.CanAffordCost(cost);
        }

        public bool TryConsumeCost(int purchaseCost, BalanceChangeReason reason = BalanceChangeReason.Purchase)
        {
            // When the store refuses the cost, nothing is raised or saved. On success the event
            // fires before the save, as in the other paths.
            if (!_coinStore.TryConsume(purchaseCost, out var balanceItem, reason))
            {
                return false;
            }
            
            BalanceChanged.SafeInvoke(balanceItem);
            SaveStore();
            return true;
        }

        public void AddBalance(int receivedBalance, BalanceChangeReason reason)
        {
            // Generic credits from pickups, gifts, gift codes, purchases and the initial balance
            // all go through this call with a factor of 1f.
            var newBalanceData = _coinStore.Save(receivedBalance, reason, 1f);
            BalanceChanged.SafeInvoke(newBalanceData);
            SaveStore();
        }

        public void ClearBalance()
        {
            // Deletes the save file and reloads, so the initial balance is added again only when
            // ReadDataOrDefault returns true.
            CoinStoreFile.Delete();
            LoadOrCreateCoinStore();
        }

        public CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group)
        {
            return ContentManager.GameConstants.GetCoinsForGroup(group);
        }
    }
}
