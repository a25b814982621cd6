/*
 * Two theme choices: Light, numbered zero, and Dark, numbered one.
 */
namespace Microsoft.Phone.Controls
{
    public enum Theme
    {
        Light,
        Dark
    }
}
