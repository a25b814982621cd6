// Account and sharing jobs: SaveSharePage's share buttons (Sina, Tencent, QZone, RenRen) and UserSetting's
// bindings, signing in and sharing against the local stand-in server.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LocalServer;
using Microsoft.Phone.Controls;
using pritavo;
using ShellPhone = PhoneShell.Phone;
using Xunit;

namespace PritavoTests
{
    /// <summary>
    /// Each test gets the app, its own picture folder, and signed-out accounts, both before and
    /// after, so that no test sees another's sign-in.
    /// </summary>
    public class AccountsTests : IDisposable
    {
        const string Text = "来自测试的分享";
        /// <summary>
        /// The Guid keeps runs from sharing a folder. Dispose deletes it.
        /// </summary>
        readonly string pictures = Path.Combine(Path.GetTempPath(), "pritavo-accounts-tests-" + Guid.NewGuid().ToString("N"));
        readonly ShellPhone phone = AppStartTests.StartApp();

        public AccountsTests()
        {
            PhoneStandIn.Pictures.Folder = pictures;
            // The share and setting buttons only show the sign-in pages when no account is signed
            // in.
            SignOutEverywhere();
        }

        public void Dispose()
        {
            SignOutEverywhere();
            if (Directory.Exists(pictures)) Directory.Delete(pictures, true);
        }

        void SignOutEverywhere()
        {
            phone.Run(() =>
            {
                Sina.ClearAcessToken();
                sharer.qqaccount.Logout();
                sharer.renrenaccount.Logout();
                new pritavo.Zone.Tencent.UserInfo().LogOut();
                // Besides the stored logins, the Tencent core's in-memory user is cleared too.
                object tencent = typeof(App).Assembly.GetType("pritavo.Zone.Tencent.TencentBlogCore").GetProperty("Instance").GetValue(null);
                tencent.GetType().GetProperty("CurrentUserInfo").SetValue(tencent, null);
            });
        }

        /// <summary>Lets the app run until the condition holds (the servers' answers come off the UI thread).</summary>
        void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++) { Thread.Sleep(50); phone.Run(() => { }); }
            Assert.True(done());
        }

        bool Said(string message) { return phone.Out.ToString().Contains("message box: " + message); }

        /// <summary>An edited picture in the editor, then the save and share page.</summary>
        void OpenSaveSharePage()
        {
            phone.Run(() =>
            {
                var bmp = new WriteableBitmap(64, 48);
                // The constant is above int.MaxValue, so it needs unchecked to become an int.
                // Adding i % 64 varies each pixel by its column, for example i = 65 gives the
                // constant + 1.
                for (int i = 0; i < bmp.Pixels.Length; i++) bmp.Pixels[i] = unchecked((int)0xFF3070B0) + i % 64;
                PritavoDefine.SaveFileName = "shared.jpg";
                App.mainEditor.SetMainBitmap(bmp, true);
            });
            phone.Run(() => phone.Frame.Navigate(new Uri("/View/SaveSharePage.xaml", UriKind.Relative)));
            Assert.IsType<SaveSharePage>(phone.Page);
        }

        /// <summary>Types the configured account into the sign-in page of a named browser.</summary>
        void SignInThrough(string browser, string password = "secret")
        {
            WaitFor(() => ((WebBrowser)phone.Find(browser)).Html != null);
            // The sign-in page's field takes the user name and the password as one string,
            // separated by a space.
            phone.Type(browser, Server.UserName + " " + password);
        }

        /// <summary>Types the text, sends, and checks the server got the editor's picture with it.</summary>
        void SendAndCheck(string service)
        {
            // Only posts made after this count are checked. Single() fails if the send posted
            // nothing or more than once.
            int before = Server.Shared.Count;
            phone.Type("InputTextBox", Text);
            phone.Tap("发送");
            WaitFor(() => phone.Page is SaveSharePage);
            Assert.True(Said("发送成功"));
            Server.Post post = Server.Shared.Skip(before).Single();
            Assert.Equal(service, post.Service);
            Assert.Equal(Text, post.Text);
            // The server must have received exactly the bytes of the editor's current picture
            // file.
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = iso.OpenFile(App.mainEditor.UndoListPic, FileMode.Open, FileAccess.Read))
            {
                var jpeg = new MemoryStream();
                s.CopyTo(jpeg);
                Assert.Equal(jpeg.ToArray(), post.Picture);
            }
        }

        [Fact]
        public void SharingToSinaSignsInWithThePasswordAndPostsThePicture()
        {
            OpenSaveSharePage();
            phone.Tap("btnShareSina");
            phone.Type("UserIDTextBox", Server.UserName);
            phone.Type("UserPasswordTextBox", Server.Password);
            phone.Tap("LoginCheck");
            WaitFor(() => phone.Page is pritavo.Zone.SinaWeibo.SinaShare);
            Assert.Equal(Server.ScreenName, ((TextBlock)phone.Find("PageTitle")).Text);
            SendAndCheck("weibo");
        }

        [Fact]
        public void SharingToTencentWeiboSignsInInTheBrowserAndPostsThePicture()
        {
            OpenSaveSharePage();
            phone.Tap("btnShareQQ_Weibo");
            SignInThrough("TencentWebBrowser");
            WaitFor(() => phone.Page is pritavo.Zone.Tencent.TencentShare);
            Assert.Equal(Server.ScreenName, ((TextBlock)phone.Find("PageTitle")).Text);
            SendAndCheck("tencent");
        }

        [Fact]
        public void SharingToQZoneSignsInInTheBrowserAndPostsThePicture()
        {
            OpenSaveSharePage();
            phone.Tap("btnShareSina_QQ_Zone");
            SignInThrough("LoginBrowser");
            WaitFor(() => ((StackPanel)phone.Find("SharePanel")).Visibility == System.Windows.Visibility.Visible);
            SendAndCheck("qzone");
        }

        [Fact]
        public void SharingToRenRenSignsInInTheBrowserAndPostsThePicture()
        {
            OpenSaveSharePage();
            phone.Tap("btnShareSina_RenRen");
            SignInThrough("LoginBrowser");
            WaitFor(() => ((StackPanel)phone.Find("SharePanel")).Visibility == System.Windows.Visibility.Visible);
            SendAndCheck("renren");
            // signed in now: the next share goes straight to the text
            phone.Tap("btnShareSina_RenRen");
            Assert.Equal(System.Windows.Visibility.Visible, ((StackPanel)phone.Find("SharePanel")).Visibility);
        }

        [Fact]
        public void UserSettingShowsTheBoundSinaNameAndSigningOutClearsIt()
        {
            phone.Tap("BtnUserSetting");
            phone.Tap("btnLogin");
            phone.Type("UserIDTextBox", Server.UserName);
            phone.Type("UserPasswordTextBox", Server.Password);
            phone.Tap("LoginCheck");
            WaitFor(() => phone.Page is UserSetting);
            Assert.Equal(Server.ScreenName, ((TextBlock)phone.Find("ScreenName")).Text);
            Assert.Equal("注销", ((Button)phone.Find("btnLogin")).Content);

            phone.Tap("btnLogin");
            // Signing out changes the page at once, with no server round trip.
            Assert.Equal("...", ((TextBlock)phone.Find("ScreenName")).Text);
            Assert.Equal("登录", ((Button)phone.Find("btnLogin")).Content);
            Assert.False(Sina.Validate());
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheCodesMessage()
        {
            phone.Tap("BtnUserSetting");
            phone.Tap("btnLogin");
            phone.Type("UserIDTextBox", Server.UserName);
            phone.Type("UserPasswordTextBox", "wrong");
            phone.Tap("LoginCheck");
            WaitFor(() => Said("请输入正确的用户名和密码 !"));
            Assert.IsType<Sina>(phone.Page);
            Assert.False(Sina.Validate());

            // the browser sign-in pages refuse it too and stay on the form
            phone.Back();
            phone.Tap("btnLogin_RenRen");
            SignInThrough("LoginBrowser", "wrong");
            // While the page has no HTML yet, the comparison gives false and the wait goes on.
            WaitFor(() => ((WebBrowser)phone.Find("LoginBrowser")).Html?.Contains("帐号或密码错误") == true);
            Assert.False(sharer.renrenaccount.isLogin());
        }

        [Fact]
        public void ATextOver140CharactersIsNotSent()
        {
            OpenSaveSharePage();
            phone.Tap("btnShareQQ_Weibo");
            SignInThrough("TencentWebBrowser");
            WaitFor(() => phone.Page is pritavo.Zone.Tencent.TencentShare);
            int before = Server.Shared.Count;
            // 141 characters is one over the limit, so the counter reads 141/140.
            phone.Type("InputTextBox", new string('字', 141));
            Assert.Equal("141/140", ((TextBlock)phone.Find("IndicatorText")).Text);
            phone.Tap("发送");
            // The refusal is shown on the tap itself, so there is no wait here.
            Assert.True(Said("描述文字过长"));
            Assert.IsType<pritavo.Zone.Tencent.TencentShare>(phone.Page);
            Assert.Equal(before, Server.Shared.Count);
        }

        [Fact]
        public void AnExpiredTencentTokenSignsTheAccountOut()
        {
            // The server's lifetime is shared by every test, so it is restored in the finally
            // block.
            TimeSpan lifetime = Server.TokenLifetime;
            // A zero lifetime lets the token expire as soon as it is issued.
            Server.TokenLifetime = TimeSpan.Zero;
            try
            {
                phone.Tap("BtnUserSetting");
                phone.Tap("btnLogin_QQ");
                SignInThrough("TencentWebBrowser");
                WaitFor(() => phone.Page is UserSetting);
                Assert.Equal("注销", ((Button)phone.Find("btnLogin_QQ")).Content);

                // opened again, the page checks the token with the server
                phone.Back();
                phone.Tap("BtnUserSetting");
                // The server's answer arrives later, so the button text has to be waited for.
                WaitFor(() => (string)((Button)phone.Find("btnLogin_QQ")).Content == "登录");
                pritavo.Zone.Tencent.UserInfo account;
                Assert.False(pritavo.Zone.Tencent.UserInfo.TryGetLastAccount(out account));
            }
            finally { Server.TokenLifetime = lifetime; }
        }

        void SignInToSinaFromTheSharePage()
        {
            phone.Tap("btnShareSina");
            phone.Type("UserIDTextBox", Server.UserName);
            phone.Type("UserPasswordTextBox", Server.Password);
            phone.Tap("LoginCheck");
            WaitFor(() => phone.Page is pritavo.Zone.SinaWeibo.SinaShare);
        }

        [Fact]
        public void ASinaSignInWhileAScreenNameIsKnownKeepsTheNewTokenAndItsOwnName()
        {
            // another account's name is still in memory, its stored token gone
            phone.Run(() => { Sina.Accesstoken._ScreenName = "旧帐号"; Sina.Accesstoken._UserId = "7"; });
            OpenSaveSharePage();
            SignInToSinaFromTheSharePage();
            Assert.Equal(Server.ScreenName, ((TextBlock)phone.Find("PageTitle")).Text);
            Assert.True(Sina.Validate());

            // the same account signs in again while its name is known
            phone.Run(() => WeiboSdk.TokenIso.Current.Clear());
            phone.Back();
            WaitFor(() => phone.Page is SaveSharePage);
            SignInToSinaFromTheSharePage();
            Assert.True(Sina.Validate());
        }

        /// <summary>The shell's proxy, except that one address cannot be reached.</summary>
        class Unreachable : System.Net.IWebProxy
        {
            public System.Net.IWebProxy Rest;
            public string Path;
            public System.Net.ICredentials Credentials { get; set; }
            /// <summary>
            /// That one path is sent to a local port where the request is expected to fail. All
            /// other requests go through the shell's proxy.
            /// </summary>
            public Uri GetProxy(Uri uri) { return uri.AbsolutePath == Path ? new Uri("http://127.0.0.1:9/") : Rest.GetProxy(uri); }
            /// <summary>
            /// Nothing bypasses the proxy, so every request passes through GetProxy.
            /// </summary>
            public bool IsBypassed(Uri uri) { return false; }
        }

        [Fact]
        public void ATencentSignInWhoseTokenRequestFailsSaysSo()
        {
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // The default proxy is process-wide, so the finally block puts the shell's proxy back
            // even when the wait fails.
            System.Net.WebRequest.DefaultWebProxy = new Unreachable { Rest = proxy, Path = "/cgi-bin/oauth2/access_token" };
            try
            {
                OpenSaveSharePage();
                phone.Tap("btnShareQQ_Weibo");
                SignInThrough("TencentWebBrowser");
                WaitFor(() => Said("登录失败"));
            }
            finally { System.Net.WebRequest.DefaultWebProxy = proxy; }
            // After the failed token request, the app stays on the login page.
            Assert.IsType<pritavo.Zone.Tencent.TencentLogin>(phone.Page);
        }
    }
}
