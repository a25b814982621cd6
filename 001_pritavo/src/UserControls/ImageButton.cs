/*
 * Shows an image from the template part "Img" that swaps to PressedImageSource on a left-button
 * press and back to Source when the pointer leaves, and reports taps through Clicked. The handlers
 * are attached in OnApplyTemplate, and Source changes reach the image only once that part has been
 * found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace pritavo.UserControls
{
    /// <summary>
    /// 图片按钮
    /// </summary>
    public class ImageButton : Control
    {
        private Image Img;

        public ImageButton()
        {
            this.DefaultStyleKey = typeof(ImageButton);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The handlers below use Img directly, so the template must contain an Image named
            // "Img".
            Img = GetTemplateChild("Img") as Image;

            Img.MouseLeftButtonDown += (s, e) =>
            {
                Img.Source = PressedImageSource;
            };
            // Only leaving the image restores Source; releasing the button over it keeps the
            // pressed image showing.
            Img.MouseLeave += (s, e) =>
            {
                Img.Source = Source;
            };
            Img.Tap += (s, e) =>
            {
                // Passes this control, not the inner Image, as sender, along with the tap's
                // GestureEventArgs.
                if (Clicked != null)
                    Clicked(this, e);
            };
        }

        /// <summary>
        /// Source 依赖属性
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null, OnImageSourceChanged));

        private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Img is null until the template is applied, so a Source set earlier is not copied
            // onto the image here.
            var img = (sender as ImageButton).Img;
            if (img != null)
                img.Source = (ImageSource)e.NewValue;
        }

        public event EventHandler<GestureEventArgs> Clicked;

        /// <summary>
        /// ImageSource 依赖属性
        /// </summary>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// 按钮按下后的图片资源
        /// </summary>
        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));
        public ImageSource PressedImageSource
        {
            get { return (ImageSource)GetValue(PressedImageSourceProperty); }
            set { SetValue(PressedImageSourceProperty, value); }
        }

        /// <summary>
        /// 资源拉伸方式
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ImageButton), new PropertyMetadata(Stretch.Uniform));
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }
    }
}
