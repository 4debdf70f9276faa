// Stand-in for the game engine (UnityEngine): Texture2D as a pixel buffer with a real PNG codec (stored RGBA, zlib through DeflateStream). The engine is a host and is not rebuilt.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

        /// <summary>
        /// The format, mipmap and linear arguments are ignored: every texture here holds one
        /// Color32 per pixel with no mip levels, unlike Unity, which allocates storage in the
        /// requested format and with mip levels when asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            SetSize(width, height);
        }

        void SetSize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color32[w * h];
        }

        static Texture2D s_white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    for (var i = 0; i < s_white._pixels.Length; i++) s_white._pixels[i] = new Color32(255, 255, 255, 255);
                }
                return s_white;
            }
        }

        public bool Resize(int width, int height)
        {
            SetSize(width, height);
            return true;
        }

        /// <summary>
        /// Empty here, since pixels live only in the managed array; in Unity, Apply uploads the
        /// changed pixels to the GPU copy.
        /// </summary>
        public void Apply() { }

        // Nothing is rendered, so the screen (or active render texture) reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        /// <summary>
        /// recalculateMipMaps is ignored because no mip levels exist, and pixels that fall outside
        /// the texture are silently dropped.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px < width && py < height) _pixels[py * width + px] = new Color32(0, 0, 0, 255);
                }
        }

        internal Color32[] Pixels { get { return _pixels; } }

        /// <summary>
        /// Always writes an 8-bit RGBA PNG from the stored Color32 values, whatever format the
        /// texture was created with.
        /// </summary>
        public byte[] EncodeToPNG() { return Png.Encode(_pixels, width, height); }

        // Replaces size and pixels with the decoded image; false (texture unchanged) when the data is no PNG.
        public bool LoadImage(byte[] data)
        {
            // Only 8-bit, non-interlaced PNG data is decoded; JPEG data, which Unity's LoadImage
            // also accepts, returns false here.
            int w = 0, h = 0;
            var pixels = data == null ? null : Png.Decode(data, out w, out h);
            if (pixels == null) return false;
            width = w;
            height = h;
            _pixels = pixels;
            return true;
        }
    }

    // PNG writer (8-bit RGBA, filter 0) and reader (8-bit grey/RGB/RGBA/grey-alpha/palette, all filters, no interlace).
    static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] s_crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (s_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_crcTable = table;
            }
            var crc = 0xFFFFFFFFu;
            foreach (var b in type) crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            return (b << 16) | a;
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static uint ReadUInt(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type);
            WriteUInt(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            WriteUInt(s, Crc(t, data));
        }

        // Engine pixel rows run bottom-up; PNG rows run top-down.
        public static byte[] Encode(Color32[] pixels, int w, int h)
        {
            var raw = new byte[h * (w * 4 + 1)];
            var i = 0;
            for (var y = h - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (var x = 0; x < w; x++)
                {
                    var p = pixels[y * w + x];
                    raw[i++] = p.r; raw[i++] = p.g; raw[i++] = p.b; raw[i++] = p.a;
                }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
            WriteUInt(z, Adler32(raw));

            var header = new MemoryStream();
            WriteUInt(header, (uint)w); WriteUInt(header, (uint)h);
            header.WriteByte(8); header.WriteByte(6); header.WriteByte(0); header.WriteByte(0); header.WriteByte(0);

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static Color32[] Decode(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data.Length < 8) return null;
            for (var k = 0; k < 8; k++) if (data[k] != Signature[k]) return null;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            var pos = 8;
            while (pos + 8 <= data.Length)
            {
                var len = (int)ReadUInt(data, pos);
                var type = Encoding.ASCII.GetString(data, pos + 4, 4);
                var start = pos + 8;
                if (start + len > data.Length) return null;
                if (type == "IHDR")
                {
                    w = (int)ReadUInt(data, start); h = (int)ReadUInt(data, start + 4);
                    depth = data[start + 8]; colorType = data[start + 9]; interlace = data[start + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                else if (type == "tRNS") { alpha = new byte[len]; Array.Copy(data, start, alpha, 0, len); }
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return null;
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; if (palette == null) return null; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }
            var stride = w * channels;
            var raw = new byte[h * (stride + 1)];
            var zlib = idat.ToArray();
            if (zlib.Length < 2) return null;
            using (var d = new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 2), CompressionMode.Decompress))
            {
                var read = 0;
                while (read < raw.Length)
                {
                    var n = d.Read(raw, read, raw.Length - read);
                    if (n <= 0) return null;
                    read += n;
                }
            }
            var prev = new byte[stride];
            var line = new byte[stride];
            var pixels = new Color32[w * h];
            for (var y = 0; y < h; y++)
            {
                var filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
                for (var x = 0; x < stride; x++)
                {
                    int a = x >= channels ? line[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
                    int add;
                    switch (filter)
                    {
                        case 0: add = 0; break;
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                        default: return null;
                    }
                    line[x] = (byte)(line[x] + add);
                }
                var row = (h - 1 - y) * w;
                for (var x = 0; x < w; x++)
                {
                    var o = x * channels;
                    Color32 px;
                    switch (colorType)
                    {
                        case 0: px = new Color32(line[o], line[o], line[o], 255); break;
                        case 2: px = new Color32(line[o], line[o + 1], line[o + 2], 255); break;
                        case 3:
                            var idx = line[o];
                            px = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alpha != null && idx < alpha.Length ? alpha[idx] : (byte)255);
                            break;
                        case 4: px = new Color32(line[o], line[o], line[o], line[o + 1]); break;
                        default: px = new Color32(line[o], line[o + 1], line[o + 2], line[o + 3]); break;
                    }
                    pixels[row + x] = px;
                }
                var t = prev; prev = line; line = t;
            }
            return pixels;
        }
    }
}
