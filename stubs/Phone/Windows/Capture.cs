// Stand-in for WinRT's Windows.Phone.Media.Capture camera API (PhotoCaptureDevice, capture sequences,
// properties) (phone platform stand-in). The camera is a device: this one has a back and a front sensor
// whose preview and captures are plain grey frames of the chosen size.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation { Back, Front }
    public enum FlashState { Off, On, Auto }
    public enum VideoTorchMode { Off, Auto, On }
    public enum CameraFocusStatus { NotLocked, Locked }

    public static partial class KnownCameraPhotoProperties
    {
        public static readonly Guid FlashMode = new Guid("b3a2b3f4-5a0e-4e35-8a24-0a7d2d3e4f01");
    }

    public static partial class KnownCameraAudioVideoProperties
    {
        public static readonly Guid VideoTorchMode = new Guid("b3a2b3f4-5a0e-4e35-8a24-0a7d2d3e4f02");
    }

    public static partial class KnownCameraGeneralProperties
    {
        public static readonly Guid EncodeWithOrientation = new Guid("b3a2b3f4-5a0e-4e35-8a24-0a7d2d3e4f03");
    }

    public partial class CameraCaptureFrame
    {
        public IOutputStream CaptureStream { get; set; }
        public IOutputStream ThumbnailStream { get; set; }
    }

    public partial class CameraCaptureSequence
    {
        readonly PhotoCaptureDevice device;
        internal CameraCaptureSequence(PhotoCaptureDevice device, int frames)
        {
            this.device = device;
            var list = new List<CameraCaptureFrame>();
            for (int i = 0; i < frames; i++) list.Add(new CameraCaptureFrame());
            Frames = list.AsReadOnly();
        }

        public IReadOnlyList<CameraCaptureFrame> Frames { get; private set; }

        /// <summary>Writes each frame's capture (capture resolution) and thumbnail (preview resolution) as grey JPEGs.</summary>
        public IAsyncAction StartCaptureAsync()
        {
            foreach (var f in Frames)
            {
                WriteGreyJpeg(f.CaptureStream, device.CaptureResolution);
                WriteGreyJpeg(f.ThumbnailStream, device.PreviewResolution);
            }
            return AsyncTask<bool>.Done(true);
        }

        static void WriteGreyJpeg(IOutputStream target, Size size)
        {
            var stream = (target as NetOutputStream)?.Stream;
            if (stream == null) return;
            using (var bmp = new SKBitmap(Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height)))
            {
                bmp.Erase(new SKColor(128, 128, 128));
                using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 90)) data.SaveTo(stream);
            }
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
        }
    }

    public partial class PhotoCaptureDevice : IDisposable
    {
        static readonly IReadOnlyList<Size> resolutions = new[] { new Size(3264, 2448), new Size(2048, 1536), new Size(1280, 720), new Size(640, 480) };
        readonly Dictionary<Guid, object> properties = new Dictionary<Guid, object>();

        PhotoCaptureDevice(CameraSensorLocation location, Size captureResolution)
        {
            SensorLocation = location;
            CaptureResolution = captureResolution;
            double k = Math.Min(1.0, 640.0 / captureResolution.Width);
            PreviewResolution = new Size(Math.Round(captureResolution.Width * k), Math.Round(captureResolution.Height * k));
        }

        public static IReadOnlyList<CameraSensorLocation> AvailableSensorLocations { get; } = new[] { CameraSensorLocation.Back, CameraSensorLocation.Front };

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor) { return resolutions; }

        public static IReadOnlyList<object> GetSupportedPropertyValues(CameraSensorLocation sensor, Guid propertyId)
        {
            bool back = sensor == CameraSensorLocation.Back;
            if (propertyId == KnownCameraPhotoProperties.FlashMode)
                return back ? new object[] { (uint)FlashState.Off, (uint)FlashState.On, (uint)FlashState.Auto } : new object[] { (uint)FlashState.Off };
            if (propertyId == KnownCameraAudioVideoProperties.VideoTorchMode)
                return back ? new object[] { (uint)VideoTorchMode.Off, (uint)VideoTorchMode.On } : new object[] { (uint)VideoTorchMode.Off };
            return new object[0];
        }

        public static bool IsFocusRegionSupported(CameraSensorLocation sensor) { return sensor == CameraSensorLocation.Back; }

        public static IAsyncOperation<PhotoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            return AsyncTask<PhotoCaptureDevice>.Done(new PhotoCaptureDevice(sensor, initialResolution));
        }

        public CameraSensorLocation SensorLocation { get; private set; }
        public Size CaptureResolution { get; private set; }
        public Size PreviewResolution { get; private set; }
        public Rect? FocusRegion { get; set; }

        public void SetProperty(Guid propertyId, object value) { properties[propertyId] = value; }

        public CameraCaptureSequence CreateCaptureSequence(uint numberOfFrames) { return new CameraCaptureSequence(this, (int)numberOfFrames); }

        public IAsyncAction PrepareCaptureSequenceAsync(CameraCaptureSequence sequence) { return AsyncTask<bool>.Done(true); }

        public IAsyncOperation<CameraFocusStatus> FocusAsync() { return AsyncTask<CameraFocusStatus>.Done(CameraFocusStatus.Locked); }

        /// <summary>Fills the buffer with the preview frame (opaque grey ARGB).</summary>
        public void GetPreviewBufferArgb(int[] pixels)
        {
            int n = Math.Min(pixels.Length, (int)(PreviewResolution.Width * PreviewResolution.Height));
            for (int i = 0; i < n; i++) pixels[i] = unchecked((int)0xFF808080);
        }

        public void Dispose() { }
    }
}
