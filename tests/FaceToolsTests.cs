// The face tools reached from the face hub (blemishes, thin face, dark circles, brighter eyes, bigger eyes), on a face the tests draw.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    public class FaceToolsTests
    {
        const int W = 400, H = 500;
        const int Background = 0x303840, Skin = 0xD7A07C, Shade = 0xA8785E, White = 0xF0F0F0, Iris = 0x4A3020, Spot = 0x7A2A20;

        /// <summary>A 400×500 face: skin oval, two eyes (the left white with a dark iris, the right all dark) with dark circles right below, a red spot on the right cheek, slight noise.</summary>
        internal static string MakeFacePicture()
        {
            var wb = new WriteableBitmap(W, H);
            var rnd = new Random(3);
            Func<double, double, double, double, double, double, bool> inside = (x, y, cx, cy, rx, ry) => Math.Pow((x - cx) / rx, 2) + Math.Pow((y - cy) / ry, 2) < 1;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    int c = Background;
                    if (inside(x, y, 200, 250, 130, 170)) c = Skin;
                    foreach (int ex in new[] { 150, 250 })
                    {
                        if (inside(x, y, ex, 225, 26, 8)) c = Shade;
                        if (inside(x, y, ex, 200, 24, 12)) c = ex == 150 ? White : Iris;
                        if (inside(x, y, ex, 200, 9, 9)) c = Iris;
                    }
                    if (inside(x, y, 260, 320, 5, 5)) c = Spot;
                    int n = rnd.Next(-6, 7);
                    Func<int, int> ch = s => Math.Clamp(((c >> s) & 0xFF) + n, 0, 255) << s;
                    wb.Pixels[y * W + x] = unchecked((int)0xFF000000) | ch(16) | ch(8) | ch(0);
                }
            string file = Path.Combine(Path.GetTempPath(), "face-tools.jpg");
            using (var fs = File.Create(file)) wb.SaveJpeg(fs, W, H, 0, 95);
            return file;
        }

        static ShellPhone OpenHub()
        {
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnBeautifyFace");
            phone.Pick(MakeFacePicture());
            Assert.IsType<FaceMainPage>(phone.Page);
            return phone;
        }

        // the picture is shown at 1.2 times its size: a point of the picture on the image control
        static string At(double x, double y) { return (x * 1.2) + "," + (y * 1.2); }

        static int[] Shown(ShellPhone phone) { return ((WriteableBitmap)((Image)phone.Find("ShowImage")).Source).Pixels; }

        static int[] HubPixels() { return (int[])App.faceMainManager.MainBitmap.Pixels.Clone(); }

        static double Luma(int c) { return 0.299 * ((c >> 16) & 0xFF) + 0.587 * ((c >> 8) & 0xFF) + 0.114 * (c & 0xFF); }

        static double MeanLuma(int[] px, int x0, int y0, int x1, int y1)
        {
            return Enumerable.Range(y0, y1 - y0).SelectMany(y => Enumerable.Range(x0, x1 - x0).Select(x => Luma(px[y * W + x]))).Average();
        }

        static int Distance(int a, int b)
        {
            return new[] { 16, 8, 0 }.Max(s => Math.Abs(((a >> s) & 0xFF) - ((b >> s) & 0xFF)));
        }

        /// <summary>Apply returns to the hub with the tool's picture as one undo step.</summary>
        static void ApplyToHub(ShellPhone phone, int[] shown)
        {
            phone.Tap("应用");
            Assert.IsType<FaceMainPage>(phone.Page);
            Assert.Equal(eUndoStatus.UB_UNDO, App.faceMainManager.UndoEnable);
            Assert.Equal(shown, App.faceMainManager.MainBitmap.Pixels);
        }

        [Fact]
        public void ATappedBlemishIsFilledFromTheSkinAroundItInTheSlidersBrushSize()
        {
            ShellPhone phone = OpenHub();
            int[] before = HubPixels();
            int spot = 320 * W + 260, ring = 320 * W + 272, far = 100 * W + 100;
            phone.Tap("去斑去痘");
            Assert.IsType<QuDouQuBanPage>(phone.Page);
            phone.Tap("ShowImage");                          // the first visit's help overlay takes the first touch
            phone.TapAt("ShowImage", At(260, 320));
            Assert.True(Distance(Shown(phone)[spot], Skin) < 25);
            Assert.Equal(before[ring], Shown(phone)[ring]);  // 12 pixels off: outside the 20-point brush
            Assert.Equal(before[far], Shown(phone)[far]);

            phone.Tap("btnUndo");
            Assert.True(Distance(Shown(phone)[spot], before[spot]) < 8);

            phone.Slide("diameterSlider", 50);
            phone.Press("diameterSlider", true);
            phone.Press("diameterSlider", false);
            phone.Drag("ShowImage", At(260, 320));
            Assert.NotEqual(before[ring], Shown(phone)[ring]);
            Assert.True(Distance(Shown(phone)[spot], Skin) < 25);
            ApplyToHub(phone, Shown(phone));
        }

        [Fact]
        public void ADragOnTheCheekPushesItsEdgeInward()
        {
            ShellPhone phone = OpenHub();
            int[] before = HubPixels();
            phone.Tap("瘦脸");
            Assert.IsType<pritavo.Views.ThinFacePage>(phone.Page);
            phone.Tap("ShowImage");                          // the first visit's help overlay takes the first touch
            // from the left edge of the face (x 70) 30 pixels inward at the height of the cheek
            phone.Drag("ShowImage", Enumerable.Range(0, 7).Select(i => At(70 + i * 5, 300)).ToArray());
            int[] shown = Shown(phone);
            Assert.True(Distance(before[300 * W + 80], Skin) < 15);
            Assert.True(Distance(shown[300 * W + 80], Background) < 30);   // the background came in where the cheek was
            Assert.Equal(before.Where((c, i) => i % W > 160), shown.Where((c, i) => i % W > 160));
            ApplyToHub(phone, shown);
        }

        [Fact]
        public void AStrokeUnderTheEyeLiftsTheDarkCircleToTheSkinAround()
        {
            ShellPhone phone = OpenHub();
            int[] before = HubPixels();
            phone.Tap("去黑眼圈");
            Assert.IsType<pritavo.Views.RemoveBlackEyePage>(phone.Page);
            phone.Tap("ShowImage");                          // the first visit's help overlay takes the first touch
            phone.Drag("ShowImage", Enumerable.Range(0, 9).Select(i => At(130 + i * 5, 226)).ToArray());
            int[] shown = Shown(phone);
            double dark = MeanLuma(before, 140, 222, 160, 229), skin = MeanLuma(before, 140, 260, 160, 270);
            Assert.True(MeanLuma(shown, 140, 222, 160, 229) > dark + 0.6 * (skin - dark));
            Assert.Equal(before.Where((c, i) => i % W > 220), shown.Where((c, i) => i % W > 220));

            // under the dark right eye: the eye beside the stroke does not pull the level down, and stays as it was
            phone.Drag("ShowImage", Enumerable.Range(0, 9).Select(i => At(230 + i * 5, 226)).ToArray());
            shown = Shown(phone);
            dark = MeanLuma(before, 240, 222, 260, 229);
            Assert.True(MeanLuma(shown, 240, 222, 260, 229) > dark + 0.6 * (skin - dark));
            // the skin painted between that eye and its circle, and round the circle, comes no brighter than the skin around (no light rim)
            Assert.InRange(Enumerable.Range(205, 40).SelectMany(y => Enumerable.Range(225, 50).Select(x => Luma(shown[y * W + x]) - Math.Max(skin, Luma(before[y * W + x])))).Max(), -255, 6);
            Func<int, bool> eye = i => i % W > 220 && i / W < 213 && Luma(before[i]) < 100;
            Assert.Equal(before.Where((c, i) => eye(i)), shown.Where((c, i) => eye(i)));
            ApplyToHub(phone, shown);
        }

        [Fact]
        public void AStrokeOverTheEyeBrightensItOnceHoweverOftenItIsPainted()
        {
            ShellPhone phone = OpenHub();
            int[] before = HubPixels();
            phone.Tap("亮眼");
            Assert.IsType<EyeLightenPage>(phone.Page);
            phone.Tap("ShowImage");                          // the first visit's help overlay takes the first touch
            string[] stroke = Enumerable.Range(0, 9).Select(i => At(130 + i * 5, 200)).ToArray();
            phone.Drag("ShowImage", stroke);
            int[] once = (int[])Shown(phone).Clone();
            Assert.True(MeanLuma(once, 142, 192, 158, 208) > MeanLuma(before, 142, 192, 158, 208) + 15);
            Assert.Equal(before.Where((c, i) => i % W > 220), once.Where((c, i) => i % W > 220));
            phone.Drag("ShowImage", stroke);
            Assert.Equal(once, Shown(phone));
            ApplyToHub(phone, once);
        }

        [Fact]
        public void ATapOnAnEyeEnlargesItWithinTheBrushCircle()
        {
            ShellPhone phone = OpenHub();
            int[] before = HubPixels();
            phone.Tap("大眼");
            Assert.IsType<pritavo.Views.EyeAmplifyPage>(phone.Page);
            phone.Tap("ShowImage");                          // the first visit's help overlay takes the first touch
            phone.Drag("ShowImage", At(150, 200));
            int[] shown = Shown(phone);
            Func<int[], int> iris = px => Enumerable.Range(180, 40).Sum(y => Enumerable.Range(130, 40).Count(x => Luma(px[y * W + x]) < 90));
            Assert.True(iris(shown) > iris(before) * 1.4);
            // the 60-point brush is 25 pixels of the picture around the eye
            Assert.Equal(before.Where((c, i) => Math.Pow(i % W - 150, 2) + Math.Pow(i / W - 200, 2) > 26 * 26), shown.Where((c, i) => Math.Pow(i % W - 150, 2) + Math.Pow(i / W - 200, 2) > 26 * 26));
            ApplyToHub(phone, shown);
        }
    }
}
