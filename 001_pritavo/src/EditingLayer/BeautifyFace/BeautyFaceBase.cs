/*
 * Base class for the face-retouch tools. ShowImage must run first: it keeps the shared main bitmap
 * for comparison, clones it as the tool's working bitmap, and fits it to the view. Pinch and drag
 * update the shared size and margin data through ScaleChange and TranslationChange, and
 * Create_And_Run_Animation snaps the view back. Subclasses write MainBitmap.Pixels and then call
 * ProcessImage, which refreshes the display and pushes a numbered JPEG onto an undo stack in the
 * tool's isolated-storage folder. ApplyMainImage hands the result back, and Dispose deletes that
 * folder. Touch points are in display units, so subclasses multiply them by MainWidth /
 * ImageControlData.Width to get pixels.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using pritavo.Models;
using Pritavo.Phone.WpDsp;

namespace pritavo.EditingLayer.BeautifyFace
{
    /// <summary>
    /// 美容工具基类：工作图像（主图像的副本）、显示区域的缩放与移动、放大镜、对比原图、工具内撤销
    /// 坐标均为图像控件内的坐标（显示大小）
    /// </summary>
    public abstract class BeautyFaceBase
    {
        //放大镜大小
        protected const double ThumbSize = 160;
        //工作图像
        private WriteableBitmap _mainBitmap;
        //进入工具时的原图（对比用）
        private WriteableBitmap _originalBitmap;
        //对比时暂存的显示图像
        private WriteableBitmap _contrastBitmap;
        /// <summary>
        /// Size, margin and source of the main image control; SetImageArea and TranslationChange
        /// are the only code that moves or resizes it.
        /// </summary>
        private ImageControlData _imageControlData = new ImageControlData();
        /// <summary>
        /// Magnifier data: SetImageArea gives it the same displayed width and height as the main
        /// image, but it keeps its own Margin and ImageMargin.
        /// </summary>
        private ImageControlData _previewControlData = new ImageControlData();
        /// <summary>
        /// Read when the object is constructed, so Application.Current must already exist; the
        /// bottom 200 units of the host are left out of the view, and subclasses may override
        /// ClientSize.
        /// </summary>
        private Size _clientSize = new Size(Application.Current.Host.Content.ActualWidth, Application.Current.Host.Content.ActualHeight - 200);
        //适应显示区域的比例
        private double _bestScale = 1;
        /// <summary>
        /// Count of undo files saved; file n is UndoPath(n), and file 1 holds the state on entering
        /// the tool once the subclass saves it.
        /// </summary>
        private int _sumUndo;
        //圈圈慢慢消失（大眼、瘦脸）
        private DispatcherTimer _dispearTimer;

        protected BeautyFaceBase()
        {
        }

        /// <summary>
        /// 取主图像副本，居中适应显示区域
        /// </summary>
        public virtual void ShowImage()
        {
            // The shared bitmap is kept untouched as the comparison image; every edit goes to the
            // clone made next, until ApplyMainImage.
            _originalBitmap = App.faceMainManager.MainBitmap;
            _mainBitmap = _originalBitmap.Clone();
            // The fit scale is the smaller of the two axis ratios, so the whole image shows. For
            // example, a 480x600 view and a 960x1600 image give min(0.5, 0.375) = 0.375: a 360x600
            // display with a left margin of 60 and a top margin of 0.
            _bestScale = Math.Min(ClientSize.Width / MainWidth, ClientSize.Height / MainHeight);
            SetImageArea(_bestScale, new Thickness((ClientSize.Width - MainWidth * _bestScale) / 2, (ClientSize.Height - MainHeight * _bestScale) / 2, 0, 0));
            _imageControlData.ImageSource = _mainBitmap;
            _previewControlData.ImageSource = _mainBitmap;
        }

        /// <summary>
        /// 子类改写 MainBitmap.Pixels 后调用：刷新显示并记入撤销列表
        /// </summary>
        public virtual void ProcessImage()
        {
            _mainBitmap.Invalidate();
            _imageControlData.ImageSource = _mainBitmap;
            _previewControlData.ImageSource = _mainBitmap;
            UndoSave();
        }

        /// <summary>
        /// 以 center 为中心缩放显示（最小为适应大小的一半，最大为四倍）
        /// </summary>
        public virtual void ScaleChange(Point center, double deltaScale)
        {
            // The current scale is the display width over the pixel width, multiplied by the pinch
            // delta.
            double scale = _imageControlData.Width / MainWidth * deltaScale;
            // Clamped to between half and four times the fit scale.
            scale = Math.Max(_bestScale * 0.5, Math.Min(_bestScale * 4, scale));
            // k is the resize actually applied after clamping, so the margin follows the clamped
            // size and not the raw pinch delta.
            double k = scale * MainWidth / _imageControlData.Width;
            Thickness margin = _imageControlData.Margin;
            // Keeps the pinch centre, measured from the image's top-left, fixed on screen. For
            // example, with left 50, center.X 100 and k 2, the new left is -50, and the point that
            // was at 150 is still at 150.
            SetImageArea(scale, new Thickness(margin.Left + center.X * (1 - k), margin.Top + center.Y * (1 - k), 0, 0));
        }

        /// <summary>
        /// Empty touch hooks; the tool subclasses override the ones they use.
        /// </summary>
        public virtual void SetFirstPoint(Point firstPoint)
        {
        }

        public virtual void SetPosition(Point currentContact)
        {
        }

        public virtual void ClearOrbit()
        {
        }

        public virtual void ShowCurrentSize(Point position, int diameter)
        {
        }

        /// <summary>
        /// 在 position 处显示直径为 diameter 的圈圈（CircleData）
        /// </summary>
        protected void ShowCircle(Point position, int diameter)
        {
            // Stops a running fade so that the circle just shown is not faded straight away by an
            // earlier SlowDispear.
            if (_dispearTimer != null)
                _dispearTimer.Stop();
            // The circle's margin is its top-left corner, so it is offset by the radius to centre
            // it on the touch. CircleData is null in this class, so the subclass must override it.
            CircleData.Margin = new Thickness(position.X - diameter / 2.0, position.Y - diameter / 2.0, 0, 0);
            CircleData.Opacity = 1;
            CircleData.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 圈圈慢慢消失
        /// </summary>
        public void SlowDispear()
        {
            // The timer is created once and reused on later calls.
            if (_dispearTimer == null)
            {
                _dispearTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(50) };
                _dispearTimer.Tick += (s, e) =>
                {
                    // Opacity falls by 0.2 every 50 ms and is clamped at 0; when it reaches 0 the
                    // timer stops and the circle collapses.
                    CircleData.Opacity = Math.Max(0, CircleData.Opacity - 0.2);
                    if (CircleData.Opacity > 0)
                        return;
                    _dispearTimer.Stop();
                    CircleData.Visibility = Visibility.Collapsed;
                };
            }
            _dispearTimer.Start();
        }

        //将处理的图片赋值到主界面中
        public virtual void ApplyMainImage()
        {
            // Passes the working bitmap itself to the main manager.
            App.faceMainManager.SetMainBitmap(MainBitmap);
        }

        /// <summary>
        /// 移动显示位置，至少保留 reX*reY 的图像在显示区域内（0 表示图像与区域一半中的较小者）
        /// </summary>
        public void TranslationChange(Point translate, Point origin, double showWidth = 0, double showHeight = 0, double reX = 0, double reY = 0)
        {
            // A zero width or height means the whole client area is used as the bounds.
            if (showWidth == 0 || showHeight == 0) { showWidth = ClientSize.Width; showHeight = ClientSize.Height; }
            if (reX == 0 || reY == 0)
            {
                // The default amount to keep visible is half of the smaller of the image and the
                // view on each axis.
                reX = Math.Min(_imageControlData.Width, showWidth) / 2;
                reY = Math.Min(_imageControlData.Height, showHeight) / 2;
            }
            // Clamps the new left edge to between reX - width and showWidth - reX. For example, a
            // 400-wide image in a 480 view with reX 200 gets a left edge between -200 and 280, so
            // at least 200 units stay visible.
            double x = Math.Max(reX - _imageControlData.Width, Math.Min(showWidth - reX, _imageControlData.Margin.Left + translate.X));
            double y = Math.Max(reY - _imageControlData.Height, Math.Min(showHeight - reY, _imageControlData.Margin.Top + translate.Y));
            _imageControlData.Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// 动画回弹：小于适应大小时恢复适应大小，并使图像居中或铺满显示区域
        /// </summary>
        public Task Create_And_Run_Animation(UIElement target, Point origin)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // Scale never ends below the fit scale; k is the resize from the current width,
            // pivoting about origin as in ScaleChange.
            double scale = Math.Max(_bestScale, _imageControlData.Width / MainWidth);
            double k = scale * MainWidth / _imageControlData.Width;
            double w = MainWidth * scale, h = MainHeight * scale;
            Thickness margin = _imageControlData.Margin;
            double x = margin.Left + origin.X * (1 - k), y = margin.Top + origin.Y * (1 - k);
            // If the image is narrower than the view it is centred; otherwise the edge is clamped
            // to between client - w and 0, so no gap shows. For example, w 600 in a 480 view gives
            // a left edge between -120 and 0. The next line does the same vertically.
            x = w < ClientSize.Width ? (ClientSize.Width - w) / 2 : Math.Max(ClientSize.Width - w, Math.Min(0, x));
            y = h < ClientSize.Height ? (ClientSize.Height - h) / 2 : Math.Max(ClientSize.Height - h, Math.Min(0, y));

            //以变换做动画，结束后写入显示数据
            CompositeTransform transform = new CompositeTransform();
            target.RenderTransform = transform;
            Storyboard storyboard = new Storyboard();
            AddAnimation(storyboard, transform, CompositeTransform.TranslateXProperty, x - margin.Left);
            AddAnimation(storyboard, transform, CompositeTransform.TranslateYProperty, y - margin.Top);
            AddAnimation(storyboard, transform, CompositeTransform.ScaleXProperty, k);
            AddAnimation(storyboard, transform, CompositeTransform.ScaleYProperty, k);
            storyboard.Completed += (s, e) =>
            {
                // The storyboard is stopped and the transform removed before the new area is
                // written; otherwise the transform would apply again on top of the new size and
                // the image would jump.
                storyboard.Stop();
                target.RenderTransform = null;
                SetImageArea(scale, new Thickness(x, y, 0, 0));
                // The returned task completes only when the animation has ended and the data has
                // been updated.
                tcs.TrySetResult(true);
            };
            storyboard.Begin();
            return tcs.Task;
        }

        private static void AddAnimation(Storyboard storyboard, DependencyObject target, DependencyProperty property, double to)
        {
            // No From value is set, so each property animates from its current value (identity on
            // the new transform) over 0.3 s.
            DoubleAnimation animation = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(0.3), To = to };
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            storyboard.Children.Add(animation);
        }

        /// <summary>
        /// 将点限制在图像内
        /// </summary>
        public Point ShowInArea(Point point)
        {
            // Clamps to 0..Width and 0..Height of the displayed image, in display units.
            return new Point(Math.Max(0, Math.Min(_imageControlData.Width, point.X)), Math.Max(0, Math.Min(_imageControlData.Height, point.Y)));
        }

        /// <summary>
        /// 放大镜内的图像偏移，使 point 位于放大镜中心
        /// </summary>
        public void SetThumbPosition(Point point)
        {
            // Shifts the magnifier image so that point lands at its centre. For example, point
            // (100, 50) gives a margin of (-20, 30), which puts that point at (80, 80) in the
            // 160-unit box.
            _previewControlData.ImageMargin = new Thickness(ThumbSize / 2 - point.X, ThumbSize / 2 - point.Y, 0, 0);
        }

        /// <summary>
        /// 放大镜的位置：手指在左上角时放到右上角
        /// </summary>
        public void SetThumbMargin(Point point)
        {
            // The image margin is added to turn the image point into a view point; only the
            // top-left ThumbSize square of the view counts as in the way.
            bool atLeftTop = point.X + _imageControlData.Margin.Left < ThumbSize && point.Y + _imageControlData.Margin.Top < ThumbSize;
            _previewControlData.Margin = new Thickness(atLeftTop ? ClientSize.Width - ThumbSize : 0, 0, 0, 0);
        }

        /// <summary>
        /// 对比：显示原图 / 恢复显示
        /// </summary>
        public void ContrastImage(bool showOriginal)
        {
            if (showOriginal)
            {
                // The displayed source is saved only on the first true call, so repeated true
                // calls don't overwrite it with the original. It may be a preview bitmap set by a
                // subclass.
                if (_contrastBitmap == null)
                    _contrastBitmap = _imageControlData.ImageSource;
                _imageControlData.ImageSource = _originalBitmap;
            }
            else if (_contrastBitmap != null)
            {
                // A false call without an earlier true call does nothing.
                _imageControlData.ImageSource = _contrastBitmap;
                _contrastBitmap = null;
            }
        }

        /// <summary>
        /// 工具内撤销一步（第一步为进入时的图像）
        /// </summary>
        public void Undo()
        {
            // At one file or fewer nothing happens, so the entry state is never removed.
            if (_sumUndo <= 1)
                return;
            // Deletes the newest file, then loads the one below it. If that load fails the count
            // has still gone down and the picture stays as it was.
            DirAndFile.DeleteFile_Isolated(UndoPath(_sumUndo));
            _sumUndo--;
            WriteableBitmap undoBitmap = DirAndFile.OpenImage_Isolated(UndoPath(_sumUndo));
            if (undoBitmap != null)
            {
                // Pixels are copied into the existing working bitmap, which relies on the saved
                // image having the same pixel size.
                undoBitmap.Pixels.CopyTo(_mainBitmap.Pixels, 0);
                _mainBitmap.Invalidate();
                _imageControlData.ImageSource = _mainBitmap;
            }
        }

        protected void ClearAllFiles()
        {
            // Empties the tool folder and resets the count, so the next UndoSave writes 1.jpg.
            DirAndFile.DeleteFiles_Isolated(_folderName);
            DirAndFile.CreateDirectory_Isolated(_folderName);
            _sumUndo = 0;
        }

        protected void UndoSave()
        {
            // The count is raised first so the file takes the new number, and lowered again if
            // saving fails, so the count matches the files on disk.
            _sumUndo++;
            if (!_mainBitmap.SaveJpegToIsolated(UndoPath(_sumUndo), 100))
                _sumUndo--;
        }

        private string UndoPath(int index)
        {
            // For example, index 3 in the eye tool gives "BeautyFace\EyeAmplify/3.jpg".
            return string.Format("{0}/{1}.jpg", _folderName, index);
        }

        public virtual void Dispose()
        {
            // Stops the fade, deletes the undo folder and drops every bitmap reference, including
            // the control sources.
            if (_dispearTimer != null)
                _dispearTimer.Stop();
            DirAndFile.DeleteDirectory_Isolated(_folderName);
            _sumUndo = 0;
            _mainBitmap = _originalBitmap = _contrastBitmap = null;
            _imageControlData.ImageSource = _previewControlData.ImageSource = null;
        }

        /// <summary>
        /// 双线性取样（预乘 ARGB 各通道分别插值），坐标限制在图像内（变形工具用）
        /// </summary>
        protected static int Bilinear(int[] pixels, int width, int height, double x, double y)
        {
            // Coordinates are clamped into the image, and x1 and y1 are clamped at the last column
            // or row, so sampling at an edge reuses the edge pixel.
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(width - 1, x0 + 1), y1 = Math.Min(height - 1, y0 + 1);
            double fx = x - x0, fy = y - y0;
            int p00 = pixels[y0 * width + x0], p10 = pixels[y0 * width + x1], p01 = pixels[y1 * width + x0], p11 = pixels[y1 * width + x1];
            int result = 0;
            // The four 8-bit fields (bits 0 to 31) are interpolated one by one. For example, fx
            // 0.25 between 100 and 200 gives a top value of 125; the + 0.5 rounds the result.
            for (int shift = 0; shift < 32; shift += 8)
            {
                double top = ((p00 >> shift) & 0xFF) * (1 - fx) + ((p10 >> shift) & 0xFF) * fx;
                double bottom = ((p01 >> shift) & 0xFF) * (1 - fx) + ((p11 >> shift) & 0xFF) * fx;
                result |= (int)(top + (bottom - top) * fy + 0.5) << shift;
            }
            return result;
        }

        /// <summary>
        /// 均值模糊（先横后竖，滑动求和，边缘按实际个数平均）
        /// </summary>
        protected static float[] BoxBlur(float[] src, int width, int height, int radius)
        {
            // Separable blur: first each row into tmp, then each column of tmp into dst. src is
            // not changed.
            float[] tmp = new float[src.Length], dst = new float[src.Length];
            for (int y = 0; y < height; y++)
                BoxLine(src, tmp, y * width, 1, width, radius);
            for (int x = 0; x < width; x++)
                BoxLine(tmp, dst, x, width, height, radius);
            return dst;
        }

        private static void BoxLine(float[] src, float[] dst, int start, int step, int length, int radius)
        {
            // Sliding window [from, to] around i: it grows to min(length - 1, i + radius) and is
            // trimmed below i - radius. The divisor is the real window size, so edges are not
            // darkened. For example, length 10 and radius 2 give a window of 3 at i = 0 and 5 at i
            // = 5.
            double sum = 0;
            int from = 0, to = -1;
            for (int i = 0; i < length; i++)
            {
                for (; to < Math.Min(length - 1, i + radius); to++) sum += src[start + (to + 1) * step];
                for (; from < i - radius; from++) sum -= src[start + from * step];
                dst[start + i * step] = (float)(sum / (to - from + 1));
            }
        }

        private void SetImageArea(double scale, Thickness margin)
        {
            // The magnifier image gets the same displayed size as the main image, so a point means
            // the same thing in both.
            _imageControlData.Width = _previewControlData.Width = MainWidth * scale;
            _imageControlData.Height = _previewControlData.Height = MainHeight * scale;
            _imageControlData.Margin = margin;
        }

        /// <summary>
        /// Virtual, so a subclass can use a different visible area.
        /// </summary>
        public virtual Size ClientSize
        {
            get { return _clientSize; }
            set { _clientSize = value; }
        }

        //工具撤销文件夹
        protected abstract string _folderName { get; }

        //慢慢消失的圈圈数据（大眼、瘦脸）
        protected virtual BeautyFaceDataBase CircleData { get { return null; } }

        /// <summary>
        /// Null until ShowImage runs, so MainWidth and MainHeight may only be read after ShowImage.
        /// </summary>
        protected WriteableBitmap MainBitmap { get { return _mainBitmap; } }

        protected int MainWidth { get { return _mainBitmap.PixelWidth; } }

        protected int MainHeight { get { return _mainBitmap.PixelHeight; } }

        /// <summary>
        /// Number of undo files currently saved; 1 means only the entry state is left.
        /// </summary>
        public int SumUndo { get { return _sumUndo; } }

        /// <summary>
        /// 图像控件数据
        /// </summary>
        public ImageControlData ImageControlData { get { return _imageControlData; } }

        /// <summary>
        /// 放大镜数据
        /// </summary>
        public ImageControlData PreviewControlData { get { return _previewControlData; } }
    }
}
