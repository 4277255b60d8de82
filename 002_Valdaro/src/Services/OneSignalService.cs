using System;
using Fox;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Services
{
    /// <summary>
    /// Remote push through OneSignal: starts the SDK, relays received and opened pushes, sends tags
    /// and keeps the player's answer to the game's pre-permission prompt.
    /// </summary>
    public class OneSignalService : Singleton<OneSignalService>, IPushService
    {
        private const string HasAskedPrePermissionKey = "OneSignalHasAskedPrePermission";
        private const string LastPrePermissionRequestKey = "OneSignalLastPrePermissionRequest";

        [UsedImplicitly, SerializeField]
        private string _appId;

        [UsedImplicitly, SerializeField]
        private LogHelper _logger = LogHelper.CreateDefaults("Push");

        private bool _initialized;

        public event PushOpenedHandler PushOpened;
        public event PushReceivedHandler PushReceived;
        public event Action<string, string> PushIsReady;

        public bool IsReady { get; private set; }

        public string PlayerId { get; private set; }

        public string AppId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        public bool HasAskedPrePermission => GetPlayerPrefsBool(HasAskedPrePermissionKey);

        public TimeSpan? TimeSinceLastPrePermissionRequest
        {
            get
            {
                long ticks;
                if (!long.TryParse(PlayerPrefs.GetString(LastPrePermissionRequestKey, string.Empty), out ticks))
                {
                    return null;
                }

                return DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Read from the SDK on each call, so the services that ask in their Awake, before Start, get the
        /// device's answer too.
        /// </summary>
        public bool HasAcceptedNotifications => Permission == OSNotificationPermission.Authorized;

        // Cast: the SDK hands the status as the number of the project's OSNotificationPermission.
        private OSNotificationPermission Permission => (OSNotificationPermission)OneSignal.GetPermissionSubscriptionState().permissionStatus.status;

        /// <summary>
        /// Started in Start so that the services subscribing in Awake get PushIsReady.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            InitializePush();
        }

        public void InitializePush()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            OneSignal.StartInit(AppId)
                .HandleNotificationReceived(OnNotificationReceived)
                .HandleNotificationOpened(OnNotificationOpened)
                .EndInit();

            OneSignal.IdsAvailable(OnIdsAvailable);
        }

        /// <summary>
        /// A null value is sent as an empty tag.
        /// </summary>
        public void SetTag(string tagName, object value)
        {
            OneSignal.SendTag(tagName, value == null ? string.Empty : value.ToString());
        }

        /// <summary>
        /// The answer and its time are kept either way; only an accepted prompt goes on to the
        /// platform's permission request.
        /// </summary>
        public void ConfirmPrePermission(bool accepted)
        {
            SetPlayerPrefsBool(HasAskedPrePermissionKey, true);
            PlayerPrefs.SetString(LastPrePermissionRequestKey, DateTime.UtcNow.Ticks.ToString());

            if (accepted)
            {
                OneSignal.PromptForPushNotificationsWithUserResponse(OnPermissionResponse);
            }
        }

        /// <summary>
        /// The payload is taken as is when it already is a T, otherwise it goes through JSON.
        /// </summary>
        public bool TryReadDataAs<T>(object input, out T result)
        {
            if (input is T)
            {
                result = (T)input;
                return true;
            }

            try
            {
                string json = input as string ?? JsonConvert.SerializeObject(input);
                result = JsonConvert.DeserializeObject<T>(json);
                return result != null;
            }
            catch (JsonException e)
            {
                _logger.LogWarning($"Push data could not be read as {typeof(T).Name}: {e.Message}");
                result = default(T);
                return false;
            }
        }

        private void OnPermissionResponse(bool accepted)
        {
            _logger.LogDebug($"Push permission answered: {Permission}");
        }

        private void OnIdsAvailable(string playerId, string pushToken)
        {
            PlayerId = playerId;
            IsReady = true;
            PushIsReady?.Invoke(playerId, pushToken);
        }

        private void OnNotificationReceived(OSNotification notification)
        {
            OSNotificationPayload payload = notification.payload;
            PushReceived?.Invoke(payload.title, payload.body, payload.additionalData);
        }

        private void OnNotificationOpened(OSNotificationOpenedResult result)
        {
            OSNotificationPayload payload = result.notification.payload;
            PushOpened?.Invoke(payload.title, payload.body, result.action.actionID, payload.additionalData);
        }
    }
}
