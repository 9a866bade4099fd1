// 导学数据里的一个和弦（score/guide 的 chords）
public class ChordData
{
    public string chordName;
    public sbyte[] freArr;
    public sbyte[] fingerArr;
}
