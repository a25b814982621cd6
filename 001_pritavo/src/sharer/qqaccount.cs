/*
 * Keeps one QQ Zone account (token, refresh, id, name) in the application's
 * IsolatedStorageSettings under the key "qzoneaccount". Each static helper loads it through
 * GetDefaultsettings, which also sets the static settings field that save writes through. Save
 * therefore works only after GetDefaultsettings has run once. Signing out and a detected expiry
 * both blank all four fields and save.
 */
using System.IO.IsolatedStorage;
using System;

namespace sharer
{
    public class qqaccount
    {
        #region 属性
        public string token { get; set; }
        public string refresh { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        #endregion

        #region 设置
        /// <summary>
        /// Null until GetDefaultsettings assigns ApplicationSettings; save dereferences it.
        /// </summary>
        private static IsolatedStorageSettings isosettings = null;

        public void save()
        {
            isosettings["qzoneaccount"] = this;
            isosettings.Save();
        }

        public void logout()
        {
            this.token = "";
            this.id = "";
            this.refresh = "";
            this.name = "";
            this.save();
        }

        /// <summary>
        /// With no stored entry, it returns a new account with all four fields empty without
        /// storing it; the entry is created on the first save.
        /// </summary>
        public static qqaccount GetDefaultsettings()
        {
            isosettings = IsolatedStorageSettings.ApplicationSettings;
            if (isosettings.Contains("qzoneaccount"))
            {
                return isosettings["qzoneaccount"] as qqaccount;
            }
            else
            {
                qqaccount newqzoneaccount = new qqaccount();
                newqzoneaccount.token = "";
                newqzoneaccount.refresh = "";
                newqzoneaccount.id = "";
                newqzoneaccount.name = "";
                return newqzoneaccount;
            }
        }

        public static bool isLogin()
        {
            qqaccount qq = GetDefaultsettings();
            if (qq.id == "") return false;
            return true;
        }

        public static String GetUserName()
        {
            qqaccount qq = GetDefaultsettings();
            return qq.name;
        }

        /// <summary>
        /// Unlike the instance logout, this works on a freshly loaded copy, so callers need no
        /// account object.
        /// </summary>
        public static void Logout()
        {
            qqaccount qq = GetDefaultsettings();
            qq.name = "";
            qq.id = "";
            qq.token = "";
            qq.refresh = "";
            qq.save();
        }


        #endregion

        #region 判断accesstoken是否过期
        public static void isoverdue()
        {
            qqaccount account = GetDefaultsettings();
            //获取个人信息
            System.Net.WebClient wc = new System.Net.WebClient();
            // Returns at once; the handler below runs when the reply arrives.
            wc.DownloadStringAsync(new Uri("https://graph.qq.com/user/get_user_info?access_token=" + account.token + "&oauth_consumer_key=YOUR_QQ_APP_ID&openid=" + account.id + "&format=json "));
            wc.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(delegate(object o, System.Net.DownloadStringCompletedEventArgs p)
            {
                try
                {
                    // Both substrings are searched anywhere in the reply text. A failed download
                    // makes Result throw, and the empty catch leaves the stored account unchanged.
                    int index = p.Result.IndexOf("\"ret\"");
                    int index1 = p.Result.IndexOf("100013");
                    if (index != -1 && index1 != -1)
                    {
                        // The captured account is blanked and saved over the stored entry, so
                        // isLogin reports false from then on.
                        account.name = "";
                        account.id = "";
                        account.token = "";
                        account.refresh = "";
                        account.save();
                    }
                }
                catch { }
            });
        }

        #endregion
    }
}
