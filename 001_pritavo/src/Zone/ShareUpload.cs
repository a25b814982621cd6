using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using Pritavo.Phone.WpDsp;

namespace pritavo.Zone
{
    /// <summary>
    /// QQ空间、人人网：以 multipart/form-data 上传当前图片和文字，回调得到回复文本（网络出错时为 null）
    /// </summary>
    static class ShareUpload
    {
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
            byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
            body.Write(head, 0, head.Length);
            using (IsolatedStorageFileStream pic = App.mainEditor.UndoListPic.OpenFile_Isolated(FileMode.Open, FileAccess.Read))
            {
                pic.CopyTo(body);
            }
            byte[] end = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(end, 0, end.Length);

            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
            wc.UploadDataCompleted += (s, e) => callBack(e.Error == null ? Encoding.UTF8.GetString(e.Result) : null);
            wc.UploadDataAsync(new Uri(url), "POST", body.ToArray());
        }
    }
}
