// Stand-in for the Unity engine: textures, render textures and screen capture. Nothing is drawn:
// a capture, blit or ReadPixels leaves the image blank. Texture2D keeps RGBA pixels, bottom row
// first as in Unity; LoadImage decodes with StbImageSharp and EncodeToPNG/EncodeToJPG encode
// with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { sRGB = 2 }
    public enum CustomRenderTextureUpdateMode { OnLoad = 0, Realtime = 1 }

    public class Texture : Object
    {
        protected Texture() { }

        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public virtual bool isReadable => false;
    }

    public sealed class Texture2D : Texture
    {
        internal static readonly string[] ResourceExtensions = { ".png", ".jpg" };
        private byte[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = new byte[width * height * 4];
        }

        internal static Texture2D FromResourceFile(string file)
        {
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
        }

        public TextureFormat format { get; private set; }
        public override bool isReadable => true;

        public void Apply() { }

        /// <summary>Reads from RenderTexture.active, where nothing was ever drawn: the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>Replaces size and pixels with a PNG or JPG image (PNG gives RGBA32, JPG RGB24); false, with the texture unchanged, for other bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image?.Data is null) return false;
            width = image.Width;
            height = image.Height;
            format = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            m_Pixels = FlipRows(image.Data, width, height, 4);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            if (format == TextureFormat.RGB24) new ImageWriter().WritePng(TopDown(3), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            else new ImageWriter().WritePng(TopDown(4), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG(int quality)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDown(3), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        // The pixels in image order (top row first), with 3 or 4 channels.
        private byte[] TopDown(int channels)
        {
            byte[] rows = FlipRows(m_Pixels, width, height, 4);
            if (channels == 4) return rows;
            var rgb = new byte[width * height * 3];
            for (int i = 0, j = 0; i < rows.Length; i += 4, j += 3)
            {
                rgb[j] = rows[i];
                rgb[j + 1] = rows[i + 1];
                rgb[j + 2] = rows[i + 2];
            }
            return rgb;
        }

        private static byte[] FlipRows(byte[] pixels, int width, int height, int channels)
        {
            int stride = width * channels;
            var flipped = new byte[pixels.Length];
            for (int y = 0; y < height; y++) Buffer.BlockCopy(pixels, y * stride, flipped, (height - 1 - y) * stride, stride);
            return flipped;
        }

        internal override Object MemberwiseCopy()
        {
            var copy = (Texture2D)base.MemberwiseCopy();
            copy.m_Pixels = (byte[])m_Pixels.Clone();
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture() => Runtime.Resetting += () => active = null;

        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new(width, height) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class ScreenCapture
    {
        /// <summary>There is no screen: the render texture stays blank.</summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) { }
    }

    public static class Graphics
    {
        /// <summary>Nothing is drawn: the destination keeps its size and stays blank.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    }

    public static class SystemInfo
    {
        // As on Direct3D, Metal and Vulkan, the graphics APIs Unity uses by default.
        public static bool graphicsUVStartsAtTop => true;
    }
}
