/*
 * Runs a live camera preview through a native effect renderer and turns the captured or album
 * photo into a filtered, saved image. CreateCameraDevice opens the sensor at a resolution chosen
 * by ChooseAppropriateRes and starts a worker thread. That thread copies each preview frame into a
 * shared buffer and posts it to the UI dispatcher for m_d3dInterop, one frame at a time.
 * TakePicture stops the frame pump, captures into memory streams and freezes the renderer on the
 * thumbnail. GetResultImage and SaveImage then decode that capture, or an album bitmap given to
 * SetEditAlbumSource, apply the current effect, zoom-crop and rotate it, and write a JPEG to the
 * media library. InitD3DInterop must run before CreateCameraDevice, and a capture or album source
 * must exist before GetResultImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Windows.Phone.Media.Capture;
using Windows.Foundation;
using System.IO;
using System.IO.IsolatedStorage;
using Wp8CameraEffectCore;
using Wp8CameraFilterComp;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;
using Size = Windows.Foundation.Size;
using Rect = Windows.Foundation.Rect;
using Point = System.Windows.Point;

namespace pritavo.EditingLayer.EffectCamera
{
    /// <summary>
    /// Owns one capture device, one preview worker thread and one renderer; its members are called
    /// from the UI thread, and the worker shares the frame buffer and _pumpFrameFlag with it.
    /// </summary>
    class EffectCameraManager
    {
        /// <summary>
        /// Renderer shared by the live preview, the frozen thumbnail and the album preview; it
        /// receives pixels, the current effect and alpha.
        /// </summary>
        private Direct3DInterop m_d3dInterop = new Direct3DInterop();
        /// <summary>
        /// Folder passed to every ChangeEffect call on the renderer, as opposed to the folder that
        /// ApplyEffect uses for full-size images.
        /// </summary>
        const string MATERIALDIR = "Assets/Camera/Effect/";
        private PhotoCaptureDevice _photoCaptureDevice;
        private Thread _processEffectThread;

        /// <summary>
        /// One-frame capture sequence whose frame streams are bound to _captureStream and
        /// _thumbnailStream; ClearImageSource sets it to null, which makes IsCaptureAvailable
        /// false.
        /// </summary>
        private CameraCaptureSequence _seq;
        /// <summary>
        /// Receives the full capture from the sequence; GetResultImage decodes it, and
        /// CreateCameraDevice and ClearImageSource empty it.
        /// </summary>
        private MemoryStream _captureStream = new MemoryStream();
        private MemoryStream _thumbnailStream = new MemoryStream();

        /// <summary>
        /// Read by the worker thread and its dispatcher action; CreateCameraDevice sets it true,
        /// while RemoveCaptureDevice and TakePicture clear it to stop the frame pump.
        /// </summary>
        private bool _pumpFrameFlag = false;
        /// <summary>
        /// Cached resolution for each sensor; once a slot is filled, ChooseAppropriateRes returns
        /// at once, so each sensor's choice is made once per instance.
        /// </summary>
        private Size? _currentBackRes = null;
        private Size? _currentFrontRes = null;
        public EffectType CurrentColorEffectType { get; private set; }
        /// <summary>
        /// Flip and rotation sent with every SetData; CreateCameraDevice sets them per sensor, and
        /// SetEditAlbumSource resets them to None.
        /// </summary>
        private FlipType _flipType = FlipType.None;
        private RotateType _rotateType = RotateType.None;
        private CameraSensorLocation _cameraSensorLocation;
        /// <summary>
        /// Zoom in percent, where 100 means no zoom; SetData, SetFocus and the crop in
        /// GetResultImage all read it.
        /// </summary>
        private int _scale = 100;

        public bool IsFrontCameraSupported { get; private set; }
        public bool IsBackCameraSupported { get; private set; }

        public CameraSensorLocation CameraSensorLocation
        {
            get
            {
                return _cameraSensorLocation;
            }
            set
            {
                _cameraSensorLocation = value;
            }
        }

        /// <summary>
        /// Requires at least three flash modes and two torch modes, which covers the four options
        /// that SetFlashMode switches between.
        /// </summary>
        public bool IsFlashModeSupported
        {
            get
            {
                var flashSupportedModes = PhotoCaptureDevice.GetSupportedPropertyValues(_cameraSensorLocation, KnownCameraPhotoProperties.FlashMode);
                var videoTorchModes = PhotoCaptureDevice.GetSupportedPropertyValues(_cameraSensorLocation, KnownCameraAudioVideoProperties.VideoTorchMode);
                return flashSupportedModes.Count >= 3 && videoTorchModes.Count >= 2;
            }
        }

        public int Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// The worker counts as alive while Running or in WaitSleepJoin, which is where it blocks
        /// on its event between frames.
        /// </summary>
        public bool IsCaptureAvailable
        {
            get
            {
                return _photoCaptureDevice != null && _seq != null && _processEffectThread != null
                    && (_processEffectThread.ThreadState == ThreadState.Running || _processEffectThread.ThreadState == ThreadState.WaitSleepJoin);
            }
        }

        public bool IsFocusRegionSupported
        {
            get
            {
                return PhotoCaptureDevice.IsFocusRegionSupported(CameraSensorLocation);
            }
        }

        private Size _currentCapturedLayoutSize;
        public Size CurrentCapturedLayoutSize
        {
            get
            {
                return _currentCapturedLayoutSize;
            }
            private set
            {
                _currentCapturedLayoutSize = value;
            }
        }

        /// <summary>
        /// Sensor availability is read once here and is not refreshed later.
        /// </summary>
        public EffectCameraManager()
        {
            IsFrontCameraSupported = PhotoCaptureDevice.AvailableSensorLocations.Contains(CameraSensorLocation.Front);
            IsBackCameraSupported = PhotoCaptureDevice.AvailableSensorLocations.Contains(CameraSensorLocation.Back);
        }
        /// <summary>
        /// WindowBounds uses logical units, while NativeResolution is in physical pixels, rounded
        /// to the nearest pixel. ScaleFactor is a percentage, so a 480-wide surface at 150 gives
        /// floor(720 + 0.5) = 720. Errors from attaching the provider are swallowed, so the surface
        /// may be left without a renderer.
        /// </summary>
        public void InitD3DInterop(DrawingSurface drawingSurface)
        {
            m_d3dInterop.WindowBounds = new Size((float)drawingSurface.ActualWidth, (float)drawingSurface.ActualHeight);
            m_d3dInterop.NativeResolution = new Size((float)Math.Floor(drawingSurface.ActualWidth * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5), (float)Math.Floor(drawingSurface.ActualHeight * Application.Current.Host.Content.ScaleFactor / 100.0 + 0.5));
            m_d3dInterop.RenderResolution = m_d3dInterop.NativeResolution;

            try
            {
                drawingSurface.SetContentProvider(m_d3dInterop.CreateContentProvider());
                drawingSurface.SetManipulationHandler(m_d3dInterop);
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks the capture size for the current sensor and caches it. It keeps only sizes
        /// narrower than 3000 and starts from the first of them. A candidate that is within 1% of
        /// the target aspect ratio wins outright; otherwise a candidate replaces the current pick
        /// only when its error is less than half the current one. Example with a 16:9 target:
        /// 2592x1944 has error 0.25, 1280x960 also has 0.25 and is skipped (ratio 1), then 1280x720
        /// has error 0 and is taken.
        /// </summary>
        private bool ChooseAppropriateRes()
        {
            if (CameraSensorLocation == CameraSensorLocation.Front && _currentFrontRes != null ||
                CameraSensorLocation == CameraSensorLocation.Back && _currentBackRes != null)
            {
                return true;
            }
            var resolutions = PhotoCaptureDevice.GetAvailableCaptureResolutions(CameraSensorLocation);
            if (resolutions.Count <= 0)
            {
                return false;
            }
            Size? chosenSize;
            if (resolutions.Count > 1)
            {
                var rs = resolutions.Where(size => size.Width < 3000);
                chosenSize = rs.First();

                // The target ratio follows the app-wide output resolution: 16:9 for HD720p,
                // otherwise 5:3.
                double standardRatio = PritavoDefine.CurrentResolution == Resolutions.HD720p ? 16.0 / 9 : 5.0 / 3;

                // This is the relative error of the aspect ratio, so 1.0 means an exact match and
                // 0.01 allows 1% either way.
                double minRatioDiff = Math.Abs(chosenSize.Value.Width / chosenSize.Value.Height / standardRatio - 1.0);
                if (minRatioDiff > 0.01)
                {
                    // The scan runs only when the first candidate misses the 1% window; the loop
                    // stops at the first near-exact match.
                    foreach (var resolution in rs.Skip(1))
                    {
                        var newRatio = resolution.Width / resolution.Height;
                        var newRatioDiff = Math.Abs((newRatio / standardRatio) - 1.0);
                        if (newRatioDiff < 0.01)
                        {
                            chosenSize = resolution;
                            break;
                        }
                        else if (minRatioDiff / newRatioDiff > 2)
                        {
                            chosenSize = resolution;
                            minRatioDiff = newRatioDiff;
                        }
                    }

                }
            }
            else
            {
                chosenSize = resolutions.First();
            }
            if (chosenSize == null)
            {
                return false;
            }
            if (CameraSensorLocation == CameraSensorLocation.Front)
            {
                _currentFrontRes = chosenSize;
            }
            else
            {
                _currentBackRes = chosenSize;
            }
            return true;
        }
        /// <summary>
        /// Opens the device and starts the preview pipeline in this order: resolution, device,
        /// orientation, capture sequence, stream binding, worker thread, renderer. _pumpFrameFlag
        /// is set before the first await, so a RemoveCaptureDevice that runs during either await is
        /// detected by the checks that follow. Those checks close the device and return false. Any
        /// exception also yields false.
        /// </summary>
        public async Task<bool> CreateCameraDevice()
        {
            try
            {
                ChooseAppropriateRes();
                _pumpFrameFlag = true;
                // If no resolution could be cached, res is null, and .Value throws into the catch
                // below, returning false.
                var res = CameraSensorLocation == CameraSensorLocation.Front ? _currentFrontRes : _currentBackRes;

                _photoCaptureDevice = await PhotoCaptureDevice.OpenAsync(CameraSensorLocation, res.Value);
                // Asks the device to encode captures with a 90-degree orientation.
                _photoCaptureDevice.SetProperty(KnownCameraGeneralProperties.EncodeWithOrientation, 90);
                // The preview size is recorded before any abort check, so it reflects the opened
                // device even when false is returned.
                CurrentCapturedLayoutSize = _photoCaptureDevice.PreviewResolution;
                if (!_pumpFrameFlag)
                {
                    RemoveCaptureDevice();
                    return false;
                }
                _seq = _photoCaptureDevice.CreateCaptureSequence(1);
                await _photoCaptureDevice.PrepareCaptureSequenceAsync(_seq);
                if (!_pumpFrameFlag)
                {
                    RemoveCaptureDevice();
                    return false;
                }
                // Empties any earlier capture, so the next capture starts from an empty stream.
                _captureStream.SetLength(0);
                _seq.Frames[0].CaptureStream = _captureStream.AsOutputStream();
                _seq.Frames[0].ThumbnailStream = _thumbnailStream.AsOutputStream();
                _processEffectThread = new Thread(Process);
                _processEffectThread.Start();
                // Both sensors render rotated 90 degrees; the front sensor's preview is also
                // mirrored horizontally.
                if (CameraSensorLocation == CameraSensorLocation.Back)
                {
                    _rotateType = RotateType.Rotate90;
                    _flipType = FlipType.None;
                }
                else
                {
                    _rotateType = RotateType.Rotate90;
                    _flipType = FlipType.Horizontal;
                }
                m_d3dInterop.StartRender();
                m_d3dInterop.ChangeEffect(CurrentColorEffectType, MATERIALDIR);
                m_d3dInterop.SetAlpha(1.0f);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The flag is cleared first, so the worker loop and any queued frame action stop touching
        /// the device. Interrupt wakes a worker that is blocked in WaitOne, and its catch then ends
        /// the thread. Calling this twice is harmless because both references are set to null.
        /// </summary>
        public void RemoveCaptureDevice()
        {
            _pumpFrameFlag = false;
            if (_processEffectThread != null)
            {
                _processEffectThread.Interrupt();
                _processEffectThread = null;
            }
            if (_photoCaptureDevice != null)
            {
                _photoCaptureDevice.Dispose();
                _photoCaptureDevice = null;
            }
        }

        /// <summary>
        /// Worker-thread loop that feeds preview frames to the renderer. ARGBPx is one buffer
        /// reused for every frame and read by the dispatcher action. The event therefore lets the
        /// worker fill the buffer only after the UI thread has finished uploading the previous
        /// frame. Every exception, including the interrupt from RemoveCaptureDevice and disposal of
        /// the device mid-call, ends the thread silently.
        /// </summary>
        private void Process()
        {
            try
            {
                // One int per ARGB pixel; a 640x480 preview needs 307200 entries. The size is
                // fixed at the preview resolution read when the thread starts.
                int[] ARGBPx = new int[(int)_photoCaptureDevice.PreviewResolution.Width * (int)_photoCaptureDevice.PreviewResolution.Height];

                // The event starts signalled, so the first frame is read without waiting.
                ManualResetEvent pauseFramesEvent = new ManualResetEvent(true);
                    Action action = null;

                    while (_pumpFrameFlag && _photoCaptureDevice != null)
                    {
                        pauseFramesEvent.WaitOne();
                        _photoCaptureDevice.GetPreviewBufferArgb(ARGBPx);
                        // Reset comes after the buffer is filled and before the action is posted.
                        // The action's Set can therefore never run before this Reset and be lost,
                        // which would block the loop forever.
                        pauseFramesEvent.Reset();

                        var dispatcher = Deployment.Current.Dispatcher;
                        // One closure is built and reused for every frame; it captures the buffer
                        // and the event.
                        if (action == null)
                        {
                            action = () =>
                            {
                                // If pumping has stopped, the event is never set again, and the
                                // worker stays blocked in WaitOne until it is interrupted.
                                if (_pumpFrameFlag && _photoCaptureDevice != null)
                                {
                                    m_d3dInterop.SetData(ARGBPx, (int)_photoCaptureDevice.PreviewResolution.Width, (int)_photoCaptureDevice.PreviewResolution.Height, _flipType, _rotateType, Scale);
                                    pauseFramesEvent.Set();
                                }
                            };
                        }
                        // BeginInvoke returns at once; the next WaitOne blocks until the UI thread
                        // has uploaded this frame.
                        dispatcher.BeginInvoke(action);
                    }
            }
            catch (ThreadAbortException)
            {

            }
            catch (System.ObjectDisposedException)
            {

            }
            catch (NullReferenceException)
            {

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Does nothing when the type is unchanged. With needRestartRendering, the change is
        /// wrapped in StartRender and StopRender, so the renderer is left stopped afterwards
        /// whatever its state was before. CurrentColorEffectType is updated only after ChangeEffect
        /// returns.
        /// </summary>
        public void SetEffect(EffectType type, bool needRestartRendering)
        {
            if (type == CurrentColorEffectType)
            {
                return;
            }
            if (needRestartRendering)
            {
                m_d3dInterop.StartRender();
            }
            m_d3dInterop.ChangeEffect(type, MATERIALDIR);
            CurrentColorEffectType = type;
            if (needRestartRendering)
            {
                m_d3dInterop.StopRender();
            }
        }

        public void SetAlpha(float value)
        {
            m_d3dInterop.SetAlpha(value);
        }

        /// <summary>
        /// Clearing the flag first stops the frame pump, so the preview freezes while the sequence
        /// captures. The result is true only when a thumbnail arrived. In that case the thumbnail
        /// is decoded, rotated 270 degrees and kept in _thumbnailImageSource for ResetImageData. It
        /// is also drawn once with the current flip, rotation and zoom, and the renderer is
        /// stopped.
        /// </summary>
        public async Task<bool> TakePicture()
        {
            try
            {
                if (_seq != null)
                {
                    _pumpFrameFlag = false;
                    await _seq.StartCaptureAsync();
                    if (_thumbnailStream.Length > 0)
                    {
                        // A 1x1 bitmap is only a placeholder; SetSource replaces its size with
                        // that of the decoded thumbnail.
                        _thumbnailImageSource = new WriteableBitmap(1, 1);
                        _thumbnailImageSource.SetSource(_thumbnailStream);
                        _thumbnailImageSource = _thumbnailImageSource.Rotate(270);
                        // Emptying the thumbnail stream lets the next capture's Length check
                        // reflect only new data.
                        _thumbnailStream.SetLength(0);
                        m_d3dInterop.SetData(_thumbnailImageSource.Pixels, _thumbnailImageSource.PixelWidth, _thumbnailImageSource.PixelHeight, _flipType, _rotateType, Scale);
                        m_d3dInterop.StopRender();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public void StartRendering()
        {
            m_d3dInterop.StartRender();
        }

        private WriteableBitmap _albumImageSource;
        private WriteableBitmap _thumbnailImageSource;

        /// <summary>
        /// Queues a redraw of the stored thumbnail on the UI thread at full alpha with the current
        /// effect, then stops the renderer. Album images are drawn at scale 100 because zoom
        /// applies only to camera captures, as in GetResultImage. Nothing happens when no thumbnail
        /// is stored.
        /// </summary>
        public void ResetImageData(bool isFromAlbum)
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                {
                    if (_thumbnailImageSource != null)
                    {
                        m_d3dInterop.ChangeEffect(CurrentColorEffectType, MATERIALDIR);
                        m_d3dInterop.SetAlpha(1.0f);
                        m_d3dInterop.SetData(_thumbnailImageSource.Pixels,
                            _thumbnailImageSource.PixelWidth, _thumbnailImageSource.PixelHeight,
                            _flipType, _rotateType, isFromAlbum ? 100 : Scale);
                        m_d3dInterop.StopRender();
                    }
                });
        }
        /// <summary>
        /// Mapping: 0 is flash on, 1 is flash off, 2 is flash auto, and 3 is torch on with flash
        /// off; any other value changes nothing. Convert.ToInt32 accepts boxed numbers or numeric
        /// strings, and a null object converts to 0.
        /// </summary>
        public void SetFlashMode(Object ModeFlag)
        {
            int iFlagValue = Convert.ToInt32(ModeFlag);
            switch (iFlagValue)
            {
                case 0 :
                    // For each flash mode, the torch is turned off before the flash is set; case 3
                    // sets flash off before turning the torch on.
                    _photoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.Off);
                    _photoCaptureDevice.SetProperty(KnownCameraPhotoProperties.FlashMode, FlashState.On);
                     break;
                case 1:
                     _photoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.Off);
                     _photoCaptureDevice.SetProperty(KnownCameraPhotoProperties.FlashMode, FlashState.Off);
                     break; 
                case 2:
                     _photoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.Off);
                     _photoCaptureDevice.SetProperty(KnownCameraPhotoProperties.FlashMode, FlashState.Auto);
                     break; 
                case 3:
                     _photoCaptureDevice.SetProperty(KnownCameraPhotoProperties.FlashMode, FlashState.Off);
                     _photoCaptureDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.On);
                     break;
            
            }
        }

        /// <summary>
        /// Converts a tap in the container into a focus rectangle in preview-sensor coordinates and
        /// focuses there. It returns false when there is no device, when the offsetX/offsetY gate
        /// fails, or when FocusAsync throws. It returns true after a focus completes.
        /// </summary>
        public async Task<bool> SetFocus(Point pos, double containerWidth, double containerHeight, double maxFocusWidth, double maxFocusHeight, Action FocusStartAction)
        {
            if (_photoCaptureDevice != null)
            {
                double _resHeight = _photoCaptureDevice.PreviewResolution.Height;
                double _resWidth = _photoCaptureDevice.PreviewResolution.Width;
                var offsetX = containerWidth - _resHeight * Scale;
                var offsetY = containerHeight - _resWidth * Scale;
                if (pos.X >= offsetX && pos.Y >= offsetY)
                {
                    // The preview is shown rotated 90 degrees, so the displayed width comes from
                    // the sensor height and the displayed height from the sensor width, both
                    // scaled by the zoom.
                    double curScalePercent = Scale / 100.0;
                    double newCurScaleWidth = _resHeight * curScalePercent;
                    double newCurScaleHeight = _resWidth * curScalePercent;
                    // The deviation is the tap position measured from the scaled image's top-left
                    // corner, with the image centred in the container.
                    double deviationX = 0.5 * newCurScaleWidth + pos.X - 0.5 * containerWidth;
                    double deviationY = 0.5 * newCurScaleHeight + pos.Y - 0.5 * containerHeight;

                    // Screen y maps to sensor x, and mirrored screen x maps to sensor y; both are
                    // divided back by the zoom, and the box is centred on that point. Example:
                    // 640x480 preview, Scale 100, 480x640 container, tap (240,320) and 100x100
                    // box. This gives deviations 240 and 320, so the region is (270,190,100,100),
                    // centred on the sensor centre (320,240).
                    Rect region = new Rect((deviationY / curScalePercent - maxFocusWidth / 2.0), (newCurScaleWidth - deviationX) / curScalePercent - maxFocusHeight / 2.0, maxFocusWidth, maxFocusHeight);
                    // Overflow on the left or top is trimmed: the rectangle shrinks and its edge
                    // moves to 0.
                    if (region.X < 0)
                    {
                        region.Width += region.X;
                        region.X = 0;
                    }
                    // Overflow past the right or bottom shrinks the size by that amount and moves
                    // the origin back by the same amount.
                    var offsetRegionX = _resWidth - region.Right;
                    if (offsetRegionX < 0)
                    {
                        region.Width += offsetRegionX;
                        region.X += offsetRegionX;
                    }
                    if (region.Y < 0)
                    {
                        region.Height += region.Y;
                        region.Y = 0;
                    }
                    var offsetRegionY = _resHeight - region.Bottom;
                    if (offsetRegionY < 0)
                    {
                        region.Height += offsetRegionY;
                        region.Y += offsetRegionY;
                    }
                    _photoCaptureDevice.FocusRegion = region;
                    try
                    {
                        await _photoCaptureDevice.FocusAsync();
                    }
                    catch (InvalidOperationException)
                    {
                        return false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the bitmap's pixel array, its size and the full-size effects folder to the effect
        /// routine, and returns that routine's bool.
        /// </summary>
        private bool ApplyEffect(WriteableBitmap wb, Func<int[], int, int, string, bool> effectAction)
        {
            return effectAction(wb.Pixels, wb.PixelWidth, wb.PixelHeight, "/SuCai/Effects/");
        }

        /// <summary>
        /// Builds the final bitmap. An album image is a clone of the stored original; a camera
        /// image is decoded from _captureStream and mirrored for the front sensor. Either kind then
        /// gets the current effect. Only camera images are zoom-cropped and rotated. Forced
        /// collections before and after make room around these large bitmaps.
        /// </summary>
        public WriteableBitmap GetResultImage(bool isFromAlbum,PageOrientation capturingPageOrientation, double actualDrawingWidth, double actualDrawingHeight)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            int rotation = 0;
            // The capture-time page orientation selects the rotation: PortraitUp and any other
            // orientation not listed keep 0 degrees.
            switch (capturingPageOrientation)
            {
                case PageOrientation.PortraitUp:
                    rotation = 0;
                    break;
                case PageOrientation.LandscapeLeft:
                    rotation = 270;
                    break;
                case PageOrientation.LandscapeRight:
                    rotation = 90;
                    break;
                default:
                    break;
            }
            WriteableBitmap resultWB = null;
            if (isFromAlbum)
            {
                resultWB = _albumImageSource.Clone();
            }
            else
            {
                resultWB = new WriteableBitmap(1, 1);
                resultWB.SetSource(_captureStream);

                if (CameraSensorLocation == CameraSensorLocation.Front)
                {
                    resultWB = resultWB.Flip(WriteableBitmapEx.FlipMode.Horizontal);
                }
            }
            // Each listed effect is applied to the bitmap's pixels; effect types not listed leave
            // the image unchanged.
            switch (CurrentColorEffectType)
            {
                case EffectType.EffectColorLomo:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_JingdianLomo);
                    break;
                case EffectType.EffectColorJiaoPian:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_JiaoPian);
                    break;
                case EffectType.EffectColorFuGu:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_FuGu);
                    break;
                case EffectType.EffectColorKuAi:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_KuAi);
                    break;
                case EffectType.EffectColor80S:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_80S);
                    break;
                case EffectType.EffectColorFanZhuanSe:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_FanZhuanSe);
                    break;
                case EffectType.EffectColorABaoSe:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_ABaoSe);
                    break;
                case EffectType.EffectColorMoRan:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_MoRan);
                    break;
                case EffectType.EffectColorYaoGun:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_YaoGun);
                    break;
                case EffectType.EffectColorLiangHong:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_LiangHong);
                    break;
                case EffectType.EffectColorNuanYangYang:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_NuanYangYang);
                    break;
                case EffectType.EffectColorYunDuan:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_YunDuan);
                    break;
                case EffectType.EffectColorLiuNian:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_LiuNian);
                    break;
                case EffectType.EffectColorNingXia:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_NingXia);
                    break;
                case EffectType.EffectColorRiXi:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_RiXi);
                    break;
                case EffectType.EffectColorHuiYi:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_HuiYi);
                    break;
                case EffectType.EffectColorYouGe:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_YouGe);
                    break;
                case EffectType.EffectColorLouGuang:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_LouGuang);
                    break;
                case EffectType.EffectColorFenHongJiaRen:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_FenHongJiaRen);
                    break;
                case EffectType.EffectColorPingAnYe:
                    ApplyEffect(resultWB, Effect.Effect_Wp8_PingAnYe);
                    break;
                default:
                    break;
            }




            if (!isFromAlbum)
            {
                // Zoom above 100% crops a centred region and scales it back up. Along the axis
                // where the image is relatively narrower than the drawing area, part of the zoom
                // is given back, so the output takes the drawing area's aspect ratio.
                if (Scale > 100)
                {
                    var width = resultWB.PixelWidth;
                    var height = resultWB.PixelHeight;
                    // Example: a 720x1280 image in a 480x800 area gives proportion 1.0667. At
                    // Scale 200, scaleX is 1.0667 and scaleY is 1, so the crop is 384x640 at
                    // (168,320), resized to 768x1280, which has the drawing area's 0.6 ratio.
                    var proportion = actualDrawingWidth * resultWB.PixelHeight / actualDrawingHeight / resultWB.PixelWidth;
                    
                    var newScale = Scale / 100.0;
                    var scaleX = proportion > 1? Math.Min(proportion,newScale):1.0;
                    var scaleY = proportion < 1 ? Math.Min( 1.0/proportion,newScale):1.0;

                    var newCropWidth = resultWB.PixelWidth * scaleX / newScale;
                    var newCropHeight = resultWB.PixelHeight * scaleY / newScale;


                    var cropOffsetX = (int)((resultWB.PixelWidth - newCropWidth) / 2);
                    var cropOffsetY = (int)((resultWB.PixelHeight - newCropHeight) / 2);
                     
                    
                    resultWB = resultWB.Crop(
                        cropOffsetX, cropOffsetY,
                        (int)(newCropWidth),
                        (int)(newCropHeight));

                    var resizeWidth = width * scaleX;
                    var resizeHeight = height * scaleY;
                    resultWB = resultWB.Resize((int)(resizeWidth), (int)(resizeHeight),
                        WriteableBitmapEx.Interpolation.Bilinear);
                }
                // Album images skip rotation as well as zoom.
                if (rotation != 0)
                {
                    resultWB = resultWB.Rotate(rotation);
                }
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            return resultWB;
        }

        /// <summary>
        /// Requires at least 6 MiB (6291456 bytes) free in isolated storage, and otherwise returns
        /// false with a null result. Once rendering has happened, result holds the image even when
        /// the album save fails.
        /// </summary>
        public bool SaveImage(bool isFromAlbum,PageOrientation capturingPageOrientation, double actualDrawingWidth, double actualDrawingHeight, out WriteableBitmap result)
        {
            result = null;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.AvailableFreeSpace < 6291456L)
                {
                    return false;
                }
            }
            result = GetResultImage(isFromAlbum, capturingPageOrientation, actualDrawingWidth ,actualDrawingHeight);
            return SaveImageToAlbum(result);
        }

        /// <summary>
        /// Encodes the image as a quality-95 JPEG with orientation 0 and adds it to the media
        /// library under a generated name. Any exception gives false.
        /// </summary>
        private bool SaveImageToAlbum(WriteableBitmap wb)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var filename = CreateSaveFileName(PritavoDefine.SaveFileName);
                    wb.SaveJpeg(stream, wb.PixelWidth, wb.PixelHeight, 0, 95);
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var library = new MediaLibrary())
                    {
                        library.SavePicture(filename, stream);
                    }
                }
                return true;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Treats the last four characters as an extension. A name longer than 104 characters keeps
        /// the first 100 characters of its stem. The extension is then replaced by an underscore, a
        /// 14-digit local timestamp and a fixed suffix. A name of four characters or fewer becomes
        /// the timestamp and suffix alone.
        /// </summary>
        private string CreateSaveFileName(string filename)
        {
            string filetime = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (filename.Length > 4)
            {
                if (filename.Length > 104)
                    filename = filename.Remove(filename.Length - 4, 4).Substring(0, 100) + ".jpg";
                filename = filename.Substring(0, filename.Length - 4) + "_" + filetime + "_Snapwell";
            }
            else
                filename = filetime + "_Snapwell";

            return filename;
        }

        /// <summary>
        /// Decodes the stream into the full-size album bitmap and disposes the stream, so the
        /// caller must not reuse it. A screen-fit copy becomes the display thumbnail, and rotation
        /// and flip are reset so album images are drawn upright and unmirrored.
        /// </summary>
        public void SetEditAlbumSource(Stream stream)
        {
            _albumImageSource = new WriteableBitmap(1, 1);
            _albumImageSource.SetSource(stream);
            stream.Dispose();
            _thumbnailImageSource = ResizeImage(_albumImageSource, PritavoDefine.ScreenWidth, PritavoDefine.ScreenHeight);
            _rotateType = RotateType.None;
            _flipType = FlipType.None;
        }

        /// <summary>
        /// Fits the image inside the screen box while keeping its aspect ratio, using whichever
        /// side overflows more. Example: 3000x2000 into 480x800 gives ratios 6.25 and 2.5, so the
        /// result is 480x320.
        /// </summary>
        public WriteableBitmap ResizeImage(WriteableBitmap wb, double screenWidth, double screenHeight)
        {
            double ImageWidth = wb.PixelWidth;
            double ImageHeight = wb.PixelHeight;

            double deviceRatio1 = ImageWidth / screenWidth;
            double deviceRatio2 = ImageHeight / screenHeight;

            if (deviceRatio1 > deviceRatio2)
            {
                return wb.ResizeEx((int)screenWidth, (int)(ImageHeight / deviceRatio1));
            }
            else
            {
                return wb.ResizeEx((int)(ImageWidth / deviceRatio2), (int)screenHeight);
            }
        }

        /// <summary>
        /// Drops both bitmaps, empties the capture stream and clears the sequence, so
        /// IsCaptureAvailable stays false until CreateCameraDevice runs again.
        /// </summary>
        public void ClearImageSource()
        {
            _albumImageSource = null;
            _thumbnailImageSource = null;
            _captureStream.SetLength(0);
            _seq = null;
        }
    }
}
