// The effect tool (EffectPage, EffectsEdit) driven through the shell from the hub, on a picture made here.
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using Pritavo.Phone.WpDsp;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    public class EffectPageTests
    {
        static ShellPhone OpenEffectPage()
        {
            // Red follows the column, green rises down the rows (0..254), and blue is 40 on the
            // left half and 220 on the right.
            var wb = new WriteableBitmap(240, 320);
            for (int i = 0; i < wb.Pixels.Length; i++)
                wb.Pixels[i] = unchecked((int)0xFF000000) | (i % 240 << 16) | (i / 240 * 255 / 320 << 8) | (i % 240 < 120 ? 40 : 220);
            string file = Path.Combine(Path.GetTempPath(), "effect-page.jpg");
            using (var f = File.Create(file)) wb.SaveJpeg(f, 240, 320, 0, 90);
            // Start the app, go to beautify, pick the saved file, then open the effect page.
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnBeautify");
            phone.Pick(file);
            phone.Tap("特效");
            Assert.IsType<EffectPage>(phone.Page);
            return phone;
        }

        /// <summary>
        /// The pixels of the bitmap shown in the preview image control.
        /// </summary>
        static int[] Preview(ShellPhone phone) { return ((WriteableBitmap)((Image)phone.Find("ImgEffectMidWnd")).Source).Pixels; }

        /// <summary>
        /// Runs the filter on a copy, so bmp is left as it was, and returns the copy as the
        /// expected output; the filter's return value is ignored.
        /// </summary>
        static int[] Filtered(WriteableBitmap bmp, System.Func<int[], int, int, string, System.ComponentModel.BackgroundWorker, bool> effect)
        {
            int[] px = (int[])bmp.Pixels.Clone();
            effect(px, bmp.PixelWidth, bmp.PixelHeight, "/SuCai/Effects/", null);
            return px;
        }

        [Fact]
        public void AChosenEffectIsPreviewedAndOkAppliesItAsOneUndoStep()
        {
            ShellPhone phone = OpenEffectPage();
            // Copied before any edit, to compare with the result after OK.
            WriteableBitmap main = App.mainEditor.MainBitmap.Clone();
            Assert.Equal(App.mainEditor.ShowBitmap.Pixels, Preview(phone));        // the original first

            phone.Tap("艺术");
            phone.TapAt("LsbEffect", "130,30");                                     // 写生素描
            Assert.Equal(6, ((ListBox)phone.Find("LsbEffect")).Items.Count);
            // The preview is filtered from ShowBitmap, not from MainBitmap.
            Assert.Equal(Filtered(App.mainEditor.ShowBitmap, Effect.Effect_XieShengSuMiao), Preview(phone));
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("UndoList/EffectUndo/写生素描.jpg"));

            phone.Tap("确定");
            Assert.IsType<PritavoFramePage>(phone.Page);
            Assert.Equal("/PritavoFramePage.xaml?isFrom=Beautify", phone.Frame.CurrentSource.OriginalString);
            // OK applies the same filter to the full-size main bitmap.
            Assert.Equal(Filtered(main, Effect.Effect_XieShengSuMiao), App.mainEditor.MainBitmap.Pixels);
            // The undo picture number moves from 1 to 2. Leaving with Back instead keeps it at 1.
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);
            phone.Answers.Enqueue(System.Windows.MessageBoxResult.Cancel);         // the edited photo is unsaved: Back asks
            phone.Back();
            Assert.IsType<PritavoFramePage>(phone.Page);
        }

        [Fact]
        public void AFlickMovesToTheNextOrPreviousEffectAndBackLeavesThePhoto()
        {
            ShellPhone phone = OpenEffectPage();
            int[] main = (int[])App.mainEditor.MainBitmap.Pixels.Clone();
            var list = (ListBox)phone.Find("LsbEffect");

            phone.Flick("GridMidImage", "left");
            // A left flick moves from the original at index 0 to index 1.
            Assert.Equal(1, list.SelectedIndex);
            Assert.Equal(Filtered(App.mainEditor.ShowBitmap, Effect.Effect_JingdianLomo), Preview(phone));
            phone.Flick("GridMidImage", "right");
            phone.Flick("GridMidImage", "right");
            // Going right past index 0 wraps to index 14, so the list shown on opening has 15
            // entries.
            Assert.Equal(14, list.SelectedIndex);                                  // from the original round to the last

            phone.Back();
            Assert.IsType<PritavoFramePage>(phone.Page);
            // Back without OK leaves the main pixels exactly as they were.
            Assert.Equal(main, App.mainEditor.MainBitmap.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_1.jpg", App.mainEditor.UndoListPic);
        }
    }
}
