/*
 * Holds handedness, music, sound, vibration and ignored-stage settings; HasChanges compares them
 * with another instance.
 */
using System.Collections.Generic;

namespace Valdaro.User
{
    public interface IUserSettings
    {
        bool UseLeftHandedMode { get; }
        bool UseMusic { get; }
        bool UseSfx { get; }
        bool UseVibro { get; }
        List<string> IgnoredStages { get; }
        bool HasIgnoredStages { get; }

        bool HasChanges(IUserSettings other);
    }
}
