/*
 * Keeps a persisted notification store and uses it to schedule local notifications, push
 * user-segment tags to the remote push service, and track pre-permission prompts. Awake subscribes
 * to game, coin, local-push and remote-push events, loads the store from disk, seeds default
 * pre-permission requests on the first run, and schedules the library notifications. Every store
 * change is written back at once through SaveStore. Tags reach the remote service only after the
 * user has accepted notifications and only when the store records a new value. Regaining app focus
 * cancels pending local notifications and schedules them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Analytics;
using Notification = Valdaro.Core.Notification;

namespace Valdaro.Services
{
    public class NotificationManager : Singleton<NotificationManager>, INotificationManager
    {
        public static class PushTags
        {
            public const string TutorialDone = "TutorialDone";
            public const string HighestFloor = "HighestFloor";
            public const string DailyBonusClaimPercentage = "DailyBonusClaimPercentage";
        }

        public static class AnalyticsEvents
        {
            public const string PrePermissionDialogDisplayed = "PrePermissionDialogDisplayed";
            public const string PrePermissionDialogAccepted = "PrePermissionDialogAccepted";
        }

        /// <summary>
        /// These inspector-set defaults are copied into the store only when it has no
        /// pre-permission requests.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private List<QueuedNotification> _prePermissionRequests;

        [UsedImplicitly, SerializeField]
        private LogHelper _logger = LogHelper.CreateDefaults("Notifications manager");

        private IGameManager _gameManager;
        private NotificationStore _notificationStore;
        private ILocalNotificationsService _localPushService;
        private IPushService _remotePushService;
        private ICoinManager _coinManager;

        /// <summary>
        /// This always returns false, so callers never show the pre-permission popup.
        /// </summary>
        public bool CanShowPrePermissionPopup { get { return false; } }

        private FileInfo NotificationStoreFile
        {
            get { return _gameManager.GetFilePath("uns"); }
        }

        [UsedImplicitly]
        private void Awake()
        {
            _gameManager = this.GetGameManager();
            _gameManager.GiftClaimed += GiftClaimed;
            _gameManager.ProgressChanged += ProgressChanged;

            // The store must be loaded before the handlers below can fire and before
            // ProcessNotifications. A missing file yields a default store.
            this.ReadDataOrDefault(NotificationStoreFile, out _notificationStore, _gameManager.UseReleaseSecurity);

            _localPushService = this.GetLocalNotificationsHandler();
            _localPushService.NotificationReceived += LocalPushReceived;
            _localPushService.NotificationClicked += LocalPushClicked;

            _remotePushService = this.GetPushService();
            _remotePushService.PushOpened += RemotePushClicked;
            _remotePushService.PushReceived += RemotePushReceived;
            _remotePushService.PushIsReady += PushIsReady;
            
            _coinManager = this.GetCoinManager();
            _coinManager.BalanceChanged += CoinBalanceChanged;

            if (!_notificationStore.PrePermissionRequests.Any())
            {
                // Seeding happens only on the first run. After that, the saved requests keep their
                // consumed state across launches.
                _notificationStore.AddPrePermssionDefaults(_prePermissionRequests);
                SaveStore();
            }

            ProcessNotifications();
        }

        private void CoinBalanceChanged(CoinBalanceChangedData obj)
        {
            if (obj.Reason != BalanceChangeReason.DailyBonus)
            {
                return;
            }

            _notificationStore.BonusesCollected++;
            SaveStore();
            // This is the share of app sessions in which a daily bonus was claimed. For example, 3
            // bonuses over 4 sessions gives 3/4 × 100 = 75.
            int percentage = Mathf.RoundToInt(((float)_notificationStore.BonusesCollected / (float)_gameManager.Profile.AppSessionCount) * 100);
            SetTagIfChanged(PushTags.DailyBonusClaimPercentage, percentage);
        }

        private void ProgressChanged(IUserStats stats)
        {
            UpdateProgressTags();
        }

        private void UpdateProgressTags()
        {
            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                // TutorialDone is sent with a null value, so the tag carries presence only.
                SetTagIfChanged(PushTags.TutorialDone, null);
            }

            // The floor tag is skipped until the player has reached at least floor 1.
            if (_gameManager.UserStats.HighestFloor > 0)
            {
                SetTagIfChanged(PushTags.HighestFloor, _gameManager.UserStats.HighestFloor);
            }
        }

        private void GiftClaimed(IGift gift, GiftPickupEventData giftPickupEventData)
        {
            _notificationStore.GiftsCollected++;
            SaveStore();
            // The tag name is derived from the gift id, and the value is the current UTC tick
            // count as a string, so each claim usually records a new value.
            SetTagIfChanged($"{gift.Id}Claimed", DateTime.UtcNow.Ticks.ToString());
        }

        private void PushIsReady(string playerId, string pushToken)
        {
            // Progress tags are pushed again once the remote service reports it is ready.
            UpdateProgressTags();
        }

        private void RemotePushClicked(string title, string body, string actionid, IDictionary<string, object> data)
        {
            _logger.LogDebug($"Remote notification clicked: {title}");
        }

        private void SetTagIfChanged(string tagName, object value)
        {
            // Without notification consent, neither the store nor the remote service is updated.
            if (!_remotePushService.HasAcceptedNotifications)
            {
                return;
            }

            // The store compares the value with the last one recorded. An unchanged value sends
            // nothing and skips the save.
            if (!_notificationStore.UpdateTagIfNeeded(tagName, value))
            {
                return;
            }

            _remotePushService.SetTag(tagName, value);
            SaveStore();
        }

        private void RemotePushReceived(string title, string body, IDictionary<string, object> data)
        {
            _logger.LogDebug($"Remote notification received: {title}");
        }

        private void LocalPushClicked(string notificationId, IDictionary data)
        {
            // The scheduled payload is expected to carry an "Id" entry, which is the store id used
            // to count clicks.
            string storeId = data["Id"].ToString();

            _notificationStore.RegisterClick(storeId);
            SaveStore();

            _logger.LogDebug($"Local notification clicked: {notificationId}");
        }

        private void LocalPushReceived(string notificationId, IDictionary data)
        {
            _logger.LogDebug($"Local notification received: {notificationId}");
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool focus)
        {
            // Only regaining focus triggers rescheduling. Losing focus leaves what is scheduled in
            // place.
            if (!focus)
            {
                return;
            }

            ProcessNotifications();
        }
        /// <summary>
        /// The player is here: what was scheduled for the absence is cancelled, and each library
        /// notification is scheduled again from now, after its delay.
        /// </summary>
        private void ProcessNotifications()
        {
            _localPushService.CancelAllNotifications();
            // The store list is cleared so it holds only the notifications scheduled in this pass.
            _notificationStore.Notifications.Clear();
            foreach (var notification in ContentManager.Notifications)
            {
                // DelayInHours is turned into a TimeSpan; for example, 24 becomes 24 hours, which
                // the local service converts to 86400 seconds.
                ScheduleNotification(notification, TimeSpan.FromHours(notification.DelayInHours), notification.Interval);
            }
        }

        private void ScheduleNotification(Notification notification, TimeSpan delay, NotificationRepeatInterval interval)
        {
            // The title and body are looked up by localization term at scheduling time, in the
            // current language.
            string androidTitle = LocalizationManager.GetTermTranslation(notification.AndroidTitleKey);
            string message = LocalizationManager.GetTermTranslation(notification.ContentKey);
            string id = _localPushService.ScheduleNotification(androidTitle, message, delay, interval, notification.Payload, notification.AndroidLargeIconName);
            // The returned id, the source notification, the delay and the interval are recorded,
            // and a send is counted against the notification's id.
            _notificationStore.AddNotification(id, notification, delay, interval);
            _notificationStore.RegisterSend(notification.Id);
            SaveStore();
        }

        private void SaveStore()
        {
            this.WriteData(NotificationStoreFile, _notificationStore, _gameManager.UseReleaseSecurity);
        }

        public QueuedNotification GetPrePermissionRequest()
        {
            // The first request not yet consumed is returned, or null once all have been answered.
            return _notificationStore.PrePermissionRequests
                .FirstOrDefault(ppr => !ppr.HasBeenConsumed);
        }

        public void ConsumeQueuedNotification(QueuedNotification request, bool response)
        {
            // The displayed event is reported only when the answered request is the first entry in
            // the list.
            if (request == _notificationStore.PrePermissionRequests.First())
            {
                Analytics.CustomEvent(AnalyticsEvents.PrePermissionDialogDisplayed);
            }

            if (response)
            {
                Analytics.CustomEvent(AnalyticsEvents.PrePermissionDialogAccepted);
            }

            // Setting Response on the store's own request object and then saving keeps the answer
            // across launches.
            request.Response = response;
            SaveStore();
        }

        public void Reset()
        {
            // Deleting the file first makes ReadDataOrDefault return a fresh default store.
            NotificationStoreFile.Delete();
            this.ReadDataOrDefault(NotificationStoreFile, out _notificationStore, _gameManager.UseReleaseSecurity);
        }

        public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
        {
            // This works like the local handler's log fetch: it yields one container, clearing the
            // logger on enumeration, when auto-send is on or when all containers are requested.
            if (_logger.AutoSendOnException || !autoConfiguredOnly)
            {
                yield return _logger.GetContainerAndClear();
            }
        }
    }
}
