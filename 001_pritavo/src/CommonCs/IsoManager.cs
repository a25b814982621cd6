using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media.Imaging;

namespace pritavo.CommonCs
{
    static class IsoManager
    {
        public const string LOCKSCREENDIR = "LockScreen";
        public const string LOCKSCREENIMAGEPATH = LOCKSCREENDIR + "/LockScreenImage.jpg";
        public const string IMAGESAVEDDIR = "Shared/ShellContent/SavedImages";
        public const string ISODIR = "isostore:/";

        //get the saved images in the directory IMAGESAVEDDIR
        public static List<LockScreenImage> GetRecentlySavedImg(int maxCount = 6)
        {
            //why the capacity is six,because the list of the lised control named AvailableImgList 
            //cotain six image buttons,but the last one is for the lock screen gallery,
            //so the first five imgs are from this fun,that's why the capacity is six
            var imgs = new List<LockScreenImage>(maxCount);
            //get the image paths,so we can read the image from these file
            List<string> fnames = GetRecentlySavedImagePaths(maxCount);

            if (fnames.Count <= 0) //no files, return directly
            {
                return imgs;
            }
            //the caller of this function is a UserControl on the UI,so it doensn't need to use Dispatcher
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string fname in fnames)//read every iamge from the iso file
                {
                    string fPath = IMAGESAVEDDIR +"/"+ fname;//get the file path
                    if (isoFile.FileExists(fPath))
                    {
                        var bmp = new BitmapImage();
                        using (var fs = isoFile.OpenFile(fPath, FileMode.Open))
                        {
                            bmp.SetSource(fs);
                        }
                        imgs.Add(new LockScreenImage { ImgSource = bmp, FilePath = IMAGESAVEDDIR+"/"+ fname });
                    }
                }
            }
            return imgs;
        }
        public static List<Uri> GetRecentlySavedTiles(int maxCount = 1)
        {
            // Only the first six names from the folder listing are sorted, not the whole folder.
            List<string> files = GetRecentlySavedImagePaths(6);
            var tiles = new List<Uri>(maxCount);
            if (files.Count() > 0)
            {
                //sort the file in drending order,for swith among apps(photo crop,filter and wallpaper)
                files.Sort((s1, s2) =>
                {
                    long l1, l2;
                    //because theret is some file that cann't get this atttribute,so there some illegal path here,
                    //then the illegal one comes first
                    bool b1 = ConvertToNum(s1, out l1);
                    bool b2 = ConvertToNum(s2, out l2);
                    if (!b1 || !b2)
                        return b1.CompareTo(b2);
                    return l2.CompareTo(l1);
                });
                // maxCount is clamped so an empty or short list never indexes past its end; a
                // maxCount of zero or less yields no tiles.
                maxCount = Math.Min(files.Count, maxCount);
                for (int i = 0; i < maxCount; i++)
                {
                    //note that here theest files is not the same as recently saved img,these files limit the count to two,header
                    //and the recent saved file
                    tiles.Add(new Uri(ISODIR + IMAGESAVEDDIR +"/"+ files[i]));
                }
            }
            return tiles;
        }
        //the recent saved image's path
        public static List<string> GetRecentlySavedImagePaths(int maxCount = 6)
        {
            var paths = new List<string>(maxCount);
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.DirectoryExists(IMAGESAVEDDIR))
                {
                    // GetFileNames returns bare file names, so callers prepend the directory
                    // before opening a file.
                    string[] files = isoFile.GetFileNames(IMAGESAVEDDIR+"/*");//get all the file names in this dir
                    // The names come in the order GetFileNames returns them, with no sort, so they
                    // are not necessarily the newest files.
                    maxCount = Math.Min(maxCount, files.Count());
                    for (int i = 0; i < maxCount; i++)
                    {
                        //contain the file name,so we can get them use getimagesource fun
                        paths.Add(files[i]);
                    }
                }
            }
            return paths;
        }

        private static bool ConvertToNum(string name, out long result)
        {
            if (string.IsNullOrEmpty(name))//some judegement
            {
                result = 0;
                return false;
            }
            //the names of all files are date numbers,so first,we trim the whitespace and 
            //remove ".jpg"
            name = name.Trim().Replace(".jpg", "");
            //then traverse all chars in this name,see whether there is zero at the beginning
            int i = 0;
            for (; i < name.Length; i++)
            {
                if (name[i] != '0')
                    break;
            }
            //remove zeors
            if (i > 0)
                name = name.Remove(0, i);
            return (long.TryParse(name, out result));
        }

        //remove the excrescent files in the specified dir,the parameter maxExistingFileConut specifies the count of file
        //that is allowed to exist,so if the actual file number grater than this parameter,then remove the redundant files,although
        //there is only one free page to save
        public static void DeleteSuperfluousImages(string dir, int maxExistingFileConut = 5)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isoFile.DirectoryExists(dir))//default is SavedImages
                {
                    return;
                }

                string[] files = isoFile.GetFileNames(dir + "/*");

                //if the file count doesn't exceed the limit,return
                if (files.Count() <= maxExistingFileConut)
                {
                    return;
                }

                if (files.Length > 0)
                {
                    //sort the file names,let then in ascending time order
                    Array.Sort(files, (s1, s2) =>
                    {
                        long l1, l2;//the photo filters header,browse photos,save new photo all save photos in this directory,
                        //it's irrational,but we can't change that
                        //thus there are some illegal path that cant convert to datetime type
                        bool b1 = ConvertToNum(s1, out l1);
                        bool b2 = ConvertToNum(s2, out l2);
                        if (!b1 || !b2)
                            return b2.CompareTo(b1);//then the illegal one comes last
                        return l1.CompareTo(l2);
                    });

                    // This deletes count minus limit files. Example: 8 files with a limit of 5
                    // removes the first 3 after sorting.
                    var deleteCount = files.Count() - maxExistingFileConut;
                    for (int i = 0; i < deleteCount; i++)//delete the exculude files
                    {
                        string spath = dir +"/"+ files[i];
                        if (isoFile.FileExists(spath))
                        {
                            isoFile.DeleteFile(spath);
                        }
                    }
                }
            }
        }

        //replace the lock srcreen file
        public static void ReplaceLockScreenFile(string sourceFilePath, string lastLockScreenFilePath)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The directory must exist before CreateFile, otherwise creating the copy fails.
                if (!isoFile.DirectoryExists(LOCKSCREENDIR))
                {
                    isoFile.CreateDirectory(LOCKSCREENDIR);
                }
                // An empty or null previous path skips the delete; deleting first lets a copy with
                // the same name be recreated.
                if (!string.IsNullOrEmpty(lastLockScreenFilePath))
                {
                    if (isoFile.FileExists(lastLockScreenFilePath))//indeed we've replaced the content of this file,this code is not needed
                    {
                        isoFile.DeleteFile(lastLockScreenFilePath);
                    }
                }
                using (IsolatedStorageFileStream sourceStream = isoFile.OpenFile(sourceFilePath, FileMode.Open))
                {
                    using (IsolatedStorageFileStream dstStream = isoFile.CreateFile(
                        sourceFilePath.Replace(IMAGESAVEDDIR, LOCKSCREENDIR)))
                    {
                        sourceStream.CopyTo(dstStream);
                    }
                }
            }
        }

        public static BitmapImage GetImageFromIso(string filePath)
        {
            // Returns null when the file does not exist.
            BitmapImage imgSrc = null;
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication()) 
            {
                if (isoFile.FileExists(filePath))
                {
                    using (var fs = isoFile.OpenFile(filePath, FileMode.Open))
                    {
                        imgSrc = new BitmapImage();
                        imgSrc.SetSource(fs);
                    }
                }
            }
            return imgSrc;
        }

        public static void CreateDir(string dirName)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isoFile.DirectoryExists(dirName))
                {
                    isoFile.CreateDirectory(dirName);
                }
            }
        }

        public static bool SaveImageToFile(string dirName,string fileName,WriteableBitmap wb)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returns false without writing when the directory is missing. An existing file
                // with the same name is overwritten at JPEG quality 100.
                if (!isoFile.DirectoryExists(dirName))
                {
                    return false;
                }
                using (var fs = isoFile.CreateFile(dirName+"/"+fileName))
                {
                    wb.SaveJpeg(fs, wb.PixelWidth, wb.PixelHeight, 0, 100);
                }
            }
            return true;
        }

        public static BitmapImage LoadImageFromFile(string dirName, string fileName)
        {
            using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string filePath = dirName + "/" + fileName;
                if (!isoFile.FileExists(filePath))
                {
                    return null;
                }
                using (var fs = isoFile.OpenFile(filePath, FileMode.Open))
                {
                    var bi = new BitmapImage();
                    bi.SetSource(fs);
                    // The bitmap has read the stream by this point, so the returned image does not
                    // depend on the closed file.
                    return bi;
                }
            }
        }
    }
}
