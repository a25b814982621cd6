/*
 * Draws a straight line from StartPoint to EndPoint with an open V-shaped arrowhead at EndPoint,
 * by writing coordinates into path geometry taken from the control template. OnApplyTemplate looks
 * up the template parts and positions them once. After that, each change to StartPoint, EndPoint
 * or ArrowSize reaches SetPosition through the ReSize callback. SetPosition treats vertical,
 * near-horizontal and sloped lines as separate cases. Each case ends with the same three points:
 * one wing tip as the arrow figure's start, then the tip at EndPoint, then the other wing tip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pritavo.UserControls
{
    /// <summary>
    /// 箭头线条
    /// </summary>
    public class ArrowLine : Control
    {
        /// <summary>
        /// Names that GetTemplateChild looks up in OnApplyTemplate; the default template must give
        /// its parts exactly these names.
        /// </summary>
        internal const string rootElementName = "RootElement";
        internal const string LineElementName = "LineElement";
        internal const string ArrowElementName = "ArrowElement";
        internal const string ArrowStartElementName = "ArrowStartElement";
        internal const string LinePathFigureElementName = "LinePathFigureElement";

        public Canvas RootElement { get; private set; }
        /// <summary>
        /// Template parts filled in by OnApplyTemplate and overwritten by SetPosition; they stay
        /// null until the template is applied.
        /// </summary>
        public PathFigure LinePathFigureElement;
        public LineSegment lineElement;
        public PolyLineSegment arrowElement;
        public PathFigure arrowStartElement;

        /// <summary>
        /// StartPoint, EndPoint and ArrowSize rerun the layout through ReSize when they change.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(ArrowLine), new PropertyMetadata(new Point(10, 10), ReSize));
        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(ArrowLine), new PropertyMetadata(new Point(100, 10), ReSize));
        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        /// <summary>
        /// StrokeThickness, ArrowLineThickness, StrokeDashArray and ArrowVisibility have no change
        /// callback here; they only hold values.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ArrowLine), new PropertyMetadata(2.0));
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty ArrowLineThicknessProperty = DependencyProperty.Register("ArrowLineThickness", typeof(double), typeof(ArrowLine), new PropertyMetadata(2.0));
        public double ArrowLineThickness
        {
            get { return (double)GetValue(ArrowLineThicknessProperty); }
            set { SetValue(ArrowLineThicknessProperty, value); }
        }

        /// <summary>
        /// Height is how far back along the line the wings sit from the tip, and Width is how far
        /// each wing tip lies from the line, so the default head is 8 long and 8 wide.
        /// </summary>
        public static readonly DependencyProperty ArrowSizeProperty = DependencyProperty.Register("ArrowSize", typeof(Size), typeof(ArrowLine), new PropertyMetadata(new Size(4, 8), ReSize));
        public Size ArrowSize
        {
            get { return (Size)GetValue(ArrowSizeProperty); }
            set { SetValue(ArrowSizeProperty, value); }
        }

        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ArrowLine), new PropertyMetadata(null));
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        public static readonly DependencyProperty ArrowVisibilityProperty = DependencyProperty.Register("ArrowVisibility", typeof(Visibility), typeof(ArrowLine), new PropertyMetadata(Visibility.Visible, null));
        public Visibility ArrowVisibility
        {
            get { return (Visibility)GetValue(ArrowVisibilityProperty); }
            set { SetValue(ArrowVisibilityProperty, value); }
        }

        public ArrowLine()
        {
            // Selects the default style keyed by this type, which supplies the template with the
            // named parts.
            this.DefaultStyleKey = typeof(ArrowLine);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // SetPosition, called at the end, writes to these parts without null checks, so the
            // template has to provide each of them with the type cast here.
            arrowElement = (PolyLineSegment)GetTemplateChild(ArrowElementName);
            lineElement = (LineSegment)GetTemplateChild(LineElementName);
            arrowStartElement = (PathFigure)GetTemplateChild(ArrowStartElementName);
            LinePathFigureElement = (PathFigure)GetTemplateChild(LinePathFigureElementName);
            RootElement = (Canvas)GetTemplateChild(rootElementName);
            SetPosition();
        }

        /// <summary>
        /// lineElement is null until the template is applied, so earlier changes are skipped here
        /// and picked up by the SetPosition call in OnApplyTemplate.
        /// </summary>
        private static void ReSize(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ArrowLine line = (ArrowLine)d;
            if (line.lineElement != null)
                line.SetPosition();
        }

        public void SetPosition()
        {
            lineElement.Point = this.EndPoint;
            LinePathFigureElement.StartPoint = this.StartPoint;
            // Equal X values with different Y give plus or minus infinity and select the vertical
            // branch. The defaults (10,10) to (100,10) give 0 / -90, which is the horizontal
            // branch.
            double Slope = (this.StartPoint.Y - this.EndPoint.Y) / (this.StartPoint.X - this.EndPoint.X);
            if (double.IsInfinity(Slope))// 无穷/负无穷
            {
                Point startWingTip, endWingTip;
                // Screen Y grows downward, so a start above the end means the arrow points down
                // and the wings sit Height above the tip, spread Width to either side.
                if (this.StartPoint.Y < this.EndPoint.Y)
                {
                    startWingTip = new Point(-1D * this.ArrowSize.Width + this.EndPoint.X, this.EndPoint.Y - this.ArrowSize.Height);
                    endWingTip = new Point(this.ArrowSize.Width + this.EndPoint.X, this.EndPoint.Y - this.ArrowSize.Height);
                }
                else
                {
                    startWingTip = new Point(-1D * this.ArrowSize.Width + this.EndPoint.X, this.EndPoint.Y + this.ArrowSize.Height);
                    endWingTip = new Point(this.ArrowSize.Width + this.EndPoint.X, this.EndPoint.Y + this.ArrowSize.Height);
                }
                // The points are cleared before adding, so each call replaces the previous head
                // instead of extending it.
                arrowStartElement.StartPoint = startWingTip;
                arrowElement.Points.Clear();
                arrowElement.Points.Add(this.EndPoint);
                arrowElement.Points.Add(endWingTip);
                return;
            }
            // A slope whose magnitude rounds to 0 at four decimals is treated as horizontal. With
            // the defaults, start X 10 is less than end X 100, so the wings land at (92, 6) and
            // (92, 14).
            if (Math.Round(Slope, 4) == 0)
            {
                Point startWingTip, endWingTip;
                if (this.StartPoint.X < this.EndPoint.X)
                {
                    startWingTip = new Point(this.EndPoint.X - this.ArrowSize.Height, -1D * this.ArrowSize.Width + this.EndPoint.Y);
                    endWingTip = new Point(this.EndPoint.X - this.ArrowSize.Height, this.ArrowSize.Width + this.EndPoint.Y);
                }
                else
                {
                    startWingTip = new Point(this.EndPoint.X + this.ArrowSize.Height, -1D * this.ArrowSize.Width + this.EndPoint.Y);
                    endWingTip = new Point(this.EndPoint.X + this.ArrowSize.Height, this.ArrowSize.Width + this.EndPoint.Y);
                }
                arrowStartElement.StartPoint = startWingTip;
                arrowElement.Points.Clear();
                arrowElement.Points.Add(this.EndPoint);
                arrowElement.Points.Add(endWingTip);
                return;
            }
            // dx = h / sqrt(1 + m²) moves a point ArrowSize.Height along the line. MaxPoint and
            // MinPoint are the two points at that distance on either side of EndPoint, and the one
            // nearer StartPoint becomes the base of the head.
            double remainder = this.ArrowSize.Height / Math.Sqrt(1 + Slope * Slope);//箭头最高点与目标点的距离
            double MaxX, MaxY, MinX, MinY,NX,NY;
            MaxX = this.EndPoint.X + remainder;
            MaxY = Slope * (MaxX - this.EndPoint.X) + this.EndPoint.Y;
            Point MaxPoint = new Point(Math.Round(MaxX, 4), Math.Round(MaxY, 4));
            MinX = this.EndPoint.X - remainder;
            MinY = Slope * (MinX - this.EndPoint.X) + this.EndPoint.Y;
            Point MinPoint = new Point(Math.Round(MinX, 4), Math.Round(MinY, 4));
            Point arrowStartPoint, arrowEndPoint;
            //前置条件，求MaxPoint 与 MinPoint直线方程
            Slope = -1 / Slope;
            // Slope now holds the perpendicular slope -1/m, so this offset places each wing tip
            // ArrowSize.Width from the base point along the perpendicular.
            remainder = this.ArrowSize.Width / Math.Sqrt(1 + Slope * Slope);//箭翼尖端距离中轴线的距离
            //与起点距离的平方
            double DistMax = (MaxPoint.X - this.StartPoint.X) * (MaxPoint.X - this.StartPoint.X) + (MaxPoint.Y - this.StartPoint.Y) * (MaxPoint.Y - this.StartPoint.Y);
            double DistMin = (MinPoint.X - this.StartPoint.X) * (MinPoint.X - this.StartPoint.X) + (MinPoint.Y - this.StartPoint.Y) * (MinPoint.Y - this.StartPoint.Y);
            // Start (0,0), End (30,40) and the default size give slope 4/3 and offset 4.8, so
            // MaxPoint is (34.8, 46.4) and MinPoint is (25.2, 33.6). MinPoint is nearer the start,
            // the perpendicular slope is -0.75 and the offset is 3.2, so the wings are (28.4,
            // 31.2) and (22, 36).
            if (DistMax < DistMin)
            {
                MaxX = MaxPoint.X + remainder;
                MaxY = Slope * (MaxX - MaxPoint.X) + MaxPoint.Y;
                arrowStartPoint = new Point(Math.Round(MaxX, 4), Math.Round(MaxY, 4));

                MaxX = MaxPoint.X - remainder;
                MaxY = Slope * (MaxX - MaxPoint.X) + MaxPoint.Y;
                arrowEndPoint = new Point(Math.Round(MaxX, 4), Math.Round(MaxY, 4));

                arrowStartElement.StartPoint = arrowStartPoint;
                arrowElement.Points.Clear();
                arrowElement.Points.Add(this.EndPoint);
                arrowElement.Points.Add(arrowEndPoint);
            }
            else
            {
                MinX = MinPoint.X + remainder;
                MinY = Slope * (MinX - MinPoint.X) + MinPoint.Y;
                arrowStartPoint = new Point(Math.Round(MinX, 4), Math.Round(MinY, 4));

                MinX = MinPoint.X - remainder;
                MinY = Slope * (MinX - MinPoint.X) + MinPoint.Y;
                arrowEndPoint = new Point(Math.Round(MinX, 4), Math.Round(MinY, 4));

                arrowStartElement.StartPoint = arrowStartPoint;
                arrowElement.Points.Clear();
                arrowElement.Points.Add(this.EndPoint);
                arrowElement.Points.Add(arrowEndPoint);
            }
        }
    }
}
