/*
 * Brightens the part of a picture that a mask marks. A gamma-0.7 lookup table is built once per
 * instance, and the mask's low byte becomes a 0..1 weight that a two-pass box blur softens at the
 * edges. Each weighted pixel is lifted from the original toward the curve and merged with the
 * current result.
 */
using System;

namespace Pritavo_Phone_Core
{
    /// <summary>亮眼：在涂抹的区域内提亮原图（伽马 0.7），边缘羽化</summary>
    public sealed class CEyeLighten
    {
        readonly byte[] _curve = new byte[256];

        public CEyeLighten()
        {
            // With exponent 0.7 the dark levels gain the most while 0 and 255 map to themselves;
            // for example, 64 becomes 97.
            for (int v = 0; v < 256; v++)
                _curve[v] = (byte)Math.Round(255 * Math.Pow(v / 255.0, 0.7));
        }

        /// <summary>mask 白色为涂抹区域（与图像同大小）。涂抹处的结果由原图 original 计算，与 pixels 中已有的结果取较亮者，
        /// 所以重复涂抹不会叠加变亮；未涂抹处的 pixels 不变。预乘 ARGB，alpha 保留。</summary>
        public void EyeLightenProcess(int[] pixels, int[] original, int[] mask, int width, int height)
        {
            float[] weight = new float[width * height];
            for (int i = 0; i < weight.Length; i++)
                weight[i] = (mask[i] & 0xFF) / 255f;
            // The box radius follows the image size: 800×600 gives (800+600)/400 = 3, a
            // seven-pixel window, and small images still get radius 1.
            weight = Feather(weight, width, height, Math.Max(1, (width + height) / 400));
            for (int i = 0; i < weight.Length; i++)
            {
                float m = weight[i];
                if (m <= 0)
                    continue;
                int o = original[i], p = pixels[i], a = (p >> 24) & 0xFF;
                int result = p & unchecked((int)0xFF000000);
                for (int shift = 0; shift <= 16; shift += 8)
                {
                    int c = (o >> shift) & 0xFF;
                    // Moves the original level part of the way toward the curve by the weight,
                    // then caps it at the current alpha so the premultiplied colour cannot exceed
                    // alpha.
                    int target = Math.Min(a, (int)(c + (_curve[c] - c) * m + 0.5f));
                    result |= Math.Max((p >> shift) & 0xFF, target) << shift;
                }
                pixels[i] = result;
            }
        }

        /// <summary>均值模糊羽化（先横后竖）</summary>
        static float[] Feather(float[] src, int width, int height, int radius)
        {
            float[] tmp = new float[src.Length], dst = new float[src.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    tmp[y * width + x] = Mean(src, y * width, 1, width, x, radius);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    dst[y * width + x] = Mean(tmp, x, width, height, y, radius);
            return dst;
        }

        static float Mean(float[] line, int start, int step, int length, int at, int radius)
        {
            float sum = 0;
            // Near the ends the window is cut short and the sum is divided only by the samples
            // inside it, so edges are not darkened by pixels that are not there.
            int from = Math.Max(0, at - radius), to = Math.Min(length - 1, at + radius);
            for (int i = from; i <= to; i++)
                sum += line[start + i * step];
            return sum / (to - from + 1);
        }
    }
}
