/*
 * Defines serializable animation configuration: a ScriptableObject asset holds a list of animation
 * setups, and each setup pairs a name and a random-index name with an enter-animation state and a
 * list of passenger animation data. The constructors create empty lists, so a fresh instance never
 * exposes null collections before serialization fills them.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core 
{
    [Serializable]
    public class AnimationSetupLibrary : ScriptableObject
    {
        [UsedImplicitly, SerializeField]
        private List<AnimationSetup> _setups;

        /// <summary>
        /// Returns the live serialized list, so adding or removing entries through it changes the
        /// asset itself.
        /// </summary>
        public List<AnimationSetup> Setups { get { return _setups; } }

        /// <summary>
        /// Reads the Unity object name of the asset, not a serialized field.
        /// </summary>
        public string Name { get { return name; } }

        public AnimationSetupLibrary()
        {
            _setups = new List<AnimationSetup>();
        }
    }

    [Serializable]
    public class AnimationSetup
    {
        [UsedImplicitly, SerializeField]
        private string _name;

        [UsedImplicitly, SerializeField]
        private string _randomIndexName;

        [UsedImplicitly, SerializeField]
        private EnterAnimationState _animation;

        [UsedImplicitly, SerializeField]
        private List<PassengerAnimationData> _animations;

        /// <summary>
        /// The only settable member of a setup; the other properties are read-only views of
        /// serialized fields.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string RandomIndexName { get { return _randomIndexName; } }

        public EnterAnimationState Animation { get { return _animation; } }

        public List<PassengerAnimationData> Animations { get { return _animations; } }

        public AnimationSetup()
        {
            _animations = new List<PassengerAnimationData>();
        }
    }
}
