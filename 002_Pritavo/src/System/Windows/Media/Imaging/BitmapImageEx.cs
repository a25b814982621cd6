/*
 * Extension methods that turn a BitmapImage into a WriteableBitmap or into PNG or JPEG bytes, plus
 * a private helper that decodes bytes into a new BitmapImage. Each public method returns null for
 * a null image or one with a zero or negative pixel size. Each also catches one exception type and
 * returns its result variable as it stands at that point.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.Imaging
{
    public static class BitmapImageEx
    {
        #region Extension Methods (single line)
        /// <summary>
        /// BitmapImage转WriteableBitmap
        /// </summary>
        /// <param name="bm_Image">BitmapImage图片模型</param>
        public static WriteableBitmap ToWriteableBimtap(this BitmapImage bm_Image)
        {
            if (bm_Image == null || bm_Image.PixelWidth <= 0 || bm_Image.PixelHeight <= 0)
            {
                return null;
            }

            WriteableBitmap wbitmap_Ret = null;
            try
            {
                wbitmap_Ret = new WriteableBitmap(bm_Image);
            }
            catch (System.ArgumentNullException)
            {

            }

            return wbitmap_Ret;
        }

        /// <summary>
        /// BitmapImage转WriteableBitmap
        /// </summary>
        /// <param name="bm_Image">BitmapImage图片模型</param>
        public static WriteableBitmap ToWriteableBimtapEx(this BitmapImage bm_Image)
        {
         
            if (bm_Image == null || bm_Image.PixelWidth <= 0 || bm_Image.PixelHeight <= 0)
            {
                return null;
            }
          WriteableBitmap wbitmap_Ret = null;
            try
            {
                // Unlike ToWriteableBimtap, this draws the image through an Image element sized to
                // its pixels into an empty bitmap of the same size. Invalidate after Render is
                // what makes the drawn pixels appear in the bitmap.
                Image img = new Image() { Height = bm_Image.PixelHeight, Width = bm_Image.PixelWidth };
                img.Source = bm_Image;
                wbitmap_Ret = new WriteableBitmap((int)img.Width, (int)img.Height);
                wbitmap_Ret.Render(img, null);
                wbitmap_Ret.Invalidate();
            }
            catch (System.ArgumentNullException)
            {

            }
            return wbitmap_Ret;
        }

        /// <summary>
        /// BitmapImage转Png格式的Byte数组
        /// </summary>
        /// <param name="bm_Image">BitmapImage图片模型</param>
        public static byte[] ToPngByteArray(this BitmapImage bm_Image)
        {
            if (bm_Image == null || bm_Image.PixelHeight <= 0 || bm_Image.PixelWidth <= 0)
            {
                return null ;
            }

            byte[] pbytes_Ret = null;
            try
            {
                WriteableBitmap wbitmap_Image = new WriteableBitmap(bm_Image);
                MemoryStream myMemoryStream = new System.IO.MemoryStream();
                wbitmap_Image.WritePNG(myMemoryStream);
                // The stream is rewound after encoding, so the read starts at the first byte and
                // takes all of Length.
                myMemoryStream.Seek(0, SeekOrigin.Begin);
                pbytes_Ret = new byte[myMemoryStream.Length];
                myMemoryStream.Read(pbytes_Ret, 0, pbytes_Ret.Length);
                myMemoryStream.Close();
            }
            catch (System.IO.IOException)
            {

            }

            return pbytes_Ret;
        }

        /// <summary>
        /// BitmapImage转JPEG格式的Byte数组
        /// </summary>
        /// <param name="bm_Image">BitmapImage图片模型</param>
        public static byte[] ToJpegByteArray(this BitmapImage bm_Image)
        {
            if (bm_Image == null || bm_Image.PixelHeight <= 0 || bm_Image.PixelWidth <= 0)
            {
                return null;
            }

            byte[] pbytes_Ret = null;

            // The using block disposes the stream even when encoding throws something other than
            // IOException.
            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                try
                {
                    WriteableBitmap wbitmap_Image = new WriteableBitmap(bm_Image);
                    // Encodes at the source's own pixel size with orientation 0 and quality 100,
                    // the highest.
                    wbitmap_Image.SaveJpeg(myMemoryStream, bm_Image.PixelWidth, bm_Image.PixelHeight, 0, 100);
                    myMemoryStream.Seek(0, SeekOrigin.Begin);
                    pbytes_Ret = new byte[myMemoryStream.Length];
                    myMemoryStream.Read(pbytes_Ret, 0, pbytes_Ret.Length);
                }
                catch (System.IO.IOException)
                {

                }
                finally
                {
                    myMemoryStream.Close();
                }
            }

            return pbytes_Ret;
        }

        /// <summary>
        /// Byte数组转BitmapImage
        /// </summary>
        /// <param name="pbytes">图像的Byte数组</param>

        private static BitmapImage ByteArrayTo(this BitmapImage bm_Image, byte[] pbytes)
        {
            if (bm_Image == null)
            {
                return null;
            }

            try
            {
                using (MemoryStream myMemoryStream = new MemoryStream(pbytes))
                {
                    bm_Image = new BitmapImage();
                    bm_Image.SetSource(myMemoryStream);
                    myMemoryStream.Close();
                    return bm_Image;
                }
            }
            catch (System.NotImplementedException)
            {

            }

            return null;
        }
        
        
        #endregion
    }
}
