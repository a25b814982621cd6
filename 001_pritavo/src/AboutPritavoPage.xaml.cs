/*
 * Provides two actions on the about page: composing a support email and checking for a newer app
 * version. The version check is guarded by _isRequesting so only one request runs at a time. It
 * starts an asynchronous GET for a JSON document and reads its "version" field on the background
 * callback. It then moves to the UI thread to compare that value with the installed version, and
 * either opens the store page or reports that no update exists. The success path and each failure
 * path clear the flag on the UI thread.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using SinaBase.SinaAPI;
using UmengSDK;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Shell;
namespace pritavo
{
    public partial class AboutPritavoPage : PhoneApplicationPage
    {
        #region 初始化
        public AboutPritavoPage()
        {
            InitializeComponent();
        }
        private void btnAppEmail_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions from composing or showing the email task are swallowed, so the tap simply
            // has no effect if the task cannot start.
            try
            {
                //发邮件
                EmailComposeTask email = new EmailComposeTask();
                email.Subject = "照片工坊WP版";
                email.To = "support@photo-studio.example";
                email.Body = "";
                email.Show();

            }
            catch
            {

            }
        }
        /// <summary>
        /// Set on the UI thread when a check starts, and cleared only through the Dispatcher once
        /// the response has been handled.
        /// </summary>
        private bool _isRequesting = false;
        //版本更新按钮，例外处理
        private void btnVersionUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Ignores taps while a version check is still in flight.
            if (_isRequesting)
            {
                return;
            }

            // Checked before the flag is set, so an offline tap leaves it false and the user can
            // retry.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("请连接网络");
                return;
            }
            _isRequesting = true;
            try
            {
                var request = WebRequest.Create(new Uri(@"http://updates.photo-studio.example/winphone/update/update.json")) as HttpWebRequest;
                request.Method = "GET";
                // The request is passed as the async state so the callback can end it; the
                // callback runs on a background thread.
                request.BeginGetResponse(new AsyncCallback(HttpWebRequest_Callback), request);
            }
            catch (Exception ex)
            {
                MessageBox.Show("网络异常，请检查网络");
                this.Dispatcher.BeginInvoke(() =>
                {
                    _isRequesting = false;
                });
            }
        }
        // 获取最新版本号
        private void HttpWebRequest_Callback(IAsyncResult res)
        {
            try
            {
                var request = (HttpWebRequest)res.AsyncState;
                string json;
                using (var response = request.EndGetResponse(res))
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    json = sr.ReadToEnd();
                }
                // A failed response or malformed body throws here, off the UI thread, and lands in
                // the outer catch.
                var jsonObj = JObject.Parse(json);
                // 获取需要的节点
                var node = jsonObj["version"];
                // The message box and store launcher must run on the UI thread. A missing
                // "version" key makes node null, so node.ToString() throws and the inner catch
                // handles it.
                this.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        String versionLast = node.ToString();
                        // System.Version needs two to four dotted parts, otherwise it throws into
                        // the inner catch. Example: current "1.2" against latest "1.2.1" compares
                        // build -1 with 1, so the store page opens.
                        String versionCurr = PritavoDefine.GetVesion();
                        // Versions are compared part by part as numbers, so "1.10" sorts after
                        // "1.9".
                        if (new Version(versionCurr) < new Version(versionLast))
                        {
                            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                            marketplaceDetailTask.ContentIdentifier = "YOUR_MARKETPLACE_APP_ID";
                            marketplaceDetailTask.Show();
                        }
                        else
                        {
                            MessageBox.Show("您正在使用的版本已经是照片工坊的最新版，祝您使用愉快:)", "没有新版本", MessageBoxButton.OK);

                        }
                        // The flag reset is queued behind the prompt or store launch, so further
                        // taps stay ignored until that has run.
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            _isRequesting = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("网络异常，请检查网络");
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            _isRequesting = false;
                        });
                    }

                });
            }
            catch (Exception ex)
            {
                // Errors from EndGetResponse arrive on the background thread, so both the message
                // and the flag reset are posted to the UI thread.
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("网络异常，请检查网络");
                    _isRequesting = false;
                });
            }

        }
        #endregion
    }
}
