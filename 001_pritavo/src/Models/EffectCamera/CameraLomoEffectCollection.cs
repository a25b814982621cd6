/*
 * Builds a fixed, ordered list of Lomo-style effect choices as an ObservableCollection that can
 * back a bound list. Each item pairs a display name, an EffectType value and an example image
 * path. The layout matches the Qingxin list: a no-effect first entry with the shared origin image,
 * then nine effects whose images come from the Lomo folder.
 */
using pritavo.Models.EffectCamera;
using Wp8CameraFilterComp;
using System.Collections.ObjectModel;

namespace pritavo.Models.EffectCamera
{
    /// <summary>
    /// lomo效果类
    /// </summary>
    public class CameraLomoEffectCollection : ObservableCollection<CameraEffectTypeItem>
    {
        #region 构造函数
        /// <summary>
        /// The folder ends in a backslash so file names join directly: "80s.jpg" becomes
        /// \Assets\Effect\Lomo\80s.jpg.
        /// </summary>
        const string EXAMPLEIMAGEDIR = @"\Assets\Effect\Lomo\";

        /// <summary>
        /// Add order is list order, so index 0 is the EffectType.None entry, and moving a call
        /// shifts the indices after it.
        /// </summary>
        public CameraLomoEffectCollection()
        {
            this.Add(new CameraEffectTypeItem()
            {
                Name = "原图",
                Effect = EffectType.None,
                ExampleImagePath = @"\Assets\Effect\origin.jpg"
            });

            // Each entry after the first is built the same way; only the name, the effect value
            // and the file name change.
            this.Add(new CameraEffectTypeItem()
            {
                Name = "经典LOMO",
                Effect = EffectType.EffectColorLomo,
                ExampleImagePath = EXAMPLEIMAGEDIR + "jingdianlomo.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "复古风",
                Effect = EffectType.EffectColorFuGu,
                ExampleImagePath = EXAMPLEIMAGEDIR + "fugu.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "粉红佳人",
                Effect = EffectType.EffectColorFenHongJiaRen,
                ExampleImagePath = EXAMPLEIMAGEDIR + "fenhongjiaren.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "摇滚",
                Effect = EffectType.EffectColorYaoGun,
                ExampleImagePath = EXAMPLEIMAGEDIR + "yaogun.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "胶片",
                Effect = EffectType.EffectColorJiaoPian,
                ExampleImagePath = EXAMPLEIMAGEDIR + "jiaopian.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "漏光",
                Effect = EffectType.EffectColorLouGuang,
                ExampleImagePath = EXAMPLEIMAGEDIR + "louguang.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "80's",
                Effect = EffectType.EffectColor80S,
                ExampleImagePath = EXAMPLEIMAGEDIR + "80s.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "反转色",
                Effect = EffectType.EffectColorFanZhuanSe,
                ExampleImagePath = EXAMPLEIMAGEDIR + "fanzhuangse.jpg"
            });
            this.Add(new CameraEffectTypeItem()
            {
                Name = "苦艾",
                Effect = EffectType.EffectColorKuAi,
                ExampleImagePath = EXAMPLEIMAGEDIR + "kuai.jpg"
            });

        }
        #endregion
    }
}
