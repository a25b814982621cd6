/*
 * Holds an app bar item's text and enabled flag and raises PropertyChanged with the property's
 * name on every set, even when the value is unchanged, so bound views refresh. Callers fire the
 * item's Click event through Invoke.
 */
using System;
using System.ComponentModel;

namespace pritavo.UserControls
{
    public class AppBarItemBase :System.Windows.DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// New items start enabled.
        /// </summary>
        private bool _isEnable = true;
        public event EventHandler Click;

        protected String _text;
        public String Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                RaisePropertyChanged("IsEnable");
            }
        }

        public void Invoke()
        {
            // Click is raised with null event arguments, and only when a handler is attached.
            if (Click != null)
                Click(this,null);
        }

        protected void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
