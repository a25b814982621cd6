// Stand-in for Silverlight's geometries in System.Windows.Media: Geometry, RectangleGeometry,
// EllipseGeometry, LineGeometry, GeometryGroup, PathGeometry, PathFigure, PathSegment, LineSegment,
// PolyLineSegment and their collections (phone platform stand-in).
namespace System.Windows.Media
{
    public enum FillRule { EvenOdd, Nonzero }

    public abstract partial class Geometry : DependencyObject
    {
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register("Transform", typeof(Transform), typeof(Geometry), new PropertyMetadata(null));
        public Transform Transform { get { return (Transform)GetValue(TransformProperty); } set { SetValue(TransformProperty, value); } }
        public Rect Bounds { get { var b = LocalBounds; return Transform == null ? b : Transform.Value.TransformBounds(b); } }
        internal abstract Rect LocalBounds { get; }
        internal static Rect Union(Rect a, Rect b)
        {
            double l = Math.Min(a.X, b.X), t = Math.Min(a.Y, b.Y);
            return new Rect(l, t, Math.Max(a.X + a.Width, b.X + b.Width) - l, Math.Max(a.Y + a.Height, b.Y + b.Height) - t);
        }
        internal static Rect Of(Point a, Point b) { return new Rect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)); }
    }

    public partial class RectangleGeometry : Geometry
    {
        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect), typeof(RectangleGeometry), new PropertyMetadata(new Rect()));
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(RectangleGeometry), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(RectangleGeometry), new PropertyMetadata(0.0));
        public Rect Rect { get { return (Rect)GetValue(RectProperty); } set { SetValue(RectProperty, value); } }
        public double RadiusX { get { return (double)GetValue(RadiusXProperty); } set { SetValue(RadiusXProperty, value); } }
        public double RadiusY { get { return (double)GetValue(RadiusYProperty); } set { SetValue(RadiusYProperty, value); } }
        internal override Rect LocalBounds { get { return Rect; } }
    }

    public partial class EllipseGeometry : Geometry
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(EllipseGeometry), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(EllipseGeometry), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(EllipseGeometry), new PropertyMetadata(0.0));
        public Point Center { get { return (Point)GetValue(CenterProperty); } set { SetValue(CenterProperty, value); } }
        public double RadiusX { get { return (double)GetValue(RadiusXProperty); } set { SetValue(RadiusXProperty, value); } }
        public double RadiusY { get { return (double)GetValue(RadiusYProperty); } set { SetValue(RadiusYProperty, value); } }
        internal override Rect LocalBounds { get { return new Rect(Center.X - RadiusX, Center.Y - RadiusY, 2 * RadiusX, 2 * RadiusY); } }
    }

    public partial class LineGeometry : Geometry
    {
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(LineGeometry), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(LineGeometry), new PropertyMetadata(new Point()));
        public Point StartPoint { get { return (Point)GetValue(StartPointProperty); } set { SetValue(StartPointProperty, value); } }
        public Point EndPoint { get { return (Point)GetValue(EndPointProperty); } set { SetValue(EndPointProperty, value); } }
        internal override Rect LocalBounds { get { return Of(StartPoint, EndPoint); } }
    }

    public partial class GeometryGroup : Geometry
    {
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(GeometryCollection), typeof(GeometryGroup), new PropertyMetadata(null));
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register("FillRule", typeof(FillRule), typeof(GeometryGroup), new PropertyMetadata(FillRule.EvenOdd));
        public GeometryGroup() { Children = new GeometryCollection(); }
        public GeometryCollection Children { get { return (GeometryCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }
        public FillRule FillRule { get { return (FillRule)GetValue(FillRuleProperty); } set { SetValue(FillRuleProperty, value); } }
        internal override Rect LocalBounds
        {
            get
            {
                Rect? r = null;
                foreach (var g in Children) if (g != null) r = r == null ? g.Bounds : Union(r.Value, g.Bounds);
                return r ?? new Rect();
            }
        }
    }

    public partial class GeometryCollection : PresentationFrameworkCollection<Geometry> { }

    public partial class PathGeometry : Geometry
    {
        public static readonly DependencyProperty FiguresProperty = DependencyProperty.Register("Figures", typeof(PathFigureCollection), typeof(PathGeometry), new PropertyMetadata(null));
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register("FillRule", typeof(FillRule), typeof(PathGeometry), new PropertyMetadata(FillRule.EvenOdd));
        public PathGeometry() { Figures = new PathFigureCollection(); }
        public PathFigureCollection Figures { get { return (PathFigureCollection)GetValue(FiguresProperty); } set { SetValue(FiguresProperty, value); } }
        public FillRule FillRule { get { return (FillRule)GetValue(FillRuleProperty); } set { SetValue(FillRuleProperty, value); } }
        internal override Rect LocalBounds
        {
            get
            {
                Rect? r = null;
                foreach (var f in Figures)
                {
                    var p = f.StartPoint;
                    r = r == null ? Of(p, p) : Union(r.Value, Of(p, p));
                    foreach (var s in f.Segments) foreach (var q in s.DrawPoints()) r = Union(r.Value, Of(q, q));
                }
                return r ?? new Rect();
            }
        }
    }

    public partial class PathFigure : DependencyObject
    {
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(PathFigure), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty.Register("Segments", typeof(PathSegmentCollection), typeof(PathFigure), new PropertyMetadata(null));
        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(bool), typeof(PathFigure), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFilledProperty = DependencyProperty.Register("IsFilled", typeof(bool), typeof(PathFigure), new PropertyMetadata(true));
        public PathFigure() { Segments = new PathSegmentCollection(); }
        public Point StartPoint { get { return (Point)GetValue(StartPointProperty); } set { SetValue(StartPointProperty, value); } }
        public PathSegmentCollection Segments { get { return (PathSegmentCollection)GetValue(SegmentsProperty); } set { SetValue(SegmentsProperty, value); } }
        public bool IsClosed { get { return (bool)GetValue(IsClosedProperty); } set { SetValue(IsClosedProperty, value); } }
        public bool IsFilled { get { return (bool)GetValue(IsFilledProperty); } set { SetValue(IsFilledProperty, value); } }
    }

    public partial class PathFigureCollection : PresentationFrameworkCollection<PathFigure> { }

    public abstract partial class PathSegment : DependencyObject
    {
        /// <summary>The points the segment draws lines through, in order.</summary>
        internal abstract Collections.Generic.IEnumerable<Point> DrawPoints();
    }

    public partial class PathSegmentCollection : PresentationFrameworkCollection<PathSegment> { }

    public partial class LineSegment : PathSegment
    {
        public static readonly DependencyProperty PointProperty = DependencyProperty.Register("Point", typeof(Point), typeof(LineSegment), new PropertyMetadata(new Point()));
        public Point Point { get { return (Point)GetValue(PointProperty); } set { SetValue(PointProperty, value); } }
        internal override Collections.Generic.IEnumerable<Point> DrawPoints() { yield return Point; }
    }

    public partial class PolyLineSegment : PathSegment
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(PolyLineSegment), new PropertyMetadata(null));
        public PolyLineSegment() { Points = new PointCollection(); }
        public PointCollection Points { get { return (PointCollection)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        internal override Collections.Generic.IEnumerable<Point> DrawPoints() { return Points; }
    }
}
