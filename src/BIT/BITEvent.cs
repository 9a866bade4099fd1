/*
 * Data model for the .bit timeline format. The enums' numeric values match the type fields in the
 * file's resources and events lists. The file also defines a value-type timeline event that holds
 * the concrete event object, and a serializable branch-timeline event.
 */
using System;
using SimpleJSON;

namespace BIT
{
    // 资源类型，数值即 .bit 文件 resources[].type
    public enum ResourceType
    {
        /// <summary>
        /// Numeric values are fixed by the file format, so changing one changes how existing files
        /// are read; values 13 and 14 have no member.
        /// </summary>
        ResourceType_Null = -1,
        ResourceType_Text = 0,
        ResourceType_Image = 1,
        ResourceType_Audio = 2,
        ResourceType_Video = 3,
        ResourceType_Chord = 4,
        ResourceType_Tuner = 5,
        ResourceType_Stave = 6,
        ResourceType_VideoStaveInternal = 7,
        ResourceType_VideoStaveExternal = 8,
        ResourceType_BlueTooth = 9,
        ResourceType_Metronome = 10,
        ResourceType_TipsText = 11,
        ResourceType_Ex = 12,
        // 课件下载（LoadResourceScene）按这两个数值取文件：15 选择题（url 里的题目 JSON），16 AI 游戏（与 7 同样的曲谱、伴奏、视频）
        ResourceType_Quiz = 15,
        ResourceType_AIGamePractice = 16,
    }

    // 事件类型，数值即 .bit 文件 events[].type
    public enum BITEventType
    {
        BITEventType_Show = 0,
        BITEventType_Hidden = 1,
        BITEventType_Play = 2,
        BITEventType_Pause = 3,
        BITEventType_Scroll = 4,
        BITEventType_Drag = 5,
        BITEventType_SetIndex = 6,
        BITEventType_TunerData = 7,
        BITEventType_ChordData = 8,
        BITEventType_StaveData = 9,
        BITEventType_Recognize = 10,
        BITEventType_BranchTimeline = 11,
    }

    // 资源对象的显示场合
    public enum BITShowMode
    {
        /// <summary>
        /// No explicit values, so each member's number is its position from 0 to 7; reordering the
        /// members changes them.
        /// </summary>
        BITShowMode_Player,
        BITShowMode_Preview,
        BITShowMode_Record,
        BITShowMode_Editor,
        BITShowMode_Master,
        BITShowMode_Branch,
        BITShowMode_Reserve0,
        BITShowMode_Reserve1,
    }

    // 时间轴上的一个事件：time 为距上一事件的毫秒数，absoluteTime 为累计毫秒数，obj 为具体事件（BITEvent_Show 等）
    // 值类型：录制器/编辑器按值取出、修改后写回（资源对象的 BITPause 收 BITEvent?）
    public struct BITEvent
    {
        /// <summary>
        /// Relative delay: events at absolute times 0, 500 and 1200 ms have time values 0, 500 and
        /// 700.
        /// </summary>
        public int time;
        public BITEventType type;
        public int resourceId;
        public int absoluteTime;
        /// <summary>
        /// Holds the concrete event object, which must be cast to the class that matches type
        /// before use.
        /// </summary>
        public object obj;
        public JSONNode debug;
    }

    // 分支时间轴（稳步练习）事件
    [Serializable]
    public class BITEvent_BranchTimeline
    {
        public int time;
        public BITEventType type;
        public int resourceId;
        public BITEventType subType;
        public int limitTime;
        public int[] ruleArr;
    }
}
