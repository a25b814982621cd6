/*
 * Lets the user put a caption on the current photo, either as plain text or inside a speech-bubble
 * graphic, and then draws it into the editor's main bitmap. Text typed in the popup input box is
 * taken by ItemWords_Apply_Click. It is then laid out either by UpdateWord as plain text or by
 * UpdateBubble, which renders the bubble and its fitted text into one bitmap. Drag, pinch and the
 * corner tip handle all change shared CompositeTransforms. The shared values wordsMidPoint, rotate
 * and MaxScale keep the text, its shadow, the bubble and the tip aligned. Whether
 * draggedControlWords or draggedBubble is set decides whether later restyling, gestures and the
 * final ApplyWords act on plain text or on the bubble.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using pritavo.CommonCs;
using pritavo.EditingLayer;
using System.IO;
using System.IO.IsolatedStorage;
using Pritavo.Phone.WpDsp;
using Pritavo.Phone.WpDsp.Utils;

namespace pritavo
{
    /// <summary>
    /// 单个图片的编辑
    /// </summary>
    public partial class TextPage : PhoneApplicationPage
    {

        /// <summary>
        /// Holds the currently loaded bubble. After ReadBubbleFile succeeds, its BubbleImage,
        /// WordsRect and WordsColor drive every bubble layout and render in UpdateBubble and
        /// ApplyWords.
        /// </summary>
        CSBubble _csBubble = new CSBubble();                      //气泡文字生成类
        /// <summary>
        /// Backing list for LsbHuiHuaQiPao. The built-in bubbles are added first and stored
        /// materials after them, so index 0 is always the first built-in entry, which the selection
        /// handler treats as plain text without a bubble.
        /// </summary>
        List<CommonCs.Item> m_HuiHuaQiPaoList = new List<CommonCs.Item>();  //对话气泡List

        //内置气泡

        private string[] QIPAOTLST_IMAGE_URIS = new string[11];       //气泡缩略图



        /// <summary>
        /// Written by FreshBorderColor each time a color is picked from the strip.
        /// </summary>
        Color curColor = new Color();                               //当前选择的颜色


        /// <summary>
        /// Center of the text block or bubble in GridMidImage coordinates. Drags clamp it to
        /// MaxRect, and UpdateWord and UpdateBubble re-center their transforms on it, so the
        /// caption keeps its place when its size changes.
        /// </summary>
        Point wordsMidPoint = new Point();                          //文字的旋转中心
        private string _Words = "";                                 //保存文字
        /// <summary>
        /// The counter and Apply both check against this limit: more characters can be typed, but
        /// Apply refuses them.
        /// </summary>
        private int MaxCount = 140;                                 //最多输入140个字


        private bool boldFlag = false;                             //文字加粗标志
        private bool shadowFlag = false;                           //文字阴影标志
        /// <summary>
        /// True while the input popup is open for entry. In that state Apply takes the text instead
        /// of committing it, and the bubble and style panels refuse to open.
        /// </summary>
        private bool isAddStatus = false;                          //是否是已经加了文字
        /// <summary>
        /// Set once text has been applied; the tip handle is shown again after gestures only when
        /// this is true.
        /// </summary>
        private bool isHasWords = false;                           //如果目前没有文字，只能注入addWords事件


        /// <summary>
        /// Angle from wordsMidPoint to the caption's unrotated bottom-right corner, from
        /// MathUtils.MouseRotate. Subtracting it from the angle to the dragged tip gives the
        /// rotation to apply, so a tip resting at that corner yields no extra rotation.
        /// </summary>
        double rotate;                          //文字或者气泡旋转的初始角度
        /// <summary>
        /// Rotation and ScaleX captured in gestures_PinchStarted; pinch deltas are applied relative
        /// to them.
        /// </summary>
        double initialAngle = 0;
        double initialScale = 0;


        /// <summary>
        /// Upper bound on the transform scale of the text or bubble. UpdateWord and UpdateBubble
        /// recompute it, and pinches and tip drags enforce it.
        /// </summary>
        double MaxScale = 1;
        const double MAXSCALECONTROLWIDTH = 650;
        const double MAXSCALECONTROLHEIGHT = 650;
        /// <summary>
        /// Displayed image rectangle inside GridMidImage, set on load. Drags clamp wordsMidPoint to
        /// it so the caption's center cannot leave the photo.
        /// </summary>
        Rect MaxRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// UpdateWord sets draggedControlWords and clears draggedBubble, and UpdateBubble does the
        /// reverse, so these two fields mark text mode or bubble mode for styling, gestures and
        /// ApplyWords. draggedControlTip is set only when a drag starts on the tip handle.
        /// </summary>
        CompositeTransform draggedControlWords = null;
        CompositeTransform draggedControlTip = null;
        CompositeTransform draggedBubble = null;

        /// <summary>
        /// Raw text as typed, without the line breaks StringAddEnter adds; UpdateBubble re-wraps it
        /// to the bubble's width.
        /// </summary>
        string tempSaveInputText = "";

        CommonCs.Item tempItem = null;
        const double MAXTEXTBLOCKSCALELIMIT = 17.0;//限制为最初pixelWidth的17倍
        /// <summary>
        /// Input length seen at the previous TextChanged, used to spot a jump of more than 50
        /// characters.
        /// </summary>
        int preTextLength;

        /// <summary>
        /// The bubble and style buttons start disabled; ItemWords_Apply_Click and the back handler
        /// enable them once text exists.
        /// </summary>
        public TextPage()
        {
            InitializeComponent();
            InitHuiHuaQiPaoData();
            if (ItemWords_Bubble != null)
            {
                this.ItemWords_Bubble.IsEnable = false;
            }
            if (ItemWords_Style != null)
            {
                this.ItemWords_Style.IsEnable = false;
            }
        }

        #region 初始化
        //气泡数据
        void InitHuiHuaQiPaoData()
        {
            // Builds the 11 built-in base paths without an extension; InitHuiHuaQiPaoLsb appends
            // ".png" for the thumbnail and ".mtqp" for the bubble data.
            for (int i = 0; i < 11; i++)
            {
                QIPAOTLST_IMAGE_URIS[i] = string.Format("/SuCai/Words/qipao{0}", i);
            }
        }

        //气泡点击响应 
        private void LsbEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Ignores deselection and changes that leave nothing selected (SelectedIndex -1).
            if (e.Equals(null) || e.AddedItems.Count == 0 || LsbHuiHuaQiPao.SelectedIndex == -1)
            {
                return;
            }
            tempItem = e.AddedItems[0] as CommonCs.Item;
            // Any index other than 0 loads that bubble's data and, if the read succeeds, lays the
            // text into it as a new bubble. Index 0 means no bubble: existing text is laid out
            // again as plain text by UpdateWord, which also hides the bubble.
            if (LsbHuiHuaQiPao.SelectedIndex != 0)
            {
                // On a failed read, the current bubble and text stay as they were.
                if (!_csBubble.ReadBubbleFile(tempItem.OriginalData, tempItem.IsIsolatedStorageFile))
                {
                    return;
                }
                UpdateBubble(true);
            }
            else
            {
                if (ShowWordsBlock.Text.Length > 0)
                {
                    UpdateWord();
                }
            }
        }
        /// <summary>
        /// Sizes ImgWordWnd to ShowBitmap's pixel size and centers it in GridMidImage; MaxRect
        /// records that placement. Example: a 480x600 bitmap in a 480x700 grid gives MaxRect (0,
        /// 50, 480, 600). The bubble list is rebuilt on every load.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ImgWordWnd != null && App.mainEditor.ShowBitmap != null)
            {
                WordsEdit.Instance.ClientSize = new Size(GridMidImage.ActualWidth, GridMidImage.ActualHeight);
                this.ImgWordWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                this.ImgWordWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
                this.ImgWordWnd.Source = App.mainEditor.ShowBitmap;
                MaxRect.X = (GridMidImage.ActualWidth - this.ImgWordWnd.Width) / 2.0;
                MaxRect.Y = (GridMidImage.ActualHeight - this.ImgWordWnd.Height) / 2.0;
                MaxRect.Width = this.ImgWordWnd.Width;
                MaxRect.Height = this.ImgWordWnd.Height;
            }
            this.GridWordStyle.Visibility = Visibility.Collapsed;
            this.gridFloatTip.Visibility = Visibility.Collapsed;
            InitHuiHuaQiPaoLsb();
        }

        /// <summary>
        /// 初始化气泡Lsb
        /// </summary>
        private void InitHuiHuaQiPaoLsb()
        {
            // Cleared first so that a repeated Loaded does not append the entries twice.
            m_HuiHuaQiPaoList.Clear();
            #region 
            foreach (string item in QIPAOTLST_IMAGE_URIS)
            {
                // Example: the base path "/SuCai/Words/qipao3" gives the thumbnail
                // "/SuCai/Words/qipao3.png", loaded as a relative resource with background
                // creation. It also gives the data path "SuCai/Words/qipao3.mtqp", with the
                // leading slash dropped by Substring.
                string tempThumUrl = item + ".png";
                BitmapImage thumIamge = new BitmapImage(new Uri(tempThumUrl, UriKind.Relative));
                thumIamge.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                string path = item.Substring(1, item.Length - 1) + ".mtqp";
                // Built-in entries pass true as the last constructor argument; the stored
                // materials added below pass false.
                Item tempItem = new Item(thumIamge, path, null, null, 0, true);
                m_HuiHuaQiPaoList.Add(tempItem);
            }
            #endregion

            // Adds the materials of category "1003" from App.materialList. Each thumbnail is
            // decoded from its isolated-storage stream inside the using block, before the stream
            // is closed.
            IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var item in App.materialList)
            {
                if (item.MaterialCategoryID != "1003")//气泡文件
                {
                    continue;
                }
                using (IsolatedStorageFileStream ThumbnailStream = new IsolatedStorageFileStream(item.ThumbnailPath, FileMode.Open, myIsolatedStorage))
                {
                    BitmapImage iamge = new BitmapImage();
                    iamge.SetSource(ThumbnailStream);
                    Item tempItem = new Item(iamge, item.MTQP, null, null, 0, false);
                    m_HuiHuaQiPaoList.Add(tempItem);
                }
            }
            this.LsbHuiHuaQiPao.ItemsSource = m_HuiHuaQiPaoList;
            // Selects the first entry, the plain-text one, when the list has any items.
            if (m_HuiHuaQiPaoList.Count > 0)
            {
                this.LsbHuiHuaQiPao.SelectedIndex = 0;
            }
        }

        #endregion
        #region 主菜单的作用
        //返回
        private void BtnTextBack_Click(object sender, RoutedEventArgs e)
        {
            // Leaves without drawing anything onto the main bitmap. When there is no back entry,
            // it navigates to the frame page with Param1=OK instead.
            if (NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                string uriStr = string.Format("/PritavoFramePage.xaml?Param1={0}", "OK");
                this.NavigationService.Navigate(new Uri(uriStr, UriKind.Relative));
            }
        }
        /// <summary>
        /// 按输入框中显示的换行位置插入回车
        /// </summary>
        /// <returns>新的字符串</returns>

        string StringAddEnter()
        {
            // Texts of 0 or 1 characters are returned unchanged. Otherwise each character's layout
            // rectangle in InputBox is compared with the previous one. A change in Y means the box
            // wrapped there, so "\r" is inserted. Example: "abcdef" shown as "abc" over "def"
            // becomes "abc\rdef", so ShowWordsBlock breaks its lines where the input box did.
            if (this.InputBox.Text.Length <= 1)
            {
                return this.InputBox.Text;
            }
            Rect lastRect = new Rect();
            Rect currentRect = new Rect();
            string newStrTemp = "";
            for (int i = 0; i < this.InputBox.Text.Length; i++)
            {
                if (i == 0)
                {
                    lastRect = this.InputBox.GetRectFromCharacterIndex(0);
                    newStrTemp = newStrTemp.Insert(newStrTemp.Length, new string(this.InputBox.Text[i], 1));
                }
                else
                {

                    currentRect = (this.InputBox.GetRectFromCharacterIndex(i));
                    // The 0.01 tolerance treats tiny floating differences as the same line.
                    if (Math.Abs(currentRect.Y - lastRect.Y) < 0.01)//如果纵坐标和上一个字相等，说明在同一行里，不用添加回车
                    {
                    }
                    else
                    {
                        // An explicit '\r' already starts the new line, and adding another would
                        // leave an empty line.
                        if (this.InputBox.Text[i - 1] != '\r')
                        {
                            newStrTemp = newStrTemp.Insert(newStrTemp.Length, "\r");
                        }
                    }
                    newStrTemp = newStrTemp.Insert(newStrTemp.Length, new string(this.InputBox.Text[i], 1));
                    lastRect = currentRect;
                }
            }
            return newStrTemp;
        }

        #endregion
        #region 文字菜单事件
        //加粗
        private void BtnBold_Click(object sender, RoutedEventArgs e)
        {
            //选中字体加粗， 如果字体比较粗，则取消加粗
            if (boldFlag)//如果是粗，则去掉粗
            {
                boldFlag = false;
                this.ShowWordsBlock.FontWeight = FontWeights.Normal;
            }
            else//如果不粗
            {
                boldFlag = true;
                this.ShowWordsBlock.FontWeight = FontWeights.Bold;
            }
            // The shadow copies FontWeight. In bubble mode the text is baked into BubbleImage's
            // bitmap, so both the shadow and the bubble are refreshed after the toggle.
            UpdateWordsShadow();
            if (draggedBubble != null)
            {
                UpdateBubble();

            }
        }

        /// <summary>
        /// Same refresh as for bold: UpdateWordsShadow shows or hides the on-screen shadow block,
        /// and UpdateBubble redraws the bubble bitmap with or without its baked shadow.
        /// </summary>
        private void BtnShadow_Click(object sender, RoutedEventArgs e)
        {
            //有阴影则去掉，没有则加上
            shadowFlag = !shadowFlag;
            UpdateWordsShadow();
            if (draggedBubble != null)
            {
                UpdateBubble();
            }
        }

        //阴影：文字的半透明黑色副本，向右下偏移2个像素
        private TextBlock WordsShadow(TextBlock text)
        {
            // Only text and font properties are copied. Position and transform stay unset, so
            // callers place the copy with Canvas offsets or a shifted transform. The 0x80 alpha
            // gives about half opacity.
            return new TextBlock()
            {
                Text = text.Text,
                FontSize = text.FontSize,
                FontFamily = text.FontFamily,
                FontWeight = text.FontWeight,
                TextAlignment = text.TextAlignment,
                Foreground = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0))
            };
        }

        //屏幕上的文字阴影跟随文字
        private void UpdateWordsShadow()
        {
            // Mirrors the text block's content and transform so the shadow follows every drag,
            // pinch and restyle. The 2-unit offset is added to the translation, so it does not
            // grow with ScaleX.
            this.ShadowWordsBlock.Text = this.ShowWordsBlock.Text;
            this.ShadowWordsBlock.FontSize = this.ShowWordsBlock.FontSize;
            this.ShadowWordsBlock.FontWeight = this.ShowWordsBlock.FontWeight;
            this.ShadowWordsBlock.TextAlignment = this.ShowWordsBlock.TextAlignment;
            this.ShadowCompositeTransform.CenterX = this.WordsCompositeTranform.CenterX;
            this.ShadowCompositeTransform.CenterY = this.WordsCompositeTranform.CenterY;
            this.ShadowCompositeTransform.ScaleX = this.WordsCompositeTranform.ScaleX;
            this.ShadowCompositeTransform.ScaleY = this.WordsCompositeTranform.ScaleY;
            this.ShadowCompositeTransform.Rotation = this.WordsCompositeTranform.Rotation;
            this.ShadowCompositeTransform.TranslateX = this.WordsCompositeTranform.TranslateX + 2;
            this.ShadowCompositeTransform.TranslateY = this.WordsCompositeTranform.TranslateY + 2;
            // Shown only when shadow is on and the text itself is visible. In bubble mode
            // ShowWordsBlock is collapsed, so this block hides and the shadow exists only inside
            // the bubble bitmap.
            this.ShadowWordsBlock.Visibility = shadowFlag ? this.ShowWordsBlock.Visibility : Visibility.Collapsed;
        }
        #endregion


        #region Bubble Methods

        /// <summary>
        /// Lays out and redraws the bubble, and switches the page to bubble mode. With beenNew and
        /// not bChangeWords, the bubble was just picked and is sized from its bitmap; otherwise the
        /// pending transform scale is folded into BubbleImage's size. Whenever beenNew is true, the
        /// text is reloaded from tempSaveInputText and wrapped again. The text is then fitted into
        /// the bubble's word rectangle, both are rendered into the bitmap BubbleImage shows,
        /// ShowWordsBlock is hidden, and the tip and MaxScale are updated.
        /// </summary>
        private void UpdateBubble(bool beenNew = false,bool bChangeWords = false)
        {
            double scale ;
            if (beenNew&&!bChangeWords)
            {
                //从素材库里添加气泡
                scale = this.ImgWordWnd.Width / Math.Max(1, 2 * _csBubble.BubbleImage.PixelWidth);
                double scale2 = this.ImgWordWnd.Height / Math.Max(1, 2 * _csBubble.BubbleImage.PixelHeight);
                if (scale > scale2) scale = scale2;
                this.BubbleImage.Width = _csBubble.BubbleImage.PixelWidth * scale;
                this.BubbleImage.Height = _csBubble.BubbleImage.PixelHeight * scale;
                this.ShowWordsBlock.Foreground = new SolidColorBrush(_csBubble.WordsColor);
            }
            else
            {
                //旋转改变气泡的大小
                this.BubbleImage.Width = Math.Max(1, this.BubbleImage.Width * this.BubbleCompositeTransform.ScaleX);
                this.BubbleImage.Height = Math.Max(1, this.BubbleImage.Height * this.BubbleCompositeTransform.ScaleX);
                scale = this.BubbleImage.Width / _csBubble.BubbleImage.PixelWidth;
            }
            // The scale now lives in Width and Height, so the transform is reset to avoid applying
            // it twice.
            this.BubbleCompositeTransform.ScaleX = 1;
            this.BubbleCompositeTransform.ScaleY = 1;
           
            // Converts the word rectangle from bubble-bitmap pixels to the displayed size.
            double width = _csBubble.WordsRect.Width * scale;
            double height = _csBubble.WordsRect.Height * scale;
            if (beenNew)
            {
                // Wraps at font size 22. Characters are added one by one to a measuring TextBlock.
                // When its width passes the word rectangle, "\n" is inserted before the
                // overflowing character, which then starts the next line. chars grows by one so
                // the loop still reaches the last character.
                this.ShowWordsBlock.FontSize = 22;
                this.ShowWordsBlock.Text = tempSaveInputText;
                this.ShowWordsBlock.TextAlignment = TextAlignment.Center;

                int chars = this.ShowWordsBlock.Text.Length;
                int aw = (int)this.ShowWordsBlock.ActualWidth;
                double fs = 1;
                CSBubble.Recycle(width, height, aw, 1, chars, this.ShowWordsBlock.ActualHeight, ref fs);
                TextBlock temp = new TextBlock();
                temp.FontFamily = this.ShowWordsBlock.FontFamily;
                temp.Text = "";
                temp.FontSize = this.ShowWordsBlock.FontSize;
                for (int i = 0; i < chars; i++)
                {
                    temp.Text += this.ShowWordsBlock.Text[i];
                    if (temp.ActualWidth > width)
                    {
                        this.ShowWordsBlock.Text = this.ShowWordsBlock.Text.Insert(i, "\n");
                        chars++;
                        temp.Text = "";
                    }
                }
            }

            // Scales the font uniformly so the text fits inside the word rectangle on both axes.
            // Example: an 80x40 rectangle and 160x20 of text give 0.5 and 2, so 0.5 is used and a
            // 22 font becomes 11.
            double scaleX = width / Math.Max(1, this.ShowWordsBlock.ActualWidth);
            double scaleY = height / Math.Max(1, this.ShowWordsBlock.ActualHeight);
            if (scaleX > scaleY) scaleX = scaleY;
            this.ShowWordsBlock.FontSize = Math.Max(1, this.ShowWordsBlock.FontSize * scaleX);
            // These offsets center the resized text inside the word rectangle, measured from the
            // bubble's top-left.
            double offsetX = _csBubble.WordsRect.X * scale + (width - this.ShowWordsBlock.ActualWidth) * 0.5;
            double offsetY = _csBubble.WordsRect.Y * scale + (height - this.ShowWordsBlock.ActualHeight) * 0.5;


            // Centers the bubble on wordsMidPoint and rotates it around its own center, using the
            // text's rotation so both stay aligned.
            this.BubbleCompositeTransform.CenterX = this.BubbleImage.Width / 2.0;
            this.BubbleCompositeTransform.CenterY = this.BubbleImage.Height / 2.0;
            this.BubbleCompositeTransform.TranslateX = wordsMidPoint.X - this.BubbleCompositeTransform.CenterX;
            this.BubbleCompositeTransform.TranslateY = wordsMidPoint.Y - this.BubbleCompositeTransform.CenterY;
            this.BubbleCompositeTransform.Rotation = this.WordsCompositeTranform.Rotation;
            // Places the tip handle at the bubble's bottom-right corner. rotate stores that
            // corner's unrotated angle, then CDSP.PtChangeByRotate turns the point about
            // wordsMidPoint by the current rotation.
            Point offsetBubbleWordsPt = new Point(wordsMidPoint.X + this.BubbleCompositeTransform.CenterX, wordsMidPoint.Y + this.BubbleCompositeTransform.CenterY);
            rotate = MathUtils.MouseRotate(wordsMidPoint, offsetBubbleWordsPt);
            CDSP.PtChangeByRotate(ref offsetBubbleWordsPt, wordsMidPoint.X, wordsMidPoint.Y, this.BubbleCompositeTransform.Rotation);
            this.WordTipCompositeTransform.TranslateX = offsetBubbleWordsPt.X;
            this.WordTipCompositeTransform.TranslateY = offsetBubbleWordsPt.Y;
            this.WordTipCompositeTransform.CenterX = this.TipShowFlag.ActualWidth / 2;
            this.WordTipCompositeTransform.CenterY = this.TipShowFlag.ActualHeight / 2;
            this.BubbleCompositeTransform.Rotation = this.WordsCompositeTranform.Rotation;
            this.draggedBubble = this.BubbleImage.RenderTransform as CompositeTransform;
            // The on-screen bubble is a flattened bitmap of the bubble image plus the text, and
            // the shadow when enabled, at displayed size. Any later change to color, weight,
            // shadow or scale must call this method again.
            Image bubbleBackImage = new Image()
            {
                Width = this.BubbleImage.Width,
                Height = this.BubbleImage.Height,
                Source = _csBubble.BubbleImage
            };
            Canvas gridTemp = new Canvas()
            {
                Width = this.BubbleImage.Width,
                Height = this.BubbleImage.Height,
            };
            gridTemp.Children.Add(bubbleBackImage);
            TextBlock tempText = new TextBlock();
            tempText.Text = this.ShowWordsBlock.Text;
            tempText.FontSize = this.ShowWordsBlock.FontSize;
            tempText.FontFamily = this.ShowWordsBlock.FontFamily;
            tempText.TextAlignment = TextAlignment.Center;
            tempText.Foreground = this.ShowWordsBlock.Foreground;
            tempText.FontWeight = this.ShowWordsBlock.FontWeight;
            this.ColorShowBorder.Background = ShowWordsBlock.Foreground;
            Canvas.SetLeft(tempText, offsetX);
            Canvas.SetTop(tempText, offsetY);
            if (shadowFlag)
            {
                TextBlock shadowText = WordsShadow(tempText);
                Canvas.SetLeft(shadowText, offsetX + 2);
                Canvas.SetTop(shadowText, offsetY + 2);
                gridTemp.Children.Add(shadowText);
            }
            gridTemp.Children.Add(tempText);
            BubbleImage.Source = new WriteableBitmap(gridTemp, null);
            //save memory;
            bubbleBackImage.Source = null;
            bubbleBackImage = null;
            tempText = null;
            gridTemp = null;
            // Drops references to the temporary visuals and forces a collection.
            GC.Collect();
            // Clearing this leaves draggedBubble as the active mode.
            this.draggedControlWords = null;
            this.ShowWordsBlock.Visibility = System.Windows.Visibility.Collapsed;
            this.BubbleImage.Visibility = System.Windows.Visibility.Visible;
            UpdateWordsShadow();
            // Caps the scale so the bubble stays within 480x800. Example: a 240x160 bubble gets
            // min(2, 5) = 2.
            double scaleM = 480.0 / Math.Max(1, this.BubbleImage.Width);
            double scaleH = 800.0 / Math.Max(1, this.BubbleImage.Height);
            this.MaxScale = scaleM;
            if (MaxScale > scaleH)
            {
                MaxScale = scaleH;
            }
        }
        /// <summary>
        /// Commits the caption to App.mainEditor.MainBitmap at full resolution. Bubble mode is used
        /// if draggedBubble is set, else text mode if draggedControlWords is set; with neither,
        /// nothing is drawn. Screen values are multiplied by scale, the main bitmap's width over
        /// the displayed width (e.g. 2400/480 = 5). Afterwards the image is marked as changed and
        /// unsaved.
        /// </summary>
        private void ApplyWords(bool beenNew = false)
        {
            if (this.draggedBubble != null)
            {

                //可见区域与实际分辨率的缩放值
                double scale = App.mainEditor.MainBitmap.PixelWidth / this.ImgWordWnd.Width;
                // Enlarges BubbleImage to full-resolution size and repeats UpdateBubble's text
                // fitting at that size, so the final text is laid out at high resolution rather
                // than stretched from the screen bitmap.
                this.BubbleImage.Width *= scale;
                this.BubbleImage.Height *= scale;

                double scale1 = this.BubbleImage.Width / _csBubble.BubbleImage.PixelWidth;
                double width = _csBubble.WordsRect.Width * scale1;
                double height = _csBubble.WordsRect.Height * scale1;
                double scaleX = width / Math.Max(1, this.ShowWordsBlock.ActualWidth);
                double scaleY = height / Math.Max(1, this.ShowWordsBlock.ActualHeight);
                if (scaleX > scaleY) scaleX = scaleY;

                this.ShowWordsBlock.FontSize = Math.Max(1, this.ShowWordsBlock.FontSize * scaleX);
                double offsetX = _csBubble.WordsRect.X * scale1 + (width - this.ShowWordsBlock.ActualWidth) * 0.5;
                double offsetY = _csBubble.WordsRect.Y * scale1 + (height - this.ShowWordsBlock.ActualHeight) * 0.5;

                //气泡图层实际保存。
                Image bubbleBackImage = new Image()
                {
                    Width = this.BubbleImage.Width,
                    Height = this.BubbleImage.Height,
                    Source = _csBubble.BubbleImage
                };
                Canvas gridTemp = new Canvas()
                {
                    Width = bubbleBackImage.Width,
                    Height = bubbleBackImage.Height,
                };
                gridTemp.Children.Add(bubbleBackImage);
                TextBlock tempText = new TextBlock();
                tempText.Text = this.ShowWordsBlock.Text;
                tempText.FontSize = this.ShowWordsBlock.FontSize;
                tempText.FontFamily = this.ShowWordsBlock.FontFamily;
                tempText.TextAlignment = TextAlignment.Center;
                tempText.Foreground = this.ShowWordsBlock.Foreground;
                tempText.FontWeight = this.ShowWordsBlock.FontWeight;
                Canvas.SetLeft(tempText, offsetX);
                Canvas.SetTop(tempText, offsetY);
                if (shadowFlag)
                {
                    TextBlock shadowText = WordsShadow(tempText);
                    // The shadow offset is scaled so it matches the 2 units seen on screen.
                    Canvas.SetLeft(shadowText, offsetX + 2 * scale);
                    Canvas.SetTop(shadowText, offsetY + 2 * scale);
                    gridTemp.Children.Add(shadowText);
                }
                gridTemp.Children.Add(tempText);

                WriteableBitmap bubbleBitmap = new WriteableBitmap(gridTemp, null);
                //将气泡储存在一个Image控件中
                Image bubbleImage = new Image()//储存气泡的图层
                {
                    Width = bubbleBitmap.PixelWidth,
                    Height = bubbleBitmap.PixelHeight,
                    Source = bubbleBitmap
                };
                //计算
                Point wordTemp = this.ImgWordWnd.TransformToVisual(GridMidImage).Transform(new Point(0, 0));//偏移
                CompositeTransform transform = new CompositeTransform();
                transform.CenterX = bubbleImage.Width / 2;
                transform.CenterY = bubbleImage.Height / 2;
                transform.ScaleX = 1;
                transform.ScaleY = 1;
                transform.TranslateX = (this.BubbleCompositeTransform.TranslateX - wordTemp.X) * scale;
                transform.TranslateY = (this.BubbleCompositeTransform.TranslateY - wordTemp.Y) * scale;
                transform.Rotation = this.BubbleCompositeTransform.Rotation;
                bubbleImage.RenderTransform = transform;
                //添加到原图层
                Image origImage = new Image()
                {
                    Width = App.mainEditor.MainBitmap.PixelWidth,
                    Height = App.mainEditor.MainBitmap.PixelHeight,
                    Source = App.mainEditor.MainBitmap
                };
                // The original and the bubble are composited in a canvas of the main bitmap's
                // pixel size and rendered to a new bitmap, which replaces the main bitmap.
                Canvas gridOri = new Canvas()
                {
                    Width = origImage.Width,
                    Height = origImage.Height,
                };
                gridOri.Children.Add(origImage);
                gridOri.Children.Add(bubbleImage);
                WriteableBitmap gridOriBitmap = new WriteableBitmap(gridOri, null);

                App.mainEditor.SetMainBitmap(gridOriBitmap, false);
                bubbleImage = null;
                origImage = null;
                gridOri = null;
                GC.Collect();
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
            else
            {

                if (this.draggedControlWords != null)
                {
                    //可见区域与实际分辨率的缩放值
                    double scale = App.mainEditor.MainBitmap.PixelWidth / this.ImgWordWnd.Width;
                    //将文字储存在一个TextBlock中
                    TextBlock tempText = new TextBlock();
                    tempText.Text = this.ShowWordsBlock.Text;
                    tempText.FontSize = this.ShowWordsBlock.FontSize;
                    tempText.FontFamily = this.ShowWordsBlock.FontFamily;
                    tempText.TextAlignment = this.ShowWordsBlock.TextAlignment;
                    tempText.Foreground = this.ShowWordsBlock.Foreground;
                    tempText.FontWeight = this.ShowWordsBlock.FontWeight;
                    // A new transform has ScaleX and ScaleY of 1, so width and height are the
                    // text's unscaled size at its current font size. The transform's values are
                    // filled in after it is attached.
                    CompositeTransform transf = new CompositeTransform();

                    double width = tempText.ActualWidth * transf.ScaleX;
                    double height = tempText.ActualHeight * transf.ScaleY;
                    tempText.RenderTransform = transf;
                    //计算
                    Point wordTemp = this.ImgWordWnd.TransformToVisual(GridMidImage).Transform(new Point(0, 0));//偏移
                    transf.CenterX = width / 2;
                    transf.CenterY = height / 2;
                    transf.ScaleX = this.WordsCompositeTranform.ScaleX * scale;
                    transf.ScaleY = this.WordsCompositeTranform.ScaleY * scale;
                    // Maps the on-screen left edge of the scaled text into bitmap pixels, then
                    // adds back the shift that scaling about the center takes away. Example: width
                    // 100, screen ScaleX 2, TranslateX 150, image left 40, scale 5 gives (150 - 40
                    // - 50) * 5 = 300. The total scale of 10 adds 9 * 50 = 450, so TranslateX is
                    // 750 and the scaled left edge lands at 750 - 450 = 300.
                    transf.TranslateX = (this.WordsCompositeTranform.TranslateX - wordTemp.X - (this.WordsCompositeTranform.ScaleX - 1) * this.ShowWordsBlock.ActualWidth * 0.5) * scale + (scale * this.WordsCompositeTranform.ScaleX - 1) * ShowWordsBlock.ActualWidth * 0.5;
                    transf.TranslateY = (this.WordsCompositeTranform.TranslateY - wordTemp.Y - (this.WordsCompositeTranform.ScaleY - 1) * this.ShowWordsBlock.ActualHeight * 0.5) * scale + (scale * this.WordsCompositeTranform.ScaleY - 1) * ShowWordsBlock.ActualHeight * 0.5;
                    transf.Rotation = this.WordsCompositeTranform.Rotation;
                    // Text is rendered straight into the main bitmap, shadow first so the text
                    // draws on top. Invalidate refreshes the pixels before SetMainBitmap receives
                    // the same bitmap.
                    WriteableBitmap textBitmap = App.mainEditor.MainBitmap;
                    if (shadowFlag)
                    {
                        CompositeTransform shadowTransf = new CompositeTransform()
                        {
                            CenterX = transf.CenterX,
                            CenterY = transf.CenterY,
                            ScaleX = transf.ScaleX,
                            ScaleY = transf.ScaleY,
                            Rotation = transf.Rotation,
                            TranslateX = transf.TranslateX + 2 * scale,
                            TranslateY = transf.TranslateY + 2 * scale
                        };
                        textBitmap.Render(WordsShadow(tempText), shadowTransf);
                    }
                    textBitmap.Render(tempText, transf);
                    textBitmap.Invalidate();

                    App.mainEditor.SetMainBitmap(textBitmap, false);
                    PritavoDefine.IsRecentlyChanged = true;
                    PritavoDefine.IsSaved = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows the text as plain text and switches to text mode. Font size is reset to 26 each
        /// time, so size changes come only from the transform scale. New text (beenNew) is centered
        /// in GridMidImage with the tip at its bottom-right corner. Otherwise _Words is restored
        /// and the block is re-centered on wordsMidPoint, keeping position, scale and rotation
        /// while its size changes.
        /// </summary>
        private void UpdateWord(bool beenNew = false)
        {
            ShowWordsBlock.FontSize = 26;
            if (beenNew)//为新加的文字
            {
                // Reads ShowWordsBlock's size after the caller has assigned its Text, so centering
                // uses the new text's measured size.
                Point startPointWord = new Point((GridMidImage.ActualWidth - ShowWordsBlock.ActualWidth) / 2, (GridMidImage.ActualHeight - ShowWordsBlock.ActualHeight) / 2);
                WordsCompositeTranform.TranslateX = startPointWord.X;
                WordsCompositeTranform.TranslateY = startPointWord.Y;
                WordsCompositeTranform.CenterX = ShowWordsBlock.ActualWidth * 0.5;
                WordsCompositeTranform.CenterY = ShowWordsBlock.ActualHeight * 0.5;
                wordsMidPoint.X = startPointWord.X + WordsCompositeTranform.CenterX;
                wordsMidPoint.Y = startPointWord.Y + WordsCompositeTranform.CenterY;

                WordTipCompositeTransform.TranslateX = startPointWord.X + ShowWordsBlock.ActualWidth;
                WordTipCompositeTransform.TranslateY = startPointWord.Y + ShowWordsBlock.ActualHeight;
                WordTipCompositeTransform.CenterX = this.TipShowFlag.ActualWidth / 2;
                WordTipCompositeTransform.CenterY = this.TipShowFlag.ActualHeight / 2;

                Point PointWordRightBottom = new Point(startPointWord.X + ShowWordsBlock.ActualWidth, startPointWord.Y + ShowWordsBlock.ActualHeight);
                rotate = MathUtils.MouseRotate(wordsMidPoint, PointWordRightBottom);//计算旋转的角度
                _Words = ShowWordsBlock.Text;

            }
            else
            {
                ShowWordsBlock.Text = _Words;
                ShowWordsBlock.TextAlignment = TextAlignment.Center;
                // w and h are the scaled size. The tip goes to the scaled bottom-right corner,
                // which is then rotated about wordsMidPoint.
                double w = this.ShowWordsBlock.ActualWidth * WordsCompositeTranform.ScaleX;
                double h = this.ShowWordsBlock.ActualHeight * WordsCompositeTranform.ScaleY;
                this.WordsCompositeTranform.CenterX = this.ShowWordsBlock.ActualWidth * 0.5;
                this.WordsCompositeTranform.CenterY = this.ShowWordsBlock.ActualHeight * 0.5;
                this.WordsCompositeTranform.TranslateX = wordsMidPoint.X - this.WordsCompositeTranform.CenterX;
                this.WordsCompositeTranform.TranslateY = wordsMidPoint.Y - this.WordsCompositeTranform.CenterY;
                Point offsetWordRightBottom = new Point(wordsMidPoint.X + w * 0.5, wordsMidPoint.Y + h * 0.5);
                rotate = MathUtils.MouseRotate(wordsMidPoint, offsetWordRightBottom);
                CDSP.PtChangeByRotate(ref offsetWordRightBottom, wordsMidPoint.X, wordsMidPoint.Y, this.WordsCompositeTranform.Rotation);
                //计算旋转角度和顶点
                this.WordTipCompositeTransform.TranslateX = offsetWordRightBottom.X;
                this.WordTipCompositeTransform.TranslateY = offsetWordRightBottom.Y;
                WordTipCompositeTransform.CenterX = this.TipShowFlag.ActualWidth / 2;
                WordTipCompositeTransform.CenterY = this.TipShowFlag.ActualHeight / 2;
                // Keeps the bubble's rotation in step for a later switch to bubble mode.
                this.BubbleCompositeTransform.Rotation = this.WordsCompositeTranform.Rotation;
            }
            
            this.draggedControlWords = this.ShowWordsBlock.RenderTransform as CompositeTransform;
            this.ShowWordsBlock.Visibility = System.Windows.Visibility.Visible;

            //拉伸范围限制
            double scaleM = MAXSCALECONTROLWIDTH / Math.Max(1, this.ShowWordsBlock.ActualWidth);
            double scaleH = MAXSCALECONTROLHEIGHT / Math.Max(1, this.ShowWordsBlock.ActualHeight);
            this.MaxScale = scaleM;
            if (MaxScale > scaleH)
            {
                MaxScale = scaleH;
            }
            double scale = App.mainEditor.MainBitmap.PixelWidth / this.ImgWordWnd.Width;
            this.MaxScale = Math.Min(MAXTEXTBLOCKSCALELIMIT / scale, MaxScale);




            // Hides the bubble and leaves bubble mode.
            this.draggedBubble = null;
            this.BubbleImage.Visibility = Visibility.Collapsed;
            UpdateWordsShadow();
        }


        //颜色设置
        private void FreshBorderColor(int index)//change the color
        {
            // Each 15 units of the color strip select one of 26 entries, so X from 0 to 389 maps
            // to cases 0 to 25; e.g. X = 47 gives 47 / 15 = 3. Outside that range no case matches
            // and the brush keeps its default color. The brush colors the text, the swatch and the
            // floating tip, and a bubble is redrawn because its text color is baked in.
            int k = index / 15;
            SolidColorBrush scb = new SolidColorBrush();
            switch (k)
            {
                case 0: scb.Color = Color.FromArgb(255, 233, 33, 0); break;
                case 1: scb.Color = Color.FromArgb(255, 217, 112, 0); break;
                case 2: scb.Color = Color.FromArgb(255, 163, 61, 25); break;
                case 3: scb.Color = Color.FromArgb(255, 205, 34, 100); break;
                case 4: scb.Color = Color.FromArgb(255, 138, 34, 155); break;
                case 5: scb.Color = Color.FromArgb(255, 167, 59, 144); break;
                case 6: scb.Color = Color.FromArgb(255, 161, 55, 83); break;
                case 7: scb.Color = Color.FromArgb(255, 204, 37, 123); break;

                case 8: scb.Color = Color.FromArgb(255, 92, 168, 0); break;
                case 9: scb.Color = Color.FromArgb(255, 35, 128, 216); break;
                case 10: scb.Color = Color.FromArgb(255, 40, 144, 230); break;
                case 11: scb.Color = Color.FromArgb(255, 40, 82, 212); break;
                case 12: scb.Color = Color.FromArgb(255, 142, 130, 109); break;
                case 13: scb.Color = Color.FromArgb(255, 56, 164, 155); break;
                case 14: scb.Color = Color.FromArgb(255, 27, 92, 146); break;
                case 15: scb.Color = Color.FromArgb(255, 29, 82, 74); break;

                case 16: scb.Color = Color.FromArgb(255, 82, 237, 0); break;
                case 17: scb.Color = Color.FromArgb(255, 239, 238, 0); break;
                case 18: scb.Color = Color.FromArgb(255, 100, 100, 0); break;
                case 19: scb.Color = Color.FromArgb(255, 216, 111, 0); break;
                case 20: scb.Color = Color.FromArgb(255, 75, 132, 184); break;
                case 21: scb.Color = Color.FromArgb(255, 219, 51, 139); break;
                case 22: scb.Color = Color.FromArgb(255, 94, 97, 143); break;
                case 23: scb.Color = Color.FromArgb(255, 111, 113, 114); break;

                case 24: scb.Color = Color.FromArgb(255, 0, 0, 0); break;
                case 25: scb.Color = Color.FromArgb(255, 255, 255, 255); break;
            }
            this.curColor = scb.Color;
            ColorShowBorder.Background = scb;
            if (ShowWordsBlock != null)
            {
                ShowWordsBlock.Foreground = scb;
            }
            if (draggedBubble != null)
            {
                UpdateBubble();
            }
            if (floatTipBorder != null)
            {
                floatTipBorder.Background = scb;
            }
        }

        #region 水平排列编辑菜单按钮
        private void ColorBorder_MouseMove(object sender, MouseEventArgs e)
        {
            // The color follows the finger along the strip while the floating tip tracks its X.
            Point mousePoint = e.GetPosition(ColorBorder);
            FreshBorderColor((int)mousePoint.X);
            this.FloatTipTransform.X = mousePoint.X;
            this.gridFloatTip.Visibility = Visibility.Visible;
        }
        #endregion
        #region GestureLister
        private void GestureListener_GestureCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // After any gesture the tip is shown again, but only once text exists.
            if (isHasWords)
            {
                this.TipShowFlag.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void GestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (isHasWords)
            {
                this.TipShowFlag.Visibility = Visibility.Visible;
            }
            // Ending a tip drag on a bubble re-renders it so the scale set during the drag is
            // folded into its size.
            if (draggedBubble != null && e.OriginalSource == TipShowFlag)
            {
                UpdateBubble();
            }
        }
        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // The tip rotates and scales the caption: rotation is the tip's angle about
            // wordsMidPoint minus rotate, and scale is its distance from the center divided by the
            // half-diagonal. Bubble mode is checked first and returns.
            if (e.OriginalSource == TipShowFlag) //如果拖动的原对象是删除标志
            {
                // draggedControlTip is set only by DragStarted on the tip.
                draggedControlTip.TranslateX += e.HorizontalChange;
                draggedControlTip.TranslateY += e.VerticalChange;

                GeneralTransform gt = TipShowFlag.TransformToVisual(GridMidImage);
                Point p = gt.Transform(new Point(0, 0));
                double pRotate = MathUtils.MouseRotate(this.wordsMidPoint, p) - rotate;
                WordTipCompositeTransform.Rotation = pRotate;
                if (draggedBubble != null)
                {
                    // Example: a 240x160 bubble has a half-diagonal of sqrt(120² + 80²) ≈ 144.2,
                    // so a tip 288.4 away gives scale 2, capped by MaxScale.
                    double bh = Math.Max(1, this.BubbleImage.Height / 2);
                    double bw = Math.Max(1, this.BubbleImage.Width / 2);
                    double y = p.Y - this.wordsMidPoint.Y;
                    double x = p.X - this.wordsMidPoint.X;
                    double newScale = Math.Sqrt((x * x + y * y) / (bh * bh + bw * bw));
                    if (newScale > this.MaxScale)
                        newScale = this.MaxScale;
                    this.BubbleCompositeTransform.ScaleX = newScale;
                    this.BubbleCompositeTransform.ScaleY = newScale;
                    this.BubbleCompositeTransform.Rotation = pRotate;
                    this.WordsCompositeTranform.Rotation = pRotate;
                    return;
                }
                if (draggedControlWords != null)
                {
                    // Same distance-over-half-diagonal rule for plain text, after which the shadow
                    // is re-synced.
                    double shh = Math.Max(1, this.ShowWordsBlock.ActualHeight / 2);
                    double shw = Math.Max(1, this.ShowWordsBlock.ActualWidth / 2);
                    double yy = p.Y - this.wordsMidPoint.Y;
                    double xx = p.X - this.wordsMidPoint.X;
                    double scale = Math.Sqrt((xx * xx + yy * yy) / (shh * shh + shw * shw));
                    if (scale > this.MaxScale)
                        scale = this.MaxScale;
                    this.WordsCompositeTranform.Rotation = pRotate;
                    this.WordsCompositeTranform.ScaleX = scale;
                    this.WordsCompositeTranform.ScaleY = scale;
                    UpdateWordsShadow();
                    return;
                }
            }
            else if (e.OriginalSource == BubbleImage)
            {
                // Clamps movement so the center stays inside MaxRect; resX then holds the movement
                // actually allowed. Example: X 470, Right 480 and a change of +20 give 490,
                // clamped to 480, so resX = 480 - 490 + 20 = 10. The bubble, the hidden text
                // transform and the tip all move by that amount.
                double resX = wordsMidPoint.X + e.HorizontalChange;
                double resY = wordsMidPoint.Y + e.VerticalChange;
                this.wordsMidPoint.X = Math.Max(MaxRect.Left, Math.Min(MaxRect.Right, resX));
                this.wordsMidPoint.Y = Math.Max(MaxRect.Top, Math.Min(MaxRect.Bottom, resY));
                resX = wordsMidPoint.X - resX + e.HorizontalChange;
                resY = wordsMidPoint.Y - resY + e.VerticalChange;
                draggedBubble.TranslateX += resX;
                draggedBubble.TranslateY += resY;
                WordsCompositeTranform.TranslateX += resX;
                WordsCompositeTranform.TranslateY += resY;
                WordTipCompositeTransform.TranslateX += resX;
                WordTipCompositeTransform.TranslateY += resY;
            }

            else if (e.OriginalSource == ShowWordsBlock) //拖动的是文字块
            {
                // Same clamped movement for plain text, with the shadow re-synced afterwards.
                double resX = wordsMidPoint.X + e.HorizontalChange;
                double resY = wordsMidPoint.Y + e.VerticalChange;
                this.wordsMidPoint.X = Math.Max(MaxRect.Left, Math.Min(MaxRect.Right, resX));
                this.wordsMidPoint.Y = Math.Max(MaxRect.Top, Math.Min(MaxRect.Bottom, resY));
                resX = wordsMidPoint.X - resX + e.HorizontalChange;
                resY = wordsMidPoint.Y - resY + e.VerticalChange;
                draggedControlWords.TranslateX += resX;
                draggedControlWords.TranslateY += resY;
                WordTipCompositeTransform.TranslateX += resX;
                WordTipCompositeTransform.TranslateY += resY;
                UpdateWordsShadow();
            }
        }
        private void GestureListener_DragStarted(object sender, DragStartedGestureEventArgs e)//刚开始拖动的时候调用 
        {
            // Records which transform the drag acts on and hides the tip until the gesture ends.
            if (e.OriginalSource == BubbleImage)
            {
                this.draggedBubble = (e.OriginalSource as UIElement).RenderTransform as CompositeTransform;
                this.draggedControlTip = null;
                this.TipShowFlag.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (e.OriginalSource == ShowWordsBlock)
            {
                this.draggedControlWords = (e.OriginalSource as UIElement).RenderTransform as CompositeTransform;
                this.draggedControlTip = null;
                this.TipShowFlag.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (e.OriginalSource == TipShowFlag)
            {
                this.draggedControlTip = (e.OriginalSource as UIElement).RenderTransform as CompositeTransform;
                this.TipShowFlag.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void gestures_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            // Scale is relative to the scale at pinch start and rotation adds the total angle
            // change to the starting angle, so gestures_PinchStarted must run first. Scale is
            // capped by MaxScale, and the text rotation follows the bubble.
            if (e.OriginalSource == BubbleImage)
            {

                BubbleCompositeTransform.ScaleY = BubbleCompositeTransform.ScaleX
                   = initialScale * e.DistanceRatio;

                if (BubbleCompositeTransform.ScaleY > MaxScale)
                {
                    BubbleCompositeTransform.ScaleY = BubbleCompositeTransform.ScaleX = MaxScale;
                }
                BubbleCompositeTransform.Rotation = initialAngle + e.TotalAngleDelta;
                WordsCompositeTranform.Rotation = BubbleCompositeTransform.Rotation;
            }
            else if (e.OriginalSource == ShowWordsBlock)
            {

                WordsCompositeTranform.ScaleY = WordsCompositeTranform.ScaleX
                   = initialScale * e.DistanceRatio;

                if (WordsCompositeTranform.ScaleX > MaxScale)
                {
                    WordsCompositeTranform.ScaleY = WordsCompositeTranform.ScaleX = MaxScale;
                }

                WordsCompositeTranform.Rotation = initialAngle + e.TotalAngleDelta;
                UpdateWordsShadow();
            }
        }

        private void gestures_PinchStarted(object sender, PinchStartedGestureEventArgs e)//刚开始捏的时候调用
        {
            // Captures the starting angle and scale, and clears draggedControlTip so tip-drag
            // logic cannot run during the pinch.
            this.TipShowFlag.Visibility = System.Windows.Visibility.Collapsed;
            this.draggedControlTip = null;
            if (e.OriginalSource == ShowWordsBlock)
            {
                this.draggedControlWords = (e.OriginalSource as UIElement).RenderTransform as CompositeTransform;
                initialAngle = WordsCompositeTranform.Rotation;
                initialScale = WordsCompositeTranform.ScaleX;
            }
            else if (e.OriginalSource == BubbleImage)
            {
                this.draggedBubble = (e.OriginalSource as UIElement).RenderTransform as CompositeTransform;
                initialAngle = this.BubbleCompositeTransform.Rotation;
                initialScale = this.BubbleCompositeTransform.ScaleX;
            }
        }
        private void gestures_PinchCompleted(object sender, PinchGestureEventArgs e)
        {
            // A bubble is re-rendered to fold in its new scale. Plain text only needs its tip
            // moved to the scaled, rotated bottom-right corner and turned to match.
            if (e.OriginalSource == BubbleImage)
            {

                UpdateBubble();
            }
            else if (e.OriginalSource == ShowWordsBlock)
            {
                //margin update
                Point offsetWordRightBottom = new Point(wordsMidPoint.X + this.ShowWordsBlock.ActualWidth * 0.5 * WordsCompositeTranform.ScaleX, wordsMidPoint.Y + this.ShowWordsBlock.ActualHeight * 0.5 * WordsCompositeTranform.ScaleY);
                CDSP.PtChangeByRotate(ref offsetWordRightBottom, wordsMidPoint.X, wordsMidPoint.Y, this.WordsCompositeTranform.Rotation);
                this.WordTipCompositeTransform.TranslateX = offsetWordRightBottom.X;
                this.WordTipCompositeTransform.TranslateY = offsetWordRightBottom.Y;
                //content angle

                this.WordTipCompositeTransform.Rotation = this.WordsCompositeTranform.Rotation;

            }
            if (isHasWords)
            {
                this.TipShowFlag.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion
        #region  加文字菜单事件+文本输入框控件事件
        //文本框失去焦点
        private void InputBox_LostFocus(object sender, RoutedEventArgs e)
        {

            //如果标示文字失去焦点
            if (this.InputBox.Text == "")
            {
                // An empty box shows the placeholder in gray. Other handlers compare against this
                // exact string to tell no input from real text, so all copies must stay identical.
                this.InputBox.Text = "写点什么吧...";
                this.InputBox.Foreground = new SolidColorBrush()
                {
                    Color = Color.FromArgb(0xff, 0x90, 0x85, 0x85),
                };
            }

        }
        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears only the placeholder; real text is kept.
            if (this.InputBox.Text == "写点什么吧...")
                this.InputBox.Text = "";
            this.InputBox.Foreground = new SolidColorBrush()
            {
                Color = Color.FromArgb(0xff, 0x00, 0x00, 0x00)
            };
            this.InputBox.Background = new SolidColorBrush()
            {
                Color = Color.FromArgb(0xff, 0xff, 0xff, 0xff)
            };

        }
        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder counts as zero characters. Over the limit the counter shows the
            // negative remainder in red, e.g. 150 characters give "-10/140".
            if (string.Equals(this.InputBox.Text, "写点什么吧..."))
            {
                this.CharTextBlock.Text = "0/" + MaxCount;//显示
            }
            else
            {
                if (this.InputBox.Text.Length > MaxCount)
                {
                    this.CharTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    this.CharTextBlock.Text = (MaxCount - this.InputBox.Text.Length) + "/" + MaxCount;//显示
                }
                else
                {
                    this.CharTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
                    this.CharTextBlock.Text = this.InputBox.Text.Length.ToString() + "/" + MaxCount;//显示
                }
            }
            // Keeps the caret line in view: the caret's bottom minus the viewport height, plus a
            // margin of 20. Scrolling is queued on the dispatcher so it runs after the current
            // change.
            double offset = (InputBox.GetRectFromCharacterIndex(this.InputBox.SelectionStart)).Bottom - InputBoxScrollViewer.ActualHeight + 20;

            this.Dispatcher.BeginInvoke(() =>
            {
                this.InputBoxScrollViewer.ScrollToVerticalOffset(offset);
                // A jump of more than 50 characters, such as a paste, makes focus leave the box
                // and return on a later dispatcher pass.
                if ((this.InputBox.Text.Length - this.preTextLength) > 50)
                {
                    this.Focus();
                    this.Dispatcher.BeginInvoke(new Action(() => this.InputBox.Focus()));
                }
                preTextLength = this.InputBox.Text.Length;
            });
        }
        #endregion
        #region 覆盖层按钮点击事件
        //添加文字按钮
        private void ItemWords_Add_Click(object sender, EventArgs e)
        {

            // Opens the entry popup only once. It hides the image and panels, enters add mode, and
            // disables the bubble and style buttons until Apply or Back ends entry.
            if (this.PopUpAddWords.IsOpen)
            {
                return;
            }
            this.PopUpAddWords.IsOpen = true;
            this.GridMidImage.Visibility = System.Windows.Visibility.Collapsed;
            this.GridTip.Visibility = System.Windows.Visibility.Collapsed;
            this.GridList.Visibility = System.Windows.Visibility.Collapsed;
            this.GridWordStyle.Visibility = System.Windows.Visibility.Collapsed;
            this.gridFloatTip.Visibility = System.Windows.Visibility.Collapsed;
            isAddStatus = true;
            if (ItemWords_Bubble != null)
            {
                this.ItemWords_Bubble.IsEnable = false;
            }
            if (ItemWords_Style != null)
            {
                this.ItemWords_Style.IsEnable = false;
            }
        }

        private void ItemWords_Bubble_Click(object sender, EventArgs e)
        {
            // Panels open only outside add mode. Stopping the fade storyboard and setting Opacity
            // to 1 undo a fade started by tapping the image.
            if (!isAddStatus)
            {

                this.StoryboardCapcity.Stop();
                this.GridList.Opacity = 1;
                this.GridTip.Visibility = System.Windows.Visibility.Collapsed;
                this.GridList.Visibility = System.Windows.Visibility.Visible;
                this.GridWordStyle.Visibility = System.Windows.Visibility.Collapsed;
                this.gridFloatTip.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ItemWords_Style_Click(object sender, EventArgs e)
        {
            if (!isAddStatus)
            {
                this.StoryboardCapcity.Stop();
                this.GridWordStyle.Opacity = 1;
                this.GridTip.Visibility = System.Windows.Visibility.Collapsed;
                this.GridList.Visibility = System.Windows.Visibility.Collapsed;
                this.GridWordStyle.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ColorBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the floating color tip when the finger leaves the strip.
            this.gridFloatTip.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ColorBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Picks a color as soon as the finger enters the strip, before any move.
            Point mousePoint = e.GetPosition(ColorBorder);
            FreshBorderColor((int)mousePoint.X);
            this.gridFloatTip.Visibility = System.Windows.Visibility.Visible;
            this.FloatTipTransform.X = mousePoint.X;
        }

        private void ItemWords_Apply_Click(object sender, EventArgs e)
        {

            // In add mode the text is validated, stored and laid out on screen. Otherwise the
            // caption is committed to the main bitmap and the page leaves the same way as the back
            // button.
            if (isAddStatus)
            {
                if (this.InputBox.Text.Length > MaxCount)
                {
                    MessageBox.Show("超出字数限制");
                    // Selects the characters past the limit, e.g. with 150 characters it selects
                    // 10 starting at 140.
                    this.InputBox.Select(MaxCount, this.InputBox.Text.Length - MaxCount);
                    this.InputBox.Focus();
                    return;
                }
                if (this.InputBox.Text.Length <= 0 || string.Equals(this.InputBox.Text, "写点什么吧..."))
                {
                    MessageBox.Show("你没有输入任何文字！");
                    this.InputBox.Focus();
                    return;
                }
                // Keeps two copies: the raw text for bubble wrapping, and the text with
                // StringAddEnter's breaks for plain display.
                tempSaveInputText = this.InputBox.Text;
                _Words = StringAddEnter();

                this.GridMidImage.Visibility = System.Windows.Visibility.Visible;
                this.GridTip.Visibility = System.Windows.Visibility.Collapsed;

                this.TipShowFlag.Visibility = System.Windows.Visibility.Visible;
                this.ShowWordsBlock.Visibility = Visibility.Visible;

                this.PopUpAddWords.IsOpen = false;
                isHasWords = true;
                isAddStatus = false;

                // With neither mode set this is the first text and is centered as new. Text mode
                // keeps its position, and bubble mode re-wraps the new text at the current bubble
                // size.
                if (draggedControlWords == null && draggedBubble == null)
                {
                    ShowWordsBlock.Text = _Words;
                    UpdateWord(true);
                }
                else if (draggedControlWords != null)
                {
                    UpdateWord();
                }
                else
                {
                    UpdateBubble(true, true);
                }
                if (ItemWords_Bubble != null)
                {
                    this.ItemWords_Bubble.IsEnable = true;
                }
                if (ItemWords_Style != null)
                {
                    this.ItemWords_Style.IsEnable = true;
                }
            }
            else
            {
                ApplyWords();
                if (NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    string uriStr = string.Format("/PritavoFramePage.xaml?Param1={0}", "OK");
                    this.NavigationService.Navigate(new Uri(uriStr, UriKind.Relative));
                }
            }
        }

        private void ImgWordWnd_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Starts the fade and subscribes for each tap. The handler unsubscribes on completion
            // and hides the panels; removing a new delegate works because delegates with the same
            // target and method compare equal.
            this.StoryboardCapcity.Begin();
            this.StoryboardCapcity.Completed += new EventHandler(StoryboardCapcity_Completed);
        }

        void StoryboardCapcity_Completed(object sender, EventArgs e)
        {
            this.StoryboardCapcity.Completed -= new EventHandler(StoryboardCapcity_Completed);
            this.GridWordStyle.Visibility = System.Windows.Visibility.Collapsed;
            this.GridList.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void PopUpAddWords_Opened(object sender, EventArgs e)
        {
            if (this.InputBox != null)
            {
                // Focusing the box as soon as the popup opens lets typing start at once.
                this.InputBox.Focus();
            }
        }
        #endregion


        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When MyApplicationBar.TryFlipIn returns true, the back press is consumed. Otherwise,
            // with the popup open, Back closes it and lays out the last applied _Words, so
            // unapplied edits in the box are not taken, and navigation is cancelled. With the
            // popup closed, Back navigates normally.
            if (this.MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
            }
            else
            {
                if (this.PopUpAddWords.IsOpen)
                {
                    this.GridMidImage.Visibility = System.Windows.Visibility.Visible;
                    this.GridTip.Visibility = System.Windows.Visibility.Collapsed;
                    this.ShowWordsBlock.Visibility = Visibility.Visible;
                    this.PopUpAddWords.IsOpen = false;
                    if (_Words.Length > 0)
                    {
                        this.TipShowFlag.Visibility = Visibility.Visible;
                        if (ItemWords_Bubble != null)
                        {
                            this.ItemWords_Bubble.IsEnable = true;
                        }
                        if (ItemWords_Style != null)
                        {
                            this.ItemWords_Style.IsEnable = true;
                            isAddStatus = false;
                        }
                        // Same three-way layout choice as in Apply.
                        if (draggedControlWords == null && draggedBubble == null)
                        {
                            ShowWordsBlock.Text = _Words;
                            UpdateWord(true);
                        }
                        else if (draggedControlWords != null)
                        {
                            UpdateWord();
                        }
                        else
                        {
                            UpdateBubble(true, true);
                        }
                    }
                    else
                    {
                        // No text has been applied yet, so GridTip is shown again.
                        this.GridTip.Visibility = Visibility.Visible;
                    }
                    isAddStatus = false;
                    e.Cancel = true;
                }

            }



        }



    }
}
