/*
 * Skin smoothing, whitening and tone tool. The three setters clamp their values, ProcessEffect
 * renders a preview from a given bitmap into its own buffer, and ApplyMainImage runs the same
 * Process on the working bitmap in place and hands it back. Process splits the image into float
 * RGB and a blurred skin-likelihood map. It smooths skin with a guided filter, applies a log
 * lookup table for brightening, and shifts red and blue by skin weight. All radii grow with image
 * size.
 */
using System;
using System.Windows.Media.Imaging;

namespace pritavo.EditingLayer.BeautifyFace
{
    /// <summary>
    /// 磨皮美白：肤色区域保边平滑（磨皮），对数曲线提亮（美白），肤色冷暖调整
    /// 预览处理显示图像，应用时以同样参数处理主图像
    /// </summary>
    public class SkinWhiteningManager : BeautyFaceBase
    {
        //磨皮 0-100
        private int _dermabrasionValue;
        //美白 0-10
        private int _whiteningValue;
        //肤色 0-100，50 为原色，小于 50 偏冷，大于 50 偏暖
        private int _skinColorValue = 50;
        //预览图像
        private WriteableBitmap _effectBitmap;

        /// <summary>
        /// Each setter clamps to its range; there are no getters.
        /// </summary>
        public int DermabrasionValue { set { _dermabrasionValue = Math.Max(0, Math.Min(100, value)); } }

        public int WhiteningValue { set { _whiteningValue = Math.Max(0, Math.Min(10, value)); } }

        public int SkinColorValue { set { _skinColorValue = Math.Max(0, Math.Min(100, value)); } }

        /// <summary>
        /// 处理预览：source 不变，结果显示在图像控件中
        /// </summary>
        public void ProcessEffect(WriteableBitmap source)
        {
            if (source == null)
                return;
            // The preview buffer is reused unless the source size changes.
            if (_effectBitmap == null || _effectBitmap.PixelWidth != source.PixelWidth || _effectBitmap.PixelHeight != source.PixelHeight)
                _effectBitmap = new WriteableBitmap(source.PixelWidth, source.PixelHeight);
            Process(source.Pixels, _effectBitmap.Pixels, source.PixelWidth, source.PixelHeight);
            _effectBitmap.Invalidate();
            // The preview replaces only the displayed source; the working bitmap is not changed.
            ImageControlData.ImageSource = _effectBitmap;
        }

        //将处理的图片赋值到主界面中（一步撤销）
        public override void ApplyMainImage()
        {
            // Processing in place works because Process copies the colour channels out first and
            // reads src[i] only just before writing dst[i].
            Process(MainBitmap.Pixels, MainBitmap.Pixels, MainWidth, MainHeight);
            MainBitmap.Invalidate();
            App.faceMainManager.SetMainBitmap(MainBitmap);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Drops the preview buffer after the base clean-up.
            _effectBitmap = null;
        }

        private void Process(int[] src, int[] dst, int width, int height)
        {
            int count = width * height;
            float[][] rgb = { new float[count], new float[count], new float[count] };
            float[] skin = new float[count];
            for (int i = 0; i < count; i++)
            {
                int c = src[i];
                float r = (c >> 16) & 0xFF, g = (c >> 8) & 0xFF, b = c & 0xFF;
                rgb[0][i] = r; rgb[1][i] = g; rgb[2][i] = b;
                // Raw skin weight per pixel, blurred below so the effects fade at skin borders.
                skin[i] = SkinWeight(r, g, b);
            }
            // 随图像大小取半径，预览和主图像效果一致
            int radius = Math.Max(1, (int)Math.Round(Math.Min(width, height) / 100.0));
            // For example, a 1000x800 image gives radius 8.
            skin = BoxBlur(skin, width, height, radius);

            //磨皮：自引导滤波（保边平滑），按肤色权重混合
            if (_dermabrasionValue > 0)
            {
                // eps = sigma squared sets the edge threshold; for example, value 100 gives sigma
                // 38.25. Strength reaches 1 at a value of 60, and 30 gives 0.5.
                float sigma = _dermabrasionValue / 100f * 0.15f * 255f;
                float strength = Math.Min(1f, _dermabrasionValue / 60f);
                for (int ch = 0; ch < 3; ch++)
                {
                    // The filter radius is twice the skin-map radius.
                    float[] smooth = GuidedFilter(rgb[ch], width, height, radius * 2, sigma * sigma);
                    float[] p = rgb[ch];
                    for (int i = 0; i < count; i++)
                        p[i] += (smooth[i] - p[i]) * skin[i] * strength;
                }
            }

            //美白：v' = log(v/255*(β-1)+1)/log(β)
            byte[] whiten = new byte[256];
            // beta 1 at value 0 would make log(beta) zero, so value 0 uses an identity table. At
            // value 10, beta is 7 and input 128 maps to about 182.
            double beta = 1 + _whiteningValue * 0.6;
            for (int v = 0; v < 256; v++)
                whiten[v] = (byte)(_whiteningValue == 0 ? v : Math.Round(255 * Math.Log(v / 255.0 * (beta - 1) + 1) / Math.Log(beta)));

            //肤色：暖色加红减蓝，冷色相反
            float tone = (_skinColorValue - 50) / 50f * 24f;
            for (int i = 0; i < count; i++)
            {
                float t = tone * skin[i];
                // Smoothed channels are rounded and clamped to 0 to 255 before the table lookup.
                int r = whiten[Clamp(rgb[0][i])], g = whiten[Clamp(rgb[1][i])], b = whiten[Clamp(rgb[2][i])];
                // Warm tones add t to red, 0.3t to green and take t from blue; alpha comes from
                // the source pixel.
                dst[i] = (src[i] & unchecked((int)0xFF000000)) | (Clamp(r + t) << 16) | (Clamp(g + t * 0.3f) << 8) | Clamp(b - t);
            }
        }

        /// <summary>
        /// 肤色权重（YCbCr 的 Cb 77-127、Cr 133-173，边缘渐变）
        /// </summary>
        private static float SkinWeight(float r, float g, float b)
        {
            // Full-range BT.601 Cb and Cr.
            float cb = 128 - 0.1687f * r - 0.3313f * g + 0.5f * b;
            float cr = 128 + 0.5f * r - 0.4187f * g - 0.0813f * b;
            // The weight is 1 only when both Cb and Cr are inside their ranges.
            return Ramp(cb, 77, 127) * Ramp(cr, 133, 173);
        }

        private static float Ramp(float v, float low, float high)
        {
            const float soft = 8;
            // 1 inside [low, high], falling linearly to 0 within 8 outside. For example, Cb 73
            // gives min(4, 62) / 8 = 0.5.
            return Math.Max(0, Math.Min(1, Math.Min(v - low + soft, high + soft - v) / soft));
        }

        /// <summary>
        /// 自引导滤波：q = mean(a)*I + mean(b)，a = var/(var+eps)，b = (1-a)*mean
        /// </summary>
        private static float[] GuidedFilter(float[] p, int width, int height, int radius, float eps)
        {
            int count = p.Length;
            float[] sq = new float[count];
            for (int i = 0; i < count; i++)
                sq[i] = p[i] * p[i];
            float[] mean = BoxBlur(p, width, height, radius);
            float[] meanSq = BoxBlur(sq, width, height, radius);
            // The squares array is reused for a once meanSq is computed.
            float[] a = sq, b = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Variance is clamped at 0 against float rounding. High variance (edges) pushes a
                // toward 1 and keeps the pixel; flat areas push a toward 0 and return the local
                // mean.
                float variance = Math.Max(0, meanSq[i] - mean[i] * mean[i]);
                a[i] = variance / (variance + eps);
                b[i] = (1 - a[i]) * mean[i];
            }
            float[] meanA = BoxBlur(a, width, height, radius);
            float[] meanB = BoxBlur(b, width, height, radius);
            for (int i = 0; i < count; i++)
                meanA[i] = meanA[i] * p[i] + meanB[i];
            return meanA;
        }

        private static int Clamp(float v)
        {
            // Rounds to the nearest integer and clamps to 0 to 255.
            return v < 0 ? 0 : v > 255 ? 255 : (int)(v + 0.5f);
        }

        protected override string _folderName
        {
            get { return "BeautyFace\\SkinWhitening"; }
        }
    }
}
