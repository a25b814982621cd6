// Stand-in for Silverlight's System.Windows.Media.VisualTreeHelper (phone platform stand-in): the
// tree is the stand-in's element tree (UIElement.LogicalChildren, FrameworkElement.Parent).
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media
{
    public static partial class VisualTreeHelper
    {
        static List<UIElement> Children(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null || e.LogicalChildren == null ? new List<UIElement>() : e.LogicalChildren.Where(c => c != null).ToList();
        }

        public static int GetChildrenCount(DependencyObject reference) { return Children(reference).Count; }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return Children(reference)[childIndex]; }

        public static DependencyObject GetParent(DependencyObject reference) { return (reference as FrameworkElement)?.Parent; }
    }
}
