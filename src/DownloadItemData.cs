/// <summary>
/// 下载列表的一行
/// </summary>
public class DownloadItemData
{
    /// <summary>
    /// Stores a download row's course name, state, progress and size; the constructor leaves
    /// lessonId unset, so it stays null until a caller assigns it.
    /// </summary>
    public string lessonId;
    public string coursenameStr;
    public int stateInt;            // 1:下载中 0:完成 2:失败
    public float Progress;          // 0-1
    public string sizeStr;

    public DownloadItemData(string coursename, int state, float progress, string size)
    {
        coursenameStr = coursename;
        stateInt = state;
        Progress = progress;
        sizeStr = size;
    }
}
