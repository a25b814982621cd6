/*
 * Drives the colour-adjustment page. Each slider sends its value, with an adjustment type, to the
 * shared AdjustColorEdit instance, and the preview image it returns replaces the shown bitmap.
 * Confirming starts a BackgroundWorker whose work is posted back to the UI thread to apply the
 * effect. On completion the page hides the progress bar, unhooks the worker handlers and leaves.
 * _isDealed records whether any slider has produced a change, and that decides the changed/saved
 * flags set on confirm.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using pritavo.EditingLayer;
using pritavo.UserControls;
using Phone.Controls;

namespace pritavo
{
    public partial class AdjustColor : PhoneApplicationPage
    {
        /// <summary>
        /// Runs the final apply; its IsBusy check keeps a second confirm tap from starting it
        /// again.
        /// </summary>
        private BackgroundWorker backgroundworkerSingle;
        private ProgressIndicator progressBar;
        private bool _isDealed;

        public AdjustColor()
        {
            backgroundworkerSingle = new BackgroundWorker();
            backgroundworkerSingle.DoWork += new DoWorkEventHandler(backgroundworkerSingle_DoWork);
            backgroundworkerSingle.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

            progressBar = new ProgressIndicator();
            progressBar.ProgressType = ProgressTypes.ProgressBar;
            progressBar.Text = "";

            // The shared singleton's state is cleared for each new page instance, before the XAML
            // controls are created.
            AdjustColorEdit.Instance.Reset();

            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no loaded bitmap the preview stays empty, but ResetData still runs.
            if(ImgAdjustWnd!=null && App.mainEditor.ShowBitmap!=null)
            {
                // The grid's actual size is only known once layout has run, which is why this
                // happens in Loaded rather than in the constructor.
                AdjustColorEdit.Instance.ClientSize = new Size(GridMidImage.ActualWidth, GridMidImage.ActualHeight);
                ImgAdjustWnd.Width = App.mainEditor.ShowBitmap.PixelWidth;
                ImgAdjustWnd.Height = App.mainEditor.ShowBitmap.PixelHeight;

                ImgAdjustWnd.Source = App.mainEditor.ShowBitmap;
            }

            AdjustColorEdit.Instance.ResetData();
        }

        void backgroundworkerSingle_DoWork(object sender, DoWorkEventArgs e)
        {
            // ApplyEffect runs on the dispatcher rather than the worker thread. The completion
            // handler also queues its work there, so the effect is applied before the page
            // navigates away. Only InvalidOperationException and ArgumentNullException are caught.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    AdjustColorEdit.Instance.ApplyEffect(null);
                    
                }
                catch (System.InvalidOperationException ee)
                {
                }
                catch (System.ArgumentNullException ee)
                {
                }
            });
        }

        void backgroundworkerSingle_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                progressBar.Hide();
                // After the handlers are removed, the worker has no work to do, so confirming
                // works once per page instance.
                backgroundworkerSingle.DoWork -= new DoWorkEventHandler(backgroundworkerSingle_DoWork);
                backgroundworkerSingle.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundworkerSingle_RunWorkerCompleted);

                // Returns to the previous page; without a back entry it opens the frame page with
                // Param1=OK.
                if (NavigationService.CanGoBack)
                    NavigationService.GoBack();
                else
                    NavigationService.Navigate(new Uri(string.Format("/PritavoFramePage.xaml?Param1={0}", "OK"), UriKind.Relative));
            });
        }

        private void SliderSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DealStrengthColor(AdjustType.TYPE_SATURATION, (int)e.NewValue);
        }

        private void SliderBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DealStrengthColor(AdjustType.TYPE_BRIGHTNESS, (int)e.NewValue);
        }

        private void SliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DealStrengthColor(AdjustType.TYPE_CONTRAST, (int)e.NewValue);
        }

        private void DealStrengthColor(AdjustType type,int value)
        {
            // A null preview keeps the previous image on screen, but the change is still marked as
            // made.
            var image = AdjustColorEdit.Instance.ThumbProcess(type, value, null);

            if(null != image)
            {
                ImgAdjustWnd.Source = image;
            }

            _isDealed = true;
        }

        private void SliderItemIntelligenceLight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 50 is neutral and sends nothing. Values below 50 scale by 15/50, and values above 50
            // map to 15 plus 85/50 per step. Examples: 25 gives 7.5, sent as 7; 75 gives 15 + 42.5
            // = 57.5, sent as 57.
            double dIndex = e.NewValue;
            if (dIndex < 50)
                dIndex = dIndex * 15 / 50.0;
            else if (dIndex > 50)
                dIndex = 15 + (dIndex - 50) * 85 / 50;
            else
                return;

            DealStrengthColor(AdjustType.TYPE_INTELLIGENCELIGHT, (int)dIndex);
        }

        private void SliderSharp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DealStrengthColor(AdjustType.TYPE_SHARP, (int)e.NewValue);
        }

        private void ItemAdjustColor_Ok_Click(object sender, System.EventArgs e)
        {
            if (!backgroundworkerSingle.IsBusy)
            {
                // The progress bar is shown before the async run, and the completion handler hides
                // it.
                progressBar.Show();
                backgroundworkerSingle.RunWorkerAsync();

                // If no slider ever produced a change, the photo is treated as unchanged and
                // already saved.
                if (_isDealed == true)
                {
                    PritavoDefine.IsRecentlyChanged = true;
                    PritavoDefine.IsSaved = false;
                }
                else
                {
                    PritavoDefine.IsRecentlyChanged = false;
                    PritavoDefine.IsSaved = true;
                }
            }
        }

        private void ItemAdjustColor_Click(object sender, System.EventArgs e)
        {
            // Each of the three panel buttons leaves exactly one slider panel visible.
            AdjustColorLayout.Visibility = Visibility.Visible;
            ItemIntelligenceLightLayout.Visibility = Visibility.Collapsed;
            SharpLayout.Visibility = Visibility.Collapsed;
        }

        private void ItemIntelligenceLight_Click(object sender, System.EventArgs e)
        {
            AdjustColorLayout.Visibility = Visibility.Collapsed;
            ItemIntelligenceLightLayout.Visibility = Visibility.Visible;
            SharpLayout.Visibility = Visibility.Collapsed;
        }

        private void ItemSharp_Click(object sender, System.EventArgs e)
        {
            AdjustColorLayout.Visibility = Visibility.Collapsed;
            ItemIntelligenceLightLayout.Visibility = Visibility.Collapsed;
            SharpLayout.Visibility = Visibility.Visible;
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // When TryFlipIn returns true, the back press is consumed and the page stays open;
            // otherwise normal back navigation proceeds.
            if (MyApplicationBar.TryFlipIn())
                e.Cancel = true;
        }
    }
}
