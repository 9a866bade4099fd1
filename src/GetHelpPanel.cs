/*
 * Shows a help popup with a WeChat ID, a QR code and an avatar. By default it uses the service
 * account from ApplicationData, and it switches to the current teacher's account when the course
 * is purchased and a teacher is set. Tapping the QR code copies the ID and offers to open WeChat,
 * and the chat button opens a chat with the teacher's uid.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using DG.Tweening;

public class GetHelpPanel : MonoBehaviour
{
    public GameObject alertObj;
    public Image wechatQrImage;
    public Text wechatID;
    public Image avatarImage;
    public Text chatButtonText;


    private static Callback kj;

    void Awake()
    {
    }


    // Use this for initialization
    void Start()
    {
        alertObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // Grows the popup from 0.1 to 1.1 scale over 0.5 seconds with a bouncing ease.
        alertObj.transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f).SetEase(Ease.OutBounce);

        string xiaotaoWechat_id = Singleton<ApplicationData>.Instance.service_wechat_id;
        string xiaotaoWechat_qrcode_url = Singleton<ApplicationData>.Instance.service_wechat_url;

        if (Singleton<LessonData>.Instance.courseData.purchased && Singleton<StudentData>.Instance.curteacher != null)
        {
            xiaotaoWechat_id = Singleton<StudentData>.Instance.curteacher.wechat_id;
            xiaotaoWechat_qrcode_url = Singleton<StudentData>.Instance.curteacher.wechat_qrcode_url;
        }

        wechatID.text = xiaotaoWechat_id;

        Singleton<LoadManager>.Instance.LoadImage(
            xiaotaoWechat_qrcode_url,
            wechatQrImage
            );

        // The avatar depends only on whether a teacher exists, not on the purchase check used for
        // the WeChat details.
        string avatar_url = Singleton<StudentData>.Instance.curteacher == null ? Singleton<LessonData>.Instance.teacher_avatar : Singleton<StudentData>.Instance.curteacher.iconUrlStr;

        Singleton<LoadManager>.Instance.LoadImage(avatar_url, avatarImage);

        ClickListener.Get(wechatQrImage.gameObject).onClick = OnCodeClick;
    }

    private void OnCodeClick(GameObject obj)
    {
        // Copies from the displayed text, so it strips a label in front of a full-width or ASCII
        // colon; "ID：abc" becomes "abc". Only the segment after the first colon is kept, so
        // "a:b:c" yields "b".
        string copystr = wechatID.text;
        if (copystr.Contains("："))
        {
            copystr = copystr.Split('：')[1];
        }

        if (copystr.Contains(":"))
        {
            copystr = copystr.Split(':')[1];
        }

        NativeBridgeHelper.CopyTextToClipboard(copystr);
        Singleton<Tipsmanager>.Instance.ShowMessageBox(this.gameObject, "提示", "微信号已复制，是否打开微信？", "取消", "打开", delegate() {
            NativeBridgeHelper.OpenURL("weixin://");
        }, null);
    }

    public void OnChatButtonClick()
    {
        // Does nothing while a login prompt is pending or no teacher is set.
        if (Singleton<UserHelper>.Instance.needShowLogin) return;
        if (Singleton<StudentData>.Instance.curteacher == null) return;

        string targetUID = Singleton<StudentData>.Instance.curteacher.userid.ToString();
        NativeBridgeHelper.OpenChatWithUID(targetUID);
    }



    public void OnCloseButtonClick()
    {
        PanelManager.Instance.Close(UIName.GetHelpPanel);
    }


}
