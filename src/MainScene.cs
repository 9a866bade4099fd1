using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Assets.Scripts.Utils;

public class MainScene : MonoBehaviour 
{
	public LoginPanel LoginPanelObj;
	public HomePanel HomePanelObj;
	public GameObject UpdatePanelObj;
	public GameObject UpdateCloseObj;
	public Button UpdateButton;
	public Text UpdateDescText;
	public Text UpdateButtonText;
	private bool has_new_version = false;
	private bool force_update = false;
	private string android_download_url;
	private string ios_download_url;
	private int backBtnTimes = 0;
    private IntroPanel introPanle;
    
	void Update()
	{
		if (Application.platform == RuntimePlatform.Android) 
		{
		if (Input.GetKeyUp(KeyCode.Escape))
			{
				if(backBtnTimes>0)
				{
					Application.Quit();
				}
				else
				{
					backBtnTimes ++;
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "再按一次退出程序");
					Invoke("resetBackTimes", 2);
				}
			}
		}

	}
	
	void OnEnable()
	{
		#if UNITY_ANDROID || UNITY_IPHONE
		Umeng.Analytics.PageBegin("应用首页"); 
		#endif
	}
	
	void OnDisable()
	{
		#if UNITY_ANDROID || UNITY_IPHONE
		Umeng.Analytics.PageEnd("应用首页"); 
		#endif
	}
	
	void resetBackTimes()
	{
		backBtnTimes = 0;
	}

	void Awake ()
    {
#if RELEASE
            UnityEngine.Debug.logger.logEnabled = false;
#endif

        ScreenResolution.SetAppropriateResolution();
        APIRequest.resetNativeHeaders();
		initUmeng ();
	}

	// Use this for initialization
	void Start () 
    {
		LoginPanelObj.GetComponent<LoginPanel> ().onLoginSuccess += new LoginPanel.VoidDelegate (OnLoginSuccess);
		PayHelper.Instance.onPayCallback += OnPayCallback;
		AndroidCallbackHelper.instance.init ();
		
				if (!PlayerPrefs.HasKey ("IntroVideo" + Application.version)) 
		{
			PanelManager.Instance.OpenPanle (UIName.IntroPanel, null);
			PlayerPrefs.SetInt ("IntroVideo" + Application.version, 1);
		
			introPanle = PanelManager.Instance.GetGameObject(UIName.IntroPanel).GetComponent<IntroPanel> ();

			introPanle.getStartCallback += getStartData;
		}

		getStartData ();
		Umeng.Analytics.Event ("home-300");
	}
	
	void initUmeng()
	{
		string umengAppId = "UMENG_IOS_APP_KEY";
		string channelname = "App Store";
		if(PlatformUtil.isAndroid()){
			umengAppId = "UMENG_ANDROID_APP_KEY";
			channelname = NativeBridgeHelper.getChannelName();
		}

		Umeng.Analytics.StartWithAppKeyAndChannelId(umengAppId, channelname);
		Umeng.Analytics.SetLogEncryptEnabled(true);  
	}

	void getStartData()
	{
		APIRequest.Create("https://api.iguitar.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, "start", null, delegate(APIRequest apiRequest, bool isSuccess, string responseText)
		{
			if (isSuccess)
			{
				JSONNode jsonNodes = JSON.Parse(responseText);
				if (jsonNodes == null || jsonNodes["data"].IsNull)
					return;
				
				//查看是否为错误请求
				if (jsonNodes["error"].AsInt != 0)
				{
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + (string)jsonNodes["msg"]);
					return;
				}
				//处理请求结果
				JSONNode data = jsonNodes["data"];
                ApplicationData.Instance.in_review = data["in_review"].AsBool;
                ApplicationData.Instance.tutorial_price = (string)data["tutorial_price"];
                ApplicationData.Instance.tutorial_id = (string)data["tutorial_id"];
				ApplicationData.Instance.tutorial_goods_id = (string)data["tutorial_goods_id"];
				ApplicationData.Instance.shop_help_url = (string)data["shop_help_url"];
				ApplicationData.Instance.shop_url = (string)data["shop_url"];
                ApplicationData.Instance.has_purchased_tutorial = data["has_purchased_tutorial"].AsBool;
                if (!ApplicationData.Instance.in_review)
                        PlayerPrefs.SetInt("already_review", 1);
                if (ApplicationData.Instance.has_purchased_tutorial && !ApplicationData.Instance.in_review && UserHelper.Instance.isLoggedIn && UserHelper.Instance.UID != "69231806")
                {
                    string newStudentId = UserHelper.Instance.UID + "-showNewStudent";
                    if(!PlayerPrefs.HasKey(newStudentId))
					{
                        GoPayPanelData.Instance.goods_id = ApplicationData.Instance.tutorial_goods_id;
                        GoPayPanelData.Instance.title = "新手入门";
                        PanelManager.Instance.OpenPanle(UIName.NewStudentPanel, this.gameObject);
                        PlayerPrefs.SetInt(newStudentId, 1);
                    }
                }
                has_new_version = data["has_new_version"].AsBool;
				force_update = data["force_update"].AsBool;
				android_download_url = (string)data["android_download_url"];
				ios_download_url = (string)data["ios_download_url"];
                if (string.IsNullOrEmpty(ios_download_url))
                    ios_download_url = @"https://itunes.apple.com/app/id1246637618";
				string update_description = (string)data["update_description"];
				LessonData.Instance.teacher_avatar = (string)data["tutorial_teacher_avatar_url"];
				if (has_new_version)
				{
					ShowUpdatePanel(update_description);
				}
				else
				{
					CloseUpdatePanel();
				}
			}
			else
			{
				Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "网络错误:" + responseText);
			}
		});
	}
	
	void setAppleTestAccount()
	{
		UserData userData = new UserData();
		userData.uid = 69231806;
        userData.token = "TEST_ACCOUNT_TOKEN";
		userData.telphone = "13800000000";
		UserHelper.Instance.SetLoginData(userData, false);
	}
	
	void OnLoginSuccess()
	{
		getStartData ();
		Umeng.GA.ProfileSignIn (UserHelper.Instance.UID);
	}
 
   public void OnLogoutSuccess()
   {
		getStartData();
		Umeng.GA.ProfileSignOff ();
    }
	    
	void OnPayCallback(bool payScucess) 
	{
		if (payScucess) {
			getStartData();
		}
	}

	void ShowUpdatePanel (string update_description) {
		UpdateButton.interactable = true;
		UpdateButtonText.text = "立即更新";
		UpdateButtonText.color = Color.white;
		if (string.IsNullOrEmpty (update_description))
			UpdateDescText.text = string.Format ("亲，您当前版本{0}太老啦，无法支持新的功能特性，请升级至\n最新版本后享受AI音乐学院给您带来的全新体验!",Application.version);
		else
			UpdateDescText.text = update_description;
		if (force_update) {
			UpdateCloseObj.SetActive (false);
		} else {
			UpdateCloseObj.SetActive (true);
		}
		UpdatePanelObj.SetActive (true);
	}

	void CloseUpdatePanel () {
		UpdatePanelObj.SetActive (false);
	}

	public void OnUpdateCloseClick (){
		CloseUpdatePanel ();
	}
	public void OnUpdateClick () {
		UpdateButton.interactable = false;
		UpdateButtonText.text = "正在更新...";
		UpdateButtonText.color = Color.gray;
		if (PlatformUtil.isAndroid()) {
			NativeBridgeHelper.androidUpdate(android_download_url);
			Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "正在后台下载更新...");
		} else {
			NativeBridgeHelper.OpenURL (ios_download_url);
		}
	}
}
