// Stand-in for Silverlight's System.Windows.Media.ImageSource (phone platform stand-in).
namespace System.Windows.Media
{
    public abstract partial class ImageSource : DependencyObject { }
}
