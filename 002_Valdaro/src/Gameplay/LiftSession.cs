/*
 * Holds mutable state for one lift's movement, docking and loading. It is built from fixed
 * constants, movement curves and the stage session. Every other field is public and starts at its
 * default, and the nullable values (DockingStartPos, LoadedBounds, SpeedOnLimitStart) stay null
 * until set. The class holds no behaviour, so whatever drives the lift reads and writes these
 * fields directly.
 */
using System.Collections.Generic;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [System.Serializable]
    public class LiftSession
    {
        public readonly IStageSession Session;
        public LiftConstants Constants { get; }
        public readonly LiftMovement Curves;

        public ILevel DockedLevel;
        public ILevel DockingLevel;
        /// <summary>
        /// The list reference cannot be replaced, but its contents can be changed freely.
        /// </summary>
        public readonly List<IPassenger> Passengers = new List<IPassenger>();
        public float DeltaTime;
        public float LastThrustSpeed;
        public float LimitSpeed;
        public float FreeFallTime;
        public float ActionDuration;
        public float Gravity;
        public MoveState State;
        public float LastGravity;
        public float ThrustSpeed;
        public float SpeedAtChange;
        public Vector3? DockingStartPos;
        public float DockingTime;
        public bool IsLoading;
        public int ReservedLoad;
        public bool IsInOutro;
        public Bounds? LoadedBounds;
        public float BoundsDiff;
        public float LastLoadingTime;
        public float UpperMargin;
        public float LowerMargin;
        public float LimitTime;
        public float? SpeedOnLimitStart;

        public LiftSession(LiftConstants constants, LiftMovement curves, IStageSession session)
        {
            Constants = constants;
            Curves = curves;
            Session = session;
        }
    }
}
