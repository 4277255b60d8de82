/*
 * Lists two revive methods; WatchedAd is 0 and therefore the default value.
 */
namespace Valdaro.Core
{
    public enum ReviveMethod
    {
        WatchedAd,
        UseCoins,
    }
}
