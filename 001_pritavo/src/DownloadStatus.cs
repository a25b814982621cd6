/*
 * Download state of a material, with numeric values kept equal to Material.Status.
 */
namespace pritavo
{
    /// <summary>
    /// 素材下载状态，与Material.Status的取值一致：未下载（0），正在下载（1），已下载(2)
    /// </summary>
    public enum DownloadStatus
    {
        NotDownloaded = 0,
        Downloading = 1,
        Finished = 2
    }
}
