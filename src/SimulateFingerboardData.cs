/*
 * Keeps the chord group for the simulated fingerboard practice in one scene-wide instance, along
 * with the practice mode and results. Chords enter through AddChordNodeInfor and leave through
 * RemoveChordNodeInfor, and both report the change to the static onChordNodeChange listeners.
 * GetChordNodeList returns the live list itself, so callers see every later add, remove and swap.
 */
using System;
using System.Collections.Generic;

// 模拟指板练习的数据：从和弦库加入的和弦组、练习方式和结果
public class SimulateFingerboardData : UnitySingleton<SimulateFingerboardData>
{
    /// <summary>
    /// isAdd is true after AddChordNodeInfor stores a chord and false after RemoveChordNodeInfor.
    /// </summary>
    public delegate void ChordNodeChangeCallback(ChordNodeInfor infor, bool isAdd);

    // 和弦组变化时通知（加入 / 删除）
    public static ChordNodeChangeCallback onChordNodeChange;

    // 和弦库是否处于“加入和弦组”状态
    public bool canAddChordInfor;
    public SimulateFingerboardType currentType;

    public Action onAgainClick;
    public Action onQuitClick;

    public List<ResultST> resultDicList = new List<ResultST>();
    public int resultLevel;
    public float resultScores;

    private List<ChordNodeInfor> chordNodeList = new List<ChordNodeInfor>();

    public List<ChordNodeInfor> GetChordNodeList()
    {
        return chordNodeList;
    }

    // 加入和弦组；没有按弦手指的和弦不能用来练习
    public bool AddChordNodeInfor(ChordNodeInfor infor, string name)
    {
        bool hasFinger = false;
        // A null fingerArr, or one with no value above zero such as {0, -1, 0, 0}, leaves
        // hasFinger false, so the chord is rejected without a callback.
        if (infor.fingerArr != null)
        {
            foreach (int finger in infor.fingerArr)
            {
                if (finger > 0)
                {
                    hasFinger = true;
                }
            }
        }
        if (!hasFinger)
        {
            return false;
        }
        infor.name = name;
        chordNodeList.Add(infor);
        if (onChordNodeChange != null)
        {
            onChordNodeChange(infor, true);
        }
        return true;
    }

    public void RemoveChordNodeInfor(ChordNodeInfor infor)
    {
        // The callback fires with false even when infor was not in the list.
        chordNodeList.Remove(infor);
        if (onChordNodeChange != null)
        {
            onChordNodeChange(infor, false);
        }
    }

    // 交换两个和弦的位置
    public void SwitchChordNode(int index1, int index2)
    {
        // Either index outside the list throws ArgumentOutOfRangeException, and no change is
        // reported to listeners.
        ChordNodeInfor temp = chordNodeList[index1];
        chordNodeList[index1] = chordNodeList[index2];
        chordNodeList[index2] = temp;
    }

    /// <summary>
    /// Clears without raising onChordNodeChange, and leaves canAddChordInfor and currentType as
    /// they are.
    /// </summary>
    public void Clear()
    {
        chordNodeList.Clear();
        resultDicList.Clear();
        resultLevel = 0;
        resultScores = 0;
    }
}
