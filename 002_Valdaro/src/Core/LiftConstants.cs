/*
 * Holds lift settings shared by all lifts: unload text colours, default capacity and speed,
 * docking distance, movement tuning values, boarding interval, vertical limits and the upgrade
 * cost tables. Most values are serialized fields with defaults, exposed through properties, and
 * several of those properties can be overwritten at runtime. The two cost methods add the
 * requested number of upgrade steps to a lift's current total and use the result as an index into
 * the matching cost array.
 */
using System;
using Fox;
using JetBrains.Annotations;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
    [Serializable]
    public class LiftConstants
    {
        #region Constants

        [SerializeField] [UsedImplicitly] private Color _perfectUnloadTextColor;
        [SerializeField] [UsedImplicitly] private Color _defaultUnloadTextColor;

        public Color PerfectUnloadTextColor => _perfectUnloadTextColor;

        public Color DefaultUnloadTextColor => _defaultUnloadTextColor;

        #endregion

        public int DefaultLiftCapacity => _defaultLiftCapacity;

        public int DefaultLiftSpeed
        {
            get => _defaultLiftSpeed;
            set => _defaultLiftSpeed = value;
        }

        [SerializeField] [UsedImplicitly] private float _dockingDistance = 0.15f;
        
        public float DockingDistance => _dockingDistance;

        /// <summary>
        /// Movement tuning values; nothing in this class reads them except the properties that
        /// expose them.
        /// </summary>
        [SerializeField] private float _maxSpeed = 0.5f;
        [SerializeField] private float _accelerationMaxTime = 1f;
        [SerializeField] private float _deccelerationMaxTime = 1f;
        [SerializeField] private float _gravity = 0.2f;
        [SerializeField] private float _maxGravity = 0.9f;
        [SerializeField] private float _maxSpeedForDocking = 1f;
        [SerializeField] [UsedImplicitly] private float _boardingInterval = 0.5f;
        /// <summary>
        /// Indexed by target level, so entry i is the price of reaching level i. With the default
        /// table, levels 0 to 2 are free, then 40, 80 and 120, and from 320 onward each price
        /// doubles.
        /// </summary>
        [SerializeField] [UsedImplicitly] private int[] _costPerSpeedUpgrade = new[]
            {0, 0, 0, 40, 80, 120, 320, 640, 1280, 2560, 5120};
        [SerializeField] [UsedImplicitly] private int[] _costPerCapacityUpgrade = new[]
            {0, 0, 0, 40, 80, 120, 320, 640, 1280, 2560, 5120};
        
        /// <summary>
        /// The default of 10 matches the last index of the default 11-entry cost tables.
        /// </summary>
        [SerializeField] [UsedImplicitly] private int _maxSpeedLevel = 10;
        [SerializeField] [UsedImplicitly] private int _maxCapacityLevel = 10;
        /// <summary>
        /// Default vertical bounds for lift travel; the upper limit defaults to a negative value.
        /// </summary>
        [SerializeField] [UsedImplicitly] private float _defaultLiftUpperLimit = -0.5f;
        [SerializeField] [UsedImplicitly] private float _defaultLiftLowerMargin = 0.1f;
        [SerializeField] [UsedImplicitly] private float _limitSpeedMultiplier = 3f;
        [SerializeField] [UsedImplicitly] private float _limitSpeedRefDistance = 0.5f;
        [SerializeField] [UsedImplicitly] private int _defaultLiftCapacity = 3;
        [SerializeField] [UsedImplicitly] private int _defaultLiftSpeed = 3;

        #region Public Accessors

        public float DefaultLiftLowerMargin => _defaultLiftLowerMargin;
        public float DefaultLiftUpperLimit => _defaultLiftUpperLimit;
        public int MaxCapacityLevel => _maxCapacityLevel;
        public int MaxSpeedLevel => _maxSpeedLevel;
        
        public float BoardingInterval
        {
            get => _boardingInterval;
            set => _boardingInterval = value;
        }

        public float MaxSpeedForDocking
        {
            get => _maxSpeedForDocking;
            set => _maxSpeedForDocking = value;
        }

        public float MaxSpeed {
            get => _maxSpeed;
            set => _maxSpeed = value;
        }

        public float AccelerationMaxTime {
            get => _accelerationMaxTime;
            set => _accelerationMaxTime = value;
        }

        public float DeccelerationMaxTime {
            get => _deccelerationMaxTime;
            set => _deccelerationMaxTime = value;
        }

        public float Gravity {
            get => _gravity;
            set => _gravity = value;
        }

        public float MaxGravity {
            get => _maxGravity;
            set => _maxGravity = value;
        }

        public int[] CostPerSpeedUpgrade {
            get => _costPerSpeedUpgrade;
            set => _costPerSpeedUpgrade = value;
        }

        public int[] CostPerCapacityUpgrade {
            get => _costPerCapacityUpgrade;
            set => _costPerCapacityUpgrade = value;
        }
        
        public float LimitSpeedRefDistance => _limitSpeedRefDistance;

        public float LimitSpeedMultiplier => _limitSpeedMultiplier;
        
        #endregion

        
        #region Methods
        
        /// <summary>
        /// Reads the cost at TotalCapacity + upgrade. For example, a lift at total capacity 4
        /// buying one step reads index 5 and costs 120. A level past the end of the table throws
        /// IndexOutOfRangeException, so the target level must stay within the array.
        /// </summary>
        public int GetCapacityUpgradeCost(UserLift currentLift, int upgrade = 1)
        {
            // Zero or negative steps cost nothing and return before currentLift is touched.
            if (upgrade <= 0) return 0;
            var level = currentLift.TotalCapacity + upgrade;
            return CostPerCapacityUpgrade[level];
        }
        
        /// <summary>
        /// Applies the same rule with TotalSpeed and the speed table. At total speed 9, asking for
        /// two steps reads index 11 and throws with the default 11-entry table.
        /// </summary>
        public int GetSpeedUpgradeCost(UserLift currentLift, int upgrade = 1)
        {
            if (upgrade <= 0) return 0;
            var level = currentLift.TotalSpeed + upgrade;
            return CostPerSpeedUpgrade[level];
        }

        #endregion

    }
}
