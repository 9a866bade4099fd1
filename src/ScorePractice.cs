/*
 * Drives the chord-practice menu for one score and switches between its menu, game and result
 * panels. Start copies missing bundled mp3 files to persistent storage, finds the widgets and
 * registers event handlers. It then loads guide data from the bundled TextAsset, the scene
 * parameters or the server; every path ends in initFromJson, which fills the ScorePracticeData
 * singleton. The play, restart, next-level and back handlers each call GotoNextLevel with a
 * different argument before toggling panels. The three that show the game panel then initialise it
 * from currentBeatDic. The mould buttons leave the scene through jmpIn, possibly after an audio
 * delay test.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;
using System.IO;
using BestHTTP;
using LitJson;
using DG.Tweening;

public class ScorePractice : MonoBehaviour {

	Text titleLabel;
	Text rightTipLabel;
	Text centerTipLabel;
	Text playBtnLb;

	Button backBtn;
	Button collectBtn;
	Button scoreMouldBtn;
	Button gameMouldBtn;
	Text[] tabbarLbs;
	Transform tabbarCursor;
	Button playBtn;

    /// <summary>
    /// 每一个分母对应的最小显示和弦
    /// </summary>
    public int minDenominator;

    /// <summary>
    /// 收藏按钮
    /// </summary>
    public Sprite collectSp;
    public Sprite unCollectSp;

    /// <summary>
    /// 返回按钮
    /// </summary>
    public GameObject backObj;
    ////////////////////////////////////////////////////////
    //四个界面 分别是英模界面 练习界面 结果界面 和弦滚动条界面

    public GameObject practiceMenuObj;
	/// <summary>
	/// When false, jmpIn shows a tip that chord practice is unfinished instead of opening a scene;
	/// it starts as true.
	/// </summary>
	bool canJmpIn=true;
    /// <summary>
    /// 打谱界面
    /// </summary>
    public PracticeGamePanel practiceGamePanel;
    /// <summary>
    /// 结果界面
    /// </summary>
    public PracticeResultPanel practiceResultPanel;
    /// <summary>
    /// 滚动条界面
    /// </summary>
    public ChordScrollViewMgr currentScrollViewMgr;
	///////////////////////////////////////
	/// <summary>
	///谱子id
	/// </summary>
	string scoreId;
	/// <summary>
	/// Guide JSON passed in through scene parameters; when it is present it is parsed directly and
	/// no server request is made.
	/// </summary>
	string jsonStr;
	/// <summary>
	/// Bundled fallback JSON, used when the editor flag is set or when no JSON and no score id came
	/// in.
	/// </summary>
	public TextAsset jssss;

	/// <summary>
	/// When true, Start parses jssss regardless of the scene parameters.
	/// </summary>
	bool useEidterData=false;//磨耳朵用

    // Use this for initialization
    void Start () {

		// Starts copying any missing mp3 files; the copies run as coroutines, so Start continues
		// before they finish.
		CheckCopy();

		Singleton<PanelManager>.Instance.HideToast ();

		// Widget lookup has to come before initListener, which attaches handlers to the buttons
		// found here, and before initFromJson, which writes to these labels.
		InitPanel ();

		// Scene parameters are read only when a scoreId was passed; json_data may still be empty,
		// which triggers the server fetch below.
		if (UnitySingleton<AISceneManager>.Instance.currentParamsDict.ContainsKey ("scoreId")) {
			scoreId = UnitySingleton<AISceneManager>.Instance.GetParams ("scoreId");
			jsonStr = UnitySingleton<AISceneManager>.Instance.GetParams ("json_data");
		}

        initListener();

		if (useEidterData) 
        {
			initFromJson (jssss.text);
		} else
        {
			// The server is fetched only when an id exists but no JSON came with it. initFromJson
			// then runs later in the request callback, so the menu stays unfilled until the
			// response arrives.
			if (!string.IsNullOrEmpty(scoreId)&& string.IsNullOrEmpty(jsonStr)) {
				getData ();
			} else {
				// Otherwise the passed JSON is parsed, falling back to the bundled asset when none
				// was given.
				initFromJson (string.IsNullOrEmpty(jsonStr) ? jssss.text : jsonStr);
			}
		}
       
    }

    void testgetGuideData() {
        scoreId = "5639cf12c33d6f25b6e180c8";
        getData();
    }

    #region 接口
    /// <summary>
    /// 获取导学数据接口
    /// </summary>
    void getData()
    {
		// Sends score_id and instrument_type as GET parameters to score/guide; instrument_type is
		// 0 for guitar and 1 otherwise.
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["score_id"] = scoreId.ToString();

		if (ApplicationData.isGuitar ())
		{
			parameters["instrument_type"] = 0.ToString();
		}
		else
		{
			parameters["instrument_type"] = 1.ToString();
		}

		// Only a successful response is parsed; on failure nothing happens and the menu keeps its
		// empty state.
		APIRequest.Create (string.Empty).Send(HTTPMethods.Get, "score/guide", parameters, (apiRequest,isSuccess,responseText)=>
            {
                if(isSuccess)
                {
                    initFromJson(responseText);
                }
            });
    }

    #endregion


    /// <summary>
    /// 从json 获得数据 
    /// </summary>
    /// <param name="json"></param>
    void initFromJson(string json)
    {
		// Empty input ends here, leaving ScorePracticeData unchanged.
		if(string.IsNullOrEmpty(json)){
			return;
		}

		if(PlatformUtil.isEditor())
			Debug.Log(json);

		JSONNode rootNode = JSON.Parse(json);

		// A missing or explicitly null data field stops the load, and so does an error field other
		// than 0 below.
		if (rootNode == null || rootNode["data"]==null || rootNode["data"].IsNull)
		{
			//如果解析出问题
			Debug.Log("ERROR："+"数据异常！"+(rootNode["data"] == null)+" "+ rootNode["data"].IsNull);
			return;
		}
		if (rootNode["error"].AsInt != 0)
		{
			//如果服务器返回错误
			Debug.Log("asset_boudle_info："+"接口报错："+(string)rootNode["message"] + " " + (string)rootNode["error"]);
			return;
		}

		JSONNode dataNode = rootNode["data"];

		// The parsed guide data replaces the singleton's practiceData, which the game and result
		// panels also read.
		Singleton<ScorePracticeData>.Instance.practiceData = ScorePracticeData.parseGuideData (dataNode);

		// Called with 0 right after parsing, the same argument OnBackBtnClick uses when returning
		// to the menu.
		Singleton<ScorePracticeData>.Instance.GotoNextLevel (0);

		// With no chords, the play button and chord scroll view are hidden and a no-preview tip
		// appears, but the title, collect button and Init below still run.
		if (Singleton<ScorePracticeData>.Instance.practiceData == null ||Singleton<ScorePracticeData>.Instance.practiceData.chords==null || Singleton<ScorePracticeData>.Instance.practiceData.chords.Length==0)
		{
			centerTipLabel.gameObject.SetActive (true);
			playBtn.gameObject.SetActive (false);
			currentScrollViewMgr.gameObject.SetActive (false);
			centerTipLabel.text="此曲谱没有和弦预览";
		} 

		rightTipLabel.text = "速度: "+80+"bpm";
		titleLabel.text = Singleton<ScorePracticeData>.Instance.practiceData.title;
		// Listeners are cleared before one is added, so at most one collect handler stays
		// attached.
		collectBtn.onClick.RemoveAllListeners();
		collectBtn.onClick.AddListener(delegate {

			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			CollectBtnClick(Singleton<ScorePracticeData>.Instance.practiceData.id,Singleton<ScorePracticeData>.Instance.practiceData.title,0);
		});
		// A collection value of 1 means the score is collected; any other value shows the
		// uncollected sprite.
		if (Singleton<ScorePracticeData>.Instance.practiceData.collection == 1)
			collectBtn.GetComponent<Image> ().sprite = collectSp;
		else
			collectBtn.GetComponent<Image> ().sprite = unCollectSp;
			 
		// Init needs the practiceData set above, because it builds the rhythm dictionary from it.
		Init ();
	}
    #region  窗口命令
    /// <summary>
   	/// 结算
   	/// </summary>
   	void Settlement() 
	{
		        

    }

    #endregion

    void CheckCopy()
    {
		// The two mp3 files are checked separately. For each missing one a toast is shown and its
		// own copy coroutine started, so both copies can run at once.
		if(!File.Exists (Application.persistentDataPath+"/mp3/60-96kbp"))
		{
			Singleton<PanelManager>.Instance.ShowToast (2,string.Empty,gameObject);
			StartCoroutine(copyFile (Application.streamingAssetsPath+"/mp3/60-96kbp",Application.persistentDataPath+"/mp3/60-96kbp"));
		}
		if(!File.Exists (Application.persistentDataPath+"/mp3/80-96kbp"))
		{
			Singleton<PanelManager>.Instance.ShowToast (2,string.Empty,gameObject);
			StartCoroutine(copyFile (Application.streamingAssetsPath+"/mp3/80-96kbp",Application.persistentDataPath+"/mp3/80-96kbp"));
		}
    }


	/// <summary>
	/// The event names must match the strings passed to Send, such as those in PracticeResultPanel;
	/// OnDestroy unregisters the same four handlers.
	/// </summary>
	void initListener(){
		Singleton<EventManager>.Instance.Register("ShowPracticeResult", ShowResultPanel);
        Singleton<EventManager>.Instance.Register("PracticeNextBtnClick", OnNextLevelClick);
        Singleton<EventManager>.Instance.Register("PracticeReStartBtnClick", OnReStartClick);
        Singleton<EventManager>.Instance.Register("PracticeBackBtnClick", OnBackBtnClick);
		// Clicks go through ClickListener on the button objects; the back object uses
		// onClickAction, whose handler takes no argument.
		ClickListener.Get(scoreMouldBtn.gameObject).onClick=OnStaveMouldClick;
		ClickListener.Get(gameMouldBtn.gameObject).onClick=OnGameMouldClick;
		ClickListener.Get(playBtn.gameObject).onClick=OnPlayBtnClick;

		ClickListener.Get(backObj).onClickAction=OnCloseClick;
	}

    public void Init()
    {
        // Builds the simple rhythm dictionary from practiceData with argument 1, stores it on the
        // singleton and passes that dictionary to the chord scroll view.
        Singleton<ScorePracticeData>.Instance.simplebeatRhythmDic = Singleton<ScorePracticeData>.Instance.InitSimPleRhythmArr(Singleton<ScorePracticeData>.Instance.practiceData, 1);
        currentScrollViewMgr.Init(Singleton<ScorePracticeData>.Instance.simplebeatRhythmDic);
    }


    void InitPanel()
    {

		// Paths are tied to the PracticeMenuPanel hierarchy; a renamed or moved child makes Find
		// return null and the GetComponent call throw.
		titleLabel=transform.Find("PracticeMenuPanel/top/title").GetComponent<Text>();
		rightTipLabel=transform.Find("PracticeMenuPanel/right/label").GetComponent<Text>();
		centerTipLabel=transform.Find("PracticeMenuPanel/center/tipLabel").GetComponent<Text>();
		playBtnLb=transform.Find("PracticeMenuPanel/right/practiceBtn/Text").GetComponent<Text>();

		playBtn=transform.Find("PracticeMenuPanel/right/practiceBtn").GetComponent<Button>();

		backBtn=transform.Find("PracticeMenuPanel/top/backBtn").GetComponent<Button>();
		collectBtn=transform.Find("PracticeMenuPanel/bottom/selectIcon").GetComponent<Button>();

		scoreMouldBtn=transform.Find("PracticeMenuPanel/bottom/scoreMD").GetComponent<Button>();
		gameMouldBtn=transform.Find("PracticeMenuPanel/bottom/gameMD").GetComponent<Button>();

		tabbarLbs=transform.Find("PracticeMenuPanel/top/Tabbar").GetComponentsInChildren<Text>();
		tabbarCursor=transform.Find("PracticeMenuPanel/top/Tabbar/cursor");

    }
		

	/// <summary>
    /// 打谱界面的练习响应
    /// </summary>
    /// <param name="param"></param>
    public void ShowResultPanel(params object[] param)
    {
        //停止打谱界面的识别模块
        if (PracticeGamePanel.instance != null)
        {
            // Recognition on the game panel instance, if one exists, is switched off before the
            // result panel is shown.
            PracticeGamePanel.instance.setRecgnize(false);
            
        }
        //显示结果界面
        practiceResultPanel.gameObject.SetActive(true);
        // Init reads whatever results ScorePracticeData holds at this moment and rebuilds its
        // button listeners.
        practiceResultPanel.Init();
    }



    /// <summary>
    /// 返回键被按下
    /// </summary>
    void OnCloseClick()
    {
		UnitySingleton<AISceneManager>.Instance.BackScene();
	}

    /// <summary>
    /// The score mould opens StavePractice (type 1); the game mould opens GameScene (type 0).
    /// </summary>
    void OnStaveMouldClick(GameObject obj){
		jmpIn (1);
	}

	void OnGameMouldClick(GameObject obj){
		jmpIn (0);
	}

	void OnPlayBtnClick(GameObject obj){
		//重置数据
        practiceGamePanel.initAudioProcess();
        // GotoNextLevel(1) runs before practiceGamePanel.Init, which reads currentBeatDic after
        // that call. The initAudioProcess call above pairs with freeAudioProcess in
        // OnBackBtnClick.
        Singleton<ScorePracticeData>.Instance.GotoNextLevel(1);
        practiceMenuObj.SetActive(false);
        practiceGamePanel.gameObject.SetActive(true);
        practiceGamePanel.Init(Singleton<ScorePracticeData>.Instance.currentBeatDic);
	}

    void OnReStartClick(params object[] param)
    {
        // Replays using the stored gameType as the argument, unlike next level (-1) and play (1).
        Singleton<ScorePracticeData>.Instance.GotoNextLevel(Singleton<ScorePracticeData>.Instance.gameType);
        practiceMenuObj.SetActive(false);
        practiceGamePanel.gameObject.SetActive(true);
        practiceResultPanel.gameObject.SetActive(false);
        practiceGamePanel.Init(Singleton<ScorePracticeData>.Instance.currentBeatDic);
    }

    void OnBackBtnClick(params object[] param)
    {
        // Returning to the menu uses argument 0 and hides both other panels.
        Singleton<ScorePracticeData>.Instance.GotoNextLevel(0);
        practiceMenuObj.SetActive(true);
        practiceResultPanel.gameObject.SetActive(false);
        practiceGamePanel.gameObject.SetActive(false);
        // Frees the audio process that OnPlayBtnClick set up; restart and next level neither free
        // it nor create it again.
        practiceGamePanel.freeAudioProcess();
    }

    void OnNextLevelClick(params object[] param)
    {
        // Argument -1 is the next-level case; the result panel closes and the game panel is
        // initialised again from currentBeatDic.
        Singleton<ScorePracticeData>.Instance.GotoNextLevel(-1);
        practiceMenuObj.SetActive(false);
        practiceResultPanel.gameObject.SetActive(false);
        practiceGamePanel.gameObject.SetActive(true);
        practiceGamePanel.Init(Singleton<ScorePracticeData>.Instance.currentBeatDic);
    }

    /// <summary>
    /// 切换tab
    /// </summary>
    /// <param name="btnObj"></param>
    void TopTabbarClickCallBack(GameObject btnObj)
    {
        // Tab behaviour depends only on the clicked object's name; unknown names and an empty name
        // do nothing.
        switch (btnObj.name)
        {
            // The chord tab moves the cursor and shows the play button only when chords exist;
            // otherwise the cursor stays where it was and a no-preview tip appears.
            case "chord":
		
		//有和弦的情况
		if (Singleton<ScorePracticeData>.Instance.practiceData.chords==null || Singleton<ScorePracticeData>.Instance.practiceData.chords.Length==0)
                {
			centerTipLabel.gameObject.SetActive (true);
			playBtn.gameObject.SetActive (false);
			currentScrollViewMgr.gameObject.SetActive (false);
			centerTipLabel.text="此曲谱没有和弦预览";
		} else {
			playBtn.gameObject.SetActive (true);
			centerTipLabel.gameObject.SetActive (false);
			currentScrollViewMgr.gameObject.SetActive (true);
			MoveCursorToTarget (btnObj);
			playBtnLb.text = "练习和弦";
		}

                break;
            // The rhythm tab and the related tab always hide the play button and show a tip,
            // whatever the score contains.
            case "rhythm":

			playBtn.gameObject.SetActive (false);
			centerTipLabel.gameObject.SetActive (true);
			currentScrollViewMgr.gameObject.SetActive (false);
			MoveCursorToTarget (btnObj);
			centerTipLabel.text="此曲谱没有节奏预览";
			playBtnLb.text = "练习节奏";

			break;
		case "relate":

			playBtn.gameObject.SetActive(false);	
			centerTipLabel.text="此曲谱没有相关课程";
			centerTipLabel.gameObject.SetActive(true);
			currentScrollViewMgr.gameObject.SetActive(false);
			MoveCursorToTarget (btnObj);
			break;

		case "":
			break;
            default:
                break;
        }

    }

	void MoveCursorToTarget(GameObject obj){
		// The cursor slides over 0.2 seconds to the clicked tab's local position.
		tabbarCursor.DOLocalMove (obj.transform.localPosition,0.2f);
	}

    // Update is called once per frame
    void Update () {
		
	}


	void CollectBtnClick(int id,string title,int out_score)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		// Parameters are filled only when out_score is 0, the value passed by the collect handler
		// in initFromJson; any other value sends an empty parameter set.
		if (out_score == 0)
		{
			if (ApplicationData.isGuitar())
			{
				parameters.Add("instrument_type","0");
			}
			else
			{
				parameters.Add("instrument_type","1");
			}
			parameters.Add("score_id",scoreId);
			parameters.Add("title",title);
			parameters.Add("out_score",out_score.ToString());
		}

		string apiUrl = "favor/click/";
		// On success a panel is popped and the local collection flag flips, for example 1 becomes
		// 0 with the uncollected sprite; on failure nothing changes.
		APIRequest.Create (string.Empty).Send(HTTPMethods.Get, apiUrl, parameters, (apiRequest,isSuccess,responseText)=>
		{
			if(isSuccess)
			{
				Singleton<PanelManager>.Instance.PopPanel();
				JsonData getJsonData = JsonMapper.ToObject(responseText);
				
				if(Singleton<ScorePracticeData>.Instance.practiceData.collection == 1)
				{
					Singleton<ScorePracticeData>.Instance.practiceData.collection = 0;
					collectBtn.GetComponent<Image>().sprite = unCollectSp;
				}
				else
				{
					Singleton<ScorePracticeData>.Instance.practiceData.collection = 1;
					collectBtn.GetComponent<Image>().sprite = collectSp;
				}
			}
		});
	}

	/// <summary>
	/// 进入游戏界面
	/// </summary>
	void jmpIn(int type){		
		
		// hasData starts as true, so platforms other than Android and iPhone skip the delay test.
		bool hasData = true;

		//mini支架版Android 因为不需要用户输入延迟 检测是否下载过了
		if (Application.platform == RuntimePlatform.Android) {
			// On Android, a stored delay of -1 means none has been measured yet, which routes the
			// user through the delay test panel below.
			hasData = Singleton<ApplicationData>.Instance.android_audio_delay != -1;
		}

		//Mini iOS 这个版本不让用户输入延迟  直接设置进入打谱模式
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// On iPhone, the record permission result decides instead.
			hasData=NativeBridgeHelper.getRecordPermisson();
		}

		// Without a score id nothing is opened; this check comes after the platform queries.
		if (string.IsNullOrEmpty (scoreId)) {
			return;
		}

		if (canJmpIn) {

			if (hasData) {

				// Type 1 targets StavePractice and any other value targets GameScene; both load
				// through LoadResourceScene with a redirect query carrying the score id.
				if (type == 1) {
					UnitySingleton<AISceneManager>.Instance.Open ("LoadResourceScene", "redirect=StavePractice&scoreId=" + scoreId);
				} else {
					UnitySingleton<AISceneManager>.Instance.Open ("LoadResourceScene", "redirect=GameScene&scoreId=" + scoreId);
				}
			} else {
				// The callback opens the same scene once the delay test reports back, then clears
				// itself so a later test does not open the scene again.
				AndroidCallbackHelper.instance.delayTimeCallback = delegate(float percent, float delayTime) {
					
					if (type == 1) {
						UnitySingleton<AISceneManager>.Instance.Open ("LoadResourceScene", "redirect=StavePractice&scoreId=" + scoreId);
					} else {
						UnitySingleton<AISceneManager>.Instance.Open ("LoadResourceScene", "redirect=GameScene&scoreId=" + scoreId);
					}

					AndroidCallbackHelper.instance.delayTimeCallback=null;
				};

				// The test panel is shown only after the callback is in place.
				Singleton<PanelManager>.Instance.ShowPanel ("TestAudioDelayPanel", gameObject.transform);
				
			}

		} else {
			Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "你还未完成和弦练习");
		}


	}

    public delegate void CallBackDelegate(int status, int reserve);

	/// <summary>
	/// Copies one bundled file to persistent storage, creating the mp3 directory first, and hides
	/// the toast when done.
	/// </summary>
	private IEnumerator copyFile(string srcFilePath,string desFilePath){
		
		string src = srcFilePath;
		string des = desFilePath;		
		Debug.Log ("des:"+des);
		Debug.Log ("src:"+src);

		//if the target directory is exits or not
		if (!Directory.Exists (Application.persistentDataPath+"/mp3/")) {
			Directory.CreateDirectory (Application.persistentDataPath+"/mp3/");
		}

		// On Android, streaming assets sit inside the APK and cannot be read through File APIs, so
		// the bytes are fetched with WWW and written out. Other platforms copy the file directly,
		// overwriting any existing one.
		if (Application.platform == RuntimePlatform.Android) {
			WWW www=new WWW(srcFilePath);
			yield return www;
			if(www.isDone)
			{
				File.WriteAllBytes(desFilePath,www.bytes);

			}
			yield return 0;
		} else {
			File.Copy (srcFilePath, desFilePath, true);
		}
		Singleton<PanelManager>.Instance.HideToast ();
		
	}
	/// <summary>
	/// Unregisters the handlers added in initListener, so the EventManager singleton does not call
	/// into a destroyed component.
	/// </summary>
	void OnDestroy()
    {
        Singleton<EventManager>.Instance.UnRegister("ShowPracticeResult", ShowResultPanel);
        Singleton<EventManager>.Instance.UnRegister("PracticeNextBtnClick", OnNextLevelClick);
        Singleton<EventManager>.Instance.UnRegister("PracticeReStartBtnClick", OnReStartClick);
        Singleton<EventManager>.Instance.UnRegister("PracticeBackBtnClick", OnBackBtnClick);
    }
}
