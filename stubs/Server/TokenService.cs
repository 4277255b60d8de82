// The game's server stand-in: the token endpoint Fox DataHandler logs in with (POST /token, a url-encoded form
// with the fields named by DefaultModelKeys.OAuthKeys). It checks the client id and secret, then the grant:
// "password" (username or invite_id, and password; a user name seen for the first time is registered with
// its password, later logins must give the same one) or "refresh_token" (a refresh token it issued, not
// expired; it is replaced by a new one). It answers DataHandlerBase.AccessTokenData, or on bad input status
// 400 with DataHandler's ApiBaseError body {"error", "error_description"}. Tokens and users live in memory.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Fox.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Valdaro.Server
{
    internal sealed class TokenService
    {
        private static readonly TimeSpan AccessTokenLife = TimeSpan.FromHours(24);
        private static readonly TimeSpan RefreshTokenLife = TimeSpan.FromDays(14);
        // DataHandler reads its error body as the protected DataHandlerBase.ApiBaseError: the same type is written here.
        private static readonly Type ErrorType = typeof(DataHandlerBase).GetNestedType("ApiBaseError", BindingFlags.NonPublic)
            ?? throw new MissingMemberException(nameof(DataHandlerBase), "ApiBaseError");

        private readonly DefaultModelKeys.OAuthKeys _keys = new DefaultModelKeys().OAuth;
        private readonly string _authorizationHeader = new DefaultModelKeys().Headers.Authorization;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, Grant> _accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();

        private sealed class Grant
        {
            public string UserName;
            public DateTime ExpiresAt;
        }

        public TokenService(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public async Task HandleAsync(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                await Error(context, "invalid_request", "The request must be a url-encoded form.");
                return;
            }
            var form = await context.Request.ReadFormAsync();
            string Field(string name) => form.TryGetValue(name, out StringValues v) ? v.ToString() : null;

            if (Field(_keys.ClientId) != _clientId || Field(_keys.ClientSecret) != _clientSecret)
            {
                await Error(context, "invalid_client", "The client id or client secret is incorrect.");
                return;
            }

            string userName;
            switch (Field(_keys.GrantType))
            {
                case "password":
                    var inviteId = Field("invite_id");
                    userName = string.IsNullOrEmpty(Field(_keys.Username)) && !string.IsNullOrEmpty(inviteId) ? "invite:" + inviteId : Field(_keys.Username);
                    var password = Field(_keys.Password);
                    if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                    {
                        await Error(context, "invalid_request", "The user name and password are required.");
                        return;
                    }
                    lock (_lock)
                    {
                        if (_passwords.TryGetValue(userName, out var known) && known != password)
                        {
                            userName = null;
                        }
                        else
                        {
                            _passwords[userName] = password;
                        }
                    }
                    if (userName == null)
                    {
                        await Error(context, "invalid_grant", "The user name or password is incorrect.");
                        return;
                    }
                    break;
                case "refresh_token":
                    var refreshToken = Field(_keys.RefreshToken);
                    Grant grant = null;
                    lock (_lock)
                    {
                        if (!string.IsNullOrEmpty(refreshToken) && _refreshTokens.TryGetValue(refreshToken, out grant))
                        {
                            _refreshTokens.Remove(refreshToken);
                        }
                    }
                    if (grant == null || grant.ExpiresAt < DateTime.UtcNow)
                    {
                        await Error(context, "invalid_grant", "The refresh token is invalid or has expired.");
                        return;
                    }
                    userName = grant.UserName;
                    break;
                case null:
                case "":
                    await Error(context, "invalid_request", "The grant_type field is required.");
                    return;
                default:
                    await Error(context, "unsupported_grant_type", $"The grant type '{Field(_keys.GrantType)}' is not supported.");
                    return;
            }

            await Wire.WriteAsync(context, 200, Issue(userName));
        }

        /// <summary>
        /// True when the request carries no Authorization header (the game's gift calls send none unless it
        /// logged in), or carries "Bearer" and an access token issued here that has not expired.
        /// </summary>
        public bool IsAuthorized(HttpRequest request)
        {
            if (!request.Headers.TryGetValue(_authorizationHeader, out var header) || StringValues.IsNullOrEmpty(header))
            {
                return true;
            }
            var value = header.ToString();
            if (!value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (_lock)
            {
                return _accessTokens.TryGetValue(value.Substring(7).Trim(), out var grant) && grant.ExpiresAt > DateTime.UtcNow;
            }
        }

        private DataHandlerBase.AccessTokenData Issue(string userName)
        {
            var issued = DateTime.UtcNow;
            var access = NewToken();
            var refresh = NewToken();
            lock (_lock)
            {
                _accessTokens[access] = new Grant { UserName = userName, ExpiresAt = issued + AccessTokenLife };
                _refreshTokens[refresh] = new Grant { UserName = userName, ExpiresAt = issued + RefreshTokenLife };
            }
            var token = new DataHandlerBase.AccessTokenData();
            Set(token, nameof(DataHandlerBase.AccessTokenData.AccessToken), access);
            Set(token, nameof(DataHandlerBase.AccessTokenData.TokenType), "bearer");
            Set(token, nameof(DataHandlerBase.AccessTokenData.ExpiresIn), (int?)AccessTokenLife.TotalSeconds);
            Set(token, nameof(DataHandlerBase.AccessTokenData.UserName), userName);
            Set(token, nameof(DataHandlerBase.AccessTokenData.DisplayName), userName);
            Set(token, nameof(DataHandlerBase.AccessTokenData.RefreshToken), refresh);
            Set(token, nameof(DataHandlerBase.AccessTokenData.IssuedAt), (DateTime?)issued);
            // The access token's expiry; DataHandler renews through the refresh token shortly before it.
            Set(token, nameof(DataHandlerBase.AccessTokenData.ExpiresAt), (DateTime?)(issued + AccessTokenLife));
            return token;
        }

        private static Task Error(HttpContext context, string error, string description)
        {
            var body = Activator.CreateInstance(ErrorType);
            Set(body, "Error", error);
            Set(body, "ErrorDescription", description);
            return Wire.WriteAsync(context, 400, body);
        }

        /// <summary>Sets a property through its own (private) setter, as Newtonsoft does when it reads the type.</summary>
        private static void Set(object target, string property, object value)
        {
            var info = target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingMemberException(target.GetType().Name, property);
            info.SetValue(target, value);
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
