/*
 * Drives the settings, feedback and About pages through the shell and checks what persists or
 * reaches the local test server. A restart is simulated by clearing the cached
 * IsolatedStorageSettings so stored values are read again. Network answers arrive on another
 * thread, so WaitFor polls while letting the UI thread run queued work. Server.Feedback and
 * Server.UpdateJson are static state shared with the server; CheckForUpdate swaps the update file
 * and always restores it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Phone.Controls;
using pritavo;
using ShellPhone = PhoneShell.Phone;
using Server = LocalServer.Server;
using Xunit;

namespace PritavoTests
{
    public class SettingsTests
    {
        static ToggleSwitch LocationSwitch(ShellPhone phone)
        {
            // Opens the location page from the current page and returns its switch.
            phone.Tap("BtnLocalService");
            return (ToggleSwitch)phone.Find("LocalServiceSwitch");
        }

        /// <summary>网络请求的回调回到界面线程之前一直等待</summary>
        static void WaitFor(ShellPhone phone, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Checks every 50 ms for up to 10 s; the empty phone.Run gives the UI thread a turn so
            // queued callbacks can run.
            while (!done() && watch.ElapsedMilliseconds < 10000) { Thread.Sleep(50); phone.Run(() => { }); }
            Assert.True(done(), "no answer in 10 s");
        }

        [Fact]
        public void TheLocationToggleIsKeptAfterARestart()
        {
            ShellPhone phone = AppStartTests.StartApp();
            // The state the switch should have after the tap below.
            bool on = LocationSwitch(phone).IsChecked != true;
            phone.Tap("LocalServiceSwitch");
            phone.Back();
            // The second Back leaves the app, closing it.
            phone.Back();
            Assert.True(phone.Closed);

            // 重启：设置从独立存储重新读入
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            phone = AppStartTests.StartApp();
            ToggleSwitch after = LocationSwitch(phone);
            Assert.Equal(on, after.IsChecked);
            Assert.Equal(on ? "已开启" : "关闭", after.Content);
        }

        [Fact]
        public void FeedbackReachesTheServerWithTheVersionAndTheDeviceInfo()
        {
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnFeedBack");
            // The Guid makes the message unique, so it can be found among all the feedback the
            // server has received.
            string text = "保存后图片变暗 " + Guid.NewGuid().ToString("N");
            phone.Type("textBox2", text);
            phone.Type("textBox3", "me@example.com");
            phone.Tap("发送");
            Assert.Contains("message box: 发送成功！", phone.Out.ToString());
            // The success box and the return to MainPage come before the server has the request,
            // so the server side is waited for below.
            Assert.IsType<MainPage>(phone.Page);

            // The list is locked because the server adds to it from its own thread.
            Func<Dictionary<string, string>> sent = () => { lock (Server.Feedback) return Server.Feedback.FirstOrDefault(f => f["message"].StartsWith(text)); };
            WaitFor(phone, () => sent() != null);
            Dictionary<string, string> got = sent();
            Assert.NotNull(got);
            Assert.Equal("1.0.0.0", got["version"]);
            Assert.Equal("me@example.com", got["contact"]);
            Assert.Equal(Environment.OSVersion.ToString(), got["os"]);
            // The app appends a brace-enclosed block to the message: the device name, the
            // manufacturer, then more fields ending in "MB".
            Assert.StartsWith(text + "{" + PritavoDefine.DeviceName() + ";" + PritavoDefine.DeviceManufacturer() + ";", got["message"]);
            Assert.EndsWith("MB}", got["message"]);
        }

        static ShellPhone CheckForUpdate(string serverVersion)
        {
            // The server's current update file is saved so the finally block can restore it for
            // other tests.
            string json = Path.GetTempFileName(), served = Server.UpdateJson;
            File.WriteAllText(json, "{\"version\":\"" + serverVersion + "\"}");
            Server.UpdateJson = json;
            try
            {
                ShellPhone phone = AppStartTests.StartApp();
                phone.Tap("BtnAbout");
                phone.Tap("btnVersionUpdate");
                // Waits for either outcome: a Marketplace launch for a newer version, or a message
                // box otherwise.
                WaitFor(phone, () => phone.Out.ToString().Contains("Marketplace") || phone.Out.ToString().Contains("message box"));
                return phone;
            }
            finally { Server.UpdateJson = served; File.Delete(json); }
        }

        [Fact]
        public void AboutEmailsTheAppsAddressAndOffersANewerVersionThroughTheMarketplace()
        {
            ShellPhone phone = CheckForUpdate("1.1.0.0");
            Assert.Contains("launched: MarketplaceDetailTask", phone.Out.ToString());
            Assert.DoesNotContain("message box", phone.Out.ToString());

            phone.Tap("btnAppEmail");
            Assert.Contains("launched: EmailComposeTask To=support@photo-studio.example", phone.Out.ToString());
        }

        [Fact]
        public void TheUpdateCheckSaysUpToDateWhenTheServerHasNoNewerVersion()
        {
            // An equal version counts as up to date.
            ShellPhone phone = CheckForUpdate("1.0.0.0");
            Assert.Contains("message box: [没有新版本]", phone.Out.ToString());
            Assert.DoesNotContain("Marketplace", phone.Out.ToString());
        }

        [Fact]
        public void FeedbackThatCannotReachTheServerIsReportedAsNotSent()
        {
            ShellPhone phone = AppStartTests.StartApp();
            phone.Tap("BtnFeedBack");
            phone.Type("textBox2", "保存后图片变暗");
            // The default proxy is process-wide, so the old one is kept and restored in the
            // finally block.
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // 服务器连不上
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9/");
            try
            {
                phone.Tap("发送");
                // Waits for the failure box, which arrives after the request fails.
                WaitFor(phone, () => phone.Out.ToString().Contains("message box"));
            }
            finally { System.Net.WebRequest.DefaultWebProxy = proxy; }
            Assert.Contains("message box: [发送失败] 网络异常", phone.Out.ToString());
            Assert.DoesNotContain("发送成功", phone.Out.ToString());
        }
    }
}
