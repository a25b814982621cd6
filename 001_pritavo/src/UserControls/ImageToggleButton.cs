/*
 * Shows one of two images based on a checked state, and flips that state when the template's "Img"
 * image is tapped. The IsChecked dependency property drives the control: its change callback swaps
 * the image source and raises OnCheckStateChanged. Until OnApplyTemplate has found the image,
 * changes to IsChecked do neither, so OnApplyTemplate raises the event once with the current state
 * and sets the matching image itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pritavo.UserControls
{
    public class ImageToggleButton : Control
    {
        public ImageToggleButton()
        {
            this.DefaultStyleKey = typeof(ImageToggleButton);
        }

        Image Img;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Img = this.GetTemplateChild("Img") as Image;
            // A tap always checks an unchecked button, but unchecks a checked one only while
            // IsClickToUnCheckAvailable is true; with it false the button behaves as a one-way
            // latch.
            Img.Tap += (s, e) => { 
                if (!IsChecked || IsClickToUnCheckAvailable) {
                    IsChecked = !IsChecked;
                }
            };
            var handle = OnCheckStateChanged;
            if (handle != null)
            {
                handle(this, IsChecked);
            }
            if (IsChecked) {
                Check();
            } else {
                UnCheck();
            }
        }

        /// <summary>
        /// Check and UnCheck only change the displayed image; they do not touch IsChecked or raise
        /// OnCheckStateChanged, so calling them directly can leave the image out of step with the
        /// state.
        /// </summary>
        public void Check()
        {
            Img.Source = ToggledImageSource;
        }

        public void UnCheck() {
            Img.Source = Source;
        }

        private void RaiseCheckStateChanged(bool newValue)
        {
            // Changes made before the template is applied stop here; OnApplyTemplate later shows
            // the image and raises the event for whatever value IsChecked holds by then.
            if (Img == null) return;
            if (newValue)
            {
                Check();
            }
            else
            {
                UnCheck();
            }
            var handle = OnCheckStateChanged;
            if (handle != null)
            {
                handle(this, newValue);
            }
        }
        public event EventHandler<bool> OnCheckStateChanged;


        /// <summary>
        /// Reached only when IsChecked actually changes value, so setting the current value again
        /// raises no event.
        /// </summary>
        private static void OnIsCheckedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            ImageToggleButton btn = sender as ImageToggleButton;
            btn.RaiseCheckStateChanged((bool)e.NewValue);
        }
        public static readonly DependencyProperty IsCheckedProperty = 
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ImageToggleButton), new PropertyMetadata(false, OnIsCheckedPropertyChanged));
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty ToggledImageSourceProperty =
            DependencyProperty.Register("ToggledImageSource", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
        public ImageSource ToggledImageSource
        {
            get { return (ImageSource)GetValue(ToggledImageSourceProperty); }
            set { SetValue(ToggledImageSourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty IsClickToUnCheckAvailableProperty =
            DependencyProperty.Register("IsClickToUnCheckAvailable", typeof(bool), typeof(ImageToggleButton), new PropertyMetadata(true));
        public bool IsClickToUnCheckAvailable
        {
            get { return (bool)GetValue(IsClickToUnCheckAvailableProperty); }
            set { SetValue(IsClickToUnCheckAvailableProperty, value); }
        }


        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ImageToggleButton), new PropertyMetadata(Stretch.Uniform));
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

    }
}
