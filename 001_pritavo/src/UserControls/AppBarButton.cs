/*
 * Holds the icon path and spacing for one round button of AppBar, raising a change notice on every
 * set so bindings to it refresh.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace pritavo.UserControls
{
    public class AppBarButton : AppBarItemBase
    {
        private string _iconUri;
        public string IconUri
        {
            set
            {
                _iconUri = value;
                this.RaisePropertyChanged("IconUri");
            }
            get
            {
                return _iconUri;
            }
        }

        /// <summary>
        /// Starts with 2 units on the left and right and none above or below.
        /// </summary>
        private Thickness _margin = new Thickness(2, 0, 2, 0);
        public Thickness Margin
        {
            set
            {
                _margin = value;
                this.RaisePropertyChanged("Margin");
            }
            get
            {
                return _margin;
            }
        }
    }
}
