/*
 * Data holder with a draw rectangle, rotation, ratio and alpha, defaulting to 1, 1 and opaque 255.
 */
using System.Windows;

namespace Pritavo.Phone.WpDsp
{
    class FreePuzzleStruct
    {
        public FreePuzzleStruct()
        {

        }

        public Rect rectDraw;
        public double dRotation = 1.0;
        public double dRat = 1.0;
        public byte alpha = 255;
    }
}
