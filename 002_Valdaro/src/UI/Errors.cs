/*
 * Holds integer error codes: 1 for a failed highscore load, 2 for a failed Facebook connect.
 */
namespace Valdaro.UI
{
    public static class Errors
    {
        public const int FailedToLoadHighscore = 1;
        public const int FacebookConnectFailed = 2;
    }
}
