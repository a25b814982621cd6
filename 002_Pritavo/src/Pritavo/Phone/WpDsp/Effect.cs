/*
 * Image filters for the editor; most take the pixel array, its size, an asset directory and a
 * BackgroundWorker, and return the result as bool. The first group forwards to the camera-effect
 * library. The rest are built from shared colour helpers, mostly through Each, whose lambda
 * receives the index, x, y and r, g, b by ref. Filters that need neighbouring pixels first build a
 * blurred copy with Blur and BoxPass, a clone, or a mask. They read that inside the lambda,
 * because pixels is rewritten in place. Effect_Xcbk overlays a frame image stretched by Texture.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Wp8CameraFilterCore;
using static Wp8CameraFilterCore.CameraEffect;
using Camera = Wp8CameraEffectCore.Effect;

namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// 美化特效滤镜: 每个滤镜原地处理 pixels (预乘 ARGB, 行优先, width*height 个), alpha 不变。
    /// 与特效相机相同的滤镜交给 Wp8CameraEffectCore; dir 为素材目录, worker 可报告进度。
    /// 颜色运算 (Clamp, Luma, Mix, Contrast, Gamma, Saturate, Distance, Each) 与特效相机共用, 见 CameraEffect。
    /// </summary>
    public static class Effect
    {
        #region 基本运算
        // 色相 (度) 的纯色
        static int Hue(double hue)
        {
            // HSV colour at full saturation and value: n = 5, 3, 1 give red, green and blue at
            // shifts 16, 8, 0. Hue 0: red has k = 5, so min(k, 4-k) is -1 and the channel is 255;
            // green (k = 3) and blue (k = 1) reach 1 and become 0, giving 0xFF0000. Hue 120 gives
            // 0x00FF00. The alpha byte stays 0.
            int color = 0;
            for (int n = 5, shift = 16; shift >= 0; n -= 2, shift -= 8)
            {
                double k = (n + hue / 60) % 6;
                color |= Clamp(255 * (1 - Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)))) << shift;
            }
            return color;
        }

        // 盒式模糊两遍 (近似高斯), 返回新数组
        static int[] Blur(int[] src, int width, int height, int radius)
        {
            // Each pass blurs rows, then columns, and two box passes give a smoother, tent-shaped
            // kernel. Fresh arrays are allocated every pass, so src is left unchanged and
            // BoxPass's OR into dst starts from zeros.
            int[] result = src;
            for (int pass = 0; pass < 2; pass++)
            {
                int[] rows = new int[width * height];
                int[] columns = new int[width * height];
                // The second call swaps the roles: lines become columns, with step width between
                // the elements of a column and stride 1 between columns.
                BoxPass(result, rows, width, height, radius, 1, width);
                BoxPass(rows, columns, height, width, radius, width, 1);
                result = columns;
            }
            return result;
        }

        // 沿 lines 条长 n 的线求窗口均值: step 为线内相邻下标差, stride 为相邻线起点差, 边缘重复
        static void BoxPass(int[] src, int[] dst, int n, int lines, int radius, int step, int stride)
        {
            for (int line = 0; line < lines; line++)
            {
                int start = line * stride;
                // All four bytes, alpha included, are averaged separately and OR-ed into dst at
                // their shift, so dst must start at zero.
                for (int shift = 0; shift < 32; shift += 8)
                {
                    int sum = 0;
                    // The first window clamps indices below 0 to the line's first element, so edge
                    // pixels are repeated.
                    for (int k = -radius; k <= radius; k++)
                    {
                        sum += Channel(src[start + Math.Min(Math.Max(k, 0), n - 1) * step], shift);
                    }
                    for (int k = 0; k < n; k++)
                    {
                        // (sum + radius) / (2·radius + 1) rounds to nearest. With radius 1 over
                        // 10, 20, 30, the first sum is 10+10+20 = 40, giving (40+1)/3 = 13.
                        dst[start + k * step] |= ((sum + radius) / (2 * radius + 1)) << shift;
                        // Slides the window by adding the entering element and removing the
                        // leaving one, both clamped to the line. In the example, 40 + 30 - 10 = 60
                        // is the sum for k = 1, giving 20.
                        sum += Channel(src[start + Math.Min(k + radius + 1, n - 1) * step], shift) - Channel(src[start + Math.Max(k - radius, 0) * step], shift);
                    }
                }
            }
        }

        // 读素材图并拉伸到 width×height; 图片不存在时返回 null
        static int[] Texture(string path, bool isLocal, int width, int height)
        {
            // isLocal chooses between a bundled image loaded by CDSP.BlendBitmap and an
            // isolated-storage file. A failed Resize also yields null.
            WriteableBitmap bmp = isLocal ? CDSP.BlendBitmap(path) : DirAndFile.OpenImage_Isolated(path);
            int[] texture = new int[width * height];
            if (bmp == null || !CDSPUtils.Resize(bmp.Pixels, bmp.PixelWidth, bmp.PixelHeight, texture, width, height))
                return null;
            return texture;
        }

        // 素描: 与反相模糊图做颜色减淡, 平坦处变白, 只留边缘线条
        static bool Sketch(int[] pixels, int width, int height, int radius, BackgroundWorker worker)
        {
            int[] inverted = new int[width * height];
            for (int i = 0; i < inverted.Length; i++)
            {
                // XOR with 0x00FFFFFF turns each RGB byte into 255 minus itself and keeps alpha.
                inverted[i] = pixels[i] ^ 0x00FFFFFF;
            }
            int[] blurred = Blur(inverted, width, height, radius);
            // In flat areas the blurred inverse is about 255 minus the pixel, so the dodge reaches
            // 255 (white). Where an edge makes the blur differ from the pixel, the dodge stays
            // darker.
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Dodge(r, Channel(blurred[i], 16));
                g = Dodge(g, Channel(blurred[i], 8));
                b = Dodge(b, Channel(blurred[i], 0));
            });
        }

        static int Dodge(int value, int blend)
        {
            // The guard keeps 255 - blend from being 0. Examples: value 100 with blend 155 gives
            // 100·255/100 = 255; value 100 with blend 100 gives 25500/155 = 164.
            return blend >= 255 ? 255 : Math.Min(255, value * 255 / (255 - blend));
        }
        #endregion

        #region 与特效相机相同的滤镜
        //经典LOMO
        public static bool Effect_JingdianLomo(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            // Like the filters after it in this region, this passes pixels, size and dir to the
            // camera-effect library and returns its result.
            return Camera.Effect_Wp8_JingdianLomo(pixels, width, height, dir);
        }

        //胶片
        public static bool Effect_Jiaopian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_JiaoPian(pixels, width, height, dir);
        }

        //复古
        public static bool Effect_Fugu(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_FuGu(pixels, width, height, dir);
        }

        //苦艾
        public static bool Effect_KuAi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_KuAi(pixels, width, height, dir);
        }

        //80's
        public static bool Effect_80S(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_80S(pixels, width, height, dir);
        }

        //粉红佳人
        public static bool Effect_BaLi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_FenHongJiaRen(pixels, width, height, dir);
        }

        //反转色
        public static bool Effect_FanZhuanSe(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_FanZhuanSe(pixels, width, height, dir);
        }

        //日系
        public static bool Effect_RiXi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_RiXi(pixels, width, height, dir);
        }

        //阿宝色
        public static bool Effect_ABaoSe(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_ABaoSe(pixels, width, height, dir);
        }

        //流年
        public static bool Effect_LiuNian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_LiuNian(pixels, width, height, dir);
        }

        //暖洋洋
        public static bool Effect_NuanYangYang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_NuanYangYang(pixels, width, height, dir);
        }

        //亮红
        public static bool Effect_LiangHong(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_LiangHong(pixels, width, height, dir);
        }

        //平安夜
        public static bool Effect_PingAnYe(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Camera.Effect_Wp8_PingAnYe(pixels, width, height, dir);
        }
        #endregion

        #region 调色
        //淡雅: 低饱和, 低对比, 提亮暗部
        public static bool Effect_DanYa(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            // Black becomes 26/28/30 and 255 becomes about 250/252/254, so shadows lift and the
            // range narrows.
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.55);
                r = Clamp(26 + r * 0.88);
                g = Clamp(28 + g * 0.88);
                b = Clamp(30 + b * 0.88);
            });
        }

        //老照片: 褐色单色, 褪色, 四角压暗
        public static bool Effect_LaoZhaoPian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int luma = Luma(r, g, b);
                // shade is 1 where Distance is 0 and 0.55 where Distance is 1. A luma of 200 at
                // shade 1 gives (200, 164, 114).
                double shade = 1 - 0.45 * Math.Pow(Distance(x, y, width, height), 2);
                r = Clamp((30 + luma * 0.85) * shade);
                g = Clamp((20 + luma * 0.72) * shade);
                b = Clamp((10 + luma * 0.52) * shade);
            });
        }

        //古铜色: 亮度映射到铜褐色
        public static bool Effect_GuTongSe(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // A contrasted luma of 200 maps to (238, 166, 100).
                int luma = Contrast(Luma(r, g, b), 1.15);
                r = Clamp(luma * 1.1 + 18);
                g = Clamp(luma * 0.8 + 6);
                b = Clamp(luma * 0.5);
            });
        }

        //哥特风: 低饱和, 高对比, 偏冷, 四角重压暗
        public static bool Effect_GeTeFeng(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.35);
                Contrast(ref r, ref g, ref b, 1.4);
                // shade drops to 0.3 where Distance is 1, against 0.55 in LaoZhaoPian. Red is
                // lowered by 8 and blue raised by 12 before shading.
                double shade = 1 - 0.7 * Math.Pow(Distance(x, y, width, height), 2);
                r = Clamp((r - 8) * shade);
                g = Clamp(g * shade);
                b = Clamp((b + 12) * shade);
            });
        }

        //粉嫩系: 明亮, 柔和, 偏粉
        public static bool Effect_FenNenXi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 0.85);
                // The offsets give the pink cast: a zero gamma result becomes (34, 16, 28).
                r = Clamp(34 + Gamma(r, 0.85) * 0.9);
                g = Clamp(16 + Gamma(g, 0.85) * 0.9);
                b = Clamp(28 + Gamma(b, 0.85) * 0.9);
            });
        }

        //自然: 略增饱和与对比, 稍提亮
        public static bool Effect_ZiRan(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Saturate(ref r, ref g, ref b, 1.15);
                Contrast(ref r, ref g, ref b, 1.05);
                r = Gamma(r, 0.95);
                g = Gamma(g, 0.95);
                b = Gamma(b, 0.95);
            });
        }

        //甜美可人: 明亮, 暖粉, 低对比
        public static bool Effect_TianMeiKeRen(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // Contrast below 1 flattens the image first; gamma 0.8 and the red-heavy offsets
                // then brighten and warm it.
                Contrast(ref r, ref g, ref b, 0.92);
                r = Clamp(Gamma(r, 0.8) + 12);
                g = Clamp(Gamma(g, 0.8) + 2);
                b = Clamp(Gamma(b, 0.8) + 6);
            });
        }

        //清凉: 偏蓝青, 稍提亮
        public static bool Effect_QingLiang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // Red is only scaled, while green and blue also get +10 and +34, which tints the
                // shadows blue-cyan.
                r = Clamp(Gamma(r, 0.92) * 0.86);
                g = Clamp(Gamma(g, 0.92) * 0.96 + 10);
                b = Clamp(Gamma(b, 0.92) * 0.9 + 34);
            });
        }

        //黑白
        public static bool Effect_HeiBai(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // All three channels take the same luma; the sketch filters that follow rely on
                // this when they read only r.
                r = g = b = Luma(r, g, b);
            });
        }

        //日光: 暖金色调, 阳光从左上方照入
        public static bool Effect_RiGuang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // distance is 0 at the top-left pixel and approaches 1 at the bottom-right, so sun
                // is 90 at the top-left and falls off quadratically, to 22.5 at distance 0.5. Blue
                // gets 45% of that light, green 85% and red all of it.
                double distance = Math.Sqrt((double)x * x + (double)y * y) / Math.Sqrt((double)width * width + (double)height * height);
                double sun = 90 * Math.Pow(1 - distance, 2);
                r = Screen(Clamp(r * 1.06 + 12), Clamp(sun));
                g = Screen(Clamp(g * 1.02 + 6), Clamp(sun * 0.85));
                b = Screen(Clamp(b * 0.86), Clamp(sun * 0.45));
            });
        }

        //夜景: 压暗中间调, 偏蓝, 保留亮处灯光
        public static bool Effect_YeJing(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int luma = Luma(r, g, b);
                int r0 = r;
                int g0 = g;
                int b0 = b;
                r = Clamp(Gamma(r, 1.5) * 0.75);
                g = Clamp(Gamma(g, 1.5) * 0.85);
                b = Clamp(Gamma(b, 1.4) * 1.05 + 10);
                // Bright pixels keep their own colour as light lamps: light runs from 0 just above
                // luma 190 to 1 at 255, e.g. 0.5 at luma 222.5, weighting the original r0, g0, b0.
                if (luma > 190)
                {
                    double light = (luma - 190) / 65.0;
                    r = Mix(r, r0, light);
                    g = Mix(g, g0, light);
                    b = Mix(b, b0, light);
                }
            });
        }
        #endregion

        #region 光效
        //柔光: 模糊图以滤色叠回原图一半, 只会提亮
        public static bool Effect_RouGuang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            // The radius scales with the image: 800×600 gives 600/50 = 12, and it is at least 1.
            // Screen can only brighten, and mixing half of it keeps the glow soft.
            int[] blurred = Blur(pixels, width, height, Math.Max(1, Math.Min(width, height) / 50));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Mix(r, Screen(r, Channel(blurred[i], 16)), 0.5);
                g = Mix(g, Screen(g, Channel(blurred[i], 8)), 0.5);
                b = Mix(b, Screen(b, Channel(blurred[i], 0)), 0.5);
            });
        }

        //印象: 朦胧柔化, 色彩浓郁偏暖
        public static bool Effect_YinXiang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            // A small radius, e.g. 4 for a 600-pixel short side; 60% of the blur gives the haze
            // before saturation is raised.
            int[] blurred = Blur(pixels, width, height, Math.Max(1, Math.Min(width, height) / 150));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Mix(r, Channel(blurred[i], 16), 0.6);
                g = Mix(g, Channel(blurred[i], 8), 0.6);
                b = Mix(b, Channel(blurred[i], 0), 0.6);
                Saturate(ref r, ref g, ref b, 1.35);
                r = Clamp(r * 1.04 + 6);
                b = Clamp(b * 0.94);
            });
        }

        //HDR: 放大与周围平均的差 (局部对比), 提亮暗部
        public static bool Effect_Hdr(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            int[] blurred = Blur(pixels, width, height, Math.Max(2, Math.Min(width, height) / 30));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // Each channel is pushed away from its local average by 1.2 times the difference:
                // 150 over an average of 100 becomes 210, and 50 over 100 becomes -10, which is
                // clamped.
                r = Gamma(Clamp(r + (r - Channel(blurred[i], 16)) * 1.2), 0.9);
                g = Gamma(Clamp(g + (g - Channel(blurred[i], 8)) * 1.2), 0.9);
                b = Gamma(Clamp(b + (b - Channel(blurred[i], 0)) * 1.2), 0.9);
                Saturate(ref r, ref g, ref b, 1.15);
            });
        }

        //移轴: 中间横带清晰, 上下渐渐模糊, 色彩稍浓
        public static bool Effect_YiZhou(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            int[] blurred = Blur(pixels, width, height, Math.Max(2, height / 60));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // The weight comes from the vertical distance to the centre row, normalised to
                // 0–1: below 0.25 it is 0, so the middle half stays sharp, and from 0.65 on it is
                // 1. Example: a distance of 0.45 gives (0.45 - 0.25)/0.4 = 0.5.
                double blur = Math.Min(1, Math.Max(0, (Math.Abs(y - (height - 1) / 2.0) / Math.Max(1, (height - 1) / 2.0) - 0.25) / 0.4));
                r = Mix(r, Channel(blurred[i], 16), blur);
                g = Mix(g, Channel(blurred[i], 8), blur);
                b = Mix(b, Channel(blurred[i], 0), blur);
                Saturate(ref r, ref g, ref b, 1.2);
            });
        }

        //时光隧道: 向中心的径向模糊, 四角压暗
        public static bool Effect_ShiGuangSuiDao(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            // Samples are read from this clone, because Each overwrites pixels while the lambda is
            // still reading neighbours.
            int[] src = (int[])pixels.Clone();
            double cx = (width - 1) / 2.0;
            double cy = (height - 1) / 2.0;
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int sumR = 0;
                int sumG = 0;
                int sumB = 0;
                for (int j = 0; j < 10; j++)
                {
                    // Ten samples on the line to the centre, at scales from 1 down to 0.75.
                    // Scaling toward the centre keeps every index inside the image, and the +0.5
                    // rounds to the nearest pixel.
                    double scale = 1 - 0.25 * j / 9;
                    int pixel = src[(int)(cy + (y - cy) * scale + 0.5) * width + (int)(cx + (x - cx) * scale + 0.5)];
                    sumR += Channel(pixel, 16);
                    sumG += Channel(pixel, 8);
                    sumB += Channel(pixel, 0);
                }
                double shade = 1 - 0.5 * Math.Pow(Distance(x, y, width, height), 2);
                r = Clamp(sumR / 10.0 * shade);
                g = Clamp(sumG / 10.0 * shade);
                b = Clamp(sumB / 10.0 * shade);
            });
        }

        //七彩光晕: 围绕中心的彩虹光环 (内紫外红) 以滤色叠加
        public static bool Effect_QiCaiGuangYun(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            // The ring centres at 32% of the short side and reaches 10% of it on either side.
            double size = Math.Min(width, height);
            double radius = 0.32 * size;
            double ring = 0.1 * size;
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                double dx = x - (width - 1) / 2.0;
                double dy = y - (height - 1) / 2.0;
                double t = (Math.Sqrt(dx * dx + dy * dy) - radius) / ring;
                // t is -1 at the inner edge, 0 on the ring's centre line and 1 at the outer edge;
                // pixels with |t| ≥ 1 keep their colour.
                if (Math.Abs(t) >= 1)
                    return;
                // Hue runs from 270 (violet) at t = -1 to 0 (red) at t = 1. The strength peaks at
                // 0.55 on the centre line and fades to 0 at both edges.
                int color = Hue(270 * (1 - t) / 2);
                double strength = 0.55 * (1 - t * t);
                r = Mix(r, Screen(r, Channel(color, 16)), strength);
                g = Mix(g, Screen(g, Channel(color, 8)), strength);
                b = Mix(b, Screen(b, Channel(color, 0)), strength);
            });
        }

        //飞雪: 偏冷色调, 撒上大小不一的雪花 (位置按比例固定, 预览与原图一致)
        public static bool Effect_FeiXue(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            float[] snow = new float[width * height];
            // The fixed seed and the positions scaled by width and height put the 400 flakes at
            // the same relative places at any image size.
            Random random = new Random(1225);
            double size = Math.Min(width, height);
            for (int n = 0; n < 400; n++)
            {
                double fx = random.NextDouble() * width;
                double fy = random.NextDouble() * height;
                // The radius is 0.2–0.8% of the short side and at least 1 pixel, and the opacity
                // is 0.6–1.
                double radius = Math.Max(1, size * (0.002 + 0.006 * random.NextDouble()));
                float opacity = (float)(0.6 + 0.4 * random.NextDouble());
                // Only the flake's bounding box, clipped to the image, is visited.
                for (int y = Math.Max(0, (int)(fy - radius)); y <= Math.Min(height - 1, (int)(fy + radius)); y++)
                {
                    for (int x = Math.Max(0, (int)(fx - radius)); x <= Math.Min(width - 1, (int)(fx + radius)); x++)
                    {
                        double distance = Math.Sqrt((x - fx) * (x - fx) + (y - fy) * (y - fy)) / radius;
                        if (distance < 1)
                            snow[y * width + x] = Math.Max(snow[y * width + x], opacity * (float)Math.Min(1, 2 * (1 - distance)));
                    }
                }
            }
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // Cool tint first, then the snow mask mixes toward white by its opacity.
                r = Clamp(r * 0.94 + 6);
                g = Clamp(g * 0.97 + 6);
                b = Clamp(b * 0.98 + 14);
                r = Mix(r, 255, snow[i]);
                g = Mix(g, 255, snow[i]);
                b = Mix(b, 255, snow[i]);
            });
        }
        #endregion

        #region 艺术
        //写生素描: 灰度铅笔线条
        public static bool Effect_XieShengSuMiao(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            // Grey first so the sketch works on luma; && stops the chain as soon as one step
            // returns false.
            return Effect_HeiBai(pixels, width, height, dir, worker)
                && Sketch(pixels, width, height, Math.Max(1, Math.Min(width, height) / 120), worker);
        }

        //古典素描: 线条更粗更重, 画在米黄色纸上
        public static bool Effect_GuDianSuMiao(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Effect_HeiBai(pixels, width, height, dir, worker)
                && Sketch(pixels, width, height, Math.Max(2, Math.Min(width, height) / 60), worker)
                && Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
                {
                    // After gamma 1.6 the grey line is tinted by paper colour: white becomes (238,
                    // 224, 196), and darker lines scale down proportionally.
                    int line = Gamma(r, 1.6);
                    r = line * 238 / 255;
                    g = line * 224 / 255;
                    b = line * 196 / 255;
                });
        }

        //彩铅: 各颜色通道分别做素描, 留下彩色线条
        public static bool Effect_CaiQian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            // Without the grey step each channel is dodged on its own, so lines keep their colour;
            // gamma and saturation then deepen them.
            return Sketch(pixels, width, height, Math.Max(1, Math.Min(width, height) / 120), worker)
                && Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
                {
                    r = Gamma(r, 1.3);
                    g = Gamma(g, 1.3);
                    b = Gamma(b, 1.3);
                    Saturate(ref r, ref g, ref b, 1.3);
                });
        }

        //油画: 邻域内出现最多的亮度层, 取该层的平均颜色
        public static bool Effect_YouHua(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!IsImage(pixels, width, height))
                return false;
            const int levels = 20;
            // Neighbourhood radius 1 to 4, growing with the short side: 600/150 = 4.
            int radius = Math.Max(1, Math.Min(4, Math.Min(width, height) / 150));
            int[] src = (int[])pixels.Clone();
            byte[] level = new byte[width * height];
            for (int i = 0; i < level.Length; i++)
            {
                // Luma is quantised to 20 levels, 0–19: luma 255 gives level 19 and luma 13 gives
                // 13·19/255 = 0.
                level[i] = (byte)(Luma(src[i]) * (levels - 1) / 255);
            }
            // The buffers are allocated once and cleared for each pixel instead of being
            // reallocated.
            int[] count = new int[levels];
            int[] sumR = new int[levels];
            int[] sumG = new int[levels];
            int[] sumB = new int[levels];
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Array.Clear(count, 0, levels);
                Array.Clear(sumR, 0, levels);
                Array.Clear(sumG, 0, levels);
                Array.Clear(sumB, 0, levels);
                for (int yy = Math.Max(0, y - radius); yy <= Math.Min(height - 1, y + radius); yy++)
                {
                    for (int xx = Math.Max(0, x - radius); xx <= Math.Min(width - 1, x + radius); xx++)
                    {
                        int j = yy * width + xx;
                        int l = level[j];
                        count[l]++;
                        sumR[l] += Channel(src[j], 16);
                        sumG[l] += Channel(src[j], 8);
                        sumB[l] += Channel(src[j], 0);
                    }
                }
                int best = 0;
                // The strict > gives ties to the lower (darker) level.
                for (int l = 1; l < levels; l++)
                {
                    if (count[l] > count[best])
                        best = l;
                }
                // The winning level always has count ≥ 1, because the pixel's own level is counted
                // in its window.
                r = sumR[best] / count[best];
                g = sumG[best] / count[best];
                b = sumB[best] / count[best];
            });
        }

        //牛皮纸: 褐色单色印在带纤维纹理的牛皮纸上
        public static bool Effect_NiuPiZhi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                // The hash uses x and y/2, so grain repeats over pairs of rows; the
                // multiplications wrap in int arithmetic.
                uint hash = (uint)(x * 73856093 ^ (y / 2) * 19349663);
                hash = (hash ^ (hash >> 13)) * 1274126177;
                // The top byte of the hash is mapped to a grain offset of -8 to +8.
                double grain = (hash >> 24) / 255.0 * 16 - 8;
                // ink runs from 0.3 to 1, so the darkest tone prints at 30% of the paper colour
                // (200, 160, 112): about (60, 48, 34).
                double ink = 0.3 + 0.7 * Contrast(Luma(r, g, b), 1.1) / 255.0;
                r = Clamp(200 * ink + grain);
                g = Clamp(160 * ink + grain * 0.8);
                b = Clamp(112 * ink + grain * 0.6);
            });
        }
        #endregion

        /// <summary>
        /// 炫彩边框: 边框图拉伸到照片大小后叠加; effectType 2 为正片叠底 (白处透出照片), 其余为滤色 (黑处透出照片)。
        /// configPath 在 isLocal 时为程序内的路径, 否则为独立存储中的路径。
        /// </summary>
        public static bool Effect_Xcbk(int[] pixels, int w, int h, int effectType, string configPath, bool isLocal)
        {
            // Checks the image and path before loading the frame; a missing or unreadable frame
            // returns false.
            if (!IsImage(pixels, w, h) || string.IsNullOrEmpty(configPath))
                return false;
            int[] frame = Texture(configPath, isLocal, w, h);
            if (frame == null)
                return false;
            return Each(pixels, w, h, null, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int f = frame[i];
                // Multiply: white frame pixels leave the photo unchanged, and a frame channel of
                // 128 roughly halves it.
                if (effectType == 2)
                {
                    r = r * Channel(f, 16) / 255;
                    g = g * Channel(f, 8) / 255;
                    b = b * Channel(f, 0) / 255;
                }
                else
                {
                    // Screen: black frame pixels leave the photo unchanged, and lighter frame
                    // pixels only brighten it.
                    r = Screen(r, Channel(f, 16));
                    g = Screen(g, Channel(f, 8));
                    b = Screen(b, Channel(f, 0));
                }
            });
        }
    }
}
