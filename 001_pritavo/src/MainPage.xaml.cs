/*
 * The start page forwards system entry points and opens feature pages. On a fresh navigation it
 * reads the query string and forwards a lock-screen wallpaper request, a lens deep link, or a
 * photo handed over by another app to the matching page. Entry buttons open the page address
 * stored in their Tag.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace pritavo
{
    /// <summary>
    /// 首页：各功能入口，并转发系统入口（锁屏设置、镜头、第三方的照片）
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Forwarding only happens on a new navigation, so coming back here with Back does not
            // forward again to the same target.
            if (e.NavigationMode != NavigationMode.New)
                return;
            string fileId;
            if (NavigationContext.QueryString.ContainsKey("WallpaperSettings"))
                NavigationService.Navigate(new Uri("/LockScreenSettingPage.xaml", UriKind.Relative));
            else if (NavigationContext.QueryString.ContainsKey("DeepLink"))
                NavigationService.Navigate(new Uri("/View/Camera/EffectCamera/EffectCameraPage.xaml", UriKind.Relative));
            else if (NavigationContext.QueryString.TryGetValue("FileId", out fileId) || NavigationContext.QueryString.TryGetValue("token", out fileId)) //从第三方获取照片
                NavigationService.Navigate(new Uri("/PritavoFramePage.xaml?token=" + Uri.EscapeDataString(fileId), UriKind.Relative));
        }

        // 每个入口按钮的 Tag 是其页面地址
        private void Entry_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be a string holding a relative page path, otherwise the cast or the Uri
            // constructor throws.
            NavigationService.Navigate(new Uri((string)((FrameworkElement)sender).Tag, UriKind.Relative));
        }
    }
}
