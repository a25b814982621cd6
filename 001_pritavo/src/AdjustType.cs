/*
 * Numbers the image adjustment kinds from zero in declared order, so saturation is zero.
 */
using System.Windows;

namespace pritavo
{
    public enum AdjustType
    {        
        TYPE_SATURATION = 0,     // 饱和度
        TYPE_BRIGHTNESS,         // 明度
        TYPE_CONTRAST,           // 对比度
        TYPE_SHARP,              // 清晰度     
        TYPE_INTELLIGENCELIGHT,  // 智能光圈
    }    
}
