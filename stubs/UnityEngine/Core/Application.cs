// Stand-in for the Unity engine: Application, the folders, identity and quit of the running program.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Platforms the engine runs on.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    /// <summary>
    /// Kind of a log message.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>
    /// How much stack trace a log message carries.
    /// </summary>
    public enum StackTraceLogType
    {
        ScriptOnly = 1,
        Full = 2
    }

    /// <summary>
    /// The running program: its folders (set by the host; else from the environment variables
    /// UNITY_DATA_PATH, UNITY_STREAMING_ASSETS_PATH, UNITY_PERSISTENT_DATA_PATH, UNITY_TEMPORARY_CACHE_PATH,
    /// else under the program folder and the system's temp folder), its identity, and its quit.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _dataPath;
        private static string _streamingAssetsPath;
        private static string _persistentDataPath;
        private static string _temporaryCachePath;
        private static Func<bool> _wantsToQuit;
        private static readonly StackTraceLogType[] _stackTraceLogTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };

        /// <summary>
        /// The folder of the program's data.
        /// </summary>
        public static string dataPath
        {
            get => _dataPath ?? (_dataPath = FromEnvironment("UNITY_DATA_PATH") ?? AppContext.BaseDirectory.TrimEnd('/', '\\'));
            set => _dataPath = value;
        }

        /// <summary>
        /// The folder of the files shipped with the program; StreamingAssets under dataPath by default.
        /// </summary>
        public static string streamingAssetsPath
        {
            get => _streamingAssetsPath ?? FromEnvironment("UNITY_STREAMING_ASSETS_PATH") ?? Path.Combine(dataPath, "StreamingAssets");
            set => _streamingAssetsPath = value;
        }

        /// <summary>
        /// The folder where the program keeps its data between runs (created when first asked for).
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    _persistentDataPath = FromEnvironment("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", productName, "Persistent");
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
            set => _persistentDataPath = value;
        }

        /// <summary>
        /// The folder for cached files (created when first asked for).
        /// </summary>
        public static string temporaryCachePath
        {
            get
            {
                if (_temporaryCachePath == null)
                {
                    _temporaryCachePath = FromEnvironment("UNITY_TEMPORARY_CACHE_PATH") ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", productName, "Cache");
                    Directory.CreateDirectory(_temporaryCachePath);
                }
                return _temporaryCachePath;
            }
            set => _temporaryCachePath = value;
        }

        private static string FromEnvironment(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The desktop player of the system the program runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static string productName { get; set; } = FromEnvironment("UNITY_PRODUCT_NAME") ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "Player";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Raised for each message written by Debug.
        /// </summary>
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Asked before quitting; a handler that returns false cancels the quit.
        /// </summary>
        public static event Func<bool> wantsToQuit
        {
            add => _wantsToQuit += value;
            remove => _wantsToQuit -= value;
        }

        /// <summary>
        /// Quits at the end of the current frame unless a wantsToQuit handler refuses; asked for by the
        /// host between frames it quits at once, asked for from an engine message outside a frame it
        /// quits before the next frame.
        /// </summary>
        public static void Quit()
        {
            FrameLoop.RequestQuit();
        }

        /// <summary>
        /// No browser here: the address is logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Scripts of a web page only run in a browser: the call is logged.
        /// </summary>
        public static void ExternalEval(string script)
        {
            Debug.Log("Application.ExternalEval: " + script);
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            _stackTraceLogTypes[(int)logType] = stackTraceType;
        }

        internal static bool AskWantsToQuit()
        {
            if (_wantsToQuit == null)
            {
                return true;
            }
            var allowed = true;
            foreach (Func<bool> handler in _wantsToQuit.GetInvocationList())
            {
                try
                {
                    allowed &= handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return allowed;
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetEvents()
        {
            _wantsToQuit = null;
        }
    }
}
