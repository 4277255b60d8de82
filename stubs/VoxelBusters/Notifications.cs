// Stand-in for VoxelBusters Native Plugins' local notifications (VoxelBusters.NativePlugins): scheduled
// notifications are kept in a list; one whose fire date passes while the game runs is raised through
// DidReceiveLocalNotificationEvent, then dropped or moved on by its repeat interval.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eNotificationRepeatInterval
    {
        NONE,
        MINUTE,
        HOUR,
        DAY,
        WEEK,
        MONTH,
        YEAR
    }

    public class CrossPlatformNotification
    {
        private string _id;

        public string AlertBody { get; set; }

        public DateTime FireDate { get; set; }

        public eNotificationRepeatInterval RepeatInterval { get; set; }

        public IDictionary UserInfo { get; set; }

        public iOSSpecificProperties iOSProperties { get; set; }

        public AndroidSpecificProperties AndroidProperties { get; set; }

        /// <summary>
        /// Null until the notification is scheduled.
        /// </summary>
        public string GetNotificationID()
        {
            return _id;
        }

        internal void SetNotificationID(string id)
        {
            _id = id;
        }

        public class iOSSpecificProperties
        {
            public bool HasAction { get; set; }

            public string AlertAction { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }

            public string LargeIcon { get; set; }
        }
    }

    public class NotificationService
    {
        private readonly List<CrossPlatformNotification> _scheduled = new List<CrossPlatformNotification>();
        private bool _ticking;
        private int _nextId;

        /// <summary>
        /// Raised when the game is started from a notification; nothing starts the game that way here.
        /// </summary>
        public static event Action<CrossPlatformNotification> DidLaunchWithLocalNotificationEvent;

        public static event Action<CrossPlatformNotification> DidReceiveLocalNotificationEvent;

        /// <summary>
        /// For tests: the notifications waiting to fire.
        /// </summary>
        public IReadOnlyList<CrossPlatformNotification> ScheduledNotifications => _scheduled;

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            var id = (++_nextId).ToString();
            notification.SetNotificationID(id);
            _scheduled.Add(notification);
            Debug.Log($"[Notifications stand-in] Scheduled {id} for {notification.FireDate:yyyy-MM-dd HH:mm:ss}: {notification.AlertBody}");

            if (!_ticking)
            {
                // Due notifications are checked only by this per-frame hook while the game runs.
                // The device's own scheduler, by contrast, shows a local notification even when
                // the game is closed; nothing here reaches the system's notification area.
                PlayerLoop.LateTick += Tick;
                _ticking = true;
            }

            return id;
        }

        public void CancelAllLocalNotification()
        {
            Debug.Log($"[Notifications stand-in] Cancelled {_scheduled.Count} notification(s)");
            _scheduled.Clear();
        }

        private void Tick()
        {
            var now = DateTime.Now;
            var due = _scheduled.Where(n => n.FireDate <= now).ToList();
            foreach (var notification in due)
            {
                var next = Advance(notification.FireDate, notification.RepeatInterval);
                if (next.HasValue)
                {
                    while (next.Value <= now)
                    {
                        next = Advance(next.Value, notification.RepeatInterval);
                    }

                    notification.FireDate = next.Value;
                }
                else
                {
                    _scheduled.Remove(notification);
                }

                DidReceiveLocalNotificationEvent?.Invoke(notification);
            }
        }

        private static DateTime? Advance(DateTime date, eNotificationRepeatInterval interval)
        {
            switch (interval)
            {
                case eNotificationRepeatInterval.MINUTE:
                    return date.AddMinutes(1);
                case eNotificationRepeatInterval.HOUR:
                    return date.AddHours(1);
                case eNotificationRepeatInterval.DAY:
                    return date.AddDays(1);
                case eNotificationRepeatInterval.WEEK:
                    return date.AddDays(7);
                case eNotificationRepeatInterval.MONTH:
                    return date.AddMonths(1);
                case eNotificationRepeatInterval.YEAR:
                    return date.AddYears(1);
                default:
                    return null;
            }
        }
    }
}
