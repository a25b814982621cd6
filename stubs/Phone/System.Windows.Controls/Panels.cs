// Stand-in for Silverlight's panels in System.Windows.Controls (phone platform stand-in): Panel, UIElementCollection,
// Canvas (Left/Top/ZIndex), Grid (rows/columns: pixel, Auto, star), StackPanel, Orientation.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public sealed partial class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        protected override void OnItemAdded(UIElement item) { owner.AddLogicalChild(item); }
        protected override void OnItemRemoved(UIElement item) { owner.RemoveLogicalChild(item); }
    }

    public abstract partial class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = Reg("Background", typeof(Brush), typeof(Panel));
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        UIElementCollection children;
        public UIElementCollection Children { get { return children ?? (children = new UIElementCollection(this)); } }

        /// <summary>Children back to front: by Canvas.ZIndex, then in order.</summary>
        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return children == null ? Enumerable.Empty<UIElement>() : children.OrderBy(c => Canvas.GetZIndex(c)); }
        }

        internal override bool HitsSelf { get { return Background != null; } }
    }

    public partial class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element) { return Convert.ToDouble(element.GetValue(LeftProperty)); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return Convert.ToDouble(element.GetValue(TopProperty)); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return Convert.ToInt32(element.GetValue(ZIndexProperty)); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var c in Children) c.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var c in Children) c.Arrange(new Rect(GetLeft(c), GetTop(c), c.DesiredSize.Width, c.DesiredSize.Height));
            return finalSize;
        }
    }

    public partial class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = Reg("Orientation", typeof(Orientation), typeof(StackPanel), Orientation.Vertical);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool v = Orientation == Orientation.Vertical;
            var a = v ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0, across = 0;
            foreach (var c in Children)
            {
                c.Measure(a);
                along += v ? c.DesiredSize.Height : c.DesiredSize.Width;
                across = Math.Max(across, v ? c.DesiredSize.Width : c.DesiredSize.Height);
            }
            return v ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool v = Orientation == Orientation.Vertical;
            double at = 0;
            foreach (var c in Children)
            {
                if (v) { c.Arrange(new Rect(0, at, finalSize.Width, c.DesiredSize.Height)); at += c.DesiredSize.Height; }
                else { c.Arrange(new Rect(at, 0, c.DesiredSize.Width, finalSize.Height)); at += c.DesiredSize.Width; }
            }
            return finalSize;
        }
    }

    public sealed partial class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double ActualHeight { get; internal set; }
    }

    public sealed partial class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double ActualWidth { get; internal set; }
    }

    public sealed partial class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition>
    {
        protected override void OnItemAdded(RowDefinition item) { Layout.LayoutManager.Invalidate(); }
        protected override void OnItemRemoved(RowDefinition item) { Layout.LayoutManager.Invalidate(); }
    }

    public sealed partial class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition>
    {
        protected override void OnItemAdded(ColumnDefinition item) { Layout.LayoutManager.Invalidate(); }
        protected override void OnItemRemoved(ColumnDefinition item) { Layout.LayoutManager.Invalidate(); }
    }

    public partial class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public static int GetRow(UIElement element) { return Convert.ToInt32(element.GetValue(RowProperty)); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return Convert.ToInt32(element.GetValue(ColumnProperty)); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(UIElement element) { return Convert.ToInt32(element.GetValue(RowSpanProperty)); }
        public static void SetRowSpan(UIElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(UIElement element) { return Convert.ToInt32(element.GetValue(ColumnSpanProperty)); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();

        List<GridLength> Rows { get { var l = RowDefinitions.Select(r => r.Height).ToList(); if (l.Count == 0) l.Add(new GridLength(1, GridUnitType.Star)); return l; } }
        List<GridLength> Cols { get { var l = ColumnDefinitions.Select(c => c.Width).ToList(); if (l.Count == 0) l.Add(new GridLength(1, GridUnitType.Star)); return l; } }

        static void Span(int start, int span, int count, out int s, out int n) { s = Math.Max(0, Math.Min(start, count - 1)); n = Math.Max(1, Math.Min(span, count - s)); }

        /// <summary>Track sizes: pixel as given, Auto by the largest single-track child, star by weight from what is left
        /// (final) or by content (when measuring, or when the space is unbounded).</summary>
        static double[] Tracks(List<GridLength> defs, double avail, List<(int s, int n, double d)> items, bool final)
        {
            var size = new double[defs.Count];
            double stars = 0;
            for (int i = 0; i < defs.Count; i++)
                if (defs[i].IsAbsolute) size[i] = defs[i].Value; else if (defs[i].IsStar) stars += defs[i].Value;
            bool share = final && !double.IsInfinity(avail) && stars > 0;
            foreach (var it in items)
                if (it.n == 1 && (defs[it.s].IsAuto || defs[it.s].IsStar && !share)) size[it.s] = Math.Max(size[it.s], it.d);
            if (share)
            {
                double rest = Math.Max(0, avail - defs.Select((d, i) => d.IsStar ? 0 : size[i]).Sum());
                for (int i = 0; i < defs.Count; i++) if (defs[i].IsStar) size[i] = rest * defs[i].Value / stars;
            }
            return size;
        }

        static double Sum(double[] t, int s, int n) { double v = 0; for (int i = s; i < s + n; i++) v += t[i]; return v; }

        protected override Size MeasureOverride(Size availableSize)
        {
            List<GridLength> rows = Rows, cols = Cols;
            var empty = new List<(int, int, double)>();
            // While measuring, star tracks share the space as if every Auto track were empty. A
            // child in a star track can therefore be offered more room than in Silverlight, which
            // measures Auto cells first and shares out only what they leave.
            double[] pr = Tracks(rows, availableSize.Height, empty, true), pc = Tracks(cols, availableSize.Width, empty, true);
            var ri = new List<(int, int, double)>(); var ci = new List<(int, int, double)>();
            foreach (var c in Children)
            {
                Span(GetRow(c), GetRowSpan(c), rows.Count, out int r, out int rn);
                Span(GetColumn(c), GetColumnSpan(c), cols.Count, out int k, out int kn);
                bool autoW = cols.Skip(k).Take(kn).Any(g => g.IsAuto) || double.IsInfinity(availableSize.Width) && cols.Skip(k).Take(kn).Any(g => g.IsStar);
                bool autoH = rows.Skip(r).Take(rn).Any(g => g.IsAuto) || double.IsInfinity(availableSize.Height) && rows.Skip(r).Take(rn).Any(g => g.IsStar);
                c.Measure(new Size(autoW ? double.PositiveInfinity : Sum(pc, k, kn), autoH ? double.PositiveInfinity : Sum(pr, r, rn)));
                ri.Add((r, rn, c.DesiredSize.Height)); ci.Add((k, kn, c.DesiredSize.Width));
            }
            return new Size(Tracks(cols, availableSize.Width, ci, false).Sum(), Tracks(rows, availableSize.Height, ri, false).Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            List<GridLength> rows = Rows, cols = Cols;
            var ri = new List<(int, int, double)>(); var ci = new List<(int, int, double)>();
            foreach (var c in Children)
            {
                Span(GetRow(c), GetRowSpan(c), rows.Count, out int r, out int rn);
                Span(GetColumn(c), GetColumnSpan(c), cols.Count, out int k, out int kn);
                ri.Add((r, rn, c.DesiredSize.Height)); ci.Add((k, kn, c.DesiredSize.Width));
            }
            double[] tr = Tracks(rows, finalSize.Height, ri, true), tc = Tracks(cols, finalSize.Width, ci, true);
            for (int i = 0; i < RowDefinitions.Count; i++) RowDefinitions[i].ActualHeight = tr[i];
            for (int i = 0; i < ColumnDefinitions.Count; i++) ColumnDefinitions[i].ActualWidth = tc[i];
            int n = 0;
            foreach (var c in Children)
            {
                var (r, rn, _) = ri[n]; var (k, kn, _) = ci[n++];
                c.Arrange(new Rect(Sum(tc, 0, k), Sum(tr, 0, r), Sum(tc, k, kn), Sum(tr, r, rn)));
            }
            return finalSize;
        }
    }
}
