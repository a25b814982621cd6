// Stand-in for Silverlight's controls in System.Windows.Controls (phone platform stand-in): Control (templates,
// inherited font/foreground), ContentControl, UserControl, Border, Image, ScrollViewer, Button, RadioButton,
// CheckBox, Slider, ProgressBar, ControlTemplate, ItemsPanelTemplate.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public partial class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed partial class ItemsPanelTemplate : FrameworkTemplate { }

    public partial class Control : FrameworkElement
    {
        static readonly Type T = typeof(Control);
        public static readonly DependencyProperty BackgroundProperty = Reg("Background", typeof(Brush), T);
        public static readonly DependencyProperty ForegroundProperty = Reg("Foreground", typeof(Brush), T);
        public static readonly DependencyProperty BorderBrushProperty = Reg("BorderBrush", typeof(Brush), T);
        public static readonly DependencyProperty BorderThicknessProperty = Reg("BorderThickness", typeof(Thickness), T);
        public static readonly DependencyProperty FontSizeProperty = Reg("FontSize", typeof(double), T, 20.0);
        public static readonly DependencyProperty FontWeightProperty = Reg("FontWeight", typeof(FontWeight), T, FontWeights.Normal);
        public static readonly DependencyProperty FontFamilyProperty = Reg("FontFamily", typeof(FontFamily), T);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), T);
        public static readonly DependencyProperty IsEnabledProperty = Reg("IsEnabled", typeof(bool), T, true);
        public static readonly DependencyProperty TemplateProperty = Reg("Template", typeof(ControlTemplate), T);

        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)Inherited(this, ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public double FontSize { get { return (double)Inherited(this, FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)Inherited(this, FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)Inherited(this, FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }

        /// <summary>Inherited text properties: the element's own value, else the nearest ancestor's property of that name, else the default.</summary>
        internal static object Inherited(FrameworkElement e, DependencyProperty dp)
        {
            for (DependencyObject o = e; o != null; o = (o as FrameworkElement)?.Parent)
            {
                var p = o == e ? dp : DependencyProperty.Find(o.GetType(), dp.Name);
                if (p == null || p.PropertyType != dp.PropertyType) continue;
                var v = o.ReadLocalValue(p);
                if (v != DependencyProperty.UnsetValue) return v;
            }
            return dp.DefaultValue;
        }

        protected object DefaultStyleKey { get; set; }
        /// <summary>The theme's style for a DefaultStyleKey (generic.xaml); may be set by the XAML loader.</summary>
        internal static Func<object, Style> ThemeStyle;

        internal UIElement templateRoot;
        bool templateApplied;

        internal override bool ApplyTemplateCore()
        {
            if (templateApplied) return false;
            templateApplied = true;
            if (Template == null && ThemeStyle != null && DefaultStyleKey != null) ThemeStyle(DefaultStyleKey)?.Apply(this);
            var outer = FrameworkTemplate.BuildingFor;
            FrameworkTemplate.BuildingFor = this;   // for {TemplateBinding}
            try { templateRoot = Template?.Build() as UIElement; } finally { FrameworkTemplate.BuildingFor = outer; }
            if (templateRoot != null) AddLogicalChild(templateRoot);
            OnApplyTemplate();
            return templateRoot != null;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return (templateRoot as FrameworkElement)?.FindName(childName) as DependencyObject;
        }

        internal override IEnumerable<UIElement> LogicalChildren { get { if (templateRoot != null) yield return templateRoot; } }

        internal static Control focused;

        public bool Focus()
        {
            // Unlike Silverlight's Control.Focus, there is no IsTabStop check, and only this
            // control's own IsEnabled and Visibility are tested, so a control not in the tree or
            // inside a collapsed parent can still take focus.
            if (!IsEnabled || Visibility != Visibility.Visible) return false;
            if (focused == this) return true;
            var old = focused;
            focused = this;
            old?.RaiseEvent(LostFocusEvent, new RoutedEventArgs { OriginalSource = old });
            RaiseEvent(GotFocusEvent, new RoutedEventArgs { OriginalSource = this });
            return true;
        }
    }

    public partial class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = Reg("Content", typeof(object), typeof(ContentControl), null, (d, e) => ((ContentControl)d).ContentChanged(e.OldValue, e.NewValue));
        public static readonly DependencyProperty ContentTemplateProperty = Reg("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null, (d, e) => ((ContentControl)d).UpdateContent());

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }
        void ContentChanged(object o, object n) { UpdateContent(); OnContentChanged(o, n); }

        internal UIElement contentChild;
        internal virtual bool CenterContent { get { return false; } }

        /// <summary>A UIElement content is the child; other content goes through ContentTemplate, else shows as text.</summary>
        void UpdateContent()
        {
            if (contentChild != null) RemoveLogicalChild(contentChild);
            object c = Content;
            UIElement child = c as UIElement;
            if (child == null && c != null)
            {
                child = ContentTemplate?.LoadContent() as UIElement;
                if (child is FrameworkElement f) f.DataContext = c;
                else if (child == null)
                {
                    var t = new TextBlock { Text = c.ToString() };
                    if (CenterContent) { t.HorizontalAlignment = HorizontalAlignment.Center; t.VerticalAlignment = VerticalAlignment.Center; }
                    else { t.HorizontalAlignment = HorizontalAlignment.Left; t.VerticalAlignment = VerticalAlignment.Top; }
                    child = t;
                }
            }
            contentChild = child;
            AddLogicalChild(child);
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get
            {
                if (templateRoot != null) yield return templateRoot;
                if (contentChild != null) yield return contentChild;
            }
        }

        internal override bool HitsSelf { get { return templateRoot == null; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = Padding; var b = BorderThickness;
            double ew = p.Left + p.Right + b.Left + b.Right, eh = p.Top + p.Bottom + b.Top + b.Bottom;
            double w = 0, h = 0;
            if (templateRoot != null) { templateRoot.Measure(availableSize); w = templateRoot.DesiredSize.Width; h = templateRoot.DesiredSize.Height; }
            if (contentChild != null)
            {
                contentChild.Measure(new Size(Math.Max(0, availableSize.Width - ew), Math.Max(0, availableSize.Height - eh)));
                w = Math.Max(w, contentChild.DesiredSize.Width + ew); h = Math.Max(h, contentChild.DesiredSize.Height + eh);
            }
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var p = Padding; var b = BorderThickness;
            templateRoot?.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            contentChild?.Arrange(new Rect(p.Left + b.Left, p.Top + b.Top, Math.Max(0, finalSize.Width - p.Left - p.Right - b.Left - b.Right), Math.Max(0, finalSize.Height - p.Top - p.Bottom - b.Top - b.Bottom)));
            return finalSize;
        }
    }

    public partial class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = Reg("Content", typeof(UIElement), typeof(UserControl), null, ChildChanged);
        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get
            {
                if (templateRoot != null) yield return templateRoot;
                if (Content != null) yield return Content;
            }
        }

        internal override bool HitsSelf { get { return false; } }
    }

    public partial class Border : FrameworkElement
    {
        static readonly Type T = typeof(Border);
        public static readonly DependencyProperty ChildProperty = Reg("Child", typeof(UIElement), T, null, ChildChanged);
        public static readonly DependencyProperty BackgroundProperty = Reg("Background", typeof(Brush), T);
        public static readonly DependencyProperty BorderBrushProperty = Reg("BorderBrush", typeof(Brush), T);
        public static readonly DependencyProperty BorderThicknessProperty = Reg("BorderThickness", typeof(Thickness), T);
        public static readonly DependencyProperty CornerRadiusProperty = Reg("CornerRadius", typeof(CornerRadius), T);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), T);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        internal override IEnumerable<UIElement> LogicalChildren { get { var c = Child; if (c != null) yield return c; } }
        internal override bool HitsSelf { get { return Background != null || BorderBrush != null; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = Padding; var b = BorderThickness;
            double ew = p.Left + p.Right + b.Left + b.Right, eh = p.Top + p.Bottom + b.Top + b.Bottom;
            var c = Child;
            if (c == null) return new Size(ew, eh);
            c.Measure(new Size(Math.Max(0, availableSize.Width - ew), Math.Max(0, availableSize.Height - eh)));
            return new Size(c.DesiredSize.Width + ew, c.DesiredSize.Height + eh);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var p = Padding; var b = BorderThickness;
            Child?.Arrange(new Rect(p.Left + b.Left, p.Top + b.Top, Math.Max(0, finalSize.Width - p.Left - p.Right - b.Left - b.Right), Math.Max(0, finalSize.Height - p.Top - p.Bottom - b.Top - b.Bottom)));
            return finalSize;
        }
    }

    public sealed partial class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = Reg("Source", typeof(ImageSource), typeof(Image));
        public static readonly DependencyProperty StretchProperty = Reg("Stretch", typeof(Stretch), typeof(Image), Stretch.Uniform);
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        internal override bool HitsSelf { get { return Source != null; } }

        /// <summary>The source's size fitted into the space by Stretch.</summary>
        Size Fit(Size space)
        {
            var b = Source as BitmapSource;
            double w = b?.PixelWidth ?? 0, h = b?.PixelHeight ?? 0;
            if (w <= 0 || h <= 0) return new Size(0, 0);
            bool iw = double.IsInfinity(space.Width), ih = double.IsInfinity(space.Height);
            if (Stretch == Stretch.None || iw && ih) return new Size(w, h);
            double sx = space.Width / w, sy = space.Height / h;
            if (iw) sx = sy; else if (ih) sy = sx;
            if (Stretch == Stretch.Uniform) sx = sy = Math.Min(sx, sy);
            else if (Stretch == Stretch.UniformToFill) { if (!iw && !ih) return space; sx = sy = Math.Max(sx, sy); }
            return new Size(w * sx, h * sy);
        }

        protected override Size MeasureOverride(Size availableSize) { return Fit(availableSize); }
        protected override Size ArrangeOverride(Size finalSize) { return Fit(finalSize); }
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public sealed partial class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) { element.SetValue(HorizontalScrollBarVisibilityProperty, v); }
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) { element.SetValue(VerticalScrollBarVisibilityProperty, v); }

        double h, v;
        public double HorizontalOffset { get { Layout.LayoutManager.Update(this); return h; } }
        public double VerticalOffset { get { Layout.LayoutManager.Update(this); return v; } }
        public double ViewportWidth { get { return ActualWidth; } }
        public double ViewportHeight { get { return ActualHeight; } }
        public double ExtentWidth { get; private set; }
        public double ExtentHeight { get; private set; }
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }

        public void ScrollToHorizontalOffset(double offset) { h = Math.Max(0, Math.Min(offset, ScrollableWidth)); scrolledElsewhere = true; Layout.LayoutManager.Invalidate(); }
        public void ScrollToVerticalOffset(double offset) { v = Math.Max(0, Math.Min(offset, ScrollableHeight)); scrolledElsewhere = true; Layout.LayoutManager.Invalidate(); }

        /// <summary>Brings a descendant into view (used by ListBox.ScrollIntoView).</summary>
        internal void ScrollIntoView(UIElement e)
        {
            if (e == null || contentChild == null) return;
            var p = e.TransformToVisual(contentChild).Transform(new Point(0, 0));
            double eh = e.actualHeight, ew = e.actualWidth;
            if (p.Y < v) ScrollToVerticalOffset(p.Y); else if (p.Y + eh > v + ViewportHeight) ScrollToVerticalOffset(p.Y + eh - ViewportHeight);
            if (p.X < h) ScrollToHorizontalOffset(p.X); else if (p.X + ew > h + ViewportWidth) ScrollToHorizontalOffset(p.X + ew - ViewportWidth);
        }

        internal override bool HitsSelf { get { return true; } }

        /// <summary>Whether something else scrolled it during the current touch (e.g. the app's own drag handler): then the touch no longer pans it.</summary>
        bool scrolledElsewhere;

        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (ev == ManipulationStartedEvent) scrolledElsewhere = false;
            // Panning follows each ManipulationDelta only, with no inertia after the finger lifts
            // and no compression at the ends, both of which the phone's ScrollViewer has.
            if (ev == ManipulationDeltaEvent && !e.handled && !scrolledElsewhere && e is Input.ManipulationDeltaEventArgs d && d.DeltaManipulation != null)
            {
                if (HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled) ScrollToHorizontalOffset(h - d.DeltaManipulation.Translation.X);
                if (VerticalScrollBarVisibility != ScrollBarVisibility.Disabled) ScrollToVerticalOffset(v - d.DeltaManipulation.Translation.Y);
                scrolledElsewhere = false;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (contentChild == null) return new Size(0, 0);
            contentChild.Measure(new Size(HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Width : double.PositiveInfinity,
                                          VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Height : double.PositiveInfinity));
            return new Size(Math.Min(contentChild.DesiredSize.Width, availableSize.Width), Math.Min(contentChild.DesiredSize.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (contentChild == null) return finalSize;
            ExtentWidth = contentChild.DesiredSize.Width; ExtentHeight = contentChild.DesiredSize.Height;
            h = Math.Max(0, Math.Min(h, ExtentWidth - finalSize.Width)); v = Math.Max(0, Math.Min(v, ExtentHeight - finalSize.Height));
            contentChild.Arrange(new Rect(-h, -v, Math.Max(ExtentWidth, finalSize.Width), Math.Max(ExtentHeight, finalSize.Height)));
            return finalSize;
        }
    }

    public partial class Button : ButtonBase { }

    public partial class CheckBox : ToggleButton { }

    public partial class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = Reg("GroupName", typeof(string), typeof(RadioButton));
        public string GroupName { get { return (string)GetValue(GroupNameProperty); } set { SetValue(GroupNameProperty, value); } }

        protected internal override void OnToggle() { IsChecked = true; }

        /// <summary>Unchecks the other buttons of the group (same GroupName in the tree, else same parent).</summary>
        internal override void OnCheckedInternal()
        {
            IEnumerable<UIElement> scope;
            if (string.IsNullOrEmpty(GroupName)) scope = (Parent as UIElement)?.LogicalChildren ?? Enumerable.Empty<UIElement>();
            else { UIElement top = this; while (top.parent is UIElement u) top = u; scope = All(top); }
            foreach (var r in scope.OfType<RadioButton>().ToList())
                if (r != this && r.GroupName == GroupName && r.IsChecked == true) r.IsChecked = false;
        }

        static IEnumerable<UIElement> All(UIElement e) { yield return e; foreach (var c in e.LogicalChildren) foreach (var d in All(c)) yield return d; }
    }

    public partial class Slider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = Reg("Orientation", typeof(Orientation), typeof(Slider), Orientation.Horizontal);
        public Slider() { Maximum = 10; DefaultStyleKey = typeof(Slider); }
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var s = base.MeasureOverride(availableSize);
            return Orientation == Orientation.Horizontal ? new Size(s.Width, Math.Max(s.Height, 84)) : new Size(Math.Max(s.Width, 84), s.Height);
        }
    }

    public partial class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = Reg("IsIndeterminate", typeof(bool), typeof(ProgressBar), false);
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }

        protected override Size MeasureOverride(Size availableSize) { var s = base.MeasureOverride(availableSize); return new Size(s.Width, Math.Max(s.Height, 4)); }
    }
}
