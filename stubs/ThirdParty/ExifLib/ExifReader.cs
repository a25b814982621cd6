// Stand-in for ExifLib (ExifLib.ExifReader/JpegInfo/ExifOrientation): reads the EXIF orientation tag
// (0x0112 in IFD0 of the APP1 "Exif" segment) from a JPEG stream, from its current position.
using System.IO;

namespace ExifLib
{
    /// <summary>EXIF orientation tag values, named as ExifLib names them (TopRight = rotate 90° clockwise).</summary>
    public enum ExifOrientation { TopLeft = 1, BottomRight = 3, TopRight = 6, BottomLeft = 8, Undefined = 9 }

    public partial class JpegInfo
    {
        public ExifOrientation Orientation { get; internal set; } = ExifOrientation.Undefined;
    }

    public static partial class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream, string name)
        {
            var info = new JpegInfo();
            try
            {
                int v = ReadOrientation(stream);
                if (v >= 1 && v <= 8) info.Orientation = (ExifOrientation)v;
            }
            catch (EndOfStreamException) { }
            return info;
        }

        static int ReadOrientation(Stream s)
        {
            var r = new BinaryReader(s);
            if (r.ReadByte() != 0xFF || r.ReadByte() != 0xD8) return 0;
            while (true)
            {
                int b = r.ReadByte();
                if (b != 0xFF) return 0;
                int marker = r.ReadByte();
                while (marker == 0xFF) marker = r.ReadByte();
                if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01) continue;
                if (marker == 0xDA || marker == 0xD9) return 0;   // image data starts: no EXIF before it
                int len = (r.ReadByte() << 8) | r.ReadByte();
                if (len < 2) return 0;
                byte[] seg = r.ReadBytes(len - 2);
                if (seg.Length < len - 2) return 0;
                if (marker == 0xE1 && seg.Length > 14 && seg[0] == 'E' && seg[1] == 'x' && seg[2] == 'i' && seg[3] == 'f' && seg[4] == 0)
                    return FromTiff(seg, 6);
            }
        }

        static int FromTiff(byte[] d, int t)
        {
            bool le = d[t] == 'I';
            int U16(int o) => o + 2 > d.Length ? -1 : le ? d[o] | d[o + 1] << 8 : d[o] << 8 | d[o + 1];
            long U32(int o) => o + 4 > d.Length ? -1 : le ? (uint)(d[o] | d[o + 1] << 8 | d[o + 2] << 16 | d[o + 3] << 24)
                                                          : (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);
            if (U16(t + 2) != 42) return 0;
            long ifd = U32(t + 4);
            if (ifd < 8 || t + ifd + 2 > d.Length) return 0;
            int at = t + (int)ifd, n = U16(at);
            for (int i = 0; i < n; i++)
            {
                int e = at + 2 + i * 12;
                if (e + 12 > d.Length) break;
                if (U16(e) == 0x0112) return U16(e + 8);   // SHORT, value in the first two bytes of the value field
            }
            return 0;
        }
    }
}
