/*
 * Scales bound layout values by the shared static ConverterScale, so changing that one field
 * rescales every binding that uses this converter. Thickness and Point have their coordinates
 * multiplied, and any other value whose text parses as a number is scaled and rounded to a whole
 * number. Binding back is not supported.
 */
using System.Windows;
using System.Windows.Data;

namespace pritavo.CommonCs
{
    /// <summary>
    /// interface defined by microsoft,for data transform in the binding
    /// </summary>
    public class DataConverter : IValueConverter
    {
        //use this to define the resolution on windows phone
        public static double ConverterScale = 1;

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double scale = ConverterScale;
            if (targetType.Name == "Thickness")
            {
                Thickness t = (Thickness)value;
                // Right and Bottom become zero, so only the left and top offsets survive.
                t = new Thickness(t.Left * scale, t.Top * scale, 0, 0);
                return t;
            }
            if (targetType.Name == "Point")
            {
                Point p = (Point)value;
                p = new Point(p.X * scale, p.Y * scale);
                return p;
            }
            double d;
            if (double.TryParse(value.ToString(), out d) && !double.IsNaN(d))
            {
                // With a scale of 1.5 and a value of "7", 10.5 rounds to the even 10.
                d = System.Convert.ToInt32(d * scale);
            }
            // Text that does not parse returns 0, because TryParse sets d to 0 on failure, and NaN
            // is returned unchanged.
            return d;
        }

        //convert to origin value,not supported
        public object ConvertBack(object value, System.Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
