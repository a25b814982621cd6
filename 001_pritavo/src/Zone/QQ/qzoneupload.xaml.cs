using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using Pritavo.Phone.WpDsp;
using sharer;

namespace pritavo.Zone.QQ
{
    /// <summary>
    /// QQ空间：未登录时在浏览器中授权登录（order=login 时登录后即返回），登录后分享当前图片
    /// </summary>
    public partial class qzoneupload : PhoneApplicationPage
    {
        private const string _appId = "YOUR_QQ_APP_ID";

        private const string RedirectUrl = @"http://callback.example/redirect.html";

        private const string AuthorizeUrl = @"https://graph.qq.com/oauth2.0/authorize?response_type=token&client_id=" + _appId + "&redirect_uri=" + RedirectUrl + "&scope=get_user_info,upload_pic";

        private bool _isLoginOnly = false;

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

            if (e.NavigationMode == NavigationMode.New)
            {
                string order;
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
            // 授权后浏览器转到返回地址，access token 在地址的 # 之后
            string uriString = e.Uri.ToString();
            Match token = Regex.Match(uriString, "access_token=([^&]+)");
            if (!uriString.StartsWith(RedirectUrl) || !token.Success)
            {
                return;
            }
            qqaccount account = qqaccount.GetDefaultsettings();
            account.token = token.Groups[1].Value;
            //获取openid，回复为 callback( {"client_id":"…","openid":"…"} );
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (s, p) =>
            {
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
                        account.name = JObject.Parse(q.Result).Value<string>("nickname") ?? "";
                    }
                    catch (Exception)
                    {
                        account.name = "";
                    }
                    account.save();
                    if (!_isLoginOnly)
                    {
                        ShowSharePanel();
                    }
                    else if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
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

            BitmapImage editedImage = new BitmapImage();
            using (IsolatedStorageFileStream _stream = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read))
            {
                editedImage.SetSource(_stream);
            }
            SmallImage.Source = editedImage;
            PageTitle.Text = qqaccount.GetUserName();
            InputTextBox.Text = PritavoDefine.GetDeviceInfo();
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IndicatorText.Text = InputTextBox.Text.Length.ToString() + "/140";
        }

        private void Send_Click(object sender, EventArgs e)
        {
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
            Focus();

            qqaccount account = qqaccount.GetDefaultsettings();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("access_token", account.token);
            fields.Add("oauth_consumer_key", _appId);
            fields.Add("openid", account.id);
            fields.Add("photodesc", InputTextBox.Text);
            ShareUpload.UploadPic("https://graph.qq.com/photo/upload_pic", fields, "picture", (string result) =>
            {
                _progressBar.Hide();
                if (!_isPageActived)
                    return;

                if (result == null)
                {
                    MessageBox.Show("网络异常", "发送失败", MessageBoxButton.OK);
                }
                else
                {
                    JObject jobj = JObject.Parse(result);
                    if (jobj.Value<string>("ret") == "0")
                    {
                        MessageBox.Show("发送成功");
                    }
                    else
                    {
                        MessageBox.Show(jobj.Value<string>("msg"), "发送失败", MessageBoxButton.OK);
                    }
                }

                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            });
            _progressBar.Show();
        }
    }
}
