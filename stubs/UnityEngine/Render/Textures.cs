// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture (sizes and settings held;
// nothing is drawn, so pixels stay blank), their enums, and Sprite (a rectangle of a texture
// with its pivot, size in units and mesh).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public partial class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        FilterMode m_FilterMode = FilterMode.Bilinear;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode
        {
            get { return m_FilterMode; }
            set { m_FilterMode = value; }
        }
    }

    public partial class Texture2D : Texture
    {
        // The image file last loaded, given back by EncodeToPNG while the size is unchanged.
        byte[] m_Png;

        public Texture2D(int width, int height)
        {
            // The format and mipmap arguments aren't kept: this stub has no format or mipmap count
            // to report, unlike a Unity texture, which holds both.
            m_Width = width;
            m_Height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        // Takes the size from a PNG's header; other data fails, leaving the engine's 8x8 stand-in.
        public bool LoadImage(byte[] data)
        {
            int w;
            int h;
            // Only a PNG header is read, so JPG data fails here, where Unity's LoadImage loads JPG
            // as well as PNG; no pixels are decoded in either case here.
            if (!PngCodec.TryReadSize(data, out w, out h))
            {
                m_Width = 8;
                m_Height = 8;
                m_Png = null;
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Png = (byte[])data.Clone();
            return true;
        }

        // Nothing is rendered to read: the pixels stay as they were.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public byte[] EncodeToPNG()
        {
            // The loaded file comes back byte for byte, where Unity encodes the texture's current
            // pixels anew, so the output can differ from the file Unity would write.
            return m_Png != null ? (byte[])m_Png.Clone() : PngCodec.Blank(m_Width, m_Height);
        }
    }

    public partial class RenderTexture : Texture
    {
        int m_AntiAliasing = 1;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // The depth and format arguments are dropped, unlike Unity, whose render texture keeps
            // and reports both.
            m_Width = width;
            m_Height = height;
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public int antiAliasing
        {
            get { return m_AntiAliasing; }
            set { m_AntiAliasing = value; }
        }

        // Nothing to allocate: the texture exists.
        public bool Create()
        {
            return true;
        }

        // Nothing to free: no GPU memory stands behind the texture.
        public void Release()
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            // Every call makes a new texture, and ReleaseTemporary does nothing, where Unity keeps
            // released temporaries in a pool and can hand one back from a later call.
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public partial class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        // In pixels from the rect's bottom-left corner.
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;
        Vector2[] m_Vertices = new Vector2[0];
        ushort[] m_Triangles = new ushort[0];

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // pivot is relative to the rect (0..1); the sprite keeps it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            sprite.OverrideGeometry(new Vector2[]
            {
                new Vector2(0f, rect.height), new Vector2(rect.width, rect.height),
                new Vector2(0f, 0f), new Vector2(rect.width, 0f)
            }, new ushort[] { 0, 1, 2, 2, 1, 3 });
            return sprite;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            // The extrude and mesh type arguments are ignored, so a Tight sprite still gets the
            // full-rect quad, where Unity builds a mesh that follows the sprite's opaque pixels.
            return Create(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        // The whole rect is kept, so nothing is trimmed.
        public Vector2 textureRectOffset
        {
            get { return Vector2.zero; }
        }

        // Local bounds in units, the pivot at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        // Mesh vertices in units relative to the pivot.
        public Vector2[] vertices
        {
            get { return (Vector2[])m_Vertices.Clone(); }
        }

        public ushort[] triangles
        {
            get { return (ushort[])m_Triangles.Clone(); }
        }

        // New mesh: vertices in pixels inside the rect, three indices a triangle.
        public void OverrideGeometry(Vector2[] vertices, ushort[] triangles)
        {
            m_Vertices = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                m_Vertices[i] = (vertices[i] - m_Pivot) / m_PixelsPerUnit;
            }
            m_Triangles = (ushort[])triangles.Clone();
        }
    }

    // The PNG files the stand-in reads (the size in the header) and writes (a blank image).
    internal static class PngCodec
    {
        static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] s_CrcTable;

        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < s_Signature.Length; i++)
            {
                if (data[i] != s_Signature[i])
                {
                    return false;
                }
            }
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            {
                return false;
            }
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return width > 0 && height > 0;
        }

        // A fully transparent RGBA image of that size.
        internal static byte[] Blank(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(s_Signature, 0, s_Signature.Length);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(MemoryStream png, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                body[i] = (byte)type[i];
            }
            Array.Copy(data, 0, body, 4, data.Length);
            byte[] number = new byte[4];
            WriteInt(number, 0, data.Length);
            png.Write(number, 0, 4);
            png.Write(body, 0, body.Length);
            WriteInt(number, 0, (int)Crc(body));
            png.Write(number, 0, 4);
        }

        static uint Crc(byte[] bytes)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        static int ReadInt(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        static void WriteInt(byte[] data, int at, int value)
        {
            data[at] = (byte)(value >> 24);
            data[at + 1] = (byte)(value >> 16);
            data[at + 2] = (byte)(value >> 8);
            data[at + 3] = (byte)value;
        }
    }
}
