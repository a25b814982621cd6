// Stand-in for Silverlight's System.Windows.ExceptionRoutedEventArgs (phone platform stand-in),
// the arguments of BitmapImage.ImageFailed.
namespace System.Windows
{
    public partial class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception error) { ErrorException = error; }
        public Exception ErrorException { get; private set; }
    }
}
