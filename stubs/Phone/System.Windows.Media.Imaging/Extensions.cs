// Stand-in for Microsoft.Phone's System.Windows.Media.Imaging.Extensions (phone platform stand-in):
// SaveJpeg scales the bitmap to the size asked for and encodes it as JPEG through SkiaSharp.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public static partial class Extensions
    {
        /// <summary>orientation is not used, as on the phone.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            if (targetStream == null) throw new ArgumentNullException(nameof(targetStream));
            if (targetWidth <= 0 || targetHeight <= 0) throw new ArgumentOutOfRangeException(nameof(targetWidth));
            int[] px = BitmapSource.Scale(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, targetWidth, targetHeight);
            using (var bmp = BitmapSource.ToSKBitmap(px, targetWidth, targetHeight))
            using (var img = SKImage.FromBitmap(bmp))
            using (var data = img.Encode(SKEncodedImageFormat.Jpeg, Math.Clamp(quality, 0, 100)))
                data.SaveTo(targetStream);
        }
    }
}
