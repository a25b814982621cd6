/*
 * This page is the hub of the face-beautify tools. It gets a photo from the photo chooser or from
 * the save/share editor, stores it in the shared App.faceMainManager, and shows it through a
 * ScaleManager that handles pinch zoom and drag. The menu items open each tool page, and those
 * pages work on the same shared manager. Undo and redo go through faceMainManager, and after every
 * change the buttons and the contrast icon are refreshed from its UndoEnable state. The pages
 * coordinate through the PritavoDefine flags IsSaved, IsRecentlyChanged and IsOriginalImageSaved,
 * and the Back key uses IsSaved to decide whether to ask before discarding the photo and clearing
 * both shared editors.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Pritavo.Phone.WpDsp;
namespace pritavo
{
    public partial class FaceMainPage : PhoneApplicationPage
    {
        /// <summary>
        /// 图像编辑前原始图像
        /// </summary>
        private WriteableBitmap _originalImageSource;
        /// <summary>
        /// 存储图片大小改变数据
        /// </summary>
        private Models.ScaleManager _scaleManager;
        /// <summary>
        /// 图片是否被放大标记
        /// </summary>
        private bool _isPinch;


        public FaceMainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitLayout()
        {
            // Layout is skipped when the named image element is not available yet, but the
            // undo/redo buttons are still refreshed at the end.
            if (this.ImgMidWnd != null)
            {
                var width = (int)Application.Current.Host.Content.ActualWidth;
                // The client area is the full host width and the host height less a fixed 142. For
                // example, a 480x800 host gives 480x658.
                var height = (int)Application.Current.Host.Content.ActualHeight - 142;
                App.faceMainManager.ClientSize = new Size(width, height);
                // The ScaleManager is created only once a bitmap exists. Before that, the undo,
                // redo and contrast handlers have no _scaleManager to use.
                if (App.faceMainManager.ShowBitmap != null)
                {
                    this._scaleManager = new Models.ScaleManager();
                    this._scaleManager.Initialize(ShowClipGrid, ImgMidWnd);
                    // FreeDrag is added to the XNA TouchPanel gestures so that
                    // ShowImage_ManipulationDelta can read drag samples during a pinch and turn
                    // them into panning.
                    Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures |= Microsoft.Xna.Framework.Input.Touch.GestureType.FreeDrag;
                    this._scaleManager.SetShowImage(App.faceMainManager.ShowBitmap);
                    // The copy is taken only the first time, so later InitLayout calls (for
                    // example on each Loaded) keep the first image shown for the contrast button.
                    if (this._originalImageSource == null)
                    {
                        this._originalImageSource = App.faceMainManager.ShowBitmap.Clone();
                    }
                }
            }
            // This runs even when no bitmap is present, so the buttons always match the manager's
            // current undo state.
            SetRedoUndoBtnStauts();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //第一次进入页面时
            if (e.NavigationMode == NavigationMode.New)
            {
                string isFrom = null;
                // The isFrom query value chooses the setup. "BeautifyFace" starts a new photo
                // pick, "SaveAndShare" takes over the save/share editor's image, and any other
                // value only resets the flags below.
                if (NavigationContext.QueryString.TryGetValue("isFrom", out isFrom))
                {
                    //主页面进入页面
                    if (string.Equals(isFrom, "BeautifyFace"))
                    {
                        // The previous face-editing session is cleared before the chooser opens,
                        // so the chosen photo starts a fresh session.
                        App.faceMainManager.CleanMemory();
                        PhotoChooserTask photoChooserTask = new PhotoChooserTask();
                        photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
                        photoChooserTask.Show();
                        //显示要编辑图片后。下次页面启动，不是按后退键进入，重新加载图片
                        App.IsFromChooserTask = true;
                        // Nothing has been edited yet, so the Back key leaves without asking.
                        PritavoDefine.IsSaved = true;
                    }
                    //相册编辑页面进入页面
                    else if (string.Equals(isFrom, "SaveAndShare"))
                    {
                        // This counts the back-stack entries, starting from the newest, that come
                        // before the first entry whose address contains "MainPage", then removes
                        // that many so Back returns to the main page. For example, [SaveSharePage,
                        // FaceMainPage, MainPage] removes two. If no entry matches, all of them
                        // are removed.
                        int backStackCount = 0;
                        foreach (JournalEntry backEntry in this.NavigationService.BackStack)
                        {
                            if (backEntry.Source.OriginalString.Contains("MainPage"))
                            {
                                break;
                            }
                            backStackCount++;
                        }
                        for (int i = 0; i < backStackCount; i++)
                        {
                            this.NavigationService.RemoveBackEntry();
                        }

                        // The save/share editor's bitmap becomes the face editor's main bitmap
                        // before that editor's memory is cleared, so the image is taken over first
                        // and only then released.
                        App.faceMainManager.SetMainBitmap(App.mainEditor.MainBitmap, true);
                        App.mainEditor.ClearMemoryData();
                        InitLayout();
                    }
                }
                // These flags are set on every new navigation, whatever isFrom held.
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsOriginalImageSaved = false;
            }
            //不是重新开启页面进入页面
            else if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Refresh || e.NavigationMode == NavigationMode.Reset)
            {
                // Coming back (Back, Refresh or Reset) with no main bitmap in the shared manager
                // means there is nothing to edit, so the page leaves itself as well.
                if (App.faceMainManager.MainBitmap == null)
                {
                    base.NavigationService.GoBack();
                }
            }

        }

        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            try
            {
                // Only an OK result with a photo stream is loaded. Otherwise the shared manager is
                // left as CleanMemory left it, and OnNavigatedTo then goes back when MainBitmap is
                // null.
                if (e != null && e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
                {
                    // The chosen photo's file name is kept in PritavoDefine.SaveFileName.
                    PritavoDefine.SaveFileName = PritavoDefine.GetFileNameFromPath(e.OriginalFileName);

                    var bitmp = new BitmapImage();
                    bitmp.SetSource(e.ChosenPhoto);
                    // The decoded BitmapImage is turned into a WriteableBitmap, which becomes the
                    // manager's main bitmap before InitLayout shows it.
                    WriteableBitmap writeableBitmap = bitmp.ToWriteableBimtap();
                    App.faceMainManager.SetMainBitmap(writeableBitmap, true);
                    this.InitLayout();
                }
            }
            catch (NullReferenceException)
            {
            }

        }

        private void SetRedoUndoBtnStauts()
        {
            // Each undo state sets the buttons as follows: UB_NULL enables neither, UB_REDO
            // enables redo only, UB_UNDO enables undo only, and UB_ALL enables both. The contrast
            // icon looks enabled only in the states where undo is available.
            switch (App.faceMainManager.UndoEnable)
            {
                case eUndoStatus.UB_NULL:
                    if (this.BtnFacePageRedo != null)
                        this.BtnFacePageRedo.IsEnabled = false;
                    if (this.BtnFacePageUndo != null)
                        this.BtnFacePageUndo.IsEnabled = false;
                    ContrastBtnImg.Source = new BitmapImage(new Uri("/Images/btn_contrast_disable.png", UriKind.Relative));
                    break;
                case eUndoStatus.UB_REDO:
                    if (this.BtnFacePageRedo != null)
                        this.BtnFacePageRedo.IsEnabled = true;
                    if (this.BtnFacePageUndo != null)
                        this.BtnFacePageUndo.IsEnabled = false;
                    ContrastBtnImg.Source = new BitmapImage(new Uri("/Images/btn_contrast_disable.png", UriKind.Relative));
                    break;
                case eUndoStatus.UB_UNDO:
                    if (this.BtnFacePageRedo != null)
                        this.BtnFacePageRedo.IsEnabled = false;
                    if (this.BtnFacePageUndo != null)
                        this.BtnFacePageUndo.IsEnabled = true;
                    ContrastBtnImg.Source = new BitmapImage(new Uri("/Images/btn_contrast.png", UriKind.Relative));
                    break;
                case eUndoStatus.UB_ALL:
                    if (this.BtnFacePageRedo != null)
                        this.BtnFacePageRedo.IsEnabled = true;
                    if (this.BtnFacePageUndo != null)
                        this.BtnFacePageUndo.IsEnabled = true;
                    ContrastBtnImg.Source = new BitmapImage(new Uri("/Images/btn_contrast.png", UriKind.Relative));
                    break;
                default:
                    break;
            }


        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFacePageUndo_Click(object sender, RoutedEventArgs e)
        {
            // The image is shown again only when Undo reports success, but the button states are
            // refreshed either way.
            if (App.faceMainManager.Undo())
            {
                if (App.faceMainManager.ShowBitmap != null)
                    this._scaleManager.SetShowImage(App.faceMainManager.ShowBitmap);
            }
            SetRedoUndoBtnStauts();
        }
        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFacePageRedo_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors undo: the new ShowBitmap is displayed only when Redo succeeds.
            if (App.faceMainManager.Redo())
            {
                if (App.faceMainManager.ShowBitmap != null)
                    this._scaleManager.SetShowImage(App.faceMainManager.ShowBitmap);
            }
            SetRedoUndoBtnStauts();
        }
        /// <summary>
        /// 皮肤美白
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSkinWhitening_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/BeautifyFace/SkinWhiteningPage.xaml", UriKind.Relative));
        }
        /// <summary>
        /// 去斑去豆
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemQuBanQuDou_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/BeautifyFace/QuDouQuBanPage.xaml", UriKind.Relative));
        }
        /// <summary>
        /// 瘦脸
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemThinFace_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/BeautifyFace/ThinFacePage.xaml", UriKind.Relative));
        }
        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSave_Click(object sender, EventArgs e)
        {
            // The face result is handed to the shared main editor and saved before the save/share
            // page opens, and that page is told where the image came from.
            App.mainEditor.SetMainBitmapToSave(App.faceMainManager.MainBitmap);
            App.mainEditor.SavePuzzleShareImage();
            this.NavigationService.Navigate(new Uri("/View/SaveSharePage.xaml?isFrom=BeautifyFacePage", UriKind.Relative));
            // When nothing can be undone (UB_NULL or UB_REDO), no edit is applied, so the saved
            // image is marked as the original.
            if (App.faceMainManager.UndoEnable == eUndoStatus.UB_NULL || App.faceMainManager.UndoEnable == eUndoStatus.UB_REDO)
            {
                PritavoDefine.IsOriginalImageSaved = true;
            }
        }
        #region 去黑眼圈
        /// <summary>
        /// 去黑眼圈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuRemoveBlackEye_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/BeautifyFace/RemoveBlackEyePage.xaml", UriKind.Relative));
        }
        #endregion

        #region 眼袋减淡
        private void menuEyeLighten_Click(object sender, EventArgs e)
        {
            base.NavigationService.Navigate(new Uri("/View/BeautifyFace/EyeLightenPage.xaml", UriKind.Relative));
        }
        #endregion

        #region 眼部放大
        private void menuEyeAmplify_Click(object sender, EventArgs e)
        {
            base.NavigationService.Navigate(new Uri("/View/BeautifyFace/EyeAmplifyPage.xaml", UriKind.Relative));
        }
        #endregion


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs InitLayout, so the view is rebuilt from the shared manager each time
            // this handler fires.
            this.InitLayout();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default Back is cancelled, and the decision is queued onto the UI thread through
            // the dispatcher from a new thread, so the prompt and the navigation run after this
            // handler has returned.
            e.Cancel = true;
            Thread thread = new Thread(new ThreadStart(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Unsaved work needs an OK in the prompt. Choosing Cancel leaves the page and
                    // both editors as they are.
                    if (!PritavoDefine.IsSaved)
                    {
                        if (MessageBox.Show("确定放弃该图片？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            // When the back stack is empty (for example after the entries were
                            // removed on the SaveAndShare path), the page navigates to MainPage
                            // instead.
                            if (NavigationService.CanGoBack)
                                base.NavigationService.GoBack();
                            else
                                base.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                            // Both shared editors are cleared only on the paths that leave the
                            // page.
                            App.faceMainManager.CleanMemory();
                            App.mainEditor.ClearMemoryData();
                        }
                    }
                    else
                    {
                        // Saved work leaves at once, the same way as the confirmed path.
                        if (NavigationService.CanGoBack)
                            base.NavigationService.GoBack();
                        else
                            base.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                        App.faceMainManager.CleanMemory();
                        App.mainEditor.ClearMemoryData();
                    }
                }));
            }));
            thread.Start();
        }
        #region 对比原图
        /// <summary>
        /// 下按对比按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While the contrast button is held down, the image captured first in InitLayout is
            // shown in place of the current result.
            this._scaleManager.SetShowImage(this._originalImageSource);
        }
        /// <summary>
        /// 放掉对比按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button shows the manager's current ShowBitmap again.
            this._scaleManager.SetShowImage(App.faceMainManager.ShowBitmap);
        }
        #endregion
        #region 缩小图片

        private void ShowImage_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // Zoom is applied only when both this delta and the previous one are pinches. The
            // first pinch frame only records the state, so that the jump from one finger to two is
            // never used as a scale.
            bool isPinch = this._isPinch;
            this._isPinch = e.PinchManipulation != null;
            if (isPinch && this._isPinch)
            {
                this._scaleManager.ScaleChange(e.PinchManipulation.DeltaScale, e.PinchManipulation.Current.Center);
                // The queued XNA drag samples are applied as panning around the pinch centre, with
                // the four zeros passed as they stand.
                while (Microsoft.Xna.Framework.Input.Touch.TouchPanel.IsGestureAvailable)
                {
                    Microsoft.Xna.Framework.Input.Touch.GestureSample gs = Microsoft.Xna.Framework.Input.Touch.TouchPanel.ReadGesture();
                    System.Windows.Point p = new System.Windows.Point(gs.Delta.X, gs.Delta.Y);
                    this._scaleManager.TranslationChange(p, e.PinchManipulation.Current.Center, 0, 0, 0, 0);
                }
            }
            else
            {
                // When there is no pinch, the queued gestures are read and dropped so that stale
                // drag samples are not applied at the start of the next pinch.
                while (Microsoft.Xna.Framework.Input.Touch.TouchPanel.IsGestureAvailable)
                {
                    Microsoft.Xna.Framework.Input.Touch.TouchPanel.ReadGesture();
                }
            }
        }
        #endregion

        private void ShowImage_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // When the gesture ends, the end point is passed to ScaleManager.SuitAnimation.
            this._scaleManager.SuitAnimation(e.ManipulationOrigin);
        }
    }
}
