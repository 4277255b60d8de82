/*
 * Schedules and cancels device-local notifications through the VoxelBusters NotificationService
 * and republishes that plugin's local-notification events as its own two events. Awake resolves
 * the push service, which gates scheduling on the user's consent, and subscribes to the plugin's
 * static events. The native service is fetched lazily on first use. Scheduling turns a wait time
 * and repeat setting into a cross-platform notification that fires relative to the current local
 * clock. The logger's buffered entries can be pulled out through FetchLogContainers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Logger = Fox.LogHelper;

namespace Valdaro.Services
{
    public class LocalNotificationsHandler : Singleton<LocalNotificationsHandler>, ILocalNotificationsService
    {
        /// <summary>
        /// _type is edited in the inspector as a bit mask of UserEngagementType flags.
        /// </summary>
        [BitMask(typeof(UserEngagementType))]
        [UsedImplicitly, SerializeField]
        private UserEngagementType _type;

        [UsedImplicitly, SerializeField]
        private Logger _logger = Logger.CreateDefaults("Local notifications");
        private NotificationService _service;
        private IPushService _externalService;

        public event Action<string, IDictionary> NotificationReceived;
        public event Action<string, IDictionary> NotificationClicked;

        [UsedImplicitly]
        void Awake()
        {
            _externalService = this.GetPushService();
            
            // A launch caused by a local notification is raised as NotificationReceived. A local
            // notification received while running is raised as NotificationClicked.
            NotificationService.DidLaunchWithLocalNotificationEvent += notification => {
                NotificationReceived.SafeInvoke(notification.GetNotificationID(), notification.UserInfo);
            };

            NotificationService.DidReceiveLocalNotificationEvent += notification =>
            {
                NotificationClicked.SafeInvoke(notification.GetNotificationID(), notification.UserInfo);
            };
        }

        private const string DefaultAndroidIcon = "LargeNotification.png";

        private NotificationService Service
        {
            // The native service is looked up once and cached in _service.
            get { return _service ?? (_service = NPBinding.NotificationService); }
        }

        private CrossPlatformNotification CreateNotification(string androidTitle, string message, long fireAfterSec, eNotificationRepeatInterval repeatInterval, IDictionary payload = null, string largeIcon = null)
        {
            // On iOS the message also serves as the alert action text.
            var iosProps = new CrossPlatformNotification.iOSSpecificProperties
                {HasAction = true, AlertAction = message};

            var androidProps = new CrossPlatformNotification.AndroidSpecificProperties
            {
                ContentTitle = androidTitle,
                LargeIcon = largeIcon.HasValue() ? largeIcon : DefaultAndroidIcon, 
            };

            var notification = new CrossPlatformNotification
            {
                AlertBody = message,
                FireDate = DateTime.Now.AddSeconds(fireAfterSec),
                RepeatInterval = repeatInterval,
                UserInfo = payload,
                iOSProperties =  iosProps,
                AndroidProperties = androidProps
            };
            
            return notification;
        }

        public string ScheduleNotification(string androidTitle, string message, TimeSpan waitTime, NotificationRepeatInterval repeat, [CanBeNull] IDictionary payload = null, [CanBeNull] string androidIcon = null)
        {
            // Without consent nothing is scheduled, and the caller gets null instead of an id.
            if (!_externalService.HasAcceptedNotifications)
            {
                _logger.LogWarning($"Trying to send push even though the user has not accepted: {message}");
                return null;
            }

            eNotificationRepeatInterval interval;
            // The project's repeat enum is mapped to the plugin's enum. The result of
            // TryConvertEnum is not checked.
            repeat.TryConvertEnum(out interval);
            // The cast to long drops fractions of a second; 90.7 seconds becomes 90.
            var notif = CreateNotification(androidTitle, message, (long) waitTime.TotalSeconds, interval, payload, androidIcon);
            _logger.LogDebug($"Sending local notification: {message}");
            // The plugin's id for the scheduled notification is returned so callers can track it.
            return Service.ScheduleLocalNotification(notif);
        }

        public void CancelAllNotifications()
        {
            Service.CancelAllLocalNotification();
        }

        public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
        {
            // One container is yielded when auto-send on exception is enabled or when all
            // containers are asked for. Otherwise the sequence is empty. Because this is an
            // iterator, the logger is cleared only when the caller enumerates it.
            if (_logger.AutoSendOnException || !autoConfiguredOnly)
            {
                yield return _logger.GetContainerAndClear();
            }
        }
    }
}
