/*
 * Holds the thin-face overlay state: the circle inherited from the base class plus the two arrow
 * endpoints, which ThinFaceManager sets in image-control coordinates.
 */
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 瘦脸数据：圆圈（Diameter、Margin）与推动方向箭头（StartPoint → EndPoint）
    /// </summary>
    public class ThinFaceData : BeautyFaceDataBase
    {
        private Point _startPoint;
        private Point _endPoint;

        /// <summary>
        /// 箭头起点
        /// </summary>
        public Point StartPoint
        {
            get { return _startPoint; }
            // Point equality compares X and Y, so only a real move raises a change.
            set { if (_startPoint != value) { _startPoint = value; RaisePropertyChanged("StartPoint"); } }
        }

        /// <summary>
        /// 箭头终点
        /// </summary>
        public Point EndPoint
        {
            get { return _endPoint; }
            set { if (_endPoint != value) { _endPoint = value; RaisePropertyChanged("EndPoint"); } }
        }
    }
}
