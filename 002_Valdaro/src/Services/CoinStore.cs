/*
 * Holds the player's coin balance and the last record of each one-off bonus, serialized by
 * Newtonsoft.Json through private setters marked JsonProperty. Spending goes through TryConsume
 * and earning through Save, and both return a CoinBalanceChangedData for the caller; the Add
 * helpers are Save with a fixed reason. Save files the record into a bonus slot chosen by reason,
 * and the HasGiven properties read those slots, so a bonus counts as given once its slot is
 * non-null.
 */
using System;
using static Valdaro.Core.ContentManager;
using Newtonsoft.Json;

namespace Valdaro.Services
{
    [Serializable]
    public class CoinStore
    {
        [JsonProperty]
        public int Balance { get; private set; }

        /// <summary>
        /// Compares against the UTC stamp of the last daily bonus, so it is false when no daily
        /// bonus was ever saved and turns false again once HoursBetweenBonuses hours have passed.
        /// </summary>
        [JsonIgnore] public bool HasGivenDailyBonus =>
            LastDailyBonus != null &&
            (DateTime.UtcNow - LastDailyBonus.TimeStamp).TotalHours < GameConstants.HoursBetweenBonuses;

        [JsonProperty]
        public CoinBalanceChangedData LastDailyBonus { get; private set; }

        [JsonProperty]
        public CoinBalanceChangedData FacebookBonus { get; private set; }
        
        [JsonProperty]
        public CoinBalanceChangedData AdsBonus { get; private set; }
        
        [JsonProperty]
        public CoinBalanceChangedData FacebookLikeBonus { get; private set; }
        
        [JsonProperty]
        public CoinBalanceChangedData InstagramFollowBonus { get; private set; }

        [JsonIgnore] public bool HasGivenFacebookBonus => FacebookBonus != null;

        public bool HasGivenAdsBonus => AdsBonus != null;

        public bool HasGivenInstagramFollowBonus => InstagramFollowBonus != null;

        public bool HasGivenFacebookLikeBonus => FacebookLikeBonus != null;

        public bool CanAffordCost(int cost) => Balance - cost >= 0;

        /// <summary>
        /// On failure the balance is left as is and a record still comes back with change 0:
        /// Balance 50 and amount 80 return false and a record of 0 with NewBalance 50.
        /// </summary>
        public bool TryConsume(int amount, out CoinBalanceChangedData change,
            BalanceChangeReason reason = BalanceChangeReason.Purchase)
        {
            var canConsume = Balance - amount >= 0;
            if (canConsume)
            {
                Balance -= amount;
            }

            change = new CoinBalanceChangedData(canConsume ? -amount : 0, Balance, reason);
            return canConsume;
        }

        public CoinBalanceChangedData Save(int amount, BalanceChangeReason reason, float duration = 1f)
        {
            Balance += amount;
            var data = new CoinBalanceChangedData(amount, Balance, reason, duration);
            // Reasons without a case here, such as PassengerBonus, and those with an empty case
            // only change Balance and leave every bonus slot as it was.
            switch (reason)
            {
                case BalanceChangeReason.FacebookConnection:
                    FacebookLikeBonus = data;
                    break;
                case BalanceChangeReason.InstagramConnection:
                    InstagramFollowBonus = data;
                    break;
                case BalanceChangeReason.DailyBonus:
                    LastDailyBonus = data;
                    break;
                case BalanceChangeReason.WatchedAd:
                    AdsBonus = data;
                    break;
                case BalanceChangeReason.CoinPickup:
                    break;
                case BalanceChangeReason.DebugCoins:
                    break;
            }

            return data;
        }

        public CoinBalanceChangedData AddFacebookBonus(int amount) =>
            Save(amount, BalanceChangeReason.FacebookConnection);

        public CoinBalanceChangedData AddDailyBonus(int amount) => Save(amount, BalanceChangeReason.DailyBonus);

        public CoinBalanceChangedData AddPassengerBonus(int amount, float duration) => Save(amount, BalanceChangeReason.PassengerBonus, duration);
    }
}
