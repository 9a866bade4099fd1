/*
 * Defines one struct per timeline event kind. Each starts with the same time, type and resourceId
 * fields. Merged kinds (scroll, drag, tuner, chord, stave) also carry an array of per-sample child
 * records. Class wrappers pair a resource's id, name and type with concretely typed data for
 * saving, along with data classes for Bluetooth lights, metronome and expansion resources.
 */
using System;
using BIT;

// .bit 文件里的各种事件（JsonUtility 按字段名写出，BITParse 按同名键读回）；
// 事件和子数据是值类型：编辑器拆分/合并事件时复制后修改，不改动原事件

public enum BITPlayMode
{
    /// <summary>
    /// Enum values are written as integers, so renumbering these changes the meaning of saved
    /// files.
    /// </summary>
    BITPlayMode_FreePlay = 0,
    BITPlayMode_StudentPlay = 1,
}

[Serializable]
public struct BITEvent_Show
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public int trackIndex;
    public int[] ledData;
    public float x;
    public float y;
}

/// <summary>
/// Carries no payload beyond the target resource; BITPlayer answers it by calling Hidden on the
/// resource object.
/// </summary>
[Serializable]
public struct BITEvent_Hidden
{
    public int time;
    public BITEventType type;
    public int resourceId;
}

[Serializable]
public struct BITEvent_Play
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public float speed;
    public BITPlayMode mode;
    public float x;
    public int countdown;
}

[Serializable]
public struct BITEvent_Pause
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public float x;
}

[Serializable]
public struct BITEvent_Scroll
{
    public int time;
    public BITEventType type;
    public int resourceId;
    /// <summary>
    /// Scroll and drag share one child type, and BITPlayer routes both event kinds to the
    /// resource's Move.
    /// </summary>
    public BITEventData_Move[] children;
}

[Serializable]
public struct BITEvent_Drag
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public BITEventData_Move[] children;
}

[Serializable]
public struct BITEvent_SetIndex
{
    public int time;
    public BITEventType type;
    public int resourceId;
    /// <summary>
    /// index and beatIndex match the two values reported through onSetIndexCallBack.
    /// </summary>
    public int index;
    public int beatIndex;
}

[Serializable]
public struct BITEvent_TunerData
{
    public int time;
    public BITEventType type;
    public int resourceId;
    /// <summary>
    /// Tuner, chord and stave events all go to the resource's PlaybackData, which receives the
    /// whole children array with the current time.
    /// </summary>
    public BITEventData_TunerData[] children;
}

[Serializable]
public struct BITEvent_ChordData
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public BITEventData_ChordData[] children;
}

[Serializable]
public struct BITEvent_StaveData
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public BITEventData_StaveData[] children;
}

[Serializable]
public struct BITEvent_SetRecognize
{
    public int time;
    public BITEventType type;
    public int resourceId;
    public int isTurn;
}

// 合并事件的子数据：time 为距上一条的毫秒数
[Serializable]
public struct BITEventData_Move
{
    public int time;
    public float x;
    public float y;
}

[Serializable]
public struct BITEventData_TunerData
{
    public int time;
    /// <summary>
    /// Frequency sample, the same value reported through onTunerDataCallBack.
    /// </summary>
    public float fre;
}

[Serializable]
public struct BITEventData_ChordData
{
    public int time;
    /// <summary>
    /// Per-string status array, the same shape reported through onChordDataCallBack.
    /// </summary>
    public int[] status;
}

[Serializable]
public struct BITEventData_StaveData
{
    public int time;
    public int beatIndex;
    public int status;
    public int totalScore;
}

// 保存 .bit 时各类资源的外壳
[Serializable]
public class BITResource_Chord
{
    public int id;
    public string name;
    public ResourceType type;
    public ChordGroupData data;
}

[Serializable]
public class BITResource_Tuner
{
    public int id;
    public string name;
    public ResourceType type;
    public TunerData data;
}

[Serializable]
public class BITResource_Stave
{
    public int id;
    public string name;
    public ResourceType type;
    public StaveData data;
}

[Serializable]
public class BITResource_VideoStave
{
    public int id;
    public string name;
    public ResourceType type;
    public VideoStaveData data;
}

// 蓝牙灯资源
[Serializable]
public class BLEData
{
    public int ins_type;
    public int[] ble_arr;
}

// 节拍器资源
[Serializable]
public class MetronomeData
{
    public int tone;
    public int tempo;
    public int numerator;
    public int denominator;
}

// 拓展资源：若干条拓展信息
[Serializable]
public class ExpandData
{
    public ExpandInfo[] extendInfoArr;
}

[Serializable]
public class ExpandInfo
{
    public int infoType;
    public int duration;
    public string title;
    public string coverUrl;
    public string content;
}
