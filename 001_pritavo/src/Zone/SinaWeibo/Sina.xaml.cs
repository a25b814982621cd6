/*
 * A username-and-password sign-in page that gets an access token through ClientOAuth, keeps it in
 * the static _AccessToken and persists it with TokenIso. A sign-in runs LoginCheck_Click, then
 * AccessCompleted, then usually cmdScreenName2Login and SdkCallBack2Login. That last callback
 * fills in the screen name, saves the token and then either opens the share page or goes back. The
 * static _isLogin flag, set from the "IsLogin" query string in OnNavigatedTo and changed by
 * failures, picks the destination. A separate static path, InitSina, loads a saved token and
 * checks it with a lookup whose callback can only clear the token.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WeiboSdk;
using System.Device.Location;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using System.ServiceModel.Web;
using System.ComponentModel;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Pritavo.Phone.WpDsp;


namespace pritavo
{
    public partial class Sina : PhoneApplicationPage
    {
        /// <summary>
        /// Shared by every instance and by the static methods. "NO" sends a finished login on to
        /// the share page, and any other value goes back. It is reset on each navigation to the
        /// page, and the lookup failure paths force it to "YES".
        /// </summary>
        private static String _isLogin = "NO";

        /// <summary>
        /// Validate replaces this object whole when a saved token loads. Every other method changes
        /// its fields in place, so readers of Accesstoken see those changes.
        /// </summary>
        private static AccessToken _AccessToken = new AccessToken();
        public static AccessToken Accesstoken
        {
            get
            {
                return _AccessToken;
            }
        }
        /// <summary>
        /// Shown while a sign-in is in progress. Each end path hides it: lookup callback, direct
        /// navigation, auth failure, back key and repeat Loaded.
        /// </summary>
        private Phone.Controls.ProgressIndicator progressBar = null;
        public Sina()
        {
            progressBar = new Phone.Controls.ProgressIndicator();
            progressBar.ProgressType = Phone.Controls.ProgressTypes.InLayoutBuild;
            progressBar.Text = "";
            InitializeComponent();
            
        }


        /// <summary>
        /// Set by the first Loaded event. A later Loaded on the same instance hides the progress
        /// bar and goes back, so the login form is not shown a second time.
        /// </summary>
        private bool _isPageLoaded = false;
        

       





        /// <summary>
        /// Sets the SDK credentials before anything else uses the SDK. If a saved token is present,
        /// it starts a lookup whose only effect is to clear that token when the server rejects it.
        /// Exceptions from loading or sending are swallowed, so the current token stays as it was.
        /// </summary>
        public static void InitSina()
        {
            SdkData.AppKey = "YOUR_APP_KEY";
            SdkData.AppSecret = "YOUR_APP_SECRET";
            SdkData.RedirectUri = "http://auth.example/1/getIP.php";

            try
            {
                if (Validate())
                {
                    cmdScreenName();
                }
            }
            catch (Exception e)
            {

            }
            
        }

        public static string GetScreenName()
        {
            return _AccessToken._ScreenName;
        }
        
        /// <summary>
        /// Blanks the access token, refresh token and screen name but keeps _UserId, then clears
        /// the stored copy. Afterwards Validate returns false until a new token is saved.
        /// </summary>
        public static void ClearAcessToken()
        {
            _AccessToken._AcessToken = "";
            _AccessToken._RefreshToken = "";
            _AccessToken._ScreenName = "";
            TokenIso tokenIso = TokenIso.Current;
            tokenIso.Clear();
        }
      


        /// <summary>
        /// Returns false, leaving the static token untouched, when nothing is stored or the stored
        /// access token is null or empty. Otherwise the loaded object becomes the static token.
        /// </summary>
        public static bool Validate()
        {
            AccessToken info = TokenIso.Current.LoadData();
            if (info == null
                || string.IsNullOrEmpty(info._AcessToken))
            {
                return false;
            }
                _AccessToken = info;
                   return true;
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Example: "?IsLogin=YES" makes a finished login go back, and no query key gives "NO",
            // which leads to the share page.
            IDictionary<string, string> dic = this.NavigationContext.QueryString;
            if (dic.ContainsKey("IsLogin"))
            {
                _isLogin = dic["IsLogin"];
             }
            else
            {
                _isLogin = "NO";
               
            }



        }

        /// <summary>
        /// Only hides the progress bar. e.Cancel is not set, so the back navigation still happens.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                progressBar.Hide();
               
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Static counterpart of cmdScreenName2Login that sends the stored token and user id.
        /// SdkCallBack ignores a successful reply, so the screen name is not updated here.
        /// </summary>
        static void cmdScreenName()
        {
            cmdUserInfo screenInfo = new cmdUserInfo();
            screenInfo.acessToken = _AccessToken._AcessToken;
            screenInfo._uid = _AccessToken._UserId;
            SdkNetEngine netEvent = new SdkNetEngine();
            netEvent.RequestCmd(SdkRequestType.request_user_show,
                screenInfo, SdkCallBack);
            
        }

        /// <summary>
        /// On a server error it parses the reply as JSON and reads "error". If that text contains
        /// 40302, the token is cleared in memory and in storage. Parse or lookup exceptions are
        /// caught and ignored.
        /// </summary>
        static void SdkCallBack(SdkRequestType type, SdkResponse response)
        {
            
            
            try
            {
                if (response != null && response.errCode == SdkErrCode.SUCCESS)
                {
                    
                }
                else if (response.errCode == SdkErrCode.SERVER_ERR)
                {
                    JObject resObj = JObject.Parse(response.content);
                    string err = resObj["error"].ToString();
                    if (err.Contains("40302"))
                    {
                        ClearAcessToken();
                    }
                }
            
            
            
            
            }
            catch (Exception e11)
            {
            }

     }
        /// <summary>
        /// The same request as cmdScreenName, but bound to this instance so its callback can use
        /// Dispatcher and NavigationService.
        /// </summary>
        void cmdScreenName2Login()
        {



            cmdUserInfo screenInfo = new cmdUserInfo();
            screenInfo.acessToken = _AccessToken._AcessToken;
            screenInfo._uid = _AccessToken._UserId;
            SdkNetEngine netEvent = new SdkNetEngine();
            netEvent.RequestCmd(SdkRequestType.request_user_show,
                screenInfo, SdkCallBack2Login);
            
        }

        /// <summary>
        /// Decides the outcome of a sign-in. Success stores the screen name and saves the token. A
        /// server error may clear the token, shows the reason and sets _isLogin to "YES". Any other
        /// failure shows a message and also sets "YES". UI work is queued through Dispatcher, and
        /// the final queued block at the end navigates.
        /// </summary>
        void SdkCallBack2Login(SdkRequestType type, SdkResponse response)
        {
            try
            {
                if (response != null && response.errCode == SdkErrCode.SUCCESS)
                {
                    // Example: content {"screen_name":"abc"} sets _ScreenName to "abc". If the key
                    // is absent, the previous name is kept.
                    JObject myName = JObject.Parse(response.content);
                    JToken screenName = myName["screen_name"];
                    if (screenName != null)
                    {
                        _AccessToken._ScreenName = screenName.ToString();
                    }
                    

                    // Queued after _ScreenName is set and before the navigation block below, so
                    // the saved copy includes the name and is written before the page changes.
                    Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            TokenIso tokenIso = TokenIso.Current;
                            tokenIso.SaveData(_AccessToken);
                        }
                        catch (Exception InnerExc)
                        {                        
                        }
                    });
                }
                else if (response.errCode == SdkErrCode.SERVER_ERR)
                {
                    JObject resObj = JObject.Parse(response.content);
                    string err = resObj["error"].ToString();
                    if (err.Contains("40302"))
                    {

                        ClearAcessToken();
                        
                    }
                    Dispatcher.BeginInvoke(() =>
                    {
                        
                        string message = string.Format("认证失败！原因如下：{0}", err);

                        // Set inside this queued block, which runs before the navigation block
                        // queued afterwards. That block therefore sees "YES" and goes back instead
                        // of opening the share page.
                        _isLogin = "YES";
                        try
                        {
                            MessageBox.Show(message);
                        }
                        catch (Exception innerExc)
                        {                        
                        
                        }
                    });
                }
                else
                {
                    // Any other failure, such as a network error, is shown and also goes back
                    // rather than to the share page.
                    _isLogin = "YES";
                    Dispatcher.BeginInvoke(() => MessageBox.Show("登录失败"));
                }


            }
            catch (Exception e11)
            {
                // A parse or lookup exception also counts as failure, so the user is sent back.
                _isLogin = "YES";
            }



            // Queued on every path, including the exception path, so the progress bar is always
            // hidden and a navigation always follows.
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    progressBar.Hide();
                }
                catch (Exception e9)
                {
                }
                // Still "NO" only when the caller asked for the share page and no failure path
                // changed the flag.
                if (_isLogin == "NO")
                {
                    NavigationService.Navigate(new Uri("/Zone/SinaWeibo/SinaShare.xaml", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            });
        }
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            if (_isPageLoaded)
            {
                try
                {
                    progressBar.Hide();
                }
                catch (Exception e1)
                {
                }
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            _isPageLoaded = true;
        }



        /// <summary>
        /// On success the user-show lookup runs unless this is a fresh login with a known screen
        /// name of the same account; in that case the token is saved and it goes straight to the
        /// share page. The lookup's callback decides where to navigate.
        /// </summary>
        void AccessCompleted(bool isSucess, SdkAuthError err,SdkAuth2Res response)
        {
            if (isSucess)
            {
                // A screen name kept from another account is dropped, so the lookup fetches this one's.
                if (_AccessToken._UserId != response.userId)
                {
                    _AccessToken._ScreenName = "";
                }
                _AccessToken._AcessToken = response.accesssToken;
                _AccessToken._UserId = response.userId;
                // Marshalled because the branches below touch NavigationService and the progress
                // bar.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (_isLogin == "NO")
                    {
                        if (string.IsNullOrEmpty(_AccessToken._ScreenName))
                        {
                            cmdScreenName2Login();
                        }
                        else
                        {
                            try
                            {
                                progressBar.Hide();
                                TokenIso.Current.SaveData(_AccessToken);
                            }
                            catch (Exception e1)
                            {
                            }
                            NavigationService.Navigate(new Uri("/Zone/SinaWeibo/SinaShare.xaml", UriKind.RelativeOrAbsolute));
                          
                        }
                    }
                    else
                    {
                        // When the caller wants to go back, the lookup always runs even if a
                        // screen name is already known. Its callback then goes back, because
                        // _isLogin is not "NO".
                        cmdScreenName2Login();
                    }
                      
                });
            }
            else
            {
                // Shows the failure and stays on the login page so the user can retry. _isLogin is
                // not changed.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
             {
                 try
                 {
                     progressBar.Hide();
                     // A network error is mapped through SinaError.ErrorCode. Otherwise the
                     // specific code 21325 gets the wrong-username-or-password prompt, and any
                     // other specific code is mapped through SinaError.ErrorMessage.
                     if (err.errCode == SdkErrCode.NET_UNUSUAL)
                     {
                         MessageBox.Show(SinaError.ErrorCode(err.errCode));
                     }
                     else
                     {
                         if (err.specificCode == "21325")
                         {
                             MessageBox.Show("请输入正确的用户名和密码 !");
                         }
                         else
                         {
                             MessageBox.Show(SinaError.ErrorMessage(err.specificCode));
                         }
                     }
                     
                 }
                 catch (Exception inner) {
                 }
             
             });
            }
        }
   




        private void LoginCheck_Click(object sender, RoutedEventArgs e)
        {

            // Both fields are checked after trimming. Example: a password of "   " counts as
            // empty, and the trimmed values are what gets sent.
            if (UserIDTextBox.Text.Trim().Length == 0 || UserPasswordTextBox.Password.Trim().Length == 0)
            {
                MessageBox.Show("帐号或密码为空");
                return;
            }
            // Queued, so the request below starts before the progress bar actually appears.
            Dispatcher.BeginInvoke(() =>
            {

                progressBar.Show();
                progressBar.Text = "数据传输中...";
            });


            ClientOAuth.GetAccessToken(UserIDTextBox.Text.Trim(), UserPasswordTextBox.Password.Trim(), AccessCompleted);
            

        }



        /// <summary>
        /// Only goes back. The stored and in-memory token are left unchanged.
        /// </summary>
        private void LoginCancle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            catch (Exception e9)
            {
            }
        }

        private void UserIDTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            UserIDTextBox.Focus();
        }

        /// <summary>
        /// Forces black text on a white background when the field gains focus. The password box
        /// below gets the same treatment.
        /// </summary>
        private void usernametext_GotFocus(object sender, RoutedEventArgs e)
        {
            UserIDTextBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            UserIDTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }
        

        private void passwordtext_GotFocus(object sender, RoutedEventArgs e)
        {
            UserPasswordTextBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            UserPasswordTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

   }

}
