/*
 * Plain serializable payload classes for each kind of course resource, read and written by field
 * name, so renaming a field breaks existing data.
 */
using System;
using RALVEBEXParse;

namespace BIT
{
    // 文字、图片、音频、视频、选择题资源：url（选择题为整段题目 JSON）
    [Serializable]
    public class SampleData
    {
        public string url;
    }

    // 调弦方式：弦名、各弦 MIDI 音高、对应频率
    [Serializable]
    public class TunerInfo
    {
        public string name;
        public string[] keys;
        public int[] values;
        public float[] freArr;
    }

    // 和弦组资源：type 0 吉他 1 尤克里里
    [Serializable]
    public class ChordGroupData
    {
        public int type;
        public byte stringNum;
        /// <summary>
        /// Initialized so a freshly constructed ChordGroupData never starts with a null tunerInfo,
        /// while chordInforArr starts null.
        /// </summary>
        public TunerInfo tunerInfo = new TunerInfo();
        public int capo;
        public int addKey;
        public ChordInfor[] chordInforArr;
    }

    // 曲谱资源
    [Serializable]
    public class StaveData
    {
        public string ralvebexName;
        public string original_url;
        public string accompaniment_url;
        public int startIndex;
        public int endIndex;
    }

    // 带示范视频的曲谱资源；children 为示范时记录的曲谱数据
    [Serializable]
    public class VideoStaveData
    {
        public string ralvebexName;
        public string original_url;
        public string accompaniment_url;
        public int startIndex;
        public int endIndex;
        public float offsetTime;
        public string videoUrl;
        /// <summary>
        /// Reuses the stave child record that BITEvent_StaveData carries, so recorded demo data and
        /// live timeline data share one shape.
        /// </summary>
        public BITEventData_StaveData[] children;
    }

    // 提示文字资源
    [Serializable]
    public class TipsTextData
    {
        public string tips_text;
        public string tips_color;
        public string tips_bg_color;
        public float tips_width;
        public float tips_hight;
        public int tips_size;
        public float tips_posx;
        public float tips_posy;
    }
}
