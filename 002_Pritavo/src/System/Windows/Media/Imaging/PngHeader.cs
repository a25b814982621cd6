namespace System.Windows.Media.Imaging
{
    internal sealed class PngHeader
    {
        /// <summary>
        /// Image size in pixels; the byte fields follow the IHDR chunk order, and their comments
        /// list the allowed values.
        /// </summary>
        public int Width;
        public int Height;

        // http://www.w3.org/TR/PNG/#11IHDR
        // bits per pixel = sample depth * sample count
        public byte BitDepth;

        // 0, 2, 3, 4, 6
        public byte ColorType;

        // 0
        public byte CompressionMethod;

        // 0
        public byte FilterMethod;

        // 0 or 1.  1 for Adam7 interlaced
        public byte InterlaceMethod;
    }
}
