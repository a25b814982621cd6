// Stand-in for XNA's Microsoft.Xna.Framework (TitleContainer, Vector2) (phone platform stand-in).
// TitleContainer reads the app's packaged content through PhoneStandIn.AppContent.
using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static partial class TitleContainer
    {
        /// <summary>Opens a packaged file by its path relative to the app; a rooted path is refused and a
        /// missing file throws, as in XNA.</summary>
        public static Stream OpenStream(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name.StartsWith("/") || name.StartsWith("\\") || Uri.IsWellFormedUriString(name, UriKind.Absolute))
                throw new ArgumentException("Invalid filename. TitleContainer.OpenStream requires a relative URI.", nameof(name));
            return PhoneStandIn.AppContent.Open(name) ?? throw new FileNotFoundException("The file was not found in the app's content.", name);
        }
    }

    public partial struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }
}
