// Stand-in for the Direct3D interop interfaces of the phone's DrawingSurface
// (Windows.Phone.Graphics.Interop, Windows.Phone.Input.Interop) (phone platform stand-in). A native
// renderer hands its frame to the surface through Frame (stand-in: no Direct3D here).
using System.Windows.Media.Imaging;

namespace Windows.Phone.Graphics.Interop
{
    public partial interface IDrawingSurfaceContentProvider
    {
        /// <summary>The picture the renderer last drew; the stand-in surface shows it.</summary>
        BitmapSource Frame { get; }
    }
}

namespace Windows.Phone.Input.Interop
{
    public partial interface IDrawingSurfaceManipulationHandler { }
}
