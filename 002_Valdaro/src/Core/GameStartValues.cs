/*
 * Serializable starting options that GameConstants exposes as StartValues: whether the tutorial
 * can be skipped, whether all lifts are unlocked, which lift ids start locked, and the starting
 * coin balance.
 */
using Fox.Configuration;
using Fox.Data;
using Valdaro.UI;
using UnityEngine;
using Valdaro.Services;

namespace Valdaro.Core {
    [System.Serializable]
    public class GameStartValues {
        #region Getters

        public bool AllowTutorialSkip => _allowTutorialSkip;

        /// <summary>
        /// Returns the serialized array itself, so a caller that changes its elements changes the
        /// stored data.
        /// </summary>
        public string[] LockedLifts => _lockedLifts;

        public bool UnlockAllLifts => _unlockAllLifts;

        public int InitialCoinBalance => _initialCoinBalance;
        #endregion

        [SerializeField] private bool _unlockAllLifts;
        [SerializeField] private int _initialCoinBalance;
        [SerializeField] [LiftId(null)] private string[] _lockedLifts;
        [SerializeField] private bool _allowTutorialSkip = false;
    }
}
