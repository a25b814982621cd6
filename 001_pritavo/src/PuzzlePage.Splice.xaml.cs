/*
 * Builds the vertical photo splice view and lets the user reorder it. Each picture becomes an
 * Image on splicecanvas, placed at the rectangle imgSplice gives for its index, and its Tag holds
 * its current position in the order. A long press lifts a snapshot into the shared moveimage and
 * sets isHolding. While holding, drags move that copy, start tmr near the edges of sc1, and swap
 * the picture with a neighbour by animating Canvas.Top and exchanging Tags. Without a hold, drags
 * scroll sc1 and a flick starts an inertia timer; on release the copy animates back to mtop and
 * the real image reappears.
 */
using Microsoft.Phone.Controls;
using Pritavo.Phone.WpDsp;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;
namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        #region SpliceMenthod


        /// <summary>
        /// index must be valid for both imagelist and imgSplice. Each call's handlers capture their
        /// own pictureimage, but moveimage, spliceCompositeTransform, once, mtop, isHolding and tmr
        /// are page state shared by all pictures.
        /// </summary>
        public void SpliceAddPerPicture(int index)
        {
            // The rectangle from imgSplice gives both the size of the Image and its position on
            // the canvas.
            Rect r = imgSplice.GetSpliceDrawRectWithIndex(index);

            System.Windows.Controls.Image pictureimage = new System.Windows.Controls.Image();
            pictureimage.Source = imagelist[index];
            pictureimage.Width = r.Width;
            pictureimage.Height = r.Height;
            // Tag starts equal to index and changes on every swap; the neighbour search below
            // needs tags to stay unique and consecutive.
            pictureimage.Tag = index;
            Canvas.SetLeft(pictureimage, r.X);
            Canvas.SetTop(pictureimage, r.Y);

            splicecanvas.Children.Add(pictureimage);

            // Adding a picture clears any hold that was in progress.
            isHolding = false;
            GestureListener pictureimageGestureListener = GestureService.GetGestureListener(pictureimage);

            pictureimage.Hold +=
                (a, b) =>
                {
                    canvas1grid.UseOptimizedManipulationRouting = false;
                    // The WriteableBitmap renders the element itself, so the floating copy looks
                    // exactly like the picture it replaces.
                    moveimage.Source = new WriteableBitmap(pictureimage, null);
                    moveimage.Height = pictureimage.Height;
                    moveimage.Width = pictureimage.Width;
                    moveimage.Tag = pictureimage.Tag;
                    // GridPhotoSplice grows to fit the copy plus its vertical margins and never
                    // shrinks here; e.g. a 300 high picture with margins 10 and 10 on a grid 200
                    // high gives Height 320.
                    var _h = pictureimage.Height + moveimage.Margin.Top + moveimage.Margin.Bottom;
                    GridPhotoSplice.Height = GridPhotoSplice.ActualHeight < _h ? _h : GridPhotoSplice.ActualHeight;
                    spliceCompositeTransform.TranslateX = Canvas.GetLeft(pictureimage);
                    // moveimage lies outside the scrolled content, so the scroll offset is
                    // subtracted; a canvas top of 900 with offset 600 puts the copy at 300.
                    spliceCompositeTransform.TranslateY = Canvas.GetTop(pictureimage) - sc1.VerticalOffset;
                    moveimage.Visibility = Visibility.Visible;
                    pictureimage.Visibility = Visibility.Collapsed;
                    sourceImg = pictureimage;
                    isHolding = true;
                    moveimage.RenderTransform = spliceCompositeTransform;
                    // mtop is the canvas top the copy returns to on release; swaps below update
                    // it.
                    mtop = Canvas.GetTop(pictureimage);
                };
            pictureimageGestureListener.DragDelta += (a_, b) =>
            {
                //上下位置调整和滚屏
                if (!isHolding)
                {
                    // Without a hold the drag scrolls sc1 by hand; a finger moving down (positive
                    // change) lowers the offset.
                    sc1.ScrollToVerticalOffset(sc1.VerticalOffset - b.VerticalChange);
                    b.Handled = true;
                    return;
                }
                spliceCompositeTransform.TranslateX += b.HorizontalChange;
                spliceCompositeTransform.TranslateY += b.VerticalChange;
                var _point = b.GetPosition(sc1);
                // Within 100 px of the top of sc1 moveup is set and tmr started, and beyond 500 px
                // it is cleared and tmr started; both return before any swap check, and between
                // the two bounds tmr is stopped.
                if (_point.Y < 100)
                {
                    moveup = true;
                    if (!tmr.IsEnabled)
                    {
                        tmr.Start();
                    }
                    return;
                }
                if (_point.Y > 500)
                {
                    moveup = false;
                    if (!tmr.IsEnabled)
                    {
                        tmr.Start();
                    }
                    return;
                }
                tmr.Stop();
                //调整数组的位置
                try
                {
                    // The finger position in canvas1grid coordinates is compared directly with
                    // Canvas.Top values of the pictures.
                    nowpoint = b.GetPosition(this.canvas1grid);
                    // once allows a single swap at a time; it turns true again when that swap's
                    // storyboard completes or the hold ends.
                    if (once)
                    {
                        // Finds the neighbours whose tags are one less and one more than the
                        // dragged picture's.
                        foreach (Image bi in splicecanvas.Children)
                        {
                            if ((int)(bi.Tag) == (int)pictureimage.Tag - 1)
                            {
                                pictureimage2 = bi;
                            }
                            else if ((int)(bi.Tag) == (int)pictureimage.Tag + 1)
                            {
                                pictureimage3 = bi;
                            }

                        }
                        Storyboard mystory = new Storyboard();

                        // Swap up when the finger is above the smaller of the two bottoms measured
                        // from the upper neighbour's top, and not already first. Example:
                        // neighbour top 0 height 200, dragged top 200 height 300: threshold 200;
                        // dragged animates to 0, neighbour to 200 - 200 + 300 = 300, so they fill
                        // 0–300 and 300–500.
                        if (nowpoint.Y < Math.Min(Canvas.GetTop(pictureimage2) + pictureimage.Height, Canvas.GetTop(pictureimage2) + pictureimage2.Height) && (int)(pictureimage.Tag) != 0)
                        {
                            DoubleAnimation mtop = new DoubleAnimation() { From = Canvas.GetTop(pictureimage), To = Canvas.GetTop(pictureimage2) };
                            mtop.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            mtop.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                            Storyboard.SetTarget(mtop, pictureimage);
                            Storyboard.SetTargetProperty(mtop, new PropertyPath("(Canvas.Top)"));
                            DoubleAnimation _mtop = new DoubleAnimation() { From = Canvas.GetTop(pictureimage2), To = Canvas.GetTop(pictureimage) - pictureimage2.Height + pictureimage.Height };
                            _mtop.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            _mtop.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                            Storyboard.SetTarget(_mtop, pictureimage2);
                            Storyboard.SetTargetProperty(_mtop, new PropertyPath("(Canvas.Top)"));
                            mystory.Children.Add(_mtop);
                            mystory.Children.Add(mtop);
                            // Tags exchange: the dragged picture takes one less, the neighbour
                            // takes its old value, and moveimage mirrors the dragged tag.
                            moveimage.Tag = (int)(pictureimage.Tag) - 1;
                            pictureimage.Tag = (int)(pictureimage.Tag) - 1;
                            pictureimage2.Tag = (int)(pictureimage.Tag) + 1;
                            // Read before the animation begins, this is still the neighbour's old
                            // top, which is the dragged picture's new top.
                            this.mtop = Canvas.GetTop(pictureimage2);
                            mystory.Begin();
                            once = false;
                            // Marks the splice as changed and not saved.
                            PritavoDefine.IsRecentlyChanged = true;
                            PritavoDefine.IsSaved = false;
                        }
                        else if (nowpoint.Y > Math.Max(Canvas.GetTop(pictureimage3) + pictureimage3.Height - pictureimage.Height, Canvas.GetTop(pictureimage3)) && (int)(pictureimage.Tag) != (imagelist.Count - 1))
                        {
                            DoubleAnimation _mtop = new DoubleAnimation() { From = Canvas.GetTop(pictureimage), To = Canvas.GetTop(pictureimage3) + pictureimage3.Height - pictureimage.Height };
                            _mtop.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            _mtop.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                            Storyboard.SetTarget(_mtop, pictureimage);
                            Storyboard.SetTargetProperty(_mtop, new PropertyPath("(Canvas.Top)"));
                            DoubleAnimation mtop = new DoubleAnimation() { From = Canvas.GetTop(pictureimage3), To = Canvas.GetTop(pictureimage) };
                            mtop.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                            mtop.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                            Storyboard.SetTarget(mtop, pictureimage3);
                            Storyboard.SetTargetProperty(mtop, new PropertyPath("(Canvas.Top)"));
                            mystory.Children.Add(mtop);
                            mystory.Children.Add(_mtop);
                            moveimage.Tag = (int)(pictureimage.Tag) + 1;
                            pictureimage.Tag = (int)(pictureimage.Tag) + 1;
                            pictureimage3.Tag = (int)(pictureimage.Tag) - 1;
                            // Matches the target of the dragged picture's animation, so the copy
                            // returns to its new slot.
                            this.mtop = Canvas.GetTop(pictureimage3) + pictureimage3.Height - pictureimage.Height;
                            mystory.Begin();
                            once = false;
                            PritavoDefine.IsRecentlyChanged = true;
                            PritavoDefine.IsSaved = false;
                        }
                        // Completed is attached after Begin, which still works because the
                        // storyboard runs asynchronously; if no swap happened the empty storyboard
                        // is never begun.
                        mystory.Completed += (sender, e) => { once = true; };
                    }
                }
                catch
                {

                }

            };

            // A tap on the scroll viewer halts inertial scrolling.
            sc1.MouseLeftButtonDown += (a, b) =>
            {
                //滑动停止
                if (_scrollViewerInertiaTimer != null)
                {
                    _scrollViewerInertiaTimer.Stop();
                }
            };
            // Only a drag without a hold gives inertia, and a release with zero velocity is
            // ignored. Positive velocity sets _isScrollUp, and the step per tick is the speed
            // divided by INERTIARATE.
            pictureimageGestureListener.DragCompleted += (a, b) =>
            {
                if (!isHolding)
                {
                    // 记录关键参数
                    if (b.VerticalVelocity == 0)
                        return;
                    _isScrollUp = b.VerticalVelocity > 0;
                    _velocityPerScrollTime = Math.Abs(b.VerticalVelocity / INERTIARATE);

                    // 启动计时器，模拟滚动操作
                    _scrollViewerInertiaTimer.Start();

                    // 阻止当前拖拽处理程序的传播过程
                    b.Handled = true;
                }
            };

            // Ends a hold: clears isHolding, stops edge scrolling and allows swaps again, then
            // animates the copy back over 0.5 s.
            pictureimageGestureListener.GestureCompleted += (a, b) =>
            {
                try
                {
                    if (!isHolding)
                    {
                        b.Handled = true;
                        return;
                    }
                    isHolding = false;
                    tmr.Stop();
                    once = true;
                }
                catch
                {

                }
                moveimage.RenderTransform = spliceCompositeTransform;
                Storyboard _sb = new Storyboard();
                // Only To is given, so the animation starts from the copy's current translation;
                // the scroll offset is subtracted for the same reason as at the hold.
                DoubleAnimation _top = new DoubleAnimation() { To = mtop - sc1.VerticalOffset };
                _top.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                _top.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                Storyboard.SetTarget(_top, moveimage);
                Storyboard.SetTargetProperty(_top, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));
                DoubleAnimation _left = new DoubleAnimation() { To = Canvas.GetLeft(pictureimage) };
                _left.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                _left.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                Storyboard.SetTarget(_left, moveimage);
                Storyboard.SetTargetProperty(_left, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                _sb.Children.Add(_left);
                _sb.Children.Add(_top);
                _sb.Begin();
                _sb.Completed += (sender, e) =>
                {
                    pictureimage.Visibility = Visibility.Visible;
                    moveimage.Visibility = Visibility.Collapsed;
                    // The transform reset is queued on the dispatcher so it runs after the current
                    // completion callback; the grid height returns to SPLICEHEIGHT.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        moveimage.RenderTransform = null;
                        spliceCompositeTransform.TranslateX = 0;
                        spliceCompositeTransform.TranslateY = 0;
                        GridPhotoSplice.Height = SPLICEHEIGHT;
                    });
                };
            };
            // Whichever of this handler and the GestureCompleted one runs first while holding
            // clears isHolding, so the other returns early and the return animation starts once.
            pictureimageGestureListener.DragCompleted += (a, b) =>
            {
                try
                {
                    if (!isHolding)
                    {
                        b.Handled = true;
                        return;
                    }
                    isHolding = false;
                    tmr.Stop();
                    once = true;
                }
                catch
                {

                }

                moveimage.RenderTransform = spliceCompositeTransform;
                Storyboard _sb = new Storyboard();
                DoubleAnimation _top = new DoubleAnimation() { To = mtop - sc1.VerticalOffset };
                _top.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                _top.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                Storyboard.SetTarget(_top, moveimage);
                Storyboard.SetTargetProperty(_top, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));
                DoubleAnimation _left = new DoubleAnimation() { To = Canvas.GetLeft(pictureimage) };
                _left.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                _left.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
                Storyboard.SetTarget(_left, moveimage);
                Storyboard.SetTargetProperty(_left, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                _sb.Children.Add(_left);
                _sb.Children.Add(_top);
                _sb.Begin();
                _sb.Completed += (sender, e) =>
                {
                    pictureimage.Visibility = Visibility.Visible;
                    moveimage.Visibility = Visibility.Collapsed;
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        moveimage.RenderTransform = null;
                        spliceCompositeTransform.TranslateX = 0;
                        spliceCompositeTransform.TranslateY = 0;
                        GridPhotoSplice.Height = SPLICEHEIGHT;
                    });
                };
            };

        }
        #endregion
        /// <summary>
        /// With reLoadListFlag true, imagelist starts empty; with false, the existing bitmaps are
        /// kept so pictures can be added again. The layout object is replaced and both canvases are
        /// emptied.
        /// </summary>
        private void PhotoSpliceReset(bool reLoadListFlag)
        {
            if (reLoadListFlag)
            {
                imagelist = new List<WriteableBitmap>();
            }
            imgSplice = new CImageSplice();
            splicecanvas.Children.Clear();
            backgrounpanel.Children.Clear();
        }
        /// <summary>
        /// Moves and resizes the element to the rectangle for index i; the cast means bit must be
        /// an Image.
        /// </summary>
        private void spliceSetRec(int i, UIElement bit)
        {
            Rect r = imgSplice.GetSpliceDrawRectWithIndex(i);
            Canvas.SetLeft(bit, r.X);
            Canvas.SetTop(bit, r.Y);
            ((Image)bit).Height = r.Height;
            ((Image)bit).Width = r.Width;
        }

        private void canvas1grid_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Marking the manipulation handled keeps it from reaching elements above canvas1grid.
            e.Handled = true;
        }
    }
}
