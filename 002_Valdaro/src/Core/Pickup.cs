/*
 * Serialized settings for one pickup kind. They cover spawning (frequency range, count cap,
 * minimum spacing, expiry), coin, life, thrust, speed-change and extra-second values, an active
 * duration, and the prefabs and trail that show it. The derived flags treat zero values as
 * switched off. ReadValues copies the four reward values from another entry, and Clone makes a
 * shallow copy.
 */
using System;
using Fox.Helpers;
using Valdaro.Visuals;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core
{
    [System.Serializable]
    public class Pickup : IUpdateable<Pickup>, IPickup
    {
        [SerializeField]
        private string _id;

        [SerializeField]
        private PickupType _type;

        [SerializeField]
        private string _groupId;

        [SerializeField]
        private int _expiryInSeconds;

        [SerializeField]
        private IntRange _spawnFrequency;

        [SerializeField]
        private int _maxPickupCount;

        [SerializeField]
        private bool _spawnCapIsPerSession;

        [SerializeField]
        private int _minSecondsBetweenSpawns;
        
        /// <summary>
        /// FormerlySerializedAs lets data saved under the field name _speedChangeDuration load into
        /// this field; new entries start at 10.
        /// </summary>
        [FormerlySerializedAs("_speedChangeDuration")]
        [SerializeField]
        private float _activeDuration = 10f;

        [SerializeField]
        private int _coins;

        [SerializeField]
        private int _lives;

        [SerializeField]
        private int _thrustSeconds;

        [SerializeField]
        private int _speedChangePercentage;
        
        [SerializeField]
        private int _extraSeconds;

        [SerializeField]
        private GameObject _prefab;

        [SerializeField]
        private GameObject _collectEffectPrefab;

        [SerializeField]
        private Trail _trail;

        public int MinSecondsBetweenSpawns => _minSecondsBetweenSpawns;

        public bool AllowsGiftCodeSharing => _type == PickupType.GiftSharing;

        /// <summary>
        /// A spacing of 0 or less means no minimum gap; a value of 5, for example, turns the gap
        /// on.
        /// </summary>
        public bool HasSessionMinSpacing => _minSecondsBetweenSpawns > 0;
        public int ExtraSeconds { get => _extraSeconds; set => _extraSeconds = value; }
        public float ActiveDuration { get => _activeDuration; set => _activeDuration = value; }
        public int MaxPickupCount { get => _maxPickupCount; set => _maxPickupCount = value; }
        public PickupType Type => _type;

        public IntRange SpawnFrequency { get => _spawnFrequency; set => _spawnFrequency = value; }
        public int Coins { get => _coins; set => _coins = value; }
        public int Lives { get => _lives; set => _lives = value; }
        public int ThrustSeconds { get => _thrustSeconds; set => _thrustSeconds = value; }
        public int SpeedChangePercentage { get => _speedChangePercentage; set => _speedChangePercentage = value; }
        /// <summary>
        /// A MaxPickupCount of 0 or below means no cap. HasSessionSpawnCap also needs
        /// _spawnCapIsPerSession, so a cap of 3 with that flag off counts as capped but not per
        /// session.
        /// </summary>
        public bool HasSpawnCap => MaxPickupCount > 0;
        public int ExpiryInSeconds { get => _expiryInSeconds; set => _expiryInSeconds = value; }
        public GameObject Prefab { get => _prefab; set => _prefab = value; }
        public GameObject CollectEffectPrefab { get => _collectEffectPrefab; set => _collectEffectPrefab = value; }
        public Trail Trail { get => _trail; set => _trail = value; }

        public string Id => _id;

        public string GroupId => _groupId;

        public bool HasSessionSpawnCap => HasSpawnCap && _spawnCapIsPerSession;

        public override string ToString() => Id;

        /// <summary>
        /// Copies only Coins, Lives, ThrustSeconds and SpeedChangePercentage; the id, type, spawn
        /// settings, durations, ExtraSeconds and visuals stay as they were.
        /// </summary>
        public void ReadValues(Pickup source) {
            Coins                 = source.Coins;
            Lives                 = source.Lives;
            ThrustSeconds         = source.ThrustSeconds;
            SpeedChangePercentage = source.SpeedChangePercentage;
        }

        /// <summary>
        /// Shallow copy: the clone shares the prefab and collect-effect GameObject references with
        /// the original.
        /// </summary>
        public Pickup Clone() => (Pickup) MemberwiseClone();
    }
}
