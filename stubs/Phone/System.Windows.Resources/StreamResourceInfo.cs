// Stand-in for Silverlight's System.Windows.Resources.StreamResourceInfo (phone platform stand-in).
using System.IO;

namespace System.Windows.Resources
{
    public partial class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
