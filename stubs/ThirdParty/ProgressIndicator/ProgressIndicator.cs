// Stand-in for the WP7 popup progress control Phone.Controls.ProgressIndicator (+ ProgressTypes): Show()
// opens a full-screen popup that dims the page and shows an indeterminate progress bar over a text line;
// Hide() closes it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Phone.Controls
{
    public enum ProgressTypes { GrowingCircles, ImageProgressType, InLayoutBuild, Percentage, ProgressBar, Windowed }

    public partial class ProgressIndicator : ContentControl
    {
        readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Foreground = new SolidColorBrush(Colors.White) };
        Popup popup;

        public ProgressTypes ProgressType { get; set; }
        public string Text { get { return text.Text; } set { text.Text = value ?? ""; } }

        public void Show()
        {
            if (popup == null)
            {
                var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                panel.Children.Add(new ProgressBar { IsIndeterminate = true });
                panel.Children.Add(text);
                var back = new Grid { Width = 480, Height = 800, Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
                back.Children.Add(panel);
                Content = back;
                popup = new Popup { Child = this };
            }
            popup.IsOpen = true;
        }

        public void Hide()
        {
            if (popup != null) popup.IsOpen = false;
        }
    }
}
