/*
 * Manages the list of chosen photos and the free-form collage mode of the puzzle page. Tapping an
 * entry in PuzzleLsbEffect removes it while m_DeleteFlag is set, and dragging any of the four
 * source lists starts m_BackgroundWorkerLoadPhoto once the list is scrolled near its bottom. The
 * start button fills imagelist from the chosen photos and builds one of three layouts, chosen by
 * curOperateType. In free mode each image becomes a Border on freeCanvas, placed by a template
 * file chosen by the image count and freebptnum, and the user can then drag, pinch, double tap and
 * restack it. Children[i] of freeCanvas always belongs to imagelist[i], and moveone names the one
 * border that currently takes gestures.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Microsoft.Phone;
using Microsoft.Phone.Controls;

using PostClient.Micloud;

using WindowsPhoneClient.Data;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        /// <summary>
        /// Handles a tap in the chosen-photo list. Whatever happened, it ends by refreshing the
        /// count text and clearing the selection.
        /// </summary>
        private void PuzzleLsbEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_DeleteFlag)
            {
                // The flag is cleared before RemoveAt because removing the selected item changes
                // the selection and re-enters this handler. With the flag already false, that
                // re-entry only refreshes the text, so a second item is not removed.
                m_DeleteFlag = false;
                if (PuzzleLsbEffect.SelectedIndex != -1)
                {
                    PuzzleLsbEffect.Items.RemoveAt(PuzzleLsbEffect.SelectedIndex);
                }
                boolflag = false;
            }
            // The count is read after any removal, so it shows how many photos remain.
            textBlock1.Text = string.Format("当前选中{0}张（最多9张）", PuzzleLsbEffect.Items.Count);
            // Clearing the selection lets the same entry raise SelectionChanged again when tapped.
            // The re-entry this causes finds the flag false and only rewrites the text.
            PuzzleLsbEffect.SelectedIndex = -1;
        }

        /// <summary>
        /// Searches the visual tree breadth first and returns the first descendant that is a T, or
        /// null if there is none, for example before the control's template is applied. The root
        /// itself is never tested. For a ListBox, its Border is checked and queued at depth 1, and
        /// the ScrollViewer inside it is returned at depth 2.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root)
            where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                // Children are walked from last to first, so when several siblings match, the one
                // with the highest index is returned.
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    // A child that does not match is queued, so its own children are checked only
                    // after all of its siblings.
                    queue.Enqueue(child);
                }
            }
            return null;
        }


        // “在线相册”加载
        private void Samplenextpage()
        {
            // The ScrollViewer is looked up on every call. If it is null, the list is not laid out
            // yet and nothing is loaded.
            var scrollViewer = FindChildOfType<ScrollViewer>(SampleListBox);
            if (scrollViewer == null)
            {
                return;
            }
            // A load starts when the list is within 5 pixels of its end. For example, with
            // ScrollableHeight 800, any VerticalOffset from 795 up triggers it. All four lists
            // share one worker, and the IsBusy check keeps RunWorkerAsync from being called while
            // a load is running, which would throw.
            if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 5 && !m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }

        // “相册”加载
        private void Cameranextpage()
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(CameraListBox);
            if (scrollViewer == null)
            {
                return;
            }
            // Unlike the online album, this uses a strict comparison, so an offset exactly 5
            // pixels above the end does not trigger a load.
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 5 && !m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }

        // “保存”加载
        private void Savednextpage()
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(SavedListBox);
            if (scrollViewer == null)
            {
                return;
            }
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 5 && !m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }

        // “其他”加载
        private void Othernextpage()
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(OtherListBox);
            if (scrollViewer == null)
            {
                return;
            }
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 5 && !m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }

        /// <summary>
        /// DragDelta fires many times during one drag, so the bottom check runs continuously while
        /// the finger moves. The worker's IsBusy guard limits this to one load at a time.
        /// </summary>
        private void Sample_DragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            Samplenextpage();
        }

        private void Camera_DragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            Cameranextpage();
        }

        private void Saved_DragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            Savednextpage();
        }

        private void Other_DragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            Othernextpage();
        }

        /// <summary>
        /// Passing true drops the decoded bitmaps, which the start button does before decoding
        /// afresh. Passing false keeps imagelist, so switching into free mode can rebuild from
        /// images already loaded.
        /// </summary>
        private void FreePuzzleReset(bool reLoadListFlag)
        {
            if (reLoadListFlag)
            {
                imagelist = new List<WriteableBitmap>();
            }
            // The canvas must be emptied because freeAddp appends one border per image, and
            // freePuzzleChangePosition finds borders by image index. Leftover borders would shift
            // those indices.
            freeCanvas.Children.Clear();

            // A new template object is made, so the next ResetAllImageRectWithFile starts from a
            // fresh instance.
            FreeTemplate = new Pritavo.Phone.WpDsp.CImageFreePuzzle();
            freebackgroundimage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Requires at least two chosen photos. Otherwise it shows a 300-wide message and returns
        /// without changing any state.
        /// </summary>
        private void btnStartPuzzle_Click(object sender, EventArgs e)
        {
            ClearMemoryData();
            if (this.PuzzleLsbEffect.Items.Count < 2)
            {
                // The message box is a shared instance: its margin, width and text are set on
                // Current() before Show().
                MsgBox.MsgBtn.Current().Margin = new Thickness(135, 700, 0, 0);
                MsgBox.Text text = new MsgBox.Text("拼图需要至少2张图片");
                MsgBox.MsgBtn.Current().Width = 300;
                MsgBox.MsgBtn.Current().DataContext = text;
                MsgBox.MsgBtn.Current().Show();
                return;
            }
            // If the worker is already running, the click is ignored, and the progress bar and the
            // saved flags stay as they are.
            if (!backgroundworkerSingle.IsBusy)
            {
                // The progress bar is shown here and hidden in
                // backgroundworkerSingle_RunWorkerCompleted.
                progressBar.Show();
                backgroundworkerSingle.RunWorkerAsync();

                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }

        /// <summary>
        /// DoWork only queues its work onto the dispatcher, so the worker finishes almost at once.
        /// Hiding the bar through the same dispatcher puts the hide behind that queued work.
        /// </summary>
        private void backgroundworkerSingle_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Hide();
            });
        }

        /// <summary>
        /// The whole body is sent to the UI thread, because it reads list items and creates bitmaps
        /// and UI elements. Exceptions thrown inside the lambda never reach the worker. Only the
        /// two caught types end the work quietly, and they leave the selection popup open.
        /// </summary>
        private void backgroundworkerSingle_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // m_SaveList is rebuilt as a copy of the current selection, so it never keeps
                    // photos that were removed.
                    m_SaveList.Clear();
                    foreach (Photo photo in PuzzleLsbEffect.Items)
                    {
                        m_SaveList.Add(photo);
                    }
                    //自由拼接的加载列表
                    if (curOperateType == 0)
                    {
                        // Passing true gives a fresh imagelist, so bitmaps from an earlier run are
                        // not appended to.
                        FreePuzzleReset(true);
                        foreach (Photo photo in PuzzleLsbEffect.Items)
                        {
                            WriteableBitmap mainbmp = null;
                            // An Index of -1 means the photo carries its own image in Img.
                            // Otherwise the photo is read from m_PictureCollection at Index and
                            // decoded as JPEG, limited to maxImageSize in each dimension.
                            if (photo.Index == -1)
                            {
                                mainbmp = photo.Img.ToWriteableBimtapEx();
                            }
                            else
                            {
                                // The using block disposes the picture stream as soon as decoding
                                // ends.
                                using (var stream = photo.m_PictureCollection[photo.Index].GetImage())
                                {
                                    mainbmp = PictureDecoder.DecodeJpeg(stream, maxImageSize, maxImageSize);
                                }
                            }
                            imagelist.Add(mainbmp);
                        }
                        // With no images, it returns before the grid is shown, and the popup stays
                        // open.
                        if (imagelist.Count == 0)
                        {
                            return;
                        }
                        GridFreePuzzle.Visibility = Visibility.Visible;
                        StartFreePuzzle();
                        // Free mode sets the application bar with 1, style mode with 0 and photo
                        // splice with 2, so these values do not match curOperateType.
                        ResetApplicationBarStatus(1);
                    }
                    //样式拼接的加载列表
                    else if (curOperateType == 1)
                    {
                        ModelPuzzleReset(true);
                        foreach (Photo photo in PuzzleLsbEffect.Items)
                        {
                            WriteableBitmap mainbmp = null;
                            if (photo.Index == -1)
                            {
                                mainbmp = photo.Img.ToWriteableBimtapEx();
                            }
                            else
                            {
                                using (var stream = photo.m_PictureCollection[photo.Index].GetImage())
                                {
                                    mainbmp = PictureDecoder.DecodeJpeg(stream, maxImageSize, maxImageSize);
                                }
                            }
                            imagelist.Add(mainbmp);
                        }
                        if (imagelist.Count == 0)
                        {
                            return;
                        }

                        GridModelPuzzle.Visibility = Visibility.Visible;

                        StartModelPuzzle();
                        ResetApplicationBarStatus(0);
                    }
                    //照片拼接的加载列表
                    else if (curOperateType == 2)
                    {
                        PhotoSpliceReset(true);
                        foreach (Photo photo in PuzzleLsbEffect.Items)
                        {
                            WriteableBitmap mainbmp = null;
                            if (photo.Index == -1)
                            {
                                mainbmp = photo.Img.ToWriteableBimtapEx();
                            }
                            else
                            {
                                using (var stream = photo.m_PictureCollection[photo.Index].GetImage())
                                {
                                    mainbmp = PictureDecoder.DecodeJpeg(stream, maxImageSize, maxImageSize);
                                }
                            }
                            imagelist.Add(mainbmp);
                        }
                        // Splicing needs at least two images, so a single image also returns with
                        // the popup still open.
                        if (imagelist.Count == 0 || imagelist.Count == 1)
                        {
                            return;
                        }
                        GridPhotoSplice.Visibility = Visibility.Visible;
                        StartPhotoSplice();

                        ResetApplicationBarStatus(2);
                    }

                    // These lines run only after a layout is built. Every early return and every
                    // caught exception skips them.
                    popupSelectPic.IsOpen = false;
                    MyApplicationBar.Visibility = Visibility.Visible;

                    ClearMemoryData();
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                catch (ArgumentNullException)
                {
                    return;
                }
            });
        }

        //开始自由拼图
        private void StartFreePuzzle()
        {
            //根据张数读取模板
            FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-00" + freebptnum + ".zypt", 1, true);
            // The background source is loaded only the first time. FreePuzzleReset collapses the
            // image on every reset, so later runs only make it visible again.
            if (!isFirstLoadFreeList)
            {
                isFirstLoadFreeList = true;
                BitmapImage image = new BitmapImage(new Uri("/SuCai/Puzzle/FreePuzzle/0.jpg", UriKind.Relative));
                freebackgroundimage.Visibility = Visibility.Visible;
                freebackgroundimage.Source = image;
            }
            else
            {
                freebackgroundimage.Visibility = Visibility.Visible;
            }

            // Borders are added in imagelist order, which creates the index match that
            // freePuzzleChangePosition relies on.
            for (int i = 0; i < imagelist.Count; i++)
            {
                freeAddp(i);
            }
        }

        /// <summary>
        /// Creates the border for image i and wires its gesture handlers. Every handler closes over
        /// i, this border, its transform and the pinch state below, so each border keeps its own
        /// copy of that state. A handler does nothing unless moveone equals i, and moveone is set
        /// only by pressing this border.
        /// </summary>
        public void freeAddp(int i)
        {
            //image具有外边框（可以通过image的rect来计算宽高）
            Rect imagerect = FreeTemplate.GetImageRectWithIndex(i, imagelist[i].PixelWidth, imagelist[i].PixelHeight);
            // The size and position are the template rect scaled by rate. For example, a rate of
            // 0.5 turns a 200×300 rect at (10,20) into a 100×150 border at (5,10).
            Border border = new Border();
            border.Width = imagerect.Width * rate;
            border.Height = imagerect.Height * rate;
            // With the origin at the centre, the template rotation and pinch rotation turn the
            // border about its middle.
            border.RenderTransformOrigin = new Point(0.5, 0.5);
            Canvas.SetLeft(border, imagerect.X * rate);
            Canvas.SetTop(border, imagerect.Y * rate);

            // Initial z values run from 0 to Count-1 in list order, so the last image starts on
            // top.
            Canvas.SetZIndex(border, i);

            var transform = new CompositeTransform();
            transform.Rotation = FreeTemplate.GetImageRotationWithIndex(i);
            border.RenderTransform = transform;
            Image image = new Image();
            image.Source = FreeTemplate.AddBorder(imagelist[i]);
            border.Child = image;
            freeCanvas.Children.Add(border);
            //Image图片用触控控制
            Microsoft.Phone.Controls.GestureListener listener = Microsoft.Phone.Controls.GestureService.GetGestureListener(border);
            // A press makes this border the gesture target and brings it to the top while keeping
            // z values 0..Count-1. For example, with four borders, pressing the one at z 1 sets it
            // to 4, and the loop then lowers every value above 1: the borders at 2 and 3 become 1
            // and 2, and the pressed one becomes 3.
            border.MouseLeftButtonDown += (a, e) =>
            {
                moveone = i;
                int index = Canvas.GetZIndex(border);
                if (index != imagelist.Count - 1)
                {
                    Canvas.SetZIndex(border, imagelist.Count);
                    foreach (Border iborder in freeCanvas.Children)
                    {
                        if (Canvas.GetZIndex(iborder) > index)
                        {
                            Canvas.SetZIndex(iborder, Canvas.GetZIndex(iborder) - 1);
                        }
                    }
                    PritavoDefine.IsRecentlyChanged = true;
                    PritavoDefine.IsSaved = false;
                }
            };
            // When a gesture ends, no border is the target, so the next drag or pinch needs a new
            // press.
            listener.GestureCompleted += (a, e) =>
            {
                moveone = -1;
            };

            // isNeedResume is true while a drag has moved the transform but DragCompleted has not
            // yet folded that movement into the canvas position.
            bool isNeedResume = false;
            listener.DragDelta += (a, e) =>
            {
                // Gestures that start on a border other than the pressed one are marked handled
                // and ignored.
                if (moveone != i)
                {
                    e.Handled = true;
                    return;
                }
                isNeedResume = true;
                // While dragging, only the render transform moves. Canvas.Left and Canvas.Top
                // change once, when the drag completes.
                transform.TranslateX += e.HorizontalChange;
                transform.TranslateY += e.VerticalChange;
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            };
            listener.DragCompleted += (a, e) =>
            {
                // The drag offset is folded into the canvas position and the translation is reset
                // to zero. Between drags, the transform then holds only rotation, so pinch and
                // double tap can work from Canvas.Left and Canvas.Top alone.
                Canvas.SetTop(border, Canvas.GetTop(border) + transform.TranslateY);
                Canvas.SetLeft(border, Canvas.GetLeft(border) + transform.TranslateX);
                transform.TranslateX = 0;
                transform.TranslateY = 0;

                isNeedResume = false;
            };

            // This covers a gesture that ends without DragCompleted. The pending offset is folded
            // in the same way, and it is skipped when DragCompleted has already done so.
            listener.GestureCompleted += (a, e) =>
            {
                //手势结束时的处理
                if (!isNeedResume) return;
                //拖动中的位移在结束时写回位置
                Canvas.SetTop(border, Canvas.GetTop(border) + transform.TranslateY);
                Canvas.SetLeft(border, Canvas.GetLeft(border) + transform.TranslateX);
                transform.TranslateX = 0;
                transform.TranslateY = 0;
            };

            // The pinch state starts from the border's current values, so it holds a real position
            // and size before any PinchStarted.
            double orgTouchTop = 0;
            double orgTouchleft = 0;
            double orgh = border.Height;
            double orgw = border.Width;
            double orgrotation = 0;

            double orgleft = Canvas.GetLeft(border);
            double orgtop = Canvas.GetTop(border);
            listener.PinchStarted += (a, e) =>
            {
                if (moveone != i)
                {
                    e.Handled = true;
                    return;
                }
                // The midpoint of the two touches, in the border's own coordinates. Keeping this
                // point fixed on the canvas is what the scaling below aims for.
                orgTouchTop = (e.GetPosition(border, 0).Y + e.GetPosition(border, 1).Y) / 2;
                orgTouchleft = (e.GetPosition(border, 0).X + e.GetPosition(border, 1).X) / 2;
                orgh = border.Height;
                orgw = border.Width;
                orgrotation = transform.Rotation;

                orgleft = Canvas.GetLeft(border);
                orgtop = Canvas.GetTop(border);
            };

            listener.PinchDelta += (a, e) =>
            {
                if (moveone != i)
                {
                    e.Handled = true;
                    return;
                }

                // Scaling is allowed while both sides are at most 1024, or whenever the pinch
                // shrinks. The size is the size at pinch start times DistanceRatio. Left shifts by
                // (ratio-1)·midpoint so the midpoint stays fixed. For example, with orgleft 100,
                // orgTouchleft 50, orgw 200 and ratio 1.5, the border becomes 300 wide at left 75,
                // and the touch point stays at canvas x 150.
                if ((border.Width <= 1024 && border.Height <= 1024) || e.DistanceRatio < 1)
                {
                    Canvas.SetLeft(border, orgleft - (e.DistanceRatio - 1) * orgTouchleft);
                    Canvas.SetTop(border, orgtop - (e.DistanceRatio - 1) * orgTouchTop);

                    border.Height = orgh * e.DistanceRatio;
                    border.Width = e.DistanceRatio * orgw;
                }
                // Rotation is applied even when the size limit blocks scaling. It is always the
                // angle at pinch start plus the total angle change.
                transform.Rotation = orgrotation + e.TotalAngleDelta;
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            };

            listener.PinchCompleted += (a, e) =>
            {
                if (moveone != i)
                {
                    e.Handled = true;
                    return;
                }
                // The end state is stored as the new baseline, although PinchStarted captures
                // these values again anyway.
                orgh = border.Height;
                orgw = border.Width;
                orgrotation = transform.Rotation;

                orgleft = Canvas.GetLeft(border);
                orgtop = Canvas.GetTop(border);
            };

            // A double tap doubles the border if both new sides stay under 1024, moving it up and
            // left by half its old size so its centre stays put. For example, 200×100 at (300,400)
            // becomes 400×200 at (200,350). Unlike the other gestures, this does not check
            // moveone.
            border.DoubleTap += (a, e) =>
            {
                if (border.Height * 2 < 1024 && border.Width * 2 < 1024)
                {
                    orgleft = Canvas.GetLeft(border);
                    orgtop = Canvas.GetTop(border);
                    Canvas.SetLeft(border, orgleft - border.Width / 2);
                    Canvas.SetTop(border, orgtop - border.Height / 2);

                    border.Height = border.Height * 2;
                    border.Width = border.Width * 2;
                    PritavoDefine.IsRecentlyChanged = true;
                    PritavoDefine.IsSaved = false;
                }
            };
        }

        /// <summary>
        /// 更改自由拼图的样式
        /// </summary>
        private void btnLast_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps back through template styles 1 to 5 for the current image count, wrapping from
            // 1 to 5, then animates every border to its new rect.
            if (freebptnum > 1)
            {
                freebptnum--;
                FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-00" + freebptnum + ".zypt", 1, true);
            }
            else
            {
                // When wrapping, the file name is written with style 5 directly, and the counter
                // is set to 5 afterwards to match.
                FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-005.zypt", 1, true);
                freebptnum = 5;
            }
            for (int i = 0; i < imagelist.Count; i++)
            {
                freePuzzleChangePosition(i);
            }
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }

        /// <summary>
        /// Steps forward through styles 1 to 5, wrapping from 5 to 1. For example, with three
        /// images at style 5, it loads "SuCai/Puzzle/FreePuzzle/003-001.zypt" and sets freebptnum
        /// to 1.
        /// </summary>
        private void btnNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (freebptnum < 5)
            {
                freebptnum++;
                FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-00" + freebptnum + ".zypt", 1, true);
            }
            else
            {
                FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-001.zypt", 1, true);
                freebptnum = 1;
            }
            for (int i = 0; i < imagelist.Count; i++)
            {
                freePuzzleChangePosition(i);
            }
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }
        //改变图片的尺寸和位置
        private void freePuzzleChangePosition(int i)
        {
            //image具有外边框（可以通过image的rect来计算宽高）
            Rect imagerect = FreeTemplate.GetImageRectWithIndex(i, imagelist[i].PixelWidth, imagelist[i].PixelHeight);

            // Border i is taken by child position, not by z order. Pressing a border changes only
            // its ZIndex, so the position still matches imagelist[i].
            Border border = (Border)this.freeCanvas.Children[i];
            Image image = (Image)border.Child;
            WriteableBitmap bmp = (WriteableBitmap)image.Source;
            // Four animations move each border from its current left, top, height and width to the
            // new template rect in 0.5 s with ease in and out. Borders that were dragged or
            // pinched return to the template too.
            Storyboard boardTrans = new Storyboard();
            DoubleAnimation doubleAnimationTransX = new DoubleAnimation();
            doubleAnimationTransX.From = Canvas.GetLeft(border);
            doubleAnimationTransX.To = imagerect.X * rate;
            doubleAnimationTransX.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            doubleAnimationTransX.EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            Storyboard.SetTarget(doubleAnimationTransX, border);
            // Canvas.Left is an attached property, so its path needs parentheses around the owner
            // type and property name.
            Storyboard.SetTargetProperty(doubleAnimationTransX, new PropertyPath("(Canvas.Left)"));

            DoubleAnimation doubleAnimationTransY = new DoubleAnimation();
            doubleAnimationTransY.From = Canvas.GetTop(border);
            doubleAnimationTransY.To = imagerect.Y * rate;
            doubleAnimationTransY.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            doubleAnimationTransY.EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            Storyboard.SetTarget(doubleAnimationTransY, border);
            Storyboard.SetTargetProperty(doubleAnimationTransY, new PropertyPath("(Canvas.Top)"));

            DoubleAnimation doubleAnimationscaleH = new DoubleAnimation();
            doubleAnimationscaleH.From = border.Height;
            doubleAnimationscaleH.To = imagerect.Height * rate;
            doubleAnimationscaleH.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            doubleAnimationscaleH.EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            Storyboard.SetTarget(doubleAnimationscaleH, border);
            Storyboard.SetTargetProperty(doubleAnimationscaleH, new PropertyPath("(Height)"));

            DoubleAnimation doubleAnimationscaleW = new DoubleAnimation();
            doubleAnimationscaleW.From = border.Width;
            doubleAnimationscaleW.To = imagerect.Width * rate;
            doubleAnimationscaleW.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            doubleAnimationscaleW.EasingFunction = new CubicEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            Storyboard.SetTarget(doubleAnimationscaleW, border);
            Storyboard.SetTargetProperty(doubleAnimationscaleW, new PropertyPath("(Width)"));


            boardTrans.Children.Add(doubleAnimationTransX);
            boardTrans.Children.Add(doubleAnimationTransY);
            boardTrans.Children.Add(doubleAnimationscaleH);
            boardTrans.Children.Add(doubleAnimationscaleW);
            // The storyboard would hold the animated values after it ends and override later
            // drags, pinches and double taps, so it is stopped then and the end values are set.
            boardTrans.Completed += (a, e) =>
            {
                boardTrans.Stop();
                Canvas.SetLeft(border, imagerect.X * rate);
                Canvas.SetTop(border, imagerect.Y * rate);
                border.Height = imagerect.Height * rate;
                border.Width = imagerect.Width * rate;
            };
            // The new arrangement's rotation replaces the old one and any pinch rotation.
            ((CompositeTransform)border.RenderTransform).Rotation = FreeTemplate.GetImageRotationWithIndex(i);
            // The rotation jumps to its new value at once, while the position and size are
            // animated.
            boardTrans.Begin();
        }

        /// <summary>
        /// Switches the page to free mode and rebuilds the free layout from the images already in
        /// imagelist. It does nothing if free mode is already active. freebptnum is kept, so the
        /// last chosen style is reused.
        /// </summary>
        private void Item_FreePuzzle_Click(object sender, System.EventArgs e)
        {
            ClearMemoryData();
            if (curOperateType == 0)
            {
                return;
            }

            // The mode is set before the empty check below. With no images loaded, a later tap on
            // this item returns at once, and the start button then builds the free layout.
            curOperateType = 0;

            ClearOtherPuzzleResource();
            ResetLayOut(0);

            // Passing false keeps the decoded bitmaps, and only the canvas, template and
            // background are reset.
            FreePuzzleReset(false);
            if (imagelist.Count == 0)
            {
                return;
            }

            // The template name joins "00", the image count, "-00" and the style number. For
            // example, four images at style 2 load "SuCai/Puzzle/FreePuzzle/004-002.zypt".
            FreeTemplate.ResetAllImageRectWithFile("SuCai/Puzzle/FreePuzzle/00" + imagelist.Count + "-00" + freebptnum + ".zypt", 1, true);
            if (!isFirstLoadFreeList)
            {
                isFirstLoadFreeList = true;
                BitmapImage image = new BitmapImage(new Uri("/SuCai/Puzzle/FreePuzzle/0.jpg", UriKind.Relative));
                freebackgroundimage.Visibility = Visibility.Visible;
                freebackgroundimage.Source = image;
            }
            else
            {
                freebackgroundimage.Visibility = Visibility.Visible;
            }

            // Borders are recreated in list order, which restores the index match between
            // freeCanvas children and imagelist.
            for (int i = 0; i < imagelist.Count; i++)
            {
                freeAddp(i);
            }

            ResetApplicationBarStatus(1);

            // Switching modes counts as a change, so the collage is marked unsaved.
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }
    }
}
