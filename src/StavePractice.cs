  /*
   * Runs a score-practice page: it finds its UI nodes, drives a CCStaveLayer that draws and plays
   * the score, keeps an optional lesson video in step with it, can show and record a camera
   * preview, and at the end of a scored run computes rates and a level, submits them and opens the
   * result panel. It has two entry paths. In the standalone scene, Awake and Start read scene
   * parameters and StavePracticeData and build their own stave layer. In a lesson timeline,
   * ShowAsBranchTimeline sets inBranchTimeline and reuses a stave layer passed in by the caller,
   * and most lifecycle and result code branches on that flag. Play, Pause and Reset keep
   * isPlaying, playingProgress and the play-button sprite consistent with each other.
   * changeGameMode is the only writer of _curGameMode, and every call to it ends in a Reset.
   */
  using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using RenderHeads.Media.AVProVideo;
using BIT;
using AOT;
using DG.Tweening;
using GameScore;
using System.IO;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using LitJson;
using TimeUtil;
using Umeng;
using UnityEngine.SceneManagement;

/// <summary>
/// Component of the "Prefabs/StavePracticeLayer" prefab that Create instantiates. initObjects must
/// run before any handler, because every UI field below is filled there by child-name lookups.
/// </summary>
public class StavePractice : MonoBehaviour
{
    /// <summary>
    /// Replaced with a new builder on every updateTopTimeText call. The initializer only means the
    /// field is never null.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();

    private enum GameMusicType
    {
        Course = 0, // 课程
        Scores = 1, // 乐谱
        Challenge = 2,//关卡挑战
        Network = 3,//联网对战   
    };

    /// <summary>
    /// Called from onStaveGameOver with the score, the level text, the lesson id and the resource
    /// id as strings. It fires only for a pass practice that has a lesson id, and it fires before
    /// the score request is sent.
    /// </summary>
    public delegate void StavePracticeResultCallback(string score, string level, string lessonId, string resId);

    /// <summary>
    /// Set to true only by ShowAsBranchTimeline. Start, OnDisable, OnApplicationPause, OnDestroy,
    /// OnBackButtonClick, Hidden and onStaveGameOver all choose their behaviour from it.
    /// </summary>
    private bool inBranchTimeline = false;
    /// <summary>
    /// Set in Awake when the scene parameters contain practiceId. It selects the class-practice
    /// submit path in onStaveGameOver and keeps the vertical-mode button hidden on Pause.
    /// </summary>
    private bool inClassPractice = false;

    public BITVideoPlayer _videoPlayer;
    private CCStaveLayer _staveLayer;
    /// <summary>
    /// Checked for null in OnChordClickEvent, so the page still works when no chord panel is
    /// assigned.
    /// </summary>
    public ChordAlertPanel _chordAlertPanel;
    /// <summary>
    /// Checked for null wherever it is used. Play hides it and Pause shows it again, except in
    /// class practice.
    /// </summary>
    public GameObject _verticalModeButton;

    // -------------------------- events callback
    private BIT.OnBranchBackCallBack onBranchBackCallBack;

    public delegate void OnBranchBackCallBackFlag(bool flag);
    /// <summary>
    /// Invoked with false when the result panel is closed in timeline mode, outside pass practice.
    /// </summary>
    public OnBranchBackCallBackFlag onBranchPlayStatesChange;

    // UI Node
    private static GameObject _videoRecordDispalyNode = null;
    private GameObject _videoPlayerNode;
    private GameObject _staveContentNode;
    private GameObject _staveLayerNode;
    private static GameObject _videoRecordDot;
    private static GameObject _videoRecordDisplayBg;
    private static RawImage _videoRecordDispalyImage;
    private static RawImage _videoRecordDisplayBgImage;
    private GameObject _scoreContentNode;
    private GameObject _controlContentNode;
    private GameObject _playButtonNode;
    private GameObject _vipVideoNode;
    private Text _scoreText;
    private GameObject _topContentNode;
    private Text _titleText;
    private UIButton _videoRecordButton;
    private UIButton _modeChangeButton;
    private UIButton _moreButton;
    private UIButton _cycleButton;
    private UIButton _expandButton;
    private GameObject _resetGameButtonObj;
    private GameObject _videoGameButtonObj;
    private GameObject _modeChangeButtonObj;
    private GameObject _cycleGameButtonObj;
    private GameObject _moreGameButtonObj;
    private GameObject _tunerGameButtonObj;
    private GameObject _bluetoothGameButtonObj;
    private GameObject _expandGameButtonObj;
    private GameObject _recordTimeNode;
    private Text _recordTimeText;
    private GameObject _modeSettingPanel;
    private GameObject _passTipsPanel;
    private UIButton _modeLianxiButton;
    private UIButton _modeScoreButton;
    private UIButton _modeListenButton;
    private UIButton _modeGameButton;
    private UIButton _lastModeButton;
    private Text _modeLianxiButtonText;
    private Text _modeLianxiDesText;
    private Text _modeGameDesText;
    private GameObject _moreSettingPanel;
    private Slider _speedSlider;
    private UIButton _metronomeButton;
    private UIButton _bgAudioButton;
    private GameObject _cycleSettingPanel;
    private Toggle _cycleEnableToggle;
    private NumberInput _cycleStartNumberInput;
    private NumberInput _cycleEndNumberInput;

    private GameObject _playTrackTextObj;
    private GameObject _playTrackTipsTextObj;
    private GameObject _playTrackButtonObj;
    private GameObject _playTrackLeftImageObj;
    private GameObject _playTrackRightImageObj;

    /// <summary>
    /// External texture that wraps a native handle from VideoProcess. It is created in
    /// createVideoProcess, may be replaced by updateCallBack, and is destroyed in stopVideoProcess
    /// and OnDestroy.
    /// </summary>
    private static Texture2D videoRecordTexture;

    // Audio
    private GameMode _curGameMode = GameMode.GameMode_Score;
    private float staveDuration = 0f;//练习有开始时读一次曲谱总时长保存下来. 提交成绩时需要用到,不用每次提交都去读总时长。
    /// <summary>
    /// Cached "mm:ss" form of staveDuration. updateTopTimeText fills it in the same step that
    /// caches the duration.
    /// </summary>
    private string staveDurationStr = null;
    /// <summary>
    /// True only when File.Exists finds the video path in initVideo, so a non-empty path to a
    /// missing file also counts as no video. It gates the expand layout and the record-preview
    /// background.
    /// </summary>
    private bool hasVideo;
    private bool hasBgAudio;

    /// <summary>
    /// Means the native camera process and its preview texture exist. It is set by
    /// createVideoProcess and cleared by stopVideoProcess and OnDestroy.
    /// </summary>
    private bool isVideoRecordEnable;
    /// <summary>
    /// Means a capture file is open. Pausing a capture keeps it true, so the next startVideoCapture
    /// resumes the same file instead of starting a new one.
    /// </summary>
    private bool isVideoRecording;

    /// <summary>
    /// Holds the layout state before the current OnExpandButtonClick call, which flips it at its
    /// end.
    /// </summary>
    private bool isExpand;
    private bool isPlaying;
    /// <summary>
    /// Set by onStaveGameOver. The next Play sees it and calls Reset first, so a finished run
    /// restarts from the beginning.
    /// </summary>
    private bool isGameOver;
    private bool alwaysCountdown = false; //始终开启倒计时
    /// <summary>
    /// A value of 0 makes Play start from the top with the mode's countdown. It is refreshed by
    /// Pause from the stave layer and by the scroll callback.
    /// </summary>
    private float playingProgress; //0-1
    private float playingTimeMs;
    /// <summary>
    /// Seek target used whenever the video is rewound. It comes from VideoStaveData.offsetTime in
    /// timeline mode and stays 0 otherwise.
    /// </summary>
    private float videoOffsetTime = 0f;
    //录像文件路径
    private static string recordFileId;
    /// <summary>
    /// Directory of the form persistentDataPath/VideoRecord/&lt;user id&gt;/, created on demand by
    /// startVideoCapture.
    /// </summary>
    private static string recordFileDirectory;
    private static string wavFilePath;
    private static string mp3FilePath;
    //录音相关
    private bool isAudioRecording;
    //闯关相关
    private string lessonId;
    /// <summary>
    /// Defaults to 0. ShowAsBranchTimeline compares it with the incoming resource id to skip a
    /// reload, and onStaveGameOver submits a score only when it is not -1.
    /// </summary>
    private int resourceId;
    /// <summary>
    /// Rule values from the branch event, read as [lockMode, passTimes, passLevel]. They are used
    /// only when the array has at least three entries.
    /// </summary>
    private int[] ruleArr = null;
    private int lockMode = 0; //到关 0:无到关模式  1：未到关
    private int passTimes;//通过次数
    /// <summary>
    /// A run counts toward passing when its level index is at or below this value, as the
    /// comparison in onStaveGameOver shows.
    /// </summary>
    private int passLevel; //通过评级
    private int passedTimes; //已通过次数
    private bool practicePassed;//本次练习通过
    //曲谱数据
    private string _titleStr = null;
    public string _videoUrl;
    public string _ralvebexName;
    private string _ralvebexPath;
    private string _recordVideoPath;

    private StavePracticeResultCallback resultCallback;  // 视频分享结果回调
    private System.Action goNextPractice;               // 如果当前为通关练习，点击继续后的回调
    private System.Action retryPractice;                // 如果当前为通关练习，点击再练一次后的回调
    private System.Action onResultPanelShow;            // 如果当前为通关练习，结果面板即成绩曲线面板展示后的回调

    /// <summary>
    /// Set by ShowAsBranchTimeline. The short overload always passes true. When it is true, the
    /// registered retry, next and panel-shown callbacks replace the default result handling.
    /// </summary>
    private bool bIsPassPractice = false;

    /// 0 ：  和弦模式 左低，右高
    /// 1:    旋律模式
    private int playTrackType = 0;

    private bool isPaused;
    private ScreenOrientation lastOrientation;

    /// <summary>
    /// The three actions are called only while bIsPassPractice is true: retry from play-again,
    /// goNext from close and play-next, and onResultPanle after the score response.
    /// </summary>
    public void registerActionCallback(System.Action retry, System.Action goNext, System.Action onResultPanle)
    {
        goNextPractice = goNext;
        retryPractice = retry;
        onResultPanelShow = onResultPanle;
    }

    public void registerResultCallback(StavePracticeResultCallback cak)
    {
        resultCallback = cak;
    }

    /// <summary>
    /// The instance comes back inactive. The caller must activate it, which ShowAsBranchTimeline
    /// does after setting the timeline state.
    /// </summary>
    public static StavePractice Create()
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/StavePracticeLayer"));
        StavePractice stavePractice = obj.GetComponent<StavePractice>();
        obj.SetActive(false);
        return stavePractice;
    }
    

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a hardware play-button press
        // toggles playback only while the page is active, and re-enabling the page never adds a
        // second handler.
        BLEHelper.instance.onDevicePlayButtonPressed += OnDevicePlayButtonPressed;
    }

    private void OnDisable()
    {
        BLEHelper.instance.onDevicePlayButtonPressed -= OnDevicePlayButtonPressed;
        if (inBranchTimeline == false)
        {
            // Closes the page-view analytics event that Start opens. Both steps are skipped in
            // timeline mode.
            Umeng.Analytics.PageEnd("四线谱页");
        }
    }

    private void OnDevicePlayButtonPressed()
    {
        OnPlayButtonClick();
    }

    
    void Awake()
    {
        // initObjects runs before anything else because the branches below touch
        // _videoRecordButton, _modeSettingPanel and _modeGameDesText.
        BLEHelper.instance.TurnAllLight(false);
        initObjects();

        if (!inBranchTimeline)
        {
            _ralvebexName = "demo.ralvebex";
            Dictionary<string, string> dict = UnitySingleton<AISceneManager>.Instance.currentParamsDict;
            // In a test scene, when ralvebexName is given, ralvebexPath must also be present or
            // the dictionary indexer throws. The title shows the file name.
            if (dict.ContainsKey("test") == true)//cur scene is a test scene
            {
                if (dict.ContainsKey("ralvebexName"))
                {
                    _ralvebexName = dict["ralvebexName"];
                    _ralvebexPath = dict["ralvebexPath"];
                }
                _titleStr = _ralvebexName;
            }
            else
            {
                // In a normal scene, both the name and the path come from the same ralvebex_url,
                // and the title comes from the practice data.
                if (StavePracticeData.Instance.scoreId != null)
                {
                    _ralvebexName = StavePracticeData.Instance.ralvebex_url;
                    _ralvebexPath = StavePracticeData.Instance.ralvebex_url;
                }
                _titleStr = StavePracticeData.Instance.scoreName;
                // A practiceId parameter switches on class practice: the record button is shown,
                // and the game-mode button and its description are hidden.
                if (dict.ContainsKey("practiceId"))
                {
                    inClassPractice = true;
                    _videoRecordButton.gameObject.SetActive(true);
                    GameObjectPanelExtend.getChildByName(_modeSettingPanel, "gameButton").SetActive(false);
                    _modeGameDesText.gameObject.SetActive(false);
                }
            }
            // Runs for both the test and the normal branch, so a test scene still picks up any
            // video_url left in StavePracticeData.
            initVideo(StavePracticeData.Instance.video_url);
        }
    }

    void Start()
    {
        // The order matters here: initStave creates _staveLayer, which initStaveCallback,
        // resetStaveAndVideoUI and initPlayTypeViewStatus then use.
        if (!inBranchTimeline)
        {
            BLEHelper.instance.TurnOffAllLight();
            initStave();
            initStaveCallback();
            resetStaveAndVideoUI();

            initPlayTypeViewStatus();

            // For difficulty 1 the practice button is relabelled. OnModeLianxiButtonClick also
            // maps it to ErrorWait1 in that case.
            if (StavePracticeData.Instance.diff == 1)
            {
                _modeLianxiButtonText.text = "新手模式";
                _modeLianxiDesText.text = "由慢到快，弹错等待";
            }

            //设置默认为评分模式
            changeGameMode(GameMode.GameMode_Score);
            // _lastModeButton still points at the practice button set in initObjects. Its
            // highlight is cleared before the score button is marked as current.
            _lastModeButton.setSelected(false);
            _lastModeButton = _modeScoreButton;
            _lastModeButton.setSelected(true);

            Umeng.Analytics.Event("stave-100");
            Umeng.Analytics.PageBegin("四线谱页");
            _staveLayer.onChordClickEvent = OnChordClickEvent;
            _staveLayer.changeScrollViewSize();
        }

        // Runs on both paths. In timeline mode, _titleStr and _staveLayer were already set by
        // ShowAsBranchTimeline before the object was activated.
        _titleText.text = _titleStr;
        updateTopTimeText();
        createAudioRecorder();

        // iphone x的显示处理
        if(PlatformUtil.isiPhoneX())
        {
            // On iPhone X the play button is moved to x = 50.
            GameObjectPanelExtend.setPositionX(this._playButtonNode, 50.0f);
        }
    }

    private void OnChordClickEvent(ChordNodeInfor infor)
    {
        // Chord details open only while stopped, so taps during a run do not cover the score.
        if (!isPlaying && _chordAlertPanel)
        {
            _chordAlertPanel.ShowChord(infor);
        }
    }

    /**
     * 初始化页面基本UI
     */
    private void initObjects()
    {
        
        Singleton<BITSpriteSet>.Instance.setOnParent(gameObject); 
        // Every lookup below depends on the prefab's child names. Renaming a child in the prefab
        // breaks the matching field.
        _vipVideoNode = GameObjectPanelExtend.getChildByName(gameObject, "vipVideoNode");
        _staveContentNode = GameObjectPanelExtend.getChildByName(gameObject, "staveContentNode");
        _videoRecordDisplayBg = GameObjectPanelExtend.getChildByName(gameObject, "videoRecordDisplayBg");
        _videoRecordDispalyNode = GameObjectPanelExtend.getChildByName(gameObject, "videoRecordDispalyNode");
        _videoRecordDot = GameObjectPanelExtend.getChildByName(_videoRecordDispalyNode, "Dot");
        _videoRecordDispalyImage = _videoRecordDispalyNode.GetComponent<RawImage>();
        _videoRecordDisplayBgImage = _videoRecordDisplayBg.GetComponent<RawImage>();
        _controlContentNode = GameObjectPanelExtend.getChildByName(gameObject, "controlContentNode");
        _scoreContentNode = GameObjectPanelExtend.getChildByName(gameObject, "scoreContentNode");
        _videoPlayerNode = GameObjectPanelExtend.getChildByName(gameObject, "BITVideoPlayer");
        _playButtonNode = GameObjectPanelExtend.getChildByName(gameObject, "playButton");
        _scoreText = GameObjectPanelExtend.getChildByName(_scoreContentNode, "scoreText").GetComponent<Text>();
        _recordTimeNode = GameObjectPanelExtend.getChildByName(gameObject, "recordTimeNode");
        _recordTimeText = GameObjectPanelExtend.getChildByName(_recordTimeNode, "Text").GetComponent<Text>();

        _topContentNode = GameObjectPanelExtend.getChildByName(_controlContentNode, "topContentNode");
        _titleText = GameObjectPanelExtend.getChildByName(_topContentNode, "titleText").GetComponent<Text>();
        _resetGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "rePlayButton");
        _videoGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "videoRecordButton");
        _modeChangeButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "modeChangeButton");
        _cycleGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "cycleButton");
        _moreGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "moreButton");
        _tunerGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "tunerButton");
        _bluetoothGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "bluetoothButton");
        _expandGameButtonObj = GameObjectPanelExtend.getChildByName(_topContentNode, "expandButton");
        _expandButton = _expandGameButtonObj.GetComponent<UIButton>();
        _videoRecordButton = _videoGameButtonObj.GetComponent<UIButton>();
        _moreButton = _moreGameButtonObj.GetComponent<UIButton>();
        _modeChangeButton = _modeChangeButtonObj.GetComponent<UIButton>();
        _cycleButton = _cycleGameButtonObj.GetComponent<UIButton>();

        GameObject settingNode = GameObjectPanelExtend.getChildByName(_controlContentNode, "settingContentNode");
        _modeSettingPanel = GameObjectPanelExtend.getChildByName(settingNode, "modeSettingPanel");
        _passTipsPanel = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "passTipsPanel");
        _modeLianxiButton = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "lianxiButton").GetComponent<UIButton>();
        _modeScoreButton = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "scoreButton").GetComponent<UIButton>();
        _modeListenButton = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "listenButton").GetComponent<UIButton>();
        _modeGameButton = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "gameButton").GetComponent<UIButton>();
        // Starts at the practice button so that the first mode switch has a button to clear.
        _lastModeButton = _modeLianxiButton;
        _modeLianxiButtonText = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(_modeSettingPanel, "lianxiButton"), "Text").GetComponent<Text>();
        _modeLianxiDesText = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "text1").GetComponent<Text>();
        _modeGameDesText = GameObjectPanelExtend.getChildByName(_modeSettingPanel, "text4").GetComponent<Text>();

        _moreSettingPanel = GameObjectPanelExtend.getChildByName(settingNode, "moreSettingPanel");
        _speedSlider = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "speedSlider").GetComponent<Slider>();
        _metronomeButton = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "metronomeButton").GetComponent<UIButton>();
        _bgAudioButton = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "bgAudioButton").GetComponent<UIButton>();

        _playTrackTextObj = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "playTrackText");
        _playTrackTipsTextObj = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "text5");
        _playTrackButtonObj = GameObjectPanelExtend.getChildByName(_moreSettingPanel, "playTrackButton");
        _playTrackLeftImageObj = GameObjectPanelExtend.getChildByName(_playTrackButtonObj, "leftImage");
        _playTrackRightImageObj = GameObjectPanelExtend.getChildByName(_playTrackButtonObj, "rightImage");
        // Toggles between the two tracks. See OnPlayTrackClick.
        _playTrackButtonObj.GetComponent<Button>().onClick.AddListener(OnPlayTrackClick);


        _cycleSettingPanel = GameObjectPanelExtend.getChildByName(settingNode, "cycleSettingPanel");
        _cycleEnableToggle = GameObjectPanelExtend.getChildByName(_cycleSettingPanel, "cycleToggle").GetComponent<Toggle>();
        _cycleStartNumberInput = GameObjectPanelExtend.getChildByName(_cycleSettingPanel, "cycleStartNumberInput").GetComponent<NumberInput>();
        _cycleEndNumberInput = GameObjectPanelExtend.getChildByName(_cycleSettingPanel, "cycleEndNumberInput").GetComponent<NumberInput>();

        // The slider's pointer-up commits the speed to PlayData. Pointer-down only shows a tip
        // when the slider is locked.
        EventTriggerListener.Get(_speedSlider.gameObject).onPointerUp = OnSpeedSliderPointUp;
        EventTriggerListener.Get(_speedSlider.gameObject).onPointerDown = OnSpeedSliderPointDown;
        // Extra click listener so that a disabled cycle button still explains why it cannot be
        // used.
        EventTriggerListener.Get(_cycleGameButtonObj).onClick = OnCycleButtonObjClick;
    }

    private void initVideo(string videoUrl = null)
    {
        // A null or empty URL becomes string.Empty. hasVideo is then taken from File.Exists, which
        // returns false for an empty path.
        if (!string.IsNullOrEmpty(videoUrl))
        {
            _videoUrl = videoUrl;
        }
        else
        {
            _videoUrl = string.Empty;
            hasVideo = false;
        }
        hasVideo = File.Exists(_videoUrl);
        if (hasVideo)
        {
            // Only VIP users, or any user in timeline mode, get the video loaded. Others see the
            // VIP prompt node, and the expand button is disabled.
            if (inBranchTimeline || MyUserData.Instance.userData.isVIP)
            {
                _videoPlayer.enabled = true;
                _videoPlayerNode.SetActive(true);
                _videoPlayer.Load(_videoUrl);
                _videoPlayer.Seek(videoOffsetTime);
                // The listener is removed before it is added, so repeated initVideo calls, one per
                // timeline resource, leave exactly one handler.
                _videoPlayer._mediaPlayer.Events.RemoveListener(OnVideoEvent);
                _videoPlayer._mediaPlayer.Events.AddListener(OnVideoEvent);
            }
            else
            {
                _expandButton.setDisable(true);
                _vipVideoNode.SetActive(true);
            }
        }
        else
        {
            _videoPlayer.enabled = false;
            _videoPlayerNode.SetActive(false);
            _expandButton.setDisable(true);
        }
    }

    /// <summary>
    /// Builds a new stave layer under the stave content node and loads the score file in
    /// full-screen style with recognition on. The initial mode is Score.
    /// </summary>
    private void initStave()
    {
        _staveLayer = CCStaveLayer.Create();
        _staveLayerNode = _staveLayer.gameObject;
        _staveLayer.gameObject.SetActive(true);
        GameObjectPanelExtend.setParent(_staveLayer.gameObject, _staveContentNode);

        _staveLayer.initAudioWarp();
        _staveLayer.initData(_ralvebexName, _ralvebexPath, ScreenResolution.DefaultRenderInfor);
        _staveLayer.setStaveShowStyle(StaveShowStyle.FullScreen);
        _staveLayer.setRecognizeEnable(true);
        _staveLayer.setGameMode(GameMode.GameMode_Score);

        //背景音乐
        string musicFilePath = StavePracticeData.Instance.mp3_url1;
        string standardFilePath = StavePracticeData.Instance.mp3_url2;
        if (File.Exists(musicFilePath) || File.Exists(standardFilePath))
        {
            hasBgAudio = true;
        }
        else
        {
            musicFilePath = UnityEngine.Application.persistentDataPath + "/audio/" + Util.getLastPath(StavePracticeData.Instance.mp3_url1);
            standardFilePath = UnityEngine.Application.persistentDataPath + "/audio/" + Util.getLastPath(StavePracticeData.Instance.mp3_url2);
            if (File.Exists(musicFilePath) || File.Exists(standardFilePath))
            {
                hasBgAudio = true;
            }
        }
        // With background audio, VIP or timeline users get both tracks added and audio turned on,
        // and the metronome starts off. Without it, the audio button is disabled and the metronome
        // is turned on instead.
        if (hasBgAudio)
        {
            if (inBranchTimeline || MyUserData.Instance.userData.isVIP)
            {
                _staveLayer.addAudioTrackName(musicFilePath, TrackAudioType.CurrentPlay);
                _staveLayer.addAudioTrackName(standardFilePath, TrackAudioType.Accompaniment);

                _bgAudioButton.setSelected(true);
                _staveLayer.setBackAudioEnable(true);
            }
            else
            {
                _bgAudioButton.setSelected(false);
                _staveLayer.setBackAudioEnable(false);
            }
            _metronomeButton.setSelected(false);
            _staveLayer.turnOffMetronome(); 
        }
        else
        {
            _bgAudioButton.setDisable(true);
            _bgAudioButton.setSelected(false);
            _staveLayer.setBackAudioEnable(false);
            _metronomeButton.setSelected(true);
            _staveLayer.turnOnMetronome();
        }
    }

    /// <summary>
    /// RemoveAllListeners before AddListener keeps one handler on each UnityEvent, even when a
    /// timeline shows this page several times with the same stave layer.
    /// </summary>
    private void initStaveCallback()
    {
        _staveLayer.registerPlayAfterCountdownCallback(onStavePlayAfterCountdownCallBack);
        _staveLayer.registerEndCallback(onStaveEndCallBack);
        _staveLayer.registerScrollCallback(onStaveScrollCallback);
        _staveLayer.onGameScoreChanged.RemoveAllListeners();
        _staveLayer.onGameScoreChanged.AddListener(onStaveGameScoreChanged);
        _staveLayer.onStaveGameOverEvent.RemoveAllListeners();
        _staveLayer.onStaveGameOverEvent.AddListener(onStaveGameOver);
    }

    private void initPlayTypeViewStatus()
    {
        // Single-track score: playTrackType is set to 1 only so changeButtonType shows the
        // right-hand image, then put back to 0. The toggle is hidden and its tip text is shown.
        if (_staveLayer.musicScoreRender.trackNum == 1)
        {
            playTrackType = 1;
            changeButtonType();

            playTrackType = 0;
            _playTrackButtonObj.SetActive(false);
            _playTrackTipsTextObj.SetActive(true);
        }
        else if ((ApplicationData.Instance.instrumentType == InstrumentType.ukulele && _staveLayer.musicScoreRender.trackRenderArr[1].stringNum != 4) || 
            (ApplicationData.Instance.instrumentType == InstrumentType.guitar && _staveLayer.musicScoreRender.trackRenderArr[1].stringNum != 6))
        {
            playTrackType = 0;
            changeButtonType();

            _playTrackButtonObj.SetActive(false);
            _playTrackTipsTextObj.SetActive(true);
        }
        else
        {
            playTrackType = 0;
            changeButtonType();
            _playTrackTipsTextObj.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the stave layer between track 0 and track 1 and keeps playTrackType and the left
    /// and right images in step with the choice.
    /// </summary>
    private void OnPlayTrackClick()
    {
        if (playTrackType == 0)
        {
            _staveLayer.ChangeTrack(1);
            playTrackType = 1;
        }
        else
        {
            _staveLayer.ChangeTrack(0);
            playTrackType = 0;
        }

        changeButtonType();
    }

    private void changeButtonType()
    {
        if (playTrackType == 0)
        {
            _playTrackLeftImageObj.gameObject.SetActive(true);
            _playTrackRightImageObj.gameObject.SetActive(false);
        }
        else
        {
            _playTrackLeftImageObj.gameObject.SetActive(false);
            _playTrackRightImageObj.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shortcut for the timeline: it builds a branch event with the Play subtype and shows the page
    /// as a pass practice.
    /// </summary>
    public void ShowAsBranchTimeline(GameObject parent, CCStaveLayer staveLayer, BIT.BITResource staveResource, BIT.OnBranchBackCallBack backCallback, string curLessonId)
    {
        BIT.BITEvent bitEvent = new BIT.BITEvent();
        bitEvent.type = BIT.BITEventType.BITEventType_BranchTimeline;
        bitEvent.obj = new BIT.BITEvent_BranchTimeline() { type = BIT.BITEventType.BITEventType_BranchTimeline,
            subType = BIT.BITEventType.BITEventType_Play };
        
        ShowAsBranchTimeline(parent, staveLayer, staveResource, bitEvent, backCallback, curLessonId, true);
    }

    /// <summary>
    /// 展示为过关展示面板
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="staveLayer"></param>
    /// <param name="staveResource"></param>
    /// <param name="bitEvent"></param>
    /// <param name="backCallback"></param>
    /// <param name="curLessonId"></param>
    /// <param name="isPassPractice"></param>
    public void ShowAsBranchTimeline(GameObject parent, CCStaveLayer staveLayer, BIT.BITResource staveResource, BIT.BITEvent bitEvent, BIT.OnBranchBackCallBack backCallback, string curLessonId, bool isPassPractice = false)
    {
        // Setting the flag first matters, because Start and the other lifecycle methods check it
        // once the object becomes active below.
        inBranchTimeline = true;
        lessonId = curLessonId;

        bIsPassPractice = isPassPractice;

        // Fills the shared PlayData and ResultData with the resource id and name, which later
        // statistics uploads and the result panel read.
        Singleton<PlayData>.Instance.id = staveResource.id.ToString();
        Singleton<PlayData>.Instance.title = staveResource.name;
        Singleton<ResultData>.Instance.scoreId = staveResource.id.ToString();
        Singleton<ResultData>.Instance.staveName = staveResource.name;


        if (staveResource.type == BIT.ResourceType.ResourceType_Stave)
        {
            BIT.StaveData staveResData = (BIT.StaveData)staveResource.data;
            Singleton<PlayData>.Instance.ralvebex_src = staveResData.ralvebexName;
        }
        else if (staveResource.type == BIT.ResourceType.ResourceType_VideoStaveExternal || staveResource.type == BIT.ResourceType.ResourceType_VideoStaveInternal)
        {
            BIT.VideoStaveData videoStaveResData = (BIT.VideoStaveData)staveResource.data;
            Singleton<PlayData>.Instance.ralvebex_src = videoStaveResData.ralvebexName;
        }

        // Read before SetActive(true), so the early return below can tell whether this page was
        // already on screen.
        bool staveIsShowing = gameObject.activeSelf;

        // The defaults mean a Show event, or a Play without rules, reports no lock and a pass on
        // back.
        lockMode = 0;
        practicePassed = true;

        onBranchBackCallBack = backCallback;
        _staveLayer = staveLayer;
        _staveLayerNode = _staveLayer.gameObject;
        _titleStr = staveResource.name;

        initStaveCallback();

        GameObjectPanelExtend.setParent(gameObject, parent);
        gameObject.SetActive(true);
        if (_titleText != null)
        {
            _titleText.text = _titleStr;
        }

        _staveLayer.Show(_staveContentNode, staveResource, BIT.BITShowMode.BITShowMode_Branch);
        _staveLayer.setBackAudioEnable(true);

        PanelManager.Instance.PopPanel();

        BIT.BITEvent_BranchTimeline branchEvent = (BIT.BITEvent_BranchTimeline)bitEvent.obj;
        // A Show subtype disables mode switching. A Play subtype turns audio processing on, resets
        // the pass count, and loads rules when at least three are given.
        if (branchEvent.subType == BIT.BITEventType.BITEventType_Show)
        {
            _modeChangeButton.setDisable(true);
        }
        else if (branchEvent.subType == BIT.BITEventType.BITEventType_Play)
        {
            _staveLayer.enableAudioProcess = true;
            ruleArr = branchEvent.ruleArr;
            passedTimes = 0;
            // For example, ruleArr {1, 3, 2} gives lockMode 1, which needs three runs at level
            // index 2 or better.
            if (ruleArr != null && ruleArr.Length >= 3)
            {
                lockMode = ruleArr[0];
                passTimes = ruleArr[1];
                passLevel = ruleArr[2];
            }
            _lastModeButton.setSelected(false);
            _lastModeButton = _modeScoreButton;
            _lastModeButton.setSelected(true);
        }

        // When the same non-zero resource is already showing, the method stops here and keeps the
        // loaded video, audio and mode. The pass counter above has still been reset.
        if (staveResource.id != 0 && resourceId == staveResource.id && staveIsShowing)
        {
            return;
        }
        resourceId = staveResource.id;

        String bgAudioUrl;

        // Video staves map their accompaniment and video URLs to local lesson paths and take their
        // offset. Plain staves clear any video by passing an empty path.
        if (staveResource.type == BIT.ResourceType.ResourceType_VideoStaveInternal
            || staveResource.type == BIT.ResourceType.ResourceType_VideoStaveExternal)
        {
            BIT.VideoStaveData videoStaveResData = (BIT.VideoStaveData)staveResource.data;
            bgAudioUrl = Util.URLtoLessonPath(videoStaveResData.accompaniment_url, Singleton<LessonData>.Instance.getCurrentLessonId(), false);
            videoOffsetTime = videoStaveResData.offsetTime;
            string vidPath = Util.URLtoLessonPath(videoStaveResData.videoUrl, Singleton<LessonData>.Instance.getCurrentLessonId(), true);
            initVideo(vidPath);
        }
        else
        {
            bgAudioUrl = Util.URLtoLessonPath(((BIT.StaveData)staveResource.data).accompaniment_url, Singleton<LessonData>.Instance.getCurrentLessonId(), false);
            initVideo(string.Empty);
        }
        // A missing accompaniment file disables the background-audio button.
        if (!File.Exists(bgAudioUrl))
        {
            hasBgAudio = false;
            _bgAudioButton.setDisable(true);
            _bgAudioButton.setSelected(false);
        }
        else
        {
            hasBgAudio = true;
        }

        // Show runs in teacher-play mode. Play runs in Score mode with recognition on, so the run
        // is graded.
        if (branchEvent.subType == BIT.BITEventType.BITEventType_Show)
        {
            changeGameMode(GameMode.GameMode_TeacherPlay);
        }
        else if (branchEvent.subType == BIT.BITEventType.BITEventType_Play)
        {
            _staveLayer.enableAudioProcess = true;
            _staveLayer.setRecognizeEnable(true);
            changeGameMode(GameMode.GameMode_Score);
        }

        updateTopTimeText();
        resetStaveAndVideoUI();

        // Control Button UI
        _playButtonNode.SetActive(false);
        _topContentNode.SetActive(false);
    }

    private void resetStaveAndVideoUI()
    {
        // Forcing isExpand to true makes OnExpandButtonClick take its expanded branch (video
        // across the top, stave in the bottom half) when a video exists. isExpand is left false
        // afterwards.
        isExpand = true;
        OnExpandButtonClick();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("APP_________________________OnApplicationPause " + pauseStatus);
        isPaused = pauseStatus;
        // On Android in the standalone page, the audio and camera processes stop when the app goes
        // to the background and restart when it returns.
        if (Application.platform == RuntimePlatform.Android && !inBranchTimeline)
        {
            if (isPaused)
            {
                AudioProcess.AudioProcess.pause();
                pauseVideoProcess();
            }
            else
            {
                AudioProcess.AudioProcess.start();
                resumeVideoProcess();
            }
        }
        // Pause runs for both true and false, so coming back to the foreground also leaves the run
        // paused until the user presses play.
        if (!inBranchTimeline)
        {
            Pause();
        }
    }

    private void OnDestroy()
    {
        Debug.Log("_____________stavePractice OnDestroy");
        // Only the standalone page clears the stave layer, because it created it in initStave. In
        // timeline mode the layer came from the caller.
        if (!inBranchTimeline)
        {
            _staveLayer.Clear();
        }
        // An unfinished capture is ended and its file deleted before the native process and
        // texture are released.
        if (isVideoRecordEnable)
        {
            if (isVideoRecording)
            {
                VideoProcess.endCapture();
                isVideoRecording = false;
                deleteRecordVideoFile();
            }
            isVideoRecordEnable = false;
            VideoProcess.stop();
            VideoProcess.clear();
            Destroy(videoRecordTexture);
            videoRecordTexture = null;
        }
        freeAudioRecorder();
    }

    // --------------------- 课程时间轴操作

    public void BranchPlay()
    {
        if (_curGameMode == GameMode.GameMode_TeacherPlay)
        {
            Play();
        }
        else
        {
            Play();
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "现在你开始吧");
        }
    }

    public void BranchPause()
    {
        if (_curGameMode == GameMode.GameMode_TeacherPlay)
        {
            Pause();
        }
        else
        {
            Pause();
        }
    }
    // ------------------------逻辑方法

    private void Play()
    {
        // The vertical-mode button is hidden while playing and shown again by Pause.
        if (_verticalModeButton != null)
        {
            GameObjectPanelExtend.setVisible(_verticalModeButton, false);
        }

        // After a finished run, Reset zeroes the progress, so the branch below restarts from the
        // top.
        if (isGameOver)
        {
            Reset();
            isGameOver = false;
        }
        if (isVideoRecordEnable)
        {
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_recording);
        }
        else
        {
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_pause);
        }

        if (playingProgress == 0)
        {
            // From the top, Score, Practice, TeacherPlay and ErrorWait1 always count down, and
            // other modes count down only with alwaysCountdown. With a countdown the video starts
            // later, in onStavePlayAfterCountdownCallBack.
            bool needStaveCountdown = (_curGameMode == GameMode.GameMode_Score ||
                                      _curGameMode == GameMode.GameMode_Practice ||
                                      _curGameMode == GameMode.GameMode_TeacherPlay ||
                                      _curGameMode == GameMode.GameMode_ErrorWait1 ||
                                      (_curGameMode == GameMode.GameMode_TeacherPlay)) ? true : alwaysCountdown;
            _videoPlayer.Seek(videoOffsetTime);
            _videoPlayer.Seek(videoOffsetTime);
            _videoPlayer.Seek(videoOffsetTime);
            _staveLayer.Play(needStaveCountdown, 0, -1);
            if (!needStaveCountdown)
            {
                _videoPlayer.Play();
            }

            // The play button fades to 20% opacity over 5 s after a 6 s delay. Pause completes the
            // tween and restores full opacity.
            _playButtonNode.GetComponent<Image>().DOFade(0.2f, 5f).SetDelay(6f).SetAutoKill(true);
        }
        else
        {
            // On resume, only Score and Practice count down again. For example, resuming Listen at
            // 40% starts video and stave at once and begins the fade after 2 s.
            bool needStaveCountdown = (_curGameMode == GameMode.GameMode_Score ||
                                      _curGameMode == GameMode.GameMode_Practice) ? true : alwaysCountdown;
            if (needStaveCountdown)
            {
                _staveLayer.Play(true, -1, -1);

                _playButtonNode.GetComponent<Image>().DOFade(0.2f, 5f).SetDelay(6f).SetAutoKill(true);
            }
            else
            {
                _videoPlayer.Play();
                _staveLayer.Play(false, -1, -1);

                _playButtonNode.GetComponent<Image>().DOFade(0.2f, 5f).SetDelay(2f).SetAutoKill(true);
            }
        }

        if (_curGameMode == GameMode.GameMode_Score)
        {
            // Score mode keeps the video silent so it does not mix with the player's instrument
            // during recognition.
            _videoPlayer.setMuteAudio(true);
        }
        isPlaying = true;

        _resetTopButtonsStatus();

        // The control overlay is hidden while playing. Pause shows it again.
        _controlContentNode.SetActive(false);
    }

    /// <param name="isStop">是否完成播放，为true视为停止，视频暂停前帧保持播放完成前状态</param>
    private void Pause(bool isStop = false)
    {
        if (_verticalModeButton != null && inClassPractice == false)
        {
            GameObjectPanelExtend.setVisible(_verticalModeButton, true);
        }

        _videoPlayer.Pause();
        _staveLayer.Pause();

        playingProgress = _staveLayer.getPlayProgress();

        isPlaying = false;
        if (isVideoRecordEnable)
        {
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_record);
            // With isStop true, the capture is not paused. onStaveEndCallBack passes true because
            // it ends the capture right afterwards.
            if (!isStop) pauseVideoCapture();
        }
        else
        {
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_play);
        }
        // DOComplete finishes any running fade first, so the instant fade to 1 is not overwritten
        // by a pending tween.
        _playButtonNode.GetComponent<Image>().DOComplete();
        _playButtonNode.GetComponent<Image>().DOFade(1.0f, 0f);
        if (isAudioRecording)
        {
            pauseAudioRecorder();
        }

        _controlContentNode.SetActive(true);
    }

    private void Reset()
    {
        // A progress of 0 makes the next Play start from the top with the mode's countdown.
        playingProgress = 0;

        _videoPlayer.Seek(videoOffsetTime);

        _staveLayer.Reset();
        BLEHelper.instance.TurnOffAllLight();

        //录制视频
        if (isVideoRecording)
        {
            stopVideoCapture();
            deleteRecordVideoFile();
            AudioProcess.AudioProcess.resetWriteRecordFile();
        }
        //录音
        if (isAudioRecording)
        {
            stopAudioRecorder();
            deleteAudioRecordFile(wavFilePath);
        }

        updateTopTimeText();
        Singleton<PlayData>.Instance.play_score = 0;
    }

    /// <summary>
    /// Each mode sets its own controls. Practice and Listen allow the cycle and speed controls.
    /// Score forces speed 1.0, locks the slider and cycle, shows the score and allows recording.
    /// ErrorWait1 locks everything. TeacherPlay leaves the cycle and slider as they were.
    /// </summary>
    private void changeGameMode(GameMode mode)
    {
        _curGameMode = mode;
        switch (mode)
        {
            case GameMode.GameMode_Practice:
                _recordTimeNode.SetActive(false);
                _videoPlayer.setMuteAudio(true);
                _scoreContentNode.SetActive(false);
                _videoRecordButton.setDisable(true);
                _cycleButton.setDisable(false);
                _speedSlider.interactable=(true);
                break;
            case GameMode.GameMode_Score:
                _speedSlider.value = 1.0f;
                _recordTimeNode.SetActive(false);
                _videoPlayer.setMuteAudio(true);
                _scoreContentNode.SetActive(true);
                _videoRecordButton.setDisable(false);
                _cycleButton.setDisable(true);
                _speedSlider.interactable=(false);

                updateTopTimeText();
                break;
            case GameMode.GameMode_Listen:
                _recordTimeNode.SetActive(false);
                _videoPlayer.setMuteAudio(false);
                _scoreContentNode.SetActive(false);
                _videoRecordButton.setDisable(true);
                _cycleButton.setDisable(false);
                _speedSlider.interactable=(true);
                break;
            case GameMode.GameMode_ErrorWait1:
                _recordTimeNode.SetActive(false);
                _videoPlayer.setMuteAudio(true);
                _scoreContentNode.SetActive(false);
                _videoRecordButton.setDisable(true);
                _cycleButton.setDisable(true);
                _speedSlider.interactable=(false);
                break;
            case GameMode.GameMode_TeacherPlay:
                _recordTimeNode.SetActive(false);
                _videoPlayer.setMuteAudio(false);
                _scoreContentNode.SetActive(false);
                _videoRecordButton.setDisable(true);
                break;
            default:
                break;
        }
        // Mode switching is re-enabled for every mode, including after a Show event disabled it.
        _modeChangeButton.setDisable(false);
        _staveLayer.setGameMode(mode);
        // Leaving Score while recording is selected tears down the camera through
        // OnVideoRecordButtonClick, which also resets the run and the layout.
        if (_curGameMode != GameMode.GameMode_Score)
        {
            if (_videoRecordButton != null && _videoRecordButton.isSelected)
            {
                //关闭视频录制
                OnVideoRecordButtonClick();
                _videoRecordButton.setSelected(false);
            }
        }

        // Any cycle selection is cleared on a mode change, so a new mode never inherits a loop.
        if (_cycleEnableToggle != null && _cycleEnableToggle.isOn)
        {
            _staveLayer.clearCycleSelect();
            _cycleEnableToggle.isOn = false;
        }

        Reset();

        //设置上传参数，非总谱路径下，重置参数
        Singleton<PlayData>.Instance.game_speed = _speedSlider.value;
        Singleton<PlayData>.Instance.play_score = 0;
        Singleton<PlayData>.Instance.play_duration = 0;
        Singleton<PlayData>.Instance.play_level = string.Empty;
    }

    private void updateTopTimeText()
    {
        // A staveDuration of 0 means it has not been read yet. It is then read once and formatted
        // once, so each call after that only formats the current time.
        if (staveDuration == 0)
        {
            staveDuration = _staveLayer.totalTime;
            staveDurationStr = TimeUtil.TimeUtil.secToMmSs((int)staveDuration);
        }

        float currentTime = _staveLayer.curPlayTime;
        stringBuilder = new StringBuilder();
        // The text has the form "current / total", for example the mm:ss of 30 s followed by " / "
        // and the cached total.
        _recordTimeText.text = stringBuilder.Append(TimeUtil.TimeUtil.secToMmSs((int)currentTime)).Append(" / ").Append(staveDurationStr).ToString();
    }

    // Video Events

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        Debug.Log("OnVideoEvent: " + et.ToString());
        // Whenever the media becomes ready, its metadata loads or its first frame arrives, the
        // video is seeked back to videoOffsetTime so it lines up with the start of the stave.
        // Score mode also keeps it muted.
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                _videoPlayer.Seek(videoOffsetTime);
                _videoPlayer.Seek(videoOffsetTime);
                if (_curGameMode == GameMode.GameMode_Score)
                {
                    _videoPlayer.setMuteAudio(true);
                }
                break;
            case MediaPlayerEvent.EventType.Started:
                break;
            case MediaPlayerEvent.EventType.FirstFrameReady:
                _videoPlayer.Seek(videoOffsetTime);
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                break;
            case MediaPlayerEvent.EventType.MetaDataReady:
                _videoPlayer.Seek(videoOffsetTime);
                break;
        }
    }

    // Video Process

    private void createVideoProcess()
    {
        Debug.Log("createVideoProcess");

        // Starts the native capture process and wraps the integer handle it returns in a 1280×720
        // BGRA32 external texture that feeds both preview images.
        int id = 1;
        // A new process has no open file yet, so the next capture start creates one rather than
        // resuming.
        isVideoRecording = false;
        isVideoRecordEnable = true;
        int processInt = VideoProcess.create(id, 25);
        OnFrameAvailableCallback frameAvailableCallback = new OnFrameAvailableCallback();
        frameAvailableCallback.setOnFrameAvaliableCallback(androidUpdateCallback);
        VideoProcess.start();
        IntPtr ptr = new IntPtr(processInt);
        videoRecordTexture = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, ptr);

        _videoRecordDispalyImage.texture = videoRecordTexture;
        _videoRecordDisplayBgImage.texture = videoRecordTexture;
        // The preview starts as a 355×200 box at (20, -20).
        GameObjectPanelExtend.setContentSize(_videoRecordDispalyNode, new Vector2(355, 200));
        GameObjectPanelExtend.setPosition(_videoRecordDispalyNode, new Vector2(20, -20));

        isVideoRecordEnable = true;
    }

    private void stopVideoProcess()
    {
        Debug.Log("stopVideoProcess");
        // The images are cleared before the texture is destroyed, so no RawImage keeps a reference
        // to a destroyed texture.
        isVideoRecording = false;
        isVideoRecordEnable = false;
        _videoRecordDispalyImage.texture = null;
        _videoRecordDisplayBgImage.texture = null;
        VideoProcess.stop();
        VideoProcess.clear();
        Destroy(videoRecordTexture);
        videoRecordTexture = null;
    }

    /// <summary>
    /// Stops the native process without clearing it. resumeVideoProcess restarts it when the app
    /// returns or the result panel closes.
    /// </summary>
    private void pauseVideoProcess()
    {

        Debug.Log("pauseVideoProcess");
        VideoProcess.stop();
    }

    private void resumeVideoProcess()
    {

        Debug.Log("resumeVideoProcess");
        VideoProcess.resume();
    }

    /// <summary>
    /// The attribute lets native code call this static method under ahead-of-time compilation,
    /// which is why it works only through static fields.
    /// </summary>
    [MonoPInvokeCallback(typeof(VideoProcessUpdateCallback))]
    private static void updateCallBack(System.IntPtr texPtr, int flag)
    {
        // On Metal, when a texture exists, it is repointed to the new native handle. Otherwise a
        // new external texture is built from the pointer and bound to both preview images.
        if (videoRecordTexture != null && SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal)
        {
            videoRecordTexture.UpdateExternalTexture(texPtr);
        }
        else
        {
            Debug.Log("TextureId Update Create is " + texPtr);
            videoRecordTexture = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
            _videoRecordDispalyImage.texture =  videoRecordTexture;
            _videoRecordDisplayBgImage.texture = videoRecordTexture;
        }
    }

    private void androidUpdateCallback()
    {
        // Tells Unity that its cached graphics state is stale after native code has rendered a
        // camera frame.
        GL.InvalidateState();
    }

    private void startVideoCapture()
    {
        // A paused capture is resumed into the same file. Otherwise a new file named after the
        // current millisecond is opened under the user's record directory.
        if (isVideoRecording)
        {
            VideoProcess.resumeCapture();
            Debug.Log("videoProcessResumeCapture: " + _recordVideoPath);
        }
        else
        {
            recordFileId = TimeUtil.TimeUtil.currentMillisecond().ToString();
            recordFileDirectory = Application.persistentDataPath + "/VideoRecord/" + Singleton<UserHelper>.Instance.UID + "/";
            if (!Directory.Exists(recordFileDirectory))
            {
                Directory.CreateDirectory(recordFileDirectory);
            }
            _recordVideoPath = recordFileDirectory + recordFileId + ".mp4";
            VideoProcess.startCaptureWithPath(_recordVideoPath);
            isVideoRecording = true;
            Debug.Log("startVideoCapture: " + _recordVideoPath);
        }
        // The record dot blinks with a looping 1 s yoyo fade until it is paused or stopped.
        _videoRecordDot.GetComponent<Image>().DOFade(0f, 1).SetAutoKill(true).SetLoops(-1, LoopType.Yoyo);
    }

    private void pauseVideoCapture()
    {
        if (isVideoRecording)
        {
            Debug.Log("pauseVideoCapture");
            VideoProcess.pauseCapture();
        }
        // DOKill(true) completes and removes the blink, then the dot is set to solid red.
        _videoRecordDot.GetComponent<Image>().DOKill(true);
        _videoRecordDot.GetComponent<Image>().color = Color.red;
    }

    private void stopVideoCapture()
    {
        Debug.Log("stopVideoCapture: " + _recordVideoPath);
        // Ending the capture keeps the file. Callers that discard the run also call
        // deleteRecordVideoFile, while the end-of-score path keeps it for the result panel.
        isVideoRecording = false;
        VideoProcess.endCapture();

        _videoRecordDot.GetComponent<Image>().DOKill(true);
        _videoRecordDot.GetComponent<Image>().color = Color.red;
    }

    private void deleteRecordVideoFile()
    {
        Debug.Log("deleteRecordVideoFile: " + _recordVideoPath);
        // File.Exists returns false for a null or missing path, so this does nothing before any
        // recording exists.
        if (File.Exists(_recordVideoPath))
        {
            File.Delete(_recordVideoPath);
        }
    }

    // Audio Process

    /**
     * 初始化录音相关功能
     */
    private void createAudioRecorder()
    {
    }

    private void startAudioRecorder()
    {
    }

    private void pauseAudioRecorder()
    {
    }

    private void stopAudioRecorder()
    {
    }

    private double getAudioRecordTime()
    {
        return 0.0f;
    }

    private static void deleteAudioRecordFile(string filePath)
    {
    }

    private void encodeAudioWavToMp3()
    {
    }

    private void freeAudioRecorder()
    {
    }
    // click method

    private void OnVideoContentClick(GameObject obj, PointerEventData eventData)
    {
        // Shows or hides the control overlay on each tap of the video area.
        _controlContentNode.SetActive(!_controlContentNode.activeSelf);
    }

    /// <summary>
    /// Also reached from the Bluetooth device's play button through OnDevicePlayButtonPressed.
    /// </summary>
    public void OnPlayButtonClick()
    {
        if (isPlaying)
        {
            Pause();
        }
        else
        {
            Play();
        }
    }

    public void OnStaveVerticalClick()
    {
        // Without a login, the page shows the login panel and a toast and stays open.
        if (Singleton<UserHelper>.Instance.isLogin == false)
        {
            PanelManager.Instance.ShowPanel("LoginPanel", transform.parent, null, null);
            PanelManager.Instance.ShowToast(1, "登录后才可使用竖版曲谱哦～", transform.parent.gameObject);
            return;
        }
        // Leaves this scene and opens the loading scene, redirected to the vertical score view,
        // with the same score id and track.
        UnitySingleton<AISceneManager>.Instance.BackScene();
        UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=StaveVertical&scoreId=" + StavePracticeData.Instance.scoreId + "&playTrackType=" + playTrackType);
    }

    public void OnBackButtonClick(bool timelineClick = false) //timelineClick is a back button click in a practice timeline
    {
        // Recording state is cleaned up first, and any unfinished capture file is deleted, before
        // the page is left.
        BLEHelper.instance.TurnAllLight(false);
        //清理视频录制资源
        if (isVideoRecordEnable)
        {
            _videoRecordDispalyNode.SetActive(false);
            _videoRecordDisplayBg.SetActive(false);
            _videoRecordButton.setSelected(false);
            if (isVideoRecording)
            {
                stopVideoCapture();
                deleteRecordVideoFile();
            }
            stopVideoProcess();
        }
        //清理音频录制资源
        if (isAudioRecording)
        {
            stopAudioRecorder();
            deleteAudioRecordFile(wavFilePath);
        }

        if (inBranchTimeline)
        {
            //清理曲谱课程
            _staveLayer.BITPause();
            _staveLayer.Hidden();

            gameObject.SetActive(false);
            if (onBranchBackCallBack != null)
            {
                onBranchBackCallBack.Invoke(lockMode > 0, practicePassed, timelineClick);
            }
        }
        else
        {
            // A stored fromMIDITest flag of 1 sends the user straight to the MIDITest scene and
            // clears the flag so it works only once. Otherwise the previous scene is restored.
            if (UnityEngine.PlayerPrefs.GetInt("fromMIDITest") == 1)
            {
                UnityEngine.PlayerPrefs.DeleteKey("fromMIDITest");
                SceneManager.LoadScene("MIDITest");
            }
            else
            {
                UnitySingleton<AISceneManager>.Instance.BackScene();
            }
        }
    }

    /// <summary>
    /// Hides the page in timeline mode without calling the back callback. In the standalone page it
    /// only turns the lights off.
    /// </summary>
    public void Hidden()
    {
        BLEHelper.instance.TurnAllLight(false);
        if (inBranchTimeline)
        {
            _staveLayer.BITPause();
            gameObject.SetActive(false); 
            PanelManager.Instance.PopPanel();
        }
    }

    public void OnReplayButtonClick()
    {
        _resetTopButtonsStatus();
        // Pause comes before Reset, so the progress read back by Pause is then zeroed and the next
        // Play starts over.
        Pause();
        Reset();

        //埋点
        Umeng.Analytics.Event("stave-101");
    }

    public void OnVideoRecordButtonClick()
    {
        _resetTopButtonsStatus();
        // The preview node's visibility acts as the toggle state. Turning recording on stops any
        // audio recording, starts the camera process and enables expand so the preview can be
        // enlarged.
        if (!_videoRecordDispalyNode.activeSelf)
        {
            _videoRecordDispalyNode.SetActive(true);
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_record);
            //清理录音
            if (isAudioRecording)
            {
                stopAudioRecorder();
                deleteAudioRecordFile(wavFilePath);
            }
            createVideoProcess();
            // With no lesson video, the background preview image is shown as well, so the camera
            // fills the video area.
            if (!hasVideo)
            {
                _videoRecordDisplayBg.SetActive(true);
            }
            _expandButton.setDisable(false);
        }
        else
        {
            // Turning recording off deletes any open capture. Expand stays available only if a
            // lesson video exists.
            _videoRecordDispalyNode.SetActive(false);
            _videoRecordDisplayBg.SetActive(false);
            GameObjectPanelExtend.setSprite(_playButtonNode, Singleton<BITSpriteSet>.Instance.bit_stave_play);
            if (isVideoRecording)
            {
                stopVideoCapture();
                deleteRecordVideoFile();
            }

            stopVideoProcess();
            if (hasVideo)
            {
                _expandButton.setDisable(false);
            }
            else
            {
                _expandButton.setDisable(true);
            }
        }
        // Every toggle ends with a Reset and a layout reset, so the preview and stave sizes match
        // the new state.
        Reset();
        resetStaveAndVideoUI();
    }

    public void OnModeChangeButtonClick()
    {
        _moreSettingPanel.SetActive(false);
        _cycleSettingPanel.SetActive(false);
        _moreButton.setSelected(false);
        _cycleButton.setSelected(false);
        // The panel opens when the mode button is not selected at the time of the call. The other
        // two panels and their buttons are closed first.
        _modeSettingPanel.SetActive(!_modeChangeButton.isSelected);
        Pause();

        //埋点
        Umeng.Analytics.Event("stave-102");
    }

    public void OnPassTipsOKButtonClick()
    {
        _passTipsPanel.SetActive(false);
        Play();
    }

    public void OnCycleButtonClick()
    {
        _moreSettingPanel.SetActive(false);
        _modeSettingPanel.SetActive(false);
        _moreButton.setSelected(false);
        _modeChangeButton.setSelected(false);
        _cycleSettingPanel.SetActive(!_cycleButton.isSelected);
        Pause();

        // Limits both measure inputs to the measure count minus one. For example, a 32-measure
        // score allows values up to 31.
        if (_cycleSettingPanel.activeSelf)
        {
            int max = _staveLayer.getMeasureCount();
            _cycleStartNumberInput.maxNumber = max - 1;
            _cycleEndNumberInput.maxNumber = max - 1;
        }

        //埋点
        Umeng.Analytics.Event("stave-103");
    }

    private void OnCycleButtonObjClick(GameObject obj, PointerEventData eventData)
    {
        // Shows the tip only while the cycle button is disabled. The enabled button is handled by
        // OnCycleButtonClick.
        if (_cycleButton.isDisable)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "评分模式不可开启重复，请切换到练习模式！");
        }
    }

    public void OnMoreSettingButtonClick()
    {
        _modeSettingPanel.SetActive(false);
        _cycleSettingPanel.SetActive(false);
        _modeChangeButton.setSelected(false);
        _cycleButton.setSelected(false);

        _moreSettingPanel.SetActive(!_moreButton.isSelected);
        Pause();

        //埋点
        Umeng.Analytics.Event("stave-104");
    }

    public void OnTunerButtonClick()
    {
        _resetTopButtonsStatus();
        String instName = ApplicationData.Instance.instrumentTypeString;
        UnitySingleton<AISceneManager>.Instance.Open("TunerScene",  "instrument_type="+instName );

        //埋点
        Umeng.Analytics.Event("stave-105");
    }

    public void OnBluetoothButtonClick()
    {
        _resetTopButtonsStatus();
        PanelManager.Instance.ShowPanel("BluePanel", gameObject.transform, null, null);
    }

    public void OnExpandButtonClick()
    {
        _resetTopButtonsStatus();
        // The expanded layout moves the video to the page root as its first child, anchored
        // top-centre, 750 high on iOS and 720 elsewhere. The stave moves to the bottom half.
        if (isExpand && hasVideo)
        {
            Vector2 parentSize = GameObjectPanelExtend.getContentRectSize(gameObject);
            GameObjectPanelExtend.setParent(_videoPlayerNode, gameObject);
           _videoPlayerNode.transform.SetSiblingIndex(0);
            GameObjectPanelExtend.setAnchorsPoint(_videoPlayerNode, new Vector2(0.5f, 1));
            GameObjectPanelExtend.setAnchorPoint(_videoPlayerNode, new Vector2(0.5f, 1));
            float h = PlatformUtil.isIOS() ? 750 : 720;
            // Vertical position from the half-screen view height, plus 20 for guitar, minus the
            // screen height beyond the video height. For example, view 400, guitar, screen 1080,
            // non-iOS gives 400 + 20 - (1080 - 720) = 60.
            float pX = ScreenResolution.HalfScreenRenderInfor.viewHeight + (ApplicationData.Instance.instrumentType == InstrumentType.guitar ? 20 : 0) - (Screen.height - h);
            GameObjectPanelExtend.setPosition(_videoPlayerNode, new Vector2(0, pX));
            GameObjectPanelExtend.setContentSize(_videoPlayerNode, new Vector2(parentSize.x, h));
            _videoPlayer.setScaleMode(ScaleMode.ScaleAndCrop);
            _staveLayer.setStaveShowStyle(StaveShowStyle.BottomHalfScreen);
        }
        else
        {
            // The collapsed layout puts the video back in the stave area as a 400×200 window at
            // (20, -20), fitted rather than cropped, with the stave full screen.
            GameObjectPanelExtend.setParent(_videoPlayerNode, _staveContentNode);
            GameObjectPanelExtend.setAnchorsPoint(_videoPlayerNode, new Vector2(0, 1));
            GameObjectPanelExtend.setAnchorPoint(_videoPlayerNode, new Vector2(0, 1));
            GameObjectPanelExtend.setPosition(_videoPlayerNode, new Vector2(20, -20));
            GameObjectPanelExtend.setContentSize(_videoPlayerNode, new Vector2(400, 200));
            _videoPlayer.setScaleMode(ScaleMode.ScaleToFit);
            _staveLayer.setStaveShowStyle(StaveShowStyle.FullScreen);
        }

        // While recording, the expanded state keeps the preview at the top-left with the stave at
        // half size. The collapsed state moves the preview to x = 400, beside the video window,
        // only when a lesson video exists.
        if (isVideoRecordEnable)
        {
            if (isExpand)
            {
                if (!hasVideo)
                {
                    _videoRecordDisplayBg.SetActive(true);
                }
                GameObjectPanelExtend.setPosition(_videoRecordDispalyNode, new Vector2(20, -20));
                _staveLayer.setStaveShowStyle(StaveShowStyle.BottomHalfScreen);
            }
            else
            {
                _videoRecordDisplayBg.SetActive(false);
                if (hasVideo)
                {
                    GameObjectPanelExtend.setPosition(_videoRecordDispalyNode, new Vector2(400, -20));
                }
                else
                {
                    GameObjectPanelExtend.setPosition(_videoRecordDispalyNode, new Vector2(20, -20));
                }
                _staveLayer.setStaveShowStyle(StaveShowStyle.FullScreen);
            }
        }

        isExpand = !isExpand;
    }

    /// <summary>
    /// Closes all three settings panels and deselects their buttons. Most top-bar actions call this
    /// first.
    /// </summary>
    private void _resetTopButtonsStatus()
    {
        _moreSettingPanel.SetActive(false);
        _modeSettingPanel.SetActive(false);
        _cycleSettingPanel.SetActive(false);
        _modeChangeButton.setSelected(false);
        _moreButton.setSelected(false);
        _cycleButton.setSelected(false);
    }


    public void OnModeLianxiButtonClick()
    {
        _modeChangeButton.setSelected(false);
        _modeSettingPanel.SetActive(false);
        _lastModeButton.setSelected(false);
        _lastModeButton = _modeLianxiButton;

        // The standalone page at difficulty 1 uses the wait-on-error mode for practice. Timeline
        // mode always uses plain practice.
        if (inBranchTimeline || StavePracticeData.Instance.diff != 1)
        {
            changeGameMode(GameMode.GameMode_Practice);
        }
        else
        {
            changeGameMode(GameMode.GameMode_ErrorWait1);
        }

        Umeng.Analytics.Event("stave-110");
    }

    public void OnModeScoreButtonClick()
    {
        _modeChangeButton.setSelected(false);
        _modeSettingPanel.SetActive(false);
        _lastModeButton.setSelected(false);
        _lastModeButton = _modeScoreButton;

        changeGameMode(GameMode.GameMode_Score);
        Umeng.Analytics.Event("stave-111");
    }

    public void OnModeListenButtonClick()
    {
        _modeChangeButton.setSelected(false);
        _modeSettingPanel.SetActive(false);
        _lastModeButton.setSelected(false);
        _lastModeButton = _modeListenButton;

        changeGameMode(GameMode.GameMode_Listen);
        Umeng.Analytics.Event("stave-112");
    }

    public void OnModeGameButtonClick()
    {
        _modeChangeButton.setSelected(false);
        _modeSettingPanel.SetActive(false);

        // The parsed render data and its native pointer are handed to MusicData before leaving the
        // scene, so the game scene can reuse them without parsing the score again.
        RALVEBEXParse.MusicScoreRender rer = _staveLayer.musicScoreRender;
        IntPtr ptr = _staveLayer.musicScoreRenderPtr;

        MusicData.Instance.SetData(rer, null, ptr);//记录MusicScoreRender供游戏场景使用
        UnitySingleton<AISceneManager>.Instance.BackScene();
        UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=GameScene&scoreId=" + StavePracticeData.Instance.scoreId);

        Umeng.Analytics.Event("stave-113");
    }

    /// <summary>
    /// Applies the speed to the stave and the video at once so they stay in step while the slider
    /// moves.
    /// </summary>
    public void OnSpeedSliderValueChange(float value)
    {
        Debug.Log("OnSpeedSliderValueChange=" + value);
        _staveLayer.setSpeed(value);
        _videoPlayer.setSpeed(value);
    }

    /// <summary>
    /// On release, the final speed is applied again and recorded in PlayData for the statistics
    /// upload.
    /// </summary>
    private void OnSpeedSliderPointUp(GameObject obj, PointerEventData eventData)
    {
        Debug.Log("OnSpeedSliderPointUp");
        float value = _speedSlider.value;
        _staveLayer.setSpeed(value);
        _videoPlayer.setSpeed(value);
        Debug.Log("setSpeed=" + value);

        Singleton<PlayData>.Instance.game_speed = value;
        Umeng.Analytics.Event("stave-115");
    }

    private void OnSpeedSliderPointDown(GameObject obj, PointerEventData eventData)
    {
        if (!_speedSlider.interactable)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "评分模式不可调速，请切换到练习模式！");
        }
    }

    public void OnMetronomeButtonClick()
    {
        // Both the action and the PlayData flag use the inverse of the current selection, meaning
        // the state this click switches to.
        if (_metronomeButton.isSelected)
        {
            _staveLayer.turnOffMetronome();
            Umeng.Analytics.Event("stave-118");
        }
        else
        {
            _staveLayer.turnOnMetronome();
            Umeng.Analytics.Event("stave-119");
        }

        Singleton<PlayData>.Instance.game_metronome_on = !_metronomeButton.isSelected;
    }

    public void OnBgAudioButtonClick()
    {
        // Same pattern as the metronome: turning off when selected, on otherwise, and recording
        // the inverse of isSelected.
        if (_bgAudioButton.isSelected)
        {
            _staveLayer.setBackAudioEnable(false);
            Umeng.Analytics.Event("stave-116");
        }
        else
        {
            _staveLayer.setBackAudioEnable(true);
            Umeng.Analytics.Event("stave-117");

        }
        Singleton<PlayData>.Instance.game_music_on = !_bgAudioButton.isSelected;
    }

    public void OnCycleEnableValueChanged(bool enable)
    {
        Debug.Log("OnCycleEnableValueChanged = " + enable);
        if (enable)
        {
            // The loop runs from the start measure input to the end measure input, as given by the
            // two number inputs.
            int fromIndex = _cycleStartNumberInput.GetNumer();
            int toIndex = _cycleEndNumberInput.GetNumer();
            _staveLayer.setCycleSelectFromTo(fromIndex, toIndex);
            Umeng.Analytics.Event("stave-114");
        }
        else
        {
            _staveLayer.clearCycleSelect();
        }

        Singleton<PlayData>.Instance.game_repeat_on = enable;
    }

    public void OnCycleBeginNumberChanged(int num)
    {
        Debug.Log("OnCycleBeginNumberChanged = " + num);
        // Keeps the end measure from falling below the start. For example, setting the start to 5
        // while the end shows 3 moves the end to 5. An active loop is then reapplied.
        if (_cycleEndNumberInput.GetNumer() < num)
        {
            _cycleEndNumberInput.SetNumber(num);
        }

        if (_cycleEnableToggle.isOn)
        {
            OnCycleEnableValueChanged(true);
        }
    }

    public void OnCycleEndNumberChanged(int num)
    {
        Debug.Log("OnCycleEndNumberChanged = " + num);
        // Keeps the start measure from exceeding the end. For example, setting the end to 2 while
        // the start shows 4 moves the start to 2.
        if (_cycleStartNumberInput.GetNumer() > num)
        {
            _cycleStartNumberInput.SetNumber(num);
        }

        if (_cycleEnableToggle.isOn)
        {
            OnCycleEnableValueChanged(true);
        }
    }

    // Stave Callback

    private void onStavePlayAfterCountdownCallBack(IBITResourceObject resObject, float speed, int mode, float xPercent, int countdown)
    {
        // After the countdown, the video starts when countdown is forced or a loop is on. It also
        // starts whenever the media player has a control that is not playing.
        if (alwaysCountdown || (_cycleEnableToggle != null && _cycleEnableToggle.isOn))
        {
            _videoPlayer.Play();
        }
        if (_videoPlayer._mediaPlayer.Control != null && !_videoPlayer._mediaPlayer.Control.IsPlaying())
        {
            _videoPlayer.Play();
        }

        // In Score mode, recording starts only now, after the countdown: a camera capture when
        // recording is enabled, an audio recording otherwise.
        if (_curGameMode == GameMode.GameMode_Score)
        {
            if (isVideoRecordEnable)
            {
                startVideoCapture();
            }
            else
            {
                startAudioRecorder();
            }
        }
    }

    private void onStaveEndCallBack(IBITResourceObject resObject)
    {
        if (isPlaying)
        {
            // isStop keeps the capture from being paused, because it is ended just below. The
            // finished file stays on disk for the result panel.
            Pause(true);    //True，视频会停留在播放最后帧
        }
        if (isVideoRecording)
        {
            stopVideoCapture();
        }
        if (isAudioRecording)
        {
            stopAudioRecorder();
            encodeAudioWavToMp3();
        }
    }

    private void onStaveScrollCallback(IBITResourceObject resObject, float xPercent, float yPercent)
    {
        // Negative scroll values are clamped to 0. The video is then sought to the matching
        // position and held paused while the score is scrolled by hand.
        playingProgress = Mathf.Max(0.0f, xPercent);
        float showFullScreenOffset = 0;

        float offsetTimeMs = videoOffsetTime / 1000.0f;
        playingTimeMs = offsetTimeMs + _staveLayer.totalTime * playingProgress + showFullScreenOffset;
        _videoPlayer.Seek(playingTimeMs * 1000.0f);
        _videoPlayer.Pause();
    }

    private void onStaveGameScoreChanged(GameScore.GameScore gameScore)
    {
        _scoreText.text = gameScore.curTotalScore.ToString();
    }

    private void onStaveGameOver(GameScore.GameScore gameScore)
    {
        isGameOver = true;

        // Teacher play simply leaves when it ends, and modes other than Score produce no result.
        // In every mode the game-over flag makes the next Play restart.
        if (_curGameMode == GameMode.GameMode_TeacherPlay)
        {
            OnBackButtonClick();
            return;
        }
        else if (_curGameMode != GameMode.GameMode_Score)
        {
            return;
        }

        float earlyRate, laterRate, perfectRate = 0.0f;

        int involveCount = gameScore.involveCount;
        // Each rate is a status count divided by the number of notes involved. For example, 200
        // notes with 120 perfect, 30 late and 20 early give 0.6, 0.15 and 0.1, so correct is 0.85
        // and error 0.15. With zero notes involved, the float division yields NaN.
        perfectRate = gameScore.statusExclusiveCountArr[(int)GameScoreClass.GameNoteStatus.Perfect] * 1.0f / involveCount;
        laterRate = gameScore.statusExclusiveCountArr[(int)GameScoreClass.GameNoteStatus.Late] * 1.0f / involveCount;
        earlyRate = gameScore.statusExclusiveCountArr[(int)GameScoreClass.GameNoteStatus.Early] * 1.0f / involveCount;

        float correctRate = perfectRate + laterRate + earlyRate;

        int levelInt = 0;
        // Returns the level text and, through the ref argument, its index, which the pass rules
        // compare against.
        string levelStr = GameScoreClass.CalGameLevel(correctRate, perfectRate, ref levelInt);


        int score = (int)gameScore.curTotalScore;
        string debugStr = String.Format("onStaveGameOver statusExclusiveCountArr.length={7}, score={6}, levelIndex={0},level={1}, perfect={2},later={3},early={4},totalCount={5}",
            levelInt, levelStr, perfectRate, laterRate, earlyRate, involveCount, score, gameScore.statusExclusiveCountArr.Length);
        Debug.Log(debugStr);

        // The rank starts at -1 until a server reply sets it. Result type 1 is the default, and
        // the timeline and class-practice branches override it with 0, 3 or 2.
        Singleton<ResultData>.Instance.rankInt = -1;
        Singleton<ResultData>.Instance.resultTypeInt = 1;
        Singleton<ResultData>.Instance.leve = levelInt;
        Singleton<ResultData>.Instance.levelStr = levelStr;
        Singleton<ResultData>.Instance.scoreInt = score;
        Singleton<ResultData>.Instance.playAgainButtonCallback = OnGameResultPlayAgainClick;
        Singleton<ResultData>.Instance.getHelpButtonCallback = OnGetHelpClick;
        Singleton<ResultData>.Instance.onClosePanelCallback = OnGameResultCloseClick;
        Singleton<ResultData>.Instance.sendTeacherButtonCallback = OnSubmitWorkClick;
        Singleton<ResultData>.Instance.earlyRateFloat = earlyRate;
        Singleton<ResultData>.Instance.laterRateFloat = laterRate;
        Singleton<ResultData>.Instance.perfectRateFloat = perfectRate;
        Singleton<ResultData>.Instance.errorRateFloat = 1.0f - correctRate;

        // The waiting tip stays up until a response callback or showResultPanle hides it.
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在提交成绩！");
        if (inBranchTimeline)
        {
            LogTracker.Log("1-提交成绩-教程", LogTrackerType.Default);

            if (ruleArr != null && ruleArr.Length >=3)
            {
                // For example, with passTimes 3 and passLevel 2, a run at level index 1 raises
                // passedTimes to 1. The practice is still not passed and the tip reports 1/3.
                if (passLevel >= levelInt)
                {
                    passedTimes++;
                }

                if (passedTimes >= passTimes)
                {
                    Debug.Log("过关了！！！");
                    practicePassed = true;
                }
                else
                {
                    practicePassed = false;
                }

                Singleton<ResultData>.Instance.resultTypeInt = 0;
                Singleton<ResultData>.Instance.tipstr = String.Format("通关条件需{0}次达到{1}级，已完成{2}/{3}次", passTimes, GameScoreClass.GameResultLevelStr[passLevel], passedTimes, passTimes);
            }
            else
            {
                
                // Without rules, a run always passes. A pass practice gets result type 3 and no
                // tip text.
                practicePassed = true;
                if(bIsPassPractice)
                {
                    Singleton<ResultData>.Instance.resultTypeInt = 3;
                    Singleton<ResultData>.Instance.tipstr = String.Empty;
                }
            }
            Singleton<ResultData>.Instance.passed = practicePassed;
            Singleton<ResultData>.Instance.playNextButtonCallback = OnGameResultPlayNextClick;
            // With a lesson id and a resource id, the score is sent with a 5 s timeout and the
            // panel opens from the callback. Otherwise the panel opens after 2 s through Invoke by
            // method name.
            if (lessonId != null && resourceId != -1)
            {
                Dictionary<string, string> foo = new Dictionary<string, string>();
                //post data
                String scoreStr = Singleton<ResultData>.Instance.scoreInt.ToString();
                foo.Add("score", scoreStr);
                foo.Add("score_level", levelStr); //S+，S ，S- ，A，B，C，D，E，F
                foo.Add("lesson_id", lessonId);
                if (bIsPassPractice && resultCallback != null)
                {
                    resultCallback(scoreStr, levelStr, lessonId, resourceId.ToString());
                }
               
                APIRequest.Create(string.Empty).SetTimeOut(5).Send(BestHTTP.HTTPMethods.Get, "students/play_score/" + resourceId, foo, postGameScoreCallback);
            }
            else
            {
                Invoke("showResultPanle", 2);
            }
        }
        else if (inClassPractice)
        {
            LogTracker.Log("1-提交成绩-课后练习", LogTrackerType.Default);

            // This local lessonId comes from the scene parameters and hides the field of the same
            // name. Both it and practiceId are needed to submit.
            String lessonId = UnitySingleton<AISceneManager>.Instance.GetParams("lessonId");
            String practiceId = UnitySingleton<AISceneManager>.Instance.GetParams("practiceId");
            Singleton<ResultData>.Instance.resultTypeInt = 2;
            Singleton<ResultData>.Instance.scoreId = practiceId;

            if (!string.IsNullOrEmpty(lessonId) && !string.IsNullOrEmpty(practiceId))
            {
                if (resourceId != -1)
                {
                    Dictionary<string, string> foo = new Dictionary<string, string>();
                    //post data
                    String scoreStr = Singleton<ResultData>.Instance.scoreInt.ToString();

                    foo.Add("score", scoreStr);
                    foo.Add("score_level", levelStr); //S+，S ，S- ，A，B，C，D，E，F
                    foo.Add("lesson_id", lessonId);

                    // Class practice submits under the practice id with a 10 s timeout, and the
                    // same callback opens the panel.
                    APIRequest.Create(string.Empty).SetTimeOut(10).Send(BestHTTP.HTTPMethods.Get, "students/play_score/" + practiceId, foo, postGameScoreCallback);
                }
                else
                {
                    LogTracker.Log("2-提交成绩-课后练习 resourceId=-1", LogTrackerType.Default);

                    Invoke("showResultPanle", 2);
                }
            }
            else
            {
                LogTracker.Log("2-提交成绩-课后练习 缺少lessonid或practiceid", LogTrackerType.Default);

                Invoke("showResultPanle", 2);
            }
        }
        else
        {
            // In the standalone page, the result panel's next button runs
            // OnGameResuleSaveWorkClick.
            Singleton<ResultData>.Instance.playNextButtonCallback = OnGameResuleSaveWorkClick;

            String scoreId = UnitySingleton<AISceneManager>.Instance.GetParams("scoreId");
            // Submits only when the scene's scoreId parameter matches the loaded practice data.
            // Otherwise the panel opens after 2 s without a rank.
            if ((StavePracticeData.Instance.scoreId != null) && (scoreId == StavePracticeData.Instance.scoreId))
            {
                JSONNode oriSongJson = StavePracticeData.Instance.jsonNode;

                Dictionary<String, String> foo = new Dictionary<String, String>();

                /*
                 * matchJson
                 */
                foo["pattern"] = "0";                       //pattern (0：普通，1：对战， 2 炫技)
                
                string song_Id = (string)oriSongJson["_id"];
                int song_Type = oriSongJson["type"].AsInt;
                foo["mid"] = song_Id;                       //mid (曲谱_id)
                foo["type"] = (string)oriSongJson["type"];  //type (乐谱样式：0：自主练习，1：导师课指定，2：教材课指定
                if (song_Type == 2)
                {
                    string lessonIdStr = (string)oriSongJson["cid"];
                    string lessonMid = (string)oriSongJson["mid"];

                    foo["_id"] = lessonIdStr;               //cid
                    foo["mid"] = lessonMid;                 //mid
                }
                foo["diff"] = (string)oriSongJson["diff"];  //diff （难度：easy ，normal，hard，who）
                foo["mid"] = (string)oriSongJson["_id"];    //mid （曲谱_id）
                foo["tempo"] = (string)oriSongJson["song"]["tempo"];//tempo （曲谱速度）
                foo["parts"] = (string)oriSongJson["parts"];        //parts （曲谱音轨总数）
                foo["part"] = "0";                          //part （上传音轨编号）
                if (oriSongJson["aids"] != null)
                {
                    foo["aids"] = (string)oriSongJson["aids"];  //aids   （伴奏音轨编号）
                }
                foo["score"] = Singleton<ResultData>.Instance.scoreInt.ToString();

                string scoreLevel = Singleton<ResultData>.Instance.levelStr;
                foo["level"] = scoreLevel;
                // A level passes unless it contains E or F. For example, "S-" sends state 1 and
                // "E" sends 0.
                bool hasPass = (!scoreLevel.Contains("E") && !scoreLevel.Contains("F"));
                foo["state"] = hasPass ? "1" : "0";                    //state (是否合格状态，
                // The duration is rounded up to whole seconds. For example, 125.2 s is sent as
                // 126.
                int uploadDuration = (int)Math.Ceiling((double)staveDuration);

                foo["duration"] = uploadDuration.ToString();//duration (演奏时间)
                foo["points"] = "0";                        //points (评分标准，十分制。3分起发)

                APIRequest.Create("http://api.guitar-app.example/v2/").Send(BestHTTP.HTTPMethods.Post, "score/playresult", foo, postPlayResultCallback);
                
            }
            else
            {
                Invoke("showResultPanle", 2);
            }
        }

        //上一传成绩
        collectPlayData();
    }

    private void OnSubmitWorkClick()
    {
    }

    /// <summary>
    /// Handles both lesson and class-practice submissions and always ends by opening the result
    /// panel. The rank is taken from the reply when error is 0 and set to 0 on any failure.
    /// </summary>
    private void postGameScoreCallback(APIRequest apiRequest, bool isSuccess, string responseText)
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            var jsonNode = JSON.Parse(responseText);
            if (jsonNode["error"].AsInt == 0)
            {
                int ranking = jsonNode["data"]["ranking"].AsInt;
                Singleton<ResultData>.Instance.rankInt = ranking;
                showResultPanle();

                // A coupon in the reply is queued with CouponManager to show when the user returns
                // to a scene, rather than over the result panel.
                if (jsonNode["data"]["has_coupon"].AsBool)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict["showType"] = "0"; //popup
                    dict["couponTable"] = jsonNode["data"]["coupon"].ToString();
                    dict["fromOtherScene"] = "1";
                    Singleton<CouponManager>.Instance.SetOnBackSceneCall(new object[] { dict });
                }
            }
            else
            {
                Singleton<ResultData>.Instance.rankInt = 0;
                showResultPanle();
            }
        }
        else
        {
            Singleton<ResultData>.Instance.rankInt = 0;
            showResultPanle();
        }

        // The pass-practice panel-shown callback fires after the panel opens, whatever the outcome
        // of the request.
        if (bIsPassPractice && onResultPanelShow != null)
        {
            onResultPanelShow();
        }
    }

    /// <summary>
    /// The standalone reply reports through errorcode and totrank. On an error code the rank stays
    /// -1 from onStaveGameOver and a tip shows the message, and the panel still opens.
    /// </summary>
    private void postPlayResultCallback(APIRequest apiRequest, bool isSuccess, string responseText)
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            var jsonNode = JSON.Parse(responseText);
            if (jsonNode["errorcode"].AsInt == 0)
            {
                int ranking = jsonNode["data"]["totrank"].AsInt;
                Singleton<ResultData>.Instance.rankInt = ranking;
            }
            else
            {
                string msg = String.Format("请求报错 error={0},message={1}", jsonNode["error"], jsonNode["message"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, msg);
            }
        }
        else
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 " + responseText);
        }
        showResultPanle();
    }

    private void showResultPanle()
    {
        // Stops the camera process while the result panel is up. Closing or replaying the panel
        // resumes it.
        if (isVideoRecordEnable)
        {
            pauseVideoProcess();
        }

        Singleton<Tipsmanager>.Instance.HideTips();
        // The panel offers the recording only when recording was enabled and the capture file
        // exists on disk.
        Singleton<ResultData>.Instance.hasRecordVideo = isVideoRecordEnable && File.Exists(_recordVideoPath);
        Singleton<ResultData>.Instance.videoPath = _recordVideoPath;
        // The panel is parented to the scene object named "Canvas".
        PanelManager.Instance.ShowPanel("ResultRankPanel", GameObject.Find("Canvas").transform, null, null);
    }

    private void OnGameResultCloseClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        // In pass practice, closing moves on to the next practice and skips the analytics event.
        // Otherwise the camera resumes and a timeline is told playback has stopped.
        if (bIsPassPractice)
        {
            if(goNextPractice != null)
            {
                goNextPractice();
            }
            return;
        }
        else
        {
            if (isVideoRecordEnable)
            {
                resumeVideoProcess();
            }
            if (inBranchTimeline)
            {
                if (onBranchPlayStatesChange != null)
                {
                    onBranchPlayStatesChange(false);
                }
            }
        }

        Umeng.Analytics.Event("stave-121");
    }

    private void OnGameResultPlayAgainClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);

        Singleton<PanelManager>.Instance.PopPanel();

        // In pass practice, the registered retry callback takes over. Otherwise the run is reset,
        // the camera resumes and playback starts from the top.
        if (bIsPassPractice)
        {
            if (retryPractice != null)
            {
                retryPractice();
            }
        }
        else
        {
            Reset();
            if (isVideoRecordEnable)
            {
                resumeVideoProcess();
            }
            Play();
            if (inBranchTimeline)
            {
                //埋点	
                Umeng.Analytics.Event("course-407");
            }
            else
            {
                Umeng.Analytics.Event("stave-120");
            }
        }
    }

    private void OnGameResultPlayNextClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);

        // In pass practice, the panel is closed, the page left, and then the next practice is
        // started.
        if (bIsPassPractice)
        {
            Singleton<PanelManager>.Instance.PopPanel();
            OnBackButtonClick();

            if (goNextPractice != null)
            {
                goNextPractice();
            }
            return;
        }
        else
        {
            // Outside pass practice, the user may leave only when no lock mode is set or the run
            // passed. Otherwise a tip says the lesson is not passed yet.
            if (lockMode == 0 || practicePassed)
            {
                Singleton<PanelManager>.Instance.PopPanel();
                OnBackButtonClick();
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "你还没有过关！！");
            }
        }
        if (inBranchTimeline)
        {
            //埋点	
            Umeng.Analytics.Event("course-408");
        }
    }

    private void OnGetHelpClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        //埋点
        Umeng.Analytics.Event("course-409");
    }

    private void OnGameResuleSaveWorkClick()
    {
        JSONNode jsonNode = StavePracticeData.Instance.jsonNode;
        JsonData jsonData = new JsonData();

        if (isVideoRecordEnable && File.Exists(_recordVideoPath))
        {
            jsonData["mediatype"] = "1";//1 表示录像
            jsonData["size"] = new FileInfo(_recordVideoPath).Length.ToString();
        }
        else if (File.Exists(mp3FilePath))
        {
            jsonData["mediatype"] = "0";//0 表示音频
            jsonData["size"] = new FileInfo(mp3FilePath).Length.ToString();
        }

        jsonData["_id"] = recordFileId;
        jsonData["mid"] = ((string)jsonNode["_id"]);
        jsonData["save"] = ("0");
        jsonData["time"] = (TimeUtil.TimeUtil.currentMillisecond() / 1000).ToString();
        jsonData["nickname"] = (MyUserData.Instance.userData.nickname);
        jsonData["avatar"] = (MyUserData.Instance.userData.avatar_url);
        jsonData["type"] = ((string)jsonNode["type"]);
        if (jsonNode["type"].AsInt == 0)
        {//自主练琴
            jsonData["label3"] = ((string)jsonNode["label3"]);
        }
        if (jsonNode["type"].AsInt == 3 || jsonNode["type"].AsInt == 1)
        {//导师指定， challenge game
            jsonData["label4"] = ((string)jsonNode["label4"]);
        }
        if (jsonNode["type"].AsInt == 2)
        {//课程下发
            jsonData["label4"] = ((string)jsonNode["label4"]);
            jsonData["_id"] = ((string)jsonNode["cid"]);
            jsonData["mid"] = ((string)jsonNode["mid"]);
        }

        jsonData["label11"] = ((string)jsonNode["label11"]);
        jsonData["label12"] = ((string)jsonNode["label12"]);
        jsonData["label15"] = ((string)jsonNode["label15"]);
        jsonData["parts"] = ((string)jsonNode["parts"]);
        jsonData["part"] = ("0");
        jsonData["name"] = ((string)jsonNode["name"]);
        jsonData["score"] = Singleton<ResultData>.Instance.scoreInt.ToString();
        jsonData["level"] = Singleton<ResultData>.Instance.levelStr;
        jsonData["ranking"] = Singleton<ResultData>.Instance.rankInt.ToString();
        bool hasPass = (!Singleton<ResultData>.Instance.levelStr.Contains("E") && !Singleton<ResultData>.Instance.levelStr.Contains("F"));
        jsonData["state"] = hasPass ? "1" : "0";
        int uploadDuration = (int)Math.Ceiling((double)staveDuration);
        jsonData["duration"] = uploadDuration.ToString();
        jsonData["diff"] = ((string)jsonNode["diff"]);
        jsonData["tempo"] = ((string)jsonNode["song"]["tempo"]);
        jsonData["thumb"] = ((string)jsonNode["thumb"]);
        jsonData["imageUrl"] = ((string)jsonNode["thumb"]);

        string jsonStr = jsonData.ToJson();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        string encodeJsonStr = Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Returns at once when the user is not logged in. Otherwise it fills PlayData from the stave
    /// layer and ResultData and sends its JSON form as raw data to the statistics endpoint.
    /// </summary>
    private void collectPlayData()
    {
        if (!Singleton<UserHelper>.Instance.isLoggedIn)
        {
            return;
        }

        Singleton<PlayData>.Instance.type = inBranchTimeline || inBranchTimeline ? 0 : 1;
        Singleton<PlayData>.Instance.game_mode = inBranchTimeline || inBranchTimeline ? 0 : _curGameMode == GameMode.GameMode_Score ? 2 : 1;
        Singleton<PlayData>.Instance.game_music_on = _staveLayer.BgMusicOn();
        Singleton<PlayData>.Instance.play_duration = Singleton<PlayData>.Instance.total_time;
        Singleton<PlayData>.Instance.play_score = Singleton<ResultData>.Instance.scoreInt;
        Singleton<PlayData>.Instance.play_level = Singleton<ResultData>.Instance.levelStr;
        Singleton<PlayData>.Instance.track_index = 0;
        Singleton<PlayData>.Instance.play_measure_start_index = 0;
        Singleton<PlayData>.Instance.play_beat_in_measure_index = 0;
        Singleton<PlayData>.Instance.play_beat_start = 0;
        // The beat range covers the whole score. For example, 64 beats gives an end index of 63.
        Singleton<PlayData>.Instance.play_beat_end = Singleton<PlayData>.Instance.beats_count - 1;
        Singleton<PlayData>.Instance.play_beats_count = Singleton<PlayData>.Instance.play_beats_status_arr.Count;

        string postData = Singleton<PlayData>.Instance.toJson();

        APIRequest.Create(string.Empty).SendRawData("data_statistics", postData);
    }

}
