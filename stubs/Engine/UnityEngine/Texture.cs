// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, WebCamTexture): blank images that keep their size and pixels; nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;

        // There is no graphics device: textures have no native handle.
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        readonly bool mipChain;
        public TextureFormat format { get; }

        // Placeholder for a texture asset that is not in the project.
        public Texture2D() : this(100, 100) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            this.mipChain = mipChain;
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            // nativeTex is ignored, so the texture starts blank rather than showing the native
            // texture's contents.
            return new Texture2D(width, height, format, mipChain, linear);
        }
        /// <summary>
        /// This does nothing, whereas Unity points the texture at the new native texture.
        /// </summary>
        public void UpdateExternalTexture(IntPtr nativeTex) { }

        public int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;

        Color32[] Pixels => pixels != null && pixels.Length == width * height ? pixels : pixels = new Color32[Math.Max(0, width * height)];

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates always clamp here, whereas Unity repeats or clamps them by
            // wrapMode; for example, x = -1 on a 100-wide texture reads column 0 here, where Unity
            // with Repeat reads column 99.
            x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1);
            return Pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color;
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(bottom, top, ty);
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }
        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i];
        }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }

        // Nothing is rendered, so reading the screen or a render texture leaves the pixels as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public byte[] GetRawTextureData()
        {
            Color32[] p = Pixels;
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
            // Only the top mip level is written, whereas Unity's raw data for a texture with a mip
            // chain holds every level after it.
            var data = new byte[p.Length * bpp];
            for (int i = 0, o = 0; i < p.Length; i++, o += bpp)
            {
                Color32 c = p[i];
                switch (format)
                {
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    // RGB565 and ARGB4444 also land here as 4 bytes of RGBA per pixel, whereas
                    // Unity packs those formats into 2 bytes.
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        // PNG (8-bit RGBA, or RGB for RGB24); Unity's row 0 is the bottom row, PNG's is the top.
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int bpp = alpha ? 4 : 3;
            Color32[] p = Pixels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * bpp];
                for (int r = 0; r < height; r++)
                {
                    int y = height - 1 - r;
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = p[y * width + x];
                        int o = 1 + x * bpp;
                        row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
                        if (alpha) row[o + 3] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBE(header, 0, (uint)width); WriteBE(header, 4, (uint)height);
            header[8] = 8; header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // No JPEG encoder: the image is written as PNG.
        public byte[] EncodeToJPG() { return EncodeToPNG(); }
        public byte[] EncodeToJPG(int quality) { return EncodeToPNG(); }

        static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint[] crcTable;
        static uint Crc(uint crc, byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public struct WebCamDevice
    {
        public string name { get; set; }
        public bool isFrontFacing { get; set; }
    }

    // This machine has no camera: the device list is empty and a web-cam texture stays black.
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            width = requestedWidth;
            height = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public Color[] GetPixels() { var p = new Color[width * height]; Array.Fill(p, Color.black); return p; }
    }
}
