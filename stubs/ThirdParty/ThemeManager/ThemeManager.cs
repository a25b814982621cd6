// Stand-in for Jeff Wilcox's PhoneThemeManager (Microsoft.Phone.Controls.ThemeManager). Its enums Theme,
// AccentColor and ThemeManagerOverrideOptions are in the app's own tree; ToDarkTheme needs none of them.
namespace Microsoft.Phone.Controls
{
    public static partial class ThemeManager
    {
        /// <summary>Nothing to do: the stand-in's Phone* theme resources are the dark set.</summary>
        public static void ToDarkTheme() { }
    }
}
