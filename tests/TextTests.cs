// The text tool (TextPage, WordsEdit, CSBubble) driven through the shell from the hub, on a grey picture made here.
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
    public class TextTests
    {
        /// <summary>
        /// Makes an 800x600 mid-grey JPEG, opens it in the hub and goes to the text tool, so each
        /// test starts from the same photo.
        /// </summary>
        static ShellPhone OpenTextPage()
        {
            var wb = new WriteableBitmap(800, 600);
            // 0x80 is 128 in each channel; the checks below accept 120–136 for grey to allow for
            // JPEG changes.
            Array.Fill(wb.Pixels, unchecked((int)0xFF808080));
            string file = Path.Combine(Path.GetTempPath(), "text-page.jpg");
            using (var f = File.Create(file)) wb.SaveJpeg(f, 800, 600, 0, 95);
            ShellPhone phone = AppStartTests.StartApp();
            phone.Answers.Clear();
            App.materialList.Clear();
            phone.Tap("BtnBeautify");
            phone.Pick(file);
            phone.Tap("文字");
            Assert.IsType<TextPage>(phone.Page);
            return phone;
        }

        static void AddWords(ShellPhone phone, string words)
        {
            // On TextPage this tap opens the input popup for the words.
            phone.Tap("文字");
            phone.Type("InputBox", words);
            phone.Tap("应用");
        }

        /// <summary>
        /// Shift 16 gives red, 8 green and 0 blue; shift binds tighter than &amp;, so the shifted
        /// value is masked.
        /// </summary>
        static int Ch(int c, int shift) { return c >> shift & 0xFF; }
        /// <summary>
        /// Pixels are stored row by row, so (x, y) is at y*width + x.
        /// </summary>
        static int At(WriteableBitmap b, int x, int y) { return b.Pixels[y * b.PixelWidth + x]; }
        static int Count(WriteableBitmap b, Func<int, int, int, bool> test) { return b.Pixels.Count(c => test(Ch(c, 16), Ch(c, 8), Ch(c, 0))); }
        /// <summary>
        /// Below 90 in every channel is clear of both the grey photo and white or yellow words.
        /// </summary>
        static bool Dark(int r, int g, int b) { return r < 90 && g < 90 && b < 90; }

        [Fact]
        public void ABubbleWithTheWordsIsDrawnWhereItWasMovedAsOneUndoStep()
        {
            ShellPhone phone = OpenTextPage();
            AddWords(phone, "hello");
            phone.Tap("气泡");
            phone.TapAt("LsbHuiHuaQiPao", "132,44");                               // qipao1.mtqp: white 200x120, black words
            Assert.Equal(Visibility.Visible, phone.Find("BubbleImage").Visibility);
            Assert.Equal(Visibility.Collapsed, phone.Find("ShowWordsBlock").Visibility);
            // The 800-wide photo is shown 480 wide, so a screen move is scaled by 800/480: 80
            // becomes 133.
            phone.Drag("BubbleImage", "100,60", "20,0");                            // 80,60 up-left on screen: 133,100 in the photo

            phone.Tap("应用");
            Assert.IsType<PritavoFramePage>(phone.Page);
            WriteableBitmap main = App.mainEditor.MainBitmap;
            // Both points were grey before and are white after, so the bubble was drawn there.
            Assert.All(new[] { At(main, 75, 88), At(main, 460, 312) }, c => Assert.True(Ch(c, 16) > 240 && Ch(c, 0) > 240));
            Assert.InRange(Ch(At(main, 600, 450), 8), 120, 136);
            Assert.InRange(Ch(At(main, 60, 200), 8), 120, 136);
            var words = new WriteableBitmap(300, 150);
            // Copies a 300x150 window starting at (117, 125); each row starts at (125 + y)*800 +
            // 117 in the 800-wide main image.
            for (int y = 0; y < 150; y++) Array.Copy(main.Pixels, (125 + y) * 800 + 117, words.Pixels, y * 300, 300);
            Assert.InRange(Count(words, Dark), 300, 30000);                          // black words inside the bubble
            // Applying the bubble adds the second snapshot after the picked photo.
            Assert.Equal("UndoList/MainUndo/Pritavo_Phon_2.jpg", App.mainEditor.UndoListPic);

            phone.Tap("BtnMainPageUndo");
            // Undo brings the grey back where the bubble was.
            Assert.InRange(Ch(At(App.mainEditor.MainBitmap, 75, 88), 16), 120, 136);
        }

        [Fact]
        public void ColourBoldAndShadowAreDrawnIntoThePhoto()
        {
            ShellPhone phone = OpenTextPage();
            AddWords(phone, "hello");
            phone.Tap("样式");
            phone.Drag("ColorBorder", "262,20", "263,20");                          // 17th colour: yellow
            phone.Tap("BtnBold");
            phone.Tap("BtnShadow");
            Assert.Equal(Visibility.Visible, phone.Find("ShadowWordsBlock").Visibility);
            phone.Tap("应用");
            WriteableBitmap styled = App.mainEditor.MainBitmap;
            // Yellow pixels, strong red and green with little blue, are counted as the ink of the
            // styled words.
            int ink = Count(styled, (r, g, b) => r > 200 && g > 200 && b < 80);
            // Dark pixels here can only come from the shadow, since plain words leave none.
            Assert.InRange(Count(styled, Dark), 200, 20000);

            // the same words without style, for comparison
            phone.Tap("BtnMainPageUndo");
            // The first tap reopens the text tool from the hub; AddWords taps again to open the
            // input popup.
            phone.Tap("文字");
            AddWords(phone, "hello");
            phone.Tap("应用");
            WriteableBitmap plain = App.mainEditor.MainBitmap;
            Assert.Equal(0, Count(plain, Dark));
            // Plain words are drawn white, so their ink is counted as near-white pixels and must
            // be less than the bold yellow ink by a factor of 1.2.
            Assert.True(ink > 1.2 * Count(plain, (r, g, b) => r > 200 && g > 200 && b > 200), "bold words have more ink");
        }

        [Fact]
        public void EmptyWordsAndMoreThan140CharactersAreRefused()
        {
            ShellPhone phone = OpenTextPage();
            // The OK answer closes the warning box this test expects.
            phone.Answers.Enqueue(MessageBoxResult.OK);
            phone.Tap("文字");
            // The box holds only its hint text, which counts as no words.
            phone.Tap("应用");                                                       // the hint text only
            Assert.Contains("message box: 你没有输入任何文字！", phone.Out.ToString());
            Assert.True(((System.Windows.Controls.Primitives.Popup)phone.Find("PopUpAddWords")).IsOpen);

            phone.Answers.Enqueue(MessageBoxResult.OK);
            phone.Type("InputBox", new string('a', 141));
            // The counter shows 140 minus the length, so 141 characters give -1.
            Assert.Equal("-1/140", ((TextBlock)phone.Find("CharTextBlock")).Text);
            phone.Tap("应用");
            Assert.Contains("message box: 超出字数限制", phone.Out.ToString());
            var box = (TextBox)phone.Find("InputBox");
            // The refusal selects the characters past the limit: one character starting at index
            // 140.
            Assert.Equal(new[] { 140, 1 }, new[] { box.SelectionStart, box.SelectionLength });

            // Exactly 140 characters is within the limit and is accepted.
            phone.Type("InputBox", new string('a', 140));
            phone.Tap("应用");
            Assert.False(((System.Windows.Controls.Primitives.Popup)phone.Find("PopUpAddWords")).IsOpen);
            Assert.Equal(Visibility.Visible, phone.Find("ShowWordsBlock").Visibility);
        }
    }
}
