/*
 * Builds a fixed, ordered list of effect choices, each item pairing a display name, an EffectType
 * value for the filter component and the path of an example image. Because the class is an
 * ObservableCollection, a bound list control can use it as its source directly. The first entry
 * carries EffectType.None and a shared example image. The other ten build their image paths from
 * the Qingxin folder constant.
 */
using pritavo.Models.EffectCamera;
using Wp8CameraFilterComp;
using System.Collections.ObjectModel;

namespace pritavo.Models.EffectCamera
{
    /// <summary>
    /// 清新效果类
    /// </summary>
    public class CamearQingxinEffectCollection : ObservableCollection<CameraEffectTypeItem>
    {
        #region 构造函数
        /// <summary>
        /// The folder ends in a backslash, so file names are appended directly: EXAMPLEIMAGEDIR +
        /// "lianghong.jpg" gives \Assets\Effect\Qingxin\lianghong.jpg.
        /// </summary>
        const string EXAMPLEIMAGEDIR = @"\Assets\Effect\Qingxin\";

        /// <summary>
        /// The order of the Add calls is the order of the list, so index 0 holds the no-effect
        /// entry; moving a call shifts every index after it.
        /// </summary>
        public CamearQingxinEffectCollection()
        {
            // The no-effect entry's image sits outside the Qingxin folder, at the same path the
            // Lomo list uses.
            this.Add(new CameraEffectTypeItem()
            {
                Name = "原图",
                Effect = EffectType.None,
                ExampleImagePath = @"\Assets\Effect\origin.jpg",
            });

            this.Add(new CameraEffectTypeItem()
            {
                Name = "亮红",
                Effect = EffectType.EffectColorLiangHong,
                ExampleImagePath = EXAMPLEIMAGEDIR + "lianghong.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "暖洋洋",
                Effect = EffectType.EffectColorNuanYangYang,
                ExampleImagePath = EXAMPLEIMAGEDIR + "nuanyangyang.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "云端",
                Effect = EffectType.EffectColorYunDuan,
                ExampleImagePath = EXAMPLEIMAGEDIR + "yunduan.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "墨染",
                Effect = EffectType.EffectColorMoRan,
                ExampleImagePath = EXAMPLEIMAGEDIR + "moran.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "阿宝色",
                Effect = EffectType.EffectColorABaoSe,
                ExampleImagePath = EXAMPLEIMAGEDIR + "abaose.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "日系",
                Effect = EffectType.EffectColorRiXi,
                ExampleImagePath = EXAMPLEIMAGEDIR + "rixi.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "流年",
                Effect = EffectType.EffectColorLiuNian,
                ExampleImagePath = EXAMPLEIMAGEDIR + "liunian.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "优格",
                Effect = EffectType.EffectColorYouGe,
                ExampleImagePath = EXAMPLEIMAGEDIR + "youge.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "宁夏",
                Effect = EffectType.EffectColorNingXia,
                ExampleImagePath = EXAMPLEIMAGEDIR + "ningxia.jpg",
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "回忆",
                Effect = EffectType.EffectColorHuiYi,
                ExampleImagePath = EXAMPLEIMAGEDIR + "huiyi.jpg",
            });

        }
        #endregion
    }
}
