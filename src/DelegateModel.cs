/// <summary>
/// 公用的回调类型
/// </summary>
public class DelegateModel
{
    public delegate void BoolCallback(bool value);
}
