// Stand-in for the Sina Weibo SDK for Windows Phone: a status with a picture (cmdUploadMessage,
// SdkRequestType.UPLOAD_MESSAGE_PIC), posted as multipart form data to 2/statuses/upload.json of the
// stand-in server (SdkData.Server).
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;

namespace WeiboSdk
{
    public partial class cmdUploadMessage
    {
        public string acessToken { get; set; }
        public string status { get; set; }
        /// <summary>The picture's path in isolated storage.</summary>
        public string picPath { get; set; }
    }

    public partial class SdkNetEngine
    {
        public void RequestCmd(SdkRequestType type, cmdUploadMessage cmd, Action<SdkRequestType, SdkResponse> callback)
        {
            byte[] pic;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.OpenFile(cmd.picPath, FileMode.Open, FileAccess.Read))
            {
                pic = new byte[s.Length];
                s.ReadExactly(pic);
            }
            SdkData.Run(async () =>
            {
                var res = new SdkResponse { errCode = SdkErrCode.NET_UNUSUAL };
                try
                {
                    if (SdkData.Server != null)
                    {
                        var form = new MultipartFormDataContent {
                            { new StringContent(cmd.acessToken ?? ""), "access_token" }, { new StringContent(cmd.status ?? ""), "status" },
                            { new ByteArrayContent(pic), "pic", Path.GetFileName(cmd.picPath) } };
                        var resp = await SdkData.Http.PostAsync(new Uri(SdkData.Server, "2/statuses/upload.json"), form);
                        res = new SdkResponse { errCode = resp.IsSuccessStatusCode ? SdkErrCode.SUCCESS : SdkErrCode.SERVER_ERR, content = await resp.Content.ReadAsStringAsync() };
                    }
                }
                catch (Exception) { res = new SdkResponse { errCode = SdkErrCode.NET_UNUSUAL }; }
                callback(type, res);
            });
        }
    }
}
