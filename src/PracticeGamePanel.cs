/*
 * Runs a chord-practice game screen on top of a native audio-recognition module. It sets up that
 * module, registers a static callback for its results and turns each reported chord into a hit or
 * miss in the ScorePracticeData singleton. The order is Awake (store the static instance, bind
 * UI), then OnEnable (send tuning and capo to the module), then Init (register the callback, lay
 * out the UI for the game type, optionally run a four-second countdown, then BeginGame). Native
 * callbacks reach the panel only through the static instance and forward to the
 * OnAudioProcessCheckCall overloads. Those overloads update the shared score, advance
 * chordScrollViewMgr and call UpdateRank and CheckResult, which, like the TimeTrial timer, can end
 * the game by sending "ShowPracticeResult".
 */
using AlveLor;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using cProtocol.c2s;
using LitJson;
using System;
using AOT;
using System.IO;
using ApkBuilder;
using UnityEngine.UI;

public class PracticeGamePanel : MonoBehaviour
{
    /// <summary>
    /// Has the same shape as the five-argument OnAudioProcessCheckCall overload, which OnEnable
    /// assigns to OnAudioProcessCall.
    /// </summary>
    public delegate void ChordAudioCallback(int[] statusArr, float[] freArr, int status, int length, int validStatus);
    public RectTransform bgTrans;
    public Text cutTimeTitleLb;
    public Text cutTimeRuleLb;
    public Text cutTimeLb;
    public GameObject cutTimePanel;
    public GameObject rankParentObj;
    public Text capoLb;
    public GameObject ranknumItemPrefab;
    public RectTransform rankParentTrans;
    public Text rankText;
    public ChordScrollViewMgr chordScrollViewMgr;
    public Dictionary<int, ChordData> beatDic;
    public GameObject show3DBtnObj;
    /// <summary>
    /// Grey marks a rank cell not yet reached; rankOverColor marks the cells UpdateRank has filled.
    /// </summary>
    private Color rankColor = UtilTools.hexToColor("C3C3C3");
    private Color rankOverColor = UtilTools.hexToColor("CD00D0");
    /// <summary>
    /// Seconds left in the TimeTrial countdown; GameCutTime subtracts Time.deltaTime from it each
    /// frame.
    /// </summary>
    private float currTime = 0;
    /// <summary>
    /// Seconds since the rank timer started. A negative value stops CutTimePanelRank, and
    /// UpdateRank sets it to -1 to freeze the timer.
    /// </summary>
    public float currentRankTime = -1;
    public int currentIndex = 0;
    public GameObject backbtn;
    /// <summary>
    /// Last count UpdateRank received, so its SimpleTests timing logic runs only when the count
    /// actually changes.
    /// </summary>
    private int lastRanktimes = 0;
    public int minDenominator = 0;
    public float totalAudioTime = 160;
    public Text gameCutTimeText;
    public Text realNumlText;
    public ScorePracticeHandCtr handCtr;
    /// <summary>
    /// Makes initAudioProcess run once until freeAudioProcess clears the flag, so the native module
    /// is not created twice.
    /// </summary>
    private bool initAudioProcessOver = false;
    public ChordAudioCallback OnAudioProcessCall = null;
    /// <summary>
    /// Set in Awake. The static native callbacks reach the panel only through this field, so
    /// results go to whichever panel woke last.
    /// </summary>
    public static PracticeGamePanel instance;
    private bool isRecognize = false;
    /// <summary>
    /// InitPanel must run before SetRealNumlText, because it binds realNumlText. The capo is drawn
    /// on the hand only when it is positive.
    /// </summary>
    private void Awake()
    {
        instance = this;
        InitPanel();
        SetRealNumlText();
        if (Singleton<ScorePracticeData>.Instance.practiceData.capo > 0)
        {
            handCtr.ShowCapo(Singleton<ScorePracticeData>.Instance.practiceData.capo);
        }
    }

    /// <summary>
    /// Sends the practice tuning and capo with key 0 and turns chord calculation off; setRecgnize
    /// turns it back on for the modes that use it.
    /// </summary>
    private void OnEnable()
    {
        initAudioWarp(Singleton<ScorePracticeData>.Instance.practiceData.tuner_arr, Singleton<ScorePracticeData>.Instance.practiceData.capo, 0);
        Debug.Log("初始化initAudioWarp");
        OnAudioProcessCall = OnAudioProcessCheckCall;
    }
    private void OnDisable()
    {
    }

    void Start()
    {
    }

    /// <summary>
    /// A fixed native start-up sequence: reset the session, create, init, enable calculation and
    /// recognition, then start chord tuning. The flag turns repeat calls into no-ops.
    /// </summary>
    public void initAudioProcess()
    {
        if (!initAudioProcessOver)
        {
            AudioProcess.AudioProcess.resetAudioSession();
            AudioProcess.AudioProcess.create(32000f, 19, 0);
            AudioProcess.AudioProcess.audioInit();
            AudioProcess.AudioProcess.enableCal(1);
            AudioProcess.AudioProcess.setPlayType(1);
            AudioProcess.AudioProcess.start();
            AudioProcess.AudioProcess.startChordTune();
            AudioProcess.AudioProcess.debugFree(1);
            AudioProcess.AudioProcess.enableRecognize(1);
            initAudioProcessOver = true;
        }
    }

    /// <summary>
    /// Builds one AudioEvent for a beat. The string count is 6 for guitar and 4 otherwise, and it
    /// bounds how many fretArr entries are read. With sfftFlag set, reference frequencies come from
    /// the sound array and the tie frequencies come from an empty list.
    /// </summary>
    public void SendBeatEvent(ChordNode beatRender, int index, float beatTime)
    {
        int stringNum = ApplicationData.isGuitar() ? 6 : 4;
        AudioProcess.AudioEvent audioEvent = new AudioProcess.AudioEvent();
        audioEvent.timeStamp = AudioProcess.AudioProcess.getTimeStamp();

        audioEvent.soundArr = fretArrToSoundArr(stringNum, beatRender.fretArr, 1, 0);
        audioEvent.beatIndex = index;
        audioEvent.duration = beatTime;
        audioEvent._tuneArr = UtilTools.intArrToByteArr(Singleton<ScorePracticeData>.Instance.practiceData.tuner_arr);
        audioEvent._adKey = 0;
        if (Singleton<ApplicationData>.Instance.sfftFlag)
        {
            audioEvent.sfftFlag = 1;
            audioEvent.sfft_isFirst = 0;
            audioEvent.sfft_referFreArr = AudioSFFT.convertSoundArrToFreArr(stringNum, audioEvent.soundArr, 0);
            audioEvent.sfft_isBeforeSame = 0;
            audioEvent.sfft_enableDetectEndPoint = 1;
            List<int> tieArr = new List<int>();
            int[] tieArrInt = tieArr.ToArray();
            audioEvent.sfft_tieFreArr = AudioSFFT.convertSoundArrToFreArr(stringNum, tieArrInt, 0);
            audioEvent.sfft_validFreArr = AudioSFFT.validFreArr(audioEvent.soundArr, stringNum, 0, audioEvent.sfft_referFreArr, audioEvent.sfft_tieFreArr);
        }
        dispatchGameAudioEvent(audioEvent);
    }

    /// <summary>
    /// Packs the sounding strings into (string, fret) pairs in two passes: the first counts entries
    /// with a fret of 0 or more (negative frets are skipped), the second fills an array of exactly
    /// twice that count. Example: frets {-1,3,2,0,1,0}, stringBegin 1, capo 0 gives count 5 and
    /// {2,3,3,2,4,0,5,1,6,0}. fretArr must hold at least stringNum entries or indexing throws.
    /// </summary>
    private int[] fretArrToSoundArr(int stringNum, sbyte[] fretArr, int stringBegin, int capo = 0)
    {
        int fretArrLenth = fretArr.Length;
        int count = 0;
        for (int i = 0; i < stringNum; i++)
        {
            int fretNum = fretArr[i];
            if (fretNum >= 0 || (fretNum == 0 && capo > 0))
            {
                count++;
            }
        }
        int[] soundArr = new int[count * 2];
        int k = 0;
        for (int i = 0; i < stringNum; i++)
        {
            int fretNum = fretArr[i];
            if (fretNum >= 0 || (fretNum == 0 && capo > 0))
            {
                soundArr[k * 2] = i + stringBegin;
                soundArr[k * 2 + 1] = fretNum + capo;
                k++;
            }
        }
        return soundArr;
    }

    /// <summary>
    /// The MonoPInvokeCallback attribute lets this static method be handed to native code as a
    /// function pointer under AOT. On every platform it forwards status and index to the instance.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(AudioProcess.CallBackDelegate))]
    public static void audioCallBack(int status, int index, int isExistEndPoint, int offsetTime)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            instance.OnAudioProcessCheckCall(status, index);
        }
        else
        {
            instance.OnAudioProcessCheckCall(status, index);
        }
    }

    /// <summary>
    /// Single point where beat events go to the native module.
    /// </summary>
    public void dispatchGameAudioEvent(AudioProcess.AudioEvent audioEvent)
    {
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

    /// <summary>
    /// An existing file path replaces all tracks with that file, using totalAudioTime truncated to
    /// whole seconds, and enables ES. A null or missing path stops all tracks and disables ES,
    /// which is how SimpleTests and TimeTrial run with no backing track.
    /// </summary>
    public void addAudioTrackName(string audioPath = null)
    {
        if (audioPath != null && File.Exists(audioPath))
        {
            AudioProcess.AudioProcess.clearAllTracks();
            AudioProcess.AudioProcess.addAudioTrackFileName(audioPath, (int)totalAudioTime);
            _setPlayType(1);
            _enableES(1);
        }
        else
        {
            AudioProcess.AudioProcess.stopAllTracks();
            _enableES(0);
        }
    }

    /// <summary>
    /// Only SimpleTests and TimeTrial follow the flag. The two precision-rate modes always turn
    /// chord calculation off, and any other game type leaves the native setting as it is.
    /// </summary>
    public void setRecgnize(bool bReg)
    {
        isRecognize = bReg;
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial 
            || Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests)
        {
            if (bReg)
            {
                AudioProcess.AudioProcess.enableChordCal(1);
            }
            else
            {
                AudioProcess.AudioProcess.enableChordCal(0);
            }
        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.PrecisionRate 
            || Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate)
        {
            AudioProcess.AudioProcess.enableChordCal(0);
        }
    }

    /// <summary>
    /// Stores chord context in the module and keeps calculation off until recognition is requested.
    /// </summary>
    public void initAudioWarp(int[] turnArr, int capo, int key)
    {
        AudioProcess.AudioProcess.setChordInfor(turnArr, capo, key);
        AudioProcess.AudioProcess.enableChordCal(0);
    }

    private void _enableES(int flag)
    {
        AudioProcess.AudioProcess.enableES(flag);
    }

    private void _setPlayType(int type)
    {
        AudioProcess.AudioProcess.setPlayType(type);
    }
    
    /// <summary>
    /// Pauses before freeing. Clearing the flag lets a later initAudioProcess rebuild the module.
    /// </summary>
    public void freeAudioProcess() {
        if (initAudioProcessOver) {
            AudioProcess.AudioProcess.pause();
            AudioProcess.AudioProcess.free();
            initAudioProcessOver = false;
        }
    }

    /// <summary>
    /// SimpleTests and TimeTrial receive the five-argument chord data under CHORD_CAL. Every other
    /// mode receives the status/index form under STOP, which goes to the two-argument overload.
    /// </summary>
    private void initCallback()
    {
        Debug.Log("INITCALLBACK!!!!!!!!!!!!");

        if ( Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests ||
            Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial)
        {
            AudioProcess.AudioProcess.audioCallBackWith((AudioProcess.ChordCallBackDelegateLocal)audioCallBackWithValidLocal, AudioProcess.CallbackStatus.CHORD_CAL);
        }
        else
        {
           AudioProcess.AudioProcess.audioCallBackWith((AudioProcess.CallBackDelegate)audioCallBack, AudioProcess.CallbackStatus.STOP);
        }
    }
    /// <summary>
    /// Reference frequencies of the chord being checked. It is null until setChordFret runs and is
    /// passed to updateChordStatus with each detection.
    /// </summary>
    float[] curChordFreArr = null;
    /// <summary>
    /// Converts the frets to the module's data layout, installs them as the target chord, and
    /// caches and returns the resulting frequencies.
    /// </summary>
    public float[] setChordFret(sbyte[] fretArr)
    {
        int[] intFretArr = AudioProcess.AudioProcess.fretArrToDataArr(fretArr, 0, -1);
        curChordFreArr = AudioProcess.AudioProcess.setChordFreArr(intFretArr);
        return curChordFreArr;
    }
    /// <summary>
    /// On Android, conversion and handling are queued with Loom to Unity's main thread, because UI
    /// objects must not be touched from the native callback thread. Elsewhere they run inline. Only
    /// the first ToneData is read, and length is passed on unchanged.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(AudioProcess.ChordToneCallBackDelegate))]
    public static void audioCallBackWithValid1(System.IntPtr toneDataArrPtr, int length)
    {
        if (PlatformUtil.isAndroid())
        {
            Loom.QueueOnMainThread(delegate ()
            {
                AudioProcess.ToneData[] toneDataArr = AudioProcess.AudioProcess.convertToneDataArr(toneDataArrPtr, length);
                AudioProcess.ToneData toneData = toneDataArr[0];
                instance.OnAudioProcessCheckCall(toneData.chord_statusArr, toneData.chord_freArr, toneData.chord_status, length, toneData.chord_validStatus);
            });
        }
        else
        {
            AudioProcess.ToneData[] toneDataArr = AudioProcess.AudioProcess.convertToneDataArr(toneDataArrPtr, length);
            AudioProcess.ToneData toneData = toneDataArr[0];
            instance.OnAudioProcessCheckCall(toneData.chord_statusArr, toneData.chord_freArr, toneData.chord_status, length, toneData.chord_validStatus);
        }
    }

    /// <summary>
    /// Managed-delegate form registered for chord modes; it passes the data straight to the
    /// instance.
    /// </summary>
    public static void audioCallBackWithValidLocal(int[] statusArr, float[] freArr, int status, int length, int validStatus)
    {
        instance.OnAudioProcessCheckCall(statusArr, freArr, status, length, validStatus);
    }

    /// <summary>
    /// The order matters. The callback is registered and beatDic stored before a start path can
    /// run, because UpdateRank reads beatDic.Count. Layout starts with the hand hidden, per-type UI
    /// is set next, and the countdown or an immediate BeginGame follows.
    /// </summary>
    public void Init(Dictionary<int, ChordData> rhythmDic)
    {
        initCallback();
        SetRealNumlText();
        // Going back stops the backing track before other screens react to the event.
        ClickListener.Get(backbtn).onClick = (GameObject a) =>
        {
            StopBgMusic();
            Singleton<EventManager>.Instance.Send("PracticeBackBtnClick");
        };
        // Reset so the first count reported in this session is treated as a change.
        lastRanktimes = 0;
        this.beatDic = rhythmDic;

        //初始全部Hand隐藏
        bgTrans.anchorMax = new Vector2(1, 1);
        handCtr.HideHand();
        chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);

        //显示变调夹
        if (Singleton<ScorePracticeData>.Instance.practiceData.capo >= 1)
        {
            capoLb.gameObject.SetActive(true);
            capoLb.text = "变调夹：" + Singleton<ScorePracticeData>.Instance.practiceData.capo.ToString();
        }
        else
        {
            capoLb.gameObject.SetActive(false);
        }
        //显示3D按钮
        if (Singleton<ScorePracticeData>.Instance.curRule.has3d == 1)
        {
            show3DBtnObj.SetActive(true);
            ClickListener.Get(show3DBtnObj).onClick = (GameObject a) =>
            {
                Show3DBtnClick();
            };
        }
        else
        {
            show3DBtnObj.SetActive(false);
        }
        // SimpleTests shows rank cells instead of a timer; pass_condition[0][0] is both the cell
        // count and the target number of chords.
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests)
        {
            addAudioTrackName();

            gameCutTimeText.transform.parent.gameObject.SetActive(false);
            rankParentTrans.parent.gameObject.SetActive(true);
            realNumlText.gameObject.SetActive(false);
            InitRankTime(Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0]);
        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial)
        {
            addAudioTrackName();

            realNumlText.gameObject.SetActive(true);

            gameCutTimeText.transform.parent.gameObject.SetActive(true);
            rankParentTrans.parent.gameObject.SetActive(false);

            SetGameCutTime(Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][3]);
        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.PrecisionRate)
        {
            addAudioTrackName(Application.persistentDataPath + "/mp3/60-96kbp");
            realNumlText.gameObject.SetActive(true);
            gameCutTimeText.transform.parent.gameObject.SetActive(false);
            rankParentTrans.parent.gameObject.SetActive(false);
            cutTimeRuleLb.text = Singleton<ScorePracticeData>.Instance.curRule.targetTitle;
            cutTimeTitleLb.text = Singleton<ScorePracticeData>.Instance.curRule.stepTitle;
        }

        //猜名称和弦
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate)
        {
            addAudioTrackName(Application.persistentDataPath + "/mp3/80-96kbp");
            cutTimeRuleLb.text = Singleton<ScorePracticeData>.Instance.curRule.targetTitle;
            cutTimeTitleLb.text = Singleton<ScorePracticeData>.Instance.curRule.stepTitle;
        }
        else
        {
            cutTimePanel.SetActive(false);
        }
        //判断是否需要倒计时
        if (Singleton<ScorePracticeData>.Instance.hasLoadTime == 1)
        {
            cutTimePanel.SetActive(true);
            StartCoroutine(CutTimePanel(4f));
        }
        else
        {
            BeginGame();
        }

        //判断是否有计时器
        if (Singleton<ScorePracticeData>.Instance.hasTime == 1)
        {
            gameCutTimeText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            gameCutTimeText.transform.parent.gameObject.SetActive(false);
        }
        chordScrollViewMgr.SetScaleItem(1);
        chordScrollViewMgr.Init(beatDic);
    }

    /// <summary>
    /// Toggles between two layouts: full-height background with the scroll view at -50 and no hand,
    /// or half-height background with the scroll view at -230 and the 3D hand shown.
    /// </summary>
    private void Show3DBtnClick()
    {
        if (handCtr.handObj.activeSelf)
        {
            bgTrans.anchorMax = new Vector2(1, 1);
            chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
            handCtr.HideHand();
        }
        else
        {
            bgTrans.anchorMax = new Vector2(1, 0.5f);
            chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -230);
            handCtr.ShowHand();
        }
    }

    /// <summary>
    /// Pressing C in SimpleTests or TimeTrial during a pending check counts the current chord as
    /// correct, like a detection with status 1, and is ignored while the countdown panel is
    /// visible. The hit is recorded before the null check, so a null curCheckNode still adds to the
    /// score but does not advance.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            int value = 1;
            if (value == 1 &&
            (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests
            || Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial))
            {
                if (chordScrollViewMgr.isCheckIng && value == 1)
                {
                    if (cutTimePanel != null)
                    {
                        if (cutTimePanel.activeSelf)
                        {
                            return;
                        }
                    }
                    Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, true);
                    SetRealNumlText();

                    if (chordScrollViewMgr.curCheckNode == null)
                        return;

                    setChordFret(chordScrollViewMgr.curCheckNode.fretArr);
                    chordScrollViewMgr.MoveNext();
                    UpdateRank(Singleton<ScorePracticeData>.Instance.currentTimes, Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0]);
                    chordScrollViewMgr.isCheckIng = false;
                }
                else if (chordScrollViewMgr.isCheckIng)
                {
                }

            }
        }
    }

    /// <summary>
    /// Handles status/index callbacks. A status of 1 or more is a hit, and realBeatDic keyed by
    /// currentCheckIndex stops repeated callbacks for one beat from scoring twice. A lower status
    /// counts as a miss only when auCheckStatus is 0.
    /// </summary>
    private void OnAudioProcessCheckCall(int status, int index)
    {
        if (status >= 1)
        {
            if (!chordScrollViewMgr.realBeatDic.ContainsKey(chordScrollViewMgr.currentCheckIndex))
            {
                Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, true);
                SetRealNumlText();
                chordScrollViewMgr.realBeatDic.Add(chordScrollViewMgr.currentCheckIndex, 1);
            }
            chordScrollViewMgr.curCheckNode.updateChordStatus(1);
            chordScrollViewMgr.isCheckIng = false;
            CheckResult();
        }
        else if (chordScrollViewMgr.auCheckStatus == 0)
        {
            Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, false);
            chordScrollViewMgr.curCheckNode.updateChordStatus(0);
            SetRealNumlText();
            chordScrollViewMgr.isCheckIng = false;
            CheckResult();
        }
    }

    /// <summary>
    /// In chord modes, status 1 during a check scores a hit, advances the scroll view and updates
    /// rank. Any other status only refreshes the node's display and keeps the check open. Other
    /// modes score once per beat through realBeatDic, and a miss is recorded only when
    /// auCheckStatus is 0.
    /// </summary>
    private void OnAudioProcessCheckCall(int[] statusArr, float[] freArr, int status, int length, int validStatus)
    {
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests
            || Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial)
        {
            if (chordScrollViewMgr.isCheckIng && status == 1)
            {
                if (cutTimePanel != null)
                {
                    if (cutTimePanel.activeSelf)
                    {
                        return;
                    }
                }
                Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, true);
                SetRealNumlText();
                chordScrollViewMgr.curCheckNode.updateChordStatus(status, statusArr, freArr, curChordFreArr, validStatus, true);
                chordScrollViewMgr.MoveNext();
                UpdateRank(Singleton<ScorePracticeData>.Instance.currentTimes, Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0]);
                chordScrollViewMgr.isCheckIng = false;
            }
            else if (chordScrollViewMgr.isCheckIng)
            {
                chordScrollViewMgr.curCheckNode.updateChordStatus(status, statusArr, freArr, curChordFreArr, validStatus, false);
            }
        }
        else if (chordScrollViewMgr.isCheckIng)
        {
            // checktimes is incremented before the threshold of 1 is tested, so the first matching
            // detection is enough.
            if (chordScrollViewMgr.auCheckStatus == 1 && status == 1)
            {
                chordScrollViewMgr.checktimes++;
                if (chordScrollViewMgr.checktimes >= 1)
                {
                    if (!chordScrollViewMgr.realBeatDic.ContainsKey(chordScrollViewMgr.currentCheckIndex))
                    {
                        Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, true);
                        SetRealNumlText();
                        chordScrollViewMgr.realBeatDic.Add(chordScrollViewMgr.currentCheckIndex, 1);
                    }
                    chordScrollViewMgr.curCheckNode.updateChordStatus(1);
                    chordScrollViewMgr.isCheckIng = false;
                    CheckResult();
                }
            }
            else if (status == 1)
            {
                if (!chordScrollViewMgr.realBeatDic.ContainsKey(chordScrollViewMgr.currentCheckIndex))
                {
                    Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, true);
                    SetRealNumlText();
                    chordScrollViewMgr.realBeatDic.Add(chordScrollViewMgr.currentCheckIndex, 1);
                }
                // Detection details are shown first, then the node is forced to the correct state.
                chordScrollViewMgr.curCheckNode.updateChordStatus(status, statusArr, freArr, curChordFreArr, validStatus, true);
                chordScrollViewMgr.curCheckNode.updateChordStatus(1);
                chordScrollViewMgr.isCheckIng = false;
                CheckResult();
            }
            else if (chordScrollViewMgr.auCheckStatus == 0)
            {
                chordScrollViewMgr.curCheckNode.updateChordStatus(status, statusArr, freArr, curChordFreArr, validStatus, false);
                Singleton<ScorePracticeData>.Instance.AddToResultChord(chordScrollViewMgr.checkChordName, false);
                chordScrollViewMgr.curCheckNode.updateChordStatus(0);
                SetRealNumlText();
                chordScrollViewMgr.isCheckIng = false;
                CheckResult();
            }
        }
    }

    /// <summary>
    /// Counts down by whole seconds. With 4, the label shows 4, 3, 2, 1, 0 as the floor of the
    /// remaining time changes, and the loop breaks once the floor reaches -1, about five seconds
    /// in. The label is then pinned to 0, the panel hidden and the game started.
    /// </summary>
    IEnumerator CutTimePanel(float totaltime)
    {
        int currS = Mathf.FloorToInt(totaltime);
        cutTimeLb.text = currS.ToString();
        while (currS >= 0)
        {
            if (currS != Mathf.FloorToInt(totaltime))
            {
                currS = Mathf.FloorToInt(totaltime);
                if (currS == -1)
                {
                    break;
                }
                cutTimeLb.text = currS.ToString();
            }
            totaltime -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        cutTimeLb.text = (0).ToString();
        cutTimePanel.SetActive(false);
        BeginGame();
    }

    /// <summary>
    /// Stops any track first. SimpleTests needs nothing here, because InitRankTime already started
    /// its timer. TimeTrial starts its countdown, and the precision modes start scrolling and
    /// playback together.
    /// </summary>
    public void BeginGame()
    {
        StopBgMusic();
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests)
        {
        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial)
        {
            BeginCutTime(Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][3]);

        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.PrecisionRate)
        {
            chordScrollViewMgr.StartScrollView();
            AudioProcess.AudioProcess.playAllTracks();
        }
        else if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate)
        {
            chordScrollViewMgr.StartScrollView();
            AudioProcess.AudioProcess.playAllTracks();
        }
    }

    public void StopBgMusic()
    {
        AudioProcess.AudioProcess.stopAllTracks();
    }

    /// <summary>
    /// Replaces inspector references with children found by fixed paths, so a renamed child makes
    /// the lookup throw.
    /// </summary>
    private void InitPanel()
    {
        cutTimeTitleLb = transform.Find("cuttimepanel/title").GetComponent<Text>();
        cutTimeRuleLb = transform.Find("cuttimepanel/rule").GetComponent<Text>();
        cutTimeLb = transform.Find("cuttimepanel/cutTime").GetComponent<Text>();

        rankText = transform.Find("top/rankNumPn/Text").GetComponent<Text>();
        realNumlText = transform.Find("top/realNumlText").GetComponent<Text>();
        rankParentObj = transform.Find("top/rankNumPn/rankmask").gameObject;
        rankParentTrans = rankParentObj.GetComponent<RectTransform>();
        gameCutTimeText = transform.Find("top/GameCutTimePn/Text").GetComponent<Text>();
        cutTimePanel = transform.Find("cuttimepanel").gameObject;
        show3DBtnObj = transform.Find("top/show3d").gameObject;
    }
    #region 时间进度条

    /// <summary>
    /// Creates one grey cell per target chord and sizes the row as 70 per cell plus 10 per gap. For
    /// example, 5 cells give 350 + 40 = 390 wide. Then it starts the elapsed-time coroutine.
    /// </summary>
    private void InitRankTime(int totalRankNum)
    {
        rankText.text = "<size=70>" + 0 + "</size>" + "/" + totalRankNum;
        ClearRank();
        for (int i = 0; i < totalRankNum; i++)
        {
            GameObject obj = Instantiate(ranknumItemPrefab);
            obj.transform.SetParent(rankParentObj.transform, false);
            obj.GetComponent<Image>().color = rankColor;
        }
        rankParentTrans.sizeDelta = new Vector2(70 * totalRankNum + 10 * (totalRankNum - 1), 40);
        currentRankTime = 0;
        StartCoroutine(CutTimePanelRank());
    }

    /// <summary>
    /// Runs until currentRankTime goes negative; each InitRankTime call starts another copy.
    /// </summary>
    IEnumerator CutTimePanelRank()
    {
        while (currentRankTime >= 0)
        {
            currentRankTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays stable while this index
    /// loop runs.
    /// </summary>
    private void ClearRank()
    {
        for (int i = 0; i < rankParentTrans.childCount; i++)
        {
            Destroy(rankParentTrans.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// For SimpleTests, on a count change it ends the game early with success when elapsed time is
    /// within beatDic.Count × 3 seconds (10 beats → 30 s) and the target is still above the count.
    /// It freezes the timer when the target is reached exactly and otherwise restarts it at 0. It
    /// then fills the first cells, calls CheckResult and shows, for example, "3/5".
    /// </summary>
    private void UpdateRank(int currentRankNum, int totalRankNum)
    {
        if (lastRanktimes != currentRankNum)
        {
            if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.SimpleTests)
            {
                if (currentRankTime <= ((beatDic.Count) * 3) && Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0] > Singleton<ScorePracticeData>.Instance.currentTimes)
                {
                    currentRankTime = -1;
                    Singleton<ScorePracticeData>.Instance.success = true;
                    chordScrollViewMgr.isCheckIng = false;
                    Singleton<EventManager>.Instance.Send("ShowPracticeResult");
                }
                else if (Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0] == Singleton<ScorePracticeData>.Instance.currentTimes)
                {
                    currentRankTime = -1;
                }
                else
                {
                    currentRankTime = 0;
                }
            }
        }
        lastRanktimes = currentRankNum;

        for (int i = 0; i < currentRankNum && i < rankParentTrans.childCount; i++)
        {
            rankParentTrans.GetChild(i).GetComponent<Image>().color = rankOverColor;
        }
        CheckResult();
        rankText.text = "<size=70>" + currentRankNum + "</size>" + "/" + totalRankNum;
    }

    #endregion

    #region 时间轮盘

    /// <summary>
    /// Formats seconds as mm:ss, for example 125 becomes "02:05".
    /// </summary>
    private void SetGameCutTime(int currsTime)
    {
        int m = currsTime / 60;
        int s = currsTime % 60;
        gameCutTimeText.text = string.Format("{0:00}:{1:00}", m, s);
    }

    private void BeginCutTime(float totalTime)
    {
        StartCoroutine(GameCutTime(totalTime));
    }

    /// <summary>
    /// Updates the label only when the whole-second value changes. When time runs out, success
    /// means totalRealChord is at least pass_condition[0][1]. Both outcomes stop checking, report
    /// the result and restore the full-height layout without the hand or 3D button.
    /// </summary>
    IEnumerator GameCutTime(float totaltime)
    {
        currTime = totaltime;
        int currS = Mathf.FloorToInt(totaltime);
        SetGameCutTime(currS);
        while (currTime >= 0)
        {
            if (currS != Mathf.FloorToInt(currTime))
            {
                if (currS == -1)
                {
                    break;
                }
                currS = Mathf.FloorToInt(currTime);
                SetGameCutTime(currS);
            }
            currTime -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        SetGameCutTime(0);
        if (Singleton<ScorePracticeData>.Instance.totalRealChord >= Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][1])
        {
            chordScrollViewMgr.isCheckIng = false;
            Singleton<ScorePracticeData>.Instance.success = true;
            Singleton<EventManager>.Instance.Send("ShowPracticeResult");

            //UI层显示到底部
            chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
            handCtr.HideHand();
            bgTrans.anchorMax = new Vector2(1, 1);
            show3DBtnObj.SetActive(false);
        }
        else
        {
            chordScrollViewMgr.isCheckIng = false;
            Singleton<ScorePracticeData>.Instance.success = false;
            Singleton<EventManager>.Instance.Send("ShowPracticeResult");

            //UI层显示到底部
            chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
            handCtr.HideHand();
            bgTrans.anchorMax = new Vector2(1, 1);
            show3DBtnObj.SetActive(false);
        }

    }
    #endregion

    /// <summary>
    /// Only SimpleTests can end the game here, and only when the count equals the target exactly;
    /// the other game types do nothing in this method.
    /// </summary>
    private void CheckResult()
    {
        switch (Singleton<ScorePracticeData>.Instance.currentGameType)
        {
            case ScorePracticeData.ChordGameType.SimpleTests:
                if (Singleton<ScorePracticeData>.Instance.currentTimes == Singleton<ScorePracticeData>.Instance.curRule.pass_condition[0][0])
                {
                    Singleton<ScorePracticeData>.Instance.success = true;
                    chordScrollViewMgr.isCheckIng = false;
                    Singleton<EventManager>.Instance.Send("ShowPracticeResult");

                    //UI层显示到底部
                    chordScrollViewMgr.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
                    handCtr.HideHand();
                    bgTrans.anchorMax = new Vector2(1, 1);
                    show3DBtnObj.SetActive(false);
                }
                break;
            case ScorePracticeData.ChordGameType.TimeTrial:
                break;
            case ScorePracticeData.ChordGameType.PrecisionRate:
                break;

        }

    }

    /// <summary>
    /// Shows the running count of correct chords kept in ScorePracticeData.
    /// </summary>
    private void SetRealNumlText()
    {
        realNumlText.text = Singleton<ScorePracticeData>.Instance.totalRealChord.ToString();
    }

    /// <summary>
    /// Clears the delegate on the static instance, which is the panel that ran Awake last.
    /// </summary>
    private void OnDestroy()
    {
        instance.OnAudioProcessCall = null;
    }
}
