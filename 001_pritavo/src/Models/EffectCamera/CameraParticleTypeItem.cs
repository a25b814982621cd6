/*
 * Adds to CameraProcessBase the ParticleType value that one particle list entry selects.
 */
using Wp8CameraFilterComp;

namespace pritavo.Models.EffectCamera
{
    public class CameraParticleTypeItem : CameraProcessBase
    {
        /// <summary>
        /// 粒子枚举
        /// </summary>
        public ParticleType Partical { get; set; }
    }
}
