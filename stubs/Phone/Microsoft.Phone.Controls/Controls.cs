// Stand-in for the phone's controls in Microsoft.Phone.Controls (phone platform stand-in): PageOrientation,
// DrawingSurface, Pivot/PivotItem, WebBrowser (page loading: Added/WebBrowserPages.cs), the jump-list converters.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    /// <summary>A Direct3D surface: holds its content provider and manipulation handler; draws nothing.</summary>
    public partial class DrawingSurface : FrameworkElement
    {
        internal object ContentProvider, ManipulationHandler;
        public void SetContentProvider(object contentProvider) { ContentProvider = contentProvider; }
        public void SetManipulationHandler(object manipulationHandler) { ManipulationHandler = manipulationHandler; }
    }

    public partial class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = Reg("Header", typeof(object), typeof(PivotItem));
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    public partial class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs() { }
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; private set; }
    }

    /// <summary>Pages of items, one shown at a time (the selected one); selecting raises LoadedPivotItem, once the pivot is loaded.
    /// A horizontal swipe over a quarter of its width turns to the next or previous item, round.</summary>
    public partial class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty = Reg("Title", typeof(object), typeof(Pivot));
        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        public Pivot()
        {
            SelectionChanged += (s, e) =>
            {
                if (IsLoaded) foreach (var o in e.AddedItems) if (Container(o) is PivotItem p) LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(p));
            };
            Loaded += (s, e) => { if (Container(SelectedItem) is PivotItem p) LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(p)); };
        }

        object Container(object item) { return ItemContainerGenerator.ContainerFromItem(item); }
        protected override DependencyObject GetContainerForItemOverride() { return new PivotItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is PivotItem; }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }

        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (ev != ManipulationCompletedEvent || e.handled || Items.Count == 0) return;
            Point t = ((System.Windows.Input.ManipulationCompletedEventArgs)e).TotalManipulation.Translation;
            if (Math.Abs(t.X) > Math.Abs(t.Y) && Math.Abs(t.X) > ActualWidth / 4) SelectedIndex = (SelectedIndex + (t.X < 0 ? 1 : Items.Count - 1)) % Items.Count;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            var sel = ItemContainerGenerator.ContainerFromIndex(SelectedIndex);
            // the selected item fills the pivot (not stacked under the others)
            foreach (var c in Containers) c.Arrange(c == sel ? new Rect(0, 0, finalSize.Width, finalSize.Height) : new Rect(0, 0, 0, 0));
            return finalSize;
        }
    }

    /// <summary>A web view; Navigate loads the page (Added/WebBrowserPages.cs).</summary>
    public partial class WebBrowser : Control
    {
        public static readonly DependencyProperty SourceProperty = Reg("Source", typeof(Uri), typeof(WebBrowser));
        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { Navigate(value); } }
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NavigationEventArgs> Navigated;

        public void Navigate(Uri uri) { Load(uri, null); }
    }

    public partial class JumpListItemBackgroundConverter : IValueConverter
    {
        public Brush Enabled { get; set; }
        public Brush Disabled { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool has = value != null && !(value is ICollection c && c.Count == 0);
            return has ? Enabled : Disabled;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }

    public partial class JumpListItemForegroundConverter : JumpListItemBackgroundConverter { }
}
