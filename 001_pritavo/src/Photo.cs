/*
 * Wraps a BitmapImage for binding together with its position and the picture list it came from.
 */
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace pritavo
{
    /// <summary>
    /// Only Img raises PropertyChanged. DeleteFlag, FileName and Index change silently, so bound
    /// views do not see updates to them.
    /// </summary>
    public class Photo:INotifyPropertyChanged
    {
        public List<Picture> m_PictureCollection;
        public bool DeleteFlag { get;set; }
        public String FileName { get; set; }
        public int Index;
        private int ID;
        private BitmapImage img;
        public BitmapImage Img
        {
            get
            {
                return img;
            }
            set
            {
                img = value;
                this.OnPropertyChanged("Img");
            }
        }
        /// <summary>
        /// picCollection is stored by reference, so later changes to that list show through
        /// m_PictureCollection. ID can only be set here.
        /// </summary>
        public Photo(BitmapImage image, int id, List<Picture> picCollection, int index)
        {
            Img = image;
            ID = id;
            m_PictureCollection = picCollection;
            Index = index;
        }
        //INotifyPropertyChanged接口实现
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when nothing is subscribed, which is the case
        /// when the constructor sets Img.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
