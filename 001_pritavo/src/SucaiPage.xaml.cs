/*
 * Runs a material download screen with three views. A root view (Back) has category buttons whose
 * counts come from a JSON request. A list view (Page2) fetches one category's items and downloads
 * them as zip archives into isolated storage. A management view (Page3) shows the downloaded
 * thumbnails and deletes the selected ones. The views are sections switched by Visibility, the id
 * field carries the chosen category between them, and UnZip records stored file paths on a
 * Material in App.materialList that Page3 reads back to know which files belong to each thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Silverlight.Zip;
using System.IO.IsolatedStorage;

namespace pritavo
{
    public partial class SucaiPage : PhoneApplicationPage
    {
        /// <summary>
        /// App bar buttons are built once here; OnNavigatedToPage2 and OnNavigatedToPage3 put the
        /// pair for their view into ApplicationBar.Buttons each time that view is shown.
        /// </summary>
        private ApplicationBarIconButton m_Page2BackButton = new ApplicationBarIconButton(new Uri("/icons/ico_back.png", UriKind.Relative)); // 返回
        private ApplicationBarIconButton m_Page2ManageButton = new ApplicationBarIconButton(new Uri("/icons/ico_next.png", UriKind.Relative));//素材管理
        private ApplicationBarIconButton m_Page3BackButton = new ApplicationBarIconButton(new Uri("/icons/ico_back.png", UriKind.Relative));//返回
        private ApplicationBarIconButton m_Page3DeleteButton = new ApplicationBarIconButton(new Uri("/icons/item_apply.png", UriKind.Relative));//删除

        /// <summary>
        /// Category ID of the view in use, set from the tapped button's MaterialCount in
        /// Button_Click. It picks the storage folder, the list URL and the per-category branches in
        /// UnZip and the tap handlers.
        /// </summary>
        private string id;
        /// <summary>
        /// Grid of the list row whose download was started last; UnZip and the progress handler
        /// find that row's ProgressBar through it. A second download started before the first
        /// completes replaces it.
        /// </summary>
        private Grid m_CurrentBack;
        /// <summary>
        /// Index of the list row whose preview was opened. It is kept here because listBox1 is
        /// reset to -1 right after a tap, and btnload_Click uses it to find that row's container.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Materials marked for deletion on Page3. panel_MouseLeftButtonDown and btnEdit_Click add
        /// and remove entries, and the delete button consumes them.
        /// </summary>
        private List<Material> tempList = new List<Material>();

        /// <summary>
        /// Returns to the root view. Clearing LayoutRoot.DataContext drops the category list bound
        /// on Page2, and the app bar is hidden because the root view shows no buttons.
        /// </summary>
        private void m_Page2BackButton_Click(object sender, EventArgs e)
        {
            Back.Visibility = Visibility.Visible;
            btnJDBK.Focus();
            LayoutRoot.DataContext = null;
            ApplicationBar.IsVisible = false;
            Page2.Visibility = Visibility.Collapsed;
            Page3.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switches to the management view for the category in id and loads its stored thumbnails.
        /// </summary>
        private void m_Page2ManageButton_Click(object sender, EventArgs e)
        {
            if (id != "")
            {
                Back.Visibility = Visibility.Collapsed;
                Page2.Visibility = Visibility.Collapsed;
                Page3.Visibility = Visibility.Visible;
                OnNavigatedToPage3();
            }

        }

        /// <summary>
        /// Goes back to the list view; OnNavigatedToPage2 requests the category list again instead
        /// of reusing the earlier result.
        /// </summary>
        private void m_Page3BackButton_Click(object sender, EventArgs e)
        {
            Back.Visibility = Visibility.Collapsed;
            Page2.Visibility = Visibility.Visible;
            Page3.Visibility = Visibility.Collapsed;
            OnNavigatedToPage2();
        }

        /// <summary>
        /// Deletes the files of each marked material, then rebuilds Page3 and leaves edit mode.
        /// Each data path is checked for null and existence, because a material only carries the
        /// paths for file types its archive held.
        /// </summary>
        private void m_Page3DeleteButton_Click(object sender, EventArgs e)
        {
            if (tempList.Count > 0)
            {
                if (MessageBox.Show("是否删除所选中的素材?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        foreach (Material s in tempList)
                        {
                            if (s.MTXBK != null && iso.FileExists(s.MTXBK))
                            {
                                iso.DeleteFile(s.MTXBK);

                            }
                            if (s.JPG != null && iso.FileExists(s.JPG))
                            {
                                iso.DeleteFile(s.JPG);
                            }
                            if (s.MTQP != null && iso.FileExists(s.MTQP))
                            {
                                iso.DeleteFile(s.MTQP);
                            }
                            if (s.PTBJ != null && iso.FileExists(s.PTBJ))
                            {
                                iso.DeleteFile(s.PTBJ);
                            }

                            // The thumbnail path is what links a tile's Material to its
                            // App.materialList entry, so the list entry is removed only when the
                            // thumbnail file was still present.
                            if (iso.FileExists(s.ThumbnailPath))
                            {
                                iso.DeleteFile(s.ThumbnailPath);

                                foreach (Material ms in App.materialList)
                                {
                                    if (ms.ThumbnailPath == s.ThumbnailPath)
                                    {
                                        // Breaking right after Remove is required: continuing the
                                        // foreach over a list that was just changed would throw.
                                        App.materialList.Remove(ms);
                                        break;
                                    }
                                }

                            }
                        }

                    }

                    // The tiles are rebuilt from storage, so the old tempList entries no longer
                    // belong to any tile. tempList is cleared below, and the caption and header
                    // return to their non-edit values.
                    GetImageMaterial();

                    string categoryName;
                    string searchPattern;
                    string dataDirectory;
                    ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
                    txtCategory.Text = categoryName;
                    btnEdit.Content = "编辑";
                    ApplicationBar.IsVisible = false;
                    tempList.Clear();
                }

            }
            else
            {
                MessageBox.Show("请先选择要删除的素材");
            }
        }

        /// <summary>
        /// Handlers are attached once, from the constructor, so swapping the buttons in and out of
        /// the app bar never adds a second handler.
        /// </summary>
        private void InitApplicationBarButton()
        {
            m_Page2BackButton.Text = "返回";
            m_Page2ManageButton.Text = "素材管理";
            m_Page3BackButton.Text = "返回";
            m_Page3DeleteButton.Text = "删除";
            m_Page2BackButton.Click += new EventHandler(m_Page2BackButton_Click);
            m_Page2ManageButton.Click += new EventHandler(m_Page2ManageButton_Click);
            m_Page3BackButton.Click += new EventHandler(m_Page3BackButton_Click);
            m_Page3DeleteButton.Click += new EventHandler(m_Page3DeleteButton_Click);
        }

        /// <summary>
        /// Sets up the app bar buttons and, when a network is present, asks for the per-category
        /// counts. With no network only a message is shown, and the category buttons keep no data
        /// context.
        /// </summary>
        public SucaiPage()
        {
            InitializeComponent();

            InitApplicationBarButton();

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                string uriAddress = "http://sucai.mobile.example/appadmin/testjson/v1/catalog/android/count.json";
                GetMaterialCounts(
                    uriAddress,
                    (p) =>
                    {
                        // Each category button gets the MaterialCount whose ID matches.
                        // FirstOrDefault yields null for an ID missing from the response, and
                        // Button_Click then ignores taps on that button.
                        btnJDBK.DataContext = p.Where(a => a.ID == "1001").FirstOrDefault();
                        btnXCBK.DataContext = p.Where(a => a.ID == "1002").FirstOrDefault();
                        btnHHQP.DataContext = p.Where(a => a.ID == "1003").FirstOrDefault();
                        btnPTBK.DataContext = p.Where(a => a.ID == "1004").FirstOrDefault();
                        btnZYPT.DataContext = p.Where(a => a.ID == "1005").FirstOrDefault();
                    },
                    (exception) =>
                    {
                        MessageBox.Show(exception.Message);
                    },
                    () =>
                     {
                         // Runs from the finally block in GetMaterialCounts, so the spinner stops
                         // whether the request succeeded, failed or the JSON could not be read.
                         progressBar1.Visibility = Visibility.Collapsed;
                         progressBar1.IsIndeterminate = false;
                     }
                );
            }
            else
            {
                MessageBox.Show("当前设备没有网络连接！");
            }
        }

        /// <summary>
        /// Starts an asynchronous read of the URL and passes the result to the callbacks from the
        /// completion event; every callback is optional. On a transport error only onError runs,
        /// and because the return sits inside try, onFinally still runs. A deserialization
        /// exception also passes through finally before leaving the handler.
        /// </summary>
        private void GetMaterialCounts(string uriAddress, Action<List<MaterialCount>> onGetMaterialCountsCompleted = null, Action<Exception> onError = null, Action onFinally = null)
        {
            WebClient proxy = new WebClient();
            progressBar1.Visibility = Visibility.Visible;
            progressBar1.IsIndeterminate = true;
            proxy.OpenReadCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error != null)
                    {
                        if (onError != null)
                        {
                            onError(e.Error);
                        }
                        return;
                    }
                    Stream stream = e.Result;
                    // The response body is read as a JSON array of MaterialCount objects.
                    DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(List<MaterialCount>));
                    List<MaterialCount> materialCounts = dcjs.ReadObject(stream) as List<MaterialCount>;

                    if (onGetMaterialCountsCompleted != null)
                    {
                        onGetMaterialCountsCompleted(materialCounts);
                    }
                }
                finally
                {
                    if (onFinally != null)
                    {
                        onFinally();
                    }
                }
            };
            proxy.OpenReadAsync(new Uri(uriAddress, UriKind.Absolute));
        }

        /// <summary>
        /// Shared click handler for the category buttons. The category comes from the button's
        /// DataContext set in the constructor, and a button without one does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MaterialCount category = button.DataContext as MaterialCount;
            if (category != null)
            {
                id = category.ID;
                Back.Visibility = Visibility.Collapsed;
                Page2.Visibility = Visibility.Visible;
                Page3.Visibility = Visibility.Collapsed;
                OnNavigatedToPage2();
            }
        }

        /// <summary>
        /// Shows the list view for id: puts the Page2 buttons on the app bar and sets the header
        /// from the storage-path lookup. When a network is present it fetches the category's item
        /// list from the URL that UrlManager holds for this ID.
        /// </summary>
        private void OnNavigatedToPage2()
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBar.Buttons.Add(m_Page2BackButton);

            ApplicationBar.Buttons.Add(m_Page2ManageButton);

            ApplicationBar.IsVisible = true;

            string categoryName;
            string searchPattern;
            string dataDirectory;
            ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
            TopicText.Text = categoryName;

            if (id.Length > 0)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    string uriAddress = UrlManager.UrlList.Where(a => a.ID == id).FirstOrDefault().UrlAddress;
                    GetMaterialCategory(
                        uriAddress,
                        (p) =>
                        {
                            // Item URLs are built from the category base URL and the item ID. With
                            // p.Url "U/" and ID "7", the thumbnail is
                            // "U/thumbnail/thumbnail7.png", the zip is "U/zip/zip7.zip" and the
                            // preview is "U/preview/preview7.jpg".
                            p.Items.ForEach(obj =>
                            {
                                obj.ThumbnailUrl = p.Url + "thumbnail/thumbnail" + obj.ID + ".png";
                                obj.ZipUrl = p.Url + "zip/zip" + obj.ID + ".zip";
                                obj.PreviewUrl = p.Url + "preview/preview" + obj.ID + ".jpg";
                                obj.MaterialCategoryID = p.ID;
                            });
                            // Binding the filled category to LayoutRoot lets the list and its row
                            // buttons reach each CategoryItem through their DataContext.
                            LayoutRoot.DataContext = p;
                        },
                        (exception) =>
                       {
                           MessageBox.Show(exception.Message);
                       },
                        () =>
                        {
                           
                            // Only the spinner's animation stops here; its Visibility is left as
                            // it was.
                            progressBar1.IsIndeterminate = false;
                        }
                    );
                }
                else
                {
                    MessageBox.Show("当前设备没有网络连接！");
                }
            }
        }

        /// <summary>
        /// Same pattern as GetMaterialCounts, but for a single MaterialCategory object, and it does
        /// not change the progress bar's Visibility.
        /// </summary>
        private void GetMaterialCategory(string uriAddress, Action<MaterialCategory> onGetMaterialCategoryCompleted = null, Action<Exception> onError = null, Action onFinally = null)
        {
            WebClient proxy = new WebClient();
            progressBar1.IsIndeterminate = true;
            proxy.OpenReadCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error != null)
                    {
                        if (onError != null)
                        {
                            onError(e.Error);
                        }
                        return;
                    }
                    Stream stream = e.Result;
                    DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(MaterialCategory));
                    MaterialCategory materialCategory = dcjs.ReadObject(stream) as MaterialCategory;

                    if (onGetMaterialCategoryCompleted != null)
                    {
                        onGetMaterialCategoryCompleted(materialCategory);
                    }
                }
                finally
                {
                    if (onFinally != null)
                    {
                        onFinally();
                    }
                }
            };
            proxy.OpenReadAsync(new Uri(uriAddress, UriKind.Absolute));
        }

        /// <summary>
        /// Downloads the row's zip archive. The row button is hidden and disabled while the row's
        /// progress bar shows the percentage, and UnZip stores the contents and restores the row
        /// when the read completes.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            m_CurrentBack = (sender as Button).Parent as Grid;
            (sender as Button).Visibility = Visibility.Collapsed;
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var btn = sender as Button;
                btn.IsEnabled = false;
                var categoryItem = btn.DataContext as CategoryItem;
                WebClient client = new WebClient();
                progressBar1.IsIndeterminate = true;
                client.OpenReadAsync(new Uri(categoryItem.ZipUrl, UriKind.Absolute));
                client.DownloadProgressChanged += (a, b) =>
                {
                    // The progress value is set through the Dispatcher so the ProgressBar update
                    // runs on the UI thread.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        // The bar is looked up from m_CurrentBack at each event, so it follows
                        // whichever row was started last.
                        var progressbar = ApplicationHelper.GetChild<ProgressBar>(m_CurrentBack);
                        progressbar.Value = b.ProgressPercentage;
                    });
                };
                client.OpenReadCompleted += (a, b) =>
                {
                    UnZip(btn, client, categoryItem, b);
                    progressBar1.IsIndeterminate = false;
                };
            }
            else
            {
                MessageBox.Show("当前设备没有网络连接！");
            }
        }

        /// <summary>
        /// Extracts a downloaded archive into the category's storage folder and records the stored
        /// paths on a new Material, which is added to App.materialList. On an error or cancellation
        /// only the button is re-enabled. In both cases the row button is shown again and its
        /// progress bar is hidden.
        /// </summary>
        private void UnZip(Button btn, WebClient client, CategoryItem categoryItem, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                Material material = new Material();
                material.ID = categoryItem.ID;

                material.MaterialCategoryID = id;
                using (ZipInputStream stream = new ZipInputStream(e.Result))
                {
                    ZipEntry theEntry;
                    byte[] buffer = new byte[2048];
                    int size = 2048;

                    // Entries are read in archive order; the Read loops below consume each entry's
                    // data before GetNextEntry moves on.
                    while ((theEntry = stream.GetNextEntry()) != null)
                    {
                        if (theEntry != null)
                        {
                            string fileName = theEntry.Name;
                            // Names that are rooted, contain a drive-style colon or climb with
                            // ".." are skipped before any file is created.
                            if (!IsRelativeEntryName(fileName))
                            {
                                continue;
                            }
                            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                            string dataDirectory = ImageIsoPathManager.SetImageStoragePath(id);
                            // A name containing ".png" becomes the thumbnail, and Status is set to
                            // Finished only here. This path is what later ties the stored files
                            // back to this Material.
                            if (fileName != string.Empty && fileName.Contains(".png"))
                            {
                                material.ThumbnailPath = Path.Combine(dataDirectory, fileName);
                                material.Status = (int)DownloadStatus.Finished;
                                using (IsolatedStorageFileStream output = new IsolatedStorageFileStream(material.ThumbnailPath, FileMode.Create, isoFile))
                                {
                                    while (true)
                                    {
                                        // ZipInputStream.Read returns 0 at the end of the current
                                        // entry, so this loop copies exactly one entry into the
                                        // file.
                                        size = stream.Read(buffer, 0, buffer.Length);
                                        if (size > 0)
                                        {
                                            output.Write(buffer, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                continue;
                            }
                            
                            // Every other non-empty name not containing ".config" is written under
                            // its own name. The extension checks are independent, so a name
                            // matching several of them sets several fields. Names containing
                            // ".config" fall through to the parsing below.
                            if (fileName != string.Empty && !fileName.Contains(".config"))
                            {
                                if (fileName.Contains(".mtxbk"))
                                {
                                    material.MTXBK = Path.Combine(dataDirectory, fileName);
                                }
                                if (fileName.Contains(".jpg"))
                                {
                                    material.JPG = Path.Combine(dataDirectory, fileName);
                                }
                                if (fileName.Contains(".mtqp"))
                                {
                                    material.MTQP = Path.Combine(dataDirectory, fileName);
                                }
                                if (fileName.Contains(".ptbj"))
                                {
                                    material.PTBJ = Path.Combine(dataDirectory, fileName);
                                }
                                using (IsolatedStorageFileStream output = new IsolatedStorageFileStream(Path.Combine(dataDirectory, fileName), FileMode.Create, isoFile))
                                {
                                    while (true)
                                    {
                                        size = stream.Read(buffer, 0, buffer.Length);
                                        if (size > 0)
                                        {
                                            output.Write(buffer, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                continue;
                            }
                            // Only categories "1001" and "1002" read settings from the remaining
                            // entry; for other categories its contents are skipped.
                            if (id == "1001" || id == "1002")
                            {
                                // The reader leaves the zip stream open, so disposing it keeps the
                                // following entries readable.
                                StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true);
                                try
                                {
                                    // ReadToEnd reads only the rest of the current entry, not the
                                    // whole archive.
                                    string configs = reader.ReadToEnd();
                                    if (configs.Contains("text"))
                                    {
                                        int index = 0;
                                        // The value starts 7 characters past the start of the
                                        // first "text" and runs to the next double quote. For
                                        // example, with "text" at index 10 the scan starts at 17,
                                        // and a quote at 22 gives Substring(17, 5). If no quote
                                        // follows, index stays 0, the length goes negative and
                                        // Substring throws into the catch below.
                                        for (int i = configs.IndexOf("text") + 7; i < configs.Length; i++)
                                        {
                                            if (configs[i] == '"')
                                            {
                                                index = i;
                                                break;
                                            }
                                        }
                                        // The extracted text is URL-decoded before it is stored.
                                        material.ConfigText = HttpUtility.UrlDecode(configs.Substring(configs.IndexOf("text") + 7, index - configs.IndexOf("text") - 7));
                                    }
                                    // Category "1002" also reads an integer type in the same way.
                                    // A value that int.Parse rejects throws into the catch,
                                    // leaving ConfigType unset while ConfigText may already be
                                    // set.
                                    if (id == "1002" && configs.Contains("type"))
                                    {
                                        int index = 0;
                                        for (int i = configs.IndexOf("type") + 7; i < configs.Length; i++)
                                        {
                                            if (configs[i] == '"')
                                            {
                                                index = i;
                                                break;
                                            }
                                        }
                                        material.ConfigType = int.Parse(configs.Substring(configs.IndexOf("type") + 7, index - configs.IndexOf("type") - 7));
                                    }
                                }
                                catch
                                {
                                    reader.Dispose();

                                }
                            }

                        }
                    }

                }
                // The material is added whether or not a thumbnail was found; without one no .png
                // file exists for it, so Page3 builds no tile for it.
                App.materialList.Add(material);
                btn.Content = "已下载";
            }
            else
            {
                btn.IsEnabled = true;
            }
            // m_CurrentBack is reset from this button's own row, so the progress bar hidden below
            // belongs to the row being finished.
            m_CurrentBack = btn.Parent as Grid;
            btn.Visibility = Visibility.Visible;
            {
                var progressbar = ApplicationHelper.GetChild<ProgressBar>(m_CurrentBack);
                progressbar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only for names that stay relative. Null, rooted names and any name with a
        /// colon are refused, as is any segment equal to "..". For example "frames/a.png" passes,
        /// while "../a.png" and "a\..\b" fail. Rooted names matter because Path.Combine returns its
        /// second argument unchanged when that argument is rooted.
        /// </summary>
        private static bool IsRelativeEntryName(string entryName)
        {
            if (entryName == null || Path.IsPathRooted(entryName) || entryName.Contains(":"))
            {
                return false;
            }
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Previews apply only to category "1005". A tap downloads the item's preview image and
        /// shows it in the popup, with the download button bound to the item.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ("1005" == id && this.listBox1.SelectedItem != null)
            {
                selectedIndex = this.listBox1.SelectedIndex;
                var categoryItem = this.listBox1.SelectedItem as CategoryItem;
                if (categoryItem != null)
                {
                    WebClient client = new WebClient();
                    progressBar1.IsIndeterminate = true;
                    client.OpenReadAsync(new Uri(categoryItem.PreviewUrl, UriKind.Absolute));
                    client.OpenReadCompleted += (obj, args) =>
                    {
                        if (!args.Cancelled && args.Error == null)
                        {
                            var img = new BitmapImage();
                            img.SetSource(args.Result);
                            previewImage.Source = img;
                            previewPopup.IsOpen = true;
                            btnload.DataContext = categoryItem;
                            // The download button is hidden for an item already finished and shown
                            // for one never downloaded. A listed item that is not finished keeps
                            // the button's previous visibility.
                            var m = App.materialList.Where(p => p.ID == categoryItem.ID).FirstOrDefault();
                            if (m != null)
                            {
                                if (m.Status == (int)DownloadStatus.Finished)
                                {
                                    btnload.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                btnload.Visibility = Visibility.Visible;
                            }
                            // The app bar is hidden while the popup is open;
                            // previewImage_MouseLeftButtonUp, btnload_Click and the back key show
                            // it again.
                            ApplicationBar.IsVisible = false;
                        }

                        progressBar1.IsIndeterminate = false;
                    };
                }
                // Clearing the selection lets the same row be tapped again. The SelectionChanged
                // this raises has a null SelectedItem, so the guard above skips it.
                listBox1.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// A tap on the preview image closes the popup and brings back the app bar.
        /// </summary>
        private void previewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            previewPopup.IsOpen = false;
            ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// Downloads the item shown in the preview. The row container is found through
        /// selectedIndex, and its button and progress bar are captured directly rather than read
        /// from m_CurrentBack.
        /// </summary>
        private void btnload_Click(object sender, RoutedEventArgs e)
        {
            previewPopup.IsOpen = false;
            var btn = sender as Button;
            var categoryItem = btn.DataContext as CategoryItem;
            WebClient client = new WebClient();
            progressBar1.IsIndeterminate = true;
            var item = listBox1.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
            var button = ApplicationHelper.GetChild<Button>(item);
            m_CurrentBack = button.Parent as Grid;
            var progressbar = ApplicationHelper.GetChild<ProgressBar>(item);
            button.Visibility = Visibility.Collapsed;
            client.OpenReadAsync(new Uri(categoryItem.ZipUrl, UriKind.Absolute));
            client.DownloadProgressChanged += (a, b) =>
            {
                // Unlike btnDownload_Click, the value is set straight from the event without the
                // Dispatcher.
                progressbar.Value = b.ProgressPercentage;
            };
            client.OpenReadCompleted += (a, b) =>
            {
                // UnZip restores the row itself. The lines after it then set the downloaded
                // state when the download worked, and bring back the app bar that the popup hid.
                UnZip(button, client, categoryItem, b);
                if (b.Error == null && !b.Cancelled)
                {
                    button.IsEnabled = false;
                    button.Content = "已下载";
                }
                button.Visibility = Visibility.Visible;
                progressbar.Visibility = Visibility.Collapsed;
                ApplicationBar.IsVisible = true;
            };


        }
        /// <summary>
        /// Shows the management view. The Page3 buttons go on the app bar, but the bar stays hidden
        /// until edit mode; the caption is reset to its non-edit text, and the stored thumbnails
        /// are loaded.
        /// </summary>
        protected void OnNavigatedToPage3()
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBar.Buttons.Add(m_Page3BackButton);
            ApplicationBar.Buttons.Add(m_Page3DeleteButton);
            ApplicationBar.IsVisible = false;
            string categoryName;
            string searchPattern;
            string dataDirectory;
            ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
            txtCategory.Text = categoryName;
            btnEdit.Content = "编辑";
            btnEdit.Focus();

            GetImageMaterial();
        }

        /// <summary>
        /// Rebuilds the thumbnail grid from the stored files that match the category's search
        /// pattern, taking only names containing ".png". Each thumbnail gets a fresh Material whose
        /// data paths are copied from the App.materialList entry with the same thumbnail path, if
        /// there is one. Any exception ends the build silently, keeping the tiles made so far, and
        /// an empty grid gets a placeholder text.
        /// </summary>
        private void GetImageMaterial()
        {
            try
            {

                wrapPanel.Children.Clear();
                List<Material> imgsMatrial = new List<Material>();


                string categoryName;
                string searchPattern;
                string dataDirectory;
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
                txtCategory.Text = categoryName;
                string[] files = iso.GetFileNames(searchPattern);
                for (int i = 0; i < files.Length; i++)
                {
                    Material mtt = new Material();
                    if (files[i].Contains(".png"))
                    {
                        // GetFileNames returns bare names, so the folder is joined back on to
                        // match the paths UnZip stored.
                        mtt.ThumbnailPath = Path.Combine(dataDirectory, files[i]);
                        var m= App.materialList.Where(p => p.ThumbnailPath == mtt.ThumbnailPath).FirstOrDefault();
                        if (m != null)
                        {
                            mtt.MTXBK = m.MTXBK;
                            mtt.JPG = m.JPG;
                            mtt.MTQP = m.MTQP;
                            mtt.PTBJ = m.PTBJ;
                        }
                        imgsMatrial.Add(mtt);
                    }
                }

                foreach (Material m in imgsMatrial)
                {
                    BitmapImage bmp = new BitmapImage();
                    using (IsolatedStorageFileStream stream = iso.OpenFile(m.ThumbnailPath, FileMode.Open, FileAccess.Read))
                    {
                        bmp.SetSource(stream);
                        Image image = new Image();
                        image.Source = bmp;
                        // Each tile is a 90 by 90 panel around an 80 by 80 image. The Material is
                        // its DataContext, so taps and deletion can reach it.
                        image.Height = 80;
                        image.Width = 80;
                        StackPanel spanel = new StackPanel();
                        spanel.Height = 90;
                        spanel.Width = 90;
                        spanel.Children.Add(image);
                        spanel.Margin = new Thickness(25, 25, 25, 2);
                        spanel.DataContext = m;
                        spanel.MouseLeftButtonDown += new MouseButtonEventHandler(panel_MouseLeftButtonDown);
                        wrapPanel.Children.Add(spanel);
                    }
                }

            }
            catch
            {
            }

            if (wrapPanel.Children.Count == 0)
            {
                TextBlock text = new TextBlock();
                text.Text = "当前没有可用素材";
                text.Margin = new Thickness(25, 25, 25, 2);
                wrapPanel.Children.Add(text);
            }
        }

        /// <summary>
        /// Outside edit mode a tap shows a hint for the category. In edit mode it toggles the
        /// tile's selection marker and its Material in tempList.
        /// </summary>
        private void panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((btnEdit.Content).ToString() == "编辑")
            {
                if ("1001" == id || "1002" == id)
                {
                    MessageBox.Show("这个素材已经成功下载,可以在\"美化图片-边框\"里直接使用哦！");
                }
                if ("1003" == id)
                {
                    MessageBox.Show("这个素材已经成功下载,可以在\"美化图片-文字\"里直接使用哦！");
                }
                if ("1004" == id)
                {
                    MessageBox.Show("这个素材已经成功下载,可以在\"拼图-模板拼图/图片拼接\"里直接使用哦！");
                }
                if ("1005" == id)
                {
                    MessageBox.Show("这个素材已经成功下载,可以在\"拼图-自由拼图\"里直接使用哦！");
                }
            }
            else
            {
                // The tap lands on an image inside the tile, so its parent is the tile's
                // StackPanel.
                StackPanel panel = ((FrameworkElement)e.OriginalSource).Parent as StackPanel;
                // A tile holds either the thumbnail alone or the thumbnail plus a marker image
                // tagged "ico". With one child, the first pass adds the marker and selects the
                // Material. With two, the first pass skips the thumbnail and the second finds the
                // marker, removes it and deselects.
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    Image image = panel.Children[i] as Image;
                    if ((image.DataContext).ToString() == "ico")
                    {
                        tempList.Remove(panel.DataContext as Material);
                        panel.Children.Remove(image);
                        break;
                    }
                    else
                    {
                        if (panel.Children.Count == 1)
                        {
                            Image ima = new Image();
                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.SetSource(Application.GetResourceStream(new Uri("Images/item_select.png", UriKind.Relative)).Stream);
                            ima.Source = bitmapImage;
                            ima.Width = 25;
                            ima.Height = 25;
                            // The marker is a 25 by 25 image; its negative top margin pulls it up
                            // toward the thumbnail.
                            ima.Margin = new Thickness(60, -30, 0, 0);
                            ima.DataContext = "ico";
                            panel.Children.Add(ima);
                            tempList.Add(panel.DataContext as Material);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles edit mode. Entering shows the delete bar and a prompt in the header. Leaving
        /// removes the marker from every selected tile, empties tempList and restores the header.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string categoryName;
            string searchPattern;
            string dataDirectory;
            if ((btnEdit.Content).ToString() == "编辑")
            {
                ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
                txtCategory.Text = "请选择素材";
                ApplicationBar.IsVisible = true;
                btnEdit.Content = "取消";
            }
            else
            {
                if (tempList.Count > 0)
                {
                    for (int i = 0; i < wrapPanel.Children.Count; i++)
                    {
                        StackPanel stackPanel = wrapPanel.Children[i] as StackPanel;
                        // The ForEach runs over a copy, so items can be removed from tempList
                        // inside it.
                        tempList.ToList().ForEach(p =>
                        {
                            if (p == (stackPanel.DataContext as Material))
                            {
                                for (int j = 0; j < stackPanel.Children.Count; j++)
                                {
                                    Image image = stackPanel.Children[j] as Image;
                                    if ((image.DataContext).ToString() == "ico")
                                    {
                                        tempList.Remove(stackPanel.DataContext as Material);
                                        stackPanel.Children.Remove(image);
                                        break;
                                    }
                                }
                            }
                        });
                    }
                }
                ApplicationBar.IsVisible = false;
                btnEdit.Content = "编辑";
                ImageIsoPathManager.GetImageStoragePath(id, out categoryName, out searchPattern, out dataDirectory);
                txtCategory.Text = categoryName;
            }
        }

        /// <summary>
        /// The default back action is cancelled and the key walks the views instead. On the root
        /// view it goes back in the page stack, or lets the default action run when there is
        /// nowhere to go back to. On Page2 it closes an open preview or returns to root, and on
        /// Page3 it returns to Page2.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            if (Back.Visibility == Visibility.Visible)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    e.Cancel = false;
                }
            }
            // The Page2 check must come before the Page3 check. Each branch changes which view is
            // visible, and in the reverse order a press on Page3 would show Page2 and then fall
            // into the Page2 branch, skipping straight to root.
            if (Page2.Visibility == Visibility.Visible)
            {
                if (previewPopup.IsOpen)
                {
                    previewPopup.IsOpen = false;
                    ApplicationBar.IsVisible = true;
                }
                else
                {
                    Back.Visibility = Visibility.Visible;
                    btnJDBK.Focus();
                    LayoutRoot.DataContext = null;
                    ApplicationBar.IsVisible = false;
                    Page2.Visibility = Visibility.Collapsed;
                    Page3.Visibility = Visibility.Collapsed;
                }
                
            }

            if (Page3.Visibility == Visibility.Visible)
            {
                Back.Visibility = Visibility.Collapsed;
                Page2.Visibility = Visibility.Visible;
                Page3.Visibility = Visibility.Collapsed;
                OnNavigatedToPage2();
            }
        }

        /// <summary>
        /// Opens TestView.xaml through the page's NavigationService.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/TestView.xaml", UriKind.Relative));
        }
    }
}
