// Stand-in for Microsoft.Phone.Shell's application bar (ApplicationBar, its icon buttons and menu items)
// (phone platform stand-in). The shell lists the page's bar and taps items through RaiseClick.
using System;
using System.Collections;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    /// <summary>The page's bar; in XAML its content (children) go into Buttons, as [ContentProperty("Buttons")] on the phone.</summary>
    public partial class ApplicationBar : IApplicationBar
    {
        readonly ArrayList buttons = new ArrayList(), menuItems = new ArrayList();
        public ApplicationBar() { IsVisible = true; IsMenuEnabled = true; }
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get { return buttons; } }
        public IList MenuItems { get { return menuItems; } }
    }

    public partial class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }
        public bool IsEnabled { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>For the shell: a tap on the item; nothing happens when it is disabled, as on the phone.</summary>
        internal bool RaiseClick()
        {
            if (!IsEnabled) return false;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public partial class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }
}
