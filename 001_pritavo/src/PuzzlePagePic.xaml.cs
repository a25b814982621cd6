/*
 * Handles the edit commands for the selected puzzle cell and the switch into photo splicing mode.
 * The photo chooser callback only stores the chosen stream and a flag.
 * backgroundworkerReplace_DoWork takes a stream as its argument, then checks and scales the
 * picture and swaps it at the cell's index in three parallel lists. Rotate and flip act on the
 * WriteableBitmap shown in the selected cell's ScrollViewer. Splicing builds frame strips through
 * imgSplice, stacks them in a canvas and adds every picture, using a drag ghost image and an
 * inertia timer that are created once and reused. Each edit marks the work as recently changed and
 * unsaved through PritavoDefine.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Pritavo.Phone.WpDsp;
using pritavo.CommonCs;
using pritavo.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        #region backgroundworkerReplace_DoWork
        //选择替换后处理
        private void backgroundworkerReplace_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body is queued to the dispatcher because it creates bitmap objects and
            // touches page controls, which belong to the UI thread. The worker thread does nothing
            // beyond queuing this call.
            base.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    WriteableBitmap writebmpReplacePic;//最新选择的图片

                    BitmapImage bmp = new BitmapImage();
                    // The stream is disposed as soon as the bitmap has been given it.
                    using (Stream s = e.Argument as Stream)
                    {
                        bmp.SetSource(s);
                    }
                    writebmpReplacePic = new WriteableBitmap(bmp);//得到最新的图片数据
                    // A rejected photo leaves the cell, the thumbnail list and the save list
                    // untouched; only the progress bar is hidden.
                    if (!IsPhotoAvailable(writebmpReplacePic.PixelWidth, writebmpReplacePic.PixelHeight))//判断图片是否符合要求
                    {
                        MessageBox.Show("该图片长宽比不符合拼图要求，无法替换！");
                        progressBar.Hide();
                        return;
                    }
                    // From here on only the scaled bitmap is used, so the lists below store the
                    // scaled copy and not the original photo.
                    writebmpReplacePic = ResizePuzzleImage(writebmpReplacePic);//将图片等比缩放为编辑区长宽最接近图片的长宽
                    // The selected cell's first child must be a ScrollViewer whose content is an
                    // Image. Any other layout makes these casts throw, and the catch below reports
                    // that as a read failure.
                    var sc = (ScrollViewer)selectgrid.Children[0];
                    Image image = (Image)sc.Content;
                    image.Source = null;
                    int nOperatePhotoIndex = 0;
                    // The index is the position of selectgrid among the children of modelcanvas,
                    // and the cast requires every child to be a Grid. If selectgrid is not found,
                    // the index ends at the child count and the list access below throws into the
                    // catch.
                    foreach (Grid item in modelcanvas.Children)//获取图片索引号
                    {
                        //通过编辑区的Grid控件找到对应的缩略图
                        if (item == selectgrid)
                        {
                            break;
                        }
                        nOperatePhotoIndex++;
                    }
                    //修改替换图片的缩略图数据，先将原缩略图数据更换为最新选择的图片后再改变其尺寸为编辑区适合的尺寸
                    imagelist.Remove(imagelist[nOperatePhotoIndex]);
                    imagelist.Insert(nOperatePhotoIndex, writebmpReplacePic);
                    PuzzleLsbEffect.Items.RemoveAt(nOperatePhotoIndex);
                    // The thumbnail is decoded from a JPEG copy of the scaled bitmap, written with
                    // orientation 0 and quality 100, so the list shows the same picture that goes
                    // into the cell.
                    MemoryStream ms = new MemoryStream();
                    writebmpReplacePic.SaveJpeg(ms, writebmpReplacePic.PixelWidth, writebmpReplacePic.PixelHeight, 0, 100);
                    ms.Seek(0, SeekOrigin.Begin);
                    BitmapImage bmpnew = new BitmapImage();
                    bmpnew.SetSource(ms);
                    ms.Close();
                    // MAXSELECTINDEX is post-incremented, so each new Photo takes the current
                    // number and leaves the next one higher. The same Photo object is placed in
                    // both the thumbnail list and the save list.
                    Photo photo = new Photo(bmpnew, this.MAXSELECTINDEX++, null, -1);
                    PuzzleLsbEffect.Items.Insert(nOperatePhotoIndex, photo);
                    m_SaveList.Remove(m_SaveList[nOperatePhotoIndex]);
                    m_SaveList.Insert(nOperatePhotoIndex, photo);

                    // Math.Max keeps a zero width from causing a division by zero.
                    double scWriteableBitmap = (double)writebmpReplacePic.PixelHeight / (double)Math.Max(1, writebmpReplacePic.PixelWidth);//新图片的比列
                    double scSelectGrid = selectgrid.Height / Math.Max(1.0, selectgrid.Width); ;//编辑区的比例
                    //编辑区的大小+10，以便后面判断用
                    if (scWriteableBitmap > scSelectGrid)//图片比较长
                    {
                        image.Width = selectgrid.Width + 10;
                        image.Height = writebmpReplacePic.PixelHeight * ((selectgrid.Width + 10) / Math.Max(1, writebmpReplacePic.PixelWidth));
                    }
                    else
                    {
                        image.Height = selectgrid.Height + 10;
                        image.Width = writebmpReplacePic.PixelWidth * ((selectgrid.Height + 10) / Math.Max(1, writebmpReplacePic.PixelHeight));
                    }
                    image.Source = writebmpReplacePic;
                    // Panning starts again from the top-left corner for the new picture.
                    sc.ScrollToVerticalOffset(0);
                    sc.ScrollToHorizontalOffset(0);
                    progressBar.Hide();

                }
                catch (Exception)
                {
                    // Any failure on the way hides the progress bar and shows the failure message
                    // instead of letting the exception escape the dispatcher call.
                    progressBar.Hide();
                    MessageBox.Show("图片读取失败，无法替换！");
                    return;
                }
            });
        }
        #endregion
        //替换选中的格子图片
        private void btnReplacePic_Click(object sender, RoutedEventArgs e)
        {
            // A new chooser and a new handler subscription are created on each tap.
            PhotoChooserTask photochooser = new PhotoChooserTask();
            photochooser.Completed += photochooser_Completed;
            photochooser.Show();
        }

        #region photochooser_Completed
        private void photochooser_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Only an OK result stores the stream, raises _bChooserReturn and marks the work
                // unsaved. A cancelled chooser changes nothing, and no replacement is started
                // here.
                _streamChooser = e.ChosenPhoto;
                _bChooserReturn = true;
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }
        #endregion

        #region 旋转、翻转
        private void btnRotatePic_Click(object sender, RoutedEventArgs e)
        {
            var sc = (ScrollViewer)selectgrid.Children[0];
            Image image = (Image)sc.Content;
            WriteableBitmap bitmap = (WriteableBitmap)image.Source;
            // A 90 degree rotation swaps width and height, for example turning 400 by 300 into 300
            // by 400. The cover sizing is therefore recomputed in the same way as in the replace
            // step.
            bitmap = bitmap.RotateFlip(90);
            //更改编辑区图片长宽高
            double writeablebmpSC = (double)bitmap.PixelHeight / (double)Math.Max(1, bitmap.PixelWidth);//新图片的比列
            double selectgridSc = selectgrid.Height / Math.Max(1.0, selectgrid.Width); ;//编辑区的比例
            //编辑区的大小+10，以便后面判断用
            if (writeablebmpSC > selectgridSc)//图片比较长
            {
                image.Width = selectgrid.Width + 10;
                image.Height = bitmap.PixelHeight * ((selectgrid.Width + 10) / Math.Max(1, bitmap.PixelWidth));
            }
            else
            {
                image.Height = selectgrid.Height + 10;
                image.Width = bitmap.PixelWidth * ((selectgrid.Height + 10) / Math.Max(1, bitmap.PixelHeight));
            }
            image.Source = bitmap; 
            // The scroll reset is queued so that it runs after this handler returns, once the new
            // image size can take part in layout.
            Dispatcher.BeginInvoke(() =>
            {
                sc.ScrollToVerticalOffset(0);
                sc.ScrollToHorizontalOffset(0);
            });
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }

        private void btnLeftRightPic_Click(object sender, RoutedEventArgs e)
        {
            var sc = (ScrollViewer)selectgrid.Children[0];
            Image image = (Image)sc.Content;
            WriteableBitmap bitmap = (WriteableBitmap)image.Source;
            // A mirror keeps the pixel dimensions, so unlike rotation it leaves the image size as
            // it is.
            bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Horizontal);
            image.Source = bitmap;

            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }
        private void btnTopBottomPic_Click(object sender, RoutedEventArgs e)
        {
           
            var sc = (ScrollViewer)selectgrid.Children[0];
            Image image = (Image)sc.Content;
            WriteableBitmap bitmap = (WriteableBitmap)image.Source;
            // A vertical flip also keeps the dimensions, so only the source is swapped.
            bitmap = bitmap.FlipEx(WriteableBitmapEx.FlipMode.Vertical);
            image.Source = bitmap;

            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }
        #endregion

        #region 照片拼接处理
        //切换拼图类型之前，处理成拼图准备状态
        private void Item_PicSplice_Click(object sender, EventArgs e)
        {
            // Memory is cleared even when splicing is already active and the method returns at
            // once.
            ClearMemoryData();
            if (this.curOperateType == 2)
            {
                return;
            }
            else
            {
                // Type 2 means photo splicing here and in the ResetLayOut and
                // ResetApplicationBarStatus calls.
                this.curOperateType = 2;//当前操作变为照片拼接
                ClearOtherPuzzleResource();
                this.ResetLayOut(2);
                PhotoSpliceReset(false);//照片拼图重置,此时列表中已经加载了图片资源
                // With no picture or only one, the layout is reset but the splice grid is not
                // shown and StartPhotoSplice is not called.
                if (this.imagelist.Count == 0 || this.imagelist.Count == 1)
                {
                    return;
                }
                else
                {
                    this.MyApplicationBar.Visibility = Visibility.Visible;
                    this.popupSelectPic.IsOpen = false;
                    this.GridPhotoSplice.Visibility = Visibility.Visible;
                    StartPhotoSplice();//进入照片拼图
                    ResetApplicationBarStatus(2);
                }
            }
        }

        #region 照片拼接
        private void StartPhotoSplice()
        {
            // The inertia timer is built once and reused. Each tick moves sc1 by
            // _velocityPerScrollTime in the stored direction and then lowers that step by
            // INERTIADECREASEPERTIME, stopping at zero or at either scroll edge. For example, a
            // step of 30 with a decrease of 5 moves 30, 25, 20, 15, 10 and 5, a total of 105, and
            // then stops.
            if (_scrollViewerInertiaTimer == null)
            {
                _scrollViewerInertiaTimer = new DispatcherTimer();//惯性滑动的定时器
                _scrollViewerInertiaTimer.Interval = TimeSpan.FromMilliseconds(INERTIATIMERINTERVAL);
                _scrollViewerInertiaTimer.Tick += (a, b) =>
                {
                    if (_velocityPerScrollTime <= 0 || (!_isScrollUp && sc1.VerticalOffset >= sc1.ScrollableHeight) || (_isScrollUp && sc1.VerticalOffset <= 0))
                    {
                        _scrollViewerInertiaTimer.Stop();
                        _velocityPerScrollTime = 0;
                    }
                    else
                    {
                        sc1.ScrollToVerticalOffset(_isScrollUp ? (sc1.VerticalOffset - _velocityPerScrollTime) : (sc1.VerticalOffset + _velocityPerScrollTime));
                        _velocityPerScrollTime -= INERTIADECREASEPERTIME;
                    }
                };
            }
            // These two helper images are recreated on each entry, unlike the ghost image below.
            pictureimage2 = new Image();
            pictureimage3 = new Image();
            // The drag ghost is created once. It is semi-transparent and hidden until used, and it
            // shares the margin of sc1 so that its transform offsets are measured in the
            // scroller's viewport.
            if (moveimage == null)
            {
                this.moveimage = new Image()
                {
                    //位置参数在下面按 sc1.Margin 设置
                    Opacity = 0.75,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    RenderTransformOrigin = new Point(0, 0),
                    Visibility = Visibility.Collapsed
                };
                GridPhotoSplice.Children.Add(moveimage);
                this.moveimage.RenderTransform = this.spliceCompositeTransform;
                this.moveimage.Margin = this.sc1.Margin;
                GestureListener Listener = Microsoft.Phone.Controls.GestureService.GetGestureListener(moveimage);
                Listener.GestureCompleted += (sender, e) =>
                {
                    try
                    {
                        // A gesture that ends without a hold only marks the event handled and
                        // returns. Only after a hold does it stop tmr, set once and run the return
                        // animation.
                        if (!this.isHolding)
                        {
                            e.Handled = true;
                            return;
                        }
                        this.isHolding = false;
                        tmr.Stop();
                        once = true;
                    }
                    catch { }
                    //图片动画回到初始位置
                    this.moveimage.RenderTransform = this.spliceCompositeTransform;
                    Storyboard storyboard = new Storyboard();
                    DoubleAnimation imageTopAnimation = new DoubleAnimation();
                    // The target top is mtop minus the current scroll offset, which turns a
                    // position in the scrolled content into one in the viewport. For example, mtop
                    // 600 with the view scrolled by 250 animates to 350.
                    imageTopAnimation.To = this.mtop - this.sc1.VerticalOffset;
                    imageTopAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    imageTopAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(imageTopAnimation, moveimage);
                    Storyboard.SetTargetProperty(imageTopAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));
                    DoubleAnimation imageLeftAnimation = new DoubleAnimation();
                    imageLeftAnimation.To = Canvas.GetLeft(sourceImg);
                    imageLeftAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    imageLeftAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(imageLeftAnimation, moveimage);
                    Storyboard.SetTargetProperty(imageLeftAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                    storyboard.Children.Add(imageLeftAnimation);
                    storyboard.Children.Add(imageTopAnimation);
                    storyboard.Begin();
                    // When the half-second move ends, the original picture is shown again and the
                    // ghost is hidden. The transform reset and the restore to SPLICEHEIGHT wait
                    // for one more dispatcher turn.
                    storyboard.Completed += (object sender1, EventArgs e1) =>
                    {
                        if (this.sourceImg != null)
                        {
                            this.sourceImg.Visibility = Visibility.Visible;
                        }
                        this.moveimage.Visibility = Visibility.Collapsed;
                        base.Dispatcher.BeginInvoke(() =>
                        {
                            this.moveimage.RenderTransform = null;
                            spliceCompositeTransform.TranslateX = 0;
                            spliceCompositeTransform.TranslateY = 0;
                            this.GridPhotoSplice.Height = SPLICEHEIGHT;
                        });
                    };
                };
            }
            this.canvas1grid.Visibility = Visibility.Visible;
            this.imgSplice.nSpiceWidth = 480;
            // With no background template selected, the bundled default frame and texture are read
            // from the app package. A selected Item supplies its own frame and texture, read from
            // isolated storage when IsIsolatedStorageFile is set.
            if (this.splicebackplistbox.SelectedIndex == -1)
            {
                //有黑框模板长宽
                this.imgSplice.ReadPuzzleFrameFile("SuCai/Puzzle/ModelPuzzle/BianKuang/10040000.ptbj", true);
                //素材生成的图长宽
                BitmapImage bmp = new BitmapImage(new Uri("/SuCai/Puzzle/ModelPuzzle/BianKuang/dw0000.jpg", UriKind.Relative));
                bmp.CreateOptions = BitmapCreateOptions.BackgroundCreation;//异步加载图片
                this.imgSplice.SetTextureImage(bmp);
            }
            else
            {
                //选中边框自己的相框和底纹文件（下载的在独立存储里）
                Item frame = (Item)splicebackplistbox.SelectedItem;
                this.imgSplice.ReadPuzzleFrameFile(frame.OriginalData, frame.IsIsolatedStorageFile);
                BitmapImage bmp = MaterialImage(frame.BackData, frame.IsIsolatedStorageFile);
                bmp.CreateOptions = BitmapCreateOptions.BackgroundCreation;//异步加载图片
                this.imgSplice.SetTextureImage(bmp);
            }
            // Each picture's pixel size is registered in imagelist order before
            // ResetAllSimpleFrame and GetResultFrameImage are called.
            foreach (WriteableBitmap writepic in this.imagelist)//添加图片素材的尺寸数据
            {
                this.imgSplice.AddSpliceImage(new Size(writepic.PixelWidth, writepic.PixelHeight));
            }
            this.imgSplice.ResetAllSimpleFrame();
            List<WriteableBitmap> imagepiclist = this.imgSplice.GetResultFrameImage(420);//420是最小图片呈现尺寸大小，根据拼接图片算出的总高度
            double height = 0;
            // Strips are stacked in the panel at a width of 420 and their own pixel height, and
            // the canvas height is their sum. For example, strips of 300, 500 and 200 give a
            // height of 1000.
            foreach (WriteableBitmap bmp in imagepiclist)
            {
                //由每块图片的大小获得拼图画布大小
                height = height + bmp.PixelHeight;
                Image image = new Image()
                {
                    Source = bmp,//设置最小图片呈现大小
                    Width = 420,
                    Height = bmp.PixelHeight
                };
                this.backgrounpanel.Children.Add(image);
            }
            splicecanvas.Height = height;
            // Pictures are added by index only after the canvas height has been set.
            for (int i = 0; i < this.imagelist.Count; i++)
            {
                SpliceAddPerPicture(i);
            }
            // The strip list is dropped once its bitmaps are held by Image controls, and a memory
            // cleanup follows.
            imagepiclist.Clear();
            imagepiclist = null;
            ClearMemoryData();
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }
        #endregion
        #endregion
    }
}
