/*
 * Shares the current image to QQ Zone. If no account is logged in, or the page was opened with
 * order=login, it shows an OAuth login in a browser control. It then fetches the user's openid and
 * nickname, saves them to the account settings, and lets ShareUpload decide whether to return or
 * to show the share panel. The share panel uploads the image with the typed description and
 * reports the result through ShareUpload. _isPageActived follows navigation, so the upload result
 * knows whether the page is still shown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using sharer;

namespace pritavo.Zone.QQ
{
    /// <summary>
    /// QQ空间：未登录时在浏览器中授权登录（order=login 时登录后即返回），登录后分享当前图片
    /// </summary>
    public partial class qzoneupload : PhoneApplicationPage
    {
        private const string _appId = "YOUR_QQ_APP_ID";

        /// <summary>
        /// Asks for a token response, so the access token arrives in the redirect that
        /// LoadCompleted inspects. The scope requests user info and photo upload.
        /// </summary>
        private const string AuthorizeUrl = @"https://graph.qq.com/oauth2.0/authorize?response_type=token&client_id=" + _appId + "&redirect_uri=" + ShareUpload.RedirectUrl + "&scope=get_user_info,upload_pic";

        private bool _isLoginOnly = false;

        /// <summary>
        /// Read when the upload callback runs, not when the callback is created, so it reflects
        /// whether the page is shown at that moment.
        /// </summary>
        private bool _isPageActived;

        private Phone.Controls.ProgressIndicator _progressBar = new Phone.Controls.ProgressIndicator();

        public qzoneupload()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _isPageActived = true;

            // Only a fresh navigation chooses the mode. Coming back to the page leaves the browser
            // or panel as it was.
            if (e.NavigationMode == NavigationMode.New)
            {
                string order;
                // Login-only mode opens the browser even when an account is already logged in, so
                // the account can be replaced.
                _isLoginOnly = NavigationContext.QueryString.TryGetValue("order", out order) && order == "login";
                if (!_isLoginOnly && qqaccount.isLogin())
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
            // Every page load is checked. Loads without a token in the address are ignored and the
            // user keeps browsing.
            string token = ShareUpload.GetToken(e.Uri);
            if (token == null)
            {
                return;
            }
            qqaccount account = qqaccount.GetDefaultsettings();
            account.token = token;
            //获取openid，回复为 callback( {"client_id":"…","openid":"…"} );
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (s, p) =>
            {
                // A failed request yields Match.Empty, whose Success is false, so network errors
                // and replies without an openid both end in the failure message. The openid
                // matches only if it consists of word characters.
                Match openid = p.Error == null ? Regex.Match(p.Result, "\"openid\":\"(\\w+)\"") : Match.Empty;
                if (!openid.Success)
                {
                    MessageBox.Show("登录失败");
                    return;
                }
                account.id = openid.Groups[1].Value;
                //获取昵称
                WebClient info = new WebClient();
                info.DownloadStringCompleted += (s2, q) =>
                {
                    try
                    {
                        // If the request failed, reading Result throws and the catch leaves an
                        // empty name. A reply without a nickname also gives an empty name, so
                        // login completes either way.
                        account.name = JObject.Parse(q.Result).Value<string>("nickname") ?? "";
                    }
                    catch (Exception)
                    {
                        account.name = "";
                    }
                    // The account is saved only after the token, openid and name are all set.
                    account.save();
                    ShareUpload.LoggedIn(this, _isLoginOnly, ShowSharePanel);
                };
                info.DownloadStringAsync(new Uri("https://graph.qq.com/user/get_user_info?access_token=" + account.token + "&oauth_consumer_key=" + _appId + "&openid=" + account.id + "&format=json"));
            };
            wc.DownloadStringAsync(new Uri("https://graph.qq.com/oauth2.0/me?access_token=" + account.token));
        }

        private void ShowSharePanel()
        {
            LoginBrowser.Visibility = Visibility.Collapsed;
            SharePanel.Visibility = Visibility.Visible;
            ApplicationBar.IsVisible = true;
            ShareUpload.ShowPic(SmallImage, PageTitle, InputTextBox, qqaccount.GetUserName());
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only shows the character count; the 140 limit is not enforced here.
            IndicatorText.Text = InputTextBox.Text.Length.ToString() + "/140";
        }

        private void Send_Click(object sender, EventArgs e)
        {
            if (!ShareUpload.CheckText(InputTextBox))
                return;
            // Moves focus to the page, away from the text box, before uploading.
            Focus();

            qqaccount account = qqaccount.GetDefaultsettings();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("access_token", account.token);
            fields.Add("oauth_consumer_key", _appId);
            fields.Add("openid", account.id);
            fields.Add("photodesc", InputTextBox.Text);
            // A reply counts as success when ret is "0"; otherwise the msg field supplies the
            // error text.
            ShareUpload.UploadPic("https://graph.qq.com/photo/upload_pic", fields, "picture", (string result) =>
                ShareUpload.ShowResult(this, _progressBar, _isPageActived, result, jobj => jobj.Value<string>("ret") == "0", jobj => jobj.Value<string>("msg")));
            // The indicator is shown after the upload starts, and ShowResult receives it so it can
            // end it.
            _progressBar.Show();
        }
    }
}
