/*
 * Runs the skin smoothing and whitening page. On first navigation an automatic pass applies preset
 * smoothing and whitening and shows a short notice. After that the sliders adjust the effect live,
 * and Apply writes the result to the main image and leaves. Both passes go through one
 * BackgroundWorker, and the threadType field selects which one runs: 0 for the initial pass, 1 for
 * apply. The completion handler moves the page from the initial pass into edit mode. Touch
 * gestures enabled before the page opened are saved, switched off, and restored on apply or Back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using pritavo.EditingLayer.BeautifyFace;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows.Threading;
using Phone.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
namespace pritavo
{
    public partial class SkinWhiteningPage : PhoneApplicationPage
    {
        SkinWhiteningManager _skinWhiteningManager;
        /// <summary>
        /// TouchPanel gesture setting found when the page was built; restored when the page is left
        /// through Apply or Back.
        /// </summary>
        GestureType _preGestureType;
        BackgroundWorker backgroundworkerProcess;//线程
        Phone.Controls.ProgressIndicator progressBar;      
        /// <summary>
        /// 0 while the initial automatic pass is pending or running, 1 once sliders may edit and
        /// Apply may run; the slider handlers for smoothing and whitening test it.
        /// </summary>
        int threadType;  

        public SkinWhiteningPage()
        {
            // The manager and the worker with its handlers exist before InitializeComponent, so
            // slider ValueChanged events raised while the XAML loads find them in place.
            _skinWhiteningManager = new SkinWhiteningManager();
            backgroundworkerProcess = new BackgroundWorker();
            backgroundworkerProcess.DoWork += backgroundworkerProcess_DoWork;
            backgroundworkerProcess.RunWorkerCompleted += backgroundworkerProcess_RunWorkerCompleted;
            progressBar = new Phone.Controls.ProgressIndicator();
            progressBar.ProgressType = ProgressTypes.ProgressBar;
            progressBar.Text = "";  
            InitializeComponent();

            // One-shot timer: started after the initial pass, and on its first tick it closes the
            // notice popup and stops itself, so the notice stays about 1000 ms.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(Timer_Tick);
            // Disables gestures until a manipulation starts; ManipulationStarted enables FreeDrag
            // only while the image is being handled.
            _preGestureType = TouchPanel.EnabledGestures;
            TouchPanel.EnabledGestures = GestureType.None;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only a fresh navigation loads the image and starts the initial pass, so returning to
            // this page by going back does not repeat it.
            if (e.NavigationMode == NavigationMode.New)
            {
                _skinWhiteningManager.ShowImage();
                ShowClipGrid.DataContext = _skinWhiteningManager.ImageControlData;
                MoPiTipStoryboard.Begin();

                // Selects the initial pass; the worker is started only when idle.
                threadType = 0;
                if (!backgroundworkerProcess.IsBusy)
                    backgroundworkerProcess.RunWorkerAsync();
            }
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        DispatcherTimer timer;
        Popup _LoadingPopup;
        /// <summary>
        /// Clears the popup's child and reference so a later Timer_Tick with no popup only stops
        /// the timer.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_LoadingPopup != null)
            {
                _LoadingPopup.IsOpen = false;
                _LoadingPopup.Child = null;
                _LoadingPopup = null;
            }
            timer.Stop();
        }
        private void backgroundworkerProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork only queues its body onto the dispatcher, so all processing and UI work below
            // runs on the UI thread, and the worker finishes as soon as the body is queued.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (threadType == 0)
                    {
                        // Builds a full-width overlay with a centred rounded box holding the
                        // notice text.
                        _LoadingPopup = new Popup();
                        Grid Layout;


                        Layout = new Grid()
                        {
                            Width = System.Windows.Application.Current.Host.Content.ActualWidth,
                            Height = System.Windows.Application.Current.Host.Content.ActualHeight - 72,
                            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(5, 0, 0, 0)),
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center
                        };
                        Border border = new Border
                        {
                            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(155, 75, 75, 75)),
                            Width = 250,
                            Height = 65,
                            CornerRadius = new CornerRadius(6),
                        };
                        TextBlock block = new TextBlock
                        {
                            FontSize = 22,
                            Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                            Text = "已智能磨皮美白",
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            TextAlignment = System.Windows.TextAlignment.Center
                        };
                        border.Child = block;
                        Layout.Children.Add(border);


                        _LoadingPopup.Child = Layout;

                        
                        _LoadingPopup.IsOpen = true;
                        // Setting the sliders while threadType is 0 makes their ValueChanged
                        // handlers return early, so the effect is computed once below with the
                        // values set directly on the manager.
                        DermabrasionSlider.Value = 50;
                        _skinWhiteningManager.DermabrasionValue = 50;
                        WhiteningSlider.Value = 50;
                        // Whitening is stored as one tenth of its slider value, matching
                        // WhiteningSlider_ValueChanged: slider 50 gives 5.
                        _skinWhiteningManager.WhiteningValue = 5;
                        // Renders the preset effect onto the shared bitmap shown by the face
                        // editor.
                        _skinWhiteningManager.ProcessEffect(App.faceMainManager.ShowBitmap);
                        // Starts the one-second countdown that closes the notice.
                        timer.Start();
                    }
                    else
                    {
                        _skinWhiteningManager.ApplyMainImage();
                        // The main image is marked changed and unsaved only once it was applied.
                        PritavoDefine.IsRecentlyChanged = true;
                        PritavoDefine.IsSaved = false;
                    }

                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentNullException)
                {
                    // On failure the page stays open: threadType 0 makes the completion switch back
                    // to apply mode as after the initial pass, and the timer closes the notice.
                    threadType = 0;
                    progressBar.Hide();
                    timer.Start();
                    MessageBox.Show("图片处理失败");
                }

            });
        }

        private void backgroundworkerProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
                {
                    // The first completion, after the initial pass or after a failed apply, only
                    // switches to edit mode and keeps the page open.
                    if (threadType == 0)
                    {
                        threadType = 1;
                        return;
                    }
                    else
                    {
                        // After a successful apply the page unhooks its worker handlers, restores
                        // the saved gestures and leaves.
                        progressBar.Hide();
                        backgroundworkerProcess.DoWork -= backgroundworkerProcess_DoWork;
                        backgroundworkerProcess.RunWorkerCompleted -= backgroundworkerProcess_RunWorkerCompleted;
                        TouchPanel.EnabledGestures = _preGestureType;
                        // Goes back when there is history; otherwise it navigates straight to the
                        // face editor's main page.
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                        else
                            NavigationService.Navigate(new Uri("/View/BeautifyFace/FaceMainPage.xaml", UriKind.Relative));
                    }
                });           
           
        }

        private void DermabrasionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored until the initial pass has completed, including the change made when that
            // pass sets the slider to 50.
            if (threadType == 0)
                return;
            _skinWhiteningManager.DermabrasionValue = (int)e.NewValue;
            _skinWhiteningManager.ProcessEffect(App.faceMainManager.ShowBitmap);
        }

        private void WhiteningSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (threadType == 0)
                return;
            // The cast happens before the division, so a value of 57.8 becomes 57 and then 5;
            // slider values 50 to 59 all give the same whitening.
            _skinWhiteningManager.WhiteningValue = (int)e.NewValue / 10;
            _skinWhiteningManager.ProcessEffect(App.faceMainManager.ShowBitmap);
        }

        private void SkinColorSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Unlike the other two sliders, this has no threadType check and passes the raw slider
            // value through.
            _skinWhiteningManager.SkinColorValue = (int)e.NewValue;
            _skinWhiteningManager.ProcessEffect(App.faceMainManager.ShowBitmap);
        }
        /// <summary>
        /// 显示磨皮滑动条
        /// </summary>
        private void ItemDermabrasion_Click(object sender, EventArgs e)
        {
            // The three menu items share one pair of end labels and make exactly one slider
            // visible at a time; skin colour uses its own two labels instead of 0 and 100.
            LeftTipText.Text = "0";
            RightTipText.Text = "100";
            DermabrasionSlider.Visibility = System.Windows.Visibility.Visible;
            WhiteningSlider.Visibility = System.Windows.Visibility.Collapsed;
            SkinColorSlider.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// 显示美白滑动条
        /// </summary>
        private void ItemWhitening_Click(object sender, EventArgs e)
        {
            LeftTipText.Text = "0";
            RightTipText.Text = "100";
            DermabrasionSlider.Visibility = System.Windows.Visibility.Collapsed;
            WhiteningSlider.Visibility = System.Windows.Visibility.Visible;
            SkinColorSlider.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 显示肤色滑动条
        /// </summary>
        private void ItemSkinColor_Click(object sender, EventArgs e)
        {
            LeftTipText.Text = "冷";
            RightTipText.Text = "暖";
            DermabrasionSlider.Visibility = System.Windows.Visibility.Collapsed;
            WhiteningSlider.Visibility = System.Windows.Visibility.Collapsed;
            SkinColorSlider.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 按下对比键
        /// </summary>
        private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_skinWhiteningManager != null)
                _skinWhiteningManager.ContrastImage(true);
        }

        /// <summary>
        /// 松开对比键
        /// </summary>
        private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_skinWhiteningManager != null)
                _skinWhiteningManager.ContrastImage(false);
        }

        /// <summary>
        /// 应用
        /// </summary>
        private void ItemApply_Click(object sender, EventArgs e)
        {       
            // threadType is set only when the worker is free, so a press during the initial pass
            // is ignored and leaves that pass to finish.
            if (!backgroundworkerProcess.IsBusy)
            {
                threadType = 1;
                progressBar.Show();

                backgroundworkerProcess.RunWorkerAsync();
            }
            
        }


        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Back first folds the app bar if it can, keeping the page.
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
                return;
            }
            // Otherwise the manager is disposed and the saved gestures restored before navigation
            // proceeds.
            _skinWhiteningManager.Dispose();
            TouchPanel.EnabledGestures = _preGestureType;

        }
        private void ShowImage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // FreeDrag lets ManipulationDelta read pan deltas from TouchPanel while two fingers
            // are down.
            TouchPanel.EnabledGestures = GestureType.FreeDrag;
        }

        bool _isScale;
        bool _isPinch;
        bool _isAnimate;
        private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_isAnimate)
                return;
            // Zoom and pan happen only when this delta and the previous one are both pinches;
            // there is no single-finger drawing on this page.
            Boolean prePinch = this._isPinch;
            this._isPinch = (e.PinchManipulation != null);
            // 双指触屏，直接计算缩放以及坐标移动情况
            if (prePinch == true && this._isPinch == true)
            {
                // 等比缩放
                _skinWhiteningManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
                // 位置偏移
                while (TouchPanel.IsGestureAvailable == true)
                {
                    var g = TouchPanel.ReadGesture();
                    Point Delta = new Point(g.Delta.X, g.Delta.Y);
                    // Each queued drag sample pans around the current pinch centre; reading them
                    // all empties the queue.
                    _skinWhiteningManager.TranslationChange(Delta, e.PinchManipulation.Current.Center);
                }
                return;
            }
            // 处理多余的手势
            while (TouchPanel.IsGestureAvailable == true)
                TouchPanel.ReadGesture();
        }

        private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            TouchPanel.EnabledGestures = GestureType.None;
            // A manipulation that ends while the settle animation runs does not start a second
            // one.
            if (_isAnimate)
                return;
            // Every finished manipulation, one-finger or pinch, runs the settle animation;
            // _isAnimate is cleared once the returned task completes.
            _isAnimate = true;
            _skinWhiteningManager.Create_And_Run_Animation(ShowImage, e.ManipulationOrigin)
                    .GetAwaiter().OnCompleted(
                    () => _isAnimate = false);
        }
    }
}
