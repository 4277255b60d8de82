/*
 * Supplies a fixed user name and password as compile-time string constants.
 */
namespace Valdaro.Core.Data
{
    public static class ValdaroApp
    {
        public const string UserName = "ValdaroAppUser";
        public const string Password = "YOUR_APP_PASSWORD";
    }
}
