// 和弦游戏场景要练的和弦和调弦
public class ChordGameData
{
    // Constants.CHORD_TYPE_GUITAR / CHORD_TYPE_UKULELE
    public int instrument_type;
    public int[] tuneArr;
    public int capo;
    public int key;
    public RALVEBEXParse.ChordInfor[] chordInforArr;
}
