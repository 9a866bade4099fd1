/*
 * Shows one toggle per string for a tuner resource and returns the choices as a 1/0 array through
 * the callback from setSettingCallback. show keeps practiceRuleArr when its length matches the
 * string count and otherwise resets it to all 1; it then writes the array into the toggles.
 * onSettingDone reads the toggles back into a cloned array.
 */
using BIT;
using UnityEngine;

// 编辑器里调音器资源“稳步练习”的设置面板：是否必须通过、要调的弦、是否接着录练习区间
public class TunerPracticeSetting : PracticeSettingPanel
{
    public delegate void SettingCallback(int resKey, int lockMode, int[] practiceRuleArr, int voffMode);

    // 每根弦是否要调：1 要，0 不要
    public int[] practiceRuleArr;

    private SettingCallback settingCallback;

    public void setSettingCallback(SettingCallback callback)
    {
        settingCallback = callback;
    }

    // tunerType：0 吉他 6 根弦，其它尤克里里 4 根弦；每根弦一个开关，写着弦号和音名
    public void show(int resKey, BITResource res, int tunerType)
    {
        // res.data must be a TunerData, or the cast throws. A null tunerInfo only drops the name
        // from the title and the note names from the labels.
        TunerInfo tunerInfo = ((TunerData)res.data).tunerInfo;
        showPanel(resKey, res.name + (tunerInfo != null ? "：" + tunerInfo.name : string.Empty));
        int stringNum = tunerType == 0 ? 6 : 4;
        // Example: moving from guitar to ukulele replaces a six-entry array with {1, 1, 1, 1}.
        if (practiceRuleArr == null || practiceRuleArr.Length != stringNum)
        {
            practiceRuleArr = new int[stringNum];
            for (int i = 0; i < stringNum; i++)
            {
                practiceRuleArr[i] = 1;
            }
        }
        // Walks all six toggles so that the two extra ones are hidden for a four-string
        // instrument.
        for (int i = 0; i < 6; i++)
        {
            GameObject stringObj = gameObject.getChildByName("StringToggle" + i);
            stringObj.setVisible(i < stringNum);
            if (i < stringNum)
            {
                stringObj.getChildByName("Label").setText((i + 1) + "弦 " + (tunerInfo != null && tunerInfo.keys != null && i < tunerInfo.keys.Length ? tunerInfo.keys[i] : string.Empty));
                getToggle("StringToggle" + i).isOn = practiceRuleArr[i] == 1;
            }
        }
    }

    protected override void onSettingDone()
    {
        // 每次交出新的数组：已记下的练习事件留着它们自己的
        practiceRuleArr = (int[])practiceRuleArr.Clone();
        for (int i = 0; i < practiceRuleArr.Length; i++)
        {
            practiceRuleArr[i] = getToggle("StringToggle" + i).isOn ? 1 : 0;
        }
        if (settingCallback != null)
        {
            settingCallback(resKey, lockMode, practiceRuleArr, voffMode);
        }
    }
}
