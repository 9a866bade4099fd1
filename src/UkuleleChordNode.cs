/*
 * Specialises ChordNode for a four-string ukulele. Both constructors defer to the base. The test
 * methods feed one of three fixed chords to initChordData, and showTestData loads the C chord and
 * draws it with drawChordUI.
 */
using UnityEngine;

/// <summary>
/// 尤克里里和弦图（4 弦，弦序同 ChordNode：下标 0 为 1 弦）
/// </summary>
public class UkuleleChordNode : ChordNode
{
    // 测试和弦：C、B7（食指横按 2 品）、高把位的 D
    private sbyte[] CFretArr = { 3, 0, 0, 0 };
    private sbyte[] CFingerArr = { 3, -1, -1, -1 };
    private sbyte[] B7FretArr = { 2, 2, 3, 2 };
    private sbyte[] B7FingerArr = { 1, 1, 2, 1 };
    private sbyte[] DFretArr = { 5, 5, 6, 7 };
    private sbyte[] DFingerArr = { 1, 1, 2, 3 };

    public UkuleleChordNode(GameObject chordObj, CCStaveSpriteSet spriteSet1)
        : base(chordObj, spriteSet1, 1)
    {
    }

    public UkuleleChordNode(GameObject chordObj, CCStaveSpriteSet spriteSet1, RALVEBEXParse.ChordInfor infor, int chord_type, float scale = 1.0f)
        : base(chordObj, spriteSet1, infor, chord_type, scale)
    {
    }

    public void makeUkuleleTestData()
    {
        // The (byte)1 selects the initChordData overload that takes a byte before the arrays. The
        // D chord below uses the overload without it.
        initChordData("C", (byte)1, CFretArr, CFingerArr);
    }

    public void makeUkuleleTestDataB7()
    {
        initChordData("B7", (byte)1, B7FretArr, B7FingerArr);
    }

    public void makeUkuleleTestDataNoBaseFret()
    {
        initChordData("D", DFretArr, DFingerArr);
    }

    /// <summary>
    /// Overrides the base test display so that it always shows the ukulele C chord.
    /// </summary>
    public override void showTestData()
    {
        makeUkuleleTestData();
        drawChordUI();
    }
}
