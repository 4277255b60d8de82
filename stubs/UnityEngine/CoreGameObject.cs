// Stand-in for UnityEngine.GameObject: a named node with components, a Transform, an active state and
// the scene it lives in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject keeps its Transform as component 0 and registers with Engine when created, in
    /// the scene being built or else the active one. SetActive reports to Engine only when
    /// activeInHierarchy actually changes, and component lookups skip components marked destroyed.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> Components = new List<Component>();
        [NonSerialized] internal int SceneHandle;
        [NonSerialized] private bool _activeSelf = true;

        public GameObject(string name) : this(name, Engine.CurrentSceneHandle)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Engine.CurrentSceneHandle, components.Contains(typeof(RectTransform)))
        {
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        internal GameObject(string name, int sceneHandle, bool rect = false)
        {
            this.name = name;
            SceneHandle = sceneHandle;
            var t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            Components.Add(t);
            Engine.Register(this);
        }

        public Transform transform => (Transform)Components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.SceneHandle);

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            if (activeInHierarchy != wasActive)
                Engine.ActiveChanged(this, activeInHierarchy);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.IsDestroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default;
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children.ToList())
                Collect(child.gameObject, includeInactive, result);
        }
    }
}
