/*
 * Holds one gift's serialized data: its id, scene prefab, collect effect prefab, trail, expiry
 * time in seconds, and a reward given as lift ids, coins or both. The id is exposed three ways,
 * through the public Id and two explicit interface members, and all of them read _id. HasLiftAward
 * and HasCoinAward derive from the award fields so callers can tell which reward is present. Clone
 * makes a shallow copy, so the _awardedLiftIds array and the referenced prefabs stay shared with
 * the original.
 */
using System;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core {
    [Serializable]
    public class Gift: IGift, IPickupBase, IUpdateable<Gift>
    {
        [SerializeField] [UsedImplicitly] private string _id;

        public int AwardedCoins => _awardedCoins;
        
        [SerializeField] [UsedImplicitly] private GameObject _prefab;

        [SerializeField] [UsedImplicitly] private GameObject _collectEffectPrefab;

        string IPickupBase.Id => _id;
        string IUpdateable<Gift>.Id => _id;

        [SerializeField] [UsedImplicitly] private Trail _trail;

        [Space]
        
        [Tooltip("How long should it be present in shaft before auto expiring?")]
        [SerializeField] [UsedImplicitly] private int _expiryInSeconds;

        [Tooltip("Award the first not owned lift of the following")]
        [SerializeField] [UsedImplicitly] [LiftId] private string[] _awardedLiftIds;

        [Tooltip("If true, we set the lift as current immediately when awarded")]
        [SerializeField] [UsedImplicitly] private bool _setAsCurrentLift = true;

        [Tooltip("Coins related to this gift, should be used if no lift is awarded")]
        [SerializeField] [UsedImplicitly] private int _awardedCoins;
        
        public string Id => _id;

        public string[] AwardedLiftIds => _awardedLiftIds;

        /// <summary>
        /// True only when the array exists and holds at least one id, so both null and empty count
        /// as no lift award.
        /// </summary>
        public bool HasLiftAward => _awardedLiftIds != null && _awardedLiftIds.Length > 0;

        /// <summary>
        /// Zero or negative coin counts both mean there is no coin award.
        /// </summary>
        public bool HasCoinAward => AwardedCoins > 0;

        public bool SetAsCurrentLift => _setAsCurrentLift;

        public int ExpiryInSeconds
        {
            get => _expiryInSeconds;
            set => _expiryInSeconds = value;
        }

        public GameObject Prefab
        {
            get => _prefab;
            set => _prefab = value;
        }

        public GameObject CollectEffectPrefab
        {
            get => _collectEffectPrefab;
            set => _collectEffectPrefab = value;
        }

        public Trail Trail
        {
            get => _trail;
            set => _trail = value;
        }
        /// <summary>
        /// Empty body, so an update through IUpdateable copies nothing from source and leaves this
        /// gift unchanged.
        /// </summary>
        public void ReadValues(Gift source) { }

        public Gift Clone()
        {
            return (Gift) MemberwiseClone();
        }
    }

}
