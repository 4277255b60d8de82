using System;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Editor-filled map from a number to a GameObject, e.g. an effect prefab per arriver count.
    /// </summary>
    [Serializable]
    public class IntToGameObjectDictionary : FieldDictionary<IntToGameObjectDictionary.Item, int>
    {
        [Serializable]
        public class Item : IFieldDictionaryItem<int>
        {
            [UsedImplicitly, SerializeField]
            private int _key;

            [UsedImplicitly, SerializeField]
            private GameObject _object;

            public int Key => _key;

            public GameObject Object => _object;
        }
    }
}
