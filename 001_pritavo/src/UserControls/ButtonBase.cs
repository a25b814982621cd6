/*
 * Shared pieces for image buttons. Constant strings name the template parts, the image brush and
 * the pressed visual state that a button looks up. The interface requires settable orientation,
 * stretch, image source, width and height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pritavo.UserControls
{
    /// <summary>
    /// Holds only constants, which are read through the type name; the struct carries no instance
    /// data.
    /// </summary>
    internal struct ButtonBaseConstants
    {
        public const string OpacityImageBrushName = "OpacityImageBrush";
        public const string ContentBodyName = "ContentBody";
        public const string RoundPartName = "RoundBtn";        
        public const string PressedVsName = "Pressed";
    }

    public interface IButtonBase
    {
        Orientation Orientation { get; set; }
        Stretch Stretch { get; set; }
        ImageSource ImageSource { get; set; }

        double ButtonWidth { get; set; }
        double ButtonHeight { get; set; }
    }
}
