/*
 * Poses the chord library's left-hand model from a chord's frets and fingers. The hand and its
 * picture are shown only when the gesture manager accepts the pose; otherwise both are hidden.
 */
using UnityEngine;
using com.talnotia.iguitar;

/// <summary>
/// 和弦库里的左手演示：选中和弦时按指法摆手型，摆不出时隐藏
/// </summary>
public class ChordLibraryHandCtr : MonoBehaviour
{
    public LeftHandGestureMgr leftHandGestureMgr;
    public GameObject handObj;
    public GameObject handImageObj;     // 显示手型画面的图片

    public void SetFinger(ChordNodeInfor infor)
    {
        // Row per string, column 0 the fret and column 1 the finger. Strings beyond six are
        // dropped, and rows with no string stay 0, so a four-string chord fills rows 0 to 3.
        int[,] fretFinger = new int[6, 2];
        // Reads fingerArr at every index used for fretArr, so fingerArr must be at least as long
        // as the frets read here.
        for (int i = 0; i < infor.fretArr.Length && i < 6; i++)
        {
            fretFinger[i, 0] = infor.fretArr[i];
            fretFinger[i, 1] = infor.fingerArr[i];
        }
        // A false return means the pose could not be set, and both the hand and its picture are
        // hidden.
        if (leftHandGestureMgr.SetHandPosition(fretFinger, 0))
        {
            handObj.SetActive(true);
            handImageObj.SetActive(true);
        }
        else
        {
            HideHand(true);
        }
    }

    // hideImage 为 true 时连手型画面一起隐藏
    public void HideHand(bool hideImage)
    {
        // The hand object is always hidden; the picture is hidden only on request.
        handObj.SetActive(false);
        if (hideImage)
            handImageObj.SetActive(false);
    }
}
