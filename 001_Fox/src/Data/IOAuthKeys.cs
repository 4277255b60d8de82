/*
 * Lists the string keys for OAuth token request fields: client id and secret, device id, grant
 * type, username and password, refresh token, and a Facebook token.
 */
namespace Fox.Data
{
    public interface IOAuthKeys
    {
        string ClientId { get; }

        string ClientSecret { get; }

        string DeviceId { get; }

        string GrantType { get; }

        string Password { get; }

        string RefreshToken { get; }

        string Username { get; }

        string FacebookToken { get; }
    }
}
