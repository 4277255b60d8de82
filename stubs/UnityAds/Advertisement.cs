// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here; after Initialize every
// placement is ready, and Show reports ShowResult.Finished to the caller's callback on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static bool _initialized;

        public static bool isSupported => true;

        public static void Initialize(string gameId, bool testMode)
        {
            _initialized = true;
            Debug.Log($"[Ads stand-in] Initialized for game {gameId} (test mode {testMode})");
        }

        public static bool IsReady(string placementId)
        {
            return _initialized;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log($"[Ads stand-in] Showing {placementId}");
            StandIns.LaterFrame.Run(() =>
            {
                Debug.Log($"[Ads stand-in] {placementId} finished");
                showOptions?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
