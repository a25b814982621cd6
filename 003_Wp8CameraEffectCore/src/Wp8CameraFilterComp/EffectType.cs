/*
 * Enumerations that select a camera effect and the preview transforms. EffectType's None leaves
 * the picture as shot, and each other member names one filter. FlipType, RotateType and
 * ParticleType each hold None, and the first two also hold one transform.
 */
namespace Wp8CameraFilterComp
{
    /// <summary>
    /// 相机特效：None 为原图，其余各对应 Wp8CameraEffectCore.Effect 的一个 Effect_Wp8_* 滤镜
    /// </summary>
    public enum EffectType
    {
        /// <summary>
        /// None is the first member, so it is the value (0) an EffectType field or array element
        /// holds before anything is assigned.
        /// </summary>
        None,
        EffectColorLomo,
        EffectColorJiaoPian,
        EffectColorFuGu,
        EffectColorKuAi,
        EffectColor80S,
        EffectColorFanZhuanSe,
        EffectColorABaoSe,
        EffectColorMoRan,
        EffectColorYaoGun,
        EffectColorLiangHong,
        EffectColorNuanYangYang,
        EffectColorYunDuan,
        EffectColorLiuNian,
        EffectColorNingXia,
        EffectColorRiXi,
        EffectColorHuiYi,
        EffectColorYouGe,
        EffectColorLouGuang,
        EffectColorFenHongJiaRen,
        EffectColorPingAnYe,
    }

    /// <summary>
    /// 预览翻转：前置摄像头水平镜像
    /// </summary>
    public enum FlipType { None, Horizontal }

    /// <summary>
    /// 预览旋转：传感器画面顺时针转 90 度成竖屏
    /// </summary>
    public enum RotateType { None, Rotate90 }

    /// <summary>
    /// 粒子效果
    /// </summary>
    public enum ParticleType { None }
}
