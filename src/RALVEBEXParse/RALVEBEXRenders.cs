/*
 * Plain data types for a parsed, laid-out score: a MusicScoreRender holds TrackRenders, and each
 * track keeps arrays of beats, chords, lyrics and measures alongside per-beat width and time
 * arrays, with beats, chords and lyrics pointing back into those arrays through index fields.
 * RenderInfor carries layout sizes into parsing, and LineRender describes one line of a vertical
 * layout. Every type except MeasureRender is a struct, so assigning one copies its fields while
 * any arrays inside it stay shared references.
 */
namespace RALVEBEXParse
{
    // 托管版的曲谱渲染结构：字段与 RALVEBEXParse_Internal 中的原生结构同名，
    // 原生的指针字段在这里是数组或字符串（由 RALVEBEXParse.parse 转换而来）

    public struct RALVEBEXPoint
    {
        public float x;
        public float y;
    }

    public struct RALVEBEXSize
    {
        public float width;
        public float height;
    }

    // 整首曲谱
    public struct MusicScoreRender
    {
        /// <summary>
        /// Copying a MusicScoreRender copies only this array reference, so a change to a
        /// TrackRender element made through either copy is seen by both.
        /// </summary>
        public TrackRender[] trackRenderArr;
        public int trackNum;
        public int measureRenderLength;
        public float totalTime;
        public int lyricsTrackIndex;
        public string title;
        public int tempo;
        public string lyrics;
    }

    // 一个音轨
    public struct TrackRender
    {
        public BeatRender[] beatRenderArr;
        public int beatRenderLength;
        public float[] beatWidthArr;
        public float[] beatWidthOffsetArr;
        public float[] beatTimeArr;
        public float[] beatTimeOffsetArr;
        public ChordRender[] chordRenderArr;
        public int hasChord;
        public LyricsRender[] lyricsRenderArr;
        public int lyricsRenderLength;
        public float[] lyricsWidthArr;
        public float[] lyricsWidthOffsetArr;
        public MeasureRender[] measureRenderArr;
        public int measureRenderLength;
        public float totalWidth;
        public string name;
        public int instrument;
        public int stringNum;
        public byte capo;
        public byte[] tuneArr;
        public int _adKey;
    }

    // measure下的一个节拍
    public struct BeatRender
    {
        public byte isEmpty;
        public int denominator;
        public int measureInforIndex;
        public int measureRenderIndex;//measure下的index
        public int beatInMeasureIndex;
        public int beatRenderIndex;
        public byte upStroke;
        public byte downStroke;
        public byte upArpeggio;
        public byte downArpeggio;
        public NoteRender[] noteRenderArr;
        public int length;
        public sbyte[] fretArr;
        public sbyte[] fingerArr;
        public string lyrics;
        public float beatTime;
        public float beatOffsetTime;
        public float beatWidth;
        public float beatOffsetWidth;
        public float beatOffsetMeasureWidth;
        // 每个音两项：弦号（从 1 开始）、品位
        public int[] soundArr;
        public int chordStatus;
        public byte isDotted;
        public byte isDoubleDotted;
        public byte duration;
        public string text;
    }

    // 小节（调用处会把它设为 null，所以是 class）
    public class MeasureRender
    {
        public int measureInforIndex;
        public int measureRenderIndex;//measure下的index
        public int numerator;
        public int denominator;
        public int tempo;
        public sbyte key;
        public int length;
        public int beatOffsetLength;
        public float measureWidth;
        public float measureOffsetWidth;
        public ParseInfor parseInfor;

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The numbers and the parseInfor struct are
        /// duplicated, but groupArr and the tupletInfor arrays inside it are the same array
        /// objects, so writing their elements affects both measures.
        /// </summary>
        internal MeasureRender copy()
        {
            return (MeasureRender)MemberwiseClone();
        }
    }

    public struct NoteRender
    {
        public byte fret;
        public byte index;
        public byte isTied;
        public byte isHammerOnOrPullOff;
        public byte isPalmMute;
        public byte isDead;
        public BendRender bendRender;
        public byte slide;
        public byte harmonic;
    }

    public struct BendRender
    {
        public char type;
    }

    public struct ParseInfor
    {
        public int[] groupArr;
        public int groupLength;
        public TupletInfor tupletInfor;
    }

    public struct TupletInfor
    {
        public int[] tupletArr;
        public int[] indexArr;
        public int[] countArr;
        public int length;
    }

    // 排版参数，解析时传给原生库
    public struct RenderInfor
    {
        public float baseWidth;
        public float viewHeight;
        public float viewWidth;
        public float top;
        public float bottom;
        public float detMargin;
        public float spaceHeight;
        public float baseNoteWidth;
    }

    public struct ChordRender
    {
        public string markName;
        public byte baseFret;
        public sbyte[] fretArr;
        public sbyte[] fingerArr;
        public int chordRenderIndex;
        public int beatRenderIndex;
        public float chordOffsetWidth;
        public float chordWidth;
    }

    public struct LyricsRender
    {
        public string data;
        public int lyricsRenderIndex;
        public int beatRenderIndex;
        public float lyricsOffsetWidth;
    }

    // 和弦：名称、起始品位、各弦品位、手指
    [System.Serializable]
    public struct ChordInfor
    {
        public string name;
        public byte baseFret;
        /// <summary>
        /// ScorePracticeHandCtr.SetFinger reads at most the first six entries of fretArr and reads
        /// fingerArr at the same positions, so fingerArr must be at least as long as fretArr, up to
        /// six entries.
        /// </summary>
        public sbyte[] fretArr;
        public sbyte[] fingerArr;
    }

    // 竖排乐谱的一行（layoutMusicScoreRenderToVertical 的结果），下标都含两端
    public struct LineRender
    {
        /// <summary>
        /// Both ends are included, so a line holding one measure has equal start and end indices,
        /// and the measure count is end − start + 1.
        /// </summary>
        public int measureStartIndex;
        public int measureEndIndex;
        public int beatStartIndex;
        public int beatEndIndex;
        public int chordStartIndex;
        public int chordEndIndex;
        public int lyricsStartIndex;
        public int lyricsEndIndex;
        public int stringNum;
        public float lineWidth;
        public float lineHeight;
        public float offsetY;
        public float topHeight;
        public float bottomHeight;
        public float chordHeight;
        public float lyricsHeight;
    }
}
