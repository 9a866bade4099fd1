[System.Serializable]
public class PracticeRule{

	//决定谱子 歌名 打谱 界面顶端显示的内容 其中 titleLabel 显示曲名 stepTitle显示关卡名称
	public string targetTitle=string.Empty;
	public string stepTitle=string.Empty;
	public int tempo=120;
	//对应关卡的id 10001 每个游戏特有的不可修改的 指定
	public int id;
	//对应的是哪一种 0 跳过改为关 1计时关 2 闭眼关 4徒手关
	public int[] passRule;
	//过关条件 分为 计时关和 跳关两个  {10,20,30,40} 分别是 3星 2星 1星以及过关的等级 不足1星的分别是 重玩 遇到的和弦
	public int[][] pass_condition;
	//是否有背景音乐 1为有,是有背景音乐的条件 0为无背景音乐的条件
	public int hasBgMusic;
	//结算条件 0为大于等于 1为小于等于 3为区间,是打谱前显示关卡信息时需要调用的字段
	public PassRule[] how_pass;
	//总共几个过关条件 是打谱前显示关卡信息时需要调用的字段
	public int ruleSize = 5;
	//节奏乱序 include 0 or 1 inorder include 1 or 0 二进制解析 AB 分别对应顺序 乱序
	public StrumRhythm rhythm;
	//是否有进度条 默认是 1 否则为 0
	public int has3d=1;
	//下方文字过关限时  默认是 1 否则为 0
	public int hasPicture=1;
	//是否有手指 默认是 1 否则为 0
	public int hasFinger=1;
	//是否有计时器 默认是 1 否则为 0
	public int hasTimer=1;

}
