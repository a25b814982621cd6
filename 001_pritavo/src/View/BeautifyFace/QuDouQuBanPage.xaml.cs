/*
 * This page is the QuDouQuBan retouch tool. The constructor builds its manager and binds that
 * manager's data objects to the canvas, thumbnail and image controls. A one-finger touch moves a
 * point that the magnified thumbnail follows, and on release the manager processes the image at
 * that point behind a progress overlay. A two-finger pinch zooms and pans instead and ends with a
 * settle animation. The flags _isPinch, _isScale, _isDrawing and _isAnimate keep these two modes
 * apart across the Started, Delta and Completed handlers. Apply writes the result back to the
 * shared face image only after edits were made. Back first closes the help popup or the app bar,
 * and only then drops the manager.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Input.Touch;
using pritavo.EditingLayer;
using pritavo.Models;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace pritavo
{
    public partial class QuDouQuBanPage : PhoneApplicationPage
    {
        /// <summary>
        /// 首次进入该页面提示标记
        /// </summary>
        private const string FIRSTACCESSQUERYSTRING = "QuDouQuBanFirstAccessFlag";
        /// <summary>
        /// 去豆去斑管理类
        /// </summary>
        private EditingLayer.BeautifyFace.QuDouQuBanManager _quDouQuBanManager;
        /// <summary>
        /// This records whether the previous delta was a pinch. Scaling needs two pinch deltas in a
        /// row.
        /// </summary>
        private bool _isPinch;
        /// <summary>
        /// This is true while the settle animation runs, and deltas are ignored during that time.
        /// </summary>
        private bool _isAnimate;
        /// <summary>
        /// This is set once a gesture has pinched. Until release it stops single-finger moves, and
        /// on release it chooses the animation instead of image processing.
        /// </summary>
        private bool _isScale;
        /// <summary>
        /// This is true while a one-finger touch is placing the point. On release it triggers
        /// ProcessImage.
        /// </summary>
        private bool _isDrawing;
        /// <summary>
        /// 在图片中显示缩放缩略图时的坐标
        /// </summary>
        private System.Windows.Point _firstPoint;
        /// <summary>
        /// 提供帮助弹出框
        /// </summary>
        private Popup _helpPopup;

        /// <summary>
        /// 构造函数
        /// </summary>
        public QuDouQuBanPage()
        {
            InitializeComponent();
            // The manager is built and shown first, because the bindings below read its data
            // objects.
            this._quDouQuBanManager = new pritavo.EditingLayer.BeautifyFace.QuDouQuBanManager();
            this._quDouQuBanManager.ShowImage();
            // The contrast button and the bottom app bar both bind to the manager itself.
            this.BtnContrast.DataContext = this.BottomAppbarPanel.DataContext = this._quDouQuBanManager;
            this.QuDouQuBanCanvas.DataContext = this._quDouQuBanManager.QuDouQuBanData;
            this.QuDouQuBanThumbCanvas.DataContext = this._quDouQuBanManager.QuDouQuBanData;
            this.ThumbnailGrid.DataContext = this._quDouQuBanManager.PreviewControlData;
            //将数据绑定到用户控件中
            this.ShowClipGrid.DataContext = this._quDouQuBanManager.ImageControlData;
        }

        private void QuDouQuBanPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void QuDouQuBanPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored key means the page has been opened before, so only a short hint is shown.
            // Otherwise the help panel opens and the key is added, which means the help panel
            // shows only on the first visit.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(FIRSTACCESSQUERYSTRING))
            {
                App.faceMainManager.ShowMsgbox(
                     "  点击痘痘即可袪除  ");
            }
            else
            {
                ShowHelpPanel();
                IsolatedStorageSettings.ApplicationSettings.Add(FIRSTACCESSQUERYSTRING, true);
            }
        }

        /// <summary>
        /// 图片操作开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowImage_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            //开始手势操作
            TouchPanel.EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.FreeDrag;
            // The diameter slider ignores touches while a gesture is on the image.
            // ShowImage_ManipulationCompleted turns it back on.
            diameterSlider.IsHitTestVisible = false;
            //获得图片记录的所在的位置
            _firstPoint = this._quDouQuBanManager.ShowInArea(e.ManipulationOrigin);
            //设置图标位置
            this._quDouQuBanManager.SetThumbPosition(_firstPoint);
            this._quDouQuBanManager.SetThumbMargin(_firstPoint);
            this._quDouQuBanManager.SetPosition(_firstPoint);
            this.ThumbnailGrid.Visibility = Visibility.Visible;
            this._isDrawing = true;
            e.Handled = true;
        }

        /// <summary>
        /// 图片操作中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowImage_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            //如果图片正在缩放,则先结束缩放
            if (this._isAnimate)
                return;
            // This uses the same two-frame rule as the face page. A pinch hides the point overlay
            // and the thumbnail, sets _isScale and clears _isDrawing, so the release animates
            // instead of processing.
            bool prePinch = this._isPinch;
            this._isPinch = e.PinchManipulation != null;
            if (prePinch && this._isPinch)
            {
                this._quDouQuBanManager.QuDouQuBanData.Visibility = Visibility.Collapsed;
                this.ThumbnailGrid.Visibility = Visibility.Collapsed;
                this._quDouQuBanManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
                while (TouchPanel.IsGestureAvailable)
                {
                    Microsoft.Xna.Framework.Input.Touch.GestureSample gs = TouchPanel.ReadGesture();
                    System.Windows.Point p = new System.Windows.Point(gs.Delta.X, gs.Delta.Y);
                    // Queued XNA drag samples become panning around the pinch centre.
                    this._quDouQuBanManager.TranslationChange(p, e.PinchManipulation.Current.Center, 0, 0, 0, 0);
                }
                this._isScale = true;
                this._isDrawing = false;
                return;
            }
            //判断是否有手势操作
            while (TouchPanel.IsGestureAvailable)
            {
                //获得手势操作
                TouchPanel.ReadGesture();
            }
            // After any pinch in this gesture, single-finger moves no longer move the point until
            // release.
            if (!this._isScale)
            {
                // The point is the reported origin plus this event's translation. For example,
                // (100,200) with a delta of (5,-3) gives (105,197) before ShowInArea.
                System.Windows.Point p = e.ManipulationOrigin;
                p.X += e.DeltaManipulation.Translation.X;
                p.Y += e.DeltaManipulation.Translation.Y;
                p = this._quDouQuBanManager.ShowInArea(p);
                this._quDouQuBanManager.SetThumbPosition(p);
                this._quDouQuBanManager.SetThumbMargin(p);
                this._quDouQuBanManager.SetPosition(p);
                this.ThumbnailGrid.Visibility = Visibility.Visible;
                this._isDrawing = true;
            }
        }

        /// <summary>
        /// 图片操作完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowImage_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {

            //结束手势操作
            TouchPanel.EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.None;
            // Gesture reading stops and the slider becomes usable again, whichever branch follows.
            diameterSlider.IsHitTestVisible = true;

            if (this._isScale)
            {
                //缩放恢复动画
                this._isAnimate = true;
                // _isAnimate is cleared only when the returned awaitable completes, so deltas are
                // ignored until the animation ends.
                this._quDouQuBanManager.Create_And_Run_Animation(ShowImage, e.ManipulationOrigin).GetAwaiter().OnCompleted(() =>
                {
                    this._isAnimate = false;
                });
                this._isScale = false;
            }
            else if (this._isDrawing)
            {
                //锁屏
                this.ShowClipGrid.IsHitTestVisible = false;
                this.ProgressOverlayControl.Show();
                //在UI线程执行图片处理
                
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        this._quDouQuBanManager.ProcessImage();
                        // Unlocking is queued again and runs in a later dispatcher pass after
                        // processing.
                        Dispatcher.BeginInvoke(() =>
                        {
                            //开锁
                            this.ProgressOverlayControl.Hide();
                            this.ShowClipGrid.IsHitTestVisible = true;
                        });
                    }
                    //捕获异常解锁
                    catch (Exception ex)
                    {
                        // On failure the page is unlocked at once and a message box is shown, so
                        // the overlay never stays up.
                        this.ProgressOverlayControl.Hide();
                       this.ShowClipGrid.IsHitTestVisible = true;
                        MessageBox.Show("图片处理失败");
                    }
                });
                this._isDrawing = false;
            }
            // The preview point is cleared and the thumbnail hidden after every gesture, whether
            // it scaled, drew or did neither.
            this._quDouQuBanManager.ClearOrbit();
            this.ThumbnailGrid.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        /// <summary>
        /// 显示当前选中的大小
        /// </summary>
        private void ShowCurrentSize()
        {
            // The preview is placed at the centre of ShowClipGrid, shifted by ImageGrid's margin.
            // For example, 480x600 with margins Left 20 and Top 50 gives (220,250). The slider
            // value is cut to an int diameter.
            _quDouQuBanManager.ShowCurrentSize(
                new System.Windows.Point(ShowClipGrid.Width / 2 - ImageGrid.Margin.Left, ShowClipGrid.Height / 2 - ImageGrid.Margin.Top),
                (int)diameterSlider.Value);
        }

        private void diameterSlider_MouseLeftButtonDownEx(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dispose sets the manager to null, so slider events after that do nothing.
            if (null != _quDouQuBanManager)
                ShowCurrentSize();
        }

        private void diameterSlider_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (null != _quDouQuBanManager)
                ShowCurrentSize();
        }

        private void diameterSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (null != _quDouQuBanManager)
            {
                ShowCurrentSize();
                // Leaving the slider also clears the preview drawn by ShowCurrentSize.
                _quDouQuBanManager.ClearOrbit();
            }
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            this._quDouQuBanManager.Undo();
        }

        #region 图片对比
        private void BtnContrast_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ContrastImage(true) runs while the button is pressed, and leaving the button passes
            // false.
            if (null != _quDouQuBanManager)
                _quDouQuBanManager.ContrastImage(true);
        }

        private void BtnContrast_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (null != _quDouQuBanManager)
                _quDouQuBanManager.ContrastImage(false);
        }
        #endregion

        private void btnApply_Click(object sender, EventArgs e)
        {
            // The shared main image is replaced only when SumUndo is above 1. Otherwise the page
            // just goes back.
            if (this._quDouQuBanManager.SumUndo > 1)
            {
                PritavoDefine.IsRecentlyChanged = true;
                // IsSaved is set to false so that FaceMainPage's Back key asks before discarding
                // the photo.
                PritavoDefine.IsSaved = false;
                this._quDouQuBanManager.ApplyMainImage();
            }
            
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        #region 帮助提示
        private void menu_Help_Click(object sender, EventArgs e)
        {
            ShowHelpPanel();
        }
        private void ShowHelpPanel()
        {
            // A single popup is created on first use and reused for each later help request.
            if (_helpPopup == null)
            {
                _helpPopup = new Popup();
            }
            App.faceMainManager.OpenHelpPanel("Images/qubantip.png", _helpPopup);
        }
        #endregion

        /// <summary>
        /// 编辑页返回页处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //首先查看Popup提示框是否显示 如果显示就关闭
            if (_helpPopup != null && _helpPopup.IsOpen)
            {
                // The help panel is closed through the shared manager's animation, with false
                // passed, and the page stays.
                var panel = _helpPopup.Child as Panel;
                App.faceMainManager.OnHelpAnimation(panel, _helpPopup, false);
                e.Cancel = true;
            }
            else if (this.MyApplicationBar.TryFlipIn())
            {
                // The app bar's TryFlipIn handled this Back, so the page stays.
                e.Cancel = true;
            }
            else 
            {
                //进入上一层页面前释放相关内存
                this.Dispose();
            }
        }

        /// <summary>
        /// 释放Manager的资源
        /// </summary>
        private void Dispose()
        {
            // Dropping the manager makes the null-checked slider and contrast handlers do nothing
            // afterwards, and GC.Collect is then forced.
            this._quDouQuBanManager = null;
            GC.Collect();
        }
    }
}
