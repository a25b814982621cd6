/*
 * Adds the displayed bitmap and its offset inside the control to the shared overlay properties for
 * the image view.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace pritavo.Models
{
    /// <summary>
    /// 图像显示控件数据：Width/Height 为显示大小，Margin 为控件位置，ImageMargin 为图像在控件内的偏移
    /// </summary>
    public class ImageControlData : BeautyFaceDataBase
    {
        private WriteableBitmap _imageSource;
        private Thickness _imageMargin;

        public WriteableBitmap ImageSource
        {
            get { return _imageSource; }
            // Unlike the other setters, this one raises on every assignment, so assigning the same
            // bitmap again still signals bound controls.
            set { _imageSource = value; RaisePropertyChanged("ImageSource"); }
        }

        public Thickness ImageMargin
        {
            get { return _imageMargin; }
            set { if (_imageMargin != value) { _imageMargin = value; RaisePropertyChanged("ImageMargin"); } }
        }
    }
}
