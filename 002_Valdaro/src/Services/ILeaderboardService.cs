/*
 * Wraps a score service: Init takes an auth flag and an optional callback, and FetchScores uses
 * Unity's TimeScope and the four-part callback of ILeaderboardManager.
 */
using System;
using Valdaro.UI;
using UnityEngine.SocialPlatforms;

namespace Valdaro.Services
{
    public interface ILeaderboardService
    {
        bool IsAvailable { get; }
        void FetchScores(int numberOfEntries, TimeScope scope,
            Action<bool, ILeaderboardEntry[],ILeaderboardEntry, string> callback);

        /// <summary>
        /// endless defaults to false here and in ShowLeaderboard.
        /// </summary>
        void PostScore(int score, Action<bool> callback, bool endless = false);
        void Init(bool allowAuthIfNotLoggedIn, Action<bool> callback = null);
        void ShowLeaderboard(bool endless = false);
    }
}
