/*
 * Picks which leaderboard services back the friends and global boards, then routes leaderboard
 * requests to them. Start wires the services: the friends board is always the inspector-configured
 * proxy. The global board is a proxy in the editor and the external service in a device build.
 * GetLeaderboard depends on Start having run, because both service fields are assigned only there.
 */
using System;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Valdaro.Services
{
    public class LeaderboardManager : Singleton<LeaderboardManager>, ILeaderboardManager
    {
        [UsedImplicitly, SerializeField]
        private LeadeboardProxyEntry _localPlayerEntry;

        [UsedImplicitly, SerializeField]
        private ProxyLeaderboard _proxyFriendsLeaderboard;

        [UsedImplicitly, SerializeField]
        private ProxyLeaderboard _proxyGlobalLeaderboard;

        private ILeaderboardService _friendsLeaderboard;
        private ILeaderboardService _globalLeaderboard;

        /// <summary>
        /// This exposes the serialized proxy entry through the interface, whether or not a real
        /// service is active.
        /// </summary>
        public ILeaderboardEntry LocalPlayerEntry => _localPlayerEntry;
        public ILeaderboardService GlobalLeaderboard => _globalLeaderboard;

        [UsedImplicitly]
        void Start()
        {
            _friendsLeaderboard = _proxyFriendsLeaderboard;

            // In the editor the global board uses the proxy, so it works without the device's
            // social service.
            if (Application.isEditor)
            {
                _globalLeaderboard = _proxyGlobalLeaderboard;
            }
            else
            {
                _globalLeaderboard = this.GetExternalLeaderboardService();
            }
        }

        public void GetLeaderboard(LeaderboardGroup group, int numberOfEntries,
            Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            // Both groups fetch all-time scores. For a group value other than Global or Friends,
            // no fetch starts, so the callback is never invoked.
            switch (group)
            {
            case LeaderboardGroup.Global:
                _globalLeaderboard.FetchScores(numberOfEntries, TimeScope.AllTime, callback);
                break;
            case LeaderboardGroup.Friends:
                _friendsLeaderboard.FetchScores(numberOfEntries, TimeScope.AllTime, callback);
                break;
            }
        }
    }
}
