// Part of the stand-in for the Unity engine: textures held as Color[] pixels (row 0 = bottom), image decoding through StbImageSharp, RenderTexture, Graphics.Blit, SystemInfo.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8, ARGB4444, RGB24, RGBA32, ARGB32, RGB565, R16, DXT1, DXT5, RGBA4444, BGRA32, RGBAHalf, RGBAFloat,
        PVRTC_RGB2, PVRTC_RGBA2, PVRTC_RGB4, PVRTC_RGBA4, ETC_RGB4, ETC2_RGB, ETC2_RGBA1, ETC2_RGBA8,
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default, ARGBFloat }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        internal int w, h;
        internal Color[] pix = new Color[0];
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = wrapModeW = value; } }
        public virtual int mipmapCount => 1;

        internal void Resize(int width, int height) { w = Math.Max(0, width); h = Math.Max(0, height); pix = new Color[w * h]; }

        static int Wrap(int i, int n, TextureWrapMode m)
        {
            // MirrorOnce is handled as plain Clamp here, unlike a GPU, which mirrors the texture
            // once before clamping to the edge.
            if (m == TextureWrapMode.Clamp || m == TextureWrapMode.MirrorOnce) return i < 0 ? 0 : i >= n ? n - 1 : i;
            if (m == TextureWrapMode.Mirror) { int p = ((i % (2 * n)) + 2 * n) % (2 * n); return p < n ? p : 2 * n - 1 - p; }
            return ((i % n) + n) % n;
        }
        internal Color Texel(int x, int y) => w == 0 || h == 0 ? Color.clear : pix[Wrap(y, h, wrapModeV) * w + Wrap(x, w, wrapModeU)];

        // Samples at a normalised uv (0..1 over the texture), as a GPU would with this texture's filter and wrap modes.
        internal Color Sample(float u, float v)
        {
            if (w == 0 || h == 0) return Color.clear;
            if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(u * w), (int)Math.Floor(v * h));
            // Trilinear is sampled like Bilinear from the single pixel level, unlike a GPU, which
            // also blends between two mip levels.
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Texel(x0, y0), b = Texel(x0 + 1, y0), c = Texel(x0, y0 + 1), d = Texel(x0 + 1, y0 + 1);
            return (a * (1 - tx) + b * tx) * (1 - ty) + (c * (1 - tx) + d * tx) * ty;
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        int mips = 1;
        byte[] raw;
        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        public override int mipmapCount => mips;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
            SetMips(mipChain);
        }
        void SetMips(bool chain) { mips = 1; if (chain) for (int s = Math.Max(w, h); s > 1; s >>= 1) mips++; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                for (int i = 0; i < white.pix.Length; i++) white.pix[i] = Color.white;
                return white;
            }
        }

        public Color GetPixel(int x, int y) => Texel(x, y);
        public Color GetPixelBilinear(float u, float v) => Sample(u, v);
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pix[y * w + x] = color; }
        /// <summary>
        /// Reads even after isReadable has been set false, unlike Unity, which throws for a texture
        /// that is not readable.
        /// </summary>
        public Color[] GetPixels() => (Color[])pix.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pix.Length) throw new ArgumentException("SetPixels: array size must be at least width*height");
            Array.Copy(colors, pix, pix.Length);
        }

        public Color32[] GetPixels32() { var r = new Color32[pix.Length]; for (int i = 0; i < r.Length; i++) r[i] = pix[i]; return r; }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pix.Length) throw new ArgumentException("SetPixels32: array size must be at least width*height");
            for (int i = 0; i < pix.Length; i++) pix[i] = colors[i];
        }

        /// <summary>
        /// Does nothing, because Sample and Blit read pix directly, so changes show at once; in
        /// Unity, pixel changes reach rendering only after Apply uploads them.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        // Decodes PNG, JPEG, BMP, TGA, GIF (first frame), PSD; the texture takes the image's size. False on bad data.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null || img.Width <= 0 || img.Height <= 0) return false;
            format = img.SourceComp == ColorComponents.RedGreenBlue || img.SourceComp == ColorComponents.Grey ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Resize(img.Width, img.Height);
            bool chain = mips > 1;
            SetMips(chain);
            var d = img.Data;
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4, dst = y * w;
                for (int x = 0; x < w; x++, src += 4)
                    pix[dst + x] = new Color(d[src] / 255f, d[src + 1] / 255f, d[src + 2] / 255f, d[src + 3] / 255f);
            }
            raw = null;
            isReadable = !markNonReadable;
            return true;
        }

        // Rows bottom first, in this texture's format; compressed formats are kept as given (pixels left unchanged).
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            int bpp = BytesPerPixel(format);
            raw = (byte[])data.Clone();
            if (bpp == 0) return;
            if (data.Length < w * h * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0, o = 0; i < pix.Length; i++, o += bpp)
            {
                switch (format)
                {
                    case TextureFormat.Alpha8: pix[i] = new Color(1, 1, 1, data[o] / 255f); break;
                    case TextureFormat.RGB24: pix[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: pix[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    case TextureFormat.ARGB32: pix[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: pix[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RGB565:
                        {
                            int v = data[o] | data[o + 1] << 8;
                            pix[i] = new Color((v >> 11 & 31) / 31f, (v >> 5 & 63) / 63f, (v & 31) / 31f, 1f);
                            break;
                        }
                    case TextureFormat.RGBA4444:
                    case TextureFormat.ARGB4444:
                        {
                            int v = data[o] | data[o + 1] << 8;
                            float n0 = (v >> 12 & 15) / 15f, n1 = (v >> 8 & 15) / 15f, n2 = (v >> 4 & 15) / 15f, n3 = (v & 15) / 15f;
                            pix[i] = format == TextureFormat.RGBA4444 ? new Color(n0, n1, n2, n3) : new Color(n1, n2, n3, n0);
                            break;
                        }
                    case TextureFormat.RGBAFloat:
                        pix[i] = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8), BitConverter.ToSingle(data, o + 12));
                        break;
                    case TextureFormat.RGBAHalf:
                        pix[i] = new Color((float)BitConverter.ToHalf(data, o), (float)BitConverter.ToHalf(data, o + 2), (float)BitConverter.ToHalf(data, o + 4), (float)BitConverter.ToHalf(data, o + 6));
                        break;
                }
            }
        }

        /// <summary>
        /// Empty unless LoadRawTextureData has run since the last LoadImage, unlike Unity, which
        /// returns the texture's current pixel bytes, including changes made by SetPixels.
        /// </summary>
        public byte[] GetRawTextureData() => raw != null ? (byte[])raw.Clone() : new byte[0];

        static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: return 1;
                case TextureFormat.RGB565: case TextureFormat.RGBA4444: case TextureFormat.ARGB4444: case TextureFormat.R16: return 2;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
                case TextureFormat.RGBAHalf: return 8;
                case TextureFormat.RGBAFloat: return 16;
                default: return 0;
            }
        }
        internal static bool Uncompressed(TextureFormat f) => BytesPerPixel(f) > 0;

        // Copies a rectangle of RenderTexture.active (bottom-left origin) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) { Debug.LogError("ReadPixels: no active RenderTexture (the stand-in has no screen to read)"); return; }
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    int rx = sx + x, ry = sy + y;
                    if (rx < 0 || ry < 0 || rx >= src.w || ry >= src.h) continue;
                    SetPixel(destX + x, destY + y, src.pix[ry * src.w + rx]);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Resize(width, height); this.format = format; }
        /// <summary>
        /// Creates a new texture on every call and ignores readWrite, unlike Unity, which hands out
        /// pooled textures that can be reused after ReleaseTemporary.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && active == temp) active = null; }
        public Color[] pixels => (Color[])pix.Clone();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        // Each destination pixel takes the source sampled at uv = dstUV * scale + offset (dstUV at the pixel centre).
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            var dst = dest ?? RenderTexture.active;
            if (source == null || dst == null) return;
            for (int y = 0; y < dst.h; y++)
                for (int x = 0; x < dst.w; x++)
                {
                    float u = (x + 0.5f) / dst.w * scale.x + offset.x, v = (y + 0.5f) / dst.h * scale.y + offset.y;
                    dst.pix[y * dst.w + x] = source.Sample(u, v);
                }
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives false for every compressed format, whereas Unity answers by what the device's GPU
        /// supports.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => Texture2D.Uncompressed(format);
    }
}
