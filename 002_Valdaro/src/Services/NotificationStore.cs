using System;
using System.Collections.Generic;
using Fox.Helpers;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.Services
{
    /// <summary>
    /// The plain C# object that is used to store local notifications that haven't fired locally yet
    /// </summary>
    [Serializable]
    public class NotificationStore
    {
        [JsonProperty] public Dictionary<string, NotificationStat> Stats { get; private set; }
        [JsonProperty] public List<LocalNotification> Notifications { get; set; }
        public Dictionary<string, string> Tags { get; set; }
        public List<QueuedNotification> PrePermissionRequests { get; set; }
        public int GiftsCollected { get; set; }
        public int BonusesCollected { get; set; }

        public NotificationStore()
        {
            Stats = new Dictionary<string, NotificationStat>();
            Notifications = new List<LocalNotification>();
            Tags = new Dictionary<string, string>();
            PrePermissionRequests = new List<QueuedNotification>();
        }

        /// <summary>
        /// Records the notification under the caller's id, keeping only the notification's Id as
        /// its type; the same id may be added more than once.
        /// </summary>
        public void AddNotification(string notifcationId, Notification notification, TimeSpan delay, NotificationRepeatInterval interval)
        {
            Notifications.Add(new LocalNotification(notifcationId, notification.Id, delay, interval));
        }

        /// <summary>
        /// Register when notification is clicked/opened
        /// Called by platform specific notification service
        /// </summary>
        public void RegisterClick(string id)
        {
            // A missing entry is created on first sight, so a click can be counted for an id that
            // was never registered as sent.
            if (!Stats.ContainsKey(id))
                Stats.Add(id, new NotificationStat());
            Stats[id].TimesOpened++;
        }

        /// <summary>
        /// Register when the notification is sent. Does NOT mean the player actually received it, just our granular time-based understanding of it.
        /// </summary>
        public void RegisterSend(string id)
        {
            // A missing entry is created on first sight, so ids never need to be registered
            // beforehand.
            if (!Stats.ContainsKey(id))
                Stats.Add(id, new NotificationStat());
            Stats[id].TimesSent++;
        }

        public void SetTag(string tag, object value)
        {
            // A null value is stored as the text "<null>", so it never reads back as an actual
            // null.
            Tags[tag] = value != null ? value.ToString() : "<null>";
        }

        /// <summary>
        /// If the new tag is different, return true and update, otherwise return false;
        /// </summary>
        public bool UpdateTagIfNeeded(string tag, object value)
        {
            // A null value compares as null here but SetTag stores "<null>", so setting null twice
            // in a row still reports a change each time.
            var stringValue = value != null ? value.ToString() : null;
            if (Tags.ContainsKey(tag))
                if (Tags[tag] == stringValue)
                    return false;
            SetTag(tag, value);
            return true;
        }

        /// <summary>
        /// Appends without removing duplicates; calling this twice queues the same defaults twice.
        /// </summary>
        public void AddPrePermssionDefaults(List<QueuedNotification> prePermissionRequests)
        {
            PrePermissionRequests.AddRange(prePermissionRequests);
        }
    }
}
