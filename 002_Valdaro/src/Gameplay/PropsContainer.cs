/*
 * Holds a root object, an optional mandatory prop and groups of alternative props set in Unity's
 * serialized fields or through StoreObjects, and shows a randomized selection of them. Show
 * activates the root, one randomly chosen object from each non-empty group and the mandatory prop,
 * recording each in ActivatedObjects so Hide can turn off exactly those. HideInEditor instead
 * turns off every configured object. FillLeafContainers asks every LeafPropsContainer under the
 * mandatory and grouped props to fill itself. Show and Hide expect the root and groups to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [Serializable]
    class PropsContainer
    {
        [UsedImplicitly] [SerializeField] private string _rootName;
        [UsedImplicitly] [SerializeField] private GameObject _root;
        [UsedImplicitly] [SerializeField] private GameObject _mandatory;

        [UsedImplicitly] [SerializeField] private List<GameObjectArray> _randomObjects;

        private List<GameObject> _activatedObjects;

        public string RootName => _rootName;
        /// <summary>
        /// Total number of props across all groups, not the number of groups.
        /// </summary>
        public int RandomObjectCount => _randomObjects.Sum(obj => obj.Length);


        [Serializable]
        public class GameObjectArray
        {
            public GameObject[] gameObjects;
            public int Length => gameObjects.Length;
        }

        public bool IsShown { get; private set; }

        /// <summary>
        /// Created on first access, so callers never see a null list.
        /// </summary>
        private List<GameObject> ActivatedObjects => _activatedObjects ?? (_activatedObjects = new List<GameObject>());


        public void Show()
        {
            _root.SetActive(true);
            foreach (var list in _randomObjects)
            {
                // Empty groups are skipped because they offer no valid index to pick.
                if (list.Length <= 0) continue;
                // The int overload of Random.Range excludes its maximum, so a group of 3 yields
                // index 0, 1 or 2.
                var property = list.gameObjects.ElementAt(UnityEngine.Random.Range(0, list.Length));
                // An unassigned slot yields null here; that group then shows nothing and only a
                // warning is logged.
                if (property != null)
                    Activate(property);
                else
                    Debug.LogWarning("No props");
            }

            if (_mandatory != null)
                Activate(_mandatory);


            IsShown = true;
        }

        public void StoreObjects(GameObject root, List<GameObjectArray> objects, GameObject mandatory)
        {
            _randomObjects = objects;
            _mandatory = mandatory;
            _root = root;
        }

        public void Hide()
        {
            _root.SetActive(false);
            // Only objects turned on by Show are turned off, and the list is cleared so the next
            // Show starts fresh.
            foreach (var activated in ActivatedObjects)
            {
                activated.SetActive(false);
            }

            ActivatedObjects.Clear();

            IsShown = false;
        }

        public void HideInEditor()
        {
            // Unlike Hide, this touches every configured prop, whether or not it was shown.
            foreach (var list in _randomObjects)
            {
                foreach (var go in list.gameObjects)
                {
                    go.SetActive(false);
                }
            }

            if (_mandatory != null)
                _mandatory.SetActive(false);
            _root.SetActive(false);
        }

        public void FillLeafContainers()
        {
            if (_mandatory != null)
                ( (Action<GameObject>) ( go =>
                {
                    // The true argument includes inactive children, so leaves under hidden props
                    // are filled too.
                    var leaves = go.GetComponentsInChildren<LeafPropsContainer>(true);
                    foreach (var leaf in leaves) leaf.FillContainer();
                } ) ) ( _mandatory );

            foreach (var array in _randomObjects)
            {
                foreach (var go in array.gameObjects)
                {
                    ( (Action<GameObject>) ( go1 =>
                    {
                        var leaves = go1.GetComponentsInChildren<LeafPropsContainer>(true);
                        foreach (var leaf in leaves) leaf.FillContainer();
                    } ) ) ( go );
                }
            }
        }

        private void Activate(GameObject obj)
        {
            ActivatedObjects.Add(obj);
            obj.SetActive(true);

            // Iterating a Transform yields only its immediate children, so LeafPropsContainers
            // nested deeper are not shown here.
            foreach (Transform child in obj.transform)
            {
                if (child.parent != obj.transform)
                    continue;
                var container = child.GetComponent<LeafPropsContainer>();
                if (container != null) container.Show();
            }
        }

        public static PropsContainer Create(string rootName)
        {
            // Only the root name is set; the objects come from StoreObjects or serialized data.
            var result = new PropsContainer();
            result._rootName = rootName;
            return result;
        }
    }
}
