/*
 * Serializable tuner resource data. TunerLand reads the first guide video and voice from it, and
 * TunerPracticeSetting reads tunerInfo.
 */
using System;
using BIT;

// 调音器资源：type 0 吉他 1 尤克里里；guideType 1 为示范弹唱（videoArr 各段视频，durArr/offArr 各段时长与偏移）
[Serializable]
public class TunerData
{
    public int type;
    public byte stringNum;
    public int guideType;
    public TunerInfo tunerInfo;
    public string[] voiceArr;
    public string[] videoArr;
    public int[][] durArr;
    public int[][] offArr;
}
