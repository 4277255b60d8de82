using System;
using Valdaro.Gameplay;
using UnityEngine.Advertisements;

namespace Valdaro.Services
{
    /// <summary>
    /// Wraps Unity Ads and hands the session back, so the callback can act on the game that asked
    /// for the ad.
    /// </summary>
    public interface IAdsManager
    {
        /// <summary>
        /// Shows an ad to the user, returns results in a callback.
        /// </summary>
        /// <param name="session"> Session the ad was shown on. </param>
        /// <param name="callback">Receives the session and the result of showing the ad.</param>
        /// <param name="isRewardVideo"> Determines if it is a reward video or not. </param>
        void ShowAd(IStageSession session, Action<IStageSession, ShowResult> callback, bool isRewardVideo = true);
    }
}
