// Image utilities of Wp8CameraFilterCore.
using System;

namespace Wp8CameraFilterCore
{
    public static class CDSPUtils
    {
        /// <summary>Scales packed ARGB pixels src (srcW×srcH) into dst (dstW×dstH) by bilinear
        /// interpolation; corner pixels map onto corner pixels. False (dst untouched) on bad sizes.</summary>
        public static bool Resize(int[] src, int srcW, int srcH, int[] dst, int dstW, int dstH)
        {
            // All sizes are checked up front, so every index computed below stays inside both
            // arrays.
            if (src == null || dst == null || srcW <= 0 || srcH <= 0 || dstW <= 0 || dstH <= 0
                || src.Length < srcW * srcH || dst.Length < dstW * dstH) return false;
            for (int y = 0; y < dstH; y++)
            {
                // Source row fy runs from 0 to srcH-1, so the first and last destination rows land
                // on the edge rows. For example, with srcH 3 and dstH 5, y 1 gives fy 0.5, which
                // blends rows 0 and 1 half each. A single destination row samples the middle.
                double fy = dstH > 1 ? y * (srcH - 1) / (double)(dstH - 1) : (srcH - 1) / 2.0;
                // Clamping y1 keeps the last row (fy = srcH-1, ty 0) from reading one row past the
                // picture.
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, srcH - 1);
                double ty = fy - y0;
                for (int x = 0; x < dstW; x++)
                {
                    double fx = dstW > 1 ? x * (srcW - 1) / (double)(dstW - 1) : (srcW - 1) / 2.0;
                    int x0 = (int)fx, x1 = Math.Min(x0 + 1, srcW - 1);
                    double tx = fx - x0;
                    int p00 = src[y0 * srcW + x0], p01 = src[y0 * srcW + x1], p10 = src[y1 * srcW + x0], p11 = src[y1 * srcW + x1];
                    int v = 0;
                    // Shifts 0, 8, 16 and 24 take blue, green, red and alpha, and each byte is
                    // interpolated on its own.
                    for (int s = 0; s < 32; s += 8)
                    {
                        double top = ((p00 >> s) & 255) * (1 - tx) + ((p01 >> s) & 255) * tx;
                        double bottom = ((p10 >> s) & 255) * (1 - tx) + ((p11 >> s) & 255) * tx;
                        // Adding 0.5 rounds to nearest. Each result stays within 0..255, so an
                        // alpha of 255 shifted into bit 24 gives a negative int, just as packed
                        // input pixels can be.
                        v |= (int)(top * (1 - ty) + bottom * ty + 0.5) << s;
                    }
                    dst[y * dstW + x] = v;
                }
            }
            return true;
        }
    }
}
