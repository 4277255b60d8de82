/*
 * Declares login by credentials, by refresh token or from an invite, along with password reset and
 * logout. It exposes user and login state flags and raises events on login and logout.
 */
using System;

namespace Fox
{
    /// <summary>
    /// Describes the given behaviour of a LoginHandler,
    /// which logs a user in via credentials or tokens.
    /// </summary>
    public interface ILoginHandler
    {
        string UserName { get; }
        string UserId { get; }
        bool IsLoggedIn { get; }
        bool CredentialsRequired { get; }
        string UserDisplayName { get; }
        bool RefreshTokenLoginFailed { get; }
        bool AllowAnonymous { get; }
        event Action<string> LoggedIn;
        event Action LoggedOut;
        /// <summary>
        /// Success callbacks receive a string, and failure callbacks receive a string and an int.
        /// </summary>
        void TryLoginWithCredentials(string user, string password, Action<string> succeeded, Action<string, int> failed);
        void TryLoginWithRefreshToken(Action<string> succeeded, Action<string, int> failed);
        void TryLoginFromInvite(string inviteId, string password, Action<string> succeeded, Action<string, int> failed);
        /// <summary>
        /// Unlike the login methods, success takes no argument here and the error callback receives
        /// only a string.
        /// </summary>
        void ResetPassword(string identifier, Action succeeded, Action<string> error);

        void Logout();
    }
}
