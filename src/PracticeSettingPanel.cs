/*
 * Shared base for the practice setting panels. showPanel fills in the title and sets both toggles
 * from lockMode and voffMode. OK reads the toggles back as 0 or 1, hides the panel and calls the
 * subclass's onSettingDone. Close only hides the panel and calls the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

// 编辑器里“稳步练习”设置面板的共同部分：标题写资源名和内容，是否必须通过、是否接着录讲解（停止解说按钮），确定与关闭
public abstract class PracticeSettingPanel : MonoBehaviour
{
    // 大于 0 表示必须通过
    public int lockMode;
    public int voffMode;

    protected int resKey;
    private Callback closeCallback;
    private bool listening = false;

    public void setCloseCallback(Callback callback)
    {
        closeCallback = callback;
    }

    // 显示面板，开关是上次设置的
    protected void showPanel(int resKey, string title)
    {
        this.resKey = resKey;
        gameObject.SetActive(true);
        gameObject.getChildByName("NameText").setText(title);
        getToggle("LockToggle").isOn = lockMode > 0;
        getToggle("VoffToggle").isOn = voffMode > 0;
        // Listeners are added on the first show only; without the flag, each reopening would add
        // another pair and fire OK and close once per show.
        if (!listening)
        {
            gameObject.getChildByName("OkButton").GetComponent<Button>().onClick.AddListener(OnOkClick);
            gameObject.getChildByName("CloseButton").GetComponent<Button>().onClick.AddListener(OnCloseClick);
            listening = true;
        }
    }

    protected Toggle getToggle(string name)
    {
        return gameObject.getChildByName(name).GetComponent<Toggle>();
    }

    protected Stepper getStepper(string name)
    {
        return gameObject.getChildByName(name).GetComponent<Stepper>();
    }

    // 确定：读回面板上的设置，交给回调
    public void OnOkClick()
    {
        // Stored as exactly 0 or 1, so an earlier value such as 2 comes back as 1.
        lockMode = getToggle("LockToggle").isOn ? 1 : 0;
        voffMode = getToggle("VoffToggle").isOn ? 1 : 0;
        gameObject.SetActive(false);
        onSettingDone();
    }

    protected abstract void onSettingDone();

    // 关闭
    public void OnCloseClick()
    {
        // Closing leaves lockMode and voffMode as they were, so the next showPanel shows the last
        // confirmed settings.
        gameObject.SetActive(false);
        if (closeCallback != null)
        {
            closeCallback();
        }
    }
}
