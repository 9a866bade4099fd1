// 和弦游戏场景要练的和弦和调弦；没有别处给它和弦时，练尤克里里的 C、Am、F、G（与 ChordGame 的测试和弦相同，第一弦在前）
public class ChordGameData
{
    // Constants.CHORD_TYPE_GUITAR / CHORD_TYPE_UKULELE
    public int instrument_type = Constants.CHORD_TYPE_UKULELE;
    /// <summary>
    /// One MIDI pitch per string, four entries to match the four-element fret and finger arrays
    /// below.
    /// </summary>
    public int[] tuneArr = { 69, 64, 60, 67 };
    /// <summary>
    /// capo and key start at 0.
    /// </summary>
    public int capo;
    public int key;
    /// <summary>
    /// Each chord has one fret and one finger per string; in these defaults, finger -1 pairs with
    /// fret 0. For example, C frets only the first string at fret 3 with finger 3.
    /// </summary>
    public RALVEBEXParse.ChordInfor[] chordInforArr =
    {
        new RALVEBEXParse.ChordInfor { name = "C", baseFret = 1, fretArr = new sbyte[] { 3, 0, 0, 0 }, fingerArr = new sbyte[] { 3, -1, -1, -1 } },
        new RALVEBEXParse.ChordInfor { name = "Am", baseFret = 1, fretArr = new sbyte[] { 0, 0, 0, 2 }, fingerArr = new sbyte[] { -1, -1, -1, 2 } },
        new RALVEBEXParse.ChordInfor { name = "F", baseFret = 1, fretArr = new sbyte[] { 0, 1, 0, 2 }, fingerArr = new sbyte[] { -1, 1, -1, 2 } },
        new RALVEBEXParse.ChordInfor { name = "G", baseFret = 1, fretArr = new sbyte[] { 2, 3, 2, 0 }, fingerArr = new sbyte[] { 2, 3, 1, -1 } },
    };
}
