/*
 * Declares shared audio-processing types: a plain struct of public fields describing a timed audio
 * event, and delegate signatures for a status pointer, a frequency-and-amplitude pair,
 * PCM-conversion status and a no-argument callback.
 */
namespace AudioProcess
{
    public struct AudioEventEx
    {
        public ulong timeStamp;
        public float duration;
        public int[] soundArr;
        public int beatIndex;
        public byte[] _tuneArr;
        public int _adKey;
        public float offTime;
    }

    public delegate void ChordCallBackDelegate1(System.IntPtr status);

    public delegate void ControlallBackDelegate(float fre, float amp);

    public delegate void PCMConvertCallBackDelegate(int status);

    public delegate void TestCallBackDelegate();
}
