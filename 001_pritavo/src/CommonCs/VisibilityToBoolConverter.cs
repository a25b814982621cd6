/*
 * Turns Visibility.Visible into true and any other visibility into false. The reverse turns true
 * into Visible and false into Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace pritavo.CommonCs
{
    public class VisibilityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility) value == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Collapsed gives false, which maps back to Collapsed.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
