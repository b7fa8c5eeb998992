// Stand-in for the Unity engine: Font and TextCore's FontAsset, placeholders without glyphs (no text
// is laid out or drawn).
using System.Linq;

namespace UnityEngine
{
    public class Font : Object
    {
        private Font() { }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new() { name = fontnames?.FirstOrDefault() ?? "" };
    }
}

namespace UnityEngine.TextCore.Text
{
    // Resources.Load reads a placeholder file <path>.asset.
    public class FontAsset : ScriptableObject
    {
        internal static readonly string[] ResourceExtensions = { ".asset" };
        internal static FontAsset FromResourceFile(string path) => new();
    }
}
