// The adjust colour tool (AdjustColor, AdjustColorEdit) driven through the shell from the hub, and the colour routines it calls.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using Pritavo_Phone_Core;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    public class AdjustColorTests
    {
        static ShellPhone OpenAdjustColor()
        {
            var wb = new WriteableBitmap(320, 240);
            for (int i = 0; i < wb.Pixels.Length; i++)
                wb.Pixels[i] = unchecked((int)0xFF000000) | (i % 320 * 255 / 320 << 16) | (i / 320 << 8) | (i % 320 < 160 ? 60 : 180);
            string file = Path.Combine(Path.GetTempPath(), "adjust-color.jpg");
            using (var f = File.Create(file)) wb.SaveJpeg(f, 320, 240, 0, 90);
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnBeautify");
            phone.Pick(file);
            phone.Tap("调色");
            Assert.IsType<AdjustColor>(phone.Page);
            return phone;
        }

        static int[] Preview(ShellPhone phone) { return ((WriteableBitmap)((Image)phone.Find("ImgAdjustWnd")).Source).Pixels; }

        static double Mean(int[] px) { return px.Average(p => (p >> 16 & 0xff) + (p >> 8 & 0xff) + (p & 0xff)); }

        static int[] Pixels(params int[] levels) { return levels.Select(l => unchecked((int)0xFF000000) | l << 16 | l << 8 | l).ToArray(); }

        static int[] Run(int[] px, Action<int[]> routine) { px = (int[])px.Clone(); routine(px); return px; }

        [Fact]
        public void MoreBrightnessIsPreviewedAndOkAppliesItAsOneUndoStep()
        {
            ShellPhone phone = OpenAdjustColor();
            WriteableBitmap main = App.mainEditor.MainBitmap.Clone();
            Assert.Equal(App.mainEditor.ShowBitmap.Pixels, Preview(phone));

            phone.Slide("SliderBrightness", 60);
            Assert.True(Mean(Preview(phone)) > Mean(App.mainEditor.ShowBitmap.Pixels) + 100);

            phone.Tap("确定");
            Assert.IsType<PritavoFramePage>(phone.Page);
            Assert.Equal(Run(main.Pixels, px => CDSP.Light(px, main.PixelWidth, main.PixelHeight, 60, 3)), App.mainEditor.MainBitmap.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);
            Assert.False(PritavoDefine.IsSaved);
        }

        [Fact]
        public void NoSaturationPreviewsGreyAndBackLeavesThePhoto()
        {
            ShellPhone phone = OpenAdjustColor();
            int[] main = (int[])App.mainEditor.MainBitmap.Pixels.Clone();

            phone.Slide("SliderSaturation", -100);
            Assert.All(Preview(phone), p => Assert.True(Math.Abs((p >> 16 & 0xff) - (p & 0xff)) <= 1 && Math.Abs((p >> 8 & 0xff) - (p & 0xff)) <= 1));

            phone.Back();
            Assert.IsType<PritavoFramePage>(phone.Page);
            Assert.Equal(main, App.mainEditor.MainBitmap.Pixels);
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_1.jpg", App.mainEditor.UndoListPic);
        }

        [Fact]
        public void EachRoutineLeavesThePictureAtItsNeutralValue()
        {
            int[] px = Enumerable.Range(0, 64).Select(i => unchecked((int)0xFF000000) | i * 4 << 16 | (255 - i * 4) << 8 | i * 37 % 256).ToArray();
            Assert.Equal(px, Run(px, p => CDSP.Light(p, 8, 8, 0, 3)));
            Assert.Equal(px, Run(px, p => CDSP.Contrast(p, 8, 8, 0)));
            Assert.Equal(px, Run(px, p => CDSP.ExposureFilter(p, 8, 8, 15)));
            Assert.Equal(px, Run(px, p => CSaturateconst.Saturateconst(p, 8, 8, 0, 1)));
            Assert.Equal(px, Run(px, p => CusmSharpAdjust.UsmSharp(p, 8, 8, 1.1f, 0)));
        }

        [Fact]
        public void SaturationMovesColoursFromTheirGrey()
        {
            int[] red = { unchecked((int)0xFFC86450) };                     // 200,100,80: grey 127.6
            Assert.Equal(unchecked((int)0xFF808080), Run(red, p => CSaturateconst.Saturateconst(p, 1, 1, -100, 1))[0]);
            Assert.Equal(unchecked((int)0xFFFF4820), Run(red, p => CSaturateconst.Saturateconst(p, 1, 1, 100, 1))[0]);
        }

        [Fact]
        public void ContrastTurnsAroundMidGreyAndBrightnessShiftsEveryLevel()
        {
            int[] px = Pixels(40, 128, 220);
            Assert.Equal(Pixels(0, 128, 255), Run(px, p => CDSP.Contrast(p, 3, 1, 100)));    // 128 ± 3x the distance, clamped
            Assert.Equal(Pixels(99, 128, 159), Run(px, p => CDSP.Contrast(p, 3, 1, -100)));  // a third of it
            Assert.Equal(Pixels(90, 178, 255), Run(px, p => CDSP.Light(p, 3, 1, 50, 3)));
            Assert.Equal(Pixels(0, 78, 170), Run(px, p => CDSP.Light(p, 3, 1, -50, 3)));
        }

        [Fact]
        public void ExposureLiftsDarkLevelsMostAndKeepsBlackAndWhite()
        {
            int[] px = Pixels(0, 40, 200, 255);
            int[] up = Run(px, p => CDSP.ExposureFilter(p, 4, 1, 100)), down = Run(px, p => CDSP.ExposureFilter(p, 4, 1, 0));
            Assert.Equal(new[] { 0, 255 }, new[] { up[0] & 0xff, up[3] & 0xff });
            Assert.Equal(new[] { 0, 255 }, new[] { down[0] & 0xff, down[3] & 0xff });
            Assert.True((up[1] & 0xff) - 40 > (up[2] & 0xff) - 200);                              // the dark level gains more
            Assert.True((down[1] & 0xff) < 40 && (down[2] & 0xff) < 200);
        }
    }
}
