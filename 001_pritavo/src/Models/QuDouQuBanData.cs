/*
 * Holds the diameter of a thumbnail circle as a bindable value. The setter raises PropertyChanged
 * for ThumbDiameter only when the new value differs from the stored one.
 */
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 祛斑祛痘数据
    /// </summary>
    public class QuDouQuBanData : BeautyFaceDataBase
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
                if (_thumbDiameter != value)
                {
                    _thumbDiameter = value;
                    RaisePropertyChanged("ThumbDiameter");
                }
            }
        }
    }
}
