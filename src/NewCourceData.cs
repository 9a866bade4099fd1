// 课程里的一个课时
public class NewCourceData
{
    public StudyStatus state;
    public string courcename;
    public string courcesubtitle;
    public int id;
    public string iconurl;

    /// <summary>
    /// Arguments are stored as given; name, subtitle and iconUrl land in the differently named
    /// fields courcename, courcesubtitle and iconurl.
    /// </summary>
    public NewCourceData(StudyStatus state, string name, string subtitle, string scoreLevel, int id, string iconUrl)
    {
        this.state = state;
        courcename = name;
        courcesubtitle = subtitle;
        this.id = id;
        iconurl = iconUrl;
    }
}
