/*
 * Describes a running stage: its timers, thrust supply, lift, score bonuses and the chain of
 * objectives it moves through. Four properties track objectives: current, pending, previous and
 * one held for delayed destruction. SetupNextObjective returns a newly set up objective session,
 * and GetPreviousObjective and DestroyPreviousIfNeeded work on earlier ones. ThrustDepleted and
 * TimeDepleted are the session's two parameterless events, named for thrust and time running out.
 */
using System;
using System.Collections.Generic;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using Valdaro.Visuals;

namespace Valdaro.Gameplay
{
    public interface IStageSession : IGameComponent
    {
        event Action ThrustDepleted;
        event Action TimeDepleted;
        float ElapsedTime { get; }
        IObjectiveSession CurrentObjective { get; }
        bool IsRunning { get; }
        float SpeedMultiplier { get; }
        int HighestFloorWithArrivers { get; }
        LiftConstants LiftConstants { get; }
        PassengerConstants PassengerConstants { get; }
        float ScreenMultiplier { get; }
        ILift Lift { get; }
        /// <summary>
        /// State uses SessionState, with Running, Paused, Completed, Done and GameOver, next to the
        /// separate IsRunning, IsPaused and IsCompleted flags.
        /// </summary>
        SessionState State { get; }
        NorreVio CoroutineRunner { get; }
        float RemainingThrust { get; }
        Stage Stage { get; }
        float SpeedChangesMultiplier { get; }
        IGameCamera GameCamera { get; }
        float RemainingTimeInSeconds { get; }
        GameConstants Constants { get; }
        List<IPassenger> PassengersDelivered { get; }
        IUserSettings UserSettings { get; }
        IObjectiveSession PreviousObjective { get; }
        IObjectiveSession PendingObjective { get; }
        bool IsCompleted { get; }
        bool IsPaused { get; }
        bool IsInFirstObjective { get; }
        bool IsActive { get; }
        int DeadPassengers { get; }
        /// <summary>
        /// These four bonus values have the same names as those in IStageCompletedData, which also
        /// refers back to its IStageSession.
        /// </summary>
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }
        float Progression { get; }
        /// <summary>
        /// ReviveAttempts gives a single count, while GetReviveAttemptsForReason takes a FailReason
        /// and returns a count for it.
        /// </summary>
        int ReviveAttempts { get; }
        IObjectPoolHandler PoolHandler { get; }
        List<PassengerSetup> UnlockedPassengers { get; set; }
        List<PassengerVisuals> UnlockedPassengerVariations { get; set; }
        IGift AwardedGift { get; }
        bool GiftWasDoubled { get; }
        bool HasTimeLimit { get;  }
        bool HasLiftLimit { get; }
        PickupHolder[] PickupHolders { get; set; }
        IObjectiveSession DelayedDestroyObjective { get; }
        AnalyticsManager AnalyticsHandler { get; }
        /// <summary>
        /// Nullable: no value means no fixed spawn interval is set.
        /// </summary>
        float? FixedSpawnInterval { get; }

        /// <summary>
        /// Consumes the time of thrust usage.
        /// </summary>
        /// <param name="deltaTime">Time in seconds since last update</param>
        void ConsumeThrust(float deltaTime);

        void PassengerDied(IPassenger passenger);
        void OutroCompleted(IGift gift, GiftPickupEventData eventData);
        /// <summary>
        /// setupFollowing and the user stats are passed in, and the objective session that was set
        /// up is returned.
        /// </summary>
        IObjectiveSession SetupNextObjective(bool setupFollowing, IUserStats userStats);
        /// <summary>
        /// refreshCountdown lets a caller advance the session by deltaTime without refreshing the
        /// countdown.
        /// </summary>
        void Refresh(float deltaTime, bool refreshCountdown);
        IObjectiveSession GetPreviousObjective(IObjectiveSession session);
        void ConfirmArrivers(IEnumerable<IPassenger> undocked, ILevel level);
        /// <summary>
        /// createLiftNow says whether the lift is built at once; CreateLift can be called later,
        /// and its objective session defaults to null.
        /// </summary>
        void UpdateLift(ILiftProfile newLift, ILiftUpgrade upgrades, bool createLiftNow);
        void CreateLift(IObjectiveSession objectiveSession = null);
        int CalcScoreForArrivers(int arrivalCount);
        void DestroyPreviousIfNeeded(IObjectiveSession prevObjective);
        void SetRemainingTime(float remainingTime);
        void SetRemainingLives(int remainingLives);
        /// <summary>
        /// AddThrustTime adds seconds of thrust, the opposite of ConsumeThrust, which uses up
        /// deltaTime.
        /// </summary>
        void AddThrustTime(float additionalTime);
        void HandleSpeedChange(IPickup pickup);
        /// <summary>
        /// HandleSpeedChange reacts to a pickup, and GetCurrentGameSpeed reports the speed,
        /// optionally inverted; invert defaults to false.
        /// </summary>
        float GetCurrentGameSpeed(bool invert = false);
        int GetReviveAttemptsForReason(FailReason reason);
    }
}
