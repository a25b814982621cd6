/*
 * Pairs a WriteableBitmap with a string tag as a plain holder. It is a separate type from
 * pritavo.Photo.
 */
using System.Windows.Media.Imaging;

namespace pritavo
{
    namespace CommonCs
    {
        public class Photo
        {
            private WriteableBitmap img;

            public WriteableBitmap Image
            {
                get { return img; }
                set { img = value; }
            }
            private string tag;

            public string Tag
            {
                get { return tag; }
                set { tag = value; }
            }
        }
    }
}
