using Fox;
using UnityEngine.UI;
using Fox.Helpers;

namespace Fox
{
    /// <summary>
    /// Interface which describes the basic functionality
    /// of a class which represents an app's user.
    /// </summary>
    public interface IAppUser
    {
        /// <summary>
        /// Getter only; the preferences instance cannot be swapped through this interface.
        /// </summary>
        IUserPreferences Preferences { get; }
    }
}
