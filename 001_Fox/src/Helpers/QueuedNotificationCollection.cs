using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// One-shot prompts (rate, share, floor record ...) each waiting for one value of a count
    /// such as the session count or the stage order. The inspector gives the prompts and the name the state
    /// is saved under; LoadOrCreate puts the saved consumed states back on them. A collection
    /// without a name is kept in memory only.
    /// </summary>
    [Serializable]
    public class QueuedNotificationCollection
    {
        [SerializeField, JsonProperty("Name")] private string _name;
        [SerializeField, JsonProperty("Notifications")] private List<QueuedNotification> _notifications = new List<QueuedNotification>();

        private FileInfo SaveFile
        {
            get { return new FileInfo(Application.persistentDataPath + "/notifications_" + _name + ".json"); }
        }

        /// <summary>
        /// The defaults' prompts with the consumed state and response saved for the same trigger
        /// value. No defaults give an empty collection; an unreadable save is logged and ignored.
        /// </summary>
        public static QueuedNotificationCollection LoadOrCreate(QueuedNotificationCollection defaults)
        {
            var collection = new QueuedNotificationCollection();
            if (defaults == null)
                return collection;

            collection._name = defaults._name;
            collection._notifications = (defaults._notifications ?? new List<QueuedNotification>())
                .Where(n => n != null)
                .Select(n => new QueuedNotification(n.TriggerValue, n.HasBeenConsumed, n.Response))
                .ToList();

            if (string.IsNullOrEmpty(collection._name) || !collection.SaveFile.Exists)
                return collection;

            try
            {
                var saved = JsonConvert.DeserializeObject<QueuedNotificationCollection>(File.ReadAllText(collection.SaveFile.FullName));
                foreach (var notification in collection._notifications)
                {
                    var match = saved?._notifications?.FirstOrDefault(s => s != null && s.TriggerValue == notification.TriggerValue);
                    if (match != null && match.HasBeenConsumed)
                        notification.Consume(match.Response);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Reading the saved notifications {collection._name} failed: {e.Message}");
            }

            return collection;
        }

        /// <summary>
        /// The waiting prompt whose trigger value is the value, or null when none is waiting for
        /// it.
        /// </summary>
        public QueuedNotification GetNotification(int value)
        {
            return _notifications.FirstOrDefault(n => !n.HasBeenConsumed && n.TriggerValue == value);
        }

        /// <summary>
        /// Marks the prompt consumed with the user's response (none when dismissed). Saves unless
        /// save is false: a prompt that cannot come again (a floor record) need not be written.
        /// </summary>
        public void ConsumeQueuedNotification(QueuedNotification notification, bool? response = null, bool save = true)
        {
            if (notification == null)
                return;

            notification.Consume(response);

            if (save)
                Save();
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(_name))
                return;

            var file = SaveFile;
            if (!file.Directory.Exists)
                file.Directory.Create();
            File.WriteAllText(file.FullName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public override string ToString()
        {
            var states = _notifications.Select(n =>
                n.TriggerValue + (n.HasBeenConsumed ? " consumed" + (n.Response.HasValue ? (n.Response.Value ? " (yes)" : " (no)") : "") : " waiting"));
            return (string.IsNullOrEmpty(_name) ? "notifications" : _name) + ": " + string.Join(", ", states);
        }
    }
}
