/*
 * Reference-type counterpart of the struct wrapper: a serialized default and a non-serialized
 * override. A null override counts as none, so assigning null to Value falls back to the default.
 */
using System;
using UnityEngine;

namespace Fox
{
    [Serializable]
    public class OverridableRef<T> : IOverridable
    {
        [SerializeField]
        private T _defaultValue = default(T);

        [NonSerialized]
        private T _overrideValue = default(T);

        public T Value
        {
            get => _overrideValue == null ? DefaultValue : _overrideValue;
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

        public void SetValueInEditor(T value)
        {
            // Sets the default whether or not an override exists, unlike the struct version.
            DefaultValue = value;
        }

        public static implicit operator T(OverridableRef<T> s)
        {
            return s.Value;
        }

        public static implicit operator OverridableRef<T>(T value)
        {
            // This conversion always stores the value as an override, even outside play mode.
            return new OverridableRef<T> { Value = value };
        }
    }
}
