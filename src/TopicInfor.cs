// 曲谱选择题的一道题（题目所在的小节和拍）
public class TopicInfor
{
    public int index;
    public TopicType type;
    public TopicType anserType;
    public string text;
    public int measureIndex;
    public int measureLength;
    public int topicLength;
    public int beatIndex;
    public int beatLength;
    /// <summary>
    /// The answer options. Each one carries its own text and its own measure and beat index and
    /// length, as the question does.
    /// </summary>
    public AnserInfor[] ansers;
}

// 选择题的一个答案
public class AnserInfor
{
    public int index;
    public string text;
    public int measureIndex;
    public int measureLength;
    public int beatIndex;
    public int beatLength;
}
