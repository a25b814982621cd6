/*
 * Builds a picture frame around a photo from a frame file holding eight border pieces: four
 * corners and four edges. ReadFrameFile must run first, because it fills the cut sizes and the
 * eight Image elements that GetCompositeImage lays out. GetCompositeImage crops the photo so the
 * edge pieces tile a whole number of times. It then places the photo on a Canvas, draws the
 * corners and repeated edge tiles over it, and renders the canvas to a new bitmap. Corner Image
 * elements are added to the canvas as they are, while edge tiles are new Images sharing the
 * pieces' sources.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// 边框切图
    /// </summary>
    public class CFrameNewSimple
    {
        #region 边框切图结构
        /// <summary>
        /// 编辑器边框数组下标定义
        /// </summary>
        private const int LEFTUP = 0;//左上
        private const int LEFTDOWN = 1;//左下
        private const int RIGHTUP = 2;//右上
        private const int RIGHTDOWN = 3;//右下

        private const int UP = 4;//上
        private const int DOWN = 5;//下
        private const int LEFT = 6;//左
        private const int RIGHT = 7;//右

        private const int BODERPART_COUNT = 8;  //边框部件数

        /// <summary>
        /// 边框切图数据
        /// </summary>
        private int _nWidth;
        private int _nHeight;
        /// <summary>
        /// Cut amounts per corner, indexed LEFTUP..RIGHTDOWN, give how far a corner piece overlaps
        /// the photo. GetCompositeImage reads only the widths of LEFTUP and RIGHTUP and the heights
        /// of LEFTUP and LEFTDOWN.
        /// </summary>
        private int[] _arrCutWidth = new int[4];
        private int[] _arrCutHeight = new int[4];
        /// <summary>
        /// A part without image data still gets a 200x200 Image with no source, so layout can still
        /// use its size.
        /// </summary>
        private bool[] _arrIsHaveImage = new bool[BODERPART_COUNT];
        private Image[] _arrImage = new Image[BODERPART_COUNT];
        #endregion

        /// <summary>
        /// 读取Frame数据文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool ReadFrameFile(string path, bool blocal)
        {
            if (path == null || path.Length <= 0)
                return false;

            Stream stream = null;
            // blocal selects a file packaged with the app (TitleContainer) instead of one in
            // isolated storage.
            if (blocal)
                stream = Microsoft.Xna.Framework.TitleContainer.OpenStream(path);
            else
                stream = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);
            if (stream == null)
                return false;

            // The fixed header before the first part record is 80 bytes: 32 skipped, width and
            // height 8, a 4-byte gap, four width/height pairs 32, and another 4-byte gap. A file
            // must be longer than that.
            if (stream.Length <= 80)
            {
                stream.Close();
                return false;
            }

            byte[] data = new byte[4];
            stream.Seek(32, SeekOrigin.Begin);

            stream.Read(data, 0, 4);
            // Fields are 4-byte ints in the machine's byte order, read through one reused 4-byte
            // buffer.
            _nWidth = BitConverter.ToInt32(data, 0);
            stream.Read(data, 0, 4);
            _nHeight = BitConverter.ToInt32(data, 0);
            stream.Seek(4, SeekOrigin.Current);

            int i = 0;
            for (i = 0; i < 4; i++)
            {
                stream.Read(data, 0, 4);
                _arrCutWidth[i] = BitConverter.ToInt32(data, 0);

                stream.Read(data, 0, 4);
                _arrCutHeight[i] = BitConverter.ToInt32(data, 0);
            }
            stream.Seek(4, SeekOrigin.Current);

            for (i = 0; i < BODERPART_COUNT; i++)
            {
                stream.Read(data, 0, 4);
                // ToBoolean looks only at the first of the four flag bytes. A set flag is followed
                // by a 4-byte gap, a length, and that many bytes of encoded image.
                _arrIsHaveImage[i] = BitConverter.ToBoolean(data, 0);

                if (_arrIsHaveImage[i])
                {
                    stream.Seek(4, SeekOrigin.Current);
                    stream.Read(data, 0, 4);
                    int nLen = BitConverter.ToInt32(data, 0);
                    if (nLen > 0)
                    {
                        byte[] buffer = new byte[nLen];
                        stream.Read(buffer, 0, nLen);
                        MemoryStream MyStream1 = new MemoryStream(buffer, 0, nLen);
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.SetSource(MyStream1);
                        MyStream1.Close();
                        buffer = null;
                        GC.Collect();
                        
                        // The Image takes the decoded pixel size as its layout size, which is what
                        // GetCompositeImage measures pieces by.
                        _arrImage[i] = new Image();
                        _arrImage[i].Width = bitmap.PixelWidth;
                        _arrImage[i].Height = bitmap.PixelHeight;
                        _arrImage[i].Source = bitmap;
                    }
                    else
                    {
                        _arrImage[i] = new Image();
                        _arrImage[i].Width = 200;
                        _arrImage[i].Height = 200;
                    }
                }
                else
                {
                    _arrImage[i] = new Image();
                    _arrImage[i].Width = 200;
                    _arrImage[i].Height = 200;
                }
            }
            stream.Close();
            return true;
        }

        /// <summary>
        /// 应用边框
        /// </summary>
        /// <param name="pImage"></param>
        /// <returns></returns>
        public WriteableBitmap GetCompositeImage(WriteableBitmap pImage)
        {
            if (pImage == null || pImage.PixelWidth <= 0 || pImage.PixelHeight <= 0)
                return null;

            int imgWidth = pImage.PixelWidth;   //图片宽度 
            int imgHeight = pImage.PixelHeight; //图片高度
            int i = 0;

            // Example: a photo 500 wide, cut widths 20 and 20, and a top piece 50 wide give
            // iSubWidth = 460. That leaves iCutWidth = 460 % 50 = 10 pixels the top tiles cannot
            // fill, and they are cropped off.
            int iSubWidth = imgWidth - _arrCutWidth[LEFTUP] - _arrCutWidth[RIGHTUP];
            int iSubHeight = imgHeight - _arrCutHeight[LEFTUP] - _arrCutHeight[LEFTDOWN];
            int iCutWidth = iSubWidth % (int)_arrImage[UP].Width;
            int iCutHeight = iSubHeight % (int)_arrImage[LEFT].Height;

            // Continuing with 60-wide top corners, canvas width = (60-20) + (60-20) + (500-10) =
            // 570. Height follows the same pattern with the left corners and the left piece;
            // non-positive sizes are raised to 1.
            int nWidthScreen = (int)_arrImage[LEFTUP].Width - _arrCutWidth[LEFTUP] + (int)_arrImage[RIGHTUP].Width - _arrCutWidth[RIGHTUP] + imgWidth - iCutWidth;
            int nHeightScreen = (int)_arrImage[LEFTUP].Height - _arrCutHeight[LEFTUP] + (int)_arrImage[LEFTDOWN].Height - _arrCutHeight[LEFTDOWN] + imgHeight - iCutHeight;
            if (nWidthScreen <= 0)
                nWidthScreen = 1;
            if (nHeightScreen <= 0)
                nHeightScreen = 1;

            // The photo starts where the top-left corner's uncut part ends, here x = 40, so each
            // corner overlaps it by its cut amount.
            int xPhoto = (int)_arrImage[LEFTUP].Width - _arrCutWidth[LEFTUP];
            int yPhoto = (int)_arrImage[LEFTUP].Height - _arrCutHeight[LEFTUP];

            // The crop is centred: it starts at half the leftover (5 in the example) and keeps
            // imgWidth - iCutWidth = 490.
            var rect = new Rect(iCutWidth / 2, iCutHeight / 2, imgWidth - iCutWidth, imgHeight - iCutHeight);
            pImage = pImage.Crop(rect);
            Image imgPhoto = new Image();
            imgPhoto.Width = pImage.PixelWidth;
            imgPhoto.Height = pImage.PixelHeight;
            imgPhoto.Source = pImage;
            //图片合并到一起
            Canvas view = new Canvas();
            view.Width = nWidthScreen;
            view.Height = nHeightScreen;
            view.Arrange(new Rect(0, 0, view.Width, view.Height));
            view.Background = new SolidColorBrush(Color.FromArgb(255, 246, 246, 246));

            //给边缘铺上白幕
            imgPhoto.Margin = new Thickness(xPhoto, yPhoto, 0, 0);
            // The displayed photo is two pixels wider and taller than the crop, so it reaches
            // slightly under the pieces drawn after it.
            imgPhoto.Width = rect.Width + 2;
            imgPhoto.Height = rect.Height + 2;
            view.Children.Add(imgPhoto);

            _arrImage[LEFTUP].Margin = new Thickness(0, 0, 0, 0);
            view.Children.Add(_arrImage[LEFTUP]);     //左上边框
            // The lower and right corners are pinned to the bottom and right canvas edges using
            // their own sizes.
            _arrImage[LEFTDOWN].Margin = new Thickness(0, nHeightScreen - _arrImage[LEFTDOWN].Height, 0, 0);
            view.Children.Add(_arrImage[LEFTDOWN]);   //左下边框
            _arrImage[RIGHTUP].Margin = new Thickness(nWidthScreen - _arrImage[RIGHTUP].Width, 0, 0, 0);
            view.Children.Add(_arrImage[RIGHTUP]);    //右上边框
            _arrImage[RIGHTDOWN].Margin = new Thickness(nWidthScreen - _arrImage[RIGHTDOWN].Width, nHeightScreen - _arrImage[RIGHTDOWN].Height, 0, 0);
            view.Children.Add(_arrImage[RIGHTDOWN]);  //右下边框

            // In the example, 500 - 20 - 20 - 10 = 450 pixels, so 450 / 50 = 9 top and bottom
            // tiles run from x = 60 to 510, where the 60-wide top-right corner begins.
            int iHorizontalWidth = imgWidth - _arrCutWidth[LEFTUP] - _arrCutWidth[RIGHTUP] - iCutWidth;
            int iVerticalHeight = imgHeight - _arrCutHeight[LEFTUP] - _arrCutHeight[LEFTDOWN] - iCutHeight;
            int nWidth = (int)_arrImage[UP].Width;
            int nCount = iHorizontalWidth / nWidth;     //边框内横向铺满的次数
            double xPos = _arrImage[LEFTUP].Width;
            // Bottom tiles sit in the bottom-left corner's row. Both rows step by the top piece's
            // width and use the same count.
            double yPos = nHeightScreen - _arrImage[LEFTDOWN].Height;
            int s1Width = (int)_arrImage[UP].Width;
            int s1Height = (int)_arrImage[UP].Height;
            int s2Width = (int)_arrImage[DOWN].Width;
            int s2Height = (int)_arrImage[DOWN].Height;
            for (i = 0; i < nCount; i++)
            {
                Image img = new Image();
                img.Width = s1Width;
                img.Height = s1Height;
                img.Source = _arrImage[UP].Source;
                img.Margin = new Thickness(xPos, 0, 0, 0);
                view.Children.Add(img);                      //上部分

                img = new Image();
                img.Width = s2Width;
                img.Height = s2Height;
                img.Source = _arrImage[DOWN].Source;
                img.Margin = new Thickness(xPos, yPos, 0, 0);
                view.Children.Add(img);                      //下部分
                xPos += nWidth;
            }

            // Side tiles step by the left piece's height, starting just below the top-left corner.
            // Left tiles sit at x = 0, and right tiles share the top-right corner's x
            // (nWidthScreen minus its width).
            nWidth = (int)_arrImage[LEFT].Height;
            nCount = iVerticalHeight / nWidth;     //边框内纵向铺满的次数
            xPos = nWidthScreen - _arrImage[RIGHTUP].Width;
            yPos = _arrImage[LEFTUP].Height;
            int s3Width = (int)_arrImage[LEFT].Width;
            int s3Height = (int)_arrImage[LEFT].Height;
            int s4Width = (int)_arrImage[RIGHT].Width;
            int s4Height = (int)_arrImage[RIGHT].Height;
            for (i = 0; i < nCount; i++)
            {
                Image img = new Image();
                img.Width = s3Width;
                img.Height = s3Height;
                img.Source = _arrImage[LEFT].Source;
                img.Margin = new Thickness(0, yPos, 0, 0);
                view.Children.Add(img);                      //左部分

                img = new Image();
                img.Width = s4Width;
                img.Height = s4Height;
                img.Source = _arrImage[RIGHT].Source;
                img.Margin = new Thickness(xPos, yPos, 0, 0);
                view.Children.Add(img);                      //右部分
                yPos += nWidth;
            }

            // Rendering without a transform gives a bitmap of nWidthScreen x nHeightScreen, and a
            // collection is forced before returning.
            WriteableBitmap image = new WriteableBitmap(view, null);
            view = null;
            GC.Collect();
            return image;
        }
    }
}
