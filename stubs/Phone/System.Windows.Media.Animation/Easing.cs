// Stand-in for Silverlight's easing functions in System.Windows.Media.Animation: IEasingFunction,
// EasingFunctionBase, EasingMode, CubicEase, BackEase, CircleEase (phone platform stand-in).
namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public interface IEasingFunction { double Ease(double normalizedTime); }

    public abstract partial class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public static readonly DependencyProperty EasingModeProperty = DependencyProperty.Register("EasingMode", typeof(EasingMode), typeof(EasingFunctionBase), new PropertyMetadata(EasingMode.EaseOut));
        public EasingMode EasingMode { get { return (EasingMode)GetValue(EasingModeProperty); } set { SetValue(EasingModeProperty, value); } }

        public double Ease(double t)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn: return EaseInCore(t);
                case EasingMode.EaseOut: return 1 - EaseInCore(1 - t);
                default: return t < 0.5 ? EaseInCore(2 * t) / 2 : 1 - EaseInCore(2 - 2 * t) / 2;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }

    public partial class CubicEase : EasingFunctionBase
    {
        protected override double EaseInCore(double t) { return t * t * t; }
    }

    public partial class CircleEase : EasingFunctionBase
    {
        protected override double EaseInCore(double t) { t = Math.Max(0, Math.Min(1, t)); return 1 - Math.Sqrt(1 - t * t); }
    }

    public partial class BackEase : EasingFunctionBase
    {
        public static readonly DependencyProperty AmplitudeProperty = DependencyProperty.Register("Amplitude", typeof(double), typeof(BackEase), new PropertyMetadata(1.0));
        public double Amplitude { get { return (double)GetValue(AmplitudeProperty); } set { SetValue(AmplitudeProperty, value); } }
        protected override double EaseInCore(double t) { return t * t * t - t * Math.Max(0, Amplitude) * Math.Sin(Math.PI * t); }
    }
}
