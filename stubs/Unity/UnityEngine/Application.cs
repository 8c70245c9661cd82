// Stand-in for Unity's Application, Debug and platform enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> stackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => stackTraceLogTypes[logType] = stackTraceType;

        /// <summary>A cache folder: IXVONO_TEMPORARY_CACHE_PATH, else a folder under the temp directory.</summary>
        public static string temporaryCachePath
        {
            get
            {
                var path = FolderNamed("IXVONO_TEMPORARY_CACHE_PATH", Path.Combine(Path.GetTempPath(), "IxvoNo", "Cache"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The folder that the environment variable names, else the one given.</summary>
        private static string FolderNamed(string variable, string otherwise)
        {
            var path = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(path) ? otherwise : path;
        }

        /// <summary>The player's data folder: the one named by the environment variable IXVONO_DATA_PATH (where the player
        /// is installed, e.g. /Applications/IxvoNo.app/Contents; not created), else the program's folder.</summary>
        public static string dataPath => FolderNamed("IXVONO_DATA_PATH", AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        /// <summary>Not a web player: no URL.</summary>
        public static string absoluteURL => "";

        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage =>
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? SystemLanguage.English : SystemLanguage.Unknown;

        /// <summary>Raised by Quit; the host ends the player when it is.</summary>
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        /// <summary>The folder named by the environment variable IXVONO_PERSISTENT_DATA_PATH, else a folder under the temp directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = FolderNamed("IXVONO_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "IxvoNo", "PersistentData"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isEditor => false;

        /// <summary>The player's platform: the one named by the environment variable IXVONO_PLATFORM (a RuntimePlatform name), else this machine's.</summary>
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("IXVONO_PLATFORM"), out RuntimePlatform named) ? named
            : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    /// <summary>Preferences kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void DeleteAll() => values.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }
}
