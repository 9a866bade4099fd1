// 老师信息（teachers 接口和课程接口里的 user）
public class Teacher
{
    public float starlevel;
    public string teacherDes;
    /// <summary>
    /// teachername, studynum and iconUrlStr are what TeacherItem shows: the name text, the student
    /// count and the loaded icon.
    /// </summary>
    public string teachername;
    public string iconUrlStr;
    public int studynum;
    public int userid;

    /// <summary>
    /// The constructor does not set these three, so they stay null until they are assigned
    /// directly.
    /// </summary>
    public string video_url;
    public string wechat_id;
    public string wechat_qrcode_url;

    public Teacher(float starlevel, string teacherDes, string teachername, string iconUrlStr, int studynum, int userid,
        string voiceA, string voiceB, string voiceC, string voiceD, string voiceE, string voiceF)
    {
        this.starlevel = starlevel;
        this.teacherDes = teacherDes;
        this.teachername = teachername;
        this.iconUrlStr = iconUrlStr;
        this.studynum = studynum;
        this.userid = userid;
    }
}
