// Stand-in for the Unity engine: AssetBundle. A bundle file here is a text file that lists the
// paths of its scenes, one a line; each path names a scene set-up that the player registered. As in
// Unity, a file cannot be loaded twice until its bundle is unloaded.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly HashSet<string> s_Loaded = new();
        private string m_File;
        private string[] m_ScenePaths;

        static AssetBundle() => Runtime.Resetting += s_Loaded.Clear;

        private AssetBundle() { }

        /// <summary>Null, with an error logged, for a missing file or one already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string file = Path.GetFullPath(path);
            if (!File.Exists(file))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            if (!s_Loaded.Add(file))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            string[] scenes = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { name = Path.GetFileName(file), m_File = file, m_ScenePaths = scenes };
        }

        public string[] GetAllScenePaths() => (string[])m_ScenePaths.Clone();

        /// <summary>Frees the file for loading again; what was loaded from the bundle stays either way (no assets are kept here).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(m_File);
            m_Destroyed = true;
        }
    }
}
