/*
 * Drives a photo edit screen with two modes, cropping and rotating/flipping, plus a sharpen
 * slider, all working on the shared App.mainEditor.ShowBitmap through BasicEdit.Instance. In crop
 * mode a half-transparent black mask with a hole marks the selection. Pinch gestures, drag
 * gestures and the ratio buttons move, resize and lock the shape of that hole inside
 * m_BoundaryRect. Each change is staged in m_MiddleSlectRect before it is copied into m_RectSlect
 * and the corner handles are re-synced. In rotate mode storyboards only animate the view, while
 * initialAngle, isRotated and the flip signs record what was asked. Switching modes bakes the
 * pending crop, rotation, flip or sharpen into the shared bitmap, and Apply hands the final state
 * to BasicEdit on a background worker before navigating back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using pritavo.EditingLayer;
using pritavo.UserControls;
using pritavo.Resources;
using Phone.Controls;
using System.Windows.Threading;

namespace pritavo
{
    public partial class EditPage : PhoneApplicationPage
    {
        #region 成员变量
        /// <summary>
        /// Which part of the crop frame a drag gesture grabbed; set once in ImageClip_DragStarted
        /// and read on every DragDelta until DragCompleted resets it to InvalidDrag.
        /// </summary>
        private enum DragMoveEnum
        {
            InvalidDrag,  //未知操作，认为是无效拖动
            MoveDrag,   //漂移拖动
            LeftTopDrag,  //左上拖动
            LeftBottomDrag,   //左下拖动
            RightTopDrag, //右上拖动
            RightBottomDrag,  //右下拖动
        };

        //标志量
        private DragMoveEnum m_DragMoveFlag;    //拖动操作标志
        /// <summary>
        /// True when the ratio menu is closed, so the next press of the proportion button opens it;
        /// BtnEditProportion_Click clears it on opening and DealCutRatStory sets it again on
        /// closing.
        /// </summary>
        bool storyFlag = true;
        //图片旋转相关
        int flipModeX = 1;
        /// <summary>
        /// Flip signs, each 1 or -1; FlipHorizontal and FlipVertical negate them, RotateStoryInit
        /// resets both to 1, and they are passed to BasicEdit together with the rotation angle.
        /// </summary>
        int flipModeY = 1;
        /// <summary>
        /// Set from the slider when the pointer leaves it; any non-zero value is truncated to int
        /// and baked in when the mode changes, then put back to 0.
        /// </summary>
        double m_SharpValue;    //锐化系数（0-100）
        // Progress bar
        private BackgroundWorker backgroundworkerSingle;
        /// <summary>
        /// Shown when Apply starts the worker and hidden again in RunWorkerCompleted.
        /// </summary>
        private Phone.Controls.ProgressIndicator progressBar;

        //图片裁剪相关
        private GeometryGroup m_MaskGeometry;       //遮罩图层，包括选择区域和图片区域，可用于图片显示
        /// <summary>
        /// Outer rectangle of the mask group, kept equal to the image area so the selection has a
        /// filled area to cut a hole in.
        /// </summary>
        private RectangleGeometry m_RectOut;      //图片区域，用于图片显示中的遮罩
        /// <summary>
        /// The live crop frame in GridMidCut coordinates; gesture handlers copy it into
        /// m_MiddleSlectRect, adjust that copy and write it back through UpdateSlectRect or
        /// Move_DragDelta.
        /// </summary>
        private RectangleGeometry m_RectSlect;    //实际裁剪区域，用于图片显示中的遮罩
        /// <summary>
        /// Snapshot of the selection taken when a crop is confirmed; edit_Rotate_Click passes it to
        /// ShowBitmapApplyCut while m_isCut is set.
        /// </summary>
        private RectangleGeometry m_tempCutRect;       //裁剪区域副本，用于裁剪
        /// <summary>
        /// Scratch rectangle: every handler starts from a copy of m_RectSlect, and the checks below
        /// either reject the move, leaving the copy unchanged, or correct its edges before it is
        /// committed.
        /// </summary>
        private Rect m_MiddleSlectRect;   //中间裁剪区域
        /// <summary>
        /// Selection at pinch start; PinchDelta scales this fixed rectangle by DistanceRatio, so
        /// each delta is applied to the same base instead of compounding.
        /// </summary>
        private Rect m_RectInit;    //裁剪操作初始区域
        /// <summary>
        /// Limit for the frame: the on-screen image area, set by InitGeometry with left and top
        /// rounded.
        /// </summary>
        private Rect m_BoundaryRect;    //边界区域

        /// <summary>
        /// True once a crop has been confirmed on screen but not yet written into the shared
        /// bitmap; edit_Rotate_Click bakes it and clears it, while Reset and entering crop mode
        /// clear it without baking.
        /// </summary>
        private bool m_isCut = false;

        /// <summary>
        /// Position and size of the displayed image inside GridMidCut; InitGeometry builds the
        /// boundary and default selection from these four values, so they must be refreshed before
        /// every SlectionMask_Init.
        /// </summary>
        private double m_imgLeft = 0;
        private double m_imgTop = 0;
        private double m_imgWidth = 0;
        private double m_imgHeight = 0;

        //底部菜单状态值,0是裁剪，1是旋转
        private int m_curOperateType = 0;

        //图片增加比例锁定
        private double m_ClipFrameValidWidth = 50;
        /// <summary>
        /// Smallest crop frame in pixels along each axis; shrinking drags and pinches below it are
        /// refused, and locked ratios start from it.
        /// </summary>
        private double m_ClipFrameValidHeight = 50;
        /// <summary>
        /// When true, corner drags keep width:height equal to m_ScaleX:m_ScaleY; set by the ratio
        /// buttons, cleared by the free ratio button and by Reset.
        /// </summary>
        private bool m_ScaleFixFlag = false;
        private double m_ScaleX;
        private double m_ScaleY;

        /// <summary>
        /// Set only by rotate, flip and sharpen; edit_Apply_Click checks it only outside crop mode.
        /// </summary>
        private bool _isEdited = false; // 区别不同操作是否进行
        #endregion

        #region 构造与事件

        /// <summary>
        /// The worker's handlers are attached here and stay attached until the apply completes or
        /// the user backs out, both of which detach them.
        /// </summary>
        public EditPage()
        {
            InitializeComponent();
            this.backgroundworkerSingle = new BackgroundWorker();
            this.backgroundworkerSingle.DoWork += new DoWorkEventHandler(this.backgroundworkerSingle_DoWork);
            this.backgroundworkerSingle.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundworkerSingle_RunWorkerCompleted);

            // Initialize progress bar
            this.progressBar = new Phone.Controls.ProgressIndicator();
            this.progressBar.ProgressType = ProgressTypes.GrowingCircles;
            this.progressBar.Text = StringLibrary.ProgressIndicatorIsLoading;
        }

        //页面加载事件,用于显示图片和初始化遮罩
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only when both the image control and the shared bitmap exist; otherwise only
            // the ratio menu and sharpen resets below take effect.
            if (this.ImgEditWnd != null && App.mainEditor.ShowBitmap != null)
            {
                // ClientSize is set from the crop grid before ShowBitmapLeft and ShowBitmapTop are
                // read below; edit_Rotate_Click sets it from GrdImage instead before reading them.
                BasicEdit.Instance.ClientSize = new Size(GridMidCut.ActualWidth, GridMidCut.ActualHeight);
                // 清除上次编辑留下的裁剪矩形
                BasicEdit.Instance.RectList.Clear();
                // The image control is sized to the bitmap's pixel size, so one layout unit
                // matches one bitmap pixel and the crop rectangles can be measured in pixels.
                this.ImgEditWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                this.ImgEditWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
                this.ImgEditWnd.Source = App.mainEditor.ShowBitmap;
                // Only left and top margins are used, placing the image's top-left corner at
                // ShowBitmapLeft/Top; m_imgLeft/Top mirror them for InitGeometry.
                this.ImgEditWnd.Margin = new Thickness(BasicEdit.Instance.ShowBitmapLeft, BasicEdit.Instance.ShowBitmapTop, 0, 0);
                m_imgLeft = BasicEdit.Instance.ShowBitmapLeft;
                m_imgTop = BasicEdit.Instance.ShowBitmapTop;
                m_imgWidth = App.mainEditor.ShowBitmap.PixelWidth;
                m_imgHeight = App.mainEditor.ShowBitmap.PixelHeight;

                this.ImgRotateWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                this.ImgRotateWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
                this.ImgRotateWnd.Source = App.mainEditor.ShowBitmap;
                // The rotate view turns about the image centre; its position comes from the
                // translate transform instead of a margin.
                this.ImgRotateWnd.RenderTransformOrigin = new Point(0.5, 0.5);

                this.MidRotateTransformation.TranslateX = BasicEdit.Instance.ShowBitmapLeft;
                this.MidRotateTransformation.TranslateY = BasicEdit.Instance.ShowBitmapTop;

                // The page opens in crop mode (m_curOperateType starts at 0), so the rotate view
                // is hidden.
                this.GrdMidRotate.Visibility = Visibility.Collapsed;

                SlectionMask_Init();
            }
            // These run even with no bitmap: the ratio menu starts hidden and no sharpen is
            // pending.
            GridCutRat.Visibility = Visibility.Collapsed;
            m_SharpValue = 0;
        }

        // 底部切换会退动画，UI显示和操作
        void backgroundworkerSingle_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Marshalled to the UI thread because it hides the indicator and navigates.
            Dispatcher.BeginInvoke(delegate
            {
                // Remove progress bar
                this.progressBar.Hide();
                // Detached so a later RunWorkerAsync on this worker would invoke neither handler;
                // BtnEditBack_Click detaches the same pair.
                this.backgroundworkerSingle.DoWork -= new DoWorkEventHandler(this.backgroundworkerSingle_DoWork);
                this.backgroundworkerSingle.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.backgroundworkerSingle_RunWorkerCompleted);
                GoBack();
            });
        }

        /// <summary>
        /// Returns to the previous page when the back stack allows it; otherwise opens the frame
        /// page with Param1=OK, the same fallback BtnEditBack_Click uses.
        /// </summary>
        private void GoBack()
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                string uri = string.Format("/PritavoFramePage.xaml?Param1={0}", "OK");
                NavigationService.Navigate(new Uri(uri, UriKind.Relative));
            }
        }
        #endregion

        /// <summary>
        /// Runs on a pool thread but posts all of its work to the UI dispatcher, since it reads
        /// controls, geometry and page fields; the apply delegate is queued before the worker
        /// finishes, so it is queued ahead of the GoBack posted from RunWorkerCompleted.
        /// </summary>
        void backgroundworkerSingle_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                // Rotate mode applies no crop; crop mode always passes m_isCut as true, even if no
                // crop was confirmed, with the live selection as the crop rectangle.
                if (m_curOperateType == 1)
                {
                    m_isCut = false;
                }
                else  
                {
                     m_isCut = true;
                }                
                try
                {
                    // Apply to image
                    Point originPoint = ImgEditWnd.TransformToVisual(GridMidCut).Transform(new Point(0, 0));
                    // Selection converted to image-relative coordinates; e.g. a selection at
                    // (140,175) over an image whose origin maps to (40,100) gives (100,75) with
                    // the same size.
                    Rect cutRect = new Rect(m_RectSlect.Rect.Left - originPoint.X, m_RectSlect.Rect.Top - originPoint.Y, m_RectSlect.Rect.Width, m_RectSlect.Rect.Height);
                    // Pushed onto the shared rectangle list that Loaded and Reset clear.
                    BasicEdit.Instance.RectList.Add(cutRect);
                    // Receives the selection in grid coordinates plus the origin, along with the
                    // rotation, flip signs and truncated sharpen value; the two exception types
                    // below are swallowed, so a failure still leads to GoBack with nothing
                    // reported.
                    BasicEdit.Instance.ApplyDeal(m_isCut, originPoint, m_RectSlect.Rect, rotatedAngle, isRotated, flipModeX, flipModeY, (int)m_SharpValue);
                }
                catch (InvalidOperationException)
                {
                    
                }
                catch (ArgumentNullException)
                {
                    
                }
            });
        }

        /// <summary>
        /// Has no effect on any state.
        /// </summary>
        private void BtnRotateFree_Click(object sender, RoutedEventArgs e)
        {
            //do nothing
        }

        #region 旋转相关函数


        /// <summary>
        /// Puts the rotate view back to identity once a rotation or flip has been baked into the
        /// bitmap: state goes to 0 degrees and signs of 1, and each storyboard runs with equal
        /// start and end values, so the view holds that value.
        /// </summary>
        private void RotateStoryInit()
        {
            this.initialAngle = 0;
            this.isRotated = false;
            this.rotatedAngle = 0;
            this.flipModeX = 1;
            this.flipModeY = 1;

            this.InitialRotationFrame.Value = initialAngle;
            this.FinalRotationFrame.Value = initialAngle;
            this.Rotate.Begin();
            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);

            this.InitialXFrame.Value = this.flipModeX;
            this.FinalXFrame.Value = this.flipModeX;
            this.ImageFlipHorizontal.Begin();
            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);

            this.InitialYFrame.Value = this.flipModeY;
            this.FinalYFrame.Value = this.flipModeY;
            this.ImageFlipVertical.Begin();
            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);

        }

        //显示参数
        private double initialAngle;
        /// <summary>
        /// Toggled on every quarter turn, so true means an odd number of turns and the screen axes
        /// are swapped relative to the image.
        /// </summary>
        private bool isRotated;
        /// <summary>
        /// initialAngle % 360 truncated to int; it keeps the sign, e.g. three left turns give -270
        /// and four give 0.
        /// </summary>
        private int rotatedAngle;

        /// <summary>
        /// Turns the view 90 degrees anticlockwise through the Rotate storyboard, also scaling it
        /// so a sideways image fits the client width.
        /// </summary>
        private void BtnRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            // Ratio of client width to bitmap height, i.e. how much the bitmap must shrink to fit
            // across once it stands sideways; e.g. width 480 and height 800 give 0.6.
            double fitScale = BasicEdit.Instance.ClientSize.Width / App.mainEditor.ShowBitmap.PixelHeight;
            // Leaving an upright orientation (0, 180, ... degrees) with fitScale below 1
            // multiplies the scale frames by fitScale; turning back from sideways divides by it,
            // so 1 becomes 0.6 and then 1 again. Multiplying keeps the sign, so an active flip
            // survives.
            if (fitScale < 1 && Math.Abs(this.initialAngle) % 180 == 0)
            {
                this.rotateXBegin.Value = this.FinalXFrame.Value;
                this.rotateXEnd.Value = this.FinalXFrame.Value * fitScale;
                this.FinalXFrame.Value *= fitScale;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value * fitScale;
                this.FinalYFrame.Value *= fitScale;
            }
            else if (fitScale < 1)
            {
                this.rotateXBegin.Value = this.FinalXFrame.Value;
                this.rotateXEnd.Value = this.FinalXFrame.Value / fitScale;
                this.FinalXFrame.Value /= fitScale;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value / fitScale;
                this.FinalYFrame.Value /= fitScale;
            }
            else
            {
                // The bitmap already fits sideways: the scale animation runs from the current
                // value to itself.
                this.rotateXBegin.Value = this.FinalXFrame.Value;
                this.rotateXEnd.Value = this.FinalXFrame.Value;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value;
            }

            // The angle keeps accumulating without wrapping, so the storyboard always animates
            // from the last angle by exactly -90.
            this.InitialRotationFrame.Value = initialAngle;
            this.FinalRotationFrame.Value = initialAngle - 90;
            initialAngle -= 90;
            this.Rotate.Begin();

            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);


            isRotated = !isRotated;
            rotatedAngle = (int)(initialAngle % 360);
            _isEdited = true;
        }

        /// <summary>
        /// Mirror of BtnRotateLeft_Click with +90; the same fitScale rule applies, so only the
        /// angle's direction differs.
        /// </summary>
        private void BtnRotateRight_Click(object sender, RoutedEventArgs e)
        {
            double fitScale = BasicEdit.Instance.ClientSize.Width / App.mainEditor.ShowBitmap.PixelHeight;
            if (fitScale < 1 && Math.Abs(this.initialAngle) % 180 == 0)
            {
                rotateXBegin.Value = this.FinalXFrame.Value;
                rotateXEnd.Value = this.FinalXFrame.Value * fitScale;
                this.FinalXFrame.Value *= fitScale;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value * fitScale;
                this.FinalYFrame.Value *= fitScale;
            }
            else if (fitScale < 1)
            {
                this.rotateXBegin.Value = this.FinalXFrame.Value;
                this.rotateXEnd.Value = this.FinalXFrame.Value / fitScale;
                this.FinalXFrame.Value /= fitScale;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value / fitScale;
                this.FinalYFrame.Value /= fitScale;
            }
            else
            {
                this.rotateXBegin.Value = this.FinalXFrame.Value;
                this.rotateXEnd.Value = this.FinalXFrame.Value;

                this.rotateYBegin.Value = this.FinalYFrame.Value;
                this.rotateYEnd.Value = this.FinalYFrame.Value;
            }

            this.InitialRotationFrame.Value = initialAngle;
            this.FinalRotationFrame.Value = initialAngle + 90;
            initialAngle += 90;
            this.Rotate.Begin();

            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);

            isRotated = !isRotated;
            rotatedAngle = (int)(initialAngle % 360);
            _isEdited = true;
        }



        /// <summary>
        /// With an odd number of quarter turns the image's vertical axis lies along the screen's
        /// horizontal, so a horizontal mirror on screen is done by negating the Y scale.
        /// </summary>
        private void BtnRotateHorizon_Click(object sender, RoutedEventArgs e)
        {
            if (this.isRotated)
            {
                FlipVertical();
            }
            else
            {
                FlipHorizontal();
            }

            _isEdited = true;
        }

        /// <summary>
        /// Same axis swap as BtnRotateHorizon_Click, in the other direction.
        /// </summary>
        private void BtnRotateVertical_Click(object sender, RoutedEventArgs e)
        {
            if (this.isRotated)
            {
                FlipHorizontal();
            }
            else
            {
                FlipVertical();
            }

            _isEdited = true;
        }

        /// <summary>
        /// Animates the X scale from its current value to its negation, which keeps any fit scaling
        /// from the rotate buttons, e.g. 0.6 to -0.6.
        /// </summary>
        private void FlipHorizontal()
        {
            this.InitialXFrame.Value = this.FinalXFrame.Value;
            this.FinalXFrame.Value = -this.FinalXFrame.Value;
            this.ImageFlipHorizontal.Begin();
            // The sign is tracked apart from the animation value, since that value also carries
            // fitScale.
            flipModeX = -flipModeX;

            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);
        }

        /// <summary>
        /// Same as FlipHorizontal, on the Y axis.
        /// </summary>
        private void FlipVertical()
        {
            this.InitialYFrame.Value = this.FinalYFrame.Value;
            this.FinalYFrame.Value = -this.FinalYFrame.Value;
            this.ImageFlipVertical.Begin();
            flipModeY = -flipModeY;

            GrdMidRotate.RenderTransformOrigin = new Point(-1, -1);
        }
        #endregion

        #region 底部菜单按钮事件响应，点击撤销相关按钮
        //退出编辑
        private void BtnEditBack_Click(object sender, EventArgs e)
        {
            // Ignored while the apply worker runs, so Back cannot leave the page mid-apply.
            if (!this.backgroundworkerSingle.IsBusy)
            {
                this.backgroundworkerSingle.DoWork -= new DoWorkEventHandler(this.backgroundworkerSingle_DoWork);
                this.backgroundworkerSingle.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.backgroundworkerSingle_RunWorkerCompleted);
                // Discards staged edits through BasicEdit, after the worker handlers are detached.
                BasicEdit.Instance.CancelApply();
                // Same navigation as GoBack().
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    string uri = string.Format("/PritavoFramePage.xaml?Param1={0}", "OK");
                    this.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Sharpening is recomputed only when the pointer leaves the slider, not on every value
        /// change.
        /// </summary>
        private void SliderSharp_MouseLeave(object sender, MouseEventArgs e)
        {
            Slider item = sender as Slider;
            m_SharpValue = item.Value;
            // The sharpened bitmap comes back from BasicEdit; a null result leaves both views
            // unchanged, while m_SharpValue and _isEdited are still updated.
            WriteableBitmap bt = BasicEdit.Instance.DealSharp(m_SharpValue);
            if (this.ImgEditWnd != null && bt != null)
            {
                this.ImgEditWnd.Source = bt;
                this.ImgRotateWnd.Source = bt;
            }
            _isEdited = true;
        }

        #endregion

        #region 剪切

        /// <summary>
        /// Toggles the ratio menu; opening makes it visible and animates four offsets from 0 to
        /// their open targets.
        /// </summary>
        private void BtnEditProportion_Click(object sender, RoutedEventArgs e)
        {
            if (storyFlag)
            {
                storyFlag = false;

                GridCutRat.Visibility = Visibility.Visible;
                this.CutRatInit1.Value = 0;
                this.CutRatInit2.Value = 0;
                this.CutRatInit3.Value = 0;
                this.CutRatInit4.Value = 0;

                // Open targets for the four animated offsets; DealCutRatStory uses a different set
                // for closing.
                this.CutRatFinal1.Value = 102;
                this.CutRatFinal2.Value = -22;
                this.CutRatFinal3.Value = -86;
                this.CutRatFinal4.Value = -143;
                this.StoryboardCutRat.Begin();
            }
            else
            {
                DealCutRatStory();
            }
        }

        /// <summary>
        /// Closes the ratio menu by running the storyboard from 0 to the closing offsets, and marks
        /// it closed.
        /// </summary>
        private void DealCutRatStory()
        {
            storyFlag = true;

            this.CutRatInit1.Value = 0;
            this.CutRatInit2.Value = 0;
            this.CutRatInit3.Value = 0;
            this.CutRatInit4.Value = 0;

            this.CutRatFinal1.Value = -143;
            this.CutRatFinal2.Value = -86;
            this.CutRatFinal3.Value = -22;
            this.CutRatFinal4.Value = 142;
            this.StoryboardCutRat.Begin();
        }

        #region 截图---比例锁定
        #region 图形图标绘制定义
        //界面初始化    

        private void InitGeometry(bool fullsize = false)
        {
            // Every call builds fresh geometry objects, so the mask must be reassigned afterwards,
            // which SlectionMask_Init does.
            m_MiddleSlectRect = new Rect();
            m_RectInit = new Rect();
            m_MaskGeometry = new GeometryGroup();
            m_RectOut = new RectangleGeometry();
            m_RectSlect = new RectangleGeometry();
            m_tempCutRect = new RectangleGeometry();
            m_tempCutRect.Rect = new Rect(0, 0, 0, 0);
            // Boundary and outer mask rectangle share the image area, with left and top rounded
            // half away from zero, e.g. 40.5 becomes 41; width and height are used as they are.
            m_BoundaryRect = new Rect(System.Math.Round(m_imgLeft, MidpointRounding.AwayFromZero), System.Math.Round(m_imgTop, MidpointRounding.AwayFromZero), m_imgWidth, m_imgHeight);
            m_RectOut.Rect = new Rect(System.Math.Round(m_imgLeft, MidpointRounding.AwayFromZero), System.Math.Round(m_imgTop, MidpointRounding.AwayFromZero), m_imgWidth, m_imgHeight);
            if (fullsize == false)
            {
                // Default frame: the centred half of the image, e.g. a 400x300 image at (40,100)
                // gets (140,175) sized 200x150. Full size is used right after a crop, so the whole
                // cropped image starts selected.
                m_RectSlect.Rect = new Rect(m_imgLeft + m_imgWidth / 4, m_imgTop + m_imgHeight / 4, m_imgWidth / 2, m_imgHeight / 2);
            }
            else
            {
                m_RectSlect.Rect = new Rect(m_imgLeft, m_imgTop, m_imgWidth, m_imgHeight);

            }

            // A GeometryGroup fills with the EvenOdd rule by default, so where the selection
            // overlaps the image rectangle it stays unfilled, and the mask shows a hole over the
            // chosen area.
            m_MaskGeometry.Children.Add(m_RectOut);
            m_MaskGeometry.Children.Add(m_RectSlect);
        }

        /// <summary>
        /// Rebuilds the crop overlay from the current m_img* values: the dimming mask with its
        /// hole, a solid black mask, visible corner handles and their positions.
        /// </summary>
        private void SlectionMask_Init(bool fullsize = false)
        {
            InitGeometry(fullsize);
            // Black at 50% opacity dims everything outside the selection.
            SlectionMask.Fill = new SolidColorBrush(Colors.Black);
            SlectionMask.Data = m_MaskGeometry;
            SlectionMask.Opacity = 0.5;

            // This black mask gets two equal rectangles, which cancel to nothing under EvenOdd, so
            // here it covers nothing.
            GeometryGroup geoMask = new GeometryGroup();
            RectangleGeometry rectangleGeometry = new RectangleGeometry();
            RectangleGeometry currentRectangleGeometry = new RectangleGeometry();
            rectangleGeometry.Rect = currentRectangleGeometry.Rect = m_RectOut.Rect;
            geoMask.Children.Add(rectangleGeometry);
            geoMask.Children.Add(currentRectangleGeometry);
            BlackSlectionMask.Data = geoMask;
            BlackSlectionMask.Opacity = 1;

            SetCornerVisibility(Visibility.Visible);
            CornerPositionSync();
        }


        //四周设置可见
        private void SetCornerVisibility(Visibility visibility = Visibility.Visible)
        {
            // The handles and the frame background are shown or hidden together.
            LeftTopImage.Visibility = visibility;
            LeftBottomImage.Visibility = visibility;
            RightTopImage.Visibility = visibility;
            RightBottomImage.Visibility = visibility;
            CutMaskBackGrid.Visibility = visibility;
        }

        //四个角落同步
        private void CornerPositionSync()
        {
            // Half the top-left handle's size centres every handle on its corner, so all four
            // handles are taken to share that size.
            Point p = new Point(this.LeftTopImage.Width / 2, this.LeftTopImage.Height / 2);

            // The background grid is placed and sized exactly on the selection.
            CutMaskBackGridTrans.TranslateX = m_RectSlect.Rect.Left;
            CutMaskBackGridTrans.TranslateY = m_RectSlect.Rect.Top;
            CutMaskBackGrid.Width = m_RectSlect.Rect.Width;
            CutMaskBackGrid.Height = m_RectSlect.Rect.Height;

            LeftTopImageTrans.TranslateX = m_RectSlect.Rect.Left - p.X;
            LeftTopImageTrans.TranslateY = m_RectSlect.Rect.Top - p.Y;

            LeftBottomImageTrans.TranslateX = m_RectSlect.Rect.Left - p.X;
            LeftBottomImageTrans.TranslateY = m_RectSlect.Rect.Bottom - p.Y;

            RightTopImageTrans.TranslateX = m_RectSlect.Rect.Right - p.X;
            RightTopImageTrans.TranslateY = m_RectSlect.Rect.Top - p.Y;

            RightBottomImageTrans.TranslateX = m_RectSlect.Rect.Right - p.X;
            RightBottomImageTrans.TranslateY = m_RectSlect.Rect.Bottom - p.Y;
        }
        #endregion

        #region 图像缩放
        //界面缩放操作检查与执行
        private void CheckPinchRange(double left, double top, double right, double bottom, bool isZoomIn)
        {
            // The new frame is accepted only if it lies strictly inside the boundary; otherwise
            // m_MiddleSlectRect keeps the copy of the current frame, and the redraw leaves the
            // frame unchanged.
            if (left > m_BoundaryRect.Left && top > m_BoundaryRect.Top && right < m_BoundaryRect.Right && bottom < m_BoundaryRect.Bottom)
            {
                //如果是增，且只要放大区域有一个小于最小区域，就返回，不进行任何改变
                if (true == isZoomIn)
                {
                    // isZoomIn comes from DistanceRatio < 1, i.e. fingers closing and the frame
                    // shrinking; growing is never blocked by the minimum here.
                    if (((right - left) < m_ClipFrameValidWidth) || ((bottom - top) < m_ClipFrameValidHeight))
                    {
                        return;
                    }
                }
                m_MiddleSlectRect = new Rect(left, top, right - left, bottom - top);
            }
        }

        //推送手势完成
        private void ImageClip_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            // A fresh copy, so a rejected range check redraws the current frame unchanged.
            m_MiddleSlectRect = m_RectSlect.Rect;
            // Half the gap between the current width and the pinch-start width times the ratio;
            // e.g. start width 200, ratio 1.2 and current 200 give dx = -20, so the left edge
            // moves 20 left and the right edge 20 right, giving 240 around the same centre.
            double dx = (m_MiddleSlectRect.Width - m_RectInit.Width * e.DistanceRatio) / 2;  //x方向偏移
            double dy = (m_MiddleSlectRect.Height - m_RectInit.Height * e.DistanceRatio) / 2; //y方向偏移

            CheckPinchRange(m_MiddleSlectRect.X + dx, m_MiddleSlectRect.Y + dy, m_MiddleSlectRect.Right - dx, m_MiddleSlectRect.Bottom - dy, e.DistanceRatio < 1);
            UpdateSlectRect();
        }
        //推送开始
        private void ImageClip_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            // Base for all following PinchDelta ratios.
            m_RectInit = m_RectSlect.Rect;
        }

        #endregion

        #region 图形拖动
        //开始拖动初始化
        private void ImageClip_DragStarted(object sender, DragStartedGestureEventArgs e)
        {
            Rect slectrect = m_RectSlect.Rect;
            Point p = e.GetPosition(GridMidCut);

            //定义拖动的操作类型
            if (e.OriginalSource == LeftTopImage)	//移动左上拖动
            {
                this.m_DragMoveFlag = DragMoveEnum.LeftTopDrag;
            }
            else if (e.OriginalSource == LeftBottomImage)	//移动左下拖动
            {
                this.m_DragMoveFlag = DragMoveEnum.LeftBottomDrag;
            }
            else if (e.OriginalSource == RightTopImage)	//移动右上拖动
            {
                this.m_DragMoveFlag = DragMoveEnum.RightTopDrag;
            }
            else if (e.OriginalSource == RightBottomImage)	//移动右下拖动
            {
                this.m_DragMoveFlag = DragMoveEnum.RightBottomDrag;
            }
            else if ((p.X > slectrect.Left && p.X < slectrect.Right) ||
                     (p.Y > slectrect.Top && p.Y < slectrect.Bottom))
            {
                // Any other touch is a move if its X lies within the frame's horizontal span or
                // its Y within the vertical span; if neither holds, the flag keeps its default or
                // the InvalidDrag that DragCompleted left.
                this.m_DragMoveFlag = DragMoveEnum.MoveDrag;
            }
        }

        //拖动过程中对不同拖动操作的操作执行
        private void ImageClip_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // InvalidDrag and any unmatched value fall to default and leave the frame alone.
            switch (m_DragMoveFlag)
            {
                case DragMoveEnum.MoveDrag:
                    Move_DragDelta(sender, e);
                    break;
                case DragMoveEnum.LeftTopDrag:
                    LeftTop_DragDelta(sender, e);
                    break;
                case DragMoveEnum.LeftBottomDrag:
                    LeftButtom_DragDelta(sender, e);
                    break;
                case DragMoveEnum.RightTopDrag:
                    RightTop_DragDelta(sender, e);
                    break;
                case DragMoveEnum.RightBottomDrag:
                    RightButtom_DragDelta(sender, e);
                    break;
                default:
                    break;
            }
        }

        //拖动结束，复位操作标识
        private void ImageClip_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            // Cleared so a later drag that hits neither a handle nor the frame spans does nothing.
            this.m_DragMoveFlag = DragMoveEnum.InvalidDrag;
        }

        //裁剪区域尺寸是否有效检查
        private bool CheckSlectSizeValid(
            double left, double top, double right, double bottom,
            bool isHorizontalDragIn, bool isVerticalDragIn)
        {
            //先判断宽和高
            if (left > right || ((right - left) < m_ClipFrameValidWidth && (false != isHorizontalDragIn)))
            {
                // Rejects an inverted frame; a too-narrow frame is rejected only when the drag
                // narrows it, so a frame already below the minimum can still be widened.
                return false;
            }

            if (top > bottom || ((bottom - top) < m_ClipFrameValidHeight && (false != isVerticalDragIn)))
            {
                return false;
            }

            return true;
        }


        //四个角的操作检查，使用前必须设置好m_DragMoveFlag
        private bool CheckCornerDrag(double left, double top, double right, double bottom,
            bool isHorizontalDragIn, bool isVerticalDragIn)
        {
            //先判断宽和高
            if (false == CheckSlectSizeValid(left, top, right, bottom, isHorizontalDragIn, isVerticalDragIn))
            {
                return false;
            }

            //再来判断坐标是否在范围内
            m_MiddleSlectRect.X = Math.Max(m_BoundaryRect.Left, left);
            // Edges are clamped to the boundary rather than rejected, so a corner dragged outside
            // stops at the image edge; width and height are measured from the clamped edges.
            m_MiddleSlectRect.Y = Math.Max(m_BoundaryRect.Top, top);
            m_MiddleSlectRect.Width = Math.Min(m_BoundaryRect.Right, right) - m_MiddleSlectRect.X;
            m_MiddleSlectRect.Height = Math.Min(m_BoundaryRect.Bottom, bottom) - m_MiddleSlectRect.Y;

            //如果使能了长宽比固定功能，就需要将大小同步到比值大小上
            if (m_ScaleFixFlag != false)
            {
                // Compares width:height with m_ScaleX:m_ScaleY by cross-multiplying; e.g. a locked
                // 4:3 and a 200x120 frame give 600 > 480, so the frame is too wide and its width
                // is cut to 120 / 3 * 4 = 160.
                if ((m_MiddleSlectRect.Width * m_ScaleY) > (m_MiddleSlectRect.Height * m_ScaleX))
                {
                    // Refused if the corrected width would fall under the minimum.
                    if ((m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX) < m_ClipFrameValidWidth)
                    {
                        return false;
                    }

                    // Left-side drags move X so the right edge stays fixed; right-side drags only
                    // change the width, keeping the left edge.
                    switch (m_DragMoveFlag)
                    {
                        case DragMoveEnum.LeftTopDrag:		//左上拖动
                            m_MiddleSlectRect.X = m_MiddleSlectRect.Right - m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            m_MiddleSlectRect.Width = m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            break;
                        case DragMoveEnum.LeftBottomDrag:	//左下拖动
                            m_MiddleSlectRect.X = m_MiddleSlectRect.Right - m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            m_MiddleSlectRect.Width = m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            break;
                        case DragMoveEnum.RightTopDrag:		//右上拖动
                            m_MiddleSlectRect.Width = m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            break;
                        case DragMoveEnum.RightBottomDrag:	//右下拖动
                            m_MiddleSlectRect.Width = m_MiddleSlectRect.Height / m_ScaleY * m_ScaleX;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // The frame is too tall or exactly on ratio: the height is derived from the
                    // width, and the move is refused if that height is below the minimum.
                    if ((m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY) < m_ClipFrameValidHeight)
                    {
                        return false;
                    }

                    // Top drags move Y so the bottom edge stays put; bottom drags only set the
                    // height.
                    switch (m_DragMoveFlag)
                    {
                        case DragMoveEnum.LeftTopDrag:		//左上拖动
                            m_MiddleSlectRect.Y = m_MiddleSlectRect.Bottom - m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            m_MiddleSlectRect.Height = m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            break;
                        case DragMoveEnum.LeftBottomDrag:	//左下拖动
                            m_MiddleSlectRect.Height = m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            break;
                        case DragMoveEnum.RightTopDrag:		//右上拖动
                            m_MiddleSlectRect.Y = m_MiddleSlectRect.Bottom - m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            m_MiddleSlectRect.Height = m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            break;
                        case DragMoveEnum.RightBottomDrag:	//右下拖动
                            m_MiddleSlectRect.Height = m_MiddleSlectRect.Width / m_ScaleX * m_ScaleY;
                            break;
                        default:
                            break;
                    }
                }
            }

            return true;
        }

        //检查边界，true 表示碰触到边界
        private int CheckBoundary(double left, double top, double right, double bottom)
        {
            // Bit 1 marks a horizontal clamp and bit 2 a vertical one; on each clamped axis the
            // frame is pinned to the boundary edge with its size unchanged.
            int retValue = 0;

            if (left < m_BoundaryRect.Left)
            {
                m_MiddleSlectRect.X = m_BoundaryRect.Left;
                retValue |= 1;
            }

            if (top < m_BoundaryRect.Top)
            {
                m_MiddleSlectRect.Y = m_BoundaryRect.Top;
                retValue |= 2;
            }

            // If both horizontal tests hit, as with a frame wider than the boundary, this
            // right-edge placement wins over the left one.
            if (right > m_BoundaryRect.Right)
            {
                m_MiddleSlectRect.X = m_BoundaryRect.Right - m_MiddleSlectRect.Width;
                retValue |= 1;
            }

            if (bottom > m_BoundaryRect.Bottom)
            {
                m_MiddleSlectRect.Y = m_BoundaryRect.Bottom - m_MiddleSlectRect.Height;
                retValue |= 2;
            }

            return retValue;
        }

        //漂移处理操作
        private void Move_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // The frame keeps its size; only its position changes.
            m_MiddleSlectRect = m_RectSlect.Rect;
            // The edges are tested after the move; e.g. boundary left 40, frame X 50 and change
            // -20 give 30, so X is pinned to 40 and bit 1 is set.
            int overRet = CheckBoundary(
                m_MiddleSlectRect.X + e.HorizontalChange,
                m_MiddleSlectRect.Y + e.VerticalChange,
                m_MiddleSlectRect.Right + e.HorizontalChange,
                m_MiddleSlectRect.Bottom + e.VerticalChange);

            // The mask group is emptied and refilled around the update, so it again holds exactly
            // the image rectangle followed by the selection.
            m_MaskGeometry.Children.Clear();
            m_MaskGeometry.Children.Add(m_RectOut);

            // Only unclamped axes take the finger's change, so the frame can slide along an edge
            // it touches.
            if (0 == (overRet & 1))
            {
                m_MiddleSlectRect.X += e.HorizontalChange;
            }

            if (0 == (overRet & 2))
            {
                m_MiddleSlectRect.Y += e.VerticalChange;
            }

            m_RectSlect.Rect = m_MiddleSlectRect;
            CornerPositionSync();
            m_MaskGeometry.Children.Add(m_RectSlect);
        }

        //左上角拖动处理操作
        private void LeftTop_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // The opposite corner stays fixed; the flags say whether each axis is shrinking, here
            // a rightward or downward move of the top-left corner.
            m_MiddleSlectRect = m_RectSlect.Rect;
            if (CheckCornerDrag(
                m_MiddleSlectRect.X + e.HorizontalChange, m_MiddleSlectRect.Y + e.VerticalChange,
                m_MiddleSlectRect.Right, m_MiddleSlectRect.Bottom,
                e.HorizontalChange > 0, e.VerticalChange > 0))
            {
                UpdateSlectRect();
            }
        }

        //左下角拖动处理操作
        private void LeftButtom_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // The left and bottom edges move; shrinking means a move right or up.
            m_MiddleSlectRect = m_RectSlect.Rect;
            if (CheckCornerDrag(
                m_MiddleSlectRect.X + e.HorizontalChange, m_MiddleSlectRect.Top,
                m_MiddleSlectRect.Right, m_MiddleSlectRect.Bottom + e.VerticalChange,
                e.HorizontalChange > 0, e.VerticalChange < 0))
            {
                UpdateSlectRect();
            }
        }

        //右上角拖动处理操作
        private void RightTop_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            m_MiddleSlectRect = m_RectSlect.Rect;
            // The right and top edges move; shrinking means a move left or down.
            if (CheckCornerDrag(
                m_MiddleSlectRect.X, m_MiddleSlectRect.Y + e.VerticalChange,
                m_MiddleSlectRect.Right + e.HorizontalChange, m_MiddleSlectRect.Bottom,
                e.HorizontalChange < 0, e.VerticalChange > 0))
            {
                UpdateSlectRect();
            }
        }

        //右下角拖动处理操作
        private void RightButtom_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            m_MiddleSlectRect = m_RectSlect.Rect;
            // The right and bottom edges move; shrinking means a move left or up.
            if (CheckCornerDrag(
                m_MiddleSlectRect.X, m_MiddleSlectRect.Y,
                m_MiddleSlectRect.Right + e.HorizontalChange, m_MiddleSlectRect.Bottom + e.VerticalChange,
                e.HorizontalChange < 0, e.VerticalChange < 0))
            {
                UpdateSlectRect();
            }
        }
        #endregion

        //更新选择区域
        private void UpdateSlectRect()
        {
            // Commits m_MiddleSlectRect as the selection, re-syncs the handles and rebuilds the
            // mask group in the same order as Move_DragDelta.
            m_MaskGeometry.Children.Clear();
            m_MaskGeometry.Children.Add(m_RectOut);
            m_RectSlect.Rect = m_MiddleSlectRect;
            CornerPositionSync();
            m_MaskGeometry.Children.Add(m_RectSlect);
        }

        //裁剪比例调整
        private void UpdateSlectRectSize(double OldScaleX, double OldScaleY, bool OldFlag)
        {
            // Called after CalCutRat has stored the new ratio: resets the frame to the smallest
            // size with that ratio, centred in the boundary.
            if (m_ScaleFixFlag != false)
            {
                // Portrait ratios fix the width at the minimum, e.g. 2:3 gives 50x75; others fix
                // the height, e.g. 16:9 gives about 88.9x50, and 1:1 gives 50x50.
                if (m_ScaleX < m_ScaleY)
                {
                    m_MiddleSlectRect.Width = m_ClipFrameValidWidth;
                    m_MiddleSlectRect.Height = m_ClipFrameValidHeight / m_ScaleX * m_ScaleY;
                }
                else
                {
                    m_MiddleSlectRect.Width = m_ClipFrameValidWidth / m_ScaleY * m_ScaleX;
                    m_MiddleSlectRect.Height = m_ClipFrameValidHeight;
                }

                // Compared after truncation to int; if the ratio frame would not fit, the previous
                // lock and ratio are restored, an error box is shown, and the on-screen frame is
                // left as it was.
                if ((int)m_BoundaryRect.Width < (int)m_MiddleSlectRect.Width ||
                    (int)m_BoundaryRect.Height < (int)m_MiddleSlectRect.Height)
                {
                    m_ScaleFixFlag = OldFlag;
                    m_ScaleX = OldScaleX;
                    m_ScaleY = OldScaleY;
                    MessageBox.Show("Error");
                    return;
                }

                // Centred in the boundary: e.g. a boundary 400 wide starting at 40 and a frame 50
                // wide give X = 40 + 175 = 215.
                m_MiddleSlectRect.X = m_BoundaryRect.Left + (m_BoundaryRect.Width - m_MiddleSlectRect.Width) / 2;
                m_MiddleSlectRect.Y = m_BoundaryRect.Top + (m_BoundaryRect.Height - m_MiddleSlectRect.Height) / 2;
                UpdateSlectRect();
            }
        }
        #endregion  
        #endregion

        /*下面是事件响应函数*/
        #region 比例
        private void BtnCutRat1_Click(object sender, RoutedEventArgs e)
        {
            // Each ratio button locks its width:height pair and then closes the menu.
            CalCutRat(1, 1);
            DealCutRatStory();
        }

        private void BtnCutRat2_Click(object sender, RoutedEventArgs e)
        {
            CalCutRat(3, 2);
            DealCutRatStory();
        }

        private void BtnCutRat3_Click(object sender, RoutedEventArgs e)
        {
            CalCutRat(4, 3);
            DealCutRatStory();
        }

        private void BtnCutRat4_Click(object sender, RoutedEventArgs e)
        {
            CalCutRat(2, 3);
            DealCutRatStory();
        }

        private void BtnCutRat5_Click(object sender, RoutedEventArgs e)
        {
            CalCutRat(3, 4);
            DealCutRatStory();
        }

        private void BtnCutRat6_Click(object sender, RoutedEventArgs e)
        {
            CalCutRat(16, 9);
            DealCutRatStory();
        }

        /// <summary>
        /// Locks the frame to x:y and passes the previous state, so UpdateSlectRectSize can roll
        /// back when the new frame would not fit.
        /// </summary>
        private void CalCutRat(int x, int y)
        {
            double OldScaleX;
            double OldScaleY;
            bool OldFlag = m_ScaleFixFlag;

            if (m_ScaleFixFlag == false)
            {
                // With no previous lock, the current frame's width and height stand in as the old
                // ratio; on rollback the flag returns to false.
                OldScaleX = m_RectSlect.Rect.Width;
                OldScaleY = m_RectSlect.Rect.Height;
            }
            else
            {
                OldScaleX = m_ScaleX;
                OldScaleY = m_ScaleY;
            }
            m_ScaleFixFlag = true;
            m_ScaleX = x;
            m_ScaleY = y;

            UpdateSlectRectSize(OldScaleX, OldScaleY, OldFlag);

        }

        /// <summary>
        /// Free ratio: drops the lock but leaves the frame as it is.
        /// </summary>
        private void BtnCutRat7_Click(object sender, RoutedEventArgs e)
        {
            m_ScaleFixFlag = false;
            DealCutRatStory();
        }

        #endregion

        #region 裁剪区域复位和确认
        /// <summary>
        /// Reloads the shared bitmap into the crop view, clears the recorded crop rectangles and
        /// rebuilds the mask.
        /// </summary>
        private void BtnEditReset_Click(object sender, RoutedEventArgs e)
        {
            this.ImgEditWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
            this.ImgEditWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
            this.ImgEditWnd.Source = App.mainEditor.ShowBitmap;
            this.ImgEditWnd.Margin = new Thickness(BasicEdit.Instance.ShowBitmapLeft, BasicEdit.Instance.ShowBitmapTop, 0, 0);
            m_imgLeft = BasicEdit.Instance.ShowBitmapLeft;
            m_imgTop = BasicEdit.Instance.ShowBitmapTop;
            m_imgWidth = App.mainEditor.ShowBitmap.PixelWidth;
            m_imgHeight = App.mainEditor.ShowBitmap.PixelHeight;
            // 清除压栈矩形链表
            BasicEdit.Instance.RectList.Clear();

            // 重置Mask初始大小
            SlectionMask_Init();

            // Also unlocks the ratio, closes the ratio menu and drops any pending crop.
            m_ScaleFixFlag = false;
            DealCutRatStory();
            m_isCut = false;
            GridMidCut.RenderTransform = null;
        }

        /// <summary>
        /// Confirms the crop: crops the displayed bitmap to the selection, records the rectangle,
        /// re-centres the smaller image and selects all of it, leaving m_isCut set for
        /// edit_Rotate_Click or the apply worker.
        /// </summary>
        private void BtnEditDetermine_Click(object sender, RoutedEventArgs e)
        {
            // Snapshot used both here and by edit_Rotate_Click.
            m_tempCutRect.Rect = m_RectSlect.Rect;
            m_BoundaryRect = m_RectSlect.Rect;
            // Black mask built from the image area and the selection; under EvenOdd it blacks out
            // the image outside the selection.
            GeometryGroup geoMask = new GeometryGroup();
            RectangleGeometry rectangleGeometry = new RectangleGeometry();
            RectangleGeometry currentRectangleGeometry = new RectangleGeometry();
            rectangleGeometry.Rect = m_RectOut.Rect;
            currentRectangleGeometry.Rect = m_BoundaryRect;
            geoMask.Children.Add(rectangleGeometry);
            geoMask.Children.Add(currentRectangleGeometry);
            BlackSlectionMask.Data = geoMask;
            BlackSlectionMask.Opacity = 1;

            // 计算图片左上角原始坐标
            Point originPoint = ImgEditWnd.TransformToVisual(GridMidCut).Transform(new Point(0, 0));
            // 实时修改自制图链表
            double l = m_tempCutRect.Rect.Left - originPoint.X < 0 ? 0 : m_tempCutRect.Rect.Left - originPoint.X;
            // Offsets relative to the image's on-screen origin, clamped at 0 so a frame touching
            // the left or top edge never gives a negative start; width and height are not clamped.
            double t = m_tempCutRect.Rect.Top - originPoint.Y < 0 ? 0 : m_tempCutRect.Rect.Top - originPoint.Y;
            // Each confirmation pushes one more rectangle, so repeated crops stack in the list in
            // order.
            BasicEdit.Instance.RectList.Add(new Rect(l, t, m_tempCutRect.Rect.Width, m_tempCutRect.Rect.Height));

            // 压栈准备
            WriteableBitmap sr = ImgEditWnd.Source as WriteableBitmap;
            // do cut
            sr = sr.CropEx(l, t, m_tempCutRect.Rect.Width, m_tempCutRect.Rect.Height, 0);
            // The crop result replaces the displayed source, and the control shrinks to its pixel
            // size.
            this.ImgEditWnd.Source = sr;
            this.ImgEditWnd.Width = sr.PixelWidth;
            this.ImgEditWnd.Height = sr.PixelHeight;
            sr.Invalidate();
            // 位置调整
            double marginLeft = (this.GridMidCut.ActualWidth - this.ImgEditWnd.Width) * 0.5;
            // Centres the cropped image in the grid, e.g. a grid 480 wide and an image 200 wide
            // give a left margin of 140.
            double marginTop = (this.GridMidCut.ActualHeight - this.ImgEditWnd.Height) * 0.5;
            this.ImgEditWnd.Margin = new Thickness(marginLeft, marginTop, 0, 0);
            m_imgLeft = marginLeft;
            m_imgTop = marginTop;
            m_imgWidth = sr.PixelWidth;
            m_imgHeight = sr.PixelHeight;
            // Mask, boundary and handles are rebuilt around the cropped image, with the whole of
            // it selected.
            SlectionMask_Init(true);
            m_isCut = true;
        }
        //裁剪临时显示图层的显示与隐藏
        private void ShowCutLayout(bool flag)
        {
            // Shows or hides all crop overlays together: both masks, the four handles and the
            // frame background.
            if (flag == true)
            {
                this.SlectionMask.Visibility = Visibility.Visible;
                this.BlackSlectionMask.Visibility = Visibility.Visible;
                this.LeftTopImage.Visibility = Visibility.Visible;
                this.CutMaskBackGrid.Visibility = Visibility.Visible;
                this.LeftBottomImage.Visibility = Visibility.Visible;
                this.RightTopImage.Visibility = Visibility.Visible;
                this.RightBottomImage.Visibility = Visibility.Visible;
            }
            else
            {
                this.SlectionMask.Visibility = Visibility.Collapsed;
                this.BlackSlectionMask.Visibility = Visibility.Collapsed;
                this.LeftTopImage.Visibility = Visibility.Collapsed;
                this.LeftBottomImage.Visibility = Visibility.Collapsed;
                this.RightTopImage.Visibility = Visibility.Collapsed;
                this.RightBottomImage.Visibility = Visibility.Collapsed;
                this.CutMaskBackGrid.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region 底部菜单展开
        /// <summary>
        /// Switches to crop mode: bakes any pending rotation, flip or sharpen into the shared
        /// bitmap, then reloads it and rebuilds the crop overlay.
        /// </summary>
        private void edit_Cut_Click(object sender, EventArgs e)
        {
            // Already in crop mode, so nothing to do.
            if (m_curOperateType == 0)
            {
                return;
            }

            //遮罩层的旋转还原
            this.GridMidCut.RenderTransform = null;

            m_curOperateType = 0;
            this.GridCut.Visibility = Visibility.Visible;
            this.GridRotate.Visibility = Visibility.Collapsed;
            // Any crop state is cleared; a crop confirmed earlier was baked and cleared by
            // edit_Rotate_Click.
            m_isCut = false;
            ShowCutLayout(true);
            // 图片显示更换
            this.GridMidCut.Visibility = Visibility.Visible;
            this.GrdMidRotate.Visibility = Visibility.Collapsed;

            // Only non-identity transforms are baked: an angle that is a multiple of 360 with both
            // signs at 1 skips the call.
            if (Math.Abs(rotatedAngle) % 360 != 0 || flipModeX == -1 || flipModeY == -1)
            {
                BasicEdit.Instance.ShowBitmapApplyRotate(rotatedAngle, isRotated, flipModeX, flipModeY);
                // After baking, the rotate view returns to identity, so the next rotation starts
                // from the new bitmap.
                RotateStoryInit();

                // Marks the shared image as changed and unsaved.
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }

            // A pending sharpen is baked and cleared, as in edit_Rotate_Click.
            if (m_SharpValue != 0)
            {
                BasicEdit.Instance.ShowBitmapApplySharp((int)m_SharpValue);
                m_SharpValue = 0;

                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }

            // Layout values are refreshed from the crop grid before the bitmap, possibly new after
            // baking, is loaded into the crop view.
            BasicEdit.Instance.ClientSize = new Size(this.GridMidCut.ActualWidth, this.GridMidCut.ActualHeight);
            this.ImgEditWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
            this.ImgEditWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
            this.ImgEditWnd.Source = App.mainEditor.ShowBitmap;
            this.ImgEditWnd.Margin = new Thickness(BasicEdit.Instance.ShowBitmapLeft, BasicEdit.Instance.ShowBitmapTop, 0, 0);
            m_imgLeft = BasicEdit.Instance.ShowBitmapLeft;
            m_imgTop = BasicEdit.Instance.ShowBitmapTop;
            m_imgWidth = App.mainEditor.ShowBitmap.PixelWidth;
            m_imgHeight = App.mainEditor.ShowBitmap.PixelHeight;
            SlectionMask_Init();

            // 底部菜单修改
            this.GridCut.Visibility = Visibility.Visible;
            this.BtnEditDetermine.Focus();
        }
        /// <summary>
        /// Switches to rotate mode: bakes a confirmed crop and any pending sharpen, then loads the
        /// shared bitmap into the rotate view.
        /// </summary>
        private void edit_Rotate_Click(object sender, EventArgs e)
        {
            if (m_curOperateType == 1)
            {
                return;
            }

            m_curOperateType = 1;
            this.GridCut.Visibility = Visibility.Collapsed;
            this.GridRotate.Visibility = Visibility.Visible;

            this.GrdMidRotate.Visibility = Visibility.Visible;
            this.GridMidCut.Visibility = Visibility.Collapsed;

            ShowCutLayout(false);

            // bitmap修改
            if (m_isCut)
            {
                // Origin of the displayed, already cropped image; passed together with the
                // snapshot in grid coordinates.
                Point originPoint = ImgEditWnd.TransformToVisual(GridMidCut).Transform(new Point(0, 0));
                BasicEdit.Instance.ShowBitmapApplyCut(m_isCut, m_tempCutRect.Rect, originPoint);
                m_isCut = false;
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }

            if (m_SharpValue != 0)
            {
                BasicEdit.Instance.ShowBitmapApplySharp((int)m_SharpValue);
                m_SharpValue = 0;
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }

            // ClientSize now comes from GrdImage, and the rotate view is positioned from
            // ShowBitmapLeft/Top read afterwards; the rotate buttons compute fitScale from this
            // width.
            BasicEdit.Instance.ClientSize = new Size(this.GrdImage.ActualWidth, this.GrdImage.ActualHeight);
            this.ImgRotateWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
            this.ImgRotateWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;
            this.ImgRotateWnd.Source = App.mainEditor.ShowBitmap;
            this.MidRotateTransformation.TranslateX = BasicEdit.Instance.ShowBitmapLeft;
            this.MidRotateTransformation.TranslateY = BasicEdit.Instance.ShowBitmapTop;
        }

        /// <summary>
        /// Finishes editing: in rotate mode with nothing changed it simply goes back; otherwise it
        /// shows the indicator and starts the worker, whose completion navigates back.
        /// </summary>
        private void edit_Apply_Click(object sender, EventArgs e)
        {
            // Crop mode (0) never takes this shortcut.
            if (m_curOperateType != 0 && !_isEdited)    // 区分是否有修改
            {
                GoBack();
                return;
            }
            // A second tap while the worker runs is ignored.
            if (false == this.backgroundworkerSingle.IsBusy)
            {
                // No Error
                // Status Bar
                this.progressBar.Show();

                this.backgroundworkerSingle.RunWorkerAsync();
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsSaved = false;
            }
        }
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When TryFlipIn reports true, the back press is consumed and navigation is cancelled;
            // otherwise Back proceeds normally.
            if (MyApplicationBar.TryFlipIn())
            {
                e.Cancel = true;
                return;
            }
        }
        #endregion
    }
}
