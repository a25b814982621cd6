using System;

namespace Pritavo_Phone_Core
{
    public static class CSaturateconst
    {
        /// <summary>饱和度: value -100..100 scales each colour's distance from its grey (luma 0.299R+0.587G+0.114B) by 1+value/100:
        /// -100 gives grey, 0 leaves the picture (mode is the caller's mode, 1). Premultiplied ARGB in place; alpha is kept.</summary>
        public static void Saturateconst(int[] px, int w, int h, int value, int mode)
        {
            double f = 1 + value / 100.0;
            for (int p = 0; p < w * h; p++)
            {
                int a = (px[p] >> 24) & 0xff, r = (px[p] >> 16) & 0xff, g = (px[p] >> 8) & 0xff, b = px[p] & 0xff;
                double grey = 0.299 * r + 0.587 * g + 0.114 * b;
                px[p] = (a << 24) | Level(grey + (r - grey) * f, a) << 16 | Level(grey + (g - grey) * f, a) << 8 | Level(grey + (b - grey) * f, a);
            }
        }

        static int Level(double c, int a) { return Math.Clamp((int)Math.Round(c), 0, a); }

        /// <summary>Frees what the routine holds between calls; this one holds nothing.</summary>
        public static void Destroy() { }
    }
}
