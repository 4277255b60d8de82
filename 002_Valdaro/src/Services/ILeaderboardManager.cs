/*
 * Fetches a group's leaderboard; the callback gets a success flag, the entries, the local player's
 * entry and a string.
 */
using System;
using Valdaro.UI;

namespace Valdaro.Services
{
    public interface ILeaderboardManager
    {
        ILeaderboardEntry LocalPlayerEntry { get; }
        
        ILeaderboardService GlobalLeaderboard { get; }
        
        void GetLeaderboard(LeaderboardGroup group, int numberOfEntries, Action<bool, ILeaderboardEntry[],ILeaderboardEntry, string > callback);
    }
}
