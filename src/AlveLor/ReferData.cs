/*
 * Managed SFFT reference data for one beat, where each float array has its own length field;
 * AudioSFFT.unConvertAudioSFFT converts it into the native ReferData.
 */
namespace AlveLor
{
    /// <summary>
    /// 一拍的 SFFT 参考数据（托管数组），由 AudioSFFT.unConvertAudioSFFT 转成原生的 AudioSFFT_Internal.ReferData
    /// </summary>
    public struct ReferData
    {
        public ulong timestamp;
        public int beatIndex;
        public float duration;
        public float[] referFreArr;
        public int referFreLength;
        public int isBeforeSame;
        public int enableDetectEndPoint;
        public float[] tieFreArr;
        public int tieFreLength;
        public float[] validFreArr;
        public int validFreLength;
    }
}
