/*
 * Drives a user-profile screen. When the panel is enabled it shows cached user data, then fetches
 * the profile from a v3 endpoint and lays out the study statistics. It also keeps a message badge
 * in sync with a shared event, and lets the user edit their nickname and avatar through a popup
 * that posts to v1 endpoints. A separate flow sends an activation code and opens a follow-up
 * panel. Every successful server change is written back to the shared UserHelper data and saved
 * before refreshView redraws from it, so the view always reads from that store rather than from
 * responses directly.
 */
using System.Collections.Generic;
using BestHTTP;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UtilExtend;

public class UserCenterPanel : MonoBehaviour
{
    public GameObject badgeImageObj;
    public Text badgeText;
    public Text titleText;
    public Text descText;
    public Image avatarImage;
    public Text text1;
    public Text text2;
    public GameObject textObj1;
    public GameObject textObj2;
    public GameObject codeButtonObj;
    public GameObject buttonMessageObj;

    public GameObject editProfilePanelObj;
    public GameObject editProfileAlertObj;
    public Image editAvatarImage;
    public InputField editNicknameInput;

    public SettingPanel settingPanel;
    /// <summary>
    /// Local path of an avatar picked in the current edit session; openEditPanel clears it, and a
    /// non-empty value makes a submit also upload the image.
    /// </summary>
    string selectedAvatarPath;

    void Awake()
    {
        Singleton<EventManager>.Instance.OnGetMessageCountEvent += OnGetMessageCount;
        // Invoked once by hand with null arguments so the badge matches the current count at
        // creation, without waiting for the first event.
        OnGetMessageCount(null, null);

    }

    void OnDestroy()
    {
        // Unsubscribing keeps the singleton's event from calling back into a destroyed panel.
        Singleton<EventManager>.Instance.OnGetMessageCountEvent -= OnGetMessageCount;
    }

    void OnGetMessageCount(object sender, System.EventArgs e)
    {
        int messageCount = NativeBridgeHelper.Instance.messageCount;
        // Zero or a negative count hides the badge entirely rather than showing "0".
        if (messageCount > 0)
        {
            badgeImageObj.SetActive(true);
            badgeText.text = messageCount.ToString();
        }
        else
        {
            badgeImageObj.SetActive(false);
        }
    }

    void Start()
    {
        // Seeds both counters with "0" and sizes them, so the unit labels sit correctly before the
        // profile response arrives.
        text1.text = "0";
        text1.gameObject.setContentSizeX(text1.preferredWidth);
        // Places the unit label 10 units to the right of the number's right edge, measured from
        // the number's position plus its preferred width.
        textObj1.setPositionX(text1.gameObject.getPosition().x + text1.preferredWidth + 10);

        text2.text = "0";
        text2.gameObject.setContentSizeX(text2.preferredWidth);
        textObj2.setPositionX(text2.gameObject.getPosition().x + text2.preferredWidth + 10);
    }

    void OnEnable()
    {
        // Draws the cached nickname and avatar immediately; getMyData then fetches fresh data and
        // calls refreshView again when it succeeds.
        refreshView();
        getMyData();
    }

    public void OnEditButtonClick()
    {
        AudioHelper.PlayOpenSound();
        openEditPanel();
    }

    public void OnSettingButtonClick()
    {
        AudioHelper.PlayOpenSound();
        settingPanel.showPanel();
    }

    public void OnMessageButtonClick()
    {
        AudioHelper.PlayOpenSound();
        NativeBridgeHelper.OpenChatWithUID(string.Empty);
    }

    void getMyData()
    {
        string path = "me";
        // The v3 API reports failure through "error" (non-zero) and "message", unlike the v1 calls
        // below, which use "result" and "desc".
        APIRequest apiRequest = APIRequest.Create("http://api.learnapp.example:2525/v3/");
        apiRequest.Send(HTTPMethods.Get, path, null, (APIRequest _apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode node = JSONNode.Parse(responseText);
                // A response with no "data" node is dropped silently, with no tip shown.
                if (node == null || node["data"].IsNull) return;
                if (node["error"].AsInt != 0)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "错误：" + (string)node["message"]);
                    return;
                }

                var data = node["data"].AsObject;

                string nickname = data["nickname"];
                string headUrl = data["avatar"];
                Singleton<UserHelper>.Instance.myUserData.nickname = nickname;
                Singleton<UserHelper>.Instance.myUserData.avatar_url = headUrl;
                // Nickname and avatar are persisted before the view uses them, so refreshView and
                // later panel openings read the new values.
                Singleton<UserHelper>.Instance.reSaveUserData();

                string studyDesc = data["study_desc"];
                int studyDuration = data["study_duration"].AsInt;
                int playedBeats = data["played_beats"].AsInt;

                string service_wechat = data["service_wechat"];
                string teacher_wechat = data["teacher_wechat"];
                bool isOpenPaycard = data["purchased"].AsBool;

                // Durations under 60 are shown in seconds; otherwise integer division gives whole
                // minutes, e.g. 125 becomes 2 with the minute unit and the remaining 5 seconds are
                // dropped.
                if (studyDuration < 60)
                {
                    textObj1.setText("秒");
                }
                else
                {
                    studyDuration /= 60;
                    textObj1.setText("分钟");
                }

                descText.text = studyDesc;
                // The description width set here is what refreshView later uses to place the code
                // button beside it.
                descText.gameObject.setContentSizeX(descText.preferredWidth);
                text1.text = studyDuration.ToString();
                text2.text = playedBeats.ToString();

                text1.gameObject.setContentSizeX(text1.preferredWidth);
                textObj1.setPositionX(text1.gameObject.getPosition().x + text1.preferredWidth + 10);

                text2.gameObject.setContentSizeX(text2.preferredWidth);
                textObj2.setPositionX(text2.gameObject.getPosition().x + text2.preferredWidth + 10);

                // Passes the two contact IDs and the purchase flag on to the settings panel.
                settingPanel.setWechatId(service_wechat, teacher_wechat, isOpenPaycard);

                refreshView();
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误：" + responseText);
            }
        });
    }

    void openEditPanel()
    {
        // Cleared on every opening so an image picked in an earlier, cancelled session is not
        // uploaded on the next submit.
        selectedAvatarPath = null;
        editProfilePanelObj.SetActive(true);
        // From() tweens the scale from 0.1 back up to the popup's current scale, so the alert
        // grows in with a bounce.
        editProfileAlertObj.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).From().SetEase(Ease.OutBounce).SetAutoKill(true);

        editNicknameInput.text = Singleton<UserHelper>.Instance.myUserData.nickname;
        Singleton<LoadManager>.Instance.LoadImage(Singleton<UserHelper>.Instance.myUserData.avatar_url, editAvatarImage);
    }

    void closeEditPanel()
    {
        editProfilePanelObj.SetActive(false);
    }

    public void OnCloseEditButtonClick()
    {
        AudioHelper.PlayOpenSound();
        closeEditPanel();
    }

    public void OnSubmitEditButtonClick()
    {
        AudioHelper.PlayOpenSound();
        string nickname = editNicknameInput.text;

        if (string.IsNullOrEmpty(nickname))
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "请输入昵称！");
            return;
        }

        // Length is counted in UTF-16 characters, and 3 to 15 inclusive passes: a 2-character name
        // is rejected and a 15-character name is accepted.
        if (nickname.Length < 3 || nickname.Length > 15)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "昵称字数必须在3-15字以内！");
            return;
        }

        Dictionary<string, string> updateDataDict = new Dictionary<string, string>();
        updateDataDict["nickname"] = nickname;

        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, null, "正在修改...");
        string path = "user/modify";
        APIRequest apiRequest = APIRequest.Create("http://api.learnapp.example/v1/");
        apiRequest.Send(HTTPMethods.Post, path, updateDataDict, (APIRequest _apiRequest, bool isSuccess, string responseText) =>
        {
            // The wait tip is hidden first, on every outcome, including the silent return when
            // "data" is missing.
            Singleton<Tipsmanager>.Instance.HideTips();
            if (isSuccess)
            {
                JSONNode node = JSONNode.Parse(responseText);
                if (node == null || node["data"].IsNull) return;
                if (node["result"].AsInt != 1)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + (string)node["desc"]);
                    return;
                }

                Singleton<UserHelper>.Instance.myUserData.nickname = nickname;
                Singleton<UserHelper>.Instance.reSaveUserData();
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "修改成功。");
                refreshView();
                // Invoke looks the method up by its name string, so renaming closeEditPanel would
                // stop the popup from closing; the one-second delay leaves the success tip
                // visible.
                Invoke("closeEditPanel", 1);
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "修改失败。");
            }
        });

        // The avatar upload is sent immediately after the nickname request is sent, without
        // waiting for its result, so the two complete independently.
        if (!string.IsNullOrEmpty(selectedAvatarPath))
        {
            uploadAvatar(selectedAvatarPath);
        }

    }

    public void OnChooseAvatarButtonClick()
    {
        AudioHelper.PlayOpenSound();
        // The callback is registered before the photo library opens, so the picked path returns to
        // onImagePicked.
        NativeBridgeHelper.Instance.onImagePickedCallback = onImagePicked;
        NativeBridgeHelper.OpenPhotoLibrary(Singleton<UserHelper>.Instance.UID);
    }

    public void onImagePicked(string path)
    {
        selectedAvatarPath = path;
        Debug.Log("path_______" + path);
        // Only the preview in the edit popup changes here; nothing is sent until the user submits.
        Singleton<LoadManager>.Instance.LoadImage(path, editAvatarImage);
    }

    public void onPictureUrl(string url)
    {
        Debug.Log("onPictureUrl______________" + url);
        // Forwards the received URL back to the native side unchanged.
        NativeBridgeHelper.Instance.sendUrl2Android(url);
    }

    void uploadAvatar(string filePath)
    {
        string path = "user/avatar";
        APIRequest apiRequest = APIRequest.Create("http://api.learnapp.example/v1/");

        // The field dictionary is null; the picked file path is passed as the last argument to
        // Send instead.
        apiRequest.Send(HTTPMethods.Post, path, null, (APIRequest _apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode node = JSONNode.Parse(responseText);
                if (node == null || node["data"].IsNull) return;
                if (node["result"].AsInt != 1)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "错误：" + (string)node["desc"]);
                    return;
                }
                JSONNode data = node["data"];

                // The new avatar URL arrives in the response's "header" field and replaces the
                // cached avatar_url.
                string headUrl = data["header"];
                Singleton<UserHelper>.Instance.myUserData.avatar_url = headUrl;
                Singleton<UserHelper>.Instance.reSaveUserData();
                refreshView();
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "头像修改失败。");
            }
        }, filePath);
    }

    void refreshView()
    {
        titleText.text = Singleton<UserHelper>.Instance.myUserData.nickname + "，你好！";
        Singleton<LoadManager>.Instance.LoadImage(Singleton<UserHelper>.Instance.myUserData.avatar_url, avatarImage);

        // The activation-code button stays visible unless both the parenting and the tutorial
        // purchases are recorded.
        if (!Singleton<ApplicationData>.Instance.has_purchased_parenting || !Singleton<ApplicationData>.Instance.has_purchased_tutorial)
        {
            codeButtonObj.SetActive(true);
            // Puts the button 20 units right of the description's right edge. On the first enable
            // this uses whatever width descText had before the profile response set it.
            codeButtonObj.setPositionX(descText.gameObject.getPosition().x + descText.gameObject.getContentSize().x + 20f);
        }
        else
        {
            codeButtonObj.SetActive(false);
        }
    }

    public void OnCodeButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        Singleton<Tipsmanager>.Instance.ShowInputCodePanle(null, OnInputCallback, "输入激活码", "购买官方合作琴可获得激活码");
    }

    void OnInputCallback(string codeStr)
    {
        Dictionary<string, string> parms = new Dictionary<string, string>();
        parms["code"] = codeStr;

        APIRequest.Create("http://api.learnapp.example:2525/v3/").Send(HTTPMethods.Post, "exchange/", parms,
        (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode node = JSONNode.Parse(responseText);
                JSONNode data = node["data"];
                // A zero "error" only means the request was handled. The code counts as redeemed
                // only when data.error_code is also zero, and the message tip is shown in both
                // cases.
                if (node["error"].AsInt == 0)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, (string)data["message"]);
                    if (data["error_code"].AsInt == 0)
                    {
                        Singleton<GoPayPanelData>.Instance.title = (string)data["title"];
                        showNewStudent();
                        // The pay callback is optional and is invoked with true only after a
                        // successful redemption.
                        if (PayHelper.Instance.onPayCallback != null)
                        {
                            PayHelper.Instance.onPayCallback(true);
                        }
                        
                    }
                }
                else
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, (string)node["message"]);
                }
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "激活失败");
            }
        }
        );
    }

    void showNewStudent()
    {
        // The flag key is scoped per user by prefixing the UID. It is set to 1 after the panel is
        // opened, so it records that this user has been shown the panel.
        string key = Singleton<UserHelper>.Instance.UID + "-showNewStudent";
        Singleton<GoPayPanelData>.Instance.goods_id = Singleton<ApplicationData>.Instance.tutorial_goods_id;
        PanelManager.Instance.OpenPanle(UIName.NewStudentPanel, null);
        PlayerPrefs.SetInt(key, 1);
    }


}
