/*
 * Static geometry and pixel helpers: a screen-space heading between two points, angles between
 * vectors or line directions, clamping, vector length and dot product, integer and double
 * interpolation, 2D affine matrix multiplication, degree conversion and rounding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Pritavo.Phone.WpDsp.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Returns the heading from PointMid to PointEnd in degrees, clockwise from straight up
        /// with Y growing downward, so right gives 90 and left 270. Straight up gives 360, because
        /// the second check also matches and overrides 0. Straight down matches no branch and keeps
        /// the default 180, as do equal points.
        /// </summary>
        public static double MouseRotate(Point PointMid, Point PointEnd)
        {
            double angle = 180;
            double abx = Math.Abs(PointEnd.X - PointMid.X);
            double aby = Math.Abs(PointEnd.Y - PointMid.Y);
            if (aby != 0)
            {
                if (PointEnd.X >= PointMid.X && PointEnd.Y <= PointMid.Y)
                    angle = Math.Atan(abx / aby) * 180 / 3.1415;
                if (PointEnd.X <= PointMid.X && PointEnd.Y <= PointMid.Y)
                    angle = 360 - Math.Atan(abx / aby) * 180 / 3.1415;
            }
            if (abx != 0)
            {
                if (PointEnd.X >= PointMid.X && PointEnd.Y >= PointMid.Y)

                    angle = Math.Atan(aby / abx) * 180 / 3.1415 + 90;
                if (PointEnd.X <= PointMid.X && PointEnd.Y >= PointMid.Y)
                    angle = 270 - Math.Atan(aby / abx) * 180 / 3.1415;
            }
            return angle;
        }

        public static double Angle(Point from, Point to)
        {
            // Unsigned angle in radians, from 0 to π, taken from the normalized dot product; a
            // zero-length vector makes 0/0 and so NaN.
            return Math.Acos(Dot(from, to) / (Length(from) * Length(to)));
        }

        public static double Angle(Line from, Line to)
        {
            // Each line becomes its direction vector from (X1,Y1) to (X2,Y2), so swapping one
            // line's endpoints turns the result into π minus it.
            Point p1 = new Point(from.X2 - from.X1, from.Y2 - from.Y1);
            Point p2 = new Point(to.X2 - to.X1, to.Y2 - to.Y1);
            return Angle(p1, p2);
        }

        public static T Clamp<T>(T value, T minimum, T maximum)
            where T : IComparable<T>
        {
            // Maximum is tested first, so when minimum exceeds maximum, a value above maximum
            // returns maximum.
            if (value.CompareTo(maximum) > 0) return maximum;
            if (value.CompareTo(minimum) < 0) return minimum;
            return value;
        }

        public static byte ClampToByte(double x)
        {
            // In-range values are truncated, so 12.9 becomes 12.
            return x > 255.0 ? (byte)255 : x < 0.0 ? (byte)0 : (byte)x;
        }

        public static byte ClampToByte(int x)
        {
            return x > 255 ? (byte)255 : x < 0 ? (byte)0 : (byte)x;
        }

        public static double Distance(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        public static double Dot(Point v1, Point v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y;
        }

        public static double Length(Point v)
        {
            return Math.Sqrt(v.X * v.X + v.Y * v.Y);
        }

        public static int Lerp(byte from, byte to, int frac)
        {
            // Endpoints are returned exactly because the shift divides by 256, not 255: from 0 to
            // 255 at frac 255 would otherwise give 254. Between them, from 100 to 200 at frac 128
            // gives 38300 >> 8 = 149.
            if (frac == 0) return from;
            if (frac == 255) return to;
            return ((from * (255 - frac)) + (to * frac)) >> 8;
        }

        public static double Lerp(double from, double to, double frac)
        {
            return from + frac * (to - from);
        }

        public static Matrix Mul(Matrix m1, Matrix m2)
        {
            Matrix output = new Matrix();
            // Composes affine transforms so the result applies m1 first and then m2 to a row
            // vector. The offsets of m1 pass through the linear part of m2 before the offset of m2
            // is added.
            output.M11 = m1.M11 * m2.M11 + m1.M12 * m2.M21;
            output.M12 = m1.M11 * m2.M12 + m1.M12 * m2.M22;
            output.M21 = m1.M21 * m2.M11 + m1.M22 * m2.M21;
            output.M22 = m1.M21 * m2.M12 + m1.M22 * m2.M22;
            output.OffsetX = m1.OffsetX * m2.M11 + m1.OffsetY * m2.M21 + m2.OffsetX;
            output.OffsetY = m1.OffsetX * m2.M12 + m1.OffsetY * m2.M22 + m2.OffsetY;
            return output;
        }

        public static double Radians(double degrees)
        {
            return degrees * 0.01745329251994329576923690768489;
        }

        /// <summary>
        /// Adds 0.5 then takes the floor, so 2.5 gives 3 and -2.7 gives -3.
        /// </summary>
        public static int Round(double value)
        {
            return (int)Math.Floor(value + 0.5);
        }
    }
}
