/*
 * Drives a photo collage page with three modes, chosen by curOperateType: free placement (0), a
 * template of cells (1) and a vertical splice (2). A timer tick auto-scrolls the splice view while
 * an image is dragged. When the dragged point crosses a neighbour, the tick swaps the two by
 * animating Canvas.Top and exchanging their integer Tags, which hold the stacking order. The
 * background and frame list handlers rebuild the current mode's layout and mark the page as
 * changed and unsaved. The back key closes the open list, popup or bar before it leaves the page.
 * Saving composes the result image for the current mode and opens the share page. The Clear
 * methods detach image sources and children before forcing garbage collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.UserData;
using Microsoft.Phone.Info;
using System.Device.Location;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Media.Imaging;
using pritavo.CommonCs;
using AlgorithmLabClassLibrary;
using ApplicationBarControl;
using Pritavo.Phone.WpDsp;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        /// <summary>
        /// Each tick scrolls sc1 by 5 pixels, upward when moveup is set and downward otherwise, and
        /// shifts nowpoint by the same amount so the drag point stays over the same content. While
        /// once is true, the tick finds the dragged image and its neighbour by Tag: Tag minus one
        /// going up, plus one going down. If nowpoint has crossed into the neighbour's span, both
        /// images are animated into each other's slot and their Tags are swapped. The timer stops
        /// at either end of the scroll range.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // A new storyboard is built on every tick, but it is only started when a swap happens.
            Storyboard sb = new Storyboard();
            if (moveup)
            {
                // Exceptions raised while finding or swapping the images are swallowed, so the
                // tick still reaches the end-of-scroll check below.
                try
                {
                    sc1.ScrollToVerticalOffset(sc1.VerticalOffset - 5);//移动图片
                    nowpoint = new Point(nowpoint.X, nowpoint.Y - 5);
                    // once allows only one swap animation at a time; it becomes true again when
                    // the started storyboard completes.
                    if (once)
                    {
                        // img starts as a detached placeholder and is replaced by the child whose
                        // Tag equals moveimage.Tag; the upper neighbour is the child whose Tag is
                        // one less.
                        Image img = new Image();
                        foreach (Image element in splicecanvas.Children)
                        {
                            if ((int)element.Tag == (int)moveimage.Tag - 1)
                            {
                                pictureimage2 = element;
                            }
                            else if ((int)element.Tag == (int)moveimage.Tag)
                            {
                                img = element;
                            }
                        }
                        // The upward swap needs two things: the point must lie above the
                        // neighbour's top plus the smaller of the two heights, and img must not
                        // already be first (Tag 0). Example: the neighbour has top 100 and height
                        // 200, and img has height 150. The threshold is 100 + min(150, 200) = 250,
                        // so nowpoint.Y = 240 triggers the swap.
                        if (nowpoint.Y < Math.Min(Canvas.GetTop(pictureimage2) + img.Height, Canvas.GetTop(pictureimage2) + pictureimage2.Height) && (int)img.Tag != 0)
                        {
                            DoubleAnimation d1 = new DoubleAnimation();
                            d1.From = Canvas.GetTop(img);
                            // img slides up to the neighbour's old top.
                            d1.To = Canvas.GetTop(pictureimage2);
                            d1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            d1.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                            Storyboard.SetTarget(d1, img);
                            Storyboard.SetTargetProperty(d1, new PropertyPath("(Canvas.Top)"));

                            DoubleAnimation d2 = new DoubleAnimation();
                            d2.From = Canvas.GetTop(pictureimage2);
                            // The neighbour drops so its bottom lands where img's bottom was.
                            // Example: img has top 300 and height 150, so its bottom is at 450. A
                            // neighbour of height 200 then goes to 300 - 200 + 150 = 250, and its
                            // bottom is again at 450.
                            d2.To = Canvas.GetTop(img) - pictureimage2.Height + img.Height;
                            d2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            d2.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                            Storyboard.SetTarget(d2, pictureimage2);
                            Storyboard.SetTargetProperty(d2, new PropertyPath("(Canvas.Top)"));

                            sb.Children.Add(d2);
                            sb.Children.Add(d1);

                            // img and moveimage take one less than img's old Tag. The neighbour
                            // takes the new value plus one, which is img's old Tag, so the Tags
                            // stay a contiguous 0-based order.
                            moveimage.Tag = (int)img.Tag - 1;
                            img.Tag = (int)img.Tag - 1;
                            pictureimage2.Tag = (int)img.Tag + 1;
                            // mtop is read before the storyboard starts, so it holds the
                            // neighbour's old top, which is the top img is animating to.
                            mtop = Canvas.GetTop(pictureimage2);
                            sb.Begin();
                            once = false;
                        }
                    }
                }
                catch
                {
                }
                // Scrolling up ends when the viewer reaches offset 0.
                if (sc1.VerticalOffset <= 0)
                {
                    tmr.Stop();
                }
            }
            else
            {
                try
                {
                    sc1.ScrollToVerticalOffset(sc1.VerticalOffset + 5);//移动图片
                    nowpoint = new Point(nowpoint.X, nowpoint.Y + 5);
                    if (once)
                    {
                        Image img = new Image();
                        foreach (Image element in splicecanvas.Children)
                        {
                            // Going down, the neighbour is the child whose Tag is one more than
                            // the dragged image's Tag.
                            if ((int)element.Tag == (int)moveimage.Tag + 1)
                            {
                                pictureimage3 = element;
                            }
                            else if ((int)element.Tag == (int)moveimage.Tag)
                            {
                                img = element;
                            }
                        }
                        // The downward swap needs two things: the point must be below the larger
                        // of the neighbour's top and its bottom minus img's height, and img must
                        // not already be last (imagelist.Count - 1). Example: the neighbour has
                        // top 450 and height 200, and img has height 150. The threshold is max(450
                        // + 200 - 150, 450) = 500.
                        if (nowpoint.Y > Math.Max(Canvas.GetTop(pictureimage3) + pictureimage3.Height - img.Height, Canvas.GetTop(pictureimage3)) && (int)img.Tag != imagelist.Count - 1)
                        {
                            DoubleAnimation d1 = new DoubleAnimation();
                            d1.From = Canvas.GetTop(img);
                            // img moves so its bottom matches the neighbour's bottom, and the
                            // neighbour moves up to img's old top. Example: img has top 300 and
                            // height 150, and the neighbour has top 450 and height 200. img goes
                            // to 500 (bottom 650), and the neighbour goes to 300 (bottom 500).
                            d1.To = Canvas.GetTop(pictureimage3) + pictureimage3.Height - img.Height;
                            d1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            d1.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                            Storyboard.SetTarget(d1, img);
                            Storyboard.SetTargetProperty(d1, new PropertyPath("(Canvas.Top)"));

                            DoubleAnimation d2 = new DoubleAnimation();
                            d2.From = Canvas.GetTop(pictureimage3);
                            d2.To = Canvas.GetTop(img);
                            d2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            d2.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                            Storyboard.SetTarget(d2, pictureimage3);
                            Storyboard.SetTargetProperty(d2, new PropertyPath("(Canvas.Top)"));

                            sb.Children.Add(d2);
                            sb.Children.Add(d1);

                            // This mirrors the upward case: img and moveimage take img's old Tag
                            // plus one, and the neighbour takes img's old Tag.
                            moveimage.Tag = (int)img.Tag + 1;
                            img.Tag = (int)img.Tag + 1;
                            pictureimage3.Tag = (int)img.Tag - 1;
                            // mtop records img's animation target, the neighbour's old bottom
                            // minus img's height.
                            mtop = Canvas.GetTop(pictureimage3) + pictureimage3.Height - img.Height;
                            sb.Begin();
                            once = false;
                        }
                    }

                }
                catch
                {
                }
                // Scrolling down ends when the offset reaches ScrollableHeight.
                if (sc1.VerticalOffset >= sc1.ScrollableHeight)
                {
                    tmr.Stop();
                }
            }
            // Completion sets once back to true, re-enabling swaps. The storyboard only runs, and
            // so only completes, on a tick that started a swap.
            sb.Completed += (s, ev) => { once = true; };
        }

        #region 拼图模式

        //生成拼图Picture
        private void btnSpliceSelectBg_Click(object sender, RoutedEventArgs e)
        {
            // On the first open, the splice background list is filled through InitSplicePuzzleLsb;
            // on every open, the list then replaces the splice area.
            ShowBackList(ref isfirstsplicepuzzle, InitSplicePuzzleLsb, GridPhotoSplice, GridSpliceListBox);
            MyApplicationBar.Visibility = Visibility.Collapsed;
            // With nothing selected yet, the first item's check mark is shown. The work is queued
            // on the dispatcher, so it runs after this handler returns, once the list just made
            // visible has had a chance to create its first container.
            if (splicebackplistbox.SelectedItem == null)
            {
                base.Dispatcher.BeginInvoke(() =>
                {
                    ListBoxItem ltbItem = (ListBoxItem)(splicebackplistbox.ItemContainerGenerator.ContainerFromIndex(0));
                    Image spliceimg = this.FindFirstVisualChild<Image>(ltbItem, "spliceselectimage");
                    spliceimg.Visibility = Visibility.Visible;
                });
            }
        }

        //选择背景
        private void splicebackplistbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection returns at once, so no rebuild happens.
            if(splicebackplistbox.SelectedIndex == -1)
            {
                return;
            }
            if (!e.Equals(null) && e.AddedItems.Count != 0 && this.splicebackplistbox.SelectedIndex != -1)
            {
                //获取背景和模版Item
                tempItem = e.AddedItems[0] as Item;
                // Each selection builds a new CImageSplice at width 480 and loads the frame file
                // from the chosen item before any image sizes are added.
                imgSplice = new CImageSplice();
                imgSplice.nSpiceWidth = 480;
                imgSplice.ReadPuzzleFrameFile(tempItem.OriginalData, tempItem.IsIsolatedStorageFile);
               
                //背景初始化
                BitmapImage mybs;
                // As in MaterialImage, a true IsIsolatedStorageFile means a packaged file loaded
                // by relative Uri. Otherwise the background is decoded from isolated storage while
                // the stream is still open.
                if (tempItem.IsIsolatedStorageFile)
                {
                    mybs = new BitmapImage(new Uri(tempItem.BackData, UriKind.Relative));
                }
                else
                {
                    IsolatedStorageFile iss = IsolatedStorageFile.GetUserStoreForApplication();
                    using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(tempItem.BackData, FileMode.OpenOrCreate, iss))
                    {
                        BitmapImage NewBitmap = new BitmapImage();
                        NewBitmap.SetSource(isfs);
                        mybs = NewBitmap;
                    }
                }
                // IgnoreImageCache is set on the decoded background before it becomes the frame
                // texture.
                mybs.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                imgSplice.SetTextureImage(mybs);

                // The canvas images are sorted by the text of their Tags, and each pixel size is
                // passed to imgSplice in that order. spliceSetRec below receives the images in the
                // same order.
                List<UIElement> UiList = splicecanvas.Children.ToList();
                UiList.Sort((x, y) => ((Image)x).Tag.ToString().CompareTo(((Image)y).Tag.ToString()));
                foreach (UIElement ui in UiList)
                {
                    WriteableBitmap bmp = (WriteableBitmap)((Image)ui).Source;
                    imgSplice.AddSpliceImage(new Size(bmp.PixelWidth, bmp.PixelHeight));
                }
                // Once every size is registered, the frame is reset and rendered as a list of
                // bitmap pieces 420 wide.
                imgSplice.ResetAllSimpleFrame();
                
                backgrounpanel.Children.Clear();
                List<WriteableBitmap> list = imgSplice.GetResultFrameImage(420);
                foreach (UIElement _img in backgrounpanel.Children)// backgrounpanel是之前储存合成图片的容器，每次切换背景后，会把他删除。
                {
                    if (_img is Image)
                    {
                        ((Image)_img).Source = null;
                    }
                }
                // h sums the pieces' pixel heights, so the splice canvas becomes exactly as tall
                // as the stacked frame. Example: pieces of 300 and 500 pixels give a canvas height
                // of 800.
                double h = 0;
                foreach (WriteableBitmap bt in list)
                {
                    h = h + bt.PixelHeight;
                    Image img = new Image() { Source = bt, Width = 420, Height = bt.PixelHeight };
                    backgrounpanel.Children.Add(img);
                }
                canvas1grid.Visibility = Visibility.Visible;
				splicecanvas.Height = h;
                
                // The loop indexes UiList up to imagelist.Count, so splicecanvas must hold at
                // least that many images.
                for (int i = 0; i < imagelist.Count; i++)
                {
                    spliceSetRec(i, UiList[i]);//设置拼图区域
                }
                // Every check mark is hidden first, then only the selected item's mark is shown.
                // ContainerFromItem returns null for items that have no container yet; they show no
                // mark and are skipped.
                foreach (var item in splicebackplistbox.Items)
                {
                    ListBoxItem ltbItem = (ListBoxItem)(splicebackplistbox.ItemContainerGenerator.ContainerFromItem(item));
                    if (ltbItem == null)
                    {
                        continue;
                    }
                    Image spliceimg = this.FindFirstVisualChild<Image>(ltbItem, "spliceselectimage");
                    spliceimg.Visibility = Visibility.Collapsed;
                }
                //设置模板的选中状态为被选中
                ListBoxItem ltbItemSelected = (ListBoxItem)(splicebackplistbox.ItemContainerGenerator.ContainerFromItem(splicebackplistbox.SelectedItem));
                // The selected item's container is used without a null check, so a container must
                // exist for SelectedItem here.
                Image spliceimgselected = this.FindFirstVisualChild<Image>(ltbItemSelected, "spliceselectimage");
                spliceimgselected.Visibility = Visibility.Visible;

                // The list is closed and the splice area and application bar are shown again.
                GridSpliceListBox.Visibility = Visibility.Collapsed;
                MyApplicationBar.Visibility = Visibility.Visible;
                GridPhotoSplice.Visibility = Visibility.Visible;
                // Local references to the sorted children and the frame pieces are dropped before
                // the forced collection.
                UiList = null;
                list.Clear();
                list = null;
                GC.Collect();
               
                // Any background change marks the puzzle as changed and not yet saved, and the
                // back key then asks before leaving.
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;                
            }
        }

        //打开右边的菜单替换图片后回到主界面
        private void btnSpliceAddOrDelPic_Click(object sender, RoutedEventArgs e)
        {
            // 自由拼图、模板拼图的选图按钮也到这里。状态按当前模式记下（模板 1、自由 2、拼接 3），
            // RebackMainPuzzle 和返回键据此回到原来的界面。
            addDelStatus = new[] { 2, 1, 3 }[curOperateType];
            // The picture selection popup opens with the library refreshed, and all three puzzle
            // areas are hidden behind it.
            popupSelectPic.IsOpen = true;
            RefreshLibraryImages();
            GridPhotoSplice.Visibility = Visibility.Collapsed;
            GridFreePuzzle.Visibility = Visibility.Collapsed;
            GridModelPuzzle.Visibility = Visibility.Collapsed;
            // The effect list is rebuilt from m_SaveList, so the popup starts with the pictures
            // already in use, and the counter text shows how many there are.
            PuzzleLsbEffect.Items.Clear();
            foreach (var item in m_SaveList)
            {
                PuzzleLsbEffect.Items.Add(item);
            }
            textBlock1.Text = String.Format("当前选中{0}张（最多9张）", PuzzleLsbEffect.Items.Count);   //选中图片的数量
            MyApplicationBar.Visibility = Visibility.Collapsed;
        }

        //列表第一次打开时填充，然后用列表换下拼图区
        private void ShowBackList(ref bool filled, Action fill, UIElement puzzle, UIElement list)
        {
            // filled is passed by ref, so setting it changes the caller's field, and fill runs
            // only on the first call for that list.
            if (!filled)
            {
                filled = true;
                fill();
            }
            puzzle.Visibility = Visibility.Collapsed;
            list.Visibility = Visibility.Visible;
        }

        //自由拼图背景列表
        private void btnSelectBg_Click(object sender, RoutedEventArgs e)
        {
            // Shows the free-mode background list, filling it through InitFreePuzzleLsb on first
            // use.
            ShowBackList(ref isfristfreepuzzle, InitFreePuzzleLsb, GridFreePuzzle, GridFreeListBox);
        }

        //选择自由拼图背景
        private void freebackplistbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The background is the full material image when OriginalData has a file extension;
            // otherwise it is the item's Thumbnail.
            Item item = (Item)freebackplistbox.SelectedItem;
            //前六个自带背景只记了序号，没有文件：铺列表里的那张图
            freebackgroundimage.Source = System.IO.Path.HasExtension(item.OriginalData) ? MaterialImage(item.OriginalData, item.IsIsolatedStorageFile) : item.Thumbnail;
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }

        //模板拼图边框列表
        private void btnModelSelectBg_Click(object sender, RoutedEventArgs e)
        {
            // Shows the template frame list, filling it through InitModelPuzzleLsb on first use,
            // and hides the bar while the list is open.
            ShowBackList(ref ismodelfirst, InitModelPuzzleLsb, GridModelPuzzle, GridModelListBox);
            MyApplicationBar.Visibility = Visibility.Collapsed;
        }

        //选择边框：按选中的边框重建模板拼图
        private void modelbackplistbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The current template layout is reset and then rebuilt from the selected frame.
            ModelPuzzleReset(false);
            StartModelPuzzle();
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }

        //切换模板样式（每种张数有两种），再重建
        private void btnModelSwitch_Click(object sender, RoutedEventArgs e)
        {
            // This toggles between styles 1 and 2: from 1 it gives 1 % 2 + 1 = 2, and from 2 it
            // gives 0 + 1 = 1.
            modelbptnum = modelbptnum % 2 + 1;
            // Passing null for the event args works because the selection handler never reads
            // them.
            modelbackplistbox_SelectionChanged(sender, null);
        }

        //素材图片：Item.IsIsolatedStorageFile 为 true 的是程序自带的，按相对路径读；否则是下载的，从独立存储读
        private BitmapImage MaterialImage(string path, bool packaged)
        {
            // Packaged material is loaded by relative Uri; downloaded material is read through
            // IsoManager.GetImageFromIso.
            return packaged ? new BitmapImage(new Uri(path, UriKind.Relative)) : IsoManager.GetImageFromIso(path);
        }
        #endregion 拼图模式

        //裁剪图片的大小
        public WriteableBitmap ResizePuzzleImage(WriteableBitmap bmp)
        {
            // The longer side is scaled down to maxImageSize and the other side by the same
            // factor, keeping the aspect ratio. Square images take the height branch with the same
            // result. Bitmaps within the limit are returned unchanged. Example: if maxImageSize
            // were 1000, a 2000×1500 bitmap gives zoomScale 0.5 and becomes 1000×750.
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;

            if (w > maxImageSize || h > maxImageSize)
            {
                if (w > h)
                {
                    double zoomScale = ((double)maxImageSize) / ((double)w);
                    w = maxImageSize;
                    h = (int)(h * zoomScale);
                }
                else
                {
                    double zoomScale = ((double)maxImageSize) / ((double)h);
                    h = maxImageSize;
                    w = (int)(w * zoomScale);
                }
                bmp = bmp.ResizeEx(w, h);
            }
            return bmp;
        }

        //返回按钮功能
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The checks run in order and only the first match is handled. Each handled case
            // cancels the back navigation, so the key first folds back a flipped bar, then closes
            // the open panel or list, and leaves the page last.
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
            }
            else if (DiyAppBar.TryFlipIn())
            {
                e.Cancel = true;
            }
            else if (GridBottomPicSet.Visibility == Visibility.Visible)
            {
                // An open single-picture setting bar is closed, and the selection rectangle is
                // removed from the selected cell.
                if (selectgrid != null)
                {
                    SingPicBottomLayout(false);
                    selectgrid.Children.Remove(selectrect);
                    selectgrid = null;
                }
                e.Cancel = true;//屏蔽掉返回键的事件
                ClearMemoryData();
            }
            else if (GridModelListBox.Visibility == Visibility.Visible)
            {
                MyApplicationBar.Visibility = Visibility.Visible;
                GridModelListBox.Visibility = Visibility.Collapsed;
                GridModelPuzzle.Visibility = Visibility.Visible;
                btnModelSelectBg.Focus();
                e.Cancel = true;
                ClearMemoryData();
            }
            else if (GridFreeListBox.Visibility == Visibility.Visible)
            {
                MyApplicationBar.Visibility = Visibility.Visible;
                DiyAppBar.Visibility = Visibility.Collapsed;
                GridFreeListBox.Visibility = Visibility.Collapsed;
                GridFreePuzzle.Visibility = Visibility.Visible;
                btnSelectBg.Focus();
                e.Cancel = true;
                ClearMemoryData();
            }
            else if (addDelStatus != 0 && popupSelectPic.IsOpen)
            {
                // addDelStatus, set when the popup was opened, selects which puzzle area to return
                // to.
                RebackMainPuzzle(addDelStatus);
                e.Cancel = true;
                ClearMemoryData();
            }
            else if (GridSpliceListBox.Visibility == Visibility.Visible)
            {
                MyApplicationBar.Visibility = Visibility.Visible;
                GridSpliceListBox.Visibility = Visibility.Collapsed;
                GridPhotoSplice.Visibility = Visibility.Visible;
                btnSpliceSelectBg.Focus();
                e.Cancel = true;
                ClearMemoryData();
            }
            else
            {
                // If the popup is open while addDelStatus is 0, the back navigation is not
                // cancelled.
                if (!popupSelectPic.IsOpen)
                {
                    e.Cancel = true;
                    // The event is already cancelled, and the thread only posts the decision back
                    // to the UI dispatcher. The prompt therefore appears after this handler
                    // returns, and the page is left only through GoBack.
                    ThreadStart ts = new ThreadStart(() =>
                    {
                        base.Dispatcher.BeginInvoke(() =>
                        {
                            if (!PritavoDefine.IsSaved)  //未保存，给出提示
                            {
                                // Confirming the prompt discards the unsaved picture and leaves;
                                // cancelling it keeps the page as it is.
                                if (MessageBox.Show("确定放弃该图片？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    this.NavigationService.GoBack();
                                    App.mainEditor.ClearMemoryData();
                                }
                            }
                            else
                            {
                                this.NavigationService.GoBack();
                                App.mainEditor.ClearMemoryData();
                            }
                        });
                    });
                    Thread xThread = new Thread(ts);
                    xThread.Start();
                }
                // This collection runs in every case of this branch, before the queued prompt is
                // shown.
                ClearMemoryData();
            }
        }

        /// <summary>
        /// The status values follow the mapping in btnSpliceAddOrDelPic_Click: 1 is template, 2 is
        /// free and 3 is splice. Any other value leaves the popup open and changes nothing.
        /// </summary>
        private void RebackMainPuzzle(int status)
        {
            switch (status)
            {
                case 1:
                    popupSelectPic.IsOpen = false;
                    GridModelPuzzle.Visibility = Visibility.Visible;
                    MyApplicationBar.Visibility = Visibility.Visible;
                    btnmodleAddOrDelPic.Focus();
                    break;
                case 2:
                    popupSelectPic.IsOpen = false;
                    GridFreePuzzle.Visibility = Visibility.Visible;
                    MyApplicationBar.Visibility = Visibility.Visible;
                    btnAddOrDelPic.Focus();
                    break;
                case 3:
                    popupSelectPic.IsOpen = false;
                    GridPhotoSplice.Visibility = Visibility.Visible;
                    MyApplicationBar.Visibility = Visibility.Visible;
                    btnSpliceAddOrDelPic.Focus();
                    break;
            }
        }

        private void HideEditPuzzleStory_Completed(object sender, EventArgs e)
        {
            // When the hide animation ends, the bar and the three template buttons are shown
            // again.
            MyApplicationBar.Visibility = Visibility.Visible;
            btnModelSelectBg.Visibility = Visibility.Visible;
            btnmodleAddOrDelPic.Visibility = Visibility.Visible;
            btnModelSwitch.Visibility = Visibility.Visible;
        }

        //编辑菜单项的状态恢复
        private void ResetApplicationBarStatus(int index)
        {
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
            }
        }

        //切换拼图类型时只显示该类型的编辑区
        private void ResetLayOut(int type)
        {
            // Mode 0 shows the free area, 1 the template area and 2 the splice area, one at a
            // time. Any other value hides all three. The single-picture bar is closed and the cell
            // selection is cleared.
            GridFreePuzzle.Visibility = type == 0 ? Visibility.Visible : Visibility.Collapsed;
            GridModelPuzzle.Visibility = type == 1 ? Visibility.Visible : Visibility.Collapsed;
            GridPhotoSplice.Visibility = type == 2 ? Visibility.Visible : Visibility.Collapsed;
            SingPicBottomLayout(false);
            selectgrid = null;
        }

        //单张图片设置栏与菜单栏互换
        private void SingPicBottomLayout(bool isShow)
        {
            // The single-picture setting bar and the application bar are always shown opposite to
            // each other.
            GridBottomPicSet.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            MyApplicationBar.Visibility = isShow ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// All descendants of type T are collected first, and the first one with the given Name is
        /// returned; the result is null when none matches.
        /// </summary>
        private T FindFirstVisualChild<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            List<T> list = new List<T>();
            FindVisualChild<T>(obj, list);
            return list.FirstOrDefault(c => c.Name == name);
        }

        //保存：当前拼图类型生成结果图，交给保存分享页
        private void Item_Save_Click(object sender, EventArgs e)
        {
            WriteableBitmap result;
            // Free mode: the borders are ordered by ZIndex so the result stacks images as they
            // appear on screen. Each border's image comes from imagelist at that border's position
            // in freeCanvas.Children, so imagelist must follow the children's order. Positions and
            // sizes are divided by rate to get source coordinates. Each RenderTransform must be a
            // CompositeTransform.
            if (curOperateType == 0)
            {
                var borders = freeCanvas.Children.Cast<Border>().OrderBy(b => Canvas.GetZIndex(b)).ToList();
                result = FreeTemplate.GetResultImage(freebackgroundimage.Source as BitmapSource,
                    borders.Select(b => imagelist[freeCanvas.Children.IndexOf(b)]).ToArray(),
                    borders.Select(b => new Rect(Canvas.GetLeft(b) / rate, Canvas.GetTop(b) / rate, b.Width / rate, b.Height / rate)).ToArray(),
                    borders.Select(b => ((System.Windows.Media.CompositeTransform)b.RenderTransform).Rotation).ToArray());
            }
            else if (curOperateType == 1)
            {
                // 每格取屏幕上看到的部分（按滚动位置裁剪）
                var cells = modelcanvas.Children.Cast<Grid>().OrderBy(g => (int)g.Tag).Select(g => (ScrollViewer)g.Children[0]).ToList();
                // Template mode: each cell's ScrollViewer holds an Image, and k converts display
                // units to bitmap pixels. Example: a 960-pixel-wide bitmap shown at width 480
                // gives k = 2. Offsets (0, 120) in a 240×200 cell then crop Rect(0, 240, 480,
                // 400).
                result = modelimgTemplate.GetResultImage(cells.Select(sv => (WriteableBitmap)((Image)sv.Content).Source).ToArray(), cells.Select(sv =>
                {
                    Image image = (Image)sv.Content;
                    double k = ((WriteableBitmap)image.Source).PixelWidth / image.Width;
                    return new Rect(sv.HorizontalOffset * k, sv.VerticalOffset * k, ((Grid)sv.Parent).Width * k, ((Grid)sv.Parent).Height * k);
                }).ToArray());
            }
            else
            {
                // Splice mode: the images are ordered by their integer Tag, the order the drag
                // swaps in OnTimerTick maintain.
                result = imgSplice.GetResultImage(splicecanvas.Children.Cast<Image>().OrderBy(i => (int)i.Tag).Select(i => (BitmapSource)i.Source).ToArray());
            }
            // The composed image goes to the main editor, which stores it for sharing before the
            // share page opens.
            App.mainEditor.SetMainBitmapToSave(result);
            App.mainEditor.SavePuzzleShareImage();
            NavigationService.Navigate(new Uri("/View/SaveSharePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 清理内存
        /// </summary>
        private void ClearMemoryData()
        {
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// 清理当前页面资源
        /// </summary>
        private void ClearCurrentPuzzleResource()
        {
            // Only the resources of the mode in curOperateType are cleared.
            // ClearOtherPuzzleResource below clears the other two modes instead.
            switch (curOperateType)
            {
                case 0://自由模式，清理模板和拼图资源
                    ClearFreePuzzleResource();
                    break;
                case 1://相框模式，清理自由拼图和拼图资源
                    ClearModelPuzzleResource();
                    break;
                case 2://拼图模式，清理自由拼图和相框资源
                    ClearPicSpliceResourcce();
                    break;
            }
            ClearMemoryData();
        }

        /// <summary>
        /// 清理其他页面内存
        /// </summary>
        private void ClearOtherPuzzleResource()
        {
            switch (curOperateType)
            {
                case 0://相框/拼图
                    ClearModelPuzzleResource();
                    ClearPicSpliceResourcce();
                    break;
                case 1://自由/拼图
                    ClearFreePuzzleResource();
                    ClearPicSpliceResourcce();
                    break;
                case 2://自由/相框
                    ClearFreePuzzleResource();
                    ClearModelPuzzleResource();
                    break;
            }
            ClearMemoryData();
        }

        /// <summary>
        /// 清理相框模式资源
        /// </summary>
        private void ClearModelPuzzleResource()
        {
            // Each cell's image Source and ScrollViewer Content are detached before the children
            // are cleared. modelimgTemplate is then null until the template is rebuilt.
            foreach(UIElement ui in modelcanvas.Children)
            {
                Grid grid = ui as Grid;
                if(grid != null)
                {
                    foreach(UIElement u2 in grid.Children)
                    {
                        ScrollViewer scr = u2 as ScrollViewer;
                        if(scr != null)
                        {
                            Image img = scr.Content as Image;
                            if(img != null)
                            {
                                img.Source = null;
                            }
                            scr.Content = null;
                        }
                    }
                    grid.Children.Clear();
                }
            }
            modelcanvas.Children.Clear();
            Modelbackgroundimage.Source = null;
            modelimgTemplate = null;
        }

        /// <summary>
        /// 清理自由模式资源
        /// </summary>
        private void ClearFreePuzzleResource()
        {
            // Each border's image Source and child are detached before the canvas is cleared, and
            // FreeTemplate is set to null.
            foreach (UIElement ui in freeCanvas.Children)
            {
                Border border = ui as Border;
                if (border != null)
                {
                    Image tmg = border.Child as Image;
                    if (tmg != null)
                    {
                        tmg.Source = null;
                    }
                    border.Child = null;
                }
            }
            freeCanvas.Children.Clear();
            FreeTemplate = null;
        }

        /// <summary>
        /// 清理拼图模式资源
        /// </summary>
        private void ClearPicSpliceResourcce()
        {
            // The sources of the splice images and frame pieces are set to null, and the drag
            // references used by OnTimerTick are cleared along with the canvas.
            foreach (UIElement ui in splicecanvas.Children)
            {
                Image tmg = ui as Image;
                if (tmg != null)
                {
                    tmg.Source = null;
                }
            }
            imgSplice = null;
            splicecanvas.Children.Clear();

            foreach (UIElement ui in backgrounpanel.Children)
            {
                Image tmg= ui as Image;
                if(tmg != null)
                {
                    tmg.Source = null;
                }
            }
            backgrounpanel.Children.Clear();
            sourceImg = null;
            moveimage = null;
            pictureimage2 = null;
            pictureimage3 = null;
        }


        /// <summary>
        /// 滑动图片时遇到Grid获得焦点时，会跳动
        /// 所以修改默认滚动模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The first ScrollViewer found inside the list is kept in scrollViewer.
            ListBox listBox = sender as ListBox;
            List<ScrollViewer> viewers = new List<ScrollViewer>();
            FindVisualChild<ScrollViewer>(listBox, viewers);

            if (viewers.Count >= 1)
            {
                scrollViewer = viewers.First();
                List<ScrollBar> scrollBars = new List<ScrollBar>();
                FindVisualChild<ScrollBar>(scrollViewer, scrollBars);

                foreach (var item in scrollBars)
                {
                    if (item.Orientation == System.Windows.Controls.Orientation.Vertical)
                    {
                        item.ValueChanged -= (s, ev) => { tmr.Interval = TimeSpan.FromMilliseconds(800); };
                        // Whenever a vertical scroll bar's value changes, the auto-scroll timer
                        // interval is set to 400 ms.
                        item.ValueChanged += (s, ev) => { tmr.Interval = TimeSpan.FromMilliseconds(400); };
                    }
                }
            }
        }
    }
}
