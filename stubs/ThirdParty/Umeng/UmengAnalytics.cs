// Stand-in for the Umeng analytics SDK (UmengSDK.UmengAnalytics): no service here, so calls do nothing.
namespace UmengSDK
{
    public static partial class UmengAnalytics
    {
        public static void setDebug(bool debug) { }

        public static void onLaunching(string appKey) { }
    }
}
