/*
 * Shows a confirmation panel after a course is activated. Awake fills the heading and description
 * from the purchase title, sets a per-user flag in PlayerPrefs, hooks the QR code click and plays
 * a bounce-in scale. Clicking the code copies a contact ID and offers to open WeChat; closing goes
 * through PanelManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Class NewStudentPanel. 新手入门课 
/// </summary>
public class NewStudentPanel : MonoBehaviour
{
    public Text titleText;
    public Text desText;
    public GameObject panelObj;
    public GameObject qrCodeObj;
    private static Callback kv;

    private void Awake()
    {
        var titleStr = string.IsNullOrEmpty(GoPayPanelData.Instance.title) ? "AI音乐学院" : GoPayPanelData.Instance.title;
        // A title containing the beginner-course phrase gets the enrolment heading and is cut down
        // to that phrase for the description.
        if (titleStr.Contains("新手入门"))
        {
            titleText.text = "恭喜您已被正式录取为AI音乐学院的学员！";
            titleStr = "新手入门";
        }
        else
        {
            titleText.text = "课程激活成功";
        }
        desText.text = string.Format("老师将陪伴您一起完成“{0}”课程", titleStr);
        string showNewStudentStr = UserHelper.Instance.UID + "-showNewStudent";
        // The key includes the UID, so the flag is kept per user.
        PlayerPrefs.SetInt(showNewStudentStr, 1);
        ClickListener.Get(qrCodeObj).onClick = OnCodeClick;
        // From() starts the panel at 0.1 scale and grows it to its set scale over 0.3 seconds.
        panelObj.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f).From().SetEase(Ease.OutBounce);
    }

    private void OnCodeClick(GameObject obj)
    {
        NativeBridgeHelper.CopyTextToClipboard("teacher-wechat-id");
        Tipsmanager.Instance.ShowMessageBox(this.gameObject, "提示", "微信号已复制，是否打开微信？", "取消", "打开", delegate ()
        {
            NativeBridgeHelper.OpenURL("weixin://");
        }
        , null);
    }

    public void OnCloseButtonClick()
    {
        PanelManager.Instance.Close(UIName.NewStudentPanel);
    }
}
