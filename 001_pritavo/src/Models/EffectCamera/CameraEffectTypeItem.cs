/*
 * Adds to CameraProcessBase the EffectType that one effect list entry selects.
 */
using Wp8CameraFilterComp;

namespace pritavo.Models.EffectCamera
{
    public class CameraEffectTypeItem : CameraProcessBase
    {
        /// <summary>
        /// 效果
        /// </summary>
        public EffectType Effect { get; set; }
    }
}
