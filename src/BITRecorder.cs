using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AOT;
using AudioProcess;
using Assets.Scripts.Utils;
using BestHTTP;
using BIT;
using BITResourceType = BIT.ResourceType;
using BITModel;
using GUtil;

using JsonFx.Json;
using LitJson;
using SimpleJSON;
using TimeUtil;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UtilExtend;
using Vectrosity;

/// <summary>
/// MonoBehaviour placed on a root object whose ControlLayer, VideoLayer and ContentLayer children
/// hold the recorder UI. Awake calls DontDestroyOnLoad on it, so it outlives scene loads such as
/// the switch to the BITPlayer scene in goPreview.
/// </summary>
public class BITRecorder : MonoBehaviour
{
    /// <summary>
    /// Snapshot of module state. stashVisibleStatus fills the showing flags and restorVisibleStatus
    /// reapplies them. isStavePlaying is set by onPlay and cleared by onEnd, and it gates
    /// pauseStave, resumeStave and the pause event written in addPausedEventsToRecordEventList.
    /// restart replaces the whole struct with a default one, which sets every flag to false.
    /// </summary>
    public struct ModuleStatus
    {
        public Boolean isStavePlaying;
        public Boolean isStaveShowing;
        public Boolean isTunerShowing;
        public Boolean isChordShowing;
        public Boolean isImageShowing;
        public Boolean isTextShowing;
        public Boolean isVideoShowing;
        public Boolean isAudioShowing;
    }

    private GameObject ControlLayer;
    private GameObject VideoLayer;
    private GameObject ContentLayer;

    /// <summary>
    /// Row height in pixels of each list item. List content heights are count * perHight + count *
    /// 8; for example, 5 resources give 5*32 + 5*8 = 200.
    /// </summary>
    public int perHight = 32;
    /// <summary>
    /// Cached UI nodes, resolved by name in Awake. Each lookup depends on the exact child names in
    /// the prefab hierarchy, so renaming a node there breaks the lookup.
    /// </summary>
    private GameObject ResScrollObj, ViewPortObj, TimeLineObj, menuObj, addResMenuObj, practiceMenuObj, restartMenuObj, saveMenuObj, itemOprateObj, RecognizeSettingObj,
        tunerPracticeSettingObj, demoVideoRecordObj, saveUIObj, restartObj, saveObj, quitObj, previewObj, closeSaveUIObj, stavePracticeSettingObj,
        chordPracticeSettingObj, demoVideoMenuObj, retakeMenuObj, gobackmenuObj, PracticeResScrollObj, ResScrollListContentObj,PracticeResScrollListContentObj,CoverUIObj,
        recordVideoBtnObj, stopExplainObj;
    /// <summary>
    /// Stop-explain overlay component. doSubTimeLineEvent shows it for voffMode 1 and onStopExplain
    /// hides it and records the matching event.
    /// </summary>
    private VOff voff;
    private TimeLineBar timeLineBar;
    private ItemOperate itemOperate;
    private RecognizeSettingDialog recognizeSettingDialog;
    private TunerPracticeSetting tunerPracticeSetting;
    private StavePracticeSetting stavePracticeSetting;
    private ChordPracticeSetting chordPracticeSetting;
    private RadioButton practiceRadioButton, resourceRadioButton, recordRadioButton, demoVideoRecordRadioButton;
    private VerticalLayoutGroup practiceVLayoutGroup, vLayoutGroup;
    private AudioListener audioListener;
    private Button CoverBtn;

    /// <summary>
    /// One display object per resource type, shared by every resource of that type. Once any
    /// stave-family resource creates its object, the Stave, VideoStaveInternal and
    /// VideoStaveExternal keys all point to that same object.
    /// </summary>
    Dictionary<BIT.ResourceType, IBITResourceObject> resObjectsMap = new Dictionary<BIT.ResourceType, IBITResourceObject>();

    /// <summary>
    /// Resources the user has actually added, keyed by id. usedResList holds the same resources in
    /// insertion order for serialization, and doAddRes adds to both only the first time an id is
    /// seen.
    /// </summary>
    Dictionary<int, BITResource> usedResMap = new Dictionary<int, BITResource>();

    /// <summary>
    /// Demo-video files made in this session. gobackMaster appends one entry per finished demo, and
    /// onSaveClick sends the array to the native SDK.
    /// </summary>
    List<UpdateMaterialInfo> materialInfoList = new List<UpdateMaterialInfo>();

    List<BITResource> usedResList = new List<BITResource>();
    /// <summary>
    /// recordingEventList holds the events accepted while recording, in arrival order; genJson
    /// serializes this list. addToEventList is the only method that appends live events to it,
    /// while addPausedEventsToRecordEventList appends the merged paused ones.
    /// </summary>
    List<BITEvent> recordingEventList = new List<BITEvent>();
    List<BITEvent> pausedEventList = new List<BITEvent>();
    List<string> usedResJsons = new List<string>();
    List<string> eventJsons = new List<string>();

    SortedDictionary<int, BITEvent> DeCompressedEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();
    SortedDictionary<int, BITEvent> LinearEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();
    SortedDictionary<int, BITEvent> CompressedEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();
    SortedDictionary<int, List<int>> timeTagSortedEventsTimeMap = new SortedDictionary<int, List<int>>();

    List<GameObject> practiceResItemObjs = new List<GameObject>();
    List<GameObject> resItemObjs = new List<GameObject>();

    private int resCount;

    /// <summary>
    /// Main-timeline time at which the internal video stave started playing, set in onPlay. -1
    /// means no demo is in progress. dealDemoVideoStaveDataEvent uses it as the absolute time of
    /// the branch event it adds.
    /// </summary>
    private int currentVideoStaveBeginAbsTime = -1;

    ModuleStatus modulesStatus = new ModuleStatus();


    /// <summary>
    /// Recognition mode codes kept in recognizeMode and studentRecognizeMode. onSetRecognize maps
    /// Tuner, Chord and Stave to 1, 2 and 3, and OnMyRecognizeModeChanged maps the numbers back to
    /// types.
    /// </summary>
    const int NONE_REC = 0;
    const int TUNER_REC = 1;
    const int CHORD_REC = 2;
    const int STAVE_REC = 3;

    /// <summary>
    /// Every available resource, keyed by id, filled by ParseEvents in init or by initFromAPIData.
    /// It stays null until one of those runs, so every lookup in it depends on initialization
    /// having finished.
    /// </summary>
    Dictionary<int, BITResource> allResMap;
    /// <summary>
    /// Normal by default. It is DemoVideo while the internal video stave plays (set in onPlay,
    /// cleared in onEnd), and Change as soon as any event is captured while recording is off.
    /// Change makes the resume path write a stave Pause event first.
    /// </summary>
    PauseType pauseType;
    private Boolean isResListShow, isPracticeListShow, isSaved, isSubTimeLine;
    /// <summary>
    /// isRecording decides whether addToEventList appends directly or goes through the paused merge
    /// maps. isDemoVideoStaveMode decides which clock calcTimeLine reads. isBeginRecording
    /// separates the first capture start from later resumes.
    /// </summary>
    private Boolean isDemoVideoStaveMode, isDemoVideoRecording, isDemoVideoCompleted, isRecording, isBeginRecording;

    public enum PauseType
    {
        Normal = 0,
        DemoVideo = 1,
        Change = 2,

    }

    /// <summary>
    /// Last clock value displayed by Update, refreshed only while recording.
    /// </summary>
    private int eventLineTimerCount;
    /// <summary>
    /// Main-timeline milliseconds accumulated up to the last pause. calcTimeLine adds the time
    /// elapsed since lastStartTimeStamp to it. While not recording, event handlers use this value
    /// as the absolute time of captured events.
    /// </summary>
    private int lastTimeLine;
    /// <summary>
    /// Absolute time of the previously timed event. getAbsTimesAndOffTime subtracts it from the
    /// current time to get the offset and then moves it forward.
    /// </summary>
    private int lastEventTime;

    /// <summary>
    /// recognizeMode is the teacher's own recognition type and studentRecognizeMode is the
    /// student's, each one of NONE_REC, TUNER_REC, CHORD_REC or STAVE_REC.
    /// </summary>
    private int recognizeMode;
    private int studentRecognizeMode;

    /// <summary>
    /// Merge maps used while paused: each keeps only the most recent event per resource type for
    /// one event kind. A later event of the same kind for the same type replaces the earlier one,
    /// so on resume only the final state is written. They are cleared by clearPausedEventsMergeMaps
    /// after each flush.
    /// </summary>
    private Dictionary<BITResourceType, BITEvent> ObjsStatusMap = new Dictionary<BITResourceType, BITEvent>();
    private Dictionary<BITResourceType, BITEvent> SetIndexMap = new Dictionary<BITResourceType, BITEvent>();
    private Dictionary<BITResourceType, BITEvent> SetRecognizeMap = new Dictionary<BITResourceType, BITEvent>();
    private Dictionary<BITResourceType, BITEvent> ScollMap = new Dictionary<BITResourceType, BITEvent>();
    private Dictionary<BITResourceType, BITEvent> PlaybackDataMap = new Dictionary<BITResourceType, BITEvent>();

    /// <summary>
    /// JSON produced by the last saveRecord. It is used as event_data in the upload and passed to
    /// the preview.
    /// </summary>
    private String currentSavedJson;
    private String videoRecordPath;
    private String lessonId;
    /// <summary>
    /// ControlLayer size, read lazily by the click hit-tests the first time layerH is 0 and then
    /// reused.
    /// </summary>
    private float layerW, layerH;
    /// <summary>
    /// Edit mode set by onSetRecognize while recording: 2 when the teacher's own recognition is
    /// chosen, 1 otherwise; restart sets it back to 0.
    /// </summary>
    private int currentEditMode;
    private Text TimerText;

    /// <summary>
    /// Material entry for the demo video in progress. onDemoVideoBegin creates it and gobackMaster
    /// appends it to materialInfoList.
    /// </summary>
    private UpdateMaterialInfo currentDemoVideoInfo;
    /// <summary>
    /// Demo clock: the timestamp at which it last started, plus the demo time accumulated before
    /// that. These mirror lastStartTimeStamp and lastTimeLine for the main clock.
    /// </summary>
    private ulong lastStartTimeStampDemoVideo;
    private int lastTimeLineDemoVideo;
    private ulong lastStartTimeStamp;

    private String currentDemoVideoFilePath;
    private String demoVideoName;
    /// <summary>
    /// Stream on out.json. initJsonAndLogFile opens it, restart recreates it, and saveRecord writes
    /// to it and closes it once.
    /// </summary>
    FileStream fileStream;
    private String outJsonPath;
    /// <summary>
    /// Static because updateCallBack is a static native callback and can only reach the display
    /// node, image and texture through static fields.
    /// </summary>
    private static GameObject videoRecordDisplayNodeObj;
    private static RawImage _videoRecordDispalyImage;
    private static Texture2D videoTexture = null;

    /// <summary>
    /// Accumulators used when merging data samples into the last event; each holds all children of
    /// the event being extended. clearChildrenTmpDatas empties them whenever an event is appended
    /// instead of merged.
    /// </summary>
    List<BITEventData_Move> scrollDatas = new List<BITEventData_Move>();
    List<BITEventData_ChordData> chordDatas = new List<BITEventData_ChordData>();
    List<BITEventData_TunerData> tunerDatas = new List<BITEventData_TunerData>();
    List<BITEventData_StaveData> staveDatas = new List<BITEventData_StaveData>();
    /// <summary>
    /// Tuner frequencies collected only while recognizeMode is TUNER_REC; genJson only logs them.
    /// </summary>
    List<float> tunerFres = new List<float>();

    /// <summary>
    /// Absolute time of the previous sample of each data kind. 0 means the next sample is the first
    /// of its run and gets a child time of 0.
    /// </summary>
    int lastMove;
    int lastTuner;
    int lastChord;
    int lastStave;

    private ulong testTim;

    /// <summary>
    /// Resolves every UI node by name under the three layers, caches the components the handlers
    /// use, and wires the stop-explain button directly. Everything else is wired later in
    /// initListener, once resources are loaded.
    /// </summary>
    void Awake()
    {
        ControlLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "ControlLayer");
        VideoLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "VideoLayer");
        ContentLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "ContentLayer");
        stopExplainObj = GameObjectPanelExtend.getChildByName(ControlLayer, "Button");
        Button stopBtn = stopExplainObj.GetComponent<Button>();
        stopBtn.onClick.AddListener(onStopExplain);
        voff = stopExplainObj.GetComponent<VOff>();
        ResScrollObj = GameObjectPanelExtend.getChildByName(ControlLayer, "ResScroll");
        ViewPortObj = GameObjectPanelExtend.getChildByName(ResScrollObj, "Viewport");
        ResScrollListContentObj = GameObjectPanelExtend.getChildByName(ViewPortObj, "Content");
        PracticeResScrollObj = GameObjectPanelExtend.getChildByName(ControlLayer, "PracticeResScroll");
        PracticeResScrollListContentObj = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(PracticeResScrollObj, "Viewport"), "Content");
        CoverUIObj = GameObjectPanelExtend.getChildByName(ControlLayer, "CoverUI");
        demoVideoMenuObj = GameObjectPanelExtend.getChildByName(ControlLayer, "DemoVideoMenu");
        retakeMenuObj = GameObjectPanelExtend.getChildByName(demoVideoMenuObj, "MenuItemRetake");
        gobackmenuObj = GameObjectPanelExtend.getChildByName(demoVideoMenuObj, "MenuItemBack");
        menuObj = GameObjectPanelExtend.getChildByName(ControlLayer, "Menu");
        addResMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemAddRes");
        practiceMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemAddPractice");
        restartMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemRestart");
        saveMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemSave");
        TimeLineObj = GameObjectPanelExtend.getChildByName(ControlLayer, "TimeLineBar");
        recordVideoBtnObj = GameObjectPanelExtend.getChildByName(ControlLayer, "RecordRadioButton");
        demoVideoRecordObj = GameObjectPanelExtend.getChildByName(ControlLayer, "DemoVideoRecordRadioButton");
        RecognizeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "RecognizeSetting");
        tunerPracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "TunerPracticeSetting");
        stavePracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "StavePracticeSetting");
        saveUIObj = GameObjectPanelExtend.getChildByName(ControlLayer, "SaveUI");
        restartObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Restart");
        saveObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Save");
        previewObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Preview");
        quitObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Quit");
        closeSaveUIObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Close");
        CoverBtn = CoverUIObj.GetComponent<Button>();
        timeLineBar = TimeLineObj.GetComponent<TimeLineBar>();
        TimerText = GameObjectPanelExtend.getChildByName(ControlLayer, "Timer").GetComponent<Text>();
        recordRadioButton = recordVideoBtnObj.GetComponent<RadioButton>();
        recognizeSettingDialog = RecognizeSettingObj.GetComponent<RecognizeSettingDialog>();
        tunerPracticeSetting = tunerPracticeSettingObj.GetComponent<TunerPracticeSetting>();
        stavePracticeSetting = stavePracticeSettingObj.GetComponent<StavePracticeSetting>();
        chordPracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "ChordPracticeSetting");
        chordPracticeSetting = chordPracticeSettingObj.GetComponent<ChordPracticeSetting>();
        practiceRadioButton = practiceMenuObj.GetComponent<RadioButton>();
        resourceRadioButton = addResMenuObj.GetComponent<RadioButton>();
        demoVideoRecordRadioButton = demoVideoRecordObj.GetComponent<RadioButton>();
        vLayoutGroup = ResScrollListContentObj.GetComponent<VerticalLayoutGroup>();
        practiceVLayoutGroup = PracticeResScrollListContentObj.GetComponent<VerticalLayoutGroup>();
        videoRecordDisplayNodeObj = GameObjectPanelExtend.getChildByName(VideoLayer, "displayNode");
        _videoRecordDispalyImage = videoRecordDisplayNodeObj.GetComponent<RawImage>();

        // Camera.main's listener is cached so goPreview can disable it before loading the player
        // scene.
        audioListener = Camera.main.GetComponent<AudioListener>();
        DontDestroyOnLoad(this.gameObject);
        ScreenResolution.SetAppropriateResolution();
    }

    void OnEnable()
    {

    }
    void OnDestory()
    {

    }

    /// <summary>
    /// Sets up the native audio pipeline in a fixed order: create with sample rate and buffer
    /// arguments, init, reset the audio session, start, start the tune and chord stages, then set
    /// their calculation flags with 0 or 1 values.
    /// </summary>
    private void InitAudioProcess()
    {
        int buffLength = 19;
        AudioProcess.AudioProcess.create(32000, buffLength, 0);
        AudioProcess.AudioProcess.audioInit();
        AudioProcess.AudioProcess.resetAudioSession();
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startTune();
        AudioProcess.AudioProcess.startChordTune();
        AudioProcess.AudioProcess.enableChordCal(0);
        AudioProcess.AudioProcess.enableTuneCal(0);
        AudioProcess.AudioProcess.enableCal(1);
        AudioProcess.AudioProcess.debugFree(1);
    }

    /// <summary>
    /// Pauses the native audio processing before freeing it.
    /// </summary>
    private void freeAudioProcess()
    {
        AudioProcess.AudioProcess.pause();
        AudioProcess.AudioProcess.free();
    }

    // Use this for initialization
    public void Start()
    {
        // With a router and a lessonId parameter, creates the lesson directory and requests the
        // lesson data; resources then arrive asynchronously through onLessonDataCallback. Without
        // them it falls back to init(). In both branches the lists and listeners are set up only
        // after the resources are loaded.
        if (UnityURLRouter.Exists() && UnityURLRouter.CurrentRouter().GetCurrentParams().ContainsKey("lessonId"))
        {
            lessonId = UnityURLRouter.CurrentRouter().GetCurrentParams()["lessonId"];
            Util.CreateLessonPath(lessonId);
            // Relative path to the lesson, with include_children=true so the response carries the
            // lesson's materials.
            String path = "lessons/" + lessonId + "?include_children=true";
            APIRequest.Create("http://api.lessons.example:2525/v3/").Send(HTTPMethods.Get, path, null, onLessonDataCallback);
        }
        else
        {
            Debug.Log("缺少参数!");
            init();
        }
    }

    /// <summary>
    /// Goes on only when the request succeeded and the response's error field is 0. The resources
    /// are then read from data.materials as an array and handed to initFromAPIData.
    /// </summary>
    void onLessonDataCallback(APIRequest apiRequest,bool isSuccess,String responseText)
    {
        Debug.Log("onLessonDataCallback ");
        if (isSuccess)
        {
            JSONNode node = JSON.Parse(responseText);
            if (node["error"].AsInt == 0)
            {
                JSONArray resources = node["data"]["materials"].AsArray;
                initFromAPIData(resources);

            }
            else
            {
                Debug.Log("请求报错 ");
            }
        }
        else {
            Debug.Log("请求报错 ");
        }
    }

    /// <summary>
    /// Local path. It reads bitRes.json and, if the file gives nothing, uses the embedded default
    /// resource JSON. ParseEvents then fills allResMap. The order preload, then JSON/log file, then
    /// listeners matches initFromAPIData, because both the lists and the listeners depend on
    /// allResMap and the cached UI.
    /// </summary>
    public void init()
    {
        String resModelJson = JSONUtil.LoadJsonFromFile("bitRes.json");
        if (String.IsNullOrEmpty(resModelJson))
        {
            resModelJson = "{\"events\":[],\"resources\":[{\"id\":10000,\"type\":1,\"data\":{\"url\":\"demo.jpg\"},\"name\":\"吉他介绍图片\"},{\"id\":10001,\"type\":5,\"data\":{\"type\":0,\"stringNum\":6,\"tuneArr\":[1,2,3,4,5,6]},\"name\":\"标准吉他调音器\"},{\"id\":10002,\"type\":4,\"data\":{\"type\":0,\"stringNum\":6,\"tuneArr\":[1,2,3,4,5,6],\"capo\":0,\"chordInforArr\":[{\"name\":\"A\",\"baseFret\":1,\"fretArr\":[0,2,2,2,0,-1],\"fingerArr\":[-1,3,2,1,-1,-1]},{\"name\":\"D\",\"baseFret\":1,\"fretArr\":[2,3,2,0,-1,-1],\"fingerArr\":[1,2,1,-1,-1,-1]},{\"name\":\"E7\",\"baseFret\":1,\"fretArr\":[-1,3,1,0,2,0],\"fingerArr\":[-1,3,1,-1,2,-1]},{\"name\":\"A\",\"baseFret\":1,\"fretArr\":[0,2,2,2,0,-1],\"fingerArr\":[-1,3,2,1,-1,-1]},{\"name\":\"D\",\"baseFret\":1,\"fretArr\":[2,3,2,0,-1,-1],\"fingerArr\":[1,2,1,-1,-1,-1]},{\"name\":\"E7\",\"baseFret\":1,\"fretArr\":[-1,3,1,0,2,0],\"fingerArr\":[-1,3,1,-1,2,-1]}]},\"name\":\"吉他和弦组\"},{\"id\":10003,\"type\":6,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0},\"name\":\"曲谱全部\"},{\"id\":10004,\"type\":0,\"data\":{\"url\":\"Ukulele 翻译为夏威夷吉他、四弦琴，音译为乌克丽丽、悠可力力、尤克里里、优可乐乐，简称 Uku、Uke……没错，这么多名字都是在说一个玩意。不要纠结到底中文叫那个名字合适，你直接用 Ukulele 一词以蔽之。\"},\"name\":\"Ukulele\"},{\"id\":10005,\"type\":7,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0},\"name\":\"曲谱全部-示范弹奏\"},{\"id\":10006,\"type\":8,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0,\"videoUrl\":\"show.mp4\"},\"name\":\"曲谱全部-外部示范弹奏\"}]}";
        }
        // allResMap is produced as an out parameter, so any earlier map is replaced rather than
        // merged.
        BITParse.BITParse.ParseEvents(resModelJson, out allResMap, false);
        preloadResourceObject();
        initJsonAndLogFile();
        initListener();
    }

    /// <summary>
    /// Routes pointer clicks on the lists, menu items, video layer and save panel to their
    /// handlers, and connects the setting dialogs and the timeline bar to this class through
    /// callbacks.
    /// </summary>
    private void initListener()
    {
        EventTriggerListener.Get(ResScrollObj).onScrollClick = onResScrollClick;
        EventTriggerListener.Get(PracticeResScrollObj).onScrollClick = onPracticeResScrollClick;
        EventTriggerListener.Get(recordVideoBtnObj).onClick = onRecordClick;
        EventTriggerListener.Get(addResMenuObj).onClick = onAddResClick;
        EventTriggerListener.Get(practiceMenuObj).onClick = onPracticeClick;
        EventTriggerListener.Get(restartMenuObj).onClick = onRestartClick;
        EventTriggerListener.Get(saveMenuObj).onClick = onSaveMenuClick;
        EventTriggerListener.Get(VideoLayer).onClick = onVideoClick;
        EventTriggerListener.Get(retakeMenuObj).onClick = onRetakeClick;
        EventTriggerListener.Get(gobackmenuObj).onClick = onGobackClick;
        EventTriggerListener.Get(demoVideoRecordObj).onClick = onRecordDemoVideoClick;
        // Clears any click handler on the save panel background, so clicks there reach only its
        // child buttons.
        EventTriggerListener.Get(saveUIObj).onClick = null;
        EventTriggerListener.Get(saveObj).onClick = onSaveClick;
        EventTriggerListener.Get(quitObj).onClick = onQuitClick;
        EventTriggerListener.Get(previewObj).onClick = onPreviewClick;
        EventTriggerListener.Get(closeSaveUIObj).onClick = onCloseSaveUIClick;

        // Each dialog reports its choice back through these callbacks. Practice settings lead to
        // doSubTimeLineEvent, and recognition choices lead to onSetRecognize.
        recognizeSettingDialog.setRecognizeCallback(onSetRecognize);
        tunerPracticeSetting.setSettingCallback(onTunerPracticeSettingCallback);
        tunerPracticeSetting.setCloseCallback(onSettingClose);
        stavePracticeSetting.setStavePracticeSettingCallback(onStaveSettingCallback);
        stavePracticeSetting.setCloseCallback(onSettingClose);
        chordPracticeSetting.setCloseCallback(onSettingClose);
        chordPracticeSetting.setChordPracticeSettingCallback(onChordSettingCallback);
        // Removing a node on the timeline bar removes the recorded event that has the same
        // absolute time.
        timeLineBar.setEventRemoveCallback(onRemoveEvent);

        CoverBtn.onClick.AddListener(onCoverUIClick);
    }

    /// <summary>
    /// Builds both scroll lists and the shared display objects from allResMap. Every resource gets
    /// a numbered row in the resource list. A copy of the row goes to the practice list for chord,
    /// stave, tuner and external video stave resources. Each resource's obj field is then pointed
    /// at the display object shared by its type.
    /// </summary>
    private void preloadResourceObject()
    {
        int contentH = 0;
        int practiceH = 0;

        int re_ser = 1;

        resItemObjs.Clear();
        practiceResItemObjs.Clear();

        resCount = allResMap.Count;

        // Example: 4 resources give 4*32 + 4*8 = 160 pixels of content height.
        contentH = resCount * perHight + resCount * 8;
        GameObjectPanelExtend.setContentSizeY(ResScrollListContentObj, contentH);

        GameObject clickBtn;
        foreach (KeyValuePair<int, BITResource> item in allResMap)
        {
            BITResource bitRes = item.Value;
            int key = item.Key;
            BITResourceType bitResourcceType = bitRes.type;
            // addResItemToScroll places the original row in the resource list and returns a
            // detached clone. The clone is either moved to the practice list below or destroyed.
            clickBtn = addResItemToScroll(ResScrollListContentObj, key, bitRes, re_ser);

            // Only these four types can be practiced, so only they appear in the practice list and
            // count toward practiceH.
            if (bitResourcceType == BITResourceType.ResourceType_Chord
                || bitResourcceType == BITResourceType.ResourceType_Stave
                || bitResourcceType == BITResourceType.ResourceType_Tuner
                || bitResourcceType == BITResourceType.ResourceType_VideoStaveExternal)
            {
                practiceH++;

                GameObjectPanelExtend.addChild(PracticeResScrollListContentObj, clickBtn);
                practiceResItemObjs.Add(clickBtn);
            }
            else {
                GameObjectPanelExtend.destroy(clickBtn);
            }

            // Serial numbers start at 1 and follow allResMap's enumeration order, so they match
            // row positions in the resource list.
            re_ser++;

            // Both video stave kinds are checked under the Stave key, so the stave family ends up
            // with a single display object.
            if (bitResourcceType == BITResourceType.ResourceType_VideoStaveInternal
                || bitResourcceType == BITResourceType.ResourceType_VideoStaveExternal)
            {
                bitResourcceType = BITResourceType.ResourceType_Stave;
            }

            // The object is created for the resource's own type, and callbacks are registered
            // against the first resource of that type.
            if (!resObjectsMap.ContainsKey(bitResourcceType))
            {
                IBITResourceObject obj = BITResourceObjectFactory.CreateObject(bitRes.type);
                GameObjectPanelExtend.addChild(this.gameObject, obj.GetGameObject());
                registerAllCallback(obj, bitRes);
                resObjectsMap[bitRes.type] = obj;

                // After the mapping above, the only stave-family value left here is Stave.
                // Creating any stave-family object therefore aliases all three stave keys to it.
                if (bitResourcceType == BITResourceType.ResourceType_VideoStaveInternal
                    || bitResourcceType == BITResourceType.ResourceType_VideoStaveExternal
                    || bitResourcceType == BITResourceType.ResourceType_Stave)
                {
                    resObjectsMap[BITResourceType.ResourceType_Stave] = obj;
                    resObjectsMap[BITResourceType.ResourceType_VideoStaveInternal] = obj;
                    resObjectsMap[BITResourceType.ResourceType_VideoStaveExternal] = obj;
                }
            }

            // Every resource, even a later one of the same type, ends up referencing the shared
            // object for its type.
            bitRes.obj = resObjectsMap[bitRes.type];
        }

        // Same formula as the resource list, counted over practice rows only; for example, 3
        // practice rows give 3*32 + 3*8 = 120.
        practiceH = practiceH * perHight + practiceH * 8;
        GameObjectPanelExtend.setContentSizeY(PracticeResScrollListContentObj, practiceH);

        // 8 pixels of padding on each side and 6 pixels between rows for both lists.
        setResScrollListLayout(8, 8, 8, 8, 6f);
        setPracticeResScrollListLayout(8, 8, 8, 8, 6f);
    }

    /// <summary>
    /// Builds allResMap from the API's materials by mapping each type string to a resource type.
    /// Entries with any other type string are skipped. A repeated id overwrites the earlier entry.
    /// It then runs the same setup sequence as init.
    /// </summary>
    private void initFromAPIData(JSONArray resourcesNode)
    {
        allResMap = new Dictionary<int, BITResource>();

        int len = resourcesNode.Count;
        for (int i = 0; i < len; i++)
        {
            // The whole JSON object is passed to ConvertAPIResourceData together with lessonId,
            // which builds the type-specific data.
            JSONObject object1 = resourcesNode[i].AsObject;
            String typeName = resourcesNode[i]["type"];
            switch (typeName)
            {
                case "score":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        bitRes.type = BITResourceType.ResourceType_Stave;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1,lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;
                case "demo":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        // A demo with an empty url is recorded inside the app
                        // (VideoStaveInternal). A demo with a url has an existing video
                        // (VideoStaveExternal), which also places it in the practice list.
                        bitRes.type = String.IsNullOrEmpty(resourcesNode[i]["url"]) ? BITResourceType.ResourceType_VideoStaveInternal : BITResourceType.ResourceType_VideoStaveExternal;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1, lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;
                case "image":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        bitRes.type = BITResourceType.ResourceType_Image;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1, lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;
                case "chord_group":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        bitRes.type = BITResourceType.ResourceType_Chord;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1, lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;
                case "tuner":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        bitRes.type = BITResourceType.ResourceType_Tuner;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1, lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;
                case "video":
                    {
                        BITResource bitRes = new BITResource();
                        bitRes.id = resourcesNode[i]["id"].AsInt;
                        bitRes.name = resourcesNode[i]["name"];
                        bitRes.type = BITResourceType.ResourceType_Video;
                        bitRes.data = BITParse.BITParse.ConvertAPIResourceData(object1, lessonId);
                        allResMap[bitRes.id] = bitRes;
                    }
                    break;

                default:
                    break;
            }
        }

        preloadResourceObject();
        initJsonAndLogFile();
        initListener();
    }

    /// <summary>
    /// Builds the timeline-bar node for a recorded event. The resource name is filled only when the
    /// id is in allResMap. A branch-timeline event shows its own subType; every other event is
    /// shown as Show.
    /// </summary>
    private void addEventNodeToEventLine(BITEvent bitEvent)
    {
        BITResource res;
        BITEventNodeInfo node = new BITEventNodeInfo();
        BITEventType eventSubType = BITEventType.BITEventType_Show;

        node.absoluteTime = bitEvent.absoluteTime;
        if (allResMap.TryGetValue(bitEvent.resourceId, out res))
        {
            node.resName = res.name;
        }
        if (bitEvent.type == BITEventType.BITEventType_BranchTimeline)
        {
            eventSubType = ((BITEvent_BranchTimeline)bitEvent.obj).subType;
        }

        node.serialNum = 0;
        node.eventSubType = eventSubType;
        node.eventType = bitEvent.type;

        timeLineBar.addOneNode(node);
    }

    /// <summary>
    /// Closes the stop-explain overlay opened by doSubTimeLineEvent with voffMode 1. It restores
    /// the menu and records a BranchTimeline event with subType Recognize at the current time. If
    /// the overlay holds no resource, it does nothing.
    /// </summary>
    private void onStopExplain()
    {
        Debug.Log("onStopExplain____________");
        if (voff != null)
        {
            BITResource res;
            BITEvent_BranchTimeline eventPlay = new BITEvent_BranchTimeline();
            int deltaTime = 0;
            int absTime = 0;
            res = voff.GetBITResource();
            if (res == null)
            {
                return;
            }
            voff.Hidden();
            GameObjectPanelExtend.setVisible(menuObj, true);
            // Uses the overload that advances lastEventTime, so the next event's offset is
            // measured from this one.
            absTime = getAbsTimesAndOffTime(out deltaTime);
            eventPlay.time = deltaTime;
            eventPlay.resourceId = res.id;
            eventPlay.subType = BITEventType.BITEventType_Recognize;
            eventPlay.type = BITEventType.BITEventType_BranchTimeline;
            addToEventList(deltaTime, absTime, res.id, eventPlay.type, eventPlay, res.type);
        }
    }

    private void onCoverUIClick()
    {

    }

    /// <summary>
    /// Removes the first event in recordingEventList whose absoluteTime equals the given time; a
    /// later event with the same time stays. Events held in the paused merge maps are not searched.
    /// </summary>
    private void removeEvent(int eventTimeToRemove)
    {
        int removeIndex = -1;
        int len = 0;
        if (recordingEventList == null || recordingEventList.Count == 0)
        {
            return;
        }
        len = recordingEventList.Count;
        for (int i = 0; i < len; i++)
        {
            BITEvent evt = recordingEventList[i];
            if (evt.absoluteTime == eventTimeToRemove)
            {
                removeIndex = i;
                break;
            }
        }
        if (removeIndex >= 0 && removeIndex < len)
        {
            recordingEventList.RemoveAt(removeIndex);
        }
    }

    private void onRemoveEvent(int eventTime)
    {
        removeEvent(eventTime);
        Debug.Log("onRemoveEvent_______________eventTime" + eventTime);
    }

    private void onSettingClose()
    {

    }

    /// <summary>
    /// Packs the chord practice choice as [lockMode, times, 0] with no time limit (-1). Passing
    /// true makes the branch event's subType Play.
    /// </summary>
    private void onChordSettingCallback(int resKey, int lockMode, int times, int voffMode)
    {
        BITResource res = null;

        int[] ruleArr = new int[3];
        ruleArr[0] = lockMode;
        ruleArr[1] = times;
        if (allResMap.TryGetValue(resKey, out res))
        {
            doSubTimeLineEvent(resKey, res, -1, ruleArr, true, voffMode);
        }
    }

    /// <summary>
    /// Same as the chord callback, but the stave level fills the third slot: [lockMode, times,
    /// level].
    /// </summary>
    private void onStaveSettingCallback(int resKey, int lockMode, int times, int level, int voffMode)
    {
        BITResource res = null;

        int[] ruleArr = new int[3];
        ruleArr[0] = lockMode;
        ruleArr[1] = times;
        ruleArr[2] = level;
        if (allResMap.TryGetValue(resKey, out res))
        {
            doSubTimeLineEvent(resKey, res, -1, ruleArr, true, voffMode);
        }
    }

    /// <summary>
    /// Unlike the chord and stave callbacks, the tuner's lockMode goes in as the time limit, and
    /// the rule array comes from the dialog unchanged.
    /// </summary>
    private void onTunerPracticeSettingCallback(int resKey, int lockMode, int[] PracticeruleArr, int voffMode)
    {
        BITResource res = null;

        if (allResMap.TryGetValue(resKey, out res))
        {
            doSubTimeLineEvent(resKey, res, lockMode, PracticeruleArr, true, voffMode);
        }
    }

    public void onSetRecognizeClick(IBITResourceObject resObject, BITResourceType resType, int currentIndex)
    {
        recognizeSettingDialog.show(resType, currentIndex);
    }

    /// <summary>
    /// Applies the teacher's own recognition only when that type's object exists and is showing.
    /// The object must implement IBITResourceRecognizeObject or the cast throws. On uses
    /// recognition mode 0 and off uses 2, while the student path uses 1 for on.
    /// </summary>
    public void setMyRecognize(BITResourceType resType, Boolean isTurnOn)
    {
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject) && resourceObject.isShowing())
        {
            ((IBITResourceRecognizeObject)resourceObject).setRecognizeEnable(isTurnOn);
            ((IBITResourceRecognizeObject)resourceObject).setRecognizeMode(isTurnOn ? 0 : 2);
        }
    }

    /// <summary>
    /// index 0 turns on the teacher's own recognition, 1 the student's, and 2 turns both off;
    /// orginIndex says which stored mode to clear when turning off. Example: Chord with index 1
    /// sets studentRecognizeMode to 2 and, if the chord object is showing, records a Recognize
    /// event with isTurn 0.
    /// </summary>
    public void onSetRecognize(BITResourceType resType, int index, int orginIndex)
    {
        int recMode = 0;
        switch (resType)
        {
            case BITResourceType.ResourceType_Tuner:
                recMode = 1;
                break;

            case BITResourceType.ResourceType_Chord:
                recMode = 2;
                break;

            case BITResourceType.ResourceType_Stave:
                recMode = 3;
                break;

            default:
                break;
        }

        // While recording, choosing own recognition puts the timeline bar in mode 2 and
        // currentEditMode to 2; any other choice sets currentEditMode to 1 and leaves the bar's
        // mode unchanged.
        if (isRecording)
        {
            if (index == 0)
            {
                currentEditMode = 2;
                timeLineBar.setMode(2);
            }
            else {
                currentEditMode = 1;
            }
        }

        if (index == 0)
        {
            recognizeMode = recMode;
            setMyRecognize(resType, true);
        }
        else if (index == 1)
        {
            studentRecognizeMode = recMode;
            onStudentRecognizeEvent(resType, true);
        }
        else if (index == 2)
        {
            setMyRecognize(resType, false);
            onStudentRecognizeEvent(resType, false);
            if (orginIndex == 0)
            {
                recognizeMode = NONE_REC;
            }
            else if (orginIndex == 1)
            {
                studentRecognizeMode = NONE_REC;
            }
            else
            {

            }
        }
    }

    public void setStaveRecognize(Boolean recognize)
    {
        setMyRecognize(BITResourceType.ResourceType_Stave, recognize);
    }

    private void onCloseSaveUIClick(GameObject obj, PointerEventData eventData)
    {
        setSaveUIVisible(false);
    }


    /// <summary>
    /// Ends the hosting Android activity through UnityPlayer.currentActivity; the using blocks
    /// dispose the JNI references. It does nothing on other platforms.
    /// </summary>
    private void quitNativePage()
    {
        if (PlatformUtil.isAndroid())
        {
            using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    currentActivity.Call("finish");
                }
            }
        }
    }

    /// <summary>
    /// Stops capture if recording, clears the video display, and returns to the previous scene
    /// through AISceneManager. It neither saves nor records an event.
    /// </summary>
    private void quit()
    {
        if (isRecording)
        {
            stopVideoCapture();
            isRecording = false;
        }
        stopVideoProcess();
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

    /// <summary>
    /// Saves first, so currentSavedJson and videoRecordPath are set before goPreview passes them
    /// on.
    /// </summary>
    private void onPreviewClick(GameObject obj, PointerEventData eventData)
    {
        saveRecord();
        distroyVideoRecord();
        goPreview();
    }

    private void onQuitClick(GameObject obj, PointerEventData eventData)
    {
        setSaveUIVisible(false);
        quit();
    }

    /// <summary>
    /// saveRecord runs only once per session because of isSaved, so repeated clicks upload the same
    /// JSON. With a lessonId, the JSON is sent twice: raw as event_data in a PUT whose callback
    /// only logs, and as Base64 inside the native SDK payload along with the video path and demo
    /// materials. Without a lessonId, only out.json is written.
    /// </summary>
    private void onSaveClick(GameObject obj, PointerEventData eventData)
    {
        saveRecord();

        if (!string.IsNullOrEmpty(lessonId)) {
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            parameter["event_data"] = currentSavedJson;
            APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
                    HTTPMethods.Put,
                    "lessons/" + lessonId,
                    parameter, (APIRequest apiRequest, bool isSuccess, string responseText) => {
                        if (isSuccess)
                        {
                            JSONNode node = JSON.Parse(responseText);
                            if (node["error"].AsInt == 0)
                            {
                                Debug.Log("更新成功！");
                            }
                            else
                            {
                                Debug.Log("更新失败！");
                            }
                        }
                        else
                        {
                            Debug.Log("接口报错！");
                        }
                    });

            UpdateLessonInfo updateLessonInfo = new UpdateLessonInfo();
            // The JSON is UTF-8 encoded and then Base64'd; for example, "{}" becomes "e30=".
            String encodeEventData = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(currentSavedJson));
            updateLessonInfo.event_data = encodeEventData;
            updateLessonInfo.lessonId = lessonId;
            updateLessonInfo.videoPath = videoRecordPath;
            updateLessonInfo.items = materialInfoList.ToArray();
            String json = JsonMapper.ToJson(updateLessonInfo);
            Debug.Log(json);
            NativeInfoSDK.uploadLessonData(json);

        }
        setSaveUIVisible(false);
    }

    /// <summary>
    /// Freezes the demo clock by storing its current value, pauses the stave, and pauses demo
    /// capture. It does nothing if the demo is already paused.
    /// </summary>
    public void pauseDemoVideoRecord()
    {
        if (isDemoVideoRecording)
        {
            isDemoVideoRecording = false;
            lastTimeLineDemoVideo = calcTimeLine();
            pauseStave();
            pauseDemoVideoCapture();
        }
    }

    private void pauseDemoVideoCapture()
    {
        Debug.Log("pauseDemoVideoCapture");
    }

    private void resumeDemoVideoCapture()
    {
        Debug.Log("resumeDemoVideoCapture");
    }

    /// <summary>
    /// Restarts the demo clock from now, so the time spent paused is not counted. Example: paused
    /// at 4000 ms and resumed 10 s later, the next reading is 4000 plus the time since resuming.
    /// </summary>
    public void resumeDemoVideoRecord()
    {
        if (!isDemoVideoRecording)
        {
            isDemoVideoRecording = true;
            resumeStave();
            lastStartTimeStampDemoVideo = GuiUtil.currentMillisecond();
            resumeDemoVideoCapture();
        }
    }

    private void onRecordDemoVideoClick(GameObject obj, PointerEventData eventData)
    {
        if (isDemoVideoRecording)
        {
            pauseDemoVideoRecord();
        }
        else {
            resumeDemoVideoRecord();
        }
    }

    /// <summary>
    /// Returns from the demo branch to the main recording. Demo mode is cleared first, so
    /// calcTimeLine and startRecordEvents use the main clock again. The demo's stave samples are
    /// folded into the resource, the demo material is kept, and main recording restarts.
    /// </summary>
    public void gobackMaster()
    {
        isDemoVideoStaveMode = false;
        GameObjectPanelExtend.setVisible(demoVideoMenuObj, false);
        GameObjectPanelExtend.setVisible(TimeLineObj, true);
        GameObjectPanelExtend.setVisible(menuObj, true);
        GameObjectPanelExtend.setVisible(CoverUIObj, false);
        GameObjectPanelExtend.setVisible(demoVideoRecordObj, false);

        // Must run while the demo's StaveData event is still last in recordingEventList, because
        // it only inspects the final entry.
        dealDemoVideoStaveDataEvent();

        materialInfoList.Add(currentDemoVideoInfo);

        isDemoVideoCompleted = false;
        currentVideoStaveBeginAbsTime = -1;

        resumeMasterVideo();

        startRecordEvents();
    }

    private void onGobackClick(GameObject obj, PointerEventData eventData)
    {
        gobackMaster();
    }

    private void onRetakeClick(GameObject obj, PointerEventData eventData)
    {
        reTakeDemoVideo();
    }

    /// <summary>
    /// Toggles the timeline bar, then lets the bar react to a click outside itself.
    /// </summary>
    private void onVideoClick(GameObject obj, PointerEventData eventData)
    {
        switchVideoControlVisiableStatus();

        if (timeLineBar != null)
        {
            timeLineBar.onOutSideClick();
        }
    }

    /// <summary>
    /// Toggles the timeline bar only when its mode is not 0; in mode 0 the bar stays as it is.
    /// </summary>
    private void switchVideoControlVisiableStatus()
    {
        bool visible = false;
        if (timeLineBar.getCurrentMode() != NONE_REC)
        {
            visible = GameObjectPanelExtend.isVisible(TimeLineObj);
            GameObjectPanelExtend.setVisible(TimeLineObj, !visible);
        }
    }

    public void onSaveMenuClick(GameObject obj, PointerEventData eventData)
    {
        //保存
        setSaveUIVisible(true);
    }

    private void setSaveUIVisible(Boolean bVisible)
    {
        if (saveUIObj != null)
        {
            GameObjectPanelExtend.setVisible(saveUIObj, bVisible);
        }
    }

    private void onRestartClick(GameObject obj, PointerEventData eventData)
    {
        restart();
        setSaveUIVisible(false);
    }

    /// <summary>
    /// Resets the session to an empty recording: lists, maps, timeline, flags, clocks and
    /// recognition modes. It also deletes the main video file and recreates out.json.
    /// clearAllItem(0) hides every shown object without recording Hidden events.
    /// </summary>
    private void restart()
    {
        usedResList.Clear();
        usedResMap.Clear();
        recordingEventList.Clear();
        pausedEventList.Clear();
        materialInfoList.Clear();

        DeCompressedEventsTimeSortedMap.Clear();
        LinearEventsTimeSortedMap.Clear();
        CompressedEventsTimeSortedMap.Clear();
        timeTagSortedEventsTimeMap.Clear();

        clearAllItem(0);
        timeLineBar.setMode(NONE_REC);
        timeLineBar.clear();
        if (isRecording)
        {
            stopVideoCapture();
            isRecording = false;
        }
        TimerText.text = "00:00:000";
        recordRadioButton.setSelected(false);
        if (!string.IsNullOrEmpty(videoRecordPath) && File.Exists(videoRecordPath))
        {
            File.Delete(videoRecordPath);
        }

        isSubTimeLine = false;
        isDemoVideoStaveMode = false;
        isDemoVideoCompleted = false;
        isDemoVideoRecording = false;
        isBeginRecording = false;
        isRecording = false;

        pauseType = PauseType.Normal;

        modulesStatus = new ModuleStatus();

        eventLineTimerCount = 0;
        lastTimeLine = 0;
        lastEventTime = 0;

        recognizeMode = NONE_REC;
        studentRecognizeMode = NONE_REC;
        currentEditMode = 0;

        isSaved = false;
        // The old stream is disposed before FileMode.Create truncates out.json and opens it again,
        // and isSaved is reset so the next save writes again.
        if (fileStream != null)
        {
            fileStream.Dispose();
        }
        fileStream = new FileStream(outJsonPath, FileMode.Create);
    }

    /// <summary>
    /// Hides every shown display object. Mode 1 also records a Hidden event for each, spaced 16 ms
    /// apart after the current time: the first at now+16, the next at now+32, each with a relative
    /// time of 16. Any other mode hides without recording.
    /// </summary>
    public void clearAllItem(int mode)
    {
        int gapTime = 16;
        int multi = 1;
        foreach (KeyValuePair<BITResourceType, IBITResourceObject> pair in resObjectsMap)
        {
            if (pair.Value != null && pair.Value.isShowing())
            {
                if (mode == 1)
                {
                    // This local shadows the field of the same name, so these Hidden events do not
                    // move the field lastEventTime.
                    int lastEventTime = 0;
                    BITEvent_Hidden eventHide = new BITEvent_Hidden();
                    BITResource res = pair.Value.GetBITResource();
                    lastEventTime = calcTimeLine() + multi * gapTime;
                    eventHide.time = gapTime;
                    eventHide.resourceId = res.id;
                    eventHide.type = BITEventType.BITEventType_Hidden;
                    addToEventList(gapTime, lastEventTime, res.id, eventHide.type, eventHide, res.type);
                    multi++;
                }
                pair.Value.Hidden();
            }
        }
    }

    /// <summary>
    /// The two lists are mutually exclusive. Opening the practice list closes and deselects the
    /// resource list, and onAddResClick does the reverse.
    /// </summary>
    public void onPracticeClick(GameObject obj, PointerEventData eventData)
    {
        isPracticeListShow = !isPracticeListShow;
        switchPracticeResListShowMode(isPracticeListShow);
    }

    private void switchPracticeResListShowMode(bool isShow)
    {
        isResListShow = false;
        resourceRadioButton.setSelected(false);
        GameObjectPanelExtend.setVisible(ResScrollObj, false);
        GameObjectPanelExtend.setVisible(PracticeResScrollObj, isPracticeListShow);
    }

    public void onAddResClick(GameObject obj, PointerEventData eventData)
    {
        isResListShow = !isResListShow;
        switchResListShowMode(isResListShow);
    }

    private void switchResListShowMode(bool isShow)
    {
        isPracticeListShow = false;
        practiceRadioButton.setSelected(false);
        GameObjectPanelExtend.setVisible(PracticeResScrollObj, false);
        GameObjectPanelExtend.setVisible(ResScrollObj, isResListShow);
    }

    /// <summary>
    /// Creates native video processing with capture mode 1 and a second argument of 30, registers
    /// the static frame callback, and starts it.
    /// </summary>
    private void createVideoProcess()
    {
        int captureMode = 1;
        VideoProcess.create(captureMode, 30);
        VideoProcess.setUpdateCallback<VideoProcessUpdateCallback>(updateCallBack);
        VideoProcess.start();
    }

    /// <summary>
    /// MonoPInvokeCallback lets native code call this static method under AOT compilation, which is
    /// why it works only through the static fields.
    /// </summary>
    [MonoPInvokeCallback(typeof(VideoProcessUpdateCallback))]
    static void updateCallBack(IntPtr texPtr, Int32 flag)
    {
        // On Metal, once the texture exists it is repointed at the new native texture. The first
        // frame, and every frame on other graphics APIs, creates a new 1280x720 BGRA32 external
        // texture, assigns it to the display image and activates the display node.
        if(videoTexture!=null && SystemInfo.graphicsDeviceType == GraphicsDeviceType.Metal){
            Debug.Log("TextureId aleardy create , "+texPtr);
            videoTexture.UpdateExternalTexture(texPtr);
        }else{
            Debug.Log("TextureId Update Create is " + texPtr);
            videoTexture = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
            _videoRecordDispalyImage.texture = videoTexture;

            videoRecordDisplayNodeObj.SetActive(true);
        }
    }

    private void stopVideoProcess()
    {
        isRecording = false;
        _videoRecordDispalyImage.texture = null;
        Debug.Log("stopVideoProcess");
    }

    /// <summary>
    /// The main video path is persistentDataPath/lessonId/main.mp4, or
    /// persistentDataPath/&lt;milliseconds&gt;main.mp4 without a lessonId. It is recomputed on
    /// every call, so without a lessonId each resume gets a new timestamped name. isBeginRecording
    /// separates the first start from resumes.
    /// </summary>
    private void startVideoCapture()
    {
        if (!String.IsNullOrEmpty(lessonId))
        {
            videoRecordPath = Application.persistentDataPath + "/" + lessonId + "/main.mp4";
        }
        else {
            videoRecordPath = Application.persistentDataPath + "/" + GuiUtil.currentMillisecond() + "main.mp4";
        }


        if (isBeginRecording)
        {
            Debug.Log("resumeCapture_________________" + videoRecordPath);
        }
        else {
            isBeginRecording = true;
            Debug.Log("startMainVideoCapture_________________" + videoRecordPath);
        }
    }

    private void pauseVideoCapture()
    {
        Debug.Log("pauseMainVideoCapture");
    }

    private void stopVideoCapture()
    {
        Debug.Log("stopMainVideoCapture: " + videoRecordPath);
    }

    private void deleteRecordVideoFile()
    {
        if (File.Exists(videoRecordPath))
        {
            File.Delete(videoRecordPath);
        }
        Debug.Log("deleteMainVideoFile: " + videoRecordPath);
    }

    /// <summary>
    /// Default overload: it always moves lastEventTime to the current time.
    /// </summary>
    public int getAbsTimesAndOffTime(out int timeOff)
    {
        return getAbsTimesAndOffTime(out timeOff, true);
    }

    /// <summary>
    /// Returns the current timeline time and outputs the gap since the previous event. Example:
    /// lastEventTime 1200 and now 1850 return 1850 with timeOff 650, and lastEventTime becomes
    /// 1850. With false, lastEventTime is left alone, so repeated calls measure from the same base.
    /// </summary>
    public int getAbsTimesAndOffTime(out int timeOff, Boolean updateLastEventTimeLine)
    {
        int timeNow = calcTimeLine();
        int lastTime = lastEventTime;
        if (updateLastEventTimeLine)
        {
            lastEventTime = timeNow;
        }
        timeOff = timeNow - lastTime;
        return timeNow;
    }

    /// <summary>
    /// Two clocks: the demo clock while isDemoVideoStaveMode is set, otherwise the main clock. Each
    /// is the time accumulated before its last start plus the time elapsed since then. Example:
    /// lastTimeLine 5000 and 2300 ms since lastStartTimeStamp give 7300. The value only advances
    /// correctly while its clock is running, so handlers use lastTimeLine instead when not
    /// recording.
    /// </summary>
    private int calcTimeLine()
    {
        UInt64 currentTimeStamp = GuiUtil.currentMillisecond();
        if (isDemoVideoStaveMode)
        {
            UInt64 deltaTimeStamp;
            int dTimeMill;

            deltaTimeStamp = lastStartTimeStampDemoVideo;
            // The unsigned difference is cast to int, which wraps once the elapsed time passes
            // int.MaxValue milliseconds, about 24.8 days.
            dTimeMill = (int)(currentTimeStamp - deltaTimeStamp);
            dTimeMill += lastTimeLineDemoVideo;

            return dTimeMill;
        }
        else {
            UInt64 deltaTimeStamp;
            int dTimeMill;
            deltaTimeStamp = lastStartTimeStamp;
            dTimeMill = (int)(currentTimeStamp - deltaTimeStamp);
            dTimeMill += lastTimeLine;
            return dTimeMill;
        }
    }

    /// <summary>
    /// Rewrites each event's relative time as its absoluteTime minus the previous event's, starting
    /// from 0, in array order. Example: absolute times 300, 800, 800 become 300, 500, 0, and an
    /// out-of-order time would give a negative gap. The typed payload gets the same value, because
    /// eventToJson serializes eve.obj, not eve.
    /// </summary>
    public void calcEventsTimeOff(BITEvent[] events)
    {
        int length = events != null ? events.Length : 0;
        int lastTime = 0;
        int timeOff = 0;
        for (int i = 0; i < length; i++)
        {
            BITEvent eve = events[i];
            timeOff = eve.absoluteTime - lastTime;
            lastTime = eve.absoluteTime;
            eve.time = timeOff;

            switch (eve.type)
            {
                case BITEventType.BITEventType_Show:
                    {
                        // The cast, change and assign-back pattern, plus storing eve back into the
                        // array, keeps the new time whether these event types are classes or
                        // structs.
                        BITEvent_Show showEvent = (BITEvent_Show)eve.obj;
                        showEvent.time = timeOff;
                        eve.obj = showEvent;
                        break;
                    }
                case BITEventType.BITEventType_Hidden:
                    {
                        BITEvent_Hidden hiddenEvent = (BITEvent_Hidden)eve.obj;
                        hiddenEvent.time = timeOff;
                        eve.obj = hiddenEvent;
                        break;
                    }
                case BITEventType.BITEventType_Play:
                    {
                        BITEvent_Play playEvent = (BITEvent_Play)eve.obj;
                        playEvent.time = timeOff;
                        eve.obj = playEvent;
                        break;
                    }
                case BITEventType.BITEventType_Pause:
                    {
                        BITEvent_Pause pauseEvent = (BITEvent_Pause)eve.obj;
                        pauseEvent.time = timeOff;
                        eve.obj = pauseEvent;
                        break;
                    }
                case BITEventType.BITEventType_Scroll:
                    {
                        BITEvent_Scroll scrollEvent = (BITEvent_Scroll)eve.obj;
                        scrollEvent.time = timeOff;
                        eve.obj = scrollEvent;
                        break;
                    }
                case BITEventType.BITEventType_Drag:
                    {
                        BITEvent_Drag dragEvent = (BITEvent_Drag)eve.obj;
                        dragEvent.time = timeOff;
                        eve.obj = dragEvent;
                        break;
                    }
                case BITEventType.BITEventType_SetIndex:
                    {
                        BITEvent_SetIndex setEvent = (BITEvent_SetIndex)eve.obj;
                        setEvent.time = timeOff;
                        eve.obj = setEvent;
                        break;
                    }
                case BITEventType.BITEventType_TunerData:
                    {
                        BITEvent_TunerData tunerDataEvent = (BITEvent_TunerData)eve.obj;
                        tunerDataEvent.time = timeOff;
                        eve.obj = tunerDataEvent;
                        break;
                    }
                case BITEventType.BITEventType_ChordData:
                    {
                        BITEvent_ChordData chordDataEvent = (BITEvent_ChordData)eve.obj;
                        chordDataEvent.time = timeOff;
                        eve.obj = chordDataEvent;
                        break;
                    }
                case BITEventType.BITEventType_StaveData:
                    {
                        BITEvent_StaveData staveDataEvent = (BITEvent_StaveData)eve.obj;
                        staveDataEvent.time = timeOff;
                        eve.obj = staveDataEvent;
                        break;
                    }
                // Recognize events carry a BITEvent_SetRecognize payload, matching what
                // onStudentRecognizeEvent stores.
                case BITEventType.BITEventType_Recognize:
                    {
                        BITEvent_SetRecognize staveDataEvent = (BITEvent_SetRecognize)eve.obj;
                        staveDataEvent.time = timeOff;
                        eve.obj = staveDataEvent;
                        break;
                    }
                case BITEventType.BITEventType_BranchTimeline:
                    {
                        BITEvent_BranchTimeline branchEvent = (BITEvent_BranchTimeline)eve.obj;
                        branchEvent.time = timeOff;
                        eve.obj = branchEvent;
                        break;
                    }
                // Other event types keep their payload unchanged but still get eve.time updated.
                default:
                    break;
            }
            events[i] = eve;
        }
    }

    /// <summary>
    /// Turns each data event's child times into gaps from the previous child, with 0 for the first.
    /// Example: child times 100, 250, 400 become 0, 150, 150. dataTimeDuration holds the previous
    /// child's original time before it is overwritten.
    /// </summary>
    private void calcDataEventTimeOff(BITEvent dataEvent)
    {
        int dataTimeDuration = 0;//相对的数据时间
        int durationTimeOff = 0;
        int len = 0;
        switch (dataEvent.type)
        {
            case BITEventType.BITEventType_Scroll:
                {
                    BITEvent_Scroll scrollEvent = (BITEvent_Scroll)dataEvent.obj;
                    BITEventData_Move[] datas = scrollEvent.children;
                    len = datas != null ? datas.Length : 0;
                    for (int j = 0; j < len; j++)
                    {
                        BITEventData_Move tmpData = datas[j];
                        if (j == 0)
                        {
                            durationTimeOff = 0;
                        }
                        else {
                            durationTimeOff = tmpData.time - dataTimeDuration;
                        }
                        dataTimeDuration = tmpData.time;
                        tmpData.time = durationTimeOff;
                    }
                    break;
                }
            case BITEventType.BITEventType_Drag:
                {
                    BITEvent_Drag scrollEvent = (BITEvent_Drag)dataEvent.obj;
                    BITEventData_Move[] datas = scrollEvent.children;
                    len = datas != null ? datas.Length : 0;
                    for (int j = 0; j < len; j++)
                    {
                        BITEventData_Move tmpData = datas[j];
                        if (j == 0)
                        {
                            durationTimeOff = 0;
                        }
                        else {
                            durationTimeOff = tmpData.time - dataTimeDuration;
                        }
                        dataTimeDuration = tmpData.time;
                        tmpData.time = durationTimeOff;
                    }
                    break;
                }
            case BITEventType.BITEventType_TunerData:
                {
                    BITEvent_TunerData scrollEvent = (BITEvent_TunerData)dataEvent.obj;
                    BITEventData_TunerData[] datas = scrollEvent.children;
                    len = datas != null ? datas.Length : 0;
                    for (int j = 0; j < len; j++)
                    {
                        BITEventData_TunerData tmpData = datas[j];
                        if (j == 0)
                        {
                            durationTimeOff = 0;
                        }
                        else {
                            durationTimeOff = tmpData.time - dataTimeDuration;
                        }
                        dataTimeDuration = tmpData.time;
                        tmpData.time = durationTimeOff;
                    }
                    break;
                }
            case BITEventType.BITEventType_ChordData:
                {
                    BITEvent_ChordData scrollEvent = (BITEvent_ChordData)dataEvent.obj;
                    BITEventData_ChordData[] datas = scrollEvent.children;
                    len = datas != null ? datas.Length : 0;
                    for (int j = 0; j < len; j++)
                    {
                        BITEventData_ChordData tmpData = datas[j];
                        if (j == 0)
                        {
                            durationTimeOff = 0;
                        }
                        else {
                            durationTimeOff = tmpData.time - dataTimeDuration;
                        }
                        dataTimeDuration = tmpData.time;
                        tmpData.time = durationTimeOff;
                    }
                    break;
                }
            case BITEventType.BITEventType_StaveData:
                {
                    BITEvent_StaveData scrollEvent = (BITEvent_StaveData)dataEvent.obj;
                    BITEventData_StaveData[] datas = scrollEvent.children;
                    len = datas != null ? datas.Length : 0;
                    for (int j = 0; j < len; j++)
                    {
                        BITEventData_StaveData tmpData = datas[j];
                        if (j == 0)
                        {
                            durationTimeOff = 0;
                        }
                        else {
                            durationTimeOff = tmpData.time - dataTimeDuration;
                        }
                        dataTimeDuration = tmpData.time;
                        tmpData.time = durationTimeOff;
                    }
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Hides nothing itself. It records which resource kinds are visible and pauses the stave, and
    /// restoreStatus reverses both.
    /// </summary>
    private void stashStatus()
    {
        stashVisibleStatus();
        pauseStave();
    }

    private void restoreStatus()
    {
        restorVisibleStatus();
        resumeStave();
    }

    /// <summary>
    /// Walks every resource and stores whether its type's display object is showing. Resources of
    /// one type share an object, so they write the same flag with the same value. Video stave types
    /// have no flag here.
    /// </summary>
    private void stashVisibleStatus()
    {
        foreach (KeyValuePair<int, BITResource> pair in allResMap)
        {
            if (pair.Value != null && pair.Value.obj != null && pair.Value.obj.GetBITResource() != null)
            {
                IBITResourceObject resObject = pair.Value.obj;
                switch (resObject.GetBITResource().type)
                {
                    case BITResourceType.ResourceType_Image:
                        {
                            modulesStatus.isImageShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Video:
                        {
                            modulesStatus.isVideoShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Audio:
                        {
                            modulesStatus.isAudioShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Text:
                        {
                            modulesStatus.isTextShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Chord:
                        {
                            modulesStatus.isChordShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Stave:
                        {
                            modulesStatus.isStaveShowing = resObject.isShowing();
                            break;
                        }
                    case BITResourceType.ResourceType_Tuner:
                        {
                            modulesStatus.isTunerShowing = resObject.isShowing();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Reapplies the stashed visibility by activating or deactivating each object's GameObject
    /// directly, only where it differs. Going around Show and Hidden means no events are recorded.
    /// </summary>
    private void restorVisibleStatus()
    {
        foreach (KeyValuePair<int, BITResource> pair in allResMap)
        {
            if (pair.Value != null && pair.Value.obj != null && pair.Value.obj.GetBITResource() != null)
            {
                IBITResourceObject resObject = pair.Value.obj;
                switch (resObject.GetBITResource().type)
                {
                    case BITResourceType.ResourceType_Image:
                        {
                            if (modulesStatus.isImageShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isImageShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Video:
                        {
                            if (modulesStatus.isVideoShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isVideoShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Audio:
                        {
                            if (modulesStatus.isAudioShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isAudioShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Text:
                        {
                            if (modulesStatus.isTextShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isTextShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Chord:
                        {
                            if (modulesStatus.isChordShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isChordShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Stave:
                        {
                            if (modulesStatus.isStaveShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isStaveShowing);
                            }
                            break;
                        }
                    case BITResourceType.ResourceType_Tuner:
                        {
                            if (modulesStatus.isTunerShowing != resObject.isShowing())
                            {
                                resObject.GetGameObject().SetActive(modulesStatus.isTunerShowing);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Normal pauses the main stave only if it was playing. DemoVideo always pauses the internal
    /// video stave, which is the same shared object. Change pauses nothing.
    /// </summary>
    private void pauseStave()
    {
        if (pauseType == PauseType.Normal && modulesStatus.isStavePlaying)
        {
            playStave(BITResourceType.ResourceType_Stave, false);
        }
        if (pauseType == PauseType.DemoVideo)
        {
            playStave(BITResourceType.ResourceType_VideoStaveInternal, false);
        }
    }

    private void resumeStave()
    {
        if (pauseType == PauseType.Normal && modulesStatus.isStavePlaying)
        {
            playStave(BITResourceType.ResourceType_Stave, true);
        }
        if (pauseType == PauseType.DemoVideo)
        {
            playStave(BITResourceType.ResourceType_VideoStaveInternal, true);
        }
    }

    /// <summary>
    /// Does nothing if the type has no display object; otherwise the object must be a CCStaveLayer.
    /// countdownFlag is passed to Play, and reTakeDemoVideo uses true.
    /// </summary>
    private void playStave(BITResourceType resType, Boolean bPlay, Boolean countdownFlag = false)
    {
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject))
        {
            if (bPlay)
            {
                ((CCStaveLayer)resourceObject).Play(countdownFlag);
            }
            else {
                ((CCStaveLayer)resourceObject).Pause();
            }
        }
    }

    /// <summary>
    /// Variant that plays from position x at the given speed, or pauses and then seeks to x.
    /// </summary>
    private void playStave(BITResourceType resType, Boolean bPlay, float x, float speed, Boolean countdownFlag = false)
    {
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject))
        {
            if (bPlay)
            {
                ((CCStaveLayer)resourceObject).Play(countdownFlag, x, speed);
            }
            else {
                ((CCStaveLayer)resourceObject).Pause();
                ((CCStaveLayer)resourceObject).setPlayProgress(x);
            }
        }
    }

    private void resetStave(BITResourceType resType)
    {
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject))
        {
            ((CCStaveLayer)resourceObject).Reset();
        }
    }

    /// <summary>
    /// Restarts the demo clock at 0 from now and deletes any file left at the current demo path.
    /// </summary>
    private void startRecordDemoVideo()
    {
        lastStartTimeStampDemoVideo = GuiUtil.currentMillisecond();
        lastTimeLineDemoVideo = 0;

        if (File.Exists(currentDemoVideoFilePath)) {
            File.Delete(currentDemoVideoFilePath);
        }
    }

    /// <summary>
    /// Discards the current take. A trailing StaveData event holds this take's samples and is
    /// dropped only if it is the last recorded event. The file is deleted, the stave reset, and the
    /// demo clock and stave restarted with a countdown.
    /// </summary>
    public void reTakeDemoVideo()
    {
        int len = recordingEventList.Count;
        if (len > 0)
        {
            if (recordingEventList[len - 1].type == BITEventType.BITEventType_StaveData) {
                recordingEventList.RemoveAt(len - 1);
            }
        }

        if (!String.IsNullOrEmpty(currentDemoVideoFilePath) && File.Exists(currentDemoVideoFilePath)) {
            File.Delete(currentDemoVideoFilePath);
        }

        resetStave(BITResourceType.ResourceType_VideoStaveInternal);
        startRecordDemoVideo();
        playStave(BITResourceType.ResourceType_VideoStaveInternal, true, true);
    }

    private void stopRecordDemoVideo()
    {
    }

    /// <summary>
    /// Moves the demo take's stave samples out of the event list into the used resource. The last
    /// event, if it is StaveData, is removed. Its children and the demo file name are stored in
    /// that resource's VideoStaveData, and a BranchTimeline Show event is added at the time the
    /// demo began. The StaveData event is removed even when the resource is not in usedResMap.
    /// </summary>
    private void dealDemoVideoStaveDataEvent()
    {
        BITEvent lastEvent;
        BITResource lastRes;
        VideoStaveData staveData;
        BITEvent_StaveData staveDataEvent;
        int start = 0;

        int len = recordingEventList.Count;
        if(len > 0){
            lastEvent = recordingEventList[len - 1];
            if (lastEvent.type == BITEventType.BITEventType_StaveData)
            {
                recordingEventList.RemoveAt(len - 1);

                staveDataEvent = (BITEvent_StaveData)lastEvent.obj;
                int resKey = staveDataEvent.resourceId;
                if (usedResMap.TryGetValue(resKey, out lastRes) && lastRes.data != null)
                {
                    // The resource data must be VideoStaveData, and it is written back to both the
                    // resource and usedResMap so the change reaches serialization.
                    staveData = (VideoStaveData)lastRes.data;
                    staveData.children = staveDataEvent.children;
                    staveData.videoUrl = demoVideoName;
                    lastRes.data = staveData;
                    usedResMap[resKey] = lastRes;

                    start = currentVideoStaveBeginAbsTime;
                    BITEvent_BranchTimeline eventPlay = new BITEvent_BranchTimeline();
                    eventPlay.limitTime = 0;
                    eventPlay.resourceId = lastRes.id;
                    eventPlay.time = 0;
                    eventPlay.type = BITEventType.BITEventType_BranchTimeline;
                    eventPlay.subType = BITEventType.BITEventType_Show;
                    // limitTime 0 and relative time 0; the absolute time is the main-timeline
                    // moment the demo began, recorded in onPlay.
                    addToEventList(0, start, lastRes.id, eventPlay.type, eventPlay, lastRes.type);
                }
            }
        }
    }

    /// <summary>
    /// Freezes the main clock into lastTimeLine before switching to the demo clock, so the main
    /// timeline stops at the moment the demo begins.
    /// </summary>
    private void onDemoVideoBegin(int resId)
    {
        lastTimeLine = calcTimeLine();
        Debug.Log("DemoVideoBeginTime_____________________" + lastTimeLine);
        isDemoVideoStaveMode = true;
        // The number in the file name is read after the switch to demo mode, so it comes from the
        // demo clock before startRecordDemoVideo resets it.
        demoVideoName = "demoVideo" + calcTimeLine() + ".mp4";
        currentDemoVideoFilePath = Application.persistentDataPath + "/" + lessonId + "/" + demoVideoName;

        pauseMasterVideo();

        startRecordDemoVideo();

        // Describes the demo file for upload, with ResType 0 and the resource id as a string.
        currentDemoVideoInfo = new UpdateMaterialInfo();
        currentDemoVideoInfo.ResId = resId + "";
        currentDemoVideoInfo.ResType = 0;
        currentDemoVideoInfo.filePath = currentDemoVideoFilePath;

    }

    /// <summary>
    /// Leaves demo mode and restarts the main clock's stamp, so the demo's duration is not added to
    /// the main timeline. Example: main clock at 60000 when the demo began; after a 30 s demo it
    /// continues from 60000. Recording stays off until gobackMaster calls startRecordEvents.
    /// </summary>
    public void onDemoVideoEnd()
    {
        isDemoVideoStaveMode = false;
        stopRecordDemoVideo();
        lastStartTimeStamp = GuiUtil.currentMillisecond();
        pausedEventList.Clear();
        isRecording = false;
        pauseStave();
    }

    private void pauseMasterVideo()
    {
        Debug.Log("pauseMasterVideo________________");
    }

    private void resumeMasterVideo()
    {
        Debug.Log("resumeMasterVideo________________");
    }

    public void pauseDemoVideo()
    {

    }

    public void resumeDemoVideo()
    {

    }

    /// <summary>
    /// Shows the timeline in mode 1, starts event recording, then starts video capture; a call
    /// while already recording only logs.
    /// </summary>
    public void startRecord()
    {
        if (!isRecording)
        {
            Debug.Log("StartRecording_________________");
            timeLineBar.setMode(1);
            GameObjectPanelExtend.setVisible(TimeLineObj, true);

            startRecordEvents();
            startVideoCapture();
        }
        else {
            Debug.Log("Record already Started_________________");
        }
    }

    /// <summary>
    /// Flushes the events captured while paused into recordingEventList, clears the merge maps and
    /// paused list, and resumes the stave. It then restarts whichever clock is active, so the
    /// paused interval is not counted.
    /// </summary>
    private void startRecordEvents()
    {
        isRecording = true;
        addPausedEventsToRecordEventList();
        clearPausedEventsMergeMaps();
        pausedEventList.Clear();
        resumeStave();

        if (isDemoVideoStaveMode)
        {
            lastStartTimeStampDemoVideo = GuiUtil.currentMillisecond();
        }
        else {
            lastStartTimeStamp = GuiUtil.currentMillisecond();
        }
    }

    /// <summary>
    /// Closes an open stop-explain overlay first, so its event is recorded while recording is still
    /// on. It then freezes the active clock, pauses the stave and capture, and puts the timeline in
    /// mode 0.
    /// </summary>
    public void pauseRecord()
    {
        if (isRecording)
        {
            Debug.Log("PauseRecording_________________");
            if (GameObjectPanelExtend.isVisible(stopExplainObj))
            {
                onStopExplain();
            }
            pausedEventList.Clear();
            isRecording = false;
            if (isDemoVideoStaveMode)
            {
                lastTimeLineDemoVideo = calcTimeLine();
            }
            else {
                lastTimeLine = calcTimeLine();
            }

            pauseStave();
            GameObjectPanelExtend.setVisible(TimeLineObj, true);
            timeLineBar.setMode(0);
            pauseVideoCapture();
        }
        else {
            Debug.Log("Record already Stop");
        }

        // Runs even when already paused. Its effect is that genJson rewrites every event's
        // relative time and rebuilds the JSON fragments; the returned string is not kept.
        genJson (recordingEventList.ToArray());
    }

    /// <summary>
    /// Writes the session once: it pauses if needed, generates the JSON, writes it to out.json and
    /// closes the stream. A second save only logs until restart reopens the file and clears
    /// isSaved.
    /// </summary>
    public void saveRecord()
    {
        if (!isSaved)
        {
            if (isRecording)
            {
                pauseRecord();
                isRecording = false;
            }
            String json = genJson(recordingEventList.ToArray());
            if (fileStream != null)
            {
                Byte[] infoByte = System.Text.Encoding.UTF8.GetBytes(json);
                fileStream.Write(infoByte, 0, infoByte.Length);
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
            }
            //保存json
            currentSavedJson = json;
            Debug.LogWarning(json);
            stopVideoCapture();
            isSaved = true;
        }
        else {
            Debug.Log("Record already Saved!");
        }
    }

    /// <summary>
    /// Builds the JSON for the current events without saving. genJson still rewrites each event's
    /// relative time.
    /// </summary>
    public String getCurrentJson()
    {
        string resultStr;
        BITEvent[] events = recordingEventList.ToArray();
        resultStr = genJson(events);
        return resultStr;
    }

    public void distroyVideoRecord()
    {

    }

    /// <summary>
    /// With a router, it opens the play route with the video path and event JSON as parameters.
    /// Otherwise it stores them in PlayerPrefs under recordPath, bitJSON and preViewMode, disables
    /// the main camera's AudioListener, and loads the BITPlayer scene asynchronously.
    /// </summary>
    public void goPreview()
    {
        Dictionary<string, string> preParams = new Dictionary<string, string>();
        preParams["mode"] = "preview";
        preParams["mainVideoPath"] = videoRecordPath;
        preParams["eventJSON"] = currentSavedJson;
        if (UnityURLRouter.Exists()) {
            UnityURLRouter.CurrentRouter().OpenWithParams("unity://class/play", preParams);
        } else {
            PlayerPrefs.SetString("recordPath", videoRecordPath);
            PlayerPrefs.SetString("bitJSON", currentSavedJson);
            PlayerPrefs.SetInt("preViewMode", 1);
            if (audioListener != null)
            {
                audioListener.enabled = false;
            }


            SceneManager.LoadSceneAsync("BITPlayer");
        }

    }

    public void onRecordClick(GameObject obj, PointerEventData eventData)
    {
        switchRecordStatus();
    }

    private void switchDemoVideoRecordStatus()
    {
        if (isDemoVideoRecording)
        {
            pauseDemoVideoRecord();
        }
        else {
            resumeDemoVideoRecord();
        }
    }

    private void switchNormalRecordStatus()
    {
        if (isRecording)
        {
            pauseRecord();
        }
        else {
            startRecord();
        }
    }

    /// <summary>
    /// While in demo mode, the record button pauses and resumes the demo take; otherwise it pauses
    /// and starts the main recording.
    /// </summary>
    private void switchRecordStatus()
    {
        if (isDemoVideoStaveMode)
        {
            switchDemoVideoRecordStatus();
        }
        else {
            switchNormalRecordStatus();
        }
    }

    private void clearPausedEventsMergeMaps()
    {
        ObjsStatusMap.Clear();
        SetIndexMap.Clear();
        SetRecognizeMap.Clear();
        ScollMap.Clear();
        PlaybackDataMap.Clear();
    }

    /// <summary>
    /// Stores an event captured while not recording, keyed by its resource's type. Show and Hidden
    /// share a slot, so the last visibility change wins, and Play, Drag and branch events are not
    /// kept. Example: while paused, show image A then hide image B; only B's Hidden survives. The
    /// allResMap indexer throws if the event's id is unknown.
    /// </summary>
    private void addPausedEventToMergeMap(BITEvent bitEvent)
    {
        // Any event captured while paused marks the pause as changed, replacing Normal or
        // DemoVideo.
        pauseType = PauseType.Change;

        BITResource res = allResMap[bitEvent.resourceId];
        BITResourceType resType = res.type;
        switch (bitEvent.type)
        {
            case BITEventType.BITEventType_Show:
            case BITEventType.BITEventType_Hidden:
                ObjsStatusMap[resType] = bitEvent;
                break;

            case BITEventType.BITEventType_Play:
                break;

            case BITEventType.BITEventType_SetIndex:
                SetIndexMap[resType] = bitEvent;
                break;

            case BITEventType.BITEventType_Recognize:
                SetRecognizeMap[resType] = bitEvent;
                break;
            case BITEventType.BITEventType_Scroll:
                ScollMap[resType] = bitEvent;
                break;
            case BITEventType.BITEventType_Drag:
                break;
            case BITEventType.BITEventType_TunerData:
            case BITEventType.BITEventType_ChordData:
            case BITEventType.BITEventType_StaveData:
                PlaybackDataMap[resType] = bitEvent;
                break;
        }
    }

    /// <summary>
    /// Writes the merged paused events into recordingEventList in a fixed order, each bumped by a
    /// further 10 ms. If the stave was playing and something changed, a Pause event with the
    /// current progress comes first at lastTimeLine+10. Then, per resource type, come Show/Hidden,
    /// SetIndex, Recognize, Scroll and data events. Example: pause at lastTimeLine+10, then an
    /// image Show at its time+20.
    /// </summary>
    private void addPausedEventsToRecordEventList()
    {
        int modeTime = 1;
        int deltaTime = 10;

        IBITResourceObject stave;
        if (pauseType == PauseType.Change
            && modulesStatus.isStavePlaying
            && resObjectsMap.TryGetValue(BITResourceType.ResourceType_Stave, out stave))
        {
            int resKey = stave.GetBITResource().id;
            BITEvent_Pause pauseEvent = new BITEvent_Pause();
            pauseEvent.resourceId = resKey;
            pauseEvent.type = BITEventType.BITEventType_Pause;
            pauseEvent.x = ((CCStaveLayer)stave).getPlayProgress();
            pauseEvent.time = modeTime * deltaTime;
            BITEvent eve2 = new BITEvent();

            eve2.time = modeTime * deltaTime;
            eve2.type = BITEventType.BITEventType_Pause;
            eve2.resourceId = resKey;
            eve2.absoluteTime = lastTimeLine + modeTime * deltaTime;
            modeTime++;
            eve2.obj = pauseEvent;
            recordingEventList.Add(eve2);
        }

        foreach (KeyValuePair<BITResourceType, IBITResourceObject> pair in resObjectsMap)
        {
            BITEvent bitEve;
            if (ObjsStatusMap.TryGetValue(pair.Key, out bitEve))
            {
                // Paused events were captured at lastTimeLine, so the growing offset keeps them in
                // capture order and after the pause point.
                bitEve.absoluteTime = bitEve.absoluteTime + modeTime * deltaTime;
                modeTime++;
                recordingEventList.Add(bitEve);
            }
            if (SetIndexMap.TryGetValue(pair.Key, out bitEve))
            {
                bitEve.absoluteTime = bitEve.absoluteTime + modeTime * deltaTime;
                modeTime++;
                recordingEventList.Add(bitEve);
            }
            if (SetRecognizeMap.TryGetValue(pair.Key, out bitEve))
            {
                bitEve.absoluteTime = bitEve.absoluteTime + modeTime * deltaTime;
                modeTime++;
                recordingEventList.Add(bitEve);
            }
            if (ScollMap.TryGetValue(pair.Key, out bitEve))
            {
                bitEve.absoluteTime = bitEve.absoluteTime + modeTime * deltaTime;
                modeTime++;
                recordingEventList.Add(bitEve);
            }
            if (PlaybackDataMap.TryGetValue(pair.Key, out bitEve))
            {
                bitEve.absoluteTime = bitEve.absoluteTime + modeTime * deltaTime;
                modeTime++;
                recordingEventList.Add(bitEve);
            }
        }
    }


    /// <summary>
    /// Deletes any existing out.json first, because FileMode.CreateNew fails when the file exists.
    /// It also subscribes HandleLog to every Unity log message; each call adds another
    /// subscription.
    /// </summary>
    public void initJsonAndLogFile()
    {
        outJsonPath = Application.persistentDataPath + "/out.json";
        Application.logMessageReceived += HandleLog;
        if (File.Exists(outJsonPath))
        {
            File.Delete(outJsonPath);
        }
        fileStream = new FileStream(outJsonPath, FileMode.CreateNew);
    }

    /// <summary>
    /// Rebuilds usedResJsons from scratch, one JSON string per resource. Each type is wrapped in a
    /// class whose data field has the concrete type, because JsonUtility serializes fields by their
    /// declared type. A type not listed adds an empty string.
    /// </summary>
    public void usedResToJson(BITResource[] usedRess)
    {
        if (usedRess != null)
        {
            usedResJsons.Clear();
            foreach (BITResource res in usedRess)
            {
                string resultStr = string.Empty;
                switch (res.type)
                {
                    case BITResourceType.ResourceType_Text:
                    case BITResourceType.ResourceType_Image:
                    case BITResourceType.ResourceType_Audio:
                    case BITResourceType.ResourceType_Video:
                        ResourceSample bitDataRes = new ResourceSample();

                        SampleData sampleDatas = (SampleData)res.data;
                        bitDataRes.data = sampleDatas;
                        bitDataRes.id = res.id;
                        bitDataRes.name = res.name;
                        bitDataRes.type = res.type;

                        resultStr = JsonUtility.ToJson(bitDataRes);

                        break;

                    case BITResourceType.ResourceType_Chord:
                        // The resource data must match the wrapper's type (ChordGroupData here) or
                        // the cast throws; the same holds for each case below.
                        ChordGroupData chordData = (ChordGroupData)((BITResource)res).data;

                        resultStr = JsonUtility.ToJson(
                            new BITResource_Chord()
                            {
                                data = chordData,
                                id = res.id,
                                name = res.name,
                                type = res.type
                            });
                        break;
                    case BITResourceType.ResourceType_Tuner:
                        TunerData tunerData = (TunerData)((BITResource)res).data;

                        resultStr = JsonUtility.ToJson(
                            new BITResource_Tuner()
                            {
                                data = tunerData,
                                id = res.id,
                                name = res.name,
                                type = res.type
                            });
                        break;

                    case BITResourceType.ResourceType_Stave:
                        StaveData staveData = (StaveData)((BITResource)res).data;

                        resultStr = JsonUtility.ToJson(
                            new BITResource_Stave()
                            {
                                data = staveData,
                                id = res.id,
                                name = res.name,
                                type = res.type
                            });
                        break;
                    case BITResourceType.ResourceType_VideoStaveInternal:
                        VideoStaveData internalStaveData = (VideoStaveData)((BITResource)res).data;

                        resultStr = JsonUtility.ToJson(
                            new BITResource_VideoStave()
                            {
                                data = internalStaveData,
                                id = res.id,
                                name = res.name,
                                type = res.type
                            });
                        break;
                    case BITResourceType.ResourceType_VideoStaveExternal:
                        VideoStaveData exterStaveData = (VideoStaveData)((BITResource)res).data;

                        resultStr = JsonUtility.ToJson(
                            new BITResource_VideoStave()
                            {
                                data = exterStaveData,
                                id = res.id,
                                name = res.name,
                                type = res.type
                            });
                        break;
                    default:
                        break;
                }
                usedResJsons.Add(resultStr);
            }
        }
    }

    /// <summary>
    /// Rebuilds eventJsons from scratch by serializing each event's typed payload with JsonUtility,
    /// so the relative times must be set in the payload first. An unlisted event type adds an empty
    /// string.
    /// </summary>
    public void eventToJson(BITEvent[] evets)
    {
        if (evets != null)
        {
            eventJsons.Clear();
            foreach (BITEvent eve in evets)
            {
                string resultStr = string.Empty;
                switch (eve.type)
                {
                    case BITEventType.BITEventType_Show:
                        {
                            BITEvent_Show eventShow = (BITEvent_Show)eve.obj;
                            resultStr = JsonUtility.ToJson(eventShow);
                            break;
                        }
                    case BITEventType.BITEventType_Hidden:
                        {
                            BITEvent_Hidden BITEvent_Hidden = (BITEvent_Hidden)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_Hidden);
                            break;
                        }

                    case BITEventType.BITEventType_Play:
                        {
                            BITEvent_Play BITEvent_Play = (BITEvent_Play)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_Play);
                            break;
                        }
                    case BITEventType.BITEventType_Pause:
                        {
                            BITEvent_Pause BITEvent_Pause = (BITEvent_Pause)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_Pause);
                            break;
                        }
                    case BITEventType.BITEventType_Scroll:
                        {
                            BITEvent_Scroll BITEvent_Scroll = (BITEvent_Scroll)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_Scroll);
                            break;
                        }
                    case BITEventType.BITEventType_Drag:
                        {
                            BITEvent_Drag BITEvent_Drag = (BITEvent_Drag)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_Drag);
                            break;
                        }
                    case BITEventType.BITEventType_SetIndex:
                        {
                            BITEvent_SetIndex BITEvent_SetIndex = (BITEvent_SetIndex)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_SetIndex);
                            break;
                        }
                    case BITEventType.BITEventType_TunerData:
                        {
                            BITEvent_TunerData BITEvent_TunerData = (BITEvent_TunerData)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_TunerData);
                            Debug.Log(resultStr);
                            Debug.Log("Json_TunerData_______________Length" + BITEvent_TunerData.children.Length);
                            break;
                        }
                    case BITEventType.BITEventType_ChordData:
                        {
                            BITEvent_ChordData BITEvent_ChordData = (BITEvent_ChordData)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_ChordData);
                            break;
                        }
                    case BITEventType.BITEventType_StaveData:
                        {
                            BITEvent_StaveData BITEvent_StaveData = (BITEvent_StaveData)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_StaveData);
                            break;
                        }
                    case BITEventType.BITEventType_Recognize:
                        {
                            BITEvent_SetRecognize BITEvent_SetRecognize = (BITEvent_SetRecognize)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_SetRecognize);
                            break;
                        }
                    case BITEventType.BITEventType_BranchTimeline:
                        {
                            BITEvent_BranchTimeline BITEvent_BranchTimeline = (BITEvent_BranchTimeline)eve.obj;
                            resultStr = JsonUtility.ToJson(BITEvent_BranchTimeline);
                            break;
                        }
                    default:
                        break;
                }
                eventJsons.Add(resultStr);
            }
            Debug.Log("PlayEvent Count___________" + recordingEventList.Count);
        }
    }

    /// <summary>
    /// Assembles the session JSON by hand. Offsets are computed first, because the fragments are
    /// serialized from the payloads. Example with one event and no used resources:
    /// {"events":[{...}],"resources":[]}. resArr always contains at least its header, so both
    /// arrays are always written.
    /// </summary>
    public string genJson(BITEvent[] evets)
    {
        string resultStr = string.Empty;
        string eventHeader = "\"events\":[";
        string resHeader = "\"resources\":[";
        string close = "]";
        string jsonUnit = string.Empty;
        // Changes the time fields of the caller's events in place, not just in the output.
        calcEventsTimeOff(evets);

        usedResToJson(usedResList.ToArray());
        eventToJson(evets);

        StringBuilder eventBuilder = new StringBuilder();
        StringBuilder resBuilder = new StringBuilder();

        for (int i = 0; i < eventJsons.Count; i++)
        {
            jsonUnit = eventJsons[i];
            eventBuilder.Append(jsonUnit);
            if (i != eventJsons.Count - 1)
            {
                eventBuilder.Append(",");
            }
        }

        String eventArr = eventHeader + eventBuilder.ToString() + close;

        string resArr = string.Empty;
        for (int i = 0; i < usedResJsons.Count; i++)
        {
            jsonUnit = usedResJsons[i];
            resBuilder.Append(jsonUnit);
            if (i != usedResJsons.Count - 1)
            {
                resBuilder.Append(",");
            }
        }

        resArr = resHeader + resBuilder.ToString() + close;
        if (!String.IsNullOrEmpty(resArr))
        {
            resultStr = "{" + eventArr + "," + resArr + "}";
        }
        else {
            resultStr = "{" + eventArr + "}";
        }

        // The data accumulators are only logged here and are not part of the result.
        if (scrollDatas.Count > 0) {
            String scrollJson = JSONUtil.ToJson(scrollDatas.ToArray());
            Debug.Log(scrollJson);
        }
        if (tunerFres.Count > 0)
        {
            String tunerJson = JSONUtil.ToJson(tunerFres.ToArray());
            Debug.Log(tunerJson);
        }
        if (chordDatas.Count > 0)
        {
            String chordJson = JSONUtil.ToJson(chordDatas.ToArray());
            Debug.Log(chordJson);
        }
        if (staveDatas.Count > 0)
        {
            String staveJson = JSONUtil.ToJson(staveDatas.ToArray());
            Debug.Log(staveJson);
        }
        return resultStr;
    }

    /// <summary>
    /// Adds a resource to the used set once per id, then picks a path. Practice items, and any
    /// external video stave, go through the practice path: the stop-explain overlay gets the
    /// resource and a type-specific setting dialog opens, whose callback later records the branch
    /// event. Everything else is shown and recorded right away.
    /// </summary>
    private void doAddRes(int resKey, Boolean isSubTimeLine)
    {
        BITResource res = null;
        allResMap.TryGetValue(resKey, out res);
        if (res != null && !usedResMap.ContainsKey(resKey))
        {
            usedResMap[resKey] = res;
            usedResList.Add(res);
        }
        if (isSubTimeLine || res.type == BITResourceType.ResourceType_VideoStaveExternal)
        {
            voff.setRes(res);
            int strategyType = -1;
            if (res.type == BITResourceType.ResourceType_Tuner)
            {
                if (tunerPracticeSetting != null)
                {
                    // The tuner's own data type is passed to the dialog, which reads res.data as
                    // TunerData.
                    int resultType = ((TunerData)res.data).type;
                    tunerPracticeSetting.show(resKey, res, resultType);
                }
            }
            else if (res.type == BITResourceType.ResourceType_Stave)
            {
                if (stavePracticeSetting != null)
                {
                    stavePracticeSetting.show(resKey, res);
                }
            }
            else if (res.type == BITResourceType.ResourceType_Chord)
            {
                if (chordPracticeSetting != null)
                {
                    chordPracticeSetting.show(resKey, res);
                }
            }
            else if (res.type == BITResourceType.ResourceType_VideoStaveExternal && isSubTimeLine)
            {
                if (stavePracticeSetting != null)
                {
                    stavePracticeSetting.show(resKey, res);
                }
            }
            else {
                // Reached by an external video stave picked from the resource list. It records a
                // branch event at once with no time limit and no rules; isSubPractice is false
                // here, so the subType stays Show.
                doSubTimeLineEvent(resKey, res, strategyType, null, isSubTimeLine && res.type == BITResourceType.ResourceType_VideoStaveExternal, 0);
            }
        }
        else {
            doShowRes(resKey, res);
        }
    }

    /// <summary>
    /// Records a branch-timeline event for a resource; internal video staves are ignored. While
    /// recording, it uses the current time and offset; otherwise it uses lastTimeLine with offset
    /// 0. Practice picks get subType Play, other picks Show, and rules are attached only for the
    /// four practice types. voffMode 1 hides the menu and opens the stop-explain overlay.
    /// </summary>
    private void doSubTimeLineEvent(int resKey, BITResource res, int timeLimit, int[] ruleArr = null, Boolean isSubPractice = false, int voffMode = 0)
    {
        if (res.type == BITResourceType.ResourceType_VideoStaveInternal)
        {
            return;
        }

        int timeOff = 0;//当前偏移
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
        }
        else {
            absTime = lastTimeLine;
        }
        BITEvent_BranchTimeline eventPlay = new BITEvent_BranchTimeline();
        eventPlay.limitTime = timeLimit;
        eventPlay.resourceId = resKey;
        eventPlay.time = timeOff;
        eventPlay.type = BITEventType.BITEventType_BranchTimeline;
        eventPlay.subType = BITEventType.BITEventType_Show;

        if (res.type == BITResourceType.ResourceType_Tuner
            || res.type == BITResourceType.ResourceType_Chord
            || res.type == BITResourceType.ResourceType_Stave
            || res.type == BITResourceType.ResourceType_VideoStaveExternal)
        {
            if (ruleArr != null)
            {
                eventPlay.ruleArr = ruleArr;
            }
        }

        if (isSubPractice)
        {
            eventPlay.subType = BITEventType.BITEventType_Play;
        }
        else {
            eventPlay.subType = BITEventType.BITEventType_Show;
        }

        Debug.Log("AddSubTimeLineEvent_________" + eventPlay.type + "  LimitTime  " + eventPlay.limitTime);
        addToEventList(timeOff, absTime, resKey, eventPlay.type, eventPlay, res.type);

        if (voffMode == 1)
        {
            GameObjectPanelExtend.setVisible(menuObj, false);
            voff.Show(res);
        }
    }

    /// <summary>
    /// Shows a resource on ContentLayer in record mode through its type's shared object and records
    /// a Show event with trackIndex 0. Callbacks are registered again on every show, each time
    /// creating a new ItemOperate.
    /// </summary>
    private void doShowRes(int resKey, BITResource res)
    {
        if (res != null)
        {
            // The indexer throws if the type has no entry; only a stored null leads to creating an
            // object here.
            IBITResourceObject resObject = resObjectsMap[res.type];
            if (resObject == null)
            {
                resObject = BITResourceObjectFactory.CreateObject(res.type);
                resObjectsMap[res.type] = resObject;
            }

            registerAllCallback(resObject, res);
            resObject.Show(ContentLayer, res, BITShowMode.BITShowMode_Record);
            resetVideoDisplayUI(true, res.type);
            int timeOff = 0;//当前偏移
            int absTime = 0;
            if (isRecording)
            {
                absTime = getAbsTimesAndOffTime(out timeOff);
            }
            else {
                absTime = lastTimeLine;
            }
            BITEvent_Show showEvent = new BITEvent_Show();
            showEvent.resourceId = resKey;
            showEvent.time = timeOff;
            showEvent.type = BITEventType.BITEventType_Show;
            showEvent.trackIndex = 0;
            addToEventList(timeOff, absTime, resKey, showEvent.type, showEvent, res.type);
        }
    }

    /// <summary>
    /// When a stave or internal video stave is shown, the video display moves up to y 300; when one
    /// is removed, it returns to y 0. Other types leave the display where it is.
    /// </summary>
    private void resetVideoDisplayUI(Boolean isShowStave, BITResourceType bitResourcceType)
    {
        if (bitResourcceType == BITResourceType.ResourceType_Stave
            || bitResourcceType == BITResourceType.ResourceType_Stave
            || bitResourcceType == BITResourceType.ResourceType_VideoStaveInternal)
        {
            if (isShowStave)
            {
                GameObjectPanelExtend.setPositionY(videoRecordDisplayNodeObj, 300);
            }
            else
            {
                GameObjectPanelExtend.setPositionY(videoRecordDisplayNodeObj, 0);
            }
        }
    }

    /// <summary>
    /// Single entry point for new events. Without recording, the event goes to the paused merge
    /// maps and nothing else happens. While recording, Show and branch events also get a timeline
    /// node. Scroll, chord, stave and tuner samples are merged into the last event when it has the
    /// same type and resource; any other event is appended.
    /// </summary>
    private void addToEventList(int time, int absTime, int resKey, BITEventType type, System.Object eventObj, BITResourceType resType)
    {
        BITEvent bitEvent = new BITEvent();
        bitEvent.obj = eventObj;
        bitEvent.absoluteTime = absTime;
        bitEvent.time = time;
        bitEvent.resourceId = resKey;
        bitEvent.type = type;

        if (!isRecording)
        {
            addPausedEventToMergeMap(bitEvent);
            Debug.Log("AddPausedEvent__________________" + bitEvent.type);
            return;
        }

        Boolean isOne = true;
        Boolean isSameType = false;
        Boolean isSameRes = false;
        Boolean isSameOne = false;
        Boolean isDataChildEvent = false;
        int length = 0;
        if (type == BITEventType.BITEventType_BranchTimeline || type == BITEventType.BITEventType_Show)
        {
            addEventNodeToEventLine(bitEvent);
        }

        if (isRecording)
        {
            length = recordingEventList.Count;
        }
        else {
            length = pausedEventList.Count;
        }

        BITEvent tmpEvent = new BITEvent();

        // True when there is a previous event to merge into.
        isOne = length > 0;
        isDataChildEvent = type == BITEventType.BITEventType_Scroll
            || type == BITEventType.BITEventType_ChordData
            || type == BITEventType.BITEventType_StaveData
            || type == BITEventType.BITEventType_TunerData;
        if (isOne && isDataChildEvent)
        {
            if (isRecording)
            {
                tmpEvent = recordingEventList[length - 1];
            }
            else {
                tmpEvent = pausedEventList[length - 1];
            }
            isSameType = tmpEvent.type == type;
            if (isSameType)
            {
                isSameRes = tmpEvent.resourceId == resKey;
                if (isSameRes)
                {
                    isSameOne = true;
                }
            }
        }

        // Merge example: tuner samples for one resource at 1000, 1040 and 1100 ms become a single
        // TunerData event at 1000 with child times 0, 40 and 60. If the incoming event has no
        // children, nothing is stored.
        if (isSameOne)//是相同的数据点
        {
            System.Object childObj = addToChildrenArr(time, absTime, resKey, type, eventObj, tmpEvent);
            if (childObj != null)
            {
                tmpEvent.obj = childObj;
                if (isRecording)
                {
                    recordingEventList[length - 1] = tmpEvent;
                }
                else {
                    pausedEventList[length - 1] = tmpEvent;
                }
            }
        }
        else {
            // Starting a new event resets the accumulators, so the next merge begins from this
            // event's single child.
            clearChildrenTmpDatas(bitEvent.type);
            if (isRecording)
            {
                recordingEventList.Add(bitEvent);
            }
            else {
                pausedEventList.Add(bitEvent);
            }
        }
    }

    /// <summary>
    /// Empties all four accumulators. Last-sample times are reset for every kind except the new
    /// event's own, so that kind keeps the gap it just measured.
    /// </summary>
    private void clearChildrenTmpDatas(BITEventType eveType)
    {
        scrollDatas.Clear();
        chordDatas.Clear();
        tunerDatas.Clear();
        staveDatas.Clear();
        if (eveType != BITEventType.BITEventType_Scroll) {
            lastMove = 0;
        }
        if (eveType != BITEventType.BITEventType_TunerData)
        {
            lastTuner = 0;
        }
        if (eveType != BITEventType.BITEventType_ChordData)
        {
            lastChord = 0;
        }
        if (eveType != BITEventType.BITEventType_StaveData)
        {
            lastStave = 0;
        }
    }

    /// <summary>
    /// Appends the incoming sample to the last event's children. On the first merge, the last
    /// event's own sample is not yet in the accumulator, so it is copied in first. Later merges
    /// rely on the accumulator already holding all children, which holds because any appended event
    /// clears it. The result is returned as the last event's new payload.
    /// </summary>
    private System.Object addToChildrenArr(int time, int absTime, int resKey, BITEventType type, System.Object curEventObj, BITEvent lastEvent)
    {
        switch (type)
        {
            case BITEventType.BITEventType_Scroll:
                BITEvent_Scroll scrollEvent = (BITEvent_Scroll)curEventObj;
                if (scrollEvent.children != null && scrollEvent.children.Length > 0) {
                    BITEventData_Move curEventStuc = scrollEvent.children[0];
                    BITEvent_Scroll lastScrollEvent = (BITEvent_Scroll)lastEvent.obj;
                    if (lastScrollEvent.children.Length == 1)
                    {
                        scrollDatas.Add(lastScrollEvent.children[0]);
                    }
                    scrollDatas.Add(curEventStuc);
                    // The whole accumulator becomes the children array, so the event always holds
                    // every sample of the run in order.
                    lastScrollEvent.children = scrollDatas.ToArray();
                    return lastScrollEvent;
                }

                break;

            case BITEventType.BITEventType_ChordData:
                BITEvent_ChordData chordDataEvent = (BITEvent_ChordData)curEventObj;
                if (chordDataEvent.children != null && chordDataEvent.children.Length > 0) {
                    BITEventData_ChordData curEventStuc = chordDataEvent.children[0];
                    BITEvent_ChordData lastChordDataEvent = (BITEvent_ChordData)lastEvent.obj;
                    if (lastChordDataEvent.children.Length == 1)
                    {
                        chordDatas.Add(lastChordDataEvent.children[0]);
                    }
                    chordDatas.Add(curEventStuc);
                    lastChordDataEvent.children = chordDatas.ToArray();
                    return lastChordDataEvent;
                }

                break;

            case BITEventType.BITEventType_StaveData:
                BITEvent_StaveData staveDataEvent = (BITEvent_StaveData)curEventObj;
                if (staveDataEvent.children != null && staveDataEvent.children.Length > 0) {
                    BITEventData_StaveData curEventStuc = staveDataEvent.children[0];
                    BITEvent_StaveData lastStaveDataEvent = (BITEvent_StaveData)lastEvent.obj;
                    if (lastStaveDataEvent.children.Length == 1)
                    {
                        staveDatas.Add(lastStaveDataEvent.children[0]);
                    }
                    staveDatas.Add(curEventStuc);
                    lastStaveDataEvent.children = staveDatas.ToArray();
                    return lastStaveDataEvent;
                }

                break;

            case BITEventType.BITEventType_TunerData:
                BITEvent_TunerData tunerDataEvent = (BITEvent_TunerData)curEventObj;
                if (tunerDataEvent.children != null && tunerDataEvent.children.Length > 0) {
                    BITEventData_TunerData curEventStuc = tunerDataEvent.children[0];
                    BITEvent_TunerData lastTunerDataEvent = (BITEvent_TunerData)lastEvent.obj;
                    if (lastTunerDataEvent.children.Length == 1)
                    {
                        tunerDatas.Add(lastTunerDataEvent.children[0]);
                    }
                    tunerDatas.Add(curEventStuc);
                    Debug.Log("AddTuner________________fre " + curEventStuc.fre + "______TunerDatsSize " + tunerDatas.Count);
                    lastTunerDataEvent.children = tunerDatas.ToArray();
                    return lastTunerDataEvent;
                }

                break;

            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Creates a new ItemOperate and stores it in the fields on each call, then connects the
    /// resource object's callbacks to this recorder by type. Every type gets remove handling;
    /// chord, tuner and stave types also get the recognition button. Stave-family objects report
    /// play, pause, end, scroll, index and score data. The casts require those exact classes.
    /// </summary>
    public void registerAllCallback(IBITResourceObject bitResObj, BITResource res)
    {
        itemOperate = ItemOperate.Create();
        itemOprateObj = itemOperate.getGameObject();
        switch (res.type)
        {
            case BITResourceType.ResourceType_Text:
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove);
                break;

            case BITResourceType.ResourceType_Image:
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove);
                break;

            case BITResourceType.ResourceType_Audio:
                ((IBITResourcePlayObject)bitResObj).registerPlayCallback(onPlay);
                ((IBITResourcePlayObject)bitResObj).registerPauseCallback(onPause);
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove);
                break;

            case BITResourceType.ResourceType_Video:
                ((BITVideoPlayer)bitResObj).registerPlayCallback(onPlay);
                ((BITVideoPlayer)bitResObj).registerPauseCallback(onPause);
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove);
                break;

            case BITResourceType.ResourceType_Chord:
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove, onSetRecognizeClick);

                ((ChordScroll)bitResObj).registerScrollCallback(onScroll);
                ((ChordScroll)bitResObj).registerChordDataCallback(onChordData);
                ((ChordScroll)bitResObj).registerSetIndexCallback(onSetIndex);
                break;

            case BITResourceType.ResourceType_Tuner:
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove, onSetRecognizeClick);

                ((GuitarTuner)bitResObj).registerSetIndexCallback(onSetIndex);
                ((GuitarTuner)bitResObj).registerTunerDataCallback(onTunerData);
                break;

            case BITResourceType.ResourceType_Stave:
            case BITResourceType.ResourceType_VideoStaveInternal:
            case BITResourceType.ResourceType_VideoStaveExternal:
                bitResObj.registerOpreateCallback(itemOprateObj, itemOperate, onRemove, onSetRecognizeClick);

                ((CCStaveLayer)bitResObj).registerPlayCallback(onPlay);
                ((CCStaveLayer)bitResObj).registerPauseCallback(onPause);
                ((CCStaveLayer)bitResObj).registerEndCallback(onEnd);
                ((CCStaveLayer)bitResObj).registerScrollCallback(onScroll);
                ((CCStaveLayer)bitResObj).registerSetIndexCallback(onSetIndex);
                ((CCStaveLayer)bitResObj).registerStaveDataCallback(onStaveData);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Acts only if the type's object is showing: it sets recognition mode 1 for on or 2 for off
    /// and records a Recognize event. The event's isTurn is inverted: 0 means on and 1 means off.
    /// </summary>
    public void onStudentRecognizeEvent(BITResourceType resType, Boolean isTurnOn)
    {
        IBITResourceObject resourceObject;
        int timeOff = 0;
        int absTime = 0;
        if (resObjectsMap.TryGetValue(resType, out resourceObject) && resourceObject.isShowing())
        {
            ((IBITResourceRecognizeObject)resourceObject).setRecognizeMode(isTurnOn ? 1 : 2);
            if (isRecording)
            {
                absTime = getAbsTimesAndOffTime(out timeOff);
            }
            else {
                absTime = lastTimeLine;
            }
            int resKey = resourceObject.GetBITResource().id;
            BITEvent_SetRecognize eventPlay = new BITEvent_SetRecognize();
            eventPlay.isTurn = isTurnOn ? 0 : 1;
            eventPlay.resourceId = resKey;
            eventPlay.time = timeOff;
            eventPlay.type = BITEventType.BITEventType_Recognize;
            addToEventList(timeOff, absTime, resKey, eventPlay.type, eventPlay, resType);
        }
    }

    /// <summary>
    /// Records the raw mode number as isTurn and updates studentRecognizeMode, but only when the
    /// type's object is showing.
    /// </summary>
    public void onStudentRecognizeEvent(BITResourceType resType, int mode)
    {
        Boolean isChange = false;
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject) && resourceObject.isShowing())
        {
            Debug.Log("SetStudentRecognizeMode___________________________" + mode);
            int resKey = resourceObject.GetBITResource().id;
            studentRecognizeMode = mode;
            int timeOff = 0;
            int absTime = 0;

            if (isRecording)
            {
                absTime = getAbsTimesAndOffTime(out timeOff);
            }
            else {
                absTime = lastTimeLine;
            }
            BITEvent_SetRecognize eventPlay = new BITEvent_SetRecognize();
            eventPlay.isTurn = mode;
            eventPlay.resourceId = resKey;
            eventPlay.time = timeOff;
            eventPlay.type = BITEventType.BITEventType_Recognize;
            addToEventList(timeOff, absTime, resKey, eventPlay.type, eventPlay, resType);
        }
        if (isChange)
        {
            studentRecognizeMode = mode;
        }
    }

    /// <summary>
    /// Marks stave types as playing. An internal video stave does not record a Play event; instead
    /// it enters the demo branch with its own menu and cover. Every other type records a Play event
    /// carrying mode, speed, position and countdown.
    /// </summary>
    public void onPlay(IBITResourceObject resObject, float speed, int mode, float xPercent, int countdown)
    {
        BITEvent_Play eventPlay = new BITEvent_Play();

        BITResource res = resObject.GetBITResource();
        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
        }
        else {
            absTime = lastTimeLine;
        }

        if (res.type == BITResourceType.ResourceType_Stave || res.type == BITResourceType.ResourceType_VideoStaveInternal)
        {
            modulesStatus.isStavePlaying = true;
        }

        if (res.type == BITResourceType.ResourceType_VideoStaveInternal)
        {
            pauseType = PauseType.DemoVideo;
            GameObjectPanelExtend.setVisible(CoverUIObj, true);
            GameObjectPanelExtend.setVisible(menuObj, false);
            GameObjectPanelExtend.setVisible(demoVideoMenuObj, true);
            // absTime was taken before onDemoVideoBegin switches clocks, so it is the
            // main-timeline moment the demo starts.
            currentVideoStaveBeginAbsTime = absTime;
            onDemoVideoBegin(res.id);

        }
        else {
            eventPlay.mode = (BITPlayMode)mode;
            eventPlay.speed = speed;
            eventPlay.x = xPercent;
            eventPlay.countdown = countdown;
            eventPlay.type = BITEventType.BITEventType_Play;
            eventPlay.time = timeOff;
            eventPlay.resourceId = res.id;
            addToEventList(timeOff, absTime, res.id, eventPlay.type, eventPlay, res.type);
        }
    }

    /// <summary>
    /// Records a Pause event with the playback position. It does not change isStavePlaying; only
    /// onEnd clears that flag.
    /// </summary>
    public void onPause(IBITResourceObject resObject, float xPercent)
    {
        BITEvent_Pause eventPause = new BITEvent_Pause();

        BITResource res = resObject.GetBITResource();
        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
        }
        else {
            absTime = lastTimeLine;
        }

        eventPause.time = timeOff;
        eventPause.type = BITEventType.BITEventType_Pause;
        eventPause.resourceId = res.id;
        eventPause.x = xPercent;

        addToEventList(timeOff, absTime, res.id, eventPause.type, eventPause, res.type);
    }

    /// <summary>
    /// Records no event. A stave ending clears isStavePlaying. An internal video stave ending also
    /// returns pauseType to Normal, hides the cover and stops recording through onDemoVideoEnd.
    /// </summary>
    public void onEnd(IBITResourceObject resObject)
    {
        if (resObject != null)
        {
            BITResource res = resObject.GetBITResource();

            if (res.type == BITResourceType.ResourceType_Stave || res.type == BITResourceType.ResourceType_VideoStaveInternal)
            {
                modulesStatus.isStavePlaying = false;
            }

            if (res.type == BITResourceType.ResourceType_VideoStaveInternal)
            {
                pauseType = PauseType.Normal;
                GameObjectPanelExtend.setVisible(CoverUIObj, false);
                onDemoVideoEnd();
            }
        }
    }

    /// <summary>
    /// Records the resource's new index and beat index as a SetIndex event.
    /// </summary>
    public void onSetIndex(IBITResourceObject resObject, int index, int beatIndex)
    {
        if (resObject != null)
        {
            BITResource res = resObject.GetBITResource();
            BITEvent_SetIndex eventSetIndex = new BITEvent_SetIndex();
            int timeOff = 0;
            int absTime = 0;
            if (isRecording)
            {
                absTime = getAbsTimesAndOffTime(out timeOff);
            }
            else {
                absTime = lastTimeLine;
            }
            eventSetIndex.beatIndex = beatIndex;
            eventSetIndex.index = index;
            eventSetIndex.time = timeOff;
            eventSetIndex.resourceId = res.id;
            eventSetIndex.type = BITEventType.BITEventType_SetIndex;
            if (res != null)
            {
                Debug.Log("SetIndex_____________" + res.name);
            }
            addToEventList(timeOff, absTime, res.id, eventSetIndex.type, eventSetIndex, res.type);
        }
    }

    /// <summary>
    /// Each scroll sample's child time is its gap from the previous scroll sample; for example,
    /// samples at 2000 and 2120 ms give 0 and 120. While not recording, lastMove is reset, so the
    /// next recorded sample starts a new run at 0. The child gap, not timeOff, is passed as the
    /// event time, and calcEventsTimeOff replaces it on save.
    /// </summary>
    public void onScroll(IBITResourceObject resObject, float xPercent, float yPercent)
    {
        BITResource res = resObject.GetBITResource();
        BITEvent_Scroll eventScroll = new BITEvent_Scroll();
        BITEventData_Move child = new BITEventData_Move();
        BITEventData_Move[] childArr = new BITEventData_Move[1];

        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (lastMove == 0)
            {
                child.time = 0;
            }
            else {
                child.time = absTime - lastMove;
            }
            lastMove = absTime;
        }
        else {
            absTime = lastTimeLine;
            child.time = 0;
            lastMove = 0;
        }

        child.x = xPercent;
        child.y = yPercent;
        childArr[0] = child;
        eventScroll.children = childArr;
        eventScroll.resourceId = res.id;
        eventScroll.time = timeOff;
        eventScroll.type = BITEventType.BITEventType_Scroll;
        addToEventList(child.time, absTime, res.id, BITEventType.BITEventType_Scroll, eventScroll, res.type);
    }

    /// <summary>
    /// Same sample timing as onScroll, with one frequency per child. Frequencies are also collected
    /// for logging while the teacher's recognition is the tuner.
    /// </summary>
    public void onTunerData(IBITResourceObject resObject, float fre)
    {
        Debug.Log("onTunerData_______________" + fre);
        if (recognizeMode == TUNER_REC)
        {
            tunerFres.Add(fre);
        }
        BITResource res = resObject.GetBITResource();
        BITEvent_TunerData eventScroll = new BITEvent_TunerData();
        BITEventData_TunerData child = new BITEventData_TunerData();
        BITEventData_TunerData[] childArr = new BITEventData_TunerData[1];

        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (lastTuner == 0)
            {
                child.time = 0;
            }
            else {
                child.time = absTime - lastTuner;
            }
            lastTuner = absTime;
        }
        else {
            absTime = lastTimeLine;
            child.time = 0;
            lastTuner = 0;
        }
        child.fre = fre;
        childArr[0] = child;
        eventScroll.children = childArr;
        eventScroll.resourceId = res.id;
        eventScroll.time = timeOff;
        eventScroll.type = BITEventType.BITEventType_TunerData;
        addToEventList(eventScroll.time, absTime, res.id, BITEventType.BITEventType_TunerData, eventScroll, res.type);
    }

    /// <summary>
    /// Same sample timing as onScroll, with the string status array as each child's data.
    /// </summary>
    public void onChordData(IBITResourceObject resObject, int[] statusArr)
    {
        if (recognizeMode == CHORD_REC)
        {
            Debug.Log("onChordData_______________" + statusArr);
        }
        BITResource res = resObject.GetBITResource();
        BITEvent_ChordData eventScroll = new BITEvent_ChordData();
        BITEventData_ChordData child = new BITEventData_ChordData();
        BITEventData_ChordData[] childArr = new BITEventData_ChordData[1];

        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (lastChord == 0)
            {
                child.time = 0;
            }
            else {
                child.time = absTime - lastChord;
            }
            lastChord = absTime;
        }
        else {
            absTime = lastTimeLine;
            child.time = 0;
            lastChord = 0;
        }
        child.status = statusArr;
        childArr[0] = child;
        eventScroll.children = childArr;
        eventScroll.resourceId = res.id;
        eventScroll.time = timeOff;
        eventScroll.type = BITEventType.BITEventType_ChordData;
        addToEventList(eventScroll.time, absTime, res.id, BITEventType.BITEventType_ChordData, eventScroll, res.type);
    }

    /// <summary>
    /// Same sample timing as onScroll. Each child carries the beat index, status and running score,
    /// and the demo branch later moves these children into the video stave resource.
    /// </summary>
    public void onStaveData(IBITResourceObject resObject, int beatIndex, int status, int gameScore)
    {
        if (recognizeMode == STAVE_REC)
        {
            Debug.Log("onChordData_______________beatIndex " + beatIndex + " status " + status + " score " + gameScore);
        }
        BITResource res = resObject.GetBITResource();
        BITEvent_StaveData eventScroll = new BITEvent_StaveData();
        BITEventData_StaveData child = new BITEventData_StaveData();
        BITEventData_StaveData[] childArr = new BITEventData_StaveData[1];

        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (lastStave == 0)
            {
                child.time = 0;
            }
            else {
                child.time = absTime - lastStave;
            }
            lastStave = absTime;
        }
        else {
            absTime = lastTimeLine;
            child.time = 0;
            lastStave = 0;
        }
        child.beatIndex = beatIndex;
        child.status = status;
        child.totalScore = gameScore;
        childArr[0] = child;
        eventScroll.children = childArr;
        eventScroll.resourceId = res.id;
        eventScroll.time = timeOff;
        eventScroll.type = BITEventType.BITEventType_StaveData;
        addToEventList(eventScroll.time, absTime, res.id, BITEventType.BITEventType_StaveData, eventScroll, res.type);
    }

    public void onDrag()
    {
    }

    /// <summary>
    /// Records a Hidden event and lowers the video display for stave types; it does not hide the
    /// object itself.
    /// </summary>
    public void onRemove(IBITResourceObject resObject)
    {
        if (resObject != null)
        {
            BITResource res = resObject.GetBITResource();
            BITEvent_Hidden eventHide = new BITEvent_Hidden();
            int timeOff = 0;
            int absTime = 0;
            if (isRecording)
            {
                absTime = getAbsTimesAndOffTime(out timeOff);
            }
            else {
                absTime = lastTimeLine;
            }
            resetVideoDisplayUI(false, res.type);
            eventHide.time = timeOff;
            eventHide.resourceId = res.id;
            eventHide.type = BITEventType.BITEventType_Hidden;
            if (res != null)
            {
                Debug.Log("onRemove Resource_____________" + res.name);
            }
            addToEventList(timeOff, absTime, res.id, eventHide.type, eventHide, res.type);
        }
    }

    public void doHidden(int resKey)
    {

    }

    /// <summary>
    /// Returns false with a new empty BITResource when the type has no display object; otherwise it
    /// returns the object's current resource.
    /// </summary>
    private Boolean findCurrentRes(BITResourceType resType, out BITResource res)
    {
        Boolean result = false;
        res = new BITResource();
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject))
        {
            result = true;
            res = resourceObject.GetBITResource();
        }
        return result;
    }

    /// <summary>
    /// Records a Play event at speed 1, starting from the stave's current progress when a stave
    /// object exists. Free play only records; student play also starts the main stave.
    /// </summary>
    private void doPractice(BITResource res, Boolean isFree)
    {
        int timeOff = 0;
        int absTime = 0;
        if (isRecording)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
        }
        else {
            absTime = lastTimeLine;
        }
        BITEvent_Play eventPlay = new BITEvent_Play();
        eventPlay.resourceId = res.id;
        eventPlay.time = timeOff;
        eventPlay.speed = 1f;
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(BITResourceType.ResourceType_Stave, out resourceObject))
        {
            eventPlay.x = ((CCStaveLayer)resourceObject).getPlayProgress();
        }
        eventPlay.type = BITEventType.BITEventType_Play;
        if (isFree)
        {
            eventPlay.mode = BITPlayMode.BITPlayMode_FreePlay;
        }
        else {
            eventPlay.mode = BITPlayMode.BITPlayMode_StudentPlay;
            playStave(BITResourceType.ResourceType_Stave, true);
        }
        addToEventList(timeOff, absTime, res.id, eventPlay.type, eventPlay, res.type);
    }

    /// <summary>
    /// Applies padding and row spacing to the resource list; preloadResourceObject calls it with 8
    /// pixels per side and 6 pixels of spacing.
    /// </summary>
    public void setResScrollListLayout(int l, int r, int t, int b, float p)
    {
        if (vLayoutGroup != null)
        {
            vLayoutGroup.padding.left = l;
            vLayoutGroup.padding.right = r;
            vLayoutGroup.padding.top = t;
            vLayoutGroup.padding.bottom = b;
            vLayoutGroup.spacing = p;
        }
    }
    public void setPracticeResScrollListLayout(int l, int r, int t, int b, float p)
    {
        if (practiceVLayoutGroup != null)
        {
            practiceVLayoutGroup.padding.left = l;
            practiceVLayoutGroup.padding.right = r;
            practiceVLayoutGroup.padding.top = t;
            practiceVLayoutGroup.padding.bottom = b;
            practiceVLayoutGroup.spacing = p;
        }
    }

    /// <summary>
    /// Builds one list row from the TextItem prefab, labeled "serialNo. name" (for example "3.
    /// Tuner"), and names it after the resource key so the hit-tests can parse the key back. The
    /// row is as wide as the resource list and perHight tall, using font size 24 or 20 in the
    /// Windows editor. It is added to parent and resItemObjs, and a detached clone is returned.
    /// </summary>
    private GameObject addResItemToScroll(GameObject parent, int resKey, BITResource bitResource, int serialNo)
    {
        GameObject returnObj;
        GameObject clickBtn, textItem;

        int addTextLength = 0;
        clickBtn = UtilExtend.GameObjectPanelExtend.clone<GameObject>((UnityEngine.GameObject)Resources.Load("Prefabs/Event/TextItem", typeof(GameObject)), true);
        textItem = GameObjectPanelExtend.getChildByName(clickBtn, "NameText");

        clickBtn.name = resKey + "";
        GameObjectPanelExtend.setColor(textItem, Color.white);

        GameObjectPanelExtend.setAnchorPoint(clickBtn, new Vector2(0f, 1));
        GameObjectPanelExtend.setAnchorsPoint(clickBtn, new Vector2(0f, 1));
        addTextLength = (int)GameObjectPanelExtend.getContentSize(ResScrollObj).x;
        GameObjectPanelExtend.setText(textItem, serialNo + ". " + bitResource.name);

        Text currentText = textItem.GetComponent<Text>();
        currentText.font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            GameObjectPanelExtend.setContentSize(clickBtn, new Vector2(addTextLength, perHight));
            currentText.fontSize = 24;
        }
        else
        {
            GameObjectPanelExtend.setContentSize(clickBtn, new Vector2(addTextLength, perHight));
            currentText.fontSize = 20;
        }
        GameObjectPanelExtend.addChild(parent, clickBtn);
        resItemObjs.Add(clickBtn);
        returnObj = UtilExtend.GameObjectPanelExtend.clone<GameObject>(clickBtn, false);
        return returnObj;
    }

    /// <summary>
    /// index 0 means off: the stored mode (who 0 for the teacher, else the student) tells which
    /// type to turn off. A positive index maps 1 to tuner, 2 to chord and anything else to stave.
    /// Example: who 0, index 0 and recognizeMode 2 call setRecognize(Chord, 0). A stored mode of 0
    /// does nothing.
    /// </summary>
    public void OnMyRecognizeModeChanged(int index, int who)
    {
        BITResourceType resType;
        int intmplMode = index;
        if (intmplMode == 0)
        {
            if (who == 0)
            {
                intmplMode = recognizeMode;
            }
            else
            {
                intmplMode = studentRecognizeMode;
            }
        }
        if (intmplMode > 0)
        {
            switch (intmplMode)
            {
                case 1:
                    resType = BITResourceType.ResourceType_Tuner;
                    break;

                case 2:
                    resType = BITResourceType.ResourceType_Chord;
                    break;

                case 3:
                    resType = BITResourceType.ResourceType_Stave;
                    break;

                default:
                    resType = BITResourceType.ResourceType_Stave;
                    break;
            }
            if (who == 0)
            {
                setRecognize(resType, index);
            }
            else {
                onStudentRecognizeEvent(resType, index);
            }
        }
    }

    /// <summary>
    /// Only when the type's object is showing does it enable recognition for a positive mode,
    /// disable it otherwise, and store the mode.
    /// </summary>
    public void setRecognize(BITResourceType resType, int mode)
    {
        Boolean isChange = false;
        IBITResourceObject resourceObject;
        if (resObjectsMap.TryGetValue(resType, out resourceObject) && resourceObject.isShowing())
        {
            Debug.Log("SetMyRecognizeMode___________________________" + mode);
            if (mode > 0)
            {
                ((IBITResourceRecognizeObject)resourceObject).setRecognizeEnable(true);
            }
            else {
                ((IBITResourceRecognizeObject)resourceObject).setRecognizeEnable(false);
            }
            isChange = true;
        }
        if (isChange)
        {
            recognizeMode = mode;
        }
    }

    /// <summary>
    /// A hit on a row hides and deselects the resource list, then adds the resource through the
    /// normal show path.
    /// </summary>
    public void onResScrollClick(GameObject obj, PointerEventData eventData)
    {
        Vector2 posV2;
        int resKey = 0;
        posV2 = eventData.position;
        int listPosVal = findClickItem(posV2.x, posV2.y, out resKey);
        if (listPosVal >= 0 && listPosVal < resCount)
        {
            isResListShow = false;
            resourceRadioButton.setSelected(false);
            GameObjectPanelExtend.setVisible(ResScrollObj, false);
            doAddRes(resKey, false);
        }
    }

    /// <summary>
    /// Same as the resource list, but the pick goes through the practice path. The index bound is
    /// resCount, which is at least the number of practice rows.
    /// </summary>
    public void onPracticeResScrollClick(GameObject obj, PointerEventData eventData)
    {
        Vector2 posV2;
        int resKey = 0;

        posV2 = eventData.position;
        int listPosVal = findPracticeClickItem(posV2.x, posV2.y, out resKey);
        if (listPosVal >= 0 && listPosVal < resCount)
        {
            isPracticeListShow = false;
            practiceRadioButton.setSelected(false);
            GameObjectPanelExtend.setVisible(PracticeResScrollObj, false);
            doAddRes(resKey, true);
        }
    }

    /// <summary>
    /// Converts the click's y into the content's local space: click y minus the list's y plus layer
    /// height, minus the content's scroll y. A row counts as hit only in the upper half of its
    /// height; for example, a row with top -8 and height 32 matches when -24 &lt; y &lt; -8. It
    /// returns the row index and parses the key from the row's name.
    /// </summary>
    private int findPracticeClickItem(float clickX, float clickY, out int resKey)
    {
        GameObject tempItem;
        int result = -1;
        int len = 0;
        float DeltaY;
        resKey = 0;

        float temPY;
        float contentH;
        float deltaH;
        float PY;
        float curObjH;
        // The layer size is measured on the first click and then cached, with 0 meaning not yet
        // measured.
        if (layerH == 0)
        {
            layerH = GameObjectPanelExtend.getContentRectSize(ControlLayer).y;
            layerW = GameObjectPanelExtend.getContentRectSize(ControlLayer).x;
        }
        len = practiceResItemObjs.Count;

        //缺少滚动条的偏移量
        DeltaY = GameObjectPanelExtend.getPosition(PracticeResScrollObj).y;
        contentH = GameObjectPanelExtend.getContentSize(PracticeResScrollObj).y;
        PY = GameObjectPanelExtend.getPosition(PracticeResScrollListContentObj).y;
        temPY = clickY - (DeltaY + layerH) - PY;


        for (int i = 0; i < len; i++)
        {
            tempItem = practiceResItemObjs[i];
            curObjH = GameObjectPanelExtend.getContentSize(tempItem).y;
            deltaH = GameObjectPanelExtend.getPosition(tempItem).y;
            if (temPY < deltaH && temPY > deltaH - curObjH / 2)
            {
                result = i;
                string intStr = tempItem.name;
                int.TryParse(intStr, out resKey);
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Same conversion as the practice hit-test, but over resCount rows and the full row height;
    /// for example, a row with top -48 and height 32 matches when -80 &lt; y &lt; -48.
    /// </summary>
    private int findClickItem(float clickX, float clickY, out int resKey)
    {
        GameObject tempItem;
        int result = -1;
        float DeltaY;
        resKey = 0;

        float temPY;
        float contentH;
        float deltaH;
        float PY;
        float curObjH;
        if (layerH == 0)
        {
            layerH = GameObjectPanelExtend.getContentRectSize(ControlLayer).y;
            layerW = GameObjectPanelExtend.getContentRectSize(ControlLayer).x;
        }

        //缺少滚动条的偏移量
        DeltaY = GameObjectPanelExtend.getPosition(ResScrollObj).y;
        contentH = GameObjectPanelExtend.getContentSize(ResScrollObj).y;
        PY = GameObjectPanelExtend.getPosition(ResScrollListContentObj).y;
        temPY = clickY - (DeltaY + layerH) - PY;

        for (int i = 0; i < resCount; i++)
        {
            tempItem = resItemObjs[i];
            deltaH = GameObjectPanelExtend.getPosition(tempItem).y;
            curObjH = GameObjectPanelExtend.getContentSize(tempItem).y;
            if (temPY < deltaH && temPY > deltaH - curObjH)
            {
                result = i;
                string intStr = tempItem.name;
                int.TryParse(intStr, out resKey);
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Refreshes the clock text every frame only while recording, so the display freezes on pause
    /// and restart sets it back to 00:00:000.
    /// </summary>
    void Update()
    {
        if (isRecording)
        {
            eventLineTimerCount = calcTimeLine();
            String testStr = TimeUtil.TimeUtil.millisSecToStr(eventLineTimerCount, 1);
            TimerText.text = testStr;
        }

    }

    /// <summary>
    /// Receives every Unity log message through the subscription made in initJsonAndLogFile; it
    /// takes no action for any log type.
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type)
    {

        if (type != LogType.Error)
        {
            if (type == LogType.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Coroutine that runs 250 frames, summing Time.deltaTime in microseconds. It then logs that
    /// sum next to the wall-clock time elapsed, to compare frame time against real time.
    /// </summary>
    IEnumerator testIEnum()
    {
        testTim = GuiUtil.currentMillisecond();
        Debug.Log("startTime_____________" + testTim);
        int tc = 0;
        int i = 0;
        while (i < 250)
        {
            i++;
            tc += (int)(Time.deltaTime * 1000 * 1000);
            Debug.Log("deltaTime_______________________" + Time.deltaTime);
            yield return 0;
        }

        ulong offTime = GuiUtil.currentMillisecond() - testTim;
        Debug.Log("startTime_____________tcount  real - suppose" + tc / 1000 + "    " + offTime + " - " + 250 * Time.deltaTime * 1000 + "   " + 1000 * 4);
        yield return 0;
    }
};
