/*
 * Implements the basic edits (sharpen, rotate or flip, crop) on the shared editor state in
 * App.mainEditor, where MainBitmap is the full-size image and ShowBitmap is the preview fitted to
 * the window. The ClientSize setter and ShowBitmapApplyRotate refit the preview from MainBitmap
 * through OnAutoSize, which also records where the fitted image is centred in ShowBitmapLeft and
 * ShowBitmapTop. DealSharp works on a clone of ShowBitmap for previewing. The apply methods build
 * a result from MainBitmap and return what SetMainBitmap returns. Cancel and the no-image paths
 * call OffSetMainBitmap instead. Crop rectangles gather in RectList in preview coordinates, and a
 * cut consumes them and then clears the list.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Collections.Generic;
using Pritavo_Phone_Core;

namespace pritavo.EditingLayer
{
    /// <summary>
    /// 基本编辑
    /// </summary>
    public class BasicEdit
    {
        //固定属性
        public static BasicEdit Instance
        {
            // Created on the first read and reused afterwards, so all callers share one window
            // size, one pair of offsets and one rectangle list.
            get { return _basicEdit ?? (_basicEdit = new BasicEdit()); }
        }
        private static BasicEdit _basicEdit;



        //显示窗口大小
        public Size ClientSize
        {
            get { return _clientSize; }
            set
            {
                _clientSize = value;
                // Fits from MainBitmap rather than the current ShowBitmap, so repeated size
                // changes never compound resampling loss; a null result keeps ShowBitmap.
                WriteableBitmap bitmap = OnAutoSize(App.mainEditor.MainBitmap);
                if (bitmap != null && bitmap != App.mainEditor.ShowBitmap)
                    App.mainEditor.ShowBitmap = bitmap;
            }
        }
        /// <summary>
        /// Starts at 0x0, and every fit returns nothing until both sides are positive, so the
        /// window size must be set before any preview can be produced.
        /// </summary>
        private Size _clientSize = new Size(0, 0);


        //获取显示图片位置左侧坐标
        public double ShowBitmapLeft
        {
            get
            {
                return _showBitmapLeft;
            }
        }
        /// <summary>
        /// Horizontal offset of the fitted preview inside the window, written by the OnAutoSize
        /// methods; it is 0 when the image fills the full width.
        /// </summary>
        private double _showBitmapLeft;

        //获取显示图片位置上侧坐标
        public double ShowBitmapTop
        {
            get
            {
                return _showBitmapTop;
            }
        }
        /// <summary>
        /// Vertical offset of the fitted preview, set together with the left offset and also
        /// clamped so it is never negative.
        /// </summary>
        private double _showBitmapTop;


        //获取旋转角度的矩形
        public List<Rect> RectList
        {
            get { return _rectList; }
            set { _rectList = value; }
        }
        /// <summary>
        /// Crop rectangles in preview pixel coordinates; a cut scales each one to MainBitmap
        /// pixels, crops in list order and then empties the list.
        /// </summary>
        private List<Rect> _rectList = new List<Rect>();


        //把原始图的宽高调整为窗口大小
        private bool OnAutoSize()
        {
            // Runs the same fit as the overload below but measures ShowBitmap and starts from the
            // PritavoDefine resolution; it returns true after updating the offsets and running the
            // resize, and false when there is nothing to fit or anything throws.
            try
            {
                //获取显示图片
                WriteableBitmap showBitmap = App.mainEditor.ShowBitmap;

                if (showBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return false;
                }

                //设置初始值
                int currentResolutionWidth = PritavoDefine.CurrentResolutionWidth;
                int currentResolutionHeight = PritavoDefine.CurrentResolutionHeight;

                //获取x轴比例
                double lenx = _clientSize.Width / showBitmap.PixelWidth;

                //获取y轴比例
                double leny = _clientSize.Height / showBitmap.PixelHeight;

                //设置最大比例
                double scale = 1;
                scale = leny;
                // The smaller ratio wins so the whole image fits: a 1000x500 image in a 480x800
                // window gives lenx 0.48 and leny 1.6, so the scale is 0.48.
                if (lenx < leny)
                {
                    scale = lenx;
                }



                //计算显示图片在窗口的展示位置
                _showBitmapLeft = (_clientSize.Width - showBitmap.PixelWidth * scale) * 0.5;
                // Centring halves the spare space, and the clamp keeps the offset from going
                // negative when rounding leaves no room.
                _showBitmapLeft = _showBitmapLeft > 0 ? _showBitmapLeft : 0;

                _showBitmapTop = (_clientSize.Height - showBitmap.PixelHeight * scale) * 0.5;
                _showBitmapTop = _showBitmapTop > 0 ? _showBitmapTop : 0;


                currentResolutionWidth = (int)(showBitmap.PixelWidth * scale);
                currentResolutionHeight = (int)(showBitmap.PixelHeight * scale);


                // The casts truncate, so a side can lose up to one pixel, and the clamps keep the
                // result from ever exceeding the window.
                if (currentResolutionWidth > _clientSize.Width)
                    currentResolutionWidth = (int)_clientSize.Width;

                if (currentResolutionHeight > _clientSize.Height)
                    currentResolutionHeight = (int)_clientSize.Height;


                //显示图片
                showBitmap = showBitmap.ResizeEx(currentResolutionWidth, currentResolutionHeight);
                return true;
            }
            catch (System.Exception)
            {

            }

            return false;
        }

        #region 基本功能编辑
        //点击锐化
        public WriteableBitmap DealSharp(double sharpValue, BackgroundWorker backgroundWorker = null)
        {
            // With no preview there is nothing to sharpen, so an empty 0x0 bitmap is returned
            // rather than null.
            if (App.mainEditor.ShowBitmap == null)
            {
                return new WriteableBitmap(0, 0);
            }
            WriteableBitmap bitmap = null;

            if (bitmap == null)
            {
                //设置显示图
                bitmap = App.mainEditor.ShowBitmap.Clone();

                // Ratio of preview width to original width; for example, a 500 px preview of a
                // 2000 px image gives 0.25.
                float scaleW = (float)bitmap.PixelWidth / (float)App.mainEditor.MainBitmap.PixelWidth;

                //锐化处理
                if ((int)sharpValue != 0)
                {
                    // Positive amounts are multiplied by 4 and negative ones are kept, then the
                    // result is scaled by the width ratio. For example, sharpValue 25 on a
                    // 500-of-2000 preview gives 25*4*0.25 = 25, which is passed as 0.25. Any value
                    // that truncates to 0 skips sharpening.
                    float sharpenValue1 = (float)sharpValue;
                    if (sharpenValue1 > 0) { sharpenValue1 *= 4; }

                    sharpenValue1 *= scaleW;


                    // The return value of UsmSharp is not used, so sharpening reaches the clone
                    // only through its Pixels array.
                    CDSP.UsmSharp(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, 1.1f, sharpenValue1 / 100f);
                }
            }

            return bitmap;
        }



        //确定应用
        public bool ApplyDeal(bool isCut, Point pImageStart, Rect cutRect, int rotateValue, bool isRotated, int flipX, int flipY, int sharpValue, BackgroundWorker backgroundWorker = null)
        {
            //获取原始图
            WriteableBitmap bitmap = App.mainEditor.MainBitmap;

            // With no original image, only OffSetMainBitmap runs and its result is returned.
            if (bitmap == null)
            {
                return App.mainEditor.OffSetMainBitmap();
            }

            //锐化处理
            if (sharpValue != 0)
            {
                // This uses the same amount rule as the preview but without width scaling, so 25
                // becomes 1.0 and -25 becomes -0.25.
                float sharpenValue1 = sharpValue;
                if (sharpenValue1 > 0) { sharpenValue1 *= 4; }
                // No clone is made, so this works on the pixel array of MainBitmap itself.
                CDSP.UsmSharp(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, 1.1f, sharpenValue1 / 100f);
            }


            //旋转
            if (rotateValue != 0)
            {
                // The steps run in a fixed order (sharpen, rotate, flip, crop), so crop rectangles
                // apply to the already rotated and flipped image.
                bitmap = bitmap.RotateFlip(rotateValue);
            }



            // When isRotated is true, the flags are mapped the other way: flipX -1 flips
            // vertically and flipY -1 flips horizontally. Otherwise each flag flips along its own
            // axis, and only -1 triggers a flip.
            if (isRotated)
            {
                if (flipX == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Vertical);

                if (flipY == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Horizontal);
            }
            else
            {
                if (flipX == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Horizontal);

                if (flipY == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Vertical);
            }

            //裁剪
            if (isCut)
            {
                // A single width ratio scales all four rectangle values. With a 2000 px original
                // and a 500 px preview the ratio is 4, so (-10, 20, 100, 50) becomes the crop (0,
                // 80, 400, 200).
                double bitmapScaleW = (double)App.mainEditor.MainBitmap.PixelWidth / (double)App.mainEditor.ShowBitmap.PixelWidth;

                foreach (var rt in _rectList)
                {
                    // Each crop acts on the result of the previous one, so later rectangles are
                    // measured against the already cropped image.
                    bitmap = bitmap.CropEx((rt.Left * bitmapScaleW < 0 ? 0 : rt.Left * bitmapScaleW), (rt.Top * bitmapScaleW < 0 ? 0 : rt.Top * bitmapScaleW), rt.Width * bitmapScaleW, rt.Height * bitmapScaleW);
                }

                // Emptied so the next cut starts with no leftover rectangles.
                _rectList.Clear();
            }

            // The rebuilt bitmap goes to SetMainBitmap with false, and that call's result becomes
            // this method's result.
            return App.mainEditor.SetMainBitmap(bitmap, false);
        }



        //显示图旋转
        public bool ShowBitmapApplyRotate(int rotateValue, bool isRotated, int flipX, int flipY, BackgroundWorker backgroundWorker = null)
        {
            //获取原始图
            WriteableBitmap bitmap = App.mainEditor.MainBitmap;

            if (bitmap == null)
            {
                return App.mainEditor.OffSetMainBitmap();
            }

            // Unlike ApplyDeal, the rotation runs here even when rotateValue is 0.
            bitmap = bitmap.RotateFlip(rotateValue);

            // This uses the same swapped flip mapping as ApplyDeal when isRotated is true.
            if (isRotated)
            {
                if (flipX == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Vertical);

                if (flipY == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Horizontal);
            }
            else
            {
                if (flipX == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Horizontal);

                if (flipY == -1)
                    bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Vertical);
            }

            if (App.mainEditor.SetMainBitmap(bitmap, false))
            {
                // After a successful commit the preview is refitted from the new MainBitmap; a
                // null fit keeps the previous ShowBitmap.
                App.mainEditor.ShowBitmap = OnAutoSize(App.mainEditor.MainBitmap) ?? App.mainEditor.ShowBitmap;
                return true;
            }
            else
                return false;
        }

        //显示裁剪
        public bool ShowBitmapApplyCut(bool isNeedCut, Rect cutRect, Point pImageStart, BackgroundWorker backgroundWorker = null)
        {
            //获取原始图
            WriteableBitmap bitmap = App.mainEditor.MainBitmap;

            if (bitmap == null)
            {
                return App.mainEditor.OffSetMainBitmap();
            }

            //离显示图与原始图的比例
            double bitmapScaleW = (double)App.mainEditor.MainBitmap.PixelWidth / (double)App.mainEditor.ShowBitmap.PixelWidth;
            double bitmapScaleH = (double)App.mainEditor.MainBitmap.PixelHeight / (double)App.mainEditor.ShowBitmap.PixelHeight;

            //裁剪
            if (isNeedCut)
            {
                double scaleW = (double)App.mainEditor.MainBitmap.PixelWidth / (double)App.mainEditor.ShowBitmap.PixelWidth;

                foreach (var rt in _rectList)
                {
                    // This uses the same clamped, width-scaled crop as ApplyDeal, applied in list
                    // order to MainBitmap with no sharpening or rotation first.
                    bitmap = bitmap.CropEx((rt.Left * scaleW < 0 ? 0 : rt.Left * scaleW), (rt.Top * scaleW < 0 ? 0 : rt.Top * scaleW), rt.Width * scaleW, rt.Height * scaleW);
                }

                _rectList.Clear();
            }

            return App.mainEditor.SetMainBitmap(bitmap, false);
        }

        //显示锐化
        public bool ShowBitmapApplySharp(int sharpValue, BackgroundWorker backgroundWorker = null)
        {
            //获取原始图
            WriteableBitmap bitmap = App.mainEditor.MainBitmap;

            if (bitmap == null)
            {
                return App.mainEditor.OffSetMainBitmap();
            }

            //锐化处理
            if (sharpValue != 0)
            {
                // This uses the same amount rule as ApplyDeal, and sharpens MainBitmap's own pixel
                // array before it is committed.
                float sharpenValue1 = sharpValue;
                if (sharpenValue1 > 0) { sharpenValue1 *= 4; }
                CDSP.UsmSharp(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, 1.1f, sharpenValue1 / 100f);
            }


            return App.mainEditor.SetMainBitmap(bitmap, false);
        }

        //取消按钮
        public bool CancelApply()
        {
            // The result of OffSetMainBitmap is ignored, so cancelling always reports true.
            App.mainEditor.OffSetMainBitmap();
            return true;
        }
        #endregion



        //把原始图的宽高调整为窗口大小
        private WriteableBitmap OnAutoSize(WriteableBitmap ShowBitmap)
        {
            // Scales the given bitmap to fit ClientSize while keeping its aspect ratio, updates
            // the centring offsets and returns the resized copy. It returns null for no bitmap,
            // for a non-positive window or on any exception.
            try
            {
                if (ShowBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return null;
                }

                //设置初始值
                int currentResolutionWidth = 480;
                // These start values are always overwritten by the computed size before use.
                int currentResolutionHeight = 800;

                //获取x轴比例
                double lenx = _clientSize.Width / ShowBitmap.PixelWidth;

                //获取y轴比例
                double leny = _clientSize.Height / ShowBitmap.PixelHeight;

                //设置最大比例
                double scale = 1;
                // A small image is scaled up: 240x400 in 480x800 gives a ratio of 2 on both axes,
                // so the result is 480x800.
                scale = leny;
                if (lenx < leny)
                {
                    scale = lenx;
                }



                //计算显示图片在窗口的展示位置
                _showBitmapLeft = (_clientSize.Width - ShowBitmap.PixelWidth * scale) * 0.5;
                _showBitmapLeft = _showBitmapLeft > 0 ? _showBitmapLeft : 0;

                _showBitmapTop = (_clientSize.Height - ShowBitmap.PixelHeight * scale) * 0.5;
                _showBitmapTop = _showBitmapTop > 0 ? _showBitmapTop : 0;


                // With the 1000x500 example the size is 480x240, the left offset is 0 and the top
                // offset is (800-240)/2 = 280.
                currentResolutionWidth = (int)(ShowBitmap.PixelWidth * scale);
                currentResolutionHeight = (int)(ShowBitmap.PixelHeight * scale);


                if (currentResolutionWidth > _clientSize.Width)
                    currentResolutionWidth = (int)_clientSize.Width;

                if (currentResolutionHeight > _clientSize.Height)
                    currentResolutionHeight = (int)_clientSize.Height;


                //显示图片
                WriteableBitmap tempBitmap = ShowBitmap.ResizeEx(currentResolutionWidth, currentResolutionHeight);



                ShowBitmap = null;

                // A full garbage collection runs on every successful fit, before the resized copy
                // is returned.
                System.GC.Collect();

                return tempBitmap;
            }
            catch (System.Exception)
            {

            }

            // Any exception ends here with null, which the ClientSize setter and
            // ShowBitmapApplyRotate treat as keeping the current preview.
            return null;
        }
    }
}
