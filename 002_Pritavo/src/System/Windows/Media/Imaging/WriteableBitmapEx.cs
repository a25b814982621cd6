// The WriteableBitmapEx library's calls the code uses (outside code, re-declared under this name beside
// BitmapImageEx) and the project's own *Ex helpers: pixel work on WriteableBitmap.Pixels (premultiplied ARGB).
using System.IO;
using System.IO.IsolatedStorage;

namespace System.Windows.Media.Imaging
{
    public static partial class WriteableBitmapEx
    {
        /// <summary>Horizontal mirrors left-right, Vertical turns upside down (as the app's buttons use them).</summary>
        public enum FlipMode { Vertical, Horizontal }

        public enum Interpolation { NearestNeighbor, Bilinear }

        /// <summary>
        /// Copies the pixel array into a new bitmap of the same size and leaves the source
        /// untouched.
        /// </summary>
        public static WriteableBitmap Clone(this WriteableBitmap bmp)
        {
            var r = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
            Array.Copy(bmp.Pixels, r.Pixels, r.Pixels.Length);
            return r;
        }

        /// <summary>The part of the region inside the bitmap; a region outside it gives a 0×0 bitmap.</summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            // A negative origin shrinks the size by the overhang: x = -5 with width 20 becomes x =
            // 0 with width 15.
            if (x < 0) { width += x; x = 0; }
            if (y < 0) { height += y; y = 0; }
            // The right and bottom are then cut at the bitmap edge: in a 100-wide bitmap, x = 90
            // with width 20 keeps 10 columns.
            width = Math.Min(width, sw - x);
            height = Math.Min(height, sh - y);
            if (width <= 0 || height <= 0) return new WriteableBitmap(0, 0);
            var r = new WriteableBitmap(width, height);
            for (int row = 0; row < height; row++)
                Array.Copy(bmp.Pixels, (y + row) * sw + x, r.Pixels, row * width, width);
            return r;
        }

        public static WriteableBitmap Crop(this WriteableBitmap bmp, Rect region)
        {
            // The Rect values are cast to int, which drops their fractions toward zero.
            return bmp.Crop((int)region.X, (int)region.Y, (int)region.Width, (int)region.Height);
        }

        /// <summary>Crop with fractional coordinates (sizes rounded); the last argument is always 0 at the call sites and not used.</summary>
        public static WriteableBitmap CropEx(this WriteableBitmap bmp, double x, double y, double width, double height, int mode = 0)
        {
            // The origin is truncated while the size is rounded, so width 10.6 becomes 11.
            return bmp.Crop((int)x, (int)y, (int)Math.Round(width), (int)Math.Round(height));
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            if (interpolation == Interpolation.Bilinear) return bmp.ResizeEx(width, height);
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            var r = new WriteableBitmap(width, height);
            // Nearest sampling by integer scaling: shrinking 100 wide to 40, x = 39 reads source
            // column 39 × 100 / 40 = 97.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    r.Pixels[y * width + x] = bmp.Pixels[(y * sh / height) * sw + x * sw / width];
            return r;
        }

        /// <summary>Exactly width×height: area average where it shrinks, linear where it grows.</summary>
        public static WriteableBitmap ResizeEx(this WriteableBitmap bmp, int width, int height)
        {
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            var r = new WriteableBitmap(width, height);
            // Any zero dimension returns a bitmap of the requested size without sampling.
            if (sw == 0 || sh == 0 || width == 0 || height == 0) return r;
            var f = new float[sw * sh * 4];
            // Unpacks each pixel into four floats in the order alpha, red, green, blue.
            for (int i = 0; i < sw * sh; i++)
                for (int c = 0; c < 4; c++) f[i * 4 + c] = (bmp.Pixels[i] >> (24 - 8 * c)) & 0xff;
            // Rows are resampled first (sw to width, over sh rows), then columns (sh to height,
            // over width columns), so each pass works in one direction only.
            f = Pass(Pass(f, sw, sh, width, true), sh, width, height, false);
            for (int i = 0; i < width * height; i++)
            {
                int a = Math.Clamp((int)(f[i * 4] + 0.5f), 0, 255), p = a << 24;
                // Colours are clamped to the rounded alpha so the output stays valid premultiplied
                // ARGB.
                for (int c = 1; c < 4; c++) p |= Math.Clamp((int)(f[i * 4 + c] + 0.5f), 0, a) << (24 - 8 * c);
                r.Pixels[i] = p;
            }
            return r;
        }

        /// <summary>Resamples n samples to m along rows (each of `lines` rows) or along columns (`lines` wide).</summary>
        static float[] Pass(float[] s, int n, int lines, int m, bool alongRows)
        {
            var d = new float[m * lines * 4];
            // k is how many source samples one output sample spans; above 1 the pass shrinks,
            // otherwise it grows or keeps the size.
            double k = (double)n / m;
            for (int i = 0; i < m; i++)
            {
                int j0, j1; double[] w;
                if (k > 1)
                {
                    double a = i * k, b = a + k;
                    j0 = (int)a; j1 = Math.Min(n - 1, (int)Math.Ceiling(b) - 1);
                    w = new double[j1 - j0 + 1];
                    // Each weight is the overlap of source cell j with [a, b) divided by k, so the
                    // weights sum to 1; for n = 10 and m = 4, output 1 covers 2.5..5 and takes
                    // 0.2, 0.4 and 0.4 from cells 2, 3 and 4.
                    for (int j = j0; j <= j1; j++) w[j - j0] = (Math.Min(b, j + 1) - Math.Max(a, j)) / k;
                }
                else
                {
                    // Maps the output centre back into source coordinates and interpolates between
                    // two neighbours; for n = 2 and m = 4, output 1 lands at 0.25 and takes 0.75
                    // of cell 0 and 0.25 of cell 1.
                    double c = Math.Clamp((i + 0.5) * k - 0.5, 0, n - 1);
                    j0 = (int)c; j1 = Math.Min(j0 + 1, n - 1);
                    w = j1 == j0 ? new[] { 1.0 } : new[] { 1 - (c - j0), c - j0 };
                }
                for (int l = 0; l < lines; l++)
                {
                    // Along rows the data is lines rows of m samples; along columns it is m rows
                    // of lines samples, both row-major, matching what ResizeEx passes in.
                    int di = (alongRows ? l * m + i : i * lines + l) * 4;
                    for (int j = j0; j <= j1; j++)
                    {
                        int si = (alongRows ? l * n + j : j * lines + l) * 4;
                        float wj = (float)w[j - j0];
                        // d starts at zero, so the weighted samples accumulate into it.
                        for (int c = 0; c < 4; c++) d[di + c] += s[si + c] * wj;
                    }
                }
            }
            return d;
        }

        /// <summary>Turns clockwise by 90, 180 or 270 degrees; any other angle gives a copy.</summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            // Normalises any integer angle to 0..359, so -90 is treated as 270.
            angle = ((angle % 360) + 360) % 360;
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            if (angle != 90 && angle != 180 && angle != 270) return bmp.Clone();
            var r = angle == 180 ? new WriteableBitmap(w, h) : new WriteableBitmap(h, w);
            int[] s = bmp.Pixels, d = r.Pixels;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int p = s[y * w + x];
                    // A clockwise quarter turn sends source (x, y) to row x, column h-1-y of the
                    // h-wide result, so the top-left corner ends up top-right; 270 sends it
                    // bottom-left.
                    if (angle == 90) d[x * h + (h - 1 - y)] = p;
                    else if (angle == 180) d[(h - 1 - y) * w + (w - 1 - x)] = p;
                    else d[(w - 1 - x) * h + y] = p;
                }
            return r;
        }

        public static WriteableBitmap RotateFlip(this WriteableBitmap bmp, int angle)
        {
            return bmp.Rotate(angle);
        }

        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode mode)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var r = new WriteableBitmap(w, h);
            // Horizontal reads the mirrored column and Vertical the mirrored row, writing into a
            // new bitmap.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    r.Pixels[y * w + x] = mode == FlipMode.Horizontal ? bmp.Pixels[y * w + (w - 1 - x)] : bmp.Pixels[(h - 1 - y) * w + x];
            return r;
        }

        public static WriteableBitmap FlipEx(this WriteableBitmap bmp, FlipMode mode)
        {
            return bmp.Flip(mode);
        }

        /// <summary>Draws srcRect of source, scaled to destRect (nearest pixel), over this bitmap with alpha.</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect srcRect)
        {
            int dx = (int)destRect.X, dy = (int)destRect.Y, dw = (int)destRect.Width, dh = (int)destRect.Height;
            int sx = (int)srcRect.X, sy = (int)srcRect.Y, sw = (int)srcRect.Width, sh = (int)srcRect.Height;
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            // The destination loops are clipped to this bitmap, and a zero or negative destination
            // size leaves them empty, so the divisions below never see a dh or dw of zero.
            for (int y = Math.Max(0, dy); y < Math.Min(h, dy + dh); y++)
            {
                // Picks the nearest source row by scaling: with dh = 200 and sh = 100, offset 150
                // reads source row sy + 75.
                int ry = sy + (y - dy) * sh / dh;
                if (ry < 0 || ry >= source.PixelHeight) continue;
                for (int x = Math.Max(0, dx); x < Math.Min(w, dx + dw); x++)
                {
                    int rx = sx + (x - dx) * sw / dw;
                    if (rx < 0 || rx >= source.PixelWidth) continue;
                    int s = source.Pixels[ry * source.PixelWidth + rx], sa = (s >> 24) & 0xff;
                    // An opaque source pixel replaces the destination outright.
                    if (sa == 255) { bmp.Pixels[y * w + x] = s; continue; }
                    int d = bmp.Pixels[y * w + x], p = 0;
                    for (int c = 0; c < 32; c += 8)
                        p |= Math.Min(255, ((s >> c) & 0xff) + ((d >> c) & 0xff) * (255 - sa) / 255) << c;
                    bmp.Pixels[y * w + x] = p;
                }
            }
        }

        /// <summary>Writes the bitmap as a JPEG file in isolated storage (its folder must exist); false if it could not.</summary>
        public static bool SaveJpegToIsolated(this WriteableBitmap bmp, string path, int quality)
        {
            try
            {
                // The store and the file are both disposed before true is returned, so the JPEG is
                // closed by the time the caller sees success.
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.CreateFile(path))
                    bmp.SaveJpeg(stream, bmp.PixelWidth, bmp.PixelHeight, 0, quality);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is IsolatedStorageException || ex is ArgumentException)
            {
                // Only I/O, isolated-storage and argument errors turn into false; any other
                // exception reaches the caller.
                return false;
            }
        }
    }
}
