/*
 * Supplies hard-coded data for binding: ShareSave rows hold a label, an icon path and a user name,
 * and listImage wraps one image path. ListViewShare builds both collections when it is
 * constructed.
 */
using System.Collections.ObjectModel;
namespace pritavo.CommonCs
{
    /// <summary>
    /// 分享和保存数据绑定类
    /// </summary>
    public class ShareSave
    {
        public ShareSave(string sharename, string imageico, string username)
        {
            ShareName = sharename;
            ImageIco = imageico;
            UserName = username;
        }

        public string ShareName { get; set; }
        public string ImageIco { get; set; }
        public string UserName { get; set; }

    }

    public class listImage
    {
        /// <summary>
        /// 图片集合
        /// </summary>
        public listImage(string imagename)
        {
            ImageName = imagename;
        }

        public string ImageName { get; set; }
    }


    public class ListViewShare
    {
        private const string imageUrl = "/Images/";
        /// <summary>
        /// Both collections are built here, so the two properties are non-null as soon as
        /// construction ends.
        /// </summary>
        public ListViewShare()
        {
            BuildCollection();
            BuildListImageCollection();
        }
        public ObservableCollection<ShareSave> DataCollection { get; set; }
        public ObservableCollection<listImage> DataListImageCollection { get; set; }
        /// <summary>
        /// Each call assigns a new collection, and the property raises no change notification. A
        /// view still bound to the old instance therefore never sees the new one. The method
        /// returns the same object it stored.
        /// </summary>
        public ObservableCollection<ShareSave> BuildCollection()
        {
            DataCollection = new ObservableCollection<ShareSave>();
            DataCollection.Add(new ShareSave("保存到相册", "/Images/save.jpg", ""));
            DataCollection.Add(new ShareSave("分享到新浪微博", "/Images/sina.jpg", "  "));
            return DataCollection;
        }

        /// <summary>
        /// Rebuilds the list of four help image paths, with the same replace-and-return behaviour
        /// as BuildCollection.
        /// </summary>
        public ObservableCollection<listImage> BuildListImageCollection()
        {
            DataListImageCollection = new ObservableCollection<listImage>();
            DataListImageCollection.Add(new listImage("/Images/help01.jpg"));
            DataListImageCollection.Add(new listImage("/Images/help02.jpg"));
            DataListImageCollection.Add(new listImage("/Images/help03.jpg"));
            DataListImageCollection.Add(new listImage("/Images/help04.jpg"));
            return DataListImageCollection;
        }
    }


}
