// Stand-in for Silverlight's System.Windows.Shapes: Shape, Rectangle, Ellipse, Line, Path, Polyline
// (phone platform stand-in). Drawn by the renderer in stubs/Phone/Rendering.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract partial class Shape : FrameworkElement
    {
        static DependencyProperty Reg(string name, Type type, object def) { return DependencyProperty.Register(name, type, typeof(Shape), new PropertyMetadata(def)); }
        public static readonly DependencyProperty FillProperty = Reg("Fill", typeof(Brush), null);
        public static readonly DependencyProperty StrokeProperty = Reg("Stroke", typeof(Brush), null);
        public static readonly DependencyProperty StrokeThicknessProperty = Reg("StrokeThickness", typeof(double), 1.0);
        public static readonly DependencyProperty StrokeDashArrayProperty = Reg("StrokeDashArray", typeof(DoubleCollection), null);
        public static readonly DependencyProperty StrokeStartLineCapProperty = Reg("StrokeStartLineCap", typeof(PenLineCap), PenLineCap.Flat);
        public static readonly DependencyProperty StrokeEndLineCapProperty = Reg("StrokeEndLineCap", typeof(PenLineCap), PenLineCap.Flat);
        public static readonly DependencyProperty StrokeLineJoinProperty = Reg("StrokeLineJoin", typeof(PenLineJoin), PenLineJoin.Miter);
        public static readonly DependencyProperty StretchProperty = Reg("Stretch", typeof(Stretch), Stretch.None);

        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return Convert.ToDouble(GetValue(StrokeThicknessProperty)); } set { SetValue(StrokeThicknessProperty, value); } }
        public DoubleCollection StrokeDashArray { get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); } set { SetValue(StrokeDashArrayProperty, value); } }
        public PenLineCap StrokeStartLineCap { get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); } set { SetValue(StrokeStartLineCapProperty, value); } }
        public PenLineCap StrokeEndLineCap { get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); } set { SetValue(StrokeEndLineCapProperty, value); } }
        public PenLineJoin StrokeLineJoin { get { return (PenLineJoin)GetValue(StrokeLineJoinProperty); } set { SetValue(StrokeLineJoinProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
    }

    public partial class Rectangle : Shape
    {
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(Rectangle), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(Rectangle), new PropertyMetadata(0.0));
        /// <summary>
        /// Stretch.Fill is set here as a local value, whereas on Silverlight Fill is only the
        /// Rectangle's default. So ReadLocalValue(StretchProperty) gives Fill, not UnsetValue, and
        /// Style.Apply skips any Stretch setter from a style.
        /// </summary>
        public Rectangle() { Stretch = Stretch.Fill; }
        public double RadiusX { get { return Convert.ToDouble(GetValue(RadiusXProperty)); } set { SetValue(RadiusXProperty, value); } }
        public double RadiusY { get { return Convert.ToDouble(GetValue(RadiusYProperty)); } set { SetValue(RadiusYProperty, value); } }
    }

    public partial class Ellipse : Shape
    {
        /// <summary>
        /// As with Rectangle, Fill is a local value here rather than the default it is on
        /// Silverlight, so a style's Stretch setter is not applied.
        /// </summary>
        public Ellipse() { Stretch = Stretch.Fill; }
    }

    public partial class Line : Shape
    {
        static DependencyProperty Reg(string name) { return DependencyProperty.Register(name, typeof(double), typeof(Line), new PropertyMetadata(0.0)); }
        public static readonly DependencyProperty X1Property = Reg("X1"), Y1Property = Reg("Y1"), X2Property = Reg("X2"), Y2Property = Reg("Y2");
        public double X1 { get { return Convert.ToDouble(GetValue(X1Property)); } set { SetValue(X1Property, value); } }
        public double Y1 { get { return Convert.ToDouble(GetValue(Y1Property)); } set { SetValue(Y1Property, value); } }
        public double X2 { get { return Convert.ToDouble(GetValue(X2Property)); } set { SetValue(X2Property, value); } }
        public double Y2 { get { return Convert.ToDouble(GetValue(Y2Property)); } set { SetValue(Y2Property, value); } }
    }

    public partial class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), new PropertyMetadata(null));
        public Geometry Data { get { return (Geometry)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }
    }

    public partial class Polyline : Shape
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(Polyline), new PropertyMetadata(null));
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register("FillRule", typeof(FillRule), typeof(Polyline), new PropertyMetadata(FillRule.EvenOdd));
        public Polyline() { Points = new PointCollection(); }
        public PointCollection Points { get { return (PointCollection)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        public FillRule FillRule { get { return (FillRule)GetValue(FillRuleProperty); } set { SetValue(FillRuleProperty, value); } }
    }
}
