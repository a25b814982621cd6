// Stand-in for Silverlight's System.Windows.Media.Animation timelines: Timeline, TimelineCollection,
// DoubleAnimation, DoubleAnimationUsingKeyFrames, the double key frames and KeyTime (phone platform
// stand-in). Each animation gives the value it ends on; Storyboard applies it.

namespace System.Windows.Media.Animation
{
    public abstract partial class Timeline : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), new PropertyMetadata(Duration.Automatic));
        public Duration Duration { get { return (Duration)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }

        /// <summary>The value the animation ends on, from the target's current value; false if it sets none.</summary>
        internal virtual bool TryGetFinalValue(object current, out object final) { final = null; return false; }
    }

    public partial class TimelineCollection : PresentationFrameworkCollection<Timeline> { }

    public partial class DoubleAnimation : Timeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(double?), typeof(DoubleAnimation), new PropertyMetadata(null));
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(double?), typeof(DoubleAnimation), new PropertyMetadata(null));
        public static readonly DependencyProperty ByProperty = DependencyProperty.Register("By", typeof(double?), typeof(DoubleAnimation), new PropertyMetadata(null));
        public static readonly DependencyProperty EasingFunctionProperty = DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(DoubleAnimation), new PropertyMetadata(null));
        public double? From { get { return (double?)GetValue(FromProperty); } set { SetValue(FromProperty, value); } }
        public double? To { get { return (double?)GetValue(ToProperty); } set { SetValue(ToProperty, value); } }
        public double? By { get { return (double?)GetValue(ByProperty); } set { SetValue(ByProperty, value); } }
        public IEasingFunction EasingFunction { get { return (IEasingFunction)GetValue(EasingFunctionProperty); } set { SetValue(EasingFunctionProperty, value); } }

        /// <summary>
        /// Gives only the value the animation ends on, with nothing in between. Silverlight instead
        /// interpolates From, To and By over Duration and shapes the curve with EasingFunction, but
        /// this stub never reads Duration or EasingFunction.
        /// </summary>
        internal override bool TryGetFinalValue(object current, out object final)
        {
            double baseValue = current == null ? 0 : Convert.ToDouble(current);
            if (To.HasValue) final = To.Value;
            else if (By.HasValue) final = (From ?? baseValue) + By.Value;
            else final = baseValue; // From alone runs from From back to the base value
            return true;
        }
    }

    public partial class DoubleAnimationUsingKeyFrames : Timeline
    {
        public static readonly DependencyProperty KeyFramesProperty = DependencyProperty.Register("KeyFrames", typeof(DoubleKeyFrameCollection), typeof(DoubleAnimationUsingKeyFrames), new PropertyMetadata(null));
        public DoubleAnimationUsingKeyFrames() { KeyFrames = new DoubleKeyFrameCollection(); }
        public DoubleKeyFrameCollection KeyFrames { get { return (DoubleKeyFrameCollection)GetValue(KeyFramesProperty); } set { SetValue(KeyFramesProperty, value); } }

        /// <summary>
        /// Gives only the Value of the frame with the latest KeyTime, and of frames with equal
        /// times the later one in the collection wins because of the &gt;= test. Unlike
        /// Silverlight, nothing is interpolated between frames over time, and an empty collection
        /// sets no value.
        /// </summary>
        internal override bool TryGetFinalValue(object current, out object final)
        {
            DoubleKeyFrame last = null;
            foreach (var f in KeyFrames) if (last == null || f.KeyTime.TimeSpan >= last.KeyTime.TimeSpan) last = f;
            final = last?.Value;
            return last != null;
        }
    }

    public abstract partial class DoubleKeyFrame : DependencyObject
    {
        public static readonly DependencyProperty KeyTimeProperty = DependencyProperty.Register("KeyTime", typeof(KeyTime), typeof(DoubleKeyFrame), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleKeyFrame), new PropertyMetadata(0.0));
        public KeyTime KeyTime { get { return (KeyTime)GetValue(KeyTimeProperty); } set { SetValue(KeyTimeProperty, value); } }
        public double Value { get { return Convert.ToDouble(GetValue(ValueProperty)); } set { SetValue(ValueProperty, value); } }
    }

    public partial class DoubleKeyFrameCollection : PresentationFrameworkCollection<DoubleKeyFrame> { }

    public partial class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public static readonly DependencyProperty EasingFunctionProperty = DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(EasingDoubleKeyFrame), new PropertyMetadata(null));
        public IEasingFunction EasingFunction { get { return (IEasingFunction)GetValue(EasingFunctionProperty); } set { SetValue(EasingFunctionProperty, value); } }
    }

    public partial class SplineDoubleKeyFrame : DoubleKeyFrame { }
    public partial class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public partial class DiscreteDoubleKeyFrame : DoubleKeyFrame { }

    public partial struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
        public static implicit operator KeyTime(TimeSpan timeSpan) { return FromTimeSpan(timeSpan); }
        public override string ToString() { return TimeSpan.ToString(); }
    }
}
