/*
 * Builds a platform's decoration props from four child containers. Reset, run from the editor,
 * fills each container from the child named by its root name, grouping the children of Random
 * nodes and the Mandatory node, and stores all four in _allContainers. At build time one
 * container, either the shared left-and-right set or the side-specific set, is picked with
 * RandomObjectCount as its weight and shown, while the target-only set stays hidden until
 * SetAsTarget. Pooling hides whatever was shown and remembers the local position so that resuming
 * can restore it.
 */
using System.Collections.Generic;
using System.Linq;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Valdaro.Gameplay
{
    public class PlatformProps : PoolableNorreVio
    {
        [SerializeField]
        private PropsContainer
            _targetOnlyProps = PropsContainer.Create("DecoOnlyTarget");
        [SerializeField]
        private PropsContainer
            _leftOnlyProps = PropsContainer.Create("DecoOnlyLeft");
        [SerializeField]
        private PropsContainer
            _rightOnlyProps = PropsContainer.Create("DecoOnlyRight");
        [SerializeField]
        private PropsContainer
            _leftAndRightProps = PropsContainer.Create("DecoLeftAndRight");
        /// <summary>
        /// Filled by Reset; Build iterates it outside play mode, so Reset must have run first.
        /// </summary>
        [SerializeField]
        private PropsContainer[] _allContainers;

        /// <summary>
        /// Container chosen by the last Build, hidden again when the object is pooled.
        /// </summary>
        private PropsContainer _containerToShow;
        private Vector3 _localPosition;

        private const string DecoOnlyLeft = "DecoOnlyLeft";
        private const string DecoOnlyRight = "DecoOnlyRight";
        private const string DecoOnlyTarget = "DecoOnlyTarget";
        private const string DecoLeftAndRight = "DecoLeftAndRight";

        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);
            // The local position is read before reparenting to the pool root, since afterwards it
            // would be relative to the pool.
            _localPosition = transform.localPosition;
            transform.parent = poolRoot;
            gameObject.SetActive(false);
            if (_targetOnlyProps.IsShown)
                _targetOnlyProps.Hide();
            if (_containerToShow != null)
                _containerToShow.Hide();
        }

        public override void ResumePooledObject()
        {
            base.ResumePooledObject();
            gameObject.SetActive(true);
            // Restores the pre-pool local position relative to whatever parent the object has by
            // now.
            transform.localPosition = _localPosition;
        }

        public void Build(bool isLeft)
        {
            // Outside play mode every container is first hidden through its editor variant, so
            // earlier editor builds leave no props showing.
            if (!Application.isPlaying)
            {
                foreach (var container in _allContainers)
                {
                    container.HideInEditor();
                }
            }

            _targetOnlyProps.Hide();

            // The candidates are the shared set and the set for this side; the target-only set is
            // never chosen here.
            var containers 
                = new List<PropsContainer>()
                {
                    _leftAndRightProps,
                    isLeft ? _leftOnlyProps : _rightOnlyProps,
                };

            _containerToShow = 
                containers.GetRandomElementByWeight(container => container.RandomObjectCount);
            _containerToShow.Show();
        }

        [UsedImplicitly]
        public void Reset()
        {
            _allContainers = new[]
            {
                _targetOnlyProps,
                _leftOnlyProps, 
                _rightOnlyProps,
                _leftAndRightProps
            };

            foreach (var container in _allContainers)
            {
                FillContainer(container);
                container.FillLeafContainers();
                
                container.HideInEditor();
            }
        }

        private void FillContainer(PropsContainer container)
        {
            // Each direct child whose name starts with Random becomes one group of its own direct
            // children's GameObjects; the Mandatory child is passed separately.
            Transform onlyProps = transform.Find(container.RootName).transform;
            List<PropsContainer.GameObjectArray> randomContainers 
                = new List<PropsContainer.GameObjectArray>();
            foreach (Transform randomRoot in onlyProps)
            {
                if (randomRoot.name.StartsWith("Random"))
                {
                    randomContainers
                        .Add(new PropsContainer.GameObjectArray()
                        {
                            gameObjects = randomRoot.Cast<Transform>()
                                .Select(child => child.gameObject)
                                .ToArray(),
                        });
                }
            }

            container.StoreObjects(
                onlyProps.gameObject, 
                randomContainers, 
                onlyProps.Find("Mandatory").gameObject);
            // Each container starts out hidden once it is filled.
            container.Hide();
        }
        
        /// <summary>
        /// Shown in addition to the container chosen in Build; PoolNow hides it again.
        /// </summary>
        public void SetAsTarget()
        {
            _targetOnlyProps.Show();
        }
    }
}
