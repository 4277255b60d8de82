/*
 * Tracks one objective inside a stage session: it owns the objective's levels and keeps one
 * ObjectiveSessionData record per attempt. The newest record is the active one, and lives, deaths,
 * arrivals, timing, spawned passengers and power-ups are all read from and written to it. The
 * constructor creates the first attempt and, for Generated or Endless objectives, fills its
 * requirements. Restart appends a new attempt that carries those requirements over. Lifecycle
 * calls such as StartObjective, Revive, Restart, FinishObjective, ObjectiveFailed and Destroy
 * first update the active attempt, then forward to every level in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [Serializable]
    public class ObjectiveSession : IObjectiveSession, IGameComponent
    {
        /// <summary>
        /// Setup adds one record per attempt and nothing removes them, so earlier attempts stay
        /// available for PassengersDelivered and WasRestarted.
        /// </summary>
        private List<ObjectiveSessionData> _sessions = new List<ObjectiveSessionData>();
        private bool _isDestroyed;
        private IStageSession _session;
        /// <summary>
        /// Setup always points this at the last entry of _sessions, so it is non-null once the
        /// constructor has run.
        /// </summary>
        private ObjectiveSessionData _activeSession;
        /// <summary>
        /// Set true in the constructor and cleared only by Hibernate; IsActiveAndRunning also
        /// requires the stage session to be running.
        /// </summary>
        private bool _isActiveObjective;

        /// <summary>
        /// Flattens arrivers from every attempt, unlike Arrivers, which covers only the active
        /// attempt.
        /// </summary>
        [NotNull] public List<IPassenger> PassengersDelivered => _sessions.SelectMany(s => s.Arrivers).ToList();

        /// <summary>
        /// Maps each current requirement to the count still missing, judged against the active
        /// attempt's arrivers.
        /// </summary>
        [NotNull] public Dictionary<ObjectiveItem, int> RemainingRequirements => Requirements.ToDictionary(k => k,
            item => item.Remaining(_activeSession.Arrivers));

        [NotNull] public string Id => Objective.Id;

        /// <summary>
        /// NumberOfLives holds the allowance plus the deaths at the time SetRemainingLives ran, so
        /// subtracting deaths gives lives left. For example, an allowance of 3 with 2 dead stores
        /// 5, and one more death leaves 5 - 3 = 2.
        /// </summary>
        public int RemainingLives => _activeSession.NumberOfLives - _activeSession.DeadPassengers;

        public int DeadPassengers => _activeSession.DeadPassengers;

        public Transform RootObject { get; set; }

        public bool IsDestroyed => _isDestroyed;

        public bool InstantiationIsComplete => _activeSession != null && _activeSession.InstantiationIsComplete;
        public bool IsLastObjective { get; private set; }
        public bool HasFixedMovement => Objective.FixedTransitionMovement > 0;
        public Objective Objective { get; private set; }
        public List<ILevel> Levels { get; private set; }

        [NotNull] public List<IPlatform> Platforms => Levels.SelectMany(l => l.Platforms).ToList();

        public int PlatformPassengers => Levels.Sum(l => l.Passengers.Count());

        public string StageObjectiveId { get; private set; }
        public event Action<IPassenger> PassengerTapped;
        public event Action<IPlatform> PlatformTapped;

        public float ElapsedTime
        {
            get
            {
                // Returns 0 before StartObjective, the live session clock minus start while
                // running, and a frozen span once EndTime is set. For example, start 10 and clock
                // 25 give 15; start 10 and end 30 give 20.
                if (!_activeSession.StartTime.HasValue)
                {
                    return 0;
                }

                if (!_activeSession.EndTime.HasValue)
                {
                    return _session.ElapsedTime - _activeSession.StartTime.Value;
                }

                return _activeSession.EndTime.Value - _activeSession.StartTime.Value;
            }
        }

        public bool HasAllRequirementsFulfilled => Requirements.All(o => o.IsFulfilled(_activeSession.Arrivers));

        public IObjectiveFailedData FailedData => _activeSession.FailedData;

        public bool WasRevived => _activeSession.RevivedAt.HasValue;

        public IReviveData ReviveData => _activeSession.ReviveData;

        /// <summary>
        /// True once Restart has added at least a second attempt record.
        /// </summary>
        public bool WasRestarted => _sessions.Count > 1;

        [NotNull] public ObjectiveItem[] ActiveObjectiveItems => Requirements
            .Where(o => !o.IsFulfilled(_activeSession.Arrivers)).ToArray();

        [NotNull] public ObjectiveItem[] CompletedObjectiveItems => Requirements
            .Where(o => o.IsFulfilled(_activeSession.Arrivers)).ToArray();

        [NotNull] public List<IPassenger> Arrivers => _activeSession.Arrivers;

        public bool IsBuilt => RootObject != null;
        /// <summary>
        /// Reads RootObject directly, so it needs IsBuilt to be true.
        /// </summary>
        public float RootObjectOffset => RootObject.position.y;
        /// <summary>
        /// For example, 4 floors with a level height of 2.5 give a height of 10.
        /// </summary>
        public float Height => Objective.NumberOfFloors * ContentManager.Stages.Constants.LevelHeight;

        /// <summary>
        /// The &amp;&amp; binds first, so this is true when all requirements are met or the active
        /// attempt is flagged completed.
        /// </summary>
        public bool IsCompleted =>
            HasAllRequirementsFulfilled || _activeSession != null && _activeSession.IsCompleted;

        /// <summary>
        /// Generated and Endless modes read per-attempt lists that the constructor fills on the
        /// first attempt; Restart carries the list over to the new ObjectiveSessionData.
        /// </summary>
        public List<ObjectiveItem> Requirements
        {
            get
            {
                // Static objectives share the list on Objective. Generated and Endless objectives
                // read the active attempt's own list. Any other mode throws.
                switch (Objective.GenerationMode)
                {
                    case ObjectiveRequirementMode.Static:
                        return Objective.Requirements;
                    case ObjectiveRequirementMode.Generated:
                    case ObjectiveRequirementMode.Endless:
                        return _activeSession.GeneratedRequirements;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool IsActiveAndRunning => _session.IsRunning && _isActiveObjective;

        public ObjectiveSession([NotNull] IStageSession session, [NotNull] Objective objective,
            List<PassengerSetup> allPassengers, bool isLast, IEnumerable<PassengerSetup> recentlyUnlocked)
        {
            Objective = objective;
            _session = session;
            _isActiveObjective = true;

            // A stage "A" and objective "B" give "A.B".
            StageObjectiveId = session.Stage.Id + "." + Objective.Id;
            Levels = new List<ILevel>();
            IsLastObjective = isLast;

            // Setup must run before the switch below, because it creates the _activeSession that
            // receives the generated requirements. Levels is still empty here, so Setup's level
            // loop does nothing. Static mode leaves GeneratedRequirements unset.
            Setup(session, objective);

            switch (objective.GenerationMode)
            {
                case ObjectiveRequirementMode.Generated:
                    _activeSession.GeneratedRequirements =
                        Objective.GenerateObjectiveRequirements(allPassengers, recentlyUnlocked);
                    break;
                case ObjectiveRequirementMode.Endless:
                    _activeSession.GeneratedRequirements = Objective.GenerateObjectiveRequirementsForEndlessMode();
                    break;
            }
        }

        public override string ToString()
        {
            return $"Session for objective {Objective}. Elapsed time: {ElapsedTime}";
        }

        private void Setup([NotNull] IStageSession session, [NotNull] Objective objective)
        {
            // Each call starts a fresh attempt, makes it active and clears the destroyed flag.
            // Existing levels are then handed the new attempt's ReviveData.
            _sessions.Add(new ObjectiveSessionData(session, objective));
            _activeSession = _sessions.Last();

            _isDestroyed = false;

            foreach (var level in Levels)
            {
                level.Revive(ReviveData);
            }
        }

        private void PlatformWasTapped(IPlatform platform)
        {
            PlatformTapped.SafeInvoke(platform);
        }

        private int CountActivePassengersOfType([NotNull] string profileId, [NotNull] string typeId)
        {
            var activeCount = 0;
            // Counts only passengers spawned in the active attempt that match both the colour
            // profile id and the type id and are still in an active state.
            foreach (var spawnedPassenger in _activeSession.SpawnedPassengers)
            {
                if (spawnedPassenger.Profile.Id != profileId ||
                    spawnedPassenger.Type.Id != typeId ||
                    !spawnedPassenger.IsInActiveState) continue;

                activeCount++;
            }

            return activeCount;
        }

        public void StartObjective([NotNull] IObjectiveSession session)
        {
            // Records the start on the session clock, which is the baseline ElapsedTime measures
            // from.
            _activeSession.StartTime = _session.ElapsedTime;

            foreach (var level in Levels)
            {
                level.StartObjective(session);
            }
        }

        public void Pause()
        {
            foreach (var level in Levels)
            {
                level.Pause();
            }
        }

        public void Resume()
        {
            foreach (var level in Levels)
            {
                level.Resume();
            }
        }

        public void Revive([NotNull] IReviveData data)
        {
            var lives = 0;

            // Lives are granted only when the failure was TooManyDead; any other reason revives
            // with 0 lives. FailedData must already have been recorded by ObjectiveFailed.
            switch (FailedData.Reason)
            {
                case FailReason.TooManyDead:
                    lives = _session.Constants.GetLivesForReviveMethod(data.Method, Objective);
                    break;
            }

            _activeSession.Revive(lives, data);

            foreach (var level in Levels)
            {
                level.Revive(data);
            }
        }

        public void Restart()
        {
            // Captured before Setup replaces _activeSession. Otherwise the new attempt would start
            // without the generated requirements that Requirements reads.
            var generatedRequirements = _activeSession.GeneratedRequirements;
            Setup(_session, Objective);
            _activeSession.GeneratedRequirements = generatedRequirements;

            _activeSession.RestartedAt = _session.ElapsedTime;

            foreach (var level in Levels)
            {
                level.Restart();
            }
        }

        public void FinishObjective([NotNull] IObjectiveCompletedData data)
        {
            // Power-ups from the active attempt are removed before the end time is stamped and the
            // levels are told.
            foreach (var activatedPowerUp in _activeSession.ActivatedPowerUps)
            {
                activatedPowerUp.DestroyNow();
            }

            // Setting EndTime freezes ElapsedTime at this moment.
            _activeSession.EndTime = _session.ElapsedTime;

            foreach (var level in Levels)
            {
                level.FinishObjective(data);
            }
        }

        public void FinishStage([NotNull] IStageCompletedData data)
        {
            foreach (var activatedPowerUp in _activeSession.ActivatedPowerUps)
            {
                activatedPowerUp.DestroyNow();
            }

            _activeSession.EndTime = _session.ElapsedTime;

            foreach (var level in Levels)
            {
                level.FinishStage(data);
            }
        }

        public void ObjectiveFailed([NotNull] IObjectiveFailedData failedData)
        {
            foreach (var activatedPowerUp in _activeSession.ActivatedPowerUps)
            {
                activatedPowerUp.DestroyNow();
            }

            // Stored on the active attempt so that FailedData and a later Revive can read the
            // failure reason.
            _activeSession.FailedData = failedData;

            foreach (var level in Levels)
            {
                level.ObjectiveFailed(failedData);
            }
        }

        public void Destroy()
        {
            foreach (var activatedPowerUp in _activeSession.ActivatedPowerUps)
            {
                activatedPowerUp.DestroyNow();
            }

            foreach (var level in Levels)
            {
                level.Destroy();
            }

            // Requires RootObject to be set. The flag is raised only after the levels and the root
            // object have been destroyed.
            UnityEngine.Object.Destroy(RootObject.gameObject);

            _isDestroyed = true;
        }

        public void Refresh(float deltaTime, bool isCurrentObjective)
        {
            foreach (var level in Levels)
            {
                level.Refresh(deltaTime, isCurrentObjective);
            }
        }

        public void CreateLevel([CanBeNull] IPlatform left, [CanBeNull] IPlatform right, int levelInTower)
        {
            var level = new Level(_session, left, right, levelInTower);

            Levels.Add(level);
        }

        /// <summary>
        /// The lives carried over from the previous objective are set through SetRemainingLives.
        /// </summary>
        public void Activate(int lives)
        {
            SetRemainingLives(lives);
            foreach (var level in Levels)
            {
                level.Activate();
            }
        }

        [CanBeNull] public IPlatform FindHighestPlatformOfColor([NotNull] IColorProfile profile)
        {
            // Searches every level's platforms for the colour and returns the one on the highest
            // Level, or null when none has it.
            return Levels.SelectMany(l => l.Platforms).Where(l => l.HasColorPresent(profile))
                .OrderByDescending(p => p.Level).FirstOrDefault();
        }

        public void PassengerSpawned(IPassenger passenger)
        {
            _activeSession.SpawnedPassengers.Add(passenger);
        }

        public bool CanSpawnPassenger(ObjectiveItem objectiveItem)
        {
            // With no instance limit this always allows spawning. Otherwise, with a limit of 2 and
            // 2 matching active passengers, 2 < 2 is false and spawning is refused.
            return !objectiveItem.HasInstanceLimit ||
                   CountActivePassengersOfType(objectiveItem.PassengerColorId, objectiveItem.PassengerTypeId) <
                   objectiveItem.MaxActiveInstances;
        }

        public bool HasAnyActivePassenger()
        {
            foreach (var spawnedPassenger in _activeSession.SpawnedPassengers)
            {
                if (spawnedPassenger.IsInActiveState)
                {
                    return true;
                }
            }

            return false;
        }

        public void ConfirmArrivers(IEnumerable<IPassenger> undocked)
        {
            // Arrivers feed every fulfilment check for the active attempt, so adding here can
            // complete requirements.
            _activeSession.Arrivers.AddRange(undocked);
        }

        public void PassengerDied(IPassenger passenger)
        {
            // Each death lowers RemainingLives by one.
            _activeSession.DeadPassengers++;
        }

        public void SetRemainingLives(int remainingLives)
        {
            // Caps the allowance at Objective.MaximumDeathCount, then adds the current deaths so
            // RemainingLives equals the capped value. For example, 5 requested with a cap of 3 and
            // 1 dead stores 4.
            _activeSession.NumberOfLives = Math.Min(remainingLives, Objective.MaximumDeathCount) +
                                           _activeSession.DeadPassengers;
        }

        /// <summary>
        /// The default of -1 is passed straight through to the objective's platform colour
        /// randomiser.
        /// </summary>
        public void ShufflePlatforms(int platformCap = -1)
        {
            Objective.RandomizePlatformColors(Requirements, platformCap);
        }

        public bool HasRequirementFulfilledForPassenger(IPassenger passenger, params IPassenger[] liftPassengers)
        {
            // Union merges lift passengers with arrivers and drops duplicates. Only requirements
            // with the passenger's colour and type are checked, and if none match, All returns
            // true.
            var passengersAndArrivers = liftPassengers.Union(_activeSession.Arrivers).ToList();
            return Requirements
                .Where(r => r.PassengerColorId == passenger.Profile.Id && r.PassengerTypeId == passenger.Type.Id)
                .All(o => o.IsFulfilled(passengersAndArrivers));
        }

        public void Hibernate()
        {
            // Clearing the flag makes IsActiveAndRunning false. Platforms builds a new list from
            // the levels on each access.
            _isActiveObjective = false;
            foreach (var platform in Platforms)
            {
                platform.Hibernate();
            }
        }

        public IInGamePowerUp ActivatePowerUp(IPowerUp powerUp)
        {
            // The prefab is instantiated under RootObject, so it is removed when Destroy destroys
            // the root.
            var instantiate = UnityEngine.Object
                .Instantiate(powerUp.Prefab, RootObject)
                .GetComponent<PowerUpImplementation>();

            instantiate.Activate(_session, powerUp);
            // Tracked so that FinishObjective, FinishStage, ObjectiveFailed and Destroy can
            // destroy it at once.
            _activeSession.ActivatedPowerUps.Add(instantiate);

            return instantiate;
        }

        public bool HasAnyRunningPowerUpOfType(IPowerUp powerUp)
        {
            // Matches the power-up definition by reference and counts only instances that are
            // active or pending.
            return _activeSession.ActivatedPowerUps.Any(p =>
                ReferenceEquals(p.Type, powerUp) && p.IsActiveOrPending);
        }

        public void InstantiationComplete()
        {
            _activeSession.InstantiationIsComplete = true;
        }
    }
}
