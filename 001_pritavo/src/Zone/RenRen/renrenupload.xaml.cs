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

namespace pritavo.Zone.RenRen
{
    /// <summary>
    /// 人人网：未登录时在浏览器中授权登录（order=login 时登录后即返回），登录后分享当前图片
    /// </summary>
    public partial class renrenupload : PhoneApplicationPage
    {
        private const string _appId = "YOUR_RENREN_APP_ID";

        private const string RedirectUrl = @"http://callback.example/redirect.html";

        private const string AuthorizeUrl = @"https://graph.renren.com/oauth/authorize?response_type=token&client_id=" + _appId + "&redirect_uri=" + RedirectUrl + "&scope=photo_upload";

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
            // 授权后浏览器转到返回地址，access token 在地址的 # 之后
            string uriString = e.Uri.ToString();
            Match token = Regex.Match(uriString, "access_token=([^&]+)");
            if (!uriString.StartsWith(RedirectUrl) || !token.Success)
            {
                return;
            }
            renrenaccount account = renrenaccount.GetDefaultsettings();
            account.token = token.Groups[1].Value;
            //获取用户id和名字，回复为 {"response":{"id":…,"name":"…"}}
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (s, p) =>
            {
                JToken user = null;
                try
                {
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
                account.id = user.Value<string>("id");
                account.name = user.Value<string>("name") ?? "";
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
            wc.DownloadStringAsync(new Uri("https://api.renren.com/v2/user/login/get?access_token=" + account.token));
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
            PageTitle.Text = renrenaccount.GetUserName();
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

            renrenaccount account = renrenaccount.GetDefaultsettings();
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("access_token", account.token);
            fields.Add("description", InputTextBox.Text);
            ShareUpload.UploadPic("https://api.renren.com/v2/photo/upload", fields, "file", (string result) =>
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
                    if (jobj["response"] != null)
                    {
                        MessageBox.Show("发送成功");
                    }
                    else
                    {
                        MessageBox.Show(jobj["error"].Value<string>("message"), "发送失败", MessageBoxButton.OK);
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
