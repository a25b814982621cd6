/*
 * A slider control that keeps Value, Minimum, Maximum, Orientation and InnerPartVisibility as
 * dependency properties and draws itself with a horizontal and a vertical template layout, showing
 * only one at a time. When the template is applied, the control finds named parts in both layouts.
 * It wires each layout's minus and plus repeat buttons to step Value by a hundredth of the range,
 * wires a tap target that toggles InnerPartVisibility, and forwards each inner Slider's
 * ValueChanged as its own event. Value is clamped into Minimum..Maximum by its property callback,
 * and Orientation changes switch layouts only once the template parts exist.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace pritavo.UserControls
{
    /// <summary>
    /// Raises PropertyChanged only from the CLR setters of Value, Maximum and Minimum, next to the
    /// dependency property system.
    /// </summary>
    public class TransparentSlider: Control,INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to 0, and every change passes through the static OnValueChanged, which clamps
        /// it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Double), typeof(TransparentSlider), new PropertyMetadata(0d, OnValueChanged));

        /// <summary>
        /// Upper bound, default 10. It has no change callback, so Value is checked against it only
        /// when Value itself next changes.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(Double), typeof(TransparentSlider), new PropertyMetadata(10d));

        /// <summary>
        /// Lower bound, default 0. Like Maximum, it has no change callback.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(Double), typeof(TransparentSlider), new PropertyMetadata(0d));

        /// <summary>
        /// Starts Horizontal, and its callback switches which layout is visible.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(TransparentSlider),
                                        new PropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        /// <summary>
        /// Starts Collapsed and is toggled by tapping either layout's switch part.
        /// </summary>
        public static readonly DependencyProperty InnerPartVisibilityProperty =
            DependencyProperty.Register("InnerPartVisibility", typeof(Visibility), typeof(TransparentSlider),
                                        new PropertyMetadata(Visibility.Collapsed));
        public TransparentSlider()
        {
            // Makes the platform apply the default style, and with it the template, registered for
            // this type.
            DefaultStyleKey = typeof (TransparentSlider);
        }

        /// <summary>
        /// Roots of the two layouts. They stay null until OnApplyTemplate runs, which
        /// OnOrientationChanged checks before switching.
        /// </summary>
        private UIElement HorizontalTemplate;
        private UIElement VerticalTemplate;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply every named part used here. A missing part leaves null, and
            // the cast or event subscription that follows throws.
            HorizontalTemplate = GetTemplateChild("HorizontalTemplate") as UIElement;
            VerticalTemplate = GetTemplateChild("VerticalTemplate") as UIElement;
            // Plain bindings inside the template resolve against the control's own properties,
            // while the control itself keeps its parent's DataContext for the consumer's bindings.
            ((FrameworkElement)HorizontalTemplate).DataContext = this;
            ((FrameworkElement)VerticalTemplate).DataContext = this;

            // Both layouts are wired in full, since switching orientation only changes visibility
            // and either layout may become the visible one.
            var horizontalSlider = GetTemplateChild("HorizontalTransparentSliderInner") as Slider;
            var horizontalMinusBtn = GetTemplateChild("HorizontalMinusRepeatButton") as RepeatButton;
            var horizontalPlusBtn = GetTemplateChild("HorizontalPlusRepeatButton") as RepeatButton;
            UIElement horizontalInnerPartSwitch = GetTemplateChild("HorizontalInnerPartSwitch") as UIElement;

            var verticalSlider = GetTemplateChild("VerticalTransparentSliderInner") as Slider;
            var verticalMinusBtn = GetTemplateChild("VerticalMinusRepeatButton") as RepeatButton;
            var verticalPlusBtn = GetTemplateChild("VerticalPlusRepeatButton") as RepeatButton;
            UIElement verticalInnerPartSwitch = GetTemplateChild("VerticalInnerPartSwitch") as UIElement;

            // The step is one percent of the range, computed once when the template is applied.
            // With the defaults 0 and 10 it is 0.1, so a plus click at Value 9.95 gives 10.05,
            // which clamps to 10.
            double valueChangedRate = (Maximum - Minimum) / 100;

            horizontalMinusBtn.Click += (s, e) =>
            {
                // A click at or below Minimum does nothing. Otherwise the step is taken and the
                // result is clamped at Minimum.
                if(Value > Minimum)
                {
                    double targetValue = Value - valueChangedRate;
                    Value = targetValue < Minimum ? Minimum : targetValue;
                }
            };

            horizontalPlusBtn.Click += (s, e) =>
            {
                // Mirrors the minus button: nothing happens at or above Maximum, and any overshoot
                // clamps at Maximum.
                if(Value < Maximum)
                {
                    double targetValue = Value + valueChangedRate;
                    Value = targetValue > Maximum ? Maximum : targetValue;
                }
            };

            // The vertical buttons step exactly as the horizontal ones, so both layouts behave
            // alike.
            verticalMinusBtn.Click += (s, e) =>
            {
                if(Value > Minimum)
                {
                    double targetValue = Value - valueChangedRate;
                    Value = targetValue < Minimum ? Minimum : targetValue;
                }
            };

            verticalPlusBtn.Click += (s, e) =>
            {
                if(Value < Maximum)
                {
                    double targetValue = Value + valueChangedRate;
                    Value = targetValue > Maximum ? Maximum : targetValue;
                }
            };

            // One handler serves both layouts' switch parts. It flips InnerPartVisibility between
            // Visible and Collapsed, then reports the new value through
            // InnerPartVisibilityChanged.
            EventHandler<GestureEventArgs> switchInnerPartEventHandler = (s,e) =>
                {
                    InnerPartVisibility = InnerPartVisibility == Visibility.Visible
                                              ? Visibility.Collapsed
                                              : Visibility.Visible;
                    // Copying the delegate to a local means a handler removed between the null
                    // check and the call cannot leave null to invoke.
                    var handler = InnerPartVisibilityChanged;
                    if (handler != null)
                        handler(this, InnerPartVisibility);
                };

            horizontalInnerPartSwitch.Tap += switchInnerPartEventHandler;
            verticalInnerPartSwitch.Tap += switchInnerPartEventHandler;

            //rise event

            horizontalSlider.ValueChanged += OnValueChanged;
            // Both inner sliders feed the same forwarding method, so subscribers cannot tell which
            // layout raised a change.
            verticalSlider.ValueChanged += OnValueChanged;

            // Applies any Orientation set before the template existed, since OnOrientationChanged
            // skipped it then.
            ChangeOrientation(Orientation);
        }

        /// <summary>
        /// Re-raises an inner slider's change with this control as sender, passing the inner
        /// slider's event args on unchanged.
        /// </summary>
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var handler = ValueChanged;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        /// <summary>
        /// Carries the visibility that results after a tap has toggled it.
        /// </summary>
        public event EventHandler<Visibility> InnerPartVisibilityChanged;

        public Double Value
        {
            get { return (Double)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                // Fires on every set through this setter, even for an unchanged value. A clamp
                // inside the property callback runs this setter again first, so one out-of-range
                // assignment fires the event twice.
                RaisePropertyChangedByName("Value");
            }
        }

        public Double Maximum
        {
            get { return (Double)GetValue(MaximumProperty); }
            set
            {
                SetValue(MaximumProperty, value);
                RaisePropertyChangedByName("Maximum");
            }
        }

        public Double Minimum
        {
            get { return (Double)GetValue(MinimumProperty); }
            set
            {
                SetValue(MinimumProperty, value);
                RaisePropertyChangedByName("Minimum");
            }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            // Unlike the Value, Maximum and Minimum setters, this one raises no PropertyChanged.
            set { SetValue(OrientationProperty, value); }
        }

        public Visibility InnerPartVisibility
        {
            get { return (Visibility)GetValue(InnerPartVisibilityProperty); }
            set
            {
                // This setter raises no PropertyChanged either. Taps report the change through
                // InnerPartVisibilityChanged.
                SetValue(InnerPartVisibilityProperty, value);
            }
        }

        private static void OnInnerPartVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps Value inside Minimum..Maximum. Assigning Value here re-enters this callback once
        /// with an in-range value, which ends the loop. If Minimum exceeds Maximum, Value ends at
        /// Maximum, the lower of the two, so the re-entry changes nothing.
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered only on this type, so the sender is a TransparentSlider.
            var slider = sender as TransparentSlider;
            // With Minimum 0 and Maximum 10, a Value of -3 becomes 0 and a Value of 12 becomes 10.
            if (slider.Value < slider.Minimum)
            {
                slider.Value = Math.Min(slider.Minimum, slider.Maximum);
            }
            if(slider.Value > slider.Maximum)
            {
                slider.Value = slider.Maximum;
            }
        }

        private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var slider = sender as TransparentSlider;
            // Before the template is applied these fields are null, and OnApplyTemplate calls
            // ChangeOrientation itself afterwards.
            if (slider.HorizontalTemplate != null && slider.VerticalTemplate != null)
                slider.ChangeOrientation((Orientation)e.NewValue);
        }

        /// <summary>
        /// Any value other than Vertical shows the horizontal layout.
        /// </summary>
        private void ChangeOrientation(Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
            {
                HorizontalTemplate.Visibility = Visibility.Collapsed;
                VerticalTemplate.Visibility = Visibility.Visible;
            }
            else
            {
                HorizontalTemplate.Visibility = Visibility.Visible;
                VerticalTemplate.Visibility = Visibility.Collapsed;
            }
        }

        private void RaisePropertyChangedByName(string propertyName)
        {
            // With no subscribers, no event args are allocated.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
