// Stand-in for Unity's Debug and its logger: messages go to standard output.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(object message);
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(object message) { Debug.Write(LogType.Log, message); }
    }

    public static class Debug
    {
        public static ILogger logger { get; } = new Logger();
        public static ILogger unityLogger { get { return logger; } }
        public static bool isDebugBuild { get { return true; } }

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Handlers of logMessageReceived always get an empty stack trace here, where Unity
            // passes the caller's trace.
            Application.RaiseLog(text, "", type);
            // LogType orders Error < Assert < Warning < Log < Exception as Unity does; the filter lets through what is at most as chatty
            if (!logger.logEnabled || (type != LogType.Exception && (int)type > (int)logger.filterLogType)) return;
            Console.Out.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        /// <summary>
        /// Does nothing, while Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }
}
