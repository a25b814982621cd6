// Stand-in for Silverlight's System.Windows.Input event arguments (phone platform stand-in): gestures (Tap/DoubleTap/
// Hold), mouse, manipulations with pinch. Positions are kept in root coordinates and mapped to any element.
namespace System.Windows.Input
{
    public partial class MouseEventArgs : RoutedEventArgs
    {
        internal Point rootPoint;
        public Point GetPosition(UIElement relativeTo) { return relativeTo == null ? rootPoint : relativeTo.RootToLocal(rootPoint); }
    }

    public partial class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public partial class GestureEventArgs : RoutedEventArgs
    {
        internal Point rootPoint;
        public bool Handled { get { return handled; } set { handled = value; } }
        public Point GetPosition(UIElement relativeTo) { return relativeTo == null ? rootPoint : relativeTo.RootToLocal(rootPoint); }
    }

    public sealed partial class ManipulationDelta
    {
        public Point Translation { get; internal set; }
        public Point Scale { get; internal set; } = new Point(1, 1);
    }

    public sealed partial class PinchContactPoints
    {
        public Point PrimaryContact { get; internal set; }
        public Point SecondaryContact { get; internal set; }
        public Point Center { get { return new Point((PrimaryContact.X + SecondaryContact.X) / 2, (PrimaryContact.Y + SecondaryContact.Y) / 2); } }
    }

    public sealed partial class PinchManipulation
    {
        public PinchContactPoints Original { get; internal set; }
        public PinchContactPoints Current { get; internal set; }
        public double DeltaScale { get; internal set; } = 1;
        public double CumulativeScale { get; internal set; } = 1;
    }

    public sealed partial class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public UIElement ManipulationContainer { get; internal set; }
        public Point ManipulationOrigin { get; internal set; }
    }

    public sealed partial class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public UIElement ManipulationContainer { get; internal set; }
        public Point ManipulationOrigin { get; internal set; }
        public ManipulationDelta DeltaManipulation { get; internal set; } = new ManipulationDelta();
        public ManipulationDelta CumulativeManipulation { get; internal set; } = new ManipulationDelta();
        public PinchManipulation PinchManipulation { get; internal set; }
    }

    public sealed partial class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public UIElement ManipulationContainer { get; internal set; }
        public Point ManipulationOrigin { get; internal set; }
        public ManipulationDelta TotalManipulation { get; internal set; } = new ManipulationDelta();
    }
}
