// Stand-in for Silverlight's transforms in System.Windows.Media: GeneralTransform, Transform,
// MatrixTransform, TranslateTransform, ScaleTransform, RotateTransform, CompositeTransform,
// TransformGroup, TransformCollection (phone platform stand-in). Each gives its affine Matrix (Value).
namespace System.Windows.Media
{
    public abstract partial class GeneralTransform : DependencyObject
    {
        internal abstract Matrix Value { get; }
        public Point Transform(Point point) { return Value.Transform(point); }
        public Rect TransformBounds(Rect rect) { return Value.TransformBounds(rect); }
    }

    public abstract partial class Transform : GeneralTransform
    {
        internal static double D(DependencyObject o, DependencyProperty dp) { return Convert.ToDouble(o.GetValue(dp)); }
        internal static DependencyProperty Reg(string name, Type owner, double def) { return DependencyProperty.Register(name, typeof(double), owner, new PropertyMetadata(def)); }
    }

    public partial class MatrixTransform : Transform
    {
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register("Matrix", typeof(Matrix), typeof(MatrixTransform), new PropertyMetadata(Matrix.Identity));
        public MatrixTransform() { }
        public MatrixTransform(Matrix matrix) { Matrix = matrix; }
        public Matrix Matrix { get { return (Matrix)GetValue(MatrixProperty); } set { SetValue(MatrixProperty, value); } }
        internal override Matrix Value { get { return Matrix; } }
    }

    public partial class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = Reg("X", typeof(TranslateTransform), 0.0);
        public static readonly DependencyProperty YProperty = Reg("Y", typeof(TranslateTransform), 0.0);
        public double X { get { return D(this, XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return D(this, YProperty); } set { SetValue(YProperty, value); } }
        internal override Matrix Value { get { return Matrix.Translation(X, Y); } }
    }

    public partial class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = Reg("ScaleX", typeof(ScaleTransform), 1.0);
        public static readonly DependencyProperty ScaleYProperty = Reg("ScaleY", typeof(ScaleTransform), 1.0);
        public static readonly DependencyProperty CenterXProperty = Reg("CenterX", typeof(ScaleTransform), 0.0);
        public static readonly DependencyProperty CenterYProperty = Reg("CenterY", typeof(ScaleTransform), 0.0);
        public double ScaleX { get { return D(this, ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return D(this, ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get { return D(this, CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return D(this, CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return Matrix.Scaling(ScaleX, ScaleY, CenterX, CenterY); } }
    }

    public partial class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = Reg("Angle", typeof(RotateTransform), 0.0);
        public static readonly DependencyProperty CenterXProperty = Reg("CenterX", typeof(RotateTransform), 0.0);
        public static readonly DependencyProperty CenterYProperty = Reg("CenterY", typeof(RotateTransform), 0.0);
        public double Angle { get { return D(this, AngleProperty); } set { SetValue(AngleProperty, value); } }
        public double CenterX { get { return D(this, CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return D(this, CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return Matrix.Rotation(Angle, CenterX, CenterY); } }
    }

    /// <summary>Scale, then rotate (both about CenterX/CenterY), then translate.</summary>
    public partial class CompositeTransform : Transform
    {
        public static readonly DependencyProperty CenterXProperty = Reg("CenterX", typeof(CompositeTransform), 0.0);
        public static readonly DependencyProperty CenterYProperty = Reg("CenterY", typeof(CompositeTransform), 0.0);
        public static readonly DependencyProperty ScaleXProperty = Reg("ScaleX", typeof(CompositeTransform), 1.0);
        public static readonly DependencyProperty ScaleYProperty = Reg("ScaleY", typeof(CompositeTransform), 1.0);
        public static readonly DependencyProperty RotationProperty = Reg("Rotation", typeof(CompositeTransform), 0.0);
        public static readonly DependencyProperty TranslateXProperty = Reg("TranslateX", typeof(CompositeTransform), 0.0);
        public static readonly DependencyProperty TranslateYProperty = Reg("TranslateY", typeof(CompositeTransform), 0.0);
        public double CenterX { get { return D(this, CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return D(this, CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        public double ScaleX { get { return D(this, ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return D(this, ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double Rotation { get { return D(this, RotationProperty); } set { SetValue(RotationProperty, value); } }
        public double TranslateX { get { return D(this, TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return D(this, TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
        internal override Matrix Value
        {
            get
            {
                // Value applies no skew, unlike Silverlight's CompositeTransform, which applies
                // SkewX and SkewY between the scale and the rotation.
                var m = Matrix.Multiply(Matrix.Scaling(ScaleX, ScaleY, CenterX, CenterY), Matrix.Rotation(Rotation, CenterX, CenterY));
                return Matrix.Multiply(m, Matrix.Translation(TranslateX, TranslateY));
            }
        }
    }

    public partial class TransformGroup : Transform
    {
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(TransformCollection), typeof(TransformGroup), new PropertyMetadata(null));
        public TransformGroup() { Children = new TransformCollection(); }
        public TransformCollection Children { get { return (TransformCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }
        internal override Matrix Value
        {
            get
            {
                var m = Matrix.Identity;
                foreach (var t in Children) if (t != null) m = Matrix.Multiply(m, t.Value);
                return m;
            }
        }
    }

    public partial class TransformCollection : PresentationFrameworkCollection<Transform> { }
}
