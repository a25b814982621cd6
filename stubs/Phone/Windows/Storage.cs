// Stand-in for WinRT's Windows.Storage.Streams.IOutputStream and WP8's
// System.IO.WindowsRuntimeStreamExtensions.AsOutputStream (phone platform stand-in).
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IOutputStream { }

    /// <summary>An IOutputStream writing into a .NET stream.</summary>
    internal sealed class NetOutputStream : IOutputStream
    {
        internal readonly System.IO.Stream Stream;
        internal NetOutputStream(System.IO.Stream stream) { Stream = stream; }
    }
}

namespace System.IO
{
    public static partial class WindowsRuntimeStreamExtensions
    {
        public static IOutputStream AsOutputStream(this Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            return new NetOutputStream(stream);
        }
    }
}
