/*
 * SetFinger copies up to six strings' fret and finger values into a 6×2 table, leaving unused rows
 * at 0. It passes the table to LeftHandGestureMgr with the capo last stored by ShowCapo, so
 * ShowCapo must run first for the capo to apply.
 */
using UnityEngine;
using UnityEngine.UI;
using com.talnotia.iguitar;

/// <summary>
/// 和弦练习里的左手演示：跟着下一个和弦摆手型，可显示 / 隐藏，并显示变调夹的品位
/// </summary>
public class ScorePracticeHandCtr : MonoBehaviour
{
    public LeftHandGestureMgr leftHandGestureMgr;
    public GameObject handObj;
    public GameObject capoObj;
    public Text capoText;

    private int capo;

    public void SetFinger(RALVEBEXParse.ChordInfor infor)
    {
        int[,] fretFinger = new int[6, 2];
        for (int i = 0; i < infor.fretArr.Length && i < 6; i++)
        {
            fretFinger[i, 0] = infor.fretArr[i];
            fretFinger[i, 1] = infor.fingerArr[i];
        }
        leftHandGestureMgr.SetHandPosition(fretFinger, capo);
    }

    public void ShowHand()
    {
        handObj.SetActive(true);
    }

    public void HideHand()
    {
        handObj.SetActive(false);
    }

    public void ShowCapo(int capoFret)
    {
        capo = capoFret;
        // A capo of 0 or less hides the capo marker, but its text is still updated.
        capoObj.SetActive(capoFret > 0);
        capoText.text = capoFret.ToString();
    }
}
