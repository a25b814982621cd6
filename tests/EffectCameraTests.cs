// The effect camera (EffectCameraPage, EffectCameraManager): shoot or take an album picture, the chosen
// effect applied at full size and saved to the album, and the rules of a shot (zoom crop, rotation,
// front camera mirror). The stand-in camera sees the picture file given with Pick.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using pritavo;
using pritavo.Models.EffectCamera;
using pritavo.View.Camera.EffectCamera;
using Wp8CameraEffectCore;
using Wp8CameraFilterComp;
using Xunit;
using ShellPhone = PhoneShell.Phone;

namespace PritavoTests
{
    /// <summary>
    /// Each test opens the camera on a scene written by Picture, works the page with taps, pinches
    /// or an orientation change, and checks the picture saved to the album via TakeSaved.
    /// </summary>
    public class EffectCameraTests
    {
        /// <summary>
        /// Plain RGB values without alpha; Picture adds full alpha, and AssertColour ignores alpha.
        /// </summary>
        const int Red = 0xFF0000, Green = 0x00FF00, Yellow = 0xFFFF00, Blue = 0x0000FF, White = 0xFFFFFF;

        /// <summary>A JPEG of w x h: red, green, yellow and blue quarters (or a colour ramp), a white square in the red one.</summary>
        static string Picture(int w, int h, bool ramp = false)
        {
            var wb = new WriteableBitmap(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // The ramp raises red along x and green along y, with blue fixed at 128.
                    // Otherwise a white square spans x from w/10 to w/5 and y from h/10 to h/5:
                    // for 60x80 that is x 6–11, y 8–15, inside the red quarter.
                    int c = ramp ? (x * 255 / w) << 16 | (y * 255 / h) << 8 | 128
                        : x >= w / 10 && x < w / 5 && y >= h / 10 && y < h / 5 ? White
                        : y < h / 2 ? (x < w / 2 ? Red : Green) : (x < w / 2 ? Yellow : Blue);
                    wb.Pixels[y * w + x] = unchecked((int)0xFF000000) | c;
                }
            // Each call writes into a new temp subdirectory, so scenes from different calls do not
            // clash.
            string file = Path.Combine(Directory.CreateTempSubdirectory("pritavo-camera").FullName, "scene.jpg");
            using (var f = File.Create(file)) wb.SaveJpeg(f, w, h, 0, 100);
            return file;
        }

        static WriteableBitmap Load(string file)
        {
            // The 1x1 size is only a start; SetSource replaces it with the decoded picture's size.
            var wb = new WriteableBitmap(1, 1);
            using (var f = File.OpenRead(file)) wb.SetSource(f);
            return wb;
        }

        static ShellPhone OpenCamera(string scene)
        {
            // A new pictures folder for each opening, so Saved Pictures holds only this test's
            // saves.
            PhoneStandIn.Pictures.Folder = Directory.CreateTempSubdirectory("pritavo-pictures").FullName;
            ShellPhone phone = AppStartTests.StartApp();
            phone.Pick(scene);
            phone.Tap("BtnEffectCamera");
            Assert.IsType<EffectCameraPage>(phone.Page);
            return phone;
        }

        /// <summary>The one picture saved to the album since the last call (it is taken out).</summary>
        static WriteableBitmap TakeSaved()
        {
            // Single fails when the folder holds no file or several, so each save must be taken
            // before the next; deleting the file keeps that true.
            string file = Directory.GetFiles(Path.Combine(PhoneStandIn.Pictures.Folder, "Saved Pictures")).Single();
            var wb = Load(file);
            File.Delete(file);
            return wb;
        }

        static void SelectEffect(ShellPhone phone, string list, int index)
        {
            // Items are 88 wide and the drag is 88 points, one item; the tap hits the centre of
            // the item slot, e.g. x 220 for index 2.
            if (index > 4) phone.Drag(list, "300,40", "212,40");                   // the list scrolled on by an item, as a finger does
            phone.TapAt(list, (88 * index + 44) + ",40");
            Assert.Equal(index, ((ListBox)phone.Find(list)).SelectedIndex);
        }

        static void AssertColour(int rgb, WriteableBitmap wb, int x, int y)
        {
            int p = wb.Pixels[y * wb.PixelWidth + x];
            for (int shift = 0; shift < 24; shift += 8)
                Assert.InRange(((p >> shift) & 255) - ((rgb >> shift) & 255), -40, 40);
        }

        static double Difference(int[] a, int[] b)
        {
            Assert.Equal(a.Length, b.Length);
            // The mean over pixels of the summed absolute red, green and blue differences, so it
            // ranges from 0 to 765.
            return a.Zip(b, (p, q) => Math.Abs((p >> 16 & 255) - (q >> 16 & 255)) + Math.Abs((p >> 8 & 255) - (q >> 8 & 255)) + Math.Abs((p & 255) - (q & 255))).Average();
        }

        static WriteableBitmap Shoot(string scene, Action<ShellPhone> beforeShot)
        {
            ShellPhone phone = OpenCamera(scene);
            beforeShot(phone);
            phone.Tap("BtnShutter");
            phone.Tap("BtnSave");
            Assert.IsType<SaveSharePage>(phone.Page);
            // The save page must be told it was opened from the camera page.
            Assert.Equal("EffectCameraPage", phone.Page.NavigationContext.QueryString["isFrom"]);
            return TakeSaved();
        }

        [Fact]
        public void EachListedEffectReachesItsRoutineOnAnAlbumPictureThatIsNotZoomed()
        {
            // The 40x30 ramp gives each effect distinct colours to tell apart.
            string album = Picture(40, 30, ramp: true);
            ShellPhone phone = OpenCamera(Picture(60, 80));
            // The pinch zooms the live view, but the album picture that follows is expected to be
            // saved at its own size.
            phone.Pinch("DrawingSurface", 2);
            phone.Tap("BtnAlbum");
            phone.Pick(album);
            Assert.Equal(Visibility.Visible, phone.Find("BtnSave").Visibility);

            // Expected pixels for every effect come from a fresh decode of the album picture. Each
            // effect's static Effect_Wp8_ routine is invoked by reflection, named after the enum
            // value without its EffectColor prefix, with Lomo special-cased; None keeps the
            // decoded pixels.
            var expected = new Dictionary<EffectType, int[]>();
            foreach (EffectType t in Enum.GetValues(typeof(EffectType)))
            {
                int[] px = Load(album).Pixels;
                if (t != EffectType.None)
                {
                    string name = t == EffectType.EffectColorLomo ? "JingdianLomo" : t.ToString().Substring("EffectColor".Length);
                    typeof(Effect).GetMethod("Effect_Wp8_" + name).Invoke(null, new object[] { px, 40, 30, "/SuCai/Effects/" });
                }
                expected[t] = px;
            }
            var listed = new HashSet<EffectType>();
            foreach (string list in new[] { "LomoList", "QingxinList" })
                for (int i = 0; i < ((ListBox)phone.Find(list)).Items.Count; i++)
                {
                    SelectEffect(phone, list, i);
                    EffectType chosen = ((CameraEffectTypeItem)((ListBox)phone.Find(list)).SelectedItem).Effect;
                    listed.Add(chosen);
                    phone.Tap("BtnSave");
                    int[] saved = TakeSaved().Pixels;
                    // The saved picture must be closer to the chosen effect's result than to any
                    // other, and differ from it by less than 6 on average.
                    Assert.Equal(chosen, expected.OrderBy(kv => Difference(kv.Value, saved)).First().Key);
                    Assert.True(Difference(expected[chosen], saved) < 6, chosen.ToString());
                    phone.Back();
                    Assert.IsType<EffectCameraPage>(phone.Page);
                }
            // the original and every effect but PingAnYe (not listed), once each
            Assert.Equal(expected.Count - 1, listed.Count);
        }

        [Fact]
        public void AZoomedShotIsCroppedToTheZoomedPartAndResizedToTheDrawingArea()
        {
            // 60x80 at zoom 2 on a 480x800 drawing area: the crop is 30x50 at (15,15), resized to 60x100
            WriteableBitmap saved = Shoot(Picture(60, 80), phone => phone.Pinch("DrawingSurface", 2));
            Assert.Equal(new[] { 60, 100 }, new[] { saved.PixelWidth, saved.PixelHeight });
            // A saved point (x,y) comes from scene point (15 + x/2, 15 + y/2): (20,45) from
            // (25,37.5), red; (20,55) from (25,42.5), yellow; (40,45) from (35,37.5), green; (2,2)
            // from (16,16), red just outside the white square.
            AssertColour(Red, saved, 20, 45);
            AssertColour(Yellow, saved, 20, 55);
            AssertColour(Green, saved, 40, 45);
            AssertColour(Red, saved, 2, 2);
        }

        [Fact]
        public void AShotTakenInLandscapeLeftIsTurnedUpright()
        {
            WriteableBitmap saved = Shoot(Picture(60, 80), phone => phone.Run(() => phone.Page.Orientation = PageOrientation.LandscapeLeft));
            // Scene point (x,y) lands at (y, 59 - x): green (x ≥ 30, y < 40) goes to the top-left,
            // blue to the top-right, red to the bottom-left, and the white square (x 6–11, y 8–15)
            // to x 8–15, y 48–53.
            Assert.Equal(new[] { 80, 60 }, new[] { saved.PixelWidth, saved.PixelHeight });
            AssertColour(Green, saved, 10, 10);
            AssertColour(Red, saved, 30, 40);
            AssertColour(Blue, saved, 70, 10);
            AssertColour(White, saved, 12, 51);
        }

        [Fact]
        public void AFrontCameraShotIsMirrored()
        {
            WriteableBitmap saved = Shoot(Picture(60, 80), phone =>
            {
                phone.Tap("BtnSwitchCamera");
                // The flash button is hidden once the front camera is chosen.
                Assert.Equal(Visibility.Collapsed, phone.Find("BtnFlash").Visibility);
            });
            // Scene point (x,y) lands at (59 - x, y): green moves to the left, red to the right,
            // and the white square's x 6–11 to 48–53.
            AssertColour(Green, saved, 10, 30);
            AssertColour(Red, saved, 50, 30);
            AssertColour(White, saved, 50, 12);
        }

        [Fact]
        public void TheSavePagesCameraButtonComesBackToALiveCameraAndBackKeepsThePictureOnShow()
        {
            ShellPhone phone = OpenCamera(Picture(60, 80));
            phone.Tap("BtnShutter");
            phone.Tap("BtnSave");
            // Back from the save page returns to the camera with the shot still shown, so BtnSave
            // is visible.
            phone.Back();
            Assert.Equal(Visibility.Visible, phone.Find("BtnSave").Visibility);
            phone.Tap("BtnSave");
            // Going to the camera from the save page restarts the live view: BtnSave is hidden
            // until the next shot.
            phone.Tap("BtnNavigateToCameraPage");
            Assert.IsType<EffectCameraPage>(phone.Page);
            Assert.Equal(Visibility.Collapsed, phone.Find("BtnSave").Visibility);
            phone.Tap("BtnShutter");
            Assert.Equal(Visibility.Visible, phone.Find("BtnSave").Visibility);
            phone.Back();
        }
    }
}
