// Stand-in for the Windows Phone Toolkit's Microsoft.Phone.Controls.WrapPanel (horizontal, as the code uses it):
// children are placed left to right at their desired sizes and wrap to a new row when the row is full.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public partial class WrapPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double x = 0, rowH = 0, w = 0, h = 0;
            foreach (UIElement c in Children)
            {
                c.Measure(new Size(availableSize.Width, availableSize.Height));
                Size s = c.DesiredSize;
                if (x > 0 && x + s.Width > availableSize.Width) { h += rowH; x = 0; rowH = 0; }
                x += s.Width; rowH = Math.Max(rowH, s.Height); w = Math.Max(w, x);
            }
            return new Size(w, h + rowH);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, rowH = 0;
            foreach (UIElement c in Children)
            {
                Size s = c.DesiredSize;
                if (x > 0 && x + s.Width > finalSize.Width) { y += rowH; x = 0; rowH = 0; }
                c.Arrange(new Rect(x, y, s.Width, s.Height));
                x += s.Width; rowH = Math.Max(rowH, s.Height);
            }
            return finalSize;
        }
    }
}
