// Collage jobs (PuzzlePage): pick album pictures, then the template, free and long-splice collages and their save.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using pritavo;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    /// <summary>
    /// Each test gets a new instance of this class from xUnit, so each has its own pictures folder
    /// and its own started phone. Tests build album pictures with Picture, start the app and open
    /// PuzzlePage through PickAndStart (after DownloadPuzzleMaterials where downloaded material is
    /// needed), drive the page with taps, and check the cells on screen or the bitmap captured at
    /// save time.
    /// </summary>
    public class CollageTests : IDisposable
    {
        /// <summary>
        /// Made unique per instance with a GUID, so tests do not read each other's albums; Dispose
        /// removes it.
        /// </summary>
        readonly string pictures = Path.Combine(Path.GetTempPath(), "pritavo-collage-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null until Start runs; PickAndStart uses that to start the app only once per test.
        /// </summary>
        ShellPhone phone;
        /// <summary>
        /// Both fields are written by the Navigating handler added in Start and read by Save; a
        /// later save overwrites both.
        /// </summary>
        WriteableBitmap saved;
        string savedUri;

        /// <summary>Started on the test's own thread, so that the page's background workers report to its dispatcher.</summary>
        void Start()
        {
            // The album folder is pointed at this test's directory before the app is started.
            PhoneStandIn.Pictures.Folder = pictures;
            phone = AppStartTests.StartApp();
            // Captures the target URI and the main editor's bitmap at the moment of navigation to
            // SaveSharePage. Save then checks what was handed to that page.
            phone.Frame.Navigating += (s, e) => { if (e.Uri.OriginalString.Contains("SaveSharePage")) { savedUri = e.Uri.OriginalString; saved = App.mainEditor.MainBitmap; } };
        }

        /// <summary>
        /// Picture creates the folder, so a test that never writes a picture leaves nothing; the
        /// delete is recursive so album subfolders go too.
        /// </summary>
        public void Dispose() { if (Directory.Exists(pictures)) Directory.Delete(pictures, true); }

        /// <summary>
        /// Writes a solid-colour JPEG of w×h into the album folder, or into the top pictures folder
        /// when album is null, and returns its path.
        /// </summary>
        string Picture(string album, string name, int w, int h, int color)
        {
            string dir = album == null ? pictures : Path.Combine(pictures, album);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            phone.Run(() =>
            {
                var bmp = new WriteableBitmap(w, h);
                for (int i = 0; i < bmp.Pixels.Length; i++) bmp.Pixels[i] = color;
                using (var fs = File.Create(file)) bmp.SaveJpeg(fs, w, h, 0, 95);
            });
            // Sets the last-write time to now plus as many minutes as the folder holds files after
            // this write, so each later picture gets a later time: in an empty album a.jpg, b.jpg
            // and c.jpg get +1, +2 and +3 minutes.
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(Directory.GetFiles(dir).Length));
            return file;
        }

        /// <summary>Home → collage, taps the first <paramref name="count"/> pictures of the first album tab and starts.</summary>
        void PickAndStart(int count)
        {
            if (phone == null) Start();
            // Three pictures of different shapes and colours: 400x300 red, 300x400 green and
            // 500x500 blue. Later assertions rely on these colours and sizes.
            Picture("Sample Pictures", "a.jpg", 400, 300, unchecked((int)0xFFFF0000));
            Picture("Sample Pictures", "b.jpg", 300, 400, unchecked((int)0xFF00FF00));
            Picture("Sample Pictures", "c.jpg", 500, 500, unchecked((int)0xFF0000FF));
            phone.Tap("BtnPuzzle");
            Assert.IsType<PuzzlePage>(phone.Page);
            // The tap points go 118 apart along the first row: x 60, 178 and 296 for the first
            // three tiles.
            for (int i = 0; i < count; i++) phone.TapAt("SampleListBox", (60 + 118 * i) + ",60");
            // Each tap adds one chosen picture to PuzzleLsbEffect, so its count equals the number
            // of taps.
            Assert.Equal(count, ((ListBox)phone.Find("PuzzleLsbEffect")).Items.Count);
            phone.Tap("btnStartPuzzle");
        }

        /// <summary>Downloads the 拼图边框 and 自由拼图 materials in the material centre and comes home.</summary>
        void DownloadPuzzleMaterials()
        {
            // Calls Start unconditionally, so it has to run before PickAndStart, which then reuses
            // the started phone.
            Start();
            // Clears the material list first, so the downloads begin from an empty list.
            App.materialList.Clear();
            phone.Tap("BtnSucai");
            phone.Tap("btnPTBK");
            phone.Tap("下载");
            // Each material list is left with Back before the next is opened; the last Back
            // returns to MainPage.
            phone.Back();
            phone.Tap("btnZYPT");
            phone.Tap("下载");
            phone.Back();
            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
        }

        /// <summary>Opens a background or frame list with its button and taps the item at that index (scrolled into view).</summary>
        void Choose(string button, string list, int index)
        {
            // The list has to be opened with its button before it can be found and tapped.
            phone.Tap(button);
            var box = (ListBox)phone.Find(list);
            // A negative index counts from the end, so -1 picks the last item, which is where the
            // downloaded material is expected.
            if (index < 0) index += box.Items.Count;
            // Scrolling first lets ContainerFromIndex return a realized container for the item.
            phone.Run(() => box.ScrollIntoView(box.Items[index]));
            var item = (FrameworkElement)box.ItemContainerGenerator.ContainerFromIndex(index);
            // The item's centre is turned into the list's coordinates and tapped there; the
            // invariant format keeps a dot as the decimal separator.
            Point p = item.TransformToVisual(box).Transform(new Point(item.ActualWidth / 2, item.ActualHeight / 2));
            phone.TapAt(list, FormattableString.Invariant($"{p.X},{p.Y}"));
        }

        /// <summary>
        /// Returns the template cells in canvas child order; the Cast fails if the canvas holds
        /// anything other than Grids.
        /// </summary>
        Grid[] Cells() { return ((Canvas)phone.Find("modelcanvas")).Children.Cast<Grid>().ToArray(); }

        /// <summary>
        /// Each cell holds a ScrollViewer whose Image shows the cell's picture as a
        /// WriteableBitmap.
        /// </summary>
        static WriteableBitmap CellBitmap(Grid cell) { return (WriteableBitmap)((Image)((ScrollViewer)cell.Children[0]).Content).Source; }

        void Save(int width, int height)
        {
            // Tapping 保存 must navigate to the save page, which sets savedUri and saved; then the
            // saved size and the page type are checked.
            phone.Tap("保存");
            Assert.Equal("/View/SaveSharePage.xaml", savedUri);
            Assert.Equal(new[] { width, height }, new[] { saved.PixelWidth, saved.PixelHeight });
            Assert.IsType<SaveSharePage>(phone.Page);
        }

        [Fact]
        public void TemplateCollageSwapsRotatesAndSavesItsCells()
        {
            PickAndStart(3);
            Grid[] cells = Cells();
            Assert.Equal(3, cells.Length);
            // In the starting layout the second cell lies fully below the first.
            Assert.True(Canvas.GetTop(cells[1]) > Canvas.GetTop(cells[0]) + cells[0].Height);

            phone.TapAt("modelcanvas", "200,100");                // cell 0 (400x300) is chosen, then turned
            Assert.Equal(Visibility.Visible, phone.Find("GridBottomPicSet").Visibility);
            phone.Tap("btnRotatePic");
            // Turning swaps the 400x300 picture's sides to 300x400.
            Assert.Equal(new[] { 300, 400 }, new[] { CellBitmap(cells[0]).PixelWidth, CellBitmap(cells[0]).PixelHeight });
            phone.Back();
            Assert.Equal(Visibility.Collapsed, phone.Find("GridBottomPicSet").Visibility);
            var scroller = (ScrollViewer)cells[0].Children[0];
            double offset = scroller.VerticalOffset;
            // A 40-point drag upwards; the offset growth is allowed up to 45 for the inertia.
            phone.Drag("modelcanvas", "200,100", "200,60");                // the turned picture follows the finger once (and a little inertia)
            Assert.InRange(scroller.VerticalOffset - offset, 40, 45);

            double top1 = Canvas.GetTop(cells[1]), top2 = Canvas.GetTop(cells[2]);
            // Pressed on cell 1 at y 300, moved, and released on cell 2 at y 500.
            phone.Hold("modelcanvas", "200,300", "200,400", "200,500");   // cell 1 dropped onto cell 2
            Assert.Equal(top2, Canvas.GetTop(cells[1]));
            Assert.Equal(top1, Canvas.GetTop(cells[2]));
            // The Grids keep their places in the cells array while their positions and Tags are
            // exchanged.
            Assert.Equal(new[] { 0, 2, 1 }, cells.Select(c => (int)c.Tag));

            // Row 456 is half of the 912-pixel height; x 40 lies near the left edge. The check
            // wants a high blue byte and a low green byte.
            Save(656, 912);
            int middle = saved.Pixels[456 * 656 + 40];                    // the second slot now holds the blue picture
            Assert.True((middle & 0xFF) > 200 && (middle >> 8 & 0xFF) < 60, middle.ToString("X8"));
        }

        [Fact]
        public void FramesLayoutsAndBackgroundsAreChosenFromTheirListsIncludingDownloadedOnes()
        {
            DownloadPuzzleMaterials();
            PickAndStart(3);
            Choose("btnModelSelectBg", "modelbackplistbox", 3);           // built-in frame 3: its yellow texture shows between the cells
            Assert.Equal(Visibility.Visible, phone.Find("GridModelPuzzle").Visibility);
            var frame = (WriteableBitmap)((Image)phone.Find("Modelbackgroundimage")).Source;
            // Reads the frame bitmap three rows above the second cell's top at x 200, a point
            // between two cells; low blue and high green mean the yellow texture.
            int gap = frame.Pixels[((int)Canvas.GetTop(Cells()[1]) - 3) * frame.PixelWidth + 200];
            Assert.True((gap & 0xFF) < 0xD0 && (gap >> 8 & 0xFF) > 0xE0, gap.ToString("X8"));
            phone.Tap("btnModelSwitch");                                  // the second layout for three: one across, two below
            // In the switched layout the two lower cells share a top.
            Assert.Equal(Canvas.GetTop(Cells()[1]), Canvas.GetTop(Cells()[2]));
            Choose("btnModelSelectBg", "modelbackplistbox", -1);          // the downloaded 拼图边框, 16 px wide
            Save(672, 928);

            // Back leaves the save page for PuzzlePage, where the free-collage mode is opened.
            phone.Back();
            phone.Tap("自由拼图");
            Choose("btnSelectBg", "freebackplistbox", 3);                 // built-in background s4: only its thumbnail, pale yellow
            Save(640, 896);
            // Pixel (5,5) is near the saved picture's corner, so it shows the background; Near
            // allows a difference of up to 7 per channel.
            Assert.True(Near(saved.Pixels[5 * 640 + 5], 0xF0ECC8), saved.Pixels[5 * 640 + 5].ToString("X8"));
            phone.Back();
            Choose("btnSelectBg", "freebackplistbox", 7);                 // built-in background 1.jpg, pink
            Save(640, 896);
            Assert.True(Near(saved.Pixels[5 * 640 + 5], 0xF4C2C2), saved.Pixels[5 * 640 + 5].ToString("X8"));
            phone.Back();
            Choose("btnSelectBg", "freebackplistbox", -1);                // the downloaded 自由拼图背景, lavender
            Save(640, 896);
            Assert.True(Near(saved.Pixels[5 * 640 + 5], 0xE6E6F0), saved.Pixels[5 * 640 + 5].ToString("X8"));
        }

        [Fact]
        public void AddOrRemovePhotoReopensThePickerAndRebuildsEitherCollage()
        {
            PickAndStart(2);
            // With a collage already running, this button reopens the picture popup instead of
            // leaving the page.
            phone.Tap("btnmodleAddOrDelPic");
            Assert.True(((System.Windows.Controls.Primitives.Popup)phone.Find("popupSelectPic")).IsOpen);
            // x 296 is the third tile of the first row.
            phone.TapAt("SampleListBox", "296,60");                      // a third picture
            phone.Tap("btnStartPuzzle");
            Assert.Equal(3, Cells().Length);

            phone.Tap("自由拼图");
            phone.Tap("btnAddOrDelPic");
            phone.TapAt("PuzzleLsbEffect", "76,16");                      // the first one's ×
            phone.Tap("btnStartPuzzle");
            var pieces = ((Canvas)phone.Find("freeCanvas")).Children.Cast<Border>().Select(b => (WriteableBitmap)((Image)b.Child).Source).ToArray();
            Assert.Equal(2, pieces.Length);
            // After the red a.jpg is removed, the first piece's centre pixel is green, from b.jpg.
            Assert.True(Near(pieces[0].Pixels[pieces[0].PixelHeight / 2 * pieces[0].PixelWidth + pieces[0].PixelWidth / 2], 0x00FF00));   // the green one comes first now
        }

        [Fact]
        public void TheLongSpliceOpensWithADownloadedFrameAfterAModeSwitch()
        {
            DownloadPuzzleMaterials();
            PickAndStart(3);
            phone.Tap("图片拼接");
            // The downloaded splice frame is chosen before the mode switch; after switching away
            // and back, the splice canvas still holds all three pictures and the save has the
            // expected size.
            Choose("btnSpliceSelectBg", "splicebackplistbox", -1);
            phone.Tap("自由拼图");
            phone.Tap("图片拼接");
            Assert.Equal(3, ((Canvas)phone.Find("splicecanvas")).Children.Count);
            Save(512, 1520);
        }

        /// <summary>
        /// Compares the blue, green and red bytes (shifts 0, 8, 16) and ignores alpha; each must
        /// differ by less than 8. Example: 0xFFF2EAC9 against 0xF0ECC8 differs by 2, 2 and 1, so it
        /// is near.
        /// </summary>
        static bool Near(int argb, int rgb) { return new[] { 0, 8, 16 }.All(s => Math.Abs((argb >> s & 0xFF) - (rgb >> s & 0xFF)) < 8); }

        [Fact]
        public void ReplacingACellTakesTheChosenPicture()
        {
            PickAndStart(2);
            // Written to the top pictures folder, not to an album, and picked directly.
            string yellow = Picture(null, "y.jpg", 840, 630, unchecked((int)0xFFFFFF00));
            phone.TapAt("modelcanvas", "200,100");
            phone.Tap("btnReplacePic");
            phone.Pick(yellow);
            // The 840x630 picture ends up in the cell at 420x315, half of each side.
            Assert.Equal(new[] { 420, 315 }, new[] { CellBitmap(Cells()[0]).PixelWidth, CellBitmap(Cells()[0]).PixelHeight });
        }

        [Fact]
        public void FreeCollagePlacesThePhotosByItsLayoutAndSaves()
        {
            PickAndStart(2);
            phone.Tap("自由拼图");
            var pieces = ((Canvas)phone.Find("freeCanvas")).Children.Cast<Border>().ToArray();
            Assert.Equal(2, pieces.Length);
            // Every piece is wider than 100 points and has its top-left inside the 480x672 canvas.
            Assert.All(pieces, p => Assert.True(p.Width > 100 && Canvas.GetLeft(p) < 480 && Canvas.GetTop(p) < 672));
            phone.Tap("btnNext");

            // the top photo (green) is dragged 80 points towards the middle, then double-tapped: it doubles about its centre
            pieces = ((Canvas)phone.Find("freeCanvas")).Children.Cast<Border>().ToArray();
            // Pieces are read again after btnNext, and the second child is the one moved.
            Border moved = pieces[1];
            double w = moved.Width, h = moved.Height, left0 = Canvas.GetLeft(pieces[0]), top0 = Canvas.GetTop(pieces[0]);
            Point c = new Point(Canvas.GetLeft(moved) + w / 2, Canvas.GetTop(moved) + h / 2);
            // Distance from the piece's centre to the canvas middle (240,336); Max keeps it at 1
            // or more so the division below cannot be by zero.
            double d = Math.Max(1, Math.Sqrt((240 - c.X) * (240 - c.X) + (336 - c.Y) * (336 - c.Y)));
            // Moves 80 points along the unit vector towards the middle: a centre at (100,336)
            // gives d = 140 and a target of (180,336).
            Point to = new Point(c.X + (240 - c.X) / d * 80, c.Y + (336 - c.Y) / d * 80);
            Func<double, double, string> at = (x, y) => FormattableString.Invariant($"{x},{y}");
            Func<double[], double[]> round = values => values.Select(v => Math.Round(v, 3)).ToArray();
            // The drag passes through the midpoint, so the move comes in two steps.
            phone.Drag("freeCanvas", at(c.X, c.Y), at((c.X + to.X) / 2, (c.Y + to.Y) / 2), at(to.X, to.Y));
            // The moved piece's top-left must follow the centre exactly while the other piece
            // stays where it was; values are rounded to three decimals before comparing.
            Assert.Equal(round(new[] { to.X - w / 2, to.Y - h / 2, left0, top0 }), round(new[] { Canvas.GetLeft(moved), Canvas.GetTop(moved), Canvas.GetLeft(pieces[0]), Canvas.GetTop(pieces[0]) }));
            phone.DoubleTap("freeCanvas", at(to.X, to.Y));
            // Width and height double while the centre stays at the target, so the top-left
            // becomes to minus the original w and h.
            Assert.Equal(round(new[] { 2 * w, 2 * h, to.X - w, to.Y - h }), round(new[] { moved.Width, moved.Height, Canvas.GetLeft(moved), Canvas.GetTop(moved) }));
            Save(640, 896);
            // near its corner towards the middle: inside the moved, doubled photo, outside where it was before either
            double turn = ((System.Windows.Media.CompositeTransform)moved.RenderTransform).Rotation * Math.PI / 180;
            // The signs are the move direction projected on the turned x axis (cos, sin) and y
            // axis (-sin, cos); 0.85 of w and h lies inside the doubled half-sizes of w and h.
            double along = Math.Sign((to.X - c.X) * Math.Cos(turn) + (to.Y - c.Y) * Math.Sin(turn)) * 0.85 * w;
            double across = Math.Sign((c.X - to.X) * Math.Sin(turn) + (to.Y - c.Y) * Math.Cos(turn)) * 0.85 * h;
            Point corner = new Point(to.X + along * Math.Cos(turn) - across * Math.Sin(turn), to.Y + along * Math.Sin(turn) + across * Math.Cos(turn));
            // Canvas points map to saved pixels by dividing by 0.75 (480 to 640, 672 to 896); for
            // example canvas (240,336) becomes pixel (320,448).
            Assert.True(Near(saved.Pixels[(int)(corner.Y / 0.75) * 640 + (int)(corner.X / 0.75)], 0x00FF00));
        }

        [Fact]
        public void LongSpliceStacksThePhotosAndSaves()
        {
            PickAndStart(3);
            phone.Tap("图片拼接");
            var photos = ((Canvas)phone.Find("splicecanvas")).Children.Cast<Image>().ToArray();
            Assert.Equal(3, photos.Length);
            // Photos may touch but must not overlap, so each top is at least the previous bottom.
            Assert.True(Canvas.GetTop(photos[1]) >= Canvas.GetTop(photos[0]) + photos[0].Height);
            // 480 wide: 360 + 640 + 480 high, 8 between, plus the frame's 16
            Save(496, 360 + 640 + 480 + 16 + 16);
        }

        [Fact]
        public void TooLongAPictureIsRefusedAndOnePictureDoesNotStart()
        {
            Start();
            // A 100x400 picture is four times as tall as it is wide.
            Picture("Sample Pictures", "strip.jpg", 100, 400, unchecked((int)0xFF808080));
            phone.Tap("BtnPuzzle");
            phone.TapAt("SampleListBox", "60,60");
            // The refusal is shown as a message box, which appears in the phone's output text.
            Assert.Contains("message box: 该图片长宽比不符合拼图要求", phone.Out.ToString());
            Assert.Empty(((ListBox)phone.Find("PuzzleLsbEffect")).Items);
            Picture("Sample Pictures", "ok.jpg", 100, 100, unchecked((int)0xFF808080));
            // A new picture was written while on the picker, so the page is left and opened again
            // before the second tile (x 178) is tapped.
            phone.Back();
            phone.Tap("BtnPuzzle");
            phone.TapAt("SampleListBox", "178,60");
            phone.Tap("btnStartPuzzle");
            // With only one picture chosen, starting leaves the popup open and puts no cells on
            // the canvas.
            Assert.True(((System.Windows.Controls.Primitives.Popup)phone.Find("popupSelectPic")).IsOpen);
            Assert.Empty(Cells());
        }
    }
}
