/*
 * Two serializable data holders that are filled in the Unity inspector. The first pairs a
 * passenger colour name with a prefab. The second groups an enter animation with a name, a random
 * index name, a list of integer types and a list of passenger animation data. Both expose their
 * fields through properties.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Visuals
{
    [Serializable]
    public class PassengerVisualSetup
    {
        [UsedImplicitly, SerializeField, PassengerColorId]
        private string _name;

        [UsedImplicitly, SerializeField]
        private GameObject _prefab;

        public GameObject Prefab => _prefab;
        public string Name => _name;
    }
    
    [Serializable]
    public class EnterState
    {
        [UsedImplicitly, SerializeField]
        private string _name;

        [UsedImplicitly, SerializeField]
        private string _randomIndexName;
        
        [UsedImplicitly, SerializeField]
        private EnterAnimationState _animation;

        [UsedImplicitly, SerializeField]
        private List<int> _types;

        [UsedImplicitly, SerializeField]
        private List<PassengerAnimationData> _data;

        public string Name { get { return _name; } }
        public string RandomIndexName { get { return _randomIndexName; } }
        public EnterAnimationState Animation { get { return _animation; } }
        /// <summary>
        /// The only setter on either class; assigning it replaces the list reference rather than
        /// copying its entries.
        /// </summary>
        public List<int> Types { get { return _types; } set { _types = value; } }
        public List<PassengerAnimationData> Data { get { return _data; } }
    }
}
