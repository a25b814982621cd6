/*
 * Reads a binary layout template that gives a canvas size and, for each photo slot, a base
 * rectangle plus ranges for offset, rotation and scale. It picks random values inside those ranges
 * and composes bordered, rotated photos over a background into one bitmap.
 * ResetAllImageRectWithFile must run first, because it fills the slot list, the canvas size and
 * the index sequence that GetImageRectWithIndex, the rotation and zoom getters, Count and
 * GetResultImage read. GetResultImage frames each photo with AddBorder, resizes it to its slot,
 * rotates it about its centre and renders the canvas. ResetBackImage is a static helper that
 * decodes a JPEG and turns it by its EXIF orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using ExifLib;
using System.IO.IsolatedStorage;


namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// Holds one loaded layout at a time; each successful load clears the previous slots and
    /// replaces the canvas size and index sequence.
    /// </summary>
    public class CImageFreePuzzle
    {
#region 自由拼图功能相关变量        
        /// <summary>
        /// Used only by ResetImage, where it is multiplied by that method's scale factor.
        /// </summary>
        const int MT_FREE_PUZZLE_BORDER_WIDTH = 10;//每张图片的边框像素大小
        /// <summary>
        /// One entry per slot, in file order; each holds the randomized and scaled rectDraw, a
        /// rotation in degrees and the scale factor chosen for it.
        /// </summary>
        List<FreePuzzleStruct> _vecFree = new List<FreePuzzleStruct>();
        /// <summary>
        /// Canvas size of the composed result; it keeps these defaults until a layout loads, then
        /// takes the file's values times dRat.
        /// </summary>
        int _nResultWidth = 640, _nResultHeight = 896;
        /// <summary>
        /// Maps a display index to a slot in _vecFree and is set to the identity order on each
        /// load. GetImageRectWithIndex reads through it, while the rotation and zoom getters and
        /// GetResultImage's default rotation index _vecFree directly, so any reordering here moves
        /// rectangles but not their rotations.
        /// </summary>
        int[] _pArrSeq;
        #endregion
#region 自由拼图功能相关操作
        /// <summary>
        /// Returns false for a null or empty path, a null stream, a file of 56 bytes or less, or a
        /// signature mismatch, and true once every slot record has been read. dRat scales every
        /// coordinate taken from the file. blocal picks the app package when true and isolated
        /// storage when false.
        /// </summary>
        public bool ResetAllImageRectWithFile(string path,double dRat=0.5,bool blocal=true)
        {
            if (path == null || path.Length<=0)
            {
                return false;
            }
            Stream fs=null;
            // Package files are opened through the XNA title container; other paths go through the
            // isolated-storage helper.
            if (blocal)
            {
                fs=Microsoft.Xna.Framework.TitleContainer.OpenStream(path);
            }
            else
            {
                fs = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);
            }
            if (fs==null)
            {
                return false;
            }
            // Too short to hold the header read below, so the method gives up before seeking.
            if (fs.Length<=56 )
            {
                fs.Close();
                return false;
            }
            // The template is recognised by five fixed bytes at offset 12; any other content is
            // rejected.
            fs.Seek(12, SeekOrigin.Begin);
            byte[] nBuffer = new byte[5];
            fs.Read(nBuffer, 0, 5);
            if (nBuffer[0] != 0x4D || nBuffer[1] != 0x5A || nBuffer[2] != 0x59 || nBuffer[3] != 0x50 || nBuffer[4] != 0x54)
            {
                fs.Close();
                return false;
            }

            // After the signature the position is 17, so this skip lands at 32. The next reads are
            // a discarded 4-byte type field (32), the slot count (36), the canvas width (40) and
            // the canvas height (44).
            fs.Seek(15, SeekOrigin.Current);
            byte[] nLenBuffer = new byte[4];
            //判断数据类型 1:"ImageRect" 2:jpgdata
            fs.Read(nLenBuffer, 0, 4);
            //读取图片个数
            int nTotal=0;
            fs.Read(nLenBuffer, 0, 4);
            // Integers are decoded in the platform's byte order, four bytes each, from the reused
            // buffer.
            nTotal=BitConverter.ToInt32(nLenBuffer, 0);
            //读取画布宽度
            fs.Read(nLenBuffer, 0, 4);
            // Example: a stored width of 1280 with dRat 0.5 becomes 640; the cast truncates any
            // fraction.
            _nResultWidth = (int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);
            //读取画布高度
            fs.Read(nLenBuffer, 0, 4);
            _nResultHeight = (int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);

            // Skips 8 bytes from 48, so slot records begin at offset 52.
            fs.Seek(8, SeekOrigin.Current);
            _vecFree.Clear();
            Random rndom = new Random();
            // Each record is 56 bytes: four rectangle ints (16), three min/max int pairs (24), two
            // floats (8) and 8 skipped bytes.
            for (int i = 0; i < nTotal; ++i)
            {
                FreePuzzleStruct FreeStruct = new FreePuzzleStruct();
                int nMin=0,nMax=0;
                //图片矩形
                //X
                fs.Read(nLenBuffer, 0, 4);
                // The base rectangle is scaled by dRat and truncated to whole units before the
                // random offsets are added.
                FreeStruct.rectDraw.X= (int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);
                //Y
                fs.Read(nLenBuffer, 0, 4);
                FreeStruct.rectDraw.Y=(int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);
                //Width
                fs.Read(nLenBuffer, 0, 4);
                FreeStruct.rectDraw.Width = (int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);
                //Height
                fs.Read(nLenBuffer, 0, 4);
                FreeStruct.rectDraw.Height = (int)(BitConverter.ToInt32(nLenBuffer, 0) * dRat);
                //Rate
                double dRate = 0;
                fs.Read(nLenBuffer, 0, 4);
                nMin = System.BitConverter.ToInt32(nLenBuffer, 0);
                fs.Read(nLenBuffer, 0, 4);
                nMax = System.BitConverter.ToInt32(nLenBuffer, 0);
                // Random.Next excludes the upper bound, so a pair of -10 and 10 yields -10 to 9,
                // and equal bounds yield exactly that value. The offset is added unscaled by dRat.
                dRate = rndom.Next(nMin, nMax);
                FreeStruct.rectDraw.X += dRate;
                fs.Read(nLenBuffer, 0, 4);
                nMin = System.BitConverter.ToInt32(nLenBuffer, 0);
                fs.Read(nLenBuffer, 0, 4);
                nMax = System.BitConverter.ToInt32(nLenBuffer, 0);
                dRate = rndom.Next(nMin, nMax);
                FreeStruct.rectDraw.Y += dRate;
                //Rotation 图片旋转角度//正数为顺时针角度数值，负数为逆时针角度值。
                fs.Read(nLenBuffer, 0, 4);
                nMin = System.BitConverter.ToInt32(nLenBuffer, 0);
                fs.Read(nLenBuffer, 0, 4);
                nMax = System.BitConverter.ToInt32(nLenBuffer, 0);
                // Rotation is drawn the same way, as whole degrees between the pair's bounds with
                // the maximum excluded.
                dRate = rndom.Next(nMin, nMax);
                FreeStruct.dRotation = dRate;
                //缩放比例
                fs.Read(nLenBuffer, 0, 4);
                // The scale bounds are stored as 4-byte floats rather than ints.
                double dRatMin = BitConverter.ToSingle(nLenBuffer,0);
                fs.Read(nLenBuffer, 0, 4);
                double dRatMax = BitConverter.ToSingle(nLenBuffer, 0);
                // Interpolates linearly between the bounds: with 0.8 and 1.2 and NextDouble 0.25
                // the factor is 0.9.
                dRatMax = dRatMin + (dRatMax - dRatMin) * rndom.NextDouble();
                FreeStruct.dRat = dRatMax;
                double dWidth = FreeStruct.rectDraw.Width * dRatMax;
                double dHeight = FreeStruct.rectDraw.Height * dRatMax;
                // Shifting by half the size change keeps the rectangle's centre fixed. Example:
                // width 200 scaled by 0.9 becomes 180, so X moves right by 10.
                FreeStruct.rectDraw.X += (FreeStruct.rectDraw.Width - dWidth) / 2;
                FreeStruct.rectDraw.Y += (FreeStruct.rectDraw.Height - dHeight) / 2;
                FreeStruct.rectDraw.Width = dWidth;
                FreeStruct.rectDraw.Height = dHeight;
                
                // Skips the last 8 bytes of the record so the next read starts on the next slot.
                fs.Seek(8, SeekOrigin.Current);

                _vecFree.Add(FreeStruct);
            }
            // The identity sequence makes display index i refer to slot i.
            _pArrSeq=new int[nTotal];
            for (int i = 0; i < _pArrSeq.Length; ++i )
            {
                _pArrSeq[i] = i;
            }
            fs.Close();
            return true;
        }
        /// <summary>
        /// A null stream yields an empty 0x0 bitmap. Otherwise the EXIF orientation is mapped to 0,
        /// 90, 180 or 270 degrees, the image is decoded and rotated only when the angle is
        /// non-zero. Orientations not listed in the switch leave the angle at 0.
        /// </summary>
        public static WriteableBitmap ResetBackImage(Stream FileStream,bool bRotate=true)
        {
            if (FileStream==null)
            {
                return new WriteableBitmap(0,0);
            }
            // Rewinds so the EXIF reader parses from the start of the file even if the caller has
            // already read from it.
            FileStream.Position = 0;
            ExifLib.JpegInfo info=ExifLib.ExifReader.ReadJpeg(FileStream, "undefine");
            int nDt=0;
            switch (info.Orientation)
            {
                case ExifOrientation.Undefined:
                case ExifOrientation.TopLeft:
                    nDt=0;
                    break;
                case ExifOrientation.TopRight:
                    nDt = 90;
                    break;
                case ExifOrientation.BottomRight:
                    nDt = 180;
                    break;
                case ExifOrientation.BottomLeft:
                    nDt = 270;
                    break;
            }
            BitmapImage ResultImage = new BitmapImage();
            if (ResultImage != null)
            {
                // The EXIF reader leaves the stream part-way through the file, so it is rewound again.
                FileStream.Position = 0;
                ResultImage.SetSource(FileStream);
                WriteableBitmap BackBackImage = ResultImage.ToWriteableBimtapEx();
                if (nDt > 0)
                {
                    // RotateFlip returns a new bitmap, so the result replaces the unrotated one.
                    BackBackImage = BackBackImage.RotateFlip(nDt);
                }
                return BackBackImage;
            }
            return new WriteableBitmap(0,0);
        }
        /// <summary>
        /// Returns a rectangle with the Width:Height aspect ratio, centred on the slot and fitting
        /// inside it. Dividing by the larger of the two ratios shrinks the box until both sides
        /// fit. Example: slot 200x100 at (0,0) and a 400x400 image give ratios 2 and 4, so dw is 4
        /// and the result is 100x100 at (50,0). An out-of-range index gives an empty rectangle at
        /// the origin.
        /// </summary>
        public Rect GetImageRectWithIndex(int nIndex,int Width,int Height)
        {
            Rect rect = new Rect(0, 0, 0, 0);
            if (nIndex < 0 || nIndex >= _vecFree.Count)
            {
                return rect;
            }
            // The slot is chosen through _pArrSeq, while the bounds check uses the slot count.
            rect = _vecFree[_pArrSeq[nIndex]].rectDraw;
            double dwRatW = (double)Width / rect.Width;
            double dwRatH = (double)Height / rect.Height;
            double dw;
            if (dwRatW > dwRatH)
            {
                dw = dwRatW;
            }
            else
            {
                dw = dwRatH;
            }
            // The slot's centre is saved before the size changes so the new rectangle can be
            // centred on it.
            double x1 = rect.X + rect.Width * 0.5;
            double y1 = rect.Y + rect.Height * 0.5;
            rect.Width = Width / dw;
            rect.Height = Height / dw;
            rect.X = x1 - rect.Width / 2;
            rect.Y = y1 - rect.Height / 2;
            return rect;
        }
        //根据index获取图片旋转角度
        public double GetImageRotationWithIndex(int nIndex)
        {
            // An out-of-range index returns 0 degrees. The slot is read directly from _vecFree
            // without going through _pArrSeq.
            if (nIndex < 0 || nIndex >= _vecFree.Count)
            {
                return 0;
            }
            return _vecFree[nIndex].dRotation;
        }
        /// <summary>
        /// Returns the scale factor picked during the load, or 0 for an out-of-range index.
        /// </summary>
        public double GetImageZoomWithIndex(int nIndex)
        {
            if (nIndex < 0 || nIndex >= _vecFree.Count)
            {
                return 0;
            }
            return _vecFree[nIndex].dRat;
        }
        /// <summary>
        /// Draws every photo in arrImage onto a canvas of the loaded layout size. Null arrRect or
        /// arrRotation makes it use the slot rectangles and rotations from the last load. Non-null
        /// arrays must be at least as long as arrImage, and without a loaded layout the defaults
        /// are 640x896.
        /// </summary>
        public WriteableBitmap GetResultImage(BitmapSource backImage, BitmapSource[] arrImage, Rect[] arrRect, double[] arrRotation)
        {
            Canvas ResultCanvas = new Canvas();
            ResultCanvas.Width = _nResultWidth;
            ResultCanvas.Height = _nResultHeight;
            // With no background image the canvas is filled plain opaque white.
            if (backImage == null)
            {
                ResultCanvas.Arrange(new Rect(0, 0, ResultCanvas.Width, ResultCanvas.Height));
                ResultCanvas.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
            else
            {
                ImageBrush backImageBrush = new ImageBrush();
                backImageBrush.ImageSource = backImage;
                // UniformToFill covers the whole canvas and crops whatever overflows, so the
                // background keeps its aspect ratio.
                backImageBrush.Stretch = Stretch.UniformToFill;
                ResultCanvas.Background = backImageBrush;
            }
            int total = arrImage.Length;
            for (int i = 0; i < total; ++i)
            {
                //布局
                Rectangle rectangleBack = new Rectangle();
                if (arrRect != null)
                {
                    rectangleBack.Width = arrRect[i].Width;//将图片大小设置为指定大小（去掉边框,真正宽高）
                    rectangleBack.Height = arrRect[i].Height;
                    rectangleBack.Margin = new Thickness(arrRect[i].X, arrRect[i].Y, 0, 0);//布局所在位置
                }
                else
                {
                    // Fits the photo's pixel aspect ratio into its slot, centred on the slot.
                    Rect rect = GetImageRectWithIndex(i, arrImage[i].PixelWidth, arrImage[i].PixelHeight);
                    rectangleBack.Width = rect.Width;
                    rectangleBack.Height = rect.Height;
                    rectangleBack.Margin = new Thickness(rect.X, rect.Y, 0, 0);
                }

                //设置布局填充
                WriteableBitmap image = AddBorder(arrImage[i]);
                // The bordered image is 34 px larger in each direction than the photo, and it is
                // resized to the rectangle's size truncated to whole pixels.
                image = image.ResizeEx((int)rectangleBack.Width, (int)rectangleBack.Height);
                ImageBrush backBrush = new ImageBrush();
                backBrush.Stretch = Stretch.UniformToFill;
                backBrush.ImageSource = image;
                rectangleBack.Fill = backBrush;

                // RotateTransform centres are relative to the element, so half the width and
                // height rotate each photo about its own middle.
                RotateTransform r = new RotateTransform();
                if (arrRotation != null)
                {
                    r.Angle = arrRotation[i];
                }
                else
                {
                    r.Angle = _vecFree[i].dRotation;
                }
                r.CenterX = rectangleBack.Width * 0.5;
                r.CenterY = rectangleBack.Height * 0.5;
                rectangleBack.RenderTransform = r;
                // Children are added in slot order, so later slots are drawn over earlier ones.
                ResultCanvas.Children.Add(rectangleBack);//添加到画布
            }
            // Renders the canvas and its children into a bitmap of the canvas size.
            return new WriteableBitmap(ResultCanvas, null);
        }
        /// <summary>
        /// Builds a framed copy of pImage scaled by dRat, with shadow edges and corners around a
        /// white card. Example at dRat 1: shadow 6, extension 8, border 34, and the photo sits at
        /// 16,16, the same values AddBorder uses.
        /// </summary>
        WriteableBitmap ResetImage(BitmapSource pImage, double dRat)
        {
            //阴影宽度
            int nShadowWidth = (int)(MT_FREE_PUZZLE_BORDER_WIDTH * 0.6 * dRat);
            //阴影延展宽度
            int nShadowWidthEx = (int)(8 * dRat);
            int nBorder = (int)(20 * dRat + nShadowWidth + nShadowWidthEx);
            int w = (int)(pImage.PixelWidth * dRat);
            int h = (int)(pImage.PixelHeight * dRat);
            int nFinalW = w + nBorder;
            int nFinalH = h + nBorder;
            Canvas cvsOutput = new Canvas();
            cvsOutput.Width = nFinalW;
            cvsOutput.Height = nFinalH;
            // The canvas is laid out at its full size before it is rendered.
            cvsOutput.Arrange(new Rect(0, 0, cvsOutput.Width, cvsOutput.Height));
            cvsOutput.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            ImageBrush backBrush = new ImageBrush();

            //阴影
            //上
            double nShadowWidth2 = 15 * dRat;
            // Edge strips are 15*dRat thick, and the top and bottom ones span the width minus the
            // two corner squares.
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            BitmapImage shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_t.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            var rectBorder = new Rectangle();//边框
            rectBorder.Margin = new Thickness(nShadowWidth2, 0, 0, 0);
            rectBorder.Width = nFinalW - nShadowWidth2 * 2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);
            //下
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_b.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            // The bottom strip starts one strip thickness above the canvas's lower edge.
            rectBorder.Margin = new Thickness(nShadowWidth2, nFinalH - nShadowWidth2, 0, 0);
            rectBorder.Width = nFinalW - nShadowWidth2 * 2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);
            //左
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_l.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            rectBorder.Margin = new Thickness(0, nShadowWidth2, 0, 0);
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nFinalH - nShadowWidth2 * 2;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);
            //右
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_r.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            // The right strip sits one thickness in from the right edge, between the top and
            // bottom corners.
            rectBorder.Margin = new Thickness(nFinalW - nShadowWidth2, nShadowWidth2, 0, 0);
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nFinalH - nShadowWidth2 * 2;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);
            //左上
            backBrush = new ImageBrush();
            // Corner images fill squares of the strip thickness, so they meet the ends of the edge
            // strips.
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_lt.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Margin = new Thickness(0, 0, 0, 0);
            cvsOutput.Children.Add(rectBorder);
            //左下
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_lb.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Margin = new Thickness(0, nFinalH - nShadowWidth2, 0, 0);
            cvsOutput.Children.Add(rectBorder);
            //右上
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_rt.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Margin = new Thickness(nFinalW - nShadowWidth2, 0, 0, 0);
            cvsOutput.Children.Add(rectBorder);
            //右下
            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_rb.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth2;
            rectBorder.Height = nShadowWidth2;
            rectBorder.Margin = new Thickness(nFinalW - nShadowWidth2, nFinalH - nShadowWidth2, 0, 0);
            cvsOutput.Children.Add(rectBorder);
            //布局填充
            backBrush = new ImageBrush();
            // The photo is added last so it is drawn over the white fill and the shadows, inset by
            // the scaled border plus the shadow width.
            backBrush.Stretch = Stretch.UniformToFill;
            backBrush.ImageSource = pImage;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = w;
            rectBorder.Height = h;
            rectBorder.Margin = new Thickness(MT_FREE_PUZZLE_BORDER_WIDTH * dRat + nShadowWidth, MT_FREE_PUZZLE_BORDER_WIDTH * dRat + nShadowWidth, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            return new WriteableBitmap(cvsOutput, null);
        }
        /// <summary>
        /// Puts pImage on a canvas 34 px larger in each direction, over a white card with 15-px
        /// shadow edges and corners. Example: a 100x80 photo gives 134x114. The card starts at
        /// (6,8) and is 14 px smaller than the canvas, and the photo is placed at (16,16), leaving
        /// 18 px to its right and below it.
        /// </summary>
        public WriteableBitmap AddBorder(BitmapSource pImage)
        {
            int nEdgeWidth = 34;
            int w = pImage.PixelWidth;
            int h = pImage.PixelHeight;
            int resWidth = w + nEdgeWidth;
            int resHeidht = h + nEdgeWidth;
            Canvas cvsOutput = new Canvas();
            cvsOutput.Width = resWidth;
            cvsOutput.Height = resHeidht;
            Rectangle rectang = new Rectangle();
            rectang.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            rectang.Width = cvsOutput.Width - 14;
            rectang.Height = cvsOutput.Height - 14;
            rectang.Margin = new Thickness(6, 8, 0, 0);
            cvsOutput.Children.Add(rectang);
            double nShadowWidth = 15;

            ImageBrush backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            BitmapImage shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_t.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            var rectBorder = new Rectangle();//边框
            rectBorder.Margin = new Thickness(nShadowWidth, 0, 0, 0);
            // Subtracting 30 leaves room for the two 15-px corner squares at the ends of each
            // strip.
            rectBorder.Width = resWidth - 30;
            rectBorder.Height = nShadowWidth;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_b.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            // The bottom strip starts 15 px above the canvas's lower edge, matching the bottom
            // corners.
            rectBorder.Margin = new Thickness(nShadowWidth, resHeidht - nShadowWidth, 0, 0);
            rectBorder.Width = resWidth - 30;
            rectBorder.Height = nShadowWidth;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_l.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            rectBorder.Margin = new Thickness(0, nShadowWidth, 0, 0);
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = resHeidht - 30;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.Fill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_r.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();//边框
            // The right strip starts 15 px in from the right edge, matching the right corners.
            rectBorder.Margin = new Thickness(resWidth - nShadowWidth, nShadowWidth, 0, 0);
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = resHeidht - 30;
            rectBorder.Fill = backBrush;
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_lt.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = nShadowWidth;
            rectBorder.Margin = new Thickness(0, 0, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_lb.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = nShadowWidth;
            rectBorder.Margin = new Thickness(0, resHeidht - nShadowWidth, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_rt.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = nShadowWidth;
            rectBorder.Margin = new Thickness(resWidth - nShadowWidth, 0, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            shadowImg = new BitmapImage(new Uri("/Frames/Shadow/Shadow_rb.png", UriKind.Relative));
            shadowImg.CreateOptions = BitmapCreateOptions.DelayCreation;
            backBrush.ImageSource = shadowImg;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = nShadowWidth;
            rectBorder.Height = nShadowWidth;
            rectBorder.Margin = new Thickness(resWidth - nShadowWidth, resHeidht - nShadowWidth, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            backBrush = new ImageBrush();
            backBrush.Stretch = Stretch.UniformToFill;
            backBrush.ImageSource = pImage;
            rectBorder = new Rectangle();
            rectBorder.Fill = backBrush;
            rectBorder.Width = w;
            rectBorder.Height = h;
            // Added last so the photo is drawn on top of the card and the shadows.
            rectBorder.Margin = new Thickness(16, 16, 0, 0);
            cvsOutput.Children.Add(rectBorder);

            return new WriteableBitmap(cvsOutput, null);
        }
        #endregion

        /// <summary>
        /// Number of slots from the last load; it is 0 before any successful load.
        /// </summary>
        public int Count
        {
            get
            {
                return _vecFree.Count;
            }
        }
    }
}
