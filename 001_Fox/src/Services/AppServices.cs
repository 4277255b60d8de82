/*
 * Provides app-wide services: JSON persistence of the user profile, interface-language switching
 * and the store-rating prompt. Awake builds the serializer settings, loads the rating schedule and
 * the rated flag, finds the IAppManager and creates the rating controller, and only then calls the
 * Init hook. File I/O and the rating checks therefore assume Awake has run. The user is loaded
 * lazily from the persistent data path, and outside the editor and debug builds that file is
 * encrypted with the inspector-set key and vector.
 */
using System.Globalization;

namespace Fox.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Extensions;
    using Fox.Helpers;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using UnityEngine;
    using VoxelBusters.NativePlugins;
    using VoxelBusters.NativePlugins.Internal;
    using I2.Loc;
    using RuntimePlatform = UnityEngine.RuntimePlatform;

    public partial class AppServices : Singleton<AppServices>, IAppServices
    {
        #region Editor variables

        [SerializeField] private QueuedNotificationCollection _rateAppNotifications;
        [SerializeField] private byte[] _encryptionKeys;
        [SerializeField] private byte[] _encryptionVector;
        [SerializeField] private List<Language> _supportedLanguages;
        [SerializeField] private LogHelper _logger = LogHelper.CreateDefaults("AppServices", Color.HSVToRGB(0.49f, .7f, .74f));

        #endregion

        #region Private fields

        private JsonSerializerSettings _serializerSettings;
        private CultureInfo _locale;
        private IAppUser _user;
        private IAppManager _appManager;
        private bool _hasRated;
        /// <summary>
        /// PlayerPrefs key whose boolean value Awake reads into _hasRated.
        /// </summary>
        private const string HasRatedAppKey = "HasRatedAppKey";

        #endregion

        #region Properties

        /// <summary>
        /// Reads I2's current language code. Locale builds its CultureInfo from this code and
        /// caches it until SetLanguage clears the cache.
        /// </summary>
        public virtual string LanguageCode => LocalizationManager.CurrentLanguageCode;

        /// <summary>
        /// The current culture should reflect the selected language and its correctly formatted strings.
        /// </summary>
        public CultureInfo Locale => _locale ?? (_locale = new CultureInfo(LanguageCode));
        /// <summary>
        /// ReadFromFile decrypts only when this is false, so it assumes the file was written in the
        /// same mode.
        /// </summary>
        private bool IsDevMode => Application.isEditor || Debug.isDebugBuild;

        /// <summary>
        /// The checks run in this order: no network, then already rated, then whether the rating
        /// schedule holds a notification for the current session count.
        /// </summary>
        public virtual bool CanAskForRating
        {
            get
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    return false;
                }
                if (_hasRated)
                {
                    return false;
                }
                return RateAppNotifications.GetNotification(NotificationsThresholdValue) != null;
            }
        }

        /// <summary>
        /// Loaded on first access. A missing file yields a new AppUser with default preferences.
        /// </summary>
        public IAppUser User => _user ?? (_user = LoadUser());
        public byte[] EncryptionKeys { get => _encryptionKeys; set => _encryptionKeys = value; }
        public byte[] EncryptionVector { get => _encryptionVector; set => _encryptionVector = value; }
        protected LogHelper Logger => _logger;

        protected virtual FileInfo UserFile => new FileInfo(Application.persistentDataPath + "/user.prefs");
        protected QueuedNotificationCollection RateAppNotifications => _rateAppNotifications;
        protected virtual int NotificationsThresholdValue => _appManager.SessionCount;

        #endregion

        #region Unity implementation

        private void Awake()
        {
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };
            _rateAppNotifications = QueuedNotificationCollection.LoadOrCreate(RateAppNotifications);
            _hasRated = GetPlayerPrefsBool(HasRatedAppKey);
            _appManager = GetInterface<IAppManager>();

            _logger.LogDebug("Rate my app status: " + RateAppNotifications);

            _rateHandler = new RateMyAppGenericController();

            Init();
        }

        protected virtual void Init()
        {

        }

        #endregion

        #region Implementation

        private IAppUser LoadUser()
        {
            var user = ReadFromFile<AppUser>(UserFile);
            return user ?? new AppUser();
        }

        public void SaveUser()
        {
            // Goes through User, so saving before any read loads or creates the user first.
            WriteToFile(User, UserFile);
        }

        public void SetLanguage(string languageCode)
        {
            // Matches Code exactly and case-sensitively. An unknown code only logs a warning and
            // keeps the current language.
            var lang = _supportedLanguages.FirstOrDefault(l => l.Code == languageCode);
            if (lang != null)
            {
                LocalizationManager.SetLanguageAndCode(lang.Name, lang.Code);
                // Clearing the cache makes the next Locale read rebuild the culture from the new
                // code.
                _locale = null;
            }
            else
            {
                _logger.LogWarning("Language not found: " + languageCode);
            }
        }

        public void ShowRateDialog(Action<bool> dialogCallback)
        {
            // When asking is not allowed, dialogCallback is never invoked.
            if (!CanAskForRating)
            {
                return;
            }

            var notification = RateAppNotifications.GetNotification(_appManager.SessionCount);
            var buttons = new[] { ScriptLocalization.Popups.NativeRateCancel, ScriptLocalization.Popups.NativeRateOK };
            _rateHandler.ShowDialog(ScriptLocalization.Popups.NativeRateTitle,
                ScriptLocalization.Popups.NativeRateText,
                buttons,
                (buttonName) =>
                {
                    // The second button carries the OK label, so a click counts as yes only when
                    // its name equals that label.
                    var yesClick = buttonName == buttons[1];
                    dialogCallback.SafeInvoke(yesClick);
                    // The caller learns the answer before the notification is consumed, and the
                    // store flow only starts on yes.
                    RateAppNotifications.ConsumeQueuedNotification(notification, yesClick);

                    if (yesClick)
                    {
                        _rateHandler.OnRate();
                    }
                });
        }

        public virtual void RatingDismissed()
        {
            // Consumes the current session's notification, if one exists, through the overload
            // without the yes flag.
            var notification = RateAppNotifications.GetNotification(_appManager.SessionCount);
            if (notification != null)
            {
                RateAppNotifications.ConsumeQueuedNotification(notification);
            }
        }

        public void OpenAppStore()
        {
            var storeLink = "";
            // The Windows editor opens the web store page, and Android and iOS use their store URL
            // schemes. Any other platform, including other editors, throws
            // ArgumentOutOfRangeException.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    storeLink = "https://play.google.com/store/apps/details?id={appId}";
                    break;
                case RuntimePlatform.Android:
                    storeLink = "market://details?id={appId}";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    storeLink = "itms-apps://itunes.apple.com/app/{appId}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Application.OpenURL(storeLink.Replace("{appId}", Application.identifier));
        }

        public void WriteToFile(object data, FileInfo file)
        {
            var encrypter = new Encrypter(EncryptionKeys, EncryptionVector);
            var json = JsonConvert.SerializeObject(data, _serializerSettings);

            var content = IsDevMode ? json : encrypter.EncryptToString(json);
            // The parent directory is created first because File.WriteAllText fails when it is
            // missing; an existing file is overwritten.
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            File.WriteAllText(file.FullName, content);
        }

        public T ReadFromFile<T>(FileInfo file)
        {
            if (!file.Exists)
            {
                // A missing file is not an error. The result is default(T), which is null for
                // AppUser.
                return default(T);
            }
            var content = File.ReadAllText(file.FullName);
            var encrypter = new Encrypter(EncryptionKeys, EncryptionVector);
            return JsonConvert.DeserializeObject<T>(IsDevMode ? content : encrypter.DecryptString(content));
        }

        public string SerializeObject(object data)
        {
            return JsonConvert.SerializeObject(data, _serializerSettings);
        }

        public T DeserializeObject<T>(string json)
        {
            // Uses Json.NET's default settings, not the ones SerializeObject writes with.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns false only when reading or parsing throws. A missing file still returns true
        /// with default(T).
        /// </summary>
        public bool TryReadFromFile<T>(FileInfo file, out T result)
        {
            try
            {
                result = ReadFromFile<T>(file);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read file: " + e.Message);
                result = default(T);
                return false;
            }
        }

        #endregion
    }

    public class AppUser : IAppUser
    {
        /// <summary>
        /// The property is private, so JsonProperty is what makes Json.NET write and read the
        /// preferences.
        /// </summary>
        [JsonProperty]
        private UserPreferences PreferencesInternal { get; set; }

        /// <summary>
        /// Read-only interface view, excluded from JSON; the private property carries the data.
        /// </summary>
        [JsonIgnore]
        public IUserPreferences Preferences => PreferencesInternal;

        /// <summary>
        /// Json.NET runs this constructor before filling properties, so a file without preferences
        /// keeps these defaults.
        /// </summary>
        public AppUser()
        {
            PreferencesInternal = new UserPreferences();
        }
    }

    public class UserPreferences : IUserPreferences
    {
        public bool UseSfx { get; set; }
        public bool UseMusic { get; set; }

        public UserPreferences()
        {
            UseSfx = true;
            UseMusic = true;
        }
    }
} // Namespace 
