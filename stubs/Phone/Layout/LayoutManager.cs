// The phone platform stand-in's plain layout pass (what Silverlight's layout system does, much simplified):
// measures and arranges a tree so every element has ActualWidth/ActualHeight and a LayoutSlot; re-runs lazily when
// something changed and a size is read; raises SizeChanged. Also measures text for TextBlock/TextBox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using SkiaSharp;

namespace Layout
{
    public static partial class LayoutManager
    {
        static int version = 1;
        static bool running;
        internal static int depth;
        static readonly List<KeyValuePair<FrameworkElement, Size>> sizeChanged = new List<KeyValuePair<FrameworkElement, Size>>();

        internal static void Invalidate() { version++; }

        /// <summary>Lays out a tree at the given size (the screen is 480x800), and the open popups that are in no tree.</summary>
        public static void Arrange(UIElement root, double width, double height)
        {
            root.layoutRootSize = new Size(width, height);
            Run(root);
            foreach (var p in Popup.OpenPopups.ToList())
                if (p.parent == null && p != root) { p.layoutRootSize = new Size(width, height); Run(p); }
        }

        static void Run(UIElement root)
        {
            if (running) return;
            running = true;
            try
            {
                var s = root.layoutRootSize.Value;
                root.arrangedVersion = version;
                if (root is Popup p) p.ArrangeChild(); else root.Arrange(new Rect(0, 0, s.Width, s.Height));
            }
            finally { running = false; }
            Flush();
        }

        /// <summary>Re-lays out the tree holding the element if it was laid out before and something changed since.</summary>
        internal static void Update(UIElement e)
        {
            if (running || depth > 0 || e == null) return;
            var root = e;
            while (root.parent is UIElement u) root = u;
            if (root.layoutRootSize != null && root.arrangedVersion != version) Run(root);
        }

        internal static void QueueSizeChanged(FrameworkElement e, Size old) { sizeChanged.Add(new KeyValuePair<FrameworkElement, Size>(e, old)); }

        internal static void Flush()
        {
            if (running || sizeChanged.Count == 0) return;
            var list = sizeChanged.ToList();
            sizeChanged.Clear();
            foreach (var kv in list) kv.Key.RaiseSizeChanged(kv.Value, new Size(kv.Key.actualWidth, kv.Key.actualHeight));
        }
    }

    /// <summary>Text measurement and drawing with SkiaSharp (a DejaVu/Liberation font if one is installed, and for characters it lacks,
    /// e.g. Chinese, an installed font that holds them), shared with the renderer.</summary>
    public static partial class TextLayout
    {
        static SKTypeface regular, bold;

        internal static SKTypeface Typeface(bool isBold)
        {
            if (regular == null)
            {
                regular = Find(false); bold = Find(true) ?? regular;
            }
            return isBold ? bold : regular;
        }

        static SKTypeface Find(bool isBold)
        {
            var t = SKTypeface.FromFamilyName(null, isBold ? SKFontStyle.Bold : SKFontStyle.Normal);
            if (t != null && t.GlyphCount > 0) return t;
            foreach (var dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "C:\\Windows\\Fonts" })
            {
                if (!System.IO.Directory.Exists(dir)) continue;
                var files = System.IO.Directory.GetFiles(dir, "*.ttf", System.IO.SearchOption.AllDirectories);
                var f = files.Where(x => x.Contains("Sans") && !x.Contains("Mono") && !x.Contains("Oblique") && !x.Contains("Italic") && !x.Contains("Condensed") && x.Contains("Bold") == isBold)
                             .OrderBy(x => x.Length).FirstOrDefault();
                if (f != null) return SKTypeface.FromFile(f);
            }
            return t;
        }

        internal static SKFont Font(double size, FontWeight weight)
        {
            return new SKFont(Typeface(weight.Weight >= 600), (float)Math.Max(1, size));
        }

        internal static double LineHeight(double size) { return Math.Ceiling(size * 1.33); }

        static double Width(SKFont f, string s, double size)
        {
            if (s.Length == 0) return 0;
            double w = Draw(null, f, s, 0, 0, null);
            return w > 0 ? w : s.Sum(c => c > 0x2E80 ? size : size * 0.55);
        }

        static readonly Dictionary<(SKTypeface, int), SKTypeface> holders = new Dictionary<(SKTypeface, int), SKTypeface>();

        /// <summary>The typeface, or else an installed one that holds the character (the font manager's match, else the first family with it).</summary>
        static SKTypeface Holding(SKTypeface t, int c)
        {
            if (t.ContainsGlyph(c)) return t;
            if (!holders.TryGetValue((t, c), out var h))
            {
                var fm = SKFontManager.Default;
                h = fm.MatchCharacter(null, t.FontStyle, null, c) ?? fm.GetFontFamilies().Select(n => fm.MatchFamily(n, t.FontStyle)).FirstOrDefault(x => x != null && x.ContainsGlyph(c)) ?? t;
                holders[(t, c)] = h;
            }
            return h;
        }

        /// <summary>Draws one line at x, y (with no canvas only measures it), each run of characters in a typeface that holds them; its width.</summary>
        internal static float Draw(SKCanvas c, SKFont f, string s, float x, float y, SKPaint p)
        {
            var main = f.Typeface;
            float w = 0;
            int start = 0;
            SKTypeface run = null;
            for (int i = 0; i <= s.Length;)
            {
                SKTypeface t = null;
                int n = 1;
                if (i < s.Length)
                {
                    System.Text.Rune.DecodeFromUtf16(s.AsSpan(i), out var r, out n);
                    t = Holding(main, r.Value);
                }
                if (t != run && i > start)
                {
                    string part = s.Substring(start, i - start);
                    f.Typeface = run;
                    c?.DrawText(part, x + w, y, SKTextAlign.Left, f, p);
                    w += f.MeasureText(part);
                    start = i;
                }
                run = t;
                i += n;
            }
            f.Typeface = main;
            return w;
        }

        /// <summary>Splits text into lines (at line breaks, and by wrapping at maxWidth when wrap is on).</summary>
        public static List<string> Lines(string text, double size, FontWeight weight, double maxWidth, bool wrap)
        {
            var lines = new List<string>();
            using var f = Font(size, weight);
            foreach (var para in (text ?? "").Replace("\r\n", "\n").Split('\n', '\r'))
            {
                if (!wrap || double.IsInfinity(maxWidth) || Width(f, para, size) <= maxWidth) { lines.Add(para); continue; }
                int start = 0;
                while (start < para.Length)
                {
                    int end = start + 1, lastSpace = -1;
                    while (end < para.Length && Width(f, para.Substring(start, end + 1 - start), size) <= maxWidth)
                    {
                        if (para[end] == ' ') lastSpace = end;
                        end++;
                    }
                    if (end < para.Length && lastSpace > start && para[end] != ' ') end = lastSpace + 1;
                    lines.Add(para.Substring(start, end - start).TrimEnd());
                    start = end;
                    while (start < para.Length && para[start] == ' ') start++;
                }
            }
            return lines;
        }

        /// <summary>The size text takes: widest line by lines times the line height.</summary>
        public static Size Measure(string text, double size, FontWeight weight, double maxWidth, bool wrap)
        {
            var lines = Lines(text, size, weight, maxWidth, wrap);
            using var f = Font(size, weight);
            return new Size(Math.Ceiling(lines.Count == 0 ? 0 : lines.Max(l => Width(f, l, size))), lines.Count * LineHeight(size));
        }

        /// <summary>The width of a piece of text on one line.</summary>
        public static double LineWidth(string text, double size, FontWeight weight)
        {
            using var f = Font(size, weight);
            return Width(f, text ?? "", size);
        }
    }
}
