// Stand-in for UnityEngine.Application, Screen and Cursor. persistentDataPath is set by the runner;
// dataPath is the project's src/ folder, where the Resources folders are.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, OSXPlayer = 1, LinuxPlayer = 13, WindowsEditor = 7, OSXEditor = 0, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 43 }

    public static class Application
    {
        static string data_path, persistent_path;
        public static string dataPath
        {
            get
            {
                if (data_path != null) return data_path;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj"))) return data_path = Path.Combine(d.FullName, "src");
                return data_path = AppContext.BaseDirectory;
            }
            set { data_path = value; }
        }
        public static string persistentDataPath
        {
            get { if (persistent_path == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-stand-in"); return persistent_path; }
            set { persistent_path = value; Directory.CreateDirectory(value); }
        }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        /// <summary>
        /// Fixed values: isEditor is always false and platform below is always LinuxPlayer whatever
        /// the host, where Unity reports where it runs.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = 60;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "";
        public static string unityVersion { get { return "stand-in"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static bool quit_requested;
        public static event Action quitting;
        /// <summary>
        /// Quit only sets quit_requested, raises quitting and logs, so the program keeps running,
        /// unlike a Unity player, which exits.
        /// </summary>
        public static void Quit() { quit_requested = true; quitting?.Invoke(); Debug.Log("Application.Quit"); }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void CaptureScreenshot(string filename, int superSize = 0) { Debug.Log("CaptureScreenshot " + filename + " (nothing is drawn)"); }
        /// <summary>
        /// Handlers added here are dropped and never called, unlike Unity, which passes every log
        /// message to them.
        /// </summary>
        public static event Action<string, string, LogType> logMessageReceived { add { } remove { } }
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public struct Resolution { public int width, height, refreshRate; public override string ToString() { return width + " x " + height; } }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get { return 96; } }
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static int sleepTimeout { get; set; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D t, Vector2 hotspot, CursorMode mode) { }
    }
    public enum CursorMode { Auto, ForceSoftware }
}
