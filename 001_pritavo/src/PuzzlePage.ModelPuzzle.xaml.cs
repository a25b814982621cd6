/*
 * Runs the template-collage mode of the puzzle page. A frame template, chosen by image count and
 * style, lays out one cell per picture on modelcanvas, and each cell is a Grid holding a
 * ScrollViewer with the picture. Tapping a cell selects it, dragging pans its picture with
 * timer-driven inertia, and holding lifts the cell so it can be dropped onto another cell. The
 * Hold handler stores the lifted cell, its origin and its scroll offsets in page fields;
 * OnDragCompleted reads them to animate either a swap or a return home, then snaps the cells to
 * template rectangles. StartModelPuzzle must run before any drag, since it builds the cells and
 * the inertia timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Pritavo.Phone.WpDsp;
using pritavo.CommonCs;
using Microsoft.Phone.Controls;
using ImageTools;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using Wp8CameraFilterComp;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using System.Windows.Resources;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using UmengSDK;
using System.Windows.Threading;
using System.Security.Cryptography;
using Microsoft.Phone.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        /// <summary>
        /// Finishes a drag in one of two ways: it starts inertial panning of the picture, or it
        /// drops a lifted cell. The per-cell listener only calls this when move is false, so from
        /// that path only the inertia branch runs. The drop branch relies on the fields filled by
        /// the Hold handler.
        /// </summary>
        public void OnDragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (!move)
            {
                // A positive velocity means the finger moved down or right, so the timers move the
                // offset the other way. The picture follows the finger.
                isScrollUp = e.VerticalVelocity > 0;
                isScrollLeft = e.HorizontalVelocity > 0;
                // Per-tick step is the fling speed divided by INERTIARATE. Each tick then lowers
                // it by INERTIADECREASEPERTIME until it reaches zero or below, which stops its
                // timer.
                verticalVelocityPerScrollTime = Math.Abs(e.VerticalVelocity / INERTIARATE);
                horizontalVelocityPerScrollTime = Math.Abs(e.HorizontalVelocity / INERTIARATE);
                // The timers are created in StartModelPuzzle and act on whichever ScrollViewer
                // DragDelta last stored in perModelScrollViewer.
                verticalScrollViewerInertiaTimer.Start();
                horizontalScrollViewerInertiaTimer.Start();
                return;
            }
            // isEndDeal stays true until the swap or return animation completes.
            isEndDeal = true;
            bool isfound = false;
            // The cast expects every canvas child to be a cell Grid. The drop point is read in
            // canvas coordinates and tested against each cell's rectangle with strict bounds.
            foreach (Grid perGrid in this.modelcanvas.Children)
            {
                Point p = e.GetPosition(this.modelcanvas);
                // The lifted cell is excluded because it sits under the finger itself. Only the
                // first cell hit is used, because of the break below.
                if (p.X > Canvas.GetLeft(perGrid) && p.X < Canvas.GetLeft(perGrid) + perGrid.Width && p.Y > Canvas.GetTop(perGrid) && p.Y < Canvas.GetTop(perGrid) + perGrid.Height && perGrid != this.modelPuzzleGrid)
                {
                    // During the animation the lifted cell is drawn above the target, and both are
                    // reset to 0 when it completes.
                    Canvas.SetZIndex(perGrid, 1);
                    Canvas.SetZIndex(this.modelPuzzleGrid, 2);
                    isfound = true;
                    // The lifted cell moves to the target's current spot, and the target moves to
                    // the lifted cell's spot saved at Hold. All ten animations share the same 0.5
                    // s cubic ease, so they finish together.
                    Storyboard sb = new Storyboard();
                    DoubleAnimation da_Left1 = new DoubleAnimation();
                    da_Left1.From = Canvas.GetLeft(modelPuzzleGrid);
                    da_Left1.To = Canvas.GetLeft(perGrid);
                    da_Left1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_Left1.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_Left1, this.modelPuzzleGrid);
                    Storyboard.SetTargetProperty(da_Left1, new PropertyPath("(Canvas.Left)"));
                    DoubleAnimation da_Top1 = new DoubleAnimation();
                    da_Top1.From = Canvas.GetTop(modelPuzzleGrid);
                    da_Top1.To = Canvas.GetTop(perGrid);
                    da_Top1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_Top1.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_Top1, this.modelPuzzleGrid);
                    Storyboard.SetTargetProperty(da_Top1, new PropertyPath("(Canvas.Top)"));
                    DoubleAnimation da_Left2 = new DoubleAnimation();
                    da_Left2.From = Canvas.GetLeft(perGrid);
                    da_Left2.To = changeoriginleft;
                    da_Left2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_Left2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_Left2, perGrid);
                    Storyboard.SetTargetProperty(da_Left2, new PropertyPath("(Canvas.Left)"));
                    DoubleAnimation da_Top2 = new DoubleAnimation();
                    da_Top2.From = Canvas.GetTop(perGrid);
                    da_Top2.To = changeorigintop;
                    da_Top2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_Top2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_Top2, perGrid);
                    Storyboard.SetTargetProperty(da_Top2, new PropertyPath("(Canvas.Top)"));
                    // The sizes are exchanged. The lifted cell takes the target's size, and the
                    // target takes the lifted cell's size, which the drag never changed.
                    DoubleAnimation da_height = new DoubleAnimation();
                    da_height.From = modelPuzzleGrid.Height;
                    da_height.To = perGrid.Height;
                    da_height.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_height.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_height, this.modelPuzzleGrid);
                    Storyboard.SetTargetProperty(da_height, new PropertyPath("(Height)"));
                    DoubleAnimation da_width = new DoubleAnimation();
                    da_width.From = modelPuzzleGrid.Width;
                    da_width.To = perGrid.Width;
                    da_width.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_width.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_width, this.modelPuzzleGrid);
                    Storyboard.SetTargetProperty(da_width, new PropertyPath("(Width)"));
                    DoubleAnimation da_height2 = new DoubleAnimation();
                    da_height2.From = perGrid.Height;
                    da_height2.To = modelPuzzleGrid.Height;
                    da_height2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_height2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_height2, perGrid);
                    Storyboard.SetTargetProperty(da_height2, new PropertyPath("(Height)"));
                    DoubleAnimation da_width2 = new DoubleAnimation();
                    da_width2.From = perGrid.Width;
                    da_width2.To = modelPuzzleGrid.Width;
                    da_width2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_width2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_width2, perGrid);
                    Storyboard.SetTargetProperty(da_width2, new PropertyPath("(Width)"));
                    // The target's picture is reached through its first child, the ScrollViewer
                    // added in ModelAddPerPicture.
                    ScrollViewer sv2 = perGrid.Children[0] as ScrollViewer;
                    Image pictureimage2 = sv2.Content as Image;
                    // pictureimage is refreshed from the ScrollViewer stored at Hold, so both
                    // pictures refer to the cells being swapped.
                    pictureimage = this.perModelScrollViewer.Content as Image;
                    DoubleAnimation da_image = new DoubleAnimation();
                    da_image.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_image.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_image, this.pictureimage);
                    DoubleAnimation da_image2 = new DoubleAnimation();
                    da_image2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    da_image2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                    Storyboard.SetTarget(da_image2, pictureimage2);
                    // Picks the dimension that makes the picture cover its new cell. For example,
                    // a 600x300 picture going into a 200x200 cell gives 3 > 1.5, so its height
                    // animates to 200. Its width is set to NaN and is recomputed on completion as
                    // 200*width/height. The animation has no From, so it starts from the current
                    // value.
                    if (pictureimage.ActualWidth / perGrid.ActualWidth > pictureimage.ActualHeight / perGrid.ActualHeight)
                    {
                        pictureimage.Width = double.NaN;
                        Storyboard.SetTargetProperty(da_image, new PropertyPath("(Height)"));
                        da_image.To = perGrid.ActualHeight;
                    }
                    else
                    {
                        pictureimage.Height = double.NaN;
                        Storyboard.SetTargetProperty(da_image, new PropertyPath("(Width)"));
                        da_image.To = perGrid.ActualWidth;
                    }
                    // Same choice for the target's picture, measured against the lifted cell's
                    // size as it was before the swap started.
                    if (pictureimage2.ActualWidth / modelPuzzleGrid.ActualWidth > pictureimage2.ActualHeight / modelPuzzleGrid.ActualHeight)
                    {
                        pictureimage2.Width = double.NaN;
                        Storyboard.SetTargetProperty(da_image2, new PropertyPath("(Height)"));
                        da_image2.To = modelPuzzleGrid.ActualHeight;
                    }
                    else
                    {
                        pictureimage2.Height = double.NaN;
                        Storyboard.SetTargetProperty(da_image2, new PropertyPath("(Width)"));
                        da_image2.To = modelPuzzleGrid.ActualWidth;
                    }
                    // The animations target different properties or elements, so the order in
                    // which they are added does not matter.
                    sb.Children.Add(da_Left2);
                    sb.Children.Add(da_Top2);
                    sb.Children.Add(da_Left1);
                    sb.Children.Add(da_Top1);
                    sb.Children.Add(da_height);
                    sb.Children.Add(da_width);
                    sb.Children.Add(da_height2);
                    sb.Children.Add(da_width2);
                    sb.Children.Add(da_image);
                    sb.Children.Add(da_image2);
                    sb.Begin();
                    // The handler is attached after Begin. Completion comes on a later frame, so
                    // it still fires.
                    sb.Completed += new EventHandler((object s, EventArgs args) =>
                    {
                        WriteableBitmap wb = (WriteableBitmap)pictureimage.Source;
                        // Math.Max(1, ...) keeps a zero-sized bitmap or cell from dividing by
                        // zero.
                        rat1 = wb.PixelHeight / (double)Math.Max(1, wb.PixelWidth);
                        rat2 = modelPuzzleGrid.Height / Math.Max(1, modelPuzzleGrid.Width);

                        // NaN > 0 is false, so the NaN dimension left by the branch above is
                        // rebuilt from the bitmap's aspect ratio.
                        if (!(pictureimage.Width > 0))
                        {
                            pictureimage.Width = pictureimage.Height * wb.PixelWidth / Math.Max(1, wb.PixelHeight);
                        }
                        else if (!(pictureimage.Height > 0))
                        {
                            pictureimage.Height = pictureimage.Width * wb.PixelHeight / Math.Max(1, wb.PixelWidth);
                        }

                        WriteableBitmap wb2 = (WriteableBitmap)pictureimage2.Source;

                        if (!(pictureimage2.Width > 0))
                        {
                            pictureimage2.Width = pictureimage2.Height * wb2.PixelWidth / Math.Max(1, wb2.PixelHeight);
                        }
                        else if (!(pictureimage2.Height > 0))
                        {
                            pictureimage2.Height = pictureimage2.Width * wb2.PixelHeight / Math.Max(1, wb2.PixelWidth);
                        }

                        // Both cells return to z-index 0 so that later drags start from a level
                        // stack.
                        Canvas.SetZIndex(modelPuzzleGrid, 0);
                        Canvas.SetZIndex(perGrid, 0);
                        // The tags are swapped so that each Tag keeps the template slot index its
                        // cell now occupies, not the picture it shows.
                        int movedTag = (int)modelPuzzleGrid.Tag;
                        int targetTag = (int)perGrid.Tag;
                        modelPuzzleGrid.Tag = targetTag;
                        perGrid.Tag = movedTag;

                        // Both cells are snapped onto exact template rectangles. The search looks
                        // for one whose origin lies within 5 px of the cell's position, which
                        // removes any drift left by the animation.
                        for (int i = 0; i < imagelist.Count; i++)
                        {
                            Rect r = modelimgTemplate.GetTemplatePuzzleRectWithIndex(i);
                            // Once snapped, the picture is kept at least as large as the cell so
                            // no gap shows. It is capped at modelmaxwh on each side, and the cap
                            // is applied last, so it wins when it is smaller than the cell.
                            if (Math.Abs(Canvas.GetLeft(modelPuzzleGrid) - r.X) < 5 && Math.Abs(Canvas.GetTop(modelPuzzleGrid) - r.Y) < 5)
                            {
                                Canvas.SetLeft(modelPuzzleGrid, r.X);
                                Canvas.SetTop(modelPuzzleGrid, r.Y);
                                modelPuzzleGrid.Width = r.Width;
                                modelPuzzleGrid.Height = r.Height;
                                if (pictureimage.Width < modelPuzzleGrid.Width)
                                {
                                    pictureimage.Width = modelPuzzleGrid.Width;
                                }
                                if (pictureimage.Height < modelPuzzleGrid.Height)
                                {
                                    pictureimage.Height = modelPuzzleGrid.Height;
                                }
                                if (pictureimage.Width > modelmaxwh)
                                {
                                    pictureimage.Width = modelmaxwh;
                                }
                                if (pictureimage.Height > modelmaxwh)
                                {
                                    pictureimage.Height = modelmaxwh;
                                }
                            }
                            else if (Math.Abs(Canvas.GetLeft(perGrid) - r.X) < 5 && Math.Abs(Canvas.GetTop(perGrid) - r.Y) < 5)
                            {
                                // The same snapping and clamping applies to the target cell. The
                                // else means one template rectangle is never given to both cells.
                                Canvas.SetLeft(perGrid, r.X);
                                Canvas.SetTop(perGrid, r.Y);
                                perGrid.Width = r.Width;
                                perGrid.Height = r.Height;

                                if (pictureimage2.Width < perGrid.Width)
                                {
                                    pictureimage2.Width = perGrid.Width;
                                }
                                if (pictureimage2.Height < perGrid.Height)
                                {
                                    pictureimage2.Height = perGrid.Height;
                                }
                                if (pictureimage2.Width > modelmaxwh)
                                {
                                    pictureimage2.Width = modelmaxwh;
                                }
                                if (pictureimage2.Height > modelmaxwh)
                                {
                                    pictureimage2.Height = modelmaxwh;
                                }
                            }
                        }



                        // The flags are cleared only after the animation, so the canvas takes no
                        // new input mid-swap.
                        isEndDeal = false;
                        this.modelcanvas.IsHitTestVisible = true;
                    });
                    // Marks the collage as changed and unsaved.
                    PritavoDefine.IsRecentlyChanged = true;
                    PritavoDefine.IsSaved = false;
                    break;
                }
            }

            // When no cell was hit, only the lifted cell animates back to the origin recorded at
            // Hold.
            if (!isfound)
            {
                Storyboard sb = new Storyboard();
                DoubleAnimation da_Left2 = new DoubleAnimation();
                da_Left2.From = Canvas.GetLeft(modelPuzzleGrid);
                da_Left2.To = changeoriginleft;
                da_Left2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                da_Left2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                Storyboard.SetTarget(da_Left2, this.modelPuzzleGrid);
                Storyboard.SetTargetProperty(da_Left2, new PropertyPath("(Canvas.Left)"));
                DoubleAnimation da_Top2 = new DoubleAnimation();
                da_Top2.From = Canvas.GetTop(modelPuzzleGrid);
                da_Top2.To = changeorigintop;
                da_Top2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                da_Top2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
                Storyboard.SetTarget(da_Top2, this.modelPuzzleGrid);
                Storyboard.SetTargetProperty(da_Top2, new PropertyPath("(Canvas.Top)"));
                sb.Children.Add(da_Left2);
                sb.Children.Add(da_Top2);
                sb.Begin();
                // Restores the default z-index and unlocks input once the cell is home.
                sb.Completed += new EventHandler((object s, EventArgs args) =>
                {
                    Canvas.SetZIndex(modelPuzzleGrid, 0);
                    isEndDeal = false;
                    this.modelcanvas.IsHitTestVisible = true;
                });
            }

            // The steps below run at once, before either animation completes. They restore the
            // scroll offsets captured at Hold and remove the translucent overlay added at Hold.
            move = false;
            this.perModelScrollViewer.ScrollToHorizontalOffset(changeoriginHorizontal);
            this.perModelScrollViewer.ScrollToVerticalOffset(changeoriginVertical);
            this.perModelScrollViewer.Opacity = 1;
            this.perModelScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.perModelScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.modelPuzzleGrid.Children.Remove(changeimage);
            this.modelPuzzleGrid.Opacity = 1;
            this.pictureimage.Opacity = 1;

            // Both move and needResumeImage are cleared so the next drag pans instead of moving a
            // cell.
            needResumeImage = false;
        }
        
        //切换到模板拼图
        private void Item_ModelPuzzle_Click(object sender, EventArgs e)
        {
            // Memory is cleared even when the mode is already active; only the rebuild is skipped.
            ClearMemoryData();
            if (curOperateType == 1)
            {
                return;
            }
            curOperateType = 1;
            ClearOtherPuzzleResource();
            ResetLayOut(1);
            // Passing false keeps the loaded image list and only clears the cells and the
            // template.
            ModelPuzzleReset(false);
            // With no images there is nothing to lay out, so the application bar is also left
            // unchanged.
            if (imagelist.Count == 0)
            {
                return;
            }
            StartModelPuzzle();
            ResetApplicationBarStatus(0);
            PritavoDefine.IsRecentlyChanged = true;
            PritavoDefine.IsSaved = false;
        }

        private void ModelPuzzleReset(bool reLoadListFlag)
        {
            // Only a true flag discards the image list. The canvas and the template object are
            // always replaced, which drops every old cell with its handlers.
            if (reLoadListFlag)
            {
                imagelist = new List<WriteableBitmap>();
            }
            modelcanvas.Children.Clear();
            modelimgTemplate = new CImageTemplatePuzzle();
        }

        //开始模板拼图：按张数和样式读取模板，相框和底纹用选中的边框（未选时用第一个）
        private void StartModelPuzzle()
        {
            // Uses the selected border item, or a built-in default when nothing is selected.
            Item frame = modelbackplistbox.SelectedItem as Item ?? new Item(null, "SuCai/Puzzle/ModelPuzzle/BianKuang/10040000.ptbj", "/SuCai/Puzzle/ModelPuzzle/BianKuang/dw0000.jpg", null, 0, true);
            // The template file name joins the image count and the style number. With 3 images and
            // modelbptnum 2 it reads "003-002.mtpt". The template must be read before any cell is
            // added, because the cell rectangles come from it.
            modelimgTemplate.ReadTemplatePuzzleFrameFile(frame.OriginalData, "SuCai/Puzzle/ModelPuzzle/00" + imagelist.Count + "-00" + modelbptnum + ".mtpt", frame.IsIsolatedStorageFile);
            modelimgTemplate.SetTextureImage(MaterialImage(frame.BackData, frame.IsIsolatedStorageFile));
            Modelbackgroundimage.Source = modelimgTemplate.GetResultFrameImage(MODELPUZZLEWIDTH);
            // Both timers are created once and then reused. Only the vertical one is null-checked
            // because both are created in the same block.
            if (verticalScrollViewerInertiaTimer == null)
            {
                verticalScrollViewerInertiaTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(INERTIATIMERINTERVAL) };
                verticalScrollViewerInertiaTimer.Tick += (a, b) =>
                {
                    // A tick first checks for a used-up step and stops, so a timer started with
                    // zero velocity ends on its first tick.
                    if (verticalVelocityPerScrollTime <= 0) { verticalScrollViewerInertiaTimer.Stop(); return; }
                    perModelScrollViewer.ScrollToVerticalOffset(perModelScrollViewer.VerticalOffset + (isScrollUp ? -verticalVelocityPerScrollTime : verticalVelocityPerScrollTime));
                    verticalVelocityPerScrollTime -= INERTIADECREASEPERTIME;
                };
                horizontalScrollViewerInertiaTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(INERTIATIMERINTERVAL) };
                horizontalScrollViewerInertiaTimer.Tick += (a, b) =>
                {
                    if (horizontalVelocityPerScrollTime <= 0) { horizontalScrollViewerInertiaTimer.Stop(); return; }
                    perModelScrollViewer.ScrollToHorizontalOffset(perModelScrollViewer.HorizontalOffset + (isScrollLeft ? -horizontalVelocityPerScrollTime : horizontalVelocityPerScrollTime));
                    horizontalVelocityPerScrollTime -= INERTIADECREASEPERTIME;
                };
            }
            // Cell i shows imagelist[i] in template rectangle i.
            for (int i = 0; i < imagelist.Count; i++)
            {
                ModelAddPerPicture(i);
            }
        }

        //每个格子：ScrollViewer里放图片，点选后可旋转/翻转/替换，按住后拖到别的格子交换
        private void ModelAddPerPicture(int i)
        {
            // Each cell Grid takes the template rectangle's size and position, and its Tag starts
            // as the slot index.
            Rect r = modelimgTemplate.GetTemplatePuzzleRectWithIndex(i);
            Grid grid = new Grid() { Width = r.Width, Height = r.Height, Tag = i };
            Canvas.SetLeft(grid, r.X);
            Canvas.SetTop(grid, r.Y);
            WriteableBitmap bmp = imagelist[i];
            Image image = new Image() { Source = bmp, Stretch = System.Windows.Media.Stretch.Fill };
            // The picture is scaled to cover the cell plus 10 px of slack. For example, a 400x800
            // bitmap in a 200x200 cell has ratio 2 > 1, so its width is 210 and its height
            // 800*(210/400) = 420, leaving room to pan.
            if ((double)bmp.PixelHeight / Math.Max(1, bmp.PixelWidth) > r.Height / Math.Max(1.0, r.Width))
            {
                image.Width = r.Width + 10;
                image.Height = bmp.PixelHeight * ((r.Width + 10) / Math.Max(1, bmp.PixelWidth));
            }
            else
            {
                image.Height = r.Height + 10;
                image.Width = bmp.PixelWidth * ((r.Height + 10) / Math.Max(1, bmp.PixelHeight));
            }
            // The ScrollViewer clips the oversized picture to the cell and provides the pan
            // offsets.
            ScrollViewer sv = new ScrollViewer() { Content = image, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            grid.Children.Add(sv);
            modelcanvas.Children.Add(grid);

            // A single selectrect is shared across cells. It is taken off the previously selected
            // cell before being added here, since an element can have only one parent.
            grid.Tap += (a, e) =>
            {
                if (selectgrid != null)
                {
                    selectgrid.Children.Remove(selectrect);
                }
                selectgrid = grid;
                grid.Children.Add(selectrect);
                SingPicBottomLayout(true);
            };
            // Holding lifts the cell and records in page fields everything OnDragCompleted needs
            // to swap it or send it back.
            grid.Hold += (a, e) =>
            {
                move = true;
                needResumeImage = true;
                modelPuzzleGrid = grid;
                perModelScrollViewer = sv;
                pictureimage = image;
                changeoriginleft = Canvas.GetLeft(grid);
                changeorigintop = Canvas.GetTop(grid);
                changeoriginHorizontal = sv.HorizontalOffset;
                changeoriginVertical = sv.VerticalOffset;
                // A white overlay with alpha 0x66 marks the lifted cell, and z-index 2 keeps it
                // above the other cells while it is dragged.
                changeimage = new Border() { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF)) };
                grid.Children.Add(changeimage);
                Canvas.SetZIndex(grid, 2);
            };
            // Drags go through the toolkit GestureListener attached to each cell.
            GestureListener listener = GestureService.GetGestureListener(grid);
            listener.DragDelta += (a, e) =>
            {
                // In move mode the finger delta moves the whole cell across the canvas.
                if (move)
                {
                    Canvas.SetLeft(grid, Canvas.GetLeft(grid) + e.HorizontalChange);
                    Canvas.SetTop(grid, Canvas.GetTop(grid) + e.VerticalChange);
                    return;
                }
                // Otherwise the picture pans against the finger. Storing sv here points the
                // inertia timers at this cell.
                perModelScrollViewer = sv;
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - e.HorizontalChange);
                sv.ScrollToVerticalOffset(sv.VerticalOffset - e.VerticalChange);
            };
            //抬起的格子落下时用完整的交换（ModelGridDrop），否则格子里的图片惯性滚动
            listener.DragCompleted += (a, e) =>
            {
                // A lifted cell is dropped through ModelGridDrop. Any other drag ends in
                // OnDragCompleted, which starts inertia.
                if (move)
                {
                    new ModelGridDrop() { page = this }.ModelPuzzleGrid_Tap(a, e);
                    return;
                }
                OnDragCompleted(a, e);
            };
        }

        public void ScrollViewer_OnScrollingVHOperation(object s, RoutedPropertyChangedEventArgs<double> args)
        {
            // Starts loading more photos once the list is within 250 px of its bottom. The IsBusy
            // check matters because a BackgroundWorker throws if RunWorkerAsync is called while it
            // is running. The check reads the scrollViewer field, not the sender.
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 250 && !this.m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                this.m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }

        public void ScrollViewer_OnScrollingVHOperation_VVVV(object s, RoutedPropertyChangedEventArgs<double> args)
        {
            // Same bottom-of-list trigger and busy check as the handler above.
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 250 && !this.m_BackgroundWorkerLoadPhoto.IsBusy)
            {
                this.m_BackgroundWorkerLoadPhoto.RunWorkerAsync();
            }
        }
    }
}
