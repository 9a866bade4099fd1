/*
 * Edits the pass count and required level for a score resource and hands them, with the base
 * panel's lock and voff modes, to the callback set by setStavePracticeSettingCallback. show loads
 * the steppers from times and level, and onSettingDone stores the stepper values back before
 * calling the callback.
 */
using BIT;
using GameScore;

// 编辑器里曲谱资源“稳步练习”的设置面板：是否必须通过、通关次数、通关等级、是否接着录练习区间
public class StavePracticeSetting : PracticeSettingPanel
{
    public delegate void SettingCallback(int resKey, int lockMode, int times, int level, int voffMode);

    public int times = 1;
    // 通关需要达到的等级（GameScoreClass.GameResultLevelStr 的下标）
    public int level;

    private SettingCallback settingCallback;

    public void setStavePracticeSettingCallback(SettingCallback callback)
    {
        settingCallback = callback;
    }

    // 标题：曲谱名和曲谱文件（课内曲谱或带示范视频的曲谱）
    public void show(int resKey, BITResource res)
    {
        // res.data must be a VideoStaveData or a StaveData; any other type makes the cast throw.
        string ralvebexName = res.data is VideoStaveData ? ((VideoStaveData)res.data).ralvebexName : ((StaveData)res.data).ralvebexName;
        showPanel(resKey, res.name + "：" + UtilTools.getLastPath(ralvebexName));
        getStepper("TimesStepper").init(1, 99, times, 1);
        getStepper("LevelStepper").intWithShowData(level, GameScoreClass.GameResultLevelStr);
    }

    protected override void onSettingDone()
    {
        times = getStepper("TimesStepper").getCurrenValue();
        level = getStepper("LevelStepper").getCurrenValue();
        if (settingCallback != null)
        {
            settingCallback(resKey, lockMode, times, level, voffMode);
        }
    }
}
