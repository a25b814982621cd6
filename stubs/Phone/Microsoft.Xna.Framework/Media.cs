// Stand-in for XNA's Microsoft.Xna.Framework.Media picture library (MediaLibrary, Picture, PictureAlbum,
// PictureCollection) (phone platform stand-in): the pictures are the image files in
// PhoneStandIn.Pictures.Folder; files at its top are the "Camera Roll", each subfolder is an album
// ("Saved Pictures", "Sample Pictures", ...). SavePicture writes into "Saved Pictures".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Microsoft.Xna.Framework.Media
{
    public partial class MediaLibrary : IDisposable
    {
        const string CameraRoll = "Camera Roll", SavedPictures = "Saved Pictures";

        public PictureCollection Pictures { get { return new PictureCollection(Albums().SelectMany(a => a.Pictures)); } }

        /// <summary>Saves a JPEG, read from the stream's current position, into "Saved Pictures".</summary>
        public Picture SavePicture(string name, Stream source)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A name is required.", nameof(name));
            string dir = Path.Combine(PhoneStandIn.Pictures.Folder, SavedPictures);
            Directory.CreateDirectory(dir);
            string baseName = Path.GetFileName(name);
            if (Path.GetExtension(baseName) == "") baseName += ".jpg";
            string file = Path.Combine(dir, baseName);
            for (int n = 2; File.Exists(file); n++)
                file = Path.Combine(dir, Path.GetFileNameWithoutExtension(baseName) + " (" + n + ")" + Path.GetExtension(baseName));
            using (var fs = File.Create(file)) source.CopyTo(fs);
            return new Picture(file, new PictureAlbum(SavedPictures, dir));
        }

        public Picture SavePicture(string name, byte[] imageBuffer) { return SavePicture(name, new MemoryStream(imageBuffer)); }

        /// <summary>The picture a token names (the id another app hands over): here its path in the pictures
        /// folder, e.g. "a.jpg" (Camera Roll) or "Saved Pictures/b.jpg".</summary>
        public Picture GetPictureFromToken(string token)
        {
            return Pictures.First(p => Path.GetRelativePath(PhoneStandIn.Pictures.Folder, p.FilePath) == token);
        }

        /// <summary>
        /// Does nothing in this stub, so a disposed library stays usable; the XNA MediaLibrary
        /// releases the resources it holds when disposed.
        /// </summary>
        public void Dispose() { }

        static IEnumerable<PictureAlbum> Albums()
        {
            string root = PhoneStandIn.Pictures.Folder;
            if (!Directory.Exists(root)) yield break;
            yield return new PictureAlbum(CameraRoll, root);
            foreach (var dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
                yield return new PictureAlbum(Path.GetFileName(dir), dir);
        }
    }

    public partial class PictureAlbum
    {
        static readonly string[] extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        readonly string folder;

        internal PictureAlbum(string name, string folder) { Name = name; this.folder = folder; }

        public string Name { get; private set; }

        public PictureCollection Pictures
        {
            get
            {
                var files = folder == null || !Directory.Exists(folder) ? new string[0] : Directory.GetFiles(folder)
                    .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => File.GetLastWriteTime(f)).ThenBy(f => f, StringComparer.Ordinal).ToArray();
                return new PictureCollection(files.Select(f => new Picture(f, this)));
            }
        }
    }

    public partial class PictureCollection : IEnumerable<Picture>, IDisposable
    {
        readonly List<Picture> items;
        internal PictureCollection(IEnumerable<Picture> pictures) { items = pictures.ToList(); }
        public int Count { get { return items.Count; } }
        public Picture this[int index] { get { return items[index]; } }
        public IEnumerator<Picture> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public partial class Picture : IDisposable
    {
        readonly string file;
        SKSizeI? size;

        internal Picture(string file, PictureAlbum album) { this.file = file; Album = album; }

        internal string FilePath { get { return file; } }
        public string Name { get { return Path.GetFileName(file); } }
        public PictureAlbum Album { get; private set; }
        public DateTime Date { get { return File.GetLastWriteTime(file); } }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }

        SKSizeI Size
        {
            get
            {
                if (size == null)
                    using (var codec = SKCodec.Create(file)) size = codec == null ? new SKSizeI() : codec.Info.Size;
                return size.Value;
            }
        }

        /// <summary>The picture's file as it is.</summary>
        public Stream GetImage() { return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); }

        /// <summary>A JPEG thumbnail at most 200 pixels on its longer side.</summary>
        public Stream GetThumbnail()
        {
            using (var bmp = SKBitmap.Decode(file))
            {
                if (bmp == null) return GetImage();
                double k = Math.Min(1.0, 200.0 / Math.Max(bmp.Width, bmp.Height));
                var info = new SKImageInfo(Math.Max(1, (int)(bmp.Width * k)), Math.Max(1, (int)(bmp.Height * k)));
                using (var small = bmp.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)))
                using (var data = small.Encode(SKEncodedImageFormat.Jpeg, 85))
                    return new MemoryStream(data.ToArray());
            }
        }

        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    public static partial class MediaLibraryExtensions
    {
        /// <summary>The picture's file path.</summary>
        public static string GetPath(this Picture picture) { return picture.FilePath; }
    }
}

namespace PhoneStandIn
{
    /// <summary>The phone's pictures folder behind MediaLibrary (env PRITAVO_PICTURES, else a folder in
    /// the temp folder); the shell may set it.</summary>
    public static partial class Pictures
    {
        static string folder;
        public static string Folder
        {
            get { return folder ?? (folder = Environment.GetEnvironmentVariable("PRITAVO_PICTURES") ?? Path.Combine(Path.GetTempPath(), "pritavo-pictures")); }
            set { folder = value; }
        }
    }
}
