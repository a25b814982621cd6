// Stand-in for Microsoft.Phone.Shell.SystemTray (phone platform stand-in): the attached IsVisible the
// pages set in XAML.
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public partial class SystemTray : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
    }
}
