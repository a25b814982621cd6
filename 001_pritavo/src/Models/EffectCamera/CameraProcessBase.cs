namespace pritavo.Models.EffectCamera
{
    /// <summary>
    /// 相机列表项：名称与示例图
    /// </summary>
    public class CameraProcessBase
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 示例图路径
        /// </summary>
        public string ExampleImagePath { get; set; }
    }
}
