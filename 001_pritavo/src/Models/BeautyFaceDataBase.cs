/*
 * Base class for bindable overlay data. Each setter stores the new value and raises
 * PropertyChanged with the property's name, so bound page controls update. Derived tool classes
 * add their own properties through the same RaisePropertyChanged helper.
 */
using System.ComponentModel;
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 美容工具数据基类（绑定到页面控件）
    /// </summary>
    public abstract class BeautyFaceDataBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bound controls miss the change.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed between the check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Unset fields keep their defaults: Visibility.Visible (the enum's zero value), zero
        /// diameter, width and height, and an empty margin. Only opacity starts at 1.
        /// </summary>
        private Visibility _visibility;
        private int _diameter;
        private Thickness _margin;
        private double _opacity = 1;
        private double _width;
        private double _height;

        /// <summary>
        /// 显示可否
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            // Setters raise only when the value differs, so assigning the same value again
            // notifies no one.
            set { if (_visibility != value) { _visibility = value; RaisePropertyChanged("Visibility"); } }
        }

        /// <summary>
        /// 直径
        /// </summary>
        public int Diameter
        {
            get { return _diameter; }
            set { if (_diameter != value) { _diameter = value; RaisePropertyChanged("Diameter"); } }
        }

        /// <summary>
        /// 边距（位置）
        /// </summary>
        public Thickness Margin
        {
            get { return _margin; }
            set { if (_margin != value) { _margin = value; RaisePropertyChanged("Margin"); } }
        }

        /// <summary>
        /// 透明度
        /// </summary>
        public double Opacity
        {
            get { return _opacity; }
            set { if (_opacity != value) { _opacity = value; RaisePropertyChanged("Opacity"); } }
        }

        /// <summary>
        /// 宽
        /// </summary>
        public double Width
        {
            get { return _width; }
            set { if (_width != value) { _width = value; RaisePropertyChanged("Width"); } }
        }

        /// <summary>
        /// 高
        /// </summary>
        public double Height
        {
            get { return _height; }
            set { if (_height != value) { _height = value; RaisePropertyChanged("Height"); } }
        }
    }
}
