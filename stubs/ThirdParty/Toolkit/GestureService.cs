// Stand-in for the Windows Phone Toolkit's gesture support (Microsoft.Phone.Controls.GestureService,
// GestureListener and the gesture event args). Touches come from the shell through the internal
// GestureService.Tap/DoubleTap/DragStep/Pinch methods (and Raise, for its Hold); events bubble from the touched
// element up through its ancestors' listeners until one marks them Handled, as in the toolkit.
using System;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public static partial class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));

        /// <summary>The element's listener, made on first use.</summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var l = obj.GetValue(GestureListenerProperty) as GestureListener;
            if (l == null) obj.SetValue(GestureListenerProperty, l = new GestureListener());
            return l;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value) { obj.SetValue(GestureListenerProperty, value); }

        /// <summary>Raises one event on the listeners of <paramref name="source"/> and its ancestors (sender = the listener's element).</summary>
        internal static void Raise<T>(UIElement source, Func<GestureListener, EventHandler<T>> handler, T args) where T : GestureEventArgs
        {
            args.OriginalSource = source;
            for (DependencyObject d = source; d != null && !args.Handled; d = VisualTreeHelper.GetParent(d))
                if (d.GetValue(GestureListenerProperty) is GestureListener l) handler(l)?.Invoke(d, args);
        }

        // Positions are in the touched element's coordinates.
        internal static void Tap(UIElement source, Point p)
        {
            Raise(source, l => l.TapHandler, new GestureEventArgs(source, p));
            Raise(source, l => l.GestureCompletedHandler, new GestureEventArgs(source, p));
        }

        internal static void DoubleTap(UIElement source, Point p)
        {
            Raise(source, l => l.DoubleTapHandler, new GestureEventArgs(source, p));
            Raise(source, l => l.GestureCompletedHandler, new GestureEventArgs(source, p));
        }

        /// <summary>The drag for point <paramref name="i"/> of a finger's path over <paramref name="seconds"/> (0: the finger goes
        /// down, the point count: it lifts), raised on the touched element with positions taken on <paramref name="screen"/>
        /// (they follow the screen, not a moved element); a flick (velocity over 1000 px/s, as the toolkit's threshold) also raises Flick.</summary>
        internal static void DragStep(UIElement source, UIElement screen, Point[] path, int i, double seconds)
        {
            Point from = path[0], to = path[path.Length - 1];
            if (i == 0)
            {
                Raise(source, l => l.DragStartedHandler, new DragStartedGestureEventArgs(screen, from));
                return;
            }
            if (i < path.Length)
            {
                Raise(source, l => l.DragDeltaHandler, new DragDeltaGestureEventArgs(screen, path[i]) { HorizontalChange = path[i].X - path[i - 1].X, VerticalChange = path[i].Y - path[i - 1].Y });
                return;
            }
            double vx = (to.X - from.X) / seconds, vy = (to.Y - from.Y) / seconds;
            if (Math.Sqrt(vx * vx + vy * vy) > 1000)
                Raise(source, l => l.FlickHandler, new FlickGestureEventArgs(screen, to) { HorizontalVelocity = vx, VerticalVelocity = vy });
            Raise(source, l => l.DragCompletedHandler, new DragCompletedGestureEventArgs(screen, to) { HorizontalVelocity = vx, VerticalVelocity = vy });
            Raise(source, l => l.GestureCompletedHandler, new GestureEventArgs(screen, to));
        }

        /// <summary>Two fingers moving from (a0, b0) to (a1, b1) in <paramref name="steps"/> moves.</summary>
        internal static void Pinch(UIElement source, Point a0, Point b0, Point a1, Point b1, int steps = 5)
        {
            steps = Math.Max(1, steps);
            double d0 = Dist(a0, b0), ang0 = Angle(a0, b0);
            Raise(source, l => l.PinchStartedHandler, new PinchStartedGestureEventArgs(source, a0, b0));
            PinchGestureEventArgs last = null;
            for (int i = 1; i <= steps; i++)
            {
                double t = (double)i / steps;
                Point a = Lerp(a0, a1, t), b = Lerp(b0, b1, t);
                last = new PinchGestureEventArgs(source, a, b) { DistanceRatio = d0 == 0 ? 1 : Dist(a, b) / d0, TotalAngleDelta = Angle(a, b) - ang0 };
                Raise(source, l => l.PinchDeltaHandler, last);
            }
            Raise(source, l => l.PinchCompletedHandler, new PinchGestureEventArgs(source, a1, b1) { DistanceRatio = last.DistanceRatio, TotalAngleDelta = last.TotalAngleDelta });
            Raise(source, l => l.GestureCompletedHandler, new GestureEventArgs(source, a1));
        }

        static Point Lerp(Point a, Point b, double t) { return new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t); }
        static double Dist(Point a, Point b) { return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)); }
        static double Angle(Point a, Point b) { return Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI; }
    }

    public partial class GestureListener : DependencyObject
    {
        /// <summary>
        /// This listener has only these events; the toolkit's listener also has GestureBegin, which
        /// this stub neither declares nor raises.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tap { add { TapHandler += value; } remove { TapHandler -= value; } }
        public event EventHandler<GestureEventArgs> DoubleTap { add { DoubleTapHandler += value; } remove { DoubleTapHandler -= value; } }
        public event EventHandler<GestureEventArgs> Hold { add { HoldHandler += value; } remove { HoldHandler -= value; } }
        public event EventHandler<GestureEventArgs> GestureCompleted { add { GestureCompletedHandler += value; } remove { GestureCompletedHandler -= value; } }
        public event EventHandler<DragStartedGestureEventArgs> DragStarted { add { DragStartedHandler += value; } remove { DragStartedHandler -= value; } }
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta { add { DragDeltaHandler += value; } remove { DragDeltaHandler -= value; } }
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted { add { DragCompletedHandler += value; } remove { DragCompletedHandler -= value; } }
        public event EventHandler<FlickGestureEventArgs> Flick { add { FlickHandler += value; } remove { FlickHandler -= value; } }
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted { add { PinchStartedHandler += value; } remove { PinchStartedHandler -= value; } }
        public event EventHandler<PinchGestureEventArgs> PinchDelta { add { PinchDeltaHandler += value; } remove { PinchDeltaHandler -= value; } }
        public event EventHandler<PinchGestureEventArgs> PinchCompleted { add { PinchCompletedHandler += value; } remove { PinchCompletedHandler -= value; } }

        internal EventHandler<GestureEventArgs> TapHandler, DoubleTapHandler, HoldHandler, GestureCompletedHandler;
        internal EventHandler<DragStartedGestureEventArgs> DragStartedHandler;
        internal EventHandler<DragDeltaGestureEventArgs> DragDeltaHandler;
        internal EventHandler<DragCompletedGestureEventArgs> DragCompletedHandler;
        internal EventHandler<FlickGestureEventArgs> FlickHandler;
        internal EventHandler<PinchStartedGestureEventArgs> PinchStartedHandler;
        internal EventHandler<PinchGestureEventArgs> PinchDeltaHandler, PinchCompletedHandler;
    }

    /// <summary>The toolkit's gesture args (not System.Windows.Input.GestureEventArgs).</summary>
    public partial class GestureEventArgs : EventArgs
    {
        internal readonly UIElement Source;
        internal readonly Point[] Points;
        internal GestureEventArgs(UIElement source, params Point[] points) { Source = source; Points = points; }

        public object OriginalSource { get; internal set; }
        public bool Handled { get; set; }

        /// <summary>The (first) touch point relative to <paramref name="relativeTo"/> (null: the root).</summary>
        public Point GetPosition(UIElement relativeTo) { return At(relativeTo, 0); }

        internal Point At(UIElement relativeTo, int i)
        {
            Point p = Points[Math.Min(i, Points.Length - 1)];
            return relativeTo == Source ? p : Source.TransformToVisual(relativeTo).Transform(p);
        }
    }

    public partial class DragStartedGestureEventArgs : GestureEventArgs
    {
        internal DragStartedGestureEventArgs(UIElement source, Point p) : base(source, p) { }
    }

    public partial class DragDeltaGestureEventArgs : GestureEventArgs
    {
        /// <summary>
        /// Only the two changes are set here; the toolkit's drag delta also carries a Direction,
        /// which this stub lacks.
        /// </summary>
        internal DragDeltaGestureEventArgs(UIElement source, Point p) : base(source, p) { }
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public partial class DragCompletedGestureEventArgs : GestureEventArgs
    {
        internal DragCompletedGestureEventArgs(UIElement source, Point p) : base(source, p) { }
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }

    public partial class FlickGestureEventArgs : GestureEventArgs
    {
        /// <summary>
        /// Only the two velocities are set here; the toolkit's flick args also carry Angle and
        /// Direction, which this stub lacks.
        /// </summary>
        internal FlickGestureEventArgs(UIElement source, Point p) : base(source, p) { }
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }

    public partial class MultiTouchGestureEventArgs : GestureEventArgs
    {
        internal MultiTouchGestureEventArgs(UIElement source, Point a, Point b) : base(source, a, b) { }
        /// <summary>Touch point <paramref name="touchPointIndex"/> (0 or 1) relative to <paramref name="relativeTo"/>.</summary>
        public Point GetPosition(UIElement relativeTo, int touchPointIndex) { return At(relativeTo, touchPointIndex); }
    }

    public partial class PinchStartedGestureEventArgs : MultiTouchGestureEventArgs
    {
        internal PinchStartedGestureEventArgs(UIElement source, Point a, Point b) : base(source, a, b) { }
    }

    public partial class PinchGestureEventArgs : MultiTouchGestureEventArgs
    {
        internal PinchGestureEventArgs(UIElement source, Point a, Point b) : base(source, a, b) { }
        public double DistanceRatio { get; internal set; }
        public double TotalAngleDelta { get; internal set; }
    }
}
