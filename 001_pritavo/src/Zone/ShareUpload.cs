/*
 * Shared steps for the photo-sharing pages: reading the access token from the sign-in redirect,
 * showing the current picture with default text, checking the text, and posting the picture with
 * form fields as multipart/form-data. UploadPic reads the same isolated-storage file that ShowPic
 * displays. It hands its callback the UTF-8 reply, or null on a network error. A page then passes
 * that string to ShowResult, which parses it as JSON with the page's own success and message
 * functions, reports the outcome and navigates back. LoggedIn decides after sign-in whether to
 * return at once or open the share panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using Pritavo.Phone.WpDsp;

namespace pritavo.Zone
{
    /// <summary>
    /// QQ空间、人人网：以 multipart/form-data 上传当前图片和文字，回调得到回复文本（网络出错时为 null）
    /// 以及分享页（含新浪微博）共同的显示和检查
    /// </summary>
    static class ShareUpload
    {
        /// <summary>
        /// GetToken accepts a token only from addresses that begin with this string.
        /// </summary>
        public const string RedirectUrl = @"http://callback.example/redirect.html";

        /// <summary>
        /// 授权后浏览器转到返回地址，access token 在地址的 # 之后；不是返回地址或没有 token 时为 null
        /// </summary>
        public static string GetToken(Uri uri)
        {
            string uriString = uri.ToString();
            // The regex searches the whole address, so the token is found after # or ?. The prefix
            // test on the next line is what limits it to the redirect page. Example: RedirectUrl +
            // "#access_token=abc&expires_in=10" gives "abc", because [^&]+ stops at the first &.
            Match token = Regex.Match(uriString, "access_token=([^&]+)");
            return uriString.StartsWith(RedirectUrl) && token.Success ? token.Groups[1].Value : null;
        }

        /// <summary>
        /// 登录后：order=login 时返回上一页，否则显示分享面板
        /// </summary>
        public static void LoggedIn(PhoneApplicationPage page, bool isLoginOnly, Action showSharePanel)
        {
            // With isLoginOnly the page only goes back, and it stays put if the back stack has no
            // earlier page.
            if (!isLoginOnly)
            {
                showSharePanel();
            }
            else if (page.NavigationService.CanGoBack)
            {
                page.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 显示当前图片、帐号名和默认文字
        /// </summary>
        public static void ShowPic(Image smallImage, TextBlock pageTitle, TextBox inputTextBox, string userName)
        {
            BitmapImage editedImage = new BitmapImage();
            // The picture is the file held by App.mainEditor.UndoListPic, the same one UploadPic
            // sends; the stream is closed as soon as SetSource returns.
            using (IsolatedStorageFileStream _stream = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read))
            {
                editedImage.SetSource(_stream);
            }
            smallImage.Source = editedImage;
            pageTitle.Text = userName;
            // The text box starts filled with PritavoDefine.GetDeviceInfo().
            inputTextBox.Text = PritavoDefine.GetDeviceInfo();
        }

        /// <summary>
        /// 描述文字不超过140字且不为空时返回 true，否则提示
        /// </summary>
        public static bool CheckText(TextBox inputTextBox)
        {
            // Length is tested before emptiness and counts UTF-16 chars: 141 characters gives the
            // too-long message, while text of only spaces passes this test and fails the next.
            if (inputTextBox.Text.Length > 140)
            {
                MessageBox.Show("描述文字过长");
                return false;
            }
            else if (inputTextBox.Text.Trim().Length <= 0)
            {
                MessageBox.Show("描述文字不能为空");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 上传结束：隐藏进度条，页面仍在时提示结果并返回上一页（result 为 null 即网络异常，isSuccess 判断回复，message 取出错信息）
        /// </summary>
        public static void ShowResult(PhoneApplicationPage page, Phone.Controls.ProgressIndicator progressBar, bool isPageActived, string result, Func<JObject, bool> isSuccess, Func<JObject, string> message)
        {
            // The bar is hidden even when the page is no longer shown; only the message and the
            // navigation depend on isPageActived.
            progressBar.Hide();
            if (!isPageActived)
                return;

            if (result == null)
            {
                MessageBox.Show("网络异常", "发送失败", MessageBoxButton.OK);
            }
            else
            {
                // A reply that is not a JSON object makes JObject.Parse throw here. isSuccess and
                // message read fields of the parsed reply, since each service words its reply
                // differently.
                JObject jobj = JObject.Parse(result);
                if (isSuccess(jobj))
                {
                    MessageBox.Show("发送成功");
                }
                else
                {
                    MessageBox.Show(message(jobj), "发送失败", MessageBoxButton.OK);
                }
            }

            // Going back happens for success and failure alike, once the modal message box has
            // been closed.
            if (page.NavigationService.CanGoBack)
            {
                page.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Builds the whole body in memory: one part per entry of fields in dictionary order, then
        /// the picture part named picField with filename share.jpg, then the closing boundary.
        /// Values are inserted as they are, so none may contain the boundary line.
        /// </summary>
        public static void UploadPic(string url, IDictionary<string, string> fields, string picField, Action<string> callBack)
        {
            string boundary = "c9152e99a2d6487fb0bfd02adec3aa16";
            StringBuilder sb = new StringBuilder();
            foreach (var field in fields)
            {
                sb.Append("--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n");
                sb.Append(field.Value + "\r\n");
            }
            sb.Append("--" + boundary + "\r\n");
            sb.Append("Content-Disposition: form-data; name=\"" + picField + "\"; filename=\"share.jpg\"\r\n");
            sb.Append("Content-Type: image/jpeg\r\n\r\n");

            MemoryStream body = new MemoryStream();
            // Part headers are UTF-8 text; the JPEG bytes are copied raw after them, so the image
            // is not re-encoded.
            byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
            body.Write(head, 0, head.Length);
            using (IsolatedStorageFileStream pic = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read))
            {
                pic.CopyTo(body);
            }
            // The CRLF before the closing boundary ends the picture data; without it the final
            // delimiter line would run into the file bytes.
            byte[] end = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(end, 0, end.Length);

            WebClient wc = new WebClient();
            // The header must name the same boundary that separates the parts in the body.
            wc.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
            // e.Result is read only when Error is null, because WebClient throws when Result is
            // read after a failed call. The caller thus gets null for any network or HTTP error.
            wc.UploadDataCompleted += (s, e) => callBack(e.Error == null ? Encoding.UTF8.GetString(e.Result) : null);
            wc.UploadDataAsync(new Uri(url), "POST", body.ToArray());
        }
    }
}
