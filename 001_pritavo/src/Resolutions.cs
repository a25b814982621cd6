/*
 * Three screen resolution names; the implicit values run zero to two.
 */
namespace pritavo
{
    public enum Resolutions
    {
        WVGA,
        WXGA,
        HD720p
    }
}
