/*
 * Serializable enter-animation settings for a passenger: a name and number, a distance, a boarding
 * delay, a curve, and how the animation is driven. The fields are set in the inspector and exposed
 * read-only.
 */
using UnityEngine;
using System;
using JetBrains.Annotations;

namespace Valdaro.Core {
    [Serializable]
    public class PassengerAnimationData {   
        public string Name => _name;
        public int AnimationNumber => _animationNumber;
        public float CurrentDistance => _currentDistance;
        public float BoardingDelay => _boardingDelay;
        public AnimationCurve CurrentCurve => _currentEnterCurve;

        public EnterAnimationType Type => _type;

        /// <summary>
        /// UsedImplicitly tells JetBrains code analysis that these fields are assigned by Unity
        /// serialization, so they are not reported as never assigned.
        /// </summary>
        [UsedImplicitly]  [SerializeField] private EnterAnimationType _type = EnterAnimationType.ControlledByTween;
        [UsedImplicitly] [SerializeField] private float _currentDistance = 0.55f;
        [UsedImplicitly]  [SerializeField] private float _boardingDelay = .95f;
        [UsedImplicitly]  [SerializeField] private string _name;
        [UsedImplicitly]  [SerializeField] private int _animationNumber;
        [UsedImplicitly]  [SerializeField] private AnimationCurve _currentEnterCurve;
    }
}
