using Microsoft.Phone.Controls;

namespace pritavo.View.Camera.EffectCamera
{
    /// <summary>
    /// 特效相机页面（App 与保存分享页引用）
    /// </summary>
    public partial class EffectCameraPage : PhoneApplicationPage
    {
    }
}
