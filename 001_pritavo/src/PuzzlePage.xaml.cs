/*
 * Lets the user pick up to nine photos from the phone's media library for a puzzle, and fills the
 * background and template lists for the free, model and splice puzzle modes from bundled resources
 * plus downloaded materials in isolated storage. The constructor takes one snapshot of every
 * library picture into m_AllPictureList. Loading a pivot item maps its header to an album name and
 * starts a worker that posts GetPicture back to the UI thread, which appends the next batch of up
 * to 30 thumbnails to that album's collection. Tapping a thumbnail checks its aspect ratio and
 * appends a copy to PuzzleLsbEffect. Returning from a chooser hands the captured stream to the
 * replace worker in OnNavigatedTo.
 */
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MsgBox;
using Phone.Controls;
using System.IO.IsolatedStorage;
using System.IO;
using pritavo.CommonCs;
using Pritavo.Phone.WpDsp;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using Microsoft.Xna.Framework.Input.Touch;
using System.Runtime.Serialization.Json;
using Microsoft.Phone.Tasks;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {

        //拼接相关
        private string m_AlbumName = "";
        #region data
        List<Photo> m_SaveList = new List<Photo>();
        BackgroundWorker backgroundworkerSingle;//非empty状态下添加一张照片
        BackgroundWorker backgroundworkerReplace;//替换被添加进来的照片
        /// <summary>
        /// Shown by GetPicture once a batch adds at least one thumbnail, and by OnNavigatedTo
        /// before the replace worker runs.
        /// </summary>
        ProgressIndicator progressBar;
        bool m_DeleteFlag = false;
        #endregion
        /// <summary>
        /// Per-album photo collections; created in InitMemory and bound to PhotoPickerPivot on a
        /// new navigation, so every album's loaded thumbnails survive back navigation.
        /// </summary>
        photoCollection collection = null;
        /// <summary>
        /// Reset to the target album's current count on every GetPicture call and used as the
        /// number of matching pictures to skip, so each call resumes where the last batch stopped.
        /// </summary>
        int _curentLoadedPicCount = 0;
        /// <summary>
        /// Remaining budget of thumbnails for the current batch; GetPicture resets it to 30 and
        /// counts it down.
        /// </summary>
        int _perLoadedPicCount = 30;
        /// <summary>
        /// Each Photo stores this list plus an index into it, so entries must only ever be
        /// appended: removing or reordering would make existing indices point at other pictures.
        /// </summary>
        List<Picture> m_AllPictureList = null;
        /// <summary>
        /// Consumed and cleared by OnNavigatedTo together with _streamChooser, so a chooser result
        /// is acted on for one navigation only.
        /// </summary>
        bool _bChooserReturn = false;
        private Stream _streamChooser = null;
        BackgroundWorker m_BackgroundWorkerLoadPhoto;
        int maxImageSize = 420;
        int addDelStatus;
        pritavo.CommonCs.Item tempItem;

        private List<WriteableBitmap> imagelist = new List<WriteableBitmap>();
        CImageFreePuzzle FreeTemplate = new CImageFreePuzzle();
        /// <summary>
        /// Scale from a 640-wide layout to the actual canvas, e.g. a 480-wide freeCanvas gives
        /// 0.75.
        /// </summary>
        double rate = 1;
        int curOperateType = 1;
        /// <summary>
        /// Used with 580 in IsPhotoAvailable to bound the aspect ratio at 2048 / 580, about 3.53.
        /// </summary>
        double modelmaxwh = 2048;
        int MAXSELECTINDEX = 5000;
        CImageSplice imgSplice = new CImageSplice();
        public PuzzlePage()
        {
            InitializeComponent();


            // Needs InitializeComponent first, since freeCanvas exists only after the XAML is
            // loaded.
            rate = this.freeCanvas.Width / 640;

            // The interval comes from INERTIATIMERINTERVAL, 10 milliseconds per tick.
            tmr.Interval = TimeSpan.FromMilliseconds(INERTIATIMERINTERVAL);
            tmr.Tick += new EventHandler(OnTimerTick);

            //添加单张图片
            backgroundworkerSingle = new BackgroundWorker();
            backgroundworkerSingle.DoWork += new DoWorkEventHandler(backgroundworkerSingle_DoWork);
            backgroundworkerSingle.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

            //替换图片
            backgroundworkerReplace = new BackgroundWorker();
            backgroundworkerReplace.DoWork += new DoWorkEventHandler(backgroundworkerReplace_DoWork);
            // The replace worker shares its completion handler with the photo-loading worker
            // created in InitMemory.
            backgroundworkerReplace.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerCompleted);

            //读取照片
            InitMemory();
            textBlock1.Text = ("当前选中" + "0" + "张（最多9张）");

            MediaLibrary library = new MediaLibrary();
            // Pictures saved to the library after this point are seen only when
            // RefreshLibraryImages appends them.
            m_AllPictureList = library.Pictures.ToList();//only once during new puzzle page

            //progress bar

            progressBar = new ProgressIndicator();
            progressBar.ProgressType = ProgressTypes.Percentage;
            progressBar.Text = "";

            this.GridFreeListBox.Visibility = Visibility.Collapsed;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs on every arrival at the page, before a pending chooser result is handled.
            App.mainEditor.ClearMemoryData();

            if (_bChooserReturn)
            {
                progressBar.Show();
                // The worker receives the stream reference as its argument, so clearing
                // _streamChooser just after does not take it away from the worker.
                backgroundworkerReplace.RunWorkerAsync(_streamChooser);

            }
            _streamChooser = null;
            _bChooserReturn = false;
            // Only a fresh navigation rebinds the picker and clears the save name; returning by
            // back navigation keeps the thumbnails already loaded.
            if(e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                PhotoPickerPivot.DataContext = collection;
                PritavoDefine.SaveFileName = string.Empty;
            }
        }

        void RefreshLibraryImages()
        {
            // Nothing to do when no images were saved since the last refresh.
            if (App.mainEditor.SavedImageFilePaths == null || App.mainEditor.SavedImageFilePaths.Count <= 0) return;
            MediaLibrary myMediaLibrary = new MediaLibrary();
            // The query is lazy and is run by AddRange; a picture matches when its Name equals one
            // of the saved paths exactly.
            var savedPicInMediaLibrary = myMediaLibrary.Pictures.Where(pic =>
            {
                foreach (string filepath in App.mainEditor.SavedImageFilePaths)
                    if (string.Equals(filepath, pic.Name)) return true;
                return false;
            });

            (m_AllPictureList).AddRange(savedPicInMediaLibrary);
            // Only the third pivot item, whose list is SavedListBox, is checked for an immediate
            // top-up.
            if ((PhotoPickerPivot.SelectedIndex) == 2)
            {
                List<ScrollViewer> templist = new List<ScrollViewer>();
                FindVisualChild<ScrollViewer>(SavedListBox, templist);
                if (templist.Count >= 1)
                {
                    ScrollViewer sv = templist[0];
                    //如果当前已经滑到底部，加载更多照片
                    if (sv.VerticalOffset >= sv.ScrollableHeight - 250) GetPicture();
                }
            }
            // Cleared so the next call returns at once until new paths are recorded.
            App.mainEditor.SavedImageFilePaths = null;
        }
        /// <summary>
        /// Clears DeleteFlag on the first photo whose FileName equals the picture's name; blank or
        /// whitespace-only names and names with no match change nothing.
        /// </summary>
        void ExcuteQuery(ObservableCollection<Photo> photos, Picture pic)
        {
            if (pic.Name.Trim().Length <= 0) return;
            Photo photo = photos.FirstOrDefault((photos1) => { return string.Equals(photos1.FileName, pic.Name); });
            if (photo == null) return;
            photo.DeleteFlag = false;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Depth-first, pre-order walk that adds every descendant of type T, including ones nested
        /// inside other matches, so results[0] is the first match in tree order.
        /// </summary>
        public static void FindVisualChild<T>(DependencyObject parent, List<T> results) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T childOfChild = child as T;
                if (childOfChild != null)
                {
                    results.Add(childOfChild);
                }
                FindVisualChild<T>(child, results);
            }
        }
        //初始化接收图片fields
        void InitMemory()
        {
            collection = new photoCollection();

            m_BackgroundWorkerLoadPhoto = new BackgroundWorker();
            m_BackgroundWorkerLoadPhoto.DoWork += new DoWorkEventHandler(BackgroundWorkerLoadPhoto);
            m_BackgroundWorkerLoadPhoto.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerCompleted);
        }




        /// <summary>
        /// Bundled entries come first, six s-thumbnails and then 0 to 17, each shown from its .png;
        /// downloaded materials of category "1005" follow.
        /// </summary>
        void InitFreePuzzleLsb()
        {
            List<Item> mlist = new List<Item>();
            String filename;
            var paths = new List<string>(){
               "/SuCai/Puzzle/FreePuzzle/s1",
                "/SuCai/Puzzle/FreePuzzle/s2",
                "/SuCai/Puzzle/FreePuzzle/s3",
                "/SuCai/Puzzle/FreePuzzle/s4",
                "/SuCai/Puzzle/FreePuzzle/s5",
                "/SuCai/Puzzle/FreePuzzle/s6",

                "/SuCai/Puzzle/FreePuzzle/0",
                "/SuCai/Puzzle/FreePuzzle/1",
                "/SuCai/Puzzle/FreePuzzle/2",
                "/SuCai/Puzzle/FreePuzzle/3",
                "/SuCai/Puzzle/FreePuzzle/4",
                "/SuCai/Puzzle/FreePuzzle/5",
                "/SuCai/Puzzle/FreePuzzle/6",
                "/SuCai/Puzzle/FreePuzzle/7",
                "/SuCai/Puzzle/FreePuzzle/8",
                "/SuCai/Puzzle/FreePuzzle/9",
                "/SuCai/Puzzle/FreePuzzle/10",
                "/SuCai/Puzzle/FreePuzzle/11",
                "/SuCai/Puzzle/FreePuzzle/12",
                "/SuCai/Puzzle/FreePuzzle/13",
                "/SuCai/Puzzle/FreePuzzle/14",
                "/SuCai/Puzzle/FreePuzzle/15",
                "/SuCai/Puzzle/FreePuzzle/16",
                "/SuCai/Puzzle/FreePuzzle/17"
            };
            for (int i = 0; i < paths.Count; ++i)
            {
                String tmppath = paths[i];
                filename = tmppath + ".png";
                BitmapImage tmpiamge = new BitmapImage(new Uri(filename, UriKind.Relative));
                tmpiamge.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                // The first six entries (i from 0 to 5) store their index as a string, "0" to "5",
                // as the item's name; the rest store the matching .jpg path.
                if (i <= 5)
                    filename = string.Format("{0}", i);
                else
                    filename = tmppath + ".jpg";

                // Bundled items pass true as the last argument and downloaded materials pass
                // false, which keeps the two sources apart in the list.
                Item item = new Item(tmpiamge, filename, null, null, 0, true);
                mlist.Add(item);
            }

            foreach (var m in App.materialList)
            {
                // Only materials of category "1005" belong to the free puzzle backgrounds.
                if (m.MaterialCategoryID != "1005") continue;
                var complexFolder = IsolatedStorageFile.GetUserStoreForApplication();
                using (var store = new IsolatedStorageFileStream(m.ThumbnailPath, FileMode.Open, complexFolder))
                {
                    var image = new BitmapImage();
                    image.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                    image.SetSource(store);
                    Item item = new Item(image, m.JPG, null, null, 0, false);
                    mlist.Add(item);
                }
            }
            this.freebackplistbox.ItemsSource = mlist;
            mlist = null;
            paths = null;
            // The temporary lists are dropped and a collection is forced once the images are
            // handed to the list box.
            GC.Collect();
        }

        int freebptnum = 1;
        int modelbptnum = 1;
        int moveone = -1;
        #region model puzzle

        /// <summary>
        /// Builds thirteen bundled model templates plus downloaded category "1004" materials; each
        /// item carries a thumbnail, a .ptbj layout path and a .jpg background path.
        /// </summary>
        void InitModelPuzzleLsb()
        {
            List<Item> mlist = new List<Item>();

            String filename;
            List<String> paths = new List<String>();

            for (int i = 0; i < 13; i++)
            {
                // The number is appended by concatenation, not padding, so i = 10 gives
                // "100400010" and i = 3 gives "10040003".
                paths.Add("SuCai/Puzzle/ModelPuzzle/BianKuang/1004000" + i);
            }
            var imgstr = new String[13];

            for (int i = 0; i <= 12; i++)
            {
                filename = "/SuCai/Puzzle/ModelPuzzle/BianKuang/dw000" + string.Format("{0}", i) + ".jpg";
                imgstr[i] = filename;
                // The thumbnail URI gets a leading slash, while the .ptbj name stored on the item
                // keeps the path without one.
                filename = "/" + paths[i] + "ad.png";
                var tmpiamge = new BitmapImage(new Uri(filename, UriKind.Relative));
                tmpiamge.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                filename = paths[i] + ".ptbj";
                Item item = new Item(tmpiamge, filename, imgstr[i], null, 0, true);
                mlist.Add(item);
            }

            foreach (var m in App.materialList)
            {
                if (m.MaterialCategoryID != "1004") continue;
                var complexFolder = IsolatedStorageFile.GetUserStoreForApplication();
                using (var store = new IsolatedStorageFileStream(m.ThumbnailPath, FileMode.Open, complexFolder))
                {
                    var image = new BitmapImage();
                    image.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                    image.SetSource(store);
                    // Downloaded templates also carry their ConfigText, which bundled items leave
                    // null.
                    Item item = new Item(image, m.PTBJ, m.JPG, m.ConfigText, 0, false);
                    mlist.Add(item);
                }
            }

            this.modelbackplistbox.ItemsSource = mlist;
            paths = null;
            imgstr = null;
            GC.Collect();
        }


        /// <summary>
        /// Fills the splice list with the same thirteen bundled templates and category "1004"
        /// materials as the model list, but from a path list written out by hand.
        /// </summary>
        void InitSplicePuzzleLsb()
        {
            List<Item> mlist = new List<Item>();

            String filename;
            List<String> paths = new List<String>(){
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040000",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040001",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040002",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040003",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040004",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040005",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040006",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040007",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040008",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/10040009",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/100400010",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/100400011",
                "SuCai/Puzzle/ModelPuzzle/BianKuang/100400012"
            };
            var imgstr = new String[13];
            for (int i = 0; i <= 12; i++)
            {
                filename = "/SuCai/Puzzle/ModelPuzzle/BianKuang/dw000" + string.Format("{0}", i) + ".jpg";
                imgstr[i] = filename;
                filename = "/" + paths[i] + "ad.png";
                var tmpiamge = new BitmapImage(new Uri(filename, UriKind.Relative));
                tmpiamge.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                filename = paths[i] + ".ptbj";
                Item item = new Item(tmpiamge, filename, imgstr[i], null, 0, true);
                mlist.Add(item);
            }

            foreach (var m in App.materialList)
            {
                if (m.MaterialCategoryID != "1004") continue;
                var complexFolder = IsolatedStorageFile.GetUserStoreForApplication();
                using (var store = new IsolatedStorageFileStream(m.ThumbnailPath, FileMode.Open, complexFolder))
                {
                    var image = new BitmapImage();
                    image.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                    image.SetSource(store);
                    Item item = new Item(image, m.PTBJ, m.JPG, m.ConfigText, 0, false);
                    mlist.Add(item);
                }
            }

            this.splicebackplistbox.ItemsSource = mlist;
            paths = null;
            imgstr = null;
            GC.Collect();
        }


        private const int MODELPUZZLEWIDTH = 420;

        CImageTemplatePuzzle modelimgTemplate = new CImageTemplatePuzzle();
        private const int maxPuzzleWidth = 420;
        private const int maxModelPuzzleHeight = 580;
        bool moveup = true;


        #endregion

        #region event handle
        #region free puzzle events
        private const double INERTIATIMERINTERVAL = 10;


        DispatcherTimer tmr = new DispatcherTimer();
        DispatcherTimer _scrollViewerInertiaTimer;
        Point nowpoint = new Point();
        bool _isScrollUp = false;
        bool once = true;

        private const double INERTIADECREASEPERTIME = 5;
        private const double INERTIARATE = 30;
        private double _velocityPerScrollTime;


        /// <summary>
        /// Highlight border, 6 pixels on each side, in a red with alpha 0xB3 (about 70 percent
        /// opaque).
        /// </summary>
        private Border selectrect = new Border()
        {
            BorderThickness = new Thickness(6, 6, 6, 6),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0xB3, 0xFF, 0x41, 0x41)),
        };

        private Grid selectgrid;
        private Image moveimage;
        private Image pictureimage2;
        private Image pictureimage3;
        private double mtop;
        private bool boolflag = false;
        private bool isFirstLoadFreeList = false;
        private bool isDiyBg = false;
        private bool isfristfreepuzzle = false;


        private bool isHolding = false;

        private Image sourceImg;


        #endregion
        #region model puzzle
        private bool isEndDeal = false;
        private bool ismodelfirst = false;
        //拖动交换格子
        private bool move = false;
        private bool needResumeImage = false;
        private Grid modelPuzzleGrid;
        private Image pictureimage;
        private UIElement changeimage;
        private ScrollViewer perModelScrollViewer;
        private ScrollViewer scrollViewer;
        private double changeoriginleft, changeorigintop, changeoriginHorizontal, changeoriginVertical;
        private double rat1, rat2;
        //格子内图片的惯性滑动
        private bool isScrollUp, isScrollLeft;
        private double verticalVelocityPerScrollTime, horizontalVelocityPerScrollTime;
        private DispatcherTimer verticalScrollViewerInertiaTimer, horizontalScrollViewerInertiaTimer;


        /// <summary>
        /// Starts with no translation.
        /// </summary>
        CompositeTransform spliceCompositeTransform = new CompositeTransform()
        {
            TranslateX = 0,
            TranslateY = 0,
        };
        #endregion
        #endregion


        //拼接属性
        private const double SPLICEHEIGHT = 705;

        #region 一些成员变量定义

        //选图片
        private bool isfirstsplicepuzzle;
        #endregion

        /// <summary>
        /// Converts the Chinese pivot header into the MediaLibrary album name; a header not listed
        /// passes through unchanged and GetPicture then treats it as the other-pictures case
        /// through its default branch.
        /// </summary>
        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            try
            {
                m_AlbumName = e.Item.Header.ToString();
                switch (m_AlbumName)
                {
                    case "相机胶卷":
                        m_AlbumName = "Camera Roll";
                        break;
                    case "照片图库":
                        m_AlbumName = "Sample Pictures";
                        break;
                    case "我的收藏":
                        m_AlbumName = "Saved Pictures";
                        break;
                    case "其他":
                        m_AlbumName = "Other Pictures";
                        break;
                }
                // If the worker is still busy, this pivot's load is skipped rather than queued.
                if (!m_BackgroundWorkerLoadPhoto.IsBusy)
                    m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
            catch
            {
                // Any failure while starting the load closes the picker popup.
                popupSelectPic.IsOpen = false;
            }
        }

        void BackgroundWorkerLoadPhoto(object sender, DoWorkEventArgs e)
        {
            // The worker only posts GetPicture to the dispatcher, so thumbnail decoding and
            // collection updates all run on the UI thread, where BitmapImage and the bound
            // collections must be touched.
            Dispatcher.BeginInvoke(new Action(GetPicture));
        }

        //分批加载当前相册的照片
        void GetPicture()
        {
            bool progressShown = false;
            Collection<Photo> target;
            // Sample, camera and saved map to their own collections; any other name falls through
            // to collection.other.
            switch (m_AlbumName)
            {
                case "Sample Pictures":
                    target = collection.sample;
                    break;
                case "Camera Roll":
                    target = collection.camera;
                    break;
                case "Saved Pictures":
                    target = collection.saved;
                    break;
                default:
                    target = collection.other;
                    break;
            }
            // Everything already in the target is skipped below, so repeated calls page through
            // the album.
            _curentLoadedPicCount = target.Count;

            int matched = 0;
            _perLoadedPicCount = 30;
            for (int i = 0; i < m_AllPictureList.Count; i++)
            {
                Picture pic = m_AllPictureList[i];
                string albumName = pic.Album.Name;
                bool isKnownAlbum = albumName == "Camera Roll" || albumName == "Sample Pictures" || albumName == "Saved Pictures";
                // Pictures in the three known albums belong only to that album; every other
                // picture belongs only to "Other Pictures".
                bool belongs = isKnownAlbum ? m_AlbumName == albumName : m_AlbumName == "Other Pictures";
                if (!belongs) continue;

                matched++;
                // Example: with 30 camera thumbnails already loaded and 100 camera pictures,
                // matches 1 to 30 are skipped, 31 to 60 are added, and the loop breaks at match
                // 61.
                if (matched <= _curentLoadedPicCount) continue;
                if (_perLoadedPicCount <= 0) break;

                // The progress bar appears only if this call adds at least one thumbnail.
                if (!progressShown)
                {
                    progressBar.Show();
                    progressShown = true;
                }
                BitmapImage thumb = new BitmapImage();
                using (Stream s = pic.GetThumbnail())
                {
                    thumb.SetSource(s);
                }
                // The index stored is the position in m_AllPictureList, not the count of matches,
                // so IsPhotoAvailable can go back to the full picture.
                Photo photo = new Photo(thumb, 0, m_AllPictureList, i);
                photo.FileName = pic.Name;
                target.Add(photo);
                _perLoadedPicCount--;
            }

            // Hiding is posted through the dispatcher, so it runs after the current work on the UI
            // thread.
            if (progressBar != null && progressShown)
                Dispatcher.BeginInvoke(() => progressBar.Hide());
        }

        void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        bool IsPhotoAvailable(Photo photo)
        {
            // Dimensions come from the full library picture, not from the thumbnail.
            Picture pic = photo.m_PictureCollection[photo.Index];
            return IsPhotoAvailable(pic.Width, pic.Height);
        }

        /// <summary>
        /// Rejects pictures whose width-to-height ratio in either direction reaches 2048 / 580,
        /// about 3.53: 1000 by 3000 (3.0) passes, 1000 by 4000 (4.0) fails. A zero side gives an
        /// infinite or NaN ratio, which fails both comparisons.
        /// </summary>
        bool IsPhotoAvailable(int width, int height)
        {
            double limit = modelmaxwh / 580.0;
            return (double)height / width < limit && (double)width / height < limit;
        }

        private void PhotoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // Clearing SelectedItem below raises this event again; the null check ends that second
            // call.
            if (listBox.SelectedItem == null) return;

            // Up to eight already selected, so an addition can bring the list to at most nine.
            if (PuzzleLsbEffect.Items.Count <= 8)
            {
                IList added = e.AddedItems;
                if (added.Count > 0)
                {
                    Photo selected = added[0] as Photo;
                    // A new Photo is added rather than the library list's own item, so selecting
                    // the same thumbnail again adds a separate entry.
                    Photo photo = new Photo(selected.Img, 0, selected.m_PictureCollection, selected.Index);
                    if (!IsPhotoAvailable(photo))
                    {
                        MessageBox.Show("该图片长宽比不符合拼图要求，请重选！");
                        // Unselecting lets the same thumbnail be tapped again after the warning.
                        listBox.SelectedItem = null;
                        return;
                    }
                    PuzzleLsbEffect.Items.Add(photo);
                    PuzzleLsbEffect.ScrollIntoView(PuzzleLsbEffect.Items.Last());
                }
                textBlock1.Text = string.Format("当前选中{0}张（最多9张）", PuzzleLsbEffect.Items.Count);
                // Any successful pass re-arms the nine-photo warning below.
                boolflag = false;
            }
            listBox.SelectedItem = null;

            // At nine, the tap that reached nine only sets boolflag; the next tap, which adds
            // nothing, shows the message. Example: eighth to ninth photo sets boolflag to true, a
            // tenth tap finds it true and shows the notice.
            if (PuzzleLsbEffect.Items.Count >= 9)
            {
                if (boolflag)
                {
                    MsgBtn.Current().Margin = new Thickness(135, 700, 0, 0);
                    MsgBox.Text text = new MsgBox.Text("已经选择了9张图片");
                    MsgBtn.Current().Width = 300;
                    MsgBtn.Current().DataContext = text;
                    MsgBtn.Current().Show();
                    return;
                }
                boolflag = true;
            }
        }

        private void Delete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_DeleteFlag = true;
        }
    }
}
