/*
 * Drives the play screen's controls: it wires the buttons in Awake, keeps the pause, music,
 * metronome, mode, speed and A/B flags, and forwards each change to GameManager and the analytics
 * page and event calls. isGameStop is the shared switch. OnClickStopButtonHandler flips it, shows
 * or hides the progress slider, path and control panels, and stops or resumes the record,
 * background music and MIDI. The progress slider handlers only act while isGameStop is true and
 * the mode is Lianxi. startgame must run after MusicData is loaded, because it sets the starting
 * music and metronome flags from whether musicurlArr exists.
 */
using UnityEngine;
using UnityEngine.UI;
using VectorUtil;
using System.Collections.Generic;
using DG.Tweening;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the last UIManager to wake wins and Instance is
    /// null before any Awake has run.
    /// </summary>
    private static UIManager _instance;

    [HideInInspector]
    public Slider progressControlSlider;
    [HideInInspector]
    public Slider speedControlSlider;

    /// <summary>
    /// Starts true, so the first OnClickSpeedButtonHandler call hides the speed slider.
    /// </summary>
    private bool isShowSpeedPart = true;

    [HideInInspector] public RectTransform topPartPanel;

    [HideInInspector] public Image stopButtonChildImage;
    [HideInInspector] public Image StartbuttonImage;

    [HideInInspector]
    public Button musicButton;
    [HideInInspector]
    public Button jiepaiqiBtn;
    [HideInInspector]
    public Button MIDIBtn;
    [HideInInspector]
    public Button BgMusicBtn;
    [HideInInspector]
    public Button ReStartBtn;
    [HideInInspector]
    public Button xiaoyinBtn;
    [HideInInspector]
    public Button jingyinBtn;
    [HideInInspector]
    public Button changeModel;

    [HideInInspector] public Button backBtn;
    [HideInInspector] public GameObject backObj;
    [HideInInspector] public GameObject settingPanel;
    [HideInInspector] public Button tunerBtn;
    [HideInInspector] public Button staveBtn;

    public Text lyricsOnsliderText;
    public Text hightLightLyricsText;
    public Text notHightLightLyricsText;
    public Text nextLyricsText;
    public Text curSpeedText;
    public Text scoreTxt;

    public Image hightLightLyricsMaskImg;
    public RectTransform trackItemRoot;

    public Material[] materials;
    public GameObject trackItemPrefab;

    /// <summary>
    /// Holds the latest lyric mask size tween. Each tweened resize replaces it.
    /// </summary>
    private Tweener tween;

    private GameObject ballpathGO; //路径物体

    /// <summary>
    /// True while play is halted and the seek and setting controls are shown. Every handler that
    /// flips it goes through OnClickStopButtonHandler, so the panels stay in step with the flag.
    /// </summary>
    public bool isGameStop = false;
    bool isShowTrackPart = false;
    bool isShowMusicPart = false;

    public bool isMIDI = false;
    public bool isOpenJiepaiqi = false;

    public bool isxiaoyin = false;
    public bool isjingyin = false;

    /// <summary>
    /// 1 means background music is on. This field and isTempo are recomputed in startgame, which
    /// Awake calls, so the values assigned earlier in Awake do not last.
    /// </summary>
    public int isBackgroundMusic = 1;
    public int isTempo = 1;
    public int audioState = 1;  //0-开节拍器 1-关节拍器 2-一开一关

    public float speedValue = 1f;
    public int ScreenWidth;
    public int  ScreenHeight;

    public GameObject BtnGo;
    public GameObject lachuGo;

   /// <summary>
   /// Caches the project's physics step so that speed changes can divide it and SetModelType and
   /// OnDestroy can put it back.
   /// </summary>
   [HideInInspector] public  float FixedTime=0;

    /// <summary>
    /// These two fields are declared but never assigned in the shown code. The panel tweens are
    /// started and auto-killed without keeping a handle.
    /// </summary>
    private Tweener btnGoTween;
    private Tweener ringhtupTween;

    /// <summary>
    /// Mirrors the last OnApplicationPause value.
    /// </summary>
    private bool isPaused = false;

    public Button PlayTypeButton;

    /// <summary>
    /// 有些曲子可以A\B板切换,type为0:A板，type为1:B板
    /// </summary>
    private int playType = 0;

    public Image PlayTypeLeftImage;
    public Image PlayTypeRightImage;

    /// <summary>
    /// Static access point used by other scripts. It returns null until Awake has run.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Analytics page tracking is tied to the component's enable and disable, so disabling the
    /// object ends the page as well.
    /// </summary>
    void OnEnable()
    {
        Umeng.Analytics.PageBegin("游戏页");
    }

    void OnDisable()
    {
        Umeng.Analytics.PageEnd("游戏页");
    }

    /// <summary>
    /// Resolution setup runs first so that later layout values built from ScreenResolution see the
    /// adjusted size.
    /// </summary>
    void Awake()
    {
        // 硬件适配  按照Demo中的方法对g_UIRoot的scallringsXXX成员赋值进行UI屏幕适配
        ScreenResolution.SetAppropriateResolution();

        isBackgroundMusic = 1;

        if (isBackgroundMusic == 1)
        {
            isTempo = 0;
        }else
        {
            isTempo = 1;
        }

        // Assigned before listeners and startgame run, so code those calls reach can already use
        // UIManager.Instance.
        _instance = this;
        // Must be captured before any speed change touches Time.fixedDeltaTime, otherwise the
        // saved base value would already be scaled.
        FixedTime = Time.fixedDeltaTime;
        ScreenWidth = Screen.width;
        ScreenHeight = Screen.height;

        backBtn.onClick.AddListener(OnBackButtonClick);
        changeModel.onClick.AddListener(() =>
        {
            GameManager.Instance.ChangeModel();
        });
        BgMusicBtn.onClick.AddListener(() => {
            BackgroundMusicControl();
        });
        ReStartBtn.onClick.AddListener(() =>
        {
            Umeng.Analytics.Event("game-203");
            Restart();
        });
        jiepaiqiBtn.onClick.AddListener(() =>
        {
            jiepaiqi();
        });
        xiaoyinBtn.GetComponent<Image>().color = Color.black;
        xiaoyinBtn.onClick.AddListener(() =>
        {
            xiaoyin();
        });
        jingyinBtn.GetComponent<Image>().color = Color.black;
        jingyinBtn.onClick.AddListener(() =>
        {
            jingyin();
        });
        tunerBtn.onClick.AddListener(() =>
        {
            Umeng.Analytics.Event("game-204");
            AISceneManager.Instance.Open("TunerScene", "instrument_type=" + ApplicationData.Instance.instrumentTypeString);
        });
        staveBtn.onClick.AddListener(() =>
        {
            Umeng.Analytics.Event("game-205");
            AISceneManager.Instance.BackScene();
            AISceneManager.Instance.Open("LoadResourceScene", "redirect=StavePractice&scoreId=" + StavePracticeData.Instance.scoreId);
        });

        isMIDI = false;
        isOpenJiepaiqi =false;
        // startgame reads MusicData.Instance, so the music data must be ready before this
        // component wakes.
        startgame();
        // The game opens in the running state (isGameStop false), so the controls that belong to
        // the stopped state start hidden.
        BtnGo.SetActive(false);
        progressControlSlider.gameObject.SetActive(false);
        lachuGo.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        Screen.sleepTimeout = -1; //让屏幕长亮不灭不暗

        // GameObject.Find returns null when no active object has this name, and the next line
        // would then throw.
        GameObject changeLenGo = GameObject.Find("changetrak");
        changeLenGo.SetActive(false);

        backObj = GameObject.Find("back");

        // On that device the top panel shifts 50 units right and the progress slider shifts 30
        // units right, both relative to their anchors.
        if (PlatformUtil.isiPhoneX())
        {
            topPartPanel.anchoredPosition += new Vector2(50, 0);
            progressControlSlider.GetComponent<RectTransform>().anchoredPosition += new Vector2(30, 0);
        }
    }

    /// <summary>
    /// 返回按钮点击回调
    /// </summary>
    void OnBackButtonClick()
    {
        // Time scale is reset to 1 before leaving the scene, so the next scene does not inherit a
        // paused or scaled clock.
        Time.timeScale = 1.0f;
        ScreenResolution.resetRealRatio();
        AISceneManager.Instance.BackScene();

        BLEHelper.instance.TurnOffAllLight();

        Singleton<EventManager>.Instance.Send("BackCoursePage");
    }

    /// <summary>
    /// Only flips the flag and the button color (white when set, black when clear). No audio call
    /// is made here.
    /// </summary>
    void jingyin()
    {
        isjingyin = !isjingyin;
        if (isjingyin)
        {
            jingyinBtn.GetComponent<Image>().color = Color.white;
        }
        else
        {
            jingyinBtn.GetComponent<Image>().color = Color.black;
        }
    }

    void xiaoyin()
    {

    }

    /// <summary>
    /// Flips isTempo and animates the button to match. Child 1 of the button is the knob: it slides
    /// to x=20 with "关" and grey when the flag is off, and to x=-20 with "开" and white when on.
    /// Both tweens last 0.25 s. It also turns the GameManager metronome on or off, so isTempo and
    /// the playing metronome stay in step.
    /// </summary>
    void jiepaiqi()
    {
        Image targetImage = jiepaiqiBtn.GetComponent<Image>();
        if (isTempo==1)
        {
            isTempo = 0;
            jiepaiqiBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "关";
            jiepaiqiBtn.transform.GetChild(1).DOLocalMoveX(20, 0.25f);
            GameManager.Instance.turnOffMetronome();
            targetImage.DOColor(new Color32(180, 180, 180, 255), 0.25f);
            Umeng.Analytics.Event("game-208");
        }
        else
        {
            isTempo = 1;
            jiepaiqiBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "开";
            jiepaiqiBtn.transform.GetChild(1).DOLocalMoveX(-20, 0.25f);
            GameManager.Instance.turnOnMetronome();
            targetImage.DOColor(new Color(1,1,1,1), 0.25f);
            Umeng.Analytics.Event("game-209");
        }
    }

    /// <summary>
    /// Resets the game and rewinds the slider to 0. If play was stopped, calling the stop handler
    /// resumes it.
    /// </summary>
    void Restart()
    {
        GameManager.Instance.Restart();

        progressControlSlider.value = 0;

        if (isGameStop)
        {
            OnClickStopButtonHandler();
        }

        // Runs after the resume path, so any background music that path started with
        // PlayBgMusicAtTime is stopped again.
        GameManager.Instance.StopBgMusic();
    }

    /// <summary>
    /// Sets the starting audio toggles from the loaded song. Without a music URL list, background
    /// music is off and the metronome is on. With one, background music is on and the metronome is
    /// off. Exactly one of the two starts on. The button visuals are then set with the same knob
    /// positions and colors that the click handlers use.
    /// </summary>
    public void startgame()
    {
        Image targetImage = BgMusicBtn.GetComponent<Image>();
        Image targetImagejiepaiqi = jiepaiqiBtn.GetComponent<Image>();
        if (MusicData.Instance.musicurlArr == null)
        {
            isBackgroundMusic = 0;
            isTempo = 1;
        }
        else
        {
            isBackgroundMusic = 1;
            isTempo = 0;
        }

        if (isBackgroundMusic == 1)
        {
            BgMusicBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "开";
            BgMusicBtn.transform.GetChild(1).DOLocalMoveX(-20, 0.25f);
            targetImage.DOColor(Color.white, 0.25f);
        }
        else
        {
            BgMusicBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "关";
            BgMusicBtn.transform.GetChild(1).DOLocalMoveX(20, 0.25f);
            targetImage.DOColor(new Color32(180, 180, 180, 255), 0.25f);
            // With no background music, enableES(0) is sent at startup, just as when the user
            // turns the music off.
            GameManager.Instance.enableES(0);
        }

        if (isTempo==1)
        {
            jiepaiqiBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "开";
            jiepaiqiBtn.transform.GetChild(1).DOLocalMoveX(-20, 0.25f);
            targetImagejiepaiqi.DOColor(Color.white, 0.25f);
        }
        else
        {
            jiepaiqiBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "关";
            jiepaiqiBtn.transform.GetChild(1).DOLocalMoveX(20, 0.25f);
            targetImagejiepaiqi.DOColor(new Color32(180, 180, 180, 255), 0.25f);
        }
        // Only 4 and 6 strings change the label. Any other count on the first track leaves the
        // button text as it was.
        if (MusicData.Instance.msRender.trackRenderArr[0].stringNum == 4)
        {
            staveBtn.transform.GetChild(0).GetComponent<Text>().text = "四线谱";
        }
        else if (MusicData.Instance.msRender.trackRenderArr[0].stringNum == 6)
        {
            staveBtn.transform.GetChild(0).GetComponent<Text>().text = "六线谱";
        }

    }

    /// <summary>
    /// Toggles background music. Turning it on is refused without changing anything when the song
    /// has no music URL list. When turning on, enableES(1) is only sent if the speed is within 0.95
    /// to 1.05. For example, at 0.8 the flag and visuals switch on, but enableES stays off.
    /// </summary>
    void BackgroundMusicControl()
    {
        Image targetImage = BgMusicBtn.GetComponent<Image>();
        if (isBackgroundMusic == 1)
        {
            isBackgroundMusic = 0;
            BgMusicBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "关";
            BgMusicBtn.transform.GetChild(1).DOLocalMoveX(20, 0.25f);
            targetImage.DOColor(new Color32(180, 180, 180, 255), 0.25f);
            GameManager.Instance.enableES(0);
            Umeng.Analytics.Event("game-206");
        }
        else
        {
            if (MusicData.Instance.musicurlArr == null)
            {
                return;
            }
            isBackgroundMusic = 1;
            BgMusicBtn.transform.GetChild(1).GetComponentInChildren<Text>().text = "开";
            BgMusicBtn.transform.GetChild(1).DOLocalMoveX(-20, 0.25f);
            targetImage.DOColor(new Color(1, 1, 1, 1), 0.25f);
            // Inclusive range here, while SetModelType uses exclusive bounds for its speed check.
            if (speedValue >= 0.95 && speedValue <= 1.05)
            {
                GameManager.Instance.enableES(1);
            }
            Umeng.Analytics.Event("game-207");
        }
    }

    /// <summary>
    /// Seeking is only allowed while stopped and in Lianxi mode. During the drag, the two-part
    /// highlighted lyric is hidden and a single copy of the highlighted text is shown on the
    /// slider, and each value is passed to GameManager.
    /// </summary>
    public void OnSliderDrag()
    {
        if (isGameStop == false)
        {
            return;
        }
        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            if (isGameStop == false)
            {
                OnClickStopButtonHandler();
            }
            else
            {
                hightLightLyricsText.gameObject.SetActive(false);
                notHightLightLyricsText.gameObject.SetActive(false);

                lyricsOnsliderText.text = hightLightLyricsText.text;
                lyricsOnsliderText.gameObject.SetActive(true);

                GameManager.Instance.OnSliderDragHandler(progressControlSlider.value);
            }
        }
    }

    /// <summary>
    /// A tap on the slider is handled as a one-step drag: the value is sent to GameManager, and
    /// then the end-of-drag work runs at once, which restores the lyric texts and notifies
    /// GameManager.
    /// </summary>
    public void OnSliderClick()
    {
        if (isGameStop == false)
        {
            return;
        }
        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            if (isGameStop == false)
            {
                OnClickStopButtonHandler();
            }
            else
            {
                GameManager.Instance.OnSliderDragHandler(progressControlSlider.value);
                OnSliderEndDrag();
            }
        }
    }

    public void OnSliderEndDrag()
    {
        if (isGameStop == false)
        {
            return;
        }
        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            lyricsOnsliderText.gameObject.SetActive(false);
            // Copies the lyric last shown on the slider back into both highlight layers before
            // they are shown again, so the normal lyric view resumes with the sought line.
            hightLightLyricsText.text = lyricsOnsliderText.text;
            notHightLightLyricsText.text = lyricsOnsliderText.text;
            hightLightLyricsText.gameObject.SetActive(true);
            notHightLightLyricsText.gameObject.SetActive(true);
            GameManager.Instance.OnSliderEndDragHandler();
        }
    }

    //更新slider的value与外部数据同步用
    public void SetSliderValueHander(float sliderValue)
    {
        // Lazily looks up the slider by hierarchy path if it was never assigned, so an external
        // caller can push a value before the field is set.
        if (progressControlSlider == null)
        {
            progressControlSlider = GameObject.Find("Canvas/ProgressControlSlider").GetComponent<Slider>();
        }
        progressControlSlider.value = sliderValue;
    }

    /// <summary>
    /// The isTween flag chooses between an animated resize over time seconds and an instant resize.
    /// The default time of 0 only matters when isTween is true.
    /// </summary>
    public void SetHightLightLyricsMaskImgSizeDeltaHandler(bool isTween, Vector2 sizeDelta, float time = 0)
    {
        if (isTween)
        {
            tween = hightLightLyricsMaskImg.rectTransform.DOSizeDelta(sizeDelta, time);
        }
        else
        {
            hightLightLyricsMaskImg.rectTransform.sizeDelta = sizeDelta;
        }
    }

    /// <summary>
    /// Null arguments set the Text contents to null, which blanks the lines that were not supplied.
    /// </summary>
    public void SetLyricsTextOnSliderDragHandler(string hightLightLyricsStr = null, string notHightLightLyricsStr = null, string nextLyricsStr = null)
    {
        hightLightLyricsText.text = hightLightLyricsStr;
        notHightLightLyricsText.text = notHightLightLyricsStr;
        nextLyricsText.text = nextLyricsStr;
    }

    /// <summary>
    /// nextLyricsText is not cleared here.
    /// </summary>
    public void ClearLyricsOnChangeMusic()
    {
        lyricsOnsliderText.text = string.Empty;
        hightLightLyricsText.text = string.Empty;
        notHightLightLyricsText.text = string.Empty;
    }

    //update歌词
    public void SetLyricsTextOnSliderDragHandler(string lyricsStr)
    {
        lyricsOnsliderText.text = lyricsStr;
    }

    /// <summary>
    /// Stops play only when the app is going to the background and play is running. A resume event,
    /// or an already stopped game, does not toggle the handler back.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("APP_________________________OnApplicationPause " + pauseStatus);
        isPaused = pauseStatus;
        if (isPaused && isGameStop == false)
        {
            OnClickStopButtonHandler();
        }
    }

    /// <summary>
    /// The central pause and resume toggle. The new isGameStop value decides the visibility of
    /// every control, and the matching GameManager record, music and MIDI calls follow. Calling it
    /// twice returns to the original state.
    /// </summary>
    public void OnClickStopButtonHandler()
    {
        isGameStop = !isGameStop;
        progressControlSlider.gameObject.SetActive(isGameStop);
        lachuGo.SetActive(isGameStop);
        stopButtonChildImage.gameObject.SetActive(!isGameStop);
        StartbuttonImage.gameObject.SetActive(isGameStop);

        GameManager.Instance.ShowOrHidePath(isGameStop);

        // The path object is cached on first use. Once it has been deactivated, GameObject.Find
        // could no longer locate it, so the reference must be kept.
        if (ballpathGO == null)
        {
            ballpathGO = GameObject.Find("Path");
        }
        if (ballpathGO != null)
        {
            ballpathGO.SetActive(!isGameStop);
        }

        if (backObj == null)
        {
            backObj = GameObject.Find("back");
        }


        // While running, the stop button fades to 20% alpha over 5 s after a 2 s delay. When
        // stopping, DOComplete first finishes any fade in progress, so the instant fade back to
        // full alpha is not overwritten later.
        if (!isGameStop)
        {
            stopButtonChildImage.DOFade(0.2f, 5).SetDelay(2).SetAutoKill();
            scoreTxt.gameObject.SetActive(GameManager.Instance.modelType == ModelType.Pingfen);
        }
        else
        {
            stopButtonChildImage.DOComplete();
            stopButtonChildImage.DOFade(1f, 0);
            scoreTxt.gameObject.SetActive(false);
        }
        if (isGameStop)
        {
            backObj.SetActive(true);

            BtnGo.SetActive(isGameStop);
            settingPanel.SetActive(isGameStop);

            controlShow();

            GameManager.Instance.PauseRecord();
            GameManager.Instance._stopMIDI();
            GameManager.Instance.StopBgMusic();
        }
        else
        {
            backObj.SetActive(false);

            // Resuming after the end of a Pingfen run resets the score and clears isEnd, so the
            // next play starts a fresh scoring pass.
            if (GameManager.Instance.isEnd && GameManager.Instance.modelType == ModelType.Pingfen)
            {
                GameManager.Instance._resetGameScore();
                GameManager.Instance.isEnd = false;
            }

            controlHidden();

            // Background music and MIDI both restart from the same current time, so they line up
            // with the playhead.
            float curPlayTime = GameManager.Instance.GetCurTime();

            if (isBackgroundMusic == 1)
            {
                GameManager.Instance.PlayBgMusicAtTime(curPlayTime);
            }

            //最后一小节最后一拍之后不再播放节拍器
            int trackIndex = 0;
            RALVEBEXParse.MusicScoreRender msRender = GameManager.Instance.dataInfo.msRender;
            int measureLength = msRender.trackRenderArr[trackIndex].measureRenderLength;
            int numerator = msRender.trackRenderArr[trackIndex].measureRenderArr[measureLength - 1].numerator;
            int beatOffsetLength = msRender.trackRenderArr[trackIndex].measureRenderArr[measureLength - 1].beatOffsetLength;
            float lastMeasureTime = msRender.trackRenderArr[trackIndex].beatTimeOffsetArr[beatOffsetLength];
            // Estimates when the last beat of the last measure starts on track 0. It assumes the
            // measure's beats are evenly spaced up to totalTime. Example: the last measure starts
            // at 40 s, totalTime is 48 s and the numerator is 4, so the result is 40 + 8 × 3 / 4 =
            // 46 s.
            float lastBeatTime = lastMeasureTime + (msRender.totalTime - lastMeasureTime) * (numerator - 1) / numerator;

            // MIDI restarts only when the metronome flag is on and the playhead is before that
            // last beat. Resuming at 47 s in the example above plays no MIDI.
            if (isTempo == 1 && curPlayTime < lastBeatTime)
            {
                GameManager.Instance._PlayMIDI(curPlayTime);
            }
        }
    }

    /// <summary>
    /// 设置模式：评分模式或练习模式
    /// </summary>
    /// <param name="model"></param>
    public void SetModelType(ModelType model)
    {
        // The speed slider only takes input in Lianxi mode.
        speedControlSlider.enabled = model == ModelType.Lianxi;
        Text text = changeModel.GetComponentInChildren<Text>();
        if (model == ModelType.Pingfen)
        {
            text.text = "评分模式";
            // A slider value of 10 maps to speed 1.0, since the speed is the slider value divided
            // by 10.
            speedControlSlider.value = 10;
            curSpeedText.text = (speedControlSlider.value / 10).ToString();

            Time.fixedDeltaTime = FixedTime;


            // When the speed is already near 1 nothing is sent. Otherwise the speed is forced to 1
            // and passed to the MIDI player through OnEndSpeedControl.
            if (speedValue > 0.95 && speedValue < 1.05)
            {
            }
            else
            {
                speedValue = 1;
                OnEndSpeedControl();
            }

            speedValue = 1;

            // Turning off raycasts on the background and fill images stops taps on those parts of
            // the progress slider in Pingfen mode. Lianxi turns them back on.
            progressControlSlider.transform.Find("Background").GetComponent<Image>().raycastTarget = false;
            progressControlSlider.transform.Find("Fill Area/Fill").GetComponent<Image>().raycastTarget = false;

            ChangeModelPtoL();
        }
        else
        {
            text.text = "练习模式";
            progressControlSlider.transform.Find("Background").GetComponent<Image>().raycastTarget = true;
            progressControlSlider.transform.Find("Fill Area/Fill").GetComponent<Image>().raycastTarget = true;

            ChangeModelPtoL();
        }

    }

    /// <summary>
    /// Reuses existing child items and creates only the extra ones needed. Each item is unchecked,
    /// renamed or relabeled, and hidden. Only item 0 is checked. New items stack 25 units apart, so
    /// item 3 sits at y=-75. Children beyond trackList.Count are left unchanged.
    /// </summary>
    public void InitTrackItemHandler(List<string> trackList)
    {
        int childCount = trackItemRoot.childCount;

        for (int i = 0, iMax = trackList.Count; i < iMax; i++)
        {
            GameObject subItemGo;
            if (i < childCount)
            {
                subItemGo = trackItemRoot.GetChild(i).gameObject;
                subItemGo.GetComponent<Toggle>().isOn = false;
            }
            else
            {
                subItemGo = GameObject.Instantiate(trackItemPrefab);
                subItemGo.name = i.ToString();
                RectTransform subItemGoRT = subItemGo.GetComponent<RectTransform>();
                Toggle trackItemToggle = subItemGo.GetComponent<Toggle>();
                subItemGoRT.SetParent(trackItemRoot);
                subItemGoRT.localPosition = Vector2.down * i * 25;
                // The toggle group is taken from the item's parents after reparenting, so all
                // items share the root's group. The listener passes the slider value read at the
                // moment of the click.
                trackItemToggle.group = subItemGo.GetComponentInParent<ToggleGroup>();
                trackItemToggle.onValueChanged.AddListener((bool value) => { OnClickTrackItem(trackItemToggle, value, progressControlSlider.value); });
            }
            if (i == 0)
            {
                subItemGo.GetComponent<Toggle>().isOn = true;
            }
            subItemGo.GetComponentInChildren<Text>().text = trackList[i];
            subItemGo.SetActive(false);
        }
    }

    public void OnClickTrackButtonHandler()
    {
        isShowTrackPart = !isShowTrackPart;
        // Indexes children by the GameManager track count, so the root needs at least that many
        // children, as created by InitTrackItemHandler with the same list.
        for (int i = 0, iMax = GameManager.Instance.dataInfo.trackList.Count; i < iMax; i++)
        {
            trackItemRoot.GetChild(i).gameObject.SetActive(isShowTrackPart);
        }
    }

    public void OnClickTrackItem(Toggle toggle, bool value, float sliderValue)
    {
        if (value)
        {
        }
    }

    public void OnClickSpeedButtonHandler()
    {
        isShowSpeedPart = !isShowSpeedPart;
        speedControlSlider.gameObject.SetActive(isShowSpeedPart);
    }

    /// <summary>
    /// Only Lianxi mode changes speed. Example: a slider value of 8 gives speed 0.8, and a base
    /// step of 0.02 s becomes 0.02 / 0.8 = 0.025 s. This handler sends no MIDI change; that happens
    /// in OnEndSpeedControl.
    /// </summary>
    public void OnSpeedControlSliderValueChanged()
    {
        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            speedValue = speedControlSlider.value / 10;
            curSpeedText.text = speedValue.ToString();
            Time.fixedDeltaTime = FixedTime / speedValue;
        }
    }

    /// <summary>
    /// Sends the current speedValue to the MIDI player. It is called at the end of a speed drag and
    /// when SetModelType resets the speed.
    /// </summary>
    public void OnEndSpeedControl()
    {
        GameManager.Instance._setMidiSpeed(speedValue);
        Umeng.Analytics.Event("game-210");
    }
    /// <summary>
    /// Restores the cached physics step, so a speed set in Lianxi mode does not carry into the next
    /// scene.
    /// </summary>
    void OnDestroy()
    {
        Time.fixedDeltaTime = FixedTime; //还原
    }

    /// <summary>
    /// 初始化的时候控制A\B版切换显示
    /// </summary>
    public void InitPlayTypeViewStatus()
    {
        // Picks the starting A/B side and decides whether the toggle button is shown. With one
        // track, side 1 is shown and the button is disabled, greyed and hidden. If the instrument
        // is ukulele and track 1 does not have 4 strings, or guitar and track 1 does not have 6,
        // the same happens with side 0. Otherwise side 0 is selected and the button is left as it
        // is. trackRenderArr[1] is only read when trackNum is not 1.
        if (MusicData.Instance.msRender.trackNum == 1)
        {
            //只有一个轨道则不显示此按钮
            playType = 1;
            changeButtonType();
            PlayTypeButton.interactable = false;
            PlayTypeLeftImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeRightImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeButton.gameObject.SetActive(false);
        }else if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele && MusicData.Instance.msRender.trackRenderArr[1].stringNum != 4)
        {
            //小天使模式后面都必须是4放，否则A\B切换显示会不正常
            playType = 0;
            changeButtonType();
            PlayTypeButton.interactable = false;
            PlayTypeLeftImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeRightImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeButton.gameObject.SetActive(false);
        }else if(Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.guitar && MusicData.Instance.msRender.trackRenderArr[1].stringNum != 6)
        {
            //吉它模式后面都必须是6弦，否则A\B切换显示会不正常
            playType = 0;
            changeButtonType();
            PlayTypeButton.interactable = false;
            PlayTypeLeftImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeRightImage.color = UtilTools.hexToColor("8080807F");
            PlayTypeButton.gameObject.SetActive(false);
        }
        else
        {
            playType = 0;
        }

        // When the A/B button is hidden, the speed slider's parent moves to y=-115, which uses the
        // space the button would take.
        if (PlayTypeButton.gameObject.activeSelf == false)
        {
            speedControlSlider.gameObject.getParent().setPositionY(-115);
        }
    }

    /// <summary>
    /// AB版切换按钮点击
    /// </summary>
    public void OnPlayTrackClick()
    {
        // Alternates between tracks 0 and 1 in GameManager and keeps playType in step, so the left
        // or right image matches the track being played.
        if (playType == 0)
        {
            GameManager.Instance.ChangeTrack(1);
            playType = 1;
        }
        else
        {
            GameManager.Instance.ChangeTrack(0);
            playType = 0;
        }

        changeButtonType();
    }

    private void changeButtonType()
    {
        PlayTypeLeftImage.gameObject.SetActive(playType == 0);
        PlayTypeRightImage.gameObject.SetActive(playType == 1);
    }

    /// <summary>
    ///设置模式从评分模式变成练习模式动画
    /// </summary>
    public void controlShow()
    {
        // The button bar is placed at y=-815 and then slides up to y=-255 over 0.25 s, so it
        // enters from the same spot each time play stops.
        BtnGo.transform.localPosition = new Vector3(-2, -815, 0);

        BtnGo.transform.DOLocalMoveY(-255, 0.25f).SetAutoKill();

        // Panel height depends on mode and A/B button visibility. In Lianxi mode the panel goes to
        // ScreenResolution.height plus 0 with the button or plus 65 without it. Otherwise it goes
        // to plus 65 or plus 140, and the speed button is hidden.
        bool isActive = PlayTypeButton.gameObject.activeSelf;

        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            settingPanel.transform.Find("SpeedButton").gameObject.SetActive(true);
            settingPanel.transform.DOMoveY(ScreenResolution.height + (isActive ? 0 : 65), 0.25f).SetAutoKill();
        }
        else
        {
            settingPanel.transform.Find("SpeedButton").gameObject.SetActive(false);
            settingPanel.transform.DOMoveY(ScreenResolution.height + (isActive ? 65 : 140), 0.25f).SetAutoKill();
        }

    }

    /// <summary>
    /// 从练习模式到评分模式的变化推移[图片]
    /// </summary>
    private void ChangeModelPtoL()
    {

        // Uses the same positions as controlShow but does not move the button bar. SetModelType
        // calls it on every mode change.
        bool isActive = PlayTypeButton.gameObject.activeSelf;

        if (GameManager.Instance.modelType == ModelType.Lianxi)
        {
            settingPanel.transform.Find("SpeedButton").gameObject.SetActive(true);
            settingPanel.transform.DOMoveY(ScreenResolution.height + (isActive ? 0 : 65), 0.25f).SetAutoKill();
        }
        else
        {
            settingPanel.transform.Find("SpeedButton").gameObject.SetActive(false);
            settingPanel.transform.DOMoveY(ScreenResolution.height + (isActive ? 65 : 140), 0.25f).SetAutoKill();
        }
    }

    /// <summary>
    /// 切换不同模式控制台的显示与隐藏
    /// </summary>
    public void controlHidden()
    {
        // Both bars slide away over 0.25 s when play resumes. The settings panel moves to local y
        // = ScreenResolution.height + 250, while the show methods move it in world space.
        BtnGo.transform.DOLocalMoveY(-815, 0.25f).SetAutoKill();
        settingPanel.transform.DOLocalMoveY(ScreenResolution.height + 250, 0.25f).SetAutoKill();
    }

}
