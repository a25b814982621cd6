/*
 * Adds a value tip to a Slider. Once the template is applied, a bordered text box is inserted into
 * the "HorizontalTemplate" grid. Its text is bound to Value through an integer converter, and its
 * RenderTransform is bound to the thumb element's so the tip follows the thumb. The tip shows on
 * left mouse down and collapses when the mouse leaves. TreeHelpers walks visual parents upward.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace pritavo.UserControls
{
    internal static class TreeHelpers
    {
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            // Starting from the parent excludes the node itself; the walk stops at the first
            // parent that is null or not a FrameworkElement, since the `as` cast yields null.
            node = node.GetVisualParent();
            while (node != null)
            {
                yield return node;
                node = node.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }

    public class ValueTipVisbleSlider : Slider
    {
        private Border txtContainer;
        public override void OnApplyTemplate()
        {
            // Template parts only exist after the base call, so the tip must be built after it.
            base.OnApplyTemplate();

            InitValueTip();
            InitEvent();         
        }

        private void InitEvent()
        {
            this.MouseLeave += new MouseEventHandler(ValueTipVisbleSlider_MouseLeave);
            // Passing true makes this handler run even when a template part has already marked the
            // mouse-down event handled, which a plain += subscription would miss.
            this.AddHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ValueTipVisbleSlider_MouseDown), true);          
        }

        private void InitValueTip()
        {
            // The template must contain a Grid with this name, otherwise the Children.Add below
            // throws on null.
            Grid horizontalTemplate = this.GetTemplateChild("HorizontalTemplate") as Grid;
            TextBlock txt = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            };
            txtContainer = new Border()
            {
                Width = 35,
                Height = 35,
                Visibility = Visibility.Collapsed,
                Background = new SolidColorBrush(Colors.White),
                BorderBrush = new SolidColorBrush(Colors.Gray),
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(5),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(-10, -70, 0, 0),            
            };
            horizontalTemplate.Children.Add(txtContainer);
            txtContainer.Child = txt;

            Binding textBlockBinding = new Binding("Value")
            {
                Source = this,
                Converter = new SliderValueToTextTipConverter()
            };
            txt.SetBinding(TextBlock.TextProperty, textBlockBinding);



            // Sharing the thumb's transform moves the left-aligned tip by the same offset as the
            // thumb.
            FrameworkElement thumbElement = this.GetTemplateChild("HorizontalCenterElement") as FrameworkElement;
            Binding binding = new Binding("RenderTransform")
            {
                Source = thumbElement
            };
            txtContainer.SetBinding(Border.RenderTransformProperty, binding);
        }
        void ValueTipVisbleSlider_MouseDown(object sender, MouseEventArgs e)
        {
            txtContainer.Visibility = Visibility.Visible;
        }

        void ValueTipVisbleSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            txtContainer.Visibility = Visibility.Collapsed;
        }

    }

    public class SliderValueToTextTipConverter : IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 on a double rounds half to even, so a Value of 2.5 shows "2" and 3.5
            // shows "4".
            return global::System.Convert.ToInt32(value).ToString();
        }

        public object ConvertBack(object value,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The converter supports one-way bindings only, as used above.
            throw new NotImplementedException();
        }

        #endregion
    }

}
