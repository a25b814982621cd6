// The camera effects of Wp8CameraFilterCore.
// Each works in place on packed ARGB pixels (row-major, alpha kept). Textures, as Effect.cs passes them:
//  - layers: pictures scaled to the photo (CDSPUtils.Resize), blended pixel for pixel, a layer
//    pixel's alpha being its strength;
//  - blend tables: 256×256 pictures, row = the layer's value, column = the photo's value, each
//    colour channel its own table (MTScreen, MTOverlay*, overlayMap hold the mode they are named after);
//  - curves: pictures 256 wide, pixel v of the first row = the output for input v, per channel;
//  - vignetteMap: 256×256, row = distance from the centre (0 centre .. 255 corner), column = value.
// A table or curve smaller than that leaves the values as they are.
// The colour helpers are internal: Pritavo.Phone.WpDsp's Effect filters use them too.
using System;
using System.ComponentModel;

namespace Wp8CameraFilterCore
{
    public static class CameraEffect
    {
        enum Mode
        {
            Screen,
            Multiply
        }

        /// <summary>Changes the channels of pixel i (column x, row y).</summary>
        internal delegate void PixelOp(int i, int x, int y, ref int r, ref int g, ref int b);

        delegate void IndexedPixelOp(int i, ref int r, ref int g, ref int b);

        #region colour helpers
        internal static int Clamp(double value)
        {
            return value <= 0 ? 0 : value >= 255 ? 255 : (int)(value + 0.5);
        }

        internal static int Channel(int pixel, int shift)
        {
            return (pixel >> shift) & 255;
        }

        internal static int Luma(int r, int g, int b)
        {
            return (r * 299 + g * 587 + b * 114) / 1000;
        }

        internal static int Luma(int pixel)
        {
            return Luma(Channel(pixel, 16), Channel(pixel, 8), Channel(pixel, 0));
        }

        internal static int Mix(int from, int to, double amount)
        {
            return Clamp(from + (to - from) * amount);
        }

        internal static int Screen(int value, int blend)
        {
            return 255 - (255 - value) * (255 - blend) / 255;
        }

        internal static int Contrast(int value, double factor)
        {
            return Clamp(128 + (value - 128) * factor);
        }

        internal static void Contrast(ref int r, ref int g, ref int b, double factor)
        {
            r = Contrast(r, factor);
            g = Contrast(g, factor);
            b = Contrast(b, factor);
        }

        internal static int Gamma(int value, double gamma)
        {
            return Clamp(255 * Math.Pow(value / 255.0, gamma));
        }

        internal static void Saturate(ref int r, ref int g, ref int b, double factor)
        {
            int luma = Luma(r, g, b);
            r = Clamp(luma + (r - luma) * factor);
            g = Clamp(luma + (g - luma) * factor);
            b = Clamp(luma + (b - luma) * factor);
        }

        /// <summary>Distance of (x, y) from the centre of a width×height photo: 0 at the centre, 1 at the corners.</summary>
        internal static double Distance(int x, int y, int width, int height)
        {
            double dx = (x - (width - 1) / 2.0) / Math.Max(1, (width - 1) / 2.0);
            double dy = (y - (height - 1) / 2.0) / Math.Max(1, (height - 1) / 2.0);
            return Math.Sqrt((dx * dx + dy * dy) / 2);
        }

        /// <summary>Distance of pixel i from the centre of a width×height photo: 0 at the centre, 255 at the corners.</summary>
        static int Distance(int i, int width, int height)
        {
            if (width <= 0 || height <= 0)
                return 0;
            return Math.Min(255, (int)(Distance(i % width, i / width, width, height) * 255));
        }

        /// <summary>Whether pixels hold a width×height photo.</summary>
        internal static bool IsImage(int[] pixels, int width, int height)
        {
            return pixels != null && width > 0 && height > 0 && pixels.Length >= width * height;
        }

        /// <summary>Runs op on each pixel row by row, alpha kept and each channel clamped to at most alpha;
        /// worker, if it reports progress, hears of every 64th row.</summary>
        internal static bool Each(int[] pixels, int width, int height, BackgroundWorker worker, PixelOp op)
        {
            if (!IsImage(pixels, width, height))
                return false;
            int i = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int alpha = Channel(pixels[i], 24);
                    int r = Channel(pixels[i], 16);
                    int g = Channel(pixels[i], 8);
                    int b = Channel(pixels[i], 0);
                    op(i, x, y, ref r, ref g, ref b);
                    pixels[i] = (alpha << 24) | (Math.Min(Clamp(r), alpha) << 16) | (Math.Min(Clamp(g), alpha) << 8) | Math.Min(Clamp(b), alpha);
                    i++;
                }
                if (worker != null && worker.WorkerReportsProgress && y % 64 == 0)
                    worker.ReportProgress(y * 100 / height);
            }
            return true;
        }
        #endregion

        static bool Each(int[] pixels, IndexedPixelOp op)
        {
            return Each(pixels, pixels == null ? 0 : pixels.Length, 1, null, (int i, int x, int y, ref int r, ref int g, ref int b) => op(i, ref r, ref g, ref b));
        }

        static int Layer(int value, int[] texture, int i, int shift, Mode mode)
        {
            if (texture == null || i >= texture.Length)
                return value;
            int alpha = Channel(texture[i], 24);
            if (alpha == 0)
                return value;
            int layerValue = Math.Min(255, Channel(texture[i], shift) * 255 / alpha);
            int result = mode == Mode.Screen ? Screen(value, layerValue) : value * layerValue / 255;
            return alpha == 255 ? result : Mix(value, result, alpha / 255.0);
        }

        static void Layer(ref int r, ref int g, ref int b, int[] texture, int i, Mode mode)
        {
            r = Layer(r, texture, i, 16, mode);
            g = Layer(g, texture, i, 8, mode);
            b = Layer(b, texture, i, 0, mode);
        }

        static int Table(int value, int[] table, int row, int shift)
        {
            return table != null && table.Length >= 65536 ? Channel(table[row * 256 + value], shift) : value;
        }

        static int LayerTable(int value, int[] texture, int i, int[] table, int shift)
        {
            if (texture == null || i >= texture.Length)
                return value;
            int alpha = Channel(texture[i], 24);
            if (alpha == 0)
                return value;
            int result = Table(value, table, Math.Min(255, Channel(texture[i], shift) * 255 / alpha), shift);
            return alpha == 255 ? result : Mix(value, result, alpha / 255.0);
        }

        /// <summary>Blends layer pixel i onto the photo's through a blend table.</summary>
        static void LayerTable(ref int r, ref int g, ref int b, int[] texture, int i, int[] table)
        {
            r = LayerTable(r, texture, i, table, 16);
            g = LayerTable(g, texture, i, table, 8);
            b = LayerTable(b, texture, i, table, 0);
        }

        static int Map(int value, int[] curve, int shift)
        {
            return curve != null && curve.Length >= 256 ? Channel(curve[value], shift) : value;
        }

        static void Map(ref int r, ref int g, ref int b, int[] curve)
        {
            r = Map(r, curve, 16);
            g = Map(g, curve, 8);
            b = Map(b, curve, 0);
        }

        static void Vignette(ref int r, ref int g, ref int b, int[] map, int distance)
        {
            r = Table(r, map, distance, 16);
            g = Table(g, map, distance, 8);
            b = Table(b, map, distance, 0);
        }

        // ---- colour only ----

        /// <summary>复古: warm faded retro curve (lifted blacks, softened whites, less saturation). Needs no asset from path.</summary>
        public static bool Effect_Wp8_Retro(int[] pixels, int nWidth, int nHeight, string path)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.7);
                r = Clamp(30 + r * 0.86);
                g = Clamp(22 + g * 0.82);
                b = Clamp(14 + b * 0.72);
            });
        }

        /// <summary>日系: Japanese light airy look: brighter mid-tones, lifted shadows, low contrast, a little cool and pale.</summary>
        public static bool Effect_Wp8_RiXi(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.8);
                r = Clamp(24 + 0.9 * Gamma(r, 0.8));
                g = Clamp(26 + 0.9 * Gamma(g, 0.8));
                b = Clamp(34 + 0.88 * Gamma(b, 0.8));
            });
        }

        /// <summary>胶片: cross-processed film: contrasty red and green, blue shadows lifted and highlights
        /// held back (blue shadows, yellow-green highlights). Needs no asset from path.</summary>
        public static bool Effect_Wp8_Film(int[] pixels, int nWidth, int nHeight, string path)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                r = Contrast(r, 1.25);
                g = Clamp(Contrast(g, 1.15) + 6);
                b = Clamp(40 + b * 0.7);
            });
        }

        /// <summary>粉红佳人: soft pink tone.</summary>
        public static bool Effect_Wp8_FenHongJiaRen(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.9);
                r = Clamp(40 + r * 0.9);
                g = Clamp(8 + g * 0.92);
                b = Clamp(30 + b * 0.9);
            });
        }

        /// <summary>苦艾: cool blue tone, a little more contrast, edges slightly darkened.</summary>
        public static bool Effect_Wp8_KuAi(int[] pixels, int nWidth, int nHeight)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Contrast(ref r, ref g, ref b, 1.1);
                double shade = 1 - 0.25 * Math.Pow(Distance(i, nWidth, nHeight) / 255.0, 2);
                r = Clamp(r * 0.88 * shade);
                g = Clamp((g * 0.98 + 4) * shade);
                b = Clamp((b * 0.9 + 36) * shade);
            });
        }

        /// <summary>80's: faded eighties print: less saturation, purple lifted blacks, magenta-warm cast.</summary>
        public static bool Effect_Wp8_80S(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.7);
                r = Clamp(36 + r * 0.82);
                g = Clamp(20 + g * 0.78);
                b = Clamp(40 + b * 0.74);
            });
        }

        /// <summary>阿宝色: strongly saturated colours with a touch more contrast.</summary>
        public static bool Effect_Wp8_ABaoSe(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 1.5);
                Contrast(ref r, ref g, ref b, 1.08);
            });
        }

        /// <summary>墨染: ink wash: contrasty black and white.</summary>
        public static bool Effect_Wp8_MoRan(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                r = g = b = Contrast(Luma(r, g, b), 1.35);
            });
        }

        /// <summary>反转色: reversal (slide) film: contrast, saturation, cool shadows and warm highlights,
        /// applied as strongly as the mask (scaled to the photo) is bright.</summary>
        public static bool Effect_Wp8_FanZhuanSe(int[] pixels, int[] mask)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                int r0 = r;
                int g0 = g;
                int b0 = b;
                Contrast(ref r, ref g, ref b, 1.3);
                Saturate(ref r, ref g, ref b, 1.35);
                double brightness = Luma(r, g, b) / 255.0;
                r = Clamp(r + 12 * (brightness - 0.5));
                b = Clamp(b - 16 * (brightness - 0.5));
                double strength = 1;
                if (mask != null && i < mask.Length)
                    strength = Luma(mask[i]) / 255.0;
                r = Mix(r0, r, strength);
                g = Mix(g0, g, strength);
                b = Mix(b0, b, strength);
            });
        }

        // ---- blends with textures ----

        /// <summary>平安夜: the festive texture (scaled) screened on through the screen table.</summary>
        public static bool Effect_Wp8_PingAnYe(int[] pixels, int[] texture, int[] screenTable)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) => LayerTable(ref r, ref g, ref b, texture, i, screenTable));
        }

        /// <summary>亮红: the texture (scaled) screened on, then vivid reds.</summary>
        public static bool Effect_Wp8_LiangHong(int[] pixels, int[] texture, int[] screenTable)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, texture, i, screenTable);
                Saturate(ref r, ref g, ref b, 1.15);
                r = Clamp(r * 1.08 + 4);
                g = Clamp(g * 0.97);
                b = Clamp(b * 0.97);
            });
        }

        /// <summary>暖洋洋: warm tone, then the vignette texture (scaled) overlaid at 25% through its table.</summary>
        public static bool Effect_Wp8_NuanYangYang(int[] pixels, int nWidth, int nHeight, int[] vignette, int[] overlay25Table)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                r = Clamp(r * 1.05 + 10);
                g = Clamp(g + 4);
                b = Clamp(b * 0.88);
                LayerTable(ref r, ref g, ref b, vignette, i, overlay25Table);
            });
        }

        /// <summary>云端: the board texture (scaled) overlaid, the orange-light curve, a soft brightening.</summary>
        public static bool Effect_Wp8_YunDuan(int[] pixels, int[] board, int[] overlayTable, int[] curve)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, board, i, overlayTable);
                Map(ref r, ref g, ref b, curve);
                r = Clamp(r + (255 - r) * 0.1);
                g = Clamp(g + (255 - g) * 0.1);
                b = Clamp(b + (255 - b) * 0.1);
            });
        }

        /// <summary>流年: the board texture (scaled) overlaid, the cyan curve, faded and less saturated.</summary>
        public static bool Effect_Wp8_LiuNian(int[] pixels, int[] board, int[] overlayTable, int[] curve)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, board, i, overlayTable);
                Map(ref r, ref g, ref b, curve);
                Saturate(ref r, ref g, ref b, 0.8);
                r = Clamp(16 + r * 0.9);
                g = Clamp(16 + g * 0.9);
                b = Clamp(16 + b * 0.9);
            });
        }

        /// <summary>宁夏: the summer curve, warmer and more saturated, then the vignette map by distance.</summary>
        public static bool Effect_Wp8_NingXia(int[] pixels, int nWidth, int nHeight, int[] curve, int[] vignetteMap)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Map(ref r, ref g, ref b, curve);
                Saturate(ref r, ref g, ref b, 1.1);
                r = Clamp(r * 1.04 + 4);
                b = Clamp(b * 0.95);
                Vignette(ref r, ref g, ref b, vignetteMap, Distance(i, nWidth, nHeight));
            });
        }

        /// <summary>回忆: curve, the texture (scaled) through its blend table, a faded sepia-ish tone,
        /// the vignette map, a last curve.</summary>
        public static bool Effect_Wp8_HuiYi(int[] pixels, int nWidth, int nHeight, int[] texture, int[] curve, int[] blendTable, int[] vignetteMap, int[] lastCurve)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Map(ref r, ref g, ref b, curve);
                LayerTable(ref r, ref g, ref b, texture, i, blendTable);
                Saturate(ref r, ref g, ref b, 0.6);
                r = Clamp(24 + r * 0.92);
                g = Clamp(16 + g * 0.9);
                b = Clamp(10 + b * 0.8);
                Vignette(ref r, ref g, ref b, vignetteMap, Distance(i, nWidth, nHeight));
                Map(ref r, ref g, ref b, lastCurve);
            });
        }

        /// <summary>优格: curve, more contrast and colour, the edge-burn texture (scaled) multiplied, the
        /// last texture (scaled) through the blend table, a last curve.</summary>
        public static bool Effect_Wp8_YouGe(int[] pixels, int[] curve, int[] blendTable, int[] edgeBurn, int[] lastCurve, int[] texture)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Map(ref r, ref g, ref b, curve);
                Contrast(ref r, ref g, ref b, 1.1);
                Saturate(ref r, ref g, ref b, 1.1);
                Layer(ref r, ref g, ref b, edgeBurn, i, Mode.Multiply);
                LayerTable(ref r, ref g, ref b, texture, i, blendTable);
                Map(ref r, ref g, ref b, lastCurve);
            });
        }

        /// <summary>漏光: three light-leak textures (scaled): the first screened on, the second overlaid,
        /// the third overlaid at 60%, each through its table.</summary>
        public static bool Effect_Wp8_LouGuang(int[] pixels, int[] leak1, int[] leak2, int[] leak3, int[] overlayTable, int[] overlay60Table, int[] screenTable)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, leak1, i, screenTable);
                LayerTable(ref r, ref g, ref b, leak2, i, overlayTable);
                LayerTable(ref r, ref g, ref b, leak3, i, overlay60Table);
            });
        }

        /// <summary>摇滚: hard contrast, muted colour, the vignette map by distance.</summary>
        public static bool Effect_Wp8_YaoGun(int[] pixels, int nWidth, int nHeight, int[] vignetteMap)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Contrast(ref r, ref g, ref b, 1.3);
                Saturate(ref r, ref g, ref b, 0.8);
                Vignette(ref r, ref g, ref b, vignetteMap, Distance(i, nWidth, nHeight));
            });
        }

        /// <summary>经典LOMO: per channel through the colour table (row = texture one's value), then the
        /// luminance table (row = the pixel's luminance), then the mask table (row = texture two's
        /// luminance: the dark-cornered lomo mask). Tables of 65536 bytes, column = the pixel's value.</summary>
        public static bool Deal_Effect_Lomo(int[] pixels, int[] pOneData, int[] pTwoData, byte[] pRGBData, byte[] pLumData, byte[] pMaskData)
        {
            if (pixels == null || pOneData == null || pTwoData == null || pOneData.Length < pixels.Length || pTwoData.Length < pixels.Length
                || pRGBData == null || pLumData == null || pMaskData == null || pRGBData.Length < 65536 || pLumData.Length < 65536 || pMaskData.Length < 65536)
                return false;
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                int colourRow = pOneData[i];
                r = pRGBData[Channel(colourRow, 16) * 256 + r];
                g = pRGBData[Channel(colourRow, 8) * 256 + g];
                b = pRGBData[Channel(colourRow, 0) * 256 + b];
                int lumaRow = Luma(r, g, b) * 256;
                r = pLumData[lumaRow + r];
                g = pLumData[lumaRow + g];
                b = pLumData[lumaRow + b];
                int maskRow = Luma(pTwoData[i]) * 256;
                r = pMaskData[maskRow + r];
                g = pMaskData[maskRow + g];
                b = pMaskData[maskRow + b];
            });
        }
    }
}
