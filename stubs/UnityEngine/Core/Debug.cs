// Stand-in for Unity's Debug: log lines printed to standard output ("[Warning] "/"[Error] " prefixes); drawing calls do nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Debug
    {
        static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null"));

        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context is ignored here, while Unity uses it to highlight the object in the editor
        /// when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("[Warning] ", string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write("[Warning] ", string.Format(format, args));
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogError(object message, Object context) => Write("[Error] ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("[Error] ", string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write("[Error] ", string.Format(format, args));
        public static void LogException(Exception exception) => Write("[Error] ", Format(exception));
        public static void LogException(Exception exception, Object context) => Write("[Error] ", Format(exception));

        // The exception with its stack, without the reflection frames the engine's message dispatch adds.
        static string Format(Exception e) =>
            e == null ? null : string.Join("\n", e.ToString().Split('\n').Where(l => !l.TrimStart().StartsWith("at System.Reflection.")));

        public static void Assert(bool condition) { if (!condition) Write("[Error] ", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("[Error] ", message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write("[Error] ", message); }

        /// <summary>
        /// Every drawing call does nothing here, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Does nothing here, while Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }
}
