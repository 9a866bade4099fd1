/*
 * Runs a bottom tab bar. Tapping a text item moves a cursor under it with a tween, swaps highlight
 * colour and font, and raises onTabbarItemChanged with the matching TabbarType; the user-center
 * button instead hides the cursor and tints its own image. Global events keep the bar in step:
 * login and logout toggle the avatar and message badge, an instrument change hides or shows the
 * third item and shifts its neighbours, and Bluetooth events swap the button background sprite.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class TabbarNode : MonoBehaviour {

	public List<GameObject> items;
	public GameObject cursorObj;

	/// <summary>
	/// Values 0 to 4 match indexes in items, so ClickItem casts the index directly; UserCenter has
	/// no item and is raised only by OnUserCenterClick.
	/// </summary>
	public enum TabbarType
	{
		Home = 0,
		Tutorial = 1,
		Parenting = 2, 
		Advance = 3,
		MusicLibrary = 4,
		UserCenter = 5
	}

    [System.Serializable]
    public class TabbarEvent: UnityEvent<TabbarType> {
    }

	GameObject curItem;

	Color[] colors;
	Font[] fonts;
	public TabbarEvent onTabbarItemChanged;
	public GameObject tunerButtonObj;
	public GameObject btButtonObj;

	public GameObject meButtonObj;

	public Image meButtonImage;
	public Image bgButtonImage; 
	public Sprite[] bgImages;

    public GameObject avatarBgObj;
	public GameObject avatarObj;
	public Image avatarImg;

    public GameObject badgeObj;

	// Use this for initialization
	void Awake () {
		curItem = items [0];
		Text item1 = items [0].GetComponent<Text> ();
		Text item2 = items [1].GetComponent<Text> ();

		// Assumes items[0] starts in the highlighted style and items[1] in the normal style:
		// colors[0] and fonts[0] mark a selected tab, index 1 an unselected one, and colors[2]
		// tints the user-center button.
		colors = new Color[]{ 
			item1.color,
			item2.color,
			Util.hexToColor("#BA6A9B")
		};

		fonts = new Font[]{item1.font, item2.font};

	}

	void Start()
	{
		BLEHelper.instance.onDeviceConnected += OnDeviceConnected;
		BLEHelper.instance.onDeviceConnectFailed += onDeviceConnectFailed;

		Singleton<EventManager>.Instance.LoginEvent += onLoginSuccess;
		// One handler serves login and logout because it reads isLoggedIn each time.
		Singleton<EventManager>.Instance.LogoutEvent += onLoginSuccess;
        Singleton<EventManager>.Instance.InstrumentChangedEvent += onInstrumentChanged;

        Singleton<EventManager>.Instance.OnGetMessageCountEvent +=OnGetMessageCount;

		
		// Calls with null arguments sync the bar with the current login and instrument state,
		// since events raised before Start were not heard.
		onLoginSuccess (null, null);
		onInstrumentChanged (null,null);
	}

	void OnDestroy()
	{
		Singleton<EventManager>.Instance.LoginEvent -= onLoginSuccess;
		Singleton<EventManager>.Instance.LogoutEvent -= onLoginSuccess;
		Singleton<EventManager>.Instance.InstrumentChangedEvent -= onInstrumentChanged;
		Singleton<EventManager>.Instance.OnGetMessageCountEvent -= OnGetMessageCount;
	}

    private void OnGetMessageCount(object sender,EventArgs e)
    {
        int cnt = NativeBridgeHelper.Instance.messageCount;
        badgeObj.SetActive(cnt > 0);
    }

	private void onLoginSuccess(object sender,EventArgs e)
	{
		avatarObj.SetActive (Singleton<UserHelper> .Instance.isLoggedIn);
		avatarBgObj.SetActive (Singleton<UserHelper> .Instance.isLoggedIn);

        // The badge is hidden first; when logged in, OnGetMessageCount shows it again if the count
        // is above zero.
        badgeObj.SetActive(false);
		

		if (Singleton<UserHelper> .Instance.isLoggedIn) {
			//如果已经登录,获取头像
			Singleton<LoadManager>.Instance.LoadImage(Singleton<UserHelper> .Instance.myUserData.avatar_url,avatarImg);
            OnGetMessageCount(null, null);
		}
	}

	public void onInstrumentChanged(object sender,EventArgs e){

	
        // The guitar layout hides the third item and the Bluetooth button and spreads items 1 and
        // 3 over the gap; the other layout restores them at fixed x positions.
        if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar)
        {
            items[2].SetActive(false);
            items[1].setPositionX(270);
            items[3].setPositionX(520);
            
            btButtonObj.SetActive(false);
            tunerButtonObj.setPositionX(-180);
			
        }
        else
        {
            items[2].SetActive(true);
            items[1].setPositionX(213);
            items[3].setPositionX(583);

            btButtonObj.SetActive(true);
            tunerButtonObj.setPositionX(-317);
			
        }

		meButtonObj.SetActive (true);
	}

    public void refreshInReviewStatus()
    {
    }


	void OnDeviceConnected(BLEDevice device){
		// Reads isConnected rather than trusting the event: bgImages[0] is the disconnected sprite
		// and bgImages[1] the connected one.
		if (BLEHelper.instance.isConnected) {
			bgButtonImage.sprite = bgImages[1];
		} else {
			bgButtonImage.sprite = bgImages[0];
		}
	}

	void onDeviceConnectFailed(){
		bgButtonImage.sprite = bgImages[0];
	}

	public void OnItemClick(int index){
		// A tap resets courseid to 0; calling ClickItem directly skips that reset.
		Singleton<StudentData>.Instance.courseid = 0;
		ClickItem (index);
	}

	public void ClickItem(int index){
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

		GameObject obj = items [index];

		// The cursor is shown again because OnUserCenterClick hides it.
		hiddenCursor (false);

		cursorObj.transform.DOLocalMoveX (obj.transform.localPosition.x, 0.3f).SetEase (Ease.OutBack).SetAutoKill ();

		setItemHighlight (curItem, false);

		curItem = obj;
		setItemHighlight (curItem, true);

		onTabbarItemChanged.Invoke ((TabbarType)index);
	}

	public void OnTunerClick(){
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

		string url = string.Format ("unity://tool/tuner?instrument_type={0}&alone=true", Singleton<ApplicationData>.Instance.instrumentTypeString);
		UnityURLRouter.CurrentRouter ().Open (url);
		Umeng.Analytics.Event ("home-303");
	}

	public void OnBluetoothClick(){
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // When needShowLogin is true the method returns without opening anything.
        if (Singleton<UserHelper> .Instance.needShowLogin) {
            return;
        }

		PanelManager.Instance.OpenPanle (UIName.BluePanel, null);
	}

	public void OnUserCenterClick(){
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        if (Singleton<UserHelper> .Instance.needShowLogin) {
            return;
        }

		// setItemHighlight resets the user-center tint, so the highlight colour must be applied
		// after it.
		setItemHighlight (curItem, false);

		hiddenCursor (true);
		meButtonImage.color = colors [2];

		onTabbarItemChanged.Invoke (TabbarType.UserCenter);
	}

	void setItemHighlight(GameObject item, bool flag){
		Text text = item.GetComponent<Text> ();
		text.color = colors [flag ? 0 : 1];
		text.font = fonts [flag ? 0 : 1];
		
		// Every call resets the user-center button to the normal colour, so choosing any tab
		// clears its highlight.
		meButtonImage.color = colors [1];
	}

	void hiddenCursor(bool hidden){
		cursorObj.SetActive (!hidden);
	}
}
