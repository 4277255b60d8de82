/*
 * Holds a serialized default for a struct type plus an override that is never serialized. Value
 * reads the override when one is set and the default otherwise, and assigning Value always sets
 * the override.
 */
using System;
using UnityEngine;

namespace Fox
{
    [Serializable]
    public class Overridable<T> : IOverridable
        where T : struct
    {
        [SerializeField]
        private T _defaultValue = default(T);

        [NonSerialized]
        private T? _overrideValue = null;

        public T Value
        {
            get => _overrideValue ?? DefaultValue;
            set => _overrideValue = value;
        }

        public bool HasBeenOverridden
        {
            get { return _overrideValue != null; }
        }

        protected T DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }

        /// <summary>
        /// The default changes only while no override exists, and outside play mode any override is
        /// dropped, so editor edits never persist as overrides.
        /// </summary>
        public void SetValueInEditor(T value)
        {
            if (!HasBeenOverridden)
                DefaultValue = value;
            if (!Application.isPlaying)
                _overrideValue = null;
        }

        public static implicit operator T(Overridable<T> s)
        {
            return s.Value;
        }

        public static implicit operator Overridable<T>(T value)
        {
            // In play mode the converted value becomes an override; in the editor it becomes the
            // serialized default.
            return Application.isPlaying ? new Overridable<T> { Value = value } : new Overridable<T> { DefaultValue = value };
        }
    }
}
