/// <summary>
/// 调音器的数据类型
/// </summary>
public static class Tuner
{
    // 一次调音回调的频率和音量
    public class ToneData
    {
        public float fre;
        public float freAmp;
    }
}
