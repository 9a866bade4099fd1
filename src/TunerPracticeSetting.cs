using UnityEngine;
using BIT;

// 编辑器里调音器资源“稳步练习”的设置面板：是否必须通过、要调的弦、是否接着录练习区间
public class TunerPracticeSetting : MonoBehaviour
{
    public delegate void SettingCallback(int resKey, int lockMode, int[] practiceRuleArr, int voffMode);

    // 1 表示必须通过
    public int lockMode;
    // 每根弦是否要调：1 要，0 不要
    public int[] practiceRuleArr;
    public int voffMode;

    private int resKey;
    private SettingCallback settingCallback;
    private Callback closeCallback;

    public void setSettingCallback(SettingCallback callback)
    {
        settingCallback = callback;
    }

    public void setCloseCallback(Callback callback)
    {
        closeCallback = callback;
    }

    // tunerType：0 吉他 6 根弦，其它尤克里里 4 根弦
    public void show(int resKey, BITResource res, int tunerType)
    {
        this.resKey = resKey;
        practiceRuleArr = new int[tunerType == 0 ? 6 : 4];
        for (int i = 0; i < practiceRuleArr.Length; i++)
        {
            practiceRuleArr[i] = 1;
        }
        gameObject.SetActive(true);
    }

    // 确定
    public void OnOkClick()
    {
        gameObject.SetActive(false);
        if (settingCallback != null)
        {
            settingCallback(resKey, lockMode, practiceRuleArr, voffMode);
        }
    }

    // 关闭
    public void OnCloseClick()
    {
        gameObject.SetActive(false);
        if (closeCallback != null)
        {
            closeCallback();
        }
    }
}
