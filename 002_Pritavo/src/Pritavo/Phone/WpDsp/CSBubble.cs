/*
 * Loads a chat bubble definition from a binary file, either packaged with the title or kept in
 * isolated storage, and works out how many lines a text needs to fit the bubble's text area.
 * ReadBubbleFile opens the stream and checks a minimum length. It then reads the text rectangle,
 * the text colour and the trailing image from fixed offsets, and closes the stream once it has
 * been opened. Each reader seeks from the start of the stream, so the three can run in any order.
 * Recycle is static and does not use loaded state: callers pass measured text sizes and get back a
 * line count plus a zoom factor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Color = System.Windows.Media.Color;


namespace Pritavo.Phone.WpDsp
{
    /// <summary>
    /// 气泡类
    /// </summary>
    public class CSBubble
    {
        /// <summary>
        /// 气泡文字间隔
        /// </summary>
        private const int LINE_DISTANCE = 5;

        /// <summary>
        /// Opaque black until ReadBubbleFile replaces it; colours read from the file are always
        /// made fully opaque as well.
        /// </summary>
        private Color _wordsColor = Color.FromArgb(0xFF, 0, 0, 0);                  //文字颜色
        public Color WordsColor
        {
            get { return _wordsColor; }
        }

        /// <summary>
        /// Empty until ReadBubbleFile succeeds; X and Y are the left and top values from the file,
        /// and the size is right minus left and bottom minus top.
        /// </summary>
        private Rect _wordsRect = new Rect(0, 0, 0, 0);                             //文字范围
        public Rect WordsRect
        {
            get { return _wordsRect; }
        }

        /// <summary>
        /// Bold, shadow and the text string are only stored here; nothing in this class reads them.
        /// </summary>
        private bool _isBold;                                                       //加粗
        public bool IsBold
        {
            get { return _isBold; }
            set { _isBold = value; }
        }

        private bool _isShadow;                                                     //阴影
        public bool IsShadow
        {
            get { return _isShadow; }
            set { _isShadow = value; }
        }

        /// <summary>
        /// 气泡里的文字
        /// </summary>
        private string _textString = "";
        public string TextString
        {
            get { return _textString; }
            set { _textString = value; }
        }

        /// <summary>
        /// 气泡的图
        /// </summary>
        private BitmapImage _bubbleImage;
        public BitmapImage BubbleImage
        {
            get { return _bubbleImage; }
        }

        /// <summary>
        /// 从气泡文件中读取信息
        /// </summary>
        /// <param name="path">气泡文件路径</param>
        /// <param name="blocal">true - 游戏自带的；false - 应用程序自己目录下的</param>
        /// <returns>true - 成功；false - 失败</returns>
        public bool ReadBubbleFile(string path, bool blocal = true)
        {
            // Null or empty paths fail before any stream is opened.
            if ((null == path) || (path.Length <= 0))
                return false;

            Stream stream = null;
            // blocal selects the packaged title content; otherwise the path is looked up in the
            // app's isolated store, whose helper returns null for a missing file.
            if (blocal)
                stream = TitleContainer.OpenStream(path);                           //自带气泡
            else
                stream = DirAndFile.OpenFile_Isolated(path, FileMode.Open, FileAccess.Read);   //非自带气泡

            if (null == stream)
                return false;
            // A length above 0x180 guarantees that the image read starting at 0x17F gets at least
            // two bytes and that all the header fields read below lie inside the stream.
            if (stream.Length <= 0x180)
            {
                stream.Close();
                return false;                                                       //文件至少要超出气泡图数据的起始位置
            }

            // Fields are assigned one after another, so an exception in a later reader leaves the
            // earlier fields already updated; finally still closes the stream, and the exception
            // reaches the caller.
            try
            {
                _wordsRect = GetWordsRect(stream);
                _wordsColor = GetWordsColor(stream);
                _bubbleImage = GetBubbleImage(stream);
            }
            finally
            {
                stream.Close();
            }

            return true;
        }

        /// <summary>
        /// 循环递归计算文本内容，使之能放入气泡里
        /// </summary>
        /// <param name="maxWidth">气泡框的宽</param>
        /// <param name="maxHeight">气泡框的高</param>
        /// <param name="sumWidth">文本的总和宽</param>
        /// <param name="numHeight">文本内容分几段</param>
        /// <param name="WordCount">文本总字数</param>
        /// <param name="wordsHeight">文字的高</param>
        /// <param name="zoom">返回缩放比例值</param>
        public static int Recycle(double maxWidth, double maxHeight, double sumWidth, int numHeight, int WordCount, double wordsHeight, ref double zoom)
        {
            // Total height of numHeight lines: each line plus LINE_DISTANCE, with one extra gap;
            // for example, 4 lines of height 20 give 4*25+5 = 105.
            double height = ((wordsHeight + LINE_DISTANCE) * numHeight) + LINE_DISTANCE;    //文本的真实高度

            double width = sumWidth;
            int wordCount = WordCount;
            // Per-line width and per-line word count for the current guess; the word count uses
            // integer division.
            width = width / numHeight;
            wordCount = wordCount / numHeight;
            // Once a line would be narrower than one unit or hold no word, splitting further is
            // pointless, so the previous count is returned (never below 1) and zoom keeps its last
            // value.
            if (((int)width == 0) || (wordCount == 0))
            {
                if (numHeight - 1 < 1) numHeight = 2;
                return numHeight - 1;
            }

            // Scales to whichever box dimension is tighter. Example with maxWidth 200, maxHeight
            // 100, sumWidth 600 and wordsHeight 20: the width and height ratios are 0.33 vs 3.33
            // for 1 line, 0.67 vs 1.82 for 2 lines and 1 vs 1.25 for 3 lines, all bound by width.
            // At 4 lines they are 1.33 vs 0.95, so zoom becomes 0.952 and width becomes 142.9.
            if ((maxWidth / width) > (maxHeight / height))        //如果锁定高度，则: 排除横向超过。
            {
                zoom = (maxHeight / height);
                height = maxHeight;
                width = width * zoom;
            }
            else                                                 //如果锁定横宽，则: 排除纵向超过。
            {
                zoom = (maxWidth / width);
                width = maxWidth;
                height = height * zoom;
            }

            // Only the height-bound branch can leave horizontal room; the width-bound branch sets
            // width to maxWidth, so it always goes on to try another line. In the example this
            // returns 4.
            if ((maxWidth - width) > 0)
                return numHeight;

            numHeight += 1;                                      //文本的分段应该 + 1

            // Each extra line costs one recursion level; the calls stop once the per-line width
            // falls below 1, the per-line word count reaches 0, or horizontal room appears.
            return Recycle(maxWidth, maxHeight, sumWidth, numHeight, WordCount, wordsHeight, ref zoom);   //再待续检索，看看本段文本的行数，是否合适                
        }

        /// <summary>
        /// 读取气泡文件里的气泡文字区域范围
        /// </summary>
        /// <param name="stream">气泡文件流</param>
        /// <returns>气泡文字区域范围</returns>
        private static Rect GetWordsRect(Stream stream)
        {
            // Left and top are read as consecutive 32-bit unsigned values at 0xBB and 0xBF. After
            // skipping 0x10 bytes, right and bottom follow at 0xD3 and 0xD7. BitConverter decodes
            // them in the platform's byte order.
            stream.Seek(0xBB, SeekOrigin.Begin);
            byte[] textleft = new byte[4];
            byte[] textright = new byte[4];
            byte[] texttop = new byte[4];
            byte[] textbottom = new byte[4];
            stream.Read(textleft, 0, 4);
            stream.Read(texttop, 0, 4);
            stream.Seek(0x10, SeekOrigin.Current);
            stream.Read(textright, 0, 4);
            stream.Read(textbottom, 0, 4);
            Rect rectWorded = new Rect(0, 0, 0, 0);
            rectWorded.X = (double)BitConverter.ToUInt32(textleft, 0);
            rectWorded.Y = (double)BitConverter.ToUInt32(texttop, 0);
            // Size comes from edge differences; for example, left 10 and right 110 give a width of
            // 100.
            rectWorded.Width = (double)BitConverter.ToUInt32(textright, 0) - rectWorded.X;
            rectWorded.Height = (double)BitConverter.ToUInt32(textbottom, 0) - rectWorded.Y;
            return rectWorded;
        }

        /// <summary>
        /// 读取气泡文件里的气泡文字颜色
        /// </summary>
        /// <param name="stream">气泡文件流</param>
        /// <returns>气泡文字颜色</returns>
        private static Color GetWordsColor(Stream stream)
        {
            stream.Seek(0xdc, SeekOrigin.Begin);
            byte[] textcolor = new byte[4];
            stream.Read(textcolor, 0, 4);
            // The first three bytes at 0xDC become red, green and blue; the fourth is read but
            // unused, and alpha is fixed at fully opaque.
            return Color.FromArgb(0xFF, textcolor[0], textcolor[1], textcolor[2]);
        }

        /// <summary>
        /// 读取气泡文件里的气泡图
        /// </summary>
        /// <param name="stream">气泡文件流</param>
        /// <returns>二进制的气泡图</returns>
        private static BitmapImage GetBubbleImage(Stream stream)
        {
            stream.Seek(0x17F, SeekOrigin.Begin);                               //读取气泡全图
            // Everything from 0x17F to the end of the stream is treated as encoded image data and
            // decoded by SetSource from an in-memory copy.
            byte[] imagebuffer = new byte[stream.Length - 0x17F];
            stream.Read(imagebuffer, 0, imagebuffer.Length);
            MemoryStream memStream = new MemoryStream(imagebuffer, 0, imagebuffer.Length);
            BitmapImage bubbleImage = new BitmapImage();
            bubbleImage.SetSource(memStream);
            memStream.Close();

            return bubbleImage;
        }
    }
}
