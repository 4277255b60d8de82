/*
 * Groups the integer clip lists a character draws on in each animation situation: leaving a lift,
 * celebrating, idling, dying, and entering from standing, walking or running. Unity fills the
 * private lists from serialized data, and the properties expose them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class AnimationSettings
    {
        [SerializeField, UsedImplicitly]
        private List<int> _liftExitClips;

        [SerializeField, UsedImplicitly]
        private List<int> _celebrationClips;

        [SerializeField, UsedImplicitly]
        private List<int> _idleClips;

        [SerializeField, UsedImplicitly]
        private List<int> _dyingClips;

        [SerializeField, UsedImplicitly]
        private List<int> _enterFromStandingClips;

        [SerializeField, UsedImplicitly]
        private List<int> _enterFromWalkingClips;

        [SerializeField, UsedImplicitly]
        private List<int> _enterFromRunningClips;

        /// <summary>
        /// Each getter returns the stored list itself, not a copy, so adding or removing entries
        /// through it changes these settings.
        /// </summary>
        public List<int> LiftExitClips       => _liftExitClips;
        public List<int> CelebrationClips    => _celebrationClips;
        public List<int> DyingClips          => _dyingClips;
        public List<int> IdleClips           => _idleClips;
        public List<int> EnterFromStandingClips => _enterFromStandingClips;
        public List<int> EnterFromWalkingClips  => _enterFromWalkingClips;
        public List<int> EnterFromRunningClips  => _enterFromRunningClips;
    }
}
