using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using ShellPhone = PhoneShell.Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritavoTests
{
    public class AppStartTests
    {
        internal static ShellPhone StartApp(string deepLink = null)
        {
            var phone = new ShellPhone { Out = new StringWriter() };
            phone.Start(deepLink);
            return phone;
        }

        [Fact]
        public void StartsOnTheHomePageAndATapNavigates()
        {
            ShellPhone phone = StartApp();
            Assert.IsType<pritavo.MainPage>(phone.Page);

            phone.Tap("BtnHelp");
            Assert.IsType<pritavo.HelpPage>(phone.Page);
            Assert.True(phone.Frame.CanGoBack);

            phone.Back();
            Assert.IsType<pritavo.MainPage>(phone.Page);
            phone.Back();
            Assert.True(phone.Closed);
        }

        [Fact]
        public void APageThatFailsToNavigateBringsTheUserHome()
        {
            ShellPhone phone = StartApp();
            phone.Run(() => phone.Frame.Navigate(new System.Uri("/NoSuchPage.xaml", System.UriKind.Relative)));
            Assert.IsType<pritavo.MainPage>(phone.Page);
            Assert.Contains("navigated: /MainPage.xaml (New)", phone.Out.ToString().Split('\n').Skip(1).Select(l => l.Trim()));
        }

        [Fact]
        public void TheHomePageRoutesTheLockScreenSettingsEntry()
        {
            ShellPhone phone = StartApp();
            phone.Run(() => phone.Frame.Navigate(new System.Uri("/MainPage.xaml?WallpaperSettings=1", System.UriKind.Relative)));
            Assert.IsType<pritavo.LockScreenSettingPage>(phone.Page);
        }

        [Fact]
        public void ThePhotoViewersEditLinkOpensItsPictureInTheEditor()
        {
            Directory.CreateDirectory(PhoneStandIn.Pictures.Folder);
            using (var f = File.Create(Path.Combine(PhoneStandIn.Pictures.Folder, "viewer.jpg")))
                new WriteableBitmap(300, 200).SaveJpeg(f, 300, 200, 0, 90);
            ShellPhone phone = StartApp("/MainPage.xaml?Action=EditPhotoContent&FileId=viewer.jpg");
            Assert.IsType<pritavo.PritavoFramePage>(phone.Page);
            Assert.Equal(300, pritavo.App.mainEditor.MainBitmap.PixelWidth);
            Assert.Equal("viewer.jpg", pritavo.PritavoDefine.SaveFileName);
            Assert.True(pritavo.PritavoDefine.IsSaved);
        }
    }
}
