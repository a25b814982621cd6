// The PNG writer that PngHeader belongs to: WritePNG encodes a WriteableBitmap as an 8-bit RGBA PNG
// (IHDR from PngHeader, one zlib-compressed IDAT, IEND).
using System.IO;
using System.IO.Compression;
using System.Text;

namespace System.Windows.Media.Imaging
{
    public static partial class WriteableBitmapExtensions
    {
        /// <summary>
        /// CRC-32 lookup table, filled on the first Crc32 call and shared by every later chunk.
        /// </summary>
        static uint[] crcTable;

        public static void WritePNG(this WriteableBitmap bmp, Stream stream)
        {
            // Bit depth 8 with colour type 6 means four 8-bit samples per pixel: red, green, blue
            // and alpha.
            var header = new PngHeader { Width = bmp.PixelWidth, Height = bmp.PixelHeight, BitDepth = 8, ColorType = 6 };
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, header.Width);
            PutInt(ihdr, 4, header.Height);
            ihdr[8] = header.BitDepth; ihdr[9] = header.ColorType; ihdr[10] = header.CompressionMethod;
            ihdr[11] = header.FilterMethod; ihdr[12] = header.InterlaceMethod;
            WriteChunk(stream, "IHDR", ihdr);

            var raw = new MemoryStream();
            // leaveOpen true keeps raw usable after the zlib stream is disposed; disposing it at
            // the end of this block flushes the compressed tail before ToArray reads it.
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var line = new byte[1 + header.Width * 4];   // filter byte 0 (None), then straight-alpha RGBA
                for (int y = 0; y < header.Height; y++)
                {
                    for (int x = 0; x < header.Width; x++)
                    {
                        int p = bmp.Pixels[y * header.Width + x], a = (p >> 24) & 0xff, o = 1 + x * 4;
                        for (int c = 0; c < 3; c++)
                        {
                            int v = (p >> (16 - 8 * c)) & 0xff;
                            // Undoes premultiplication with rounding: v = 64 and a = 128 give
                            // (16320 + 64) / 128 = 128, and a fully transparent pixel gets colour
                            // 0.
                            line[o + c] = (byte)(a == 0 ? 0 : Math.Min(255, (v * 255 + a / 2) / a));
                        }
                        line[o + 3] = (byte)a;
                    }
                    z.Write(line, 0, line.Length);
                }
            }
            WriteChunk(stream, "IDAT", raw.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            // A chunk is a 4-byte length, the 4-byte type, the data and a 4-byte CRC.
            var buf = new byte[12 + data.Length];
            PutInt(buf, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            Array.Copy(data, 0, buf, 8, data.Length);
            // The CRC covers the type and the data but not the length field.
            PutInt(buf, 8 + data.Length, (int)Crc32(buf, 4, 4 + data.Length));
            s.Write(buf, 0, buf.Length);
        }

        static void PutInt(byte[] b, int at, int v)
        {
            // Writes big-endian byte order, as PNG stores all its integers.
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static uint Crc32(byte[] b, int offset, int count)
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
            // Standard CRC-32: start from all ones, run each byte through the table, and invert
            // the result at the end.
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ b[i]) & 0xff] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
