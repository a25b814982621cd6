/*
 * Names the three top-level functions, with beautify numbered zero.
 */
using System.Windows;

namespace pritavo
{
    public enum BigFunctionType
    {
        TYPE_BEAUTIFY = 0,    // 美化
        TYPE_PUZZLE,          // 拼图
        TYPE_BEAUTIFYFACE,    // 美拍（自拍）
    }
}
