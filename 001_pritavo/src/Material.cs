namespace pritavo
{
    /// <summary>
    /// 为了方便按ID查找所有素材，所有分类的素材项均会转化为Material类型
    /// </summary>
    public class Material
    {
        /// <summary>
        /// 当前这个素材的ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 当前这个素材的所属分类ID
        /// </summary>
        public string MaterialCategoryID { get; set; }
        /// <summary>
        /// 该项素材的缩略图地址
        /// </summary>
        public string ThumbnailPath { get; set; }
        /// <summary>
        /// 解压后边框贴纸文件地址
        /// </summary>
        public string MTXBK { get; set; }
        /// <summary>
        /// 解压后背景效果文件地址
        /// </summary>
        public string JPG { get; set; }
        /// <summary>
        /// 解压后会话气泡文件地址
        /// </summary>
        public string MTQP { get; set; }
        /// <summary>
        /// 解压后拼图边框文件地址
        /// </summary>
        public string PTBJ { get; set; }
        /// <summary>
        /// 记录素材是否处于未下载（0），正在下载（1），已下载(2)状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 配置文件项
        /// </summary>
        public string ConfigText { get; set; }
        /// <summary>
        /// 配置文件项,是否是横板
        /// </summary>
        public int ConfigType { get; set; }
    }
}
