/*
 * Runs the eye-enlarging editor page. The constructor creates an EyeAmplifyManager, has it show
 * the image, and binds the page's panels, canvases and thumbnail to the manager and its data
 * objects. A one-finger drag moves a marker and a magnified thumbnail over the image, and lifting
 * the finger asks the manager to process the image at the last clamped point. A two-finger pinch
 * instead zooms and pans the view, then runs the manager's animation. The slider, undo, apply,
 * contrast, help and back-key handlers all work through the same manager until Dispose sets it to
 * null.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using pritavo.UserControls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using pritavo.AppManager;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
namespace pritavo.Views
{
	public class EyeAmplifyPage : PhoneApplicationPage
	{
		/// <summary>
		/// Isolated-storage settings key whose presence marks that the page has been opened before.
		/// </summary>
		private const string FIRSTACCESSQUERYSTRING = "EyeAmplifyFirstAccessFlag";

		private EyeAmplifyManager _eyeAmplifyManager;

		private Popup _helpPopup;

		/// <summary>
		/// Set once a pinch has been applied in the current gesture; from then on deltas stop
		/// moving the marker, and completion runs the animation instead of processing.
		/// </summary>
		private bool _isScale;

		/// <summary>
		/// Whether the previous delta carried pinch data; scaling needs two pinch deltas in a row,
		/// so the first pinch delta of a gesture only arms it.
		/// </summary>
		private bool _isPinch;

		/// <summary>
		/// True while the post-pinch animation runs; deltas are ignored until the awaiter's
		/// continuation clears it.
		/// </summary>
		private bool _isAnimate;

		/// <summary>
		/// Set when the marker has been placed; completion processes the image only when this is
		/// set and no pinch happened.
		/// </summary>
		private bool _isDrawing;

		private Point _firstPoint;

		internal Grid LayoutRoot;

		internal Grid ShowClipGrid;

		internal Grid ImageGrid;

		internal Image ShowImage;

		internal Canvas EyeAmplifyCanvas;

		internal Ellipse EyeAmplifyEllipse;

		internal Line EllipseLine1;

		internal Line EllipseLine2;

		internal Grid ThumbnailGrid;

		internal Image Thumbnail;

		internal Canvas EyeAmplifyThumbCanvas;

		internal Grid BtnContrast;

		internal ProgressBarPrompt ProgressOverlayControl;

		internal Grid BottomAppbarPanel;

		internal Button btnUndo;

		internal HierarchicSlider diameterSlider;

		internal AppBar MyApplicationBar;

		private bool _contentLoaded;

		public EyeAmplifyPage()
		{
			InitializeComponent();
			this._eyeAmplifyManager = new EyeAmplifyManager();
			this._eyeAmplifyManager.ShowImage();
			this.BottomAppbarPanel.DataContext = this._eyeAmplifyManager;
			this.BtnContrast.DataContext = this._eyeAmplifyManager;
			this.EyeAmplifyCanvas.DataContext = this._eyeAmplifyManager.EyeAmplifyData;
			this.EyeAmplifyThumbCanvas.DataContext = this._eyeAmplifyManager.EyeAmplifyData;
			this.ThumbnailGrid.DataContext = this._eyeAmplifyManager.PreviewControlData;
			this.ShowClipGrid.DataContext = this._eyeAmplifyManager.ImageControlData;
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Once the key is stored, the help overlay no longer opens by itself, and later visits
			// show a short hint instead.
			if (!IsolatedStorageSettings.ApplicationSettings.Contains(FIRSTACCESSQUERYSTRING))
			{
				this.ShowHelpPanel();
				IsolatedStorageSettings.ApplicationSettings.Add(FIRSTACCESSQUERYSTRING, true);
			}
			else
			{
				App.faceMainManager.ShowMsgbox("  点击眼睛即可放大  ");
			}
		}

		private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Leaving the image hides the thumbnail and calls SlowDispear on the marker.
		/// </summary>
		private void ImageGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			this.ThumbnailGrid.Visibility = Visibility.Collapsed;
			if (this._eyeAmplifyManager != null)
			{
				this._eyeAmplifyManager.SlowDispear();
			}
		}

		private void ShowImage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Pinch gestures are enabled and the slider stops taking hits only for the span of a
			// manipulation; ManipulationCompleted restores both.
			TouchPanel.EnabledGestures = GestureType.Pinch;
			this.diameterSlider.IsHitTestVisible = false;
			this._firstPoint = this._eyeAmplifyManager.ShowInArea(e.ManipulationOrigin);
			this._eyeAmplifyManager.SetThumbPosition(this._firstPoint);
			this._eyeAmplifyManager.SetThumbMargin(this._firstPoint);
			this._eyeAmplifyManager.SetPosition(this._firstPoint);
			this.ThumbnailGrid.Visibility = Visibility.Visible;
			this._isDrawing = true;
		}

		private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (this._isAnimate)
			{
				return;
			}
			// The previous pinch state is kept before it is overwritten, because scaling needs
			// pinch data on both this delta and the one before.
			bool isPinch = this._isPinch;
			this._isPinch = (e.PinchManipulation != null);
			if (isPinch && this._isPinch)
			{
				this._eyeAmplifyManager.EyeAmplifyData.Visibility = Visibility.Collapsed;
				this.ThumbnailGrid.Visibility = Visibility.Collapsed;
				// Pinch pans arrive as queued gesture samples, and each one is applied as a
				// translation around the pinch centre.
				this._eyeAmplifyManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
				while (TouchPanel.IsGestureAvailable)
				{
					GestureSample gestureSample = TouchPanel.ReadGesture();
					Point tranChange = new Point(gestureSample.Delta.X, gestureSample.Delta.Y);
					this._eyeAmplifyManager.TranslationChange(tranChange, e.PinchManipulation.Current.Center, 0.0, 0.0, 0.0, 0.0);
				}
				this._isScale = true;
				this._isDrawing = false;
			}
			else
			{
				// Outside a pinch the queue is still drained, so stale samples are not applied as
				// pans when a pinch starts later.
				while (TouchPanel.IsGestureAvailable)
				{
					TouchPanel.ReadGesture();
				}
			}
			if (!this._isScale)
			{
				// The finger point is the origin plus this delta's translation: origin (100,200)
				// with translation (5,-3) gives (105,197) before ShowInArea clamps it.
				Point currentPosition = e.ManipulationOrigin;
				currentPosition.X += e.DeltaManipulation.Translation.X;
				currentPosition.Y += e.DeltaManipulation.Translation.Y;
				currentPosition = this._eyeAmplifyManager.ShowInArea(currentPosition);
				this._eyeAmplifyManager.SetThumbPosition(currentPosition);
				this._eyeAmplifyManager.SetThumbMargin(currentPosition);
				this._eyeAmplifyManager.SetPosition(currentPosition);
				this.ThumbnailGrid.Visibility = Visibility.Visible;
				this._isDrawing = true;
			}
		}

		private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			TouchPanel.EnabledGestures = GestureType.None;
			this.diameterSlider.IsHitTestVisible = true;
			if (this._isScale)
			{
				// The continuation re-enables deltas once the animation task finishes, while
				// _isScale is cleared at once so the next gesture starts unscaled.
				this._isAnimate = true;
				this._eyeAmplifyManager.Create_And_Run_Animation(this.ShowImage, e.ManipulationOrigin).GetAwaiter().OnCompleted(delegate
				{
					this._isAnimate = false;
				});
				this._isScale = false;
			}
			else if (this._isDrawing)
			{
				Point position = this._eyeAmplifyManager.ShowInArea(e.ManipulationOrigin);
				this._eyeAmplifyManager.SetPosition(position);
				// Input on the image is blocked and the overlay shown first; BeginInvoke queues
				// the work for a later dispatcher pass, so the overlay can appear before
				// ProcessImage runs.
				this.ShowClipGrid.IsHitTestVisible = false;
				this.ProgressOverlayControl.Show();
				base.Dispatcher.BeginInvoke(delegate
				{
					try
					{
						this._eyeAmplifyManager.ProcessImage(position);
						// After success the overlay is hidden in a further queued call; if
						// processing throws, it is hidden at once and a failure message is shown.
						base.Dispatcher.BeginInvoke(delegate
						{
							this.ProgressOverlayControl.Hide();
							this.ShowClipGrid.IsHitTestVisible = true;
						});
					}
					catch (Exception)
					{
						this.ProgressOverlayControl.Hide();
						this.ShowClipGrid.IsHitTestVisible = true;
						MessageBox.Show("图片处理失败");
					}
				});
			}
			// Runs on every completion, so the marker fades and the thumbnail hides whatever the
			// gesture did.
			this._eyeAmplifyManager.SlowDispear();
			this.ThumbnailGrid.Visibility = Visibility.Collapsed;
			e.Handled = true;
		}

		/// <summary>
		/// Holding the button shows the contrast view and leaving it reverts it; Handled keeps the
		/// press from reaching parent elements.
		/// </summary>
		private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._eyeAmplifyManager != null)
			{
				this._eyeAmplifyManager.ContrastImage(true);
			}
			e.Handled = true;
		}

		private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this._eyeAmplifyManager != null)
			{
				this._eyeAmplifyManager.ContrastImage(false);
			}
		}

		private void ShowCurrentSize()
		{
			// Previews the slider diameter at the centre of ShowClipGrid in ImageGrid coordinates:
			// a 480x640 clip grid with margin (40,60) gives (200,260). The slider value is
			// truncated to int.
			this._eyeAmplifyManager.ShowCurrentSize(new Point(this.ShowClipGrid.Width / 2.0 - this.ImageGrid.Margin.Left, this.ShowClipGrid.Height / 2.0 - this.ImageGrid.Margin.Top), (int)this.diameterSlider.Value);
		}

		private void diameterSlider_MouseLeftButtonDownEx(object sender, MouseButtonEventArgs e)
		{
			if (this._eyeAmplifyManager != null)
			{
				this.ShowCurrentSize();
			}
		}

		private void diameterSlider_MouseMove(object sender, MouseEventArgs e)
		{
			if (this._eyeAmplifyManager != null)
			{
				this.ShowCurrentSize();
			}
		}

		private void diameterSlider_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this._eyeAmplifyManager != null)
			{
				this.ShowCurrentSize();
				this._eyeAmplifyManager.SlowDispear();
			}
		}

		private void btnUndo_Click(object sender, RoutedEventArgs e)
		{
			this._eyeAmplifyManager.Undo();
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			// The image is written back and flagged as changed and unsaved only when SumUndo
			// exceeds 1; either way the manager is disposed and the page goes back if it can.
			if (this._eyeAmplifyManager.SumUndo > 1)
			{
				PritavoDefine.IsRecentlyChanged = true;
				PritavoDefine.IsSaved = false;
				this._eyeAmplifyManager.ApplyMainImage();
			}
			if (base.NavigationService.CanGoBack)
			{
				this.Dispose();
				base.NavigationService.GoBack();
			}
		}

		private void menu_Help_Click(object sender, EventArgs e)
		{
			this.ShowHelpPanel();
		}

		private void ShowHelpPanel()
		{
			// One popup is reused, so the back-key handler can find it and close it.
			this._helpPopup = (this._helpPopup ?? new Popup());
			App.faceMainManager.OpenHelpPanel("Images/eyeamplifytip.png", this._helpPopup);
		}

		private void ShowApplicationBar()
		{
			base.ApplicationBar.IsVisible = true;
		}

		private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The back key first closes an open help popup, then lets TryFlipIn act; either
			// cancels navigation, and only otherwise is the manager disposed.
			if (this._helpPopup != null && this._helpPopup.IsOpen)
			{
				Panel panel = this._helpPopup.Child as Panel;
				App.faceMainManager.OnHelpAnimation(panel, this._helpPopup, false);
				e.Cancel = true;
				return;
			}
			if (this.MyApplicationBar.TryFlipIn())
			{
				e.Cancel = true;
				return;
			}
			this.Dispose();
		}

		/// <summary>
		/// Because the manager is set to null here, the null checks in the mouse handlers cover
		/// events that arrive afterwards.
		/// </summary>
		private void Dispose()
		{
			this._eyeAmplifyManager.Dispose();
			this._eyeAmplifyManager = null;
			GC.Collect();
		}

		/// <summary>
		/// _contentLoaded makes repeat calls return without reloading the XAML or looking up the
		/// named elements again.
		/// </summary>
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Application.LoadComponent(this, new Uri("/pritavo;component/View/BeautifyFace/EyeAmplifyPage.xaml", UriKind.Relative));
			this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
			this.ShowClipGrid = (Grid)base.FindName("ShowClipGrid");
			this.ImageGrid = (Grid)base.FindName("ImageGrid");
			this.ShowImage = (Image)base.FindName("ShowImage");
			this.EyeAmplifyCanvas = (Canvas)base.FindName("EyeAmplifyCanvas");
			this.EyeAmplifyEllipse = (Ellipse)base.FindName("EyeAmplifyEllipse");
			this.EllipseLine1 = (Line)base.FindName("EllipseLine1");
			this.EllipseLine2 = (Line)base.FindName("EllipseLine2");
			this.ThumbnailGrid = (Grid)base.FindName("ThumbnailGrid");
			this.Thumbnail = (Image)base.FindName("Thumbnail");
			this.EyeAmplifyThumbCanvas = (Canvas)base.FindName("EyeAmplifyThumbCanvas");
			this.BtnContrast = (Grid)base.FindName("BtnContrast");
			this.ProgressOverlayControl = (ProgressBarPrompt)base.FindName("ProgressOverlayControl");
			this.BottomAppbarPanel = (Grid)base.FindName("BottomAppbarPanel");
			this.btnUndo = (Button)base.FindName("btnUndo");
			this.diameterSlider = (HierarchicSlider)base.FindName("diameterSlider");
			this.MyApplicationBar = (AppBar)base.FindName("MyApplicationBar");
		}
	}
}
