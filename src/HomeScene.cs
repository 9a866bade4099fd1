/*
 * Runs the app's main screen. Awake hooks up global events and the tab bar. Start shows the last
 * cached start payload and then asks the server for a fresh one for the current instrument.
 * processData copies each payload into the shared ApplicationData and LessonData singletons, then
 * refreshes the home panel and tab bar. A tab change swaps which content GameObject is active,
 * picks a background and slides the new node in. A new fetch follows login, logout, an instrument
 * change, a resume while Home is showing, or tapping Home again while it is already shown.
 */
using UnityEngine;
using Umeng;
using SimpleJSON;
using System;
using System.Collections.Generic;
using BestHTTP;
using LitJson;
using System.IO;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Scripts.Utils;

public class HomeScene : MonoBehaviour
{
	public Sprite[] backgroundImages;
	public Image backgroundImage;

	public TabbarNode tabbarNode;
	public HomePanel homePanel;
	public CourseListPanel courseListPanel;

	public GameObject homeObj;
	public GameObject courseObj;
	public GameObject libraryObj;
	public GameObject userCenterObj;

	/// <summary>
	/// Content node now on screen. Awake sets it to homeObj, and later code compares it with
	/// homeObj to decide whether to refetch or load the remote background.
	/// </summary>
	private GameObject curContentNode;
	private IntroPanel introPanle;
	/// <summary>
	/// Makes the update panel open at most once per component instance, even though fresh payloads
	/// arrive many times.
	/// </summary>
	private bool updatePanelShowed = false;
	/// <summary>
	/// Back presses counted in the current two-second window.
	/// </summary>
	private int backBtnTimes = 0;
	/// <summary>
	/// Stays false until the first OnApplicationPause call, so that first call never triggers a
	/// refetch.
	/// </summary>
	private bool noFirstLoad = false;

	void Update ()
	{
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp (KeyCode.Escape)) {
			// A second press before resetBackTimes runs quits the app. With presses 1.5 s apart
			// the app quits; with presses 2.5 s apart the counter has been reset, so the tip shows
			// twice.
			if (backBtnTimes > 0) {
				Application.Quit ();
			}
			else {
				backBtnTimes++;
				Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, gameObject, "再按一次退出程序");
				// The callback is found by its name string, so renaming resetBackTimes breaks the
				// reset without a compile error.
				Invoke ("resetBackTimes", 2.0f);
			}
		}
	}

	private void resetBackTimes ()
	{
		backBtnTimes = 0;
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// On resume (pauseStatus false), the app refetches only if an earlier call has happened
		// and the home node is the one showing.
		if (!pauseStatus) {
			if (noFirstLoad) {
				if (curContentNode == homeObj) {
					getStartData ();				
				}
			}
		}

		// The first call only sets the flag, whatever pauseStatus is.
		if (!noFirstLoad) {
			noFirstLoad = true;
		}

		// The same five hosts are passed to the DNS helper on every pause and resume, including
		// the first call.
		Singleton<HttpDNSTool>.Instance.QueryDomainIfNoExist ("api.musicapp.example");
		Singleton<HttpDNSTool>.Instance.QueryDomainIfNoExist ("files.musicapp.example");
		Singleton<HttpDNSTool>.Instance.QueryDomainIfNoExist ("tracks.musicapp.example");
		Singleton<HttpDNSTool>.Instance.QueryDomainIfNoExist ("audio.musicapp.example");
		Singleton<HttpDNSTool>.Instance.QueryDomainIfNoExist ("img.musicapp.example");
	}

	void OnEnable ()
	{
		Analytics.PageBegin ("应用首页");
	}

	void OnDisable ()
	{
		Analytics.PageEnd ("应用首页");
	}

	// Use this for initialization
	void Awake ()
	{
		UnityEngine.Debug.logger.logEnabled = false;
		AndroidCallbackHelper.instance.init ();
		NativeBridgeHelper.Instance.init ();
		Application.targetFrameRate = 60;
		ScreenResolution.SetAppropriateResolution ();
		APIRequest.resetNativeHeaders ();

		// Each subscription here has a matching removal in OnDestroy. Delegates built from the
		// same method and target compare equal, so removing a new EventHandler works.
		Singleton<EventManager>.Instance.LoginEvent += new EventHandler (onLoginSuccess);
		Singleton<EventManager>.Instance.LogoutEvent += new EventHandler (onLogoutSuccess);
		Singleton<EventManager>.Instance.InstrumentChangedEvent += new EventHandler (onInstrumentChanged);
		Singleton<EventManager>.Instance.Register (AIEventType.ChangeViewFromHomePanel.ToString (), onChangeView);
		Singleton<EventManager>.Instance.Register ("ExecuteChangeInstrument", onExecuteChangeInstrument);

		tabbarNode.onTabbarItemChanged.AddListener (onTabbarItemChanged);
		// Home is the starting content; later comparisons against homeObj rely on this.
		curContentNode = homeObj;

		initUmeng ();
		
		Singleton<UserHelper>.Instance.checkEmchatConflict ();
		tabbarNode.refreshInReviewStatus ();
	}

	void OnDestroy ()
	{
		Singleton<EventManager>.Instance.LoginEvent -= new EventHandler (onLoginSuccess);
		Singleton<EventManager>.Instance.LogoutEvent -= new EventHandler (onLogoutSuccess);
		Singleton<EventManager>.Instance.InstrumentChangedEvent -= new EventHandler (onInstrumentChanged);
		Singleton<EventManager>.Instance.UnRegister (AIEventType.ChangeViewFromHomePanel.ToString (), onChangeView);
		Singleton<EventManager>.Instance.UnRegister ("ExecuteChangeInstrument", onExecuteChangeInstrument);
	}

	/// <summary>
	/// Starts with the iOS analytics key and store channel, and on Android replaces them with the
	/// Android key and the channel name reported by the native bridge.
	/// </summary>
	private void initUmeng ()
	{
		string param1 = "YOUR_UMENG_IOS_APPKEY";
		string param2 = "App Store";
		if (PlatformUtil.isAndroid()) {
			param1 = "YOUR_UMENG_ANDROID_APPKEY";
			param2 = NativeBridgeHelper.getChannelName();
		}
		Analytics.StartWithAppKeyAndChannelId (param1, param2);
		Analytics.SetLogEncryptEnabled (true);
	}

	// Use this for initialization
	void Start ()
	{
		// The cached payload is applied first so the screen has content before any network reply.
		showSavedStartData ();

		// With no instrument chosen, the selection panel opens and no request is sent from here.
		if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.none) {
			PanelManager.Instance.OpenPanle (UIName.InstrumentSelectionPanel, null);
		}
		else {
			getStartData ();
		}

		Analytics.Event ("home-300");
	}

	void onInstrumentChanged (object sender, EventArgs e)
	{
		getStartData ();
	}

	/// <summary>
	/// Reads the start.dat file that getStartData writes. The error field is not checked here, and
	/// processData runs with newData false, so update and review settings from the cache are not
	/// applied.
	/// </summary>
	private void showSavedStartData ()
	{
		string responseText = Util.getSavedString ("start.dat");
		if (!string.IsNullOrEmpty (responseText)) {
			JSONNode result = JSON.Parse (responseText);
			if (result == null || result ["data"].IsNull) {
				return;
			}
			JSONNode data = result ["data"];
			processData (data);
		}
	}

	private void getStartData ()
	{
		Dictionary<string, string> data = new Dictionary<string, string> ();
		data ["instrument_type"] = Singleton<ApplicationData>.Instance.instrumentTypeString;
		// The instrument type string is sent as the only query parameter.
		APIRequest.Create ("http://api.musicapp.example:2525/v3/").Send (HTTPMethods.Get, "start", data, (APIRequest apiRequest, bool isSuccess, string responseText) => {
			if (isSuccess) {
				JSONNode result = JSON.Parse (responseText);
				// A reply without data is dropped silently; a nonzero error shows the server
				// message as a tip. Only payloads that pass both checks are processed and then
				// cached.
				if (result == null || result ["data"].IsNull) {
					return;
				}

				if (result ["error"].AsInt != 0) {
					Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, this.gameObject, "错误：" + result ["message"]);
					return;
				}

				JSONNode data = result ["data"];
				processData (data, true);
				Util.saveStringFile (responseText, "start.dat");
			}
			else if (responseText == "No such host is known") {
				string rawURL = apiRequest.url;
				string hostURL = Singleton<HttpDNSTool>.Instance.getHostName (rawURL);
				string ip = Singleton<HttpDNSTool>.Instance.getIp (hostURL);
				if (!string.IsNullOrEmpty (ip)) {
					getStartData ();
				}
			}
			else {
				Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, this.gameObject, "网络错误:" + responseText);
			}
		});
	}

	/// <summary>
	/// Cached data and fresh data both pass through here; newData is true only for a live server
	/// reply.
	/// </summary>
	private void processData (JSONNode data, bool newData = false)
	{
		Singleton<ApplicationData>.Instance.service_wechat_id = data ["service_wechat_id"];
		Singleton<ApplicationData>.Instance.service_wechat_url = data ["service_wechat_url"];
		//Tutorial Goods
		Singleton<ApplicationData>.Instance.tutorial_id = data ["tutorial_id"];
		Singleton<ApplicationData>.Instance.tutorial_goods_id = data ["tutorial_goods_id"];
		Singleton<ApplicationData>.Instance.tutorial_price = data ["tutorial_price"];
		Singleton<ApplicationData>.Instance.has_purchased_tutorial = data ["has_purchased_tutorial"].AsBool;
		//Parenting Goods
		Singleton<ApplicationData>.Instance.parenting_id = data ["parenting_id"];
		Singleton<ApplicationData>.Instance.parenting_goods_id = data ["parenting_goods_id"];
		Singleton<ApplicationData>.Instance.parenting_price = data ["parenting_price"];
		Singleton<ApplicationData>.Instance.has_purchased_parenting = data ["has_purchased_parenting"].AsBool;
		//Web Url		
		Singleton<ApplicationData>.Instance.shop_help_url = data ["shop_help_url"];
		Singleton<ApplicationData>.Instance.shop_url = data ["shop_url"];
		//Profiles
		Singleton<LessonData>.Instance.teacher_avatar = data ["tutorial_teacher_avatar_url"];
		//Home
		Singleton<ApplicationData>.Instance.background_image = data ["background_image"];
		Singleton<ApplicationData>.Instance.welcome_title = data ["welcome_title"];
		Singleton<ApplicationData>.Instance.welcome_subtitle = data ["welcome_subtitle"];
		Singleton<ApplicationData>.Instance.welcome_button = data ["welcome_button"];
		Singleton<ApplicationData>.Instance.welcome_button_type = (WelcomeButtonType)data ["welcome_button_type"].AsInt;
		Singleton<ApplicationData>.Instance.welcome_button_value = data ["welcome_button_value"];
		Singleton<ApplicationData>.Instance.welcome_bottom_text = data ["welcome_bottom_text"];
		Singleton<ApplicationData>.Instance.welcome_bottom_progress = data ["welcome_bottom_progress"].AsInt;
		JSONArray cards = data ["cards"].AsArray;
		// An empty cards array hides both cards. One card fills card1 and hides card2. Two or more
		// fill both, and any extra cards are ignored.
		if (cards.Count > 0) {
			Singleton<ApplicationData>.Instance.card1_title = cards [0] ["card_title"];
			Singleton<ApplicationData>.Instance.card1_desc = cards [0] ["card_desc"];
			Singleton<ApplicationData>.Instance.card1_button = cards [0] ["card_button"];
			Singleton<ApplicationData>.Instance.card1_type = (CardButtonType)cards [0] ["card_type"].AsInt;
			Singleton<ApplicationData>.Instance.card1_value = cards [0] ["card_value"];
		}
		else {
			Singleton<ApplicationData>.Instance.card1_type = CardButtonType.Hidden;
			Singleton<ApplicationData>.Instance.card2_type = CardButtonType.Hidden;
		}
		if (cards.Count > 1) {
			Singleton<ApplicationData>.Instance.card2_title = cards [1] ["card_title"];
			Singleton<ApplicationData>.Instance.card2_desc = cards [1] ["card_desc"];
			Singleton<ApplicationData>.Instance.card2_button = cards [1] ["card_button"];
			Singleton<ApplicationData>.Instance.card2_type = (CardButtonType)cards [1] ["card_type"].AsInt;
			Singleton<ApplicationData>.Instance.card2_value = cards [1] ["card_value"];
		}
		else {
			Singleton<ApplicationData>.Instance.card2_type = CardButtonType.Hidden;
		}
		//New Student
		if (Singleton<ApplicationData>.Instance.has_purchased_tutorial) {
			if (!Singleton<ApplicationData>.Instance.in_review) {
				if (Singleton<UserHelper>.Instance.isLoggedIn&&Singleton<UserHelper>.Instance.UID!="69231806") {
					string key = Singleton<UserHelper>.Instance.UID + "-showNewStudent";
					if (!PlayerPrefs.HasKey (key)) {
						Singleton<GoPayPanelData>.Instance.goods_id = Singleton<ApplicationData>.Instance.tutorial_goods_id;
						Singleton<GoPayPanelData>.Instance.title = "新手入门课程";
						PanelManager.Instance.OpenPanle (UIName.NewStudentPanel, this.gameObject);
						PlayerPrefs.SetInt (key, 1);
					}
				}
			}
		}

		Singleton<ApplicationData>.Instance.in_review = data ["in_review"].AsBool;
		// Review and update fields are applied only from live replies.
		if (newData) {
			if (!Singleton<ApplicationData>.Instance.in_review) {
				PlayerPrefs.SetInt ("already_review", 1);
			}
			else {
				PlayerPrefs.DeleteKey ("already_review");
			}
			//Updater
			Singleton<ApplicationData>.Instance.has_new_version = data ["has_new_version"].AsBool;
			Singleton<ApplicationData>.Instance.force_update = data ["force_update"].AsBool;
			Singleton<ApplicationData>.Instance.android_download_url = data ["android_download_url"];
			Singleton<ApplicationData>.Instance.ios_download_url = data ["ios_download_url"];
			Singleton<ApplicationData>.Instance.update_description = data ["update_description"];

			if (Singleton<ApplicationData>.Instance.has_new_version && !updatePanelShowed) {
				// On Windows the panel is not opened, but the flag is still set.
				if (!PlatformUtil.isWin ()) {
					PanelManager.Instance.OpenPanle (UIName.UpdatePanel, null);
				}
				updatePanelShowed = true;
			}
			//instrument
			if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.none) {
				PanelManager.Instance.OpenPanle (UIName.InstrumentSelectionPanel, null);
			}
		}

		// The remote background is loaded only while Home is showing; other tabs keep their own
		// sprite.
		if (!string.IsNullOrEmpty (Singleton<ApplicationData>.Instance.background_image) && curContentNode == homeObj) {
			Singleton<LoadManager>.Instance.LoadImage (Singleton<ApplicationData>.Instance.background_image, backgroundImage);
		}
		homePanel.refreshView ();
		tabbarNode.refreshInReviewStatus ();
	}

	private void setAppleTestAccount ()
	{
		UserData data = new UserData ();
		data.uid = 69231806;
		data.token = "YOUR_TEST_ACCOUNT_TOKEN";
		data.telphone = "10000000000";
		Singleton<UserHelper>.Instance.SetLoginData (data);
	}

	/// <summary>
	/// The old node is hidden first, but curContentNode still points to it until the switch below.
	/// </summary>
	private void onTabbarItemChanged (TabbarNode.TabbarType type)
	{
		UnityEngine.Debug.Log (type.ToString ());
		if (curContentNode != null) {
			curContentNode.SetActive (false);
		}

		changeBackgroundImage (type);

		switch (type) {
			case TabbarNode.TabbarType.Home:
				// This is checked before reassignment, so only tapping Home while already on Home
				// triggers a refetch.
				if (curContentNode == homeObj) {
					getStartData ();
				}
				curContentNode = homeObj;
				break;
			// The three course tabs share one node; courseListPanel.setShowType below tells them
			// apart.
			case TabbarNode.TabbarType.Tutorial:
				curContentNode = courseObj;
				break;
			case TabbarNode.TabbarType.Parenting:
				curContentNode = courseObj;
				break;
			case TabbarNode.TabbarType.Advance:
				curContentNode = courseObj;
				break;
			case TabbarNode.TabbarType.MusicLibrary:
				curContentNode = libraryObj;
				break;
			case TabbarNode.TabbarType.UserCenter:
				curContentNode = userCenterObj;
				break;
		}

		if (courseListPanel != null) {
			courseListPanel.setShowType (type);
		}

		if (curContentNode != null) {
			curContentNode.SetActive (true);
			// Finishing any running tween first stops a quick tab change from starting mid-slide.
			// The relative From then starts the node 100 units left of its resting x and moves it
			// back over 0.3 s.
			curContentNode.transform.DOComplete ();
			curContentNode.transform.DOLocalMoveX (-100, 0.3f).From (true).SetAutoKill ();
		}
	}

	/// <summary>
	/// backgroundImages needs at least three entries: Home fallback, course tabs, and library/user
	/// center.
	/// </summary>
	private void changeBackgroundImage (TabbarNode.TabbarType type)
	{
		switch (type) {
			case TabbarNode.TabbarType.Home:
				if (string.IsNullOrEmpty (Singleton<ApplicationData>.Instance.background_image)) {
					backgroundImage.sprite = backgroundImages [0];
				}
				else {
					Singleton<LoadManager>.Instance.LoadImage (Singleton<ApplicationData>.Instance.background_image, backgroundImage);
				}
				break;
			case TabbarNode.TabbarType.Tutorial:
			case TabbarNode.TabbarType.Parenting:
			case TabbarNode.TabbarType.Advance:
				backgroundImage.sprite = backgroundImages [1];
				break;
			case TabbarNode.TabbarType.MusicLibrary:
			case TabbarNode.TabbarType.UserCenter:
				backgroundImage.sprite = backgroundImages [2];
				break;
		}
	}

	// 消息跳转（NativeBridgeHelper.msgJumpTo）：必修课、亲子课、选修课（可带课程 id）
	void onChangeView (object[] param)
	{
		int courseid;
		// param[0] must be a string. ElectiveCourse also reads param[1], and a non-numeric value
		// stores course id 0.
		switch ((string)param [0]) {
			case "RequiredCourse":
				tabbarNode.OnItemClick (1);
				break;
			case "BabyParadise":
				tabbarNode.OnItemClick (2);
				break;
			case "ElectiveCourse":
				Singleton<StudentData>.Instance.courseid = int.TryParse (param [1] as string, out courseid) ? courseid : 0;
				tabbarNode.ClickItem (3);
				break;
		}
	}

	// 消息所属的乐器与当前不同时切换乐器
	void onExecuteChangeInstrument (object[] param)
	{
		// param[0] must be a boxed int, since it is unboxed before the enum cast.
		Singleton<ApplicationData>.Instance.instrumentType = (InstrumentType)(int)param [0];
		Singleton<EventManager>.Instance.DispatchInstrumentChangedEvent ();
	}

	void onLoginSuccess (object sender, EventArgs e)
	{
		UnityEngine.Debug.Log (string.Format ("登录成功！！！！"));
		getStartData ();
	}

	void onLogoutSuccess (object sender, EventArgs e)
	{
		UnityEngine.Debug.Log (string.Format ("退出成功！！！！"));
		// A logout refetches anonymous data and returns the tab bar to item 0.
		getStartData ();
		tabbarNode.OnItemClick (0);
	}
}
