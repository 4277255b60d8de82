/*
 * Drives the lift's on-screen side: setup for play or menu, thrust, gravity and docking
 * animations, load display, seating, and moving into position between objectives. It takes the
 * lift and stage session in Setup and reacts to speed changes, depleted thrust and disconnection.
 */
using DG.Tweening;
using Fox.UI;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Visuals
{
    public interface ILiftVisual : IGameComponent
    {
        Transform Transform { get; }
        GameObject GameObject { get; }
        float Height { get; }
        Bounds Bounds { get; }
        bool IsMovingIntoPosition { get; }
        void Setup(ILift lift, IStageSession stageSession);
        void SetupForMenu();

        void HandleUpThrust(float duration);
        void HandleDownThrust(float duration);
        /// <summary>
        /// This overload takes the passengers as an array plus loadChange; the other takes them as
        /// an IEnumerable without a change count.
        /// </summary>
        void UpdateLoad(int load, int capacity, IPassenger[] passengers, int loadChange);
        void Move(float y);
        void HandleConfirmedDocking(ILevel level);
        void HandleGravity(float duration);
        void HandleDocking(float duration, ILevel level);
        void PrepareForNewObjective();
        void AssignVisualSeat(IPassengerVisual visual, int currentLoad);
        void UpdateLoad(int currentLoad, int capacity, System.Collections.Generic.IEnumerable<IPassenger> existingPassengers );
        void ThrustDepleted();
        void PlaySelectAnimation();
        void DeSelectInMenu();
        void ShowMoveUpArrow();
        void HideMoveUpArrow();

        /// <summary>
        /// Mutes in game sounds production. Used on last stage before fadeout to main menu.
        /// </summary>
        void Mute();
        
        /// <summary>
        /// levelParent is a Transform like IStageVisualsHandler.LevelParent; the move uses the
        /// given TweenSetup, target height and delay.
        /// </summary>
        void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float delay);
        void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier);
        /// <summary>
        /// Takes LiftTransferData, the same type IReviveData carries.
        /// </summary>
        void Disconnect(LiftTransferData data);
    }
}
