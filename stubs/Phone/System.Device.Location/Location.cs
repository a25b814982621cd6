// Stand-in for System.Device.Location (phone platform stand-in): the app imports the namespace but uses
// nothing in it.
namespace System.Device.Location
{
    /// <summary>Keeps the namespace in existence.</summary>
    internal static class NamespacePlaceholder { }
}
