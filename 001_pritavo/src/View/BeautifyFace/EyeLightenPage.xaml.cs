/*
 * Runs the eye-brightening editor page, where the user paints a stroke over the eyes. The
 * constructor creates an EyeLightenManager, binds the panels, canvases and thumbnail to it and its
 * data, and hands it the XAML geometry groups for the main and thumbnail strokes. A drag feeds
 * clamped points to the manager, and lifting the finger processes the image and clears the stroke.
 * A pinch zooms and pans the view, then clears the stroke and runs the manager's animation.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using pritavo.UserControls;
using System.Windows.Input;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
namespace pritavo
{
	public class EyeLightenPage : PhoneApplicationPage
	{
		/// <summary>
		/// Isolated-storage settings key marking that the page has been opened before.
		/// </summary>
		private const string FIRSTACCESSQUERYSTRING = "EyeLightenFirstAccessFlag";

		private EyeLightenManager _eyeLightenManager;

		private Popup _helpPopup;

		/// <summary>
		/// Set once a pinch has been applied in the current gesture, which stops stroke drawing
		/// until completion.
		/// </summary>
		private bool _isScale;

		/// <summary>
		/// Previous delta's pinch state; scaling starts on the second consecutive pinch delta.
		/// </summary>
		private bool _isPinch;

		/// <summary>
		/// Blocks deltas until the post-pinch animation finishes.
		/// </summary>
		private bool _isAnimate;

		/// <summary>
		/// Marks a stroke to process on completion; completion clears it.
		/// </summary>
		private bool _isDrawing;

		private Point _firstPoint;

		internal Grid LayoutRoot;

		internal Grid ShowClipGrid;

		internal Grid ImageGrid;

		internal Image ShowImage;

		internal Canvas EyeLightenCanvas;

		internal System.Windows.Shapes.Path EyeLightenPathStroke;

		internal GeometryGroup EyeLightenGeometryGroup;

		internal Ellipse EyeLightenEllipse;

		internal Grid ThumbnailGrid;

		internal Image Thumbnail;

		internal Canvas EyeLightenThumbCanvas;

		internal System.Windows.Shapes.Path EyeLightenThumbPath;

		internal GeometryGroup EyeLightenThumbGeometryGroup;

		internal Grid BtnContrast;

		internal ProgressBarPrompt ProgressOverlayControl;

		internal Grid BottomAppbarPanel;

		internal Button btnUndo;

		internal HierarchicSlider diameterSlider;

		internal AppBar MyApplicationBar;

		private bool _contentLoaded;

		public EyeLightenPage()
		{
			InitializeComponent();
			_eyeLightenManager = new EyeLightenManager();
			_eyeLightenManager.ShowImage();
			BottomAppbarPanel.DataContext = _eyeLightenManager;
			BtnContrast.DataContext = _eyeLightenManager;
			EyeLightenCanvas.DataContext = _eyeLightenManager.EyeLightenData;
			EyeLightenThumbCanvas.DataContext = _eyeLightenManager.EyeLightenData;
			ThumbnailGrid.DataContext = _eyeLightenManager.PreviewControlData;
			ShowClipGrid.DataContext = _eyeLightenManager.ImageControlData;
			// The manager receives the geometry groups named in the XAML for the main and
			// thumbnail stroke paths.
			_eyeLightenManager.LineGroup = EyeLightenGeometryGroup;
			_eyeLightenManager.ThumbLineGroup = EyeLightenThumbGeometryGroup;
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			// The help overlay opens by itself only on the first visit.
			if (!IsolatedStorageSettings.ApplicationSettings.Contains(FIRSTACCESSQUERYSTRING))
			{
				ShowHelpPanel();
				IsolatedStorageSettings.ApplicationSettings.Add(FIRSTACCESSQUERYSTRING, true);
			}
			else
			{
				App.faceMainManager.ShowMsgbox("  涂抹眼睛即可亮眼  ");
			}
		}

		private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void ShowImage_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Only the clamped start is recorded through SetFirstPoint; the thumbnail appears with
			// the first non-pinch delta.
			TouchPanel.EnabledGestures = GestureType.Pinch;
			diameterSlider.IsHitTestVisible = false;
			_firstPoint = _eyeLightenManager.ShowInArea(e.ManipulationOrigin);
			_eyeLightenManager.SetFirstPoint(_firstPoint);
			e.Handled = true;
		}

		private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (_isAnimate)
			{
				return;
			}
			bool isPinch = _isPinch;
			_isPinch = (e.PinchManipulation != null);
			if (isPinch && _isPinch)
			{
				_eyeLightenManager.EyeLightenData.Visibility = Visibility.Collapsed;
				ThumbnailGrid.Visibility = Visibility.Collapsed;
				_eyeLightenManager.ScaleChange(e.PinchManipulation.Current.Center, e.PinchManipulation.DeltaScale);
				while (TouchPanel.IsGestureAvailable)
				{
					GestureSample gestureSample = TouchPanel.ReadGesture();
					Point tranChange = new Point(gestureSample.Delta.X, gestureSample.Delta.Y);
					_eyeLightenManager.TranslationChange(tranChange, e.PinchManipulation.Current.Center, 0.0, 0.0, 0.0, 0.0);
				}
				_isScale = true;
				_isDrawing = false;
			}
			else
			{
				while (TouchPanel.IsGestureAvailable)
				{
					TouchPanel.ReadGesture();
				}
			}
			if (!_isScale)
			{
				// The point is ManipulationOrigin alone, clamped by ShowInArea; the delta's
				// translation is not added.
				Point point = _eyeLightenManager.ShowInArea(e.ManipulationOrigin);
				_eyeLightenManager.SetThumbPosition(point);
				_eyeLightenManager.SetThumbMargin(point);
				_eyeLightenManager.SetPosition(point);
				ThumbnailGrid.Visibility = Visibility.Visible;
				_isDrawing = true;
			}
		}

		private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			TouchPanel.EnabledGestures = GestureType.None;
			diameterSlider.IsHitTestVisible = true;
			if (_isScale)
			{
				// A pinch ends drawing for the gesture, so the partial stroke is cleared before
				// the zoom animation.
				_eyeLightenManager.ClearOrbit();
				_isAnimate = true;
				_eyeLightenManager.Create_And_Run_Animation(ShowImage, e.ManipulationOrigin).GetAwaiter().OnCompleted(delegate
				{
					_isAnimate = false;
				});
				_isScale = false;
			}
			else if (_isDrawing)
			{
				// Input is blocked and the overlay shown before the queued work runs, so the
				// overlay can appear before ProcessImage.
				ShowClipGrid.IsHitTestVisible = false;
				ProgressOverlayControl.Show();
				base.Dispatcher.BeginInvoke(delegate
				{
					try
					{
						// The stroke is cleared whether ProcessImage succeeds or throws, so a failed
						// stroke is not processed again with the next one.
						_eyeLightenManager.ProcessImage();
						_eyeLightenManager.ClearOrbit();
						base.Dispatcher.BeginInvoke(delegate
						{
							ProgressOverlayControl.Hide();
							ShowClipGrid.IsHitTestVisible = true;
						});
					}
					catch (Exception)
					{
						_eyeLightenManager.ClearOrbit();
						ProgressOverlayControl.Hide();
						ShowClipGrid.IsHitTestVisible = true;
						MessageBox.Show("图片处理失败");
					}
				});
				// Cleared at once while processing is still queued, so a later gesture with no
				// drag does not start processing again.
				_isDrawing = false;
			}
			ThumbnailGrid.Visibility = Visibility.Collapsed;
			e.Handled = true;
		}

		private void ShowCurrentSize()
		{
			// Previews the truncated slider diameter at the clip grid's centre minus the ImageGrid
			// margin: width 480 and Margin.Left 40 give X = 200.
			_eyeLightenManager.ShowCurrentSize(new Point(ShowClipGrid.Width / 2.0 - ImageGrid.Margin.Left, ShowClipGrid.Height / 2.0 - ImageGrid.Margin.Top), (int)diameterSlider.Value);
		}

		private void diameterSlider_MouseLeftButtonDownEx(object sender, MouseButtonEventArgs e)
		{
			if (_eyeLightenManager != null)
			{
				ShowCurrentSize();
			}
		}

		private void diameterSlider_MouseMove(object sender, MouseEventArgs e)
		{
			if (_eyeLightenManager != null)
			{
				ShowCurrentSize();
			}
		}

		private void diameterSlider_MouseLeave(object sender, MouseEventArgs e)
		{
			if (_eyeLightenManager != null)
			{
				ShowCurrentSize();
				// Leaving the slider also clears any stroke.
				_eyeLightenManager.ClearOrbit();
			}
		}

		private void btnUndo_Click(object sender, RoutedEventArgs e)
		{
			_eyeLightenManager.Undo();
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			// The result is written back and flagged unsaved only when SumUndo exceeds 1; the page
			// then goes back without calling Dispose.
			if (_eyeLightenManager.SumUndo > 1)
			{
				PritavoDefine.IsRecentlyChanged = true;
				PritavoDefine.IsSaved = false;
				_eyeLightenManager.ApplyMainImage();
			}
			if (base.NavigationService.CanGoBack)
			{
				base.NavigationService.GoBack();
			}
		}

		/// <summary>
		/// Holding the button shows the contrast view, and leaving it reverts it.
		/// </summary>
		private void BtnContrast_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_eyeLightenManager != null)
			{
				_eyeLightenManager.ContrastImage(true);
			}
		}

		private void BtnContrast_MouseLeave(object sender, MouseEventArgs e)
		{
			if (_eyeLightenManager != null)
			{
				_eyeLightenManager.ContrastImage(false);
			}
		}

		private void menu_Help_Click(object sender, EventArgs e)
		{
			ShowHelpPanel();
		}

		private void ShowHelpPanel()
		{
			// One popup is reused so the back-key handler can close it.
			_helpPopup = (_helpPopup ?? new Popup());
			App.faceMainManager.OpenHelpPanel("Images/eyelightentip.png", _helpPopup);
		}

		private void ShowApplicationBar()
		{
			base.ApplicationBar.IsVisible = true;
		}

		private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The back key closes an open help popup first, then tries TryFlipIn; either cancels
			// navigation, and otherwise Dispose runs.
			if (_helpPopup != null && _helpPopup.IsOpen)
			{
				Panel panel = _helpPopup.Child as Panel;
				App.faceMainManager.OnHelpAnimation(panel, _helpPopup, false);
				e.Cancel = true;
				return;
			}
			if (MyApplicationBar.TryFlipIn())
			{
				e.Cancel = true;
				return;
			}
			Dispose();
		}

		/// <summary>
		/// Only drops the manager reference and forces a collection; the null checks in the slider
		/// and contrast handlers cover later events.
		/// </summary>
		private void Dispose()
		{
			_eyeLightenManager = null;
			GC.Collect();
		}

		/// <summary>
		/// Repeat calls return early, so the XAML is loaded and the elements looked up only once.
		/// </summary>
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/pritavo;component/View/BeautifyFace/EyeLightenPage.xaml", UriKind.Relative));
			LayoutRoot = (Grid)base.FindName("LayoutRoot");
			ShowClipGrid = (Grid)base.FindName("ShowClipGrid");
			ImageGrid = (Grid)base.FindName("ImageGrid");
			ShowImage = (Image)base.FindName("ShowImage");
			EyeLightenCanvas = (Canvas)base.FindName("EyeLightenCanvas");
			EyeLightenPathStroke = (System.Windows.Shapes.Path)base.FindName("EyeLightenPathStroke");
			EyeLightenGeometryGroup = (GeometryGroup)base.FindName("EyeLightenGeometryGroup");
			EyeLightenEllipse = (Ellipse)base.FindName("EyeLightenEllipse");
			ThumbnailGrid = (Grid)base.FindName("ThumbnailGrid");
			Thumbnail = (Image)base.FindName("Thumbnail");
			EyeLightenThumbCanvas = (Canvas)base.FindName("EyeLightenThumbCanvas");
			EyeLightenThumbPath = (System.Windows.Shapes.Path)base.FindName("EyeLightenThumbPath");
			EyeLightenThumbGeometryGroup = (GeometryGroup)base.FindName("EyeLightenThumbGeometryGroup");
			BtnContrast = (Grid)base.FindName("BtnContrast");
			ProgressOverlayControl = (ProgressBarPrompt)base.FindName("ProgressOverlayControl");
			BottomAppbarPanel = (Grid)base.FindName("BottomAppbarPanel");
			btnUndo = (Button)base.FindName("btnUndo");
			diameterSlider = (HierarchicSlider)base.FindName("diameterSlider");
			MyApplicationBar = (AppBar)base.FindName("MyApplicationBar");
		}
	}
}
