/// <summary>
/// 交给原生端上传的课件数据
/// </summary>
public class UpdateLessonInfo
{
    public string lessonId;
    public string event_data;       // base64 的课件 JSON
    public string videoPath;
    public UpdateMaterialInfo[] items;
}

/// <summary>
/// 课件里录制的素材（示范视频）
/// </summary>
public struct UpdateMaterialInfo
{
    public string ResId;
    public int ResType;
    public string filePath;
}
