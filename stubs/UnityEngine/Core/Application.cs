// Stand-in for the Unity engine: Application with its paths and log event, Screen, Cursor and
// QualitySettings. There is no window: the values are kept and read back.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void Reset() => logMessageReceived = null;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>The repository's Assets folder, found from the working directory upward, or UNITY_DATA_PATH.</summary>
        public static string dataPath
        {
            get
            {
                string configured = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (!string.IsNullOrEmpty(configured)) return configured;
                for (var dir = new DirectoryInfo(Environment.CurrentDirectory); dir is not null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets"))) return Path.Combine(dir.FullName, "Assets");
                return Path.Combine(Environment.CurrentDirectory, "Assets");
            }
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        // As in Unity, the player makes both folders: they exist whenever the code reads them.
        public static string persistentDataPath => Existing(Runtime.PersistentDataPath);
        public static string temporaryCachePath => Existing(Runtime.TemporaryCachePath);

        private static string Existing(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => Runtime.HasScene(levelName);

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            PlayerPrefs.Save();
            Runtime.QuitRequested = true;
        }

        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    public static class QualitySettings
    {
        private static int s_Level = 3;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Mathf.Clamp(index, 0, names.Length - 1);
        internal static void Reset() => s_Level = 3;
    }
}
