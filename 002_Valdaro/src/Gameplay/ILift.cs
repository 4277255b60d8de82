/*
 * Defines the lift contract on top of IGameComponent: profile and capacity data, current load and
 * passengers, position and speed, and four docking events. Movement goes through GoUp, GoDown,
 * HandleNoInput and Dock, and each of these takes a duration and a deltaTime. Passengers pass
 * through HasRoomFor, TryLoadPassengers, Load and Unload, and Disconnect returns a
 * LiftTransferData.
 */
using System;
using System.Collections.Generic;

using Fox.UI;

using Valdaro.Core;
using Valdaro.Visuals;

using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface ILift : IGameComponent
    {
        float TargetSpeed { get; }
        string LiftId { get; }
        bool IsDocked { get; }
        ILiftProfile Profile { get; }
        /// <summary>
        /// Passengers is typed as List&lt;IPassenger&gt;, so callers get list methods such as Add
        /// and Remove on the returned object.
        /// </summary>
        List<IPassenger> Passengers { get; }
        ILiftVisual Visual { get; }

        float Speed { get; }
        /// <summary>
        /// YPosition is the only settable property in this interface; every other lift property is
        /// read-only.
        /// </summary>
        float YPosition { get; set; }

        bool IsLimited { get; }
        Bounds Bounds { get; }
        bool IsDocking { get; }
        bool HasAnyRoom { get; }
        bool CanUndock { get; }
        int Capacity { get; }
        float TotalSpeed { get; }
        bool IsMovingIntoPosition { get; }
        bool IsHidden { get; }
        int CurrentLoad { get; }
        ILevel DockedLevel { get; }
        int RemainingCapacity { get; }

        void GoUp(float duration, float deltaTime);
        void GoDown(float duration, float deltaTime);
        void Dock(ILevel level, float duration, float deltaTime);
        bool HasRoomFor(IPassenger passenger);

        /// <summary>
        /// Refreshes the lift's location.
        /// </summary>
        void Refresh(float deltaTime);
        void Load(IPassenger passenger);
        /// <summary>
        /// Unload takes a dictionary from platform to passenger list, so arrivals are grouped per
        /// platform.
        /// </summary>
        void Unload(IDictionary<IPlatform, List<IPassenger>> arrivers);

        void HandleNoInput(float duration, float deltaTime);
        void PrepareForNewObjective();

        void DrawGUI();
        /// <summary>
        /// The four docking events, Docked, Undocked, DockingStarted and DockingAborted, each pass
        /// the lift and the level as arguments.
        /// </summary>
        event Action<ILift, ILevel> Docked;
        event Action<ILift, ILevel> Undocked;
        event Action<ILift, ILevel> DockingStarted;

        void TryLoadPassengers(IPassenger[] waitingPassengers);
        event Action<ILift, ILevel> DockingAborted;
        void ThrustDepleted();
        void CompleteOutro();

        void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float delay);

        void HandleSpeedChanged(bool anySpeedChangeActive, float changeMultiplier);

        void GiftSequenceStarted();

        LiftTransferData Disconnect();
    }
}
