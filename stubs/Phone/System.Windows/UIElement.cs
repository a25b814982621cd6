// Stand-in for Silverlight's System.Windows.UIElement (phone platform stand-in): visibility, opacity, transforms,
// routed input events bubbling up the Parent chain, layout entry points, and the hooks the shell uses to raise input.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Layout;

namespace System.Windows
{
    public partial class UIElement : DependencyObject
    {
        internal static DependencyProperty Reg(string name, Type type, Type owner, object defaultValue = null, PropertyChangedCallback changed = null)
        {
            return DependencyProperty.Register(name, type, owner, new PropertyMetadata(defaultValue, changed));
        }

        public static readonly DependencyProperty VisibilityProperty = Reg("Visibility", typeof(Visibility), typeof(UIElement), Visibility.Visible);
        public static readonly DependencyProperty OpacityProperty = Reg("Opacity", typeof(double), typeof(UIElement), 1.0);
        public static readonly DependencyProperty RenderTransformProperty = Reg("RenderTransform", typeof(Transform), typeof(UIElement));
        public static readonly DependencyProperty RenderTransformOriginProperty = Reg("RenderTransformOrigin", typeof(Point), typeof(UIElement));
        public static readonly DependencyProperty ClipProperty = Reg("Clip", typeof(Geometry), typeof(UIElement));
        public static readonly DependencyProperty IsHitTestVisibleProperty = Reg("IsHitTestVisible", typeof(bool), typeof(UIElement), true);
        public static readonly DependencyProperty ProjectionProperty = Reg("Projection", typeof(Projection), typeof(UIElement));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Projection Projection { get { return (Projection)GetValue(ProjectionProperty); } set { SetValue(ProjectionProperty, value); } }
        public bool UseOptimizedManipulationRouting { get; set; } = true;

        // ---- tree ----
        internal DependencyObject parent;
        internal bool IsLoaded;
        /// <summary>The element's children in the tree, back to front: panel children, Content/Child, a popup's child, item containers, a template's root.</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren { get { return Enumerable.Empty<UIElement>(); } }
        /// <summary>Called on every property change of this element (bindings that read it listen here).</summary>
        internal Action<DependencyPropertyChangedEventArgs> Observers;

        internal void AddLogicalChild(UIElement child)
        {
            if (child == null) return;
            if (child.parent != null && child.parent != this) throw new InvalidOperationException("Element is already the child of another element.");
            child.parent = this;
            LayoutManager.Invalidate();
            (child as FrameworkElement)?.OnParentChanged();
            if (IsLoaded && !child.IsLoaded)
                Dispatcher.BeginInvoke(() => { if (IsLoaded && child.parent == this) child.RaiseLoaded(); });
        }

        /// <summary>Change callback of a property that holds one child element (Child, Content): swaps the logical child.</summary>
        internal static void ChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var u = (UIElement)d;
            u.RemoveLogicalChild(e.OldValue as UIElement);
            u.AddLogicalChild(e.NewValue as UIElement);
        }

        internal void RemoveLogicalChild(UIElement child)
        {
            if (child == null || child.parent != this) return;
            child.parent = null;
            LayoutManager.Invalidate();
            (child as FrameworkElement)?.OnParentChanged();
            if (child.IsLoaded) child.RaiseUnloaded();
        }

        /// <summary>Marks this subtree loaded: applies control templates, lays out, then raises Loaded (children first).</summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded) return;
            IsLoaded = true;
            (this as FrameworkElement)?.ApplyTemplate();
            foreach (var c in LogicalChildren.ToList()) c.RaiseLoaded();
            LayoutManager.Update(this);
            OnLoadedInternal();
        }

        internal void RaiseUnloaded()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            foreach (var c in LogicalChildren.ToList()) c.RaiseUnloaded();
            OnUnloadedInternal();
        }

        internal virtual void OnLoadedInternal() { }
        internal virtual void OnUnloadedInternal() { }

        protected internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            LayoutManager.Invalidate();
            Observers?.Invoke(e);
        }

        // ---- layout ----
        internal Rect LayoutSlot;
        internal double actualWidth, actualHeight;
        internal Size? layoutRootSize;
        internal int arrangedVersion;
        public Size DesiredSize { get; internal set; }

        public void Measure(Size availableSize)
        {
            // MeasureCore runs on every call, with no cached available size and no invalidation
            // flag. Silverlight skips an element whose measure is still valid for the same
            // available size.
            DesiredSize = Visibility == Visibility.Collapsed ? new Size(0, 0) : MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            LayoutManager.depth++;
            try
            {
                if (Visibility == Visibility.Collapsed) { LayoutSlot = new Rect(finalRect.X, finalRect.Y, 0, 0); actualWidth = actualHeight = 0; }
                else ArrangeCore(finalRect);
            }
            finally { if (--LayoutManager.depth == 0) LayoutManager.Flush(); }
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(0, 0); }
        internal virtual void ArrangeCore(Rect finalRect) { LayoutSlot = finalRect; actualWidth = finalRect.Width; actualHeight = finalRect.Height; }

        /// <summary>Maps this element's coordinates to its parent's: RenderTransform about RenderTransformOrigin, then the layout offset.</summary>
        internal Matrix LocalToParent()
        {
            var m = Matrix.Identity;
            var t = RenderTransform;
            if (t != null)
            {
                double ox = RenderTransformOrigin.X * actualWidth, oy = RenderTransformOrigin.Y * actualHeight;
                m = Matrix.Multiply(Matrix.Multiply(Matrix.Translation(-ox, -oy), t.Value), Matrix.Translation(ox, oy));
            }
            return Matrix.Multiply(m, Matrix.Translation(LayoutSlot.X, LayoutSlot.Y));
        }

        /// <summary>Maps this element's coordinates to those of the top of its tree (the page root or a detached popup).</summary>
        internal Matrix LocalToRoot()
        {
            LayoutManager.Update(this);
            var m = Matrix.Identity;
            for (UIElement e = this; e != null; e = e.parent as UIElement) m = Matrix.Multiply(m, e.LocalToParent());
            return m;
        }

        static Matrix Inverse(Matrix m) { return m.TryInvert(out var i) ? i : Matrix.Identity; }
        internal Point RootToLocal(Point p) { return Inverse(LocalToRoot()).Transform(p); }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var m = LocalToRoot();
            if (visual != null) m = Matrix.Multiply(m, Inverse(visual.LocalToRoot()));
            return new MatrixTransform(m);
        }

        // ---- hit testing ----
        /// <summary>Whether the element itself (not its children) takes input where it is drawn.</summary>
        internal virtual bool HitsSelf { get { return true; } }

        /// <summary>The topmost element at a point in root coordinates (open detached popups first), or null.</summary>
        internal static UIElement HitTest(UIElement root, Point p)
        {
            LayoutManager.Update(root);
            foreach (var pop in System.Windows.Controls.Primitives.Popup.OpenPopups.AsEnumerable().Reverse())
                if (pop.parent == null)
                {
                    // laid out on the screen, as the renderer does
                    pop.layoutRootSize = pop.layoutRootSize ?? root.layoutRootSize;
                    LayoutManager.Update(pop);
                    var h = pop.Hit(p);
                    if (h != null) return h;
                }
            return root.Hit(p);
        }

        internal UIElement Hit(Point inParent)
        {
            if (Visibility != Visibility.Visible || !IsHitTestVisible) return null;
            if (this is System.Windows.Controls.Primitives.Popup pp && !pp.IsOpen) return null;
            // In the test below a Clip counts as its bounding rectangle, so a point inside that
            // rectangle but outside an ellipse or rounded clip still hits. Silverlight tests
            // against the clip geometry itself.
            var local = Inverse(LocalToParent()).Transform(inParent);
            // nothing is hit outside a clip or a scroll viewer's bounds (children are cut there)
            if (Clip != null && !Clip.Bounds.Contains(local) || this is System.Windows.Controls.ScrollViewer && !new Rect(0, 0, actualWidth, actualHeight).Contains(local)) return null;
            foreach (var c in LogicalChildren.Reverse()) { var h = c.Hit(local); if (h != null) return h; }
            return HitsSelf && local.X >= 0 && local.Y >= 0 && local.X <= actualWidth && local.Y <= actualHeight ? this : null;
        }

        // ---- routed events ----
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove");
        public static readonly RoutedEvent MouseEnterEvent = new RoutedEvent("MouseEnter", false);
        public static readonly RoutedEvent MouseLeaveEvent = new RoutedEvent("MouseLeave", false);
        public static readonly RoutedEvent TapEvent = new RoutedEvent("Tap");
        public static readonly RoutedEvent DoubleTapEvent = new RoutedEvent("DoubleTap");
        public static readonly RoutedEvent HoldEvent = new RoutedEvent("Hold");
        public static readonly RoutedEvent ManipulationStartedEvent = new RoutedEvent("ManipulationStarted");
        public static readonly RoutedEvent ManipulationDeltaEvent = new RoutedEvent("ManipulationDelta");
        public static readonly RoutedEvent ManipulationCompletedEvent = new RoutedEvent("ManipulationCompleted");
        public static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus");
        public static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus");

        Dictionary<RoutedEvent, List<KeyValuePair<Delegate, bool>>> handlers;

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (handler == null) return;
            handlers = handlers ?? new Dictionary<RoutedEvent, List<KeyValuePair<Delegate, bool>>>();
            if (!handlers.TryGetValue(routedEvent, out var list)) handlers[routedEvent] = list = new List<KeyValuePair<Delegate, bool>>();
            list.Add(new KeyValuePair<Delegate, bool>(handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (handlers != null && handlers.TryGetValue(routedEvent, out var list))
            {
                int i = list.FindLastIndex(p => Equals(p.Key, handler));
                if (i >= 0) list.RemoveAt(i);
            }
        }

        /// <summary>Raises a routed event here and, if it bubbles, on each parent until the top (handled-too handlers still run).</summary>
        internal void RaiseEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (e.OriginalSource == null) e.OriginalSource = this;
            for (UIElement el = this; el != null; el = ev.Bubbles ? el.parent as UIElement : null)
            {
                el.OnRoutedEvent(ev, e);
                if (el.handlers == null || !el.handlers.TryGetValue(ev, out var list)) continue;
                foreach (var p in list.ToArray())
                    if (p.Value || !e.handled) Invoke(p.Key, el, e);
            }
        }

        internal static void Invoke(Delegate h, object sender, object e)
        {
            try { h.DynamicInvoke(sender, e); }
            catch (Reflection.TargetInvocationException x) when (x.InnerException != null)
            {
                Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(x.InnerException).Throw();
            }
        }

        /// <summary>Class handling, run on each element of the route before its handlers (buttons click, list items select).</summary>
        internal virtual void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e) { }

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(MouseLeftButtonDownEvent, value, false); } remove { RemoveHandler(MouseLeftButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(MouseLeftButtonUpEvent, value, false); } remove { RemoveHandler(MouseLeftButtonUpEvent, value); } }
        public event MouseEventHandler MouseMove { add { AddHandler(MouseMoveEvent, value, false); } remove { RemoveHandler(MouseMoveEvent, value); } }
        public event MouseEventHandler MouseEnter { add { AddHandler(MouseEnterEvent, value, false); } remove { RemoveHandler(MouseEnterEvent, value); } }
        public event MouseEventHandler MouseLeave { add { AddHandler(MouseLeaveEvent, value, false); } remove { RemoveHandler(MouseLeaveEvent, value); } }
        public event EventHandler<GestureEventArgs> Tap { add { AddHandler(TapEvent, value, false); } remove { RemoveHandler(TapEvent, value); } }
        public event EventHandler<GestureEventArgs> DoubleTap { add { AddHandler(DoubleTapEvent, value, false); } remove { RemoveHandler(DoubleTapEvent, value); } }
        public event EventHandler<GestureEventArgs> Hold { add { AddHandler(HoldEvent, value, false); } remove { RemoveHandler(HoldEvent, value); } }
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted { add { AddHandler(ManipulationStartedEvent, value, false); } remove { RemoveHandler(ManipulationStartedEvent, value); } }
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta { add { AddHandler(ManipulationDeltaEvent, value, false); } remove { RemoveHandler(ManipulationDeltaEvent, value); } }
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted { add { AddHandler(ManipulationCompletedEvent, value, false); } remove { RemoveHandler(ManipulationCompletedEvent, value); } }
        public event RoutedEventHandler GotFocus { add { AddHandler(GotFocusEvent, value, false); } remove { RemoveHandler(GotFocusEvent, value); } }
        public event RoutedEventHandler LostFocus { add { AddHandler(LostFocusEvent, value, false); } remove { RemoveHandler(LostFocusEvent, value); } }

        // ---- input raised by the shell (points in this element's coordinates; null = its centre) ----
        Point Root(Point? local) { return LocalToRoot().Transform(local ?? new Point(actualWidth / 2, actualHeight / 2)); }

        internal void RaiseMouse(RoutedEvent ev, Point? p = null)
        {
            var e = ev == MouseLeftButtonDownEvent || ev == MouseLeftButtonUpEvent ? new MouseButtonEventArgs() : new MouseEventArgs();
            e.rootPoint = Root(p);
            RaiseEvent(ev, e);
        }

        internal void RaiseGesture(RoutedEvent ev, Point? p = null) { RaiseEvent(ev, new GestureEventArgs { rootPoint = Root(p) }); }

        /// <summary>A tap: the touch as a one-point drag (its MouseLeftButtonUp: buttons click, toggles toggle, list items
        /// select; ManipulationStarted and ManipulationCompleted), then Tap.</summary>
        internal void RaiseTap(Point? p = null)
        {
            RaiseDrag(p == null ? null : new[] { p.Value });
            RaiseGesture(TapEvent, p);
        }

        internal void RaiseHold(Point? p = null) { RaiseMouse(MouseLeftButtonDownEvent, p); RaiseGesture(HoldEvent, p); RaiseMouse(MouseLeftButtonUpEvent, p); }

        /// <summary>A one-finger drag through points: mouse enter/down/move/up/leave with ManipulationStarted/Delta/Completed
        /// (deltas in root units); <paramref name="step"/> is told of each point as the finger reaches it (0: down; the
        /// point count: lifted), for the gestures that come with the same touch.</summary>
        internal void RaiseDrag(Point[] path, Action<int> step = null)
        {
            var pts = (path == null || path.Length == 0 ? new Point?[] { null } : path.Select(x => (Point?)x)).Select(Root).ToArray();
            Point first = pts[0], last = first;
            RaiseEntered(MouseEnterEvent, first);
            RaiseMouse(MouseLeftButtonDownEvent, RootToLocal(first));
            RaiseEvent(ManipulationStartedEvent, new ManipulationStartedEventArgs { ManipulationContainer = this, ManipulationOrigin = RootToLocal(first) });
            step?.Invoke(0);
            for (int i = 1; i < pts.Length; i++)
            {
                Point p = pts[i];
                RaiseMouse(MouseMoveEvent, RootToLocal(p));
                step?.Invoke(i);
                RaiseEvent(ManipulationDeltaEvent, new ManipulationDeltaEventArgs
                {
                    ManipulationContainer = this, ManipulationOrigin = RootToLocal(p),
                    DeltaManipulation = new ManipulationDelta { Translation = new Point(p.X - last.X, p.Y - last.Y) },
                    CumulativeManipulation = new ManipulationDelta { Translation = new Point(p.X - first.X, p.Y - first.Y) },
                });
                last = p;
            }
            RaiseMouse(MouseLeftButtonUpEvent, RootToLocal(last));
            RaiseEntered(MouseLeaveEvent, last);
            step?.Invoke(pts.Length);
            RaiseEvent(ManipulationCompletedEvent, new ManipulationCompletedEventArgs
            {
                ManipulationContainer = this, ManipulationOrigin = RootToLocal(last),
                TotalManipulation = new ManipulationDelta { Translation = new Point(last.X - first.X, last.Y - first.Y) },
            });
        }

        /// <summary>The finger touching down enters this element and those it lies in (MouseEnter on each); lifted, it leaves them (MouseLeave).</summary>
        void RaiseEntered(RoutedEvent ev, Point root)
        {
            for (UIElement el = this; el != null; el = el.parent as UIElement) el.RaiseEvent(ev, new MouseEventArgs { rootPoint = root });
        }

        /// <summary>A two-finger pinch about a point through the given cumulative scales (e.g. 1.2, 1.5); the first
        /// finger's touch also raises MouseLeftButtonDown and, lifted, MouseLeftButtonUp.</summary>
        internal void RaisePinch(Point? center, params double[] scales)
        {
            var origin = center ?? new Point(actualWidth / 2, actualHeight / 2);
            RaiseMouse(MouseLeftButtonDownEvent, origin);
            RaiseEvent(ManipulationStartedEvent, new ManipulationStartedEventArgs { ManipulationContainer = this, ManipulationOrigin = origin });
            double prev = 1;
            foreach (var s in scales)
            {
                // Both contacts sit on the origin at every step, so the pinch carries no distance
                // between fingers. On the phone the two contacts are the real finger positions.
                var pts = new PinchContactPoints { PrimaryContact = origin, SecondaryContact = origin };
                RaiseEvent(ManipulationDeltaEvent, new ManipulationDeltaEventArgs
                {
                    ManipulationContainer = this, ManipulationOrigin = origin,
                    DeltaManipulation = new ManipulationDelta { Scale = new Point(s / prev, s / prev) },
                    CumulativeManipulation = new ManipulationDelta { Scale = new Point(s, s) },
                    PinchManipulation = new PinchManipulation { Original = pts, Current = pts, DeltaScale = s / prev, CumulativeScale = s },
                });
                prev = s;
            }
            RaiseMouse(MouseLeftButtonUpEvent, origin);
            RaiseEvent(ManipulationCompletedEvent, new ManipulationCompletedEventArgs
            {
                ManipulationContainer = this, ManipulationOrigin = origin, TotalManipulation = new ManipulationDelta { Scale = new Point(prev, prev) },
            });
        }
    }
}
