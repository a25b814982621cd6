/*
 * Finishes a drag of one puzzle cell when the finger lifts. The tap handler finds which cell on
 * the page's canvas lies under the drop point. When that is a different cell, it animates the two
 * cells into each other's place and size and resizes the pictures inside them to cover their new
 * cells. A drop on no other cell slides the dragged cell back to the position saved when the drag
 * began. ModelGridDrop keeps no state of its own; it reads and writes the drag state held on its
 * PuzzlePage through same-named properties, so page must be set before the handler runs. The
 * page's isEndDeal flag stays raised until the last animation completes, or is lowered at once
 * when no picture needs resuming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Windows.Storage;
using Windows.Phone.UI.Input;
using Pritavo.Phone.WpDsp;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using ImageTools.Controls;
using ImageTools.Filtering;
using Microsoft.Xna.Framework.Media;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;
using ImageTools.IO.Bmp;
using ImageTools.IO.Jpeg;
using MyToolkit;
using MyToolkit.Multimedia;
using System.ServiceModel.Channels;
using System.Windows.Resources;
using Microsoft.Phone;
namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        private sealed partial class ModelGridDrop
        {
            //拖动的状态记在页面上（按住格子时记下），这里用同名属性取用
            public PuzzlePage page;
            /// <summary>
            /// The handler does nothing unless move is set, and clears it on every path past that
            /// check.
            /// </summary>
            bool move { get { return page.move; } set { page.move = value; } }
            /// <summary>
            /// Only read here: when false, the drop skips hit testing and animation and only resets
            /// the dragged cell's look.
            /// </summary>
            bool needResumeImage { get { return page.needResumeImage; } }
            Grid modelPuzzleGrid { get { return page.modelPuzzleGrid; } }
            Image pictureimage { get { return page.pictureimage; } set { page.pictureimage = value; } }
            ScrollViewer perModelScrollViewer { get { return page.perModelScrollViewer; } }
            /// <summary>
            /// Removed from the dragged cell at the end of the drop, if it is still a child there.
            /// </summary>
            UIElement changeimage { get { return page.changeimage; } }
            /// <summary>
            /// The four change-origin values hold where the dragged cell sat and how its picture
            /// was scrolled. A swap sends the other cell to this left/top, and a drop that resumes
            /// the image scrolls the dragged cell's viewer back to the saved offsets.
            /// </summary>
            double changeoriginleft { get { return page.changeoriginleft; } }
            double changeorigintop { get { return page.changeorigintop; } }
            double changeoriginHorizontal { get { return page.changeoriginHorizontal; } }
            double changeoriginVertical { get { return page.changeoriginVertical; } }
            /// <summary>
            /// Only written here: after a swap rat1 gets the dragged picture's bitmap
            /// height-to-width ratio and rat2 the dragged cell's height-to-width ratio.
            /// </summary>
            double rat1 { set { page.rat1 = value; } }
            double rat2 { set { page.rat2 = value; } }

            /// <summary>
            /// Handles the end of a drag, either swapping the dragged cell with the cell under the
            /// drop point or sending it back, then restores the dragged cell's opacity, scroll bars
            /// and overlay.
            /// </summary>
            public void ModelPuzzleGrid_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
            {
                if (!move)
                {
                    return;
                }
                // Raised before any animation starts; lowered in a storyboard's Completed handler,
                // or near the end of this method when no picture needs resuming.
                page.isEndDeal = true;
                if (needResumeImage)
                {
                    // The position is taken in the canvas's own coordinates so it can be compared
                    // directly with each cell's Canvas.Left and Canvas.Top.
                    var pos = e.GetPosition(page.modelcanvas);
                    bool isfound = false;
                    foreach (var child in page.modelcanvas.Children)
                    {
                        // Every child of the canvas is treated as a cell Grid; the cast throws for
                        // any other element.
                        Grid pergrid = (Grid)child;
                        double l = Canvas.GetLeft(pergrid);
                        double t = Canvas.GetTop(pergrid);
                        // Strict comparisons: a drop exactly on a cell edge, or in a gap between
                        // cells, matches nothing and ends in the slide-back below. Example: a cell
                        // at left 100 with width 50 accepts X only between 100 and 150, both
                        // excluded.
                        if (pos.X > l && pos.X < l + pergrid.Width && pos.Y > t && pos.Y < t + pergrid.Height)
                        {
                            // A drop onto the dragged cell itself does not count as a target. In
                            // that case isfound stays false and the cell slides back to where it
                            // started.
                            if (pergrid != modelPuzzleGrid)
                            {
                                // The dragged cell is drawn above the target while they cross;
                                // both return to ZIndex 0 once the swap ends.
                                Canvas.SetZIndex(pergrid, 1);
                                Canvas.SetZIndex(this.modelPuzzleGrid, 2);
                                isfound = true;
                                // The dragged cell moves to the target's place, while the target
                                // moves to the dragged cell's saved start rather than to its
                                // current drag position.
                                Storyboard newmovestoryboard = new Storyboard();
                                var dac1 = new DoubleAnimation()
                                {
                                    From = Canvas.GetLeft(this.modelPuzzleGrid),
                                    To = Canvas.GetLeft(pergrid),
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(dac1, this.modelPuzzleGrid);
                                Storyboard.SetTargetProperty(dac1, new PropertyPath("(Canvas.Left)"));

                                var dac2 = new DoubleAnimation()
                                {
                                    From = Canvas.GetTop(this.modelPuzzleGrid),
                                    To = Canvas.GetTop(pergrid),
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(dac2, this.modelPuzzleGrid);
                                Storyboard.SetTargetProperty(dac2, new PropertyPath("(Canvas.Top)"));


                                var dac3 = new DoubleAnimation()
                                {
                                    From = Canvas.GetLeft(pergrid),
                                    To = changeoriginleft,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(dac3, pergrid);
                                Storyboard.SetTargetProperty(dac3, new PropertyPath("(Canvas.Left)"));

                                var dac4 = new DoubleAnimation()
                                {
                                    From = Canvas.GetTop(pergrid),
                                    To = changeorigintop,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(dac4, pergrid);
                                Storyboard.SetTargetProperty(dac4, new PropertyPath("(Canvas.Top)"));

                                // The wac animations exchange sizes, so cells of different sizes
                                // trade their slots as well as their positions. Every From and To
                                // here is read before any animation runs.
                                var wac1 = new DoubleAnimation()
                                {
                                    From = modelPuzzleGrid.Height,
                                    To = pergrid.Height,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(wac1, this.modelPuzzleGrid);
                                Storyboard.SetTargetProperty(wac1, new PropertyPath("(Height)"));

                                var wac2 = new DoubleAnimation()
                                {
                                    From = modelPuzzleGrid.Width,
                                    To = pergrid.Width,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(wac2, this.modelPuzzleGrid);
                                Storyboard.SetTargetProperty(wac2, new PropertyPath("(Width)"));

                                var wac3 = new DoubleAnimation()
                                {
                                    From = pergrid.Height,
                                    To = modelPuzzleGrid.Height,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(wac3, pergrid);
                                Storyboard.SetTargetProperty(wac3, new PropertyPath("(Height)"));

                                var wac4 = new DoubleAnimation()
                                {
                                    From = pergrid.Width,
                                    To = modelPuzzleGrid.Width,
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(wac4, pergrid);
                                Storyboard.SetTargetProperty(wac4, new PropertyPath("(Width)"));

                                // The target cell's first child is expected to be a ScrollViewer
                                // whose content is an Image, matching the dragged cell's
                                // perModelScrollViewer.
                                var scrollviewer = (ScrollViewer)pergrid.Children[0];
                                var pictureimage2 = (Image)scrollviewer.Content;
                                // The page's pictureimage is refreshed from the dragged cell's
                                // viewer so the sizing below and the Completed handler act on that
                                // cell's picture.
                                this.pictureimage = (Image)this.perModelScrollViewer.Content;

                                // pic1 and pic2 set no From, so each starts from the picture's
                                // current value; the property they drive and their end value are
                                // chosen below.
                                var pic1 = new DoubleAnimation()
                                {
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(pic1, this.pictureimage);
                                var pic2 = new DoubleAnimation()
                                {
                                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                                };
                                Storyboard.SetTarget(pic2, pictureimage2);


                                // Scales the dragged cell's picture to cover the target cell's
                                // size, which the dragged cell is taking over. The side with the
                                // smaller ratio is matched and the other left to auto. Example: a
                                // 300x200 picture in a 100x100 cell gives 3 > 2, so Width becomes
                                // NaN and Height animates to 100.
                                if (this.pictureimage.ActualWidth / pergrid.ActualWidth > this.pictureimage.ActualHeight / pergrid.ActualHeight)
                                {
                                    this.pictureimage.Width = double.NaN;
                                    Storyboard.SetTargetProperty(pic1, new PropertyPath("(Height)"));
                                    pic1.To = pergrid.ActualHeight;
                                }
                                else
                                {
                                    this.pictureimage.Height = double.NaN;
                                    Storyboard.SetTargetProperty(pic1, new PropertyPath("(Width)"));
                                    pic1.To = pergrid.ActualWidth;
                                }
                                // The same choice for the target's picture, measured against the
                                // dragged cell's size, which the target is taking over.
                                if (pictureimage2.ActualWidth / modelPuzzleGrid.ActualWidth > pictureimage2.ActualHeight / modelPuzzleGrid.ActualHeight)
                                {
                                    pictureimage2.Width = double.NaN;
                                    Storyboard.SetTargetProperty(pic2, new PropertyPath("(Height)"));
                                    pic2.To = modelPuzzleGrid.ActualHeight;
                                }
                                else
                                {
                                    pictureimage2.Height = double.NaN;
                                    Storyboard.SetTargetProperty(pic2, new PropertyPath("(Width)"));
                                    pic2.To = modelPuzzleGrid.ActualWidth;
                                }

                                // All ten animations share the 0.5 s cubic ease, so they run in
                                // step and end together; the order they are added in has no effect
                                // on the result.
                                newmovestoryboard.Children.Add(dac3);
                                newmovestoryboard.Children.Add(dac4);
                                newmovestoryboard.Children.Add(dac1);
                                newmovestoryboard.Children.Add(dac2);
                                newmovestoryboard.Children.Add(wac1);
                                newmovestoryboard.Children.Add(wac2);
                                newmovestoryboard.Children.Add(wac3);
                                newmovestoryboard.Children.Add(wac4);
                                newmovestoryboard.Children.Add(pic1);
                                newmovestoryboard.Children.Add(pic2);
                                newmovestoryboard.Begin();
                                // A handler attached just after Begin still runs, since the
                                // storyboard only completes half a second later on the UI thread.
                                newmovestoryboard.Completed += (object sen, EventArgs ev) =>
                                {
                                    // The storyboard would hold the animated values over the ones
                                    // set here and by later drags, turns and replaces, so it is
                                    // stopped and its end values are set.
                                    newmovestoryboard.Stop();
                                    // The To values are read back from the animations, so the
                                    // cells settle on the same targets the animation used, not on
                                    // sizes read now.
                                    Canvas.SetLeft(this.modelPuzzleGrid, dac1.To.Value);
                                    Canvas.SetTop(this.modelPuzzleGrid, dac2.To.Value);
                                    Canvas.SetLeft(pergrid, dac3.To.Value);
                                    Canvas.SetTop(pergrid, dac4.To.Value);
                                    this.modelPuzzleGrid.Height = wac1.To.Value;
                                    this.modelPuzzleGrid.Width = wac2.To.Value;
                                    pergrid.Height = wac3.To.Value;
                                    pergrid.Width = wac4.To.Value;
                                    // Width was set to NaN for a picture whose height was
                                    // animated, so the NaN check picks the same property the
                                    // animation drove.
                                    this.pictureimage.SetValue(double.IsNaN(this.pictureimage.Width) ? FrameworkElement.HeightProperty : FrameworkElement.WidthProperty, pic1.To.Value);
                                    pictureimage2.SetValue(double.IsNaN(pictureimage2.Width) ? FrameworkElement.HeightProperty : FrameworkElement.WidthProperty, pic2.To.Value);
                                    WriteableBitmap wb1 = (WriteableBitmap)this.pictureimage.Source;
                                    // Math.Max(1, ...) keeps a zero pixel width or cell width from
                                    // dividing by zero.
                                    rat1 = (double)wb1.PixelHeight / (double)Math.Max(1, wb1.PixelWidth);
                                    rat2 = modelPuzzleGrid.Height / Math.Max(1, modelPuzzleGrid.Width);
                                    // !(x > 0) is true for NaN as well as zero, so the auto side
                                    // gets a concrete size from the bitmap's aspect. Example:
                                    // Height 100 on a 600x400 bitmap sets Width to 150.
                                    if (!(pictureimage.Width > 0))
                                    {
                                        pictureimage.Width = pictureimage.Height * (wb1.PixelWidth / (double)Math.Max(1, wb1.PixelHeight));
                                    }
                                    else if (!(pictureimage.Height > 0))
                                    {
                                        pictureimage.Height = pictureimage.Width * (wb1.PixelHeight / (double)Math.Max(1, wb1.PixelWidth));
                                    }
                                    // The same for the target's picture, whose Source must also be
                                    // a WriteableBitmap for this cast.
                                    WriteableBitmap wb2 = (WriteableBitmap)pictureimage2.Source;
                                    if (!(pictureimage2.Width > 0))
                                    {
                                        pictureimage2.Width = pictureimage2.Height * (wb2.PixelWidth / (double)Math.Max(1, wb2.PixelHeight));
                                    }
                                    else if (!(pictureimage2.Height > 0))
                                    {
                                        pictureimage2.Height = pictureimage2.Width * (wb2.PixelHeight / (double)Math.Max(1, wb2.PixelWidth));
                                    }
                                    // Both cells return to the shared ZIndex 0 now that neither
                                    // needs to be drawn on top.
                                    Canvas.SetZIndex(this.modelPuzzleGrid, 0);
                                    Canvas.SetZIndex(pergrid, 0);
                                    // Tags are swapped along with positions, so each int Tag stays
                                    // with its place on the canvas rather than with the grid that
                                    // moved.
                                    int temptag = (int)this.modelPuzzleGrid.Tag;
                                    int temptag2 = (int)pergrid.Tag;
                                    this.modelPuzzleGrid.Tag = temptag2;
                                    pergrid.Tag = temptag;
                                    // Snaps each moved cell onto the template rectangle it landed
                                    // within 5 units of, removing drift left by the animation, and
                                    // gives it that rectangle's exact size. One template rectangle
                                    // is checked per index of the page's imagelist.
                                    for (int i = 0; i < page.imagelist.Count; i++)
                                    {
                                        var rect = page.modelimgTemplate.GetTemplatePuzzleRectWithIndex(i);
                                        // Because of else if, one rectangle can snap only one of
                                        // the two cells, and the dragged cell is tried first.
                                        if (Math.Abs(Canvas.GetLeft(modelPuzzleGrid) - rect.X) < 5 && Math.Abs(Canvas.GetTop(modelPuzzleGrid) - rect.Y) < 5)
                                        {
                                            Canvas.SetLeft(modelPuzzleGrid, rect.X);
                                            Canvas.SetTop(modelPuzzleGrid, rect.Y);
                                            modelPuzzleGrid.Width = rect.Width;
                                            modelPuzzleGrid.Height = rect.Height;
                                            // Each side of the picture is first raised to at least
                                            // the cell's side, then capped at modelmaxwh; the cap
                                            // comes last, so it wins when modelmaxwh is smaller
                                            // than the cell.
                                            if (pictureimage.Width < modelPuzzleGrid.Width)
                                            {
                                                pictureimage.Width = modelPuzzleGrid.Width;
                                            }
                                            if (pictureimage.Height < modelPuzzleGrid.Height)
                                            {
                                                pictureimage.Height = modelPuzzleGrid.Height;
                                            }
                                            if (pictureimage.Width > page.modelmaxwh)
                                            {
                                                pictureimage.Width = page.modelmaxwh;
                                            }
                                            if (pictureimage.Height > page.modelmaxwh)
                                            {
                                                pictureimage.Height = page.modelmaxwh;
                                            }
                                        }
                                        else if (Math.Abs(Canvas.GetLeft(pergrid) - rect.X) < 5 && Math.Abs(Canvas.GetTop(pergrid) - rect.Y) < 5)
                                        {
                                            // The same snapping and size limits for the target
                                            // cell and its picture.
                                            Canvas.SetLeft(pergrid, rect.X);
                                            Canvas.SetTop(pergrid, rect.Y);
                                            pergrid.Width = rect.Width;
                                            pergrid.Height = rect.Height;
                                            if (pictureimage2.Width < pergrid.Width)
                                            {
                                                pictureimage2.Width = pergrid.Width;
                                            }
                                            if (pictureimage2.Height < pergrid.Height)
                                            {
                                                pictureimage2.Height = pergrid.Height;
                                            }
                                            if (pictureimage2.Width > page.modelmaxwh)
                                            {
                                                pictureimage2.Width = page.modelmaxwh;
                                            }
                                            if (pictureimage2.Height > page.modelmaxwh)
                                            {
                                                pictureimage2.Height = page.modelmaxwh;
                                            }
                                        }
                                    }
                                    // The drop is finished: the flag is lowered and the canvas
                                    // takes touches again.
                                    page.isEndDeal = false;
                                    page.modelcanvas.IsHitTestVisible = true;
                                };
                                // Marks the arrangement as changed and unsaved as soon as the swap
                                // starts, before its animation ends.
                                PritavoDefine.IsRecentlyChanged = true;
                                PritavoDefine.IsSaved = false;
                                // Stops at the first other cell under the drop point; later
                                // children of the canvas are not checked.
                                break;
                            }
                        }
                    }
                    // Reached when the drop hit no cell, or only the dragged cell itself.
                    if (!isfound)
                    {
                        // Slides only the position back; size, Tag and picture stay as they are.
                        Storyboard newmovestoryboard = new Storyboard();
                        var dac1 = new DoubleAnimation()
                        {
                            From = Canvas.GetLeft(this.modelPuzzleGrid),
                            To = changeoriginleft,
                            Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                            EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                        };
                        Storyboard.SetTarget(dac1, this.modelPuzzleGrid);
                        Storyboard.SetTargetProperty(dac1, new PropertyPath("(Canvas.Left)"));

                        var dac2 = new DoubleAnimation()
                        {
                            From = Canvas.GetTop(this.modelPuzzleGrid),
                            To = changeorigintop,
                            Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                            EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut }
                        };
                        Storyboard.SetTarget(dac2, this.modelPuzzleGrid);
                        Storyboard.SetTargetProperty(dac2, new PropertyPath("(Canvas.Top)"));

                        newmovestoryboard.Children.Add(dac1);
                        newmovestoryboard.Children.Add(dac2);
                        newmovestoryboard.Begin();
                        newmovestoryboard.Completed += (sen, ev) =>
                        {
                            newmovestoryboard.Stop();
                            Canvas.SetLeft(this.modelPuzzleGrid, dac1.To.Value);
                            Canvas.SetTop(this.modelPuzzleGrid, dac2.To.Value);
                            Canvas.SetZIndex(this.modelPuzzleGrid, 0);
                            page.isEndDeal = false;
                            page.modelcanvas.IsHitTestVisible = true;
                        };
                    }
                    // These resets run at once, while the swap or slide-back is still animating.
                    move = false;
                    // Puts the dragged cell's picture back at the scroll offsets saved when the
                    // drag began.
                    this.perModelScrollViewer.ScrollToHorizontalOffset(changeoriginHorizontal);
                    this.perModelScrollViewer.ScrollToVerticalOffset(changeoriginVertical);
                    perModelScrollViewer.Opacity = 1;
                    perModelScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    perModelScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    modelPuzzleGrid.Children.Remove(changeimage);
                    this.modelPuzzleGrid.Opacity = 1;
                }
                // Repeats the resets for the path with no picture to resume, which skips the block
                // above; on the other path they set the same values again.
                move = false;
                perModelScrollViewer.Opacity = 1;
                perModelScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                perModelScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // Removal is guarded because the block above may already have taken changeimage
                // out.
                if (modelPuzzleGrid.Children.Contains(changeimage))
                {
                    modelPuzzleGrid.Children.Remove(changeimage);
                }
                // A started swap or slide-back clears the flag when it completes.
                if (!needResumeImage)
                {
                    page.isEndDeal = false;
                }
                this.modelPuzzleGrid.Opacity = 1;
                // On the no-resume path pictureimage is whatever the page last held, since it is
                // refreshed from the viewer only during a swap.
                this.pictureimage.Opacity = 1;
            }
        }
    }
}
