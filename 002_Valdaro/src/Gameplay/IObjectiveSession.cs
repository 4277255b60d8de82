/*
 * Defines one objective's session on top of IGameComponent: its Objective, levels, platforms,
 * elapsed time, lives, dead passengers, requirements and completion flags. Members cover building
 * with CreateLevel and InstantiationComplete, activation with a life count, Refresh with a time
 * step, passenger reports, and ActivatePowerUp, which returns the running IInGamePowerUp.
 */
using System;
using System.Collections.Generic;

using Valdaro.Core;

using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IObjectiveSession : IGameComponent 
    {
        Objective Objective { get; }

        List<ILevel> Levels { get; }
        List<IPlatform> Platforms { get; }

        float ElapsedTime { get; }

        bool HasAllRequirementsFulfilled { get; }

        IObjectiveFailedData FailedData { get; }
        bool WasRevived { get; }
        bool WasRestarted { get; }
        int DeadPassengers { get; }
        IReviveData ReviveData { get; }
        string Id { get; }
        int RemainingLives { get; }
        /// <summary>
        /// RootObject is the only settable property in this interface.
        /// </summary>
        Transform RootObject { get; set; }

        /// <summary>
        /// RemainingRequirements maps each ObjectiveItem to an integer count.
        /// </summary>
        Dictionary<ObjectiveItem, int> RemainingRequirements { get; }

        bool IsLastObjective { get; }
        bool IsDestroyed { get; }
        bool HasFixedMovement { get; }
        ObjectiveItem[] ActiveObjectiveItems { get; }
        ObjectiveItem[] CompletedObjectiveItems { get; }
        List<IPassenger> Arrivers { get; }

        bool IsBuilt { get; }

        float RootObjectOffset { get; }
        float Height { get; }
        bool IsCompleted { get; }
        List<ObjectiveItem> Requirements { get; }
        bool IsActiveAndRunning { get; }
        bool InstantiationIsComplete { get; }
        int PlatformPassengers { get; }
        string StageObjectiveId { get; }

        event Action<IPassenger> PassengerTapped;
        void Refresh(float deltaTime, bool isCurrentObjective);
        void ConfirmArrivers(IEnumerable<IPassenger> undocked);
        void PassengerDied(IPassenger passenger);
        void CreateLevel(IPlatform left, IPlatform right, int levelInTower);
        void Activate(int lives);
        IPlatform FindHighestPlatformOfColor(IColorProfile profile);
        void PassengerSpawned(IPassenger passenger);
        bool CanSpawnPassenger(ObjectiveItem objectiveItem);
        bool HasAnyActivePassenger();
        /// <summary>
        /// Because liftPassengers is params, callers may pass any number of lift passengers;
        /// passing none gives an empty array.
        /// </summary>
        bool HasRequirementFulfilledForPassenger(IPassenger passenger, params IPassenger[] liftPassengers);
        void Hibernate();
        void SetRemainingLives(int remainingLives);
        /// <summary>
        /// When omitted, platformCap defaults to -1. As with any C# optional parameter, that value
        /// is fixed at each call site when the caller compiles.
        /// </summary>
        void ShufflePlatforms(int platformCap = -1);
        void InstantiationComplete();
        IInGamePowerUp ActivatePowerUp(IPowerUp powerUp);
        bool HasAnyRunningPowerUpOfType(IPowerUp powerUp);
    }
}
