/*
 * Holds a thumbnail circle's diameter, margin and visibility for binding. Each setter writes the
 * field and raises PropertyChanged with its own property name, and does nothing when the new value
 * equals the old one.
 */
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 去黑眼圈数据
    /// </summary>
    public class RemoveBlackEyeData : BeautyFaceDataBase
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
                // Because doubles are compared exactly, even a tiny change notifies.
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
                // Thickness equality checks all four sides, so a new but equal Thickness raises no
                // event.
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
                // Raises an event only when the visibility actually switches.
                if (_ellipseVisibility != value)
                {
                    _ellipseVisibility = value;
                    RaisePropertyChanged("EllipseVisibility");
                }
            }
        }
    }
}
