// Stand-in for Silverlight's System.Windows.Media enums and small types: Stretch, PenLineCap,
// PenLineJoin, PointCollection, DoubleCollection, Projection, PlaneProjection (phone platform stand-in).
namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum PenLineCap { Flat, Square, Round, Triangle }
    public enum PenLineJoin { Miter, Bevel, Round }

    public partial class PointCollection : PresentationFrameworkCollection<Point> { }

    public partial class DoubleCollection : PresentationFrameworkCollection<double> { }

    public abstract partial class Projection : DependencyObject { }

    /// <summary>Held for storyboards and the code; the renderer draws elements unprojected.</summary>
    public partial class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = Transform.Reg("RotationX", typeof(PlaneProjection), 0.0);
        public static readonly DependencyProperty RotationYProperty = Transform.Reg("RotationY", typeof(PlaneProjection), 0.0);
        public static readonly DependencyProperty RotationZProperty = Transform.Reg("RotationZ", typeof(PlaneProjection), 0.0);
        public double RotationX { get { return Transform.D(this, RotationXProperty); } set { SetValue(RotationXProperty, value); } }
        public double RotationY { get { return Transform.D(this, RotationYProperty); } set { SetValue(RotationYProperty, value); } }
        public double RotationZ { get { return Transform.D(this, RotationZProperty); } set { SetValue(RotationZProperty, value); } }
    }
}
