using System;

namespace Pritavo_Phone_Core
{
    public static partial class CDSP
    {
        /// <summary>亮度: value -100..100 is added to every colour level (mode is the caller's brightness mode, 3); 0 leaves the picture.</summary>
        public static void Light(int[] px, int w, int h, int value, int mode)
        {
            ApplyCurve(px, w * h, c => c + value);
        }

        /// <summary>对比度: value -100..100 scales each level's distance from mid-grey 128 by 3^(value/100); 0 leaves the picture.</summary>
        public static void Contrast(int[] px, int w, int h, int value)
        {
            double f = Math.Pow(3, value / 100.0);
            ApplyCurve(px, w * h, c => 128 + (c - 128) * f);
        }

        /// <summary>智能补光: value 0..100, neutral 15. An exposure curve (1-e^(-kx))/(1-e^(-k)), k = (value-15)/15, on x = level/255:
        /// above 15 the dark levels are lifted most, below 15 they are lowered; black and white stay.</summary>
        public static void ExposureFilter(int[] px, int w, int h, int value)
        {
            double k = (value - 15) / 15.0;
            if (k == 0) return;
            ApplyCurve(px, w * h, c => 255 * (1 - Math.Exp(-k * c / 255)) / (1 - Math.Exp(-k)));
        }

        /// <summary>Maps R, G and B of the first n premultiplied ARGB pixels through curve (on straight levels 0..255, clamped); alpha is kept.</summary>
        internal static void ApplyCurve(int[] px, int n, Func<int, double> curve)
        {
            var lut = new int[256];
            for (int i = 0; i < 256; i++) lut[i] = Math.Clamp((int)Math.Round(curve(i)), 0, 255);
            for (int p = 0; p < n; p++)
            {
                int a = (px[p] >> 24) & 0xff, v = a << 24;
                if (a == 0) continue;
                for (int s = 0; s <= 16; s += 8)
                {
                    int c = (px[p] >> s) & 0xff;
                    v |= (a == 255 ? lut[c] : lut[Math.Min(255, c * 255 / a)] * a / 255) << s;
                }
                px[p] = v;
            }
        }
    }
}
