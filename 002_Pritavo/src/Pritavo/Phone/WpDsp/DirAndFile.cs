/*
 * Wraps isolated-storage file and directory operations so that failures come back as a false or
 * null result instead of an IsolatedStorageException. Each method opens the application's user
 * store, checks that the path is non-empty and, where relevant, whether the target exists, and
 * disposes the store before returning. Directory removal goes through deleteDirectories, which
 * empties a folder depth-first and then deletes it. DeleteFiles_Isolated reuses it for subfolders
 * but keeps the top folder. OpenFile_Isolated hands back a stream that the caller must close, and
 * CSBubble uses it for bubble files outside the title content.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna;
using Microsoft.Phone;


namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// Isolated文件操作
    /// </summary>
    public static class DirAndFile
    {
        /// <summary>
        /// FileExists_Isolated - 从Isolated里判断文件是否存在
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>bool - 真：存在; 假：不存在; </returns>
        public static bool FileExists_Isolated(string path)
        {
            // Exceptions other than IsolatedStorageException propagate; storage exceptions map to
            // false, the same result as a missing file.
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!string.IsNullOrEmpty(path))
                        return isoFile.FileExists(path);
                    else
                        return false;
                }
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// CreateFile_Isolated - 在Isolated里创建文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>bool - 真：已经建成; 假：没有建成; </returns>
        public static bool CreateFile_Isolated(string path)            
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The file is created and closed at once, so only an empty file remains;
                        // true means no exception occurred, not that the file was new.
                        IsolatedStorageFileStream fs = isoFile.CreateFile(path);
                        if (null != fs)
                            fs.Close();
                    }
                    else
                        return false;
                }
                return true;
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public static bool DeleteFile_Isolated(string path)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file returns false without throwing, so false can mean either that
                    // the file is absent or that a storage error occurred.
                    if ((!string.IsNullOrEmpty(path)) && isoFile.FileExists(path))
                        isoFile.DeleteFile(path);
                    else
                        return false;
                }
                return true;
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// OpenFile_Isolated - 以某种模式打开Isolated里的文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="mode">打开的模式</param>
        /// <param name="access">打开的方式</param>
        /// <returns>IsolatedStorageFileStream - 真：返回文件句柄; 假：返回null</returns>
        public static IsolatedStorageFileStream OpenFile_Isolated(this string path, FileMode mode, FileAccess access)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Only existing files are opened, whatever the mode, so FileMode.Create or
                    // OpenOrCreate on a new path still yields null. As an extension method it can
                    // also be called as path.OpenFile_Isolated(mode, access).
                    if ((!string.IsNullOrEmpty(path)) && isoFile.FileExists(path))
                    {
                        // The returned stream belongs to the caller, who must close it;
                        // ReadBubbleFile does so in its finally block.
                        return isoFile.OpenFile(path, mode, access);
                    }
                    else
                        return null;
                }
            }
            catch (IsolatedStorageException)
            {
            }
            return null;
        }

        /// <summary>
        /// DirectoryExists_Isolated - 检测某文件夹是否存在
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <returns>bool - 真：存在； 假：不存在；</returns>
        public static bool DirectoryExists_Isolated(string dir)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Null or empty directory names report false without querying the store.
                    if (!string.IsNullOrEmpty(dir))
                        return isoFile.DirectoryExists(dir);
                    else
                        return false;
                }
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// CreateDirectory_Isolated - 创建某文件夹
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <returns>bool - 真：已经创建； 假：未创建；</returns>
        public static bool CreateDirectory_Isolated(string dir)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // An existing directory returns false, so the result alone does not tell that
                    // case apart from a storage error.
                    if ((!string.IsNullOrEmpty(dir)) && !isoFile.DirectoryExists(dir))
                        isoFile.CreateDirectory(dir);
                    else
                        return false;
                    return true;
                }
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// DeleteDirectory_Isolated - 删除文件夹及文件夹里的文件
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <returns>bool - 真：已删除； 假：删除失败或之前不存在；</returns>
        public static bool DeleteDirectory_Isolated(string dir)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // deleteDirectories removes the folder itself along with everything below it.
                    if ((!string.IsNullOrEmpty(dir)) && isoFile.DirectoryExists(dir))
                        deleteDirectories(isoFile, dir);
                    else
                        return false;
                }
                return true;
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// DeleteFiles_Isolated - 删除文件夹里的文件
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <returns>bool - 真：已删除； 假：删除失败或之前不存在；</returns>
        public static bool DeleteFiles_Isolated(string dir)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Same walk as deleteDirectories but without the final DeleteDirectory, so dir
                    // survives, empty.
                    if ((!string.IsNullOrEmpty(dir)) && isoFile.DirectoryExists(dir))
                    {
                        // Paths are joined with '/', a separator on the phone and here; the wildcard
                        // lists the direct children only.
                        string[] files = isoFile.GetFileNames(dir + "/*");
                        for (int i = 0, iCount = files.Length; i < iCount; ++i)
                            isoFile.DeleteFile(dir + "/" + files[i]);
                        // Each subfolder is removed entirely, including the subfolder itself.
                        string[] dirs = isoFile.GetDirectoryNames(dir + "/*");
                        for (int n = 0, nCount = dirs.Length; n < nCount; ++n)
                            deleteDirectories(isoFile, dir + "/" + dirs[n]);
                    }
                    else
                        return false;
                }
                return true;
            }
            catch (IsolatedStorageException)
            {
            }
            return false;
        }

        /// <summary>
        /// 打开图片
        /// </summary>
        public static WriteableBitmap OpenImage_Isolated(string path)
        {
            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if ((!string.IsNullOrEmpty(path)) && isoFile.FileExists(path))
                    {
                        using (IsolatedStorageFileStream isoFileStream = isoFile.OpenFile(path, FileMode.Open, FileAccess.Read))
                        {
                            BitmapImage bkImage = new BitmapImage();
                            // The image is decoded while the file stream is still open, then
                            // converted by BitmapImageEx.ToWriteableBimtap before the using blocks
                            // dispose the stream and the store.
                            bkImage.SetSource(isoFileStream);
                            bkImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            isoFileStream.Close();
                            return BitmapImageEx.ToWriteableBimtap(bkImage);
                        }
                    }
                    else
                        return null;
                }
            }
            catch (IsolatedStorageException)
            {
                return null;
            }
            catch (ArgumentNullException)
            {
                // Unlike the other helpers, this one also turns ArgumentNullException into a null
                // result.
                return null;
            }
        }

        /// <summary>
        /// deleteDirectories - 递归地删除文件夹里的内容
        /// </summary>
        /// <param name="isoFile">Isolated文件夹</param>
        /// <param name="dir">文件夹</param>
        private static void deleteDirectories(IsolatedStorageFile isoFile, string dir)
        {
            // Files are deleted first and subfolders are recursed into before the final
            // DeleteDirectory, because isolated storage only deletes empty directories. Example:
            // for a/x.txt and a/b/y.txt, x.txt is deleted, then the recursion into a/b deletes
            // y.txt and b, and then a is deleted.
            string[] files = isoFile.GetFileNames(dir + "/*");         //文件名
            for (int i = 0, iCount = files.Length; i < iCount; ++i)
                isoFile.DeleteFile(dir + "/" + files[i]);              //删除文件夹内文件
            string[] dirs = isoFile.GetDirectoryNames(dir + "/*");     //子文件夹
            for (int n = 0, nCount = dirs.Length; n < nCount; ++n)
                deleteDirectories(isoFile, dir + "/" + dirs[n]);       //递归删除子文件夹
            isoFile.DeleteDirectory(dir);                               //删除文件夹
        }
    }
}
