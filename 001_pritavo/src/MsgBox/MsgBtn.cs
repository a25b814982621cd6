/*
 * Shows a short text message in a shared popup that closes itself after two seconds. The message
 * comes from a Text object set as the control's DataContext before Show is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace MsgBox
{
    /// <summary>
    /// 提示内容（MsgBtn 的 DataContext）
    /// </summary>
    public class Text
    {
        public Text(string message) { Message = message; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 提示框：按 Margin 和 Width 显示在页面上，两秒后自动关闭
    /// </summary>
    public class MsgBtn : ContentControl
    {
        private static MsgBtn _current;
        private readonly Popup _popup = new Popup();
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        /// <summary>
        /// Every caller gets the same lazily created instance, so a new message replaces the
        /// visible one instead of opening a second popup.
        /// </summary>
        public static MsgBtn Current() { return _current ?? (_current = new MsgBtn()); }

        private MsgBtn()
        {
            // Hooked once in the constructor. The timer stops on its first tick, so each Show
            // closes the popup once.
            _timer.Tick += (s, e) => { _timer.Stop(); _popup.IsOpen = false; };
        }

        public void Show()
        {
            Text text = DataContext as Text;
            Border border = new Border { Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x33, 0x33, 0x33)) };
            // A DataContext that is not a Text shows an empty message.
            border.Child = new TextBlock { Text = text != null ? text.Message : "", Foreground = new SolidColorBrush(Colors.White), TextWrapping = TextWrapping.Wrap };
            Content = border;
            _popup.Child = this;
            _popup.IsOpen = true;
            // Stopping before starting restarts the interval, so the popup stays open two seconds
            // after the latest Show.
            _timer.Stop();
            _timer.Start();
        }
    }
}
