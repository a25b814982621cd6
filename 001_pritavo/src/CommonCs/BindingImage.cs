/*
 * Plain holder for a foreground image, a background image and a background colour, with settable
 * properties and no change notification.
 */
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows;



namespace pritavo.CommonCs
{
    public class BindingImage
    {
        public ImageSource ImgForeground { get; set; }
        public ImageSource ImgBackground { get; set; }
        public Color ColorBackground { get; set; }
    }
}
