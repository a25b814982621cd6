/*
 * Holds one shared working image for the face-beautify screens, a file-based undo/redo history of
 * it, and a copy scaled to fit the screen for display. Each new image goes through SetMainBitmap,
 * which caps its size, saves it through AddUndo as the next numbered JPEG snapshot in isolated
 * storage, and then refits the display copy. Undo and Redo move an index over those snapshots and
 * reload one of them. The current and highest snapshot numbers are copied into application
 * settings and read back by the constructor, and SetUndoEnable turns them into the status the UI
 * reads. The class also shows an animated help popup and a message box.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Pritavo.Phone.WpDsp;
using pritavo.EditingLayer.BeautifyFace;

namespace pritavo.EditingLayer.BeautifyFace
{
    public class FaceMainManager
    {
        //单实例
        private static readonly FaceMainManager _faceMainSingle = new FaceMainManager();

        /// <summary>
        /// Number of the snapshot now loaded, counting from 1 as the first image; 0 means no
        /// snapshot has been taken since an open.
        /// </summary>
        private int _currUndo = 0;
        /// <summary>
        /// Highest snapshot number on disk; redo is possible only while _currUndo is below it.
        /// </summary>
        private int _sumUndo = 0;
        /// <summary>
        /// Derived from the two counters by SetUndoEnable; recompute it after changing either one.
        /// </summary>
        private eUndoStatus _undoEnable = eUndoStatus.UB_NULL;
        //工作区图像(主图像)
        private WriteableBitmap _mainBitmap = null;
        //显示图像(ImageControl中缩放后的图像)
        private WriteableBitmap _showBitmap = null;

        /// <summary>
        /// Stays zero until the view sets ClientSize, and OnAutoSize does nothing while either side
        /// is zero or less.
        /// </summary>
        private Size _clientSize = new Size(0, 0);
        /// <summary>
        /// The snapshot folder must exist before any counters read back from settings point to
        /// files inside it.
        /// </summary>
        private FaceMainManager()
        {
            DirAndFile.CreateDirectory_Isolated("UndoList/FaceMainUndo");
            InitializeSettings();
        }

        /// <summary>
        /// Each counter is read back when present and otherwise stored as 0, so later Add_Settings
        /// calls only overwrite; the same value object is reused for both reads.
        /// </summary>
        private void InitializeSettings()
        {
            object value = new object();
            _currUndo = 0;
            if (true == ReadValue_Settings("gFaceCurrUndo", ref value))
            {
                _currUndo = (int)(value);
            }
            else
            {
                Add_Settings("gFaceCurrUndo", _currUndo);
            }

            _sumUndo = 0;
            if (true == ReadValue_Settings("gFaceSumUndo", ref value))
            {
                _sumUndo = (int)(value);
            }
            else
            {
                Add_Settings("gFaceSumUndo", _sumUndo);
            }

            SetUndoEnable();
        }

        /// <summary>
        /// WriteableBitmap 返回列表，撤销操作（后退）
        /// </summary>
        public bool Undo()
        {
            //第一个是原图（不可以回退了）
            if (_currUndo <= 1)
            {
                // Snapshot 1 is the opened image, so there is nothing earlier to return to.
                return false;
            }
            // The index moves first so that the path names the earlier snapshot, e.g. with 3
            // snapshots and _currUndo 3, file 2 is loaded.
            _currUndo--;
            string path = string.Format("UndoList/FaceMainUndo/Pritavo_face_{0}.jpg", _currUndo);

            WriteableBitmap undoMainBitmap = DirAndFile.OpenImage_Isolated(path);
            if (null != undoMainBitmap)
            {
                _mainBitmap = undoMainBitmap;
            }
            else
            {
                // If the file cannot be read, the index goes back and the current image is kept,
                // and nothing is reported as undone.
                _currUndo++;
                return false;
            }
            // Only the current index changes here; the total stays, so the undone snapshots remain
            // available for Redo.
            Add_Settings("gFaceCurrUndo", _currUndo);
            // The working image was replaced, so the display copy is rebuilt to fit the client
            // area.
            OnAutoSize();
            SetUndoEnable();
            // UB_REDO after an undo means snapshot 1, the opened image, is loaded again, so the
            // saved state follows whether that original was saved.
            if (_undoEnable == eUndoStatus.UB_REDO)
            {
                PritavoDefine.IsSaved = true;
                PritavoDefine.IsRecentlyChanged = !PritavoDefine.IsOriginalImageSaved;
            }
            else
            {
                PritavoDefine.IsSaved = false;
                PritavoDefine.IsRecentlyChanged = true;
            }
            return true;
        }
        /// <summary>
        /// WriteableBitmap 返回列表后，重做操作（前进）
        /// </summary>
        public bool Redo()
        {
            //不能在返回列表寻找（已是最新的图像）
            if (_sumUndo <= 1 || _currUndo >= _sumUndo)
            {
                // Fails when there is no history or the newest snapshot is already loaded.
                return false;
            }
            _currUndo++;
            string path = string.Format("UndoList/FaceMainUndo/Pritavo_face_{0}.jpg", _currUndo);

            WriteableBitmap redoMainBitmap = DirAndFile.OpenImage_Isolated(path);
            if (null != redoMainBitmap)
            {
                _mainBitmap = redoMainBitmap;
            }
            else
            {
                // A file that cannot be read restores the index and keeps the current image.
                _currUndo--;
                return false;
            }

            Add_Settings("gFaceCurrUndo", _currUndo);
            OnAutoSize();
            SetUndoEnable();
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
            return true;
        }

        /// <summary>
        /// Example: with 3 snapshots, _currUndo 1 gives UB_REDO, 2 gives UB_ALL and 3 gives
        /// UB_UNDO; with one snapshot or none, every value gives UB_NULL.
        /// </summary>
        private void SetUndoEnable()
        {
            if (_sumUndo <= 1)
            {
                _undoEnable = eUndoStatus.UB_NULL;
                return;
            }
            if (_currUndo <= 1)
            {
                _undoEnable = eUndoStatus.UB_REDO;
                return;
            }
            if (_currUndo < _sumUndo)
            {
                _undoEnable = eUndoStatus.UB_ALL;
                return;
            }
            _undoEnable = eUndoStatus.UB_UNDO;
        }

        /// <summary>
        /// Rebuilds _showBitmap as a resized copy of _mainBitmap; any exception leaves the old
        /// display copy in place and returns false.
        /// </summary>
        private bool OnAutoSize(bool autoSize = false)
        {
            try
            {
                if (_mainBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return false;
                }

                int changeUserControlW = PritavoDefine.CurrentResolutionWidth;     //ImageControl的宽
                int changeUserControlH = PritavoDefine.CurrentResolutionHeight;    //ImageControl的高
                // With autoSize true and a display copy of the same proportions present, the
                // existing display size is reused; otherwise the image is fitted to the client area.
                if (_showBitmap == null || autoSize == false || _showBitmap.PixelWidth * _mainBitmap.PixelHeight != _showBitmap.PixelHeight * _mainBitmap.PixelWidth)
                {
                    // The smaller of the two ratios is used so that both sides fit, e.g. a
                    // 1000x800 image in a 480x628 area gives 0.48 and 0.785, so scale 0.48 and
                    // 480x384.
                    double wScale = _clientSize.Width / _mainBitmap.PixelWidth;
                    double hScale = _clientSize.Height / _mainBitmap.PixelHeight;
                    double scale = 1;
                    scale = hScale;
                    if (wScale < hScale)
                    {
                        scale = wScale;
                    }

                    changeUserControlW = (int)(_mainBitmap.PixelWidth * scale);
                    changeUserControlH = (int)(_mainBitmap.PixelHeight * scale);
                    // Clamps the computed size so it can never be larger than the client area.
                    if (changeUserControlW > _clientSize.Width)
                    {
                        changeUserControlW = (int)_clientSize.Width;
                    }
                    if (changeUserControlH > _clientSize.Height)
                    {
                        changeUserControlH = (int)_clientSize.Height;
                    }
                }
                else
                {
                    changeUserControlW = _showBitmap.PixelWidth;
                    changeUserControlH = _showBitmap.PixelHeight;
                }

                // The working image itself is not changed; only the display copy is replaced.
                _showBitmap = WriteableBitmapEx.ResizeEx(_mainBitmap, changeUserControlW, changeUserControlH);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes a value under a key, adding the key when it is new or overwriting the stored
        /// value when it exists.
        /// </summary>
        public bool Add_Settings(string key, object value)
        {
            try
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
                {
                    IsolatedStorageSettings.ApplicationSettings[key] = value;
                }
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add(key, value);
                }
                return true;
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
            }
            return false;
        }
        /// <summary>
        /// Leaves value untouched and returns false when the key is absent.
        /// </summary>
        public bool ReadValue_Settings(string key, ref object value)
        {
            try
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
                {
                    value = IsolatedStorageSettings.ApplicationSettings[key];
                    return true;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Rejects null or empty bitmaps; in every other case a snapshot is added, even when the
        /// same bitmap object is passed in again.
        /// </summary>
        public bool SetMainBitmap(WriteableBitmap bmp, bool IsOpen = false)
        {
            if (null == bmp || bmp.PixelWidth == 0 || bmp.PixelHeight == 0)
            {
                return false;
            }

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            // The longer side is set to the limit and the other side is scaled to keep
            // proportions, e.g. 3000x1500 with a limit of 1500 becomes 1500x750.
            if (width > PritavoDefine.ImageSize || height > PritavoDefine.ImageSize)
            {
                if (width > height)
                {
                    double scale = (double)PritavoDefine.ImageSize / width;
                    width = PritavoDefine.ImageSize;
                    height = (int)(height * scale);
                }
                else
                {
                    double scale = (double)PritavoDefine.ImageSize / height;
                    height = PritavoDefine.ImageSize;
                    width = (int)(width * scale);
                }
                bmp = WriteableBitmapEx.ResizeEx(bmp, width, height);
            }
            if (bmp != _mainBitmap)
            {
                _mainBitmap = bmp;
            }
            if (true == IsOpen)
            {
                // With the index at 0, AddUndo deletes snapshots 1 through _sumUndo and writes the
                // new image as snapshot 1, so an open starts a fresh history.
                _currUndo = 0;
            }
            AddUndo();
            // On open, IsOpen true keeps the existing display size when a display copy of the
            // same proportions already exists.
            OnAutoSize(IsOpen);

            return true;
        }

        /// <summary>
        /// WriteableBitmap 返回列表，添加操作(前进)
        /// </summary>
        public bool AddUndo()
        {
            // Saves _mainBitmap as the next snapshot; callers replace _mainBitmap before calling
            // it.
            if (_mainBitmap == null)
            {
                return false;
            }

            // A new edit after one or more undos discards the snapshots beyond the current one,
            // e.g. _currUndo 2 and _sumUndo 4 deletes files 3 and 4.
            if (_currUndo < _sumUndo)
            {
                for (int i = _currUndo + 1; i <= _sumUndo; i++)
                {
                    string path = string.Format("UndoList/FaceMainUndo/Pritavo_face_{0}.jpg", i);
                    DirAndFile.DeleteFile_Isolated(path);
                }
            }

            _currUndo++;
            string undoPath = string.Format("UndoList/FaceMainUndo/Pritavo_face_{0}.jpg", _currUndo);

            // Snapshots are written as JPEG at quality 100, and the total is cut to the new index
            // so that nothing stays redoable.
            if (_mainBitmap.SaveJpegToIsolated(undoPath, 100) == true)
            {
                _sumUndo = _currUndo;
            }
            else
            {
                // If the save fails, the index is moved back and the total is cut to it, so the
                // history ends at the last snapshot that was written.
                _currUndo--;
                _sumUndo = _currUndo;
            }

            // Both counters are stored after every addition so that the constructor can read them
            // back.
            Add_Settings("gFaceCurrUndo", _currUndo);
            Add_Settings("gFaceSumUndo", _sumUndo);

            SetUndoEnable();
            return true;
        }

        /// <summary>
        /// Drops both bitmaps so they can be collected; anything that reads MainBitmap or
        /// ShowBitmap afterwards gets null until SetMainBitmap is called again.
        /// </summary>
        public void CleanMemory()
        {
            _showBitmap = null;
            _mainBitmap = null;
            GC.Collect();
        }

        public void OpenHelpPanel(string imageUri, Popup popop)
        {
            //初始化界面
            Grid helpPanel = new Grid();
            helpPanel.Width = Application.Current.Host.Content.ActualWidth;
            helpPanel.Height = Application.Current.Host.Content.ActualHeight; ;
            // A mostly opaque black layer covers the whole screen behind the help picture.
            helpPanel.Background = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0));
            // The origin (1,1) makes the scale animation grow from and shrink toward the
            // bottom-right corner.
            helpPanel.RenderTransformOrigin = new Point(1, 1);
            // Any pointer entering the overlay starts the closing animation.
            helpPanel.MouseEnter += (sender, e) =>
            {
                OnHelpAnimation(helpPanel, popop, false);
            };

            //缩放
            TransformGroup group = new TransformGroup();
            // This ScaleTransform at index 0 of the group is the target of the animation paths in
            // OnHelpAnimation.
            group.Children.Add(new ScaleTransform());
            helpPanel.RenderTransform = group;
            Image image = new Image()
            {
                Width = 146.65 * 2,
                Height = 211.4 * 2,
                Source = new BitmapImage(new Uri(imageUri, UriKind.Relative))
            };
            helpPanel.Children.Add(image);

            // The overlay replaces any earlier content of the popup.
            popop.Child = helpPanel;

            //动画处理并打开窗口
            OnHelpAnimation(helpPanel, popop, true);
        }

        //缩放，打开动态效果 
        public void OnHelpAnimation(Panel helpPanel, Popup popup, bool open)
        {
            //动画效果
            Storyboard storyboard = new Storyboard();
            // Opening scales from 0 to 1 over 0.45 s; closing scales from 1 to 0 between 0.05 s
            // and 0.45 s.
            double beginTime1 = 0.0;
            double beginValue1 = 0.0;
            double endTime1 = 0.45;
            double endValue1 = 1;
            if (open == false)
            {
                beginTime1 = 0.05;
                beginValue1 = 1.0;
                endTime1 = 0.45;
                endValue1 = 0.0;
            }

            //X轴 打开动态效果 
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(beginTime1)),
                Value = beginValue1
            });
            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(endTime1)),
                Value = endValue1
            });
            // Both axes animate with the same key frames, so the panel keeps its proportions while
            // it scales.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(RenderTransform).(Children)[0].ScaleX"));
            Storyboard.SetTarget(animation, helpPanel);
            storyboard.Children.Add(animation);

            //Y轴 打开动态效果 
            animation = new DoubleAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(beginTime1)),
                Value = beginValue1
            });
            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(endTime1)),
                Value = endValue1
            });
            Storyboard.SetTargetProperty(animation, new PropertyPath("(RenderTransform).(Children)[0].ScaleY"));
            Storyboard.SetTarget(animation, helpPanel);
            storyboard.Children.Add(animation);

            storyboard.Begin();

            // The popup opens at once, so the growth is visible; when closing, it is hidden only
            // after the shrink completes.
            if (open == true)
            {
                popup.IsOpen = true;
            }
            else
            {
                storyboard.Completed += (sender, e) =>
                {
                    popup.IsOpen = false;
                };
            }
        }

        public void ShowMsgbox(string content)
        {
            //msgbox的显示区域
            MsgBox.MsgBtn.Current().Margin = new Thickness(150, 586, 0, 0);
            // The message text is passed to the shared message box through its DataContext, after
            // its position and width are set.
            MsgBox.Text txt = new MsgBox.Text(content);

            MsgBox.MsgBtn.Current().Width = 355;
            MsgBox.MsgBtn.Current().DataContext = txt;
            MsgBox.MsgBtn.Current().Show();
        }

        public eUndoStatus UndoEnable { get { return _undoEnable; } }

        public WriteableBitmap MainBitmap { get { return _mainBitmap; } }

        public WriteableBitmap ShowBitmap
        {
            get { return _showBitmap; }
            set
            {
                _showBitmap = value;
            }
        }

        public Size ClientSize
        {
            get { return _clientSize; }
            set
            {
                // Setting the size refits the display copy to the new area, without the proportion
                // check that OnAutoSize(true) applies.
                _clientSize = value;
                OnAutoSize();
            }
        }

        /// <summary>
        /// Every caller gets the one instance created when the class is initialized.
        /// </summary>
        public static FaceMainManager GetSingle_Instance()
        {
            return _faceMainSingle;
        }
    }
}
