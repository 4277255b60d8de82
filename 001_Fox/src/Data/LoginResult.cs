/*
 * Plain holder for an access token, a user name and an expiry value kept as a string.
 */
namespace Fox.Data
{
    public class LoginResult
    {
        public string AccessToken { get; set; }
        public string UserName { get; set; }
        public string ExpiresIn { get; set; }
    }
}
