/*
 * Wraps Unity's Debug output with per-environment settings. The editor, debug players and release
 * players each get a tag, a flag set of allowed log types, a timestamp format and a history
 * switch, and the matching entry is chosen once and cached. LogInfo, LogWarning, LogError and
 * LogDebug all funnel into Log, which filters by type, may record the message in a history keyed
 * by its text, then adds timestamp and tag and calls the matching Debug method. After
 * ConnectToOutput, Unity's own log messages come back through the same path and are recorded
 * instead of printed. GetContainerAndClear hands the recorded LogItems to a container and empties
 * the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Fox.Extensions;
using Fox.Helpers;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Fox
{
    [Serializable]
    public class LogHelper : ILogger
    {
        /// <summary>
        /// One environment's options. An empty timestamp format turns the timestamp off in Log.
        /// </summary>
        [Serializable]
        public class LogSettings
        {
            [SerializeField] private LoggingEnvironment _environment;
            [SerializeField, BitMask(typeof(InternalLogType))] private InternalLogType _typeFilter;
            [SerializeField] private string _tag;
            [SerializeField] private string _timeStampFormat;
            [SerializeField] private bool _storeHistory;
            [SerializeField] private bool _autoSendOnException;

            public bool AutoSendOnException => _autoSendOnException;

            public string Tag
            {
                get => _tag;
                set => _tag = value;
            }

            public LoggingEnvironment Environment
            {
                get => _environment;
                set => _environment = value;
            }

            public InternalLogType TypeFilter
            {
                get => _typeFilter;
                set => _typeFilter = value;
            }

            public string TimeStampFormat => _timeStampFormat;

            public bool StoreHistory => _storeHistory;

            public LogSettings()
            {
                // Entries built in code get a 24-hour timestamp unless the format is changed.
                _timeStampFormat = "HH:mm:ss";
            }
        }

        [Serializable]
        public class GeneralLogSettings
        {
            public Color LogColor
            {
                get => _logColor;
                set => _logColor = value;
            }

            /// <summary>
            /// This color is used only for the editor form of the tag.
            /// </summary>
            [SerializeField] private Color _logColor = Color.white;
        }

        [SerializeField] private GeneralLogSettings _generalSettings;
        [SerializeField] private List<LogSettings> _environmentSettings;

        /// <summary>
        /// Gives false instead of throwing when no settings apply to the current environment.
        /// </summary>
        public bool AutoSendOnException => Settings != null && Settings.AutoSendOnException;

        const string GeneralPrefix = "#";

        /// <summary>
        /// Caches the validity check after first use and is never reset, like _settings, so later
        /// edits to _environmentSettings are not seen.
        /// </summary>
        private bool? _isValid;

        /// <summary>
        /// When the environment is valid, an entry for the current environment or a release entry
        /// exists, so the First fallback always finds a match.
        /// </summary>
        private LogSettings _settings;
        /// <summary>
        /// A debug player without debug settings uses the release settings, matching the release
        /// fallback used for validity.
        /// </summary>
        private LogSettings Settings => !IsValidEnvironment
            ? null
            : _settings ?? (_settings = _environmentSettings.FirstOrDefault(s => s.Environment == Environment)
                                        ?? _environmentSettings.First(s => s.Environment == LoggingEnvironment.ReleasePlayer));

        /// <summary>
        /// Settings is null for an invalid environment, so these wrappers are read only after
        /// IsValidEnvironment has passed.
        /// </summary>
        private InternalLogType TypeFilter => Settings.TypeFilter;

        private string TimeStampFormat => Settings.TimeStampFormat;
        private string Tag => Settings.Tag;

        private bool StoreHistory => Settings.StoreHistory;
        /// <summary>
        /// Stays null until the first stored message; keys are the raw message templates before
        /// formatting.
        /// </summary>
        private Dictionary<string, LogItem> _history;
        /// <summary>
        /// Set by ConnectToOutput; it makes Log stop after recording.
        /// </summary>
        private bool _managesGeneralLogs;

        private bool IsValidEnvironment
        {
            get
            {
                if (_isValid.HasValue)
                    return _isValid.Value;
                var hasEditorSettings = _environmentSettings.Any(s => s.Environment == LoggingEnvironment.Editor);
                var hasDebugPlayerSettings =
                    _environmentSettings.Any(s => s.Environment == LoggingEnvironment.DebugPlayer);
                var hasReleasePlayerSettings =
                    _environmentSettings.Any(s => s.Environment == LoggingEnvironment.ReleasePlayer);

                // Valid in the editor only with an Editor entry. In a player, valid for a debug
                // build with a DebugPlayer entry, or for any build with a ReleasePlayer entry. A
                // release build with only a DebugPlayer entry is invalid and logs nothing.
                _isValid = false;
                if (Application.isEditor && hasEditorSettings)
                {
                    _isValid = true;
                }
                else if (!Application.isEditor)
                {
                    if (hasDebugPlayerSettings && Debug.isDebugBuild)
                        _isValid = true;
                    else if (hasReleasePlayerSettings)
                        _isValid = true;
                }

                return _isValid.Value;
            }
        }

        private LoggingEnvironment Environment
        {
            get
            {
                if (Application.isEditor)
                    return LoggingEnvironment.Editor;
                return Debug.isDebugBuild ? LoggingEnvironment.DebugPlayer : LoggingEnvironment.ReleasePlayer;
            }
        }

        /// <summary>
        /// Log regular info messages
        /// </summary>
        public void LogInfo(string info, params object[] args)
        {
            Log(info, LogType.Log, args);
        }

        /// <summary>
        /// Log debug messages
        /// </summary>
        public void LogDebug(string info, params object[] args)
        {
            // A debug message must pass this Debug flag and then the Log flag in Log, so a filter
            // holding Debug alone still drops it.
            if (!IsValidEnvironment || !TypeFilter.IsFlagSet(InternalLogType.Debug))
                return;
            Log(info, LogType.Log, args);
        }

        /// <summary>
        /// Log error messages
        /// </summary>
        public void LogError(string error, params object[] args)
        {
            Log(error, LogType.Error, args);
        }

        /// <summary>
        /// Log warning message
        /// </summary>
        public void LogWarning(string warning, params object[] args)
        {
            Log(warning, LogType.Warning, args);
        }

        /// <summary>
        /// Log a message of a given 'logtype'
        /// </summary>
        public void Log(string msg, LogType logType = LogType.Log, params object[] args)
        {
            if (!IsValidEnvironment)
                return;

            var type = ToInternalLogType(logType);
            if (!TypeFilter.IsFlagSet(type))
                return;

            if (StoreHistory)
            {
                if (_history == null)
                    _history = new Dictionary<string, LogItem>();
                // Only the first occurrence of a template is kept, so a repeat with different args
                // is not stored.
                if (!_history.ContainsKey(msg))
                    _history.Add(msg, new LogItem(msg, logType, args));
            }

            // Once connected, messages from this helper's own calls are recorded only, not written
            // to the console.
            if (_managesGeneralLogs)
                return;

            // In a player with tag Net, format HH:mm:ss and message "hi" at 12:30:05, the
            // timestamp gives "12:30:05: hi", the space rule gives " 12:30:05: hi", and the prefix
            // gives "#Net 12:30:05: hi". With an empty format the result is "#Net hi".
            if (!string.IsNullOrEmpty(TimeStampFormat))
            {
                msg = DateTime.Now.ToString(TimeStampFormat) + ": " + msg;
            }

            if (!msg.StartsWith(" "))
            {
                msg = " " + msg;
            }

            // The editor form wraps the tag in a rich-text color from the general settings;
            // players get the plain GeneralPrefix form.
            msg = Application.isEditor
                ? "<color=#" + ColorUtility.ToHtmlStringRGB(_generalSettings.LogColor) +
                  "> #" + Tag + "</color>" + msg
                : GeneralPrefix + Tag + msg;

            // Only calls with arguments use the Format variants, so a message with literal braces
            // and no args is printed unchanged.
            if (args != null && args.Length > 0)
            {
                HandleLogWithFormat(msg, logType, args);
            }
            else
            {
                HandleLogWithoutFormat(msg, logType);
            }
        }


        private void HandleLogWithFormat(string msg, LogType logType = LogType.Log, params object[] args)
        {
            // Error, Assert and Exception share the error channel, and every other type except
            // Log, in practice Warning, goes to the warning channel.
            Action<string, object[]> logAction = logType switch
            {
                LogType.Log => Debug.LogFormat,
                LogType.Error or LogType.Assert or LogType.Exception => Debug.LogErrorFormat,
                _ => Debug.LogWarningFormat
            };

            logAction.SafeInvoke(msg, args);
        }

        private void HandleLogWithoutFormat(string msg, LogType logType = LogType.Log)
        {
            Action<string> logAction = logType switch
            {
                LogType.Log => Debug.Log,
                LogType.Error or LogType.Assert or LogType.Exception => Debug.LogError,
                _ => Debug.LogWarning
            };

            logAction.SafeInvoke(msg);
        }

        private static InternalLogType ToInternalLogType(LogType logType)
        {
            // Every LogType outside the four named ones maps to Log.
            return logType switch
            {
                LogType.Error => InternalLogType.Error,
                LogType.Assert => InternalLogType.Assert,
                LogType.Warning => InternalLogType.Warning,
                LogType.Exception => InternalLogType.Exception,
                _ => InternalLogType.Log
            };
        }

        public ILogContainer GetContainerAndClear()
        {
            // Settings is read directly, so this needs a valid environment. With nothing recorded
            // yet, the container receives null in place of the values.
            var container = new LogContainer(_history?.Values, Settings.Tag, Settings.Environment);
            _history?.Clear();
            return container;
        }

        /// <summary>
        /// Connect to the ApplicationStack log output
        /// </summary>
        public void ConnectToOutput()
        {
            // From here on, Unity's log callback receives every Debug message, and HandleLog sends
            // it back through LogError, LogWarning or LogInfo.
            Application.logMessageReceived += HandleLog;
            _managesGeneralLogs = true;
        }

        void HandleLog(string condition, string stacktrace, LogType type)
        {
            // Lines written by a LogHelper in a player start with GeneralPrefix and are ignored
            // here, so they are not recorded a second time.
            if (condition.StartsWith(GeneralPrefix))
                return;
            var message = condition;

            // Only exceptions bring their trimmed stack trace into the recorded message.
            if (stacktrace != null && type == LogType.Exception)
            {
                message += ProcessStackTrace(stacktrace);
            }

            switch (type)
            {
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    LogError(message);
                    break;
                case LogType.Warning:
                    LogWarning(message);
                    break;
                case LogType.Log:
                    LogInfo(message);
                    break;
                default:
                    // Any log type outside these cases throws, from inside Unity's log callback.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private string ProcessStackTrace(string stacktrace)
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            var lines = stacktrace.SplitAtNewLine();
            foreach (var line in lines)
            {
                // Frames from Unity's logging calls and coroutine stepping are dropped.
                if (line.Contains("UnityEngine.Debug:Log") ||
                    line.Contains("UnityEngine.SetupCoroutine:InvokeMoveNext"))
                    continue;

                // The method pattern starts after the first dot and runs greedily to the last "(",
                // and the file pattern runs from the first "/" to the last ")". For
                // "Game.Player:Update () (at Assets/Scripts/Player.cs:42)" this appends
                // "Player:Update ()  (/Scripts/Player.cs:42)". A frame with no "/" path adds
                // nothing.
                var methodMatch = Regex.Match(line, @"(?<=\.)(.+)(?=\()");
                if (methodMatch.Success)
                {
                    var fileMatch = Regex.Match(line, @"/(.)(.+)(?=\))");
                    if (fileMatch.Success)
                        sb.AppendLine($"{methodMatch.Groups[1]} ({fileMatch})");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a log helper with default settings
        /// </summary>
        public static LogHelper CreateDefaults(string tag)
        {
            return CreateDefaults(tag, Color.white);
        }

        /// <summary>
        /// Creates a log helper with default settings
        /// </summary>
        public static LogHelper CreateDefaults(string tag, Color logColor)
        {
            // Editor and debug players allow every type, including Debug. Release players allow
            // only Error, Assert and Exception, so info and warning calls stay silent there.
            // Validity and the chosen entry are worked out on first use.
            var log = new LogHelper();

            var editor = new LogSettings()
            {
                Tag = tag,
                Environment = LoggingEnvironment.Editor,
                TypeFilter = InternalLogType.Error | InternalLogType.Assert |
                             InternalLogType.Warning | InternalLogType.Log |
                             InternalLogType.Exception | InternalLogType.Debug
            };

            var debug = new LogSettings()
            {
                Tag = tag,
                Environment = LoggingEnvironment.DebugPlayer,
                TypeFilter = InternalLogType.Error | InternalLogType.Assert |
                             InternalLogType.Warning | InternalLogType.Log |
                             InternalLogType.Exception | InternalLogType.Debug
            };

            var release = new LogSettings()
            {
                Tag = tag,
                Environment = LoggingEnvironment.ReleasePlayer,
                TypeFilter = InternalLogType.Error | InternalLogType.Assert | InternalLogType.Exception
            };

            log._environmentSettings = new List<LogSettings>() {editor, debug, release};

            log._generalSettings = new GeneralLogSettings()
            {
                LogColor = logColor
            };

            return log;
        }
    }

    [Serializable]
    public class LogItem
    {
        public DateTime TimeStamp { get; set; }
        public LogType Type { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Create a log item with a format message
        /// </summary>
        /// <param name="msg">The message</param>
        /// <param name="logType">THe log type</param>
        /// <param name="args">The message arguments</param>
        public LogItem(string msg, LogType logType = LogType.Log, params object[] args)
        {
            // Stored in UTC, so ToString prints UTC time while console lines carry local time.
            TimeStamp = DateTime.UtcNow;
            Type = logType;
            try
            {
                // Formatting happens once here, so "a {0}" with args "b" is stored as "a b". A
                // template whose placeholders do not fit the args throws FormatException, and the
                // raw template is kept instead.
                Message = string.Format(msg, args);
            }
            catch (FormatException)
            {
                Message = msg;
            }
        }

        /// <summary>
        /// Simple ToString override
        /// </summary>
        public override string ToString()
        {
            return $"{TimeStamp:HH:mm:ss} {Type}: {Message}";
        }
    }
}
