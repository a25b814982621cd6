/*
 * Three override levels, from None up to tray and application bars.
 */
namespace Microsoft.Phone.Controls
{
    public enum ThemeManagerOverrideOptions
    {
        None,
        SystemTrayColors,
        SystemTrayAndApplicationBars
    }
}
