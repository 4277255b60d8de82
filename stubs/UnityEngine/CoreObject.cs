// Stand-in for UnityEngine.Object: names, instance ids, Instantiate (tree clone), Destroy at the end of
// the frame, FindObjectOfType(s) over the loaded scenes; a destroyed Object compares equal to null.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;

        [NonSerialized] internal bool IsDestroyed;
        [NonSerialized] private int _instanceId = ++_nextId;
        [NonSerialized] private string _name;

        public virtual string name
        {
            // In this stub, reading the name of a destroyed object still returns the stored name.
            // Unity throws for a destroyed object.
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;

        /// <summary>
        /// This stub shows the type by its short name, as in "Player (GameObject)". Unity shows the
        /// full name, as in "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && IsDestroyed);

        public override int GetHashCode() => _instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var clone = (T)Engine.Clone(original, parent, null, worldPositionStays);
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, Tuple.Create(position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, Tuple.Create(position, rotation));
        }

        public static Object Instantiate(Object original) => Engine.Clone(original, null, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T), false).Cast<T>().ToArray();
    }
}
