// Stand-in for the MsgBox toast control (MsgBox.MsgBtn, MsgBox.Text): one shared toast placed by its Margin
// and Width that shows the Text in its DataContext in a popup for two seconds.
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace MsgBox
{
    /// <summary>The toast's payload (set as the MsgBtn's DataContext).</summary>
    public partial class Text
    {
        public Text(string message) { Message = message; }
        public string Message { get; set; }
    }

    public partial class MsgBtn : ContentControl
    {
        static MsgBtn current;
        readonly Popup popup = new Popup();
        readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public static MsgBtn Current() { return current ?? (current = new MsgBtn()); }

        MsgBtn()
        {
            timer.Tick += (s, e) => { timer.Stop(); popup.IsOpen = false; };
        }

        /// <summary>The text shown last (for the shell and tests).</summary>
        internal string ShownText { get; private set; }

        public void Show()
        {
            ShownText = (DataContext as Text)?.Message;
            var border = new Border { Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x33, 0x33, 0x33)) };
            border.Child = new TextBlock { Text = ShownText ?? "", Foreground = new SolidColorBrush(Colors.White), TextWrapping = System.Windows.TextWrapping.Wrap };
            Content = border;
            if (popup.Child == null) popup.Child = this;
            popup.IsOpen = true;
            timer.Stop();
            timer.Start();
        }
    }
}
