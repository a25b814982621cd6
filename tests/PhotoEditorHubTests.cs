// The photo editor hub (PritavoFramePage, MainEditor) driven through the shell as a user does, on pictures the tests make.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    /// <summary>
    /// Each test starts the app afresh through the shell, picks a generated JPEG from one of the
    /// main page entries, and checks the hub's page, its buttons and the shared App.mainEditor
    /// state.
    /// </summary>
    public class PhotoEditorHubTests
    {
        /// <summary>A JPEG of the given size (black top-left corner), with an EXIF orientation when one is given.</summary>
        static string MakeJpeg(int w, int h, ushort orientation = 0)
        {
            var wb = new WriteableBitmap(w, h);
            for (int i = 0; i < wb.Pixels.Length; i++)
                wb.Pixels[i] = i % w < w / 4 && i / w < h / 4 ? unchecked((int)0xFF000000) : unchecked((int)0xFFFF0000) | (i % w * 255 / w);
            var ms = new MemoryStream();
            wb.SaveJpeg(ms, w, h, 0, 90);
            byte[] jpg = ms.ToArray();
            if (orientation != 0)
            {
                // APP1 "Exif": big-endian TIFF with one entry, Orientation (0x0112) SHORT
                byte[] tiff = { 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0, 0 };
                // The APP1 length counts its own two bytes, the six bytes of "Exif" and its two
                // zeros, and the 28-byte TIFF block, giving 36; only the low length byte is
                // written.
                byte[] head = { 0xFF, 0xE1, 0, (byte)(8 + tiff.Length), 0x45, 0x78, 0x69, 0x66, 0, 0 };
                // The segment is spliced in right after the two-byte JPEG start-of-image marker,
                // ahead of every segment the encoder wrote.
                jpg = jpg.Take(2).Concat(head).Concat(tiff).Concat(jpg.Skip(2)).ToArray();
            }
            // The name depends only on the size and orientation, so calls with the same arguments
            // write over one shared temp file.
            string path = Path.Combine(Path.GetTempPath(), "hub-" + w + "x" + h + "-" + orientation + ".jpg");
            File.WriteAllBytes(path, jpg);
            return path;
        }

        static ShellPhone OpenPhoto(string entry, string file)
        {
            ShellPhone phone = AppStartTests.StartApp();
            // Answers queued by an earlier test are dropped, so no stale answer closes a message
            // box raised while opening the photo.
            phone.Answers.Clear();
            phone.Tap(entry);
            // Pick answers the photo chooser the entry button opens, with the given file.
            phone.Pick(file);
            return phone;
        }

        [Fact]
        public void APickedPhotoIsShownFittedAndKeptAsTheFirstSnapshot()
        {
            ShellPhone phone = OpenPhoto("BtnBeautify", MakeJpeg(1600, 1200));
            Assert.IsType<PritavoFramePage>(phone.Page);
            var shown = (WriteableBitmap)((Image)phone.Find("ImgMidWnd")).Source;
            // The 1600x1200 picture is scaled by 480/1600 = 0.3, the smaller of 480/1600 and
            // 630/1200, which gives 480x360.
            Assert.Equal(480, shown.PixelWidth);                 // fitted into the 480x630 client area
            Assert.Equal(360, shown.PixelHeight);
            // The working copy is scaled down to the quality size on its width, so the 1600-wide
            // source comes out ImageSize wide.
            Assert.Equal(PritavoDefine.ImageSize, App.mainEditor.MainBitmap.PixelWidth);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_1.jpg", App.mainEditor.UndoListPic);
            Assert.False(((Button)phone.Find("BtnMainPageUndo")).IsEnabled);
            Assert.False(((Button)phone.Find("BtnMainPageRedo")).IsEnabled);
        }

        [Fact]
        public void AnEditComesBackToTheHubAndUndoRedoStepThroughTheSnapshots()
        {
            ShellPhone phone = OpenPhoto("BtnBeautify", MakeJpeg(800, 600));
            // a tool page applies a crop to the main image and comes back with Param1=OK
            phone.Run(() => App.mainEditor.SetMainBitmap(new WriteableBitmap(400, 400)));
            // Navigating back with Param1=OK is how the hub learns that a tool page changed the
            // main image.
            phone.Run(() => phone.Frame.Navigate(new Uri("/PritavoFramePage.xaml?Param1=OK", UriKind.Relative)));
            Func<WriteableBitmap> shown = () => (WriteableBitmap)((Image)phone.Find("ImgMidWnd")).Source;
            Func<string, bool> enabled = name => ((Button)phone.Find(name)).IsEnabled;
            // The 400x400 result is fitted at min(480/400, 630/400) = 1.2, so 480 high, against
            // 360 for the 800x600 original.
            Assert.Equal(480, shown().PixelHeight);
            Assert.True(enabled("BtnMainPageUndo"));
            Assert.False(enabled("BtnMainPageRedo"));

            phone.Tap("BtnMainPageUndo");
            Assert.Equal(360, shown().PixelHeight);
            // Back on the first snapshot only redo is left, and the picture counts as saved again.
            Assert.Equal(eUndoStatus.UB_REDO, App.mainEditor.UndoEnable);
            Assert.False(enabled("BtnMainPageUndo"));
            Assert.True(PritavoDefine.IsSaved);

            phone.Tap("BtnMainPageRedo");
            Assert.Equal(480, shown().PixelHeight);
            Assert.Equal(eUndoStatus.UB_UNDO, App.mainEditor.UndoEnable);
            Assert.False(PritavoDefine.IsSaved);

            // a new edit after an undo drops the redo branch
            phone.Tap("BtnMainPageUndo");
            // A new edit made while a redo is pending becomes the newest snapshot, so Redo has
            // nothing to go to and returns false.
            phone.Run(() => App.mainEditor.SetMainBitmap(new WriteableBitmap(300, 100)));
            Assert.Equal(eUndoStatus.UB_UNDO, App.mainEditor.UndoEnable);
            Assert.False(App.mainEditor.Redo());
        }

        [Fact]
        public void TheMainImageIsCappedAtTheQualitySize()
        {
            // ImageSize is static and shared by every test, so it is put back in the finally block
            // even when an assertion fails.
            int old = PritavoDefine.ImageSize;
            try
            {
                PritavoDefine.ImageSize = 640;
                Assert.True(App.mainEditor.SetMainBitmap(new WriteableBitmap(1000, 2000), true));
                // 1000x2000 is over the 640 cap on its long side, so both sides are halved to
                // 320x640; 600x200 is under the cap and keeps its size.
                Assert.Equal(320, App.mainEditor.MainBitmap.PixelWidth);
                Assert.Equal(640, App.mainEditor.MainBitmap.PixelHeight);
                Assert.True(App.mainEditor.SetMainBitmap(new WriteableBitmap(600, 200), true));
                Assert.Equal(600, App.mainEditor.MainBitmap.PixelWidth);
                // An empty bitmap is refused with false.
                Assert.False(App.mainEditor.SetMainBitmap(new WriteableBitmap(0, 0)));
            }
            finally { PritavoDefine.ImageSize = old; }
        }

        [Fact]
        public void TheAppBarMenuReachesTheToolPages()
        {
            ShellPhone phone = OpenPhoto("BtnBeautify", MakeJpeg(800, 600));
            // The AppBar item is found by its menu text.
            phone.Tap("调色");                                   // a menu item of the hub's AppBar
            Assert.IsType<AdjustColor>(phone.Page);
        }

        [Fact]
        public void TheCameraPhotoIsTurnedByItsExifOrientationAndBackAsksToDiscardIt()
        {
            ShellPhone phone = OpenPhoto("BtnCameraEdit", MakeJpeg(400, 200, 6));
            // Orientation 6 turns the 400x200 file a quarter turn, so the main image is 200 wide
            // and 400 high.
            Assert.Equal(200, App.mainEditor.MainBitmap.PixelWidth);   // turned 90 degrees
            Assert.Equal(400, App.mainEditor.MainBitmap.PixelHeight);
            Assert.Equal("WP.jpg", PritavoDefine.SaveFileName);

            // Answers are used in queue order: Cancel on the first Back keeps the hub, and OK on
            // the second discards the photo and returns to MainPage.
            phone.Answers.Enqueue(MessageBoxResult.Cancel);
            phone.Back();
            Assert.IsType<PritavoFramePage>(phone.Page);
            phone.Answers.Enqueue(MessageBoxResult.OK);
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            Assert.Null(App.mainEditor.MainBitmap);
        }

        [Fact]
        public void ATombstonedAppGetsItsWorkingImageBack()
        {
            ShellPhone phone = OpenPhoto("BtnBeautify", MakeJpeg(600, 400));
            phone.Deactivate();
            // Dropping the in-memory data makes the check below depend on what the hub stored when
            // it was deactivated.
            App.mainEditor.ClearMemoryData();                      // the instance is gone
            phone.Activate(true);
            Assert.Equal(600, App.mainEditor.MainBitmap.PixelWidth);
            // The restored 600x400 image is shown fitted at 480/600 = 0.8, so 480 wide.
            Assert.Equal(480, App.mainEditor.ShowBitmap.PixelWidth);
        }
    }
}
