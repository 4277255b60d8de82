using System;

namespace Fox
{
    /// <summary>
    /// Unlike the base conversion, this checks isEditor, not isPlaying: in the editor the value
    /// becomes an override, in a player build it becomes the default.
    /// </summary>
    [Serializable]
    public class OverridableFloat : Overridable<float>
    {
        public static implicit operator OverridableFloat(float value)
        {
            return UnityEngine.Application.isEditor ? new OverridableFloat { Value = value } : new OverridableFloat { DefaultValue = value };
        }
    }

    [Serializable]
    public class OverridableInt : Overridable<int>
    {
        public static implicit operator OverridableInt(int value)
        {
            return UnityEngine.Application.isEditor ? new OverridableInt { Value = value } : new OverridableInt { DefaultValue = value };
        }
    }

    [Serializable]
    public class OverridableBool : Overridable<bool>
    {
        public static implicit operator OverridableBool(bool value)
        {
            return UnityEngine.Application.isEditor ? new OverridableBool { Value = value } : new OverridableBool { DefaultValue = value };
        }
    }

    /// <summary>
    /// The same editor rule applies; a null string here leaves the value not overridden.
    /// </summary>
    [Serializable]
    public class OverridableString : OverridableRef<string>
    {
        public static implicit operator OverridableString(string value)
        {
            return UnityEngine.Application.isEditor ? new OverridableString { Value = value } : new OverridableString { DefaultValue = value };
        }
    }
}
