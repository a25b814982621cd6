// Stand-in for Microsoft.Phone.PictureDecoder (phone platform stand-in): decodes a JPEG (any picture
// SkiaSharp reads) into a WriteableBitmap, scaled down to fit the maximum size keeping its aspect.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.Phone
{
    public static partial class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source) { return DecodeJpeg(source, int.MaxValue, int.MaxValue); }

        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            int[] px = BitmapSource.Decode(source, out int w, out int h);
            double k = Math.Min(1.0, Math.Min((double)maxPixelWidth / Math.Max(w, 1), (double)maxPixelHeight / Math.Max(h, 1)));
            int nw = Math.Max(1, (int)Math.Round(w * k)), nh = Math.Max(1, (int)Math.Round(h * k));
            var wb = new WriteableBitmap(0, 0);
            wb.SetPixels(k < 1 ? BitmapSource.Scale(px, w, h, nw, nh) : px, k < 1 ? nw : w, k < 1 ? nh : h);
            return wb;
        }
    }
}
