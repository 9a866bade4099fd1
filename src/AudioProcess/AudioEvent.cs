/*
 * Plain data types shared with the native audio engine wrapper. AudioEvent describes one beat,
 * which AudioProcess.audioDispatch copies into native memory with a length for each array.
 * ToneData holds one chord result built by convertToneDataArr. The delegates are the callback
 * shapes registered through audioCallBackWith and the related setters.
 */
using System;

namespace AudioProcess
{
    /// <summary>
    /// 发给音频引擎的一拍：要识别的声音（弦、品成对）、时间与 SFFT 参考频率
    /// </summary>
    public struct AudioEvent
    {
        public ulong timeStamp;
        public double duration;
        /// <summary>
        /// Flat pairs [stringIndex, fret, ...] as built by fretArrToDataArr; a null array is sent
        /// with length 0.
        /// </summary>
        public int[] soundArr;
        public int beatIndex;
        public byte[] _tuneArr;
        public int _adKey;
        public int sfftFlag;
        public int sfft_isFirst;
        public int sfft_isBeforeSame;
        public int sfft_enableDetectEndPoint;
        public float[] sfft_referFreArr;
        public float[] sfft_tieFreArr;
        public float[] sfft_validFreArr;
    }

    /// <summary>
    /// 和弦识别的一次结果：每根弦的状态与频率
    /// </summary>
    public class ToneData
    {
        public int chord_status;
        public int chord_validStatus;
        /// <summary>
        /// chord_statusArr and chord_freArr are read with the same native chord_length, so their
        /// lengths match.
        /// </summary>
        public int[] chord_statusArr;
        public float[] chord_freArr;
    }

    /// <summary>
    /// audioCallBackWith 的识别类型（与 create 的类型位相同：1 节奏识别，16 和弦识别）
    /// </summary>
    public enum CallbackStatus
    {
        /// <summary>
        /// These values match the mode bits used by create.
        /// </summary>
        STOP = 1,
        CHORD_CAL = 16,
    }

    // 节奏识别结果：status 0 没有声音，>0 识别到；reserve 为拍子索引
    public delegate void CallBackDelegate(int status, int reserve, int isExistEndPoint, int offsetTime);

    // 调音：频率与音量
    public delegate void TuneCallBackDelegate(float fre, float amp);

    // 和弦识别（原生数组）
    public delegate void ChordCallBackDelegate(IntPtr statusArr, IntPtr freArr, int status, int length);

    // 和弦识别（原生 ToneData 数组）
    public delegate void ChordToneCallBackDelegate(IntPtr toneDataArr, int length);

    // 和弦识别（已转成托管数组）
    public delegate void ChordCallBackDelegateLocal(int[] statusArr, float[] freArr, int status, int length, int validStatus);

    // 录音音量
    public delegate void RecordVolumeDelegate(float volume);
}
