/*
 * Builds WriteableBitmaps for backgrounds in three ways: tiling a source image across a target
 * size, filling a size with one opaque colour, or stacking resized images down a bitmap. The
 * sliced variants cut a tall target into horizontal strips of at most maxSliceHeight rows and
 * return them top to bottom. They also pass the strips' pixel arrays, in the same order, to a new
 * ArrayUnion. Tiling copies whole source rows with Array.Copy, repeating the source across each
 * row and down the target by taking the row count modulo the source height.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
namespace Pritavo.Phone.WpDsp
{
    internal static class ImageCreator
    {
        /// <summary>
        /// 创建水印图片集
        /// </summary>
        /// <param name="desSize">输出的水印平铺区域的大小</param>
        /// <param name="imageSource">水印图片源</param>
        /// <param name="maxSliceHeight">最大切片高度,以防溢出</param>
        /// <param name="dataUnion">返回的水印图片集的像素数组</param>
        public static List<WriteableBitmap> CreateRepeatImages(Size desSize, BitmapSource imageSource, int maxSliceHeight, out ArrayUnion<int> dataUnion)
        {
            dataUnion = null;
            // A 0×0 target or a source with no pixels yields null, and dataUnion stays null.
            if (desSize == new Size() || imageSource == null || imageSource.PixelWidth == 0 || imageSource.PixelHeight == 0)
            {
                return null;
            }
            // Height 1000 with maxSliceHeight 400 gives Ceiling(2.5) = 3 slices, which the loop
            // below cuts as 400, 400 and 200 rows.
            int sliceCount = (int)Math.Ceiling(desSize.Height / maxSliceHeight);
            // A zero target height gives no slices, so null is returned with dataUnion still null.
            if (sliceCount <= 0)
                return null;
            int[][] datas = new int[sliceCount][];
            List<WriteableBitmap> resultList = new List<WriteableBitmap>(sliceCount);
            WriteableBitmap srcWb = new WriteableBitmap(imageSource);
            int heightCounter = 0;
            // Counts destination rows across all slices rather than per slice, so each new strip
            // continues the source pattern where the previous strip stopped instead of restarting
            // at source row 0.
            int srcRowOffset = 0;
            for (int i = 0; i < sliceCount; i++)
            {
                int sliceHeight = maxSliceHeight;
                // Only the last slice can be shorter; its height is whatever remains of the
                // truncated target height.
                if (heightCounter + sliceHeight > desSize.Height)
                {
                    sliceHeight = (int)desSize.Height - heightCounter;
                }
                heightCounter += sliceHeight;
                WriteableBitmap wb = new WriteableBitmap((int)desSize.Width, sliceHeight);
                for (int j = 0; j < wb.PixelHeight; j++)
                {
                    int widthCounter = 0;
                    bool end = false;
                    // Pastes the source row repeatedly: with source width 100 and target width 250
                    // the copies are 100, 100 and a clipped 50. When the width is an exact
                    // multiple, the final pass copies 0 pixels and only ends the loop.
                    while (!end)
                    {
                        int cpyLen = imageSource.PixelWidth;
                        if (widthCounter + cpyLen > wb.PixelWidth)
                        {
                            cpyLen = wb.PixelWidth - widthCounter;
                            end = true;
                        }
                        // The source row is the running row count modulo the source height, and
                        // the destination offset is the column plus the row times the target
                        // width.
                        Array.Copy(srcWb.Pixels, (srcRowOffset % srcWb.PixelHeight) * (srcWb.PixelWidth), wb.Pixels, (widthCounter) + (j * wb.PixelWidth), cpyLen);
                        widthCounter += cpyLen;
                    }
                    srcRowOffset++;
                }
                resultList.Add(wb);
                // Stores the array returned by the slice's Pixels property, keeping slice order
                // for the union.
                datas[i] = wb.Pixels;
            }
            dataUnion = new ArrayUnion<int>(datas);
            return resultList;
        }
        /// <summary>
        /// 创建水印图片
        /// </summary>
        /// <param name="desSize">输出的水印平铺区域的大小</param>
        /// <param name="imageSource">水印图片源</param>
        public static WriteableBitmap CreateRepeatImage(Size desSize, BitmapSource imageSource)
        {
            if (desSize == new Size() || imageSource == null || imageSource.PixelWidth == 0 || imageSource.PixelHeight == 0)
            {
                return null;
            }
            WriteableBitmap wb = new WriteableBitmap((int)desSize.Width, (int)desSize.Height);
            WriteableBitmap srcWb = new WriteableBitmap(imageSource);
            // Same row tiling as the sliced version, but the source row is this bitmap's own row
            // index modulo the source height, since there is only one bitmap.
            for (int i = 0; i < wb.PixelHeight; i++)
            {
                int widthCounter = 0;
                bool end = false;
                while (!end)
                {
                    int cpyLen = imageSource.PixelWidth;
                    if (widthCounter + cpyLen > wb.PixelWidth)
                    {
                        cpyLen = wb.PixelWidth - widthCounter;
                        end = true;
                    }
                    Array.Copy(srcWb.Pixels, (i % srcWb.PixelHeight) * (srcWb.PixelWidth), wb.Pixels, (widthCounter) + (i * wb.PixelWidth), cpyLen);
                    widthCounter += cpyLen;
                }
            }
            return wb;
        }

        public static WriteableBitmap CreateSolidBgImage(Size size, byte r, byte g, byte b)
        {
            WriteableBitmap wb = new WriteableBitmap((int)size.Width, (int)size.Height);
            for (int i = 0; i < wb.Pixels.Length; i++)
            {
                // Each pixel is ORed with a packed ARGB value: alpha 255 in the top byte, then
                // red, green and blue. For example, r=200, g=100, b=50 puts 200, 100 and 50 in
                // bytes 2, 1 and 0.
                wb.Pixels[i] = wb.Pixels[i] | 255 << 24;
                wb.Pixels[i] = wb.Pixels[i] | r << 16;
                wb.Pixels[i] = wb.Pixels[i] | g << 8;
                wb.Pixels[i] = wb.Pixels[i] | b;
            }
            return wb;
        }

        public static List<WriteableBitmap> CreateSolidBgImages(Size size, byte r, byte g, byte b, int maxSliceHeight, out ArrayUnion<int> dataUnion)
        {
            dataUnion = null;
            // Slicing follows CreateRepeatImages, but there is no size check, so only a zero slice
            // count returns null.
            int sliceCount = (int)Math.Ceiling(size.Height / maxSliceHeight);
            if (sliceCount <= 0)
                return null;
            int[][] datas = new int[sliceCount][];
            List<WriteableBitmap> resultList = new List<WriteableBitmap>(sliceCount);
            int heightCounter = 0;
            for (int i = 0; i < sliceCount; i++)
            {
                int sliceHeight = maxSliceHeight;
                if (heightCounter + sliceHeight > size.Height)
                {
                    sliceHeight = (int)size.Height - heightCounter;
                }
                heightCounter += sliceHeight;
                WriteableBitmap wb = new WriteableBitmap((int)size.Width, sliceHeight);
                for (int j = 0; j < wb.Pixels.Length; j++)
                {
                    wb.Pixels[j] = wb.Pixels[j] | 255 << 24;
                    wb.Pixels[j] = wb.Pixels[j] | r << 16;
                    wb.Pixels[j] = wb.Pixels[j] | g << 8;
                    wb.Pixels[j] = wb.Pixels[j] | b;
                }
                resultList.Add(wb);
                datas[i] = wb.Pixels;
            }
            dataUnion = new ArrayUnion<int>(datas);
            return resultList;
        }

        public static void PasteImages(BitmapSource[] imageSourceArr, int leftMargin, int topMargin, int distance, int imageSpliceWidth, ref WriteableBitmap destBitmap)
        {
            for (int i = 0; i < imageSourceArr.Length; i++)
            {
                WriteableBitmap wb = new WriteableBitmap(imageSourceArr[i]);
                // Scales each image to imageSpliceWidth wide and keeps the aspect ratio with
                // integer division: a 200×100 source at width 50 becomes 50×25.
                wb = wb.Resize(imageSpliceWidth, imageSpliceWidth * wb.PixelHeight / wb.PixelWidth, WriteableBitmapEx.Interpolation.Bilinear);
                // Draws the whole resized image into destBitmap with its top-left corner at the
                // current margins, changing the target in place.
                destBitmap.Blit(new Rect(leftMargin, topMargin, wb.PixelWidth, wb.PixelHeight), wb, new Rect(0, 0, wb.PixelWidth, wb.PixelHeight));
                // Moves down by the pasted height plus distance, so the images stack in one column
                // in array order.
                topMargin += wb.PixelHeight + distance;
            }
        }
    }
}
