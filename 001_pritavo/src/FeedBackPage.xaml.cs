/*
 * Sends user feedback as the query string of an HTTP POST, built from the two text boxes plus
 * device details, and leaves the page right after starting the request. The send does not wait for
 * the response. HttpWebRequest_Callback later reports success or failure in a message box,
 * marshalled to the UI thread through the Dispatcher. The two focus handlers only recolour their
 * text boxes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using pritavo.Resources;

namespace pritavo
{
    public partial class FeedBackPage : PhoneApplicationPage
    {
        public FeedBackPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on a background thread when the request finishes. Any exception from
        /// EndGetResponse, such as a network error or an error status, is shown as the failure
        /// message instead.
        /// </summary>
        void HttpWebRequest_Callback(IAsyncResult res)
        {
            try
            {
                HttpWebRequest request = res.AsyncState as HttpWebRequest;
                // The response is only completed, never read. The outcome is told to the user on
                // the UI thread.
                request.EndGetResponse(res);
                Dispatcher.BeginInvoke(() => MessageBox.Show("发送成功！"));
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() => MessageBox.Show("网络异常", "发送失败", MessageBoxButton.OK));
            }
        }

        private void Item_Send_Click(object sender, EventArgs e)
        {
            try
            {
                // With no network available, only a prompt is shown and the page stays open, so
                // the typed text is kept.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageBox.Show("请连接网络");
                }
                else
                {
                    string strOS = PritavoDefine.GetSystemVersion();
                    // The memory limit is divided by 1024*1024, so a value of 209715200 gives 200
                    // and is reported as "200MB".
                    double totalMemory = PritavoDefine.ApplicationMemoryUsageLimit()/(1024.0*1024);
                    string deviceInfo = PritavoDefine.DeviceName() + ";" + PritavoDefine.DeviceManufacturer() + ";" + totalMemory.ToString() + "MB";
                    // The device details are wrapped in braces after the user's message. For
                    // example, "hello" becomes "hello{name;maker;200MB}".
                    string strMsg = this.textBox2.Text + "{" + deviceInfo + "}";
                    string strCont = this.textBox3.Text;
                    string strUser = "";
                    string strFrom = "";
                    string strVer = PritavoDefine.GetVesion();

                    string srtUrl;
                    // Only the message and the contact text pass through Uri.EscapeDataString.
                    // Module, nickname and from are sent as empty values.
                    srtUrl = string.Format("http://feedback.example/feedback_iphone.php?software=WPXX&version={0}&module={1}&os={2}&nickname={3}&from={4}&message={5}&contact={6}",
                                                strVer, "", strOS, strUser, strFrom, Uri.EscapeDataString(strMsg), Uri.EscapeDataString(strCont));

                    HttpWebRequest request = WebRequest.Create(new Uri(srtUrl)) as HttpWebRequest;
                    request.Method = "POST";
                    // The call is asynchronous. Its callback shows whether sending worked, once the
                    // response arrives.
                    request.BeginGetResponse(new AsyncCallback(HttpWebRequest_Callback), request);

                    // Navigation happens right after the request is started. The callback's
                    // message box may therefore appear over whichever page is current by then.
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        this.NavigationService.Navigate(new Uri(String.Format("/PritavoFramePage.xaml?Param1={0}", "OK"), UriKind.Relative));
                    }
                }
            }
            catch(Exception Ex){}
            
        }

        private void textBox2_GotFocus(object sender, RoutedEventArgs e)
        {
            // Gives a focused box a white background and black text. Nothing restores the colours
            // when focus is lost.
            textBox2.Background = new SolidColorBrush(Colors.White);
            textBox2.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void textBox3_GotFocus(object sender, RoutedEventArgs e)
        {
            textBox3.Background = new SolidColorBrush(Colors.White);
            textBox3.Foreground = new SolidColorBrush(Colors.Black);
        }


    }
}
