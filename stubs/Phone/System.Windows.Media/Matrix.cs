// Stand-in for Silverlight's System.Windows.Media.Matrix (phone platform stand-in): a 3x2 affine
// matrix applied to row vectors, x' = x*M11 + y*M21 + OffsetX, y' = x*M12 + y*M22 + OffsetY.
namespace System.Windows.Media
{
    public partial struct Matrix
    {
        bool notDefault; // default(Matrix) is the identity, as on the platform
        double m11, m22;

        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            notDefault = true; this.m11 = m11; M12 = m12; M21 = m21; this.m22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 1, 0, 0); } }
        public double M11 { get { return notDefault ? m11 : 1; } set { Fix(); m11 = value; } }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get { return notDefault ? m22 : 1; } set { Fix(); m22 = value; } }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public bool IsIdentity { get { return M11 == 1 && M12 == 0 && M21 == 0 && M22 == 1 && OffsetX == 0 && OffsetY == 0; } }

        void Fix() { if (!notDefault) { notDefault = true; m11 = 1; m22 = 1; } }

        public Point Transform(Point p) { return new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY); }

        /// <summary>a then b.</summary>
        internal static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                              a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                              a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }

        internal static Matrix Translation(double x, double y) { return new Matrix(1, 0, 0, 1, x, y); }
        internal static Matrix Scaling(double sx, double sy, double cx, double cy) { return new Matrix(sx, 0, 0, sy, cx - sx * cx, cy - sy * cy); }
        internal static Matrix Rotation(double degrees, double cx, double cy)
        {
            double r = degrees * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            return new Matrix(c, s, -s, c, cx - c * cx + s * cy, cy - s * cx - c * cy);
        }

        internal bool TryInvert(out Matrix inv)
        {
            double det = M11 * M22 - M12 * M21;
            inv = Identity;
            if (det == 0) return false;
            inv = new Matrix(M22 / det, -M12 / det, -M21 / det, M11 / det,
                             (M21 * OffsetY - M22 * OffsetX) / det, (M12 * OffsetX - M11 * OffsetY) / det);
            return true;
        }

        internal Rect TransformBounds(Rect r)
        {
            Point a = Transform(new Point(r.X, r.Y)), b = Transform(new Point(r.X + r.Width, r.Y)),
                  c = Transform(new Point(r.X, r.Y + r.Height)), d = Transform(new Point(r.X + r.Width, r.Y + r.Height));
            double l = Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X)), t = Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y));
            double rr = Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X)), bb = Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y));
            return new Rect(l, t, rr - l, bb - t);
        }

        public override string ToString() { return IsIdentity ? "Identity" : string.Format("{0},{1},{2},{3},{4},{5}", M11, M12, M21, M22, OffsetX, OffsetY); }
    }
}
