// Stand-in for the Umeng analytics SDK (UmengSDK.UmengAnalytics): no service here, so calls are only recorded.
using System.Collections.Generic;

namespace UmengSDK
{
    public static partial class UmengAnalytics
    {
        /// <summary>Calls made, in order ("setDebug True", "onLaunching KEY"), for the shell and tests.</summary>
        internal static readonly List<string> Calls = new List<string>();

        public static void setDebug(bool debug) { lock (Calls) Calls.Add("setDebug " + debug); }

        public static void onLaunching(string appKey) { lock (Calls) Calls.Add("onLaunching " + appKey); }
    }
}
