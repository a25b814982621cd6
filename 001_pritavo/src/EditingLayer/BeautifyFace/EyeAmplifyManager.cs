/*
 * Big-eye tool. Each tap warps the pixels inside a circle around the tap outward, like a convex
 * lens. The working bitmap is changed in place, and every tap is pushed as an undo step through
 * the base ProcessImage. The circle's size in display units lives in EyeAmplifyData, which the
 * base class also uses for the fading circle.
 */
using System;
using System.Windows;
using pritavo.EditingLayer.BeautifyFace;
using pritavo.Models;

namespace pritavo.AppManager
{
    /// <summary>
    /// 大眼：以点击处为中心的圆内做凸透镜放大，圆心放大最多，圆边不变
    /// </summary>
    class EyeAmplifyManager : BeautyFaceBase
    {
        //圆心处缩小取样的比例（放大 1/(1-0.3) 倍）
        private const double Strength = 0.3;
        /// <summary>
        /// Created in ShowImage; holds the diameter in display units and the circle's visibility.
        /// </summary>
        private EyeAmplifyData _eyeAmplifyData;

        public override void ShowImage()
        {
            base.ShowImage();
            _eyeAmplifyData = new EyeAmplifyData();
            // The default circle is 60 display units across.
            _eyeAmplifyData.Diameter = 60;
            _eyeAmplifyData.Visibility = Visibility.Collapsed;
            //初始化返回列表
            ClearAllFiles();
            // Saves the entry state as undo file 1 in the newly cleared folder.
            UndoSave();
        }

        /// <summary>
        /// 圆内点取原图中向圆心收缩后的位置：距离 d 处取 d·(1 - s·(1 - d²/r²))
        /// </summary>
        public void ProcessImage(Point position)
        {
            // Display-to-pixel ratio. For example, a 960-pixel image shown 480 wide gives 2, so a
            // 60-unit diameter becomes a 60-pixel radius.
            double ratio = MainWidth / ImageControlData.Width;
            double cx = position.X * ratio, cy = position.Y * ratio, radius = _eyeAmplifyData.Diameter / 2.0 * ratio, r2 = radius * radius;
            int width = MainWidth, height = MainHeight;
            // Samples are read from an untouched clone, so pixels already warped in this pass
            // don't feed into later ones.
            int[] pixels = MainBitmap.Pixels, source = (int[])pixels.Clone();
            for (int y = Math.Max(0, (int)(cy - radius)); y <= Math.Min(height - 1, (int)(cy + radius)); y++)
                for (int x = Math.Max(0, (int)(cx - radius)); x <= Math.Min(width - 1, (int)(cx + radius)); x++)
                {
                    double dx = x - cx, dy = y - cy, d2 = dx * dx + dy * dy;
                    if (d2 >= r2)
                        continue;
                    // k is 0.7 at the centre (about 1.43x magnification) and 1 at the rim, so the
                    // edge is continuous. At half the radius k = 1 - 0.3 * 0.75 = 0.775.
                    double k = 1 - Strength * (1 - d2 / r2);
                    pixels[y * width + x] = Bilinear(source, width, height, cx + dx * k, cy + dy * k);
                }
            // The base call refreshes the display and pushes the undo step.
            base.ProcessImage();
        }

        //显示圈圈
        public override void SetPosition(Point currentContact)
        {
            ShowCircle(currentContact, _eyeAmplifyData.Diameter);
        }

        //在指定位置显示当前大小的圈圈
        public override void ShowCurrentSize(Point position, int diameter)
        {
            _eyeAmplifyData.Diameter = diameter;
            // Stores the new size so later taps use it, then shows the circle at that size.
            SetPosition(position);
        }

        public EyeAmplifyData EyeAmplifyData
        {
            get { return _eyeAmplifyData; }
        }

        protected override BeautyFaceDataBase CircleData
        {
            get { return _eyeAmplifyData; }
        }

        protected override string _folderName
        {
            get { return "BeautyFace\\EyeAmplify"; }
        }
    }
}
