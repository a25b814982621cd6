/*
 * Applies named photo effects to the editor's images, both as cached previews and on the full-size
 * main bitmap. EffectProcess records the chosen effect name in _currEffect and returns a preview
 * built from App.mainEditor.ShowBitmap, reusing a JPEG cached in isolated storage under that name.
 * ApplyEffect later reads the same _currEffect and runs it on App.mainEditor.MainBitmap, so a
 * preview call should come first. ResetEffectData puts the name back to "原图", which makes
 * ApplyEffect restore the image through OffSetMainBitmap instead of changing it. Setting
 * ClientSize rescales ShowBitmap to fit the view.
 */
using System;
using Pritavo.Phone.WpDsp;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace pritavo.EditingLayer {
    public class EffectsEdit {
        /// <summary>
        /// Works on MainBitmap rather than ShowBitmap, so the effect chosen during preview reaches
        /// the full-size image here; the bool is whatever the editor's set or offset call returns.
        /// </summary>
        public bool ApplyEffect(BackgroundWorker backgroundWorker = null) {
            WriteableBitmap bmp = App.mainEditor.MainBitmap;
            // A missing bitmap and the "原图" name take the same path, handing the work to
            // OffSetMainBitmap with no effect run.
            if (bmp == null || _currEffect == "原图") {
                return App.mainEditor.OffSetMainBitmap();
            }

            else {
                // EffectAlgorithm changes bmp through its pixel buffer, so the same object is then
                // passed back to the editor.
                EffectAlgorithm(ref bmp, _currEffect, backgroundWorker);
                return App.mainEditor.SetMainBitmap(bmp, false);
            }
        }

        //取消效果
        public bool CancelEffect() {
            // Reports success no matter what OffSetMainBitmap returns.
            App.mainEditor.OffSetMainBitmap();
            return true;
        }

        /// <summary>
        /// Created on first access through Instance and shared after that, so _currEffect and
        /// _clientSize persist between calls.
        /// </summary>
        private static EffectsEdit _effectEdit = null;
        public static EffectsEdit Instance {
            get {
                return _effectEdit ?? (_effectEdit = new EffectsEdit());
            }
        }

        /// <summary>
        /// Starts at 0 x 0, and OnAutoSize resizes nothing until both sides are positive.
        /// </summary>
        private Size _clientSize = new Size(0, 0);
        public Size ClientSize {
            get { return _clientSize; }
            set {
                _clientSize = value;
                // Changing the view size immediately rescales the current on-screen image to fit
                // it; a null result keeps the image.
                WriteableBitmap tempBmp = OnAutoSize(App.mainEditor.ShowBitmap);
                if (tempBmp != null && tempBmp != App.mainEditor.ShowBitmap) {
                    App.mainEditor.ShowBitmap = tempBmp;
                }
            }
        }

        //保存效果到文件
        public WriteableBitmap EffectProcess(string effectname, BackgroundWorker backgroundWorker = null) {

            // With no on-screen image this returns an empty 0 x 0 bitmap and leaves _currEffect
            // unchanged.
            if (App.mainEditor.ShowBitmap == null)
                return new WriteableBitmap(0, 0);

            // Stored before the cache lookup, so a later ApplyEffect uses this name even when the
            // preview comes from cache.
            _currEffect = effectname;

            WriteableBitmap page_effect_view = null;
            // One cache file per effect name, for example "UndoList/EffectUndo/HDR.jpg" for the
            // "HDR" effect.
            string undoFileName = string.Format("UndoList/EffectUndo/{0}.jpg", effectname);
            if (DirAndFile.FileExists_Isolated(undoFileName)) {
                page_effect_view = DirAndFile.OpenImage_Isolated(undoFileName);
                // If the file exists but does not open, the code falls through and builds the
                // preview again, overwriting the file.
                if (page_effect_view != null) {
                    return page_effect_view;
                }
            }

            // Works on a clone, so ShowBitmap itself stays without the effect.
            page_effect_view = App.mainEditor.ShowBitmap.Clone();
            EffectAlgorithm(ref page_effect_view, _currEffect, backgroundWorker);
            // Saved at JPEG quality 90, so later cache hits are lossy copies of the computed
            // result.
            page_effect_view.SaveJpegToIsolated(undoFileName, 90);
            return page_effect_view;

        }

        //算法部分
        private void EffectAlgorithm(
            ref WriteableBitmap bmp,
            string effectname,
            BackgroundWorker backgroundWorker = null) {

            // bmp is never reassigned here, so any change reaches callers only through its Pixels
            // array, together with these dimensions and the resource folder.
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            // The same folder is passed to every effect routine.
            string directory = "/SuCai/Effects/";

            // A name with no matching case falls through the switch and leaves the bitmap
            // unchanged.
            switch (effectname) {
                case "经典LOMO":
                    Effect.Effect_JingdianLomo(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "胶片":
                    Effect.Effect_Jiaopian(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "淡雅":
                    Effect.Effect_DanYa(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "复古":
                    Effect.Effect_Fugu(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "苦艾":
                    Effect.Effect_KuAi(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "80's":
                    Effect.Effect_80S(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "印象":
                    Effect.Effect_YinXiang(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "HDR":
                    Effect.Effect_Hdr(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "老照片":
                    Effect.Effect_LaoZhaoPian(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "古铜色":
                    Effect.Effect_GuTongSe(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "粉红佳人":
                    Effect.Effect_BaLi(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "哥特风":
                    Effect.Effect_GeTeFeng(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "反转色":
                    Effect.Effect_FanZhuanSe(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "移轴":
                    Effect.Effect_YiZhou(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "柔光":
                    Effect.Effect_RouGuang(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "粉嫩系":
                    Effect.Effect_FenNenXi(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "自然":
                    Effect.Effect_ZiRan(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "甜美可人":
                    Effect.Effect_TianMeiKeRen(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "清凉":
                    Effect.Effect_QingLiang(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "日系":
                    Effect.Effect_RiXi(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "阿宝色":
                    Effect.Effect_ABaoSe(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "流年":
                    Effect.Effect_LiuNian(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "黑白":
                    Effect.Effect_HeiBai(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "暖洋洋":
                    Effect.Effect_NuanYangYang(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "亮红":
                    Effect.Effect_LiangHong(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "日光":
                    Effect.Effect_RiGuang(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "平安夜":
                    Effect.Effect_PingAnYe(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "夜景":
                    Effect.Effect_YeJing(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "飞雪":
                    Effect.Effect_FeiXue(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "七彩光晕":
                    Effect.Effect_QiCaiGuangYun(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "时光隧道":
                    Effect.Effect_ShiGuangSuiDao(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "写生素描":
                    Effect.Effect_XieShengSuMiao(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "古典素描":
                    Effect.Effect_GuDianSuMiao(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "彩铅":
                    Effect.Effect_CaiQian(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "油画":
                    Effect.Effect_YouHua(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;
                case "牛皮纸":
                    Effect.Effect_NiuPiZhi(bmp.Pixels, width, height, directory, backgroundWorker);
                    break;

            }

        }

        //重新选择图片
        public void ResetEffectData() {
            // After this, ApplyEffect takes the no-effect path until EffectProcess sets a new
            // name.
            _currEffect = "原图";
        }

        /// <summary>
        /// "原图" is the name that ApplyEffect treats as no effect.
        /// </summary>
        private string _currEffect = "原图";

        //自动判断显示界面的尺寸
        private WriteableBitmap OnAutoSize(WriteableBitmap ShowBitmap) {
            try {
                if (ShowBitmap == null) {
                    return null;
                }

                // With no view size yet, this returns null rather than the input, and the
                // ClientSize setter then leaves ShowBitmap as it is.
                if (_clientSize.Width <= 0 || _clientSize.Height <= 0) {
                    return null;
                }

                // These starting values are overwritten on every path that uses them.
                int NewWidth = PritavoDefine.CurrentResolutionWidth;
                int NewHeight = PritavoDefine.CurrentResolutionHeight;

                // An image that already fits inside the view is returned as is, and the setter
                // then sees the same reference and does nothing.
                if (ShowBitmap.PixelWidth <= _clientSize.Width && ShowBitmap.PixelHeight <= _clientSize.Height) {
                    NewWidth = ShowBitmap.PixelWidth;
                    NewHeight = ShowBitmap.PixelHeight;
                    return ShowBitmap;
                }

                // Size holds doubles, so these are real ratios; for a 480 x 800 view and a 960 x
                // 1280 image they are 0.5 and 0.625.
                double Radio1 = _clientSize.Width / ShowBitmap.PixelWidth;
                double Radio2 = _clientSize.Height / ShowBitmap.PixelHeight;

                // Takes the smaller ratio so that both sides fit; in the example that is 0.5,
                // which gives 480 x 640.
                double Radio = 1.0f;
                Radio = Radio2;
                if (Radio1 < Radio2) {
                    Radio = Radio1;
                }

                NewWidth = (int)(ShowBitmap.PixelWidth * Radio);
                NewHeight = (int)(ShowBitmap.PixelHeight * Radio);

                // Clamps any result larger than the view to the view's size on that side, using
                // truncation.
                if (NewWidth > _clientSize.Width) {
                    NewWidth = (int)_clientSize.Width;
                }

                if (NewHeight > _clientSize.Height) {
                    NewHeight = (int)_clientSize.Height;
                }

                // The resized copy is a new bitmap, so the setter's reference check sees a change
                // and replaces ShowBitmap.
                WriteableBitmap NewEffectImage = ShowBitmap.ResizeEx(NewWidth, NewHeight);
                // Clears only the local reference before the forced collection; the editor's own
                // reference stays set until the setter replaces it.
                ShowBitmap = null;
                GC.Collect();
                return NewEffectImage;
            } catch (Exception) {


            }
            // Also reached when an exception is caught, so any failure leaves ShowBitmap
            // unchanged.
            return null;
        }

    }
}
