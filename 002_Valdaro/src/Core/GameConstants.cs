using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using Valdaro.UI;
using JetBrains.Annotations;
using UnityEngine;
using Valdaro.Services;

namespace Valdaro.Core {
    //Global Constants
    [System.Serializable]
    public class GameConstants : ContentLibrary {
        public const float EndOfPlatform = 1.42f;
        public const float StartOfShaft = 1.1f;
        public const float ExitLiftMinDistance = 1.1f;

        #region GETTERS
        public int MaxPassengerTypesPerObjective {
            get { return _maxPassengerTypesPerObjective; }
        }

        public CheckpointMode CheckpointMode {
            get { return _checkpointMode; }
        }
        public GameStartValues StartValues {
            get { return _startValues; }
        }
        public float MinXPosForConfused {
            get { return _minXPosForConfused; }
        }
        public ScoreBonusValues ScoreBonuses => _scoreBonuses;
        public int MinutesBetweenAppSessions => _minutesBetweenAppSessions;
        public int ScoreCalcRefTime => _scoreCalcRefTime;
        public float HoursBetweenBonuses => _hoursBetweenBonuses;
        public float GameSpeedMultiplier { get { return _gameSpeedMultiplier; } set { _gameSpeedMultiplier = value; } }
        public float InvertedGameSpeedMultiplier => 1f / _gameSpeedMultiplier;
        public float DifficultyMultiplier => _difficultyMultiplier;
        public float InvertedDifficultyMultiplier => 1f / _difficultyMultiplier;
        public int DailyBonusCoins => _dailyBonusCoins;
        public int CoinsGivenOnShare => _coinsGivenOnShare;
        public int SpinWheelCost => _spinWheelCost;
        public int AdOfferCoinsGiven => _adOfferCoinsGiven;
        public int FacebookConnectionBonusCoins => CoinSetups.First(s => s.Group == CoinPurchaseGroup.FacebookConnect).Coins;
        public int MaxRevivesUsingAds => _maxRevivesUsingAds;
        public int MaxRevivesUsingCoins => _reviveTimeAttemptCosts.Length;
        public int[] ReviveTimeAttemptCosts => _reviveTimeAttemptCosts;
        public int FacebookScoresRefreshInterval => _facebookScoresRefreshInterval;
        public int[] ReviveLivesAttemptCosts => _reviveLivesAttemptCosts;
        public int DefaultObjectiveWeight => _defaultObjectiveWeight;
        public List<CoinGroupSetup> CoinSetups => _coinSetups;
        public bool PassengersRunFromStart => _passengersRunFromStart;
        public bool UseAdsOnStageComplete => _useAdsOnStageComplete;
        public bool UseAdsEveryXPlay => _useAdsEveryXPlay;
        public bool UseAdsEveryXRestart => _useAdsEveryXRestart;
        public bool UseSlappyAds => _useSlappyAds;
        public bool BypassHasCompletedAllStages {
            get { return _bypassHasCompletedAllStages; }
            set { _bypassHasCompletedAllStages = value; }
        }

        public bool IsReleaseBuild {
#if RELEASE_BUILD
            get { return true; }
#else
            get { return false; }
#endif
        }
        #endregion

        private void OnDisable() {
            _gameSpeedMultiplier = 1.2f;
        }

        [SerializeField] private float _difficultyMultiplier = 1f;
        [SerializeField] private float _gameSpeedMultiplier = 1.2f;
        [SerializeField] private float _reviveLivesAttemptMultiplier = 1.25f;
        [SerializeField] private float _reviveTimeAttemptMultiplier = 1.25f;
        [SerializeField] private int _maxRevivesUsingAds = 1;
        [SerializeField] private int _facebookScoresRefreshInterval = 60;
        [SerializeField] private int _dailyBonusCoins = 15;
        [SerializeField] private int _coinsGivenOnShare = 10;
        [SerializeField] private int _spinWheelCost = 100;
        [SerializeField] private int _adOfferCoinsGiven = 40;
        [SerializeField] private int _defaultObjectiveWeight = 4;
        [SerializeField] private float _hoursBetweenBonuses = 24f;
        [SerializeField] private int _scoreCalcRefTime = 10000;
        [SerializeField] private int _minutesBetweenAppSessions = 120;
        [SerializeField] private float _minXPosForConfused = 2.5f;
        [SerializeField] private bool _passengersRunFromStart = true;
        [SerializeField] private bool _useAdsOnStageComplete = true;
        [SerializeField] private bool _useAdsEveryXRestart = true;
        [SerializeField] private bool _useAdsEveryXPlay = true;
        [SerializeField] private bool _useSlappyAds = true;

        //Lists to serialize
        [SerializeField] private int[] _reviveLivesAttemptCosts;
        [SerializeField] private int[] _reviveTimeAttemptCosts;
        [SerializeField] private List<ReviveSettings> _reviveSettings;
        [SerializeField] private List<CoinGroupSetup> _coinSetups;
        [SerializeField] private int _maxPassengerTypesPerObjective = 5;
        [SerializeField] private ScoreBonusValues _scoreBonuses;
        [SerializeField] private GameStartValues _startValues;
        [SerializeField] private CheckpointMode _checkpointMode;
        [SerializeField] private bool _bypassHasCompletedAllStages;

        [System.Serializable]
        public class ScoreBonusValues {
            public int NoDeadBonus => _noDeadBonus;
            public int HighestFloor => _highestFloor;
            public int PassengerDelivered => _passengerDelivered;
            public int PassengerDied => _passengerDied;

            [SerializeField] private int _highestFloor = 1000;
            [SerializeField] private int _passengerDelivered = 250;
            [SerializeField] private int _passengerDied = -250;
            [SerializeField] private int _noDeadBonus = 1000;
        }

        [System.Serializable]
        public class ReviveSettings {
            public ReviveMethod Method => _method;
            public int LivesGained => _livesGained;
            public bool RestoreLives => _restoreLives;
            public int SecondsGained => _secondsGained;

            [SerializeField] private ReviveMethod _method;
            [SerializeField] private int _livesGained;
            [SerializeField] private bool _restoreLives = true;
            [SerializeField] private int _secondsGained = 15;
        }

        /// <summary>
        /// Returns the seconds that this reviving method gives back.
        /// </summary>
        public int GetSecondsForReviveMethod(ReviveMethod method) {
            return _reviveSettings.First(rs => rs.Method == method).SecondsGained;
        }

        /// <summary>
        /// Returns the lives that this reviving method gives back. This method will automatically check if the method should restore all lives, if so, then the value returned will be based on the objective.
        /// </summary>
        public int GetLivesForReviveMethod(ReviveMethod method, Objective objective) {
            var revive = _reviveSettings.First(rs => rs.Method == method);
            return revive.RestoreLives ? objective.MaximumDeathCount : revive.LivesGained;
        }

        /// <summary>
        /// Finds an existing coins setup. For a reference of which setups are available check the UI under "Coin Setups".
        /// </summary>
        public CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group) {
            return CoinSetups.First(s => s.Group == group);
        }

        /// <summary>
        /// Finds properties for coin purchase items by their in game store ID.
        /// </summary>
        public CoinGroupSetup GetCoinsForProductId(string id) {
            return CoinSetups.FirstOrDefault(s => s.StoreId == id);
        }

        /// <summary>
        /// Calculates how many coins a player will need to pay to use a revive on a certain attempt count. If the attempt value is bigger than the total reviving cost list count, the cost will be calculated using a multiplier setup in this constants.
        /// </summary>
        /// <param name="attempts">Basically how many revives has a user already used.</param>
        public int GetCostForRevive(FailReason failReason, int attempts) {
            var costList = failReason == FailReason.TimeDepleted ? _reviveTimeAttemptCosts : _reviveLivesAttemptCosts;
            if (attempts < costList.Length) {
                return costList[attempts];
            }

            var currentAttempt = costList.Length;
            var currentCost = costList.Last();
            var costMultiplier = failReason == FailReason.TimeDepleted ? _reviveTimeAttemptMultiplier : _reviveLivesAttemptMultiplier;
            while (currentAttempt <= attempts) {
                currentCost = Mathf.RoundToInt(costMultiplier * currentCost);
                currentAttempt++;
            }
            return currentCost;
        }
    }
}
