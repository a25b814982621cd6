// Stand-in for the phone's packaged app content (the files deployed with the XAP): reads them from
// the app's content folder (001_pritavo/src), as BitmapImage, Application.GetResourceStream and
// TitleContainer do on the phone. Paths are matched case-insensitively, as on the phone.
using System;
using System.IO;
using System.Linq;

namespace PhoneStandIn
{
    public static partial class AppContent
    {
        static string root;

        /// <summary>The app's content folder: found by walking up from the program to a folder holding
        /// 001_pritavo/src, else the PRITAVO_CONTENT environment variable.</summary>
        public static string Root
        {
            get { return root ?? (root = FindRoot()); }
            set { root = value; }
        }

        static string FindRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "001_pritavo", "src");
                if (Directory.Exists(p)) return p;
            }
            return Environment.GetEnvironmentVariable("PRITAVO_CONTENT");
        }

        /// <summary>Opens a content file named by a relative path or URI ("/Images/a.png",
        /// "/pritavo;component/Images/a.png"); null when it is not there.</summary>
        public static Stream Open(string uriOrPath)
        {
            string file = Resolve(uriOrPath);
            return file == null ? null : new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>The full path of a content file, or null.</summary>
        public static string Resolve(string uriOrPath)
        {
            if (string.IsNullOrEmpty(uriOrPath)) return null;
            string s = uriOrPath.Replace('\\', '/');
            int q = s.IndexOf('?');
            if (q >= 0) s = s.Substring(0, q);
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0) s = s.Substring(c + ";component/".Length);
            s = Uri.UnescapeDataString(s);
            // The XAP holds Properties/WMAppManifest.xml at its root.
            if (s.TrimStart('/').Equals("WMAppManifest.xml", StringComparison.OrdinalIgnoreCase)) s = "Properties/WMAppManifest.xml";
            string dir = Root;
            if (dir != null)
            {
                string found = dir;
                foreach (string part in s.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (part == ".") continue;
                    found = Child(found, part);
                    if (found == null) break;
                }
                if (found != null && File.Exists(found)) return found;
            }
            return Path.IsPathRooted(uriOrPath) && File.Exists(uriOrPath) ? uriOrPath : null;
        }

        static string Child(string dir, string name)
        {
            string p = Path.Combine(dir, name);
            if (File.Exists(p) || Directory.Exists(p)) return p;
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFileSystemEntries(dir)
                .FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
