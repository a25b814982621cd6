// Stand-in for Silverlight's text elements in System.Windows.Controls (phone platform stand-in): TextBlock, TextBox,
// PasswordBox; sized by measuring their text (Layout.TextLayout).
using System.Collections.Generic;
using System.Windows.Media;
using Layout;

namespace System.Windows.Controls
{
    public sealed partial class TextBlock : FrameworkElement
    {
        static readonly Type T = typeof(TextBlock);
        public static readonly DependencyProperty TextProperty = Reg("Text", typeof(string), T, "");
        public static readonly DependencyProperty ForegroundProperty = Reg("Foreground", typeof(Brush), T);
        public static readonly DependencyProperty FontSizeProperty = Reg("FontSize", typeof(double), T, 20.0);
        public static readonly DependencyProperty FontWeightProperty = Reg("FontWeight", typeof(FontWeight), T, FontWeights.Normal);
        public static readonly DependencyProperty FontFamilyProperty = Reg("FontFamily", typeof(FontFamily), T);
        public static readonly DependencyProperty TextWrappingProperty = Reg("TextWrapping", typeof(TextWrapping), T, TextWrapping.NoWrap);
        public static readonly DependencyProperty TextAlignmentProperty = Reg("TextAlignment", typeof(TextAlignment), T, TextAlignment.Left);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), T);

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public Brush Foreground { get { return (Brush)Control.Inherited(this, ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)Control.Inherited(this, FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)Control.Inherited(this, FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)Control.Inherited(this, FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        /// <summary>The text's lines as laid out (for the renderer).</summary>
        internal List<string> Lines { get { var p = Padding; return TextLayout.Lines(Text, FontSize, FontWeight, Math.Max(0, ActualWidth - p.Left - p.Right), TextWrapping == TextWrapping.Wrap); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = Padding;
            var s = TextLayout.Measure(Text, FontSize, FontWeight, Math.Max(0, availableSize.Width - p.Left - p.Right), TextWrapping == TextWrapping.Wrap);
            return new Size(s.Width + p.Left + p.Right, Math.Max(s.Height, TextLayout.LineHeight(FontSize)) + p.Top + p.Bottom);
        }
    }

    public partial class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public partial class TextBox : Control
    {
        static readonly Type T = typeof(TextBox);
        public static readonly DependencyProperty TextProperty = Reg("Text", typeof(string), T, "", (d, e) => ((TextBox)d).TextSet());
        public static readonly DependencyProperty MaxLengthProperty = Reg("MaxLength", typeof(int), T, 0);
        public static readonly DependencyProperty AcceptsReturnProperty = Reg("AcceptsReturn", typeof(bool), T, false);
        public static readonly DependencyProperty TextWrappingProperty = Reg("TextWrapping", typeof(TextWrapping), T, TextWrapping.NoWrap);
        public static readonly DependencyProperty TextAlignmentProperty = Reg("TextAlignment", typeof(TextAlignment), T, TextAlignment.Left);

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        public bool AcceptsReturn { get { return (bool)GetValue(AcceptsReturnProperty); } set { SetValue(AcceptsReturnProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }

        public event TextChangedEventHandler TextChanged;

        int start, length;
        public int SelectionStart { get { return start; } set { start = Math.Max(0, Math.Min(value, Text.Length)); length = Math.Min(length, Text.Length - start); } }
        public int SelectionLength { get { return length; } set { length = Math.Max(0, Math.Min(value, Text.Length - start)); } }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }

        void TextSet()
        {
            SelectionStart = start;
            TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
        }

        /// <summary>For the shell: the user focuses the box and types text (replacing it, or appending), as far as MaxLength allows.</summary>
        internal void TypeText(string text, bool append = false)
        {
            Focus();
            string s = (append ? Text : "") + (AcceptsReturn ? text : text.Replace("\r", "").Replace("\n", ""));
            if (MaxLength > 0 && s.Length > MaxLength) s = s.Substring(0, MaxLength);
            Text = s;
            Select(s.Length, 0);
        }

        internal Thickness Inset { get { var p = Padding; var b = BorderThickness; return new Thickness(p.Left + b.Left, p.Top + b.Top, p.Right + b.Right, p.Bottom + b.Bottom); } }

        /// <summary>The caret rectangle before a character, from the text's laid-out lines.</summary>
        public Rect GetRectFromCharacterIndex(int charIndex)
        {
            var i = Inset;
            string text = Text;
            var lines = TextLayout.Lines(text, FontSize, FontWeight, Math.Max(0, ActualWidth - i.Left - i.Right), TextWrapping == TextWrapping.Wrap);
            double lh = TextLayout.LineHeight(FontSize);
            int pos = 0;
            for (int n = 0; n < lines.Count; n++)
            {
                int at = text.IndexOf(lines[n], pos, StringComparison.Ordinal);
                if (at < 0) at = pos;
                int end = at + lines[n].Length;
                if (charIndex <= end || n == lines.Count - 1)
                {
                    int k = Math.Max(0, Math.Min(charIndex - at, lines[n].Length));
                    return new Rect(i.Left + TextLayout.LineWidth(lines[n].Substring(0, k), FontSize, FontWeight), i.Top + n * lh, 0, lh);
                }
                pos = end;
            }
            return new Rect(i.Left, i.Top, 0, lh);
        }

        internal override IEnumerable<UIElement> LogicalChildren { get { if (templateRoot != null) yield return templateRoot; } }

        /// <summary>A press focuses the box (raising GotFocus), as a tap on the phone does.</summary>
        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e) { if (ev == MouseLeftButtonDownEvent && !e.handled) { e.handled = true; Focus(); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var i = Inset;
            var s = TextLayout.Measure(Text, FontSize, FontWeight, Math.Max(0, availableSize.Width - i.Left - i.Right), TextWrapping == TextWrapping.Wrap);
            return new Size(s.Width + i.Left + i.Right, Math.Max(s.Height, TextLayout.LineHeight(FontSize)) + i.Top + i.Bottom);
        }
    }

    public sealed partial class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = Reg("Password", typeof(string), typeof(PasswordBox), "");
        public static readonly DependencyProperty MaxLengthProperty = Reg("MaxLength", typeof(int), typeof(PasswordBox), 0);
        /// <summary>
        /// Setting Password here raises no event. The platform's PasswordBox raises PasswordChanged
        /// when the password changes.
        /// </summary>
        public string Password { get { return (string)GetValue(PasswordProperty) ?? ""; } set { SetValue(PasswordProperty, value ?? ""); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        /// <summary>
        /// PasswordChar is a plain property in this stub, so it cannot be bound or set by a style.
        /// On the platform it is a dependency property (PasswordCharProperty).
        /// </summary>
        public char PasswordChar { get; set; } = '●';

        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e) { if (ev == MouseLeftButtonDownEvent && !e.handled) { e.handled = true; Focus(); } }

        /// <summary>For the shell: the user focuses the box and types a password.</summary>
        internal void TypeText(string text)
        {
            Focus();
            Password = MaxLength > 0 && text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = Padding; var b = BorderThickness;
            double w = TextLayout.LineWidth(new string(PasswordChar, Password.Length), FontSize, FontWeight);
            return new Size(w + p.Left + p.Right + b.Left + b.Right, TextLayout.LineHeight(FontSize) + p.Top + p.Bottom + b.Top + b.Bottom);
        }
    }
}
