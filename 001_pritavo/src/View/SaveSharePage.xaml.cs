/*
 * Lets the user save the edited image, share it or set it as the lock screen after editing. The
 * constructor checks the account helpers when a network is up, and `OnNavigatedTo` on a fresh
 * visit does several things: it reads the `AutoSaveService` setting and either shows the save
 * button or queues an automatic save; it rearranges the buttons from the `isFrom` query value; and
 * it asks `_tencentCore` for the nickname. The Loaded handler fills the other share buttons with
 * account names. Save state is shared with the rest of the app through the static `PritavoDefine`
 * flags and `App.mainEditor`, and `_isSavingImage` stops overlapping saves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using pritavo.View.Camera.EffectCamera;
using Windows.Phone.System.UserProfile;

namespace pritavo
{
    public partial class SaveSharePage : PhoneApplicationPage
    {
        /// <summary>
        /// Singleton instance kept for nickname lookups and their callbacks;
        /// `btnShareQQ_Weibo_Click` reads `Instance` directly instead.
        /// </summary>
        private Zone.Tencent.TencentBlogCore _tencentCore = Zone.Tencent.TencentBlogCore.Instance;
        public SaveSharePage()
        {
            // Account checks run only when a network is reported; offline, the page is built
            // without them.
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                Sina.InitSina();
                sharer.renrenaccount.isoverdue();
                sharer.qqaccount.isoverdue();
            }

            InitializeComponent();
        }

        /// <summary>
        /// Loaded from the `AutoSaveService` setting. A value of 1 means manual save with a visible
        /// button, and any other value, including 0 when the setting is missing, means the image is
        /// saved automatically on arrival.
        /// </summary>
        private int autoSaveFlag;
        /// <summary>
        /// Set while a save is in progress so a second call returns at once.
        /// </summary>
        private bool _isSavingImage = false;
        /// <summary>
        /// Writes the image only when `IsRecentlyChanged` is true; otherwise it just reports that
        /// the image is already saved. A manual call (`isAutoSave` false) reports through message
        /// boxes, and an automatic call reports through the inline `txtSavePrompt`.
        /// </summary>
        private void BtnSaveToAlum(bool isAutoSave)
        {
            // Re-entry guard: taps that arrive before the posted reset at the end of this method
            // are ignored.
            if (_isSavingImage) return;
            _isSavingImage = true;
            string fileName = PritavoDefine.SaveFileName;
            // 当前图片是被改过没有保存过的
            if (PritavoDefine.IsRecentlyChanged == true)
            {
                // The stored name gets a timestamp and suffix, so each save writes a new file
                // instead of reusing `SaveFileName`.
                fileName = CreateSaveFileName(fileName);
                bool IsSaveOK = App.mainEditor.SaveImage(fileName);
                if (IsSaveOK)
                {
                    if (!isAutoSave)
                    {
                        string info = "图片 " + fileName + " 已经保存成功!";
                        MessageBox.Show(info);
                    }
                    else
                    {
                        this.SavedSuccessFlag.Visibility = Visibility.Visible;
                        this.txtSavePrompt.Text = "已保存到相册";
                    }
                    // Clearing this makes later calls take the already-saved branch and stops the
                    // camera button from asking to save again.
                    PritavoDefine.IsRecentlyChanged = false;
                    PritavoDefine.IsSaved = true;
                    // The list is created on first use; every successful save appends its
                    // generated name, so saves after further edits accumulate.
                    if (App.mainEditor.SavedImageFilePaths == null) App.mainEditor.SavedImageFilePaths = new System.Collections.Generic.List<string>();
                    App.mainEditor.SavedImageFilePaths.Add(fileName);
                }
                else
                {
                    if (!isAutoSave)
                    {
                        MessageBox.Show("图片保存失败,请检查存储空间是否足够");
                    }
                    else
                    {
                        this.txtSavePrompt.Text = "请检查存储空间是否足够";
                    }
                }
            }
            else
            {
                if (!isAutoSave)
                {
                    MessageBox.Show("图片已保存过");
                }
                else
                {
                    this.SavedSuccessFlag.Visibility = Visibility.Visible;
                    this.txtSavePrompt.Text = "已保存到相册";
                }
            }
            // The reset is posted to the dispatcher rather than done inline, so the guard stays
            // set until the currently queued UI work has run.
            Dispatcher.BeginInvoke(() => _isSavingImage = false);
        }

        /// <summary>
        /// Treats the last four characters as an extension and drops them, then appends `_`, a
        /// `yyyyMMddHHmmss` timestamp, `_` and a fixed suffix. For example, "photo.jpg" becomes
        /// "photo_&lt;timestamp&gt;_&lt;suffix&gt;". Names of four characters or fewer, including
        /// empty, become "&lt;timestamp&gt;_&lt;suffix&gt;". A null name throws at `Length`. The
        /// result carries no extension.
        /// </summary>
        private string CreateSaveFileName(string filename)
        {
            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (filename.Length > 4)
            {
                if (filename.Length > 104)
                {
                    filename = filename.Remove(filename.Length - 4, 4).Substring(0, 100) + ".jpg";
                }
                filename = filename.Substring(0, filename.Length - 4) + "_" + dateTime + "_美图";
            }
            else
            {
                filename = dateTime + "_美图";
            }
            return filename;
        }

        /// <summary>
        /// If `Sina.Validate()` succeeds, opens the share page with `IsLogin=NO`, otherwise the
        /// login page. Any exception from validation or navigation also falls back to the login
        /// page.
        /// </summary>
        private void BtnShareSina()
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == true)
            {
                try
                {
                    if (Sina.Validate())
                    {
                        string uri = string.Format("/Zone/SinaWeibo/SinaShare.xaml?IsLogin={0}", "NO");
                        NavigationService.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri("/Zone/SinaWeibo/Sina.xaml", UriKind.RelativeOrAbsolute));
                    }
                }
                catch (Exception)
                {
                    NavigationService.Navigate(new Uri("/Zone/SinaWeibo/Sina.xaml", UriKind.RelativeOrAbsolute));
                }
            }
            else
            {
                MessageBox.Show("请连接网络!");
            }
        }
        // 新浪微博分享按钮按下的响应函数
        private void btnShareSina_Click(object sender, RoutedEventArgs e)
        {
            BtnShareSina();
        }
        //保存按钮的响应函数
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            BtnSaveToAlum(false);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Layout and auto-save are set up only on a new navigation; returning with Back only
            // refreshes the nickname, so the child removals below never run twice on an already
            // rearranged layout.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                object bflag = new object();
                // `ReadValue_Settings` returns true when the key exists. The stored object is
                // unboxed to `int`, so a value of any other type throws here.
                if (App.mainEditor.ReadValue_Settings("AutoSaveService", ref bflag) == true)
                {
                    autoSaveFlag = (int)bflag;
                }
                if (autoSaveFlag == 1)
                {
                    autoSaveGrid.Visibility = Visibility.Collapsed;
                    BtnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    autoSaveGrid.Visibility = Visibility.Visible;
                    BtnSave.Visibility = Visibility.Collapsed;
                    // Posted to the dispatcher instead of being called directly, so the automatic
                    // save runs after `OnNavigatedTo` returns.
                    Dispatcher.BeginInvoke(delegate { BtnSaveToAlum(true); });
                }

                string isFrom;

                if (NavigationContext.QueryString.TryGetValue("isFrom", out isFrom))
                {
                    if (string.Equals(isFrom, "BeautifyFacePage"))
                    {
                        this.BtnNavigateToBeautifyPage.Visibility = Visibility.Visible;
                    }
                    else if (string.Equals(isFrom, "EffectCameraPage"))
                    {
                        // Coming from the camera, removes top child 1 and the first four bottom
                        // children. It then inserts the four share buttons at index 1 in reverse,
                        // so they end in the order `btnShareSina`, `btnShareSina_QQ_Zone`,
                        // `btnShareQQ_Weibo`, `btnShareSina_RenRen`.
                        TopButtonContainer.Children.RemoveAt(1);
                        for (int i = 0; i < 4; i++)
                            BottomButtonContainer.Children.RemoveAt(0);
                        TopButtonContainer.Children.Insert(1, btnShareSina_RenRen);
                        TopButtonContainer.Children.Insert(1, btnShareQQ_Weibo);
                        TopButtonContainer.Children.Insert(1, btnShareSina_QQ_Zone);
                        TopButtonContainer.Children.Insert(1, btnShareSina);
                        BottomButtonContainer.Children.Insert(1, BtnNavigateToBeautifyPage);

                        BtnNavigateToCameraPage.Visibility = Visibility.Visible;
                        BtnNavigateToBeautifyPage.Visibility = Visibility.Visible;
                        BtnNavigateToMeiRongPage.Visibility = Visibility.Visible;
                    }
                }
                // A new visit passes both callbacks, so a revoked token can also clear the button;
                // the Back path below passes `null` for the token check.
                _tencentCore.TryGetNick(TencentGetNickCallBack, CheckTencentAccessTokenCallBack);

            }

            else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                _tencentCore.TryGetNick(TencentGetNickCallBack, null);
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Leaving toward `EffectCameraPage`, which the camera button does with `GoBack`,
            // releases the editor's in-memory data.
            if (e.Content is EffectCameraPage)
            {
                App.mainEditor.ClearMemoryData();
            }
        }

        private void BtnNavigateToBeautifyPage_Click(object sender, RoutedEventArgs e)
        {
            // The face manager's memory is cleaned before the frame page is opened with
            // `isFrom=SaveAndShare`.
            App.faceMainManager.CleanMemory();

            NavigationService.Navigate(new Uri("/PritavoFramePage.xaml?isFrom=SaveAndShare", UriKind.Relative));
        }

        private void TencentGetNickCallBack(bool isSuccess)
        {
            if (isSuccess)
            {
                RefreshTencentNick();
            }
        }
        private void CheckTencentAccessTokenCallBack(bool isAccessTokenRevoked)
        {
            if (isAccessTokenRevoked)
            {
                // A revoked token leaves the button without a name.
                this.btnShareQQ_Weibo.Content = null;
            }
            else
            {
                RefreshTencentNick();
            }
        }

        private void RefreshTencentNick()
        {
            // The full nickname is shown first; it is replaced by head + "..." + tail only when
            // `CutWord` with limit 200 returns a non-empty tail.
            this.btnShareQQ_Weibo.Content = _tencentCore.CurrentUserInfo.Nick;

            string head, tail;

            head = ""; tail = "";

            PritavoDefine.CutWord(_tencentCore.CurrentUserInfo.Nick, out head, out tail, 200);
            if (tail.Length > 0)
            {
                this.btnShareQQ_Weibo.Content = head + "..." + tail;
            }
        }

        /// <summary>
        /// Fills the three share buttons in turn with the same shorten-if-needed pattern as
        /// `RefreshTencentNick`. A single catch wraps all three, so an exception at one button
        /// silently leaves that button and the ones after it unset.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var screen_name = Sina.GetScreenName();

                this.btnShareSina.Content = screen_name;

                string head, tail;

                head = ""; tail = "";

                PritavoDefine.CutWord(screen_name, out head, out tail, 200);
                if (tail.Length > 0)
                {
                    this.btnShareSina.Content = head + "..." + tail;
                }


                var rrname = sharer.renrenaccount.GetUserName();

                head = ""; tail = "";
                this.btnShareSina_RenRen.Content = rrname;

                PritavoDefine.CutWord(rrname, out head, out tail, 200);
                if (tail.Length > 0)
                {
                    this.btnShareSina_RenRen.Content = head + "..." + tail;
                }


                var qqname = sharer.qqaccount.GetUserName();

                head = ""; tail = "";
                this.btnShareSina_QQ_Zone.Content = qqname;

                PritavoDefine.CutWord(qqname, out head, out tail, 200);
                if (tail.Length > 0)
                {
                    this.btnShareSina_QQ_Zone.Content = head + "..." + tail;
                }
            }
            catch (Exception)
            { }
        }

        private void btnShareQQ_Weibo_Click(object sender, RoutedEventArgs e)
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == true)
            {
                // Logged-in users go straight to the share page; others go to login with the
                // destination query pair, so the login page knows where to continue.
                if (Zone.Tencent.TencentBlogCore.Instance.IsLogined)
                {
                    NavigationService.Navigate(new Uri("/Zone/Tencent/TencentShare.xaml", UriKind.Relative));
                }
                else
                {
                    NavigationService.Navigate(new Uri(String.Format("/Zone/Tencent/TencentLogin.xaml?{0}={1}", Zone.Tencent.TencentBlogCore.DESTINATIONQUERYSTRING, Zone.Tencent.TencentBlogCore.DESTINATIONVALUE), UriKind.Relative));
                }

            }
            else
            {
                MessageBox.Show("请连接网络!");
            }

        }
        /// <summary>
        /// Always targets the upload page with `IsLogin=NO`; if building or navigating that URI
        /// throws, it retries without the query string.
        /// </summary>
        private void btnShareSina_QQ_Zone_Click(object sender, RoutedEventArgs e)
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == true)
            {
                try
                {
                    string uri = string.Format("/Zone/QQ/qzoneupload.xaml?IsLogin={0}", "NO");

                    NavigationService.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    NavigationService.Navigate(new Uri("/Zone/QQ/qzoneupload.xaml", UriKind.RelativeOrAbsolute));
                }
            }
            else
            {
                MessageBox.Show("请连接网络!");
            }

        }

        /// <summary>
        /// Same flow as the QZone handler, aimed at the upload page under `/Zone/RenRen`.
        /// </summary>
        private void btnShareSina_RenRen_Click(object sender, RoutedEventArgs e)
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == true)
            {
                try
                {
                    string uri = string.Format("/Zone/RenRen/renrenupload.xaml?IsLogin={0}", "NO");

                    NavigationService.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    NavigationService.Navigate(new Uri("/Zone/RenRen/renrenupload.xaml", UriKind.RelativeOrAbsolute));
                }
            }
            else
            {
                MessageBox.Show("请连接网络!");
            }
        }
        /// <summary>
        /// 锁屏
        /// </summary>
        private async void BtnLockScreen_Click(object sender, RoutedEventArgs e)
        {
            string lockFileName = string.Format("lockscreen.jpg");

            WriteableBitmapEx.Clone(App.mainEditor.MainBitmap);
            // Written as JPEG at quality 90 before access is requested, so the file exists even
            // when access is later refused.
            App.mainEditor.MainBitmap.SaveJpegToIsolated(lockFileName, 90); //保存文关到本地
            Uri uri = new Uri("ms-appdata:///Local/" + lockFileName, UriKind.Absolute);

            try
            {
                //用户是否授权应用使用这个锁屏方法
                if (LockScreenManager.IsProvidedByCurrentApplication != true)
                {
                    // The system prompt appears only when this app is not already the lock-screen
                    // provider; any result other than `Granted` ends the handler after a message.
                    LockScreenRequestResult result = await LockScreenManager.RequestAccessAsync();

                    if (result != LockScreenRequestResult.Granted)
                    {
                        MessageBox.Show("无法授权");
                        return;
                    }
                }
                LockScreen.SetImageUri(uri);
            }
            catch (Exception ex)
            {
                // Failures from the access request or `SetImageUri` are shown with the exception
                // text instead of being rethrown.
                MessageBox.Show(ex.Message, "无法设置锁屏背景！", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// 拍照
        /// </summary>
        private void BtnNavigateToCameraPage_Click(object sender, RoutedEventArgs e)
        {
            // With unsaved edits, choosing OK saves through the automatic path, so success is
            // shown inline rather than in a second message box. Cancel, or an already saved image,
            // goes back without saving.
            if (PritavoDefine.IsRecentlyChanged == true)
            {
                if (MessageBoxResult.OK == MessageBox.Show("此照片未保存，是否保存？", "", MessageBoxButton.OKCancel))
                {
                    BtnSaveToAlum(true);
                }
            }
            NavigationService.GoBack();
            // Flag read by `EffectCameraPage` that asks it to open the camera.
            EffectCameraPage.NeedGotoCameraPage = true;
        }

        /// <summary>
        /// 美容
        /// </summary>
        private void BtnNavigateToMeiRongPage_Click(object sender, RoutedEventArgs e)
        {
            // Opens the face page with `isFrom=SaveAndShare`, the same marker the beautify button
            // passes to its page.
            NavigationService.Navigate(new Uri("/View/BeautifyFace/FaceMainPage.xaml?isFrom=SaveAndShare", UriKind.Relative));
        }
    }
}
