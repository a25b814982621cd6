/*
 * Signs a user into Tencent Weibo with the OAuth2 authorization-code flow, keeps the resulting
 * account in CurrentUserInfo, checks whether its access token still works, and posts a picture
 * with text. The user is sent to AuthorizeUrl, and the redirect URL that comes back is handed to
 * Login. Login requests a token asynchronously, and its completion handler parses the reply in
 * GetUserInfo, saves the account and raises LoginCompleted. TryGetNick restores a cached account
 * when nobody is logged in, then calls CheckAccessToken, and logs out if the token is reported
 * revoked. All state lives on the shared Instance through CurrentUserInfo, whose being non-null is
 * what IsLogined means.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using pritavo.Zone.Tencent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace pritavo.Zone.Tencent
{
    class TencentBlogCore
    {
        #region 全局参数
        /// <summary>
        /// APP Key
        /// </summary>
        private const string _appKey = "YOUR_APP_KEY";

        /// <summary>
        /// APP Secrect
        /// </summary>
        private const string _appSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// 返回URL
        /// </summary>
        public const string RedirectUrl = @"http://callback.example/redirect.html";

        /// <summary>
        /// 认证URL
        /// </summary>
        public const string AuthorizeUrl = @"https://open.t.qq.com/cgi-bin/oauth2/authorize?response_type=code" + "&client_id=" + _appKey + "&redirect_uri=" + RedirectUrl;

        /// <summary>
        /// 上传图片的url
        /// </summary>
        private const string _uploadPicUrl = @"https://open.t.qq.com/api/t/add_pic";

        /// <summary>
        /// 获取Access Token的地址
        /// </summary>
        private const string _accessTokenUrl = @"https://open.t.qq.com/cgi-bin/oauth2/access_token";

        #endregion

        public const string DESTINATIONQUERYSTRING = "DestinationPage";
        public const string DESTINATIONVALUE = "SharePage";

        #region 静态实例

        /// <summary>
        /// Created on first access of Instance and then reused, so every caller shares one
        /// CurrentUserInfo and one LoginCompleted event.
        /// </summary>
        private static TencentBlogCore _instance;
        public static TencentBlogCore Instance
        {
            get { return _instance ?? (_instance = new TencentBlogCore()); }
        }

        #endregion

        /// <summary>
        /// 尝试获取腾讯微博昵称
        /// </summary>
        /// <param name="GetNickCallBack">返回是否读取本地临时缓存账户</param>
        /// <param name="CheckAccessTokenCallBack">腾讯access token是否已经过期回调，true：已经过期,false:没有过期</param>
        public void TryGetNick(Action<bool> GetNickCallBack, Action<bool> CheckAccessTokenCallBack)
        {
            // With nobody logged in, tries the last saved account from UserInfo.TryGetLastAccount;
            // once restored, that account counts as logged in for the check below.
            if (!IsLogined)
            {
                UserInfo lastAccountInfo = null;
                if (UserInfo.TryGetLastAccount(out lastAccountInfo))
                {
                    CurrentUserInfo = lastAccountInfo;
                }
            }
            if (IsLogined)
            {
                // Reports true before the token has been checked; the verdict on the token arrives
                // later, only through CheckAccessTokenCallBack, and only if that callback is not
                // null.
                GetNickCallBack(true);
                if (CheckAccessTokenCallBack != null)
                    CheckAccessToken((isRevoked) =>
                    {
                        if (isRevoked)
                        {
                            // Logs out before the callback runs, so a caller that sees true
                            // already finds IsLogined false.
                            Logout();
                        }
                        CheckAccessTokenCallBack(isRevoked);
                    });
            }
            else
            {
                GetNickCallBack(false);
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public void Login(string callBackUrl)
        {
            // Takes the text from the first "code" onward and splits it on '&'. For example
            // "…?code=ABC&openid=X&state=Y" gives ["code=ABC", "openid=X", "state=Y"], and
            // dropping the five characters of "code=" leaves "ABC".
            int leng = callBackUrl.Length;
            int index = callBackUrl.IndexOf("code");//获取产生code前的位置
            string code = callBackUrl.Substring(index, leng - index);//code以后的字符串;
            string[] param = code.Split('&');
            //拆分
            string codeValue = param[0].Substring(5, param[0].Length - 5);
            string stateValue = param[2].Substring(8, param[2].Length - 8);
            var clienst = new WebClient();
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("client_id", _appKey));
            parameters.Add(new KeyValuePair<string, string>("client_secret", _appSecret));
            parameters.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
            parameters.Add(new KeyValuePair<string, string>("code", codeValue));
            parameters.Add(new KeyValuePair<string, string>("redirect_uri", RedirectUrl));
            // The handler is attached before the download starts. The reply is handled in
            // GetAccessToken_DownloadStringCompleted, not here.
            Uri requestUrl = GetRequestAddress(_accessTokenUrl, parameters);
            clienst.DownloadStringCompleted += GetAccessToken_DownloadStringCompleted;
            clienst.DownloadStringAsync(requestUrl);
        }

        /// <summary>
        /// On a network error or an empty reply, shows a message and returns without raising
        /// LoginCompleted. Otherwise the account is built and saved before LoginCompleted fires, so
        /// handlers already see IsLogined as true.
        /// </summary>
        private void GetAccessToken_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("登录失败");
                return;
            }
            if (string.IsNullOrEmpty(e.Result))
            {
                MessageBox.Show("登录失败");
                return;
            }
            GetUserInfo(e.Result);
            if (LoginCompleted != null)
                LoginCompleted();

        }

        /// <summary>
        /// Replaces CurrentUserInfo with a fresh UserInfo, then splits the reply on '&amp;'. For
        /// each piece that contains a key, takes the text after that key plus '='. For example,
        /// "openid=ABC" gives length1 = 7 and the value "ABC". Pieces that match no key are
        /// ignored, and the first branch that matches wins.
        /// </summary>
        private void GetUserInfo(string data)
        {
            var values = data.Split('&');
            CurrentUserInfo = new UserInfo();
            foreach (string value in values)
            {
                if (value.IndexOf("access_token", StringComparison.Ordinal) != -1)
                {
                    int length1 = "access_token".Length + 1;
                    var accessToken = value.Substring(length1, value.Length - length1);
                    CurrentUserInfo.AccessToken = accessToken;
                }
                else if (value.IndexOf("openid", StringComparison.Ordinal) != -1)
                {
                    int length1 = "openid".Length + 1;
                    var openId = value.Substring(length1, value.Length - length1);
                    CurrentUserInfo.OpenId = openId;
                }
                else if (value.IndexOf("nick", StringComparison.Ordinal) != -1)
                {
                    int length1 = "nick".Length + 1;
                    var nick = value.Substring(length1, value.Length - length1);
                    CurrentUserInfo.Nick = nick;
                }
            }
            // Persists the parsed account so TryGetNick can restore it through
            // UserInfo.TryGetLastAccount later.
            CurrentUserInfo.Save();
        }

        /// <summary>
        /// Appends "?" and then the pairs joined by '&amp;', in list order and unescaped. For
        /// example, pairs (a,1),(b,2) give "uri?a=1&amp;b=2", and an empty list gives "uri?".
        /// </summary>
        private Uri GetRequestAddress(string uri, List<KeyValuePair<string, string>> parameters)
        {
            var sb = new System.Text.StringBuilder(uri);

            sb.Append("?");
            for (int i = 0; i < parameters.Count; i++)
            {
                sb.Append(parameters[i].Key + "=" + parameters[i].Value);
                if (i < (parameters.Count - 1))
                {
                    sb.Append("&");
                }
            }

            return new Uri(sb.ToString(), UriKind.Absolute);
        }

        /// <summary>
        /// 注销登陆
        /// </summary>
        public void Logout()
        {
            // Calls LogOut on the stored account before dropping the reference. IsLogined is false
            // afterward.
            CurrentUserInfo.LogOut();
            CurrentUserInfo = null;
        }


        /// <summary>
        /// 通过openid和accesstoken检测微博有没有过期
        /// </summary>
        /// <param name="CheckAccessTokenCallBack"></param>
        public void CheckAccessToken(Action<bool> CheckAccessTokenCallBack)
        {
            //获取腾讯用户信息来检测accesstoken是否过期
            string requestUri = "https://open.t.qq.com/api/user/info?oauth_consumer_key="
                + _appKey
                + "&access_token=" + CurrentUserInfo.AccessToken
                + "&openid=" + CurrentUserInfo.OpenId
                + "&clientip=127.0.0.1"
                + "&oauth_version=2.a"
                + "&scope=all";

            // The callback fires only when the request succeeds and someone is still logged in. An
            // errcode of "0" yields false, and 36, 37 or 38 yield true. Any other errcode, or a
            // failed request, leaves the callback uncalled.
            var client = new WebClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                if (e.Error == null && IsLogined)
                {
                    var jobj = JObject.Parse(e.Result);
                    var responseErrCode = jobj.Value<string>("errcode");

                    // errcode is read as a string through Value<string>, so the comparisons are
                    // against string literals.
                    if (string.Equals(responseErrCode, "0"))
                    {
                        JToken data = null;
                        if (jobj.TryGetValue("data", out data))
                        {
                            // Updates and saves the stored nick only when the server's value
                            // differs, which avoids rewriting storage on every check.
                            var nick = data.Value<string>("nick");
                            //已登录
                            if (CurrentUserInfo.Nick != nick)
                            {
                                CurrentUserInfo.Nick = nick;
                                CurrentUserInfo.Save();
                            }
                        }
                        CheckAccessTokenCallBack(false);
                    }
                    else if (string.Equals(responseErrCode, "36")
                        || string.Equals(responseErrCode, "37")
                        || string.Equals(responseErrCode, "38"))
                    {
                        CheckAccessTokenCallBack(true);
                    }
                }
            };
            client.DownloadStringAsync(new Uri(requestUri, UriKind.Absolute));
        }

        #region 上传图片

        /// <summary>
        /// 上传图片到SNS
        /// </summary>
        /// <param name="content"></param>
        /// <param name="picStream"></param>
        public void UploadPic(string content, Stream picStream, Action<bool, string> SendPicCallBack)
        {
            // Separates the multipart parts. The same value must appear in the ContentType header,
            // before each part, and in the closing delimiter.
            string boundary = "c9152e99a2d6487fb0bfd02adec3aa16";

            HttpWebRequest request = HttpWebRequest.Create(_uploadPicUrl) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            // The body is written inside this callback, with the request passed as AsyncState. The
            // response is then read in a nested BeginGetResponse.
            request.BeginGetRequestStream(ir =>
            {
                HttpWebRequest httpWebRequest2 = ir.AsyncState as HttpWebRequest;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Each text part is CRLF, "--boundary", CRLF, a Content-Disposition header, a
                // blank line, then its value.
                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"oauth_consumer_key\"\r\n");
                sb.Append("\r\n");
                sb.Append(_appKey);

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"access_token\"\r\n");
                sb.Append("\r\n");
                sb.Append(CurrentUserInfo.AccessToken);

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"openid\"\r\n");
                sb.Append("\r\n");
                sb.Append(CurrentUserInfo.OpenId);

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"scope\"\r\n");
                sb.Append("\r\n");
                sb.Append("all");

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"oauth_version\"\r\n");
                sb.Append("\r\n");
                sb.Append("2.a");

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"format\"\r\n");
                sb.Append("\r\n");
                sb.Append("json");

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"content\"\r\n");
                sb.Append("\r\n");
                sb.Append(content);

                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"clientip\"\r\n");
                sb.Append("\r\n");
                sb.Append("127.0.0.1");

                // The picture part comes last. Its headers end in a blank line, and the raw image
                // bytes are written straight after the encoded text below.
                sb.Append("\r\n--" + boundary + "\r\n");
                sb.Append("Content-Disposition: form-data; name=\"pic\"; filename=\"meituxiuxiu.jpg\"\r\n");
                sb.Append("Content-Type: image/jpg\r\n");
                sb.Append("\r\n");
                // All text parts are encoded as UTF-8 before the stream is obtained, so the
                // content field may hold any characters.
                byte[] paramsString = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

                // The closing delimiter ends in "--" and is written after the image bytes.
                byte[] lineString = System.Text.Encoding.UTF8.GetBytes(string.Format("\r\n--{0}--\r\n", boundary));

                try
                {
                    // Writes in a fixed order: the form header bytes, then the image, then the
                    // closing delimiter. Changing the order would break the multipart body.
                    var myRequestStream = httpWebRequest2.EndGetRequestStream(ir);
                    myRequestStream.Write(paramsString, 0, paramsString.Length);
                    // Buffers the whole image in memory. Seeking to 0 first means earlier reads of
                    // the stream do not cut off its start.
                    byte[] binaryResult = new byte[picStream.Length];
                    picStream.Seek(0, SeekOrigin.Begin);
                    picStream.Read(binaryResult, 0, binaryResult.Length);
                    myRequestStream.Write(binaryResult, 0, binaryResult.Length);
                    // picStream is disposed here on success and in the catch below, so callers
                    // must not use it after calling UploadPic.
                    picStream.Dispose();

                    myRequestStream.Write(lineString, 0, lineString.Length);
                    myRequestStream.Dispose();
                }
                catch (Exception ex)
                {
                    picStream.Dispose();
                    // Reports failure and returns without sending the request, so no response
                    // callback follows.
                    SendPicCallBack(false, "网络异常");
                    return;
                }
                //请求响应
                httpWebRequest2.BeginGetResponse(irResult =>
                {
                    HttpWebRequest httpWebRequest = irResult.AsyncState as HttpWebRequest;
                    try
                    {
                        using (var responseStream = httpWebRequest.EndGetResponse(irResult).GetResponseStream())
                        {
                            using (var reader = new StreamReader(responseStream))
                            {
                                //响应的json解析
                                string responseContent = reader.ReadToEnd();
                                JObject jobj = JObject.Parse(responseContent);

                                // The JSON reply is mapped to TencentWeiboSharePhoto. An Errcode
                                // of "0" means success, and its Msg is passed on either way.
                                TencentWeiboSharePhoto timelineResult = jobj.ToObject<TencentWeiboSharePhoto>();
                                //如果回调为空，则不做任何回调
                                if (SendPicCallBack == null)
                                    return;

                                if (timelineResult != null && string.Equals(timelineResult.Errcode, "0"))
                                {
                                    SendPicCallBack(true, timelineResult.Msg);
                                }
                                else
                                {
                                    SendPicCallBack(false, timelineResult.Msg);
                                }
                            }
                        }
                    }
                    catch (WebException ex)
                    {
                        // Network failures and any other exception, including a JSON parse error,
                        // both report the same failure message.
                        SendPicCallBack(false, "网络异常");
                    }
                    catch (Exception ex)
                    {
                        SendPicCallBack(false, "网络异常");
                    }

                }, httpWebRequest2);

            }, request);
        }




        #endregion

        /// <summary>
        /// 登录完成
        /// </summary>
        public event Action LoginCompleted;

        /// <summary>
        /// True exactly when CurrentUserInfo is set, whether by GetUserInfo after login or by
        /// TryGetNick from the cache.
        /// </summary>
        public bool IsLogined
        {
            get { return CurrentUserInfo != null; }
        }

        /// <summary>
        /// Cleared only by Logout. Methods that read AccessToken, OpenId or Nick from it rely on it
        /// being set.
        /// </summary>
        public UserInfo CurrentUserInfo { get; set; }
    }

}
