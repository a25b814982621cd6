/*
 * Turns a Slider into GradeCount evenly spaced stops, drawn as a row of circles that grow in size
 * inside the template canvas "BackgroundControlsCanvas". Releasing the left button snaps Value to
 * the nearest stop and assigns Grade, whose setter moves Value onto that stop and raises
 * SelectionChanged. A change to GradeCount or any diameter property rebuilds the circles and
 * resyncs Value without raising the event. While loaded, the control switches off XNA TouchPanel
 * gestures and restores the saved set on Unloaded.
 */
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace pritavo.UserControls
{
    /// <summary>
    /// A slider with hierachic layout.
    /// </summary>
    public class HierarchicSlider : Slider
    {
        /// <summary>
        /// The constructor applies DEFAULTMINWIDTH and DEFAULTMINHEIGHT as Width and Height, and
        /// the stop spacing in ResetHierarchicBackground is derived from Width.
        /// </summary>
        private const int DEFAULTGRADECOUNT = 5;
        private const double DEFAULTMININTERNALDIAMETER = 6;
        private const double DEFAULTMAXINTERNALDIAMETER = 15;
        private const double DEFAULTMINEXTERNALDIAMETER = 12;
        private const double DEFAULTMAXEXTERNALDIAMETER = 21;
        private const double DEFAULTMINWIDTH = 201;
        private const double DEFAULTMINHEIGHT = 50;

        /// <summary>
        /// Holds the static XNA gesture setting, saved on Loaded and put back on Unloaded unless
        /// another slider has put its own back already.
        /// </summary>
        private GestureType prevGestureType;

        /// <summary>
        /// 表示滑块上的刻读数量
        /// </summary>
        public static readonly DependencyProperty GradeCountProperty =
            DependencyProperty.Register("GradeCount", typeof(int), typeof(HierarchicSlider),
            new PropertyMetadata(DEFAULTGRADECOUNT, OnHierarchicPropertyChanged));
        /// <summary>
        /// Every step calculation divides by GradeCount - 1, so it needs to be at least 2 for the
        /// spacing to be finite.
        /// </summary>
        public int GradeCount
        {
            get { return (int)GetValue(GradeCountProperty); }
            set { SetValue(GradeCountProperty, value); }
        }

        /// <summary>
        /// 表示滑块上所选中的手绘点索引
        /// </summary>
        public static readonly DependencyProperty GradeProperty =
            DependencyProperty.Register("Grade", typeof(int), typeof(HierarchicSlider),
            new PropertyMetadata(1, OnGradePropertyChanged));
        /// <summary>
        /// Only this CLR setter snaps Value and raises SelectionChanged. A direct SetValue on
        /// GradeProperty, as bindings and styles use, changes just the number, because
        /// OnGradePropertyChanged does nothing.
        /// </summary>
        public int Grade
        {
            get { return (int)GetValue(GradeProperty); }
            set
            {
                SetValue(GradeProperty, value);
                ResetSliderValue(value, false);
            }
        }

        private static void OnGradePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 表示手绘点内部的最小直径
        /// </summary>
        protected static readonly DependencyProperty MinInternalDiameterProperty =
            DependencyProperty.Register("MinInternalDiameter", typeof(double), typeof(HierarchicSlider),
            new PropertyMetadata(DEFAULTMININTERNALDIAMETER, OnHierarchicPropertyChanged));
        /// <summary>
        /// Circle i gets the inner diameter MinInternalDiameter + i * (MaxInternalDiameter -
        /// MinInternalDiameter) / (GradeCount - 1), and the external pair sizes the white ring the
        /// same way.
        /// </summary>
        protected double MinInternalDiameter
        {
            get { return (double)GetValue(MinInternalDiameterProperty); }
            set { SetValue(MinInternalDiameterProperty, value); }
        }

        /// <summary>
        /// 表示手绘点内部的最大直径
        /// </summary>
        protected static readonly DependencyProperty MaxInternalDiameterProperty =
            DependencyProperty.Register("MaxInternalDiameter", typeof(double), typeof(HierarchicSlider),
            new PropertyMetadata(DEFAULTMAXINTERNALDIAMETER, OnHierarchicPropertyChanged));
        protected double MaxInternalDiameter
        {
            get { return (double)GetValue(MaxInternalDiameterProperty); }
            set { SetValue(MaxInternalDiameterProperty, value); }
        }

        /// <summary>
        /// 表示手绘点外部的最小直径
        /// </summary>
        protected static readonly DependencyProperty MinExternalDiameterProperty =
            DependencyProperty.Register("MinExternalDiameter", typeof(double), typeof(HierarchicSlider),
            new PropertyMetadata(DEFAULTMINEXTERNALDIAMETER, OnHierarchicPropertyChanged));
        protected double MinExternalDiameter
        {
            get { return (double)GetValue(MinExternalDiameterProperty); }
            set { SetValue(MinExternalDiameterProperty, value); }
        }

        /// <summary>
        /// 表示手绘点外部的最大的直径
        /// </summary>
        protected static readonly DependencyProperty MaxExternalDiameterProperty =
            DependencyProperty.Register("MaxExternalDiameter", typeof(double), typeof(HierarchicSlider),
            new PropertyMetadata(DEFAULTMAXEXTERNALDIAMETER, OnHierarchicPropertyChanged));
        protected double MaxExternalDiameter
        {
            get { return (double)GetValue(MaxExternalDiameterProperty); }
            set { SetValue(MaxExternalDiameterProperty, value); }
        }

        /// <summary>
        /// Carries the grade index and fires after each release and each Grade set, even if the
        /// grade is unchanged, but not on the resync done by ResetHierarchicBackground.
        /// </summary>
        public event EventHandler<int> SelectionChanged;
        /// <summary>
        /// Raised for every left-button press on the slider, including presses already handled
        /// inside it.
        /// </summary>
        public event MouseButtonEventHandler MouseLeftButtonDownEx;

        public HierarchicSlider()
        {
            this.DefaultStyleKey = typeof(HierarchicSlider);
            this.Width = DEFAULTMINWIDTH;
            this.Height = DEFAULTMINHEIGHT;

            this.Loaded += HierarchicSlider_Loaded;
            this.Unloaded += new RoutedEventHandler(HierarchicSlider_Unloaded);
        }

        /// <summary>
        /// Restores the saved gestures only while they are still None, so a set that other code
        /// chose after this slider loaded is kept.
        /// </summary>
        void HierarchicSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            if (TouchPanel.EnabledGestures == GestureType.None)
            {
                TouchPanel.EnabledGestures = prevGestureType;
            }
        }

        void HierarchicSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded overwrites the saved value with whatever is enabled at that moment.
            prevGestureType = TouchPanel.EnabledGestures;
            TouchPanel.EnabledGestures = GestureType.None;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The canvas part exists only from here on, so this is where the circles are first
            // built.
            ResetHierarchicBackground();

            this.MouseLeftButtonUp += new MouseButtonEventHandler(HierarchicSlider_MouseLeftButtonUp);
            // handledEventsToo is true, so the handler still runs when a part inside the slider
            // has already marked the press handled.
            this.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HierarchicSlider_MouseLeftButtonDown), true);
        }

        void HierarchicSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseLeftButtonDownEx != null)
                MouseLeftButtonDownEx(sender, e);
        }

        void HierarchicSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ExcuteSelection();
        }

        private static void OnHierarchicPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as HierarchicSlider).ResetHierarchicBackground();
        }

        private void ExcuteSelection()
        {
            // With Minimum 0, Maximum 100 and GradeCount 5, the stops are 0, 25, 50, 75 and 100.
            // For Value 60 the first stop above it is 75; 15 is more than 10, so Value becomes 50
            // and the grade is 2. A tie such as 62.5 goes to the upper stop.
            double increment = (Maximum - Minimum) / (GradeCount - 1);
            int grade = 0;
            for (int i = 0; i < GradeCount; i++)
            {
                double sliderValue = i * increment + Minimum;
                if (Value < sliderValue)
                {
                    double preSliderValue = (i - 1) * increment + Minimum;
                    if (sliderValue - Value > Value - preSliderValue)
                    {
                        Value = preSliderValue;
                        grade = i - 1;
                        break;
                    }
                    else
                    {
                        Value = sliderValue;
                        grade = i;
                        break;
                    }
                }
                else if (Value == sliderValue)
                {
                    grade = i;
                    break;
                }
            }
            // Goes through the Grade setter, which writes Value again and raises SelectionChanged.
            Grade = grade;
        }

        private void ResetSliderValue(int grade, bool isFirstInit)
        {
            // A grade above the last stop leaves Value untouched here.
            if (grade > GradeCount - 1)
                return;
            SetValue(GradeProperty, grade);
            double increment = (Maximum - Minimum) / (GradeCount - 1);
            // For grade 2 of 5 stops over 0 to 100, the step is 25, so Value becomes 50.
            Value = grade * increment + Minimum;
            // isFirstInit is true only for the resync from ResetHierarchicBackground, which keeps
            // a rebuild from raising SelectionChanged.
            if (!isFirstInit)
                if (SelectionChanged != null)
                    SelectionChanged(this, grade);
        }

        private void ResetHierarchicBackground()
        {
            Canvas panel = this.GetTemplateChild("BackgroundControlsCanvas") as Canvas;
            // Property callbacks can run before the template is applied; they return here, and
            // OnApplyTemplate builds the circles later.
            if (panel == null)
                return;
            panel.Children.Clear();

            // With the defaults, the inner diameters run 6, 8.25, 10.5, 12.75, 15 and the outer
            // ones 12 to 21 in the same 2.25 steps. centerIncrement = (201 - 10.5 - 6 - 28) / 4 =
            // 39.125.
            double internalIncrement = (MaxInternalDiameter - MinInternalDiameter) / (GradeCount - 1);
            double externalIncrement = (MaxExternalDiameter - MinExternalDiameter) / (GradeCount - 1);
            double centerIncrement = (this.Width - MaxExternalDiameter / 2 - MinExternalDiameter / 2 - 28) / (GradeCount - 1);

            for (int i = 0; i < GradeCount; i++)
                panel.Children.Add(GetBackgroundItem(i, internalIncrement, externalIncrement, centerIncrement));

            // The canvas is as tall as the largest outer circle, so every circle fits vertically.
            panel.Height = MaxExternalDiameter;
            // Moves Value onto the current Grade's stop, since a new GradeCount shifts where the
            // stops lie.
            ResetSliderValue(Grade, true);
        }

        private Grid GetBackgroundItem(int index, double internalIncrement, double externalIncrement, double centerIncrement)
        {
            Grid grid = new Grid();
            Ellipse internalShape = new Ellipse
            {
                Fill = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170)),
                Width = MinInternalDiameter + internalIncrement * index,
                Height = MinInternalDiameter + internalIncrement * index
            };

            Ellipse externalShape = new Ellipse
            {
                Fill = new SolidColorBrush(Colors.White),
                Width = MinExternalDiameter + externalIncrement * index,
                Height = MinExternalDiameter + externalIncrement * index
            };

            // The white ring goes in first so the grey dot, added second, is drawn on top of it.
            grid.Children.Add(externalShape);
            grid.Children.Add(internalShape);

            // Puts circle i's centre at centerIncrement * i + MinExternalDiameter / 2 and centres
            // it vertically in the canvas, 1 higher. With the defaults, circle 4 gets a left of
            // 156.5 + 6 - 10.5 = 152 and a top of -1.
            grid.Margin = new Thickness(centerIncrement * index + MinExternalDiameter / 2 - externalShape.Width / 2,
                                        (MaxExternalDiameter - externalShape.Height) / 2 - 1,
                                        0,0);
            return grid;
        }
    }
}
