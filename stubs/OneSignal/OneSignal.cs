// Stand-in for the OneSignal push SDK (global OneSignal class and its OS* types): no push service here.
// The SDK's calls are logged. The permission status is handed as the number of the project's own
// OSNotificationPermission (0 not determined, 1 denied, 2 authorized); until a prompt is answered it is
// authorized, as Android (the platform the engine stand-in reports) reports for an app that never asks.
// The permission prompt is answered on a later frame with OneSignal.PermissionAccepted (a static a test
// may set; default false) and the answer is kept in PlayerPrefs as the device would keep it; the player
// id (also kept) is handed out on a later frame.
// No push ever arrives, so the notification handlers are kept but never called.
using System;
using System.Collections.Generic;
using UnityEngine;

public class OSNotificationPayload
{
    public string title;
    public string body;
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}

public class OSPermissionState
{
    public int status;
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus;
}

public static class OneSignal
{
    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public delegate void PromptForPushNotificationsUserResponse(bool accepted);

    /// <summary>
    /// What the player answers to the system's push permission prompt. Test hook; default false.
    /// </summary>
    public static bool PermissionAccepted;

    private const string PermissionKey = "OneSignalStandIn.Permission";
    private const string PlayerIdKey = "OneSignalStandIn.PlayerId";
    private const int Denied = 1;
    private const int Authorized = 2;

    private static int Permission
    {
        get => PlayerPrefs.GetInt(PermissionKey, Authorized);
        set => PlayerPrefs.SetInt(PermissionKey, value);
    }

    public static UnityBuilder StartInit(string appId)
    {
        return new UnityBuilder(appId);
    }

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        return new OSPermissionSubscriptionState
        {
            permissionStatus = new OSPermissionState { status = Permission }
        };
    }

    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        var playerId = PlayerPrefs.GetString(PlayerIdKey, "");
        if (playerId == "")
        {
            playerId = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(PlayerIdKey, playerId);
        }

        StandIns.LaterFrame.Run(() =>
        {
            var pushToken = Permission == Authorized ? "stand-in-token-" + playerId : null;
            callback?.Invoke(playerId, pushToken);
        });
    }

    public static void SendTag(string key, string value)
    {
        Debug.Log($"[OneSignal stand-in] Tag {key} = {value}");
    }

    public static void PromptForPushNotificationsWithUserResponse(PromptForPushNotificationsUserResponse callback)
    {
        StandIns.LaterFrame.Run(() =>
        {
            var accepted = PermissionAccepted;
            Permission = accepted ? Authorized : Denied;
            Debug.Log($"[OneSignal stand-in] Push permission prompt answered: {(accepted ? "accepted" : "declined")}");
            callback?.Invoke(accepted);
        });
    }

    public class UnityBuilder
    {
        private readonly string _appId;
        private NotificationReceived _received;
        private NotificationOpened _opened;

        internal UnityBuilder(string appId)
        {
            _appId = appId;
        }

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            _received = handler;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            _opened = handler;
            return this;
        }

        public void EndInit()
        {
            Debug.Log($"[OneSignal stand-in] Started for app {_appId}");
        }
    }
}
