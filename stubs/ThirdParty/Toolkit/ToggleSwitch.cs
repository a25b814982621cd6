// Stand-in for the Windows Phone Toolkit's Microsoft.Phone.Controls.ToggleSwitch: a ContentControl with a
// Header and an IsChecked state; a tap toggles it (Click, then Checked/Unchecked as IsChecked changes).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public partial class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, OnIsCheckedChanged));

        public ToggleSwitch() { Tap += (s, e) => Toggle(); }

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Click;

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (ToggleSwitch)d;
            if (e.NewValue as bool? == true) t.Checked?.Invoke(t, new RoutedEventArgs());
            else if (e.NewValue as bool? == false) t.Unchecked?.Invoke(t, new RoutedEventArgs());
        }

        /// <summary>What a tap on the switch does (the shell's tap reaches it through UIElement.Tap).</summary>
        internal void Toggle()
        {
            if (!IsEnabled) return;
            Click?.Invoke(this, new RoutedEventArgs());
            IsChecked = IsChecked != true;
        }
    }
}
