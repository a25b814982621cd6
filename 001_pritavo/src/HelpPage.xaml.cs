/*
 * Shows a help page whose content comes entirely from its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using pritavo.Resources;

namespace pritavo
{
    public partial class HelpPage : PhoneApplicationPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }


}
