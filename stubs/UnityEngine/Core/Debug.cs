// Stand-in for the Unity engine: Debug, writing every log line to the stand-in's output and
// raising Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// The context argument is ignored in this stub, while Unity uses it to highlight that
        /// object in the editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception is System.Reflection.TargetInvocationException { InnerException: { } inner }) exception = inner;
            Emit(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }

        private static void Write(LogType type, object message) => Emit(type, message?.ToString() ?? "Null", "");

        private static void Emit(LogType type, string text, string stackTrace)
        {
            string prefix = type switch { LogType.Log => "", LogType.Warning => "Warning: ", _ => type + ": " };
            StandIn.Runtime.Output.WriteLine(prefix + text);
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
