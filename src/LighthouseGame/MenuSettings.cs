/*
 * Holds the menu settings as a JsonUtility-serialized class and loads them with a version check,
 * falling back to defaults on any failure. Normalize clamps every value, and Save writes the file
 * through a temp-file swap. A static interface scale, kept apart from the saved fields, lets views
 * preview a scale and react through InterfaceScaleChanged.
 */
using System;
using System.IO;
using UnityEngine;

namespace LighthouseGame
{
    [Serializable]
    public sealed class MenuSettings
    {
        public static float CurrentInterfaceScale { get; private set; } = 0.75f;
        public static event Action InterfaceScaleChanged;
        public static void PreviewInterfaceScale(int percent)
        {
            // The percent is clamped to 50–150 and stored as a factor, so 120 becomes 1.2; the
            // event fires only when the value changes.
            float value = Mathf.Clamp(percent, 50, 150) / 100f;
            if (Mathf.Approximately(CurrentInterfaceScale, value)) return;
            CurrentInterfaceScale = value; InterfaceScaleChanged?.Invoke();
        }
        public int Version = 1;
        public int Master = 80, Ambience = 75, Effects = 80;
        public int Display = 0, Width = 1920, Height = 1080, FrameLimit = 60;
        public bool VSync = true, Glitches = true, InvertY = false;
        public int Brightness = 100, InterfaceScale = 75;
        public float Sensitivity = 1f;

        public MenuSettings Clone() => (MenuSettings)MemberwiseClone();
        /// <summary>
        /// Compares the serialized JSON, so every serialized field must match.
        /// </summary>
        public bool SameAs(MenuSettings other) => other != null && JsonUtility.ToJson(this) == JsonUtility.ToJson(other);
        public bool SameDisplay(MenuSettings other) => Display == other.Display && Width == other.Width && Height == other.Height;

        public void Normalize()
        {
            Master = Mathf.Clamp(Master, 0, 100);
            Ambience = Mathf.Clamp(Ambience, 0, 100);
            Effects = Mathf.Clamp(Effects, 0, 100);
            Display = Mathf.Clamp(Display, 0, 2);
            // Any size other than the four listed pairs resets to 1920 × 1080; for example, 1600 ×
            // 900 is replaced.
            if (Width != 1280 || Height != 720) if (Width != 1920 || Height != 1080) if (Width != 2560 || Height != 1440) if (Width != 3840 || Height != 2160) { Width = 1920; Height = 1080; }
            if (FrameLimit != 0 && FrameLimit != 30 && FrameLimit != 60 && FrameLimit != 120 && FrameLimit != 144) FrameLimit = 60;
            Brightness = Mathf.Clamp(Brightness, 70, 130); InterfaceScale = Mathf.Clamp(InterfaceScale, 50, 150);
            Sensitivity = float.IsNaN(Sensitivity) || float.IsInfinity(Sensitivity) ? 1 : Mathf.Clamp(Sensitivity, .2f, 3f);
        }

        public static MenuSettings Load(string path, out string error)
        {
            error = null;
            if (!File.Exists(path)) return new MenuSettings();
            try
            {
                // Version starts at 0 because FromJsonOverwrite only sets fields present in the
                // JSON. A file without Version stays at 0 and is rejected, while other missing
                // fields keep their defaults.
                MenuSettings settings = new MenuSettings { Version = 0 };
                JsonUtility.FromJsonOverwrite(File.ReadAllText(path), settings);
                if (settings == null || settings.Version != 1) throw new InvalidDataException("Unsupported settings version.");
                settings.Normalize();
                return settings;
            }
            catch (Exception e)
            {
                // Any read, parse or version failure returns defaults, passes this message to the
                // caller and logs the exception text.
                error = "Не удалось прочитать настройки. Загружены значения по умолчанию.";
                Debug.LogWarning(error + " " + e.Message);
                return new MenuSettings();
            }
        }

        public bool Save(string path, out string error)
        {
            // Saving normalizes this instance in place before writing it.
            Normalize();
            try
            {
                MenuFiles.WriteAtomic(path, JsonUtility.ToJson(this, true));
                error = null;
                return true;
            }
            catch (Exception e)
            {
                error = "Не удалось сохранить настройки: " + e.Message;
                return false;
            }
        }
    }

    internal static class MenuFiles
    {
        internal static void WriteAtomic(string path, string content)
        {
            // Content is written to a .tmp file first. An existing file is swapped out with
            // File.Replace, which keeps the previous content as .bak; otherwise the temp file is
            // moved into place.
            Directory.CreateDirectory(Path.GetDirectoryName(path)); string temp = path + ".tmp";
            File.WriteAllText(temp, content);
            if (File.Exists(path)) File.Replace(temp, path, path + ".bak"); else File.Move(temp, path);
        }
    }
}
