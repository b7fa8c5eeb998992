// Stand-in for SimpleFileBrowser: the file dialog, written from what the scripts call. Nothing is
// drawn; an open dialog waits for the host's answer through UnityEngine.StandIn.FileDialog (the
// player's `pick <path>` and `cancel`).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public enum PickMode { Files = 0, Folders = 1 }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }
        }

        internal static OnSuccess s_Success;
        internal static OnCancel s_Cancel;
        internal static PickMode s_Mode;

        static FileBrowser() => Runtime.Resetting += () => IsOpen = false;

        public static bool IsOpen { get; internal set; }

        // The filters only choose what the dialog lists; a picked path is taken as it is.
        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) { }

        public static bool SetDefaultFilter(string defaultFilter) => true;

        /// <summary>Opens the dialog, or returns false while one is already open.</summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Load", string loadButtonText = "Select")
        {
            if (IsOpen) return false;
            (IsOpen, s_Success, s_Cancel, s_Mode) = (true, onSuccess, onCancel, pickMode);
            Runtime.Output.WriteLine($"file dialog: {title} ({loadButtonText}): answer with pick <path> or cancel");
            return true;
        }
    }
}

namespace UnityEngine.StandIn
{
    using SimpleFileBrowser;

    /// <summary>The host's side of the file dialog: it answers the open dialog as a user would.</summary>
    public static class FileDialog
    {
        /// <summary>Picks an existing file (or folder, in that mode) and calls the dialog's success callback; false when no dialog is open or nothing is there.</summary>
        public static bool Pick(string path)
        {
            string full = Path.GetFullPath(path);
            bool exists = FileBrowser.s_Mode switch
            {
                FileBrowser.PickMode.Files => File.Exists(full),
                FileBrowser.PickMode.Folders => Directory.Exists(full),
                _ => File.Exists(full) || Directory.Exists(full),
            };
            if (!FileBrowser.IsOpen || !exists) return false;
            FileBrowser.IsOpen = false;
            Answer(() => FileBrowser.s_Success?.Invoke(new[] { full }));
            return true;
        }

        /// <summary>Closes the dialog and calls its cancel callback; false when no dialog is open.</summary>
        public static bool Cancel()
        {
            if (!FileBrowser.IsOpen) return false;
            FileBrowser.IsOpen = false;
            Answer(() => FileBrowser.s_Cancel?.Invoke());
            return true;
        }

        // As a UI callback: an exception is logged and the program goes on.
        private static void Answer(Action callback)
        {
            try { callback(); }
            catch (Exception exception) { Debug.LogException(exception); }
        }
    }
}
