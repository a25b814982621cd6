// Stand-in for the native Direct3D preview renderer of Wp8CameraFilterComp (a renderer: no GPU here).
// It keeps what the camera gives it: the preview frame (turned, mirrored and zoomed as asked), the
// effect with its material folder, the effect strength and whether it is rendering; the stand-in
// DrawingSurface shows the frame.
using System.Windows.Media.Imaging;
using Windows.Foundation;
using Windows.Phone.Graphics.Interop;
using Windows.Phone.Input.Interop;

namespace Wp8CameraFilterComp
{
    public sealed partial class Direct3DInterop : IDrawingSurfaceContentProvider, IDrawingSurfaceManipulationHandler
    {
        public Size WindowBounds { get; set; }
        public Size NativeResolution { get; set; }
        public Size RenderResolution { get; set; }

        public bool IsRendering { get; private set; }
        public EffectType Effect { get; private set; }
        public string MaterialDir { get; private set; }
        public float Alpha { get; private set; }
        public int ScalePercent { get; private set; }
        public BitmapSource Frame { get; private set; }

        public object CreateContentProvider() { return this; }

        public void StartRender() { IsRendering = true; }

        public void StopRender() { IsRendering = false; }

        public void ChangeEffect(EffectType effect, string materialDir)
        {
            Effect = effect;
            MaterialDir = materialDir;
        }

        public void SetAlpha(float alpha) { Alpha = alpha; }

        /// <summary>
        /// Takes a w x h ARGB picture; the frame shown is that picture turned 90 degrees clockwise
        /// (Rotate90), mirrored left to right (Horizontal), and its centre enlarged by scalePercent.
        /// </summary>
        public void SetData(int[] argb, int w, int h, FlipType flip, RotateType rotate, int scalePercent)
        {
            bool turn = rotate == RotateType.Rotate90;
            int fw = turn ? h : w, fh = turn ? w : h;
            var frame = new WriteableBitmap(fw, fh);
            double k = 100.0 / scalePercent;
            for (int y = 0; y < fh; y++)
                for (int x = 0; x < fw; x++)
                {
                    int zx = (int)((fw - 1) / 2.0 + (x - (fw - 1) / 2.0) * k), zy = (int)((fh - 1) / 2.0 + (y - (fh - 1) / 2.0) * k);
                    if (flip == FlipType.Horizontal) zx = fw - 1 - zx;
                    // 顺时针转 90 度：原图左下角到左上角
                    int sx = turn ? zy : zx, sy = turn ? h - 1 - zx : zy;
                    frame.Pixels[y * fw + x] = argb[sy * w + sx];
                }
            Frame = frame;
            ScalePercent = scalePercent;
        }
    }
}
