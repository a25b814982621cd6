/*
 * Spot-removal tool. SetPosition records the tap and shows a circle there. ProcessImage then fills
 * that disc in the working bitmap from the colours just outside it and pushes an undo step. The
 * fill is the average of a horizontal and a vertical interpolation between points on a slightly
 * larger circle, and the outer quarter of the radius blends back to the original pixels.
 */
using System;
using System.Windows;
using pritavo.Models;

namespace pritavo.EditingLayer.BeautifyFace
{
    /// <summary>
    /// 祛痘祛斑：点击处的圆形区域用圆外一圈的颜色填补（横、竖两向插值取平均），边缘渐变过渡
    /// </summary>
    public class QuDouQuBanManager : BeautyFaceBase
    {
        /// <summary>
        /// Holds the circle's diameter (display units), its magnifier copy, margin and visibility.
        /// </summary>
        private QuDouQuBanData _quDouQuBanData;
        //要去除的位置（图像控件坐标）
        private Point _position;

        public override void ShowImage()
        {
            base.ShowImage();
            _quDouQuBanData = new QuDouQuBanData();
            // The default circle is 20 display units across, and the magnifier circle is given the
            // same size.
            _quDouQuBanData.Diameter = 20;
            _quDouQuBanData.ThumbDiameter = _quDouQuBanData.Diameter;
            _quDouQuBanData.Visibility = Visibility.Collapsed;
            //初始化返回列表
            ClearAllFiles();
            // Saves the entry state as undo file 1.
            UndoSave();
        }

        public override void ProcessImage()
        {
            double ratio = MainWidth / ImageControlData.Width;
            // Uses the position stored by the last SetPosition, so SetPosition must come first;
            // position and radius are converted from display units to pixels.
            RemoveSpot(MainBitmap.Pixels, MainWidth, MainHeight, _position.X * ratio, _position.Y * ratio, _quDouQuBanData.Diameter / 2.0 * ratio);
            base.ProcessImage();
        }

        /// <summary>
        /// 圆内每点取同一行、同一列圆外两端的颜色线性插值，两者平均；0.75 半径以外逐渐保留原色
        /// </summary>
        private static void RemoveSpot(int[] pixels, int width, int height, double cx, double cy, double radius)
        {
            // The radius is at least 1.5 pixels, so even a tiny tap covers a few pixels.
            radius = Math.Max(1.5, radius);
            //取样点在圆外，不会被本次填补改写
            double outer = radius + 1.5;
            for (int y = Math.Max(0, (int)(cy - radius)); y <= Math.Min(height - 1, (int)(cy + radius)); y++)
                for (int x = Math.Max(0, (int)(cx - radius)); x <= Math.Min(width - 1, (int)(cx + radius)); x++)
                {
                    double dx = x - cx, dy = y - cy, d = Math.Sqrt(dx * dx + dy * dy);
                    if (d >= radius)
                        continue;
                    // Half-lengths of the chord of the outer circle through this row and this
                    // column; the four samples at the chord ends lie on that circle.
                    double halfX = Math.Sqrt(outer * outer - dy * dy), halfY = Math.Sqrt(outer * outer - dx * dx);
                    int left = Bilinear(pixels, width, height, cx - halfX, y), right = Bilinear(pixels, width, height, cx + halfX, y);
                    int top = Bilinear(pixels, width, height, x, cy - halfY), bottom = Bilinear(pixels, width, height, x, cy + halfY);
                    // Position of the pixel along each chord, from 0 at the left or top sample to
                    // 1 at the right or bottom one.
                    double tx = (dx + halfX) / (2 * halfX), ty = (dy + halfY) / (2 * halfY);
                    // keep is 0 inside 0.75 of the radius and rises to 1 at the rim. For example,
                    // radius 8 and distance 7 give (7 - 6) / 2 = 0.5.
                    double keep = Math.Max(0, Math.Min(1, (d - 0.75 * radius) / (0.25 * radius)));
                    // Alpha is taken from the original pixel; only bits 0 to 23 are refilled.
                    int i = y * width + x, result = pixels[i] & unchecked((int)0xFF000000);
                    for (int shift = 0; shift <= 16; shift += 8)
                    {
                        double fill = (Lerp(left, right, tx, shift) + Lerp(top, bottom, ty, shift)) / 2;
                        // Moves the fill toward the original channel by keep, then rounds.
                        result |= (int)(fill + (((pixels[i] >> shift) & 0xFF) - fill) * keep + 0.5) << shift;
                    }
                    pixels[i] = result;
                }
        }

        /// <summary>
        /// Linear interpolation of one 8-bit field selected by shift.
        /// </summary>
        private static double Lerp(int a, int b, double t, int shift)
        {
            return ((a >> shift) & 0xFF) * (1 - t) + ((b >> shift) & 0xFF) * t;
        }

        public override void SetPosition(Point currentContact)
        {
            // Stored for the next ProcessImage.
            _position = currentContact;
            ShowCircle(currentContact);
        }

        //显示圈圈
        private void ShowCircle(Point position)
        {
            _quDouQuBanData.Margin = new Thickness(position.X - _quDouQuBanData.Diameter / 2.0, position.Y - _quDouQuBanData.Diameter / 2.0, 0, 0);
            _quDouQuBanData.Visibility = Visibility.Visible;
        }

        public override void ClearOrbit()
        {
            _quDouQuBanData.Visibility = Visibility.Collapsed;
        }

        //在指定位置显示当前大小的圈圈
        public override void ShowCurrentSize(Point position, int diameter)
        {
            _quDouQuBanData.Diameter = diameter;
            // The magnifier circle is kept the same size as the main circle.
            _quDouQuBanData.ThumbDiameter = diameter;
            ShowCircle(position);
        }

        public QuDouQuBanData QuDouQuBanData
        {
            get { return _quDouQuBanData; }
        }

        protected override string _folderName
        {
            get { return "BeautyFace\\QuDouQuBan"; }
        }
    }
}
