// Stand-in for the phone's WebBrowser page loading (phone platform stand-in): Navigate loads the address
// over HTTP through WebRequest.DefaultWebProxy (the shell points it at the local stand-in server), follows
// redirects and raises Navigated and LoadCompleted with the address it ends at, as the phone's browser
// does. The user (the shell) fills the page's form with FillForm, which posts it the same way.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public partial class WebBrowser
    {
        /// <summary>The loaded page's HTML (null while loading or after a failure).</summary>
        internal string Html { get; private set; }

        void Load(Uri uri, HttpContent form)
        {
            SetValue(SourceProperty, uri);
            Html = null;
            var context = SynchronizationContext.Current;
            context?.OperationStarted();
            Task.Run(async () =>
            {
                string html = null;
                try
                {
#pragma warning disable SYSLIB0014 // the platform's certificate check (the shell trusts the local server's)
                    var handler = new HttpClientHandler { Proxy = WebRequest.DefaultWebProxy, AllowAutoRedirect = false, UseCookies = false,
                        ServerCertificateCustomValidationCallback = (m, c, ch, e) => e == System.Net.Security.SslPolicyErrors.None || ServicePointManager.ServerCertificateValidationCallback?.Invoke(m, c, ch, e) == true };
#pragma warning restore SYSLIB0014
                    using (var http = new HttpClient(handler))
                        for (int hop = 0; html == null && hop < 10; hop++)
                        {
                            HttpResponseMessage r = form == null ? await http.GetAsync(uri) : await http.PostAsync(uri, form);
                            form = null;
                            if (r.Headers.Location != null) uri = new Uri(uri, r.Headers.Location);
                            else html = await r.Content.ReadAsStringAsync();
                        }
                }
                catch (Exception) { }
                Dispatcher.BeginInvoke(() =>
                {
                    SetValue(SourceProperty, uri);
                    Html = html;
                    if (html == null) return;
                    var e = new NavigationEventArgs(null, uri);
                    Navigated?.Invoke(this, e);
                    LoadCompleted?.Invoke(this, e);
                });
                context?.OperationCompleted();
            });
        }

        /// <summary>The user types the values into the page's form (its text and password fields in order) and sends it.</summary>
        internal void FillForm(string[] values)
        {
            Match form = Regex.Match(Html ?? "", "<form[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!form.Success) throw new ArgumentException("the page has no form");
            var fields = new List<KeyValuePair<string, string>>();
            int next = 0;
            foreach (Match input in Regex.Matches(form.Groups[2].Value, "<input([^>]*)>", RegexOptions.IgnoreCase))
            {
                string attrs = input.Groups[1].Value;
                string Attr(string n) { Match m = Regex.Match(attrs, n + "=\"([^\"]*)\"", RegexOptions.IgnoreCase); return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null; }
                string type = Attr("type") ?? "text", name = Attr("name");
                if (name == null || type == "submit") continue;
                fields.Add(new KeyValuePair<string, string>(name, type == "text" || type == "password" ? (next < values.Length ? values[next++] : "") : Attr("value") ?? ""));
            }
            Load(new Uri(Source, WebUtility.HtmlDecode(form.Groups[1].Value)), new FormUrlEncodedContent(fields));
        }
    }
}
