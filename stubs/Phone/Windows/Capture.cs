// Stand-in for WinRT's Windows.Phone.Media.Capture camera API (PhotoCaptureDevice, capture sequences,
// properties) (phone platform stand-in). The camera is a device: this one has a back and a front sensor
// that see PhoneStandIn.Camera.Scene, a picture file given through the shell (none: a grey scene).
// The sensor lies landscape: its preview frames are the scene turned 270 degrees clockwise, ten a
// second; a capture is turned back by EncodeWithOrientation (90: the scene upright, at its own size).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.Media.Capture
{
    /// <summary>
    /// Simulates the phone camera over a still picture: devices open at once, preview frames and
    /// captures are drawn from the picture with SkiaSharp, and capture sequences write JPEGs into
    /// the streams set on their frames. Properties set on a device are only stored, and only the
    /// orientation property changes what is drawn.
    /// </summary>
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

        /// <summary>Writes each frame's capture (the scene at its own size; no scene: capture resolution)
        /// and thumbnail (preview resolution) as JPEGs, turned as EncodeWithOrientation asks.</summary>
        public IAsyncAction StartCaptureAsync()
        {
            int turn = 270 + device.EncodeOrientation;
            foreach (var f in Frames)
            {
                WriteJpeg(f.CaptureStream, PhoneStandIn.Camera.View(turn, PhoneStandIn.Camera.Scene == null ? Turned(device.CaptureResolution, device.EncodeOrientation) : (Size?)null));
                WriteJpeg(f.ThumbnailStream, PhoneStandIn.Camera.View(turn, Turned(device.PreviewResolution, device.EncodeOrientation)));
            }
            return AsyncTask<bool>.Done(true);
        }

        static Size Turned(Size s, int degrees) { return degrees % 180 == 90 ? new Size(s.Height, s.Width) : s; }

        static void WriteJpeg(IOutputStream target, SKBitmap bmp)
        {
            var stream = (target as NetOutputStream)?.Stream;
            using (bmp)
            {
                if (stream == null) return;
                using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 95)) data.SaveTo(stream);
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

        /// <summary>
        /// The sensor argument is ignored, so both sensors list the same four sizes, unlike the
        /// platform, which reports each sensor's own sizes.
        /// </summary>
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

        /// <summary>
        /// A fixed answer by sensor in this stub, where the platform asks the device.
        /// </summary>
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

        internal int EncodeOrientation
        {
            get { return properties.TryGetValue(KnownCameraGeneralProperties.EncodeWithOrientation, out object o) ? (Convert.ToInt32(o) % 360 + 360) % 360 : 0; }
        }

        public CameraCaptureSequence CreateCaptureSequence(uint numberOfFrames) { return new CameraCaptureSequence(this, (int)numberOfFrames); }

        /// <summary>
        /// Does nothing and completes at once, while the platform prepares the sequence for
        /// capture.
        /// </summary>
        public IAsyncAction PrepareCaptureSequenceAsync(CameraCaptureSequence sequence) { return AsyncTask<bool>.Done(true); }

        /// <summary>
        /// Always reports Locked, while the platform device can report NotLocked when focusing
        /// fails.
        /// </summary>
        public IAsyncOperation<CameraFocusStatus> FocusAsync() { return AsyncTask<CameraFocusStatus>.Done(CameraFocusStatus.Locked); }

        int[] preview;
        string previewScene;

        /// <summary>Waits for the next frame (a tenth of a second; at once when the scene changes) and fills
        /// the buffer with it (opaque ARGB).</summary>
        public void GetPreviewBufferArgb(int[] pixels)
        {
            for (int i = 0; i < 10 && preview != null && previewScene == PhoneStandIn.Camera.Scene; i++) Thread.Sleep(10);
            if (preview == null || previewScene != PhoneStandIn.Camera.Scene)
            {
                previewScene = PhoneStandIn.Camera.Scene;
                using (var bmp = PhoneStandIn.Camera.View(270, PreviewResolution))
                    preview = Array.ConvertAll(bmp.Pixels, c => (int)(uint)c);
            }
            Array.Copy(preview, pixels, Math.Min(pixels.Length, preview.Length));
        }

        /// <summary>
        /// Empty in this stub, unlike the platform device, which releases the camera.
        /// </summary>
        public void Dispose() { }
    }
}

namespace PhoneStandIn
{
    /// <summary>What the stand-in camera sees: a picture file given through the shell; none: grey.</summary>
    public static partial class Camera
    {
        static readonly object gate = new object();
        static string decoded;
        static SKBitmap scene;

        public static string Scene { get; set; }

        /// <summary>The scene turned clockwise by degrees (a multiple of 90), filling size and centred; no size: its own.</summary>
        internal static SKBitmap View(int degrees, Size? size)
        {
            lock (gate) return Draw(degrees, size);
        }

        static SKBitmap Draw(int degrees, Size? size)
        {
            if (decoded != Scene) { scene?.Dispose(); scene = Scene == null ? null : SKBitmap.Decode(Scene); decoded = Scene; }
            bool turn = (degrees % 180 + 180) % 180 == 90;
            int sw = scene?.Width ?? 640, sh = scene?.Height ?? 480, tw = turn ? sh : sw, th = turn ? sw : sh;
            int w = size.HasValue ? Math.Max(1, (int)size.Value.Width) : tw, h = size.HasValue ? Math.Max(1, (int)size.Value.Height) : th;
            var bmp = new SKBitmap(w, h, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var c = new SKCanvas(bmp))
            {
                c.Clear(new SKColor(128, 128, 128));
                if (scene == null) return bmp;
                c.Translate(w / 2f, h / 2f);
                c.Scale(Math.Max((float)w / tw, (float)h / th));
                c.RotateDegrees(degrees);
                using (var img = SKImage.FromBitmap(scene))
                    c.DrawImage(img, new SKRect(-sw / 2f, -sh / 2f, sw / 2f, sh / 2f), new SKSamplingOptions(SKFilterMode.Linear), null);
            }
            return bmp;
        }
    }
}
