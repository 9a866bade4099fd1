// 当前课时的数据：课时接口 lessons/{id}、lessons/lesson_info 和课程接口下发的内容
public class LessonData : Singleton<LessonData>
{
    /// <summary>
    /// The singleton keeps whatever was last assigned; nothing here clears fields between lessons.
    /// </summary>
    public string lessonId;
    public string lessonName;
    public int order;
    public string video_url;
    public string cover_url;
    public string event_data;
    public string instrument_type;
    public string previous_lesson_id;
    public string next_lesson_id;
    public bool completed;

    // 分享
    public string share_title;
    public string sub_share_title;
    public string share_slogan;

    // 新手入门老师头像（启动接口 tutorial_teacher_avatar_url）
    public string teacher_avatar;

    // 课程购买说明 JSON
    public string buyInfoJSON;

    /// <summary>
    /// Created with the singleton, so it is non-null unless replaced, and its fields start at null,
    /// 0 or false.
    /// </summary>
    public CourseData courseData = new CourseData();

    public string getCurrentLessonId()
    {
        // Returns the stored lessonId as is, null until it is set.
        return lessonId;
    }
}

// 课时所属课程（接口里的 course）
public class CourseData
{
    public string courseId;
    public string courseName;
    public string type;
    public int level;
    public float coursePrice;
    public string purchase_url;
    public string goods_id;
    public bool purchased;

    /// <summary>
    /// Timestamps are kept as long, exactly as received.
    /// </summary>
    public long started_at;
    public long graduated_at;
    public bool diploma;
    public string certificate_no;

    /// <summary>
    /// Both counts are float, so completed_lessons_count / lessons_count gives a fraction, for
    /// example 3/8 = 0.375, rather than integer 0.
    /// </summary>
    public float lessons_count;
    public float completed_lessons_count;

    // 辅导、点评套餐
    public int bought_counseling_left;
    public int counseling_package_size;
    public float counseling_package_price;
    public int bought_comment_left;
    public int comment_package_size;
    public float comment_package_price;

    /// <summary>
    /// Also created up front, so course.user fields can be written without a null check.
    /// </summary>
    public TeacherUserData teacherUserData = new TeacherUserData();
}

// 课程老师（接口里的 course.user）
public class TeacherUserData
{
    public int uid;
    public string username;
    public string nickname;
    public string avatar_url;

    // 老师语音 voice.voice_a_url ~ voice_f_url
    public string voiceUrl_A;
    public string voiceUrl_B;
    public string voiceUrl_C;
    public string voiceUrl_D;
    public string voiceUrl_E;
    public string voiceUrl_F;
}
