// Stand-in for Microsoft.Phone.Shell's tiles (ShellTile, ShellTileData, CycleTileData) (phone platform
// stand-in): the app's primary tile is always there; updates are recorded for the shell to print.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Shell
{
    public partial class ShellTileData
    {
        public string Title { get; set; }
        internal virtual string Describe() { return "Title=" + Title; }
    }

    public partial class CycleTileData : ShellTileData
    {
        public IEnumerable<Uri> CycleImages { get; set; }

        internal override string Describe()
        {
            return base.Describe() + " CycleImages=" + string.Join(",", (CycleImages ?? Enumerable.Empty<Uri>()).Select(u => u.OriginalString));
        }
    }

    public partial class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };

        ShellTile(Uri navigationUri) { NavigationUri = navigationUri; }

        /// <summary>The app's tiles; the first is the primary tile.</summary>
        public static IEnumerable<ShellTile> ActiveTiles { get { return tiles.AsReadOnly(); } }
        public Uri NavigationUri { get; private set; }

        public void Update(ShellTileData data)
        {
            PhoneStandIn.Tasks.Record("ShellTile.Update " + NavigationUri + " " + data.Describe());
        }
    }
}
