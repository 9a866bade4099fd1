/// <summary>
/// 模拟指板练习结果：和弦名 - 正确率
/// </summary>
public class ResultST
{
    public string key;
    public float value;

    /// <summary>
    /// Only constructor, so both the chord name and accuracy must be given.
    /// </summary>
    public ResultST(string key, float value)
    {
        this.key = key;
        this.value = value;
    }
}
