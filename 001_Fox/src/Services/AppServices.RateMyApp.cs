/*
 * Holds the rating dialog controller that Awake creates and ShowRateDialog drives.
 */
using Fox.Extensions;
using Fox.Helpers;
using UnityEngine;
using VoxelBusters.NativePlugins.Internal;

namespace Fox.Services
{
    public partial class AppServices
    {
        #region Fields
        private RateMyAppGenericController _rateHandler;
        #endregion
    }
}
