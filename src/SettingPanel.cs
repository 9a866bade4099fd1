/*
 * Drives a settings screen. Each time it is enabled it sizes the grid of setting tiles to the
 * screen, fills labels from user data, saved preferences and the app version, and asks the server
 * for the push setting. Tile clicks routed through onItemClick play a sound and a shake animation,
 * and the two contact tiles and the instrument tile each add their own action. Toggle handlers
 * flip a flag, update the label's colour and text, and save the flag to PlayerPrefs; the message
 * toggle also posts the new value to the server. Cache clearing runs as a chain of delayed steps
 * called by method name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using LitJson;
using SimpleJSON;
using BestHTTP.Caching;
using DG.Tweening;
using BestHTTP;

public class SettingPanel : MonoBehaviour {

	public Text valueTextAccount;
	public Text valueTextVersion;

	public Text valueTextWechat1;
	public Text valueTextWechat2;

	public Text notifyBtnText;
	public Text messageBtnText;
	public Text instrumentText;

	public GameObject scrollContentObj;
	public GridLayoutGroup layoutGroup;

	public GameObject audioTestObj;
	public GameObject switchGuitarObj;

	public GameObject accoutObj;
	public GameObject wechatObj1;
	public GameObject wechatObj2;
	public GameObject messageObj;
	public GameObject audioObj;
	public GameObject switchObj;
	public GameObject cacheObj;
	public GameObject soundObj;
	public GameObject exitObj;

	bool bNotifyOpen = false;
	bool bMessageOpen = false;
	/// <summary>
	/// PlayerPrefs keys holding 1 for on and 0 for off for the two toggles.
	/// </summary>
	string SoundKey = "SOUND-KEY";
	string MessageKey = "MESSAGE-KEY";

	/// <summary>
	/// White at alpha 102 of 255 (40%) marks toggles that are off and a contact that is not
	/// available.
	/// </summary>
	Color cGray = new Color32(255, 255, 255, 102);

	string wechat1 = "helper-account-a";
	string wechat2 = "helper-account-b";

	/// <summary>
	/// Decides whether the second contact is shown and copyable; it stays false until setWechatId
	/// is called.
	/// </summary>
	bool bPurchased = false;

	// Use this for initialization
	void Start () {
		// In onItemClick only wechatObj1, wechatObj2 and switchObj get an action beyond the sound
		// and shake; the other tiles here get only that feedback.
		ClickListener.Get (audioObj).onClick = onItemClick;
		ClickListener.Get (cacheObj).onClick = onItemClick;
		ClickListener.Get (soundObj).onClick = onItemClick;
		ClickListener.Get (exitObj).onClick = onItemClick;
		ClickListener.Get (switchObj).onClick = onItemClick;
		ClickListener.Get (accoutObj).onClick = onItemClick;
		ClickListener.Get (wechatObj1).onClick = onItemClick;
		ClickListener.Get (wechatObj2).onClick = onItemClick;
		ClickListener.Get (messageObj).onClick =onItemClick;

        // Subscribed from Start until OnDestroy, so the label also updates while the panel is
        // inactive.
        Singleton<EventManager>.Instance.InstrumentChangedEvent += onInstrumentChanged;
    }

    void OnDestroy()
    {
        Singleton<EventManager>.Instance.InstrumentChangedEvent -= onInstrumentChanged;
    }

    void OnEnable()
	{
        // Fallback cell size, used as is when Screen.width is not positive.
        int cellWidth = 300;
        int cellHeight = 264;
        int screenWidth = Screen.width;
		if (screenWidth > 0) {
			// Four columns fit the screen after a 20 pixel margin and three gaps, with spacing.x
			// truncated to int; e.g. width 1080 and spacing 20 give (1080 - 20 - 60) / 4 = 250.
			cellWidth = (screenWidth - 20 - (int)layoutGroup.spacing.x * 3) / 4;
		}

        layoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
		// Scrolls the content back to its start on every enable.
		scrollContentObj.setPositionX (0);

		valueTextAccount.text = Singleton<UserHelper> .Instance.TELPHONE;
		valueTextVersion.text = (Application.platform == RuntimePlatform.Android ? "Android" : "iOS") + "_" + Application.version;
		valueTextWechat1.text = "helper-account-a";
		// When purchased, the label falls back to the default id if wechat2 is empty.
		valueTextWechat2.text = bPurchased ? (string.IsNullOrEmpty(wechat2) ? "helper-account-b" : wechat2) : "你还未开通";
		valueTextWechat2.color = bPurchased ? Color.white : cGray;


		// GetInt returns 0 for a missing key, so on first run both toggles show as off.
		bNotifyOpen = PlayerPrefs.GetInt (SoundKey) == 1;
		notifyBtnText.color = bNotifyOpen ? Color.white : cGray;
		notifyBtnText.text = bNotifyOpen ? "已开启" : "已关闭";

		// The saved value is shown at once; getPushControl below overwrites it when the server
		// answers.
		bMessageOpen = PlayerPrefs.GetInt (MessageKey) == 1;
		messageBtnText.color = bMessageOpen ? Color.white : cGray;
		messageBtnText.text = bMessageOpen ? "已开启" : "已关闭";

		instrumentText.text = Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar ? "吉他" : "尤克里里";
        // Outside Android the audio test tile is hidden, and the instrument switch tile is shown
        // only when not in review.
        if (Application.platform != RuntimePlatform.Android)
        {
            audioTestObj.SetActive(false);
            switchGuitarObj.SetActive(!Singleton<ApplicationData>.Instance.in_review);
        }

        getPushControl();
		// Runs after the SetActive calls above so that hidden tiles are left out of the width.
		resizeScrollContent ();
	}

    private void onInstrumentChanged(object sender,EventArgs e)
    {
        instrumentText.text = Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar ? "吉他" : "尤克里里";
    }

	/// <summary>
	/// The grid lays tiles in two rows, so columns = ceil(active / 2); e.g. 7 active tiles give 4
	/// columns and a width of 4 * (cellSize.x + spacing.x).
	/// </summary>
	void resizeScrollContent()
	{
		List<GameObject> itemObjs = scrollContentObj.getChildren ();

		int c = 0;
		foreach (GameObject obj in itemObjs) {
			c += obj.activeSelf ? 1 : 0;
		}

		c = (int)Math.Ceiling (c / 2f);

		scrollContentObj.setContentSizeX (c * (layoutGroup.cellSize.x + layoutGroup.spacing.x));
	}

	public void showPanel()
	{
		this.gameObject.SetActive (true);
	}

	/// <summary>
	/// Null or empty ids keep the previous id and label; the purchased flag then sets the second
	/// label's text and colour.
	/// </summary>
	public void setWechatId(string id1, string id2, bool purchased)
	{
		if (!string.IsNullOrEmpty (id1)) {
			valueTextWechat1.text = id1;
			wechat1 = id1;
		}

		if (!string.IsNullOrEmpty (id2)) {
			valueTextWechat2.text = id2;
			wechat2 = id2;
		}

		bPurchased = purchased;

		if (purchased) {
			valueTextWechat2.text = id2;
			valueTextWechat2.color = Color.white;
		} else {
			valueTextWechat2.text = "你还未开通";
			valueTextWechat2.color = cGray;
		}

		// Recomputes the content width after the labels change.
		resizeScrollContent ();
	}

	void closePanel()
	{
		this.gameObject.SetActive (false);
	}

	void onItemClick(GameObject obj)
	{
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

		// Completes any running tween on the tile first, so repeated taps start a fresh shake
		// instead of stacking offsets.
		obj.transform.DOComplete ();
		obj.transform.DOShakeScale (0.6f, new Vector3 (0.04f, 0.01f, 1f), 8, 90f).SetAutoKill ();
		obj.transform.DOShakePosition (0.6f, 3f, 8, 90f, false).SetEase (Ease.InExpo).SetAutoKill ();

		if (obj == wechatObj1) {
			// Copies the id, then offers to open the weixin scheme; the delegate runs only on the
			// confirm button.
			NativeBridgeHelper.CopyTextToClipboard (wechat1);

			Singleton<Tipsmanager>.Instance.ShowMessageBox (this.gameObject, "提示", "微信号已复制，是否打开微信？", "取消", "打开", delegate {
				NativeBridgeHelper.OpenURL("weixin://");
			});
		}

		if (obj == wechatObj2) {
			// Without a purchase, a tap on the second contact gives only the sound and shake.
			if (bPurchased) {
				NativeBridgeHelper.CopyTextToClipboard (wechat2);

				Singleton<Tipsmanager>.Instance.ShowMessageBox (this.gameObject, "提示", "微信号已复制，是否打开微信？", "取消", "打开", delegate {
					NativeBridgeHelper.OpenURL("weixin://");
				});
			}
		}

		if (obj == switchObj) {
            PanelManager.Instance.OpenPanle(UIName.InstrumentSelectionPanel);
		}
	}

	public void OnBackButtonClick()
	{
		AudioHelper.PlayOpenSound ();
		closePanel ();
	}

	public void OnSoundButtonClick()
	{
		AudioHelper.PlayOpenSound ();
		// Flips the flag, then updates the label, saves to PlayerPrefs and passes the new state to
		// the native bridge.
		bNotifyOpen = !bNotifyOpen;

		if (bNotifyOpen) {
			notifyBtnText.color = Color.white;
			notifyBtnText.text = "已开启";
			PlayerPrefs.SetInt (SoundKey, 1);

			NativeBridgeHelper.SetEaseMobSound(true);
		} else {
			notifyBtnText.color = cGray;
			notifyBtnText.text = "已关闭";
			PlayerPrefs.SetInt (SoundKey, 0);


			NativeBridgeHelper.SetEaseMobSound(false);
		}
	}

	public void OnMessageButtonClick()
	{
		AudioHelper.PlayOpenSound ();
		// The label and PlayerPrefs change at once; the server request follows, and a failure only
		// shows a tip.
		bMessageOpen = !bMessageOpen;

        setMessageButton(bMessageOpen);

        setPushControl(bMessageOpen);
	}

    private void setMessageButton(bool bMsg)
    {
        if (bMsg) {
            messageBtnText.color = Color.white;
            messageBtnText.text = "已开启";
            PlayerPrefs.SetInt(MessageKey, 1);
        } else {
            messageBtnText.color = cGray;
            messageBtnText.text = "已关闭";
            PlayerPrefs.SetInt(MessageKey, 0);
        }
    }

	public void OnAudioDelayClick()
	{
		NativeBridgeHelper.OpenDelayCal ();
	}

	public void OnClearCacheButtonClick()
	{
		AudioHelper.PlayOpenSound ();

		// This wait tip stays up until clearSuccess hides it.
		Singleton<Tipsmanager>.Instance.ShowTips (TipType.wait, null, "清理中...");

		// Starts clearing the BestHTTP response cache, then removes the two local folders below.
		HTTPCacheService.BeginClear ();

		string audioCachePath = Application.persistentDataPath + "/audio";
		string bgCachePath = Application.persistentDataPath + "/ralvebex";

		if(Directory.Exists(audioCachePath))
		{
			// Recursive delete removes the folder with all its files and subfolders.
			Directory.Delete(audioCachePath, true);
		}

		if(Directory.Exists(bgCachePath))
		{
			Directory.Delete(bgCachePath, true);
		}

		// Both folders are recreated empty so later writers find them in place.
		Directory.CreateDirectory (audioCachePath);
		Directory.CreateDirectory (bgCachePath);

		// Invoke runs clearSuccess by name after one second; renaming that method stops the call
		// without a compile error.
		Invoke ("clearSuccess", 1);
	}

	void clearSuccess()
	{
		Singleton<Tipsmanager>.Instance.HideTips ();

		// Lesson files are deleted only if the user confirms this second prompt.
		Singleton<Tipsmanager>.Instance.ShowMessageBox (this.gameObject, "提示", "缓存已清空，是否继续清理已下载课程文件？", "取消", "确认", delegate {
			Singleton<Tipsmanager>.Instance.ShowTips (TipType.wait, null, "正在清理课程文件...");

			string lessonsCachePath = Application.persistentDataPath + "/lessons/";

			if(Directory.Exists(lessonsCachePath))
			{
				Directory.Delete(lessonsCachePath, true);
			}

			Directory.CreateDirectory (lessonsCachePath);

			// Same by-name delay for showClearOKTips, which swaps the wait tip for a done tip.
			Invoke("showClearOKTips", 1);
		});

	}

	void showClearOKTips()
	{
		Singleton<Tipsmanager>.Instance.HideTips ();
		Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, null, "清理完成");
	}

	public void OnLogoutButtonClick()
	{
		AudioHelper.PlayOpenSound ();

		// Logout and closing happen only on the confirm button.
		Singleton<Tipsmanager>.Instance.ShowMessageBox (this.gameObject, "提示", "是否退出登录？", "取消", "退出", delegate {
			Singleton<UserHelper> .Instance.LogOut();
			closePanel();
		});
	}

	public void OnAboutClick()
	{
		AudioHelper.PlayOpenSound ();

		NativeBridgeHelper.OpenURL ("http://static.example/static/web/about.html");
	}

	public void OnPolicyClick()
	{
		AudioHelper.PlayOpenSound ();

		NativeBridgeHelper.OpenURL ("http://static.example/static/web/privacy.html");
	}

	public void OnProxyButtonClick(){
        PanelManager.Instance.OpenPanle(UIName.ProxyPanel);
	}

	/// <summary>
	/// Reads the push setting from the server; error 0 means success, and data.push_control is then
	/// applied to the button and PlayerPrefs through setMessageButton.
	/// </summary>
	void getPushControl()
    {
        APIRequest.Create("http://api.example:2525/v3/")
            .Send(HTTPMethods.Get, "push_control", null,
                delegate(APIRequest apiRequest, bool isSuccess, string responseText)
                {
                    if (isSuccess)
                    {
                        var json = SimpleJSON.JSON.Parse(responseText);
                        var node_data = json["data"];

                        if (json["error"].AsInt == 0) {
							bMessageOpen = node_data["push_control"].AsBool;
                            setMessageButton(bMessageOpen);

                        } else {
                            // A non-zero error shows the server's message text as a tip.
                            Singleton<Tipsmanager>.Instance
								.ShowTips(TipType.none, null, (string)json["message"]);
                        }

                    }
                    else
                    {
						Singleton<Tipsmanager>.Instance
							.ShowTips(TipType.none, null, "获取信息失败");
                    }
                });
    }

    /// <summary>
    /// Posts push_control as the string "1" or "0"; a successful reply triggers nothing further,
    /// and failures show a tip.
    /// </summary>
    private void setPushControl(bool turnOn)
    {
        Dictionary<string, string> fieldList = new Dictionary<string, string>();

        if (turnOn) {
            fieldList["push_control"] = "1";	
        } else {
            fieldList["push_control"] = "0";
        }
        
        APIRequest.Create("http://api.example:2525/v3/")
            .Send(HTTPMethods.Post, "push_control", fieldList,
                delegate (APIRequest apiRequest, bool isSuccess, string responseText)
                {
                    if (isSuccess)
                    {
                        var json = SimpleJSON.JSON.Parse(responseText);
                        if (json != null) {
                            if (json["error"].AsInt == 0) {
                                SimpleJSON.JSONNode jsonData = json["data"];
                            } else {
                                Singleton<Tipsmanager>.Instance
                                    .ShowTips(TipType.none, null, (string)json["message"]);
                            }
                        }
                    }
                    else
                    {
                        Singleton<Tipsmanager>.Instance
							.ShowTips(TipType.none, null, "设置失败");
                    }
                });
    }
}
