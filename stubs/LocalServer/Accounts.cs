// Stand-in for the sign-in and sharing services the app calls (Sina Weibo through its SDK, Tencent Weibo,
// QZone, RenRen): sign-in pages and token grants that accept the one configured account and refuse others,
// user info, and picture uploads, each kept with its text (Server.Shared, and files under Shared/ beside
// the server, numbered on from those there). Tokens run out after TokenLifetime; then each service answers
// with its own expiry error. The tokens issued are kept in tokens.txt beside the server, so a sign-in holds
// from one run to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace LocalServer
{
    public static partial class Server
    {
        /// <summary>The account the services accept.</summary>
        public static string UserName = "tester", Password = "secret", ScreenName = "测试用户";
        public static TimeSpan TokenLifetime = TimeSpan.FromDays(7);

        public sealed class Post { public string Service, Text; public byte[] Picture; }
        /// <summary>What the services received, in order.</summary>
        public static readonly List<Post> Shared = new List<Post>();

        static readonly string TokensFile = Path.Combine(DataRoot, "tokens.txt");
        static readonly Dictionary<string, DateTime> tokens = File.Exists(TokensFile)
            ? File.ReadAllLines(TokensFile).Select(l => l.Split(' ')).ToDictionary(t => t[0], t => new DateTime(long.Parse(t[1])))
            : new Dictionary<string, DateTime>();
        const string OpenId = "1001";

        static string Issue(TimeSpan life) { string t = Guid.NewGuid().ToString("N"); lock (tokens) { tokens[t] = DateTime.Now + life; SaveTokens(); } return t; }
        static bool Valid(string token) { lock (tokens) return token != null && tokens.TryGetValue(token, out DateTime until) && DateTime.Now < until; }
        static bool Redeem(string code) { lock (tokens) { bool ok = Valid(code) && tokens.Remove(code); SaveTokens(); return ok; } }

        /// <summary>Writes the tokens still valid to tokens.txt (a line each: the token and the ticks it holds until).</summary>
        static void SaveTokens() { File.WriteAllLines(TokensFile, tokens.Where(t => DateTime.Now < t.Value).Select(t => t.Key + " " + t.Value.Ticks)); }

        static string Json(object o) { return JsonSerializer.Serialize(o, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }); }

        /// <summary>Query and url-encoded form fields; for a multipart body, its parts (a file part as Latin-1 text of its bytes).</summary>
        static Dictionary<string, string> Fields(Request r)
        {
            var f = new Dictionary<string, string>();
            string type = r.Headers.TryGetValue("Content-Type", out string t) ? t : "";
            Match b = Regex.Match(type, "boundary=\"?([^\";]+)");
            string body = b.Success ? Encoding.Latin1.GetString(r.Body) : Encoding.UTF8.GetString(r.Body);
            foreach (string pair in (r.Query + "&" + (b.Success ? "" : body)).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                f[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            if (b.Success)
                foreach (string part in body.Split("--" + b.Groups[1].Value))
                {
                    int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    Match name = Regex.Match(head < 0 ? "" : part.Substring(0, head), "name=\"?([^\";\r\n]+)\"?(;\\s*filename)?");
                    if (!name.Success) continue;
                    string value = part.Substring(head + 4);
                    if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                    f[name.Groups[1].Value] = name.Groups[2].Success ? value : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
                }
            return f;
        }

        static void Keep(string service, string text, string picture)
        {
            var post = new Post { Service = service, Text = text, Picture = Encoding.Latin1.GetBytes(picture ?? "") };
            string dir = Path.Combine(DataRoot, "Shared");
            Directory.CreateDirectory(dir);
            string file;
            lock (Shared)
            {
                Shared.Add(post);
                // numbered on from the files kept there (e.g. by an earlier run)
                int n = Directory.GetFiles(dir).Select(f => int.TryParse(Path.GetFileName(f).Split('-')[0], out int k) ? k : 0).DefaultIfEmpty().Max() + 1;
                file = Path.Combine(dir, n + "-" + service);
                File.WriteAllBytes(file + ".jpg", post.Picture);
            }
            File.WriteAllText(file + ".txt", text ?? "");
            Console.WriteLine("server: " + service + " received a picture of " + post.Picture.Length + " bytes with \"" + text + "\" (" + file + ".jpg)");
        }

        /// <summary>The sign-in page: a form posted back to the same address; refused sign-ins get it again with a notice.</summary>
        static Response SignInPage(Request r, string notice)
        {
            string action = WebUtility.HtmlEncode(r.Path + "?" + r.Query);
            return Response.Text("<html><body><p>" + notice + "</p><form method=\"post\" action=\"" + action + "\">" +
                "<input type=\"text\" name=\"u\"/><input type=\"password\" name=\"p\"/><input type=\"submit\" value=\"授权\"/></form></body></html>", "text/html; charset=utf-8");
        }

        /// <summary>A posted sign-in: the configured account goes on to redirect_uri with what redirect makes of a new token.</summary>
        static Response SignIn(Request r, TimeSpan life, Func<string, string> redirect)
        {
            var f = Fields(r);
            // Only the one configured account signs in here, whereas the real services accept any
            // of their registered accounts.
            if (f.GetValueOrDefault("u") != UserName || f.GetValueOrDefault("p") != Password) return SignInPage(r, "帐号或密码错误");
            var go = new Response { Status = 302, ContentType = "text/plain" };
            go.Headers["Location"] = f["redirect_uri"] + redirect(Issue(life));
            return go;
        }

        static Response WeiboError(string error, int code)
        {
            return new Response { Status = 400, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(Json(new { error, error_code = code })) };
        }

        static void AddAccountRoutes()
        {
            // 新浪微博（SDK 直接访问本服务器）
            Add("POST", @"^[^/]+/oauth2/access_token$", r =>
            {
                var f = Fields(r);
                if (f.GetValueOrDefault("username") != UserName || f.GetValueOrDefault("password") != Password)
                    return WeiboError("username or password error!", 21325);
                return Response.Text(Json(new { access_token = Issue(TokenLifetime), expires_in = (int)TokenLifetime.TotalSeconds, uid = OpenId }));
            });
            Func<Request, Response> weiboAuthFailed = r => WeiboError("40302:Error: auth faild!", 40302);
            Add("GET", @"^[^/]+/2/users/show\.json$", r => Valid(Fields(r).GetValueOrDefault("access_token")) ? Response.Text(Json(new { id = OpenId, screen_name = ScreenName })) : weiboAuthFailed(r));
            Add("POST", @"^[^/]+/2/statuses/upload\.json$", r =>
            {
                var f = Fields(r);
                if (!Valid(f.GetValueOrDefault("access_token"))) return weiboAuthFailed(r);
                string status = f.GetValueOrDefault("status") ?? "";
                if (status.Length > 140)
                    return WeiboError("text too long, please input text less than 140 characters!", 20012);
                Keep("weibo", status, f.GetValueOrDefault("pic"));
                return Response.Text(Json(new { id = Shared.Count, text = status }));
            });

            // 腾讯微博：授权码登录
            Add("GET", @"^open\.t\.qq\.com/cgi-bin/oauth2/authorize$", r => SignInPage(r, "腾讯微博帐号登录"));
            Add("POST", @"^open\.t\.qq\.com/cgi-bin/oauth2/authorize$", r => SignIn(r, TimeSpan.FromMinutes(10), code => "?code=" + code + "&openid=" + OpenId + "&openkey=" + Guid.NewGuid().ToString("N")));
            // grant_type is ignored: only a valid code gets a token, so a refresh_token request
            // gets the invalid-code answer here. The real service trades a refresh token for a new
            // access token.
            Add("GET", @"^open\.t\.qq\.com/cgi-bin/oauth2/access_token$", r => Redeem(Fields(r).GetValueOrDefault("code"))
                ? Response.Text("access_token=" + Issue(TokenLifetime) + "&expires_in=" + (int)TokenLifetime.TotalSeconds + "&refresh_token=" + Guid.NewGuid().ToString("N") + "&openid=" + OpenId + "&name=" + UserName + "&nick=" + ScreenName, "text/plain; charset=utf-8")
                : Response.Text("errorCode=4&errorMsg=invalid code", "text/plain"));
            Func<object> tencentExpired = () => new { ret = 3, errcode = 37, msg = "access token expired" };
            Add("GET", @"^open\.t\.qq\.com/api/user/info$", r => Response.Text(Json(Valid(Fields(r).GetValueOrDefault("access_token")) ? new { ret = 0, errcode = 0, msg = "ok", data = new { nick = ScreenName, openid = OpenId } } : tencentExpired())));
            Add("POST", @"^open\.t\.qq\.com/api/t/add_pic$", r =>
            {
                var f = Fields(r);
                if (!Valid(f.GetValueOrDefault("access_token"))) return Response.Text(Json(tencentExpired()));
                Keep("tencent", f.GetValueOrDefault("content"), f.GetValueOrDefault("pic"));
                return Response.Text(Json(new { ret = 0, errcode = 0, msg = "ok", imgurl = "" }));
            });

            // QQ空间：token 登录
            Add("GET", @"^graph\.qq\.com/oauth2\.0/authorize$", r => SignInPage(r, "QQ帐号登录"));
            Add("POST", @"^graph\.qq\.com/oauth2\.0/authorize$", r => SignIn(r, TokenLifetime, token => "#access_token=" + token + "&expires_in=" + (int)TokenLifetime.TotalSeconds));
            Func<object> qqRevoked = () => new { ret = 100013, msg = "access token is revoked" };
            Add("GET", @"^graph\.qq\.com/oauth2\.0/me$", r => Response.Text("callback( " + Json(Valid(Fields(r).GetValueOrDefault("access_token")) ? new { client_id = "app", openid = OpenId } : qqRevoked()) + " );"));
            Add("GET", @"^graph\.qq\.com/user/get_user_info$", r => Response.Text(Json(Valid(Fields(r).GetValueOrDefault("access_token")) ? new { ret = 0, msg = "", nickname = ScreenName } : qqRevoked())));
            Add("POST", @"^graph\.qq\.com/photo/upload_pic$", r =>
            {
                var f = Fields(r);
                if (!Valid(f.GetValueOrDefault("access_token"))) return Response.Text(Json(qqRevoked()));
                Keep("qzone", f.GetValueOrDefault("photodesc"), f.GetValueOrDefault("picture"));
                return Response.Text(Json(new { ret = 0, msg = "" }));
            });

            // 人人网：token 登录
            Add("GET", @"^graph\.renren\.com/oauth/authorize$", r => SignInPage(r, "人人网帐号登录"));
            Add("POST", @"^graph\.renren\.com/oauth/authorize$", r => SignIn(r, TokenLifetime, token => "#access_token=" + token + "&expires_in=" + (int)TokenLifetime.TotalSeconds));
            Func<object> renrenExpired = () => new { error = new { code = "invalid_authorization.EXPIRED-TOKEN", message = "access token expired" } };
            Add("GET", @"^api\.renren\.com/v2/user/login/get$", r => Response.Text(Json(Valid(Fields(r).GetValueOrDefault("access_token")) ? new { response = new { id = OpenId, name = ScreenName } } : renrenExpired())));
            Add("POST", @"^api\.renren\.com/v2/photo/upload$", r =>
            {
                var f = Fields(r);
                if (!Valid(f.GetValueOrDefault("access_token"))) return Response.Text(Json(renrenExpired()));
                Keep("renren", f.GetValueOrDefault("description"), f.GetValueOrDefault("file"));
                return Response.Text(Json(new { response = new { id = Shared.Count } }));
            });
        }
    }
}
