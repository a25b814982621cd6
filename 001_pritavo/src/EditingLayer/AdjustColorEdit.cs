/*
 * Previews and applies brightness, saturation, contrast, sharpen and exposure adjustments through
 * one shared instance. ThumbProcess stores the value for one adjustment and reruns every active
 * adjustment on a copy of the editor's ShowBitmap. ApplyEffect runs the same chain on MainBitmap
 * itself and hands the result to the editor, while CancelEffect discards it. The stored values
 * live in this instance between calls, so ResetData and Reset decide what the next preview starts
 * from. Setting ClientSize rebuilds ShowBitmap from MainBitmap at the new size.
 */
using Microsoft.Phone.Controls;
using Pritavo_Phone_Core;
using pritavo.Resources;
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;

namespace pritavo.EditingLayer
{
    /// <summary>
    /// 图像亮度\饱和度\对比度调节。
    /// </summary>
    class AdjustColorEdit
    {
        private static AdjustColorEdit _adjustColorEdit;

        /// <summary>
        /// The first read creates the instance, and later reads return that same object.
        /// </summary>
        public static AdjustColorEdit Instance
        {
            get { return _adjustColorEdit ?? (_adjustColorEdit = new AdjustColorEdit()); }
        }
        /// <summary>
        /// Private, so Instance is the only way to get an object. It calls Destroy on both the
        /// sharpen and the saturation helpers before any processing runs.
        /// </summary>
        private AdjustColorEdit()
        {
            CusmSharpAdjust.Destroy();
            CSaturateconst.Destroy();
            
        }
        /// <summary>
        /// These values persist across calls. Zero means a step is skipped, except for
        /// _intelligenceValue, whose step is skipped at 15.
        /// </summary>
        private int _saturateValue = 0;
        private int _brightnessValue = 0;
        private int _contrastValue = 0;
        private double _sharpValue = 0.0;
        private int _intelligenceValue = 15;

        public WriteableBitmap ThumbProcess(AdjustType type, int value, BackgroundWorker backgroundWorker = null)
        {
            if (App.mainEditor.ShowBitmap == null)
                return new WriteableBitmap(0, 0);
            // Working on a clone leaves ShowBitmap unchanged, so each preview starts again from
            // the same unadjusted pixels.
            var tmpBitmap = App.mainEditor.ShowBitmap.Clone();
            // Only the adjustment named by type changes. The others keep their last values, so the
            // preview shows all the settings combined.
            switch (type)
            {
                case AdjustType.TYPE_SATURATION:
                    _saturateValue = value;
                    break;
                case AdjustType.TYPE_BRIGHTNESS:
                    _brightnessValue = value;
                    break;
                case AdjustType.TYPE_CONTRAST:
                    _contrastValue = value;
                    break;
                case AdjustType.TYPE_SHARP:
                    if (_sharpValue != value)
                        CSaturateconst.Destroy();
                    _sharpValue = value;
                    break;
                case AdjustType.TYPE_INTELLIGENCELIGHT:
                    _intelligenceValue = value;
                    break;
                default:
                    break;
            }

            // The steps run in a fixed order: sharpen, saturation, brightness, contrast, exposure.
            // ApplyEffect uses the same order.
            if (_sharpValue != 0)
            {
                // The sharpen amount is scaled by the preview's width relative to the full image.
                // Example: value 10 with a preview 480 wide and a main image 960 wide gives 40,
                // then 20, then an amount of 0.2. Value -10 is not multiplied by 4, so it gives -5
                // and then -0.05.
                float scaleToOrg = (float)tmpBitmap.PixelWidth / (float)App.mainEditor.MainBitmap.PixelWidth;
                float scale = (float)_sharpValue;
                if (scale > 0)
                    scale *= 4;
                scale *= scaleToOrg;
                CusmSharpAdjust.UsmSharp(tmpBitmap.Pixels, tmpBitmap.PixelWidth, tmpBitmap.PixelHeight, 1.1f, scale * 0.01f);
            }
            if (_saturateValue != 0)
            {
                CSaturateconst.Saturateconst(tmpBitmap.Pixels, tmpBitmap.PixelWidth, tmpBitmap.PixelHeight, _saturateValue, 1);
            }
            if (_brightnessValue != 0)
            {
                CDSP.Light(tmpBitmap.Pixels, tmpBitmap.PixelWidth, tmpBitmap.PixelHeight, _brightnessValue, 3);
            }

            if (_contrastValue != 0)
            {
                CDSP.Contrast(tmpBitmap.Pixels, tmpBitmap.PixelWidth, tmpBitmap.PixelHeight, _contrastValue);
            }
            if (_intelligenceValue != 15)
            {
                CDSP.ExposureFilter(tmpBitmap.Pixels, tmpBitmap.PixelWidth, tmpBitmap.PixelHeight, _intelligenceValue);
            }
            return tmpBitmap;
        }
        /// <summary>
        /// 应用效果.。
        /// </summary>
        public bool ApplyEffect(BackgroundWorker backgroundWorker = null)
        {
            // The pixels of MainBitmap are changed in place, and the same object is then passed to
            // SetMainBitmap.
            var bitmap = App.mainEditor.MainBitmap;
            // With no bitmap, or with every value at its skip value, both helpers are destroyed
            // and OffSetMainBitmap's result is returned without touching any pixels.
            if (bitmap == null || (_saturateValue == 0 && _brightnessValue == 0 && _contrastValue == 0 && _sharpValue == 0 && _intelligenceValue == 15))
            {

                CusmSharpAdjust.Destroy();
                CSaturateconst.Destroy();

                return App.mainEditor.OffSetMainBitmap();
            }
            CusmSharpAdjust.Destroy();
            if (_sharpValue != 0)
            {
                // This is the same mapping as the preview but without the width ratio: value 10
                // gives 40 and an amount of 0.4.
                float scale = (float)_sharpValue;
                if (scale > 0)
                    scale *= 4;
                CusmSharpAdjust.UsmSharp(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, 1.1f, scale * 0.01f);
            }
            // Destroy is called right after each helper's step, so no helper state outlives
            // applying the effect.
            CusmSharpAdjust.Destroy();
            CSaturateconst.Destroy();
            if (_saturateValue != 0)
            {
                CSaturateconst.Saturateconst(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, _saturateValue, 1);
            }
            CSaturateconst.Destroy();
            if (_brightnessValue != 0)
            {
                CDSP.Light(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, _brightnessValue, 3);
            }
            if (_contrastValue != 0)
            {
                CDSP.Contrast(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, _contrastValue);
            }
            if (_intelligenceValue != 15)
            {
                CDSP.ExposureFilter(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, _intelligenceValue);
            }
            return App.mainEditor.SetMainBitmap(bitmap, false);
        }
        /// <summary>
        /// Returns true whatever OffSetMainBitmap reports.
        /// </summary>
        public bool CancelEffect()
        {
            CusmSharpAdjust.Destroy();
            CSaturateconst.Destroy();
            App.mainEditor.OffSetMainBitmap();
            return true;
        }
        private Size _clientSize = new Size(0, 0);
        /// <summary>
        /// Every assignment reruns OnAutoSize, even when the size is unchanged.
        /// </summary>
        public Size ClientSize
        {
            get { return _clientSize; }
            set
            {
                _clientSize = value;
                OnAutoSize();
            }
        }
        /// <summary>
        /// Fits MainBitmap inside ClientSize at the smaller ratio, keeping its aspect, and shows the
        /// result as ShowBitmap, so a later size never resamples a shrunk preview. Example:
        /// client 480x800 and bitmap 960x1280 give ratios 0.5 and 0.625, so the result is 480x640.
        /// Any exception returns false.
        /// </summary>
        private bool OnAutoSize()
        {
            try
            {
                WriteableBitmap wb = App.mainEditor.MainBitmap;
                if (wb == null || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                    return false;
                int width = PritavoDefine.CurrentResolutionWidth;
                int height = PritavoDefine.CurrentResolutionHeight;

                double wRatio = _clientSize.Width / wb.PixelWidth;
                double hRatio = _clientSize.Height / wb.PixelHeight;
                double ratio = 1;
                ratio = hRatio;
                if (wRatio < hRatio)
                    ratio = wRatio;
                width = (int)(wb.PixelWidth * ratio);
                height = (int)(wb.PixelHeight * ratio);
                if (width > _clientSize.Width)
                    width = (int)_clientSize.Width;
                if (height > _clientSize.Height)
                    height = (int)_clientSize.Height;
                wb = wb.ResizeEx(width, height);
                App.mainEditor.ShowBitmap = wb;

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Only the exposure value and the helper state are reset. The other four values persist
        /// until ResetData, so a full reset needs both calls.
        /// </summary>
        public void Reset()
        {
            _intelligenceValue = 15;
            CusmSharpAdjust.Destroy();
            CSaturateconst.Destroy();
        }

        /// <summary>
        /// Leaves _intelligenceValue and the helpers untouched.
        /// </summary>
        public void ResetData()
        {
            _saturateValue = 0;
            _brightnessValue = 0;
            _contrastValue = 0;
            _sharpValue = 0;
        }
    }
}
