// Stand-in for Silverlight's System.Windows.Navigation event arguments and journal types (phone platform stand-in);
// NavigationService itself is with the frame (Navigation/Frame.cs).
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public partial class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get; internal set; } = true;
    }

    public partial class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; internal set; } = true;
    }

    public partial class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public sealed partial class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed partial class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source) { Source = source; }
        public Uri Source { get; private set; }
    }

    public sealed partial class JournalEntryRemovedEventArgs : EventArgs
    {
        internal JournalEntryRemovedEventArgs(JournalEntry entry) { Entry = entry; }
        public JournalEntry Entry { get; private set; }
    }
}
