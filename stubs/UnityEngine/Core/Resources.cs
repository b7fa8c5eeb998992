// Stand-in for the Unity engine: Resources.Load reads Assets/Resources/<path>.<ext>, choosing the
// file by the asked type. Each asset type names its extensions in a static ResourceExtensions
// field and loads a file in a static FromResourceFile(string) method.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_Loaded = new();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance) => LoadFile(Path.Combine(Application.dataPath, "Resources"), path, systemTypeInstance);

        internal static Object LoadFile(string root, string path, Type type)
        {
            string basePath = Path.Combine(root, path);
            if (s_Loaded.TryGetValue((basePath, type), out Object cached) && cached) return cached;
            const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var extensions = (string[])type.GetField("ResourceExtensions", Static)?.GetValue(null);
            MethodInfo load = type.GetMethod("FromResourceFile", Static, new[] { typeof(string) });
            if (extensions is null || load is null) return null;
            foreach (string extension in extensions)
            {
                if (!File.Exists(basePath + extension)) continue;
                var asset = (Object)load.Invoke(null, new object[] { basePath + extension });
                if (asset is null || !type.IsInstanceOfType(asset)) continue;
                asset.name = Path.GetFileName(path);
                return s_Loaded[(basePath, type)] = asset;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation finishes at once and nothing is unloaded. In Unity it runs over later
            // frames and frees assets that are no longer referenced.
            var operation = new AsyncOperation();
            operation.Finish();
            return operation;
        }

        internal static void Reset() => s_Loaded.Clear();
    }

    public class TextAsset : Object
    {
        internal static readonly string[] ResourceExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };
        private readonly byte[] m_Bytes;

        private TextAsset(byte[] bytes) { m_Bytes = bytes; }

        internal static TextAsset FromResourceFile(string file) => new(File.ReadAllBytes(file));

        public string text => new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Loads an asset that a scene would reference, from Assets/&lt;path&gt;.&lt;ext&gt;, as Resources.Load does for Assets/Resources.</summary>
    public static class AssetFiles
    {
        public static T Load<T>(string path) where T : Object => (T)Resources.LoadFile(Application.dataPath, path, typeof(T));
    }
}
