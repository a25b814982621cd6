/*
 * Pairs a bitmap with its file path and exposes a selection-flag visibility that notifies bindings
 * whenever it is set.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;


namespace pritavo.CommonCs
{
    public class LockScreenImage : INotifyPropertyChanged
    {

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so bindings see only the values present
        /// when they first read them.
        /// </summary>
        public BitmapImage ImgSource { get; set; }
        public string FilePath { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _isSelectedFlagVisible = Visibility.Collapsed;
        public Visibility IsSelectedFlagVisible
        {
            get { return _isSelectedFlagVisible; }
            set
            {
                _isSelectedFlagVisible = value;
                // The event fires on every assignment, even an unchanged value; the null check
                // skips it when nothing is subscribed.
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedFlagVisible"));
            }
        }
    }
}
