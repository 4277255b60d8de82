// Stand-in for the Unity engine's runtime: the registry of GameObjects, the MonoBehaviour messages found by
// reflection (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, and the ones
// with an argument the physics and the host send), coroutines run each frame, Instantiate's tree clone and
// Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Engine keeps every GameObject in one list and drives them. Build holds back all messages
    /// while a scene or a clone is put together. ActiveChanged, ComponentAdded and EnabledChanged
    /// then send Awake, OnEnable and OnDisable. Step runs one frame in this order: queued actions,
    /// Start until none is pending, FixedUpdate, Update, coroutines, LateUpdate, end-of-frame
    /// coroutines, the late tick, then any destroys that are due. Messages are found by reflection
    /// and cached by type and name. An exception thrown inside a message or a queued action is
    /// logged, and the frame goes on.
    /// </summary>
    internal static class Engine
    {
        private static readonly List<GameObject> All = new List<GameObject>();
        private static readonly List<Action> NextFrameActions = new List<Action>();
        private static readonly List<Tuple<float, Object>> DestroyQueue = new List<Tuple<float, Object>>();
        private static readonly Dictionary<Tuple<Type, string>, MethodInfo> Messages = new Dictionary<Tuple<Type, string>, MethodInfo>();
        private static int _suspended;
        private static int _buildingHandle;

        internal static int ActiveSceneHandle;

        internal static int CurrentSceneHandle => _suspended > 0 ? _buildingHandle : ActiveSceneHandle;

        internal static void Register(GameObject go) => All.Add(go);

        internal static void NextFrame(Action action) => NextFrameActions.Add(action);

        private static bool Live(GameObject go) => !go.IsDestroyed && _suspended == 0 && SceneManagement.SceneManager.IsLoaded(go.transform.root.gameObject.SceneHandle);

        internal static IEnumerable<GameObject> Roots(int handle) => All.Where(g => !g.IsDestroyed && g.transform.parent == null && g.SceneHandle == handle);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in All.ToList())
            {
                if (go.IsDestroyed || !SceneManagement.SceneManager.IsLoaded(go.transform.root.gameObject.SceneHandle))
                    continue;
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (var c in go.Components.Where(c => !c.IsDestroyed && type.IsInstanceOfType(c)).ToList())
                    yield return c;
            }
        }

        /// <summary>Builds objects (a scene or an asset) without running their messages, then wakes what is live.</summary>
        internal static void Build(int handle, Action build)
        {
            var previous = _buildingHandle;
            _suspended++;
            _buildingHandle = handle;
            try
            {
                build();
            }
            finally
            {
                _suspended--;
                _buildingHandle = previous;
            }
        }

        internal static void BuildScene(int handle, Action build)
        {
            Build(handle, build);
            foreach (var root in Roots(handle).ToList())
                ActiveChanged(root, root.activeInHierarchy);
        }

        /// <summary>Calls the script's method of that name (its own or a base class's, of any access) that takes
        /// these arguments, as Unity sends a message; an exception in it is logged.</summary>
        internal static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            var key = Tuple.Create(mb.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.GetTypeArray(args), null);
                Messages[key] = method;
            }
            if (method == null)
                return null;
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.Children.ToList())
                foreach (var d in Subtree(child.gameObject))
                    yield return d;
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.IsDestroyed || !mb.gameObject.activeInHierarchy)
                return;
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.EnabledCalled && mb.gameObject.activeInHierarchy)
            {
                mb.EnabledCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.EnabledCalled)
            {
                mb.EnabledCalled = false;
                Send(mb, "OnDisable");
            }
            if (stopCoroutines)
                mb.StopAllCoroutines();
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!Live(go))
                return;
            foreach (var node in Subtree(go).ToList())
            {
                foreach (var mb in node.Components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive)
                        Wake(mb);
                    else
                        Sleep(mb, true);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && Live(c.gameObject))
                Wake(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !Live(b.gameObject) || !b.gameObject.activeInHierarchy)
                return;
            if (mb.enabled)
                Wake(mb);
            else
                Sleep(mb, false);
        }

        internal static void QueueDestroy(Object obj, float delay) => DestroyQueue.Add(Tuple.Create(Time.time + delay, obj));

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToList())
                    DestroyNow(child.gameObject);
                foreach (var c in go.Components.ToList())
                    DestroyComponent(c, Live(go));
                go.transform.parent = null;
                go.IsDestroyed = true;
                All.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, Live(c.gameObject));
                c.gameObject.Components.Remove(c);
            }
            else
            {
                obj.IsDestroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool live)
        {
            if (c is MonoBehaviour mb && live)
            {
                Sleep(mb, true);
                if (mb.Awoken)
                    Send(mb, "OnDestroy");
            }
            else if (c is MonoBehaviour other)
            {
                other.StopAllCoroutines();
            }
            c.IsDestroyed = true;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return All.Where(g => !g.IsDestroyed && g.activeInHierarchy && Live(g))
                .SelectMany(g => g.Components.OfType<MonoBehaviour>())
                .Where(m => !m.IsDestroyed && m.enabled)
                .ToList();
        }

        internal static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            var actions = NextFrameActions.ToList();
            NextFrameActions.Clear();
            foreach (var action in actions)
                Guard(action);

            List<MonoBehaviour> starting;
            while ((starting = LiveBehaviours().Where(m => m.Awoken && !m.Started).ToList()).Count > 0)
            {
                foreach (var mb in starting)
                {
                    mb.Started = true;
                    if (Send(mb, "Start") is IEnumerator routine && mb.gameObject.activeInHierarchy)
                        mb.StartCoroutine(routine);
                }
            }

            // FixedUpdate runs exactly once per Step here, unlike Unity, which runs it zero or
            // more times per frame on its fixed timestep.
            foreach (var mb in LiveBehaviours())
                if (mb.Started && mb.isActiveAndEnabled)
                    Send(mb, "FixedUpdate");

            foreach (var mb in LiveBehaviours())
                if (mb.Started && mb.isActiveAndEnabled)
                    Send(mb, "Update");

            RunCoroutines(false);

            foreach (var mb in LiveBehaviours())
                if (mb.Started && mb.isActiveAndEnabled)
                    Send(mb, "LateUpdate");

            // Coroutines waiting on WaitForEndOfFrame resume right after LateUpdate here, whereas
            // Unity resumes them only after the frame has been rendered.
            RunCoroutines(true);
            Guard(PlayerLoop.RaiseLateTick);

            foreach (var due in DestroyQueue.Where(d => d.Item1 <= Time.time).ToList())
            {
                DestroyQueue.Remove(due);
                DestroyNow(due.Item2);
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var go in All.Where(g => !g.IsDestroyed && g.activeInHierarchy && Live(g)).ToList())
            {
                foreach (var mb in go.Components.OfType<MonoBehaviour>().Where(m => m.Coroutines.Count > 0).ToList())
                {
                    foreach (var c in mb.Coroutines.ToList())
                    {
                        if (c.WaitsForEndOfFrame == endOfFrame && !mb.IsDestroyed)
                            c.Step();
                    }
                    mb.Coroutines.RemoveAll(c => c.Done);
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, Tuple<Vector3, Quaternion> placement, bool worldPositionStays = false)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = null;
            Build(ActiveSceneHandle, () =>
            {
                clone = CloneTree(go, map);
                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                    CopyFields(pair.Key, pair.Value, map, true);
                clone.name = go.name + "(Clone)";
                if (parent != null)
                    clone.transform.SetParent(parent, worldPositionStays);
                if (placement != null)
                {
                    clone.transform.position = placement.Item1;
                    clone.transform.rotation = placement.Item2;
                }
            });
            if (clone.activeInHierarchy)
                ActiveChanged(clone, true);
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, ActiveSceneHandle, source.transform is RectTransform);
            clone.SetActiveSilently(source.activeSelf);
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source.Components.Skip(1).Where(c => !c.IsDestroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(clone);
                clone.Components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.Children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]; every field of a stand-in type).</summary>
        internal static void CopyFields(object source, object target, Dictionary<object, object> map, bool isObject)
        {
            for (var t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                var stand = t.Assembly == typeof(Object).Assembly;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field, stand))
                        continue;
                    if (TryCloneValue(field.GetValue(source), map, out var value))
                        field.SetValue(target, value);
                }
            }
        }

        internal static bool IsSerialized(FieldInfo field, bool standIn)
        {
            if (field.IsNotSerialized || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                return false;
            return standIn || field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static bool TryCloneValue(object value, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsValueType)
                return true;
            if (value is Object o)
            {
                result = map.TryGetValue(o, out var mapped) ? mapped : o;
                return true;
            }
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                    if (TryCloneValue(array.GetValue(i), map, out var item))
                        copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var element in (IList)value)
                    list.Add(TryCloneValue(element, map, out var item) ? item : null);
                result = list;
                return true;
            }
            // Any type that .NET marks [Serializable] is copied field by field, a Dictionary
            // included, and so is a UnityEventBase even without the mark. Unity's serializer skips
            // dictionaries.
            if (!type.IsSerializable && !(value is Events.UnityEventBase))
                return false;
            var clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, clone, map, false);
            result = clone;
            return true;
        }
    }
}
