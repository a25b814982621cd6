/*
 * Previews and applies photo effects, grouped into four lists (lomo, renXiang, shiShang, yiShu)
 * shown one at a time in LsbEffect. Choosing an item, by tapping or by a horizontal flick, stores
 * its name and starts backgroundworkerEffect. That worker posts EffectProcess back to the UI
 * thread and puts the result in ImgEffectMidWnd. Applying runs ApplyEffect through
 * backgroundworkerSingle, marks the picture as changed and unsaved, detaches every worker handler
 * and navigates back. Cancel calls CancelEffect and navigates back. The lomo list is built on
 * first navigation; the other lists are built on their first button press and cached in fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using Phone.Controls;
using System.ComponentModel;
using Microsoft.Devices;
using System.Windows.Media.Animation;
using pritavo.CommonCs;
using pritavo.UserControls;
using System.Collections.ObjectModel;
using pritavo.Resources;

namespace pritavo
{
    public partial class EffectPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each list is built once and reused. The click handlers compare LsbEffect.ItemsSource
        /// with these fields by reference to tell which category is showing.
        /// </summary>
        ObservableCollection<ToolBoxButton> _lomoEffectLsbDataSource;
        ObservableCollection<ToolBoxButton> _renXiangEffectLsbDataSource;
        ObservableCollection<ToolBoxButton> _shiShangEffectLsbDataSource;
        ObservableCollection<ToolBoxButton> _yiShuEffectLsbDataSource;
        string[] _lomoEffectName = new string[15];             // 滤镜特效预览区中，各个特效图片的名称
        string[] _lomoEffectImageUris = new string[15];        // 滤镜特效预览区中，各个特效图片的Uri
        String _curOperateItemName = "原图";                    // 当前操作的特效名称
        BackgroundWorker backgroundworkerEffect;               // 特效工作线程
        BackgroundWorker backgroundworkerSingle;              // 最终应用特效工作线程
        ProgressIndicator progressBar;                         // 进度条      
        /// <summary>
        /// Set when a flick starts a slide and cleared only in the slide storyboards' Completed
        /// handlers. Flicks made meanwhile are ignored.
        /// </summary>
        Boolean _isAnimating = false;
        /// <summary>
        /// Worker handlers are attached once here. They are detached when the page applies or
        /// cancels, so the workers cannot raise events into this page afterwards.
        /// </summary>
        public EffectPage()
        {
            InitializeComponent();

            backgroundworkerEffect = new BackgroundWorker();
            backgroundworkerEffect.DoWork += new DoWorkEventHandler(backgroundworkerEffect_DoWork);
            backgroundworkerEffect.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerEffect_RunWorkerCompleted);

            backgroundworkerSingle = new BackgroundWorker();
            backgroundworkerSingle.DoWork += new DoWorkEventHandler(backgroundworkerSingle_DoWork);
            backgroundworkerSingle.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

            progressBar = new ProgressIndicator();
            progressBar.ProgressType = ProgressTypes.ImageProgressType;
            progressBar.Text = "";

        }

        /// <summary>
        /// The lomo list is built only on New navigation. Coming back to an existing instance keeps
        /// its current list and selection.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                InitLomoEffectLsb();
            }
        }

        /// <summary>
        /// Sizes the image control to the bitmap's pixel size and passes the grid's current size to
        /// EffectsEdit. Nothing happens before the image control exists or while ShowBitmap is
        /// null.
        /// </summary>
        private void ResetMidWnd()
        {
            if (ImgEffectMidWnd != null && App.mainEditor.ShowBitmap != null)
            {
                EditingLayer.EffectsEdit.Instance.ClientSize = new System.Windows.Size(GridMidImage.ActualWidth, GridMidImage.ActualHeight);
                ImgEffectMidWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                ImgEffectMidWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
                

                ImgEffectMidWnd.Source = App.mainEditor.ShowBitmap;

                // The transition image shows the same picture, so a slide animation starts from
                // what is on screen.
                ImgEffectMidWndTransition.Source = ImgEffectMidWnd.Source;
            }
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Lomo
        // Lomo特效预览区初始化
        private void InitLomoEffectLsb()
        {
            // Index i pairs with "lomoeffect_i.png". For example, the name at index 3 gets
            // lomoeffect_3.png, and index 0 is the original picture.
            String[] lomoEffectName = new String[]
            {
                StringLibrary.OriginalEffectName,      // 原图 
                StringLibrary.LomoEffectName1,         // 东方默片
                StringLibrary.LomoEffectName2,         // 青青水荇
                StringLibrary.LomoEffectName3,         // 柳浪闻莺
                StringLibrary.LomoEffectName4,         // 秦淮旧梦
                StringLibrary.LomoEffectName5,         // 惬意江南
                StringLibrary.LomoEffectName6,         // 枫桥单枫
                StringLibrary.LomoEffectName7,         // 西塘烟沽
                StringLibrary.LomoEffectName8,         // 深秋林海
                StringLibrary.LomoEffectName9,         // 胶片特效
                StringLibrary.LomoEffectName10,        // 暗黑墨绿
                StringLibrary.LomoEffectName11,        // 暖阳初升
                StringLibrary.LomoEffectName12,        // 雾化特效
                StringLibrary.LomoEffectName13,        // 冷色情绪
                StringLibrary.LomoEffectName14         // 冷淡时空
            };

            _lomoEffectLsbDataSource = new ObservableCollection<ToolBoxButton>();
            for (int i = 0; i < 15; i++)
            {
                _lomoEffectLsbDataSource.Add(new ToolBoxButton
                {
                    ItemName = lomoEffectName[i],
                    ImageSource = "/Assets/Static/Effects/lomoeffect_" + i.ToString() + ".png"
                });
            }

            LsbEffect.ItemsSource = _lomoEffectLsbDataSource;
            // Selecting index 0 raises SelectionChanged, which starts a preview of the original.
            // That preview is queued on the Dispatcher from the worker, so it runs after
            // ResetEffectData below.
            LsbEffect.SelectedIndex = 0;
            EditingLayer.EffectsEdit.Instance.ResetEffectData();
        }


        private void LsbEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made while a preview is still being computed are not previewed. A
            // SelectedIndex of -1, which occurs while ItemsSource is being swapped, is also
            // skipped.
            if (!e.Equals(null) && e.AddedItems.Count != 0
                && LsbEffect.SelectedIndex != -1 && !backgroundworkerEffect.IsBusy)
            {
                _curOperateItemName = (e.AddedItems[0] as ToolBoxButton).ItemName;


                //进度条
                progressBar.Show();
                backgroundworkerEffect.RunWorkerAsync();
            }
        }

        /// <summary>
        /// DoWork only queues ApplyEffect onto the UI thread and returns. The worker therefore
        /// completes almost at once, and the real work runs later on the UI thread. An
        /// InvalidOperationException from ApplyEffect is swallowed.
        /// </summary>
        void backgroundworkerSingle_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    EditingLayer.EffectsEdit.Instance.ApplyEffect(null);
                }
                catch (InvalidOperationException ex){ }
            });

        }

        /// <summary>
        /// The completion lambda is queued after the ApplyEffect lambda, so the Dispatcher runs the
        /// apply first. Only then are all four handlers removed and the page navigates back.
        /// </summary>
        void backgroundworkerSingle_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Hide();
                backgroundworkerEffect.DoWork -= new DoWorkEventHandler(backgroundworkerEffect_DoWork);
                backgroundworkerEffect.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundworkerEffect_RunWorkerCompleted);

                backgroundworkerSingle.DoWork -= new DoWorkEventHandler(backgroundworkerSingle_DoWork);
                backgroundworkerSingle.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

                GoBackBeautyPage();
            });
        }

        // 返回Beauty
        private void GoBackBeautyPage()
        {
            // Goes back when there is history. Otherwise it opens the frame page with Param1=OK.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                this.NavigationService.Navigate(new Uri(String.Format("/PritavoFramePage.xaml?Param1={0}", "OK"), UriKind.Relative));
            }
        }


        // Lomo特效背景工作 - 方法
        void backgroundworkerEffect_DoWork(object sender, DoWorkEventArgs e)
        {

            // The preview is replaced only when EffectProcess returns a bitmap. On null, or on a
            // swallowed InvalidOperationException, the previous preview stays.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    WriteableBitmap preBitmap =
                        EditingLayer.EffectsEdit.Instance.EffectProcess(_curOperateItemName, null);
                    if (null != preBitmap)
                    {
                        ImgEffectMidWnd.Source = preBitmap;
                    }
                }
                catch (InvalidOperationException ex) { }
            });

        }

        // Lomo特效背景工作 - 完成时
        void backgroundworkerEffect_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Queued after the preview lambda, so the progress bar hides once the preview image
            // has been set.
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Hide();
            });

        }
        #endregion

        // 取消应用特效
        private void BtnEffectCancel_Click(object sender, RoutedEventArgs e)
        {
            // Handlers are removed only from idle workers. While an apply is still running, Cancel
            // does nothing further: there is no CancelEffect call and no navigation.
            if (!backgroundworkerEffect.IsBusy)
            {
                backgroundworkerEffect.DoWork -= new DoWorkEventHandler(backgroundworkerEffect_DoWork);
                backgroundworkerEffect.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundworkerEffect_RunWorkerCompleted);
            }

            if (!backgroundworkerSingle.IsBusy)
            {
                backgroundworkerSingle.DoWork -= new DoWorkEventHandler(backgroundworkerSingle_DoWork);
                backgroundworkerSingle.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

                EditingLayer.EffectsEdit.Instance.CancelEffect();
                GoBackBeautyPage();
            }
        }

        // 应用特效
        private void BtnEffectOk_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while an apply is running, so repeated taps start one apply. The changed and
            // unsaved flags are set as soon as the apply starts, not when it finishes.
            if (!backgroundworkerSingle.IsBusy)
            {
                //进度条 -begin
                progressBar.Show();

                backgroundworkerSingle.RunWorkerAsync();

                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }

        /// <summary>
        /// Same as BtnEffectOk_Click, for the application bar item.
        /// </summary>
        private void ItemEffect_Apply_Click(object sender, EventArgs e)
        {
            if (!backgroundworkerSingle.IsBusy)
            {
                //进度条 -begin
                progressBar.Show();

                backgroundworkerSingle.RunWorkerAsync();

                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
            
        }

        /// <summary>
        /// Flicks whose vertical speed is greater than their horizontal speed are ignored. A left
        /// flick (negative velocity) selects the next item and a right flick the previous one,
        /// wrapping at both ends. For example, with 15 items, a left flick at index 14 selects 0.
        /// The index change raises SelectionChanged, which starts the preview.
        /// </summary>
        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            if (_isAnimating)
            {
                return;
            }
           
            if (Math.Abs(e.HorizontalVelocity) < Math.Abs(e.VerticalVelocity) )
            {
                //Vertical
                return;
            }
            _isAnimating = true;
            // The transition image takes the current preview before the selection changes, so the
            // slide shows the old picture while the new one is computed.
            ImgEffectMidWndTransition.Source = ImgEffectMidWnd.Source;

            //Horizontal
            if (e.HorizontalVelocity < 0)
            {
                SlipToLeftSb.Begin();
                if (LsbEffect.SelectedIndex >= LsbEffect.Items.Count - 1)
                {
                    LsbEffect.SelectedIndex = 0;
                }
                else
                {
                    LsbEffect.SelectedIndex++;
                }
            }
            else if (e.HorizontalVelocity > 0)
            {
                SlipToRightSb.Begin();

                if (LsbEffect.SelectedIndex <= 0)
                {
                    LsbEffect.SelectedIndex = LsbEffect.Items.Count - 1;
                }
                else
                {
                    LsbEffect.SelectedIndex--;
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
        /// Reselects, in the newly shown list, the item whose name equals the current effect name.
        /// When no item matches, the selection is left as the list sets it. Setting SelectedItem
        /// raises SelectionChanged, which previews again.
        /// </summary>
        private void SetSelection(ObservableCollection<ToolBoxButton> dataSource)
        {
            ToolBoxButton selectedItem = null;
            foreach (ToolBoxButton item in dataSource)
            {
                if ( string.Equals(_curOperateItemName, item.ItemName ) )
                {
                    selectedItem = item;
                    break;
                }
            }

            if (selectedItem != null)
            {
                LsbEffect.SelectedItem = selectedItem;
            }

            // Queued so that scrolling to the first item runs after the current handler returns.
            this.Dispatcher.BeginInvoke(() =>
                {
                    LsbEffect.ScrollIntoView(dataSource[0]);
                });
        }

        /// <summary>
        /// Returns early if the lomo list is already showing, so its selection is not disturbed.
        /// </summary>
        private void LomoAppBarButton_Click(object sender, EventArgs e)
        {
            if ( LsbEffect.ItemsSource == _lomoEffectLsbDataSource )
            {
                return;
            }

            LsbEffect.ItemsSource = _lomoEffectLsbDataSource;
            SetSelection(_lomoEffectLsbDataSource);
        }

        private void RenXiangAppBarButton_Click(object sender, EventArgs e)
        {
            if ( LsbEffect.ItemsSource == _renXiangEffectLsbDataSource )
            {
                return;
            }

            // Built on first use: 11 items with the original at index 0. The loop bound of 10 is
            // the last index of tmpEffectNames.
            if (_renXiangEffectLsbDataSource == null)
            {
                string[] tmpEffectNames = new String[] { StringLibrary.OriginalEffectName, 
                StringLibrary.RenXiangEffectName1, StringLibrary.RenXiangEffectName2, StringLibrary.RenXiangEffectName3, 
                StringLibrary.RenXiangEffectName4, StringLibrary.RenXiangEffectName5, StringLibrary.RenXiangEffectName6, 
                StringLibrary.RenXiangEffectName7, StringLibrary.RenXiangEffectName8, StringLibrary.RenXiangEffectName9,
                StringLibrary.RenXiangEffectName10};

                _renXiangEffectLsbDataSource = new ObservableCollection<ToolBoxButton>();
                for ( int i = 0; i <= 10; i++ )
                {
                    _renXiangEffectLsbDataSource.Add(
                        new ToolBoxButton()
                        {
                            ItemName = tmpEffectNames[i],
                            ImageSource = "/Assets/Static/Effects/renxiangeffect_" + i.ToString() + ".png"
                        }
                        );
                }
            }

            LsbEffect.ItemsSource = _renXiangEffectLsbDataSource;
            SetSelection(_renXiangEffectLsbDataSource);
        }

        private void ShiShangAppBarButton_Click(object sender, EventArgs e)
        {
            if (LsbEffect.ItemsSource == _shiShangEffectLsbDataSource)
            {
                return;
            }

            // Built on first use: 8 items, indices 0 through 7, with the original at index 0.
            if ( _shiShangEffectLsbDataSource == null )
            {
                string[] tmpEffectNames = new String[] { StringLibrary.OriginalEffectName, 
                StringLibrary.ShiShangEffectName1, StringLibrary.ShiShangEffectName2, StringLibrary.ShiShangEffectName3, 
                StringLibrary.ShiShangEffectName4, StringLibrary.ShiShangEffectName5, StringLibrary.ShiShangEffectName6, 
                StringLibrary.ShiShangEffectName7};
                _shiShangEffectLsbDataSource = new ObservableCollection<ToolBoxButton>();
                for (int i = 0; i <= 7; i++)
                {
                    _shiShangEffectLsbDataSource.Add(
                        new ToolBoxButton()
                        {
                            ItemName = tmpEffectNames[i],
                            ImageSource = "/Assets/Static/Effects/shishangeffect_" + i.ToString() + ".png"
                        }
                        );
                }
            }

            LsbEffect.ItemsSource = _shiShangEffectLsbDataSource;
            SetSelection(_shiShangEffectLsbDataSource);
        }

        private void YiShuAppBarButton_Click(object sender, EventArgs e)
        {
            if ( LsbEffect.ItemsSource == _yiShuEffectLsbDataSource )
            {
                return;
            }

            // Built on first use: 6 items, indices 0 through 5, with the original at index 0.
            if (_yiShuEffectLsbDataSource == null)
            {
                string[] tmpEffectNames = new String[] { StringLibrary.OriginalEffectName, 
                StringLibrary.YiShuEffectName1, StringLibrary.YiShuEffectName2, StringLibrary.YiShuEffectName3, 
                StringLibrary.YiShuEffectName4, StringLibrary.YiShuEffectName5 };
                _yiShuEffectLsbDataSource = new ObservableCollection<ToolBoxButton>();
                for (int i = 0; i <= 5; i++)
                {
                    _yiShuEffectLsbDataSource.Add(
                        new ToolBoxButton()
                        {
                            ItemName = tmpEffectNames[i],
                            ImageSource = "/Assets/Static/Effects/yishueffect_" + i.ToString() + ".png"
                        }
                        );
                }
            }

            LsbEffect.ItemsSource = _yiShuEffectLsbDataSource;
            SetSelection(_yiShuEffectLsbDataSource);
        }

        /// <summary>
        /// Every layout size change re-fits the image and updates the client size held by
        /// EffectsEdit.
        /// </summary>
        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetMidWnd();
        }

        /// <summary>
        /// When MyApplicationBar.TryFlipIn returns true, the back press is cancelled and the page
        /// stays. Otherwise normal back navigation proceeds.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
            }
        }

    }
}
