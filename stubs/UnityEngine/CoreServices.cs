// Stand-in for UnityEngine.Time, Debug, Application and PlayerPrefs. Time is advanced by the host's frame
// step; Debug writes to standard output and raises Application.logMessageReceived; persistentDataPath comes
// from the VALDARO_DATA_PATH setting and PlayerPrefs are kept in a file there; VALDARO_RELEASE=1 makes
// Debug.isDebugBuild false; VALDARO_EDITOR=1 makes Application.isEditor true (the editor's play mode).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("VALDARO_RELEASE") != "1";

        private static void Write(LogType type, string message, string stackTrace = "")
        {
            Console.Out.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
            Console.Out.Flush();
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString());

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString());

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message?.ToString());

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        /// <summary>
        /// This stub only writes a log line. In the Unity editor, Debug.Break pauses play mode.
        /// </summary>
        public static void Break() => Log("Debug.Break");
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        English
    }

    public enum ThreadPriority
    {
        Low = 0,
        Normal = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static bool isEditor => Environment.GetEnvironmentVariable("VALDARO_EDITOR") == "1";

        public static bool isPlaying => true;

        public static bool isMobilePlatform => true;

        /// <summary>
        /// This stub always reports Android, whatever the host runs on. Unity reports the actual
        /// platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("VALDARO_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppContext.BaseDirectory, "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => AppContext.BaseDirectory;

        public static string unityVersion => "2019.4.0f1";

        public static string productName => "Valdaro";

        public static string identifier => "com.calteren.valdaro";

        public static int targetFrameRate { get; set; } = 60;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>
        /// This stub only logs the URL. Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }

        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// Nothing shuts down here: the call only sets QuitRequested for the host to read and logs
        /// the call. Unity shuts the player down.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;

        /// <summary>
        /// In this stub, each SetInt, SetString and DeleteAll rewrites the whole file at once.
        /// Unity keeps changes in memory until Save is called or the app quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }
}
