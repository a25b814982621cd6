/*
 * Groups a System.Windows Rect, a Size and a double as mutable public fields.
 */
using System.Windows;

namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// Being a class, every holder of one instance sees the same field changes.
    /// </summary>
    class SpliceStruct
    {
        #region public members
        public Rect rectSpliceDraw;
        public Size sizeSplice;
        public double dSpliceRat;
        #endregion public members
    }
}
