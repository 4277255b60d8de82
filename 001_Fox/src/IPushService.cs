/*
 * Declares a push-notification service and the delegates for its events: a notification was opened
 * (with an action id) or received, and the service became ready. It exposes readiness, a player
 * id, an app id, the state and age of a pre-permission prompt and whether notifications were
 * accepted.
 */
using System;
using System.Collections.Generic;

namespace Fox
{
    public delegate void PushOpenedHandler(string title, string body, string actionId, IDictionary<string, object> data);

    public delegate void PushReceivedHandler(string title, string body, IDictionary<string, object> data);

    public interface IPushService
    {
        bool IsReady { get; }

        string PlayerId { get; }

        bool HasAskedPrePermission { get; }

        TimeSpan? TimeSinceLastPrePermissionRequest { get; }

        bool HasAcceptedNotifications { get; }

        string AppId { get; set; }

        event PushOpenedHandler PushOpened;

        event PushReceivedHandler PushReceived;

        event Action<string, string> PushIsReady;

        void InitializePush();

        void SetTag(string tagName, object value);

        void ConfirmPrePermission(bool accepted);

        /// <summary>
        /// Try-pattern conversion of payload data: it returns whether the input could be read as T,
        /// and result holds the converted value.
        /// </summary>
        bool TryReadDataAs<T>(object input, out T result);
    }
}
