/*
 * Drives the effect camera page. In live preview it runs the capture device and lets the user pick
 * an effect, flash mode, camera, focus point and zoom; after a shot or an album pick it switches
 * into review. The _isReviewing and _isFromAlbum flags decide what navigation restores and what
 * the manager processes and saves. UpdateButtons derives the visible buttons from those flags and
 * from the manager's capability flags. Saving hands the result bitmap to the main editor and opens
 * the save-and-share page, whose take-photo choice sets NeedGotoCameraPage so the next arrival
 * goes back to live preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using pritavo.EditingLayer.EffectCamera;
using pritavo.Models.EffectCamera;
using Windows.Phone.Media.Capture;

namespace pritavo.View.Camera.EffectCamera
{
    /// <summary>
    /// 特效相机页面：取景时选特效拍照，或从相册取图；确认后保存到相册并进入保存分享页
    /// </summary>
    public partial class EffectCameraPage : PhoneApplicationPage
    {
        /// <summary>
        /// 保存分享页点“拍照”返回时置位：返回后回到取景
        /// </summary>
        public static bool NeedGotoCameraPage { get; set; }

        // 对焦区域的最大边长（预览像素）
        const double FOCUSSIZE = 100;
        // 缩放上限（百分比）
        const int MAXSCALE = 400;
        /// <summary>
        /// Indexed by _flashMode, so this order must match the mode numbers passed to the manager.
        /// </summary>
        static readonly string[] FlashModeNames = { "闪光灯:开", "闪光灯:关", "闪光灯:自动", "补光灯" };

        private EffectCameraManager _manager = new EffectCameraManager();
        private PhotoChooserTask _photoChooserTask = new PhotoChooserTask();
        // 正在查看拍下或选取的照片（否则为取景）
        private bool _isReviewing = false;
        private bool _isFromAlbum = false;
        private PageOrientation _capturingOrientation;
        // 0 开，1 关，2 自动，3 补光灯
        private int _flashMode = 1;
        private int _pinchStartScale = 100;

        public EffectCameraPage()
        {
            InitializeComponent();
            LomoList.ItemsSource = new CameraLomoEffectCollection();
            QingxinList.ItemsSource = new CamearQingxinEffectCollection();
            _photoChooserTask.Completed += PhotoChooserTask_Completed;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            _manager.InitD3DInterop(DrawingSurface);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A request from the save page drops any reviewed image before the live-or-review
            // choice below.
            if (NeedGotoCameraPage)
            {
                NeedGotoCameraPage = false;
                _isReviewing = false;
                _manager.ClearImageSource();
            }
            // Review state survives leaving the page, so coming back restores the reviewed image.
            // Otherwise the camera, released in OnNavigatedFrom, is opened again.
            if (_isReviewing)
                _manager.ResetImageData(_isFromAlbum);
            else
                StartCamera();
            UpdateButtons();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // The device is released on every departure, so each return has to open it again
            // through StartCamera.
            _manager.RemoveCaptureDevice();
        }

        private async void StartCamera()
        {
            // Flash mode is applied only when the device opened and supports it. The buttons are
            // refreshed afterwards because the capability flags are known only once the device
            // exists.
            if (await _manager.CreateCameraDevice() && _manager.IsFlashModeSupported)
                _manager.SetFlashMode(_flashMode);
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            Visibility live = _isReviewing ? Visibility.Collapsed : Visibility.Visible;
            BtnShutter.Visibility = BtnAlbum.Visibility = live;
            // Switching is offered only when both a front and a back camera exist.
            BtnSwitchCamera.Visibility = _manager.IsFrontCameraSupported && _manager.IsBackCameraSupported ? live : Visibility.Collapsed;
            BtnFlash.Visibility = _manager.IsFlashModeSupported ? live : Visibility.Collapsed;
            // The flash label is set even while the button is hidden.
            BtnFlash.Content = FlashModeNames[_flashMode];
            BtnSave.Visibility = BtnRetake.Visibility = _isReviewing ? Visibility.Visible : Visibility.Collapsed;
        }

        private void EffectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = ((ListBox)sender).SelectedItem as CameraEffectTypeItem;
            // This check also catches the event raised when the other list is cleared below, whose
            // selected item is null, so the two handlers do not loop.
            if (item == null) return;
            // 两个列表只保留一个选中项
            (sender == LomoList ? QingxinList : LomoList).SelectedIndex = -1;
            // _isReviewing is passed so the manager can tell a reviewed image from the live
            // preview.
            _manager.SetEffect(item.Effect, _isReviewing);
        }

        private void AlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's double value is narrowed to float.
            _manager.SetAlpha((float)e.NewValue);
        }

        private void BtnFlash_Click(object sender, RoutedEventArgs e)
        {
            // Cycles through the four modes: from 1 (off) to 2, then 3, then it wraps to 0.
            _flashMode = (_flashMode + 1) % FlashModeNames.Length;
            _manager.SetFlashMode(_flashMode);
            UpdateButtons();
        }

        private void BtnSwitchCamera_Click(object sender, RoutedEventArgs e)
        {
            // The current device is released before the location flips and the other camera is
            // opened.
            _manager.RemoveCaptureDevice();
            _manager.CameraSensorLocation = _manager.CameraSensorLocation == CameraSensorLocation.Back ? CameraSensorLocation.Front : CameraSensorLocation.Back;
            StartCamera();
        }

        private async void DrawingSurface_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps set focus only during live preview and only when the device supports a focus
            // region, using a 100 by 100 area at the tap.
            if (!_isReviewing && _manager.IsFocusRegionSupported)
                await _manager.SetFocus(e.GetPosition(DrawingSurface), DrawingSurface.ActualWidth, DrawingSurface.ActualHeight, FOCUSSIZE, FOCUSSIZE, null);
        }

        private void DrawingSurface_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The zoom at the start of the pinch is stored, so each pinch scales from it instead
            // of compounding every delta.
            _pinchStartScale = _manager.Scale;
        }

        private void DrawingSurface_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_isReviewing || e.PinchManipulation == null) return;
            // Clamped to 100–400. Starting at 150, a pinch to twice the distance gives 300, and
            // three times gives 450, which is held at 400.
            _manager.Scale = Math.Max(100, Math.Min(MAXSCALE, (int)(_pinchStartScale * e.PinchManipulation.CumulativeScale)));
        }

        private async void BtnShutter_Click(object sender, RoutedEventArgs e)
        {
            if (!_manager.IsCaptureAvailable) return;
            // The orientation at the moment of capture is kept for SaveImage, because the device
            // may have turned by the time the user saves.
            _capturingOrientation = Orientation;
            if (await _manager.TakePicture())
            {
                // An empty name marks a camera shot; album picks carry the chosen file's name
                // instead.
                PritavoDefine.SaveFileName = string.Empty;
                _isFromAlbum = false;
                _isReviewing = true;
                UpdateButtons();
            }
        }

        private void BtnAlbum_Click(object sender, RoutedEventArgs e)
        {
            _photoChooserTask.Show();
        }

        private void PhotoChooserTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed pick leaves the page in its previous state.
            if (e.TaskResult != TaskResult.OK) return;
            PritavoDefine.SaveFileName = PritavoDefine.GetFileNameFromPath(e.OriginalFileName);
            _manager.SetEditAlbumSource(e.ChosenPhoto);
            _isFromAlbum = true;
            // UpdateButtons is not called here, so the review buttons appear on its next call,
            // such as from OnNavigatedTo.
            _isReviewing = true;
        }

        private void BtnRetake_Click(object sender, RoutedEventArgs e)
        {
            // Leaving review clears the image and reopens the device from scratch.
            _isReviewing = false;
            _manager.ClearImageSource();
            _manager.RemoveCaptureDevice();
            StartCamera();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            WriteableBitmap result;
            // Passes the source kind, the capture orientation and the surface's current size; the
            // output bitmap comes back through result.
            if (_manager.SaveImage(_isFromAlbum, _capturingOrientation, DrawingSurface.ActualWidth, DrawingSurface.ActualHeight, out result))
            {
                // 交给主容器，供保存分享页的美容、分享、锁屏使用
                App.mainEditor.SetMainBitmapToSave(result);
                // 已存入相册，保存分享页不再自动保存
                PritavoDefine.IsRecentlyChanged = false;
                // Together with the flag above, this marks the image as stored and unchanged
                // since.
                PritavoDefine.IsSaved = true;
                NavigationService.Navigate(new Uri("/View/SaveSharePage.xaml?isFrom=EffectCameraPage", UriKind.Relative));
            }
            else
            {
                // Every false result from SaveImage shows the same storage-space message.
                MessageBox.Show("图片保存失败,请检查存储空间是否足够");
            }
        }
    }
}
