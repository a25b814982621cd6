/*
 * Holds one integer diameter and derives from it the end points of two lines, one horizontal and
 * one vertical, that cross at the centre of a square of that size. The setter notifies every
 * derived property, so bindings to the line coordinates redraw when the diameter changes.
 */
using System.Windows;

namespace pritavo.Models
{
    /// <summary>
    /// 眼睛放大数据
    /// </summary>
    class EyeAmplifyData : BeautyFaceDataBase
    {
        /// <summary>
        /// 直径
        /// </summary>
        private int _diameter;

        /// <summary>
        /// 直径
        /// </summary>
        public int Diameter
        {
            get { return _diameter; }
            set
            {
                // When the value is unchanged, no notifications are raised at all.
                if (_diameter != value)
                {
                    _diameter = value;
                    RaisePropertyChanged("Diameter");

                    // The eight coordinates have no setters and are computed from _diameter, so
                    // their change events must be raised here, or bound lines keep the old size.
                    RaisePropertyChanged("EllipseLine1X1");
                    RaisePropertyChanged("EllipseLine1Y1");
                    RaisePropertyChanged("EllipseLine1X2");
                    RaisePropertyChanged("EllipseLine1Y2");
                    RaisePropertyChanged("EllipseLine2X1");
                    RaisePropertyChanged("EllipseLine2Y1");
                    RaisePropertyChanged("EllipseLine2X2");
                    RaisePropertyChanged("EllipseLine2Y2");
                }
            }
        }

        /// <summary>
        /// 左侧横线的X1
        /// </summary>
        public double EllipseLine1X1
        {
            // 0.5 * _diameter is a double, so there is no integer division: a diameter of 101
            // gives 25.25. With 100, the horizontal line runs from (25, 50) to (75, 50).
            get { return 0.5 * _diameter / 2; }
        }

        /// <summary>
        /// 左侧横线的Y1
        /// </summary>
        public double EllipseLine1Y1
        {
            get { return _diameter / 2.0; }
        }

        /// <summary>
        /// 左侧横线的X2
        /// </summary>
        public double EllipseLine1X2
        {
            get { return _diameter - 0.5 * _diameter / 2; }
        }

        /// <summary>
        /// 左侧横线的Y2
        /// </summary>
        public double EllipseLine1Y2
        {
            get { return _diameter / 2.0; }
        }

        /// <summary>
        /// 顶部纵线的X1
        /// </summary>
        public double EllipseLine2X1
        {
            // The vertical line mirrors the horizontal one: for 100 it runs from (50, 25) to (50,
            // 75).
            get { return _diameter / 2.0; }
        }

        /// <summary>
        /// 顶部纵线的Y1
        /// </summary>
        public double EllipseLine2Y1
        {
            get { return 0.5 * _diameter / 2; }
        }

        /// <summary>
        /// 顶部纵线的X2
        /// </summary>
        public double EllipseLine2X2
        {
            get { return _diameter / 2.0; }
        }

        /// <summary>
        /// 顶部纵线的Y2
        /// </summary>
        public double EllipseLine2Y2
        {
            get { return _diameter - 0.5 * _diameter / 2; }
        }
    }
}
