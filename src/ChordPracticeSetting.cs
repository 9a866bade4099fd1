using UnityEngine;
using BIT;

// 编辑器里和弦资源“稳步练习”的设置面板：是否必须通过、练习次数、是否接着录练习区间
public class ChordPracticeSetting : MonoBehaviour
{
    public delegate void SettingCallback(int resKey, int lockMode, int times, int voffMode);

    // 大于 0 表示必须通过
    public int lockMode;
    public int times = 1;
    public int voffMode;

    private int resKey;
    private SettingCallback settingCallback;
    private Callback closeCallback;

    public void setChordPracticeSettingCallback(SettingCallback callback)
    {
        settingCallback = callback;
    }

    public void setCloseCallback(Callback callback)
    {
        closeCallback = callback;
    }

    public void show(int resKey, BITResource res)
    {
        this.resKey = resKey;
        gameObject.SetActive(true);
    }

    // 确定
    public void OnOkClick()
    {
        gameObject.SetActive(false);
        if (settingCallback != null)
        {
            settingCallback(resKey, lockMode, times, voffMode);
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
