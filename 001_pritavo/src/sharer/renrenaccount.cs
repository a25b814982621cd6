/*
 * Keeps the Renren sign-in (token, refresh token, user id and name) as one object in the
 * application's isolated storage settings. GetDefaultsettings loads the stored object, or builds a
 * blank one. It also sets the static settings reference that save() writes through, so save()
 * works only after GetDefaultsettings has run. An empty id means signed out. Logout blanks all
 * four fields and saves, and isoverdue does the same when the API reply for the stored token
 * contains an error.
 */
using System.IO.IsolatedStorage;
using System;

namespace sharer
{
    /// <summary>
    /// 人人网帐号，保存在程序设置的 "renrenaccount" 中；id 为空表示未登录（同 qqaccount）
    /// </summary>
    public class renrenaccount
    {
        #region 属性
        public string token { get; set; }
        public string refresh { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        #endregion

        #region 设置
        /// <summary>
        /// Null until GetDefaultsettings assigns the application settings; save() depends on it.
        /// </summary>
        private static IsolatedStorageSettings isosettings = null;

        public void save()
        {
            // The object itself is stored under the key; IsolatedStorageSettings.Save then writes
            // the settings to storage.
            isosettings["renrenaccount"] = this;
            isosettings.Save();
        }

        public static renrenaccount GetDefaultsettings()
        {
            isosettings = IsolatedStorageSettings.ApplicationSettings;
            if (isosettings.Contains("renrenaccount"))
            {
                return isosettings["renrenaccount"] as renrenaccount;
            }
            else
            {
                // A blank account is returned but is not stored until save() is called on it.
                renrenaccount newrenrenaccount = new renrenaccount();
                newrenrenaccount.token = "";
                newrenrenaccount.refresh = "";
                newrenrenaccount.id = "";
                newrenrenaccount.name = "";
                return newrenrenaccount;
            }
        }

        public static bool isLogin()
        {
            renrenaccount rr = GetDefaultsettings();
            // Only an empty string counts as signed out.
            if (rr.id == "") return false;
            return true;
        }

        public static String GetUserName()
        {
            renrenaccount rr = GetDefaultsettings();
            return rr.name;
        }

        public static void Logout()
        {
            renrenaccount rr = GetDefaultsettings();
            rr.name = "";
            rr.id = "";
            rr.token = "";
            rr.refresh = "";
            rr.save();
        }
        #endregion

        #region 判断accesstoken是否过期
        /// <summary>
        /// 用保存的 token 取登录用户信息，回复中有 "error" 时清除帐号
        /// </summary>
        public static void isoverdue()
        {
            renrenaccount account = GetDefaultsettings();
            //获取个人信息
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(delegate(object o, System.Net.DownloadStringCompletedEventArgs p)
            {
                try
                {
                    // Any reply containing "error" in quotes clears the account. A failed download
                    // makes p.Result throw, and the catch swallows it, so a network error leaves
                    // the stored account unchanged.
                    if (p.Result.IndexOf("\"error\"") != -1)
                    {
                        account.name = "";
                        account.id = "";
                        account.token = "";
                        account.refresh = "";
                        account.save();
                    }
                }
                catch { }
            });
            // The request is asynchronous, so isoverdue returns before the account may be cleared.
            wc.DownloadStringAsync(new Uri("https://api.renren.com/v2/user/login/get?access_token=" + account.token));
        }
        #endregion
    }
}
