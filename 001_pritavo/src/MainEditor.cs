/*
 * Keeps the main picture being edited, a copy of it fitted to the window for display, and a
 * numbered undo history stored as JPEG files in isolated storage. Each recorded change goes
 * through AddUndo, which writes entry _currUndo+1 and drops any redo tail. Undo, Redo and
 * GoForward reload an entry by index and refit it through OnAutoSize. The index and count are
 * mirrored into application settings, so Application_Deactivated and Application_Activated can
 * rebuild the editor from storage. SetUndoEnable turns the two counters into the undo/redo status
 * that callers read, and SaveImage exports the main picture to the media library and the start
 * tile.
 */
using System;
using System.Collections.Generic;
using Windows.UI;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using pritavo.CommonCs;
using Pritavo.Phone.WpDsp;
using pritavo;
using System.Windows.Resources;


namespace pritavo
{
    //主图片编辑器类
    public sealed class MainEditor
    {
        #region 字段
        /// <summary>
        /// Index of the undo file holding the current main picture; entries are numbered from 1,
        /// and 0 means nothing has been written since the history was reset.
        /// </summary>
        private int _currUndo;
        /// <summary>
        /// Number of undo files kept, which is also the highest valid index; entries above
        /// _currUndo form the redo tail.
        /// </summary>
        private int _sumUndo;
        // 撤销和重做的权限
        private eUndoStatus _undoEnable;
        /// <summary>
        /// 主图片
        /// </summary>
        private WriteableBitmap _mainBitmap = null;
        /// <summary>
        /// 这个图片是用来显示的
        /// </summary>
        private WriteableBitmap _showBitmap = null;
        // 当前的分辨率值
        private Resolutions _currentResolution;
        // 唯一实例
        private static readonly MainEditor _mainSingle = new MainEditor();

        #endregion

        #region 界面可见的方法

        /// <summary>
        /// 触发 对程序进行设置。
        /// </summary>
        public void Application_Deactivated(bool ChooserTask = false)
        {
            try 
            {
                if (ChooserTask) // 外部应用回调的情况
                {
                    // When an external chooser returns, both counters are zeroed, so the next
                    // Application_Activated sees an empty history and returns without reloading a
                    // picture.
                    _currUndo = _sumUndo = 0;
                }
                // The counters and the window size go into application settings so
                // Application_Activated can restore them; any exception here is swallowed.
                Add_Settings("gCurrUndo", _currUndo);
                Add_Settings("gSumUndo", _sumUndo);
                Add_Settings("gClientSize", _clientSize);
            }
            catch (System.Exception)
            { }
        }
        /// <summary>
        /// 进入了程序 。
        /// </summary>
        public void Application_Activated()
        {
            try
            {
                // Reloads gCurrUndo and gSumUndo from settings and recomputes the undo status from
                // them.
                InitializeSettings();
                // 撤销缓存中没有数据
                if (_sumUndo <= 0)
                {
                    return;
                }
                object obj = new object();
                // The stored window size is restored before the picture loads, so OnAutoSize below
                // fits the display copy to it; if the key is absent, the current size stays.
                if (ReadValue_Settings("gClientSize", ref obj))
                {
                    _clientSize = (Size)obj;
                    
                }

                // Reloads the entry at the restored index as the main picture and rebuilds the
                // display copy from it.
                string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
                _mainBitmap = DirAndFile.OpenImage_Isolated(strFileName);
                OnAutoSize();
            }
            catch (Exception)
            { }
        }      
      	//得到撤销管理缓存的唯一实例
        public static MainEditor GetSingle_Instance()
        {
            // The instance comes from the static readonly initializer, so the constructor runs
            // once, creating the undo folder and reading the settings.
            return _mainSingle;
        }

        /// <summary>
        /// 是否能 撤销前进
        /// </summary>
        public bool CanGoForward()
        {
            // 撤销缓存中没有数据
            if (_sumUndo <= 0)
            {
                return false;
            }

            // Uses the same condition as GoForward, so callers can test before calling it.
            return true;
        }
        /// <summary>
        /// 撤销前进
        /// </summary>
        public bool GoForward()
        {
            // 撤销缓存中没有数据
            if (_sumUndo <= 0)
            {
                return false;
            }


            // Reloads the entry at the current index without moving it, so the main picture
            // returns to the last recorded state; the counters and settings are not changed.
            string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
            _mainBitmap = DirAndFile.OpenImage_Isolated(strFileName);
            OnAutoSize();
            SetUndoEnable();

            return true;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public bool Undo()
        {
            // 没有数据可以供撤销
            if (_currUndo <= 1)
            {
                // At index 1 the main picture is the first entry, so there is nothing earlier to
                // return to.
                return false;
            }
            // The index moves first so the file name points at the previous entry; for example,
            // going from 3 to 2 loads Pritavo_Phon_2.jpg.
            _currUndo--;
            string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
            WriteableBitmap wb = DirAndFile.OpenImage_Isolated(strFileName);
            if (wb != null)
            {
                _mainBitmap = wb;
            }
            else
            {
                // A failed load restores the index, leaving the main picture and the counters
                // untouched.
                _currUndo++;
                return false;
            }

            // Only the index is persisted; the count stays the same because the later entries
            // remain on disk for Redo.
            Add_Settings("gCurrUndo", _currUndo);
            OnAutoSize();
            SetUndoEnable();

            // 是否保存了图片。
            if (_undoEnable == eUndoStatus.UB_REDO)
            {
                // UB_REDO at this point means the index is back at 1 with later entries present,
                // so the picture is entry 1; it counts as saved, and as changed only when the
                // original image was not saved.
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
        /// 重做
        /// </summary>
        public bool Redo()
        {
            // 没有数据可以供撤销
            if (_sumUndo <= 1 || _currUndo >= _sumUndo)
            {
                // Redo needs at least two entries and one later than the current; for example,
                // index 2 of 4 moves to 3.
                return false;
            }
            _currUndo++;
            string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
            WriteableBitmap wb = DirAndFile.OpenImage_Isolated(strFileName);
            if (wb != null)
            {
                _mainBitmap = wb;
            }
            else
            {
                // A failed load steps the index back and returns false without touching the
                // picture.
                _currUndo--;
                return false;
            }

            Add_Settings("gCurrUndo", _currUndo);
            OnAutoSize();
            SetUndoEnable();

            // A redone state is always at index 2 or above, so it is marked as changed and
            // unsaved.
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;

            return true;
        }

        /// <summary>
        /// 纠正 原始图片的方向
        /// </summary>
        /// <param name="FileStream">原始图片流 保证可以的使用。</param>
        /// <param name="bmp">需要修改的图片 是用来处理 摄像头拍摄照片方向的。</param>
        /// <param name="bRotate">摄像头拍摄的照片处理标记</param>
        /// <returns></returns>
        public WriteableBitmap ResetMainImage(Stream FileStream, WriteableBitmap bmp,bool bRotate = true)
        {
            // A null stream, like a null bitmap further down, yields an empty 0×0 bitmap rather
            // than null.
            if (FileStream == null)
            {
                return (new WriteableBitmap(0, 0));
            }

            // Rewinds the stream so the EXIF data is read from the start of the file; the position
            // is not reset after reading.
            FileStream.Position = 0;
            ExifLib.JpegInfo info = ExifLib.ExifReader.ReadJpeg(FileStream, "undefine");
            int angle = 0;
            // Only these four orientations map to an angle; any other orientation value leaves the
            // angle at 0 and the bitmap unrotated.
            switch (info.Orientation)
            {
                // 0
                case ExifLib.ExifOrientation.TopLeft:
                case ExifLib.ExifOrientation.Undefined:// 方向没有定义 的情况。
                    angle = 0;
                    break;
                // 90
                case ExifLib.ExifOrientation.TopRight:
                    angle = 90;// 90
                    break;
                // 180
                case ExifLib.ExifOrientation.BottomRight:
                    angle = 180;// 180
                    break;
                // 270
                case ExifLib.ExifOrientation.BottomLeft:
                    angle = 270;// 270
                    break;
            }

            
            if (bmp != null)
            {
                if (angle > 0)
                {
                    // The rotated result replaces bmp; when the angle is 0, the caller's bitmap
                    // itself is returned.
                    bmp = bmp.RotateFlip(angle);
                }
                return bmp;
            }

            return (new WriteableBitmap(0, 0));
        }

        /// <summary>
        /// 设置主图片
        /// </summary>
        /// <param name="bmp">主图片</param>
        /// <param name="IsOpen">是否是 重新打开图片的情况</param>
        public bool SetMainBitmap(WriteableBitmap bmp, bool IsOpen = false)
        {
            if (bmp == null || bmp.PixelWidth == 0 || bmp.PixelHeight == 0)
            {
                return false;
            }
            // 只允许图片不大于 ImageSize
            int x = bmp.PixelWidth;
            int y = bmp.PixelHeight;
            // The longer side is capped at ImageSize and the other side is scaled by the same
            // factor and truncated; if ImageSize were 1000, a 4000×3000 picture would become
            // 1000×750. A square picture takes the else branch with the same result.
            if ((x > PritavoDefine.ImageSize) || (y > PritavoDefine.ImageSize))
            {
                if (x > y)
                {
                    double fSet = ((double)PritavoDefine.ImageSize / (double)x);
                    x = PritavoDefine.ImageSize;
                    y = (int)((double)y * fSet);
                }
                else
                {
                    double fSet = ((double)PritavoDefine.ImageSize / (double)y);
                    y = PritavoDefine.ImageSize;
                    x = (int)((double)x * fSet);
                }
                bmp = bmp.ResizeEx(x, y);
            }

            if (bmp != _mainBitmap)
            {
                _mainBitmap = bmp;
            }
            if (IsOpen)//是打开图片时执行的操作
            {
                // Opening resets the index to 0, so AddUndo below first deletes old entries
                // 1.._sumUndo and then writes the new picture as entry 1; on a successful write
                // this leaves one entry and status UB_NULL.
                _currUndo = 0;
            }
            AddUndo();//最开始打开图片会把原图存进撤销
            // On open, a display copy that already exists keeps its pixel size when the new image
            // has its proportions, and OnAutoSize only re-samples the new image into it.
            OnAutoSize(IsOpen);//是否打开图片  
            return true;
        }
        /// <summary>
        /// 将待保存图片，传值到主容器
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public bool SetMainBitmapToSave(WriteableBitmap bmp)
        {
            // Swaps in the picture without recording an undo entry or rebuilding the display copy;
            // null is accepted.
            _mainBitmap = bmp;
            return true;
        }

        /// <summary>
        /// 按当前窗口大小重新生成显示图片
        /// </summary>
        /// <returns>true：设置成功 false 失败</returns>
        public bool OffSetMainBitmap()
        {
            // Returns false when there is no picture, the window size is not positive, or resizing
            // throws.
            return OnAutoSize();
        }

        public string UndoListPic
        {
            get
            {
                // Uses the same naming scheme as every undo entry, so it gives the file of the
                // current state.
                return (string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo));
            }
        }

        /// <summary>
        /// 保存一个拼图服务需要的缓存。
        /// </summary>
        /// <returns></returns>
        public void SavePuzzleShareImage()
        {
            // Overwrites the current entry in place at JPEG quality 95, so a later Undo, Redo or
            // GoForward to this index loads this version; the counters are not changed.
            string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
            _mainBitmap.SaveJpegToIsolated(strFileName, 95);
        }

        /// <summary>
        /// 获得 撤销或重做的权限状态
        /// </summary>
        public eUndoStatus UndoEnable
        {
            get
            {
                return (_undoEnable);
            }
        }

        /// <summary>
        /// 返回主要图片
        /// </summary>
        public WriteableBitmap MainBitmap
        {
            get
            {
                return (_mainBitmap);
            }
        }

        /// <summary>
        /// 返回用来显示主要图片
        /// </summary>
        public WriteableBitmap ShowBitmap
        {
            get
            {
                return (_showBitmap);
            }
            set // 得到了 扩展图片。
            {
                // Other layers, such as WordsEdit, install their own display copy here; the next
                // OnAutoSize call replaces it with a fresh resize of the main picture.
                _showBitmap = value;
            }
        }
       // 保存于本地的图片路径。
        public List<string> SavedImageFilePaths { get; set; }
        /// <summary>
        /// 设置窗口大小
        /// </summary>
        private Size _clientSize = new Size(0,0);
        public Size ClientSize
        {
            get
            {
                return (_clientSize);
            }
            set
            {
                // Each size change rebuilds the display copy; before a picture is set, this only
                // stores the size.
                _clientSize = value;
                OnAutoSize();
            }
        }

        /// <summary>
        /// 清空内存中的数据，释放内存。
        /// </summary>
        public void ClearMemoryData()
        {
            // Only the in-memory pictures are dropped, while the counters and undo files remain,
            // so GoForward can reload the current entry. The second Collect reclaims objects whose
            // finalizers ran in between.
            ShowBitmap = null;
            _mainBitmap = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        #endregion

        #region 私有成员
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private MainEditor()     
        {
            // The undo folder is created here because AddUndo writes into it without creating it.
            DirAndFile.CreateDirectory_Isolated("UndoList/MainUndo");
            InitializeSettings();
        }

        /// <summary>
        /// 初始化设置
        /// </summary>
        private void InitializeSettings()
        {
            _currentResolution = PritavoDefine.CurrentResolution;
            // A single placeholder is shared by both reads and is overwritten whenever a key is
            // found.
            object objValue = new object();

            // 当前撤销索引
            _currUndo = 0;
            // A missing key is written with 0, so a first run starts with an empty history and
            // both keys exist afterwards.
            if (ReadValue_Settings("gCurrUndo", ref objValue))
            {
                _currUndo = (int)objValue;
            }
            else
            {
                Add_Settings("gCurrUndo",_currUndo);
            }
            // 当前撤销数量
            _sumUndo = 0;
            if (ReadValue_Settings("gSumUndo", ref objValue))
            {
                _sumUndo = (int)objValue;
            }
            else
            {
                Add_Settings("gSumUndo", _sumUndo);
            }
            // 设置 撤销和重做权限
            SetUndoEnable();
        }

        /// <summary>
        ///  自动调整大小可拉伸
        /// </summary>
        private bool OnAutoSize(bool IsOpen = false)
        {
            try
            {
                if (_mainBitmap == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return false;
                }

                int x = PritavoDefine.CurrentResolutionWidth;
                int y = PritavoDefine.CurrentResolutionHeight;

                // The display size is recomputed unless a photo is being opened and a display copy
                // of the same proportions already exists.
                if (_showBitmap == null || (!IsOpen) || _showBitmap.PixelWidth * _mainBitmap.PixelHeight != _showBitmap.PixelHeight * _mainBitmap.PixelWidth)
                {
                    // Fit-inside scale takes the smaller of the two ratios, so the whole picture
                    // shows; for example, a 480×800 window and a 1000×750 picture give 0.48 and
                    // about 1.07, resulting in 480×360.
                    double fWidth = _clientSize.Width / _mainBitmap.PixelWidth;
                    double fHeight = _clientSize.Height / _mainBitmap.PixelHeight;
                    double fSet = 1;

                    fSet = fHeight;

                    if (fWidth < fHeight)
                    {
                        fSet = fWidth;
                    }


                    x = (int)(_mainBitmap.PixelWidth * fSet);
                    y = (int)(_mainBitmap.PixelHeight * fSet);

                    if (x > _clientSize.Width)
                    {
                        x = (int)_clientSize.Width;
                    }
                    if (y > _clientSize.Height)
                    {
                        y = (int)_clientSize.Height;
                    }
                }
                else// 保持图片当前情况。
                {
                    // Keeps the existing pixel size and only resamples the new content; for
                    // example, a 480×360 display copy and a 2000×1500 picture pass the
                    // cross-multiplied test with 720000 on both sides.
                    x = _showBitmap.PixelWidth;
                    y = _showBitmap.PixelHeight;
                }

                // The display copy is replaced only when ResizeEx succeeds; an exception skips the
                // assignment and returns false.
                _showBitmap = _mainBitmap.ResizeEx(x, y);
                //当你使用ResizeEx方法时会在图片两侧出现白边，
                //主要是因为：宽度和高度都采用的向上取整。
                //而正确的应该采用宽度：向下取整，高度：向上取整
                //如果还是有白边，可以采用宽高都用向下取整。
                return true;
            }
            catch (System.Exception)
            {}
            return false;
        }

        /// <summary>
        /// 根据当前情况 设置是否可以撤销或重做
        /// </summary>
        private void SetUndoEnable()
        {
            // With three entries, index 1 gives UB_REDO, 2 gives UB_ALL and 3 gives UB_UNDO; one
            // entry or none gives UB_NULL.
            if (_sumUndo <= 1)
            {
                _undoEnable = eUndoStatus.UB_NULL;// 两个都不能操作
                return;
            }
            if (_currUndo <= 1)
            {
                _undoEnable = eUndoStatus.UB_REDO;// 只能重做
                return;
            }
            if (_currUndo < _sumUndo)
            {
                _undoEnable = eUndoStatus.UB_ALL;// 两个都能操作
                return;
            }

            _undoEnable = eUndoStatus.UB_UNDO;// 只能撤销
            return;
        }

        /// <summary>
        /// 添加一个撤销
        /// </summary>
        public bool AddUndo()
        {
            // With no picture, nothing is recorded and false is returned; every other path returns
            // true, including a failed write.
            if (_mainBitmap == null)
            {
                return (false);
            }

            // 撤销进行到一半了（↓之后的图删掉）
            if (_currUndo < _sumUndo)
            {
                // Example: at index 2 of 4, entries 3 and 4 are deleted and the new state is then
                // written as entry 3.
                for (int i = _currUndo + 1; i <= _sumUndo; i++)
                {
                    string strFileDelete = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", i);
                    DirAndFile.DeleteFile_Isolated(strFileDelete);
                }
            }

            // 添加、设置当前索引、撤销数量
            _currUndo++;
            string strFileName = string.Format("UndoList/MainUndo/Pritavo_Phon_{0}.jpg", _currUndo);
            // Undo entries are written at JPEG quality 100; on success the count becomes the new
            // index.
            if (_mainBitmap.SaveJpegToIsolated(strFileName, 100))
            {
                _sumUndo = _currUndo; // 撤销数量 
            }
            else
            {
                // A failed write steps the index back and cuts the count to it, because any redo
                // files were already deleted above.
                _currUndo--; // 放弃
                _sumUndo = _currUndo;
            }

            // Both counters are persisted after every addition, so Application_Activated reads the
            // same history.
            Add_Settings("gCurrUndo", _currUndo);
            Add_Settings("gSumUndo", _sumUndo);

            SetUndoEnable();
            return (true);
        }

        /// <summary>
        /// 修改或添加程序设置中的条目
        /// </summary>
        /// <param name="key">关键字</param>
        /// <param name="value">值</param>
        /// <returns>true 成功 false 失败</returns>
        public bool Add_Settings(string key, object value)
        {
            try
            {
                // Updates an existing key or adds a new one; only KeyNotFoundException is caught,
                // so other errors reach the caller.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
                {
                    IsolatedStorageSettings.ApplicationSettings[key] = value;
                }
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add(key, value);
                }

                return (true);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            { }
            return (false);
        }

        /// <summary>
        /// 读取当前程序设置
        /// </summary>
        /// <param name="key">关键字</param>
        /// <param name="value">返回值</param>
        /// <returns>false 没有找到该关键字 true 成功返回</returns>
        public bool ReadValue_Settings(string key, ref object value)
        {
            try
            {
                // An absent key leaves value as it was passed in and returns false, so callers
                // decide by the return value.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
                {
                    value = IsolatedStorageSettings.ApplicationSettings[key];
                    return (true);
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            { }
            return (false);
        }

        ///<summary>
        /// 保存文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        /// <remarks>如图片较大写入时间会较长因为使用的是Extensions的SaveJpeg方法</remarks>
        public bool SaveImage(string filename)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    // The JPEG is encoded once at quality 95 into memory, and the same stream is
                    // written twice: to isolated storage and to the media library.
                    Extensions.SaveJpeg(_mainBitmap, stream, _mainBitmap.PixelWidth, _mainBitmap.PixelHeight, 0, 95);//保存在Stream对象中
                    stream.Seek(0, SeekOrigin.Begin);//开始写入
                    // 获得本地存储目录，为以后本地保存做准备
                    using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // With less than 0x80000 bytes (512 KiB) of free isolated space, the
                        // method returns false before anything is written, media library included.
                        if (isoStore.AvailableFreeSpace < 0x80000)
                            return false;
                        //在本地设置中检查是否包含该文件夹，如果没有就新建一个   
                        if (!isoStore.DirectoryExists("Shared/ShellContent/SavedImages"))
                            isoStore.CreateDirectory("Shared/ShellContent/SavedImages");
                        else
                        {
                            // Called with 5 only when the folder already existed; a newly created
                            // folder skips it.
                            IsoManager.DeleteSuperfluousImages("Shared/ShellContent/SavedImages", 5);
                        }
                        //生成一个唯一的文件名（序号自增）
                        long lImgIndex = 100000000000000;
                        object objSaveIndex = null;
                        if (ReadValue_Settings("SavedImageIndex", ref objSaveIndex))
                        {
                            try
                            {
                                lImgIndex = System.Convert.ToInt64(objSaveIndex);
                                lImgIndex++;
                            }
                            catch (InvalidCastException)
                            {
                                lImgIndex = 100000000000000;
                            }
                            catch (Exception)
                            {
                                lImgIndex = 100000000000000;
                            }
                        }
                        else
                        {
                            lImgIndex = 100000000000000;
                        }
                        // The new index is stored before the file is written, so a failed write
                        // still uses up that number.
                        Add_Settings("SavedImageIndex", lImgIndex);
                        //完整的文件名
                        string strimageName = string.Format("{0}/{1}.jpg", "Shared/ShellContent/SavedImages", lImgIndex);
                        // An existing file with the same name is deleted and written again.
                        if (isoStore.FileExists(strimageName))
                            isoStore.DeleteFile(strimageName);
                        IsolatedStorageFileStream fs = isoStore.CreateFile(strimageName); 
                        try
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                stream.CopyTo(fs);//将file对象中的图片写入到fs中也就是存到本地空间中

                            }
                            finally
                            {
                                if (fs != null)
                                    fs.Dispose();
                            }
                        // The tile is updated before the media-library save; if the update throws,
                        // the outer catch returns false and the media-library save is skipped.
                        ResetCycleTiles(strimageName);//生成快速启动磁贴


                    }
                    // Rewound again because CopyTo left the stream at its end.
                    stream.Seek(0, SeekOrigin.Begin);
                    {
                        //用手机默认保存图片的方法将图片保存
                        MediaLibrary ml = new MediaLibrary();
                        // filename names only the media-library picture; the isolated copy uses
                        // the counter name instead.
                        ml.SavePicture(filename, stream);
                    }   
                }

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }
        
        // 重置快速启动磁贴
        private void ResetCycleTiles(string filePath)
        {
            // Takes the first entry of ActiveTiles, which on Windows Phone is the application's
            // primary tile.
            IEnumerator<ShellTile> enumerator = ShellTile.ActiveTiles.GetEnumerator();
            enumerator.MoveNext();
            ShellTile CycleTile = enumerator.Current;

            // The cycle holds two images: the saved picture through an absolute isostore:/ URI
            // into Shared/ShellContent, and a packaged background image through a relative URI.
            List<Uri> images = new List<Uri>() { new Uri("isostore:/" + filePath, UriKind.Absolute) };
            images.Add(new Uri("backgroundlarge.png",UriKind.Relative));
            CycleTileData CycleTileData = new CycleTileData()
            {
                CycleImages = images
            };
            
            // Replaces the tile's cycle images with this list; an exception here propagates to
            // SaveImage's catch.
            CycleTile.Update(CycleTileData);

        }
        #endregion
    }

}
