/*
 * Implements the thin-face liquify tool. A touch sets a start point and each move updates the end
 * point. ProcessImage then pushes the bitmap pixels inside a circle along that drag before passing
 * on to the base class. Touch points stay in image-control coordinates and are scaled to bitmap
 * pixels only at processing time. The ThinFaceData instance carries the circle diameter and arrow
 * endpoints for the overlay and is handed to the base through CircleData. ShowImage must run
 * first, because it creates that instance and every other member reads it.
 */
using System;
using System.Windows;
using pritavo.EditingLayer.BeautifyFace;
using pritavo.Models;

namespace pritavo.AppManager
{
    /// <summary>
    /// 瘦脸：手指从起点推到终点，圆内的像素随之推动（液化），越靠近圆心移动越多，圆边不动
    /// </summary>
    public class ThinFaceManager : BeautyFaceBase
    {
        private ThinFaceData _thinFaceData;
        //推动的起点和终点（图像控件坐标）
        private Point _startPoint;
        private Point _endPoint;

        public override void ShowImage()
        {
            base.ShowImage();
            // A new data object for each image resets the brush diameter to 80 and hides the
            // overlay.
            _thinFaceData = new ThinFaceData();
            _thinFaceData.Diameter = 80;
            _thinFaceData.Visibility = Visibility.Collapsed;
            //初始化返回列表
            ClearAllFiles();
            UndoSave();
        }

        public override void ProcessImage()
        {
            // A tap without a drag leaves both points equal, so nothing is pushed and
            // base.ProcessImage is skipped.
            if (_startPoint == _endPoint)
                return;
            // Converts control coordinates to bitmap pixels. For example, a 1248-pixel-wide bitmap
            // shown 480 wide gives 2.6, so the 80 diameter becomes a radius of 104 pixels.
            double ratio = MainWidth / ImageControlData.Width;
            Push(MainBitmap.Pixels, MainWidth, MainHeight, _startPoint.X * ratio, _startPoint.Y * ratio,
                (_endPoint.X - _startPoint.X) * ratio, (_endPoint.Y - _startPoint.Y) * ratio, _thinFaceData.Diameter / 2.0 * ratio);
            base.ProcessImage();
        }

        /// <summary>
        /// 逆向映射：圆内点 x 取原图 x - f·m 处的颜色，f = ((r²-d²)/(r²-d²+|m|²))²，d 为到圆心的距离
        /// </summary>
        private static void Push(int[] pixels, int width, int height, double cx, double cy, double mx, double my, double radius)
        {
            // Samples are read from an unmodified copy, so a pixel written here never feeds a
            // later one and the result does not depend on loop order.
            int[] source = (int[])pixels.Clone();
            double r2 = radius * radius, m2 = mx * mx + my * my;
            // The loop bounds clip the circle's bounding box to the image, so a circle near an
            // edge stays inside the array.
            for (int y = Math.Max(0, (int)(cy - radius)); y <= Math.Min(height - 1, (int)(cy + radius)); y++)
                for (int x = Math.Max(0, (int)(cx - radius)); x <= Math.Min(width - 1, (int)(cx + radius)); x++)
                {
                    double d2 = (x - cx) * (x - cx) + (y - cy) * (y - cy);
                    if (d2 >= r2)
                        continue;
                    // With r=40 and a move of (30,0), r2=1600 and m2=900. At the centre
                    // f=(1600/2500)²≈0.41, so the pixel is read from about 12 pixels behind.
                    // Toward the rim f falls to 0 and the edge does not move.
                    double f = (r2 - d2) / (r2 - d2 + m2);
                    f *= f;
                    pixels[y * width + x] = Bilinear(source, width, height, x - f * mx, y - f * my);
                }
        }

        //设置第一个点
        public override void SetFirstPoint(Point firstPoint)
        {
            // Both points start equal, so a release without movement is a no-op in ProcessImage.
            _startPoint = _endPoint = firstPoint;
            ShowCircle(firstPoint);
        }

        //手指当前位置
        public override void SetPosition(Point currentContact)
        {
            _endPoint = currentContact;
            // Only the arrow end follows the finger; its start stays where ShowCircle placed it.
            _thinFaceData.EndPoint = currentContact;
        }

        //显示圈圈和箭头
        private void ShowCircle(Point position)
        {
            _thinFaceData.StartPoint = _thinFaceData.EndPoint = position;
            ShowCircle(position, _thinFaceData.Diameter);
        }

        public override void ClearOrbit()
        {
            _thinFaceData.Visibility = Visibility.Collapsed;
        }

        //在指定位置显示当前大小的圈圈
        public override void ShowCurrentSize(Point position, int diameter)
        {
            // Diameter is set before ShowCircle because ShowCircle reads it to size the circle.
            _thinFaceData.Diameter = diameter;
            ShowCircle(position);
        }

        public ThinFaceData ThinFaceData
        {
            get { return _thinFaceData; }
        }

        /// <summary>
        /// The base class works on the same instance that the ThinFaceData property exposes, so
        /// changes from either side reach the overlay.
        /// </summary>
        protected override BeautyFaceDataBase CircleData
        {
            get { return _thinFaceData; }
        }

        protected override string _folderName
        {
            get { return "BeautyFace\\ThinFace"; }
        }
    }
}
