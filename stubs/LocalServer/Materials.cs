// Stand-in for the maker's material catalog (the feeds SucaiPage reads): the count feed, each
// category's item list, thumbnails, previews and the items' zips, made from the files under
// Materials/<feed>/<item id>/ (one .png thumbnail, the payload files, a .config for frames).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace LocalServer
{
    public static partial class Server
    {
        /// <summary>Category ID, feed folder and name, as the app's UrlManager lists them.</summary>
        static readonly string[][] categories =
        {
            new[] { "1001", "jiandanbiankuang", "简单边框" }, new[] { "1002", "xuancaibiankuang", "炫彩边框" },
            new[] { "1003", "huihuaqipao", "会话气泡" }, new[] { "1004", "pintubiankuang", "拼图边框" }, new[] { "1005", "ziyoupintu", "自由拼图背景" }
        };
        const string Feeds = @"^materials\.example/appadmin/testjson/v1/photoeditor/android/(\w+)/";

        static string Folder(string feed) { return Path.Combine(DataRoot, "Materials", feed); }

        static DirectoryInfo[] Items(string feed)
        {
            var dir = new DirectoryInfo(Folder(feed));
            return dir.Exists ? dir.GetDirectories().OrderBy(d => d.Name).ToArray() : new DirectoryInfo[0];
        }

        static void AddMaterialRoutes()
        {
            Add("GET", @"^sucai\.mobile\.example/appadmin/testjson/v1/catalog/android/count\.json$", r => Response.Text(JsonSerializer.Serialize(
                categories.Select(c => new
                {
                    id = c[0],
                    updatetime = Items(c[1]).SelectMany(d => d.GetFiles()).Select(f => f.LastWriteTime).DefaultIfEmpty().Max().ToString("yyyy-MM-dd HH:mm:ss"),
                    count = Items(c[1]).Length.ToString()
                }))));
            Add("GET", Feeds + @"new\.json$", r =>
            {
                string[] c = categories.FirstOrDefault(a => a[1] == r.Match.Groups[1].Value);
                if (c == null) return null;
                string url = "http://" + r.Host + "/appadmin/testjson/v1/photoeditor/android/" + c[1] + "/";
                return Response.Text(JsonSerializer.Serialize(new
                {
                    id = c[0], name = c[2], url,
                    items = Items(c[1]).Select(d => new { id = d.Name, preview = 1, title = d.Name, description = "", version = 1, vip = 0 })
                }));
            });
            // 缩略图是素材目录里的.png，预览图是其.jpg（没有时用缩略图），zip包含素材目录里的所有文件
            Add("GET", Feeds + @"thumbnail/thumbnail(\w+)\.png$", r => ItemFile(r, "*.png", "image/png"));
            Add("GET", Feeds + @"preview/preview(\w+)\.jpg$", r => ItemFile(r, "*.jpg", "image/jpeg") ?? ItemFile(r, "*.png", "image/png"));
            Add("GET", Feeds + @"zip/zip(\w+)\.zip$", r =>
            {
                var dir = new DirectoryInfo(Path.Combine(Folder(r.Match.Groups[1].Value), r.Match.Groups[2].Value));
                if (!dir.Exists) return null;
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    foreach (FileInfo f in dir.GetFiles().OrderBy(f => f.Name))
                        archive.CreateEntryFromFile(f.FullName, f.Name);
                return Response.Bytes(zip.ToArray(), "application/zip");
            });
        }

        static Response ItemFile(Request r, string pattern, string type)
        {
            var dir = new DirectoryInfo(Path.Combine(Folder(r.Match.Groups[1].Value), r.Match.Groups[2].Value));
            FileInfo file = dir.Exists ? dir.GetFiles(pattern).OrderBy(f => f.Name).FirstOrDefault() : null;
            return file == null ? null : Response.Bytes(File.ReadAllBytes(file.FullName), type);
        }
    }
}
