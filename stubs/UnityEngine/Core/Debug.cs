// Stand-in for the Unity engine: Debug, the log written to the console and to Player.log.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Writes messages to the console (messages to the standard output, warnings and errors to the
    /// error output) and to the application's log, &lt;persistentDataPath&gt;/Player.log (the one of the
    /// run before kept as Player-prev.log), and raises Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        private static readonly object _logFileLock = new object();
        private static string _logFile;

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            var text = message is Exception exception ? exception.GetType().Name + ": " + exception.Message : message?.ToString() ?? "Null";
            var stackTrace = message is Exception withTrace ? withTrace.StackTrace ?? "" : "";
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.Error.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.Error.WriteLine(type + ": " + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
                    break;
            }
            WriteToLogFile((type == LogType.Log ? "" : type + ": ") + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
            Application.RaiseLogMessage(text, stackTrace, type);
        }

        private static void WriteToLogFile(string line)
        {
            var folder = Application.persistentDataPath;
            lock (_logFileLock)
            {
                var logFile = Path.Combine(folder, "Player.log");
                if (logFile != _logFile)
                {
                    _logFile = logFile;
                    Directory.CreateDirectory(folder);
                    if (File.Exists(logFile))
                    {
                        File.Move(logFile, Path.Combine(folder, "Player-prev.log"), true);
                    }
                }
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }
    }
}
