/*
 * Exercises the material centre end to end: listing a category's items from a local feed,
 * downloading simple and colour frames into isolated storage and App.materialList, deleting them
 * in the manage view, reloading them after a simulated restart, and retrying a failed download.
 * OpenCategory first deletes the stored frame files and clears App.materialList, because isolated
 * storage and the static App state are shared between tests. One test adds a feed item on disk for
 * its own run and removes it in a finally block.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using Pritavo.Phone.WpDsp;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    public class MaterialsTests
    {
        /// <summary>
        /// Every item's zip and thumbnail URL must start with this prefix, followed by the category
        /// folder and a zip/ or thumbnail/ subfolder.
        /// </summary>
        const string Feed = "http://materials.example/appadmin/testjson/v1/photoeditor/android/";

        /// <summary>Starts the app with no downloaded materials and opens a category of the material centre.</summary>
        static ShellPhone OpenCategory(string button)
        {
            // Only the files are deleted; the folders stay.
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string dir in new[] { "SuCai/Borders/ColorBorder", "SuCai/Borders/SimpleBorder" })
                    if (iso.DirectoryExists(dir))
                        foreach (string f in iso.GetFileNames(dir + "/*")) iso.DeleteFile(dir + "/" + f);
            ShellPhone phone = AppStartTests.StartApp();
            // Cleared after start, since StartApp can reload saved materials into the list.
            App.materialList.Clear();
            phone.Tap("BtnSucai");
            phone.Tap(button);
            return phone;
        }

        [Fact]
        public void DownloadingASimpleFrameStoresItsFilesAndListsIt()
        {
            ShellPhone phone = OpenCategory("btnJDBK");
            var item = Assert.IsType<CategoryItem>(Assert.Single(((ListBox)phone.Find("listBox1")).Items));
            Assert.Equal(Feed + "jiandanbiankuang/zip/zip100101.zip", item.ZipUrl);
            Assert.Equal(Feed + "jiandanbiankuang/thumbnail/thumbnail100101.png", item.ThumbnailUrl);
            Assert.Equal("1001", item.MaterialCategoryID);

            phone.Tap("下载");

            Material m = Assert.Single(App.materialList);
            Assert.Equal("100101", m.ID);
            Assert.Equal("1001", m.MaterialCategoryID);
            Assert.Equal((int)DownloadStatus.Finished, m.Status);
            Assert.Equal("白边", m.ConfigText);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(iso.FileExists(m.ThumbnailPath));
                Assert.True(iso.FileExists(m.MTXBK));
            }
            // The frame reader the Border tool uses frames a photo with it.
            var frame = new CFrameNewSimple();
            Assert.True(frame.ReadFrameFile(m.MTXBK, false));
            // A composite wider than the 200-pixel photo shows that the frame adds a border around
            // it.
            Assert.True(frame.GetCompositeImage(new WriteableBitmap(200, 150)).PixelWidth > 200);
            Assert.NotNull(ShowsText(phone.Page, "已下载"));
        }

        static object ShowsText(UIElement e, string text)
        {
            // Depth-first search through LogicalChildren for a ContentControl whose string content
            // equals text. It returns that control, or null if none matches.
            if (e is ContentControl c && (c.Content as string) == text) return c;
            return e.LogicalChildren.Select(x => ShowsText(x, text)).FirstOrDefault(x => x != null);
        }

        [Fact]
        public void AColourFrameKeepsItsNameAndBlendTypeFromItsConfig()
        {
            ShellPhone phone = OpenCategory("btnXCBK");
            phone.Tap("下载");

            Material m = Assert.Single(App.materialList);
            Assert.Equal("灰边", m.ConfigText);
            Assert.Equal(2, m.ConfigType);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(iso.FileExists(m.JPG));
        }

        [Fact]
        public void TheManageViewDeletesADownloadedItem()
        {
            ShellPhone phone = OpenCategory("btnJDBK");
            phone.Tap("下载");
            Material m = Assert.Single(App.materialList);

            phone.Tap("素材管理");
            phone.Tap("btnEdit");
            // In edit mode, a tap in the panel picks the item; the queued OK answers the delete
            // confirmation.
            phone.TapAt("wrapPanel", "70,65");
            phone.Answers.Enqueue(MessageBoxResult.OK);
            phone.Tap("删除");

            Assert.Empty(App.materialList);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.False(iso.FileExists(m.ThumbnailPath));
                Assert.False(iso.FileExists(m.MTXBK));
            }
            // With no materials, the panel holds a single TextBlock.
            Assert.Equal("当前没有可用素材", Assert.IsType<TextBlock>(Assert.Single(((Panel)phone.Find("wrapPanel")).Children)).Text);
        }

        [Fact]
        public void DownloadedMaterialsAreListedAgainAfterARestart()
        {
            ShellPhone phone = OpenCategory("btnJDBK");
            phone.Tap("下载");
            phone.Back();
            phone.Back();
            phone.Back();
            // Three Backs lead out of the app.
            Assert.True(phone.Closed);

            // A new process: nothing in memory but what the app saved.
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App.materialList = new List<Material>();
            AppStartTests.StartApp();

            Assert.Equal("100101", Assert.Single(App.materialList).ID);
        }

        [Fact]
        public void AColourFrameWhoseBlendTypeIsNotANumberIsStillStored()
        {
            // Builds item 100200 from the shipped images of 100201, with a config whose type is
            // not a number. The percent-encoded text must come back as the same name as in the
            // earlier colour frame test.
            string shipped = System.IO.Path.Combine(LocalServer.Server.DataRoot, "Materials", "xuancaibiankuang", "100201");
            string item = System.IO.Path.Combine(LocalServer.Server.DataRoot, "Materials", "xuancaibiankuang", "100200");
            System.IO.Directory.CreateDirectory(item);
            try
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(item, "100200.config"), "{\"text\":\"%E7%81%B0%E8%BE%B9\",\"type\":\"x\"}");
                System.IO.File.Copy(System.IO.Path.Combine(shipped, "100201.jpg"), System.IO.Path.Combine(item, "100200.jpg"));
                System.IO.File.Copy(System.IO.Path.Combine(shipped, "100201.png"), System.IO.Path.Combine(item, "100200.png"));
                ShellPhone phone = OpenCategory("btnXCBK");
                phone.Tap("下载");

                Material m = Assert.Single(App.materialList);
                Assert.Equal("100200", m.ID);
                Assert.Equal("灰边", m.ConfigText);
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                    Assert.True(iso.FileExists(m.JPG));
            }
            finally { System.IO.Directory.Delete(item, true); }
        }

        [Fact]
        public void ADownloadFromThePreviewThatFailsCanBeTriedAgain()
        {
            ShellPhone phone = OpenCategory("btnZYPT");
            // Tapping an item opens its preview popup.
            phone.TapAt("listBox1", "40,40");
            Assert.True(((System.Windows.Controls.Primitives.Popup)phone.Find("previewPopup")).IsOpen);
            // The default proxy is saved and restored in finally, so later tests reach the server
            // again.
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // the server cannot be reached
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9/");
            try { phone.Tap("btnload"); }
            finally { System.Net.WebRequest.DefaultWebProxy = proxy; }

            Assert.Empty(App.materialList);
            // After the failure, the first row's button still offers download and stays enabled.
            var row = ApplicationHelper.GetChild<Button>(((ListBox)phone.Find("listBox1")).ItemContainerGenerator.ContainerFromIndex(0));
            Assert.Equal("下载", row.Content);
            Assert.True(row.IsEnabled);
        }
    }
}
