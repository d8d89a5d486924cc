// Part of the engine stand-in (UnityEngine): textures and sprites. A Texture2D keeps the image file it was loaded from
// (its size read from the PNG header) and gives it back as PNG; nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width => m_Width;

        public virtual int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        static readonly byte[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // The PNG file this texture was loaded from, if any.
        byte[] png;

        // A blank texture (the views' placeholders are made with it).
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        // Takes a PNG file; other data leaves the texture as it was and gives false.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(pngSignature))
            {
                return false;
            }
            png = data;
            m_Width = ReadInt(data, 16);
            m_Height = ReadInt(data, 20);
            return true;
        }

        // The loaded PNG file, else a transparent PNG of this texture's size.
        public byte[] EncodeToPNG() => png ?? BlankPng(Math.Max(1, m_Width), Math.Max(1, m_Height));

        static int ReadInt(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

        static byte[] BlankPng(int w, int h)
        {
            MemoryStream file = new MemoryStream();
            file.Write(pngSignature, 0, pngSignature.Length);
            byte[] header = new byte[13];
            WriteInt(header, 0, w);
            WriteInt(header, 4, h);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            WriteChunk(file, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + 4 * w]; // filter byte 0, then transparent pixels
                for (int y = 0; y < h; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            WriteChunk(file, "IDAT", pixels.ToArray());
            WriteChunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] buf = new byte[12 + data.Length];
            WriteInt(buf, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                buf[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, buf, 8, data.Length);
            WriteInt(buf, 8 + data.Length, (int)Crc32.Compute(buf, 4, 4 + data.Length));
            s.Write(buf, 0, buf.Length);
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        public Texture2D texture { get; private set; }

        public Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
