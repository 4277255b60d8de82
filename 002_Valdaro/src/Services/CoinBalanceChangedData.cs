/*
 * Records one coin balance change for saving as JSON: the signed amount, the balance after it, the
 * reason, an optional duration and the UTC time of creation; the earlier balance is derived rather
 * than stored.
 */
using System;
using Newtonsoft.Json;

namespace Valdaro.Services
{
    [Serializable]
    public class CoinBalanceChangedData
    {
        [JsonProperty]
        public int BalanceChange { get; private set; }

        [JsonProperty]
        public DateTime TimeStamp { get; private set; }

        [JsonProperty]
        public BalanceChangeReason Reason { get; private set; }

        /// <summary>
        /// Derived from saved fields, e.g. NewBalance 120 and BalanceChange -30 give OldBalance
        /// 150.
        /// </summary>
        [JsonIgnore] public int OldBalance => NewBalance - BalanceChange;

        [JsonProperty]
        public int NewBalance { get; private set; }

        [JsonProperty]
        public float Duration { get; private set; }

        public CoinBalanceChangedData(int change, int newBalance, BalanceChangeReason reason, float duration = 1f)
        {
            NewBalance = newBalance;
            Reason = reason;
            TimeStamp = DateTime.UtcNow;
            BalanceChange = change;
            Duration = duration;
        }
    }
}
