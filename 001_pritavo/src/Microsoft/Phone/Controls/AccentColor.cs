/*
 * Lists fourteen accent colours by name, numbered in declared order with Blue as zero.
 */
namespace Microsoft.Phone.Controls
{
    public enum AccentColor
    {
        Blue,
        Brown,
        Green,
        Pink,
        Purple,
        Red,
        Teal,
        Lime,
        Magenta,
        Mango,
        NokiaBlue,
        Gray,
        OrangeUK,
        O2Blue
    }
}
