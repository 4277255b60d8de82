// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the engine finds a MonoBehaviour's
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy ...) by reflection and runs
// its coroutines and invokes each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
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

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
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
        [NonSerialized] internal readonly List<Engine.Invocation> Invocations = new List<Engine.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            var c = new Coroutine(this, routine);
            Coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Engine.FindMessage(GetType(), methodName);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
                return;
            routine.Stop();
            Coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Coroutines.Where(c => c.Routine == routine).ToList())
                StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Coroutines.ToList())
                c.Stop();
            Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invocations.Add(new Engine.Invocation { Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke() => Invocations.Clear();

        public void CancelInvoke(string methodName) => Invocations.RemoveAll(i => i.Method == methodName);

        public bool IsInvoking(string methodName) => Invocations.Any(i => i.Method == methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
