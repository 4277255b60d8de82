/*
 * Declares a Facebook service with initialization through ready and failure callbacks, logout, and
 * friend invites. It exposes login, profile image, friend and permission state. Events report
 * changes to the user, friends and permissions. Scores are posted and fetched through callbacks
 * that report a bool status.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Fox
{
    /// <summary>
    /// Interface that describes the basic functionality
    /// of a Facebook Service.
    /// </summary>
    public interface IFacebookService
    {
        bool IsInitialized { get; }
        bool IsLoggedIn { get; }
        bool IsReady { get; }
        Sprite DefaultProfileSprite { get; }
        bool HasProfileImageLoaded { get; }
        Sprite ProfileImage { get; }
        bool HasFriendsLoaded { get; }
        ILocalFacebookUser User { get; }
        bool HasFriendsPermission { get; }
        string Token { get; }
        bool HasPublishPermission { get; }

        event Action<ILocalFacebookUser> UserUpdated;
        event Action<IEnumerable<IFacebookUser>> FriendsUpdated;
        event Action PermissionsGrantedFailed;
        event Action PublishPermissionsGrantedFailed;
        event Action PublishPermissionsGranted;
        event Action LoggedIn;
        void Init(Action readyCallback, Action failedCallback);
        void Logout();
        void InviteFriends();
        void OpenAppPage();
        void AskForPublishPermissions(Action successCallback, Action failCallback);
        /// <summary>
        /// additionalData may be left out and then defaults to null.
        /// </summary>
        void PostUserScore(int score, Action<bool> statusCallback, IDictionary<string, string> additionalData = null);
        /// <summary>
        /// The callback gets a bool status, an int, and a dictionary mapping each IFacebookUser to
        /// an int.
        /// </summary>
        void FetchAppScores(Action<bool, int, Dictionary<IFacebookUser, int>> statusCallback);
        void WaitForProfileImage(string userId, Image image);
        IFacebookUser GetFriendById(string userId);
    }
}
