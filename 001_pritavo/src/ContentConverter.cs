/*
 * Two one-way binding converters that take a material ID and look it up in App.materialList.
 * ContentConverter returns a caption string and EnabledConverter an enabled flag, and both depend
 * on whether the matching material's Status equals DownloadStatus.Finished. ConvertBack throws in
 * each.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;

namespace pritavo
{
    public class ContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matches by value.ToString(), so value must not be null; an ID missing from the list
            // is treated like one not yet downloaded.
            var model = App.materialList.Where(p => p.ID == value.ToString()).FirstOrDefault();
            if (model != null)
            {
                if (model.Status == (int)DownloadStatus.Finished)
                {
                    return "已下载";
                }
                else
                    return "下载";
            }
            else
                return "下载";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class EnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inverse of ContentConverter: a finished download disables the element, and
            // anything else, including an unknown ID, leaves it enabled.
            var model = App.materialList.Where(p => p.ID == value.ToString()).FirstOrDefault();
            if (model != null)
            {
                if (model.Status == (int)DownloadStatus.Finished)
                {
                    return false;
                }
                else
                    return true;
            }
            else
                return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
