// Stand-in for the Sina Weibo SDK for Windows Phone (WeiboSdk: SdkData, ClientOAuth, SdkNetEngine, cmdUserInfo,
// TokenIso, AccessToken ...). No network: with no stand-in server configured (SdkData.Server, or the
// WEIBO_SDK_SERVER environment variable) sign-in and requests fail cleanly with NET_UNUSUAL. With one, they
// speak Weibo's OAuth2 password grant (POST oauth2/access_token), users/show (GET 2/users/show.json) and
// statuses/upload (POST 2/statuses/upload.json, Upload.cs) to it.
// Callbacks run off the UI thread, as the SDK's did.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace WeiboSdk
{
    public enum SdkErrCode { SUCCESS, OK, PARAM_ERR, NET_ERR, NET_UNUSUAL, SERVER_ERR, SRV_ERR, TIMEOUT, CANCEL }

    public enum SdkRequestType { request_user_show, UPLOAD_MESSAGE_PIC }

    public static partial class SdkData
    {
        public static string AppKey { get; set; }
        public static string AppSecret { get; set; }
        public static string RedirectUri { get; set; }

        /// <summary>Base address of a local stand-in for the Weibo API; null = no network.</summary>
        internal static Uri Server { get; set; } = Environment.GetEnvironmentVariable("WEIBO_SDK_SERVER") is string s && s.Length > 0 ? new Uri(s) : null;

        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Runs a request off the UI thread, telling the UI thread's context it is under way (as WebClient does).</summary>
        internal static void Run(Func<Task> request)
        {
            var context = System.Threading.SynchronizationContext.Current;
            context?.OperationStarted();
            Task.Run(async () => { try { await request(); } finally { context?.OperationCompleted(); } });
        }
    }

    public partial class SdkAuthError
    {
        public SdkErrCode errCode { get; internal set; }
        public string specificCode { get; internal set; }
    }

    public partial class SdkAuth2Res
    {
        public string accesssToken { get; internal set; }
        public string userId { get; internal set; }
    }

    public partial class SdkResponse
    {
        public SdkErrCode errCode { get; internal set; }
        public string content { get; internal set; }
    }

    public partial class cmdUserInfo
    {
        public string acessToken { get; set; }
        public string _uid { get; set; }
    }

    public static partial class ClientOAuth
    {
        public static void GetAccessToken(string userName, string password, Action<bool, SdkAuthError, SdkAuth2Res> completed)
        {
            SdkData.Run(async () =>
            {
                var err = new SdkAuthError { errCode = SdkErrCode.NET_UNUSUAL };
                try
                {
                    if (SdkData.Server != null)
                    {
                        var form = new FormUrlEncodedContent(new Dictionary<string, string> {
                            ["client_id"] = SdkData.AppKey ?? "", ["client_secret"] = SdkData.AppSecret ?? "",
                            ["grant_type"] = "password", ["username"] = userName ?? "", ["password"] = password ?? "" });
                        var resp = await SdkData.Http.PostAsync(new Uri(SdkData.Server, "oauth2/access_token"), form);
                        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
                        var root = doc.RootElement;
                        if (resp.IsSuccessStatusCode && root.TryGetProperty("access_token", out var tok))
                        {
                            completed(true, null, new SdkAuth2Res { accesssToken = tok.GetString(), userId = root.TryGetProperty("uid", out var uid) ? uid.ToString() : null });
                            return;
                        }
                        err = new SdkAuthError { errCode = SdkErrCode.SERVER_ERR, specificCode = root.TryGetProperty("error_code", out var code) ? code.ToString() : null };
                    }
                }
                catch (Exception) { err = new SdkAuthError { errCode = SdkErrCode.NET_UNUSUAL }; }
                completed(false, err, null);
            });
        }
    }

    public partial class SdkNetEngine
    {
        public void RequestCmd(SdkRequestType type, cmdUserInfo cmd, Action<SdkRequestType, SdkResponse> callback)
        {
            SdkData.Run(async () =>
            {
                var res = new SdkResponse { errCode = SdkErrCode.NET_UNUSUAL };
                try
                {
                    if (SdkData.Server != null)
                    {
                        var uri = new Uri(SdkData.Server, "2/users/show.json?access_token=" + Uri.EscapeDataString(cmd.acessToken ?? "") + "&uid=" + Uri.EscapeDataString(cmd._uid ?? ""));
                        var resp = await SdkData.Http.GetAsync(uri);
                        res = new SdkResponse { errCode = resp.IsSuccessStatusCode ? SdkErrCode.SUCCESS : SdkErrCode.SERVER_ERR, content = await resp.Content.ReadAsStringAsync() };
                    }
                }
                catch (Exception) { res = new SdkResponse { errCode = SdkErrCode.NET_UNUSUAL }; }
                callback(type, res);
            });
        }
    }

    /// <summary>The signed-in user's token as the SDK sample keeps it.</summary>
    public partial class AccessToken
    {
        public string _AcessToken { get; set; }
        public string _RefreshToken { get; set; }
        public string _ScreenName { get; set; }
        public string _UserId { get; set; }
    }

    /// <summary>Keeps the token in isolated storage (one file, one field a line).</summary>
    public partial class TokenIso
    {
        const string FileName = "WeiboSdkToken.txt";
        public static TokenIso Current { get; } = new TokenIso();

        public AccessToken LoadData()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return null;
            using var r = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read));
            return new AccessToken { _AcessToken = r.ReadLine(), _RefreshToken = r.ReadLine(), _ScreenName = r.ReadLine(), _UserId = r.ReadLine() };
        }

        public void SaveData(AccessToken token)
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var w = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write));
            foreach (var s in new[] { token._AcessToken, token._RefreshToken, token._ScreenName, token._UserId })
                w.WriteLine((s ?? "").Replace('\n', ' '));
        }

        public void Clear()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName)) store.DeleteFile(FileName);
        }
    }
}
