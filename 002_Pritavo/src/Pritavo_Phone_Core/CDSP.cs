using System;

namespace Pritavo_Phone_Core
{
    public static partial class CDSP
    {
        /// <summary>Turns (x, y) about (midX, midY) by rotateDeg degrees, clockwise on screen (y grows downward) as RotateTransform does; rounded to whole pixels.</summary>
        public static void PtChangeByRotate(int x, int y, out int nx, out int ny, double midX, double midY, double rotateDeg)
        {
            double r = rotateDeg * Math.PI / 180, dx = x - midX, dy = y - midY;
            nx = (int)Math.Round(midX + dx * Math.Cos(r) - dy * Math.Sin(r));
            ny = (int)Math.Round(midY + dx * Math.Sin(r) + dy * Math.Cos(r));
        }
    }
}
