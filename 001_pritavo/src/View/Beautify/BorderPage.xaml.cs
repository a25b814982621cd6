/*
 * Page that previews and applies photo borders to App.mainEditor.ShowBitmap. The constructor fills
 * the name and thumbnail tables. Loaded then builds two ListBox sources: fourteen built-in simple
 * borders plus downloaded category 1001 materials, and six built-in colour borders plus category
 * 1002 materials. Picking an item stores it in tempItem and curOperateStyle, and
 * backgroundworkerBorder then renders it through BorderEdit.BorderProcess into the preview image.
 * OK or Apply runs backgroundworkerSingle, which calls ApplyBorder and leaves the page. Both
 * workers only queue their work onto the UI thread through the Dispatcher, and horizontal flicks
 * step the visible list's selection with wrap-around.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Phone.Controls;
using pritavo.Resources;
using pritavo.EditingLayer;
using pritavo.CommonCs;
using pritavo.UserControls;
using System.Windows.Media.Imaging;

namespace pritavo
{
    public partial class BorderPage : PhoneApplicationPage
    {
        /// <summary>
        /// Display names and thumbnail URIs for the built-in simple borders; fourteen entries,
        /// matching the loops in InitSimpleListData and InitSimpleEffectLsb.
        /// </summary>
        private string[] SIMPLEBORDER_NAME = new string[14];
        private string[] SIMPLEBORDERLST_IMAGEURIS = new string[14];

        /// <summary>
        /// Same for the six built-in colour borders; COLORBORDERTYPE holds a per-border value
        /// passed as the fifth Item argument.
        /// </summary>
        private string[] COLORBORDER_NAME = new string[6];
        private string[] COLORBORDERLST_IMAGEURIS = new string[6];
        private int[] COLORBORDERTYPE = new int[6];

        /// <summary>
        /// backgroundworkerBorder renders a preview on each selection; backgroundworkerSingle
        /// applies the chosen border on OK or Apply.
        /// </summary>
        private BackgroundWorker backgroundworkerBorder = null;
        private BackgroundWorker backgroundworkerSingle = null;
        private BorderEdit borderEdit = null;
        private ProgressIndicator progressBar = null;
        /// <summary>
        /// Passed to BorderProcess: 0 when the selection came from the simple list, 1 when it came
        /// from the colour list. It is set together with tempItem before the preview worker starts.
        /// </summary>
        private int curOperateStyle = 0;
        /// <summary>
        /// The item last selected in either list; backgroundworkerBorder_DoWork reads it, so it
        /// must be set before RunWorkerAsync.
        /// </summary>
        private Item tempItem = null;

        /// <summary>
        /// ItemsSource of the two ListBoxes; rebuilt on each Loaded.
        /// </summary>
        private List<Item> m_SimpleBorderList = new List<Item>();
        private List<Item> m_ColorBorderList = new List<Item>();

        public BorderPage()
        {
            InitializeComponent();
            borderEdit = new BorderEdit();

            // Each worker's handlers are attached once here and detached when the page is left,
            // either in the apply worker's RunWorkerCompleted or in the back button handler.
            backgroundworkerBorder = new BackgroundWorker();
            this.backgroundworkerBorder.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerBorder_DoWork);
            this.backgroundworkerBorder.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerBorder_RunWorkerCompleted);

            backgroundworkerSingle = new BackgroundWorker();
            this.backgroundworkerSingle.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerSingle_DoWork);
            this.backgroundworkerSingle.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

            // Shown while a worker runs and hidden in each RunWorkerCompleted.
            progressBar = new ProgressIndicator();
            progressBar.ProgressType = ProgressTypes.Windowed;
            progressBar.Text = "";

            // Must run before Loaded, whose list builders read these arrays.
            InitSimpleListData();
            InitColorListData();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The preview starts as the editor's current bitmap at its pixel size, and borderEdit
            // gets the size of the area that holds it. Without a bitmap the preview is left as it
            // is.
            if (ImgBorderMidWnd != null && App.mainEditor.ShowBitmap != null)
            {
                borderEdit.ClientSize = new Size(GridMidImage.ActualWidth, GridMidImage.ActualHeight);
                ImgBorderMidWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                ImgBorderMidWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
                ImgBorderMidWnd.Source = App.mainEditor.ShowBitmap;
            }

            // Both lists are cleared and rebuilt on every Loaded, so materials downloaded since
            // the last visit appear and earlier entries are not duplicated.
            InitSimpleEffectLsb();
            InitColorEffectLsb();

            // The flick gesture works on the list whose ScrollViewer is shown; the simple list is
            // the one shown by default.
            _isCurrentListBoxSimpleBorder = ScrollSimpleBorder.Visibility == Visibility.Visible;
        }

        #region 单个边框BackgroundWork处理

        /// <summary>
        /// The worker thread only queues ApplyBorder onto the UI thread and returns at once.
        /// </summary>
        private void backgroundworkerSingle_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // A failed apply is reported; the progress bar is still hidden and the page
                    // left.
                    borderEdit.ApplyBorder();
                }
                catch (System.InvalidOperationException ex)
                {
                    // Only InvalidOperationException is caught and shown; other exceptions from
                    // ApplyBorder are not handled here.
                    MessageBox.Show(ex.Message, "无法应用边框！", MessageBoxButton.OK);
                }
            });
        }

        /// <summary>
        /// Runs after the apply worker finishes: hides the progress bar, detaches all four worker
        /// handlers, then leaves the page.
        /// </summary>
        private void backgroundworkerSingle_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.progressBar.Hide();

                //注销事件
                this.backgroundworkerBorder.DoWork -= new System.ComponentModel.DoWorkEventHandler(backgroundworkerBorder_DoWork);
                this.backgroundworkerBorder.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerBorder_RunWorkerCompleted);

                this.backgroundworkerSingle.DoWork -= new System.ComponentModel.DoWorkEventHandler(backgroundworkerSingle_DoWork);
                this.backgroundworkerSingle.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

                //goback
                if (this.NavigationService.CanGoBack)
                    this.NavigationService.GoBack();
                else
                {
                    // With no back entry, the frame page is opened afresh with Param1 set to OK;
                    // GoBackBeautyPage uses the same fallback.
                    this.NavigationService.Navigate(new Uri(string.Format("/PritavoFramePage.xaml?Param1={0}", "OK"), UriKind.Relative));
                }
            });
        }

        #endregion

        #region 加载Borders图片资源

        /// <summary>
        /// Fills the fourteen simple-border names from the string resources and their thumbnails
        /// simpleframe_0.png through simpleframe_13.png under /Assets/Static/Border.
        /// </summary>
        private void InitSimpleListData()
        {
            //SimpleBord资源初始化
            SIMPLEBORDER_NAME[0] = StringLibrary.SimbleBorderEffectName0;
            SIMPLEBORDER_NAME[1] = StringLibrary.SimbleBorderEffectName1;
            SIMPLEBORDER_NAME[2] = StringLibrary.SimbleBorderEffectName2;
            SIMPLEBORDER_NAME[3] = StringLibrary.SimbleBorderEffectName3;
            SIMPLEBORDER_NAME[4] = StringLibrary.SimbleBorderEffectName4;
            SIMPLEBORDER_NAME[5] = StringLibrary.SimbleBorderEffectName5;
            SIMPLEBORDER_NAME[6] = StringLibrary.SimbleBorderEffectName6;
            SIMPLEBORDER_NAME[7] = StringLibrary.SimbleBorderEffectName7;
            SIMPLEBORDER_NAME[8] = StringLibrary.SimbleBorderEffectName8;
            SIMPLEBORDER_NAME[9] = StringLibrary.SimbleBorderEffectName9;
            SIMPLEBORDER_NAME[10] = StringLibrary.SimbleBorderEffectName10;
            SIMPLEBORDER_NAME[11] = StringLibrary.SimbleBorderEffectName11;
            SIMPLEBORDER_NAME[12] = StringLibrary.SimbleBorderEffectName12;
            SIMPLEBORDER_NAME[13] = StringLibrary.SimbleBorderEffectName13;

            for (int index = 0; index < 14; index++)
            {
                SIMPLEBORDERLST_IMAGEURIS[index] = string.Format("/Assets/Static/Border/simpleframe_{0}.png", index);
            }

        }

        /// <summary>
        /// Fills the six colour-border names, their thumbnails colorframe_0.png to
        /// colorframe_5.png, and the type value for each.
        /// </summary>
        private void InitColorListData()
        {
            COLORBORDER_NAME[0] = StringLibrary.ColorBorderEffectName0;
            COLORBORDER_NAME[1] = StringLibrary.ColorBorderEffectName1;
            COLORBORDER_NAME[2] = StringLibrary.ColorBorderEffectName2;
            COLORBORDER_NAME[3] = StringLibrary.ColorBorderEffectName3;
            COLORBORDER_NAME[4] = StringLibrary.ColorBorderEffectName4;
            COLORBORDER_NAME[5] = StringLibrary.ColorBorderEffectName5;


            //ColorBord资源初始化
            for (int index = 0; index < 6; index++)
            {
                COLORBORDERLST_IMAGEURIS[index] = string.Format("/Assets/Static/Border/colorframe_{0}.png", index);
            }

            // These values are passed into the built-in colour Items; downloaded colour materials
            // pass their own ConfigType in the same position.
            COLORBORDERTYPE[0] = 1;
            COLORBORDERTYPE[1] = 2;
            COLORBORDERTYPE[2] = 1;
            COLORBORDERTYPE[3] = 2;
            COLORBORDERTYPE[4] = 1;
            COLORBORDERTYPE[5] = 1;

        }
        #endregion

        /// <summary>
        /// 加载左右边框特效资源
        /// </summary>
        void InitSimpleEffectLsb()
        {
            m_SimpleBorderList.Clear();

            string filterName;
            // Built-in entries are added first, so for them the list index equals the table index;
            // downloaded entries follow.
            for (int i = 0; i < 14; ++i)
            {
                BitmapImage image = new BitmapImage(new Uri(SIMPLEBORDERLST_IMAGEURIS[i], UriKind.Relative));
                image.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                string effectPath;
                // Resource files are named with two digits up to index 9: index 3 gives
                // SuCai/Borders/SimpleBorder/03.mtxbk, and index 12 gives
                // SuCai/Borders/SimpleBorder/12.mtxbk.
                if (i <= 9)
                {
                    string resourceIndex = string.Format("0{0}", i);
                    effectPath = "SuCai/Borders/SimpleBorder/" + resourceIndex + ".mtxbk";
                }
                else
                {
                    string resourceIndex = string.Format("{0}", i);
                    effectPath = "SuCai/Borders/SimpleBorder/" + resourceIndex + ".mtxbk";
                }
                filterName = SIMPLEBORDER_NAME[i];

                // Built-in items pass true as the last argument and downloaded ones false; the
                // fifth argument is always 0 for simple borders.
                Item item = new Item(image, effectPath, null, filterName, 0, true);
                m_SimpleBorderList.Add(item);
            }

            // Downloaded materials in category 1001 are appended after the built-ins, with
            // ConfigText as the name and the MTXBK file as the effect path.
            foreach (Material material in App.materialList)
            {
                if(material.MaterialCategoryID == "1001")
                {
                     IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                     // Opens the thumbnail with FileMode.Open, so a missing thumbnail file throws;
                     // SetSource runs before the using block closes the stream.
                     using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(material.ThumbnailPath, FileMode.Open, storage))
                     {
                         BitmapImage image = new BitmapImage();
                         image.SetSource(fs);
                         Item imgItem = new Item(image, material.MTXBK, null, material.ConfigText, 0, false);
                         m_SimpleBorderList.Add(imgItem);
                     }
                }
            }

            //常规模式
            LsbSimpleBorderEffect.ItemsSource = m_SimpleBorderList;
        }

        /// <summary>
        /// 加载上下边框特效资源
        /// </summary>
        void InitColorEffectLsb()
        {
            m_ColorBorderList.Clear();

            string filterName;
            for (int i = 0; i < 6; ++i)
            {
                BitmapImage image = new BitmapImage(new Uri(COLORBORDERLST_IMAGEURIS[i], UriKind.Relative));
                image.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                string effectPath;
                // Index 4, for example, gives /SuCai/Borders/ColorBorder/04.jpg; unlike the simple
                // list, these paths start with a slash.
                if (i <= 9)
                {
                    string resourceIndex = string.Format("0{0}", i);
                    effectPath = "/SuCai/Borders/ColorBorder/" + resourceIndex + ".jpg";
                }
                else
                {
                    string resourceIndex = string.Format("{0}", i);
                    effectPath = "/SuCai/Borders/ColorBorder/" + resourceIndex + ".jpg";
                }
                filterName = COLORBORDER_NAME[i];

                // Colour items carry their COLORBORDERTYPE value as the fifth argument.
                Item item = new Item(image, effectPath, null, filterName, COLORBORDERTYPE[i], true);
                m_ColorBorderList.Add(item);
            }


            // Downloaded category 1002 materials follow the six built-ins, using the JPG file and
            // the material's own ConfigType.
            foreach (Material material in App.materialList)
            {
                if (material.MaterialCategoryID == "1002")
                {
                    IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                    using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(material.ThumbnailPath, FileMode.Open, storage))
                    {
                        BitmapImage image = new BitmapImage();
                        image.SetSource(fs);
                        Item imgItem = new Item(image, material.JPG, null, material.ConfigText, material.ConfigType, false);
                        m_ColorBorderList.Add(imgItem);
                    }
                }
            }

            //常规模式
            LsbColorBorderEffect.ItemsSource = m_ColorBorderList;
        }


        /// <summary>
        /// Setting the other list's SelectedIndex to -1 raises that list's handler with no added
        /// items, which the guard ignores, so the two lists never trigger each other's render.
        /// </summary>
        private void LsbSimbleBorder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!object.Equals(e, null) && e.AddedItems.Count != 0 && LsbSimpleBorderEffect.SelectedIndex != -1)
            {
                // If the preview worker is busy, the new selection stays in the list without being
                // rendered.
                if (!this.backgroundworkerBorder.IsBusy)
                {
                    // tempItem and curOperateStyle are set before RunWorkerAsync because DoWork
                    // reads them.
                    tempItem = e.AddedItems[0] as Item;
                    curOperateStyle = 0;
                    this.progressBar.Show();
                    //取消前面Border效果
                    LsbColorBorderEffect.SelectedIndex = -1;
                    this.backgroundworkerBorder.RunWorkerAsync();
                }
            }
        }

        private void LsbColorBorder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!object.Equals(e, null) && e.AddedItems.Count != 0 && LsbColorBorderEffect.SelectedIndex != -1)
            {
                if (!this.backgroundworkerBorder.IsBusy)
                {
                    tempItem = e.AddedItems[0] as Item;
                    curOperateStyle = 1;

                    //取消前面Border效果
                    LsbSimpleBorderEffect.SelectedIndex = -1;
                    this.progressBar.Show();
                    this.backgroundworkerBorder.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Queues the render onto the UI thread. BorderProcess gets the item's effect data and the
        /// list it came from, and a non-null result replaces the preview and resizes it to the
        /// result's pixel size.
        /// </summary>
        private void backgroundworkerBorder_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // InvalidOperationException, IOException and ArgumentNullException are swallowed
                // and the previous preview stays in place; RunWorkerCompleted still hides the
                // progress bar.
                try
                {
                    WriteableBitmap writeBmp = borderEdit.BorderProcess(tempItem.ItemName, curOperateStyle, tempItem.OriginalData, tempItem.IsIsolatedStorageFile, tempItem.EffectType);
                    if (writeBmp != null)
                    {
                        ImgBorderMidWnd.Source = writeBmp;
                        ImgBorderMidWnd.Width = writeBmp.PixelWidth;
                        ImgBorderMidWnd.Height = writeBmp.PixelHeight;
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                }
                catch (System.IO.IOException ex)
                {
                }
                catch (System.ArgumentNullException ex)
                {
                }
            });
        }

        private void backgroundworkerBorder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.progressBar.Hide();
            });
        }

        /// <summary>
        /// Each worker's handlers are detached only if that worker is idle. The border is cancelled
        /// and the page left only when the apply worker is idle, so pressing back during an apply
        /// does not leave the page.
        /// </summary>
        private void BtnBorderBack_Click(object sender, RoutedEventArgs e)
        {
            if (!this.backgroundworkerBorder.IsBusy)
            {
                //注销事件
                this.backgroundworkerBorder.DoWork -= new System.ComponentModel.DoWorkEventHandler(backgroundworkerBorder_DoWork);
                this.backgroundworkerBorder.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerBorder_RunWorkerCompleted);
            }
            if (!this.backgroundworkerSingle.IsBusy)
            {
                //注销事件
                this.backgroundworkerSingle.DoWork -= new System.ComponentModel.DoWorkEventHandler(backgroundworkerSingle_DoWork);
                this.backgroundworkerSingle.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

                borderEdit.CancelBorder();
                GoBackBeautyPage();
            }
        }

        private void GoBackBeautyPage()
        {
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
            else
            {
                this.NavigationService.Navigate(new Uri(string.Format("/PritavoFramePage.xaml?Param1={0}", "OK"), UriKind.Relative));
            }
        }

        /// <summary>
        /// Marks the picture as changed and unsaved as soon as the apply worker starts, not after
        /// ApplyBorder completes; ItemBorder_Apply_Click does the same.
        /// </summary>
        private void BtnBorderOk_Click(object sender, RoutedEventArgs e)
        {
            if (!this.backgroundworkerSingle.IsBusy)
            {
                this.progressBar.Show();
                this.backgroundworkerSingle.RunWorkerAsync();
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }

        /// <summary>
        /// Switching lists also switches which ListBox the flick gesture steps through.
        /// </summary>
        private void ItemBorder_Simple_Click(object sender, EventArgs e)
        {
            ScrollSimpleBorder.Visibility = System.Windows.Visibility.Visible;
            ScrollColorBorder.Visibility = System.Windows.Visibility.Collapsed;
            _isCurrentListBoxSimpleBorder = true;
        }

        private void ItemBorder_Color_Click(object sender, EventArgs e)
        {
            ScrollSimpleBorder.Visibility = System.Windows.Visibility.Collapsed;
            ScrollColorBorder.Visibility = System.Windows.Visibility.Visible;
            _isCurrentListBoxSimpleBorder = false;
        }

        private void ItemBorder_Apply_Click(object sender, EventArgs e)
        {
            if (!backgroundworkerSingle.IsBusy)
            {
                progressBar.Show();
                backgroundworkerSingle.RunWorkerAsync();
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }

        /// <summary>
        /// _isAnimating blocks flicks until a slide storyboard's Completed handler clears it;
        /// _isCurrentListBoxSimpleBorder picks the list that flicks step through.
        /// </summary>
        private bool _isAnimating = false;
        private bool _isCurrentListBoxSimpleBorder = false;

        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            if (_isAnimating) return;
            // A flick counts only when its horizontal speed is at least its vertical speed.
            if (Math.Abs(e.HorizontalVelocity) < Math.Abs(e.VerticalVelocity)) return;
            _isAnimating = true;

            // The current preview is copied to the transition image before the selection changes
            // and a new preview is rendered.
            ImgBorderMidWndTransition.Source = ImgBorderMidWnd.Source;

            ListBox currentListBox = _isCurrentListBoxSimpleBorder ?
                LsbSimpleBorderEffect : LsbColorBorderEffect;

            // A leftward flick (negative velocity) moves to the next item and wraps: in a 20-item
            // list, index 19 goes to 0. Changing SelectedIndex raises SelectionChanged, which
            // starts the preview render.
            if (e.HorizontalVelocity < 0)
            {
                SlipToLeftSb.Begin();
                if (currentListBox.SelectedIndex >= currentListBox.Items.Count - 1)
                {
                    currentListBox.SelectedIndex = 0;
                }
                else
                {
                    currentListBox.SelectedIndex++;
                }
            }
            else if (e.HorizontalVelocity > 0)
            {
                // A rightward flick moves back and wraps: index 0, or -1 when nothing is selected,
                // goes to Count - 1.
                SlipToRightSb.Begin();
                if (currentListBox.SelectedIndex <= 0)
                {
                    currentListBox.SelectedIndex = (currentListBox.Items.Count - 1);
                }
                else
                {
                    currentListBox.SelectedIndex--;
                }
            }

        }

        private void SlipToLeftSb_Completed(object sender, EventArgs e)
        {
            _isAnimating = false;
        }

        private void SlipToRightSb_Completed(object sender, EventArgs e)
        {
            _isAnimating = false;
        }

        /// <summary>
        /// When TryFlipIn returns true, the back press is consumed; otherwise normal back
        /// navigation proceeds.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //如果底边栏弹出，取消退出
            if (this.MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
            }
        }
    }
}
