// The edit tool (EditPage, BasicEdit) driven through the shell from the hub, on a picture made here.
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using pritavo.EditingLayer;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    /// <summary>
    /// Each test opens a new app through OpenEditPage, works the edit page by tapping buttons, and
    /// checks App.mainEditor's main bitmap and undo picture against results worked out on a clone.
    /// </summary>
    public class EditPageTests
    {
        /// <summary>An 800x600 photo in four colour quarters, opened in the hub and taken to the edit page.</summary>
        static ShellPhone OpenEditPage()
        {
            // The index picks the colour as (x < 400 ? 0 : 1) + (y < 300 ? 0 : 2): pixel 800·300 +
            // 500 lies at x 500, y 300 and takes the fourth colour.
            var wb = new WriteableBitmap(800, 600);
            int[] quarters = { unchecked((int)0xFFDC1E1E), unchecked((int)0xFF1E1EDC), unchecked((int)0xFF1EC81E), unchecked((int)0xFFE6DC28) };
            for (int i = 0; i < wb.Pixels.Length; i++)
                wb.Pixels[i] = quarters[(i % 800 < 400 ? 0 : 1) + (i / 800 < 300 ? 0 : 2)];
            // Uses a fixed file name in the temp folder, overwritten by each call.
            string file = Path.Combine(Path.GetTempPath(), "edit-page.jpg");
            using (var f = File.Create(file)) wb.SaveJpeg(f, 800, 600, 0, 95);
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnBeautify");
            phone.Pick(file);
            phone.Tap("编辑");
            Assert.IsType<EditPage>(phone.Page);
            return phone;
        }

        [Fact]
        public void ACropAtOneToOneIsDraggedDeterminedAndAppliedAsOneUndoStep()
        {
            ShellPhone phone = OpenEditPage();
            // Cloned before any edit, so it keeps the unedited pixels to compare with.
            WriteableBitmap main = App.mainEditor.MainBitmap.Clone();
            phone.Tap("BtnEditProportion");
            phone.Tap("BtnCutRat1");                                   // a 50x50 frame in the middle of the 480x360 preview
            phone.Drag("RightBottomImage", "15,15", "115,135");        // the corner keeps 1:1: 150x150
            phone.Tap("BtnEditDetermine");
            // After 确定 (BtnEditDetermine) the edit window shows the 150-point crop.
            Assert.Equal(150, ((Image)phone.Find("ImgEditWnd")).Width);
            phone.Tap("银杏");

            Assert.IsType<PritavoFramePage>(phone.Page);
            // preview frame (215,155) 150x150 times 800/480
            Assert.Equal(main.CropEx(358.3, 258.3, 250, 250).Pixels, App.mainEditor.MainBitmap.Pixels);
            Assert.Equal(250, App.mainEditor.MainBitmap.PixelHeight);
            // One applied edit leaves the undo picture at _2; the discarded sharpening below keeps
            // it at _1.
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);
        }

        [Fact]
        public void ARightTurnAndAFlipAreAppliedAsThePreviewShowsThem()
        {
            ShellPhone phone = OpenEditPage();
            WriteableBitmap main = App.mainEditor.MainBitmap.Clone();
            phone.Tap("薰衣草");
            phone.Tap("BtnRotateRight");
            phone.Tap("BtnRotateHorizon");                             // left-right on screen, the picture lying sideways
            phone.Tap("银杏");

            WriteableBitmap result = App.mainEditor.MainBitmap;
            // The 800x600 picture is 600x800 after the turn.
            Assert.Equal(600, result.PixelWidth);
            Assert.Equal(800, result.PixelHeight);
            Assert.Equal(main.Pixels[0], result.Pixels[0]);            // the red top-left quarter turned right and mirrored back
            Assert.Equal(main.Rotate(90).Flip(WriteableBitmapEx.FlipMode.Horizontal).Pixels, result.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);
        }

        [Fact]
        public void SharpeningIsPreviewedBackDiscardsItAndApplySharpensTheMainImage()
        {
            ShellPhone phone = OpenEditPage();
            WriteableBitmap main = App.mainEditor.MainBitmap.Clone();
            phone.Tap("薰衣草");
            phone.Slide("SliderSharp", 50);
            phone.Press("SliderSharp", false);                         // the finger leaves the slider
            var preview = (WriteableBitmap)((Image)phone.Find("ImgRotateWnd")).Source;
            Assert.NotEqual(App.mainEditor.ShowBitmap.Pixels, preview.Pixels);
            phone.Back();
            Assert.IsType<PritavoFramePage>(phone.Page);
            Assert.Equal(main.Pixels, App.mainEditor.MainBitmap.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_1.jpg", App.mainEditor.UndoListPic);

            phone.Tap("编辑");
            phone.Tap("薰衣草");
            phone.Slide("SliderSharp", 50);
            phone.Press("SliderSharp", false);
            phone.Tap("银杏");
            // The expected result runs the same routine in place on the clone's pixels with the
            // amount 2.
            Pritavo_Phone_Core.CDSP.UsmSharp(main.Pixels, 800, 600, 1.1f, 2f);    // 50 × 4 / 100
            Assert.Equal(main.Pixels, App.mainEditor.MainBitmap.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);
        }

        [Fact]
        public void UsmSharpKeepsFlatAreasAndSteepensEdges()
        {
            // a soft vertical edge, half transparent: 100 up to x = 9, a ramp to 160 at x = 12, 160 on
            int w = 24, h = 6;
            var px = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Values before alpha: 100 up to x 9, then 115, 130 and 145 at x 10 to 12, and
                    // 160 after. Multiplied by 128/255 they become 50, 57, 65, 72 and 80.
                    int v = x < 10 ? 100 : x > 12 ? 160 : 100 + (x - 9) * 15, a = 128;
                    v = v * a / 255;
                    px[y * w + x] = a << 24 | v << 16 | v << 8 | v;
                }
            int[] src = (int[])px.Clone();
            Pritavo_Phone_Core.CDSP.UsmSharp(px, w, h, 1.1f, 2f);
            // Reads the low (blue) byte, which equals the other colour bytes in this grey image.
            int G(int[] p, int x, int y) { return p[y * w + x] & 0xff; }

            Assert.Equal(src[0], px[0]);                               // flat on either side
            Assert.Equal(src[w - 1], px[w - 1]);
            Assert.True(G(px, 9, 0) < G(src, 9, 0));                   // darker before the edge, lighter after it
            Assert.True(G(px, 13, 0) > G(src, 13, 0));
            // The rise from x 10 to x 12 is steeper after sharpening.
            Assert.True(G(px, 12, 0) - G(px, 10, 0) > G(src, 12, 0) - G(src, 10, 0));
            // Alpha is read on another row (y 4), so the check is not tied to row 0.
            Assert.Equal(128, (px[4 * w + 13] >> 24) & 0xff);          // alpha kept
        }

        [Fact]
        public void ATurnPushedIntoThePhotoRefitsThePreviewToTheEditArea()
        {
            ShellPhone phone = OpenEditPage();
            // Called on the page's thread through Run, with a 90-degree turn.
            phone.Run(() => BasicEdit.Instance.ShowBitmapApplyRotate(90, true, 1, 1));
            WriteableBitmap show = App.mainEditor.ShowBitmap;              // 600x800 in the 480x600 edit area
            Assert.Equal(new[] { 450, 600 }, new[] { show.PixelWidth, show.PixelHeight });
            // 600x800 fits the 480x600 area at scale 0.75, which gives 450x600 and leaves (480 -
            // 450) / 2 = 15 on the left.
            Assert.Equal(15, BasicEdit.Instance.ShowBitmapLeft);
        }

        [Fact]
        public void APhotoOfOtherProportionsOpenedOverTheLastIsFittedNotStretched()
        {
            ShellPhone phone = OpenEditPage();
            phone.Back();                                              // the hub shows the 800x600 photo at 480x360
            phone.Run(() => App.mainEditor.SetMainBitmap(new WriteableBitmap(600, 800), true));
            WriteableBitmap show = App.mainEditor.ShowBitmap;
            // The new photo keeps its proportions: 630 / 800 = 0.7875, and 600 × 0.7875 = 472.5,
            // which gives 472.
            Assert.Equal(new[] { 472, 630 }, new[] { show.PixelWidth, show.PixelHeight });
        }
    }
}
