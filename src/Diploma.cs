// 毕业证书
public class Diploma
{
    public string avatar;
    public string name;
    public string className;
    /// <summary>
    /// Stored as a string, so leading zeros and letters are kept.
    /// </summary>
    public string number;
    public int teacher_id;
    // 开始、结束时间（秒）
    public long beginTime;
    public long endTime;
}
