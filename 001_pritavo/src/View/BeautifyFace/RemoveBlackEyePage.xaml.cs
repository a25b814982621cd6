/*
 * Runs the dark-circle removal page: the user strokes over the photo with one finger to mark an
 * area, and each stroke is sent to RemoveBlackEyeManager for processing when the touch ends.
 * Two-finger input zooms and pans the image instead, and an animation then settles the view. The
 * manipulation handlers share the _isPinch, _isScale, _isDrawing and _isAnimate flags to decide,
 * per touch sequence, whether it is a zoom or a stroke. The slider previews the brush diameter.
 * Apply copies the result to the main image only when SumUndo exceeds 1, and both Apply and Back
 * drop the manager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using System.Windows.Input;
using System.Runtime.CompilerServices;
namespace pritavo.Views
{
    public partial class RemoveBlackEyePage : PhoneApplicationPage
    {
        /// <summary>
        /// Settings key whose presence records that the help panel has already been shown once on
        /// this page.
        /// </summary>
        private const string FIRSTACCESSQUERYSTRING = "RemoveBlackEyeFirstAccessFlag";
        /// <summary>
        /// Owns the image, stroke geometry and undo state; set to null by Dispose, which the slider
        /// and contrast handlers check for.
        /// </summary>
        RemoveBlackEyeManager _removeBlackEyeManager;
        /// <summary>
        /// True once a pinch has zoomed during the current manipulation; it stops that manipulation
        /// from also being treated as a stroke.
        /// </summary>
        bool _isScale;
        bool _isPinch;
        /// <summary>
        /// True while the settle animation runs; ManipulationDelta ignores input until the
        /// animation's task completes.
        /// </summary>
        bool _isAnimate;
        bool _isDrawing;
        Point _firstPoint;
        Popup _helpPopup;
       
        public RemoveBlackEyePage()
        {
            InitializeComponent();
            _removeBlackEyeManager = new RemoveBlackEyeManager();
            _removeBlackEyeManager.ShowImage();
            // The bottom bar, contrast button, canvases, thumbnail and clip grid all bind to parts
            // of the one manager, so its property changes update every view.
            this.BottomAppbarPanel.DataContext = this.BtnContrast.DataContext = _removeBlackEyeManager;
            RemoveBlackEyeCanvas.DataContext = _removeBlackEyeManager.RemoveBlackEyeData;
            RemoveBlackEyeThumbCanvas.DataContext = _removeBlackEyeManager.RemoveBlackEyeData;
            ThumbnailGrid.DataContext = _removeBlackEyeManager.PreviewControlData;
            ShowClipGrid.DataContext = _removeBlackEyeManager.ImageControlData;
            // Hands the XAML geometry groups to the manager so it can add stroke shapes to both
            // the main canvas and the magnified thumbnail.
            _removeBlackEyeManager.LineGroup = this.RemoveBlackEyeGeometryGroup;
            _removeBlackEyeManager.ThumbLineGroup = this.RemoveBlackEyeThumbGeometryGroup;
           
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first visit the help panel is shown and the key is added, so later visits
            // only get the short message box.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains(FIRSTACCESSQUERYSTRING))
            {
                ShowHelpPanel();
                IsolatedStorageSettings.ApplicationSettings.Add(FIRSTACCESSQUERYSTRING, true);
            }
            else
            {
                App.faceMainManager.ShowMsgbox("  涂抹黑眼圈即可袪除  ");
            }
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {

        }

       
        private void ShowImage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // FreeDrag gestures are enabled only for the duration of a manipulation, so
            // ManipulationDelta can read pan deltas from TouchPanel; ManipulationCompleted turns
            // them off again.
            TouchPanel.EnabledGestures = GestureType.FreeDrag;
            // Disables the slider so a finger that slides onto it during a stroke or pinch does
            // not change the brush size; re-enabled on completion.
            diameterSlider.IsHitTestVisible = false;

            // The touch origin is converted to image-area coordinates and stored as the stroke's
            // start point.
            _firstPoint = _removeBlackEyeManager.ShowInArea(e.ManipulationOrigin);
            _removeBlackEyeManager.SetFirstPoint(_firstPoint);
            e.Handled = true;
        }

        private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_isAnimate)
                return;
            // A delta counts as a pinch only when this delta and the previous one both carry
            // PinchManipulation. The first two-finger delta only arms _isPinch, so zooming starts
            // one delta later.
            Boolean prePinch = this._isPinch;
            this._isPinch = ( e.PinchManipulation != null );
            // 双指触屏，直接计算缩放以及坐标移动情况
            if (prePinch == true && this._isPinch == true )
            {
                // Hides the stroke overlay and the thumbnail while zooming so they do not show at
                // stale positions.
                _removeBlackEyeManager.RemoveBlackEyeData.Visibility = Visibility.Collapsed;
                ThumbnailGrid.Visibility = Visibility.Collapsed;
                // 等比缩放
                _removeBlackEyeManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
                // 位置偏移
                while (TouchPanel.IsGestureAvailable == true)
                {
                    // Each queued FreeDrag sample pans the image by its delta around the current
                    // pinch centre; reading every sample empties the queue.
                    var g = TouchPanel.ReadGesture();
                    Point Delta = new Point(g.Delta.X, g.Delta.Y);
                    _removeBlackEyeManager.TranslationChange(Delta, e.PinchManipulation.Current.Center);
                }
                // Marks the manipulation as a zoom and cancels any stroke, so
                // ManipulationCompleted animates instead of processing.
                _isScale = true;
                _isDrawing = false;
                return;
            }
            // 处理多余的手势
            while (TouchPanel.IsGestureAvailable == true)
                TouchPanel.ReadGesture();
            //点画模式
            if (!_isScale)
            {
                // Single-finger drag with no zoom yet: the point moves both the magnifier
                // thumbnail (its content position and its margin) and the stroke path.
                Point Origin = _removeBlackEyeManager.ShowInArea(e.ManipulationOrigin);
                _removeBlackEyeManager.SetThumbPosition(Origin);
                _removeBlackEyeManager.SetThumbMargin(Origin);
                _removeBlackEyeManager.SetPosition(Origin);
                ThumbnailGrid.Visibility = Visibility.Visible;
                _isDrawing = true;
            }    
        }

        private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            TouchPanel.EnabledGestures = GestureType.None;
            diameterSlider.IsHitTestVisible = true;

            // A zoom takes precedence: the stroke orbit is cleared and the settle animation runs,
            // even if drawing began before the pinch.
            if (_isScale)
            {
                _removeBlackEyeManager.ClearOrbit();

                _isAnimate = true;
                _removeBlackEyeManager.Create_And_Run_Animation(ShowImage, e.ManipulationOrigin)
                    .GetAwaiter().OnCompleted(
                    () => _isAnimate = false);
                _isScale = false;
            }
            else if (_isDrawing)
            {
                // Input on the image is blocked and the progress overlay shown before processing
                // is queued, so the overlay can render first and no new stroke starts mid-process.
                ShowClipGrid.IsHitTestVisible = false;
                ProgressOverlayControl.Show();
                // ProcessImage runs in a queued dispatcher callback on the UI thread, after the
                // current handler returns.
                Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                _removeBlackEyeManager.ProcessImage();
                                _removeBlackEyeManager.ClearOrbit();
                                this.Dispatcher.BeginInvoke(() =>         //没有这一步的话，直接黑画的时候会不显示进度条
                                {
                                    ProgressOverlayControl.Hide();
                                    ShowClipGrid.IsHitTestVisible = true;
                                });
                            }
                            catch (Exception)
                            {
                                // On failure the orbit is cleared and input restored directly,
                                // then the user is told that image processing failed.
                                _removeBlackEyeManager.ClearOrbit();
                                ProgressOverlayControl.Hide();
                                ShowClipGrid.IsHitTestVisible = true;
                                MessageBox.Show("图片处理失败");
                            }
                        });
                _isDrawing = false;
            }
            // The thumbnail is hidden after every manipulation, whether it was a zoom, a stroke or
            // neither.
            ThumbnailGrid.Visibility = Visibility.Collapsed;

            e.Handled = true;
        }

        private void ShowCurrentSize()
        {
            // The preview centre is the clip grid's centre shifted into image-grid coordinates;
            // e.g. a 480×600 clip grid with ImageGrid margin left 20 and top 50 gives (220, 250).
            Point Origin = new Point(ShowClipGrid.Width / 2 - ImageGrid.Margin.Left,
                ShowClipGrid.Height / 2 - ImageGrid.Margin.Top);
            // The slider value is truncated to an int diameter, so 23.7 previews as 23.
            _removeBlackEyeManager.ShowCurrentSize(Origin, (int)diameterSlider.Value);
        }

        void diameterSlider_MouseLeftButtonDownEx(object sender, MouseButtonEventArgs e)
        {
            if (_removeBlackEyeManager != null)
                ShowCurrentSize();
        }

        void diameterSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if(_removeBlackEyeManager!=null)
                ShowCurrentSize();
        }

        void diameterSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_removeBlackEyeManager != null)
            {
                
                ShowCurrentSize();
                // Leaving the slider shows the final size once more, then removes the preview
                // circle.
                _removeBlackEyeManager.ClearOrbit();
            }
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            _removeBlackEyeManager.Undo();
        }

        /// <summary>
        /// 按下对比键
        /// </summary>
        private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_removeBlackEyeManager != null)
                _removeBlackEyeManager.ContrastImage(true);
        }

        /// <summary>
        /// 松开对比键
        /// </summary>
        private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_removeBlackEyeManager != null)
                _removeBlackEyeManager.ContrastImage(false);
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // The main image is replaced and marked changed and unsaved only when SumUndo is
            // greater than 1; with 1 or less the page just closes.
            if(_removeBlackEyeManager.SumUndo > 1)
            {
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;

                _removeBlackEyeManager.ApplyMainImage();
            }
            // Drops the manager before navigating back, whether or not anything was applied.
            Dispose();
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// 显示帮助
        /// </summary>
        private void menu_Help_Click(object sender, EventArgs e)
        {

            ShowHelpPanel();
        }
        #region 弹出帮助
        /// <summary>
        /// 显示帮助
        /// </summary>
        private void ShowHelpPanel()
        {
            // The popup is created once and reused for every later help request.
            _helpPopup = _helpPopup ?? new System.Windows.Controls.Primitives.Popup();
            App.faceMainManager.OpenHelpPanel("Images/removeblackeyetip.png", _helpPopup);
        }

       

        #endregion

        #region 底部菜单栏设置
        /// <summary>
        /// 显示底部菜单
        /// </summary>
        private void ShowApplicationBar()
        {
            this.ApplicationBar.IsVisible = true;
        }
        
        #endregion

        #region 页面返回操作

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back first closes an open help panel with its animation and keeps the page.
            if (_helpPopup != null && _helpPopup.IsOpen)//如果帮助面板是打开的，则关闭帮助面板
            {
                var panel = _helpPopup.Child as Panel;
                App.faceMainManager.OnHelpAnimation(panel, _helpPopup, false);
                e.Cancel = true;
                return;
            }

            // Then it lets the app bar fold back if TryFlipIn reports it did so, again cancelling
            // navigation.
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
                return;
            }

            Dispose();
        }

        private void Dispose()
        {
            // After the reference is cleared, the null-checked slider and contrast handlers do
            // nothing.
            _removeBlackEyeManager = null;
            System.GC.Collect();
        }//GC回收
        #endregion
    }
}
