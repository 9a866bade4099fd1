// 关卡结算条件（PracticeRule.how_pass 的元素，关卡数据里没有读取它的地方）
[System.Serializable]
public class PassRule
{
}
