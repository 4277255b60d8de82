using Fox;
using UnityEngine;

namespace Valdaro.Services
{
    /// <summary>
    /// We're really only using Applovin Max because it's more practical to do mediation. Other than that, we still use
    /// Unity Ads for everything, mostly.
    /// </summary>
    public class ApplovinManager : Singleton<ApplovinManager>, IApplovinManager
    {
        private void Start()
        {
            // The SDK initializes once, when this object's Start runs.
            AppLovin.InitializeSdk();
        }
    }
}
