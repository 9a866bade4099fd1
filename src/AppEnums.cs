// 乐器类型：0 吉他，1 尤克里里（乐器选择面板的序号），2 电子琴；none 表示还没选
public enum InstrumentType
{
    /// <summary>
    /// none is the value ApplicationData.instrumentType returns when nothing has been stored.
    /// </summary>
    none = -1,
    guitar = 0,
    ukulele = 1,
    ElectronicOrgan = 2,

    /// <summary>
    /// An alias that shares value 0 with guitar, so the two names compare equal.
    /// </summary>
    Guitar = guitar,
}

// 和弦练习模式
public enum ChordGameMode
{
    Practice,
    Rhythm,
}

// 五线谱练习的游戏模式
public enum GameMode
{
    GameMode_Practice,
    GameMode_Score,
    GameMode_Listen,
    GameMode_ErrorWait1,
    GameMode_TeacherPlay,
}

// 弹奏游戏模式：练习 / 评分
public enum ModelType
{
    Lianxi,
    Pingfen,
}

// 模拟指板：固定顺序 / 自由
public enum SimulateFingerboardType
{
    FIXATION,
    FREEDOM,
}

// 五线谱显示方式
public enum StaveShowStyle
{
    FullScreen,
    BottomHalfScreen,
}

// 节拍器每拍的强弱，数值即显示的格数
public enum TempoMode
{
    /// <summary>
    /// The numeric value is the number of cells drawn, from 0 for None to 3 for Strong.
    /// </summary>
    None = 0,
    Weak = 1,
    SecondStrong = 2,
    Strong = 3,
}

// 选择题的题目 / 答案类型
public enum TopicType
{
    Unknow,
    Stave,
    Chord,
    Text,
    Midi,
    Simple,
}

// 伴奏音轨类型
public enum TrackAudioType
{
    CurrentPlay,
    Accompaniment,
}
