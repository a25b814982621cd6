// Stand-in for Silverlight's System.Windows.Controls.Primitives (phone platform stand-in): ButtonBase (Click on
// release), ToggleButton, RepeatButton, RangeBase (coerced Value, ValueChanged), ScrollBar, Popup, Selector.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Controls.Primitives
{
    public abstract partial class ButtonBase : ContentControl
    {
        bool pressed;
        public event RoutedEventHandler Click;

        internal override bool CenterContent { get { return true; } }

        protected virtual void OnClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }

        /// <summary>For the shell: a click as a tap would give it.</summary>
        internal void RaiseClick() { if (IsEnabled) OnClick(); }

        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (!IsEnabled || e.handled) return;
            // A press arms the button and the next release on it clicks, like Silverlight's
            // default ClickMode.Release, but this stub has no ClickMode; RepeatButton adds
            // nothing, so unlike Silverlight's it clicks once on release instead of repeating
            // while held.
            if (ev == MouseLeftButtonDownEvent) { e.handled = true; pressed = true; }
            else if (ev == MouseLeftButtonUpEvent)
            {
                e.handled = true;
                if (pressed) { pressed = false; OnClick(); }
            }
        }
    }

    public partial class RepeatButton : ButtonBase { }

    public partial class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = Reg("IsChecked", typeof(bool?), typeof(ToggleButton), false, (d, e) => ((ToggleButton)d).CheckedChanged((bool?)e.NewValue));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick() { OnToggle(); base.OnClick(); }

        protected internal virtual void OnToggle()
        {
            IsChecked = IsChecked != true;
        }

        internal virtual void OnCheckedInternal() { }

        void CheckedChanged(bool? v)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            // A null IsChecked raises Unchecked here, whereas Silverlight raises Indeterminate for
            // null; this stub has no Indeterminate event or IsThreeState, so OnToggle only ever
            // sets true or false.
            if (v == true) { OnCheckedInternal(); Checked?.Invoke(this, e); }
            else Unchecked?.Invoke(this, e);
        }
    }

    public abstract partial class RangeBase : Control
    {
        static readonly Type T = typeof(RangeBase);
        public static readonly DependencyProperty MinimumProperty = Reg("Minimum", typeof(double), T, 0.0, (d, e) => ((RangeBase)d).Coerce());
        public static readonly DependencyProperty MaximumProperty = Reg("Maximum", typeof(double), T, 1.0, (d, e) => ((RangeBase)d).Coerce());
        public static readonly DependencyProperty ValueProperty = Reg("Value", typeof(double), T, 0.0, (d, e) => ((RangeBase)d).ValueSet((double)e.OldValue, (double)e.NewValue));

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }

        bool coercing;

        void Coerce()
        {
            if (Maximum < Minimum) Maximum = Minimum;
            double v = Value;
            if (v < Minimum) Value = Minimum; else if (v > Maximum) Value = Maximum;
        }

        void ValueSet(double old, double now)
        {
            if (coercing) return;
            double c = Math.Max(Minimum, Math.Min(Math.Max(Minimum, Maximum), now));
            if (c != now) { coercing = true; try { Value = c; } finally { coercing = false; } }
            if (old != c) OnValueChanged(old, c);
        }

        /// <summary>For the shell: the user moves the thumb to a value.</summary>
        internal void SetValueFromInput(double value) { Value = value; }
    }

    public sealed partial class ScrollBar : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = Reg("Orientation", typeof(Orientation), typeof(ScrollBar), Orientation.Vertical);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
    }

    public sealed partial class Popup : FrameworkElement
    {
        static readonly Type T = typeof(Popup);
        public static readonly DependencyProperty ChildProperty = Reg("Child", typeof(UIElement), T, null, ChildChanged);
        public static readonly DependencyProperty IsOpenProperty = Reg("IsOpen", typeof(bool), T, false, (d, e) => ((Popup)d).OpenChanged((bool)e.NewValue));
        public static readonly DependencyProperty HorizontalOffsetProperty = Reg("HorizontalOffset", typeof(double), T, 0.0);
        public static readonly DependencyProperty VerticalOffsetProperty = Reg("VerticalOffset", typeof(double), T, 0.0);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>The open popups, in opening order (the renderer draws those with no parent over the page).</summary>
        internal static readonly List<Popup> OpenPopups = new List<Popup>();

        internal override IEnumerable<UIElement> LogicalChildren { get { var c = Child; if (c != null) yield return c; } }
        internal override bool HitsSelf { get { return false; } }

        void OpenChanged(bool open)
        {
            OpenPopups.Remove(this);
            if (open)
            {
                OpenPopups.Add(this);
                if (parent == null && !IsLoaded) Dispatcher.BeginInvoke(() => { if (IsOpen && parent == null) RaiseLoaded(); });
                Opened?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                if (parent == null && IsLoaded) RaiseUnloaded();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Lays the child out at its own size, at the offsets.</summary>
        internal void ArrangeChild()
        {
            var c = Child;
            if (c == null) return;
            c.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            c.Arrange(new Rect(HorizontalOffset, VerticalOffset, c.DesiredSize.Width, c.DesiredSize.Height));
        }

        protected override Size MeasureOverride(Size availableSize) { return new Size(0, 0); }
        protected override Size ArrangeOverride(Size finalSize) { if (IsOpen) ArrangeChild(); return new Size(0, 0); }
    }

    public abstract partial class Selector : ItemsControl
    {
        static readonly Type T = typeof(Selector);
        public static readonly DependencyProperty SelectedIndexProperty = Reg("SelectedIndex", typeof(int), T, -1, (d, e) => ((Selector)d).Select((int)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty = Reg("SelectedItem", typeof(object), T, null, (d, e) => ((Selector)d).Select(((Selector)d).Items.IndexOf(e.NewValue)));

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        int index = -1;
        object item;
        bool selecting;

        /// <summary>Selects the item at an index (-1: none), keeping SelectedIndex/SelectedItem/containers in step, and raises SelectionChanged.</summary>
        internal void Select(int i)
        {
            if (selecting) return;
            if (i < -1 || i >= Items.Count) i = -1;
            object now = i >= 0 ? Items[i] : null;
            object old = item;
            selecting = true;
            try
            {
                index = i; item = now;
                SelectedIndex = i; SelectedItem = now;
                foreach (var c in Containers) if (c is ListBoxItem li) li.IsSelected = ReferenceEquals(ContainerToItem(c), now) && now != null;
            }
            finally { selecting = false; }
            if (!Equals(old, now))
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old != null ? new List<object> { old } : new List<object>(), now != null ? new List<object> { now } : new List<object>()) { OriginalSource = this });
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            int i = item == null ? -1 : Items.IndexOf(item);
            if (i != index || i < 0 && item != null) Select(i);
        }
    }
}
