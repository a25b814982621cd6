// Tests of the camera effects (003: Wp8CameraEffectCore.Effect and the routines of Wp8CameraFilterCore),
// called as the camera calls them, with the app's effect assets (001_pritavo/src/SuCai/Effects).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Wp8CameraEffectCore;
using Wp8CameraFilterCore;
using Xunit;

namespace Pritavo.Tests
{
    public class CameraEffectTests
    {
        const string Assets = "/SuCai/Effects/";
        public CameraEffectTests() { PhoneStandIn.AppContent.Root = AppFolder(); }
        static string AppFolder([CallerFilePath] string me = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "001_pritavo", "src")); }
        static int Px(int r, int g, int b) { return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b; }
        static int R(int p) { return (p >> 16) & 255; }
        static int G(int p) { return (p >> 8) & 255; }
        static int B(int p) { return p & 255; }
        static int[] Fill(int n, int p) { return Enumerable.Repeat(p, n).ToArray(); }

        static int Apply(Func<int[], int, int, string, bool> effect, int r, int g, int b)
        {
            var px = Fill(4, Px(r, g, b));
            Assert.True(effect(px, 2, 2, Assets));
            return px[0];
        }

        static int[] Table(string name) { return new WriteableBitmap(new BitmapImage(new Uri(Assets + name, UriKind.Relative))).Pixels; }

        [Fact]
        public void EveryEffectRunsWithTheAppsAssetsAndKeepsAlpha()
        {
            int w = 37, h = 23;
            foreach (var m in typeof(Effect).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name.StartsWith("Effect_Wp8_")))
            {
                var px = Fill(w * h, Px(90, 140, 200));
                Assert.True((bool)m.Invoke(null, new object[] { px, w, h, Assets }), m.Name);
                Assert.All(px, p => Assert.Equal(255, (p >> 24) & 255));
            }
        }

        [Fact]
        public void ColourEffectsRecolourAsNamed()
        {
            int p = Apply(Effect.Effect_Wp8_FuGu, 128, 128, 128);
            Assert.True(R(p) > B(p) + 20);                                   // warm
            Assert.True(R(Apply(Effect.Effect_Wp8_FuGu, 0, 0, 0)) > 15);     // faded blacks
            p = Apply(Effect.Effect_Wp8_RiXi, 128, 128, 128);
            Assert.True(G(p) > 140 && B(p) >= R(p));                         // lighter, cool
            p = Apply(Effect.Effect_Wp8_KuAi, 128, 128, 128);
            Assert.True(B(p) > R(p) + 20);
            p = Apply(Effect.Effect_Wp8_FenHongJiaRen, 128, 128, 128);
            Assert.True(R(p) > G(p) + 15 && B(p) > G(p));
            p = Apply(Effect.Effect_Wp8_80S, 0, 0, 0);
            Assert.True(R(p) > 20 && B(p) > G(p));                           // purple lifted blacks
            p = Apply(Effect.Effect_Wp8_ABaoSe, 180, 120, 120);
            Assert.True(R(p) - G(p) > 80);                                   // more saturated
            p = Apply(Effect.Effect_Wp8_MoRan, 200, 60, 30);
            Assert.True(R(p) == G(p) && G(p) == B(p));                       // ink: grey
            int dark = Apply(Effect.Effect_Wp8_JiaoPian, 40, 40, 40), light = Apply(Effect.Effect_Wp8_JiaoPian, 220, 220, 220);
            Assert.True(B(dark) > R(dark) && B(light) < R(light));           // blue shadows, yellow highlights
        }

        [Fact]
        public void BlendTablesAtTheirOwnSizeBlendLayersScaledToThePhoto()
        {
            int[] screen = Table("MTScreen.png"), photo = Fill(6, Px(100, 50, 200));
            var layer = Fill(6, Px(255, 255, 255));
            layer[1] = Px(0, 0, 0);
            layer[2] = 0;                                                   // transparent: no layer
            CameraEffect.Effect_Wp8_PingAnYe(photo, layer, screen);
            Assert.Equal(Px(255, 255, 255), photo[0]);
            Assert.Equal(Px(100, 50, 200), photo[1]);
            Assert.Equal(Px(100, 50, 200), photo[2]);
            var px = Fill(12, Px(100, 50, 200));                             // blank leak textures leave the photo
            Effect.Effect_Wp8_LouGuang(px, 4, 3, Assets);
            Assert.All(px, p => Assert.True(Math.Abs(R(p) - 100) <= 3 && Math.Abs(B(p) - 200) <= 3));
        }

        [Fact]
        public void MaskDecidesWhereReversalFilmApplies()
        {
            var px = new[] { Px(200, 80, 60), Px(200, 80, 60) };
            CameraEffect.Effect_Wp8_FanZhuanSe(px, new[] { Px(0, 0, 0), Px(255, 255, 255) });
            Assert.Equal(Px(200, 80, 60), px[0]);
            Assert.NotEqual(Px(200, 80, 60), px[1]);
        }

        [Fact]
        public void ResizeIsBilinearWithCornersKept()
        {
            int[] src = { Px(0, 0, 0), Px(200, 0, 0), Px(0, 0, 100), Px(200, 0, 100) }, dst = new int[5 * 3];
            Assert.True(CDSPUtils.Resize(src, 2, 2, dst, 5, 3));
            Assert.Equal(new[] { src[0], src[1], src[2], src[3] }, new[] { dst[0], dst[4], dst[10], dst[14] });
            Assert.Equal(Px(100, 0, 50), dst[7]);
            Assert.False(CDSPUtils.Resize(src, 2, 2, new int[3], 5, 3));
        }

        [Fact]
        public void LomoGoesThroughItsTablesAndDarkensTheCorners()
        {
            int w = 60, h = 40;
            var px = Fill(w * h, Px(160, 160, 160));
            Assert.True(Effect.Effect_Wp8_JingdianLomo(px, w, h, Assets));
            int centre = px[h / 2 * w + w / 2], corner = px[0];
            Assert.True(R(corner) < R(centre) - 30);
            Assert.True(Math.Abs(R(centre) - 160) <= 6);                     // identity tables, white mask centre
            var same = Fill(4, Px(160, 160, 160));
            Assert.False(CameraEffect.Deal_Effect_Lomo(same, same, same, new byte[100], new byte[65536], new byte[65536]));
            Assert.Equal(Px(160, 160, 160), same[0]);
            Assert.True(Effect.Effect_Wp8_JingdianLomo(same, 2, 2));                // no asset folder: left as it was
            Assert.Equal(Px(160, 160, 160), same[0]);
        }

        [Fact]
        public void VignetteMapDarkensByDistanceFromTheCentre()
        {
            int w = 90, h = 30;
            var px = Fill(w * h, Px(128, 128, 128));
            Effect.Effect_Wp8_YaoGun(px, w, h, Assets);
            Assert.True(R(px[0]) < R(px[h / 2 * w + w / 2]) - 20);
            Assert.True(R(px[h / 2 * w]) < R(px[h / 2 * w + w / 2]));          // middle of the left edge
        }
    }
}
