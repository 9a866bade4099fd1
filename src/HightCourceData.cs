// 进阶课程列表里的一门课
public class HightCourceData
{
    public string coursenameStr;
    public float coursePriceFloat;
    public int courselessonnumInt;
    /// <summary>
    /// Set from the number of completed lessons.
    /// </summary>
    public int curcourselessonnumInt;
    /// <summary>
    /// Set from the number of people who studied the course.
    /// </summary>
    public int coursestudynumInt;
    public bool isunlock;
    public int courseid;
    public string iconUrl;
    public Teacher Teacher;

    /// <summary>
    /// Copies each argument into its field as given, with no checks, so a null name, URL or teacher
    /// is stored unchanged.
    /// </summary>
    public HightCourceData(string name, float price, int lessonsCount, int completedLessonsCount, int studiedCount, bool isunlock, int id, string iconUrl, Teacher teacher)
    {
        coursenameStr = name;
        coursePriceFloat = price;
        courselessonnumInt = lessonsCount;
        curcourselessonnumInt = completedLessonsCount;
        coursestudynumInt = studiedCount;
        this.isunlock = isunlock;
        courseid = id;
        this.iconUrl = iconUrl;
        Teacher = teacher;
    }
}
