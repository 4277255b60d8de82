// Stand-in for UnityEngine.SocialPlatforms: the time range of a leaderboard query.
namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today = 0,
        Week = 1,
        AllTime = 2
    }
}
