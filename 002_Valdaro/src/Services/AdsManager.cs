/*
 * Shows Unity Ads videos and reports the outcome, together with the stage session passed in, to a
 * callback supplied by the caller. ShowAd picks the placement and, if that placement is not ready,
 * reports Failed through the callback at once. Otherwise it stores the callback and session until
 * Advertisement reports back to HandleShowResult, which forwards the result and then clears both
 * fields.
 */
using System;
using Fox;
using Fox.Extensions;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Valdaro.Services
{
    public class AdsManager : Singleton<AdsManager>, IAdsManager
    {
        /// <summary>
        /// Holds the pending callback between ShowAd and HandleShowResult; only one is kept, so a
        /// second ShowAd before the first result replaces both it and _relatedSession.
        /// </summary>
        private Action<IStageSession, ShowResult> _resultCallback;
        private IStageSession _relatedSession;

        private void Start()
        {
            if (Advertisement.isSupported)
                Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }

        public void ShowAd(IStageSession session, Action<IStageSession, ShowResult> callback, bool isRewardedVideo = true)
        {
            string videoType = "";
            if (isRewardedVideo)
                videoType = "rewardedVideo";
            else
                videoType = "video";

            // When not ready the stored fields are left untouched and the caller hears Failed
            // synchronously, before ShowAd returns.
            if (!Advertisement.IsReady(videoType))
            {
                Debug.LogWarning("Error showing Ad: Advertisement.IsReady(" + videoType + ") is false.");
                callback.SafeInvoke(session, ShowResult.Failed);
                return;
            }

            _resultCallback = callback;
            _relatedSession = session;
            var options = new ShowOptions {resultCallback = HandleShowResult};
            Advertisement.Show(videoType, options);
        }

        private void HandleShowResult(ShowResult result)
        {
            if (result == ShowResult.Failed)
                Debug.LogWarning("Error showing Ad: ShowResult is 'Failed'.");

            _resultCallback.SafeInvoke(_relatedSession, result);
            _relatedSession = null;
            _resultCallback = null;
        }
    }
}
