/*
 * Lets the user reshape a photo by dragging on it, and zoom or pan it with a pinch. All image work
 * goes to one ThinFaceManager, which is created in the constructor and whose data objects feed the
 * page bindings. The manipulation handlers share flags between touch events: pinch frames switch
 * to scale mode, and single-finger moves switch to drawing mode. When the touch ends, the page
 * either runs a zoom animation or processes the image behind a progress overlay. Apply and the
 * back key both end by disposing the manager.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows.Navigation;
using pritavo.AppManager;
using pritavo.UserControls;
using PostClient.Service;

namespace pritavo.Views
{
    public partial class ThinFacePage : PhoneApplicationPage
    {
        #region 变量列表
        /// <summary>
        /// Set to null by Dispose; the slider and contrast handlers check for null so they do
        /// nothing after disposal.
        /// </summary>
        ThinFaceManager _thinFaceManager;
        /// <summary>
        /// Settings key whose presence records that the help panel has already been shown once.
        /// </summary>
        const string FIRSTACCESSQUERYSTRING = "ThinFaceFirstAccessFlag";
        /// <summary>
        /// Set once a pinch frame is handled; it blocks drawing for the rest of the gesture and
        /// makes completion run the animation instead of processing.
        /// </summary>
        private bool _isScale = false;
        /// <summary>
        /// Holds the previous delta event's pinch state, so scaling starts only when two
        /// consecutive deltas are pinches.
        /// </summary>
        private bool _isPinch = false;
        /// <summary>
        /// True while the completion animation runs; delta events are ignored until its awaiter
        /// finishes.
        /// </summary>
        private bool _isAnimate = false;
        /// <summary>
        /// True after a non-scale move has updated the deformation position; completion then
        /// processes the image.
        /// </summary>
        private bool _isDrawing = false;
        private Point _firstPoint;
        private Popup _helpPopup;
        #endregion

        #region 构造
        public ThinFacePage()
        {
            InitializeComponent();

            // The manager and its image are set up before the bindings below, so each DataContext
            // points at the manager's data objects.
            _thinFaceManager = new ThinFaceManager();
            _thinFaceManager.ShowImage();

            this.BtnContrast.DataContext = this.BottomAppbarPanel.DataContext = _thinFaceManager;
            this.ThinFaceCanvas.DataContext = _thinFaceManager.ThinFaceData;
            this.ThinFaceThumbCanvas.DataContext = _thinFaceManager.ThinFaceData;

            this.ThumbnailGrid.DataContext = _thinFaceManager.PreviewControlData;
            this.ShowClipGrid.DataContext = _thinFaceManager.ImageControlData;
        }
        #endregion

        #region Page生命周期
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first visit the help panel is shown and the key is stored; on later visits a
            // short hint message is shown instead.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains(FIRSTACCESSQUERYSTRING))
            {
                ShowHelpPanel();
                IsolatedStorageSettings.ApplicationSettings.Add(FIRSTACCESSQUERYSTRING, true);
            }
            else
            {
                App.faceMainManager.ShowMsgbox("  推动脸颊即可瘦脸  ");
            }
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region 瘦脸部分
        private void ShowImage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            //确定选取的范围
            Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures = GestureType.FreeDrag;
            // FreeDrag makes the XNA TouchPanel queue gesture samples for the delta handler. The
            // slider is made unhittable so the drag cannot also move it.
            diameterSlider.IsHitTestVisible = false;
            _firstPoint = _thinFaceManager.ShowInArea(e.ManipulationOrigin);
            _thinFaceManager.SetFirstPoint(_firstPoint);
            e.Handled = true;
        }

        private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_isAnimate)
            {
                return;
            }

            // On the first pinch frame prePinch is false, so that frame falls through to the
            // drawing branch. The scale branch runs from the second pinch frame on.
            var prePinch = _isPinch;
            _isPinch = e.PinchManipulation != null;

            if (prePinch == true && _isPinch == true)
            {
                _thinFaceManager.ThinFaceData.Visibility = Visibility.Collapsed;
                this.ThumbnailGrid.Visibility = Visibility.Collapsed;
                _thinFaceManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
                // Queued FreeDrag samples supply the pan, which is applied relative to the current
                // pinch center.
                while (TouchPanel.IsGestureAvailable)
                {
                    GestureSample sample = TouchPanel.ReadGesture();
                    Point delta = new Point(sample.Delta.X, sample.Delta.Y);
                    _thinFaceManager.TranslationChange(delta, e.PinchManipulation.Current.Center);
                }
                _isScale = true;
                // Cleared so that completion does not process the image even if earlier frames
                // drew.
                _isDrawing = false;
                return;
            }

            // Samples not used for panning are drained so they don't pile up and get applied as
            // translation at the next pinch.
            while (TouchPanel.IsGestureAvailable)
            {
                TouchPanel.ReadGesture();
            }

            if (!_isScale)
            {
                var point = e.ManipulationOrigin;
                point.X += e.DeltaManipulation.Translation.X;
                point.Y += e.DeltaManipulation.Translation.Y;
                // The moved point is clamped into the image area, then drives the magnifier
                // thumbnail, its margin and the deformation position.
                point = _thinFaceManager.ShowInArea(point);
                _thinFaceManager.SetThumbPosition(point);
                _thinFaceManager.SetThumbMargin(point);
                _thinFaceManager.SetPosition(point);
                this.ThumbnailGrid.Visibility = Visibility.Visible;
                _isDrawing = true;
            }
        }

        private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures = GestureType.None;
            diameterSlider.IsHitTestVisible = true;

            // Scale mode takes priority: a gesture that pinched never processes the image.
            if (_isScale)
            {
                _isAnimate = true;
                // _isScale is reset at once, but _isAnimate stays true until the animation's
                // continuation runs.
                _thinFaceManager.Create_And_Run_Animation(this.ShowImage, e.ManipulationOrigin).GetAwaiter().OnCompleted(() => _isAnimate = false);
                _isScale = false;
            }
            else if (_isDrawing)
            {
                ShowClipGrid.IsHitTestVisible = false;
                this.ProgressOverlayControl.Show();
                // Processing is queued to run later on the UI thread, after this handler returns.
                // Hiding the overlay is queued again after ProcessImage. The failure path hides it
                // and restores hits directly.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        _thinFaceManager.ProcessImage();

                        Dispatcher.BeginInvoke(() =>
                        {
                            ProgressOverlayControl.Hide();
                            ShowClipGrid.IsHitTestVisible = true;
                        });
                    }
                    catch (Exception)
                    {
                        ProgressOverlayControl.Hide();
                        ShowClipGrid.IsHitTestVisible = true;
                        MessageBox.Show("图片处理失败");
                    }
                });
                // Reset immediately, before the queued processing has run.
                _isDrawing = false;
            }
            // Runs after every manipulation, whichever branch was taken.
            _thinFaceManager.SlowDispear();
            this.ThumbnailGrid.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        private void ShowCurrentSize()
        {
            // The clip grid center is shifted into image-grid coordinates. For example, Width 480
            // with a left margin of 40 gives x = 200; the slider value is truncated to int.
            _thinFaceManager.ShowCurrentSize(
           new Point(ShowClipGrid.Width / 2 - ImageGrid.Margin.Left,
                    ShowClipGrid.Height / 2 - ImageGrid.Margin.Top),
                    (int)diameterSlider.Value);
        }

        private void diameterSlider_MouseLeftButtonDownEx(object sender, MouseButtonEventArgs e)
        {
            if (_thinFaceManager != null)
            {
                ShowCurrentSize();
            }
        }

        private void diameterSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (_thinFaceManager != null)
            {
                ShowCurrentSize();
            }
        }

        private void diameterSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_thinFaceManager != null)
            {
                ShowCurrentSize();
                // Leaving the slider clears the orbit drawn during the size preview.
                _thinFaceManager.ClearOrbit();
            }
        }


        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            _thinFaceManager.Undo();
        }

        private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_thinFaceManager != null)
            {
                // Pressing shows the contrast view and leaving restores it, so the comparison
                // lasts only while the finger is on the button.
                _thinFaceManager.ContrastImage(true);
            }
        }

        private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_thinFaceManager != null)
            {
                _thinFaceManager.ContrastImage(false);
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // The image is written back and the edit flags are set only when SumUndo exceeds 1;
            // otherwise the page just closes.
            if (_thinFaceManager.SumUndo > 1)
            {
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;

                //写入文件
                _thinFaceManager.ApplyMainImage();
            }

            //释放资源
            Dispose();

            // The manager has already been disposed here, whether or not anything was written.
            if (this.NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
        #endregion

        #region 帮助
        private void menu_Help_Click(object sender, EventArgs e)
        {
            ShowHelpPanel();
        }

        private void ShowHelpPanel()
        {
            // A single Popup is created on first use and reused for every later help request.
            _helpPopup = _helpPopup ?? new Popup();
            App.faceMainManager.OpenHelpPanel("Images/thinfacetip.png", _helpPopup);
        }

        #endregion

        #region 显示ApplicationBar
        private void ShowApplicationBar()
        {
            ApplicationBar.IsVisible = true;
        }
        #endregion

        #region 释放资源
        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Back first closes an open help popup, then an app bar that TryFlipIn reports
            // handling; only otherwise does the page dispose and leave.
            if (_helpPopup != null && _helpPopup.IsOpen)
            {
                var childPanel = _helpPopup.Child as Panel;
                App.faceMainManager.OnHelpAnimation(childPanel, _helpPopup, false);
                e.Cancel = true;
                return;
            }
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
                return;
            }
            Dispose();
        }

        private void Dispose()
        {
            // After this the field is null and a collection is forced; the null-checked handlers
            // then do nothing.
            _thinFaceManager.Dispose();
            _thinFaceManager = null;
            GC.Collect();
        }
        #endregion
    }
}
