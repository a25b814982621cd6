// The camera effects of Wp8CameraFilterCore (a native component in the original), written in C#.
// Each works in place on packed ARGB pixels (row-major, alpha kept). Textures, as Effect.cs passes them:
//  - layers: pictures scaled to the photo (CDSPUtils.Resize), blended pixel for pixel, a layer
//    pixel's alpha being its strength;
//  - blend tables: 256×256 pictures, row = the layer's value, column = the photo's value, each
//    colour channel its own table (MTScreen, MTOverlay*, overlayMap hold the mode they are named after);
//  - curves: pictures 256 wide, pixel v of the first row = the output for input v, per channel;
//  - vignetteMap: 256×256, row = distance from the centre (0 centre .. 255 corner), column = value.
// A table or curve smaller than that leaves the values as they are.
using System;

namespace Wp8CameraFilterCore
{
    public static class CameraEffect
    {
        enum Mode { Screen, Multiply }
        delegate void PixelOp(int i, ref int r, ref int g, ref int b);

        static bool Each(int[] px, PixelOp op)
        {
            if (px == null || px.Length == 0) return false;
            for (int i = 0; i < px.Length; i++)
            {
                int p = px[i], a = (p >> 24) & 255, r = (p >> 16) & 255, g = (p >> 8) & 255, b = p & 255;
                op(i, ref r, ref g, ref b);
                px[i] = (a << 24) | (Math.Min(C(r), a) << 16) | (Math.Min(C(g), a) << 8) | Math.Min(C(b), a);
            }
            return true;
        }

        static int C(double v) { return v <= 0 ? 0 : v >= 255 ? 255 : (int)(v + 0.5); }
        static int Luma(int r, int g, int b) { return (r * 299 + g * 587 + b * 114) / 1000; }
        static int Mix(int a, int b, double t) { return C(a + (b - a) * t); }
        static int Contrast(int v, double k) { return C(128 + (v - 128) * k); }
        static int Gamma(int v, double g) { return C(255 * Math.Pow(v / 255.0, g)); }

        static void Saturate(ref int r, ref int g, ref int b, double k)
        {
            int l = Luma(r, g, b);
            r = C(l + (r - l) * k); g = C(l + (g - l) * k); b = C(l + (b - l) * k);
        }

        static void Contrast(ref int r, ref int g, ref int b, double k) { r = Contrast(r, k); g = Contrast(g, k); b = Contrast(b, k); }

        /// <summary>Distance of pixel i from the centre of a w×h photo: 0 at the centre, 255 at the corners.</summary>
        static int Dist(int i, int w, int h)
        {
            if (w <= 0 || h <= 0) return 0;
            double dx = (i % w - (w - 1) / 2.0) / Math.Max(1, (w - 1) / 2.0), dy = (i / w - (h - 1) / 2.0) / Math.Max(1, (h - 1) / 2.0);
            return Math.Min(255, (int)(Math.Sqrt((dx * dx + dy * dy) / 2) * 255));
        }

        static int Layer(int v, int[] tex, int i, int s, Mode m)
        {
            if (tex == null || i >= tex.Length) return v;
            int p = tex[i], a = (p >> 24) & 255;
            if (a == 0) return v;
            int l = Math.Min(255, ((p >> s) & 255) * 255 / a);
            int res = m == Mode.Screen ? 255 - (255 - v) * (255 - l) / 255 : v * l / 255;
            return a == 255 ? res : Mix(v, res, a / 255.0);
        }

        static void Layer(ref int r, ref int g, ref int b, int[] tex, int i, Mode m)
        {
            r = Layer(r, tex, i, 16, m); g = Layer(g, tex, i, 8, m); b = Layer(b, tex, i, 0, m);
        }

        static int Table(int v, int[] table, int row, int s) { return table != null && table.Length >= 65536 ? (table[row * 256 + v] >> s) & 255 : v; }

        static int LayerTable(int v, int[] tex, int i, int[] table, int s)
        {
            if (tex == null || i >= tex.Length) return v;
            int p = tex[i], a = (p >> 24) & 255;
            if (a == 0) return v;
            int res = Table(v, table, Math.Min(255, ((p >> s) & 255) * 255 / a), s);
            return a == 255 ? res : Mix(v, res, a / 255.0);
        }

        /// <summary>Blends layer pixel i onto the photo's through a blend table.</summary>
        static void LayerTable(ref int r, ref int g, ref int b, int[] tex, int i, int[] table)
        {
            r = LayerTable(r, tex, i, table, 16); g = LayerTable(g, tex, i, table, 8); b = LayerTable(b, tex, i, table, 0);
        }

        static int Map(int v, int[] curve, int s) { return curve != null && curve.Length >= 256 ? (curve[v] >> s) & 255 : v; }

        static void Map(ref int r, ref int g, ref int b, int[] curve) { r = Map(r, curve, 16); g = Map(g, curve, 8); b = Map(b, curve, 0); }

        static void Vignette(ref int r, ref int g, ref int b, int[] map, int d) { r = Table(r, map, d, 16); g = Table(g, map, d, 8); b = Table(b, map, d, 0); }

        // ---- colour only ----

        /// <summary>复古: warm faded retro curve (lifted blacks, softened whites, less saturation). Needs no asset from path.</summary>
        public static bool Effect_Wp8_Retro(int[] pixels, int nWidth, int nHeight, string path)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.7);
                r = C(30 + r * 0.86); g = C(22 + g * 0.82); b = C(14 + b * 0.72);
            });
        }

        /// <summary>日系: Japanese light airy look: brighter mid-tones, lifted shadows, low contrast, a little cool and pale.</summary>
        public static bool Effect_Wp8_RiXi(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.8);
                r = C(24 + 0.9 * Gamma(r, 0.8)); g = C(26 + 0.9 * Gamma(g, 0.8)); b = C(34 + 0.88 * Gamma(b, 0.8));
            });
        }

        /// <summary>胶片: cross-processed film: contrasty red and green, blue shadows lifted and highlights
        /// held back (blue shadows, yellow-green highlights). Needs no asset from path.</summary>
        public static bool Effect_Wp8_Film(int[] pixels, int nWidth, int nHeight, string path)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                r = Contrast(r, 1.25); g = C(Contrast(g, 1.15) + 6); b = C(40 + b * 0.7);
            });
        }

        /// <summary>粉红佳人: soft pink tone.</summary>
        public static bool Effect_Wp8_FenHongJiaRen(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.9);
                r = C(40 + r * 0.9); g = C(8 + g * 0.92); b = C(30 + b * 0.9);
            });
        }

        /// <summary>酷爱: cool blue tone, a little more contrast, edges slightly darkened.</summary>
        public static bool Effect_Wp8_KuAi(int[] pixels, int nWidth, int nHeight)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Contrast(ref r, ref g, ref b, 1.1);
                double k = 1 - 0.25 * Math.Pow(Dist(i, nWidth, nHeight) / 255.0, 2);
                r = C(r * 0.88 * k); g = C((g * 0.98 + 4) * k); b = C((b * 0.9 + 36) * k);
            });
        }

        /// <summary>80S: faded eighties print: less saturation, purple lifted blacks, magenta-warm cast.</summary>
        public static bool Effect_Wp8_80S(int[] pixels)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.7);
                r = C(36 + r * 0.82); g = C(20 + g * 0.78); b = C(40 + b * 0.74);
            });
        }

        /// <summary>A饱色: strongly saturated colours with a touch more contrast.</summary>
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
            return Each(pixels, (int i, ref int r, ref int g, ref int b) => { r = g = b = Contrast(Luma(r, g, b), 1.35); });
        }

        /// <summary>反转色: reversal (slide) film: contrast, saturation, cool shadows and warm highlights,
        /// applied as strongly as the mask (scaled to the photo) is bright.</summary>
        public static bool Effect_Wp8_FanZhuanSe(int[] pixels, int[] mask)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                int r0 = r, g0 = g, b0 = b;
                Contrast(ref r, ref g, ref b, 1.3);
                Saturate(ref r, ref g, ref b, 1.35);
                double l = Luma(r, g, b) / 255.0;
                r = C(r + 12 * (l - 0.5)); b = C(b - 16 * (l - 0.5));
                double k = 1;
                if (mask != null && i < mask.Length) { int m = mask[i]; k = Luma((m >> 16) & 255, (m >> 8) & 255, m & 255) / 255.0; }
                r = Mix(r0, r, k); g = Mix(g0, g, k); b = Mix(b0, b, k);
            });
        }

        // ---- blends with textures ----

        /// <summary>平安夜: the festive texture (scaled) screened on through the screen table.</summary>
        public static bool Effect_Wp8_PingAnYe(int[] pixels, int[] texture, int[] screenTable)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) => LayerTable(ref r, ref g, ref b, texture, i, screenTable));
        }

        /// <summary>靓红: the texture (scaled) screened on, then vivid reds.</summary>
        public static bool Effect_Wp8_LiangHong(int[] pixels, int[] texture, int[] screenTable)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, texture, i, screenTable);
                Saturate(ref r, ref g, ref b, 1.15);
                r = C(r * 1.08 + 4); g = C(g * 0.97); b = C(b * 0.97);
            });
        }

        /// <summary>暖洋洋: warm tone, then the vignette texture (scaled) overlaid at 25% through its table.</summary>
        public static bool Effect_Wp8_NuanYangYang(int[] pixels, int nWidth, int nHeight, int[] vignette, int[] overlay25Table)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                r = C(r * 1.05 + 10); g = C(g + 4); b = C(b * 0.88);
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
                r = C(r + (255 - r) * 0.1); g = C(g + (255 - g) * 0.1); b = C(b + (255 - b) * 0.1);
            });
        }

        /// <summary>留念: the board texture (scaled) overlaid, the cyan curve, faded and less saturated.</summary>
        public static bool Effect_Wp8_LiuNian(int[] pixels, int[] board, int[] overlayTable, int[] curve)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                LayerTable(ref r, ref g, ref b, board, i, overlayTable);
                Map(ref r, ref g, ref b, curve);
                Saturate(ref r, ref g, ref b, 0.8);
                r = C(16 + r * 0.9); g = C(16 + g * 0.9); b = C(16 + b * 0.9);
            });
        }

        /// <summary>凝夏: the summer curve, warmer and more saturated, then the vignette map by distance.</summary>
        public static bool Effect_Wp8_NingXia(int[] pixels, int nWidth, int nHeight, int[] curve, int[] vignetteMap)
        {
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                Map(ref r, ref g, ref b, curve);
                Saturate(ref r, ref g, ref b, 1.1);
                r = C(r * 1.04 + 4); b = C(b * 0.95);
                Vignette(ref r, ref g, ref b, vignetteMap, Dist(i, nWidth, nHeight));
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
                r = C(24 + r * 0.92); g = C(16 + g * 0.9); b = C(10 + b * 0.8);
                Vignette(ref r, ref g, ref b, vignetteMap, Dist(i, nWidth, nHeight));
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
                Vignette(ref r, ref g, ref b, vignetteMap, Dist(i, nWidth, nHeight));
            });
        }

        /// <summary>经典lomo: per channel through the colour table (row = texture one's value), then the
        /// luminance table (row = the pixel's luminance), then the mask table (row = texture two's
        /// luminance: the dark-cornered lomo mask). Tables of 65536 bytes, column = the pixel's value.</summary>
        public static bool Deal_Effect_Lomo(int[] pixels, int[] pOneData, int[] pTwoData, byte[] pRGBData, byte[] pLumData, byte[] pMaskData)
        {
            if (pixels == null || pOneData == null || pTwoData == null || pOneData.Length < pixels.Length || pTwoData.Length < pixels.Length
                || pRGBData == null || pLumData == null || pMaskData == null || pRGBData.Length < 65536 || pLumData.Length < 65536 || pMaskData.Length < 65536)
                return false;
            return Each(pixels, (int i, ref int r, ref int g, ref int b) =>
            {
                int t = pOneData[i];
                r = pRGBData[((t >> 16) & 255) * 256 + r]; g = pRGBData[((t >> 8) & 255) * 256 + g]; b = pRGBData[(t & 255) * 256 + b];
                int l = Luma(r, g, b) * 256;
                r = pLumData[l + r]; g = pLumData[l + g]; b = pLumData[l + b];
                int m = pTwoData[i], row = Luma((m >> 16) & 255, (m >> 8) & 255, m & 255) * 256;
                r = pMaskData[row + r]; g = pMaskData[row + g]; b = pMaskData[row + b];
            });
        }
    }
}
