/*
 * Turns a bool flag into a brush for binding, white when true and gray when false; only one-way
 * use works, as converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace pritavo.UserControls
{
    public class EnableToBGColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes this cast throw.
            var isEnable = (bool)value;

            if (isEnable)
            {
                return new SolidColorBrush(Colors.White);
            }
            else
            {
                return new SolidColorBrush(Colors.Gray);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
