// Stand-in for UnityEngine.Debug: log lines go to the console (and to Debug.lines for the runner and tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly List<string> lines = new List<string>();
        public static bool echo = true;
        /// <summary>
        /// This stub always gives true; Unity gives false in a non-development player build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static event Action<string> logged;

        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            lines.Add(line);
            logged?.Invoke(line);
            if (echo) Console.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context is ignored; Unity uses it to highlight the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("error: ", message); }
        public static void LogError(object message, Object context) { Write("error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("error: ", string.Format(format, args)); }
        public static void LogException(Exception e) { Write("exception: ", e); }
        public static void LogException(Exception e, Object context) { Write("exception: ", e); }
        public static void Assert(bool condition) { if (!condition) Write("assert: ", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("assert: ", message); }
        /// <summary>
        /// This does nothing here, while Unity pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void DebugBreak() { }

        // Lines drawn for debugging are kept until the next frame for readers (there is no renderer).
        public static readonly List<KeyValuePair<Vector3, Vector3>> drawn_lines = new List<KeyValuePair<Vector3, Vector3>>();
        public static void DrawLine(Vector3 a, Vector3 b) { drawn_lines.Add(new KeyValuePair<Vector3, Vector3>(a, b)); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { DrawLine(a, b); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { DrawLine(a, b); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration, bool depthTest) { DrawLine(a, b); }
        public static void DrawRay(Vector3 a, Vector3 d) { DrawLine(a, a + d); }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { DrawLine(a, a + d); }
        public static void DrawRay(Vector3 a, Vector3 d, Color c, float duration) { DrawLine(a, a + d); }
    }
}
