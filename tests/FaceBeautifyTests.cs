// The face beautify hub (FaceMainPage, FaceMainManager) and skin whitening (SkinWhiteningPage, SkinWhiteningManager), on pictures the tests make.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using pritavo.EditingLayer.BeautifyFace;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    public class FaceBeautifyTests
    {
        /// <summary>
        /// Opaque ARGB colours: Skin is (205, 150, 120) and Blue is (70, 90, 120).
        /// </summary>
        const int Skin = unchecked((int)0xFFCD9678), Blue = unchecked((int)0xFF465A78);

        /// <summary>A noisy skin-coloured left half and a noisy blue right half.</summary>
        static WriteableBitmap MakeFace(int w, int h)
        {
            var wb = new WriteableBitmap(w, h);
            // A fixed seed gives the same noise on every run. One noise value n is added to all
            // three channels of a pixel, then clamped to 0..255.
            var rnd = new Random(1);
            for (int i = 0; i < wb.Pixels.Length; i++)
            {
                int c = i % w < w / 2 ? Skin : Blue, n = rnd.Next(-20, 21);
                Func<int, int> ch = s => Math.Clamp(((c >> s) & 0xFF) + n, 0, 255) << s;
                wb.Pixels[i] = unchecked((int)0xFF000000) | ch(16) | ch(8) | ch(0);
            }
            return wb;
        }

        static double Mean(int[] px, int w, bool left, int shift)
        {
            // Averages one channel (shift 16 red, 8 green, 0 blue) over the left or right half,
            // skipping 10 columns at each side of the half. For w = 200, the left half uses
            // columns 11..89 and the right half 111..189.
            return px.Where((c, i) => i % w < w / 2 == left && i % w % (w / 2) > 10 && i % w % (w / 2) < w / 2 - 10).Average(c => (c >> shift) & 0xFF);
        }

        static double Spread(int[] px, int w, bool left)
        {
            double m = Mean(px, w, left, 8);
            // Standard deviation of the green channel over the same columns, used as a measure of
            // the noise.
            return Math.Sqrt(px.Where((c, i) => i % w < w / 2 == left && i % w % (w / 2) > 10 && i % w % (w / 2) < w / 2 - 10).Average(c => Math.Pow(((c >> 8) & 0xFF) - m, 2)));
        }

        /// <summary>Home → face hub, with a 400×300 face picked from the chooser.</summary>
        static ShellPhone OpenFaceHub()
        {
            ShellPhone phone = AppStartTests.StartApp();
            string file = Path.Combine(Path.GetTempPath(), "face-hub.jpg");
            using (var fs = File.Create(file)) MakeFace(400, 300).SaveJpeg(fs, 400, 300, 0, 95);
            phone.Tap("BtnBeautifyFace");
            phone.Pick(file);
            return phone;
        }

        /// <summary>
        /// Runs a SkinWhiteningManager with the given slider values inside phone.Run and returns
        /// the pixels of its image source.
        /// </summary>
        static int[] Process(ShellPhone phone, WriteableBitmap src, int dermabrasion, int whitening, int skinColor)
        {
            int[] result = null;
            phone.Run(() =>
            {
                var manager = new SkinWhiteningManager { DermabrasionValue = dermabrasion, WhiteningValue = whitening, SkinColorValue = skinColor };
                manager.ProcessEffect(src);
                result = manager.ImageControlData.ImageSource.Pixels;
            });
            return result;
        }

        [Fact]
        public void AFacePhotoIsShownAndSkinWhiteningComesBackAsOneUndoStep()
        {
            ShellPhone phone = OpenFaceHub();
            Assert.IsType<FaceMainPage>(phone.Page);
            Assert.Same(App.faceMainManager.ShowBitmap, ((Image)phone.Find("ImgMidWnd")).Source);
            // Undo stays disabled until an edit is applied.
            Assert.False(((Button)phone.Find("BtnFacePageUndo")).IsEnabled);
            double before = Mean(App.faceMainManager.MainBitmap.Pixels, 400, true, 8);

            phone.Tap("美白");
            Assert.IsType<SkinWhiteningPage>(phone.Page);
            phone.Tap("应用");
            Assert.IsType<FaceMainPage>(phone.Page);
            Assert.Equal(eUndoStatus.UB_UNDO, App.faceMainManager.UndoEnable);
            double applied = Mean(App.faceMainManager.MainBitmap.Pixels, 400, true, 8);
            // Applying with the page's default settings must raise the skin's mean green by more
            // than 10.
            Assert.True(applied > before + 10);

            phone.Tap("BtnFacePageUndo");
            Assert.Equal(eUndoStatus.UB_REDO, App.faceMainManager.UndoEnable);
            // Undo brings the mean back within 2 of the value before the edit, and Redo brings
            // back the applied value.
            Assert.InRange(Mean(App.faceMainManager.MainBitmap.Pixels, 400, true, 8), before - 2, before + 2);
            phone.Tap("BtnFacePageRedo");
            Assert.InRange(Mean(App.faceMainManager.MainBitmap.Pixels, 400, true, 8), applied - 2, applied + 2);
            Assert.Same(App.faceMainManager.ShowBitmap, ((Image)phone.Find("ImgMidWnd")).Source);

            // an edited photo: back asks before discarding it
            phone.Answers.Enqueue(MessageBoxResult.Cancel);
            phone.Back();
            Assert.IsType<FaceMainPage>(phone.Page);
            phone.Answers.Enqueue(MessageBoxResult.OK);
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            // A confirmed Back returns home and clears the face manager's main bitmap.
            Assert.Null(App.faceMainManager.MainBitmap);
        }

        [Fact]
        public void DermabrasionSmoothsSkinAndLeavesTheBackground()
        {
            ShellPhone phone = AppStartTests.StartApp();
            WriteableBitmap src = MakeFace(200, 100);
            // Skin colour 50 lies between the warm 100 and cold 0 used in the next test. The mean
            // must stay within 1, so only the noise should change.
            int[] px = Process(phone, src, 100, 0, 50);
            // The noise on the skin half must drop below half, while the background's spread stays
            // within 0.5.
            Assert.True(Spread(px, 200, true) < Spread(src.Pixels, 200, true) / 2);
            Assert.InRange(Spread(px, 200, false), Spread(src.Pixels, 200, false) - 0.5, Spread(src.Pixels, 200, false) + 0.5);
            Assert.InRange(Mean(px, 200, true, 8), Mean(src.Pixels, 200, true, 8) - 1, Mean(src.Pixels, 200, true, 8) + 1);
        }

        [Fact]
        public void WhiteningLightensAndSkinColourWarmsOrCoolsTheSkin()
        {
            ShellPhone phone = AppStartTests.StartApp();
            WriteableBitmap src = MakeFace(200, 100);
            Assert.True(Mean(Process(phone, src, 0, 10, 50), 200, true, 8) > Mean(src.Pixels, 200, true, 8) + 20);
            // Warmth is mean red minus mean blue over one half.
            Func<int[], bool, double> warmth = (px, left) => Mean(px, 200, left, 16) - Mean(px, 200, left, 0);
            int[] warm = Process(phone, src, 0, 0, 100), cold = Process(phone, src, 0, 0, 0);
            Assert.True(warmth(warm, true) > warmth(src.Pixels, true) + 30);
            Assert.True(warmth(cold, true) < warmth(src.Pixels, true) - 30);
            // Columns 111..199 of the blue background must come out identical, so the colour
            // change only reaches the skin.
            Assert.Equal(src.Pixels.Where((c, i) => i % 200 > 110), warm.Where((c, i) => i % 200 > 110));
        }

        [Fact]
        public void APhotoOfOtherProportionsOpenedOverTheLastIsFittedNotStretched()
        {
            ShellPhone phone = OpenFaceHub();                          // shown at 480x360 in the 480x658 area
            phone.Run(() => App.faceMainManager.SetMainBitmap(MakeFace(300, 400), true));
            WriteableBitmap show = App.faceMainManager.ShowBitmap;
            // A 300×400 portrait fitted to a width of 480 is scaled by 1.6, giving a height of
            // 640, which fits in 658 and keeps its proportions.
            Assert.Equal(new[] { 480, 640 }, new[] { show.PixelWidth, show.PixelHeight });
        }
    }
}
