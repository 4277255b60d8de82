/*
 * Serializable coin-purchase entry that GameConstants keeps in its CoinSetups list and looks up by
 * group or by store id.
 */
using System;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core {
    [Serializable]
    public class CoinGroupSetup {
        public string StoreTitle {
            get { return _storeTitle; }
            set { _storeTitle = value; }

        }

        public PriceTier PriceTier => _priceTier;

        public CoinPurchaseGroup Group => _group;
        public int Coins => _coins;

        /// <summary>
        /// GetCoinsForProductId matches on this value, so a _storePrefix of 3 is found under
        /// "coins3".
        /// </summary>
        public string StoreId => "coins" + _storePrefix;

        [SerializeField] private int _coins;
        [SerializeField] private int _storePrefix;
        [SerializeField] private CoinPurchaseGroup _group;
        [SerializeField] private PriceTier _priceTier;
        /// <summary>
        /// Keeps values saved under the old field name loading into _storeTitle.
        /// </summary>
        [FormerlySerializedAs("_storeDescription")] [SerializeField] private string _storeTitle;
    }
}
