/*
 * A share page that shows the edited picture and the user's nickname, pre-fills the text box with
 * device info and uploads the text and picture through the shared TencentBlogCore. _isPageActived
 * is true only between OnNavigatedTo and OnNavigatedFrom. The upload callback checks it, so a
 * result that arrives after the user leaves shows nothing and causes no navigation. Tapping the
 * small image opens a full-screen popup that disables the app-bar buttons, and tapping the image
 * or pressing back closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using Pritavo.Phone.WpDsp;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace pritavo.Zone.Tencent
{
    public partial class TencentShare : PhoneApplicationPage
    {
        private bool _isPageActived;

        private TencentBlogCore _tencentBlogCore = TencentBlogCore.Instance;

        private string _defaultShareContent;

        private Phone.Controls.ProgressIndicator _progressBar = new Phone.Controls.ProgressIndicator();

        public TencentShare()
        {
            InitializeComponent();

            // Computed once per page instance. PhoneApplicationPage_Loaded copies it into the text
            // box on each load.
            _defaultShareContent = PritavoDefine.GetDeviceInfo();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _isPageActived = true;

            if (e.NavigationMode == NavigationMode.New)
            {
                string isFromLoginPage = null;
                if (NavigationContext.QueryString.TryGetValue("isFromLoginPage", out isFromLoginPage))
                {
                    // Coming from the login page, this drops the login entry so that back from
                    // here skips it.
                    if (string.Equals("true", isFromLoginPage) && NavigationService.CanGoBack)
                    {
                        NavigationService.RemoveBackEntry();
                    }
                }

                BitmapImage editedImage = new BitmapImage();
                // Reads the current picture from the main editor's undo list. The stream is closed
                // once SetSource returns.
                using (IsolatedStorageFileStream _stream = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read))
                {
                    editedImage.SetSource(_stream);
                }
                SmallImage.Source = editedImage;

                string sourceText = _tencentBlogCore.CurrentUserInfo.Nick;
                string outTextUTF8String = "";
                string leftTextUTF8String = "";
                PageTitle.Text = sourceText;
                // When CutWord returns non-empty leftover text, the title is rebuilt as the first
                // part, an ellipsis and the leftover. Otherwise the full nickname set above stays.
                PritavoDefine.CutWord(sourceText, out outTextUTF8String, out leftTextUTF8String, 250);
                if (leftTextUTF8String.Length > 0)
                {
                    PageTitle.Text = outTextUTF8String + "..." + leftTextUTF8String;
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            _isPageActived = false;
        }

        private void SmallImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ShowFullScreenImage();
        }

        private void ShowFullScreenImage()
        {
            // Every app-bar button is disabled while the popup is open. HideFullScreenImage
            // enables them all again.
            foreach (var button in ApplicationBar.Buttons)
            {
                ((Microsoft.Phone.Shell.ApplicationBarIconButton)button).IsEnabled = false;
            }            

            ShowFullScreenImageSb.Begin();

            FullScreenImage.Source = SmallImage.Source;
            FullScreenImagePopup.IsOpen = true;
        }

        private void FullScreenImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HideFullScreenImage();
        }

        private void HideFullScreenImage()
        {
            foreach (var button in ApplicationBar.Buttons)
            {
                ((Microsoft.Phone.Shell.ApplicationBarIconButton)button).IsEnabled = true;
            }

            FullScreenImagePopup.IsOpen = false;
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counts characters. Example: 150 characters shows "150/140" and turns the text and
            // counter red, while 140 or fewer restores black text and a gray counter.
            IndicatorText.Text = InputTextBox.Text.Length.ToString() + "/140";
            if (InputTextBox.Text.Length > 140)
            {
                InputTextBox.Foreground = new SolidColorBrush() { Color = Color.FromArgb(0xff, 0xff, 0x00, 0x00) };
                IndicatorText.Foreground = new SolidColorBrush() { Color = Color.FromArgb(0xff, 0xff, 0x00, 0x00) };
            }
            else if (InputTextBox.Text.Length <= 140)
            {
                InputTextBox.Foreground = new SolidColorBrush() { Color = Color.FromArgb(0xff, 0x00, 0x00, 0x00) };
                IndicatorText.Foreground = new SolidColorBrush() { Color = Colors.Gray };
            }
        }

        private void Send_Click(object sender, EventArgs e)
        {
            // The same 140-character limit as the counter. Text that is empty or only whitespace
            // is also rejected.
            if (InputTextBox.Text.Length > 140)
            {
                MessageBox.Show("描述文字过长");
                return;
            }
            else if (InputTextBox.Text.Trim().Length <= 0)
            {
                MessageBox.Show("描述文字不能为空");
                return;
            }
            // Takes focus away from the text box before the upload starts.
            Focus();

            // The open stream is handed to UploadPic, and this method does not close it.
            IsolatedStorageFileStream _stream = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read);
            _tencentBlogCore.UploadPic(InputTextBox.Text, _stream, (bool isSuccess, string message) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    // Hidden even when the page is no longer active. Only the message and
                    // navigation depend on _isPageActived.
                    _progressBar.Hide();

                    if (!_isPageActived)
                        return;

                    if (isSuccess)
                    {
                        MessageBox.Show("发送成功");
                    }
                    else
                    {
                        MessageBox.Show(message, "发送失败", MessageBoxButton.OK);
                    }

                    // The page goes back after both success and failure.
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                });
            });
            // Shown after UploadPic has been called. The callback above hides it again.
            _progressBar.Show();
        }

        /// <summary>
        /// Back always hides the progress bar. With the popup open it only closes the popup and
        /// cancels the navigation.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _progressBar.Hide();
            if (FullScreenImagePopup.IsOpen)
            {
                HideFullScreenImage();
                e.Cancel = true;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded and replaces whatever text is in the box with the device info.
            InputTextBox.Text = _defaultShareContent;
        }
    }
}
