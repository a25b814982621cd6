/*
 * Shows and stores the "LocationService" setting as 1 or 0 in App.mainEditor's settings. The
 * switch state and label are loaded from it when the page loads, and each toggle writes it
 * straight back.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using pritavo.Resources;

namespace pritavo
{
    public partial class LocalServiceSettingPage : PhoneApplicationPage
    {
        public LocalServiceSettingPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            int LSViewIsOn = 0;
            object value = new object();
            // When the key has never been stored, LSViewIsOn keeps its 0 default, so the switch
            // starts off.
            if (App.mainEditor.ReadValue_Settings("LocationService", ref value))
            {
                // The stored object is cast straight to int, matching the 1 and 0 values written
                // by the toggle handlers.
                LSViewIsOn = (int)value;
            }

            // Any non-zero stored value counts as on.
            if (LSViewIsOn == 0)
            {
                LocalServiceSwitch.IsChecked = false;
                LocalServiceSwitch.Content = "关闭";
            }
            else
            {
                LocalServiceSwitch.IsChecked = true;
                LocalServiceSwitch.Content = "已开启";
            }
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            LocalServiceSwitch.Content = "已开启";
            App.mainEditor.Add_Settings("LocationService", 1);           //  1 - 开启， 0 - 关闭
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            LocalServiceSwitch.Content = "关闭";
            App.mainEditor.Add_Settings("LocationService", 0);           //  1 - 开启， 0 - 关闭
        }
    }
}
