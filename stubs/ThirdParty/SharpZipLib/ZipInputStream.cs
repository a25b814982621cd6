// Stand-in for the Silverlight port of SharpZipLib (ICSharpCode.SharpZipLib.Silverlight.Zip): thin names
// handing on to the SharpZipLib package's ICSharpCode.SharpZipLib.Zip.ZipInputStream.
using System.IO;

namespace ICSharpCode.SharpZipLib.Silverlight.Zip
{
    public partial class ZipInputStream : ICSharpCode.SharpZipLib.Zip.ZipInputStream
    {
        public ZipInputStream(Stream baseInputStream) : base(baseInputStream) { }

        /// <summary>Moves to the next entry (Read then returns its bytes, 0 at its end); null at the end of the archive.</summary>
        public new ZipEntry GetNextEntry()
        {
            var e = base.GetNextEntry();
            return e == null ? null : new ZipEntry(e);
        }
    }

    public partial class ZipEntry
    {
        readonly ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
        internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry) { this.entry = entry; }
        public string Name { get { return entry.Name; } }
    }
}
