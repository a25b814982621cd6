/*
 * Holds the size, margin and visibility of a thumbnail circle as bindable properties. Each setter
 * stores the value and raises PropertyChanged under its own name, but only when the value differs
 * from the stored one.
 */
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 眼部变亮数据
    /// </summary>
    class EyeLightenData : BeautyFaceDataBase
    {
        /// <summary>
        /// 缩略圆直径
        /// </summary>
        private double _thumbDiameter;

        /// <summary>
        /// 缩略圆直径
        /// </summary>
        public double ThumbDiameter
        {
            get { return _thumbDiameter; }
            set
            {
                // This is an exact double comparison, so any change, however small, raises the
                // event.
                if (_thumbDiameter != value)
                {
                    _thumbDiameter = value;
                    RaisePropertyChanged("ThumbDiameter");
                }
            }
        }

        /// <summary>
        /// 缩略圆边距
        /// </summary>
        private Thickness _thumbMargin;

        /// <summary>
        /// 缩略圆边距
        /// </summary>
        public Thickness ThumbMargin
        {
            get { return _thumbMargin; }
            set
            {
                // Thickness is compared by value over its four sides, so assigning an equal new
                // Thickness raises nothing.
                if (_thumbMargin != value)
                {
                    _thumbMargin = value;
                    RaisePropertyChanged("ThumbMargin");
                }
            }
        }

        /// <summary>
        /// 圆显示可否
        /// </summary>
        private Visibility _ellipseVisibility;

        /// <summary>
        /// 圆显示可否
        /// </summary>
        public Visibility EllipseVisibility
        {
            get { return _ellipseVisibility; }
            set
            {
                // Notifies only on a real switch of visibility.
                if (_ellipseVisibility != value)
                {
                    _ellipseVisibility = value;
                    RaisePropertyChanged("EllipseVisibility");
                }
            }
        }
    }
}
