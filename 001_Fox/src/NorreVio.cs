using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fox.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fox
{
    /// <summary>
    /// The framework's MonoBehaviour base: scene and hierarchy look-ups (also for interfaces),
    /// PlayerPrefs flags, a cached transform, and delayed calls and coroutines started from
    /// delegates. A coroutine started from a delegate is remembered by the delegate's method, so
    /// StopCoroutine or CancelInvoke with the same method stops what was started from it.
    /// </summary>
    public class NorreVio : MonoBehaviour
    {
        [NonSerialized]
        private Transform _cachedTransform;

        [NonSerialized]
        private Dictionary<MethodInfo, List<Coroutine>> _delegateRoutines;

        public Transform CachedTransform
        {
            get { return _cachedTransform != null ? _cachedTransform : (_cachedTransform = transform); }
        }

        public Vector3 Position
        {
            get { return CachedTransform.position; }
        }

        public Vector3 LocalPosition
        {
            get { return CachedTransform.localPosition; }
            set { CachedTransform.localPosition = value; }
        }

        // Scene look-ups

        public static T GetObject<T>() where T : Object
        {
            return FindObjectOfType<T>();
        }

        public static List<T> GetObjects<T>() where T : Object
        {
            return FindObjectsOfType<T>().ToList();
        }

        /// <summary>
        /// First script in the loaded scenes that implements T, or null.
        /// </summary>
        public static T GetInterface<T>() where T : class
        {
            return FindObjectsOfType<MonoBehaviour>().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A script implementing T on the transform's object, or also on its children (inactive
        /// ones too) when includeChildren is set; null when none does.
        /// </summary>
        public static T GetInterface<T>(Transform target, bool includeChildren = false) where T : class
        {
            return includeChildren
                ? target.GetComponentsInChildren<MonoBehaviour>(true).OfType<T>().FirstOrDefault()
                : target.GetInterface<T>();
        }

        public static IEnumerable<T> GetAllInterfaces<T>() where T : class
        {
            return FindObjectsOfType<MonoBehaviour>().OfType<T>();
        }

        public static bool GetPlayerPrefsBool(string key)
        {
            return PlayerPrefs.GetInt(key, 0) == 1;
        }

        public static void SetPlayerPrefsBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        // Hierarchy look-ups

        /// <summary>
        /// Scripts implementing T on this object and its children.
        /// </summary>
        public IEnumerable<T> GetInterfaces<T>(bool includeInactive) where T : class
        {
            return GetComponentsInChildren<MonoBehaviour>(includeInactive).OfType<T>();
        }

        /// <summary>
        /// Components of type T on this object and its children, inactive ones too.
        /// </summary>
        public List<T> GetComponentList<T>() where T : Component
        {
            return GetComponentsInChildren<T>(true).ToList();
        }

        public static T GetComponentInChildrenOnly<T>(Transform parent) where T : Component
        {
            return parent.GetComponentInChildrenOnly<T>();
        }

        // Delayed calls

        /// <summary>
        /// Runs the action after the delay in game time; zero or less runs it at once.
        /// </summary>
        public void Delay(float delay, Action action)
        {
            StartCoroutine(MiscExtensions.DelayInvoke(action, delay));
        }

        public void Invoke(Action action, float delay)
        {
            StartTracked(action.Method, MiscExtensions.DelayInvoke(action, delay));
        }

        /// <summary>
        /// Calls the action after the delay and then every repeatRate seconds until CancelInvoke
        /// with the same method.
        /// </summary>
        public void InvokeRepeating(Action action, float delay, float repeatRate)
        {
            StartTracked(action.Method, InvokeRepeatingAsync(action, delay, repeatRate));
        }

        public void CancelInvoke(Action action)
        {
            StopTracked(action.Method);
        }

        // Coroutines started from delegates

        public Coroutine StartCoroutine(Func<IEnumerator> routine)
        {
            return StartTracked(routine.Method, routine());
        }

        public Coroutine StartCoroutine<T>(Func<T, IEnumerator> routine, T argument)
        {
            return StartTracked(routine.Method, routine(argument));
        }

        public void StopCoroutine(Func<IEnumerator> routine)
        {
            StopTracked(routine.Method);
        }

        public void StopCoroutine<T>(Func<T, IEnumerator> routine)
        {
            StopTracked(routine.Method);
        }

        private static IEnumerator InvokeRepeatingAsync(Action action, float delay, float repeatRate)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            while (true)
            {
                action();
                yield return new WaitForSeconds(repeatRate);
            }
        }

        private Coroutine StartTracked(MethodInfo key, IEnumerator routine)
        {
            if (_delegateRoutines == null)
                _delegateRoutines = new Dictionary<MethodInfo, List<Coroutine>>();

            List<Coroutine> running;
            if (!_delegateRoutines.TryGetValue(key, out running))
                _delegateRoutines.Add(key, running = new List<Coroutine>());

            Coroutine handle = null;
            var finished = false;

            // The wrapper steps the routine itself, so stopping the handle stops the routine, and
            // a routine that ends by itself is forgotten.
            IEnumerator Run()
            {
                while (routine.MoveNext())
                    yield return routine.Current;

                finished = true;
                running.Remove(handle);
            }

            handle = StartCoroutine(Run());
            if (!finished)
                running.Add(handle);
            return handle;
        }

        private void StopTracked(MethodInfo key)
        {
            List<Coroutine> running;
            if (_delegateRoutines == null || !_delegateRoutines.TryGetValue(key, out running))
                return;

            foreach (var handle in running.ToArray())
            {
                if (handle != null)
                    StopCoroutine(handle);
            }
            running.Clear();
        }
    }
}
