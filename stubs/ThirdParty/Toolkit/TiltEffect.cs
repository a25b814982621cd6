// Stand-in for the Windows Phone Toolkit's Microsoft.Phone.Controls.TiltEffect: the attached IsTiltEnabled
// flag (the press tilt itself is a visual touch effect with nothing to show on the stand-in).
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public partial class TiltEffect : DependencyObject
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));

        public static bool GetIsTiltEnabled(DependencyObject source) { return (bool)source.GetValue(IsTiltEnabledProperty); }
        public static void SetIsTiltEnabled(DependencyObject source, bool value) { source.SetValue(IsTiltEnabledProperty, value); }
    }
}
