// Stand-in for Silverlight's System.Windows.Media.Imaging.BitmapImage and BitmapCreateOptions
// (phone platform stand-in): a relative or "/pritavo;component/..." URI is read from the app's
// content (PhoneStandIn.AppContent), an "isostore:/..." one from isolated storage, an http one from the
// network (the shell points it at the local stand-in server); the picture is
// decoded when the URI is set; ImageOpened / ImageFailed are raised through the dispatcher.
using System.IO;
using System.IO.IsolatedStorage;
using PhoneStandIn;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public partial class BitmapImage : BitmapSource
    {
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register("UriSource", typeof(Uri), typeof(BitmapImage),
            new PropertyMetadata(null, (d, e) => ((BitmapImage)d).Load((Uri)e.NewValue)));
        public static readonly DependencyProperty CreateOptionsProperty = DependencyProperty.Register("CreateOptions", typeof(BitmapCreateOptions), typeof(BitmapImage),
            new PropertyMetadata(BitmapCreateOptions.DelayCreation));

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get { return (Uri)GetValue(UriSourceProperty); } set { SetValue(UriSourceProperty, value); } }
        public BitmapCreateOptions CreateOptions { get { return (BitmapCreateOptions)GetValue(CreateOptionsProperty); } set { SetValue(CreateOptionsProperty, value); } }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public override void SetSource(Stream streamSource)
        {
            base.SetSource(streamSource);
            RaiseOpened();
        }

        void Load(Uri uri)
        {
            SetPixels(new int[0], 0, 0);
            if (uri == null) return;
            try
            {
                using (Stream s = OpenUri(uri))
                {
                    if (s == null) throw new FileNotFoundException("AG_E_NETWORK_ERROR: image not found", uri.OriginalString);
                    base.SetSource(s);
                }
                RaiseOpened();
            }
            catch (Exception ex)
            {
                SetPixels(new int[0], 0, 0);
                var args = new ExceptionRoutedEventArgs(ex);
                Dispatcher.BeginInvoke(() => ImageFailed?.Invoke(this, args));
            }
        }

        void RaiseOpened() { Dispatcher.BeginInvoke(() => ImageOpened?.Invoke(this, new RoutedEventArgs())); }

        /// <summary>Opens the picture a URI names (app content or isostore:), or null.</summary>
        internal static Stream OpenUri(Uri uri)
        {
            string s = uri.OriginalString;
            if (s.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(s.Substring("isostore:".Length)).TrimStart('/');
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                return store.FileExists(path) ? store.OpenFile(path, FileMode.Open, FileAccess.Read) : null;
            }
            if (uri.IsAbsoluteUri && (uri.Scheme == "http" || uri.Scheme == "https"))
                using (var client = new System.Net.WebClient()) return new MemoryStream(client.DownloadData(uri));
            return AppContent.Open(s);
        }
    }
}
