// Stand-in for Silverlight's System.Windows.Media.Imaging.WriteableBitmap (phone platform stand-in):
// Pixels is the bitmap's own premultiplied ARGB buffer. (Rendering elements into it lives in the
// renderer's part of this partial class.)
namespace System.Windows.Media.Imaging
{
    public partial class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            if (pixelWidth < 0 || pixelHeight < 0) throw new ArgumentOutOfRangeException();
            SetPixels(new int[pixelWidth * pixelHeight], pixelWidth, pixelHeight);
        }

        /// <summary>A copy of the source's pixels at its own size.</summary>
        public WriteableBitmap(BitmapSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            SetPixels((int[])source.PixelBuffer.Clone(), source.PixelWidth, source.PixelHeight);
        }

        public int[] Pixels { get { return PixelBuffer; } }

        /// <summary>Marks the pixels changed; the renderer always reads the current buffer.</summary>
        public virtual void Invalidate() { }
    }
}
