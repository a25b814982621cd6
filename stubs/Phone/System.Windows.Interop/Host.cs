// Stand-in for Silverlight's System.Windows.Interop host objects (phone platform stand-in): the 480x800 WVGA screen.
namespace System.Windows.Interop
{
    public partial class SilverlightHost
    {
        public Content Content { get; } = new Content();
        public Settings Settings { get; } = new Settings();
    }

    public sealed partial class Content
    {
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
        /// <summary>Percent of the 480x800 layout: 100 on a WVGA phone.</summary>
        public int ScaleFactor { get { return 100; } }
    }

    public sealed partial class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
