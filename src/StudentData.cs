/*
 * Holds a student's course state and turns progress counts into the progress text and the current
 * lesson number.
 */
using System.Collections.Generic;

// 学员学习状态：当前课程、老师、课程列表和学习进度
public class StudentData
{
    // 0 从首页进入，1 从课程列表进入某门课
    public int enterType;
    // 0 新手入门，1 进阶课程，2 亲子课程
    public int studyType;
    public int courseid;
    public string instrument_type;
    public bool isDownload;

    public Teacher curteacher;
    public Teacher curHighteacher;

    public List<Teacher> teacherlist = new List<Teacher>();
    public List<NewCourceData> newcourceList = new List<NewCourceData>();
    public List<HightCourceData> hightcourceList = new List<HightCourceData>();

    // 进度文字，如 "3/10"
    public string progressStr = string.Empty;
    // 正在学的课时序号（从 1 开始）
    public int curLearningCourseInt = 1;

    /// <summary>
    /// Reads BLEHelper on every access, so the value is never cached.
    /// </summary>
    public bool isBlueConnect
    {
        get
        {
            return BLEHelper.instance.isConnected;
        }
    }

    public void SetNewprogress(int completed, int total)
    {
        // Example: 3 of 10 gives "3/10" and lesson 4. 10 of 10 gives 11, which is clamped to 10.
        // With a total of 0 no clamp applies, so 0 of 0 gives lesson 1.
        progressStr = completed + "/" + total;
        curLearningCourseInt = completed + 1;
        if (total > 0 && curLearningCourseInt > total)
        {
            curLearningCourseInt = total;
        }
    }
}
