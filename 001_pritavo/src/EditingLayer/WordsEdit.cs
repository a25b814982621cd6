using System;
using System.Windows.Media.Imaging;
using System.Windows;

namespace pritavo.EditingLayer
{
    public class WordsEdit
    {
        private static WordsEdit _wordsEdit;
        public static WordsEdit Instance
        {
            // Created on first use without locking, so it is meant for the UI thread only.
            get { return _wordsEdit ?? (_wordsEdit = new WordsEdit()); }
        }
        
        /// <summary>
        /// 设置窗口大小
        /// </summary>
        private Size _clientSize = new Size(0, 0);
        public Size ClientSize
        {
            get { return (_clientSize); }
            set
            {
                _clientSize = value;
                // Fits the editor's main image to this layer's area, so a later size never
                // resamples a shrunk display copy, and replaces the display copy only when a new
                // bitmap comes back; a null result keeps it.
                var tmpShowBitmap = OnAutoSize(App.mainEditor.MainBitmap);
                if (tmpShowBitmap != null && tmpShowBitmap != App.mainEditor.ShowBitmap)
                    App.mainEditor.ShowBitmap = tmpShowBitmap;
            }
        }
        /// <summary>
        ///  自动调整大小可拉伸
        /// </summary>
        private WriteableBitmap OnAutoSize(WriteableBitmap ShowBitmap)
        {
            try
            {
                if (ShowBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return null;
                }

                int x = PritavoDefine.CurrentResolutionWidth;
                int y = PritavoDefine.CurrentResolutionHeight;


                // Same fit-inside scale as MainEditor.
                double fWidth = _clientSize.Width / ShowBitmap.PixelWidth;
                double fHeight = _clientSize.Height / ShowBitmap.PixelHeight;
                double fSet = 1;

                fSet = fHeight;

                if (fWidth < fHeight)
                {
                    fSet = fWidth;
                }
                x = (int)(ShowBitmap.PixelWidth * fSet);
                y = (int)(ShowBitmap.PixelHeight * fSet);

                if (x > _clientSize.Width)
                {
                    x = (int)_clientSize.Width;
                }
                if (y > _clientSize.Height)
                {
                    y = (int)_clientSize.Height;
                }

                var result = ShowBitmap.ResizeEx(x, y);
                // This clears only the local parameter; the caller's bitmap stays referenced.
                ShowBitmap = null;
                GC.Collect();
                return result;
            }
            catch (System.Exception)
            { }
            return null;
        }  
    }
}
