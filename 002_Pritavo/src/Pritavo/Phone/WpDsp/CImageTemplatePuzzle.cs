/*
 * Builds a framed photo collage. A frame file supplies a background colour, an overlap margin and
 * eight border pieces: four corners, top and bottom edges, and left and right edges. A template
 * file supplies a canvas size and the rectangles of its photo cells. ReadTemplatePuzzleFrameFile
 * loads both, then runs ResetAllPuzzleTemplate, which pads the canvas so the edge pieces repeat a
 * whole number of times and stretches cells that touch the template border into that padding.
 * GetResultFrameImage renders grey placeholders, possibly scaled down, and GetResultImage renders
 * the caller's photos at full size; both snapshot a Canvas into a WriteableBitmap and blend the
 * border pieces into its pixels through FrameEffect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;  
using Microsoft.Xna.Framework;

namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// One photo cell in template coordinates, before the half-padding offset is added at draw
    /// time. ResetAllPuzzleTemplate edits these objects in place, so they carry the stretched
    /// geometry between calls. ReadPuzzleTemplateFile overwrites all four fields, including the
    /// default start of 1.
    /// </summary>
    class TemplatePuzzleStruct
    {
        /// <summary>
        /// Read from the file as int32 but held as double, because ResetAllPuzzleTemplate adds and
        /// subtracts half of the padding, e.g. 15.5 when the extra padding is 31.
        /// </summary>
        public double nWidth;    //相框大小
        public double nHeight;
        public double nBeginX = 1;
        public double nBeginY = 1;
    };

    public class CImageTemplatePuzzle
    {
        /// <summary>
        /// Grey level that FrameProcessEx writes into all three channels when a piece pixel's byte
        /// 2 is 0. It is also the base from which byte 2 is subtracted in the following branch.
        /// </summary>
        const int MT_BG_COLOR = 246;
        /// <summary>
        /// Template canvas size. ResetAllPuzzleTemplate compares cell edges against these
        /// constants, not against _nPuzzleWidth/_nPuzzleHeight, to find cells touching the right or
        /// bottom border; they are also those fields' defaults.
        /// </summary>
        const int _MTTEMPLATEPUZZLE_WIDTH = 640;
        const int _MTTEMPLATEPUZZLE_HEIGHT = 896;
        //拼图拼接
        public bool ReadTemplatePuzzleFrameFile(string framePath, string templatePath, bool blocal = true)
        {
            //读取相框数据
            if (!ReadPuzzleFrameFile(framePath, blocal))
            {
                // ReadPuzzleFrameFile returns false only from checks made before any field is
                // assigned, so the previous frame data stays in place.
                return false;
            }

            //读取模板数据
            if (!ReadPuzzleTemplateFile(templatePath,true))
            {
                // The template is always opened through TitleContainer (the true argument); blocal
                // only selects the frame file's source. On failure the newly loaded frame data
                // remains in the fields.
                return false;
            }

            //进行模板坐标修正
            ResetAllPuzzleTemplate();

            // The result of ResetAllPuzzleTemplate is ignored, so with zero pieces declared the
            // cells stay unadjusted and the padding keeps its old values.
            return true;
        }

        //设置底图
        public bool SetTextureImage(BitmapSource pImage)
        {
            // Stored by reference only. When it is set, both render methods pass it to CDSP.Tiled
            // instead of filling the canvas with the frame file's colour; null switches back to
            // the colour fill.
            _pTextureImage = pImage;
            return true;
        }

        //获取结果相框图片
        public WriteableBitmap GetResultFrameImage(int nMaxWidth = 500)
        {
            // Output size is the template size plus the padding from ResetAllPuzzleTemplate, e.g.
            // 640 + 90 = 730 wide.
            UInt32 nWidth = (UInt32)(_nPuzzleWidth + _nPuzzleAddWidth);
            UInt32 nHeight = (UInt32)(_nPuzzleHeight + _nPuzzleAddHeight);

            // Reset on every call and kept afterwards, because GetTemplatePuzzleRectWithIndex
            // divides by it to map cells into this preview.
            _dRat = 1;
            // Only a width above nMaxWidth triggers scaling; the height follows the same ratio and
            // is never limited on its own. Example: 730 wide with nMaxWidth 500 gives _dRat 1.46,
            // width 500 and height 986 / 1.46, about 675.
            if( nWidth > nMaxWidth )
            {
                _dRat = nWidth / (float)nMaxWidth;
                nWidth = (UInt32)nMaxWidth;
                nHeight = (UInt32)(nHeight/_dRat);
            }

            //创建显示空间
            Canvas canvas = new Canvas();
            canvas.Width = nWidth;
            canvas.Height = nHeight;
            // The canvas is not placed in any visual tree, so this Arrange call is what gives it a
            // laid-out size before WriteableBitmap renders it.
            canvas.Arrange(new Rect(0, 0, nWidth, nHeight));

            //如果有底纹，先把底纹铺上
            if (_pTextureImage != null)
            {
                CDSP.Tiled(canvas, _pTextureImage);
            }
            else
            {
                // Background colour from the frame file, white by default, at full opacity.
                canvas.Background = new SolidColorBrush(Color.FromArgb(255, _nRed, _nGreen, _nBlue));
            }

            // _nPuzzleCount and _vecTemplatePuzzle come from the same template read, so the index
            // stays within the list.
            for( int i = 0; i < _nPuzzleCount; i++ )
            {
                TemplatePuzzleStruct tTemplatePuzzle = _vecTemplatePuzzle[i];

                Rectangle rtPanel = new Rectangle();
                // Size and position are divided by _dRat. Positions are also shifted by half the
                // padding to centre the template in the padded canvas: beginX -15 with padding 90
                // lands at 30, or 20.5 at _dRat 1.46.
                rtPanel.Width = tTemplatePuzzle.nWidth/_dRat;
                rtPanel.Height = tTemplatePuzzle.nHeight/_dRat;
                rtPanel.Margin = new Thickness((tTemplatePuzzle.nBeginX+_nPuzzleAddWidth*0.5)/_dRat,(tTemplatePuzzle.nBeginY+_nPuzzleAddHeight*0.5)/_dRat,0,0);
                rtPanel.Fill = new SolidColorBrush(Color.FromArgb(255, 128,128,128)); // 128 grey
                canvas.Children.Add(rtPanel);
            }

            // The canvas is rendered with no transform, then the border is blended at the preview
            // scale, so FrameImage2Byte resizes each piece by _dRat.
            WriteableBitmap resultImage = new WriteableBitmap(canvas, null);
            FrameEffect(resultImage, _dRat);

            return resultImage;
        }

        //获取结果拼图
        public WriteableBitmap GetResultImage(WriteableBitmap[] arrImage, Rect[] arrRect)
        {
            // Photos must match the cells one to one; otherwise an empty 0x0 bitmap is returned
            // instead of a partial collage.
            if(arrImage.Length != _nPuzzleCount )
            {
                return new WriteableBitmap(0, 0);
            }

            // This output is never scaled, and FrameEffect below gets 1.0 while _dRat keeps the
            // preview's value.
            UInt32 nWidth = (UInt32)(_nPuzzleWidth + _nPuzzleAddWidth);
            UInt32 nHeight = (UInt32)(_nPuzzleHeight + _nPuzzleAddHeight);

            //创建显示空间
            Canvas canvas = new Canvas();
            canvas.Width = nWidth;
            canvas.Height = nHeight;
            canvas.Arrange(new Rect(0, 0, nWidth, nHeight));

            //如果有底纹，先把底纹铺上
            if (_pTextureImage != null)
            {
                CDSP.Tiled(canvas, _pTextureImage);
            }
            else
            {
                canvas.Background = new SolidColorBrush(Color.FromArgb(255, _nRed, _nGreen, _nBlue));
            }


            for (int i = 0; i < _nPuzzleCount; i++)
            {
                WriteableBitmap writeImage = arrImage[i];
                // A crop array is indexed in step with the photos, so it needs at least
                // _nPuzzleCount entries; without one, each photo is used whole.
                if( arrRect != null )
                {
                    writeImage = arrImage[i].CropEx(arrRect[i].X, arrRect[i].Y, arrRect[i].Width, arrRect[i].Height, 0);
                }

                TemplatePuzzleStruct tTemplatePuzzle = _vecTemplatePuzzle[i];                

                Rectangle rtImage = new Rectangle();
                rtImage.Width = tTemplatePuzzle.nWidth;
                rtImage.Height = tTemplatePuzzle.nHeight;
                // Same half-padding offset as the preview but undivided, so a cell stretched to
                // beginX -15 starts at x 30 when the padding is 90.
                rtImage.Margin = new Thickness(tTemplatePuzzle.nBeginX+_nPuzzleAddWidth*0.5,tTemplatePuzzle.nBeginY+_nPuzzleAddHeight*0.5,0,0);

                ImageBrush brushImage = new ImageBrush();
                // UniformToFill scales each photo to cover its whole cell, keeping aspect and
                // cutting off the overflow, so no background shows inside a cell.
                brushImage.Stretch = Stretch.UniformToFill;
                brushImage.ImageSource = writeImage;
                rtImage.Fill = brushImage;
                canvas.Children.Add(rtImage);
            }

            // At scale 1.0, FrameImage2Byte takes its copy branch and the pieces are used at their
            // stored size.
            WriteableBitmap resultImage = new WriteableBitmap(canvas, null);
            FrameEffect(resultImage, 1.0f);

            return resultImage;
        }

        //获取指定索引的模板框架
        public Rect GetTemplatePuzzleRectWithIndex( int nIndex )
        {
            Rect tRect = new Rect(0,0,0,0);
            // Out-of-range indices give an all-zero rectangle rather than an exception.
            if (nIndex < 0 || nIndex >= _nPuzzleCount)
            {
                return tRect;
            }

            // Placement matches the renders: template position plus half the padding, divided by
            // the _dRat left by the last GetResultFrameImage call, e.g. x 30 at 1.46 becomes about
            // 20.5. Before any preview call _dRat is 1, so full-size coordinates are returned.
            tRect.X = _vecTemplatePuzzle[nIndex].nBeginX + _nPuzzleAddWidth * 0.5;
            tRect.Y = _vecTemplatePuzzle[nIndex].nBeginY + _nPuzzleAddHeight * 0.5;
            tRect.Width = _vecTemplatePuzzle[nIndex].nWidth;
            tRect.Height = _vecTemplatePuzzle[nIndex].nHeight;

            tRect.X = tRect.X / _dRat;
            tRect.Y = tRect.Y / _dRat;
            tRect.Width = tRect.Width / _dRat;
            tRect.Height = tRect.Height/_dRat;

            return tRect;
        }

        /// <summary>
        /// Pads the canvas so edge pieces fit between the corners a whole number of times, and
        /// grows border cells into the extra space. It can run repeatedly: the first loop undoes
        /// the previous stretch using the halved _nAddx/_nAddy stored by the last run, then both
        /// values are recomputed.
        /// </summary>
        public bool ResetAllPuzzleTemplate()
        {
            //如果没有框架数据就直接返回
            if (_nFrameCount == 0)
            {
                // With no pieces there are no piece sizes to compute from, so the cells and
                // padding are left as they are.
                return false;
            }

            int nOff;

            //水平方向框坐标位移
            nOff = 0;
            // Undo step. With a stored _nAddx of 15, a full-width cell at -15 with width 670
            // becomes 0 and 655. Its right edge at 655 then exceeds 640, so the width drops to
            // 640, the file value.
            for (int i = 0; i < _nPuzzleCount; i++)
            {
                if (_vecTemplatePuzzle[i].nBeginX < 0)
                {
                    _vecTemplatePuzzle[i].nBeginX += _nAddx;
                    _vecTemplatePuzzle[i].nWidth -= _nAddx;
                }

                // Checked after the left correction, so a cell spanning both borders loses both
                // halves.
                if (_vecTemplatePuzzle[i].nBeginX + _vecTemplatePuzzle[i].nWidth > _MTTEMPLATEPUZZLE_WIDTH)
                {
                    _vecTemplatePuzzle[i].nWidth -= _nAddx;
                }

                if (_vecTemplatePuzzle[i].nBeginY < 0)
                {
                    _vecTemplatePuzzle[i].nBeginY += _nAddy;
                    _vecTemplatePuzzle[i].nHeight -= _nAddy;
                }

                if (_vecTemplatePuzzle[i].nBeginY + _vecTemplatePuzzle[i].nHeight > _MTTEMPLATEPUZZLE_HEIGHT)
                {
                    _vecTemplatePuzzle[i].nHeight -= _nAddy;
                }
            }
            // Cleared so that, when no remainder is found below, the next run's undo and this
            // run's stretch both use zero.
            _nAddx = 0;
            _nAddy = 0;

            //拼缝宽度计算
            _nPuzzleAddWidth = _pFrameWidth[0] * 2 - _nFrameAddX * 2;
            // The base padding on each axis is two corner sizes minus twice the overlap. For
            // example, corners 40 wide with _nFrameAddX 10 give 80 - 20 = 60 horizontally.
            _nPuzzleAddHeight = _pFrameHeight[0] * 2 - _nFrameAddY * 2;

            // Remainder of the span inside the overlaps against the width of the top/bottom piece
            // (index 4). Example: (640 - 20) % 50 = 20, so _nAddx = 30 and the padding grows to
            // 90. A piece width of 0 throws DivideByZeroException here.
            nOff = (_nPuzzleWidth - _nFrameAddX * 2) % _pFrameWidth[4];
            if (nOff != 0)
            {
                _nAddx = _pFrameWidth[4] - nOff;
                _nPuzzleAddWidth += (int)_nAddx;
            }

            // Same for the height against the left/right piece height (index 6).
            nOff = (_nPuzzleHeight - _nFrameAddY * 2) % _pFrameHeight[6];
            if (nOff != 0)
            {
                _nAddy = (_pFrameHeight[6] - nOff);
                _nPuzzleAddHeight += (int)_nAddy;
            }

            // Integer division happens before the float assignment, so the count is truncated.
            // With the numbers above, (640 + 90 - 80) / 50 = 13 exactly, since the added padding
            // cancelled the remainder. ComPositeUD and ComPositeLR repeat their pieces this many
            // times.
            float _nWidthCount = (_nPuzzleWidth + _nPuzzleAddWidth - _pFrameWidth[0] * 2) / _pFrameWidth[4];
            _nWidthsCount = (int)_nWidthCount;

            float _nHeightCount = (_nPuzzleHeight + _nPuzzleAddHeight - _pFrameHeight[0] * 2) / _pFrameHeight[6];
            _nHeightsCount = (int)_nHeightCount;

            //避免图片左右有拼接缝
            _nAddx *= 0.5f;
            _nAddy *= 0.5f;

            //水平方向增加拼接缝隙
            for (int i = 0; i < _nPuzzleCount; i++)
            {
                // Comparisons are exact: only cells starting at 0, or ending exactly on 640/896,
                // are stretched, which is why the undo loop restored the file values first.
                // Example: beginX 0 with width 320 becomes -15 and 335.
                if (_vecTemplatePuzzle[i].nBeginX == 0)
                {
                    _vecTemplatePuzzle[i].nBeginX -= _nAddx;
                    _vecTemplatePuzzle[i].nWidth += _nAddx;
                }

                // Tested after the left stretch, so a full-width cell (0, 640) becomes (-15, 655),
                // matches here too, and ends at (-15, 670).
                if (_vecTemplatePuzzle[i].nBeginX + _vecTemplatePuzzle[i].nWidth == _MTTEMPLATEPUZZLE_WIDTH)
                {
                    _vecTemplatePuzzle[i].nWidth += _nAddx;
                }

                if (_vecTemplatePuzzle[i].nBeginY == 0)
                {
                    _vecTemplatePuzzle[i].nBeginY -= _nAddy;
                    _vecTemplatePuzzle[i].nHeight += _nAddy;
                }

                if (_vecTemplatePuzzle[i].nBeginY + _vecTemplatePuzzle[i].nHeight == _MTTEMPLATEPUZZLE_HEIGHT)
                {
                    _vecTemplatePuzzle[i].nHeight += _nAddy;
                }
            }

            return true;
        }

        //读取经过转换过的的拼图相框数据文件
        public bool ReadPuzzleFrameFile(String path, bool  blocal = true)
        {
            // A null or empty path fails before any stream is opened.
            if (path == null || path.Length <= 0)
            {
                return false;
            }

            Stream m_pFile = null;
            // blocal chooses the app package through XNA TitleContainer, otherwise isolated
            // storage through DirAndFile.
            if( blocal )
            {
                m_pFile = TitleContainer.OpenStream(path);
            }
            else
            {
                m_pFile = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);
            }

            if (m_pFile == null)
            {
                return false;
            }

            //小于最小的数据长度，就返回
            if (m_pFile.Length <= 68)
            {
                m_pFile.Close();
                return false;
            }

            // Five signature bytes at offset 12 are compared with fixed characters. On a mismatch
            // the stream is closed and the method fails before any field changes.
            m_pFile.Seek(12, SeekOrigin.Begin);

            byte[] flag = new byte[5];
            m_pFile.Read(flag,0,5);
            //基础判断
            if (flag[0] != 'P' || flag[1] != 'T' || flag[2] != 'B' || flag[3] != 'J' || flag[4] != ' ')
            {
                m_pFile.Close();
                return false;
            }

            // Skips to offset 32, where the colour words begin.
            m_pFile.Seek(15, SeekOrigin.Current);

            byte[] temp = new byte[4];
            // Each colour occupies a 4-byte word, of which only the first byte is kept.
            m_pFile.Read(temp, 0, 4);
            _nRed = temp[0];
            m_pFile.Read(temp, 0, 4);
            _nGreen = temp[0];
            m_pFile.Read(temp, 0, 4);
            _nBlue = temp[0];
            // The piece count is a single byte, so only the first byte of the reused buffer is
            // refreshed.
            m_pFile.Read(temp, 0, 1);
            _nFrameCount = temp[0];
            m_pFile.Read(temp, 0, 4);
            // The overlap values are read with BitConverter in the platform's byte order;
            // ResetAllPuzzleTemplate subtracts each of them twice from the padding.
            _nFrameAddX = BitConverter.ToInt32(temp, 0);
            m_pFile.Read(temp, 0, 4);
            _nFrameAddY = BitConverter.ToInt32(temp, 0);

            // Skips to offset 66, the first piece record.
            m_pFile.Seek(13, SeekOrigin.Current);

            //图像数据区
            for (int i = 0; i < _nFrameCount; i++)
            {
                // Each record is width, height, then width*height*4 pixel bytes. The index fixes
                // the role as the ComPosite methods use it: 0-3 corners, 4 and 5 top and bottom
                // edges, 6 and 7 left and right edges.
                m_pFile.Read(temp, 0, 4);
                _pFrameWidth[i] = BitConverter.ToInt32(temp, 0);
                m_pFile.Read(temp, 0, 4);
                _pFrameHeight[i] = BitConverter.ToInt32(temp, 0);

                // Byte size of the piece, e.g. a 40x40 corner is 6400 bytes.
                int nFrameSize = _pFrameWidth[i] * _pFrameHeight[i] * 4;
                _arrayFrameImage[i] = new byte[nFrameSize];
                m_pFile.Read(_arrayFrameImage[i], 0, nFrameSize);

                // Reorders each pixel in place from [b0,b1,b2,b3] to [b3,b2,b1,255].
                // FrameProcessEx later uses byte 1 of this order as a blend weight and byte 2 as a
                // grey level.
                for (int w = 0; w < nFrameSize; w += 4)
                {
                    byte temp1 = _arrayFrameImage[i][w + 1];
                    _arrayFrameImage[i][w] = _arrayFrameImage[i][w + 3];
                    _arrayFrameImage[i][w + 1] = _arrayFrameImage[i][w + 2];
                    _arrayFrameImage[i][w + 2] = temp1;
                    _arrayFrameImage[i][w + 3] = 255;
                }
            }

            m_pFile.Close();

            return true;
        }

        //读取经过处理的拼图模版数据
        public bool ReadPuzzleTemplateFile(String path,bool blocal = true)
        {
            // Same guards and stream sources as ReadPuzzleFrameFile. A failure before the Clear
            // below leaves the previous cells intact.
            if (path == null || path.Length <= 0)
            {
                return false;
            }

            Stream m_pFile = null;
            if( blocal )
            {
                m_pFile = TitleContainer.OpenStream(path);
            }
            else
            {
                m_pFile = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);
            }
            
            if (m_pFile == null)
            {
                return false;
            }

            //小于最小的数据长度，就返回
            if (m_pFile.Length <= 40)
            {
                m_pFile.Close();
                return false;
            }

            // Signature check at offset 12, as in the frame file but with another five-character
            // tag.
            m_pFile.Seek(12, SeekOrigin.Begin);
            byte[] flag = new byte[5];
            m_pFile.Read(flag, 0, 5);

            //基础判断
            if (flag[0] != 'M' || flag[1] != 'T' || flag[2] != 'P' || flag[3] != 'T' || flag[4] != 'M')
            {
                m_pFile.Close();
                return false;
            }

            m_pFile.Seek(15, SeekOrigin.Current);
            byte[] tempInt = new byte[4];
            // The int32 at offset 32 is read and discarded; the cell count, canvas width and
            // canvas height follow at 36, 40 and 44.
            m_pFile.Read(tempInt, 0, 4);
            m_pFile.Read(tempInt, 0, 4);
            _nPuzzleCount = BitConverter.ToInt32(tempInt, 0);
            m_pFile.Read(tempInt, 0, 4);
            _nPuzzleWidth = BitConverter.ToInt32(tempInt, 0);
            m_pFile.Read(tempInt, 0, 4);
            _nPuzzleHeight = BitConverter.ToInt32(tempInt, 0);
            // Skips to offset 56, where the cell records begin.
            m_pFile.Seek(8, SeekOrigin.Current);

            // Old cells are dropped only after the signature matched. Then one record per cell is
            // appended: x, y, width and height as int32.
            _vecTemplatePuzzle.Clear();
            for (int i = 0; i < _nPuzzleCount; i++)
            {
                TemplatePuzzleStruct tMTTemplateStruct = new TemplatePuzzleStruct();

                m_pFile.Read(tempInt, 0, 4);
                tMTTemplateStruct.nBeginX = BitConverter.ToInt32(tempInt, 0);
                m_pFile.Read(tempInt, 0, 4);
                tMTTemplateStruct.nBeginY = BitConverter.ToInt32(tempInt, 0);
                m_pFile.Read(tempInt, 0, 4);
                tMTTemplateStruct.nWidth = BitConverter.ToInt32(tempInt, 0);
                m_pFile.Read(tempInt, 0, 4);
                tMTTemplateStruct.nHeight = BitConverter.ToInt32(tempInt, 0);

                _vecTemplatePuzzle.Add(tMTTemplateStruct);
            }

            m_pFile.Close();
            return true;
        }

        //得到frame图片数据
        byte[] FrameImage2Byte( ref int index, ref int nWidth, ref int nHeight, ref float dRat )
        {
            // Returns a 4-bytes-per-pixel copy of a piece. At scale 1 these are the stored bytes
            // at the piece's own size, and nWidth/nHeight are ignored. Otherwise the bytes go into
            // a WriteableBitmap's Pixels and are resized to nWidth x nHeight with ResizeEx.
            // Callers always step through the result with nWidth as the row length, so at scale 1
            // the requested size must equal the stored one. No ref parameter is assigned.
            byte[] result = null;

            if (dRat == 1)
            {
                int bytelens = _pFrameWidth[index] * _pFrameHeight[index] * 4;
                result = new byte[bytelens];
                Buffer.BlockCopy(_arrayFrameImage[index], 0, result, 0, bytelens);
            }
            else
            {
                WriteableBitmap Info = new WriteableBitmap(_pFrameWidth[index], _pFrameHeight[index]);
                Buffer.BlockCopy(_arrayFrameImage[index], 0, Info.Pixels, 0, _pFrameWidth[index] * _pFrameHeight[index] * 4);

                Info = Info.ResizeEx(nWidth, nHeight);
                int bytelens = Info.PixelWidth * Info.PixelHeight * 4;
                result = new byte[bytelens];
                Buffer.BlockCopy(Info.Pixels, 0, result, 0, bytelens);
            }
            return result;
        }
        
        //合成相框LR
        void ComPositeLR(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Blends the left (6) and right (7) pieces into the side strips below the top corners.
            // Each piece pixel is applied _nHeightsCount times, k tiles apart, so one pass over
            // the piece stamps the whole column of tiles.
            int x = 0;
            int y = 0;
            int nFrameW = 0;
            int nFrameH = 0;
            // Corner size at output scale. The +1 when scaled makes the resized pieces one row and
            // column larger, e.g. 40 / 1.46 = 27 becomes 28.
            int offsetx = (int)(_pFrameWidth[0] / dRat);
            int offsety = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                offsetx += 1;//要多增加一个边框，用hw实现的图片缩放特点
                offsety += 1;
            }

            int fi = 6;
            // Edge pieces are drawn as wide as the corner and as tall as piece 6 at this scale.
            nFrameW = offsetx;
            nFrameH = (int)(_pFrameHeight[fi] / dRat);
            if (dRat != 1)
            {
                nFrameH += 1;
            }
            //预先把图片转好，减少运算量
            byte[] left = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);

            fi = 7;
            byte[] right = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);

            // iRow starts at column 0 on the first row below the top-left corner. leftoffset
            // starts on the same row at column nWidth - offsetx and carries the right piece.
            int iRow = offsety * nWidth;
            int leftoffset = iRow + (nWidth - offsetx);
            int temp = 0;
            // After nFrameW pixels, both cursors skip the rest of the row and land on the same
            // columns of the next row.
            int other = nWidth - nFrameW;
            // fi was already set to 7, so the tile spacing comes from piece 7's height. Offsets
            // truncate k * _tempy: 50 / 1.46 = 34.2 gives 0, 34, 68, 102.
            float _tempy = _pFrameHeight[fi] / dRat;
            int _tempheight = _nHeightsCount;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (y = 0; y < nFrameH; y++)
            {
                for (x = 0; x < nFrameW; x++)
                {
                    //计算
                    for (int k = 0; k < _tempheight; k++)
                    {
                        //LEFT
                        int ptr = pixels[iRow + (int)(k * _tempy) * nWidth];

                        // The packed ARGB int is split into bytes [B,G,R,A] for FrameProcessEx and
                        // repacked afterwards.
                        tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                        tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                        tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                        tempByte[0] = (byte)ptr;

                        otherByte[2] = left[temp + 2];
                        otherByte[1] = left[temp + 1];
                        otherByte[0] = left[temp];

                        FrameProcessEx(tempByte, otherByte);

                        pixels[iRow + (int)(k * _tempy) * nWidth] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];

                        //RIGHT
                        ptr = pixels[leftoffset + (int)(k * _tempy) * nWidth];

                        tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                        tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                        tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                        tempByte[0] = (byte)ptr;

                        otherByte[2] = right[temp + 2];
                        otherByte[1] = right[temp + 1];
                        otherByte[0] = right[temp];

                        FrameProcessEx(tempByte, otherByte);

                        pixels[leftoffset + (int)(k * _tempy) * nWidth] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];
                    }

                    // temp, iRow and leftoffset advance only per piece pixel, so every tile k
                    // reads the same piece pixel.
                    temp += 4;

                    iRow++;
                    leftoffset++;
                }

                iRow += other;
                leftoffset += other;
            }
        }

        //合成相框UD
        void ComPositeUD(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Same scheme for the top (4) and bottom (5) pieces, across the row strips between the
            // corners, repeated _nWidthsCount times.
            int offsetx = (int)(_pFrameWidth[0] / dRat);
            int offsety = (int)(_pFrameHeight[0] / dRat);

            if (dRat != 1)
            {
                offsetx += 1;
                offsety += 1;
            }

            int nFrameH = offsety;
            int nFrameW = (int)(_pFrameWidth[4] / dRat);
            if (dRat != 1)
            {
                nFrameW += 1;
            }

            int fi = 4;
            byte[] up = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);
            fi = 5;

            byte[] down = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);

            // Here the spacing and nFrameW both come from piece 4's width.
            float _tempx = _pFrameWidth[4] / dRat;
            int _tempwidth = _nWidthsCount;
            // The top cursor starts on row 0, right of the corner. The bottom cursor starts in the
            // same column offsety rows from the bottom, e.g. row 946 for height 986 and offsety
            // 40.
            int iRow = offsetx;
            int UpdownOffset = iRow + ((nHeight - offsety) * nWidth);

            int temp = 0;

            int other = nWidth - nFrameW;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (int y = 0; y < nFrameH; y++)
            {
                for (int x = 0; x < nFrameW; x++)
                {
                    for (int k = 0; k < _tempwidth; k++)
                    {
                        //计算
                        int ptr = pixels[iRow + (int)(k * _tempx)];

                        tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                        tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                        tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                        tempByte[0] = (byte)ptr;

                        otherByte[2] = up[temp + 2];
                        otherByte[1] = up[temp + 1];
                        otherByte[0] = up[temp];

                        FrameProcessEx(tempByte, otherByte);

                        pixels[iRow + (int)(k * _tempx)] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];

                        //下框
                        ptr = pixels[UpdownOffset + (int)(k * _tempx)];

                        tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                        tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                        tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                        tempByte[0] = (byte)ptr;

                        otherByte[2] = down[temp + 2];
                        otherByte[1] = down[temp + 1];
                        otherByte[0] = down[temp];

                        FrameProcessEx(tempByte, otherByte);

                        pixels[UpdownOffset + (int)(k * _tempx)] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];
                    }

                    temp += 4;

                    iRow++;
                    UpdownOffset++;
                }

                iRow += other;
                UpdownOffset += other;
            }
        }

        //合成相框LU
        void ComPositeLU(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Top-left corner: piece 0 is blended once into the nFrameW x nFrameH block starting
            // at pixel 0.
            int nFrameW = (int)(_pFrameWidth[0] / dRat);
            int nFrameH = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                nFrameW += 1;
                nFrameH += 1;
            }

            int temp = 0;
            int fi = 0;

            byte[] luImage = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);
            int other = nWidth - nFrameW;
            int iRow = 0;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (int y = 0; y < nFrameH; y++)
            {
                for (int x = 0; x < nFrameW; x++)
                {
                    int ptr = pixels[iRow];

                    tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                    tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                    tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                    tempByte[0] = (byte)ptr;

                    otherByte[2] = luImage[temp + 2];
                    otherByte[1] = luImage[temp + 1];
                    otherByte[0] = luImage[temp];

                    FrameProcessEx(tempByte, otherByte);

                    pixels[iRow] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];

                    temp += 4;

                    iRow++;
                }

                iRow += other;
            }
        }

        //合成相框LD
        void ComPositeLD(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Bottom-left corner, piece 1, starting nFrameH rows from the bottom at column 0. Its
            // size comes from piece 0, as for every corner.
            int nFrameW = (int)(_pFrameWidth[0] / dRat);
            int nFrameH = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                nFrameW += 1;
                nFrameH += 1;
            }

            int iRow = 0;
            int temp = 0;
            int other = nWidth - nFrameW;
            int fi = 1;

            byte[] ldImage = FrameImage2Byte(ref fi,ref nFrameW,ref nFrameH,ref dRat);

            iRow = (nHeight - nFrameH) * nWidth;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (int y = 0; y < nFrameH; y++)
            {
                for (int x = 0; x < nFrameW; x++)
                {
                    int ptr = pixels[iRow];

                    tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                    tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                    tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                    tempByte[0] = (byte)ptr;

                    otherByte[2] = ldImage[temp + 2];
                    otherByte[1] = ldImage[temp + 1];
                    otherByte[0] = ldImage[temp];

                    FrameProcessEx(tempByte, otherByte);

                    pixels[iRow] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];

                    temp += 4;

                    iRow++;
                }

                iRow += other;
            }
        }

        //合成相框RU
        void ComPositeRU(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Top-right corner, piece 2, starting at column nWidth - nFrameW of row 0.
            int nFrameW = (int)(_pFrameWidth[0] / dRat);
            int nFrameH = (int)(_pFrameHeight[0] / dRat);

            if (dRat != 1)
            {
                nFrameW += 1;
                nFrameH += 1;
            }

            int temp = 0;
            int fi = 2;
            byte[] ruImage = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);

            int other = nWidth - nFrameW;
            int iRow = nWidth - nFrameW;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (int y = 0; y < nFrameH; y++)
            {
                for (int x = 0; x < nFrameW; x++)
                {
                    int ptr = pixels[iRow];

                    tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                    tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                    tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                    tempByte[0] = (byte)ptr;

                    otherByte[2] = ruImage[temp + 2];
                    otherByte[1] = ruImage[temp + 1];
                    otherByte[0] = ruImage[temp];

                    FrameProcessEx(tempByte, otherByte);

                    pixels[iRow] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];

                    temp += 4;

                    iRow++;
                }

                iRow += other;
            }
        }

        //合成相框RD
        void ComPositeRD(int[] pixels, ref int nWidth, ref int nHeight, ref float dRat)
        {
            // Bottom-right corner, piece 3. The start combines both offsets, e.g. width 500,
            // height 675 and 28-pixel corners give 472 + 647 * 500.
            int nFrameW = (int)(_pFrameWidth[0] / dRat);
            int nFrameH = (int)(_pFrameHeight[0] / dRat);
            if (dRat != 1)
            {
                nFrameW += 1;
                nFrameH += 1;
            }

            int temp = 0;
            int fi = 3;

            byte[] rdImage = FrameImage2Byte(ref fi, ref nFrameW, ref nFrameH, ref dRat);

            int other = nWidth - nFrameW;
            int iRow = nWidth - nFrameW + (nHeight - nFrameH) * nWidth;
            byte[] tempByte = new byte[4];
            byte[] otherByte = new byte[4];
            for (int y = 0; y < nFrameH; y++)
            {
                for (int x = 0; x < nFrameW; x++)
                {
                    int ptr = pixels[iRow];

                    tempByte[3] = (byte)((ptr & 0xFF000000) >> 24);
                    tempByte[2] = (byte)((ptr & 0x00FF0000) >> 16);
                    tempByte[1] = (byte)((ptr & 0x0000FF00) >> 8);
                    tempByte[0] = (byte)ptr;

                    otherByte[2] = rdImage[temp + 2];
                    otherByte[1] = rdImage[temp + 1];
                    otherByte[0] = rdImage[temp];

                    FrameProcessEx(tempByte, otherByte);

                    pixels[iRow] = tempByte[3] << 24 | tempByte[2] << 16 | tempByte[1] << 8 | tempByte[0];
                    temp += 4;

                    iRow++;
                }

                iRow += other;
            }
        }

        //帧效果合成接口
        bool FrameEffect(WriteableBitmap aImage, float dRat)
        {
            // Without pieces the bitmap is left untouched and true is returned.
            if (_nFrameCount == 0)
            {
                return true;
            }

            int nWidth = aImage.PixelWidth;
            int nHeight = aImage.PixelHeight;
            
            // All six passes edit aImage.Pixels in place, edges first, then corners. Where scaled
            // regions overlap by the extra pixel, a later pass blends over the earlier result.
            // With repeat counts of 0 the edge passes change nothing.
            ComPositeLR(aImage.Pixels, ref nWidth, ref nHeight, ref dRat);
            ComPositeUD(aImage.Pixels ,ref nWidth, ref nHeight, ref dRat);
            ComPositeLU(aImage.Pixels ,ref nWidth, ref nHeight, ref dRat);
            ComPositeLD(aImage.Pixels ,ref nWidth, ref nHeight, ref dRat);
            ComPositeRU(aImage.Pixels ,ref nWidth, ref nHeight, ref dRat);
            ComPositeRD(aImage.Pixels ,ref nWidth, ref nHeight, ref dRat);
                
            return true;
        }

        void FrameProcessEx(byte[] InputPtr, byte[] OtherPtr)
        {
            // Blends one piece pixel (only bytes 1 and 2 are read) into one image pixel (B,G,R,A)
            // and always sets alpha to 255. When byte 1 is strictly between 0 and 255 it acts as
            // weight a: each channel becomes input*a + (1-a)*(255 - byte 2). Example: a = 128/255
            // ≈ 0.502, byte 2 = 55, input 100 gives 50.2 + 99.6 = 149.
            if (OtherPtr[1] > 0 && OtherPtr[1] < 255)
            {
                double a = OtherPtr[1] / 255.0;
                byte b = (byte)(255 - OtherPtr[2]);

                InputPtr[3] = 255;

                InputPtr[2] = (byte)(InputPtr[2] * a + (1.0 - a) * b);
                InputPtr[1] = (byte)(InputPtr[1] * a + (1.0 - a) * b);
                InputPtr[0] = (byte)(InputPtr[0] * a + (1.0 - a) * b);
            }
            else if (OtherPtr[2] == 0)
            {
                // From here byte 1 is 0 or 255; a byte 2 of 0 paints the fixed grey.
                InputPtr[3] = 255;
                InputPtr[2] = MT_BG_COLOR;
                InputPtr[1] = MT_BG_COLOR;
                InputPtr[0] = MT_BG_COLOR;
            }
            else if (OtherPtr[2] < 255)
            {
                // Here a is 0 or 1, so the input colour is discarded. Byte 1 of 255 gives 0; byte
                // 1 of 0 gives b, e.g. 246 - 200 = 46.
                double a = OtherPtr[1] / 255.0;
                byte b = (byte)(MT_BG_COLOR - OtherPtr[2]);

                InputPtr[3] = 255;

                InputPtr[2] = (byte)((1.0 - a) * b);
                InputPtr[1] = (byte)((1.0 - a) * b);
                InputPtr[0] = (byte)((1.0 - a) * b);
            }
            else
            {
                // Byte 2 of 255 keeps the rendered colour and only forces full opacity.
                InputPtr[3] = 255;
            }
        }

        /// <summary>
        /// GetResultImage requires its photo array to have exactly this many entries.
        /// </summary>
        public int  nPuzzleCount
        {
            get { return _nPuzzleCount; }
        }

        /// <summary>
        /// Cells in file order; entry i pairs with arrImage[i] and arrRect[i] in GetResultImage.
        /// </summary>
        List<TemplatePuzzleStruct> _vecTemplatePuzzle = new List<TemplatePuzzleStruct>();
        Int32           _nPuzzleCount;
        /// <summary>
        /// Eight piece buffers indexed by role in the reordered byte layout. Slots the latest file
        /// did not fill keep what an earlier load left, null at first.
        /// </summary>
        byte[][]         _arrayFrameImage = new byte[8][];
        int[]           _pFrameWidth = new Int32[8];   //每相略图的长宽
        int[]           _pFrameHeight = new Int32[8];
        /// <summary>
        /// Piece count; 0 disables FrameEffect and ResetAllPuzzleTemplate.
        /// </summary>
        byte            _nFrameCount; //相框数目
        /// <summary>
        /// Overlap from the frame file, subtracted twice from the padding on its axis.
        /// </summary>
        int             _nFrameAddX;
        int             _nFrameAddY;

        /// <summary>
        /// Half of the extra padding from the last ResetAllPuzzleTemplate run, kept so the next run
        /// can undo the cell stretch.
        /// </summary>
        double          _nAddx = 0;
        double          _nAddy = 0;
        /// <summary>
        /// Background colour, white until a frame file is read.
        /// </summary>
        byte            _nRed = 255;                
        byte            _nGreen = 255;
        byte            _nBlue = 255;

        BitmapSource            _pTextureImage;
        /// <summary>
        /// Template canvas size, from the template file or else the constants.
        /// </summary>
        int             _nPuzzleWidth = _MTTEMPLATEPUZZLE_WIDTH;
        int             _nPuzzleHeight = _MTTEMPLATEPUZZLE_HEIGHT;
        /// <summary>
        /// Padding added to the canvas size, split equally between both sides at draw time.
        /// </summary>
        int             _nPuzzleAddWidth;
        int             _nPuzzleAddHeight;
        /// <summary>
        /// Edge-piece repeat counts used by ComPositeUD and ComPositeLR.
        /// </summary>
        int             _nWidthsCount;
        int             _nHeightsCount;
        /// <summary>
        /// Downscale factor of the last GetResultFrameImage call, 1 until then.
        /// </summary>
        float           _dRat = 1.0f;
    }
}
