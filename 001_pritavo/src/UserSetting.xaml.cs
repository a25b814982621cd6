/*
 * Shows whether four social accounts are signed in and lets the user switch each one between
 * signing in and signing out. The constructor starts the stored-account checks, Loaded fills the
 * Sina, RenRen and QQ Zone rows from their stored accounts, and OnNavigatedTo asks TencentBlogCore
 * for the nick so its callbacks can fill the Tencent row. Each row has a flag that decides what
 * its button does. When set, the button checks the network and opens that service's sign-in page.
 * When clear, it wipes the stored credentials, shows "..." and sets the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using System.Net.NetworkInformation;

using sharer;
using Microsoft.Phone.Tasks;
using pritavo.Zone.Tencent;
namespace pritavo
{
    public partial class UserSetting : PhoneApplicationPage
    {
        /// <summary>
        /// True means the Sina account is not signed in and the button will open the sign-in page;
        /// false means signed in and the button signs out. The other three flags follow the same
        /// rule.
        /// </summary>
        private bool _NeedLogin=false;//判断是否登陆新浪账号
        private bool _NeedRenRenLogin = false;
        private bool _NeedQqZoneLogin = false;
        private bool _NeedQqblogLogin=false;

        /// <summary>
        /// Shared with btnLogin_QQ_Click, which reaches the same object through
        /// TencentBlogCore.Instance; RefreshTencentLoginState reads CurrentUserInfo from it after
        /// TryGetNick reports back.
        /// </summary>
        private TencentBlogCore _tencentCore = TencentBlogCore.Instance;

        public UserSetting()
        {
            // Runs before InitializeComponent and is skipped entirely when offline. The qqaccount
            // check only starts a download, so an account it clears after Loaded has run still
            // shows as signed in until Loaded runs again.
            if (NetworkInterface.GetIsNetworkAvailable() == true)
            {
                Sina.InitSina();
                renrenaccount.isoverdue();
                qqaccount.isoverdue();
            }
            InitializeComponent();
        }

        #region 腾讯微博

        /// <summary>
        /// A fresh navigation also supplies the access-token callback. A back navigation, such as
        /// returning from the Tencent sign-in page, supplies only the nick callback. Other
        /// navigation modes leave the Tencent row untouched.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                _tencentCore.TryGetNick(TencentGetNickCallBack,CheckTencentAccessTokenCallBack);
            }
            else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                _tencentCore.TryGetNick(TencentGetNickCallBack, null);
            }
        }

        private void TencentGetNickCallBack(bool isSuccess)
        {
            RefreshTencentLoginState(isSuccess);
        }

        /// <summary>
        /// Once the row shows signed out, the token result cannot switch it back to signed in.
        /// Otherwise a revoked token flips the row to signed out, and a valid one redraws it as
        /// signed in.
        /// </summary>
        private void CheckTencentAccessTokenCallBack(bool isAccessTokenRevoked)
        {
            if (_NeedQqblogLogin)
            {
                return;
            }
            RefreshTencentLoginState(!isAccessTokenRevoked);
        }
 
        /// <summary>
        /// The nick is split by CutWord with the limit 200. When the second part is non-empty, the
        /// two parts are shown joined by "...". Both branches keep _NeedQqblogLogin in step with
        /// the button label.
        /// </summary>
        private void RefreshTencentLoginState(bool isLogining)
        {
            if (isLogining)
            {
                ScreenName_QQ.Text = _tencentCore.CurrentUserInfo.Nick;
                string nick_1 = "";
                string nick_2 = "";
                PritavoDefine.CutWord(_tencentCore.CurrentUserInfo.Nick, out nick_1, out nick_2, 200);
                if (nick_2.Length > 0)
                {
                    ScreenName_QQ.Text = nick_1 + "..." + nick_2;
                }

                _NeedQqblogLogin = false;
                btnLogin_QQ.Content = "注销";
            }
            else
            {
                _NeedQqblogLogin = true;
                btnLogin_QQ.Content = "登录";
            }
        }

        private void btnLogin_QQ_Click(object sender, RoutedEventArgs e)
        {
            if (_NeedQqblogLogin == true)
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    MessageBox.Show("请连接网络");
                    return;
                }
                try
                {
                    // A failing navigation is swallowed and the row keeps its current state.
                    NavigationService.Navigate(new Uri("/Zone/Tencent/TencentLogin.xaml", UriKind.Relative));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // If Logout throws, the catch skips the label, text and flag updates, so the
                    // row still shows the signed-in state.
                    TencentBlogCore.Instance.Logout();
                    btnLogin_QQ.Content = "登录";
                    ScreenName_QQ.Text = "...";
                    _NeedQqblogLogin = true;
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region 新浪微博
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (_NeedLogin == true)
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    MessageBox.Show("请连接网络");
                    return;
                }
                try
                {
                    // IsLogin=YES is passed in the query string for the Sina page to read.
                    string link = string.Format("/Zone/SinaWeibo/Sina.xaml?IsLogin={0}", "YES");
                    NavigationService.Navigate(new Uri(link, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // Same ordering as the Tencent branch: the UI and flag change only if clearing
                    // the token does not throw.
                    Sina.ClearAcessToken();
                    btnLogin.Content = "登录";
                    this.ScreenName.Text = "...";
                    _NeedLogin = true;
                }
                catch (Exception)
                {
                }

            }
            
        }

        /// <summary>
        /// The Sina check is wrapped so that any exception counts as signed out. The RenRen and QQ
        /// Zone rows are read from their stored accounts the same way, each name trimmed by CutWord
        /// with the limit 200.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Sina.Validate() == true)
                {
                    _NeedLogin = false;
                    btnLogin.Content = "注销";
                    string screenname = Sina.GetScreenName();
                    this.ScreenName.Text = screenname;
                    string screenname_1 = "";
                    string screenname_2 = "";
                    PritavoDefine.CutWord(screenname, out screenname_1, out screenname_2, 200);
                    if (screenname_2.Length > 0)
                    {
                        this.ScreenName.Text = screenname_1 + "..." + screenname_2;
                    }                    
                }
                else
                {
                    _NeedLogin = true;
                }
            }
            catch (Exception)
            {
                
                _NeedLogin = true;
            }

            if (renrenaccount.isLogin() == true)
            {
                _NeedRenRenLogin = false;
                btnLogin_RenRen.Content = "注销";
                string screenname = renrenaccount.GetUserName();
                this.ScreenName_RenRen.Text = screenname;
                string screenname_1 = "";
                string screenname_2 = "";
                PritavoDefine.CutWord(screenname, out screenname_1, out screenname_2, 200);
                if (screenname_2.Length > 0)
                {
                    this.ScreenName_RenRen.Text = screenname_1 + "..." + screenname_2;
                }
            }
            else
            {
                _NeedRenRenLogin = true;
                btnLogin_RenRen.Content = "登录";
            }

            // qqaccount.isLogin treats a non-empty stored id as signed in.
            if (qqaccount.isLogin() == true)
            {
                _NeedQqZoneLogin = false;
                btnLogin_Zone.Content = "注销";
                string screenname = qqaccount.GetUserName();
                string screenname_1 = "";
                string screenname_2 = "";
                this.ScreenName_Zone.Text = screenname;
                PritavoDefine.CutWord(screenname, out screenname_1, out screenname_2, 200);
                if (screenname_2.Length > 0)
                {
                    this.ScreenName_Zone.Text = screenname_1 + "..." + screenname_2;
                }
            }
            else
            {
                _NeedQqZoneLogin = true;
                btnLogin_Zone.Content = "登录";
            }
        }

        private void btnLogin_Zone_Click(object sender, RoutedEventArgs e)
        {
            if (_NeedQqZoneLogin == true)
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    MessageBox.Show("请连接网络");
                    return;
                }
                try
                {
                    // The stored QQ Zone fields are blanked before the sign-in page opens with
                    // order=login.
                    qqaccount.Logout();
                    string link = string.Format("/Zone/QQ/qzoneupload.xaml?order={0}", "login");
                    NavigationService.Navigate(new Uri(link, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    qqaccount.Logout();
                    btnLogin_Zone.Content = "登录";
                    this.ScreenName_Zone.Text = "...";
                    _NeedQqZoneLogin = true;
                }
                catch (Exception)
                {
                }
            }
        }

        private void btnLogin_RenRen_Click(object sender, RoutedEventArgs e)
        {
            if (_NeedRenRenLogin == true)
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    MessageBox.Show("请连接网络");
                    return;
                }
                try
                {
                    // The stored RenRen account is logged out before its sign-in page opens with
                    // order=login.
                    renrenaccount.Logout();
                    string link = string.Format("/Zone/RenRen/renrenupload.xaml?order={0}", "login");
                    NavigationService.Navigate(new Uri(link, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    renrenaccount.Logout();
                    btnLogin_RenRen.Content = "登录";
                    this.ScreenName_RenRen.Text = "...";
                    _NeedRenRenLogin = true;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion


    }
}
