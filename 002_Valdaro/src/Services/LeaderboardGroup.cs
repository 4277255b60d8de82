/*
 * Selects which leaderboard ILeaderboardManager.GetLeaderboard reads: global or friends.
 */
namespace Valdaro.Services
{
    public enum LeaderboardGroup
    {
        Global, Friends
    }
}
