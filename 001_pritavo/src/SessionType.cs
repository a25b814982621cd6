/*
 * Session kinds; None is zero, so it is also the default value.
 */
namespace pritavo.View.Camera
{
    public enum SessionType
    {
        None,
        Home,
        DeepLink
    }
}
