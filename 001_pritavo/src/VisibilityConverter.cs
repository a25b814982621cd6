/*
 * Shows an element only for the category with ID 1005.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace pritavo
{ 
   public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// value.ToString() makes a null value throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
             if ("1005"== value.ToString())
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Throws, so it only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           
            throw new NotImplementedException();
        }
    }  
}
