using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Wp8CameraFilterCore;
using Camera = Wp8CameraEffectCore.Effect;

namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// 美化特效滤镜: 每个滤镜原地处理 pixels (预乘 ARGB, 行优先, width*height 个), alpha 不变。
    /// 与特效相机相同的滤镜交给 Wp8CameraEffectCore; dir 为素材目录, worker 可报告进度。
    /// </summary>
    public static class Effect
    {
        delegate void PixelOp(int i, int x, int y, ref int r, ref int g, ref int b);

        #region 基本运算
        static int C(double v) { return v <= 0 ? 0 : v >= 255 ? 255 : (int)(v + 0.5); }
        static int Luma(int r, int g, int b) { return (r * 299 + g * 587 + b * 114) / 1000; }
        static int Mix(int a, int b, double t) { return C(a + (b - a) * t); }
        static int Con(int v, double k) { return C(128 + (v - 128) * k); }
        static int Gam(int v, double g) { return C(255 * Math.Pow(v / 255.0, g)); }
        static int Screen(int a, int b) { return 255 - (255 - a) * (255 - b) / 255; }
        static int Ch(int p, int s) { return (p >> s) & 255; }
        static bool Ok(int[] px, int w, int h) { return px != null && w > 0 && h > 0 && px.Length >= w * h; }

        static void Sat(ref int r, ref int g, ref int b, double k)
        {
            int l = Luma(r, g, b);
            r = C(l + (r - l) * k); g = C(l + (g - l) * k); b = C(l + (b - l) * k);
        }

        static void Con(ref int r, ref int g, ref int b, double k) { r = Con(r, k); g = Con(g, k); b = Con(b, k); }

        // 到中心的距离: 中心 0, 四角 1
        static double Dist(int x, int y, int w, int h)
        {
            double dx = (x - (w - 1) / 2.0) / Math.Max(1, (w - 1) / 2.0), dy = (y - (h - 1) / 2.0) / Math.Max(1, (h - 1) / 2.0);
            return Math.Sqrt((dx * dx + dy * dy) / 2);
        }

        // 色相 (度) 的纯色
        static int Hue(double h)
        {
            int v = 0;
            for (int n = 5, s = 16; s >= 0; n -= 2, s -= 8)
            {
                double k = (n + h / 60) % 6;
                v |= C(255 * (1 - Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)))) << s;
            }
            return v;
        }

        static bool Each(int[] px, int w, int h, BackgroundWorker worker, PixelOp op)
        {
            if (!Ok(px, w, h)) return false;
            for (int y = 0, i = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++, i++)
                {
                    int p = px[i], a = Ch(p, 24), r = Ch(p, 16), g = Ch(p, 8), b = p & 255;
                    op(i, x, y, ref r, ref g, ref b);
                    px[i] = (a << 24) | (Math.Min(C(r), a) << 16) | (Math.Min(C(g), a) << 8) | Math.Min(C(b), a);
                }
                if (worker != null && worker.WorkerReportsProgress && y % 64 == 0) worker.ReportProgress(y * 100 / h);
            }
            return true;
        }

        // 盒式模糊两遍 (近似高斯), 返回新数组
        static int[] Blur(int[] src, int w, int h, int radius)
        {
            int[] a = src;
            for (int k = 0; k < 2; k++)
            {
                int[] t = new int[w * h], d = new int[w * h];
                BoxPass(a, t, w, h, radius, 1, w);
                BoxPass(t, d, h, w, radius, w, 1);
                a = d;
            }
            return a;
        }

        // 沿 lines 条长 n 的线求窗口均值: step 为线内相邻下标差, stride 为相邻线起点差, 边缘重复
        static void BoxPass(int[] src, int[] dst, int n, int lines, int r, int step, int stride)
        {
            for (int l = 0; l < lines; l++)
            {
                int o = l * stride;
                for (int s = 0; s < 32; s += 8)
                {
                    int sum = 0;
                    for (int k = -r; k <= r; k++) sum += Ch(src[o + Math.Min(Math.Max(k, 0), n - 1) * step], s);
                    for (int k = 0; k < n; k++)
                    {
                        dst[o + k * step] |= ((sum + r) / (2 * r + 1)) << s;
                        sum += Ch(src[o + Math.Min(k + r + 1, n - 1) * step], s) - Ch(src[o + Math.Max(k - r, 0) * step], s);
                    }
                }
            }
        }

        // 读素材图并拉伸到 w×h; 图片不存在时返回 null
        static int[] Texture(string path, bool isLocal, int w, int h)
        {
            WriteableBitmap bmp = isLocal ? CDSP.BlendBitmap(path) : DirAndFile.OpenImage_Isolated(path);
            int[] tex = new int[w * h];
            if (bmp == null || !CDSPUtils.Resize(bmp.Pixels, bmp.PixelWidth, bmp.PixelHeight, tex, w, h)) return null;
            return tex;
        }

        // 素描: 与反相模糊图做颜色减淡, 平坦处变白, 只留边缘线条
        static bool Sketch(int[] px, int w, int h, int radius, BackgroundWorker worker)
        {
            int[] inv = new int[w * h];
            for (int i = 0; i < inv.Length; i++) inv[i] = px[i] ^ 0x00FFFFFF;
            int[] bl = Blur(inv, w, h, radius);
            return Each(px, w, h, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Dodge(r, Ch(bl[i], 16)); g = Dodge(g, Ch(bl[i], 8)); b = Dodge(b, Ch(bl[i], 0));
            });
        }

        static int Dodge(int v, int blend) { return blend >= 255 ? 255 : Math.Min(255, v * 255 / (255 - blend)); }
        #endregion

        #region 与特效相机相同的滤镜
        //经典LOMO
        public static bool Effect_JingdianLomo(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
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

        //酷爱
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
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Sat(ref r, ref g, ref b, 0.55);
                r = C(26 + r * 0.88); g = C(28 + g * 0.88); b = C(30 + b * 0.88);
            });
        }

        //老照片: 褐色单色, 褪色, 四角压暗
        public static bool Effect_LaoZhaoPian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int l = Luma(r, g, b);
                double k = 1 - 0.45 * Math.Pow(Dist(x, y, width, height), 2);
                r = C((30 + l * 0.85) * k); g = C((20 + l * 0.72) * k); b = C((10 + l * 0.52) * k);
            });
        }

        //古铜色: 亮度映射到铜褐色
        public static bool Effect_GuTongSe(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int l = Con(Luma(r, g, b), 1.15);
                r = C(l * 1.1 + 18); g = C(l * 0.8 + 6); b = C(l * 0.5);
            });
        }

        //哥特风: 低饱和, 高对比, 偏冷, 四角重压暗
        public static bool Effect_GeTeFeng(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Sat(ref r, ref g, ref b, 0.35);
                Con(ref r, ref g, ref b, 1.4);
                double k = 1 - 0.7 * Math.Pow(Dist(x, y, width, height), 2);
                r = C((r - 8) * k); g = C(g * k); b = C((b + 12) * k);
            });
        }

        //粉嫩系: 明亮, 柔和, 偏粉
        public static bool Effect_FenNenXi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Sat(ref r, ref g, ref b, 0.85);
                r = C(34 + Gam(r, 0.85) * 0.9); g = C(16 + Gam(g, 0.85) * 0.9); b = C(28 + Gam(b, 0.85) * 0.9);
            });
        }

        //自然: 略增饱和与对比, 稍提亮
        public static bool Effect_ZiRan(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Sat(ref r, ref g, ref b, 1.15);
                Con(ref r, ref g, ref b, 1.05);
                r = Gam(r, 0.95); g = Gam(g, 0.95); b = Gam(b, 0.95);
            });
        }

        //甜美可人: 明亮, 暖粉, 低对比
        public static bool Effect_TianMeiKeRen(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Con(ref r, ref g, ref b, 0.92);
                r = C(Gam(r, 0.8) + 12); g = C(Gam(g, 0.8) + 2); b = C(Gam(b, 0.8) + 6);
            });
        }

        //清凉: 偏蓝青, 稍提亮
        public static bool Effect_QingLiang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = C(Gam(r, 0.92) * 0.86); g = C(Gam(g, 0.92) * 0.96 + 10); b = C(Gam(b, 0.92) * 0.9 + 34);
            });
        }

        //黑白
        public static bool Effect_HeiBai(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) => { r = g = b = Luma(r, g, b); });
        }

        //日光: 暖金色调, 阳光从左上方照入
        public static bool Effect_RiGuang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                double d = Math.Sqrt((double)x * x + (double)y * y) / Math.Sqrt((double)width * width + (double)height * height);
                double sun = 90 * Math.Pow(1 - d, 2);
                r = Screen(C(r * 1.06 + 12), C(sun)); g = Screen(C(g * 1.02 + 6), C(sun * 0.85)); b = Screen(C(b * 0.86), C(sun * 0.45));
            });
        }

        //夜景: 压暗中间调, 偏蓝, 保留亮处灯光
        public static bool Effect_YeJing(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int l = Luma(r, g, b), r0 = r, g0 = g, b0 = b;
                r = C(Gam(r, 1.5) * 0.75); g = C(Gam(g, 1.5) * 0.85); b = C(Gam(b, 1.4) * 1.05 + 10);
                if (l > 190) { double t = (l - 190) / 65.0; r = Mix(r, r0, t); g = Mix(g, g0, t); b = Mix(b, b0, t); }
            });
        }
        #endregion

        #region 光效
        //柔光: 模糊图以滤色叠回原图一半, 只会提亮
        public static bool Effect_RouGuang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            int[] bl = Blur(pixels, width, height, Math.Max(1, Math.Min(width, height) / 50));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Mix(r, Screen(r, Ch(bl[i], 16)), 0.5); g = Mix(g, Screen(g, Ch(bl[i], 8)), 0.5); b = Mix(b, Screen(b, Ch(bl[i], 0)), 0.5);
            });
        }

        //印象: 朦胧柔化, 色彩浓郁偏暖
        public static bool Effect_YinXiang(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            int[] bl = Blur(pixels, width, height, Math.Max(1, Math.Min(width, height) / 150));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Mix(r, Ch(bl[i], 16), 0.6); g = Mix(g, Ch(bl[i], 8), 0.6); b = Mix(b, Ch(bl[i], 0), 0.6);
                Sat(ref r, ref g, ref b, 1.35);
                r = C(r * 1.04 + 6); b = C(b * 0.94);
            });
        }

        //HDR: 放大与周围平均的差 (局部对比), 提亮暗部
        public static bool Effect_Hdr(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            int[] bl = Blur(pixels, width, height, Math.Max(2, Math.Min(width, height) / 30));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = Gam(C(r + (r - Ch(bl[i], 16)) * 1.2), 0.9); g = Gam(C(g + (g - Ch(bl[i], 8)) * 1.2), 0.9); b = Gam(C(b + (b - Ch(bl[i], 0)) * 1.2), 0.9);
                Sat(ref r, ref g, ref b, 1.15);
            });
        }

        //移轴: 中间横带清晰, 上下渐渐模糊, 色彩稍浓
        public static bool Effect_YiZhou(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            int[] bl = Blur(pixels, width, height, Math.Max(2, height / 60));
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                double t = Math.Min(1, Math.Max(0, (Math.Abs(y - (height - 1) / 2.0) / Math.Max(1, (height - 1) / 2.0) - 0.25) / 0.4));
                r = Mix(r, Ch(bl[i], 16), t); g = Mix(g, Ch(bl[i], 8), t); b = Mix(b, Ch(bl[i], 0), t);
                Sat(ref r, ref g, ref b, 1.2);
            });
        }

        //时光隧道: 向中心的径向模糊, 四角压暗
        public static bool Effect_ShiGuangSuiDao(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            int[] src = (int[])pixels.Clone();
            double cx = (width - 1) / 2.0, cy = (height - 1) / 2.0;
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int sr = 0, sg = 0, sb = 0;
                for (int j = 0; j < 10; j++)
                {
                    double s = 1 - 0.25 * j / 9;
                    int p = src[(int)(cy + (y - cy) * s + 0.5) * width + (int)(cx + (x - cx) * s + 0.5)];
                    sr += Ch(p, 16); sg += Ch(p, 8); sb += Ch(p, 0);
                }
                double k = 1 - 0.5 * Math.Pow(Dist(x, y, width, height), 2);
                r = C(sr / 10.0 * k); g = C(sg / 10.0 * k); b = C(sb / 10.0 * k);
            });
        }

        //七彩光晕: 围绕中心的彩虹光环 (内紫外红) 以滤色叠加
        public static bool Effect_QiCaiGuangYun(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            double m = Math.Min(width, height), radius = 0.32 * m, ring = 0.1 * m;
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                double dx = x - (width - 1) / 2.0, dy = y - (height - 1) / 2.0, t = (Math.Sqrt(dx * dx + dy * dy) - radius) / ring;
                if (Math.Abs(t) >= 1) return;
                int c = Hue(270 * (1 - t) / 2);
                double k = 0.55 * (1 - t * t);
                r = Mix(r, Screen(r, Ch(c, 16)), k); g = Mix(g, Screen(g, Ch(c, 8)), k); b = Mix(b, Screen(b, Ch(c, 0)), k);
            });
        }

        //飞雪: 偏冷色调, 撒上大小不一的雪花 (位置按比例固定, 预览与原图一致)
        public static bool Effect_FeiXue(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            float[] snow = new float[width * height];
            Random rnd = new Random(1225);
            double m = Math.Min(width, height);
            for (int n = 0; n < 400; n++)
            {
                double fx = rnd.NextDouble() * width, fy = rnd.NextDouble() * height, rad = Math.Max(1, m * (0.002 + 0.006 * rnd.NextDouble()));
                float op = (float)(0.6 + 0.4 * rnd.NextDouble());
                for (int y = Math.Max(0, (int)(fy - rad)); y <= Math.Min(height - 1, (int)(fy + rad)); y++)
                    for (int x = Math.Max(0, (int)(fx - rad)); x <= Math.Min(width - 1, (int)(fx + rad)); x++)
                    {
                        double d = Math.Sqrt((x - fx) * (x - fx) + (y - fy) * (y - fy)) / rad;
                        if (d < 1) snow[y * width + x] = Math.Max(snow[y * width + x], op * (float)Math.Min(1, 2 * (1 - d)));
                    }
            }
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                r = C(r * 0.94 + 6); g = C(g * 0.97 + 6); b = C(b * 0.98 + 14);
                r = Mix(r, 255, snow[i]); g = Mix(g, 255, snow[i]); b = Mix(b, 255, snow[i]);
            });
        }
        #endregion

        #region 艺术
        //写生素描: 灰度铅笔线条
        public static bool Effect_XieShengSuMiao(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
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
                    int l = Gam(r, 1.6);
                    r = l * 238 / 255; g = l * 224 / 255; b = l * 196 / 255;
                });
        }

        //彩铅: 各颜色通道分别做素描, 留下彩色线条
        public static bool Effect_CaiQian(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Sketch(pixels, width, height, Math.Max(1, Math.Min(width, height) / 120), worker)
                && Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
                {
                    r = Gam(r, 1.3); g = Gam(g, 1.3); b = Gam(b, 1.3);
                    Sat(ref r, ref g, ref b, 1.3);
                });
        }

        //油画: 邻域内出现最多的亮度层, 取该层的平均颜色
        public static bool Effect_YouHua(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            if (!Ok(pixels, width, height)) return false;
            const int levels = 20;
            int rad = Math.Max(1, Math.Min(4, Math.Min(width, height) / 150));
            int[] src = (int[])pixels.Clone();
            byte[] lev = new byte[width * height];
            for (int i = 0; i < lev.Length; i++) lev[i] = (byte)(Luma(Ch(src[i], 16), Ch(src[i], 8), Ch(src[i], 0)) * (levels - 1) / 255);
            int[] cnt = new int[levels], sr = new int[levels], sg = new int[levels], sb = new int[levels];
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                Array.Clear(cnt, 0, levels); Array.Clear(sr, 0, levels); Array.Clear(sg, 0, levels); Array.Clear(sb, 0, levels);
                for (int yy = Math.Max(0, y - rad); yy <= Math.Min(height - 1, y + rad); yy++)
                    for (int xx = Math.Max(0, x - rad); xx <= Math.Min(width - 1, x + rad); xx++)
                    {
                        int j = yy * width + xx, l = lev[j];
                        cnt[l]++; sr[l] += Ch(src[j], 16); sg[l] += Ch(src[j], 8); sb[l] += Ch(src[j], 0);
                    }
                int best = 0;
                for (int l = 1; l < levels; l++) if (cnt[l] > cnt[best]) best = l;
                r = sr[best] / cnt[best]; g = sg[best] / cnt[best]; b = sb[best] / cnt[best];
            });
        }

        //牛皮纸: 褐色单色印在带纤维纹理的牛皮纸上
        public static bool Effect_NiuPiZhi(int[] pixels, int width, int height, string dir, BackgroundWorker worker)
        {
            return Each(pixels, width, height, worker, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                uint hsh = (uint)(x * 73856093 ^ (y / 2) * 19349663);
                hsh = (hsh ^ (hsh >> 13)) * 1274126177;
                double grain = (hsh >> 24) / 255.0 * 16 - 8;
                double k = 0.3 + 0.7 * Con(Luma(r, g, b), 1.1) / 255.0;
                r = C(200 * k + grain); g = C(160 * k + grain * 0.8); b = C(112 * k + grain * 0.6);
            });
        }
        #endregion

        /// <summary>
        /// 炫彩边框: 边框图拉伸到照片大小后叠加; effectType 2 为正片叠底 (白处透出照片), 其余为滤色 (黑处透出照片)。
        /// configPath 在 isLocal 时为程序内的路径, 否则为独立存储中的路径。
        /// </summary>
        public static bool Effect_Xcbk(int[] pixels, int w, int h, int effectType, string configPath, bool isLocal)
        {
            if (!Ok(pixels, w, h) || string.IsNullOrEmpty(configPath)) return false;
            int[] frame = Texture(configPath, isLocal, w, h);
            if (frame == null) return false;
            return Each(pixels, w, h, null, (int i, int x, int y, ref int r, ref int g, ref int b) =>
            {
                int f = frame[i];
                if (effectType == 2) { r = r * Ch(f, 16) / 255; g = g * Ch(f, 8) / 255; b = b * Ch(f, 0) / 255; }
                else { r = Screen(r, Ch(f, 16)); g = Screen(g, Ch(f, 8)); b = Screen(b, Ch(f, 0)); }
            });
        }
    }
}
