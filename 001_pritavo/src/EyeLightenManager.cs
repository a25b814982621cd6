/*
 * Lets the user paint over the eyes with a finger and brightens the painted areas of the image.
 * Finger moves are stored twice: LineGroup holds the visible trail, and ThumbLineGroup holds the
 * segments that ProcessImage turns into a white-on-black mask at image resolution. The mask, the
 * current pixels and a copy of the pixels taken in ShowImage go to CEyeLighten. ApplyMainImage
 * passes the result to the shared FaceMainManager as a new undo snapshot.
 */
using pritavo.EditingLayer.BeautifyFace;
using pritavo.Models;
using Pritavo.Phone.WpDsp;
using Pritavo_Phone_Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace pritavo
{
    class EyeLightenManager : BeautyFaceBase
    {
        private CEyeLighten _cEyeLighten = null;

        /// <summary>
        /// Copy of the pixels taken in ShowImage; the brightening is given this alongside the
        /// current pixels.
        /// </summary>
        private int[] _orginalData = null;
        //手指轨迹
        private Point _prevPoint;

        private EyeLightenData _eyeLightenData = null;
        /// <summary>
        /// Area below the top controls, derived from the screen size at construction.
        /// </summary>
        private Size _clientSize = new Size(Application.Current.Host.Content.ActualWidth, Application.Current.Host.Content.ActualHeight - 172);

        public EyeLightenManager()
            : base()
        {
            _cEyeLighten = new CEyeLighten();
        }

        public override void ShowImage()
        {
            base.ShowImage();
            // The copy is taken after base.ShowImage has loaded MainBitmap, then the tool's own
            // undo files are cleared and the first state is saved.
            _orginalData = new int[MainBitmap.Pixels.Length];
            MainBitmap.Pixels.CopyTo(_orginalData, 0);
            _eyeLightenData = new EyeLightenData();
            _eyeLightenData.Opacity = 0.4d;
            _eyeLightenData.Diameter = 40;
            _eyeLightenData.ThumbDiameter = _eyeLightenData.Diameter;
            _eyeLightenData.EllipseVisibility = Visibility.Collapsed;
            //初始化返回列表
            ClearAllFiles();
            UndoSave();
        }

        public override void ProcessImage()
        {
            // The mask is rebuilt from every recorded segment each time, so it covers all strokes
            // drawn since the last ClearOrbit.
            int[] currentMaskData = GetCurrentMaskData();
            _cEyeLighten.EyeLightenProcess(MainBitmap.Pixels, _orginalData, currentMaskData, MainWidth, MainHeight);
            base.ProcessImage();
        }

        /// <summary>
        /// 得到绘制后的ImageMask
        /// </summary>
        /// <returns></returns>
        private int[] GetCurrentMaskData()
        {
            // Maps control coordinates to image pixels, e.g. a 960-pixel image shown 480 wide
            // gives ratio 2, so a 40 brush becomes an 80-pixel stroke.
            float ratio = MainWidth / (float)ImageControlData.Width;
            Canvas canvas = new Canvas();
            canvas.Width = MainWidth;
            canvas.Height = MainHeight;
            canvas.Background = new SolidColorBrush(Colors.Black);
            Path path = new Path() {
                Stroke = new SolidColorBrush(Colors.White),
                StrokeThickness = ratio * _eyeLightenData.ThumbDiameter,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
            };
            GeometryGroup pathData = new GeometryGroup();
            // Each segment is scaled about the origin, which puts it at the matching image
            // position.
            foreach (LineGeometry geo in ThumbLineGroup.Children)
            {
                double startPointX = ratio * geo.StartPoint.X;
                double startPointY = ratio * geo.StartPoint.Y;
                double endPointX = ratio * geo.EndPoint.X;
                double endPointY = ratio * geo.EndPoint.Y;
                LineGeometry lgeo = new LineGeometry() { StartPoint = new Point(startPointX, startPointY), EndPoint = new Point(endPointX, endPointY) };
                pathData.Children.Add(lgeo);
            }
            path.Data = pathData;
            canvas.Children.Add(path);

            // Renders the canvas into a bitmap of the main image size and returns its packed
            // pixels: white where strokes were drawn, black elsewhere.
            WriteableBitmap wbmp = new WriteableBitmap(canvas, null);
            return wbmp.Pixels;
        }

        //改变所圈圆的直径
        public override void ScaleChange(Point position, double scale)
        {
            base.ScaleChange(position, scale);
            // Keeps the mask brush width and position equal to the resized circle.
            _eyeLightenData.ThumbDiameter = _eyeLightenData.Diameter;
            _eyeLightenData.ThumbMargin = new Thickness(_eyeLightenData.Margin.Left, _eyeLightenData.Margin.Top, 0, 0);
        }

        //设置第一个点
        public override void SetFirstPoint(Point firstPoint)
        {
            _prevPoint = firstPoint;
            int diameter = _eyeLightenData.Diameter;
            //为了能实现最大倍化时，第一点的位置变化
            _eyeLightenData.Diameter = 1;
            // Diameter ends up unchanged.
            _eyeLightenData.Diameter = diameter;
            _eyeLightenData.Visibility = Visibility.Visible;
        }

        //得到手指下一个位置
        public override void SetPosition(Point currentContact)
        {
            // The segment is recorded in control coordinates; GetCurrentMaskData scales it later.
            LineGeometry lgeo = new LineGeometry() { StartPoint = new Point(_prevPoint.X, _prevPoint.Y), EndPoint = new Point(currentContact.X, currentContact.Y) };
            ThumbLineGroup.Children.Add(lgeo);
            ShowOrbit(currentContact);
            _prevPoint = currentContact;
        }

        //显示圈圈
        private void ShowOrbit(Point position)
        {
            // Centers the circle on the finger, e.g. position (100,200) with diameter 40 gives
            // margin (80,180); Diameter / 2 is integer division.
            _eyeLightenData.Margin = new Thickness(position.X - _eyeLightenData.Diameter / 2, position.Y - _eyeLightenData.Diameter / 2, 0, 0);
            _eyeLightenData.ThumbMargin = new Thickness(_eyeLightenData.Margin.Left, _eyeLightenData.Margin.Top, 0, 0);
            _eyeLightenData.EllipseVisibility = Visibility.Visible;

            //显示轨迹
            LineGeometry lgeo = new LineGeometry() { StartPoint = _prevPoint, EndPoint = position };
            // The trail segment starts at _prevPoint, so when called straight after SetFirstPoint
            // with the same point it is zero length.
            LineGroup.Children.Add(lgeo);
            _eyeLightenData.Visibility = Visibility.Visible;
            _prevPoint = position;
        }

        public override void ClearOrbit()
        {
            // Clears both the visible trail and the mask source, so the next ProcessImage uses an
            // empty mask.
            LineGroup.Children.Clear();
            ThumbLineGroup.Children.Clear();
            _eyeLightenData.EllipseVisibility = Visibility.Collapsed;
            _eyeLightenData.Visibility = Visibility.Collapsed;
        }

        //初始状态显示指定大小的圈圈（撤销时使用）
        public override void ShowCurrentSize(Point position, int diameter)
        {
            _eyeLightenData.Diameter = diameter;
            _eyeLightenData.ThumbDiameter = _eyeLightenData.Diameter;
            // ThumbMargin is copied from the old Margin here, and ShowOrbit then updates both for
            // the new position.
            _eyeLightenData.ThumbMargin = new Thickness(_eyeLightenData.Margin.Left, _eyeLightenData.Margin.Top, 0, 0);
            SetFirstPoint(position);
            ShowOrbit(position);
        }

        //将处理的图片赋值到主界面中，并且关闭
        public void ApplyMainImage()
        {
            // IsOpen is left false, so the result is added after the current snapshot in the main
            // history instead of starting a new history.
            App.faceMainManager.SetMainBitmap(MainBitmap);
        }

        public override Size ClientSize
        {
            get
            {
                return _clientSize;
            }
            set
            {
                _clientSize = value;
            }
        }

        public EyeLightenData EyeLightenData
        {
            get { return _eyeLightenData; }
            set { _eyeLightenData = value; }
        }

        /// <summary>
        /// Must be assigned before the first stroke, because ShowOrbit adds to it.
        /// </summary>
        public GeometryGroup LineGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Source of the mask; must be assigned before SetPosition or ProcessImage is called.
        /// </summary>
        public GeometryGroup ThumbLineGroup
        {
            get;
            set;
        }

        protected override string _folderName
        {
            get
            {
                return "BeautyFace\\EyeLighten";
            }
        }
    }
}
