/// <summary>
/// 待下载的 AssetBundle 文件
/// </summary>
public class DownloadFileInfo
{
    public string url;
    public string savePath;
    public string hash;
    /// <summary>
    /// If this holds a byte count, values above 16,777,216 are no longer exact in a float.
    /// </summary>
    public float size;
}
