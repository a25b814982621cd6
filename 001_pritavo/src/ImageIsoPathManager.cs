/*
 * Resolves a material category ID to its folder in isolated storage. Both lookups search the
 * static ImageDirectoryList by ID and create the folder through the application's user store when
 * the existence check fails. Each returns the folder path with a trailing slash;
 * GetImageStoragePath also hands back the category name and a wildcard search pattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;

namespace pritavo
{
    /// <summary>
    /// 下载的素材图片库管理类，内容包括边框贴纸路径
    /// </summary>
    public class ImageIsoPathManager
    {
        /// <summary>
        /// Maps a category ID to its isolated storage folder. Paths are relative and use
        /// slashes.
        /// </summary>
        private static List<ImageDirectory> ImageDirectoryList = new List<ImageDirectory>()
        {
            new ImageDirectory(){
                // These IDs are the category values compared with Material.MaterialCategoryID
                // elsewhere, for example 1001 and 1002 in the border page.
                ID="1001",
                CategoryName="简单边框",
                Path="SuCai/Borders/ColorBorder",
                SearchPattern="SuCai/Borders/ColorBorder/*"
            },
             new ImageDirectory(){
                ID="1002",
                CategoryName="炫彩边框",
                Path="SuCai/Borders/SimpleBorder",
                SearchPattern="SuCai/Borders/SimpleBorder/*"
            },
             new ImageDirectory(){
                ID="1003",
                CategoryName="会话气泡",
                Path="SuCai/Words",
                SearchPattern="SuCai/Words/*"
            },
             new ImageDirectory(){
                ID="1004",
                CategoryName="拼图边框",
                Path="SuCai/Puzzle/ModelPuzzle",
                SearchPattern="SuCai/Puzzle/ModelPuzzle/*"
            },
             new ImageDirectory(){
                ID="1005",
                CategoryName="自由拼图背景",
                Path="SuCai/Puzzle/FreePuzzle",
                SearchPattern="SuCai/Puzzle/FreePuzzle/*"
            }
        };

        /// <summary>
        /// 获取不同分类图片库存放路径
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string SetImageStoragePath(string id)
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

            // FirstOrDefault gives null for an ID not in the list, so an unknown ID throws
            // NullReferenceException here rather than returning a path.
            string path = ImageDirectoryList.Where(p => p.ID == id).FirstOrDefault().Path;
            if (!Directory.Exists(path))
                storage.CreateDirectory(path);

            // A trailing slash is added so callers can append a file name. For example, 1003
            // gives SuCai/Words/.
            return path + "/";
        }

        public static void GetImageStoragePath(string id, out string categoryName, out string searchPattern, out string path)
        {
            ImageDirectory img = ImageDirectoryList.Where(p => p.ID == id).FirstOrDefault();
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

            if (!Directory.Exists(img.Path))
                storage.CreateDirectory(img.Path);
            categoryName = img.CategoryName;
            searchPattern = img.SearchPattern;
            path = img.Path + "/";
        }
    }

    /// <summary>
    /// One row of the category table: ID, display name, folder path without a trailing slash, and
    /// that folder's wildcard pattern.
    /// </summary>
    public class ImageDirectory
    {
        public string ID { get; set; }
        public string CategoryName { get; set; }
        public string Path { get; set; }
        public string SearchPattern { get; set; }
    }
}
