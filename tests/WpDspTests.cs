// Tests of the image library 002 (Pritavo.Phone.WpDsp and its System.Windows.Media.Imaging helpers),
// through its own calls on pictures and data files the tests make.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Pritavo.Phone.WpDsp;
using Xunit;

namespace Pritavo.Tests
{
    /// <summary>
    /// Exercises the image library directly on tiny generated bitmaps and hand-built data files,
    /// with no app or shell, so each result can be checked pixel by pixel.
    /// </summary>
    public class WpDspTests
    {
        /// <summary>
        /// Colours are ARGB ints; White is -1 because all 32 bits are set.
        /// </summary>
        const int Red = unchecked((int)0xFFFF0000), Green = unchecked((int)0xFF00FF00), Blue = unchecked((int)0xFF0000FF),
                  White = -1, Black = unchecked((int)0xFF000000), Grey246 = unchecked((int)0xFFF6F6F6);
        /// <summary>
        /// Files the tests write into the isolated store go under this folder.
        /// </summary>
        const string Dir = "wpdsp-tests";

        static WriteableBitmap Solid(int w, int h, int argb)
        {
            var b = new WriteableBitmap(w, h);
            Array.Fill(b.Pixels, argb);
            return b;
        }

        /// <summary>
        /// A one-row bitmap makes the order of pixels after each routine easy to state.
        /// </summary>
        static WriteableBitmap Row(params int[] px)
        {
            var b = new WriteableBitmap(px.Length, 1);
            px.CopyTo(b.Pixels, 0);
            return b;
        }

        static byte[] Png(WriteableBitmap b)
        {
            var ms = new MemoryStream();
            b.WritePNG(ms);
            return ms.ToArray();
        }

        static BitmapImage Decode(byte[] data)
        {
            var img = new BitmapImage();
            img.SetSource(new MemoryStream(data));
            return img;
        }

        static int At(WriteableBitmap b, int x, int y) { return b.Pixels[y * b.PixelWidth + x]; }

        /// <summary>
        /// Returns the store-relative path, which the library's file readers take.
        /// </summary>
        static string Store(string name, byte[] data)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                iso.CreateDirectory(Dir);
                using (var s = iso.CreateFile(Dir + "/" + name)) s.Write(data, 0, data.Length);
            }
            return Dir + "/" + name;
        }

        /// <summary>
        /// Writes each int as four consecutive bytes in BitConverter's byte order, so Put(b, 32,
        /// 130, 110) fills bytes 32–35 and 36–39.
        /// </summary>
        static void Put(byte[] b, int at, params int[] values)
        {
            foreach (int v in values) { BitConverter.GetBytes(v).CopyTo(b, at); at += 4; }
        }

        [Fact]
        public void WritePngDecodesBackToTheSamePixels()
        {
            // Includes a half-transparent and a fully transparent pixel, so the round trip has to
            // keep alpha exactly.
            var src = Row(Red, Green, Blue, unchecked((int)0x80400000), 0);
            var back = Decode(Png(src));
            Assert.Equal(new[] { 5, 1 }, new[] { back.PixelWidth, back.PixelHeight });
            Assert.Equal(src.Pixels, new WriteableBitmap(back).Pixels);
            // A second pass through ToPngByteArray must give the same pixels too.
            Assert.Equal(src.Pixels, new WriteableBitmap(Decode(Decode(Png(src)).ToPngByteArray())).Pixels);
        }

        [Fact]
        public void ByteArrayKeepsTheSizeHeaderAndPixels()
        {
            var src = Solid(300, 2, Green);
            byte[] data = CDSP.WriteableBitmapToByteArray(src);
            // The header is width then height, two big-endian bytes each: 1*256 + 44 = 300 and
            // 0*256 + 2 = 2.
            Assert.Equal(new byte[] { 1, 44, 0, 2 }, data[..4]);
            // After the header, four bytes per pixel: 4 + 300*2*4 = 2404.
            Assert.Equal(4 + 300 * 2 * 4, data.Length);
            var back = CDSP.ByteArrayToWriteableBitmap(data);
            Assert.Equal(300, back.PixelWidth);
            Assert.Equal(src.Pixels, back.Pixels);
        }

        [Fact]
        public void PixelRoutinesMoveThePixelsWhereTheySay()
        {
            // Turning a 1x2 row by 90 gives a 1-wide column with the left pixel on top.
            Assert.Equal(new[] { Red, Green }, Row(Red, Green).RotateFlip(90).Pixels);        // 1×2: left pixel on top
            Assert.Equal(1, Row(Red, Green).RotateFlip(270).PixelWidth);
            Assert.Equal(new[] { Green, Red }, Row(Red, Green).RotateFlip(270).Pixels);
            Assert.Equal(new[] { Blue, Green, Red }, Row(Red, Green, Blue).RotateFlip(180).Pixels);
            Assert.Equal(new[] { Green, Red }, Row(Red, Green).FlipEx(WriteableBitmapEx.FlipMode.Horizontal).Pixels);
            // Turning then flipping vertically swaps the column's two pixels.
            Assert.Equal(new[] { Green, Red }, Row(Red, Green).RotateFlip(90).FlipEx(WriteableBitmapEx.FlipMode.Vertical).Pixels);
            // A fractional start of 1.2 starts the crop at pixel 1.
            Assert.Equal(new[] { Green, Blue }, Row(Red, Green, Blue, Black).CropEx(1.2, 0, 2, 1, 0).Pixels);
            Assert.Equal(new[] { Blue, Black }, Row(Red, Green, Blue, Black).Crop(2, 0, 9, 9).Pixels);   // clamped
            // A rect that starts past the right edge gives an empty bitmap.
            Assert.Equal(0, Row(Red).Crop(new Rect(5, 0, 1, 1)).PixelWidth);
            Assert.Equal(new[] { Red, Blue }, Row(Red, Red, Blue, Blue).ResizeEx(2, 1).Pixels);
            // Averaging red and blue gives 0x80 in each: (255 + 0) / 2 rounds to 128.
            Assert.Equal(new[] { unchecked((int)0xFF800080) }, Row(Red, Blue).ResizeEx(1, 1).Pixels);
            // Enlarging a solid colour must not blend in anything at the edges.
            Assert.All(Solid(3, 2, Green).ResizeEx(7, 5).Pixels, p => Assert.Equal(Green, p));
            Assert.Equal(new[] { Red, Red, Blue, Blue }, Row(Red, Blue).Resize(4, 1, WriteableBitmapEx.Interpolation.NearestNeighbor).Pixels);
            var dst = Solid(3, 1, White);
            dst.Blit(new Rect(1, 0, 2, 1), Row(Red, unchecked((int)0x80000000)), new Rect(0, 0, 2, 1));
            // Black at alpha 0x80 over white leaves 255*(1 - 128/255) = 127, that is 0x7F, in each
            // channel.
            Assert.Equal(new[] { White, Red, unchecked((int)0xFF7F7F7F) }, dst.Pixels);
        }

        [Fact]
        public void BlendResizeTurnsAPortraitIntoALandscapeTarget()
        {
            var p = Solid(20, 40, Red);
            // Index 400 is the start of row 20 in a 20-wide bitmap, so rows 20–39 are blue.
            Array.Fill(p.Pixels, Blue, 400, 400);               // bottom half blue
            Store("p.png", Png(p));
            // A portrait source in a landscape target of 80x40 is turned by the given 90 degrees.
            var turned = CDSP.BlendResize("isostore:/" + Dir + "/p.png", 80, 40, 90);
            Assert.Equal(new[] { 80, 40 }, new[] { turned.PixelWidth, turned.PixelHeight });
            Assert.Equal(new[] { Blue, Red }, new[] { At(turned, 10, 20), At(turned, 70, 20) });   // top turned to the right
            var stretched = CDSP.BlendResize("isostore:/" + Dir + "/p.png", 10, 10, 90);          // not landscape: no turn
            Assert.Equal(new[] { Red, Blue }, new[] { At(stretched, 5, 0), At(stretched, 5, 9) });
            // Every pixel gets opaque red 1, green 2 and blue 3; (2, 1) is the last pixel.
            Assert.Equal(unchecked((int)0xFF010203), At(CDSP.ColorWriteableBitmap(3, 2, 1, 2, 3), 2, 1));
        }

        [Fact]
        public void PointTurnsClockwiseAboutTheCentre()
        {
            var pt = new Point(20, 10);
            // About centre (10, 10), an offset of (+10, 0) becomes (0, +10); with y growing
            // downward this is clockwise on screen.
            CDSP.PtChangeByRotate(ref pt, 10, 10, 90);
            Assert.Equal(new Point(10, 20), pt);
            var moveThenTurn = Pritavo.Phone.WpDsp.Utils.MathUtils.Mul(new System.Windows.Media.Matrix(1, 0, 0, 1, 10, 0), new System.Windows.Media.Matrix(0, 1, -1, 0, 0, 0));
            // The move (10, 0) is passed through the turn's matrix: x' = 10*0 + 0*(-1) = 0, y' =
            // 10*1 = 10, so the move comes first and is turned with it.
            Assert.Equal(new[] { 0.0, 10.0 }, new[] { moveThenTurn.OffsetX, moveThenTurn.OffsetY });   // the move is turned too
        }

        [Fact]
        public void IsolatedFilesAndImagesRoundTrip()
        {
            // Clears what an earlier run left; the result is not checked since the folder may not
            // exist.
            DirAndFile.DeleteDirectory_Isolated(Dir + "/io");
            Assert.True(DirAndFile.CreateDirectory_Isolated(Dir + "/io/sub"));
            // Saving into a folder that does not exist returns false; the folder is not made.
            Assert.False(Solid(4, 4, Red).SaveJpegToIsolated(Dir + "/nofolder/x.jpg", 90));
            Assert.True(Solid(8, 6, Red).SaveJpegToIsolated(Dir + "/io/sub/a.jpg", 90));
            Assert.True(DirAndFile.FileExists_Isolated(Dir + "/io/sub/a.jpg"));
            var img = DirAndFile.OpenImage_Isolated(Dir + "/io/sub/a.jpg");
            Assert.Equal(new[] { 8, 6 }, new[] { img.PixelWidth, img.PixelHeight });
            using (var s = (Dir + "/io/sub/a.jpg").OpenFile_Isolated(FileMode.Open, FileAccess.Read)) Assert.True(s.Length > 0);
            Assert.Null(DirAndFile.OpenImage_Isolated(Dir + "/io/none.jpg"));
            Assert.True(DirAndFile.DeleteDirectory_Isolated(Dir + "/io"));
            Assert.False(DirAndFile.DirectoryExists_Isolated(Dir + "/io"));
        }

        [Fact]
        public void BubbleFileGivesItsPictureTextRectAndColour()
        {
            byte[] png = Png(Solid(30, 20, Blue));
            var file = new byte[0x17F + png.Length];
            // In this layout the words rect is two ints at 0xBB and two at 0xD3, the colour is
            // three bytes at 0xDC, and the PNG starts at 0x17F.
            Put(file, 0xBB, 10, 5);           // left, top
            Put(file, 0xD3, 110, 45);         // right, bottom
            file[0xDC] = 200; file[0xDD] = 100; file[0xDE] = 50;
            png.CopyTo(file, 0x17F);
            var bubble = new CSBubble();
            Assert.True(bubble.ReadBubbleFile(Store("b.mtqp", file), false));
            // Left 10, top 5, right 110 and bottom 45 give a 100x40 rect at (10, 5).
            Assert.Equal(new Rect(10, 5, 100, 40), bubble.WordsRect);
            Assert.Equal(System.Windows.Media.Color.FromArgb(255, 200, 100, 50), bubble.WordsColor);
            Assert.Equal(30, bubble.BubbleImage.PixelWidth);
            // A file that ends one byte into the picture is refused.
            Assert.False(new CSBubble().ReadBubbleFile(Store("short.mtqp", new byte[0x180]), false));
            Assert.False(new CSBubble().ReadBubbleFile(Dir + "/missing.mtqp", false));
            double zoom = 1;
            Assert.Equal(2, CSBubble.Recycle(200, 1000, 600, 1, 2, 20, ref zoom));   // two lines of 300 fit 200 wide at 2/3
            // Compared to six decimal places, since 2/3 is not exact in a double.
            Assert.Equal(2 / 3.0, zoom, 6);
        }

        [Fact]
        public void FrameSurroundsThePhoto()
        {
            var ms = new MemoryStream();
            var head = new byte[32 + 4 * 2 + 4 + 4 * 8 + 4];
            // The frame is 130x110 around a photo that is 100x80.
            Put(head, 32, 130, 110, 0, 5, 5, 5, 5, 5, 5, 5, 5);    // size, skip, four corner cuts
            ms.Write(head);
            // Eight black parts follow the header: four 20x20, two 10x20 and two 20x10.
            int[][] sizes = { new[] { 20, 20 }, new[] { 20, 20 }, new[] { 20, 20 }, new[] { 20, 20 }, new[] { 10, 20 }, new[] { 10, 20 }, new[] { 20, 10 }, new[] { 20, 10 } };
            foreach (var s in sizes)
            {
                byte[] part = Png(Solid(s[0], s[1], Black));
                var rec = new byte[12];
                // Each part has a 12-byte record, 1, 0 and the PNG length, followed by the PNG
                // bytes.
                Put(rec, 0, 1, 0, part.Length);
                ms.Write(rec);
                ms.Write(part);
            }
            var frame = new CFrameNewSimple();
            Assert.True(frame.ReadFrameFile(Store("f.mtxbk", ms.ToArray()), false));
            var result = frame.GetCompositeImage(Solid(100, 80, Red));
            Assert.Equal(new[] { 130, 110 }, new[] { result.PixelWidth, result.PixelHeight });
            // (65, 55) is the centre of the 130x110 result and lies in the photo.
            Assert.Equal(Red, At(result, 65, 55));
            Assert.Equal(Black, At(result, 2, 2));
            Assert.Equal(Black, At(result, 127, 107));
            // An empty photo gives no result.
            Assert.Null(frame.GetCompositeImage(new WriteableBitmap(0, 0)));
        }

        [Fact]
        public void SpliceStacksThePhotosWithTheGap()
        {
            var splice = new CImageSplice();
            // Pictures are scaled to a common width of 320: 160x160 becomes 320x320 and 640x160
            // becomes 320x80.
            splice.AddSpliceImage(new Size(320, 240));
            splice.AddSpliceImage(new Size(160, 160));
            splice.AddSpliceImage(new Size(640, 160));
            Assert.True(splice.ResetAllSimpleFrame());
            var result = splice.GetResultImage(new BitmapSource[] { Solid(320, 240, Red), Solid(160, 160, Green), Solid(640, 160, Blue) });
            // An 8-pixel margin on each side and an 8-pixel gap between pictures: width 320 + 16 =
            // 336; height 640 of pictures plus two margins and two gaps = 672.
            Assert.Equal(new[] { 336, 240 + 320 + 80 + 2 * 8 + 2 * 8 }, new[] { result.PixelWidth, result.PixelHeight });
            Assert.Equal(splice.ResultImageHeight, result.PixelHeight);
            // The second picture starts below the margin, the first picture and one gap: 8 + 240 +
            // 8 = 256.
            Assert.Equal(new Rect(8, 256, 320, 320), splice.GetSpliceDrawRectWithIndex(1));
            Assert.Equal(White, At(result, 4, 4));
            Assert.Equal(Red, At(result, 8, 8));
            // y 252 is inside the gap between 248 and 256.
            Assert.Equal(White, At(result, 100, 252));
            Assert.Equal(Green, At(result, 327, 256));
            // The third picture spans y 584 to 664, so 663 is its last row and 668 is in the
            // bottom margin.
            Assert.Equal(Blue, At(result, 100, 663));
            Assert.Equal(White, At(result, 100, 668));
            // A list of pictures that does not match the three added sizes gives no result.
            Assert.Null(splice.GetResultImage(new BitmapSource[] { Solid(1, 1, Red) }));
            splice.SetTextureImage(Solid(4, 4, Green));
            var preview = splice.GetResultFrameImage(168);     // halved to fit 168 wide, on the texture
            // The preview is scaled to 168 wide, half of 336, so 672 high becomes 336, and the
            // background is the texture's green.
            Assert.Equal(new[] { 168, 336, Green }, new[] { preview[0].PixelWidth, preview[0].PixelHeight, preview[0].Pixels[0] });
            // The cell rect is halved too: (8, 256, 320, 320) becomes (4, 128, 160, 160).
            Assert.Equal(new Rect(4, 128, 160, 160), splice.GetSpliceDrawRectWithIndex(1));
        }

        [Fact]
        public void TemplateCollageFramesItsCells()
        {
            // After a 66-byte header, each of the eight frame parts takes 8 bytes for its two size
            // ints plus 8*8 pixels of 4 bytes: 264 bytes.
            var frameFile = new byte[66 + 8 * (8 + 8 * 8 * 4)];
            Encoding.ASCII.GetBytes("PTBJ ").CopyTo(frameFile, 12);
            Put(frameFile, 32, 255, 255, 255);
            frameFile[44] = 8;                                   // frame count; insets 0; all frame bytes 0 = grey 246
            for (int i = 0; i < 8; i++) Put(frameFile, 66 + i * 264, 8, 8);
            var template = new byte[56 + 2 * 16];
            Encoding.ASCII.GetBytes("MTPTM").CopyTo(template, 12);
            // The template is 640x896 with two 640x448 cells, one above the other.
            Put(template, 32, 1, 2, 640, 896, 0, 0, 0, 0, 640, 448, 0, 448, 640, 448);
            var puzzle = new CImageTemplatePuzzle();
            Assert.True(puzzle.ReadPuzzleFrameFile(Store("t.ptbj", frameFile), false));
            Assert.True(puzzle.ReadPuzzleTemplateFile(Store("t.tmpl", template), false));
            Assert.True(puzzle.ResetAllPuzzleTemplate());
            // The 8-pixel frame moves every cell by 8: 448 + 8 = 456.
            Assert.Equal(new Rect(8, 456, 640, 448), puzzle.GetTemplatePuzzleRectWithIndex(1));
            // A photo count that does not match the cells gives an empty image instead of null.
            Assert.Equal(0, puzzle.GetResultImage(new[] { Solid(2, 2, Red) }, null).PixelWidth);
            var result = puzzle.GetResultImage(new[] { Solid(64, 45, Red), Solid(100, 70, Blue) }, null);
            // The 8-pixel frame on each side adds 16 to both sides: 656x912.
            Assert.Equal(new[] { 656, 912 }, new[] { result.PixelWidth, result.PixelHeight });
            // (328, 232) and (328, 680) are the centres of the two framed cells.
            Assert.Equal(Red, At(result, 328, 232));
            Assert.Equal(Blue, At(result, 328, 680));
            Assert.Equal(Grey246, At(result, 3, 3));
            Assert.Equal(Grey246, At(result, 3, 500));
            Assert.Equal(Grey246, At(result, 330, 909));
            Assert.Equal(Grey246, At(result, 652, 908));
        }

        [Fact]
        public void FreeCollagePlacesEachPhotoAtItsRectRotationAndZoom()
        {
            var file = new byte[56 + 56];
            Encoding.ASCII.GetBytes("MZYPT").CopyTo(file, 12);
            Put(file, 32, 1, 1, 1280, 1792, 0, 0);
            Put(file, 56, 200, 200, 400, 400, 0, 0, 0, 0, 30, 30);   // rect, x/y jitter 0, rotation 30
            BitConverter.GetBytes(1f).CopyTo(file, 96); BitConverter.GetBytes(1f).CopyTo(file, 100);
            var free = new CImageFreePuzzle();
            // A scale of 0.5 halves the 1280x1792 template to the 640x896 result.
            Assert.True(free.ResetAllImageRectWithFile(Store("f.zypt", file), 0.5, false));
            Assert.Equal(1, free.Count);
            // The rect halves to 100x100... of 200x200 at (100, 100); the 400x200 photo fitted
            // into it is 200x100, centred at y = 100 + (200 - 100) / 2 = 150.
            Assert.Equal(new Rect(100, 150, 200, 100), free.GetImageRectWithIndex(0, 400, 200));
            Assert.Equal(30, free.GetImageRotationWithIndex(0));
            Assert.Equal(1, free.GetImageZoomWithIndex(0));
            // An index past the one entry gives zoom 0.
            Assert.Equal(0, free.GetImageZoomWithIndex(3));
            var result = free.GetResultImage(null, new BitmapSource[] { Solid(400, 200, Red) }, null, null);
            Assert.Equal(new[] { 640, 896 }, new[] { result.PixelWidth, result.PixelHeight });
            Assert.Equal(Red, At(result, 200, 200));
            Assert.Equal(White, At(result, 20, 20));
            Assert.Equal(Red, At(result, 237, 256));       // inside the photo only when turned by 30°
            Assert.Equal(White, At(result, 290, 160));     // inside the unturned rect only
        }

        [Fact]
        public void BackImageIsTurnedByItsExifOrientation()
        {
            var ms = new MemoryStream();
            Solid(40, 20, Red).SaveJpeg(ms, 40, 20, 0, 90);
            byte[] jpeg = ms.ToArray();
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                            1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
            var withExif = new MemoryStream();
            withExif.Write(jpeg, 0, 2); withExif.Write(exif); withExif.Write(jpeg, 2, jpeg.Length - 2);
            var turned = CImageFreePuzzle.ResetBackImage(withExif);
            // The orientation in the added APP1 segment turns the 40x20 picture to 20x40.
            Assert.Equal(new[] { 20, 40 }, new[] { turned.PixelWidth, turned.PixelHeight });
            // Without the segment the picture keeps its 40-pixel width.
            Assert.Equal(40, CImageFreePuzzle.ResetBackImage(new MemoryStream(jpeg)).PixelWidth);
            // A null stream gives an empty bitmap, not null.
            Assert.Equal(0, CImageFreePuzzle.ResetBackImage(null).PixelWidth);
        }
    }
}
