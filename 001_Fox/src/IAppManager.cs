using Fox;
using UnityEngine.UI;
using Fox.Helpers;

namespace Fox
{
    /// <summary>
    /// Describes the basic functionality of a Manager which
    /// keeps track of application state.
    /// </summary>
    public interface IAppManager
    {
        /// <summary>
        /// Only a getter is exposed; callers cannot change the count.
        /// </summary>
        int SessionCount { get; }
    }
}
