/*
 * Adds a repeat count to the shared practice setting panel. show titles the panel with the chord
 * group and its chord names and starts the stepper at the last count. onSettingDone reads the
 * count back and reports the key, lock mode, count and voffMode to the registered callback.
 */
using System.Linq;
using BIT;

// 编辑器里和弦资源“稳步练习”的设置面板：是否必须通过、练习次数、是否接着录练习区间
public class ChordPracticeSetting : PracticeSettingPanel
{
    public delegate void SettingCallback(int resKey, int lockMode, int times, int voffMode);

    /// <summary>
    /// Kept between shows, so the stepper reopens at the last confirmed count.
    /// </summary>
    public int times = 1;

    private SettingCallback settingCallback;

    public void setChordPracticeSettingCallback(SettingCallback callback)
    {
        settingCallback = callback;
    }

    // 标题：和弦组名和它的和弦
    public void show(int resKey, BITResource res)
    {
        // The resource's data must be a ChordGroupData; the cast throws otherwise.
        ChordGroupData data = (ChordGroupData)res.data;
        // For a group named Basics holding C and G, the title becomes "Basics：C G".
        showPanel(resKey, res.name + "：" + string.Join(" ", data.chordInforArr.Select(chord => chord.name)));
        getStepper("TimesStepper").init(1, 99, times, 1);
    }

    protected override void onSettingDone()
    {
        times = getStepper("TimesStepper").getCurrenValue();
        if (settingCallback != null)
        {
            // Without a registered callback, the count is still saved to times but reported to no
            // one.
            settingCallback(resKey, lockMode, times, voffMode);
        }
    }
}
