/*
 * Page that posts the current edited picture, with a text of at most 140 characters, to Sina Weibo
 * through the WeiboSdk engine. On a new navigation it fills the preview, title and text through
 * ShareUpload.ShowPic. Send_Click checks the text, starts the upload and shows the progress bar.
 * The SDK callback hides the bar, reports the outcome and goes back. _isPageActived, set by the
 * navigation overrides, keeps the callback from showing messages or navigating once the user has
 * left the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using WeiboSdk;

namespace pritavo.Zone.SinaWeibo
{
    /// <summary>
    /// 分享当前图片到新浪微博（Sina 页登录后进入，文字不超过140字）
    /// </summary>
    public partial class SinaShare : PhoneApplicationPage
    {
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom; read by the upload callback on the UI
        /// thread.
        /// </summary>
        private bool _isPageActived;

        private Phone.Controls.ProgressIndicator _progressBar = new Phone.Controls.ProgressIndicator();

        public SinaShare()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _isPageActived = true;

            // Only a new navigation fills the fields, so text the user typed is kept when the page
            // is returned to.
            if (e.NavigationMode == NavigationMode.New)
            {
                ShareUpload.ShowPic(SmallImage, PageTitle, InputTextBox, Sina.GetScreenName());
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _isPageActived = false;
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows a counter such as "25/140"; the limit itself is enforced by CheckText on send.
            IndicatorText.Text = InputTextBox.Text.Length.ToString() + "/140";
        }

        private void Send_Click(object sender, EventArgs e)
        {
            if (!ShareUpload.CheckText(InputTextBox))
                return;
            // Takes focus away from the text box before the upload starts.
            Focus();

            cmdUploadMessage message = new cmdUploadMessage();
            message.acessToken = Sina.Accesstoken._AcessToken;
            message.status = InputTextBox.Text;
            // The SDK is given the isolated-storage picture path, not the picture bytes.
            message.picPath = App.mainEditor.UndoListPic;
            new SdkNetEngine().RequestCmd(SdkRequestType.UPLOAD_MESSAGE_PIC, message, (SdkRequestType type, SdkResponse response) =>
            {
                // The result is marshalled to the UI thread with Dispatcher.BeginInvoke because it
                // touches the progress bar, message boxes and navigation.
                Dispatcher.BeginInvoke(() =>
                {
                    _progressBar.Hide();
                    if (!_isPageActived)
                        return;

                    if (response.errCode == SdkErrCode.SUCCESS)
                    {
                        MessageBox.Show("发送成功");
                    }
                    else if (response.errCode == SdkErrCode.SERVER_ERR)
                    {
                        // Stays empty when the content is not JSON or has no error_code, and that
                        // empty code is then passed to SinaError.ErrorMessage.
                        string code = "";
                        try
                        {
                            code = JObject.Parse(response.content)["error_code"].ToString();
                        }
                        catch (Exception)
                        {
                        }
                        MessageBox.Show(SinaError.ErrorMessage(code), "发送失败", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("网络异常", "发送失败", MessageBoxButton.OK);
                    }

                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                });
            });
            // Shown after the request is started; the callback hides it on every outcome.
            _progressBar.Show();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Leaving by the back key only hides the bar. The request is not cancelled here, and
            // OnNavigatedFrom keeps its result from being shown.
            _progressBar.Hide();
        }
    }
}
