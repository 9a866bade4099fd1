// EventManager 的消息名（取枚举名字符串）
public enum AIEventType
{
    OnDownloadAppProgress,
    OnGetMessage,
    OnGetNewNotice,
    ChangeViewFromHomePanel,
    BackCoursePage,
}

// AI 游戏音符判定，数值为 GameScore.statusExclusiveCountArr 的下标（与 GameScoreClass.GameNoteStatus 同序）
public enum AIGameStatusType
{
    AI_EARLY,
    AI_LATE,
    AI_PERFECT,
}
