// Stand-in for Silverlight's TextBlock sizing (phone platform stand-in): a TextBlock that no layout pass
// reaches (outside a laid-out tree, or collapsed) still reports its text's size as ActualWidth/ActualHeight.
using Layout;

namespace System.Windows.Controls
{
    public sealed partial class TextBlock
    {
        internal Size? UnarrangedSize()
        {
            UIElement e = this;
            for (; ; e = (UIElement)e.parent)
            {
                if (e.Visibility == Visibility.Collapsed) break;
                if (!(e.parent is UIElement)) { if (e.layoutRootSize != null) return null; break; }
            }
            return MeasureOverride(new Size(double.IsNaN(Width) ? double.PositiveInfinity : Width, double.PositiveInfinity));
        }
    }
}
