// Stand-in for Silverlight's System.Windows.Media.Imaging.BitmapSource (phone platform stand-in):
// holds the decoded picture as premultiplied ARGB ints (as WriteableBitmap.Pixels on the phone);
// decoding and encoding go through SkiaSharp.
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public abstract partial class BitmapSource : ImageSource
    {
        /// <summary>Premultiplied ARGB pixels, row-major; WriteableBitmap.Pixels is this array. The renderer reads it.</summary>
        internal int[] PixelBuffer = new int[0];
        int width, height;

        public int PixelWidth { get { return width; } }
        public int PixelHeight { get { return height; } }

        internal void SetPixels(int[] pixels, int w, int h) { PixelBuffer = pixels; width = w; height = h; }

        /// <summary>Decodes the picture in the stream (from its current position); throws if it is not a picture.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            if (streamSource == null) throw new ArgumentNullException(nameof(streamSource));
            int[] px = Decode(streamSource, out int w, out int h);
            SetPixels(px, w, h);
        }

        internal static int[] Decode(Stream s, out int w, out int h)
        {
            if (s.CanSeek && s.Position >= s.Length) s.Position = 0;
            var ms = new MemoryStream();
            s.CopyTo(ms);
            using (var data = SKData.CreateCopy(ms.ToArray()))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null) throw new NotSupportedException("The stream does not hold a picture that can be decoded.");
                w = codec.Info.Width; h = codec.Info.Height;
                var info = new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var bmp = new SKBitmap(info))
                {
                    var r = codec.GetPixels(info, bmp.GetPixels());
                    if (r != SKCodecResult.Success && r != SKCodecResult.IncompleteInput)
                        throw new NotSupportedException("The picture could not be decoded: " + r);
                    return FromSKBitmap(bmp);
                }
            }
        }

        /// <summary>Pixels of a Bgra8888 premultiplied bitmap as ARGB ints.</summary>
        internal static int[] FromSKBitmap(SKBitmap bmp)
        {
            var px = new int[bmp.Width * bmp.Height];
            if (bmp.RowBytes == bmp.Width * 4) Marshal.Copy(bmp.GetPixels(), px, 0, px.Length);
            else for (int y = 0; y < bmp.Height; y++) Marshal.Copy(bmp.GetPixels() + y * bmp.RowBytes, px, y * bmp.Width, bmp.Width);
            return px;
        }

        /// <summary>A SkiaSharp copy (Bgra8888, premultiplied) of ARGB int pixels.</summary>
        internal static SKBitmap ToSKBitmap(int[] pixels, int w, int h)
        {
            var bmp = new SKBitmap(new SKImageInfo(Math.Max(w, 1), Math.Max(h, 1), SKColorType.Bgra8888, SKAlphaType.Premul));
            if (w > 0 && h > 0)
            {
                if (bmp.RowBytes == w * 4) Marshal.Copy(pixels, 0, bmp.GetPixels(), w * h);
                else for (int y = 0; y < h; y++) Marshal.Copy(pixels, y * w, bmp.GetPixels() + y * bmp.RowBytes, w);
            }
            return bmp;
        }

        /// <summary>Scales ARGB pixels to w×h with SkiaSharp's linear filtering.</summary>
        internal static int[] Scale(int[] pixels, int sw, int sh, int w, int h)
        {
            if (sw == w && sh == h) return (int[])pixels.Clone();
            using (var src = ToSKBitmap(pixels, sw, sh))
            using (var dst = src.Resize(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                return FromSKBitmap(dst);
        }
    }
}
