/*
 * Fits, zooms and pans an image inside a clipped canvas by driving a CompositeTransform set as the
 * image's RenderTransform. Initialize must run first to bind the panel and image and size the
 * panel. SetShowImage comes next; when the bitmap's pixel size changes, InitPosition works out the
 * scale limits, the fitted best scale and a centred offset. ScaleChange and TranslationChange
 * apply zoom and drag steps within those limits, and SuitAnimation animates scale and offset back
 * into fitted bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

namespace pritavo.Models
{
    /// <summary>
    /// 处理缩放位移
    /// </summary>
    class ScaleManager
    {
        /// <summary>
        /// 变换
        /// </summary>
        private CompositeTransform _compositeTransform;

        /// <summary>
        /// 采用的比例
        /// </summary>
        private double _bestScale;

        /// <summary>
        /// 最大比例
        /// </summary>
        private double _maxScale;

        /// <summary>
        /// 最小比例
        /// </summary>
        private double _minScale;

        /// <summary>
        /// 上一次图像的宽度
        /// </summary>
        private double _lastImageWidth;

        /// <summary>
        /// 上一次图像的高度
        /// </summary>
        private double _lastImageHeight;

        /// <summary>
        /// These limits are read once from the host content when the manager is created: the full
        /// width, and the height less 160. Later host size changes are not seen.
        /// </summary>
        private double _maxHeight = Application.Current.Host.Content.ActualHeight - 160;
        private double _maxWidth = Application.Current.Host.Content.ActualWidth;

        private double _minWidth = 100, _minHeight = 100;
        /// <summary>
        /// 写真图片
        /// </summary>
        private WriteableBitmap _wbmp;

        /// <summary>
        /// 用于显示图片的面板
        /// </summary>
        private Canvas _showClipPanel;

        /// <summary>
        /// 用于显示图片的控件
        /// </summary>
        private Image _showImage;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="panel">显示图像的面板</param>
        /// <param name="showImage">用于显示的控件</param>
        public void Initialize(Canvas panel, Image showImage)
        {
            _showClipPanel = panel;
            _showImage = showImage;
            // The other methods all use this transform, the panel and the image, so Initialize
            // must run before them.
            _compositeTransform = new CompositeTransform();
            showImage.RenderTransform = _compositeTransform;
            SetShowArea();
        }

        /// <summary>
        /// 设置显示区域大小，为最大窗口大小
        /// </summary>
        private void SetShowArea()
        {
            _showClipPanel.Width = _maxWidth;
            _showClipPanel.Height = _maxHeight;
            // Clipping to the panel's own rectangle hides whatever part of a zoomed or shifted
            // image falls outside it.
            _showClipPanel.Clip = new RectangleGeometry()
            {
                Rect = new Rect(0, 0, _showClipPanel.Width, _showClipPanel.Height)
            };
        }

        /// <summary>
        /// 设置显示的图像
        /// </summary>
        /// <param name="wbmp">写真图片</param>
        public void SetShowImage(WriteableBitmap wbmp)
        {
            _wbmp = wbmp;
            _showImage.Source = _wbmp;
            // The last-size fields start at 0, so the first image is always positioned. A later
            // bitmap of equal pixel size leaves the current zoom and offset as they were.
            if (wbmp.PixelWidth != _lastImageWidth
                || wbmp.PixelHeight != _lastImageHeight)
            {
                 InitPosition();
            }
            _lastImageWidth = wbmp.PixelWidth;
            _lastImageHeight = wbmp.PixelHeight;
        }

        /// <summary>
        /// 将图像显示在中间
        /// </summary>
        public void InitPosition()
        {
            //设置图像大小
            _showImage.Width = _wbmp.PixelWidth;
            // The control takes the bitmap's pixel size, so a transform scale of 1 shows one
            // bitmap pixel per layout unit.
            _showImage.Height = _wbmp.PixelHeight;
            //获取最大宽高比 控制不让放大太厉害
            double maxW = _maxWidth / this._wbmp.PixelWidth,
                maxH = _maxHeight / this._wbmp.PixelHeight;
            //获取最小宽高比 控制不让缩小太厉害
            double minW = _minWidth / this._wbmp.PixelWidth,
                minH = _minHeight / this._wbmp.PixelHeight;
            //宽 高 ，降序，得出最小的一个 

            _maxScale = maxW > maxH ? maxH : maxW;
            // Panel 480 x 640, image 960 x 640: the fit ratios are 0.5 and 1, so _maxScale is 0.5.
            // The minimum ratios are about 0.104 and 0.156, so _minScale is 0.156, keeping both
            // sides at least 100 pixels.
            _minScale = minW < minH ? minH : minW;

            // Passing 1 makes Restrict use the stored limits. A fresh transform has scale 1, so a
            // large image shrinks to fit (0.5 above) and a small one stays at 1.
            Restrict(1.0, 1, true);

            //初始缩放比
            _bestScale = _compositeTransform.ScaleX;

            //设置中心位置
            _compositeTransform.TranslateX = (_showClipPanel.Width - _bestScale * _showImage.Width) / 2;
            // Centres the picture: the example at 0.5 is 480 x 320, giving TranslateX 0 and
            // TranslateY 160.
            _compositeTransform.TranslateY = (_showClipPanel.Height - _bestScale * _showImage.Height) / 2;
        }

        /// <summary>
        /// 处理缩放变化
        /// </summary>
        /// <param name="scale">前后缩放比</param>
        /// <param name="p">开始缩放的屏幕位置</param>
        public void ScaleChange(double scale, Point p)
        {
            //当前比例
            double now = this._compositeTransform.ScaleX;
            //总缩放比 先置为[缩放比],受限制后设置使用
            this._compositeTransform.ScaleY = this._compositeTransform.ScaleX = this._compositeTransform.ScaleX * scale;
            //处理最大最小缩放比
            Restrict(99, _bestScale * 0.5, true);

            //将当前缩放比与之前进行比较
            //得到偏移后的矩形

            this._compositeTransform.TranslateX = this._compositeTransform.TranslateX - p.X * (this._compositeTransform.ScaleX - now);
            // The scale is multiplied by the gesture factor, then clamped to at most 99 and at
            // least half the best scale. Shifting the offset by p times the scale change keeps the
            // image point p, in unscaled image coordinates, fixed on screen: going from scale 1 to
            // 2 with TranslateX 0 and p.X 100 gives -100. ScaleX's change serves both axes because
            // this class keeps ScaleX and ScaleY equal.
            this._compositeTransform.TranslateY = this._compositeTransform.TranslateY - p.Y * (this._compositeTransform.ScaleX - now);
        }

        /// <summary>
        /// 处理屏幕滑动后，显示位移变化
        /// </summary>
        /// <param name="translate">屏幕上的滑动位移</param>
        /// <param name="origin">滑动操作的最后一个位置</param>
        /// <param name="showWidth">可显示区域大小</param>
        /// <param name="showHeight">可显示区域大小</param>
        /// <param name="reX">图片上显示的点横坐标</param>
        /// <param name="reY">图片上显示的点纵坐标</param>
        /// <remarks>canvas坐标系定义上负下正，左负右正</remarks>
        public void TranslationChange(Point translate, Point origin, double showWidth = 0, double showHeight = 0, double reX = 0, double reY = 0)
        {
            if (showWidth == 0 || showHeight == 0) { showWidth = _showClipPanel.Width; showHeight = _showClipPanel.Height; };
            // When no anchor is given, reX and reY are half the scaled image, capped at half the
            // panel.
            if (reX == 0 || reY == 0)
            {
                reX = _showImage.Width * _compositeTransform.ScaleX / 2;
                reX = reX > _showClipPanel.Width / 2 ? _showClipPanel.Width / 2 : reX;
                reY = _showImage.Height * _compositeTransform.ScaleY / 2;
                reY = reY > _showClipPanel.Height / 2 ? _showClipPanel.Height / 2 : reY;
            }

            #region 获取平移位置
            Point p = new Point(translate.X + _compositeTransform.TranslateX, translate.Y + _compositeTransform.TranslateY);
            // The image's right edge can't go left of reX, and its left edge can't pass the panel
            // width less reX. Panel 480, image 960 at scale 1: reX is 240 and the range is
            // -720..240, so a drag to 300 stops at 240.
            double minX = reX - _showImage.Width * _compositeTransform.ScaleX;
            double minY = reY - _showImage.Height * _compositeTransform.ScaleY;
            double maxX = _showClipPanel.Width - reX;
            double maxY = _showClipPanel.Height - reY;
            if (p.X < minX) { p.X = minX; }
            else if (p.X > maxX) { p.X = maxX; }
            if (p.Y < minY) { p.Y = minY; }
            else if (p.Y > maxY) { p.Y = maxY; }
            _compositeTransform.TranslateX = p.X;
            _compositeTransform.TranslateY = p.Y;
            #endregion
        }

        /// <summary>
        ///  动画适应视图大小
        /// </summary>
        /// <param name="p">动画开启第一个点的屏幕位置</param>
        /// <remarks>将位移和缩放动画组合为一个动画</remarks>
        public void SuitAnimation(Point p)
        {
            double targetScale = _bestScale;

            #region  获取目标缩放值 targetScale 
            //设置回弹系数 自适应视图往回弹的时候，当前缩放比大于回弹系数
            //当前缩放比大于最优视图比，强行设为回弹系数，略大于最优视图比

            if (_compositeTransform.ScaleX > targetScale)
            {
                // Above the best scale, the zoom is kept but capped at four times the best scale;
                // otherwise the target is the best scale. With best 0.5: 3 goes to 2, 1.2 stays,
                // and 0.3 goes to 0.5.
                if (_compositeTransform.ScaleX >MaxScaleBackNum)
                {
                    targetScale = MaxScaleBackNum;
                }
                else
                {
                    targetScale = _compositeTransform.ScaleX;
                }
            }
            #endregion

            #region 获取目标位移点 suitP
            //获取缩放后的 控制点的 位置
            p.X = _compositeTransform.TranslateX - p.X * (targetScale - _compositeTransform.ScaleX);
            // The same anchor rule as ScaleChange, using the change to the target scale.
            // GetSuitTranslate then centres the picture or pulls it edge to edge.
            p.Y = _compositeTransform.TranslateY - p.Y * (targetScale - _compositeTransform.ScaleY);
            //根据缩放后的位置，获得使图像显示正常的位置
            p = GetSuitTranslate(p, targetScale);
            double toX = p.X;
            double toY = p.Y;
            #endregion

            #region 动画
            // All four animations share 0.3 seconds, so offset and scale finish together.
            DoubleAnimation x = new DoubleAnimation()
            {
                Duration = TimeSpan.FromSeconds(0.3f),
                From = _compositeTransform.TranslateX,
                To = toX
            };
            DoubleAnimation y = new DoubleAnimation()
            {
                Duration = x.Duration,
                From = _compositeTransform.TranslateY,
                To = toY,
            };
            DoubleAnimation scaleX = new DoubleAnimation()
            {
                Duration = x.Duration,
                From = _compositeTransform.ScaleX,
                To = targetScale
            };
            DoubleAnimation scaleY = new DoubleAnimation()
            {
                Duration = x.Duration,
                From = _compositeTransform.ScaleY,
                To = targetScale
            };
            Storyboard.SetTarget(x, _compositeTransform);
            Storyboard.SetTarget(y, _compositeTransform);
            Storyboard.SetTarget(scaleX, _compositeTransform);
            Storyboard.SetTarget(scaleY, _compositeTransform);
            Storyboard.SetTargetProperty(x, new PropertyPath(CompositeTransform.TranslateXProperty));
            Storyboard.SetTargetProperty(y, new PropertyPath(CompositeTransform.TranslateYProperty));
            Storyboard.SetTargetProperty(scaleX, new PropertyPath(CompositeTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(scaleY, new PropertyPath(CompositeTransform.ScaleYProperty));
            Storyboard s = new Storyboard()
            {
                Duration = x.Duration,
            };
            s.Children.Add(x);
            s.Children.Add(y);
            s.Children.Add(scaleX);
            s.Children.Add(scaleY);
            // The storyboard holds the animated values after it ends, so it is stopped then and
            // the end values are set in code, where later zooms and pans can change them.
            s.Completed += (sender, e) =>
            {
                s.Stop();
                _compositeTransform.TranslateX = toX;
                _compositeTransform.TranslateY = toY;
                _compositeTransform.ScaleX = _compositeTransform.ScaleY = targetScale;
            };
            s.Begin();
            #endregion
        }

        /// <summary>
        /// 设置图片的缩放
        /// </summary>
        /// <param name="maxScale">最大比例</param>
        /// <param name="minScale">最小比例</param>
        /// <param name="islimitMax">是否限制最大比例</param>
        public void Restrict(double maxScale = 1, double minScale = 1, bool islimitMax = true)
        {
            //输入比例为1，则使用各自的最佳比例
            maxScale = maxScale == 1 ? this._maxScale : maxScale;
            // 1 is a sentinel for the stored limit, so a bound of exactly 1 can't be passed. The
            // minimum is applied before the maximum, so if the two cross, the maximum wins.
            minScale = minScale == 1 ? this._minScale : minScale;
            //缩放比例上下限制 
            if (_compositeTransform.ScaleX < minScale)
            {
                _compositeTransform.ScaleX = _compositeTransform.ScaleY = minScale;
            }
            if (islimitMax && _compositeTransform.ScaleX > maxScale)
            {
                _compositeTransform.ScaleX = _compositeTransform.ScaleY = maxScale;
            }
        }

        /// <summary>
        /// 获得图片的合适位移
        /// </summary>
        /// <param name="translate">开始位移</param>
        /// <param name="scale">限定缩放比</param>
        /// <returns>合适位置</returns>
        private Point GetSuitTranslate(Point translate, double scale)
        {
            //缩放后大小
            double w = _showImage.Width * scale, h = _showImage.Height * scale;
            //--宽度控制
            double x = translate.X;
            //如果图片宽度小于显示区域宽度，居中计算
            if (w < _showClipPanel.Width)
            {
                // A narrower picture is centred and the given offset is ignored: panel 480 and
                // width 300 give 90.
                x = (_showClipPanel.Width - w) / 2;
            }
            //图片宽度大于显示区域 限制位移
            else
            {
                double max = 0, min = _showClipPanel.Width - w;
                // A wider picture's offset stays between panel width minus width and 0, so no gap
                // shows at either side: panel 480 and width 960 limit it to -480..0.
                x = x > max ? max : x < min ? min : x;
            }
            //--高度控制
            double y = translate.Y;
            //如果图片高度小于显示区域高度，居中计算
            if (h < _showClipPanel.Height)
            {
                y = (_showClipPanel.Height - h) / 2;
            }
            //图片高度大于显示区域 限制位移
            else
            {
                double max = 0, min = _showClipPanel.Height - h;
                y = y > max ? max : y < min ? min : y;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// 自适应视图回弹时最大放大倍数
        /// </summary>
        private double MaxScaleBackNum { get { return _bestScale * 4; } }
    }
}
