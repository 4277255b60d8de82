/*
 * Loads each configured scene additively the first time this component is enabled, and for each
 * scene switches listed GameObjects off and then on. The serialized list of SceneSetup entries
 * drives OnEnable, and a private flag stops later enables from loading anything again. Reset seeds
 * the list with an entry that loads "Main" and deactivates this component's own GameObject.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fox.Helpers
{
    public class AddSceneAdditive : NorreVio
    {
        [UsedImplicitly, SerializeField]
        private List<SceneSetup> _scenesToAdd;

        [UsedImplicitly]
        private void OnEnable()
        {
            // Only the first enable does any work, so disabling and re-enabling the object never
            // loads the scenes twice.
            if (_hasStarted) return;

            _hasStarted = true;

            foreach (var setup in _scenesToAdd)
            {
                // The load is started but not awaited, so the toggles below happen in the same
                // frame, before the scene has finished loading.
                SceneManager.LoadSceneAsync(setup.SceneName, LoadSceneMode.Additive);

                // Disabling runs before enabling, so an object that is listed in both lists ends
                // up active.
                foreach (var objToDisable in setup.ObjectsToDisable)
                    objToDisable.SetActive(false);

                foreach (var objToEnable in setup.ObjectsToEnable)
                    objToEnable.SetActive(true);
            }
        }

        private bool _hasStarted;

        [UsedImplicitly]
        private void Reset()
        {
            var setup = new SceneSetup
            {
                SceneName = "Main",
                ObjectsToDisable = new List<GameObject>()
            };
            
            setup.ObjectsToDisable.Add(gameObject);
            
            _scenesToAdd.Add(setup);
        }

        [System.Serializable]
        public class SceneSetup
        {
            [UsedImplicitly, SerializeField]
            private string _sceneName;

            [UsedImplicitly, SerializeField]
            private List<GameObject> _objectsToDisable;

            [UsedImplicitly, SerializeField]
            private List<GameObject> _objectsToEnable;

            public string SceneName
            {
                get => _sceneName;
                set => _sceneName = value;
            }

            public List<GameObject> ObjectsToEnable
            {
                get => _objectsToEnable;
                set => _objectsToEnable = value;
            }

            public List<GameObject> ObjectsToDisable
            {
                get => _objectsToDisable;
                set => _objectsToDisable = value;
            }
        }
    }
}
