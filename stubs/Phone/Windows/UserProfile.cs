// Stand-in for WinRT's Windows.Phone.System.UserProfile lock screen API (LockScreen, LockScreenManager)
// (phone platform stand-in): the user grants the request; only the provider app reads or sets the image, which is kept and recorded
// for the shell to print.
using System;
using Windows.Foundation;

namespace Windows.Phone.System.UserProfile
{
    public enum LockScreenRequestResult { Denied, Granted }

    public static partial class LockScreenManager
    {
        public static bool IsProvidedByCurrentApplication { get; internal set; }

        public static IAsyncOperation<LockScreenRequestResult> RequestAccessAsync()
        {
            IsProvidedByCurrentApplication = true;
            return AsyncTask<LockScreenRequestResult>.Done(LockScreenRequestResult.Granted);
        }
    }

    public static partial class LockScreen
    {
        static Uri imageUri = new Uri("ms-appx:///DefaultLockScreen.jpg");

        public static Uri GetImageUri()
        {
            if (!LockScreenManager.IsProvidedByCurrentApplication) throw new UnauthorizedAccessException("The app is not the lock screen provider.");
            return imageUri;
        }

        public static void SetImageUri(Uri uri)
        {
            if (!LockScreenManager.IsProvidedByCurrentApplication) throw new InvalidOperationException("The app is not the lock screen provider.");
            imageUri = uri;
            PhoneStandIn.Tasks.Record("LockScreen.SetImageUri " + uri);
        }
    }
}
