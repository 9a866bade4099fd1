// 结果面板（ResultPanle）要展示的成绩和按钮回调
public class ResultData
{
    /// <summary>
    /// Parameterless delegate type used by every callback field below. A field nobody assigns stays
    /// null, and += on a field chains several handlers into one call.
    /// </summary>
    public delegate void ButtonCallback();

    public string scoreId;
    public string staveName;
    public string singer;
    public string thumb;

    // 结果面板的布局（0~3），1 为独立弹奏的结果
    public int resultTypeInt;
    public int scoreInt;
    public int leve;
    public string levelStr;
    public int rankInt;
    public bool passed;
    public string tipstr;

    public float perfectRateFloat;
    public float earlyRateFloat;
    public float laterRateFloat;
    public float errorRateFloat;

    public bool hasRecordVideo;
    public string videoPath;

    public ButtonCallback playAgainButtonCallback;
    public ButtonCallback playNextButtonCallback;
    public ButtonCallback sendTeacherButtonCallback;
    public ButtonCallback getHelpButtonCallback;
    public ButtonCallback onClosePanelCallback;
}
