// Stand-in for Silverlight's System.Windows.FrameworkElement (phone platform stand-in): size, margin, alignment,
// name scopes and FindName, inherited DataContext with bindings, Style, Resources, Loaded/Unloaded/SizeChanged, and the
// measure/arrange of the plain layout pass.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Layout;

namespace System.Windows
{
    public partial class FrameworkElement : UIElement
    {
        static readonly Type T = typeof(FrameworkElement);
        public static readonly DependencyProperty WidthProperty = Reg("Width", typeof(double), T, double.NaN);
        public static readonly DependencyProperty HeightProperty = Reg("Height", typeof(double), T, double.NaN);
        public static readonly DependencyProperty MinWidthProperty = Reg("MinWidth", typeof(double), T, 0.0);
        public static readonly DependencyProperty MinHeightProperty = Reg("MinHeight", typeof(double), T, 0.0);
        public static readonly DependencyProperty MaxWidthProperty = Reg("MaxWidth", typeof(double), T, double.PositiveInfinity);
        public static readonly DependencyProperty MaxHeightProperty = Reg("MaxHeight", typeof(double), T, double.PositiveInfinity);
        public static readonly DependencyProperty MarginProperty = Reg("Margin", typeof(Thickness), T);
        public static readonly DependencyProperty HorizontalAlignmentProperty = Reg("HorizontalAlignment", typeof(HorizontalAlignment), T, HorizontalAlignment.Stretch);
        public static readonly DependencyProperty VerticalAlignmentProperty = Reg("VerticalAlignment", typeof(VerticalAlignment), T, VerticalAlignment.Stretch);
        public static readonly DependencyProperty NameProperty = Reg("Name", typeof(string), T, "");
        public static readonly DependencyProperty TagProperty = Reg("Tag", typeof(object), T);
        public static readonly DependencyProperty DataContextProperty = Reg("DataContext", typeof(object), T);
        public static readonly DependencyProperty StyleProperty = Reg("Style", typeof(Style), T, null, (d, e) => (e.NewValue as Style)?.Apply((FrameworkElement)d));

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }

        /// <summary>Inherited: without a value of its own, an element reads its parent's.</summary>
        public object DataContext
        {
            // Inheritance happens only in this getter, by walking Parent at read time.
            // GetValue(DataContextProperty) on an element with no local value therefore gives null
            // here, whereas Silverlight returns the inherited value.
            get { var v = ReadLocalValue(DataContextProperty); return v != DependencyProperty.UnsetValue ? v : (Parent as FrameworkElement)?.DataContext; }
            set { SetValue(DataContextProperty, value); }
        }

        /// <summary>
        /// Reading ActualWidth or ActualHeight runs layout first, and a TextBlock may answer with
        /// UnarrangedSize instead. In Silverlight these return the last arranged size, which is 0
        /// before the first layout pass.
        /// </summary>
        public double ActualWidth { get { LayoutManager.Update(this); return (this as Controls.TextBlock)?.UnarrangedSize()?.Width ?? actualWidth; } }
        public double ActualHeight { get { LayoutManager.Update(this); return (this as Controls.TextBlock)?.UnarrangedSize()?.Height ?? actualHeight; } }
        public DependencyObject Parent { get { return parent; } }

        ResourceDictionary resources;
        public ResourceDictionary Resources { get { return resources ?? (resources = new ResourceDictionary()); } set { resources = value; } }

        /// <summary>Names registered by the XAML loader when this element is the root of a loaded XAML; null otherwise.</summary>
        internal Dictionary<string, object> NameScope;

        public object FindName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            for (var e = this; e != null; e = e.Parent as FrameworkElement)
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out var o)) return o;
            // When no name scope of this element or its ancestors holds the name, the subtree is
            // searched by Name and by resource key, so elements named in code are found too.
            // Silverlight's FindName looks only in the XAML name scope.
            return Search(this, name);
        }

        static object Search(UIElement e, string name)
        {
            if (e is FrameworkElement fe)
            {
                if (fe.Name == name) return fe;
                if (fe.resources != null && fe.resources.TryGetValue(name, out var r)) return r;
            }
            foreach (var c in e.LogicalChildren) { var f = Search(c, name); if (f != null) return f; }
            return null;
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal override void OnLoadedInternal() { Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        internal override void OnUnloadedInternal() { Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseSizeChanged(Size old, Size now) { SizeChanged?.Invoke(this, new SizeChangedEventArgs(old, now) { OriginalSource = this }); }
        internal bool HasSizeChangedHandlers { get { return SizeChanged != null; } }

        // ---- templates ----
        public virtual void OnApplyTemplate() { }
        internal virtual bool ApplyTemplateCore() { return false; }
        /// <summary>Builds the control's template (once) and calls OnApplyTemplate; the stand-in does this when the element is loaded.</summary>
        public bool ApplyTemplate() { return ApplyTemplateCore(); }

        // ---- bindings ----
        List<BindingExpression> bindings;

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            bindings = bindings ?? new List<BindingExpression>();
            bindings.RemoveAll(b => { if (b.Property == dp) b.Detach(); return b.Property == dp; });
            var x = new BindingExpression(this, dp, binding);
            bindings.Add(x);
            x.Update();
            return x;
        }

        /// <summary>Re-reads the bindings of this subtree (its DataContext or parent changed).</summary>
        internal void RefreshBindings()
        {
            if (bindings != null) foreach (var b in bindings.ToArray()) b.Update();
            foreach (var c in LogicalChildren) (c as FrameworkElement)?.RefreshBindings();
        }

        internal void OnParentChanged() { RefreshBindings(); }

        protected internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            if (e.Property == DataContextProperty) RefreshBindings();
            else if (bindings != null) foreach (var b in bindings) if (b.Property == e.Property) b.WriteBack(e.NewValue);
        }

        // ---- layout ----
        static double Clamp(double v, double min, double max) { return Math.Max(min, Math.Min(max, v)); }

        void Limits(out double minW, out double maxW, out double minH, out double maxH)
        {
            minW = MinWidth; maxW = Math.Max(minW, MaxWidth); minH = MinHeight; maxH = Math.Max(minH, MaxHeight);
            double w = Width, h = Height;
            if (!double.IsNaN(w)) minW = maxW = Clamp(w, minW, maxW);
            if (!double.IsNaN(h)) minH = maxH = Clamp(h, minH, maxH);
        }

        internal override Size MeasureCore(Size available)
        {
            ApplyTemplate();                       // as Silverlight: the template is in place before the first measure
            var m = Margin;
            Limits(out var minW, out var maxW, out var minH, out var maxH);
            double aw = Clamp(Math.Max(0, available.Width - m.Left - m.Right), minW, maxW);
            double ah = Clamp(Math.Max(0, available.Height - m.Top - m.Bottom), minH, maxH);
            var s = MeasureOverride(new Size(aw, ah));
            double w = Clamp(s.Width, minW, maxW), h = Clamp(s.Height, minH, maxH);
            return new Size(Math.Max(0, w + m.Left + m.Right), Math.Max(0, h + m.Top + m.Bottom));
        }

        internal override void ArrangeCore(Rect slot)
        {
            Measure(new Size(slot.Width, slot.Height));
            var m = Margin;
            Limits(out var minW, out var maxW, out var minH, out var maxH);
            double sw = Math.Max(0, slot.Width - m.Left - m.Right), sh = Math.Max(0, slot.Height - m.Top - m.Bottom);
            double dw = Math.Max(0, DesiredSize.Width - m.Left - m.Right), dh = Math.Max(0, DesiredSize.Height - m.Top - m.Bottom);
            var ha = HorizontalAlignment; var va = VerticalAlignment;
            double w = Clamp(ha == HorizontalAlignment.Stretch ? sw : Math.Min(dw, sw), minW, maxW);
            double h = Clamp(va == VerticalAlignment.Stretch ? sh : Math.Min(dh, sh), minH, maxH);
            var s = ArrangeOverride(new Size(w, h));
            w = Clamp(s.Width, minW, maxW); h = Clamp(s.Height, minH, maxH);
            double x = slot.X + m.Left, y = slot.Y + m.Top;
            if (ha == HorizontalAlignment.Center || ha == HorizontalAlignment.Stretch) x += (sw - w) / 2; else if (ha == HorizontalAlignment.Right) x += sw - w;
            if (va == VerticalAlignment.Center || va == VerticalAlignment.Stretch) y += (sh - h) / 2; else if (va == VerticalAlignment.Bottom) y += sh - h;
            var old = new Size(actualWidth, actualHeight);
            LayoutSlot = new Rect(x, y, w, h);
            actualWidth = w; actualHeight = h;
            if (old != new Size(w, h) && HasSizeChangedHandlers) LayoutManager.QueueSizeChanged(this, old);
        }

        /// <summary>Default: children overlap, the element as large as the largest.</summary>
        protected virtual Size MeasureOverride(Size availableSize)
        {
            double w = 0, h = 0;
            foreach (var c in LogicalChildren) { c.Measure(availableSize); w = Math.Max(w, c.DesiredSize.Width); h = Math.Max(h, c.DesiredSize.Height); }
            return new Size(w, h);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var c in LogicalChildren) c.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }
    }
}
