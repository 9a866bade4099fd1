// 首页卡片按钮的动作（start 接口 cards[].card_type）
public enum CardButtonType
{
    Hidden = -1,
    Tutorial = 0,       // 新手入门
    Parenting = 1,      // 亲子课
    Advance = 2,        // 进阶课程，card_value 为课程 id
    Web = 3,            // 打开网页，card_value 为网址
    Scores = 4,         // 打开曲谱游戏，card_value 为曲谱 id
}
