// 和弦游戏用到的常量
public static class Constants
{
    // 乐器类型：0 吉他，1 尤克里里（同 ChordScroll.addChords 的 type）
    public const int CHORD_TYPE_GUITAR = 0;
    /// <summary>
    /// These consts are copied into callers at compile time, so every dependent must be rebuilt
    /// when a value changes.
    /// </summary>
    public const int CHORD_TYPE_UKULELE = 1;

    // 和弦识别状态：1 表示弹对（同 ChordNode.updateChordStatus）
    public const int CHORD_STATUS_RIGHT = 1;
}
