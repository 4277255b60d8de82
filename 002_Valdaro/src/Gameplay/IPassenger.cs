/*
 * Defines a passenger on top of IGameComponent and IPassengerData: its state, wait timing,
 * platform, position and status flags, plus Died and StateChanged events. Setup binds it to a
 * platform, a stage session and a visual. Three Refresh overloads take a time step, and two of
 * them add neighbour, docking or platform context. Boarding runs through PrepareForBoarding,
 * LoadOntoLift, AbortBoarding or UnsuccessfulBoarding, and unloading runs through
 * UnloadOntoPlatform.
 */
using System;

using Valdaro.Core;
using Valdaro.Visuals;

namespace Valdaro.Gameplay
{
    public interface IPassenger : IGameComponent, IPassengerData
    {
        IPassengerVisual Visual { get; }
        bool HasTimedOut { get; }
        PassengerState State { get; }
        float Movement { get; }
        bool IsWaitingOrQueued { get; }
        float ElapsedWaitTime { get; }
        float ElapsedWaitPercent { get; }
        IPlatform Platform { get; }
        bool IsBoarding { get; }
        bool IsLoading { get; }
        bool IsReadyToBoard { get; }
        /// <summary>
        /// InPanicSince is a nullable float, so null is distinct from every time value, including
        /// zero.
        /// </summary>
        float? InPanicSince { get; }
        bool IsAboutToDie { get; }
        float XPosition { get; }
        bool IsConfused { get; }
        bool IsInActiveState { get; }

        event Action<IPassenger> Died;

        /// <summary>
        /// StateChanged passes the passenger and two PassengerState values.
        /// </summary>
        event Action<IPassenger, PassengerState, PassengerState> StateChanged;
        float Patience { get; }
        int SpawnNumber { get; }
        float WalkSpeed { get; }
        float RunSpeed { get; }

         bool IsFrozen { get; }

         bool IsDead { get; }

        void Setup(IPlatform platform, IStageSession session, IPassengerVisual visual, float endOfPlatform, int passengerNumber);
        void Refresh(float deltaTime, IPassenger passengerInFront, bool hasLiftDocked);
		void Kill();
		void Refresh(float deltaTime);
		void PrepareForBoarding(ILift lift);
		void LoadOntoLift(ILift lift);
		void UnloadOntoPlatform(IPlatform platform, bool isForcedUnload);
		void Refresh(float deltaTime, IPlatform platform);
		void AbortBoarding(ILift lift);
		void UnsuccessfulBoarding(ILift lift);
		void Panic();
		void ClosePassengerDied(IPassenger dyingPassenger);
		void ClosePassengerInPanic(IPassenger panicingPassenger);
		void ReAttachToPlatform(IPlatform platform);
		void TurnAndEnqueue(IPlatform platform);

         void Freeze(float freezeTime);
         void Unfreeze();

        /// <summary>
        /// The profile argument defaults to null when it is omitted.
        /// </summary>
        void RefusedBoarding(IPassengerProfile alreadyLoadedPassenger = null);
    }
}
