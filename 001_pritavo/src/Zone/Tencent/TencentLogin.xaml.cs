/*
 * A login page that shows the authorization page in a web browser and hands the redirect URI to
 * the shared TencentBlogCore. The page subscribes to the core's LoginCompleted event in its
 * constructor and removes that handler when it is dropped from the journal. When the event fires,
 * the page opens the share page or goes back, depending on the destination given in the query
 * string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace pritavo.Zone.Tencent
{
    public partial class TencentLogin : PhoneApplicationPage
    {
        private TencentBlogCore _tencentCore = TencentBlogCore.Instance;

        /// <summary>
        /// True only when the new navigation carried the destination key with DESTINATIONVALUE.
        /// Otherwise a completed login goes back.
        /// </summary>
        private bool _isDestinationSharePage = false;

        public TencentLogin()
        {
            InitializeComponent();

            // The handler is attached to a singleton, so it stays live until OnRemovedFromJournal
            // detaches it.
            _tencentCore.LoginCompleted += Login_Completed;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only a new navigation reads the destination and loads the authorization page.
            // Returning to this page keeps the browser as it was.
            if (e.NavigationMode == NavigationMode.New)
            {
                string destinationPage;
                if (NavigationContext.QueryString.TryGetValue(TencentBlogCore.DESTINATIONQUERYSTRING, out destinationPage))
                {
                    if (string.Equals(destinationPage, TencentBlogCore.DESTINATIONVALUE))
                    {
                        _isDestinationSharePage = true;
                    }
                }

                TencentWebBrowser.Navigate(new System.Uri("https://open.t.qq.com/cgi-bin/oauth2/authorize?response_type=code&client_id=YOUR_CLIENT_ID&redirect_uri=http://callback.example/redirect.html"));
            }
        }

        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);

            _tencentCore.LoginCompleted -= Login_Completed;
        }


        private void Login_Completed()
        {
            if (_isDestinationSharePage)
            {
                // isFromLoginPage=true makes the share page remove this login page from the back
                // stack.
                NavigationService.Navigate(new Uri("/Zone/Tencent/TencentShare.xaml?isFromLoginPage=true", UriKind.Relative));
            }
            else
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            TencentWebBrowser.Navigate(new System.Uri("https://open.t.qq.com/cgi-bin/oauth2/authorize?response_type=code&client_id=YOUR_CLIENT_ID&redirect_uri=http://callback.example/redirect.html"));
        }

        private void TencentWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            string uriString = e.Uri.ToString();
            // Every finished page load is checked. Only a URI that starts with the redirect URL is
            // passed on whole, query included, for the core to log in with.
            if (uriString.StartsWith(TencentBlogCore.RedirectUrl))
            {
                TencentBlogCore.Instance.Login(uriString);
            }
        }
    }
}
