/*
 * Sharpens premultiplied ARGB pixels in place with an unsharp mask. It builds a normalised
 * Gaussian kernel, blurs the three colour channels along rows into one buffer and then along
 * columns into a second, and finally pushes each original colour away from its blurred value by
 * amount times the difference.
 */
using System;

namespace Pritavo_Phone_Core
{
    public static partial class CDSP
    {
        /// <summary>Unsharp mask in place on premultiplied ARGB pixels: each colour moves away from its Gaussian blur
        /// (sigma = radius) by amount times the difference, so flat areas stay and edges steepen; alpha is kept.</summary>
        public static void UsmSharp(int[] px, int w, int h, float radius, float amount)
        {
            if (px == null || w <= 0 || h <= 0 || amount == 0 || radius <= 0) return;
            // The kernel reaches three sigmas on each side, so radius 1 gives r = 3 and seven
            // taps.
            int r = (int)Math.Ceiling(radius * 3);
            var k = new float[2 * r + 1];
            float sum = 0;
            for (int i = -r; i <= r; i++) sum += k[i + r] = (float)Math.Exp(-i * i / (2.0 * radius * radius));
            // Dividing by the sum makes the taps add up to 1, so a flat area blurs to itself and
            // the sharpening step leaves it unchanged.
            for (int i = 0; i < k.Length; i++) k[i] /= sum;
            var tmp = new float[w * h * 3];
            var blur = new float[w * h * 3];
            // 先横向后纵向模糊，边缘外取最近像素
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        float s = 0;
                        for (int i = -r; i <= r; i++)
                            s += k[i + r] * ((px[y * w + Math.Clamp(x + i, 0, w - 1)] >> (16 - 8 * c)) & 0xff);
                        tmp[(y * w + x) * 3 + c] = s;
                    }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        float s = 0;
                        for (int i = -r; i <= r; i++)
                            s += k[i + r] * tmp[(Math.Clamp(y + i, 0, h - 1) * w + x) * 3 + c];
                        blur[(y * w + x) * 3 + c] = s;
                    }
            for (int p = 0; p < w * h; p++)
            {
                int a = (px[p] >> 24) & 0xff, v = a << 24;
                for (int c = 0; c < 3; c++)
                {
                    int o = (px[p] >> (16 - 8 * c)) & 0xff;
                    // Clamping to 0..a keeps each colour no larger than alpha, as premultiplied
                    // data needs; with o = 100, blur 80 and amount 0.5 the result is 110, then
                    // capped at a.
                    v |= Math.Clamp((int)Math.Round(o + amount * (o - blur[p * 3 + c])), 0, a) << (16 - 8 * c);
                }
                px[p] = v;
            }
        }
    }
}
