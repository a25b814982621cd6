// Save jobs: SaveSharePage (album, SavedImages, lock screen), QualitySetting, LockScreenSettingPage.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using pritavo;
using Windows.Phone.System.UserProfile;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor clears SavedImages and the
    /// album folder is new before every test; Dispose runs after it.
    /// </summary>
    public class SaveTests : IDisposable
    {
        const string SavedDir = "Shared/ShellContent/SavedImages";
        /// <summary>
        /// A new Guid per instance gives each test its own album folder, so counting files sees
        /// only that test's saves.
        /// </summary>
        readonly string pictures = Path.Combine(Path.GetTempPath(), "pritavo-save-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by Quality, which each save test calls before EditAndSave.
        /// </summary>
        ShellPhone phone;

        public SaveTests()
        {
            PhoneStandIn.Pictures.Folder = pictures;
            // a phone with no earlier saves
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string f in SavedImages()) iso.DeleteFile(SavedDir + "/" + f);
        }

        public void Dispose()
        {
            // The quality size and auto-save setting would otherwise carry over from this test
            // into the next one.
            PritavoDefine.ImageSize = 1248;
            App.mainEditor.Add_Settings("AutoSaveService", 0);
            if (Directory.Exists(pictures)) Directory.Delete(pictures, true);
        }

        /// <summary>
        /// Searches subfolders too; an absent folder means nothing was saved yet and gives an empty
        /// array.
        /// </summary>
        string[] Saved() { return Directory.Exists(pictures) ? Directory.GetFiles(pictures, "*.jpg", SearchOption.AllDirectories) : new string[0]; }

        /// <summary>
        /// Returns file names only, without the folder, or an empty array when the folder has not
        /// been made yet.
        /// </summary>
        static string[] SavedImages()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                return iso.DirectoryExists(SavedDir) ? iso.GetFileNames(SavedDir + "/*") : new string[0];
        }

        /// <summary>Sets the size and auto-save on QualitySetting, as the user does.</summary>
        void Quality(string sizeButton, bool autoSave)
        {
            // started here, in the test, so that the app's async work runs on the phone's UI thread
            phone = AppStartTests.StartApp();
            // The quality page is opened by navigation, since the test needs only its controls.
            phone.Run(() => phone.Frame.Navigate(new Uri("/QualitySetting.xaml", UriKind.Relative)));
            phone.Tap(sizeButton);
            // Tapping toggles the switch, so it is tapped only when its state differs from the one
            // wanted.
            if (((ToggleSwitch)phone.Find("AutoSaveSwitch")).IsChecked != autoSave) phone.Tap("AutoSaveSwitch");
            phone.Back();
        }

        /// <summary>An edited picture in the editor (as the hub leaves it), then the hub's Save.</summary>
        void EditAndSave(int w, int h)
        {
            // Runs on the phone's UI thread because it creates a WriteableBitmap and changes the
            // editor.
            phone.Run(() =>
            {
                var bmp = new WriteableBitmap(w, h);
                for (int i = 0; i < bmp.Pixels.Length; i++) bmp.Pixels[i] = unchecked((int)0xFF2080C0) + (i % w);
                PritavoDefine.SaveFileName = "edited.jpg";
                App.mainEditor.SetMainBitmap(bmp, true);
                // Marks the picture as a new edit; without it a second save is refused, as the
                // BtnSave test shows.
                PritavoDefine.IsRecentlyChanged = true;
            });
            // With auto-save on, arriving on SaveSharePage is enough to write the picture.
            phone.Run(() => phone.Frame.Navigate(new Uri("/View/SaveSharePage.xaml", UriKind.Relative)));
            Assert.IsType<SaveSharePage>(phone.Page);
        }

        [Fact]
        public void SavingWritesThePictureAtMostTheChosenSizeAndPrunesSavedImages()
        {
            Quality("radioButtonSmall", true);
            EditAndSave(1000, 700);
            string file = Assert.Single(Saved());
            var jpeg = new BitmapImage();
            using (var s = File.OpenRead(file)) jpeg.SetSource(s);
            Assert.Equal(640, jpeg.PixelWidth);
            // The small size caps the long side at 640: 1000x700 is scaled by 0.64 to 640x448.
            Assert.Equal(448, jpeg.PixelHeight);
            Assert.Equal("已保存到相册", ((TextBlock)phone.Find("txtSavePrompt")).Text);

            // Each Back leaves SaveSharePage so that the next navigation saves again; seven album
            // files in total.
            for (int i = 0; i < 6; i++) { phone.Back(); EditAndSave(100, 80); }
            Assert.Equal(7, Saved().Length);
            // the newest five are kept before each save, the new one joins them
            string[] kept = SavedImages();
            Assert.Equal(6, kept.Length);
            object last = null;
            // SavedImageIndex holds the number the latest save was named with.
            App.mainEditor.ReadValue_Settings("SavedImageIndex", ref last);
            Assert.Contains(last + ".jpg", kept);
        }

        [Fact]
        public void WithAutoSaveOffOnlyTheSaveButtonSaves()
        {
            // With auto-save off, arriving on the page writes nothing and the Save button is
            // offered instead.
            Quality("radioButtonMidSmall", false);
            EditAndSave(300, 200);
            Assert.Empty(Saved());
            Assert.Equal(Visibility.Visible, phone.Find("BtnSave").Visibility);

            phone.Tap("BtnSave");
            Assert.Single(Saved());
            // phone.Out collects the text the app shows, such as message boxes.
            Assert.Contains("已经保存成功", phone.Out.ToString());
            // a second tap with no new edit saves nothing more
            phone.Tap("BtnSave");
            Assert.Single(Saved());
            Assert.Contains("图片已保存过", phone.Out.ToString());
        }

        [Fact]
        public void TheLockScreenButtonSetsTheEditedPicture()
        {
            Quality("radioButtonSmall", false);
            EditAndSave(320, 240);
            phone.Tap("BtnLockScreen");
            // The lock screen URI points at a single lockscreen.jpg in the app's local store.
            Assert.Equal("ms-appdata:///Local/lockscreen.jpg", LockScreen.GetImageUri().OriginalString);
            BitmapImage img = null;
            // Decoding happens through phone.Run because BitmapImage is created on the UI thread.
            phone.Run(() => img = ReadIso("lockscreen.jpg"));
            // 320 is under the small size's 640 cap, so the lock screen picture keeps the edited
            // width.
            Assert.Equal(320, img.PixelWidth);
        }

        [Fact]
        public void TheLockScreenSettingsEntryListsTheSavesAndSetsTheChosenOne()
        {
            Quality("radioButtonSmall", true);
            EditAndSave(200, 100);
            // The WallpaperSettings query opens the lock screen settings list instead of the main
            // page.
            phone.Run(() => phone.Frame.Navigate(new Uri("/MainPage.xaml?WallpaperSettings=1", UriKind.Relative)));
            var list = (ListBox)phone.Find("RecentlySavedList");
            // The list shows the saved images, at most six.
            Assert.Equal(Math.Min(6, SavedImages().Length), list.Items.Count);

            // A tap inside the list selects the item under that point.
            phone.TapAt("RecentlySavedList", "40,40");
            var chosen = Assert.IsType<pritavo.CommonCs.LockScreenImage>(list.SelectedItem);
            phone.Tap("确定");
            string name = Path.GetFileName(chosen.FilePath);
            // The chosen save is copied into the LockScreen folder under its own name and set from
            // there.
            Assert.Equal("ms-appdata:///Local/LockScreen/" + name, LockScreen.GetImageUri().OriginalString);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(iso.FileExists("LockScreen/" + name));
            // Confirming the choice closes the app.
            Assert.True(phone.Closed);
        }

        static BitmapImage ReadIso(string path)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = iso.OpenFile(path, FileMode.Open))
            {
                var b = new BitmapImage();
                b.SetSource(s);
                return b;
            }
        }

        [Fact]
        public void TheLockScreenSettingsEntryOpensBeforeTheAppProvidesTheLockScreen()
        {
            // The flag is reset because an earlier test may have made the app the lock screen
            // provider.
            LockScreenManager.IsProvidedByCurrentApplication = false;                // first use: the lock screen is not the app's
            phone = AppStartTests.StartApp("/MainPage.xaml?WallpaperSettings=1");
            Assert.IsType<LockScreenSettingPage>(phone.Page);
            // Without the app providing the lock screen, no current image is shown.
            Assert.Null(((Image)phone.Find("CurrentLockScreenImg")).Source);
        }

        [Fact]
        public void PruningSavedImagesDropsTheOldestSaveAndKeepsAFileNamedOtherwise()
        {
            Quality("radioButtonSmall", true);
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                iso.CreateDirectory(SavedDir);
                // Five numbered saves plus a file with another name, as left by earlier saves.
                foreach (string f in new[] { "1.jpg", "2.jpg", "3.jpg", "4.jpg", "5.jpg", "header.jpg" })
                    iso.CreateFile(SavedDir + "/" + f).Dispose();
            }
            EditAndSave(100, 80);
            string[] kept = SavedImages();
            Assert.Contains("header.jpg", kept);
            Assert.DoesNotContain("1.jpg", kept);
            // 1.jpg goes, header.jpg is not counted, and 2–5 plus the new save make five numbered
            // files, six with header.jpg.
            Assert.Equal(6, kept.Length);
        }
    }
}
