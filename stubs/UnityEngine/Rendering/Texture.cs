// Stand-in for Unity's Texture, Texture2D, TextureFormat, RenderTexture and Sprite: images as RGBA32 pixel buffers, saved as real PNG files; nothing is rendered.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ETC2_RGBA8 = 47 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        Color32[] m_Pixels;

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and only one level is kept, whereas Unity allocates a full mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        // Rows from the bottom up, as Unity keeps them.
        Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != width * height) m_Pixels = new Color32[width * height];
                return m_Pixels;
            }
        }

        /// <summary>
        /// hasMipMap is ignored here, unlike in Unity.
        /// </summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            m_Pixels = null;
            return true;
        }

        // Copies from RenderTexture.active; nothing is ever drawn there, so the area becomes opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color32[] px = Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < width && ty < height) px[ty * width + tx] = new Color32(0, 0, 0, 255);
                }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int bpp = alpha ? 4 : 3, w = width, h = height;
            Color32[] px = Pixels;
            var raw = new byte[(w * bpp + 1) * h];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }

            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;                      // bit depth
            header[9] = (byte)(alpha ? 6 : 2);  // colour type: RGBA or RGB
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(s_PngSignature, 0, s_PngSignature.Length);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Takes the size from a PNG header; the pixels are not decoded and stay blank.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(s_PngSignature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            m_Pixels = null;
            return true;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(buf.AsSpan(0), data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            data.CopyTo(buf, 8);
            BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(buf.Length - 4), Crc32(buf, 4, data.Length + 4));
            s.Write(buf, 0, buf.Length);
        }

        static uint Crc32(byte[] bytes, int start, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++)
            {
                c ^= bytes[i];
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFFu;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int depth { get; set; }
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; internal set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }

        /// <summary>
        /// pixelsPerUnit is ignored, whereas Unity uses it to set the sprite's size in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }
}
