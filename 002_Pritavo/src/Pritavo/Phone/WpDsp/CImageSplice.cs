/*
 * Builds collage images from photos stacked in one vertical column, with an optional decorative
 * frame made of eight pixel pieces loaded from a file. Callers register each photo's size, and
 * ResetAllSimpleFrame then scales every photo to the shared column width, stacks them with a fixed
 * gap, and derives the canvas margins and the edge tile counts. GetResultFrameImage makes a
 * downscaled preview canvas, and GetSpliceDrawRectWithIndex returns each photo's slot in that
 * preview. GetResultImage pastes the real photos onto a full-size canvas. When a frame is loaded,
 * the ComPosite passes blend the edge strips and then the corner pieces into the canvas pixels
 * through FrameProcessEx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// The layout fields are shared by every method, so calls must come in order: load the frame
    /// file and set the background first, then add the photos, then recompute the layout, then
    /// build the images. ReadPuzzleFrameFile clears the layout list, so calling it after photos
    /// have been added discards their layout entries.
    /// </summary>
    public class CImageSplice
    {
        /// <summary>
        /// Gray level that FrameProcessEx paints where a frame pixel's channel 2 is 0. It is also
        /// the base from which channel 2 is subtracted in that method's third branch.
        /// </summary>
        const int MT_BG_COLOR = 246;

              
        /// <summary>
        /// One entry per added photo: its source size, its scale to the column width, and its
        /// rectangle in column coordinates, with the origin at the column's top-left corner and
        /// before any margin is added.
        /// </summary>
        List<SpliceStruct> _vecSplice = new List<SpliceStruct>();
        /// <summary>
        /// Result of the last GetResultFrameImage call. Each call replaces it with a new list and
        /// does not reuse the old one.
        /// </summary>
        List<WriteableBitmap> _vecBitmap = new List<WriteableBitmap>();

        /// <summary>
        /// Up to eight frame pieces, four bytes per pixel after the reorder in ReadPuzzleFrameFile.
        /// The ComPosite methods use them as follows: 0 top-left, 1 bottom-left, 2 top-right and 3
        /// bottom-right corners, 4 top and 5 bottom edge tiles, 6 left and 7 right edge tiles.
        /// </summary>
        byte[][] _arrayFrameImage = new byte[8][];
        int[] _pFrameWidth = new int[8];
        int[] _pFrameHeight = new int[8];
        /// <summary>
        /// Number of frame pieces loaded. Zero means no frame, and every frame-dependent branch in
        /// the class tests this value.
        /// </summary>
        byte _nFrameCount;
        /// <summary>
        /// Insets read from the frame file. ResetAllSimpleFrame subtracts twice each inset from the
        /// margins, so the frame reaches that far over the photo column on each side.
        /// </summary>
        int _nFrameAddX;
        int _nFrameAddY;

        /// <summary>
        /// Solid background color, white by default. ReadPuzzleFrameFile and SetBackColor both
        /// overwrite it; the last call wins.
        /// </summary>
        byte _nRed = 255;
        byte _nGreen = 255;
        byte _nBlue = 255;

        /// <summary>
        /// Column width that every photo is scaled to. ChangeSpliceImage can lower it, and the
        /// nSpiceWidth setter can change it freely.
        /// </summary>
        int _nSpliceWidth = 320;
        /// <summary>
        /// Gap in pixels between stacked photos. Without a frame, it is also the margin between the
        /// column and each canvas edge.
        /// </summary>
        int _nDistance = 8;
        int _nSpliceCount;
        /// <summary>
        /// Column height set by ResetAllSimpleFrame: all scaled photo heights plus the gaps between
        /// them, with no trailing gap.
        /// </summary>
        int _nSpliceHeight;

        /// <summary>
        /// Total extra width and height added around the column when a frame is loaded. Half of
        /// each goes on either side, as the offsets in GetResultImage and
        /// GetSpliceDrawRectWithIndex show.
        /// </summary>
        int _nSpliceAddWidth;
        int _nSpliceAddHeight;    
        /// <summary>
        /// Number of edge tiles that fit between the corners, horizontally (_nWidthCount) and
        /// vertically (_nHeightCount). The ComPosite strip passes repeat each edge piece this many
        /// times.
        /// </summary>
        int _nWidthCount;
        int _nHeightCount;
        /// <summary>
        /// Downscale factor from the last GetResultFrameImage call, where a value of at least 1
        /// shrinks the image. Preview rectangles and the gap are divided by it so they match the
        /// preview canvas.
        /// </summary>
        float _dRat = 1;

        /// <summary>
        /// When set, the canvas background is tiled from this image instead of filled with the
        /// solid color.
        /// </summary>
        BitmapSource _pTextureImage;

        /// <summary>
        /// Parses a frame file into the piece arrays and the background color, returning false on
        /// any format or size mismatch. The stream comes from the app package when blocal is true
        /// and from isolated storage otherwise.
        /// </summary>
        public bool ReadPuzzleFrameFile(String path, bool blocal = true)
        {
            if ((path == null) || (path.Length<= 0 ))
            {
                return false;
            }

            Stream pr = null;
            if (blocal)
            {
                pr = TitleContainer.OpenStream(path);
            }
            else
            {
                pr = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);
            }

            if (pr == null)
            {
                return false;
            }
            // Files of 68 bytes or fewer cannot hold even the fixed header fields read below, so
            // they are rejected before any seeking.
            if (pr.Length <= 68)
            {
                return false;
            }


            // The type tag sits after 12 leading bytes and must read exactly "PTBJ" followed by a
            // space. Anything else is rejected.
            pr.Seek(12, SeekOrigin.Begin);

            byte[] pTypeName = new byte[5];
            pr.Read(pTypeName, 0, 5);

            if ((pTypeName[0] != 'P') ||
                (pTypeName[1] != 'T') ||
                (pTypeName[2] != 'B') ||
                (pTypeName[3] != 'J') ||
                (pTypeName[4] != ' '))
            { 
                return false;
            }

            // Skips 15 bytes past the tag to reach the color fields.
            pr.Seek(15, SeekOrigin.Current);

            byte[] m_temp = new byte[4];
          
            
            // Each color component takes four bytes, but only the first byte of each is kept as
            // the channel value.
            pr.Read(m_temp,0,4);
            _nRed = m_temp[0] ;

            pr.Read(m_temp, 0, 4);
            _nGreen = m_temp[0];

            pr.Read(m_temp, 0, 4);
            _nBlue = m_temp[0];

            // The piece count is one byte. It is rejected when above the array length of 8, so
            // every index below stays inside the fixed-size arrays.
            pr.Read(m_temp, 0, 1);
            if (m_temp[0] > _arrayFrameImage.Length)
            {
                pr.Close();
                return false;
            }
            _nFrameCount = m_temp[0];

            pr.Read(m_temp,0,4);
            _nFrameAddX = BitConverter.ToInt32(m_temp,0);
            pr.Read(m_temp, 0, 4);
            _nFrameAddY = BitConverter.ToInt32(m_temp, 0);

            // Skips 13 bytes of header before the first piece's width and height.
            pr.Seek(13, SeekOrigin.Current);

            for (int i = 0; i < _nFrameCount; ++i)
            {
                pr.Read(m_temp, 0, 4);
                _pFrameWidth[i] = BitConverter.ToInt32(m_temp, 0);
                pr.Read(m_temp, 0, 4);

                _pFrameHeight[i] = BitConverter.ToInt32(m_temp, 0);
                // Computed in long so that a large width times height cannot overflow before the
                // check. For example, a 100 by 50 piece needs 20000 bytes, and the file is
                // rejected if fewer than that remain after the current position.
                long nFrameDataSize = (long)_pFrameWidth[i] * _pFrameHeight[i] * 4;
                if ((_pFrameWidth[i] <= 0) || (_pFrameHeight[i] <= 0) ||
                    (nFrameDataSize > pr.Length - pr.Position))
                {
                    // The count is reset so the frame branches never use a partly loaded frame
                    // after a failed read.
                    _nFrameCount = 0;
                    pr.Close();
                    return false;
                }
                int nDataSize = (int)nFrameDataSize;
                _arrayFrameImage[i] = new byte[nDataSize] ; //主框图片数据
                 pr.Read(_arrayFrameImage[i], 0, nDataSize);

                // Reorders each pixel's four bytes in place: new byte 0 is old byte 3, new byte 1
                // is old byte 2, new byte 2 is old byte 1, and byte 3 becomes 255. FrameProcessEx
                // then reads bytes 1 and 2 as its control values.
                for (int j = 0; j < nDataSize; j += 4)
                {
                    byte temp = _arrayFrameImage[i][j + 1];
                    _arrayFrameImage[i][j] = _arrayFrameImage[i][j + 3];
                    _arrayFrameImage[i][j + 1] = _arrayFrameImage[i][j + 2];
                    _arrayFrameImage[i][j + 2] = temp;
                    _arrayFrameImage[i][j + 3] = 255;
                }
            }
            pr.Close();

            // Clears the per-photo layout list, so photos must be added again after a frame is
            // loaded.
            _vecSplice.Clear();

            return true;
        }

        //传进来的是边框图特效图片
        public bool SetTextureImage(BitmapSource pImage)
        {
            // The texture is only stored here. It takes effect the next time a canvas is built in
            // GetResultFrameImage or GetResultImage.
            _pTextureImage = pImage;
            return true;
        }


        /// <summary>
        /// Overrides the colors that a frame file may have set. Like the texture, it is only read
        /// when the next canvas is built.
        /// </summary>
        public void SetBackColor(byte red, byte green, byte blue)
        {
            _nRed = red;
            _nGreen = green;
            _nBlue = blue;
        }

        /// <summary>
        /// Builds the preview canvas, capped at nMaxWidth. For example, a column of 800 with 160 of
        /// frame margin gives 960, so _dRat becomes 1.5, the width becomes 640, and a height of
        /// 1500 becomes 1000. It returns null when no photo has been added or the frame branch gets
        /// no bitmaps.
        /// </summary>
        public List<WriteableBitmap> GetResultFrameImage(int nMaxWidth = 640)
        {
            if (_nSpliceCount == 0)
            {
                return null ;
            }

            // Without a frame, the canvas is the column plus one gap on every side, and no frame
            // pass runs.
            if (_nFrameCount == 0)
            {
                int nCanvasWidth = _nSpliceWidth + 2 * _nDistance;
                int nCanvasHeight = _nSpliceHeight + 2 * _nDistance;	
                _dRat = 1;
                // Only widths above the cap are scaled. Otherwise _dRat stays 1, so later
                // rectangle and gap conversions leave the values unchanged.
                if (nCanvasWidth > nMaxWidth)
                {
                    _dRat = nCanvasWidth / (float)nMaxWidth;
                    nCanvasWidth = nMaxWidth;
                    nCanvasHeight = (int)(nCanvasHeight / _dRat);
                }

                //纯色背景
                if (_pTextureImage != null)
                {
                    // With a texture, the no-frame preview is always one tiled bitmap.
                    _vecBitmap = new List<WriteableBitmap> { ImageCreator.CreateRepeatImage(new Size(nCanvasWidth, nCanvasHeight), _pTextureImage) };
                }
                else
                {
                    ArrayUnion<int> arrResult;
                    // The solid-color builder may return several bitmaps, given a limit of 2000.
                    // The combined pixel view it outputs is not used in this branch.
                    _vecBitmap = ImageCreator.CreateSolidBgImages(new Size(nCanvasWidth, nCanvasHeight), _nRed, _nGreen, _nBlue,2000, out arrResult);
                }
      
            }
            else 
	        {
                // With a frame, the canvas adds the margins computed by ResetAllSimpleFrame, so
                // ResetAllSimpleFrame must have run after the last photo change.
                int nCanvasWidth = _nSpliceWidth + _nSpliceAddWidth;
                int nCanvasHeight = _nSpliceHeight + _nSpliceAddHeight;	
                _dRat = 1;
                if (nCanvasWidth > nMaxWidth)
                {
                    _dRat = nCanvasWidth / (float)nMaxWidth;
                    nCanvasWidth = nMaxWidth;
                    nCanvasHeight = (int)(nCanvasHeight / _dRat);
                }

                //纯色背景
                ArrayUnion<int> arrResult;
                if (_pTextureImage != null)
                {                    
                    _vecBitmap = ImageCreator.CreateRepeatImages(new Size(nCanvasWidth, nCanvasHeight), _pTextureImage,2000 , out arrResult);                  
                }
                else
                {
                    _vecBitmap = ImageCreator.CreateSolidBgImages(new Size(nCanvasWidth, nCanvasHeight), _nRed, _nGreen, _nBlue,2000, out arrResult);
                }
                if (_vecBitmap.Count <= 0 )
                {
                    return null;
                }
                // A single bitmap is framed through its own pixel array. With several bitmaps, the
                // ArrayUnion overloads index arrResult as one width-by-height pixel array spanning
                // the whole canvas.
                if (_vecBitmap.Count == 1)
                {
                    FrameEffect(_vecBitmap[0], _dRat);
                }
                else
                {
                    FrameEffect(arrResult, nCanvasWidth, nCanvasHeight, _dRat);
                }
	        }

            return _vecBitmap;
        }

        /// <summary>
        /// Frame pass over a canvas split across several bitmaps. It has no frame-count check of
        /// its own and is reached only from the frame branch of GetResultFrameImage. Edges are
        /// drawn first, then the four corners, and each pass blends over whatever the canvas
        /// already holds.
        /// </summary>
        bool FrameEffect(ArrayUnion<int> imageData, int nWidth, int nHeight, float dRat)
        {           
            ComPositeLR(imageData, ref nWidth, ref nHeight, ref  dRat);
            ComPositeUD(imageData, ref nWidth, ref nHeight, ref dRat);
            ComPositeLU(imageData, ref nWidth, ref nHeight, ref dRat);
            ComPositeLD(imageData, ref nWidth, ref nHeight, ref dRat);
            ComPositeRU(imageData, ref nWidth, ref nHeight, ref dRat);
            ComPositeRD(imageData, ref nWidth, ref nHeight, ref dRat);

            return true;
        }

        /// <summary>
        /// Builds the full-size result with the real photos pasted in, ignoring _dRat. The number
        /// of images must equal the number of photos added, or null is returned.
        /// </summary>
        public WriteableBitmap GetResultImage(BitmapSource[] arrImage)
        {
            if (_nSpliceCount == 0 || _nSpliceCount != arrImage.Length)
            {
                return null;
            }

            // Without a frame, the canvas is the column plus one gap on each side, and nothing is
            // drawn over the pasted photos.
            if(_nFrameCount == 0)
            {
                int nCanvasWidth = _nSpliceWidth + 2 * _nDistance;
                int nCanvasHeight = _nSpliceHeight + 2 * _nDistance;

                WriteableBitmap imageResult = null;
                if (_pTextureImage != null)
                {
                    imageResult = ImageCreator.CreateRepeatImage(new Size(nCanvasWidth, nCanvasHeight), _pTextureImage);
                }
                else
                {
                    imageResult = ImageCreator.CreateSolidBgImage(new Size(nCanvasWidth, nCanvasHeight), _nRed, _nGreen, _nBlue);
                }

                // The photos start one gap in from the edge, where GetSpliceDrawRectWithIndex
                // places them.
                ImageCreator.PasteImages(arrImage, _nDistance, _nDistance, _nDistance, _nSpliceWidth, ref imageResult);

                return imageResult;
            }
            else 
	        {
                int nCanvasWidth = _nSpliceWidth + _nSpliceAddWidth;
                int nCanvasHeight = _nSpliceHeight + _nSpliceAddHeight;

                WriteableBitmap imageResult = null;
                if (_pTextureImage != null)
                {
                    imageResult = ImageCreator.CreateRepeatImage(new Size(nCanvasWidth, nCanvasHeight), _pTextureImage);
                }
                else
                {
                    imageResult = ImageCreator.CreateSolidBgImage(new Size(nCanvasWidth, nCanvasHeight), _nRed, _nGreen, _nBlue);
                }

                // Photos are pasted half the added margin in from the top-left corner, matching
                // the offsets in GetSpliceDrawRectWithIndex, with _nDistance between them.
                ImageCreator.PasteImages(arrImage, (int)(_nSpliceAddWidth * 0.5), (int)(_nSpliceAddHeight * 0.5), _nDistance, _nSpliceWidth, ref imageResult);

                // The canvas here is full size, so the frame pieces are drawn unscaled with a
                // ratio of 1.
                FrameEffect(imageResult, 1);              
               
             return imageResult;
	        }   
       }
        
        /// <summary>
        /// 增加拼图
        /// </summary>
        /// <param name="imageSize"></param>
        /// <returns></returns>
        public bool AddSpliceImage(Size imageSize)
        {
            // The counter and the list grow together, and every index check in the class relies on
            // them matching. The layout is not recomputed here, so call ResetAllSimpleFrame after
            // the last photo is added.
            ++_nSpliceCount;
            SpliceStruct info = new SpliceStruct() ;
            info.sizeSplice = imageSize;
            _vecSplice.Add(info);
            return true;
        }

        /// <summary>
        /// 替换拼图
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool ChangeSpliceImage(Size imageSize, int nIndex)
        {
            // Indexes outside the added photos are rejected without changing the layout.
            if ((nIndex < 0) || (nIndex >= _nSpliceCount))
            {
                return false;
            }
            SpliceStruct info = _vecSplice[nIndex];
            info.sizeSplice = imageSize;
            // The column width only ever shrinks here. A photo narrower than the column becomes
            // the new width, so no photo is scaled up past its own width by this call.
            if (imageSize.Width < _nSpliceWidth)
            {
                _nSpliceWidth = (int)(imageSize.Width);
            }    
            ResetAllSimpleFrame();

            return true;
        }

        /// <summary>
        /// 重新计算每个小拼图的缩放比和位置！
        /// </summary>
        /// <returns></returns>
        public bool ResetAllSimpleFrame()
        {
            // Recomputes every photo's scale and slot, then the frame margins. It returns false
            // when no photo has been added, leaving earlier values in place.
            if (_nSpliceCount == 0)
            {
                return false;
            }         
            // Running top edge of the next slot in the column.
            double dSpliceHeight = 0;
            for (int i = 0; i < _nSpliceCount; ++i)
            {
                SpliceStruct info = _vecSplice[i];
                // Each photo is scaled to the column width. With a 320 wide column, a 640 by 480
                // photo gets a ratio of 0.5 and a height of 240, so its slot is (0, 0, 320, 240),
                // and the next slot starts at 248 with a gap of 8.
                info.dSpliceRat = _nSpliceWidth / info.sizeSplice.Width;
                double dHeight = info.sizeSplice.Height * info.dSpliceRat ;
                // A very wide, flat photo still gets a slot at least one pixel high.
                if (dHeight < 1)
                {
                    dHeight = 1;
                }
                info.rectSpliceDraw = new Rect(0, dSpliceHeight, _nSpliceWidth, dHeight);
                dSpliceHeight += _nDistance + dHeight;
            }
            // The loop added a gap after the last photo, so that gap is taken off again. Slots of
            // 240 and 640 with a gap of 8 give 896 minus 8, which is 888.
            _nSpliceHeight = (int)(dSpliceHeight - _nDistance);

            // This block reads pieces 0, 4 and 6, so it relies on those being loaded with nonzero
            // sizes whenever any frame is present.
            if (_nFrameCount != 0)
            {
                int nTempValue = 0;
                nTempValue = (_nSpliceWidth - _nFrameAddX * 2) % _pFrameWidth[4];
                // The base margin is both corner widths minus both insets, so the corners overlap
                // the column by the inset on each side.
                _nSpliceAddWidth = _pFrameWidth[0] * 2 - _nFrameAddX * 2;
                _nSpliceAddHeight = _pFrameHeight[0] * 2 - _nFrameAddY * 2;
                // Pads the margin so that the span between the corners is a whole number of top
                // tiles. With a column of 310, an inset of 10, a corner width of 40 and a tile
                // width of 30: 290 mod 30 is 20, so 10 is added, the margin is 70, the canvas is
                // 380, and the tile count is (380 minus 80) divided by 30, which is 10.
                nTempValue = (_nSpliceWidth - _nFrameAddX * 2) % _pFrameWidth[4];

                if (nTempValue != 0)
                {
                    _nSpliceAddWidth += _pFrameWidth[4] - nTempValue;
                }

                // The same padding rule applies vertically, using the left edge tile's height and
                // the vertical inset.
                nTempValue = (_nSpliceHeight - _nFrameAddY * 2) % _pFrameHeight[6];
                if (nTempValue != 0)
                {
                    _nSpliceAddHeight += _pFrameHeight[6] - nTempValue;
                }
                // After the padding, these divisions are exact, so the cast to int loses nothing
                // for a consistent frame.
                float nCount = (_nSpliceWidth + _nSpliceAddWidth - _pFrameWidth[0] * 2) / (float)_pFrameWidth[4];
                _nWidthCount = (int)(nCount );

               nCount = (_nSpliceHeight + _nSpliceAddHeight - _pFrameHeight[0] * 2) / (float)_pFrameHeight[6];
                _nHeightCount = (int)(nCount );
               
            }
            return true;
        }

        /// <summary>
        /// Returns a photo's slot in the preview canvas, shifted by the gap or by half the frame
        /// margin, as in GetResultImage. An out-of-range index gives an empty rectangle.
        /// </summary>
        public Rect GetSpliceDrawRectWithIndex(int nIndex)
        {
            Rect result = new Rect(0, 0, 0, 0);
            if ((nIndex >= 0) && (nIndex < _nSpliceCount))
            {
                SpliceStruct info = _vecSplice[nIndex];
                if (_nFrameCount == 0)
                {
                    result.X = info.rectSpliceDraw.X + _nDistance;
                    result.Y = info.rectSpliceDraw.Y + _nDistance;
                    result.Width = info.rectSpliceDraw.Width;
                    result.Height = info.rectSpliceDraw.Height;	
                }
                else
                {
                    result.X = info.rectSpliceDraw.X + _nSpliceAddWidth * 0.5;
                    result.Y = info.rectSpliceDraw.Y + _nSpliceAddHeight * 0.5;
                    result.Width = info.rectSpliceDraw.Width;
                    result.Height = info.rectSpliceDraw.Height;        
                }
            }

            // Divides by the preview scale so the slot matches the downscaled canvas. A top of 256
            // with _dRat 1.5 becomes about 170.7.
            result.X = result.X / _dRat;
            result.Y = result.Y / _dRat;
            result.Width = result.Width / _dRat;
            result.Height = result.Height / _dRat;

            return result;
        }

        /// <summary>
        /// Returns the photo's scale to the column width, or 1 for an out-of-range index. The value
        /// is only current after ResetAllSimpleFrame.
        /// </summary>
        public double GetSpliceRatWithIndex(int nIndex)
        {
            double result = 1;
            if ((nIndex >= 0) && (nIndex < _nSpliceCount))
            {
                SpliceStruct info = _vecSplice[nIndex];
                result  = (info.dSpliceRat);
            }

            return result;
        }
        /// <summary>
        /// Returns a frame piece as raw bytes. At ratio 1 it copies the stored bytes at the piece's
        /// own size. Otherwise it resizes the piece to nWidth by nHeight and returns that pixel
        /// data. The ref arguments are only read, never changed.
        /// </summary>
        byte[] FrameImage2Byte(ref int index, ref int nWidth, ref int nHeight, ref float dRat)
        {
            byte[] result = null;
            if (dRat == 1)
            {
                int nDataSize = _pFrameWidth[index] * _pFrameHeight[index] * 4;
                result = new byte[nDataSize];

                Buffer.BlockCopy(_arrayFrameImage[index], 0, result, 0,  nDataSize);
            }
            else
            {
                // The stored bytes are copied into the bitmap's int pixel array byte for byte,
                // resized, and copied back out. The returned length follows the resized bitmap's
                // actual size.
                WriteableBitmap imagePtr = new WriteableBitmap(_pFrameWidth[index], _pFrameHeight[index]);
                Buffer.BlockCopy(_arrayFrameImage[index], 0, imagePtr.Pixels, 0, _pFrameWidth[index] * _pFrameHeight[index] * 4);
                imagePtr = imagePtr.ResizeEx(nWidth, nHeight);
                int nDataSize = imagePtr.PixelWidth * imagePtr.PixelHeight * 4;
                result = new byte[nDataSize];

                Buffer.BlockCopy(imagePtr.Pixels, 0, result, 0, nDataSize);
            }
            return result;
        }

        /// <summary>
        /// Draws the left and right edge strips on a single pixel array. Each strip pixel is
        /// blended once per vertical tile, starting just below the top corners.
        /// </summary>
        void ComPositeLR(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            int nIndexI = 0;
            int nIndexJ = 0;
            int nWidthAct = 0;
            int nHeightAct = 0;
            // The corner size, scaled down by the preview ratio, sets the strip width and the
            // starting row. When scaled, one pixel is added to match the resized piece.
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);

            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            // Pieces 6 and 7 are the left and right strips. The loops walk them with the
            // corner-derived width, so the strip data is read as rows of that width.
            int nIndex = 6;

            nWidthAct = nWidthOrg;
            nHeightAct = (int)(_pFrameHeight[nIndex] / dRat);
            if (dRat != 1)
            {
                nHeightAct += 1;
            }

            //左边那条
            byte[] arraySrc = FrameImage2Byte(ref nIndex, ref  nWidthAct, ref nHeightAct, ref dRat);
            nIndex = 7;
            //右边那条
            byte[] arrayDst = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            // The left strip starts at column 0 of the first row below the corner height. The
            // right strip starts on the same row, against the right edge.
            int nDstIndex1 = nHeightOrg * nWidth;
            int nDstIndex2 = nDstIndex1 + (nWidth - nWidthAct);
            int nSrcIndex = 0;
            int nWidthDiff = nWidth - nWidthAct;

            // Tile spacing in rows is piece 7's height divided by the ratio, because nIndex holds
            // 7 by this point.
            float dDstRatY = _pFrameHeight[nIndex] / dRat;

            int anXCount = _nHeightCount;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            for (nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)                
                {
                    // Repeats the same strip pixel down the edge, _nHeightCount times, each copy
                    // one tile spacing lower.
                    for (int i = 0; i < anXCount; ++i)                    
                    {
                        // Canvas pixels are packed as 32-bit values with byte 3 in the top bits.
                        // They are unpacked into four bytes, blended, and packed back in the same
                        // order.
                        int nValue = pixels[nDstIndex1 + (int)(i * dDstRatY) * nWidth];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = arraySrc[nSrcIndex + 2];
                        btFrame[1] = arraySrc[nSrcIndex + 1];
                        btFrame[0] = arraySrc[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        pixels[nDstIndex1 + (int)(i * dDstRatY) * nWidth] =
(btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                        nValue = pixels[nDstIndex2 + (int)(i * dDstRatY) * nWidth];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = arrayDst[nSrcIndex + 2];
                        btFrame[1] = arrayDst[nSrcIndex + 1];
                        btFrame[0] = arrayDst[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        pixels[nDstIndex2 + (int)(i * dDstRatY) * nWidth] =
(btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    }

                    nSrcIndex += 4;
                    ++nDstIndex1;
                    ++nDstIndex2;
                }
                // Skips the rest of the canvas row so both indexes return to their strip's column
                // on the next row.
                nDstIndex1 += nWidthDiff;
                nDstIndex2 += nWidthDiff;
            }
        }

        /// <summary>
        /// Draws the top and bottom edge strips from pieces 4 and 5, tiled _nWidthCount times
        /// across, starting just right of the left corners.
        /// </summary>
        void ComPositeUD(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = (int)(_pFrameWidth[4] / dRat);
            if (dRat != 1)
            {
                nWidthAct += 1;
            }

            int nIndex = 4;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            nIndex = 5;
            byte[] frameDataDst = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            float dDstRat = _pFrameWidth[4] / dRat;
            // The top strip starts at row 0, past the corner width. The bottom strip starts at the
            // same column, the corner height up from the last row.
            int nDstIndex1 = nWidthOrg;
            int nDstIndex2 = nDstIndex1 + (nHeight - nHeightOrg) * nWidth;
            int nSrcIndex = 0;
            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nXCount = _nWidthCount;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    // Each copy is shifted right by the top tile's width divided by the ratio.
                    for (int i = 0; i < nXCount; ++i)
                    {
                        int nValue = pixels[nDstIndex1 + (int)(i * dDstRat) ];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = frameDataSrc[nSrcIndex + 2];
                        btFrame[1] = frameDataSrc[nSrcIndex + 1];
                        btFrame[0] = frameDataSrc[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        pixels[nDstIndex1 + (int)(i * dDstRat) ] =
   (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                        nValue = pixels[nDstIndex2 + (int)(i * dDstRat) ];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = frameDataDst[nSrcIndex + 2];
                        btFrame[1] = frameDataDst[nSrcIndex + 1];
                        btFrame[0] = frameDataDst[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        pixels[nDstIndex2 + (int)(i * dDstRat) ] =
   (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    }


                    nSrcIndex += 4;
                    ++nDstIndex1;
                    ++nDstIndex2;
                }
                nDstIndex1 += nWidthDiff;
                nDstIndex2 += nWidthDiff;
            }
        }

        /// <summary>
        /// Blends the top-left corner piece into the canvas at the origin, one pass with no tiling.
        /// </summary>
        void ComPositeLU(int[] pixels, ref int nWidth, ref int nHeight, ref  float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 0;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            // The corner starts at pixel 0, and nWidthDiff moves the index to the start of the
            // next canvas row after each row of the corner.
            int nDstIndex = 0;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = pixels[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    pixels[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }
                nDstIndex += nWidthDiff;
            }
        }

        /// <summary>
        /// Blends the bottom-left corner piece, aligned to the left edge and to the bottom rows.
        /// </summary>
        void ComPositeLD(int[] pixels, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 1;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            // Starts the corner height up from the bottom of the canvas, at column 0.
            int nDstIndex = (nHeight - nHeightOrg) * nWidth;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = pixels[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    pixels[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }

        /// <summary>
        /// Blends the top-right corner piece, aligned to the right edge in row 0.
        /// </summary>
        void ComPositeRU(int[] pixels, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 2;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            // Starts one corner width in from the right edge of row 0.
            int nDstIndex = nWidth - nWidthAct;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = pixels[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    pixels[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }
        /// <summary>
        /// Blends the bottom-right corner piece into the last corner-sized block of the canvas.
        /// </summary>
        void ComPositeRD(int[] pixels, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 3;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            // Right edge offset plus the row where the bottom corner begins.
            int nDstIndex = nWidth - nWidthAct +(nHeight - nHeightOrg) * nWidth;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = pixels[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    pixels[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }                

        //Image为背景，其在内存中是按规则排列的
        bool FrameEffect(WriteableBitmap aImage, float dRat)
        {
            if (_nFrameCount == 0)
            {
                //没有边框就直接返回
                return true;
            }

            int nWidth = aImage.PixelWidth;
            int nHeight = aImage.PixelHeight;
            
            // The passes write straight into the bitmap's own pixel array, so the bitmap holds the
            // framed result afterward. Edges are drawn first, then corners.
            int[] pData = aImage.Pixels;
            
            ComPositeLR(pData, ref nWidth, ref nHeight, ref dRat);
            ComPositeUD(pData, ref nWidth, ref nHeight, ref dRat);
            ComPositeLU(pData, ref nWidth, ref nHeight, ref dRat);
            ComPositeLD(pData, ref nWidth, ref nHeight, ref dRat);
            ComPositeRU(pData, ref nWidth, ref nHeight, ref dRat);
            ComPositeRD(pData, ref nWidth, ref nHeight, ref dRat);

            return true;
        }  
       
        /// <summary>
        /// Blends one canvas pixel with one frame pixel, using the frame's bytes 1 and 2 as control
        /// values, and always makes the result opaque. The canvas byte 3 is set to 255 in every
        /// branch.
        /// </summary>
        private void FrameProcessEx(byte[] InputPtr,byte[] OtherPtr)
        {
            // Byte 1 strictly between 0 and 255 acts as a weight that mixes the canvas color with
            // 255 minus byte 2. For example, with a weight of 128 and byte 2 at 55, a channel of
            // 100 becomes 100 times 0.502 plus 200 times 0.498, which is truncated to 149.
            if ((OtherPtr[1] > 0) && (OtherPtr[1] < 255))
            {
                double aa = OtherPtr[1] / 255.0;
                byte bb = (byte)(255 - OtherPtr[2]);

                InputPtr[3] = 255;
                InputPtr[2] = (byte)(InputPtr[2] *  aa + (1.0 - aa) * bb);
                InputPtr[1] = (byte)(InputPtr[1] *  aa + (1.0 - aa) * bb);
                InputPtr[0] = (byte)(InputPtr[0] *  aa + (1.0 - aa) * bb);
              
            }
            else if (OtherPtr[2] == 0)
            {
                // Byte 2 at 0 replaces the pixel with the fixed gray level.
                InputPtr[3] = 255;
                InputPtr[2] = MT_BG_COLOR;
                InputPtr[1] = MT_BG_COLOR;
                InputPtr[0] = MT_BG_COLOR;
            }
            else if (OtherPtr[2] < 255)
            {
                // Here byte 1 is 0 or 255, so the weight is 0 or 1. With byte 1 at 0 and byte 2 at
                // 100, every channel becomes 246 minus 100, which is 146. With byte 1 at 255,
                // every channel becomes 0.
                double a = OtherPtr[1] / 255.0;
                byte c = (byte)(MT_BG_COLOR - OtherPtr[2]);                       
               
                InputPtr[3] = 255;
                InputPtr[2] = (byte)((1.0 - a) * c); 
                InputPtr[1] = (byte)((1.0 - a) * c);
                InputPtr[0] = (byte)((1.0 - a) * c);
              
            }
            else
            {
                // Byte 2 at 255 leaves the canvas color unchanged and only makes the pixel opaque.
                InputPtr[3] = 255;
              
            }
        }

        /// <summary>
        /// Setting the width does not redo the layout, so call ResetAllSimpleFrame afterward.
        /// </summary>
        public int nSpiceWidth
        {
            get { return _nSpliceWidth; }
            set { _nSpliceWidth = value; }
        }

        /// <summary>
        /// The gap converted to preview scale, consistent with GetSpliceDrawRectWithIndex.
        /// </summary>
        public double nDistance
        {
            get { return _nDistance / _dRat; }  
        }

        /// <summary>
        /// Canvas width for the no-frame layout only. Frame margins are not included.
        /// </summary>
        public double ResultImageWidth
        {
            get { return _nSpliceWidth + 2 * _nDistance; }
        }

        /// <summary>
        /// Canvas height for the no-frame layout only: column height plus one gap at the top and
        /// one at the bottom.
        /// </summary>
        public double ResultImageHeight
        {
            get { return _nSpliceHeight + 2 * _nDistance; }
        }

        //Image为背景，其在内存中是按规则排列的
        void ComPositeLR(ArrayUnion<int> dataUnion, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Same left and right strip pass as the int array overload, but it reads and writes
            // through an ArrayUnion that spans several bitmaps, indexed as one canvas-wide array.
            int nIndexI = 0;
            int nIndexJ = 0;
            int nWidthAct = 0;
            int nHeightAct = 0;
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);

            if (dRat != 1)
            {
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nIndex = 6;

            nWidthAct = nWidthOrg;
            nHeightAct = (int)(_pFrameHeight[nIndex] / dRat);
            if (dRat != 1)
            {
                nHeightAct += 1;
            }


            byte[] arraySrc = FrameImage2Byte(ref nIndex, ref  nWidthAct, ref nHeightAct, ref dRat);
            nIndex = 7;          
            byte[] arrayDst = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nDstIndex1 = nHeightOrg * nWidth;
            int nDstIndex2 = nDstIndex1 + (nWidth - nWidthAct);
            int nSrcIndex = 0;
            int nWidthDiff = nWidth - nWidthAct;

            float dDstRatY = _pFrameHeight[nIndex] / dRat;

            int anXCount = _nHeightCount;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            for (nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    for (int i = 0; i < anXCount; ++i)
                    {
                        int nValue = dataUnion[nDstIndex1 + (int)(i * dDstRatY) * nWidth];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = arraySrc[nSrcIndex + 2];
                        btFrame[1] = arraySrc[nSrcIndex + 1];
                        btFrame[0] = arraySrc[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        dataUnion[nDstIndex1 + (int)(i * dDstRatY) * nWidth] =
(btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                        nValue = dataUnion[nDstIndex2 + (int)(i * dDstRatY) * nWidth];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = arrayDst[nSrcIndex + 2];
                        btFrame[1] = arrayDst[nSrcIndex + 1];
                        btFrame[0] = arrayDst[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        dataUnion[nDstIndex2 + (int)(i * dDstRatY) * nWidth] =
(btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    }

                    nSrcIndex += 4;
                    ++nDstIndex1;
                    ++nDstIndex2;
                }
                nDstIndex1 += nWidthDiff;
                nDstIndex2 += nWidthDiff;
            }
        }        
        /// <summary>
        /// Same top and bottom strip pass as the int array overload, over the combined ArrayUnion
        /// view of a multi-bitmap canvas.
        /// </summary>
        void ComPositeUD(ArrayUnion<int> dataUnion, ref int nWidth, ref int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = (int)(_pFrameWidth[4] / dRat);
            if (dRat != 1)
            {
                nWidthAct += 1;
            }

            int nIndex = 4;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            nIndex = 5;
            byte[] frameDataDst = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            float dDstRat = _pFrameWidth[4] / dRat;
            int nDstIndex1 = nWidthOrg;
            int nDstIndex2 = nDstIndex1 + (nHeight - nHeightOrg) * nWidth;
            int nSrcIndex = 0;
            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nXCount = _nWidthCount;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    for (int i = 0; i < nXCount; ++i)
                    {
                        int nValue = dataUnion[nDstIndex1 + (int)(i * dDstRat)];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = frameDataSrc[nSrcIndex + 2];
                        btFrame[1] = frameDataSrc[nSrcIndex + 1];
                        btFrame[0] = frameDataSrc[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        dataUnion[nDstIndex1 + (int)(i * dDstRat)] =
   (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                        nValue = dataUnion[nDstIndex2 + (int)(i * dDstRat)];

                        btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                        btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                        btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                        btOrg[0] = (byte)((nValue) & 0xff);

                        btFrame[2] = frameDataDst[nSrcIndex + 2];
                        btFrame[1] = frameDataDst[nSrcIndex + 1];
                        btFrame[0] = frameDataDst[nSrcIndex];

                        FrameProcessEx(btOrg, btFrame);

                        dataUnion[nDstIndex2 + (int)(i * dDstRat)] =
   (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    }


                    nSrcIndex += 4;
                    ++nDstIndex1;
                    ++nDstIndex2;
                }
                nDstIndex1 += nWidthDiff;
                nDstIndex2 += nWidthDiff;
            }
        }
      
        /// <summary>
        /// Top-left corner pass over the combined ArrayUnion view, at canvas index 0.
        /// </summary>
        void ComPositeLU(ArrayUnion<int> dataUnion, ref int nWidth, ref int nHeight, ref  float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 0;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            int nDstIndex = 0;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = dataUnion[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    dataUnion[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }
                nDstIndex += nWidthDiff;
            }
        }

        /// <summary>
        /// Bottom-left corner pass over the combined ArrayUnion view. The start index is the corner
        /// height up from the bottom.
        /// </summary>
        void ComPositeLD(ArrayUnion<int> dataUnion, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 1;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            int nDstIndex = (nHeight - nHeightOrg) * nWidth;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = dataUnion[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    dataUnion[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }
        /// <summary>
        /// Top-right corner pass over the combined ArrayUnion view, one corner width in from the
        /// right edge.
        /// </summary>
        void ComPositeRU(ArrayUnion<int> dataUnion, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 2;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            int nDstIndex = nWidth - nWidthAct;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = dataUnion[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    dataUnion[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);


                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }
        /// <summary>
        /// Bottom-right corner pass over the combined ArrayUnion view, covering the last
        /// corner-sized block of the full canvas.
        /// </summary>
        void ComPositeRD(ArrayUnion<int> dataUnion, ref int nWidth, ref  int nHeight, ref float dRat)
        {
            int nWidthOrg = (int)(_pFrameWidth[0] / dRat);
            int nHeightOrg = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                //注，ResizeEx会自动加一个像素，为确保边平滑，这里加
                nWidthOrg += 1;
                nHeightOrg += 1;
            }

            int nHeightAct = nHeightOrg;
            int nWidthAct = nWidthOrg;

            int nIndex = 3;
            byte[] frameDataSrc = FrameImage2Byte(ref nIndex, ref nWidthAct, ref nHeightAct, ref dRat);

            int nWidthDiff = nWidth - nWidthAct;
            byte[] btOrg = new byte[4];
            byte[] btFrame = new byte[4];

            int nSrcIndex = 0;
            int nDstIndex = nWidth - nWidthAct + (nHeight - nHeightOrg) * nWidth;

            for (int nIndexI = 0; nIndexI < nHeightAct; ++nIndexI)
            {
                for (int nIndexJ = 0; nIndexJ < nWidthAct; ++nIndexJ)
                {
                    int nValue = dataUnion[nDstIndex];

                    btOrg[3] = (byte)(((nValue) >> 24) & 0xff);
                    btOrg[2] = (byte)(((nValue) >> 16) & 0xff);
                    btOrg[1] = (byte)(((nValue) >> 8) & 0xff);
                    btOrg[0] = (byte)((nValue) & 0xff);

                    btFrame[2] = frameDataSrc[nSrcIndex + 2];
                    btFrame[1] = frameDataSrc[nSrcIndex + 1];
                    btFrame[0] = frameDataSrc[nSrcIndex];

                    FrameProcessEx(btOrg, btFrame);

                    dataUnion[nDstIndex] =
    (btOrg[3] << 24) | (btOrg[2] << 16) | (btOrg[1] << 8) | (btOrg[0]);

                    nSrcIndex += 4;
                    ++nDstIndex;
                }

                nDstIndex += nWidthDiff;
            }
        }        
    }
}
