/*
 * Groups the AnimationCurves that shape lift motion: thrust up and down, their falloffs, docking,
 * gravity falloff and a screen limit curve. Each curve is serialized for editing and exposed
 * read-only. LiftLibrary holds one instance of this class as its Curves.
 */
using System;
using Fox;
using JetBrains.Annotations;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
    [Serializable]
    public class LiftMovement
    {
        // Thrust up
        [SerializeField] [UsedImplicitly] private AnimationCurve _thrustUp;
        // Thrust down
        [SerializeField] [UsedImplicitly] private AnimationCurve _thrustDown;
        [SerializeField] [UsedImplicitly] private AnimationCurve _thrustUpFalloff;
        [SerializeField] [UsedImplicitly] private AnimationCurve _thrustDownFalloff;
        [SerializeField] [UsedImplicitly] private AnimationCurve _docking;
        [SerializeField] [UsedImplicitly] private AnimationCurve _gravityFalloff;
        [SerializeField] [UsedImplicitly] private AnimationCurve _screenLimitCurve;

        public AnimationCurve Docking => _docking;

        public AnimationCurve ThrustUpFalloff => _thrustUpFalloff;

        public AnimationCurve ThrustDownFalloff => _thrustDownFalloff;

        public AnimationCurve ThrustDown => _thrustDown;

        public AnimationCurve ThrustUp => _thrustUp;

        public AnimationCurve GravityFalloff => _gravityFalloff;


        public AnimationCurve ScreenLimitCurve => _screenLimitCurve;
    }
}
