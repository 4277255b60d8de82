// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the engine finds a MonoBehaviour's
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy ...) by reflection and runs
// its coroutines each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Component forwards every lookup to its GameObject, and only gameObject, transform and the
    /// name getter tolerate a missing one. Behaviour reports each real change of enabled to Engine,
    /// which sends OnEnable or OnDisable. MonoBehaviour holds the lifecycle flags and the coroutine
    /// list that Engine reads each frame.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;

        internal void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject?.name;
            set => _gameObject.name = value;
        }

        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [NonSerialized] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool Started;
        [NonSerialized] internal bool EnabledCalled;
        [NonSerialized] internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            var c = new Coroutine(this, routine);
            Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
                return;
            routine.Stop();
            Coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Coroutines.ToList())
                c.Stop();
            Coroutines.Clear();
        }
    }
}
