// Stand-in for the phone's System.Net.HttpUtility (System.Windows.dll on Windows Phone; Silverlight's
// System.Windows.Browser.HttpUtility): URL and HTML encoding through the BCL's WebUtility.
namespace System.Net
{
    public static partial class HttpUtility
    {
        public static string UrlDecode(string url) { return url == null ? null : WebUtility.UrlDecode(url); }
    }
}
