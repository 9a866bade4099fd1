// 和弦图的数据：和弦名、起始品位、各弦品位与手指（-1 为不弹），可选各弦音名
public class ChordNodeInfor
{
    public string name;
    public int baseFret;
    /// <summary>
    /// fretArr and fingerArr are parallel, one entry per string.
    /// </summary>
    public int[] fretArr;
    public int[] fingerArr;
    public string[] toneNameArr;
}
