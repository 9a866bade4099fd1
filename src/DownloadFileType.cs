/// <summary>
/// 课程下载文件类型（视频文件保存时加 .mp4）
/// </summary>
public enum DownloadFileType
{
    /// <summary>
    /// Explicit values keep stored numbers meaningful if members are reordered.
    /// </summary>
    Video = 0,
    Audio = 1,
    Image = 2,
    Ralvebex = 3,
}
