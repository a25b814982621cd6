/*
 * Holds app-wide state and helpers: the save flags and save file name shared between pages, the
 * image size kept in isolated storage settings, and the screen resolution derived from the host
 * scale factor. It also has file-name and text-width utilities plus app, system and device
 * information. The static flags live only for the process, while ImageSize reads or writes
 * application settings on every access.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Info;

namespace pritavo
{
    /// <summary>
    /// 全局状态与公用方法
    /// </summary>
    public static class PritavoDefine
    {
        /// <summary>
        /// 当前图片已保存
        /// </summary>
        public static bool IsSaved { get; set; }
        /// <summary>
        /// 当前图片最近有改动
        /// </summary>
        public static bool IsRecentlyChanged { get; set; }
        /// <summary>
        /// 打开的原图已在相册中
        /// </summary>
        public static bool IsOriginalImageSaved { get; set; }
        /// <summary>
        /// 保存文件名
        /// </summary>
        public static string SaveFileName { get; set; }

        /// <summary>
        /// 图片最大边长（画质设置：640、1248、1536），保存在设置中
        /// </summary>
        public static int ImageSize
        {
            get
            {
                int size;
                // Falls back to 1248 when no value has been stored.
                return IsolatedStorageSettings.ApplicationSettings.TryGetValue("ImageSize", out size) ? size : 1248;
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["ImageSize"] = value;
                // Save writes the setting to storage at once instead of waiting for the app to
                // close.
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        /// <summary>
        /// 屏幕分辨率（按缩放比例）
        /// </summary>
        public static Resolutions CurrentResolution
        {
            get
            {
                // Scale factor 160 maps to WXGA and 150 to HD720p. Any other value, including 100,
                // maps to WVGA.
                switch (Application.Current.Host.Content.ScaleFactor)
                {
                    case 160: return Resolutions.WXGA;
                    case 150: return Resolutions.HD720p;
                    default: return Resolutions.WVGA;
                }
            }
        }

        public static int CurrentResolutionWidth
        {
            // WVGA gives 480, WXGA 768 and HD720p 720.
            get { return CurrentResolution == Resolutions.WVGA ? 480 : CurrentResolution == Resolutions.WXGA ? 768 : 720; }
        }

        public static int CurrentResolutionHeight
        {
            // WXGA and HD720p are both 1280 high.
            get { return CurrentResolution == Resolutions.WVGA ? 800 : 1280; }
        }

        public static double ScreenWidth { get { return Application.Current.Host.Content.ActualWidth; } }
        public static double ScreenHeight { get { return Application.Current.Host.Content.ActualHeight; } }

        /// <summary>
        /// 由选择器返回的路径取文件名
        /// </summary>
        public static string GetFileNameFromPath(string path)
        {
            // LastIndexOfAny returns -1 when there is no separator, so the whole string comes
            // back. "a\b/c.jpg" yields "c.jpg".
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// 文字宽度超过 maxWidth（像素）时截成首尾两段，由调用者以"..."连接；不超过时 tail 为空
        /// </summary>
        public static void CutWord(string text, out string head, out string tail, int maxWidth)
        {
            head = text ?? "";
            tail = "";
            // A null text is treated as empty. Text that already fits is returned whole with an
            // empty tail.
            if (TextWidth(head) <= maxWidth) return;
            string all = head;
            // Tries keeping n characters, from one fewer than the text length down to zero, with
            // the extra one going to the head. For "abcdef" and n=5, head is "abc" and tail is
            // "ef". If nothing fits, the loop ends at n=0 with both parts empty.
            for (int n = all.Length - 1; n >= 0; n--)
            {
                head = all.Substring(0, (n + 1) / 2);
                tail = all.Substring(all.Length - n / 2);
                if (TextWidth(head + "..." + tail) <= maxWidth) return;
            }
        }

        private static double TextWidth(string text)
        {
            var tb = new System.Windows.Controls.TextBlock { Text = text };
            // Measuring with unlimited space gives the unwrapped width in the TextBlock's default
            // font, which may differ from the font of the control that shows the text.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return tb.DesiredSize.Width;
        }

        /// <summary>
        /// 应用版本号（清单 WMAppManifest.xml 中的 Version）
        /// </summary>
        public static string GetVesion()
        {
            var info = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative));
            // Reads the Version attribute of the App element in the manifest packaged with the
            // app.
            return XDocument.Load(info.Stream).Root.Element("App").Attribute("Version").Value;
        }

        /// <summary>
        /// 系统版本
        /// </summary>
        public static string GetSystemVersion()
        {
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// 应用可用内存上限（字节）
        /// </summary>
        public static long ApplicationMemoryUsageLimit()
        {
            return DeviceStatus.ApplicationMemoryUsageLimit;
        }

        public static string DeviceName()
        {
            return DeviceStatus.DeviceName;
        }

        public static string DeviceManufacturer()
        {
            return DeviceStatus.DeviceManufacturer;
        }

        /// <summary>
        /// 设备信息：厂商 机型
        /// </summary>
        public static string GetDeviceInfo()
        {
            // Manufacturer and model are joined by a single space.
            return DeviceManufacturer() + " " + DeviceName();
        }
    }
}
