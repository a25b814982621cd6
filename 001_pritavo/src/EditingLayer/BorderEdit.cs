/*
 * Applies a decorative border to the shared editor image and previews it fitted to the window.
 * BorderProcess records its arguments, builds the bordered image from a clone of MainBitmap or
 * loads it from a JPEG cache in isolated storage, and returns a window-sized copy. ApplyBorder
 * then commits a result for the recorded border name, from the cache file if there is one. It must
 * therefore follow a BorderProcess call; otherwise it only calls OffSetMainBitmap.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Pritavo.Phone.WpDsp;

namespace pritavo.EditingLayer
{
    /// <summary>
    /// 边框
    /// </summary>
    public class BorderEdit
    {
        //固定属性
        public static BorderEdit Instance
        {
            // Created lazily on first read; all callers share one window size and one recorded
            // border choice.
            get { return _borderEdit ?? (_borderEdit = new BorderEdit()); }
        }
        private static BorderEdit _borderEdit;



        //显示窗口大小
        public Size ClientSize
        {
            get { return _clientSize; }
            set
            {
                _clientSize = value;
                // Like BasicEdit, this fits from MainBitmap, so each size change resamples the
                // original and not the preview; a null result keeps ShowBitmap.
                WriteableBitmap bitmap = OnAutoSize(App.mainEditor.MainBitmap);
                if (bitmap != null && bitmap != App.mainEditor.ShowBitmap)
                    App.mainEditor.ShowBitmap = bitmap;
            }
        }
        private Size _clientSize = new Size(0, 0);



        //把原始图的宽高调整为窗口大小
        private WriteableBitmap OnAutoSize(WriteableBitmap ShowBitmap)
        {
            try
            {
                // This fit matches BasicEdit's, but it does not compute or store any centring
                // offsets.
                if (ShowBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return null;
                }

                //设置初始值
                int currentResolutionWidth = PritavoDefine.CurrentResolutionWidth;
                int currentResolutionHeight = PritavoDefine.CurrentResolutionHeight;

                //获取x轴比例
                double lenx = _clientSize.Width / ShowBitmap.PixelWidth;

                //获取y轴比例
                double leny = _clientSize.Height / ShowBitmap.PixelHeight;

                //设置最大比例
                double scale = 1;
                // The smaller of the two ratios is used so the whole image fits; for example,
                // 1000x500 in 480x800 becomes 480x240.
                scale = leny;
                if (lenx < leny)
                {
                    scale = lenx;
                }



                currentResolutionWidth = (int)(ShowBitmap.PixelWidth * scale);
                currentResolutionHeight = (int)(ShowBitmap.PixelHeight * scale);


                if (currentResolutionWidth > _clientSize.Width)
                    currentResolutionWidth = (int)_clientSize.Width;

                if (currentResolutionHeight > _clientSize.Height)
                    currentResolutionHeight = (int)_clientSize.Height;


                //显示图片
                WriteableBitmap tempBitmap = ShowBitmap.ResizeEx(currentResolutionWidth, currentResolutionHeight);



                ShowBitmap = null;

                // A full garbage collection runs after each successful resize.
                System.GC.Collect();

                return tempBitmap;
            }
            catch (System.Exception)
            {

            }

            return null;
        }



        /// <summary>
        /// The arguments of the last BorderProcess call, kept for ApplyBorder; an empty name means
        /// no border has been chosen yet.
        /// </summary>
        private string _currBorderItemName = "";
        private int _currOperateType = 0;
        private string _currConfigPath = "";
        private bool _currLocalOrSto = false;
        private int _currEffectType = 1;

        //边框处理
        //布局的方式进行修饰，但是是可以重绘的，采用像素遍历的方式修饰图片
        public WriteableBitmap BorderProcess(string bordername, int CurOperate, string configPath, bool localOrIst, int effectType, BackgroundWorker backgroundWorker = null)
        {
            // With no preview, an empty 0x0 bitmap is returned and the recorded choice is left
            // unchanged.
            if (App.mainEditor.ShowBitmap == null) { return new WriteableBitmap(0, 0); }


            _currBorderItemName = bordername;
            _currOperateType = CurOperate;
            _currConfigPath = configPath;
            _currLocalOrSto = localOrIst;
            _currEffectType = effectType;
            

            WriteableBitmap showBitmap = null;

            //存储处理图
            string borderePath = string.Format("UndoList/BorderUndo/{0}.jpg", bordername);

            // The cache file is named from the border name alone, so calls with the same name but
            // other settings reuse one file.
            if (DirAndFile.FileExists_Isolated(borderePath))
            {
                WriteableBitmap bitmap = DirAndFile.OpenImage_Isolated(borderePath);
                if (bitmap != null)
                {
                    showBitmap = bitmap;
                }
            }

            // If the file is missing or fails to open, the border is rebuilt from a clone, so
            // MainBitmap itself stays untouched.
            if (showBitmap == null)
            {
                //复制原始图
                showBitmap = App.mainEditor.MainBitmap.Clone();

                BorderAlgorithm(ref showBitmap, _currBorderItemName, CurOperate, configPath, localOrIst, effectType, backgroundWorker);

                // The result is stored as JPEG at quality 90, so later loads come back through
                // lossy compression.
                showBitmap.SaveJpegToIsolated(borderePath, 90);
            }


            // The full-size bordered image is returned only after it has been fitted to the
            // window; null comes back if the window size is not set yet.
            return OnAutoSize(showBitmap);
        }

        //应用边框
        public bool ApplyBorder(BackgroundWorker backgroundWorker = null)
        {
            //获取原始图
            WriteableBitmap bitmap = App.mainEditor.MainBitmap;

            // With no image or no recorded border, only OffSetMainBitmap runs and its result is
            // returned.
            if (bitmap == null || _currBorderItemName == "")
            {
                return App.mainEditor.OffSetMainBitmap();
            }


            //存储处理图
            string borderePath = string.Format("UndoList/BorderUndo/{0}.jpg", _currBorderItemName);

            // A cached result replaces the image; without one, the border is drawn directly on
            // MainBitmap, not on a clone.
            if (DirAndFile.FileExists_Isolated(borderePath))
            {
                bitmap = DirAndFile.OpenImage_Isolated(borderePath);
            }
            else
            {
                //边框处理
                BorderAlgorithm(ref bitmap, _currBorderItemName, _currOperateType, _currConfigPath, _currLocalOrSto, _currEffectType, backgroundWorker);
            }


            // The bordered bitmap is passed to SetMainBitmap with false, and that call's result
            // becomes this method's result.
            return App.mainEditor.SetMainBitmap(bitmap, false);
        }

        //取消按钮
        public bool CancelBorder()
        {
            // The result of OffSetMainBitmap is ignored, so cancelling always reports true.
            App.mainEditor.OffSetMainBitmap();
            return true;
        }



        //边框算法
        private void BorderAlgorithm(ref WriteableBitmap bmp, string bordername, int CurOperate, string configPath, bool localOrIst, int effectType, BackgroundWorker backgroundWorker = null)
        {
            CFrameNewSimple cframenew = new CFrameNewSimple();

            // Operation 0 composites a frame read from configPath and replaces bmp, which is why
            // it is passed by ref. Any other value applies effect effectType into the existing
            // pixel array instead.
            if (CurOperate == 0)
            {
                //1. 画框
                cframenew.ReadFrameFile(configPath, localOrIst);

                bmp = cframenew.GetCompositeImage(bmp);
            }
            else
            {
                //2. 效果框
                Effect.Effect_Xcbk(bmp.Pixels, bmp.PixelWidth, bmp.PixelHeight, effectType, configPath, localOrIst);
            }

            cframenew = null;

            // A full garbage collection runs after every border pass, whichever branch ran.
            System.GC.Collect();
        }
    }
}
