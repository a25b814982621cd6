/*
 * Overlay that covers its area with a half-transparent black layer and an indeterminate progress
 * bar. It starts hidden, and Show and Hide only toggle its visibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pritavo.UserControls
{
    /// <summary>
    /// 处理中遮罩：半透明背景上的进度条，Show 显示，Hide 隐藏
    /// </summary>
    public class ProgressBarPrompt : UserControl
    {
        public ProgressBarPrompt()
        {
            // Alpha 128 of 255 darkens whatever lies beneath to about half its brightness.
            Grid layout = new Grid() { Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)) };
            layout.Children.Add(new ProgressBar() { IsIndeterminate = true, VerticalAlignment = VerticalAlignment.Center });
            Content = layout;
            Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
