/*
 * Shares the current image to Renren, following the same steps as the QQ Zone page. When no
 * account is logged in or order=login is given, it opens a browser login and takes the token from
 * the redirect. One request then fetches the user's id and name before the account is saved and
 * ShareUpload takes over. Sharing sends the image with the description and the access token only.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using sharer;

namespace pritavo.Zone.RenRen
{
    /// <summary>
    /// 人人网：未登录时在浏览器中授权登录（order=login 时登录后即返回），登录后分享当前图片
    /// </summary>
    public partial class renrenupload : PhoneApplicationPage
    {
        private const string _appId = "YOUR_RENREN_APP_ID";

        /// <summary>
        /// Asks for a token response with photo-upload scope; the token comes back in the redirect
        /// address.
        /// </summary>
        private const string AuthorizeUrl = @"https://graph.renren.com/oauth/authorize?response_type=token&client_id=" + _appId + "&redirect_uri=" + ShareUpload.RedirectUrl + "&scope=photo_upload";

        private bool _isLoginOnly = false;

        private bool _isPageActived;

        private Phone.Controls.ProgressIndicator _progressBar = new Phone.Controls.ProgressIndicator();

        public renrenupload()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _isPageActived = true;

            // As on the QQ page, only a fresh navigation chooses between login and sharing; coming
            // back leaves the page as it was.
            if (e.NavigationMode == NavigationMode.New)
            {
                string order;
                _isLoginOnly = NavigationContext.QueryString.TryGetValue("order", out order) && order == "login";
                if (!_isLoginOnly && renrenaccount.isLogin())
                {
                    ShowSharePanel();
                }
                else
                {
                    LoginBrowser.Navigate(new Uri(AuthorizeUrl));
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _isPageActived = false;
        }

        private void LoginBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Loads without a token in the address are ignored until a redirect carries one.
            string token = ShareUpload.GetToken(e.Uri);
            if (token == null)
            {
                return;
            }
            renrenaccount account = renrenaccount.GetDefaultsettings();
            account.token = token;
            //获取用户id和名字，回复为 {"response":{"id":…,"name":"…"}}
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (s, p) =>
            {
                JToken user = null;
                try
                {
                    // For a failed request, reading Result throws and the empty catch leaves user
                    // null. So errors and replies without a response object both end in the
                    // failure message.
                    user = JObject.Parse(p.Result)["response"];
                }
                catch (Exception)
                {
                }
                if (user == null)
                {
                    MessageBox.Show("登录失败");
                    return;
                }
                // Value<string> turns a numeric id into its text form.
                account.id = user.Value<string>("id");
                // A missing name is stored as an empty string.
                account.name = user.Value<string>("name") ?? "";
                account.save();
                ShareUpload.LoggedIn(this, _isLoginOnly, ShowSharePanel);
            };
            wc.DownloadStringAsync(new Uri("https://api.renren.com/v2/user/login/get?access_token=" + account.token));
        }

        private void ShowSharePanel()
        {
            LoginBrowser.Visibility = Visibility.Collapsed;
            SharePanel.Visibility = Visibility.Visible;
            ApplicationBar.IsVisible = true;
            ShareUpload.ShowPic(SmallImage, PageTitle, InputTextBox, renrenaccount.GetUserName());
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IndicatorText.Text = InputTextBox.Text.Length.ToString() + "/140";
        }

        private void Send_Click(object sender, EventArgs e)
        {
            if (!ShareUpload.CheckText(InputTextBox))
                return;
            Focus();

            renrenaccount account = renrenaccount.GetDefaultsettings();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("access_token", account.token);
            fields.Add("description", InputTextBox.Text);
            ShareUpload.UploadPic("https://api.renren.com/v2/photo/upload", fields, "file", (string result) =>
                ShareUpload.ShowResult(this, _progressBar, _isPageActived, result, jobj => jobj["response"] != null, jobj => jobj["error"].Value<string>("message")));
            _progressBar.Show();
        }
    }
}
