// Stand-in for Silverlight's navigation (phone platform stand-in): Page, Frame, NavigationService and
// the phone's PhoneApplicationPage/PhoneApplicationFrame. A URI names a .xaml embedded in the app;
// its x:Class is the page created. Navigation runs through the dispatcher, as on the phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace System.Windows.Controls
{
    public partial class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public partial class Frame : ContentControl
    {
        internal readonly Stack<JournalEntry> backStack = new Stack<JournalEntry>();
        readonly NavigationService service;

        public Frame() { service = new NavigationService(this); }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }
        public Uri Source { get { return CurrentSource; } set { Navigate(value); } }
        public bool CanGoBack { get { return backStack.Count > 0; } }
        public IEnumerable<JournalEntry> BackStack { get { return backStack; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back when CanGoBack is false.");
            JournalEntry entry = backStack.Peek();
            Dispatcher.BeginInvoke(() => Go(entry.Source, NavigationMode.Back, entry));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0) return null;
            JournalEntry e = backStack.Pop();
            (e.Page as PhoneApplicationPage)?.RaiseRemovedFromJournal(new JournalEntryRemovedEventArgs(e));
            return e;
        }

        void Go(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            Navigating?.Invoke(this, navigating);
            Page old = Content as Page;
            if (!navigating.Cancel) old?.RaiseNavigatingFrom(navigating);
            if (navigating.Cancel) return;
            Page page;
            if (entry != null) page = entry.Page;
            else
            {
                try { page = (Page)Activator.CreateInstance(PageType(uri)); }
                catch (Exception x)
                {
                    Exception cause = x is Reflection.TargetInvocationException t ? t.InnerException : x;
                    var failed = new NavigationFailedEventArgs(uri, cause);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) throw cause;
                    return;
                }
            }
            if (mode == NavigationMode.Back && backStack.Count > 0 && backStack.Peek() == entry) backStack.Pop();
            var args = new NavigationEventArgs(page, uri) { NavigationMode = mode };
            if (old != null)
            {
                old.RaiseNavigatedFrom(args);
                old.RaiseUnloaded();
                if (mode == NavigationMode.New) backStack.Push(new JournalEntry(CurrentSource) { Page = old });
            }
            Content = page;
            CurrentSource = uri;
            page.NavigationService = service;
            page.NavigationContext = new NavigationContext(ParseQuery(uri));
            Navigated?.Invoke(this, args);
            page.RaiseNavigatedTo(args);
            // Layout here is always 480 by 800, whatever the page's Orientation or
            // SupportedOrientations, while the phone lays out a landscape page at 800 by 480.
            Layout.LayoutManager.Arrange(this, 480, 800);
            page.RaiseLoaded();
        }

        /// <summary>The app is covered (a chooser, the Start key): the page is left for outside the app.</summary>
        internal void Suspend()
        {
            (Content as Page)?.RaiseNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/")) { NavigationMode = NavigationMode.New });
        }

        /// <summary>The app comes back: its page is navigated to again.</summary>
        internal void Resume()
        {
            if (Content is Page p) p.RaiseNavigatedTo(new NavigationEventArgs(p, CurrentSource) { NavigationMode = NavigationMode.Back });
        }

        /// <summary>The hardware Back key: the page may cancel it, else the frame goes back, else the app closes (true).</summary>
        internal bool PressBackKey()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.RaiseBackKeyPress(e);
            if (e.Cancel) return false;
            if (CanGoBack) { GoBack(); return false; }
            return true;
        }

        static Dictionary<string, string> ParseQuery(Uri uri)
        {
            var q = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int i = s.IndexOf('?');
            if (i < 0) return q;
            foreach (string pair in s.Substring(i + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                q[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return q;
        }

        /// <summary>The page class named by the x:Class of the .xaml at the URI's path (or the page class of the file's name).</summary>
        internal static Type PageType(Uri uri)
        {
            string xaml = Application.ReadText(uri) ?? throw new InvalidOperationException("No XAML was found at the location '" + uri.OriginalString.Split('?')[0] + "'.");
            var asm = Application.AppAssembly;
            Match m = Regex.Match(xaml, "x:Class=\"([^\"]+)\"");
            if (m.Success) return asm.GetType(m.Groups[1].Value, true);
            string name = Path.GetFileNameWithoutExtension(uri.OriginalString.Split('?')[0]);
            return asm.GetTypes().First(t => t.Name == name && typeof(Page).IsAssignableFrom(t));
        }
    }
}

namespace System.Windows.Navigation
{
    public sealed partial class NavigationService
    {
        readonly Frame frame;
        internal NavigationService(Frame frame) { this.frame = frame; }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public IEnumerable<JournalEntry> BackStack { get { return frame.BackStack; } }
        public Uri CurrentSource { get { return frame.CurrentSource; } }
        public Uri Source { get { return frame.Source; } set { frame.Source = value; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
        public JournalEntry RemoveBackEntry() { return frame.RemoveBackEntry(); }
    }

    public partial class JournalEntry
    {
        internal Page Page { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public partial class PhoneApplicationPage : Page
    {
        public Shell.IApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnRemovedFromJournal(JournalEntryRemovedEventArgs e) { }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
            OnBackKeyPress(e);
        }

        internal void RaiseRemovedFromJournal(JournalEntryRemovedEventArgs e) { OnRemovedFromJournal(e); }
    }

    public partial class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame() { Current = this; }

        /// <summary>The app's frame, the one the phone navigates (the last created).</summary>
        internal static PhoneApplicationFrame Current { get; private set; }
    }
}
