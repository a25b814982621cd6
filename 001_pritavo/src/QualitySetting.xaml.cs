/*
 * Lets the user pick an image size and turn auto-save on or off. The image size lives in the
 * static PritavoDefine.ImageSize, which the constructor reads to preselect a radio button and each
 * radio button's Checked handler overwrites. The auto-save flag is read from App.mainEditor
 * settings on load and written back under "AutoSaveService" whenever the toggle changes, with 0
 * meaning on and 1 meaning off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using pritavo.Resources;
using System.IO.IsolatedStorage;

namespace pritavo
{
    public partial class QualitySetting : PhoneApplicationPage
    {
        public QualitySetting()
        {
            InitializeComponent();

            // Only 640, 1248 and 1536 map to a button; any other size leaves all three unchecked,
            // and ImageSize keeps its value until the user picks one.
            switch (PritavoDefine.ImageSize)
            {
                case 640:
                    radioButtonSmall.IsChecked = true;
                    break;
                case 1248:
                    radioButtonMidSmall.IsChecked = true;
                    break;
                case 1536:
                    radioButtonBig.IsChecked = true;
                    break;
                default:
                    {
                        break;
                    }
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts at 0 so a missing setting shows auto-save as on; only a stored 1 turns it
            // off.
            int autoSaveValue = 0;
            Object autoSaveService = new Object();
            if (App.mainEditor.ReadValue_Settings("AutoSaveService", ref autoSaveService))
            {
                autoSaveValue = (int)autoSaveService;
            }
            if (1 == autoSaveValue)
            {
                AutoSaveSwitch.IsChecked = false;
                AutoSaveSwitch.Content = "关闭";
            }
            else
            {
                AutoSaveSwitch.IsChecked = true;
                AutoSaveSwitch.Content = "已开启";
            }
        }

        private void radioButtonSmall_Checked(object sender, RoutedEventArgs e)
        {
            PritavoDefine.ImageSize = 640;
        }

        private void radioButtonMidSmall_Checked(object sender, RoutedEventArgs e)
        {
            PritavoDefine.ImageSize = 1248;
        }

        private void radioButtonBig_Checked(object sender, RoutedEventArgs e)
        {
            PritavoDefine.ImageSize = 1536;
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            AutoSaveSwitch.Content = "已开启";
            // The stored value is inverted: 0 means on.
            App.mainEditor.Add_Settings("AutoSaveService", 0);
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {

            AutoSaveSwitch.Content = "关闭";
            App.mainEditor.Add_Settings("AutoSaveService", 1);
        }
    }
}
