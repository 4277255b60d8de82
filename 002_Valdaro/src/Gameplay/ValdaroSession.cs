/*
 * Runs one play session over a queue of stages. CreateNextStageSession dequeues the next stage,
 * wraps it in a StageSession and makes it current, keeping the former current stage as
 * PreviousStage. Score, bonuses, deaths and elapsed time are sums over every stage session created
 * so far. Ad revive limits count revives across all of those sessions. Members that dereference
 * CurrentStage, such as ProgressionInTower, StageUnlockStatus, SetLiftProfile and
 * CurrentReviveCost, need CreateNextStageSession to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [System.Serializable]
    public class ValdaroSession : IValdaroSession
    {
        /// <summary>
        /// Stages still to play. After they are dequeued, the same stages stay in _stages for the
        /// progress and unlock computations.
        /// </summary>
        private readonly Queue<Stage> _stageQueue;
        private readonly int _sessionNumber;
        private readonly Stage[] _stages;
        private ILiftProfile _liftProfile;
        private ILiftUpgrade _upgrades;
        private readonly Stage[] _stagesAlreadyPassed;
        private readonly IUserStats _userStats;
        private readonly List<IPickup> _confirmedPickups;

        public ValdaroSession(IGameManager manager, IEnumerable<Stage> stagesToPlay, IEnumerable<Stage> stagesAlreadyPassed, ILiftProfile liftProfile, ILiftUpgrade upgrades, IGameCamera camera, int sessionNumber)
        {
            GameCamera = camera;
            Constants = ContentManager.GameConstants;
            UserSettings = manager.Settings;
            GameBounds = manager.GameBounds;
            StageSessions = new List<StageSession>();
            _userStats = manager.UserStats;
            // Tutorial stages are dropped so they do not count as passed stages in progression.
            _stagesAlreadyPassed = stagesAlreadyPassed.Where(s => !s.IsTutorial).ToArray();
            _stages = stagesToPlay.ToArray();
            _liftProfile = liftProfile;
            _upgrades = upgrades;
            _stageQueue = new Queue<Stage>(_stages);
            _sessionNumber = sessionNumber;
            _confirmedPickups = new List<IPickup>();
        }

        /// <summary>
        /// Queue.Peek throws when no stages remain, so check HasMoreStages first.
        /// </summary>
        public Stage NextStage => _stageQueue.Peek();
        public IStageSession CurrentStage { get; private set; }
        /// <summary>
        /// Becomes true as soon as the last stage has been dequeued, even while that stage's
        /// session is still running.
        /// </summary>
        public bool IsCompleted => !_stageQueue.Any();

        public float ProgressionInTower
        {
            get
            {
                // Each non-tutorial stage, whether passed earlier or queued here, is worth 1/N of
                // the tower. Union removes stages that appear in both sets.
                var allStages = _stages.Union(_stagesAlreadyPassed).Where(s => !s.IsTutorial).ToArray();

                var levelIncrement = 1f / allStages.Length;
                // Example: 4 non-tutorial stages, 1 passed earlier, 1 completed here and a current
                // stage at progression 0.5 give 0.5*0.25 + 2*0.25 = 0.625. A completed current
                // stage adds no partial share, because the completed count already includes it.
                var progressionBetweenLevels = CurrentStage.IsCompleted ? 0 : CurrentStage.Progression * levelIncrement;
                var completedLevelsProgression = (_stagesAlreadyPassed.Length + Sessions.Count(s => !s.Stage.IsTutorial && s.IsCompleted)) * levelIncrement;
                return progressionBetweenLevels + completedLevelsProgression;
            }
        }

        public IStageSession PreviousStage { get; private set; }
        public float ElapsedTime => StageSessions.Sum(s => s.ElapsedTime);
        public Rect GameBounds { get; private set; }
        public IUserSettings UserSettings { get; private set; }
        public GameConstants Constants { get; private set; }
        public IGameCamera GameCamera { get; private set; }
        public LiftConstants LiftConstants => ContentManager.Lifts.Constants;
        public PassengerConstants PassengerConstants => ContentManager.Passengers.Constants;
        public NorreVio CoroutineRunner => Singleton<GameManager>.Instance;
        public bool HasMoreStages => _stageQueue.Any();
        public IEnumerable<IStageSession> CompletedSessions => StageSessions.Where(s => s.IsCompleted);
        public IEnumerable<IStageSession> Sessions => StageSessions;

        public int Score
        {
            get
            {
                // Returns 0 before the first stage session is created; after that the scores of
                // all stage sessions are summed.
                var currentSession = CurrentStage;
                if (currentSession == null)
                    return 0;

                return StageSessions.Sum(s => s.Score);
            }
        }

        /// <summary>
        /// Requires a current stage whose objective has failure data, and throws otherwise. The
        /// cost comes from the game constants for the fail reason and the stage's revive attempt
        /// count for that reason.
        /// </summary>
        public int CurrentReviveCost
        {
            get
            {
                if (CurrentStage == null)
                    throw new System.InvalidOperationException("Current stage is null when trying to revive. This should not happen.");

                if (CurrentStage.CurrentObjective == null)
                    throw new System.InvalidOperationException("Current objective is null when trying to revive. This should not happen.");

                if (CurrentStage.CurrentObjective.FailedData == null)
                    throw new System.InvalidOperationException("Current objective failed data is null when trying to revive. This should not happen.");
                
                var reason = CurrentStage.CurrentObjective.FailedData.Reason;
                var attempts = CurrentStage.GetReviveAttemptsForReason(reason);
                return Constants.GetCostForRevive(CurrentStage.CurrentObjective.FailedData.Reason, attempts);
            }
        }
        
        /// <summary>
        /// Coin revives have no cap here; only the ad method is capped.
        /// </summary>
        public bool CanReviveUsingCoins => true;
        private List<StageSession> StageSessions { get; set; }

        public Dictionary<string, bool> StageUnlockStatus
        {
            get
            {
                // Starts from the stored unlock state of this session's stages. ToDictionary
                // throws if two stages share an id.
                var statuses = _stages.ToDictionary(k => k.Id, v => _userStats.HasUnlockedStage(v));

                //upate status based on what has been played
                foreach (var session in Sessions)
                {
                    // Completing a stage in this session marks it unlocked even if the stored
                    // stats do not yet say so.
                    statuses[session.Stage.Id] |= session.IsCompleted;
                }

                //we need to check extras on top of the queue that could be done as bonus.
                var nextStage = _stageQueue.Any() ? _stageQueue.Peek() : null;
                // The next queued stage opens once the current one is completed. CurrentStage must
                // be non-null here whenever stages remain.
                if (nextStage != null && CurrentStage.IsCompleted)
                    statuses[nextStage.Id] = true; //allow replying it

                //also unlock current stage
                statuses[CurrentStage.Stage.Id] = true;

                return statuses;
            }
        }

        public int DeadPassengers => StageSessions.Sum(s => s.DeadPassengers);
        public int FloorBonus => StageSessions.Sum(s => s.FloorBonus);
        public int TimeBonus => StageSessions.Sum(s => s.TimeBonus);
        public int DeliveredPassengersBonus => StageSessions.Sum(s => s.DeliveredPassengersBonus);
        public int DeadPassengersBonus => StageSessions.Sum(s => s.DeadPassengersBonus);
        private int TotalNumberOfLevels => _stages.Sum(s => s.FloorCount);
        
        public bool CanShareGiftCode => _confirmedPickups.Any(p => p.AllowsGiftCodeSharing);

        public override string ToString() => $"Session {_sessionNumber}. Elapsed time: {ElapsedTime:f0}. Progression: {ProgressionInTower:f2}";

        /// <summary>
        /// The new lift is kept for stage sessions created later. The current stage takes it
        /// without building the lift immediately.
        /// </summary>
        public void SetLiftProfile(ILiftProfile newLift, ILiftUpgrade upgrades)
        {
            _liftProfile = newLift;
            _upgrades = upgrades;
            CurrentStage.UpdateLift(newLift, upgrades, createLiftNow: false);
        }

        public bool CanReviveUsingMethod(ReviveMethod method, FailReason failReason)
        {
            switch (method)
            {
                case ReviveMethod.WatchedAd:
                    return CanReviveUsingAds(failReason);
                case ReviveMethod.UseCoins:
                    return CanReviveUsingCoins;
            }

            // Any other revive method is refused.
            return false;
        }
        
        public bool CanReviveUsingAds(FailReason reason)
        {
            // Counts ad revives with the same fail reason across all stage sessions, so the cap
            // applies per reason. With a cap of 1, one earlier ad revive for a reason blocks
            // another for that reason but not for a different one.
            var totalConsumedFromAds = StageSessions.Sum(s => s.Revives.Count(r => r.Method == ReviveMethod.WatchedAd && r.FailReason == reason));
            return totalConsumedFromAds < Constants.MaxRevivesUsingAds;
        }

        public void ConfirmPickup(IPickup pickup)
        {
            _confirmedPickups.Add(pickup);
        }
        
        public IStageSession CreateNextStageSession(Objective lastPlayedObjective)
        {
            // Dequeue throws if no stages remain. PreviousStage is set before CurrentStage so that
            // it holds the stage being left.
            var nextStage = new StageSession(this, _stageQueue.Dequeue(), _liftProfile, _upgrades, GameCamera, lastPlayedObjective);
            StageSessions.Add(nextStage);
            PreviousStage = CurrentStage;
            CurrentStage = nextStage;
            return nextStage;
        }
    }
}
