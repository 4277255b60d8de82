using System;
using Valdaro.Core;

namespace Valdaro.Services
{
    /// <summary>
    /// Holds the local coin balance and the one-time and daily bonus claims.
    /// </summary>
    public interface ICoinManager
    {
        /// <summary>
        /// Raised on every balance change, with the reason attached.
        /// </summary>
        event Action<CoinBalanceChangedData> BalanceChanged;
        int CurrentBalance { get; }
        bool HasBonusToClaim { get; }
        /// <summary>
        /// Null when no next bonus time is known.
        /// </summary>
        TimeSpan? TimeTillNextBonus { get; }
        float? DailyBonusIntervalElapsed { get; }
        bool HasClaimedAdsBonus { get; }
        bool HasClaimedInstagramFollowBonus { get; }
        bool HasClaimedFacebookLikeBonus { get; }
        
        /// <summary>
        /// Consumes the balance by the cost, determines if the cost can be afforded first
        /// </summary>
        /// <param name="purchaseCost">Cost of item you want to buy</param>
        /// <param name="reason">The reason the players balance changed</param>
        /// <returns>Whether the cost could be afforded</returns>
        bool TryConsumeCost(int purchaseCost, BalanceChangeReason reason = BalanceChangeReason.Purchase);
        
        /// <summary>
        /// Determines whether the local balance can afford the cost
        /// </summary>
        /// <param name="cost">The cost to test</param>
        /// <returns>Whether the cost could be afforded</returns>
        bool CanAffordCost(int cost);

        /// <summary>
        /// Adds an amount to the local balance
        /// </summary>
        /// <param name="receivedBalance">The amount to add</param>
        /// <param name="reason">The reason the amount was added</param>
        void AddBalance(int receivedBalance, BalanceChangeReason reason);

        /// <summary>
        /// Resets the balance.
        /// </summary>
        void ClearBalance();
        /// <summary>
        /// wasDoubled marks a bonus that was doubled, for example by watching an ad.
        /// </summary>
        void ClaimDailyBonus(bool wasDoubled);
        void ClaimAdOffer(bool wasDoubled);
        /// <summary>
        /// The passenger bonus depends on both the number delivered and how long it took.
        /// </summary>
        void ClaimPassengerBonus(int passengersDelivered, float duration);
        
        /// <summary>
        /// Gets the coin setup for a purchase group.
        /// </summary>
        /// <returns>The coin setup for the group.</returns>
        /// <param name="group">Group.</param>
        CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group);
    }
}
