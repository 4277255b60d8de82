/*
 * Concrete, non-generic subclasses for float, int, bool and string. Each has its own implicit
 * conversion, so a plain value can be assigned straight to a field of the subclass type; the
 * inherited conversions produce the generic base type, not these subclasses.
 */
using System;

namespace Fox
{
    /// <summary>
    /// Like the base conversion, this checks isPlaying: while playing the value
    /// becomes an override, otherwise it becomes the default.
    /// </summary>
    [Serializable]
    public class OverridableFloat : Overridable<float>
    {
        public static implicit operator OverridableFloat(float value)
        {
            return UnityEngine.Application.isPlaying ? new OverridableFloat { Value = value } : new OverridableFloat { DefaultValue = value };
        }
    }

    [Serializable]
    public class OverridableInt : Overridable<int>
    {
        public static implicit operator OverridableInt(int value)
        {
            return UnityEngine.Application.isPlaying ? new OverridableInt { Value = value } : new OverridableInt { DefaultValue = value };
        }
    }

    [Serializable]
    public class OverridableBool : Overridable<bool>
    {
        public static implicit operator OverridableBool(bool value)
        {
            return UnityEngine.Application.isPlaying ? new OverridableBool { Value = value } : new OverridableBool { DefaultValue = value };
        }
    }

    [Serializable]
    public class OverridableString : OverridableRef<string>
    {
        /// <summary>
        /// Unlike the OverridableRef conversion it inherits, this checks isPlaying, so an
        /// editor-time string becomes the default rather than an override.
        /// </summary>
        public static implicit operator OverridableString(string value)
        {
            return UnityEngine.Application.isPlaying ? new OverridableString { Value = value } : new OverridableString { DefaultValue = value };
        }
    }
}
