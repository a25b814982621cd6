/*
 * Reads the user-info reply and remembers the last logged-in account. TencentWeiboUserInfo maps
 * the lowercase ret, msg, errcode and data fields, and data becomes a UserInfo. UserInfo keeps
 * itself in the application's isolated settings under one fixed key. Save writes it there,
 * TryGetLastAccount reads it back and LogOut removes it.
 */
using System;
using System.Runtime.Serialization;
using System.IO.IsolatedStorage;

namespace pritavo.Zone.Tencent
{
    [DataContract]
    public class TencentWeiboUserInfo 
    {
        [DataMember(Name="ret")]
        public string Ret { get; set; }

        [DataMember(Name="msg")]
        public string Message { get; set; }

        [DataMember(Name="errcode")]
        public string ErrorCode { get; set; }

        [DataMember(Name="data")]
        public UserInfo UserInfoDetail { get; set; }
    }

    public class UserInfo 
    {
        public const string CURRENTACCOUNTQUERYSTRING = "LastLoginedTencentAccount";

        public string Nick { get; set; }

        public string OpenId { get; set; }

        public string AccessToken { get; set; }

        public static bool TryGetLastAccount(out UserInfo lastUserInfo)
        {
            // Returns false and leaves lastUserInfo null when nothing is stored under the key.
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(CURRENTACCOUNTQUERYSTRING, out lastUserInfo);
        }

        public void Save()
        {
            IsolatedStorageSettings.ApplicationSettings[CURRENTACCOUNTQUERYSTRING] = this;
            // Writes the settings to storage straight after the in-memory assignment.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void LogOut()
        {
            // Checking first makes LogOut do nothing when no account is stored.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(CURRENTACCOUNTQUERYSTRING))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(CURRENTACCOUNTQUERYSTRING);
            }
        }
    }
}
