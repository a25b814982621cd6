// Rules of the effect tool's filters (002: Pritavo.Phone.WpDsp.Effect), on pictures made here.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Pritavo.Phone.WpDsp;
using Xunit;

namespace PritavoTests
{
    public class EffectFilterTests
    {
        /// <summary>
        /// Resource folder handed to every filter call as its fourth argument. xUnit builds a new
        /// instance for each test, so the constructor sets PhoneStandIn.AppContent.Root afresh
        /// before every test.
        /// </summary>
        const string Dir = "/SuCai/Effects/";
        public EffectFilterTests() { PhoneStandIn.AppContent.Root = AppFolder(); }
        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time, so the result does not
        /// depend on the working directory. For example, …/repo/tests/EffectFilterTests.cs gives
        /// …/repo/001_pritavo/src.
        /// </summary>
        static string AppFolder([CallerFilePath] string me = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "001_pritavo", "src")); }
        /// <summary>
        /// Packs an opaque ARGB pixel with alpha 0xFF in the top byte; unchecked is needed because
        /// 0xFF000000 is above int.MaxValue. For example, Px(200, 60, 30) gives 0xFFC83C1E.
        /// Channels are expected to be 0..255, since larger values spill into the next byte.
        /// </summary>
        static int Px(int r, int g, int b) { return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b; }
        static int R(int p) { return (p >> 16) & 255; }
        static int G(int p) { return (p >> 8) & 255; }
        static int B(int p) { return p & 255; }
        /// <summary>
        /// Sum of the three channels, 0..765, used as a rough brightness for comparisons.
        /// </summary>
        static int Sum(int p) { return R(p) + G(p) + B(p); }

        /// <summary>
        /// Fills a row-major buffer (index y*w+x) from pixel(x, y) and runs the filter in place
        /// with no BackgroundWorker. It asserts that the filter reports success and returns the
        /// changed buffer.
        /// </summary>
        static int[] Run(Func<int[], int, int, string, System.ComponentModel.BackgroundWorker, bool> f, int w, int h, Func<int, int, int> pixel)
        {
            int[] px = new int[w * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) px[y * w + x] = pixel(x, y);
            Assert.True(f(px, w, h, Dir, null));
            return px;
        }

        static int One(Func<int[], int, int, string, System.ComponentModel.BackgroundWorker, bool> f, int r, int g, int b)
        {
            // Index 5 is x 1, y 1 of the flat 4×4 picture, an inner pixel rather than a border
            // one.
            return Run(f, 4, 4, (x, y) => Px(r, g, b))[5];
        }

        [Fact]
        public void EveryFilterRunsKeepsAlphaAndRefusesNoPicture()
        {
            // Filters are found as the public static methods of Effect with exactly five
            // parameters; Effect_Xcbk takes six and is left out. The count is pinned, so adding or
            // removing a filter fails here.
            var filters = typeof(Effect).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.GetParameters().Length == 5).ToList();
            Assert.Equal(36, filters.Count);
            foreach (var m in filters)
            {
                // An odd-sized 37×23 gradient: red rises 6 per column (0..216), green 10 per row
                // (0..220), and blue stays at 120.
                int[] px = Enumerable.Range(0, 37 * 23).Select(i => Px(i % 37 * 6, i / 37 * 10, 120)).ToArray();
                Assert.True((bool)m.Invoke(null, new object[] { px, 37, 23, Dir, null }), m.Name);
                Assert.All(px, p => Assert.Equal(255, (p >> 24) & 255));
            }
            // A null buffer must give false instead of throwing.
            Assert.False(Effect.Effect_Hdr(null, 37, 23, Dir, null));
            // 粉红佳人 (Effect_BaLi) is the camera's FenHongJiaRen
            int[] cam = { Px(128, 128, 128) };
            Wp8CameraEffectCore.Effect.Effect_Wp8_FenHongJiaRen(cam, 1, 1);
            // Both filters see the same single mid-grey pixel, so only that one colour is
            // compared.
            Assert.Equal(cam[0], Run(Effect.Effect_BaLi, 1, 1, (x, y) => Px(128, 128, 128))[0]);
        }

        [Fact]
        public void ToneFiltersRecolourAsNamed()
        {
            int p = One(Effect.Effect_HeiBai, 200, 60, 30);
            // Expected grey is the integer luma with weights 299/587/114 per thousand: (59800 +
            // 35220 + 3420) / 1000 = 98.
            Assert.True(R(p) == G(p) && G(p) == B(p) && R(p) == (200 * 299 + 60 * 587 + 30 * 114) / 1000);
            foreach (var brown in new[] { Effect.Effect_LaoZhaoPian, Effect.Effect_GuTongSe, Effect.Effect_NiuPiZhi })
            {
                p = One(brown, 60, 90, 220);                                   // a blue input comes out brown
                Assert.True(R(p) > G(p) && G(p) > B(p));
            }
            // On neutral grey, the filter must push blue more than 30 above red.
            p = One(Effect.Effect_QingLiang, 128, 128, 128);
            Assert.True(B(p) > R(p) + 30);
            p = One(Effect.Effect_DanYa, 200, 100, 60);
            Assert.True(R(p) - B(p) < 100 && B(p) > 60);                        // paler, lifted
            int night = One(Effect.Effect_YeJing, 128, 128, 128), lamp = One(Effect.Effect_YeJing, 250, 240, 200);
            Assert.True(Sum(night) < 3 * 128 && B(night) > R(night));          // darker and blue
            Assert.True(Sum(lamp) > 3 * 220);                                  // lights stay bright
            // A 41×41 picture has an exact centre at 20*41+20. Pixel 0 is a corner.
            int[] old = Run(Effect.Effect_LaoZhaoPian, 41, 41, (x, y) => Px(150, 150, 150));
            Assert.True(Sum(old[0]) < Sum(old[20 * 41 + 20]));                 // darkened corners
        }

        [Fact]
        public void NeighbourhoodFiltersWorkOnEdgesAndLeaveFlatAreas()
        {
            // A vertical edge between columns 19 and 20, dark 60 on the left and light 190 on the
            // right.
            Func<int, int, int> step = (x, y) => x < 20 ? Px(60, 60, 60) : Px(190, 190, 190);
            int[] hdr = Run(Effect.Effect_Hdr, 40, 40, step), flatHdr = Run(Effect.Effect_Hdr, 40, 40, (x, y) => Px(100, 100, 100));
            // These two pixels straddle the edge and differ by 3*130 in the source, so the result
            // must beat the original contrast.
            Assert.True(Sum(hdr[20 * 40 + 20]) - Sum(hdr[20 * 40 + 19]) > 3 * 130);   // more contrast at the edge
            Assert.Single(flatHdr.Distinct());                                   // nothing made where there is no detail

            // Row 60 is the middle of 120 rows and row 0 the top; column 19 is the last dark
            // column. The middle must match the source exactly, while the top must have taken in
            // light from the right side.
            int[] tilt = Run(Effect.Effect_YiZhou, 40, 120, step);
            Assert.Equal(Sum(Px(60, 60, 60)), Sum(tilt[60 * 40 + 19]));         // middle band sharp
            Assert.True(Sum(tilt[19]) > 3 * 60 + 30);                            // top blurred

            foreach (var sketch in new[] { Effect.Effect_XieShengSuMiao, Effect.Effect_GuDianSuMiao, Effect.Effect_CaiQian })
            {
                int[] s = Run(sketch, 40, 40, step);
                // Columns 2 and 37 lie far from the edge.
                Assert.True(Sum(s[20 * 40 + 2]) > 3 * 200 && Sum(s[20 * 40 + 37]) > 3 * 200, sketch.Method.Name); // flat: paper
                Assert.True(Sum(s[20 * 40 + 19]) < Sum(s[20 * 40 + 2]) - 60, sketch.Method.Name);               // edge: a line
            }
            // A red half against near-white checks that the line keeps the colour of the edge.
            int[] pencil = Run(Effect.Effect_CaiQian, 40, 40, (x, y) => x < 20 ? Px(200, 40, 40) : Px(250, 250, 250));
            Assert.True(R(pencil[20 * 40 + 19]) > G(pencil[20 * 40 + 19]) + 40); // coloured line

            // One red speck at (15, 15) in a green field must be replaced by exactly the
            // surrounding green.
            int[] oil = Run(Effect.Effect_YouHua, 30, 30, (x, y) => x == 15 && y == 15 ? Px(250, 0, 0) : Px(40, 120, 40));
            Assert.Equal(Px(40, 120, 40), oil[15 * 30 + 15]);                  // a speck is painted over

            // A checkerboard of 3-pixel squares. The centre (20, 20) gives 6+6, an even sum, so it
            // is white. The rim (40, 20) gives 13+6, odd, so it starts black; landing inside
            // 20..235 shows it was mixed with white.
            int[] tunnel = Run(Effect.Effect_ShiGuangSuiDao, 41, 41, (x, y) => (x / 3 + y / 3) % 2 == 0 ? Px(255, 255, 255) : Px(0, 0, 0));
            Assert.Equal(Px(255, 255, 255), tunnel[20 * 41 + 20]);             // the centre stays
            Assert.InRange(R(tunnel[20 * 41 + 40]), 20, 235);                   // the rim streaks
        }

        [Fact]
        public void LightFiltersOnlyBrighten()
        {
            Func<int, int, int> photo = (x, y) => Px(x * 2, y * 2, 100);
            // A filter that only returns true leaves the buffer unchanged, giving the source
            // pixels.
            int[] src = Run((p, w, h, d, wk) => true, 101, 101, photo);
            foreach (var light in new[] { Effect.Effect_RouGuang, Effect.Effect_QiCaiGuangYun })
            {
                int[] px = Run(light, 101, 101, photo);
                for (int i = 0; i < px.Length; i++) Assert.True(R(px[i]) >= R(src[i]) && G(px[i]) >= G(src[i]) && B(px[i]) >= B(src[i]), light.Method.Name);
            }
            // On a black picture, any colour can only come from the halo.
            int[] halo = Run(Effect.Effect_QiCaiGuangYun, 101, 101, (x, y) => Px(0, 0, 0));
            Assert.Equal(Px(0, 0, 0), halo[50 * 101 + 50]);                   // the centre is clear
            // Points 40 and 26 pixels right of the centre on the centre row.
            int outer = halo[50 * 101 + 50 + 40], inner = halo[50 * 101 + 50 + 26];
            Assert.True(R(outer) > B(outer) && B(inner) > G(inner));           // red outside, violet inside

            // snow flakes sit at the same places on the preview and on the full picture
            double Flakes(int w, int h) { return Run(Effect.Effect_FeiXue, w, h, (x, y) => Px(0, 0, 0)).Count(p => R(p) > 150) / (double)(w * h); }
            double small = Flakes(500, 500), big = Flakes(1000, 1000);
            Assert.True(small > 0.01 && Math.Abs(small - big) < small * 0.3);
        }

        [Fact]
        public void ColourFramesBlendByTheirType()
        {
            // a frame picture in isolated storage: white rim, black middle
            var frame = new WriteableBitmap(40, 40);
            // Columns 0..9 and 30..39 are white, and 10..29 are black.
            for (int i = 0; i < 1600; i++) frame.Pixels[i] = (i % 40 < 10 || i % 40 >= 30) ? Px(255, 255, 255) : Px(0, 0, 0);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.CreateFile("xcbk-test.jpg")) frame.SaveJpeg(s, 40, 40, 0, 100);

            int[] screen = Enumerable.Repeat(Px(100, 50, 200), 1600).ToArray(), multiply = (int[])screen.Clone();
            // The fourth argument selects blend type 1 or 2, and the fifth names the frame file in
            // isolated storage.
            Assert.True(Effect.Effect_Xcbk(screen, 40, 40, 1, "xcbk-test.jpg", false));
            Assert.True(Effect.Effect_Xcbk(multiply, 40, 40, 2, "xcbk-test.jpg", false));
            // Column 2 lies in the white rim and column 20 in the black middle. A tolerance of 6
            // allows for JPEG loss.
            Assert.True(Sum(screen[20 * 40 + 2]) > 3 * 245 && Math.Abs(R(screen[20 * 40 + 20]) - 100) < 6);   // type 1: the rim lights, the middle shows the photo
            Assert.True(Sum(multiply[20 * 40 + 20]) < 20 && Math.Abs(B(multiply[20 * 40 + 2]) - 200) < 6);     // type 2: the rim shows the photo
            int[] none = Enumerable.Repeat(Px(1, 2, 3), 4).ToArray();
            // A missing frame file gives false and leaves the pixels untouched.
            Assert.False(Effect.Effect_Xcbk(none, 2, 2, 1, "no-such-frame.jpg", false));
            Assert.All(none, p => Assert.Equal(Px(1, 2, 3), p));
        }
    }
}
