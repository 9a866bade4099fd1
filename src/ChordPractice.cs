/*
 * Runs a chord practice screen. It feeds chords and tuning into a ChordScrollFull, counts finished
 * plays on a progress bar, and swaps in a result panel once a target count is reached. It runs in
 * one of two ways. Built by Create or shown through Show, inBranchTimeLine is true: the host
 * supplies the resource and wires successCallback and playNextCallback, and Start only hooks up
 * listeners. Otherwise Start reads the static practiceData filled earlier by SetPracticeData,
 * starts the audio process itself, and frees it again from the back button. Awake caches the child
 * references that all of these paths use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BIT;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChordPractice : MonoBehaviour,IBITResourceObjectBase
{
	#region public
	/// <summary>
	/// Static so SetPracticeData can fill it before any instance exists. It is read only by Start,
	/// and only when inBranchTimeLine is false.
	/// </summary>
	public static ChordGroupData practiceData;

	public int instrument_type = 1;
	/// <summary>
	/// Number of finished plays Practice mode requires before showing the result panel.
	/// setPracticeRuleArr can change it, and Start resets it to 10.
	/// </summary>
	public int needPracticeTimes = 10;
    #endregion

	#region private
	private GameObject progressBarObj;
	private GameObject currentValueObj;
	private GameObject totalValueObj;
	private GameObject chordScrollObj;
	private GameObject backObj;
	private GameObject tunerObj;
	private GameObject actionbarObj;

	private GameObject resultPanel;
	private GameObject againButton;
	private GameObject nextButton;

	private GameObject handImageObj;

	private DivProgressBar progressBar;
	private ChordScrollFull chordScrollFull;
	private Text currentValueText;
	private Text totalValueText;
	private Text nextButtonText;
	private Text capoText;
	#endregion

	public ChordGameMode gameMode = ChordGameMode.Practice;

	/// <summary>
	/// The chord array last passed to addChords. Its length is the progress total in
	/// onGetScoreCallback and in non-Practice mode.
	/// </summary>
	private RALVEBEXParse.ChordInfor[] chordInderArr;

	/// <summary>
	/// Tuning values passed to initAudioWarp. When the resource carries none, a fixed four-value
	/// array is used instead.
	/// </summary>
	public int[] turnArr;
	public int capo;
	public int key;
		
	/// <summary>
	/// Completed plays since the last reset. It returns to 0 when the Practice target is hit, when
	/// a Rhythm round ends, and when a different resource is shown.
	/// </summary>
	public int playedTimes ;

	//for interface
	public CallbackDelegate.VoidCallback successCallback;
	public CallbackDelegate.VoidCallback playNextCallback;

	/// <summary>
	/// Decides whether this component owns the audio process and whether the result panel counts
	/// down to the next item.
	/// </summary>
	private bool inBranchTimeLine;

	public static void SetPracticeData(string jsonData , int index)
	{
		JSONNode rootJson = JSON.Parse (jsonData);
		// Takes the entry at the given index of data.materials and converts it. The cast below
		// throws if the converted data is not a ChordGroupData.
		JSONObject materialInfoObj = rootJson ["data"]["materials"].AsArray [index].AsObject;

		string lessonID = (string)materialInfoObj ["lesson_id"];//content是个list,请检查索引
        ResourceType resourceType;
        practiceData = (ChordGroupData) BITParse.BITParse.ConvertAPIResourceData(materialInfoObj, lessonID,out resourceType);
	}

	public static ChordPractice Create()
	{
		// The instance is deactivated right after inBranchTimeLine is set. Start therefore first
		// runs only once Show activates the object, and it sees branch mode and skips the
		// standalone setup.
		GameObject instanceGameObject = (GameObject)GameObject.Instantiate (Resources.Load<GameObject> ("Prefabs/Chords/ChordPractice"));
        ChordPractice ins = instanceGameObject.GetComponent<ChordPractice>();
        ins.inBranchTimeLine = true;
        instanceGameObject.SetActive(false);
		return ins;
	}

	public void setPracticeRuleArr(int[] ruleArr)
	{
		// Only the second element is used, and an array with fewer than two entries leaves the
		// target alone. For example, {x, 5} sets the target to 5 and redraws progress as
		// playedTimes/5.
		if (ruleArr != null && ruleArr.Length > 1)
		{
			needPracticeTimes = ruleArr[1];
			setProgress(playedTimes, needPracticeTimes);
		}
	}

    #region ishow
    private BIT.BITResource _curBITResource;

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        // The event argument is not used; showing works the same as a plain Show.
        Show(parent, bitResource, mode);
    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
	{
		//初始化数据
        inBranchTimeLine = true;
       
        GameObjectPanelExtend.setParent(gameObject,parent);
        gameObject.SetActive(true);

        // This cast throws InvalidCastException if the resource holds a different data type.
        var resourceData = (ChordGroupData)bitResource.data;

        if (resourceData.tunerInfo.values != null && resourceData.tunerInfo.values.Length > 0)
        {
            turnArr = resourceData.tunerInfo.values;
        }
        else
        {
            turnArr = new int[] { 69, 64, 60, 67 };
        }

		instrument_type = resourceData.type;
		capo = resourceData.capo;
		key =(int)resourceData.addKey;

		if (capo > 0)
		{
			GameObjectPanelExtend.setVisible (capoText.gameObject,true);
			// The prompt text is built with the capo number. With no capo, the label is hidden and
			// cleared.
			capoText.text = "请将你的变调夹夹到第" +  capo + "品";
		}
		else
		{
			GameObjectPanelExtend.setVisible (capoText.gameObject,false);
			capoText.text = string.Empty;
		}
			
		chordScrollFull.inBranchTimeline = true;

		// Audio setup and the restart run on every Show, even when the same resource is shown
		// again.
		chordScrollFull.initAudioWarp(turnArr,capo,key);
		chordScrollFull.RestartGame();


        // If the same resource id is shown again, the method returns here, so the chord list and
        // playedTimes are kept. A different id reloads the chords and resets the counter.
        if (_curBITResource != null && _curBITResource.id == bitResource.id)
            return;
        _curBITResource = bitResource;
		 
		addChords (instrument_type, resourceData.chordInforArr);
		playedTimes = 0;
		setProgress (playedTimes,needPracticeTimes);
	}

	public void Hidden()
	{
        // Does nothing if the object is already inactive. When active, it turns the lights off,
        // stops recognition and stops the countdown coroutine.
        if (isActiveAndEnabled)
        {
            BLEHelper.instance.TurnOffAllLight();
            gameObject.SetActive(false);
            chordScrollFull.setRecognizeEnable(false);

            StopCoroutine("nextButtonCoroutine");
        }
	}

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
    }
	#endregion
    private void OnDisable()
    {
    }
	void Awake()
	{
		// Every lookup relies on the child names in the prefab. The fields filled here are used
		// unchecked by Show, Start and the callbacks.
		progressBarObj = GameObjectPanelExtend.getChildByName (gameObject,"DivProgressBar");
		GameObject progressTextArea = GameObjectPanelExtend.getChildByName (gameObject,"ProgressTextArea");
		currentValueObj = GameObjectPanelExtend.getChildByName (progressTextArea,"CurrentValueText");
		totalValueObj = GameObjectPanelExtend.getChildByName (progressTextArea,"TotalValueText");
		chordScrollObj = GameObjectPanelExtend.getChildByName (gameObject, "ChordScrollFull");
		actionbarObj = GameObjectPanelExtend.getChildByName (gameObject, "ActionBar");
		backObj = GameObjectPanelExtend.getChildByName (actionbarObj, "Back");
		tunerObj = GameObjectPanelExtend.getChildByName (actionbarObj, "Tuner");

		resultPanel = GameObjectPanelExtend.getChildByName (gameObject, "resultPanel");

		handImageObj = GameObjectPanelExtend.getChildByName (gameObject, "handImage");

		resultPanel.SetActive (false);
		actionbarObj.SetActive (false);

		progressBar = progressBarObj.GetComponent<DivProgressBar>();
		chordScrollFull = chordScrollObj.GetComponent<ChordScrollFull>();
		currentValueText = currentValueObj.GetComponent<Text>();
		totalValueText = totalValueObj.GetComponent<Text>();
		capoText = GameObjectPanelExtend.getChildByName (gameObject, "CapoText").GetComponent<Text> ();

		againButton = GameObjectPanelExtend.getChildByName (resultPanel,"againButton");
		nextButton = GameObjectPanelExtend.getChildByName (resultPanel,"nextButton");
		nextButtonText = GameObjectPanelExtend.getChildByName (GameObjectPanelExtend.getChildByName (resultPanel,"nextButton"),"Text").GetComponent<Text> ();

		//debug
		gameMode = ChordGameMode.Practice;
		// gameMode was set to Practice just above, so this branch always runs and the play button
		// and cursor are always hidden.
		if (gameMode == ChordGameMode.Practice) {
			GameObjectPanelExtend.getChildByName (gameObject,"playButton").SetActive (false);
			GameObjectPanelExtend.getChildByName (gameObject,"cursorNode").SetActive (false);
		}


		// Passes the mode down so ChordScrollFull runs in the same mode as this component.
		chordScrollFull.gameMode = this.gameMode;
	}

	/// <summary>
	/// Called only from Start when inBranchTimeLine is false. onBackClick pairs it with
	/// freeAudioProcess.
	/// </summary>
	void initAudioProcess()
	{
		AudioProcess.AudioProcess.resetAudioSession();
		AudioProcess.AudioProcess.create ((float)32000, 16 + 2 + 1, 0);
		AudioProcess.AudioProcess.audioInit ();
		AudioProcess.AudioProcess.enableES (0);
		AudioProcess.AudioProcess.enableChordCal (0);
		AudioProcess.AudioProcess.enableTuneCal (0);
		AudioProcess.AudioProcess.enableCal (1);
		AudioProcess.AudioProcess.start ();
		AudioProcess.AudioProcess.startChordTune ();
		AudioProcess.AudioProcess.debugFree (1);
	}

	void freeAudioProcess()
	{
		AudioProcess.AudioProcess.pause ();
		AudioProcess.AudioProcess.free ();
	}

	void Start ()
	{
		initListener ();

		// Standalone path: this component loads practiceData itself and starts playback, which in
		// branch mode Show and the host do instead.
		if (!inBranchTimeLine) {
			Debug.Log (" Start not in inBranchTimeLine , initAudioProcess");
            initAudioProcess();

			//actionbar 内一些信息
			actionbarObj.SetActive (true);

			if (practiceData.tunerInfo.values != null && practiceData.tunerInfo.values.Length > 0)
			{
				turnArr = practiceData.tunerInfo.values;
			}
			else
			{
				turnArr = new int[]{ 69, 64, 60, 67 };
			}

			instrument_type = practiceData.type;
			capo = practiceData.capo;
			key =(int)practiceData.addKey;

			if (capo > 0)
			{
				capoText.text = "请将你的变调夹夹到第" +  capo + "品";
			}
			else
			{
				capoText.text = string.Empty;
			}

			chordScrollFull.initAudioWarp(turnArr,capo,key);

			addChords (instrument_type, practiceData.chordInforArr);

			playedTimes = 0;

			// The target is forced back to 10 here, so in standalone mode any earlier
			// setPracticeRuleArr value is overwritten.
			needPracticeTimes = 10;

			if (gameMode == ChordGameMode.Practice) {
				setProgress (playedTimes, needPracticeTimes);
			} else {
				// Outside Practice mode, progress counts against the number of chords instead of a
				// fixed target.
				setProgress (playedTimes, practiceData.chordInforArr.Length);
			}

			// Restart first, then enable recognition, then play, so recognition is on when
			// playback begins.
			chordScrollFull.RestartGame ();
			chordScrollFull.setRecognizeEnable (true);
			chordScrollFull.Play ();
		}
	}

	/// <summary>
	/// Runs in Start in both modes. ChordScrollFull reports scores and the end of each play through
	/// the two callbacks set here.
	/// </summary>
	void initListener()
	{
		EventTriggerListener.Get (backObj).onClick = onBackClick;
		EventTriggerListener.Get (tunerObj).onClick = onTunerClick;

		chordScrollFull.onGetScoreCallback = onGetScoreCallback;
		chordScrollFull.onPlayEndCallback = onPlayEndCallback;
	}

	#region logic
	void addChords(int type, RALVEBEXParse.ChordInfor[] chordArr)
	{
		chordInderArr = chordArr;
		chordScrollFull.addChords (type,chordArr);
	}

	void setProgress(int current, int total)
	{
		progressBar.setProgress(current, total);
		currentValueText.text = string.Empty + current;
		totalValueText.text = "/" + total;
	}

	void onGetScoreCallback()
	{
		Debug.Log ("onGetScoreCallback");
		// Adds one per reported score and shows it against the chord count, not against
		// needPracticeTimes.
		playedTimes++;
		setProgress (playedTimes,chordInderArr.Length);
	}

	/// <summary>
	/// With a target of 10, plays 1 to 9 only show the retry tip. The 10th shows 10/10, resets
	/// playedTimes to 0, fires successCallback and swaps the scroll for the result panel. The test
	/// is equality, so the panel appears only when the count lands exactly on the target.
	/// </summary>
	void onPlayEndCallback()
	{
        if (gameMode == ChordGameMode.Practice) {
            playedTimes++;
            setProgress (playedTimes,needPracticeTimes);
            if (playedTimes == needPracticeTimes) {
                playedTimes = 0;
                if (successCallback != null) {
                    //通知系统练习数量已经足够 , 但此时不一定会切换曲目 , 将由系统在结束后自动切换
                    (this.successCallback) ();
                }

                chordScrollFull.isGamePlayEnd = true;
                chordScrollFull.setRecognizeEnable (false);
                chordScrollObj.SetActive (false);
                resultPanel.SetActive (true);
                handImageObj.SetActive (false);
                // Branch mode starts a five-second countdown that moves on by itself. Standalone
                // mode hides Next and centers the Again button.
                if (inBranchTimeLine) {
                    StartCoroutine ("nextButtonCoroutine", 5);
                } else {
                    nextButton.SetActive (false);

                    GameObjectPanelExtend.setPositionX (againButton, 0);
                }
			} else {
				Tipsmanager.Instance.ShowTips (TipType.none, gameObject, "再来一遍");
			}
		}
		else if (gameMode == ChordGameMode.Rhythm)
		{
			// In Rhythm mode every play end finishes the round: the tip shows playedTimes, then
			// the count resets and the result panel opens.
			Tipsmanager.Instance.ShowTips (TipType.none, gameObject, "弹对" + playedTimes + "个");
			playedTimes = 0;
			if (this.successCallback != null) {
				this.successCallback ();
			}
			chordScrollFull.setRecognizeEnable (false);
			chordScrollObj.SetActive (false);
			resultPanel.SetActive (true);
		}
	}

	public void setRecognizeEnable(bool flag)
	{
		chordScrollFull.setRecognizeEnable (flag);
	}

	IEnumerator nextButtonCoroutine(int countTime)
	{
		// For 5, the button reads 5, 4, 3, 2, 1, a second each, and OnPlayNextClick runs after
		// about five seconds. A countTime of 0 goes straight to the next item.
		while (countTime != 0) {
			nextButtonText.text = "往下学 ("+countTime+")";
			countTime--;
			yield return new WaitForSeconds (1);
		}
		OnPlayNextClick ();
	}
	#endregion

	#region callback
	void onBackClick(GameObject obj,PointerEventData data)
	{
		// Only standalone mode stops recognition and frees the audio process, because only that
		// mode started it in Start. The lights are turned off and the scene goes back in both
		// modes.
		if (!inBranchTimeLine)
        {
            chordScrollFull.setRecognizeEnable(false);
            chordScrollFull.Pause();
            freeAudioProcess();
        }
        BLEHelper.instance.TurnOffAllLight();
		UnitySingleton<AISceneManager>.Instance.BackScene ();
	}

	void onTunerClick(GameObject obj,PointerEventData data)
	{
		Debug.Log ("Tuner______________________");
	}

	public void OnPlayButtonClick()
	{
		if (chordScrollFull.isGameRunning) {
			chordScrollFull.Pause ();
		} else {
			chordScrollFull.Play ();
		}
	}

	public void OnPlayAgainClick()
	{
		// The countdown is stopped first so it cannot call OnPlayNextClick after the replay has
		// started.
		StopCoroutine ("nextButtonCoroutine");
		if (gameMode == ChordGameMode.Practice) {
			setProgress (playedTimes, needPracticeTimes);
		} else {
			setProgress (playedTimes, chordInderArr.Length);
		}

        chordScrollFull.setRecognizeEnable (true);
		chordScrollObj.SetActive (true);
		resultPanel.SetActive (false);
		handImageObj.SetActive (true);
		// Progress is redrawn from playedTimes, which is already 0 after a Practice target was
		// reached.
		chordScrollFull.RestartGame ();
	}

	public void OnPlayNextClick()
	{
		//成功钩到这里
		StopCoroutine ("nextButtonCoroutine");

		// Only restores the practice view. Moving to the next item is left to playNextCallback,
		// and if none is set, nothing more happens.
		chordScrollObj.SetActive (true);
		resultPanel.SetActive (false);
		handImageObj.SetActive (true);

		if (playNextCallback != null) {
			playNextCallback ();
		}
	}
	#endregion
}
