/*
 * Dark-circle tool. SetFirstPoint and SetPosition record the finger's path twice: as display
 * segments in LineGroup for drawing, and in ThumbLineGroup for the mask. ProcessImage renders
 * ThumbLineGroup into a feathered mask, crops the painted box plus a margin, and raises the
 * blurred brightness of painted pixels toward that of nearby unpainted, non-dark skin. It then
 * writes the crop back and pushes an undo step. ClearOrbit empties both paths between strokes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using pritavo.EditingLayer.BeautifyFace;
using pritavo.Models;

namespace pritavo
{
    /// <summary>
    /// 去黑眼圈：涂抹的区域内，把低频的明暗（黑眼圈）提到周围未涂抹皮肤的水平，保留细节纹理；只提亮，不变暗
    /// </summary>
    public class RemoveBlackEyeManager : BeautyFaceBase
    {
        //提亮程度
        private const float Strength = 0.85f;
        /// <summary>
        /// Holds the overlay opacity, circle and magnifier sizes and margins, and visibility.
        /// </summary>
        private RemoveBlackEyeData _removeBlackEyeData;
        //手指轨迹
        private Point _prevPoint;

        public override void ShowImage()
        {
            base.ShowImage();
            _removeBlackEyeData = new RemoveBlackEyeData();
            // The stroke overlay is drawn at 40% opacity; the brush is 30 display units wide by
            // default.
            _removeBlackEyeData.Opacity = 0.4d;
            _removeBlackEyeData.Diameter = 30;
            _removeBlackEyeData.ThumbDiameter = _removeBlackEyeData.Diameter;
            _removeBlackEyeData.EllipseVisibility = Visibility.Collapsed;
            //初始化返回列表
            ClearAllFiles();
            // Saves the entry state as undo file 1.
            UndoSave();
        }

        public override void ProcessImage()
        {
            double ratio = MainWidth / ImageControlData.Width;
            // Stroke width in pixels. lowRadius is a quarter of it and surroundRadius the whole of
            // it; for example, 60 gives 15 and 60.
            double thickness = ratio * _removeBlackEyeData.ThumbDiameter;
            int lowRadius = Math.Max(1, (int)(thickness / 4)), surroundRadius = Math.Max(2, (int)thickness);
            float[] mask = GetMask(ratio, thickness, out Rect area);
            // If nothing was painted the area is empty, and the method returns without changing
            // pixels or adding an undo step.
            if (area.Width <= 0)
                return;
            //只处理涂抹范围及其周围
            int left = Math.Max(0, (int)area.X - surroundRadius), top = Math.Max(0, (int)area.Y - surroundRadius);
            int width = Math.Min(MainWidth, (int)(area.X + area.Width) + surroundRadius) - left, height = Math.Min(MainHeight, (int)(area.Y + area.Height) + surroundRadius) - top;
            int[] pixels = new int[width * height];
            float[] partMask = new float[width * height];
            for (int y = 0; y < height; y++)
            {
                // Copies the rows of the crop out of the image and the mask; after RemoveShade
                // they are copied back into the same rows.
                Array.Copy(MainBitmap.Pixels, (top + y) * MainWidth + left, pixels, y * width, width);
                Array.Copy(mask, (top + y) * MainWidth + left, partMask, y * width, width);
            }
            RemoveShade(pixels, width, height, partMask, lowRadius, surroundRadius);
            for (int y = 0; y < height; y++)
                Array.Copy(pixels, y * width, MainBitmap.Pixels, (top + y) * MainWidth + left, width);
            base.ProcessImage();
        }

        /// <summary>
        /// 把 ThumbLineGroup 的轨迹按图像大小画成白色蒙版（边缘羽化），area 为涂抹范围
        /// </summary>
        private float[] GetMask(double ratio, double thickness, out Rect area)
        {
            // An off-screen black canvas the size of the image in pixels, so the stroke is drawn
            // at full resolution.
            Canvas canvas = new Canvas() { Width = MainWidth, Height = MainHeight, Background = new SolidColorBrush(Colors.Black) };
            GeometryGroup pathData = new GeometryGroup();
            // Each recorded segment is scaled from display units to pixels; the path uses round
            // caps, so the ends and joins are filled.
            foreach (LineGeometry geo in ThumbLineGroup.Children)
                pathData.Children.Add(new LineGeometry() { StartPoint = new Point(ratio * geo.StartPoint.X, ratio * geo.StartPoint.Y), EndPoint = new Point(ratio * geo.EndPoint.X, ratio * geo.EndPoint.Y) });
            canvas.Children.Add(new Path()
            {
                Stroke = new SolidColorBrush(Colors.White),
                StrokeThickness = thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = pathData,
            });
            // Rendering the canvas into a WriteableBitmap gives the mask pixels.
            int[] pixels = new WriteableBitmap(canvas, null).Pixels;
            float[] mask = new float[pixels.Length];
            int left = MainWidth, top = MainHeight, right = -1, bottom = -1;
            for (int i = 0; i < pixels.Length; i++)
            {
                // The blue byte / 255 is the stroke coverage, with anti-aliased edges giving
                // values between 0 and 1.
                mask[i] = (pixels[i] & 0xFF) / 255f;
                if (mask[i] <= 0)
                    continue;
                // Grows the bounding box of every covered pixel.
                int x = i % MainWidth, y = i / MainWidth;
                left = Math.Min(left, x); right = Math.Max(right, x); top = Math.Min(top, y); bottom = Math.Max(bottom, y);
            }
            area = right < 0 ? new Rect() : new Rect(left, top, right - left + 1, bottom - top + 1);
            // The mask is feathered with a box blur of radius thickness / 6 (at least 1); area is
            // the unblurred box.
            return BoxBlur(mask, MainWidth, MainHeight, Math.Max(1, (int)(thickness / 6)));
        }

        /// <summary>
        /// 低频 L = 小半径均值；周围 S = 大半径内未涂抹皮肤的均值。S 比 L 亮时，c += m·k·(S - L)，但不超过 S
        /// </summary>
        private static void RemoveShade(int[] pixels, int width, int height, float[] mask, int lowRadius, int surroundRadius)
        {
            int count = width * height;
            float[] outside = new float[count], luma = new float[count];
            float[][] low = new float[3][], surround = new float[3][];
            float paintedSum = 0, paintedWeight = 0;
            for (int i = 0; i < count; i++)
            {
                // BT.601 luma of each pixel, with a mask-weighted total for the painted-area mean
                // that follows.
                luma[i] = 0.299f * ((pixels[i] >> 16) & 0xFF) + 0.587f * ((pixels[i] >> 8) & 0xFF) + 0.114f * (pixels[i] & 0xFF);
                paintedSum += mask[i] * luma[i];
                paintedWeight += mask[i];
            }
            //比涂抹处平均暗一半以上的是眼睛：不算进周围皮肤，也不提亮
            float eyeLevel = paintedSum / paintedWeight / 2;
            for (int i = 0; i < count; i++)
                outside[i] = luma[i] < eyeLevel ? 0 : 1 - mask[i];
            // Local share of skin weight in the surround window; it later divides the blurred sums
            // to give a weighted mean.
            float[] outsideMean = BoxBlur(outside, width, height, surroundRadius);
            for (int ch = 0; ch < 3; ch++)
            {
                float[] channel = new float[count], masked = new float[count];
                for (int i = 0; i < count; i++)
                {
                    // ch 0, 1, 2 are red, green and blue (shifts 16, 8, 0).
                    channel[i] = (pixels[i] >> (16 - ch * 8)) & 0xFF;
                    masked[i] = channel[i] * outside[i];
                }
                low[ch] = BoxBlur(channel, width, height, lowRadius);
                surround[ch] = BoxBlur(masked, width, height, surroundRadius);
            }
            float[] shift = new float[3];
            for (int i = 0; i < count; i++)
            {
                // Skips unpainted pixels, pixels with under 1% skin in their surround window, and
                // eye-dark pixels.
                if (mask[i] <= 0 || outsideMean[i] < 0.01f || luma[i] < eyeLevel)
                    continue;
                for (int ch = 0; ch < 3; ch++)
                    shift[ch] = surround[ch][i] / outsideMean[i] - low[ch][i];
                // Only a positive luma gap is applied, so the tool never darkens.
                if (0.299f * shift[0] + 0.587f * shift[1] + 0.114f * shift[2] <= 0)
                    continue;
                // Each channel is kept between 0 and alpha, the range of a premultiplied pixel.
                int a = (pixels[i] >> 24) & 0xFF, result = pixels[i] & unchecked((int)0xFF000000);
                for (int ch = 0; ch < 3; ch++)
                {
                    float c = (pixels[i] >> (16 - ch * 8)) & 0xFF;
                    //提到周围皮肤的水平为止，不超过它
                    c = Math.Min(c + mask[i] * Strength * shift[ch], Math.Max(c, surround[ch][i] / outsideMean[i]));
                    result |= (int)Math.Max(0, Math.Min(a, c + 0.5f)) << (16 - ch * 8);
                }
                pixels[i] = result;
            }
        }

        //设置第一个点
        public override void SetFirstPoint(Point firstPoint)
        {
            // Starts a stroke; the next SetPosition draws from here.
            _prevPoint = firstPoint;
            _removeBlackEyeData.Visibility = Visibility.Visible;
        }

        //得到手指下一个位置
        public override void SetPosition(Point currentContact)
        {
            // LineGroup and ThumbLineGroup must be assigned before the first stroke;
            // ThumbLineGroup is the only source for the mask.
            ThumbLineGroup.Children.Add(new LineGeometry() { StartPoint = _prevPoint, EndPoint = currentContact });
            ShowOrbit(currentContact);
        }

        //显示圈圈和轨迹
        private void ShowOrbit(Point position)
        {
            _removeBlackEyeData.Margin = new Thickness(position.X - _removeBlackEyeData.Diameter / 2, position.Y - _removeBlackEyeData.Diameter / 2, 0, 0);
            // The magnifier circle uses the same margin as the main circle.
            _removeBlackEyeData.ThumbMargin = _removeBlackEyeData.Margin;
            _removeBlackEyeData.EllipseVisibility = Visibility.Visible;
            LineGroup.Children.Add(new LineGeometry() { StartPoint = _prevPoint, EndPoint = position });
            _removeBlackEyeData.Visibility = Visibility.Visible;
            // Moves the stroke's end forward so that the next segment joins this one.
            _prevPoint = position;
        }

        public override void ClearOrbit()
        {
            LineGroup.Children.Clear();
            ThumbLineGroup.Children.Clear();
            _removeBlackEyeData.EllipseVisibility = Visibility.Collapsed;
            _removeBlackEyeData.Visibility = Visibility.Collapsed;
        }

        //显示指定大小的圈圈
        public override void ShowCurrentSize(Point position, int diameter)
        {
            _removeBlackEyeData.Diameter = diameter;
            _removeBlackEyeData.ThumbDiameter = diameter;
            // Restarts the stroke at position. ShowOrbit then adds a zero-length segment to
            // LineGroup only, so the mask is not changed.
            SetFirstPoint(position);
            ShowOrbit(position);
        }

        public RemoveBlackEyeData RemoveBlackEyeData
        {
            get { return _removeBlackEyeData; }
        }

        /// <summary>
        /// Segments drawn on screen; ClearOrbit empties it between strokes.
        /// </summary>
        public GeometryGroup LineGroup { get; set; }

        public GeometryGroup ThumbLineGroup { get; set; }

        protected override string _folderName
        {
            get { return "BeautyFace\\RemoveBlackEye"; }
        }
    }
}
