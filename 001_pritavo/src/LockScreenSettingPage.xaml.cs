/*
 * Lets the user pick one of up to six recently saved images and make it the phone's lock-screen
 * background. A fresh navigation fills the list from IsoManager, empties the back stack, and
 * previews the current lock-screen image if this app is the lock-screen provider. The list's
 * selection handler and the preview's tap handler together keep exactly one check flag showing: on
 * one list item or on the current image. The app-bar button gets provider access if needed, has
 * IsoManager copy the selected file into the lock-screen folder, points the lock screen at that
 * copy and ends the app.
 */
using Microsoft.Phone.Controls;
using pritavo.CommonCs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Windows.Phone.System.UserProfile;

namespace pritavo
{
    public partial class LockScreenSettingPage : PhoneApplicationPage
    {
        public LockScreenSettingPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Setup runs only on a fresh navigation, so coming back to this page keeps the list
            // and its selection as they were.
            if (e.NavigationMode == NavigationMode.New)
            {
                this.InitRecentlyImages();
                this.RemoveBackEntries();
                this.InitCurrentLockScreenImage();
            }
        }

        private void InitRecentlyImages()
        {
            // At most six images are requested; when none come back, the list stays empty and the
            // prompt text asks the user to save an image in the workshop first.
            var items = IsoManager.GetRecentlySavedImg(6);
            RecentlySavedList.ItemsSource = items;
            if (items.Count <= 0)
            {
                TxtPrompt.Text = "暂无图片工坊处理并保存的图片，请使用图片工坊后重新设置.";
            }
        }

        private void InitCurrentLockScreenImage()
        {
            // Only the lock-screen provider may read the current image; until this app is the
            // provider, the preview stays blank.
            if (!LockScreenManager.IsProvidedByCurrentApplication)
            {
                return;
            }
            Uri ImageUri = LockScreen.GetImageUri();

            // Each scheme has its own load path: an ms-appx URI loads its path as a relative URI.
            // An ms-appdata Local URI is read from isolated storage with "/Local/" stripped, e.g.
            // LocalPath "/Local/LockScreen/a.jpg" becomes "LockScreen/a.jpg". Any other URI leaves
            // the preview empty.
            if (ImageUri.AbsoluteUri.Contains("ms-appx:///"))
            {
                BitmapImage image = new BitmapImage(new Uri(ImageUri.AbsolutePath, UriKind.Relative));
                CurrentLockScreenImg.Source = image;
            }
            else if (ImageUri.AbsoluteUri.Contains("ms-appdata:///Local/"))
            {
                CurrentLockScreenImg.Source = IsoManager.GetImageFromIso(ImageUri.LocalPath.Replace("/Local/", ""));
            }
        }

        /// <summary>
        /// 移除壁纸设置应用程序的返回功能
        /// </summary>
        private void RemoveBackEntries()
        {
            var frame = Application.Current.RootVisual as Frame;
            if (frame != null)
            {
                // RemoveBackEntry returns null once the back stack is empty, so this loop pops
                // every entry and Back then leaves the app.
                while (NavigationService.RemoveBackEntry() != null)
                {
                }
            }
        }

        private void RecentlySavedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every item's flag is cleared before the selected one is set, so at most one list
            // item shows a check; if ItemsSource is not a List<LockScreenImage>, nothing is
            // cleared.
            var items = this.RecentlySavedList.ItemsSource as List<LockScreenImage>;
            if (items != null)
            {
                items.ForEach(item =>
                {
                    item.IsSelectedFlagVisible = System.Windows.Visibility.Collapsed;
                });
            }

            var selectedItem = this.RecentlySavedList.SelectedItem as LockScreenImage;
            if (selectedItem != null)
            {
                selectedItem.IsSelectedFlagVisible = System.Windows.Visibility.Visible;
            }
            // Choosing a list item also hides the check on the current-image preview.
            this.CheckFlag.Visibility = System.Windows.Visibility.Collapsed;
        }

        private async void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.RecentlySavedList.SelectedItem != null)
                {
                    // Only the lock-screen provider may change the image, so the user is asked
                    // first; a denial returns without ending the app.
                    if (!LockScreenManager.IsProvidedByCurrentApplication)
                    {
                        LockScreenRequestResult result = await LockScreenManager.RequestAccessAsync();
                        if (result == LockScreenRequestResult.Denied)
                        {
                            MessageBox.Show("无法授权！");
                            return;
                        }
                    }
                    var selectedImg = this.RecentlySavedList.SelectedItem as LockScreenImage;
                    // The current URI decides which file gets replaced: for an ms-appdata Local
                    // URI, its path minus "/Local/"; for an ms-appx URI, null. With any other URI
                    // nothing is replaced, but SetImageUri below still runs.
                    var current = LockScreen.GetImageUri();
                    if (current.AbsoluteUri.Contains("ms-appdata:///Local/"))
                    {
                        IsoManager.ReplaceLockScreenFile(selectedImg.FilePath, current.AbsolutePath.Replace("/Local/", ""));
                    }
                    else if (current.AbsoluteUri.Contains("ms-appx:///"))
                    {
                        IsoManager.ReplaceLockScreenFile(selectedImg.FilePath, null);
                    }
                    // The new URI is the selected path with the saved-images folder swapped for
                    // the lock-screen folder, which is where ReplaceLockScreenFile is expected to
                    // have put the copy.
                    LockScreen.SetImageUri(new Uri("ms-appdata:///Local/" + selectedImg.FilePath.Replace(IsoManager.IMAGESAVEDDIR, IsoManager.LOCKSCREENDIR)));
                }
                // The app ends even with no selection, which keeps the current image; after an
                // exception it stays open and shows the message.
                Application.Current.Terminate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "无法设置锁屏背景！", MessageBoxButton.OK);
            }
        }


        private void CurrentLockScreenImg_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Clearing the selection raises SelectionChanged, which hides CheckFlag, so CheckFlag
            // must be made visible after this line.
            this.RecentlySavedList.SelectedIndex = -1;
            this.CheckFlag.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
