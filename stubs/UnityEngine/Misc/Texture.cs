// Stand-in for the engine's textures: Texture2D keeps real pixels (get/set, raw data, PNG encode/decode); render textures stay blank
// unless a CPU-run compute kernel wrote them, and ReadPixels copies those.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R8 = 63
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        static Texture2D s_White;
        Color[] m_Pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored here and no mip levels are kept, whereas Unity builds a
        /// mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
        }
        /// <summary>
        /// Every DefaultFormat gives RGBA32 here, whereas in Unity DefaultFormat.HDR picks a
        /// floating-point format.
        /// </summary>
        public Texture2D(int width, int height, DefaultFormat format, TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0) { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "white" };
                    for (int i = 0; i < s_White.m_Pixels.Length; i++) s_White.m_Pixels[i] = Color.white;
                }
                return s_White;
            }
        }

        void Allocate(int w, int h)
        {
            base.width = w;
            base.height = h;
            m_Pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
            Color blank = Conform(new Color(0f, 0f, 0f, 0f));
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
        }

        // What the format keeps of a colour: missing channels read as the engine reports them, 8-bit channels are rounded.
        Color Conform(Color c)
        {
            switch (format)
            {
                case TextureFormat.R8: return new Color(Q8(c.r), 0f, 0f, 1f);
                case TextureFormat.RGB24: return new Color(Q8(c.r), Q8(c.g), Q8(c.b), 1f);
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32: return new Color(Q8(c.r), Q8(c.g), Q8(c.b), Q8(c.a));
                case TextureFormat.RGB565: return new Color(Qn(c.r, 31), Qn(c.g, 63), Qn(c.b, 31), 1f);
                default: return c;
            }
        }

        static float Q8(float v) => Qn(v, 255);
        static float Qn(float v, int max) => (float)Math.Round(Mathf.Clamp01(v) * max) / max;

        int Index(int x, int y)
        {
            x = Wrap(x, width);
            y = Wrap(y, height);
            return y * width + x;
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            return v < 0 ? 0 : v >= size ? size - 1 : v;
        }

        public Color GetPixel(int x, int y) => m_Pixels[Index(x, y)];

        /// <summary>
        /// Coordinates outside the texture are dropped here, whereas Unity clamps or repeats them
        /// according to wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = Conform(color);
        }

        public Color[] GetPixels() => (Color[])m_Pixels.Clone();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * width + x + i] = Conform(colors[j * blockWidth + i]);
        }

        // Pixels live in memory already; there is no GPU copy to update.
        public void Apply() { }

        // Copies from the active render texture when it holds pixels (a CPU-run kernel wrote them); blank ones give nothing.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture, Unity reads from the screen; here nothing is copied.
            var rt = RenderTexture.active;
            if (rt == null || rt.pixels == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < rt.width && sy < rt.height) SetPixel(destX + x, destY + y, rt.pixels[sy * rt.width + sx]);
                }
        }

        // ---- raw data, as laid out by the format (first mip level) ----
        int BytesPerPixel
        {
            get
            {
                switch (format)
                {
                    case TextureFormat.R8: return 1;
                    case TextureFormat.RGB565: return 2;
                    case TextureFormat.RGB24: return 3;
                    default: return 4;
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++) WritePixel(data, i * bpp, m_Pixels[i]);
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Pixels.Length * bpp)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Conform(ReadPixel(data, i * bpp));
        }

        static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
        static float F(byte b) => b / 255f;

        void WritePixel(byte[] d, int o, Color c)
        {
            switch (format)
            {
                case TextureFormat.R8: d[o] = B(c.r); break;
                case TextureFormat.RGB24: d[o] = B(c.r); d[o + 1] = B(c.g); d[o + 2] = B(c.b); break;
                case TextureFormat.ARGB32: d[o] = B(c.a); d[o + 1] = B(c.r); d[o + 2] = B(c.g); d[o + 3] = B(c.b); break;
                case TextureFormat.RGB565:
                    int v = ((int)Math.Round(Mathf.Clamp01(c.r) * 31) << 11) | ((int)Math.Round(Mathf.Clamp01(c.g) * 63) << 5) | (int)Math.Round(Mathf.Clamp01(c.b) * 31);
                    d[o] = (byte)v; d[o + 1] = (byte)(v >> 8); break;
                default: d[o] = B(c.r); d[o + 1] = B(c.g); d[o + 2] = B(c.b); d[o + 3] = B(c.a); break;
            }
        }

        Color ReadPixel(byte[] d, int o)
        {
            switch (format)
            {
                case TextureFormat.R8: return new Color(F(d[o]), 0f, 0f, 1f);
                case TextureFormat.RGB24: return new Color(F(d[o]), F(d[o + 1]), F(d[o + 2]), 1f);
                case TextureFormat.ARGB32: return new Color(F(d[o + 1]), F(d[o + 2]), F(d[o + 3]), F(d[o]));
                case TextureFormat.RGB565:
                    int v = d[o] | (d[o + 1] << 8);
                    return new Color(((v >> 11) & 31) / 31f, ((v >> 5) & 63) / 63f, (v & 31) / 31f, 1f);
                default: return new Color(F(d[o]), F(d[o + 1]), F(d[o + 2]), F(d[o + 3]));
            }
        }

        // ---- image files ----
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.R8 && format != TextureFormat.RGB565;
            var pixels = new Color32[m_Pixels.Length];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = m_Pixels[i];
            return PngCodec.Encode(pixels, width, height, alpha);
        }

        // Replaces size, format and pixels with those of the PNG; false (texture unchanged) for data it can't read.
        public bool LoadImage(byte[] data)
        {
            if (!PngCodec.TryDecode(data, out Color32[] pixels, out int w, out int h, out bool hasAlpha)) return false;
            // Unity loads every PNG as ARGB32; here a PNG without alpha becomes RGB24.
            format = hasAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(w, h);
            for (int i = 0; i < pixels.Length; i++) m_Pixels[i] = Conform(pixels[i]);
            return true;
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, Default = 7, ARGBFloat = 11, R8 = 16
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    // Blank: nothing is drawn into it; only a kernel run on the CPU fills its pixels.
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color[] pixels;

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public RenderBuffer colorBuffer => new RenderBuffer();
        public RenderBuffer depthBuffer => new RenderBuffer();
        public bool useMipMap { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }
        /// <summary>
        /// The GraphicsFormat argument is ignored and the texture is always
        /// RenderTextureFormat.Default, unlike Unity, which uses the given format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth, RenderTextureFormat.Default) { }

        public bool Create() => true;
        public void Release() { }

        /// <summary>
        /// Each call makes a new texture, and ReleaseTemporary only calls the empty Release,
        /// whereas Unity reuses released temporaries from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format, readWrite);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public struct RenderBuffer { }

    public class Sprite : Object
    {
        const float PixelsPerUnit = 100f;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }

        // Local-space bounds in units (100 pixels each); the pivot sits at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / PixelsPerUnit;
                Vector2 center = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        // pivot is given relative to the rect (0..1) and kept in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture.name,
            };
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8_UNorm = 5 }
    public enum DefaultFormat { LDR = 0, HDR = 1 }
    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
