// Stand-in for Silverlight's WriteableBitmap(UIElement, Transform) and WriteableBitmap.Render (phone
// platform stand-in): the renderer's part of the partial WriteableBitmap; draws with Rendering.PageRenderer.
using System.Runtime.InteropServices;
using Rendering;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public partial class WriteableBitmap
    {
        /// <summary>A bitmap of the element drawn through the transform (instead of its own placement), as big as
        /// the element (with a transform: up to the right and bottom of the transformed element).</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            PageRenderer.EnsureArranged(element);
            double w = element.actualWidth, h = element.actualHeight;
            if (transform != null)
            {
                var b = transform.Value.TransformBounds(new Rect(0, 0, w, h));
                w = b.X + b.Width; h = b.Y + b.Height;
            }
            int pw = Math.Max(0, (int)Math.Round(w)), ph = Math.Max(0, (int)Math.Round(h));
            SetPixels(new int[pw * ph], pw, ph);
            Render(element, transform);
        }

        /// <summary>Draws the element over the bitmap's pixels, at the origin through the transform.</summary>
        public void Render(UIElement element, Transform transform)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            int w = PixelWidth, h = PixelHeight;
            if (w == 0 || h == 0) return;
            PageRenderer.EnsureArranged(element);
            using (var bmp = ToSKBitmap(PixelBuffer, w, h))
            {
                using (var canvas = new SKCanvas(bmp)) PageRenderer.DrawDetached(canvas, element, transform);
                if (bmp.RowBytes == w * 4) Marshal.Copy(bmp.GetPixels(), PixelBuffer, 0, w * h);
                else for (int y = 0; y < h; y++) Marshal.Copy(bmp.GetPixels() + y * bmp.RowBytes, PixelBuffer, y * w, w);
            }
        }
    }
}
