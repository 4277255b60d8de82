using Fox;
using Fox.Configuration;
using Fox.Data;
using Fox.Extensions;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Valdaro.Services;
using Fox.Managers;
using Fox.Helpers;
using System;
using UnityEngine.Events;
using Fox.UI;
using Fox.Services;
using Valdaro.UI;

namespace Valdaro.Core {
    public static class Extensions {
        #region Services and Managers
        private static IEncryptionService _encryptionService;

        /// <summary>
        /// Cached on first use, so later swaps of the singleton instance are not picked up.
        /// </summary>
        private static IEncryptionService Encrypter => _encryptionService ?? (_encryptionService = Singleton<EncryptionService>.Instance);

        public static ValdaroScreenManager GetScreenManager(this object obj) {
            return (ValdaroScreenManager)Singleton<ScreenManager>.Instance;
        }

        public static IGameManager GetGameManager(this object obj) {
            return Singleton<GameManager>.Instance;
        }

        public static ICoinManager GetCoinManager(this object obj) {
            return Singleton<CoinManager>.Instance;
        }

        public static AnalyticsManager GetAnalyticsManager(this object obj) {
            return Singleton<AnalyticsManager>.Instance;
        }

        public static ILeaderboardManager GetLeaderboardManager(this object obj) {
            return Singleton<LeaderboardManager>.Instance;
        }

        public static IGiftCodeService GetGiftCodeService(this object obj) {
            return ValdaroDataHandler.Instance;
        }

        public static IDeeplinksHandler GetDeeplinksHandler(this object obj) {
            return Singleton<BranchService>.Instance;
        }

        public static ILogPublisher GetLogPublisher(this object obj) {
            return Singleton<LogglyHandler>.Instance;
        }

        public static IAdsManager GetAdsManager(this object obj) {
            return Singleton<AdsManager>.Instance;
        }

        public static ILeaderboardService GetExternalLeaderboardService(this object obj) {
            return Singleton<ExternalLeaderboardHandler>.Instance;
        }

        private static IValdaroAppServices _appServices;

        public static IValdaroAppServices GetAppServices(this object obj) {
            // The cast throws on first use if the AppServices instance does not implement
            // IValdaroAppServices; the result is then cached for all callers.
            return _appServices ?? (_appServices = (IValdaroAppServices)Singleton<AppServices>.Instance);
        }

        public static ISoundManager GetSoundManager(this object obj) {
            return Singleton<SoundManager>.Instance;
        }

        public static IStoreService GetStoreService(this object obj) {
            return Singleton<IAPManager>.Instance;
        }

        public static ITutorialManager GetTutorialManager(this object obj) {
            return Singleton<TutorialManager>.Instance;
        }

        public static ILocalNotificationsService GetLocalNotificationsHandler(this object obj) {
            return Singleton<LocalNotificationsHandler>.Instance;
        }

        public static IPushService GetPushService(this object obj) {
            return Singleton<OneSignalService>.Instance;
        }

        public static INotificationManager GetNotificationManager(this object obj) {
            return Singleton<NotificationManager>.Instance;
        }

        public static IObjectPoolHandler GetPoolHandler(this object obj) {
            return Singleton<ObjectPoolManager>.Instance;
        }

        public static IStageVisualsHandler GetStageVisualsHandler(this object obj) {
            return Singleton<StageVisualsHandler>.Instance;
        }
        #endregion

        #region Game Balancing
        /// <summary>
        /// Applies the game difficulty multiplier to this value.
        /// </summary>
        /// <param name="invert">Set to true, the result will be divided by the multiplier instead of multiplied.</param>
        public static float ApplyDifficulty(this float value, bool invert = false) {
            // With invert set, the value is multiplied by 1 / multiplier, so a multiplier of zero
            // yields infinity.
            return value * (invert ? ContentManager.GameConstants.InvertedDifficultyMultiplier
                : ContentManager.GameConstants.DifficultyMultiplier);
        }

        /// <summary>
        /// Applies the game difficulty multiplier to this value and return it rounded as an integer.
        /// </summary>
        /// <param name="invert">Set to true, the result will be divided by the multiplier instead of multiplied.</param>
        public static int ApplyDifficulty(this int value, bool invert = false) {
            // Rounds with Mathf.RoundToInt, which rounds halves to even: 5 × 0.5 = 2.5 gives 2.
            return Mathf.RoundToInt(value * (invert ? ContentManager.GameConstants.InvertedDifficultyMultiplier
                : ContentManager.GameConstants.DifficultyMultiplier));
        }

        /// <summary>
        /// Applies the game speed multiplier to the value.
        /// </summary>
        /// <param name="invert">Set to true, the result will be divided by the multiplier instead of multiplied.</param>
        public static float ApplyGameSpeed(this float value, bool invert = false) {
            return value * (invert ? ContentManager.GameConstants.InvertedGameSpeedMultiplier
                : ContentManager.GameConstants.GameSpeedMultiplier);
        }
        #endregion

        #region Selectables
        public static void PlayTap(this Selectable button) {
            button.GetSoundManager().PlayClip("ButtonTap");
        }

        /// <summary>
        /// Plays an audio clip on a button and uses it as a back/cancel tap.
        /// </summary>
        public static void PlayBackTap(this Selectable button) {
            button.GetSoundManager().PlayClip("ButtonBackTap");
        }

        /// <summary>
        /// Adds a method to a button's OnClick which will play an audio clip. The method is appended *after* the callback, so it is safe to use to play clips after other actions.
        /// </summary>
        /// <param name="clip">The name of the audio clip as registered in the <see cref="SoundManager"/>.</param>
        public static void SafeAddListenerWithClip(this Button button, UnityAction callback, string clip) {
            // The clip handler is passed after the callback so the sound plays once the callback
            // has run.
            button.SafeAddListeners(callback, () => {
                button.GetSoundManager().PlayClip(clip);
            });
        }

        public static void SafeAddListenerWithClipVariation(this Button button, UnityAction callback, System.Func<bool> stateCheck, string trueClip, string falseClip) {
            button.SafeAddListeners(callback, () => {
                // The state is checked when the click fires, after the callback, so the clip
                // reflects the state the callback left.
                var clip = stateCheck() ? trueClip : falseClip;
                button.GetSoundManager().PlayClip(clip);
            });
        }

        /// <summary>
        /// Same as other SafeAddListenerWithClip, but without the priority flips. Always add your logic first, because toggles require state on their events (e.g. a toggle on/off)
        /// </summary>
        /// <param name="toggle">The Toggle who will have the clip and callback attached to</param>
        /// <param name="callback">Other events to be appended</param>
        /// <param name="clip">The name of the audio clip as registered in the <see cref="SoundManager"/>.</param>
        public static void SafeAddListenerWithClip(this Toggle toggle, UnityAction<bool> callback, string clip) {
            // Listeners run in the order added, so the callback sees the new value before the clip
            // plays.
            toggle.onValueChanged.AddListener(callback);
            toggle.onValueChanged.AddListener(value => toggle.GetSoundManager().PlayClip(clip));
        }

        /// <summary>
        /// Same as other SafeAddListenerWithTap, but without the priority flips. Always add your logic first, because toggles require state on their events (e.g. a toggle on/off)
        /// </summary>
        /// <param name="toggle">The Toggle who will have the tap sound and callback attached to</param>
        /// <param name="callback">Other events to be appended</param>
        public static void SafeAddListenerWithTap(this Toggle toggle, UnityAction<bool> callback) {
            toggle.onValueChanged.AddListener(callback);
            toggle.onValueChanged.AddListener(value => toggle.PlayTap());
        }

        /// <summary>
        /// Replaces the button's listeners: the tap sound plays first, then the callback.
        /// </summary>
        public static void SafeAddListenerWithTap(this Button button, UnityAction callback) {
            button.SafeAddListeners(() => button.PlayTap(), callback);
        }

        /// <summary>
        /// Replaces the button's listeners: the back/cancel tap sound plays first, then the callback.
        /// </summary>
        public static void SafeAddListenerWithBackTap(this Button button, UnityAction callback) {
            button.SafeAddListeners(() => button.PlayBackTap(), callback);
        }

        /// <summary>
        /// Replaces the button's listeners: the tap sound plays first, then the callbacks in order.
        /// </summary>
        public static void SafeAddListenersWithTap(this Button button, params UnityAction[] callbacks) {
            var all = new UnityAction[callbacks.Length + 1];
            all[0] = () => button.PlayTap();
            callbacks.CopyTo(all, 1);
            button.SafeAddListeners(all);
        }
        #endregion

        #region Conversion/Calculation Methods
        /// <summary>
        /// The raw score packs the floor in the leading digits and a remainder of time in as many
        /// trailing digits as ScoreCalcRefTime has. With ScoreCalcRefTime 10000 (5 digits), 1209500
        /// splits into floor 12 and "09500", giving seconds 10000 − 9500 = 500.
        /// </summary>
        public static void ToValdaroScore (this int rawScore, out int floor, out int seconds) {
            try {
                string fullScore = rawScore.ToString();
                int secondsLength = ContentManager.GameConstants.ScoreCalcRefTime.ToString().Length;
                int indexOfSeconds = fullScore.Length - secondsLength;
                string seconds_str = fullScore.Substring(indexOfSeconds);
                string floor_str = fullScore.Substring(0, indexOfSeconds);
                floor = int.Parse(floor_str);
                seconds = ContentManager.GameConstants.ScoreCalcRefTime - int.Parse(seconds_str);
            } catch (System.Exception e) {
                // Scores shorter than the seconds width, or negative, fail here and fall back to
                // floor 1 and 10 seconds.
                Debug.LogError($"Failed to parse the incoming score, which was {rawScore}: {e.Message}");
                floor = 1;
                seconds = 10;
            }
        }
        #endregion

        #region File Handling
        public static void WriteData(this object obj, FileInfo file, object data, bool encrypt = false) {
            Encrypter encrypter = null;
            // The encrypter is fetched on the calling thread before handing work to the thread
            // pool.
            if (encrypt) encrypter = Encrypter.GetEncrypter();
            // The data is serialized here, where the game does not change it meanwhile; the writes then
            // run on the thread pool one after the other, in the order they were asked for.
            var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings { Formatting = Formatting.Indented });
            lock (WriteLock) {
                _writes = _writes.ContinueWith(t => WriteAsync(file, json, encrypter), System.Threading.Tasks.TaskScheduler.Default);
            }
        }

        private static void WriteAsync(FileInfo file, string json, Encrypter encrypter) {
            try {
                if (!file.Directory.Exists) file.Directory.Create();
                if (encrypter != null) {
                    var encrypted = encrypter.EncryptToString(json);
                    File.WriteAllText(file.FullName, encrypted);
                } else {
                    File.WriteAllText(file.FullName, json);
                }
            } catch (System.Exception e) {
                // Raised on a pool thread, not to the caller of WriteData: logged there.
                Debug.LogError($"Failed to write file {file.Name} with the following error: {e.Message}");
            }
        }

        private static readonly object WriteLock = new object();
        private static System.Threading.Tasks.Task _writes = System.Threading.Tasks.Task.CompletedTask;

        /// <summary>
        /// Performs a series of tasks to deserialize or create and initialize a C# object.
        /// </summary>
        /// <param name="result">The created object. After calling this method, this object should be ready to use.</param>
        /// <param name="encrypted">True if the file should be Decrypted first.</param>
        public static bool ReadDataOrDefault<T> (this NorreVio obj, FileInfo file, out T result, bool encrypted) where T : new() {
            if (!file.Directory.Exists) file.Directory.Create();

            if (!file.Exists) {
                result = new T();
                return true;
            }

            try {
                result = encrypted ? Encrypter.DecryptFile<T>(file) : JsonConvert.DeserializeObject<T>(file.ReadAllText());
                return false;
            } catch (System.Exception e) {
                Debug.LogError($"Failed to deserialize file {file.Name} with the following error: {e.Message}");
                var fileNoExt = Path.GetFileNameWithoutExtension(file.FullName);
                // The unreadable file is renamed with a timestamp suffix, e.g.
                // save_corrupted_2000-01-01_03-04-05.json, so it is kept and the next read starts
                // fresh. The hour uses the 12-hour "hh" format.
                var newName = $"{file.DirectoryName}/{fileNoExt}_corrupted_{System.DateTime.Now:yyyy-MM-dd_hh-mm-ss}{file.Extension}";
                file.MoveTo(newName);
                result = new T();
                return true;
            }
        }
        #endregion

        #region Network Error Handling
        public static void HandleError(this ScreenBase screen, int error, System.Action retryAction = null, System.Action cancelAction = null) {
        }

        public static string ToErrorString(this ResultCode error) {
            string key = $"Errors/{error.Identifier}";
            // Falls back to the generic unknown error text when no translation exists under
            // "Errors/" plus the result code identifier.
            string result = ScriptLocalization.Errors.UnknownError;
            if (LocalizationManager.TryGetTranslation(key, out string temp)) {
                result = temp;
            }
            return result;
        }
        #endregion

    }
}
