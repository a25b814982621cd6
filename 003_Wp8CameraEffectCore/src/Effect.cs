/*
 * Hands a camera frame, given as an int pixel array with its width and height, to a named
 * CameraEffect filter routine, first loading any texture images that routine needs from files
 * named after the path prefix. Most filter methods follow one sequence: build a file path per
 * texture, decode it into a WriteableBitmap, and for some textures pass the texture's pixels and
 * own size to CDSPUtils.Resize with a fresh nWidth by nHeight buffer. The pixel arrays then go to
 * the matching CameraEffect call. References are dropped and GC.Collect is called between loads,
 * which limits how many decoded images are alive at once. The lomo filter also reads three
 * 65536-byte blocks from a data file through the private Effect_Lomo helper.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Wp8CameraFilterCore;
using System.Windows.Resources;

namespace Wp8CameraEffectCore
{
    /// <summary>
    /// All members are static and keep no state between calls. Every public filter shares the same
    /// four parameters (pixels, nWidth, nHeight, path), so any of them can be called through one
    /// signature, even where a filter ignores some of those arguments.
    /// </summary>
    public class Effect
    {

        //复古
        public static bool Effect_Wp8_FuGu(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // No texture is loaded here: all four arguments go straight to CameraEffect, and its
            // boolean result is returned unchanged.
            return CameraEffect.Effect_Wp8_Retro(pixels, nWidth, nHeight, path);
        }

        //平安夜
        public static bool Effect_Wp8_PingAnYe(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            //第一张图片
            string path1 = path + "pritavo_festival_1b.jpg";
            //第二张图片
            string path2 = path + "MTScreen.png";

            // The file name is appended to path with no separator, so a non-empty path must
            // already end with one. With the default empty path the Uri is the bare file name,
            // which UriKind.RelativeOrAbsolute accepts as relative.
            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // Copying the decoded image into a WriteableBitmap exposes its Pixels array, one int
            // per pixel and PixelWidth times PixelHeight long, so the texture can be read as plain
            // data.
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            // This buffer holds exactly nWidth × nHeight ints, for example 640 × 480 = 307200.
            // When pixels has that same length, the texture can be indexed with the same offsets
            // as the frame.
            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            // The texture's pixels go in with its own decoded width and height, and the nWidth by
            // nHeight buffer receives the output, so the source file may have any size.
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            // Clearing both references before GC.Collect lets the full-size decoded texture be
            // reclaimed before the next image is decoded, so two full-size decodes of the first
            // and second file are not held together.
            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // The second texture is not passed through Resize, so its Pixels array keeps whatever
            // dimensions the file has.
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            // Only arrays are passed here, not nWidth or nHeight: the frame, the frame-sized first
            // texture and the decoded second texture.
            CameraEffect.Effect_Wp8_PingAnYe(pixels, wbBmp1.Pixels, wbBmp2.Pixels);
            
            // The buffers are released only after CameraEffect returns, because the routine reads
            // their Pixels arrays during the call.
            wbBmp1 = null;
            wbBmp2 = null;

            GC.Collect();

            // The result is true whenever execution reaches this point; the CameraEffect call's
            // own return value is not used.
            return true;
        }

        //靓红
        public static bool Effect_Wp8_LiangHong(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Same sequence as Effect_Wp8_PingAnYe with a different first texture. MTScreen.png is
            // also used by Effect_Wp8_PingAnYe and Effect_Wp8_LouGuang, and it is decoded afresh
            // on each call because IgnoreImageCache is set.
            string path1 = path + "pritavo_lianghong_001.jpg";
            string path2 = path + "MTScreen.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            // As in Effect_Wp8_PingAnYe, no dimensions are passed; the first array matches the
            // frame's size and the second keeps the file's size.
            CameraEffect.Effect_Wp8_LiangHong(pixels, wbBmp1.Pixels, wbBmp2.Pixels);
            
            wbBmp1 = null;
            wbBmp2 = null;

            GC.Collect();

            return true;
        }

        //暖洋洋
        public static bool Effect_Wp8_NuanYangYang(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Same two-texture sequence, but here the CameraEffect routine also receives nWidth
            // and nHeight alongside a frame-sized vignette buffer and an overlay kept at its
            // decoded size.
            string path1 = path + "vignette640.jpg";
            string path2 = path + "MTOverlay25.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            CameraEffect.Effect_Wp8_NuanYangYang(pixels, nWidth, nHeight, wbBmp1.Pixels, wbBmp2.Pixels);

            wbBmp1 = null;
            wbBmp2 = null;

            GC.Collect();

            return true;
        }

        //云端
        public static bool Effect_Wp8_YunDuan(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Three textures are loaded. Only the first is brought to nWidth by nHeight; the
            // second and third are passed at their decoded sizes.
            string path1 = path + "blackboard.jpg";
            string path2 = path + "overlayMap.png";
            string path3 = path + "chengguang.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            // The third image is decoded while the second is still referenced, because no
            // collection runs between these two loads.
            BitmapImage uibitmapImage3 = new BitmapImage(new Uri(path3, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp3 = new WriteableBitmap(uibitmapImage3);

            uibitmapImage3 = null;

            // The arrays are passed in the order the paths were built: frame, resized path1
            // texture, then path2 and path3 at their decoded sizes.
            CameraEffect.Effect_Wp8_YunDuan(pixels, wbBmp1.Pixels, wbBmp2.Pixels, wbBmp3.Pixels);

            wbBmp1 = null;
            wbBmp2 = null;
            wbBmp3 = null;

            GC.Collect();

            return true;
        }

        //留念
        public static bool Effect_Wp8_LiuNian(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Uses the same blackboard.jpg and overlayMap.png as Effect_Wp8_YunDuan and the same
            // load order. Only the third texture file and the CameraEffect routine called differ.
            string path1 = path + "blackboard.jpg";
            string path2 = path + "overlayMap.png";
            string path3 = path + "qingse1.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            BitmapImage uibitmapImage3 = new BitmapImage(new Uri(path3, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp3 = new WriteableBitmap(uibitmapImage3);

            uibitmapImage3 = null;

            CameraEffect.Effect_Wp8_LiuNian(pixels, wbBmp1.Pixels, wbBmp2.Pixels, wbBmp3.Pixels);

            wbBmp1 = null;
            wbBmp2 = null;
            wbBmp3 = null;

            GC.Collect();

            return true;
        }

        //凝夏
        public static bool Effect_Wp8_NingXia(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Neither texture is resized here; both are passed at their decoded sizes, together
            // with nWidth and nHeight.
            string path1 = path + "xihu1.png";
            string path2 = path + "vignetteMap.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            // Only the BitmapImage reference is dropped. wbBmp stays alive because its Pixels are
            // needed later, and no collection runs until CameraEffect has returned.
            uibitmapImage1 = null;

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            CameraEffect.Effect_Wp8_NingXia(pixels, nWidth, nHeight, wbBmp.Pixels, wbBmp2.Pixels);

            wbBmp = null;
            wbBmp2 = null;

            GC.Collect();

            return true;
        }

        //日系
        public static bool Effect_Wp8_RiXi(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Only the pixel array is forwarded; width, height and path are ignored.
            return CameraEffect.Effect_Wp8_RiXi(pixels);
        }

        //经典lomo
        public static bool Effect_Wp8_JingdianLomo(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // A null or zero-length frame returns false before any image is decoded.
            if (pixels == null || pixels.Length <= 0)
            {
                return false;
            }

            string path1 = path + "pritavo_lomo4.jpg";
            string path2 = path + "pritavo_lomo1_2.jpg";

            // Unlike most loaders here, one BitmapImage variable and one WriteableBitmap variable
            // are reused for both textures, and each is collected once its resized copy exists.
            BitmapImage uiBitMap = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            uiBitMap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap bitmap = new WriteableBitmap(uiBitMap);

            WriteableBitmap bitmap1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, bitmap1.Pixels, nWidth, nHeight);

            bitmap = null;
            uiBitMap = null;
            GC.Collect();

            uiBitMap = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            uiBitMap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap = new WriteableBitmap(uiBitMap);
            // Both lomo textures end up nWidth by nHeight, so Effect_Lomo receives two buffers of
            // the frame's size.
            WriteableBitmap bitmap2 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, bitmap2.Pixels, nWidth, nHeight);

            bitmap = null;
            uiBitMap = null;
            GC.Collect();

            // path is forwarded so Effect_Lomo can build the location of its data file.
            Effect_Lomo(pixels, nWidth, nHeight, bitmap1.Pixels, bitmap2.Pixels, path);

            bitmap1 = null;
            bitmap2 = null;

            GC.Collect();

            // This method reports true once the lomo step has run; Effect_Lomo's result is not
            // used.
            return true;
        }

        //胶片
        public static bool Effect_Wp8_JiaoPian(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Forwards all four arguments, including path, to CameraEffect and returns its result
            // unchanged.
            return CameraEffect.Effect_Wp8_Film(pixels, nWidth, nHeight, path);
        }

        //反转色
        public static bool Effect_Wp8_FanZhuanSe(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // A null or zero-length frame returns false before the texture is loaded.
            if (pixels == null || pixels.Length <= 0)
            {
                return false;
            }

            string path1 = path + "pritavo_fzs.png";

            BitmapImage uibitmapImage = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage);

            uibitmapImage = null;
            // This collection runs while wbBmp still references the decoded texture, which the
            // resize below still needs. Only the BitmapImage wrapper can be reclaimed at this
            // point.
            GC.Collect();

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;

            // Exactly two arrays are passed: the frame and the resized texture, both nWidth ×
            // nHeight long for a frame of those dimensions.
            CameraEffect.Effect_Wp8_FanZhuanSe(pixels, wbBmp1.Pixels);

            wbBmp1 = null;

            GC.Collect();

            return true;
        }

        //回忆
        public static bool Effect_Wp8_HuiYi(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Five textures are loaded and only huiyi1.jpg is resized. vignetteMap.png is the same
            // file used by Effect_Wp8_NingXia and Effect_Wp8_YaoGun.
            string path1 = path + "huiyi1.jpg";
            string path2 = path + "huiyi2.png";
            string path3 = path + "huiyi3.png";
            string path4 = path + "vignetteMap.png";
            string path5 = path + "huiyi4.png";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage1 = null;
            GC.Collect();

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            BitmapImage uibitmapImage3 = new BitmapImage(new Uri(path3, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp3 = new WriteableBitmap(uibitmapImage3);

            uibitmapImage3 = null;

            BitmapImage uibitmapImage4 = new BitmapImage(new Uri(path4, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage4.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp4 = new WriteableBitmap(uibitmapImage4);

            uibitmapImage4 = null;

            BitmapImage uibitmapImage5 = new BitmapImage(new Uri(path5, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage5.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp5 = new WriteableBitmap(uibitmapImage5);

            uibitmapImage5 = null;
            
            // Memory peaks here: the resized texture and four decoded textures are all referenced
            // while CameraEffect runs, and none is released until it returns.
            CameraEffect.Effect_Wp8_HuiYi(pixels, nWidth, nHeight, wbBmp1.Pixels, wbBmp2.Pixels, wbBmp3.Pixels, wbBmp4.Pixels, wbBmp5.Pixels);

            wbBmp1 = null;
            wbBmp2 = null;
            wbBmp3 = null;
            wbBmp4 = null;
            wbBmp5 = null;

            GC.Collect();

            return true;
        }

        //优格
        public static bool Effect_Wp8_YouGe(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // The first, second and fourth textures keep their decoded sizes, while the third and
            // fifth are brought to nWidth by nHeight. The arrays reach CameraEffect in path1 to
            // path5 order.
            string path1 = path + "hefeng1.png";
            string path2 = path + "hefeng2.png";
            string path3 = path + "edgeBurn.jpg";
            string path4 = path + "hefeng3.png";
            string path5 = path + "hefeng4.jpg";

            BitmapImage uibitmapImage1 = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage1.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage1);

            uibitmapImage1 = null;

            BitmapImage uibitmapImage2 = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp2 = new WriteableBitmap(uibitmapImage2);

            uibitmapImage2 = null;

            BitmapImage uibitmapImage3 = new BitmapImage(new Uri(path3, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp3 = new WriteableBitmap(uibitmapImage3);

            // wbBmp31 and wbBmp51 hold the frame-sized copies; the full-size wbBmp3 and wbBmp5 are
            // released straight after their resize.
            WriteableBitmap wbBmp31 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp3.Pixels, wbBmp3.PixelWidth, wbBmp3.PixelHeight, wbBmp31.Pixels, nWidth, nHeight);

            wbBmp3 = null;
            uibitmapImage3 = null;
            GC.Collect();

            BitmapImage uibitmapImage4 = new BitmapImage(new Uri(path4, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage4.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp4 = new WriteableBitmap(uibitmapImage4);

            uibitmapImage4 = null;

            BitmapImage uibitmapImage5 = new BitmapImage(new Uri(path5, UriKind.RelativeOrAbsolute));
            // 可以设置缓存
            uibitmapImage5.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp5 = new WriteableBitmap(uibitmapImage5);

            WriteableBitmap wbBmp51 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp5.Pixels, wbBmp5.PixelWidth, wbBmp5.PixelHeight, wbBmp51.Pixels, nWidth, nHeight);

            wbBmp5 = null;
            uibitmapImage5 = null;
            GC.Collect();

            // No dimensions are passed, so the routine receives arrays of two kinds: frame-sized
            // ones (pixels, wbBmp31, wbBmp51) and ones at decoded file size.
            CameraEffect.Effect_Wp8_YouGe(pixels, wbBmp.Pixels, wbBmp2.Pixels, wbBmp31.Pixels, wbBmp4.Pixels, wbBmp51.Pixels);

            wbBmp = null;
            wbBmp2 = null;
            wbBmp31 = null;
            wbBmp4 = null;
            wbBmp51 = null;

            GC.Collect();
            
            return true;
        }

        //漏光
        public static bool Effect_Wp8_LouGuang(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Six files are loaded. The three louguang JPEGs are each brought to frame size
            // through one reused pair of variables and collected after each. The three PNG
            // overlays keep their decoded sizes.
            string path1 = path + "louguang1.jpg";
            string path2 = path + "louguang2.jpg";
            string path3 = path + "louguang3.jpg";
            string path4 = path + "MTOverlay.png";
            string path5 = path + "MTOverlay60.png";
            string path6 = path + "MTScreen.png";

            BitmapImage uibitmapImage = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage);
            WriteableBitmap wbBmp1 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp1.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage = null;
            GC.Collect();
            uibitmapImage = new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            wbBmp = new WriteableBitmap(uibitmapImage);
            WriteableBitmap wbBmp2 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp2.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage = null;
            GC.Collect();
            uibitmapImage = new BitmapImage(new Uri(path3, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            wbBmp = new WriteableBitmap(uibitmapImage);
            WriteableBitmap wbBmp3 = new WriteableBitmap(nWidth, nHeight);
            CDSPUtils.Resize(wbBmp.Pixels, wbBmp.PixelWidth, wbBmp.PixelHeight, wbBmp3.Pixels, nWidth, nHeight);

            wbBmp = null;
            uibitmapImage = null;
            GC.Collect();

            // No collection runs between the three PNG loads; each stays referenced until
            // CameraEffect has returned.
            uibitmapImage = new BitmapImage(new Uri(path4, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp4 = new WriteableBitmap(uibitmapImage);

            uibitmapImage = null;

            uibitmapImage = new BitmapImage(new Uri(path5, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp5 = new WriteableBitmap(uibitmapImage);

            uibitmapImage = null;

            uibitmapImage = new BitmapImage(new Uri(path6, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp6 = new WriteableBitmap(uibitmapImage);

            uibitmapImage = null;

            // The arrays follow path order: three frame-sized buffers, then MTOverlay.png,
            // MTOverlay60.png and MTScreen.png at their decoded sizes.
            CameraEffect.Effect_Wp8_LouGuang(pixels, wbBmp1.Pixels, wbBmp2.Pixels, wbBmp3.Pixels, wbBmp4.Pixels, wbBmp5.Pixels, wbBmp6.Pixels);

            wbBmp1 = null;
            wbBmp2 = null;
            wbBmp3 = null;
            wbBmp4 = null;
            wbBmp5 = null;
            wbBmp6 = null;

            GC.Collect();
            
            return true;
        }

        //粉红佳人
        public static bool Effect_Wp8_FenHongJiaRen(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Only the pixel array is forwarded; the remaining arguments are ignored.
            return CameraEffect.Effect_Wp8_FenHongJiaRen(pixels);
        }

        //酷爱
        public static bool Effect_Wp8_KuAi(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Width and height are forwarded with the frame; path is not.
            return CameraEffect.Effect_Wp8_KuAi(pixels, nWidth, nHeight);
        }

        //80s
        public static bool Effect_Wp8_80S(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Only the pixel array is forwarded.
            return CameraEffect.Effect_Wp8_80S(pixels);
        }

        //A饱色
        public static bool Effect_Wp8_ABaoSe(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Only the pixel array is forwarded.
            return CameraEffect.Effect_Wp8_ABaoSe(pixels);
        }

        //磨砺
        public static bool Effect_Wp8_MoRan(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // Only the pixel array is forwarded.
            return CameraEffect.Effect_Wp8_MoRan(pixels);
        }

        //摇滚
        public static bool Effect_Wp8_YaoGun(int[] pixels, int nWidth, int nHeight, string path = "")
        {
            // A single texture is loaded and passed at its decoded size, together with nWidth and
            // nHeight.
            string path1 = path + "vignetteMap.png";

            BitmapImage uibitmapImage = new BitmapImage(new Uri(path1, UriKind.RelativeOrAbsolute));
            uibitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            WriteableBitmap wbBmp = new WriteableBitmap(uibitmapImage);

            uibitmapImage = null;

            CameraEffect.Effect_Wp8_YaoGun(pixels, nWidth, nHeight, wbBmp.Pixels);

            // The texture is released and collected only after CameraEffect has read it.
            wbBmp = null;
            GC.Collect();
            
            return true;
        }

        /// <summary>
        /// 处理强光照射后对图像内的曝光进行调节
        /// </summary>
        /// <param name="pixels">图像数据</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="pOneData">图像处理内存</param>
        /// <param name="pTwoData">图像处理内存</param>
        /// <returns></returns>
        private static bool Effect_Lomo(int[] pixels, int nWidth, int nHeight, int[] pOneData, int[] pTwoData, string path = null)
        {
            // Returns false, leaving the pixels unchanged, if the image, either resized texture or
            // the asset path is null or empty. With the default null path the filter cannot run at
            // all, so callers must pass a path.
            if (pixels == null || string.IsNullOrEmpty(path) || pOneData == null || pTwoData == null)
            {
                return false;
            }

            // The image paths passed in carry one leading character that TitleContainer.OpenStream
            // does not accept, so it is removed here.
            path = path.Remove(0, 1);

            // The data file name is appended to the trimmed prefix, and TitleContainer.OpenStream
            // then reads it from the application's title storage.
            string path1 = path + "effect034.eb";

            Stream stream = TitleContainer.OpenStream(path1);
            // The minimum length is the exact layout read below: 4 header bytes and the first
            // block, then 3 skipped bytes before each of the other two blocks. That gives 4 +
            // 65536 + 3 + 65536 + 3 + 65536 = 196618 = 3 × 65536 + 10. A shorter file is closed
            // and returns false.
            if (stream.Length < 3 * 65536 + 10)
            {
                stream.Close();
                return false;
            }

            // Each buffer matches one 65536-byte block of the file. The three blocks are used in
            // file order.
            byte[] pRGBData = new byte[1 * 65536];
            byte[] pLumData = new byte[1 * 65536];
            byte[] pMaskData = new byte[1 * 65536];

            //跳过文件头
            stream.Seek(4, SeekOrigin.Begin);
            stream.Read(pRGBData, 0, 65536);
            //跳过文件头
            stream.Seek(3, SeekOrigin.Current);
            stream.Read(pLumData, 0, 65536);
            //跳过文件头
            stream.Seek(3, SeekOrigin.Current);
            stream.Read(pMaskData, 0, 65536);

            // The stream is closed before the filter runs, so only the three blocks stay in memory
            // during processing.
            stream.Close();

            // pOneData and pTwoData are the frame-sized buffers from Effect_Wp8_JingdianLomo, made
            // from pritavo_lomo4.jpg and pritavo_lomo1_2.jpg in that order.
            CameraEffect.Deal_Effect_Lomo(pixels, pOneData, pTwoData, pRGBData, pLumData, pMaskData);

            // True is returned once the data file passed the length check and the lomo routine has
            // been called.
            return true;
        }
    }
}
