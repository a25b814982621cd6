using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using UmengSDK;
using System.Windows.Threading;
using pritavo.EditingLayer.BeautifyFace;
using pritavo.View.Camera;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Windows.Resources;
namespace pritavo
{
    public partial class App : Application
    {
        #region 初始化
        private bool phoneApplicationInitialized;
        private bool _isRelaunched;
        /// <summary>
        /// Static so the session type persists across page navigations.
        /// </summary>
        private static View.Camera.SessionType _sessionType = View.Camera.SessionType.None;
        private void Timer_Tick(object sender, EventArgs e)
        {
        }
        public static List<Material> materialList = new List<Material>();
        public static pritavo.EditingLayer.BeautifyFace.FaceMainManager faceMainManager = pritavo.EditingLayer.BeautifyFace.FaceMainManager.GetSingle_Instance();//人脸识别管理类
        public PhoneApplicationFrame RootFrame { get; private set; }
        //主编辑器
        public static MainEditor mainEditor = MainEditor.GetSingle_Instance();
        //从照片选择器跳入本程序标志位
        public static bool IsFromChooserTask = false;
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;
            // Standard Silverlight initialization
            InitializeComponent();
            // Phone-specific initialization
            InitializePhoneApplication();
            ReadSource();
            // Show graphics profiling information while debugging.
            Microsoft.Phone.Controls.ThemeManager.ToDarkTheme();
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters
                Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }
        #endregion
        #region 应用程序事件方法

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Analytics debug output is switched on at every launch, not only under the debugger.
            UmengAnalytics.setDebug(true);
            UmengAnalytics.onLaunching("YOUR_UMENG_APP_KEY");
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Editor state is restored only when the instance was not preserved in memory.
            if (!e.IsApplicationInstancePreserved)
            {
                mainEditor.Application_Activated();
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The chooser flag is passed once and then cleared, so the next deactivation is not
            // treated as coming from the chooser.
            mainEditor.Application_Deactivated(IsFromChooserTask);
            IsFromChooserTask = false;
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

        }
        #endregion
        #region 导航失败处理
        // 导航到该框架的页时出现错误
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
            // Marks the failure handled and goes to the main page instead of ending the app.
            e.Handled = true;
            RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            // Every unhandled exception redirects to the main page and is marked handled, so the
            // app keeps running.
            RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            e.Handled = true;
        }
        #endregion
        #region 初始化框架定义，读取进度条方法
        private void ReadSource()
        {
            // 已下载素材列表存放在程序设置里，程序退出或切到后台时随设置保存
            if (IsolatedStorageSettings.ApplicationSettings.Contains("materialList"))
                materialList = (List<Material>)IsolatedStorageSettings.ApplicationSettings["materialList"];
            else
                IsolatedStorageSettings.ApplicationSettings["materialList"] = materialList;
        }
        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against building the frame twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // Removes itself after the first navigation, once the frame is set as the root visual.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.Navigated += CheckForResetNavigation;
            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            RootFrame.Navigating += RootFrame_Navigating;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // After a reset, a handler is added for the next navigation; it only unsubscribes
            // itself and leaves the back stack as it is.
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            RootFrame.Navigated -= ClearBackStackAfterReset;
        }
        #endregion
        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            //if wp launch from Deep link, AppSessionType=DeepLink
            if (_sessionType == SessionType.None || _sessionType == SessionType.DeepLink)
            {
                // The session type is only set by a New navigation while it is still None or
                // DeepLink.
                if (e.NavigationMode == NavigationMode.New)
                {
                    if (e.Uri.ToString().Contains("DeepLink=true"))
                        _sessionType = SessionType.DeepLink;
                    else if (e.Uri.ToString().Contains("/MainPage.xaml"))
                        _sessionType = SessionType.Home;
                }
            }


            // If the app has received a 'reset' navigation, then we need to check
            // if the last page the user was viewing was a photo chooser.  If so,
            // then we don't want to bother creating the main page since the user
            // will just be navigated back out to the app.
            if (e.NavigationMode == NavigationMode.Reset)
            {
                // A reset marks a relaunch; the next New navigation is handled by the branch
                // below.
                _isRelaunched = true;
            }
            else if (_isRelaunched && e.NavigationMode == NavigationMode.New)
            {
                // The relaunch mark is consumed by the first New navigation.
                _isRelaunched = false;

                if (e.Uri.ToString().Contains("EffectCameraPage"))
                    _sessionType = SessionType.DeepLink;

                else if (e.Uri.ToString().Contains("/MainPage.xaml"))
                    if (_sessionType == SessionType.DeepLink)
                        _sessionType = SessionType.Home;

                string strUri = e.Uri.ToString();
                PhoneApplicationPage currPage = this.RootFrame.Content as PhoneApplicationPage;
                // On relaunch to the main page without these markers, a page already shown (other
                // than lock screen settings) is kept by cancelling.
                if (!strUri.Contains("token") && !strUri.Contains("EditPhotoContent") && !strUri.Contains("WallpaperSettings") && !strUri.Contains("DeepLink=true") && strUri.Contains("MainPage.xaml")) //从第三方获取照片后退出
                {
                    if (currPage != null && !(currPage is LockScreenSettingPage))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if (currPage != null)
                {
                    //拍摄页面下点击返回直接总结束应用
                    if (currPage is View.Camera.EffectCamera.EffectCameraPage && e.Uri.ToString().Contains("EffectCameraPage.xaml"))
                    {
                        // On relaunch to the camera page while it is already shown, the navigation
                        // is cancelled and the session counts as Home.
                        _sessionType = SessionType.Home;
                        e.Cancel = true;
                        return;
                    }
                }
            }

        }
        /// <summary>
        /// Read-only view of the session type for pages.
        /// </summary>
        public static View.Camera.SessionType AppSessionType { get { return _sessionType; } }
        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
