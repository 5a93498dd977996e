// Stand-in for the Unity engine: Debug, the log written to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes messages to the console (messages to the standard output, warnings and errors to the
    /// error output) and raises Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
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
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}
