/*
 * Runs a timed chord-practice round: one chord diagram is shown, the native AudioProcess engine
 * listens to the instrument, and each recognised chord flips the card to the next one. Awake
 * starts the engine, and Start loads chords and instrument settings from ChordGameData, installs
 * the recognition callback, then resets and starts the round. Recognition results reach
 * setChordStatus through the static instance; a success blocks further input via inAnimation,
 * waits a second, then playNext and showChord advance with a flip animation. Update counts down
 * GAME_TIME_LIMIT seconds, and gameTimeOut stops chord calculation and offers a retry.
 */
using System;
using RALVEBEXParse;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AOT;
using AudioProcess;

public class ChordGameScene : MonoBehaviour
{
    public GameObject contentObj;
    public Text progressText;
    public Text timeText;

    CCStaveSpriteSet spriteSet;

    int instrument_type;
    RALVEBEXParse.ChordInfor[] chordInforArr;
    int chordInforArrLength;
    int currentChordInforIndex;
    ChordNode chordNode;
    GameObject chordNodeObj;

    //测试声音回调
    static ChordGameScene instance;//用于静态方法使用
    ChordGameType gameType;
    float gameTimeLeft = GAME_TIME_LIMIT;

    int playSucceedCount = 0;   //当前总共弹对的次数

    bool gameRunning;
    /// <summary>
    /// While true, incoming recognition results are ignored; it is set on success and during each
    /// card flip.
    /// </summary>
    bool inAnimation;   //是否处于动画滚动中

    /// <summary>
    /// Frequencies for the chord on display, produced by setChordFret and handed to the node on
    /// every status update.
    /// </summary>
    float[] curChordFreArr;//当前和弦频率数组

    int rightTimes = 0;//上次识别正确的次数
	/// <summary>
	/// With 1, a single correct, valid result is enough to advance.
	/// </summary>
	int needRightTimes = 1;//需要连续匹配的次数

    static AudioProcess.ChordCallBackDelegateLocal kc;

    void Awake()
    {
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.sleepTimeout = -1;	//设置不黑屏

        initAudioProcess();
    }

    void Start()
    {
        instance = this;

        // The type is fixed here, so the FreeStyle branch below does not run as written.
        gameType = ChordGameType.TimeLimit;
        if (gameType == ChordGameType.FreeStyle)
        {
            timeText.gameObject.SetActive(false);
        }

        instrument_type = Singleton<ChordGameData>.Instance.instrument_type;
        initChordNode();
        initChordsData();
		// Runs after initChordsData; the callback is installed and chord calculation is switched
		// off until gameStart turns it back on.
		initAudioWarp(Singleton<ChordGameData>.Instance.tuneArr, Singleton<ChordGameData>.Instance.capo, Singleton<ChordGameData>.Instance.key);

        gameReset();

        gameStart();

		ClickListener.Get(contentObj).onClick = OnTestButtonClick;
    }

    void OnDestroy()
    {
		freeAudioProcess();
    }

    void OnTestButtonClick(GameObject obj)
    {
		currentChordInforIndex++;
        playSucceedCount++;
		// Wraps to the first chord after the last, so the list repeats for as long as the round
		// lasts.
		if (currentChordInforIndex == chordInforArrLength)
		{
			currentChordInforIndex = 0;
		}
		showChord(chordInforArr[currentChordInforIndex]);
    }

    public void OnBackButtonClick()
    {
        AISceneManager.Instance.BackScene();
    }

    /// <summary>
    /// 初始化和弦
    /// </summary>
    void initChordNode()
    {
        if (spriteSet == null)
        {
            spriteSet = Singleton<CCStaveSpriteSet>.Instance;
        }
		spriteSet.setOnParent (gameObject);

        if (chordNodeObj == null)
        {
            string source = instrument_type == Constants.CHORD_TYPE_GUITAR ? "Prefabs/Chords/ChordNew" : "Prefabs/Chords/UkuleleChordNew";
            chordNodeObj = Instantiate(Resources.Load(source)) as GameObject;
        }
        // The chord diagram object is created only once and reused; showChord clears and redraws
        // it for each chord.
        chordNode = new UkuleleChordNode(chordNodeObj, Singleton<CCStaveSpriteSet>.Instance);

		chordNodeObj.setAnchorsPoint (new Vector2 (0.5f, 0.5f));
		chordNodeObj.setPosition (new Vector2 (0, 0));

        contentObj.addChild(chordNodeObj);
    }

    /// <summary>
    /// 初始化和弦数据
    /// </summary>
    void initChordsData()
    {
        chordInforArr = Singleton<ChordGameData>.Instance.chordInforArr;
        if (chordInforArr != null)
        {
            chordInforArrLength = chordInforArr.Length;
            currentChordInforIndex = 0;

            // Draws the first chord at once; gameReset later shows it again through showChord.
            chordNode.initUI(chordInforArr[currentChordInforIndex], instrument_type, 3);
        }
    }

    /// <summary>
    /// 展示和弦
    /// </summary>
    /// <param name="chordInfor"></param>
    void showChord(RALVEBEXParse.ChordInfor chordInfor)
    {
        inAnimation = true;
        // The card turns edge-on in 0.3 s, the UI and target frequencies are swapped while it is
        // edge-on, then it turns back in another 0.3 s; inAnimation stays true for the full 0.6 s
        // so no recognition result is applied mid-swap.
        chordNodeObj.transform.DORotate(new Vector3(0, 90, 0), 0.3f).SetAutoKill().onComplete = () =>
        {
            chordNode.clearUI();
            chordNode.updateChordStatus(0);
            chordNode.initUI(chordInfor, instrument_type, 3);
            setChordFret(chordNode.fretArr);

            chordNodeObj.transform.DORotate(new Vector3(0, 0, 0), 0.3f).SetAutoKill().onComplete = () =>
            {
                inAnimation = false;
            };
        };
        // Runs right away, before the flip finishes.
        updateProgressText();
    }

    /// <summary>
    /// 更新测试结果
    /// </summary>
    void updateProgressText()
    {
        if (gameType == ChordGameType.FreeStyle)
        {
            // One-based position, e.g. index 2 of 10 chords shows "3/10".
            progressText.text = (currentChordInforIndex + 1) + "/" + chordInforArrLength;
        }
        else if (gameType == ChordGameType.TimeLimit)
        {
            progressText.text = playSucceedCount.ToString();
        }
    }

    /// <summary>
    /// 游戏设置
    /// </summary>
    void gameReset()
    {
        playSucceedCount = 0;
        currentChordInforIndex = 0;
        gameTimeLeft = GAME_TIME_LIMIT;
        // Requires at least one chord in chordInforArr.
        showChord(chordInforArr[currentChordInforIndex]);
    }

    /// <summary>
    /// 游戏开始
    /// </summary>
    void gameStart()
    {
        if (gameType == ChordGameType.TimeLimit)
        {

        }
        gameRunning = true;
		// Paired with enableChordCal(0) in gameTimeOut and gamePause, so the engine matches chords
		// only while the round runs.
		AudioProcess.AudioProcess.enableChordCal (1);
    }

    /// <summary>
    /// 游戏时间耗尽
    /// </summary>
    void gameTimeOut()
    {
        //关闭弹弦计算
        gameRunning = false;

        Debug.Log("gameTimeOut");
		AudioProcess.AudioProcess.enableChordCal (0);

        // The dialog's second button (index 1) restarts with the counter and timer cleared; the
        // other choice leaves the round stopped.
        Singleton<PanelManager>.Instance.ShowDialogPanel(delegate (int index)
        {
            if (index == 1)
            {
				gameReset();
				gameStart();
            }
        }, "时间到！",
        "你总共弹对了" + playSucceedCount + "个和弦，继续努力哦！", "取消", "再弹一次", null);
    }

    /// <summary>
    /// 游戏暂停
    /// </summary>
    void gamePause()
    {
        gameRunning = false;
		AudioProcess.AudioProcess.enableChordCal (0);
    }

    void Update()
    {
        if (gameRunning)
        {
            if (gameType == ChordGameType.TimeLimit)
            {
                gameTimeLeft -= Time.deltaTime;

                // One decimal place, e.g. 59.96 shows as "60.0".
                timeText.text = String.Format("{0:F1}", gameTimeLeft);

                // gameTimeOut clears gameRunning, so this branch runs only once per round.
                if (gameTimeLeft <= 0)
                {
                    timeText.text = "0.0";
                    gameTimeOut();
                }
            }
        }
    }

	/// <summary>
	/// 设置播放的数据
	/// </summary>
	void setChordFret(sbyte[] fretArr)
	{
		// Four strings for ukulele, six for any other instrument type.
		int[] dataArr = AudioProcess.AudioProcess.fretArrToDataArr(fretArr, 0, instrument_type == Constants.CHORD_TYPE_UKULELE ? 4 : 6);
		curChordFreArr = AudioProcess.AudioProcess.setChordFreArr(dataArr);
	}

    /// <summary>
    /// 初始化音频处理
    /// </summary>
    void initAudioProcess()
    {
		// The engine is created and initialised before its calculation switches are set and it is
		// started; chord matching is enabled here but switched off again in initAudioWarp.
		AudioProcess.AudioProcess.resetAudioSession ();
		//创建算法对象
		AudioProcess.AudioProcess.create(32000f, 19, 0);
		//开启算法
		AudioProcess.AudioProcess.audioInit ();
        AudioProcess.AudioProcess.enableES (0);
        AudioProcess.AudioProcess.enableChordCal (1);
        AudioProcess.AudioProcess.enableTuneCal (0);
        AudioProcess.AudioProcess.enableCal (1);

        AudioProcess.AudioProcess.start ();

		AudioProcess.AudioProcess.startChordTune ();
		//调试输出
		AudioProcess.AudioProcess.debugFree (1);
    }

    public void initAudioWarp(int[] turnArr, int capo, int key)
    {
        //初始回调
        initCallback();
		//设置指法
		AudioProcess.AudioProcess.setChordInfor (turnArr, capo, key);

        //关闭弹弦计算
		AudioProcess.AudioProcess.enableChordCal (0);
    }

    void initCallback()
	{
		AudioProcess.AudioProcess.audioCallBackWith<AudioProcess.ChordCallBackDelegateLocal>(audioCallBackWithValidLocal, 16);
    }

    /// <summary>
    /// 释放音频处理
    /// </summary>
    void freeAudioProcess()
    {
        AudioProcess.AudioProcess.enableChordCal (0);
		AudioProcess.AudioProcess.enableCal (0);

		// Calculation is switched off and the engine paused before it is freed.
		AudioProcess.AudioProcess.pause ();
		AudioProcess.AudioProcess.free ();
    }

	public enum ChordGameType
    {
        FreeStyle,
        TimeLimit,
    };

	public const float GAME_TIME_LIMIT = 60;

    /// <summary>
    /// 这是测试代码
    /// </summary>
    /// <param name="toneDataArrPtr"></param>
    /// <param name="length"></param>
	[MonoPInvokeCallback(typeof(ChordToneCallBackDelegate))]
	public static void audioCallBackWithValid1(IntPtr toneDataArrPtr, int length)
    {
		// Uses only the first ToneData of the batch.
		if (instance.gameRunning && !instance.inAnimation)
		{
			ToneData[] toneDataArr = AudioProcess.AudioProcess.convertToneDataArr (toneDataArrPtr, length);
			ToneData toneData = toneDataArr [0];

			instance.setChordStatus (toneData.chord_status, toneData.chord_statusArr, toneData.chord_freArr, toneData.chord_validStatus);
		}
    }

	/// <summary>
	/// 本地回调方法
	/// </summary>
	/// <param name="status">Status.</param>
	/// <param name="length">Length.</param>
	/// <param name="validStatus">Valid status.</param>
	public static void audioCallBackWithValidLocal(int[] statusArr, float[] freArr, int status, int length, int validStatus)
	{
		// Static entry registered in initCallback; it forwards only while a round runs and no flip
		// or wait is pending.
		if (instance.gameRunning && !instance.inAnimation)
		{
			instance.setChordStatus (status, statusArr, freArr, validStatus);
		}
	}

    /// <summary>
    /// 设置和弦的状态
    /// </summary>
    /// <param name="status"></param>
    void setChordStatus(int status, int[] statusArr, float[] freArr, int validStatus = 0)
    {
        if (statusArr == null || !isActiveAndEnabled || inAnimation)
            return;

		bool succ = false;
        // Only a correct chord with validStatus 0 extends the streak; any other result resets it
        // to zero.
        if (status == Constants.CHORD_STATUS_RIGHT && validStatus == 0)
		{
			if (++rightTimes >= needRightTimes)
				succ = true;
		}
		else
        {
            rightTimes = 0;
        }

		chordNode.updateChordStatus (status, statusArr, freArr, curChordFreArr, validStatus, succ);

		// The card is locked at once and playNext runs one second later, leaving the node's
		// success state on screen meanwhile.
		if (succ)
        {
            inAnimation = true;
			Invoke ("playNext", 1.0f);
		}
    }

    void playNext()
    {
        currentChordInforIndex++;
        playSucceedCount++;
        // Progress text is written before wrapping, then showChord writes it again, so in
        // FreeStyle after the last of 10 chords it ends as "1/10".
        updateProgressText();
        if (currentChordInforIndex == chordInforArrLength)
        {
            currentChordInforIndex = 0;
        }
        showChord(chordInforArr[currentChordInforIndex]);
    }
}
