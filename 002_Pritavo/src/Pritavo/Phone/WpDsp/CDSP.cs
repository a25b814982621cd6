/*
 * Static bitmap helpers for the phone UI. They load an image file into a WriteableBitmap,
 * optionally rotated and scaled to a target size. They also pack pixels into a byte array with a
 * size header and unpack it, cover a panel with texture tiles, rotate a point through the core
 * library and make a solid-colour bitmap. Most of them build an off-screen element (Image, Canvas)
 * and render it with the WriteableBitmap(UIElement, Transform) constructor, so the layout size set
 * on that element decides the output pixel size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Pritavo.Phone.WpDsp
{
    public class CDSP
    {
        /// <summary>
        /// 本地图片转WriteableBitmap
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static WriteableBitmap BlendBitmap(string fileName)
        {
            if (fileName.Length == 0)
                return null;

            BitmapImage imgSource = new BitmapImage(new Uri(fileName, UriKind.RelativeOrAbsolute));
            if (imgSource == null)
                return null;

            // IgnoreImageCache makes the bitmap load from the file again rather than reuse a
            // cached decode of the same URI.
            imgSource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            return new WriteableBitmap(imgSource);
        }

        /// <param name="fileName">文件绝对路径</param>
        /// <param name="nWidth">缩放宽</param>
        /// <param name="nHeight">缩放高</param>
        /// <param name="rotate90">旋转角度</param>
        /// <returns></returns>
        public static WriteableBitmap BlendResize(string fileName, int nWidth, int nHeight, int rotate90 = 0)
        {
            if (fileName.Length == 0)
                return null;
            BitmapImage imgSource = new BitmapImage(new Uri(fileName, UriKind.RelativeOrAbsolute));
            if (imgSource == null)
                return null;
            imgSource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap writImage;
            #region UI contorl

            // The Image starts at the source's pixel size with Stretch.Fill, so whatever Width and
            // Height it is given later, the picture fills them exactly.
            Image imgObj = new Image() { Width = imgSource.PixelWidth, Height = imgSource.PixelHeight, Source = imgSource, Stretch = Stretch.Fill };
            TransformGroup trans = null;
            writImage = null;
            // Rotation is applied only for a landscape target (nWidth > nHeight) with an angle
            // that is not a multiple of 360. Every other case just stretches the image to nWidth x
            // nHeight and ignores rotate90.
            if (nWidth > nHeight && rotate90 % 360 != 0)
            {
                trans = null;
                RotateTransform rt = null;
                rt = new RotateTransform() { Angle = rotate90, CenterX = imgObj.Width * 0.5f, CenterY = imgObj.Height * 0.5f };
                // For a 400x300 image the centre is (200,150) and delt is -50. After a 90 degree
                // turn its box is 300 wide with its top-left at (50,-50), so translating by (delt,
                // -delt) moves it to (0,0).
                double delt = rt.CenterY - rt.CenterX;
                var translateScaleShelter1 = new TranslateTransform() { X = delt, Y = -delt };
                // The rotated box has the source height as its width, so ScaleX = nWidth / Height
                // and ScaleY = nHeight / Width, about that box's centre. For an 800x600 target
                // this gives 800/300 and 600/400 = 1.5, and translate1 moves the scaled box's left
                // and top edges back to 0.
                ScaleTransform scale1 = new ScaleTransform() { CenterX = imgObj.Height * 0.5f, CenterY = imgObj.Width * 0.5f, ScaleX = nWidth / imgObj.Height, ScaleY = nHeight / imgObj.Width };
                TranslateTransform translate1 = new TranslateTransform() { X = (nWidth - imgObj.Height) * 0.5f, Y = (nHeight - imgObj.Width) * 0.5f };
                trans = new TransformGroup();
                trans.Children.Add(rt);
                trans.Children.Add(translateScaleShelter1);
                trans.Children.Add(scale1);
                trans.Children.Add(translate1);
                writImage = new WriteableBitmap(imgObj, trans);
                // The rendered size may differ from the target, so ResizeEx brings it to nWidth x
                // nHeight.
                if (writImage.PixelWidth != nWidth || writImage.PixelHeight != nHeight)
                    writImage = writImage.ResizeEx(nWidth, nHeight);
            }
            else
            {
                imgObj.Width = nWidth;
                imgObj.Height = nHeight;
                writImage = new WriteableBitmap(imgObj, null);
            }
            #endregion
            return writImage;
        }
        /// <summary>
        /// WriteableBitmap数据转化为byte[]
        /// 为了压缩存储空间，保存了大小信息，所以不能直接通过WriteableBitmap.Pixels转化
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static byte[] WriteableBitmapToByteArray(WriteableBitmap bmp)
        {
            if (bmp == null)
                return null;

            // Each pixel is one 4-byte int. A 4-byte header stores width then height, each as two
            // big-endian bytes, so sizes up to 65535 fit; width 640 is stored as 2, 128.
            int iLength = bmp.PixelWidth * bmp.PixelHeight * 4;
            byte[] buffer = new byte[iLength + 4];

            int iIndex = 0;
            buffer[iIndex] = (byte)((bmp.PixelWidth >> 8) & 0xff);
            ++iIndex;
            buffer[iIndex] = (byte)((bmp.PixelWidth) % 256 & 0xff);
            ++iIndex;
            buffer[iIndex] = (byte)((bmp.PixelHeight >> 8) & 0xff);
            ++iIndex;
            buffer[iIndex] = (byte)((bmp.PixelHeight) % 256 & 0xff);
            ++iIndex;

            // The pixel ints are copied as raw bytes, so their byte order is the machine's.
            Buffer.BlockCopy(bmp.Pixels, 0, buffer, iIndex, iLength);
            return buffer;
        }
        /// <summary>
        /// byte[]转WriteableBitmap
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static WriteableBitmap ByteArrayToWriteableBitmap(byte[] buffer)
        {
            if (buffer == null)
                return null;

            // Reverses the header: bytes 2 and 128 give 2*256 + 128 = 640. The buffer must hold at
            // least 4 + width*height*4 bytes for the copy.
            int width = buffer[0] * 256 + (buffer[1]);
            int height = buffer[2] * 256 + (buffer[3]);
            WriteableBitmap bmp = new WriteableBitmap(width, height);

            Buffer.BlockCopy(buffer, 4, bmp.Pixels, 0, height * width * 4);
            return bmp;
        }
        
        /// <summary>
        /// panel上将[texture]平铺显示
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="texture"></param>
        /// <returns></returns>
        public static bool Tiled(Panel panel, BitmapSource texture)
        {
            if (panel == null || texture == null || texture.PixelWidth == 0 || texture.PixelHeight == 0)
                return false;
            int nWidthTexture = texture.PixelWidth;
            int nHeightTexture = texture.PixelHeight;

            // Tile counts round up, so the last row and column may overhang. A 500-wide panel with
            // a 120-wide texture needs 500/120 = 4 tiles, plus 1 for the remaining 20, giving 5.
            int nHorizontalCount = (int)panel.Width / nWidthTexture;
            if ((int)panel.Width % nWidthTexture != 0)
                nHorizontalCount += 1;

            int nVerticalCount = (int)panel.Height / nHeightTexture;
            if ((int)panel.Height % nHeightTexture != 0)
                nVerticalCount += 1;

            double dXStart = 0.0;
            double dYStart = 0.0;
            for (int j = 0; j < nVerticalCount; j++)
            {
                for (int i = 0; i < nHorizontalCount; i++)
                {
                    ImageBrush imgBrush;
                    // Each tile gets its own brush and is placed by its top-left margin. Tiles are
                    // appended after the panel's existing children.
                    imgBrush = new ImageBrush();
                    imgBrush.ImageSource = texture;

                    Rectangle rect = new Rectangle();
                    rect.Margin = new Thickness(dXStart, dYStart, 0, 0);
                    rect.Width = nWidthTexture;
                    rect.Height = nHeightTexture;
                    rect.Fill = imgBrush;
                    panel.Children.Add(rect);
                    dXStart += nWidthTexture;
                }

                dYStart += nHeightTexture;
                dXStart = 0.0;
            }

            return true;
        }

        public static void PtChangeByRotate(ref Point pt, double middleX, double middleY, double rotate)
        {
            // Adding 0.01 before truncating turns a coordinate such as 9.995 into 10 rather than
            // 9. The core routine works on ints, and its outputs replace pt's coordinates.
            int ptX = (int)(pt.X + 0.01);
            int ptY = (int)(0.01 + pt.Y);
            Pritavo_Phone_Core.CDSP.PtChangeByRotate(ptX, ptY, out ptX, out ptY, middleX, middleY, rotate);
            pt.X = ptX;
            pt.Y = ptY;
        }
        public static WriteableBitmap ColorWriteableBitmap(int nWidth, int nHeight, byte red, byte green, byte blue, byte alpha = 255)
        {
            Canvas c = new Canvas() { Width = nWidth, Height = nHeight };
            // Arrange gives the parentless canvas its layout bounds, so rendering it yields an
            // nWidth x nHeight bitmap filled with the ARGB colour. A collection is forced before
            // returning.
            c.Arrange(new Rect(0, 0, nWidth, nHeight));
            c.Background = new SolidColorBrush(Color.FromArgb(alpha, red, green, blue));
            WriteableBitmap wb = new WriteableBitmap(c, null);
            c = null;
            GC.Collect();
            return wb;
        }
    }
}
