/*
 * Animates one passenger through its PassengerState values. Setup ties it to a session, passenger,
 * platform and direction. Refresh takes a delta, the state and a wait time, and StateChanged gets
 * both new and old states. Movement steps take a frame delta, loading and seating link it to a
 * lift seat, and reactions cover panic, a neighbour's panic or death, freezing and celebration.
 */
using Fox.Helpers;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Audio;

namespace Valdaro.Visuals
{
    public interface IPassengerVisual : IGameComponent
    {
        Vector3 Position { get; }
        Transform Transform { get; }
        Vector3 LocalPosition{ get; }
        float ActualSpeed { get; }
        bool IsLoading { get; }
        Bounds Bounds { get; }
        Animator Animator { get; }
        bool IsDestroyed { get; }
        AudioSourcePool Audio { get; }
        IPassenger Passenger { get; }
        bool HasArrivedAtSeat { get; }

        /// <summary>
        /// Gets the offset of the seat the passenger is supposed to sit on.
        /// </summary>
        Vector3 SeatOffset { get; }

        void Setup(IStageSession session, IPassenger passenger, IPlatform platform, int direction);
        /// <summary>
        /// SetupForCelebration takes a profile and an audio mixer group instead of a passenger and
        /// platform.
        /// </summary>
        void SetupForCelebration(IStageSession stageSession, IPassengerProfile profile,
            AudioMixerGroup endSectionGroup, bool forEndScene);
        void Refresh(float deltaTime, PassengerState state, float waitTime);
        void Kill();
        void Freeze();
        void UnFreeze();
        /// <summary>
        /// Walk and Run take the passenger in front, while Exit and Leave take the platform
        /// instead.
        /// </summary>
        void Walk(float deltaTime, IPassenger passengerInFront);

        void Run(float deltaTime, IPassenger passengerInFront);
        void Enter(float deltaTime);
        void Exit(float deltaTime, IPlatform platform);
        void Leave(float deltaTime, IPlatform platform);
        void Load();
        void Unload(IPlatform platform);
        void WaitingStarted();
        void StateChanged(PassengerState newState, PassengerState oldState);
        void PrepareForBoarding(float deltaTime, bool reachedPlatformEnd);
        void UnsuccessfulBoarding(ILift lift);
        void Panic(float remaingTime);
        void ClosePassengerInPanic(IPassenger panicingPassenger);
        void ClosePassengerDied(IPassenger dyingPassenger);
        void TurnAndEnqueue(IPlatform platform);
        void Hibernate();
        /// <summary>
        /// AssignSeat takes the LiftSeat whose offset SeatOffset reports; HasArrivedAtSeat says
        /// whether it has been reached.
        /// </summary>
        void AssignSeat(LiftSeat liftSeat);
        void RefuseBoarding();
    }
}
