/*
 * Runs the lesson editor: a main video plays in a MediaPlayer while the user places resources on
 * its timeline, and show, hide, play, pause, scroll and data actions become BITEvents stamped with
 * absolute millisecond times. Start picks a setup path from router parameters, fills allResMap,
 * creates one display object per resource type and wires callbacks that record through
 * addToEventList. Events gathered between startAddEvent and stopAddEvent are merged into sorted
 * maps keyed by absolute time, which hold data events both split apart and folded into child
 * arrays. Saving turns the linear map into JSON with relative offsets and uploads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using BestHTTP;
using SimpleJSON;
using LitJson;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using AOT;
using BIT;
using Qiniu;
using GUtil;
using TimeLine;
using UtilExtend;
using Assets.Scripts.Utils;
using Time = UnityEngine.Time;

/// <summary>
/// 教录播放器-制作器-逻辑脚本
/// </summary>
public class BITMakerL : MonoBehaviour, ICanvasRaycastFilter
{
    /// <summary>
    /// The three top-level layers found by name in Awake. ControlLayer holds menus, lists and
    /// dialogs. VideoLayer holds the main video display and the recording display node.
    /// ContentLayer is the parent that resource objects are shown into by doShowRes.
    /// </summary>
    private GameObject ControlLayer;
    private GameObject VideoLayer;
    private GameObject ContentLayer;

    /// <summary>
    /// Scroll view listing every resource in allResMap. Its content child receives one item per
    /// resource in preloadResourceObject, and findClickItem turns a click on it into a resource id.
    /// </summary>
    private GameObject ResScrollObj;
    /// <summary>
    /// Scroll view listing only practice-capable resources (chord, stave, tuner, external video
    /// stave). Clicks go through findPracticeClickItem and add the resource in practice mode.
    /// </summary>
    private GameObject PracticeResScrollObj;
    private GameObject ViewPortObj;
    private GameObject ResScrollListContentObj;
    private GameObject PracticeResScrollListContentObj;
    private GameObject AddResObj;
    /// <summary>
    /// Cover panel laid over the video while a demo video is recorded; in edit mode 2 a click on it
    /// toggles the video controls.
    /// </summary>
    private GameObject CoverUIObj;
    private GameObject VideoControlObj;
    private GameObject VideoPlayBtnObj;
    /// <summary>
    /// Menu shown during demo-video recording in place of the main menu; its retake and go-back
    /// items call reTakeDemoVideo and gobackMaster.
    /// </summary>
    private GameObject demoVideoMenuObj;
    private GameObject retakeMenuObj;
    private GameObject gobackmenuObj;
    /// <summary>
    /// Text that shows the demo clock while a demo take is recording; Update refreshes it.
    /// </summary>
    private GameObject staveVideoTimerObj;
    private GameObject btnObj;
    /// <summary>
    /// Component on the stop-explain button. doAddRes and doSubTimeLineEvent arm it with the
    /// resource of an open practice segment, and onStopExplain reads that resource back to close
    /// the segment.
    /// </summary>
    private VOff voff;
    /// <summary>
    /// Button on the cover panel; its clicks toggle the video controls only while the edit mode is
    /// 2.
    /// </summary>
    private Button CoverBtn;

    //录制视频的节点
    public static GameObject videoRecordDisplayNode;
    /// <summary>
    /// Play/pause toggle of the main video; PlayVideo and PauseVideo keep its selected state in
    /// step with isVideoPlaying.
    /// </summary>
    private RadioButton videoPlayRadioBtn;
    private Toggle PracticeMode;
    private Text TimerText;
    private Text staveVideoText;
    /// <summary>
    /// Main camera listener; goPreview disables it when it loads the preview scene without the
    /// router.
    /// </summary>
    private AudioListener audioListener;

    /// <summary>
    /// Player of the main lesson video. Outside demo-video recording, its current time in
    /// milliseconds is the clock that stamps every event.
    /// </summary>
    public MediaPlayer mediaPlayer;
    /// <summary>
    /// Normalized 0..1 seek bar. Update writes playback progress into it and seekVideo reads it
    /// back, so a value of 0.25 on a 120000 ms video means 30000 ms.
    /// </summary>
    public Slider videoSeekSlider;

    /**************************************************UI变量*************************************************/

    #region UI变量
    private DisplayUGUI videoDisplayUGUI;
    /// <summary>
    /// Number of entries in allResMap when the lists were built; both click handlers accept an item
    /// index only below this count.
    /// </summary>
    private int resCount = 0;
    /// <summary>
    /// Records for recorded demo videos, one appended per gobackMaster; onSaveClick sends them with
    /// the lesson upload and restart empties the list.
    /// </summary>
    private List<UpdateMaterialInfo> materialInfoList = new List<UpdateMaterialInfo>();
    /// <summary>
    /// Every resource this editor can place, keyed by resource id. Whichever init path runs
    /// replaces it wholesale; it filters loaded events and supplies names and types for events and
    /// flags.
    /// </summary>
    private Dictionary<int, BITResource> allResMap;
    /// <summary>
    /// One display object per resource type, created in preloadResourceObject. The stave, internal
    /// video stave and external video stave keys all point to the same stave object, so playStave
    /// and pauseStave reach it through any of the three.
    /// </summary>
    private Dictionary<ResourceType, IBITResourceObject> resObjectsMap = new Dictionary<ResourceType, IBITResourceObject>();
    /// <summary>
    /// Resources referenced by events, keyed by id. usedResList holds the same resources in
    /// first-use order, and only that list is written into the resources array of the saved JSON.
    /// </summary>
    private Dictionary<int, BITResource> usedResMap = new Dictionary<int, BITResource>();
    private List<BITResource> usedResList = new List<BITResource>();
    /// <summary>
    /// Events of the current editing session in arrival order. Consecutive data samples for the
    /// same resource are folded into the last entry's children, and stopAddEvent commits the whole
    /// list to the sorted maps.
    /// </summary>
    private List<BITEvent> recordingEventList = new List<BITEvent>();
    /// <summary>
    /// Second session list; it is cleared at session boundaries and appended after
    /// recordingEventList when addEditorEventsToMaps commits a session.
    /// </summary>
    private List<BITEvent> pausedEventList = new List<BITEvent>();
    private List<string> usedResJsons = new List<string>();
    private List<string> eventJsons = new List<string>();
    /// <summary>
    /// Merge maps for events made while the video is paused at the locked time. Each keeps only the
    /// latest event per resource type, so repeated changes at one moment collapse into a single
    /// state. This map holds the last Show or Hidden.
    /// </summary>
    private Dictionary<ResourceType, BITEvent> ObjsStatusMap = new Dictionary<ResourceType, BITEvent>();
    private Dictionary<ResourceType, BITEvent> SetIndexMap = new Dictionary<ResourceType, BITEvent>();
    private Dictionary<ResourceType, BITEvent> SetRecognizeMap = new Dictionary<ResourceType, BITEvent>();
    private Dictionary<ResourceType, BITEvent> ScollMap = new Dictionary<ResourceType, BITEvent>();
    /// <summary>
    /// Latest tuner, chord or stave data event per resource type made at the paused moment.
    /// </summary>
    private Dictionary<ResourceType, BITEvent> PlaybackDataMap = new Dictionary<ResourceType, BITEvent>();
    /// <summary>
    /// Scratch lists that collect the children of the data event currently being extended in
    /// addToEventList; clearChildrenTmpDatas empties all four whenever a new event is appended
    /// instead of merged.
    /// </summary>
    private List<BITEventData_Move> scrollDatas = new List<BITEventData_Move>();
    private List<BITEventData_ChordData> chordDatas = new List<BITEventData_ChordData>();
    private List<BITEventData_TunerData> tunerDatas = new List<BITEventData_TunerData>();
    private List<BITEventData_StaveData> staveDatas = new List<BITEventData_StaveData>();
    /// <summary>
    /// Tuner frequencies gathered while the editor's own recognition is set to the tuner kind.
    /// </summary>
    private List<float> tunerFres = new List<float>();
    /// <summary>
    /// Height in pixels of one list item. List content height is count times (perHight + 8), so
    /// five resources give 5 * 72 = 360.
    /// </summary>
    public int perHight = 64;
    /// <summary>
    /// Items of the full resource list in allResMap order; findClickItem walks it in step with
    /// resCount.
    /// </summary>
    private List<GameObject> resItemObjs = new List<GameObject>();
    /// <summary>
    /// Clones of practice-capable items placed in the practice list, walked by
    /// findPracticeClickItem.
    /// </summary>
    private List<GameObject> practiceResItemObjs = new List<GameObject>();
    private GameObject TimeLineObj;
    private GameObject menuObj;
    /// <summary>
    /// Main menu items for adding a resource, adding a practice segment, preview and save;
    /// initListener binds each one.
    /// </summary>
    private GameObject addResMenuObj;
    private GameObject practiceMenuObj;
    private GameObject previewMenuObj;
    private GameObject saveMenuObj;
    private GameObject itemOprateObj;
    private GameObject RecognizeSettingObj;
    private GameObject tunerPracticeSettingObj;
    private GameObject demoVideoRecordObj;
    private GameObject toastObj;
    private GameObject videoDurationObj;
    private GameObject saveUIObj;
    private GameObject restartObj;
    private GameObject saveObj;
    private GameObject quitObj;
    private GameObject closeSaveUIObj;
    private GameObject stavePracticeSettingObj;
    private GameObject chordPracticeSettingObj;
    private VerticalLayoutGroup vLayoutGroup;
    private VerticalLayoutGroup practiceVLayoutGroup;
    /// <summary>
    /// Size of ControlLayer, read on the first list click while layerH is 0 and then reused to
    /// shift click Y into list space.
    /// </summary>
    private float layerW;
    private float layerH;
    /// <summary>
    /// Timeline bar on the seek slider. It holds a mode (0 outside a session, 1 and 2 during one as
    /// set here), the lock time that decides merging in addToEventList, and the event flags.
    /// </summary>
    private TimeLineSlider timeLineBar;
    /// <summary>
    /// Operation overlay handed to resource objects; registerAllCallback creates a new one each
    /// time it runs, so this field holds the latest.
    /// </summary>
    private ItemOperate itemOperate;
    /// <summary>
    /// Dialog components: the recognition dialog reports to onSetRecognize, and the tuner, stave
    /// and chord practice dialogs report their rules to the setting callbacks wired in
    /// initListener.
    /// </summary>
    private RecognizeSettingDialog recognizeSettingDialog;
    private TunerPracticeSetting tunerPracticeSetting;
    private StavePracticeSetting stavePracticeSetting;
    private ChordPracticeSetting chordPracticeSetting;

    /// <summary>
    /// Selected states of the list and record buttons; they are cleared when the matching list
    /// closes or a demo take ends.
    /// </summary>
    private RadioButton practiceRadioButton;
    private RadioButton resourceRadioButton;
    private RadioButton demoVideoRecordRadioButton;
    private Text toastText;
    private Text videoDurationText;
    #endregion UI变量

    /**************************************************UI变量*************************************************/

    /**************************************************逻辑变量*************************************************/
    #region UI逻辑

    private int eventLineTimerCount = 0;
    /// <summary>
    /// Main-video time saved when normal recording pauses or a demo video begins; onDemoVideoBegin
    /// also builds the demo file name from it.
    /// </summary>
    private int lastTimeLine = 0;
    /// <summary>
    /// Absolute time of the previous recorded event. getAbsTimesAndOffTime subtracts it to get each
    /// event's offset and then advances it.
    /// </summary>
    private int lastEventTime = 0;
    /// <summary>
    /// The editor's own recognition kind; studentRecognizeMode is the kind recorded for students.
    /// Both take the codes below from onSetRecognize.
    /// </summary>
    private int recognizeMode = 0;
    private int studentRecognizeMode = 0;
    /// <summary>
    /// Recognition kind codes chosen per resource type in onSetRecognize: tuner, chord and stave
    /// each have one, and anything else is NONE_REC.
    /// </summary>
    private int NONE_REC = 0;
    private int TUNER_REC = 1;
    private int CHORD_REC = 2;
    private int STAVE_REC = 3;
    /// <summary>
    /// 编辑状态
    /// 0-无操作
    /// 1-视频暂停状态下
    /// 2-视频播放状态下
    /// </summary>
    private int currentEditMode = 0;
    /// <summary>
    /// Main video length in ms, set when the player reports its metadata.
    /// </summary>
    private int videoDuration = 0;
    /// <summary>
    /// Pieces used to assemble the saved JSON by hand; genJson wraps them as
    /// {"events":[...],"resources":[...]}.
    /// </summary>
    private string EventJsonPrefix = "\"events\":[";
    private string ResJsonPrefix = "\"resources\":[";
    private string JsonArrSuffix = "]";

    /// <summary>
    /// Demo-video clock. In demo mode calcTimeLine returns wall-clock ms since
    /// lastStartTimeStampDemoVideo plus lastTimeLineDemoVideo, the time already recorded before the
    /// last pause.
    /// </summary>
    private ulong lastStartTimeStampDemoVideo = 0;
    private int lastTimeLineDemoVideo = 0;
    /// <summary>
    /// Wall-clock stamp taken when normal recording starts or a demo take ends.
    /// </summary>
    private ulong lastStartTimeStamp = 0;
    /// <summary>
    /// Resource id of the internal video stave whose demo is being recorded; gobackMaster uses it
    /// as the key in savedDemoVideoDict.
    /// </summary>
    private int demoResId = 0;

    /// <summary>
    /// JSON produced by the last saveRecord or goPreview; onSaveClick sends it both as a form field
    /// and, base64-encoded, through the native SDK.
    /// </summary>
    private string currentSavedJson;
    /// <summary>
    /// Full path of the demo file being recorded; startRecordDemoVideo deletes any file already at
    /// this path.
    /// </summary>
    private string currentDemoVideoFilePath;
    private string demoVideoName;
    /// <summary>
    /// Demo videos to upload on save, mapping resource id to a path relative to persistentDataPath;
    /// created lazily in beginVideoProcess.
    /// </summary>
    private Dictionary<int, string> savedDemoVideoDict;
    private UpdateMaterialInfo currentDemoVideoInfo;

    /// <summary>
    /// Event stores keyed by absolute ms. The decompressed map holds every data sample as its own
    /// event; the linear map holds the same timeline with runs of same-resource data events folded
    /// into one event with children, and is what gets saved and drawn.
    /// </summary>
    private SortedDictionary<int, BITEvent> DeCompressedEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();
    private SortedDictionary<int, BITEvent> LinearEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();
    private SortedDictionary<int, BITEvent> CompressedEventsTimeSortedMap = new SortedDictionary<int, BITEvent>();// 将结果压缩 <结果展示时间，输入事件列表(Scroll,Chord,Tuner)>
    private SortedDictionary<int, List<int>> timeTagSortedEventsTimeMap = new SortedDictionary<int, List<int>>();// 记录时间Tag，时间Tag之后导致的事件列表

    /// <summary>
    /// Native capture flags set by createVideoProcess, startVideoCapture and the stop methods;
    /// gobackMaster checks them to stop capture and processing.
    /// </summary>
    private bool isRecordEnable = false;
    private bool isRecording = false;
    private bool isSaved = false;
    private bool isSubTimeLine = false;
    /// <summary>
    /// Demo mode switches calcTimeLine to the wall-clock demo clock and makes addToEventList skip
    /// merging and lock handling. The demo recording flag is also what startRecord and pauseRecord
    /// use as the general recording flag.
    /// </summary>
    private bool isDemoVideoRecordMode = false;
    private bool isDemoVideoRecording = false;
    private bool isDemoVideoCompleted = false;
    /// <summary>
    /// Toggle states of the two resource lists; showing one list always hides the other.
    /// </summary>
    private bool isResListShow = false;
    private bool isPracticeListShow = false;
    private bool isBeginRecording = false;
    private bool isVideoPlaying = false;
    /// <summary>
    /// True between startAddEvent and stopAddEvent; while set, resource play, pause, scroll, remove
    /// and recognition callbacks also switch the edit mode and the timeline mode.
    /// </summary>
    private bool isAddEventStarting = false;
    /// <summary>
    /// When true, init also loads the events found in the local JSON.
    /// </summary>
    private bool isTestIncomingData = false;
    /// <summary>
    /// Selects which stave pauseStave and resumeStave act on: Normal targets the ordinary stave
    /// only while it is playing, DemoVideo targets the internal video stave.
    /// </summary>
    private BITMakerL.PauseType pauseType = PauseType.Normal;
    /// <summary>
    /// Main-video time at which the current editing session began; the events committed by that
    /// session are listed under it in timeTagSortedEventsTimeMap.
    /// </summary>
    private int currentTimeTag = 0;
    /// <summary>
    /// Absolute time where an open practice segment started, or -1 when none is open; onStopExplain
    /// passes it as the start of its conflict check.
    /// </summary>
    private int practiceBeginShowTime = -1;
    private string videoPath;
    private string lessonId;
    private string editMaterialId;
    private string videoRecordPath;
    private BITEvent testBitEvent;
    /// <summary>
    /// Test timer state used by testIEnum.
    /// </summary>
    private ulong testTim = 0;
    private int testEventCount = 1000;
    /// <summary>
    /// Absolute time of the previous scroll, tuner, chord and stave sample. A value of 0 makes the
    /// next sample start a new run with child time 0; otherwise the child time is the gap, e.g.
    /// samples at 4000 and 4080 give 0 and 80.
    /// </summary>
    private int lastMove = 0;
    private int lastTuner = 0;
    private int lastChord = 0;
    private int lastStave = 0;
    /// <summary>
    /// Optional output; genJson writes each JSON it produces here when it is set.
    /// </summary>
    private StreamWriter writer;
    /// <summary>
    /// Size in pixels of the external texture that updateCallBack creates for the recording
    /// display; const so the static callback can use it.
    /// </summary>
    private const int WIDTH = 1280;
    private const int HIGHT = 720;
    private int dzWidth = 1280;
    private int dzHight = 720;


    /// <summary>
    /// Visibility and playback flags per resource type. stashVisibleStatus fills the showing flags
    /// and restorVisibleStatus applies them back; isStavePlaying is set by onPlay, cleared by
    /// onEnd, and gates pauseStave and resumeStave in Normal mode.
    /// </summary>
    public struct ModuleStatus
    {
        //稳步练习模块的显示隐藏状态
        public bool isStavePlaying;
        public bool isStaveShowing;
        public bool isTunerShowing;
        public bool isChordShowing;
        public bool isImageShowing;
        public bool isTextShowing;
        public bool isVideoShowing;
        public bool isAudioShowing;
    }
    /// <summary>
    /// Which pause and resume path the stave follows. onPlay sets DemoVideo for an internal video
    /// stave, and onEnd and onDemoVideoEnd return it to Normal.
    /// </summary>
    public enum PauseType
    {
        Normal = 0,
        DemoVideo = 1,
        Change = 2
    }

    /// <summary>
    /// Set back to its default, all flags false, by restart.
    /// </summary>
    private BITMakerL.ModuleStatus modulesStatus = default(BITMakerL.ModuleStatus);

    #endregion UI逻辑


    /**************************************************UI逻辑*************************************************/

    /**************************************************核心校验模块*************************************************/
    #region 核心校验模块
    private bool needBlockAllCtrlUI = false;
    #endregion 核心校验模块
    /**************************************************核心校验模块*************************************************/
    /// <summary>
    /// 屏蔽部分ControlUI的鼠标点击事件
    /// </summary>
    /// <param name="sp"></param>
    /// <param name="eventCamera"></param>
    /// <returns></returns>
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // Unity asks this before delivering a raycast to this graphic; returning false while
        // needBlockAllCtrlUI is set makes the element ignore every pointer hit.
        return !needBlockAllCtrlUI;
    }

    #region 请求脚本

    /// <summary>
    /// 请求回调脚本
    /// </summary>
    static APIRequest.APIResponseCallback apiResponseCallback;

    /// <summary>
    /// 七牛回调脚本
    /// </summary>
    static QiniuHelper.QiniuUploadCompleteHandler qiniuUploadCallback;

    #endregion

    //录制视频的参数
    static Texture2D videoRecordTexture = null;

    /// <summary>
    /// 采集视频事件的函数
    /// </summary>
    /// <param name="texPtr"></param>
    /// <param name="flag"></param>
    [MonoPInvokeCallback(typeof(VideoProcessUpdateCallback))]
    static private void updateCallBack(System.IntPtr texPtr, int flag)
    {
        // Static because native code calls it through a MonoPInvokeCallback delegate. The first
        // call wraps the native texture pointer in a 1280x720 BGRA32 external texture and puts a
        // sprite of it on videoRecordDisplayNode; later calls only repoint that texture, so Awake
        // must have set the display node before the first frame arrives.
        if (videoRecordTexture != null)
        {
            videoRecordTexture.UpdateExternalTexture(texPtr);
            return;
        }

        Debug.Log("TextureId Update Create is " + texPtr);
        videoRecordTexture = Texture2D.CreateExternalTexture(WIDTH, HIGHT, TextureFormat.BGRA32, false, false, texPtr);
        Sprite s = Sprite.Create(videoRecordTexture, new Rect(0, 0, WIDTH, HIGHT), new Vector2(0.5f, 0.5f));
        videoRecordDisplayNode.GetComponent<Image>().sprite = s;
    }

    private void adJustControlSize()
    {
        ScreenResolution.SetAppropriateResolution();
    }

    /// <summary>
    /// 初始化控件列表
    /// </summary>
    private void Awake()
    {
        // The resolution is adjusted before any child is looked up. Every lookup below goes by
        // child name, so the prefab hierarchy and these names must match.
        adJustControlSize();

        ControlLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "ControlLayer");
        VideoLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "VideoLayer");
        ContentLayer = GameObjectPanelExtend.getChildByName(this.gameObject, "ContentLayer");
        toastObj = GameObjectPanelExtend.getChildByName(this.gameObject, "ToastContainer");
        toastText = GameObjectPanelExtend.getChildByName(toastObj, "Text").GetComponent<Text>();

        btnObj = GameObjectPanelExtend.getChildByName(ControlLayer, "Button");
        var btn = btnObj.GetComponent<Button>();
        // This button ends a practice segment that doSubTimeLineEvent opened with a nonzero
        // voffMode.
        btn.onClick.AddListener(onStopExplain);
        voff = btnObj.GetComponent<VOff>();

        ResScrollObj = GameObjectPanelExtend.getChildByName(ControlLayer, "ResScroll");
        ViewPortObj = GameObjectPanelExtend.getChildByName(ResScrollObj, "Viewport");
        ResScrollListContentObj = GameObjectPanelExtend.getChildByName(ViewPortObj, "Content");

        PracticeResScrollObj = GameObjectPanelExtend.getChildByName(ControlLayer, "PracticeResScroll");
        // The practice list content sits under the same Viewport and Content path as the full
        // list.
        PracticeResScrollListContentObj = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(PracticeResScrollObj, "Viewport"), "Content");

        AddResObj = GameObjectPanelExtend.getChildByName(ControlLayer, "AddRes");
        CoverUIObj = GameObjectPanelExtend.getChildByName(ControlLayer, "CoverUI");

        vLayoutGroup = ResScrollListContentObj.GetComponent<VerticalLayoutGroup>();
        practiceVLayoutGroup = PracticeResScrollListContentObj.GetComponent<VerticalLayoutGroup>();
        PracticeMode = GameObjectPanelExtend.getChildByName(ControlLayer, "PrcaticeMode").GetComponent<Toggle>();
        
        CoverBtn = CoverUIObj.GetComponent<Button>();

        // Static so the native frame callback updateCallBack can reach it.
        videoRecordDisplayNode = GameObjectPanelExtend.getChildByName(VideoLayer, "VideoRecordDisplayNode");
        videoDisplayUGUI = GameObjectPanelExtend.getChildByName(VideoLayer, "DisplayUI").GetComponent<DisplayUGUI>();
        staveVideoTimerObj = GameObjectPanelExtend.getChildByName(ControlLayer, "StaveVideoTimer");
        staveVideoText = staveVideoTimerObj.GetComponent<Text>();

        VideoControlObj = GameObjectPanelExtend.getChildByName(ControlLayer, "VideoControl");
        TimerText = GameObjectPanelExtend.getChildByName(VideoControlObj, "Timer").GetComponent<Text>();
        videoDurationObj = GameObjectPanelExtend.getChildByName(VideoControlObj, "VideoDuration");

        VideoPlayBtnObj = GameObjectPanelExtend.getChildByName(VideoControlObj, "VideoPlayRadioButton");
        videoPlayRadioBtn = VideoPlayBtnObj.GetComponent<RadioButton>();
        videoSeekSlider = GameObjectPanelExtend.getChildByName(VideoControlObj, "VideoSeekSlider").GetComponent<Slider>();

        // Needs a camera tagged MainCamera in the scene, since Camera.main is null without one.
        audioListener = Camera.main.GetComponent<AudioListener>();
        videoDurationText = videoDurationObj.GetComponent<Text>();
        // Same object as videoSeekSlider, fetched again for its TimeLineSlider component.
        TimeLineObj = GameObjectPanelExtend.getChildByName(VideoControlObj, "VideoSeekSlider");
        timeLineBar = TimeLineObj.GetComponent<TimeLineSlider>();

        menuObj = GameObjectPanelExtend.getChildByName(ControlLayer, "Menu");
        addResMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemAddRes");
        practiceMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemAddPractice");
        previewMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemPreView");
        saveMenuObj = GameObjectPanelExtend.getChildByName(menuObj, "MenuItemSave");

        demoVideoRecordObj = GameObjectPanelExtend.getChildByName(ControlLayer, "DemoVideoRecordRadioButton");

        RecognizeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "RecognizeSetting");
        recognizeSettingDialog = RecognizeSettingObj.GetComponent<RecognizeSettingDialog>();

        tunerPracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "TunerPracticeSetting");
        tunerPracticeSetting = tunerPracticeSettingObj.GetComponent<TunerPracticeSetting>();

        stavePracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "StavePracticeSetting");
        stavePracticeSetting = stavePracticeSettingObj.GetComponent<StavePracticeSetting>();

        chordPracticeSettingObj = GameObjectPanelExtend.getChildByName(ControlLayer, "ChordPracticeSetting");
        chordPracticeSetting = chordPracticeSettingObj.GetComponent<ChordPracticeSetting>();

        demoVideoMenuObj = GameObjectPanelExtend.getChildByName(ControlLayer, "DemoVideoMenu");
        retakeMenuObj = GameObjectPanelExtend.getChildByName(demoVideoMenuObj, "MenuItemRetake");
        gobackmenuObj = GameObjectPanelExtend.getChildByName(demoVideoMenuObj, "MenuItemBack");

        practiceRadioButton = practiceMenuObj.GetComponent<RadioButton>();
        resourceRadioButton = addResMenuObj.GetComponent<RadioButton>();
        demoVideoRecordRadioButton = demoVideoRecordObj.GetComponent<RadioButton>();

        saveUIObj = GameObjectPanelExtend.getChildByName(ControlLayer, "SaveUI");

        restartObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Restart");
        saveObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Save");
        quitObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Quit");
        closeSaveUIObj = GameObjectPanelExtend.getChildByName(saveUIObj, "Close");

        
    }

    private void OnEnable()
    {

    }

    private void OnDestory()
    {
        
    }

    private void InitAudioProcess()
    {
        // Starts the native audio engine in a fixed order: create, init, session reset, start,
        // then the tuner and chord analysers. The last calls switch chord and tuner calculation
        // off and general calculation on.
        int i = 19;
        AudioProcess.AudioProcess.create(32000f, i, 0);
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

    private void freeAudioProcess()
    {
        // The engine is paused before it is freed.
        int i = 19;
        AudioProcess.AudioProcess.pause();
        AudioProcess.AudioProcess.free();
    }

    /// <summary>
    /// 初始化数据结构
    /// </summary>
    public void Start()
    {
        //初始化请求头设置
        APIRequest.resetNativeHeaders();

        Singleton<CCStaveSpriteSet>.Instance.setOnParent(this.gameObject);
        // A lessonId parameter takes precedence over materialId; with neither, init loads local
        // data. Only the lessonId path is asynchronous, and setup continues in
        // onLessonDataCallback when the request returns.
        if (UnityURLRouter.Exists() && UnityURLRouter.CurrentRouter().GetCurrentParams().ContainsKey("lessonId"))
        {
            lessonId = UnityURLRouter.CurrentRouter().GetCurrentParams()["lessonId"];
            string path = "lessons/" + lessonId + "?include_children=true";
            APIRequest.Create("http://api.lessons.example:2525/v3/")
                .Send(HTTPMethods.Get, path, null, onLessonDataCallback);
        }
        else if (UnityURLRouter.Exists() 
            && UnityURLRouter.CurrentRouter().GetCurrentParams().ContainsKey("materialId"))
        {
            editMaterialId = UnityURLRouter.CurrentRouter().GetCurrentParams()["materialId"];
            initFromMeterialData();
        }
        else
        {
            Debug.Log("缺少参数!");
            init();
        }
    }


    /// <summary>
    /// 接口请求课时回调
    /// </summary>
    /// <param name="apiRequest"></param>
    /// <param name="isSuccess"></param>
    /// <param name="responseText"></param>
    private void onLessonDataCallback(APIRequest apiRequest, bool isSuccess, string responseText)
    {
        // A transport failure and a nonzero error field both only log; the editor then has no
        // resources, video or listeners.
        if (isSuccess)
        {
            JSONNode node = JSON.Parse(responseText);
            int errorCode = node["error"].AsInt;
            if (errorCode == 0)
            {
                // The server URL is mapped to a local lesson path, and that local path is what the
                // player opens and LessonData records.
                string videoUrl = (string)node["data"]["video_url"];
                string videoPath = Util.URLtoLessonPath(videoUrl, lessonId, true);
                string event_data = (string)node["data"]["event_data"];
                this.videoPath = videoPath;

                // Lesson, course and teacher fields are copied into the LessonData singleton.
                Singleton<LessonData>.Instance.lessonId = lessonId;
                Singleton<LessonData>.Instance.lessonName = (string)node["data"]["name"];
                Singleton<LessonData>.Instance.video_url = videoPath;
                Singleton<LessonData>.Instance.event_data = (string)node["data"]["event_data"];
                Singleton<LessonData>.Instance.previous_lesson_id = (string)node["data"]["previous_lesson_id"];
                Singleton<LessonData>.Instance.next_lesson_id = (string)node["data"]["next_lesson_id"];

                Singleton<LessonData>.Instance.courseData.courseId = (string)node["data"]["course"]["id"];
                Singleton<LessonData>.Instance.courseData.courseName = (string)node["data"]["course"]["name"];
                Singleton<LessonData>.Instance.courseData.bought_counseling_left = node["data"]["course"]["bought_counseling_left"].AsInt;
                Singleton<LessonData>.Instance.courseData.counseling_package_size = node["data"]["course"]["counseling_package_size"].AsInt;
                Singleton<LessonData>.Instance.courseData.counseling_package_price = node["data"]["course"]["counseling_package_price"].AsFloat;

                Singleton<LessonData>.Instance.courseData.bought_comment_left = node["data"]["course"]["bought_comment_left"].AsInt;
                Singleton<LessonData>.Instance.courseData.comment_package_size = node["data"]["course"]["comment_package_size"].AsInt;
                Singleton<LessonData>.Instance.courseData.comment_package_price = node["data"]["course"]["comment_package_price"].AsFloat;

                Singleton<LessonData>.Instance.courseData.teacherUserData.uid = node["data"]["course"]["user"]["id"].AsInt;
                Singleton<LessonData>.Instance.courseData.teacherUserData.username = (string)node["data"]["course"]["user"]["username"];
                Singleton<LessonData>.Instance.courseData.teacherUserData.nickname = (string)node["data"]["course"]["user"]["nickname"];
                Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url = (string)node["data"]["course"]["user"]["avatar_url"];

                // The voice block is optional; its URLs are read only when the node exists and is
                // not JSON null.
                if (node["data"]["course"]["user"]["voice"] != null && !node["data"]["course"]["user"]["voice"].IsNull)
                {
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A = (string)node["data"]["course"]["user"]["voice"]["voice_a_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B = (string)node["data"]["course"]["user"]["voice"]["voice_b_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C = (string)node["data"]["course"]["user"]["voice"]["voice_c_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D = (string)node["data"]["course"]["user"]["voice"]["voice_d_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E = (string)node["data"]["course"]["user"]["voice"]["voice_e_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F = (string)node["data"]["course"]["user"]["voice"]["voice_f_url"];
                }

                // Resources must be built before saved events are loaded, because
                // initEventFromIncomingData drops any event whose resource id is missing from
                // allResMap.
                var materials = node["data"]["materials"].AsArray;
                initFromAPIData(materials);

                // event_data holds previously saved events. ParseEvents also returns a resource
                // map through out, but only the events are used, filtered against the resources
                // built from materials.
                if (!string.IsNullOrEmpty(event_data))   
                {
                    Dictionary<int, BITResource> incomingResMap;
                    var incomingEventArr = BITParse.BITParse.ParseEvents(event_data, out incomingResMap, false);
                    initEventFromIncomingData(incomingEventArr);
                }
            }
            else
            {
                Debug.Log("请求报错 ");
            }
        }
        else
        {
            Debug.Log("请求报错 ");
        }
    }

    /// <summary>
    /// 初始化资源列表
    /// </summary>
    public void init()
    {
        //初始化资源列表数据
        string jsonStr = JSONUtil.LoadJsonFromFile("bitRes1.json", false);
        // With no local file, a built-in JSON with an empty events array and a fixed set of sample
        // resources is used.
        if (string.IsNullOrEmpty(jsonStr)){
            jsonStr = "{\"events\":[],\"resources\":[{\"id\":10000,\"type\":1,\"data\":{\"url\":\"guitarh.jpg\"},\"name\":\"吉他介绍图片\"},{\"id\":10001,\"type\":5,\"data\":{\"type\":0,\"stringNum\":6,\"tuneArr\":[1,2,3,4,5,6]},\"name\":\"标准吉他调音器\"},{\"id\":10002,\"type\":4,\"data\":{\"type\":0,\"stringNum\":6,\"tuneArr\":[1,2,3,4,5,6],\"capo\":0,\"chordInforArr\":[{\"name\":\"A\",\"baseFret\":1,\"fretArr\":[0,2,2,2,0,-1],\"fingerArr\":[-1,3,2,1,-1,-1]},{\"name\":\"D\",\"baseFret\":1,\"fretArr\":[2,3,2,0,-1,-1],\"fingerArr\":[1,2,1,-1,-1,-1]},{\"name\":\"E7\",\"baseFret\":1,\"fretArr\":[-1,3,1,0,2,0],\"fingerArr\":[-1,3,1,-1,2,-1]},{\"name\":\"A\",\"baseFret\":1,\"fretArr\":[0,2,2,2,0,-1],\"fingerArr\":[-1,3,2,1,-1,-1]},{\"name\":\"D\",\"baseFret\":1,\"fretArr\":[2,3,2,0,-1,-1],\"fingerArr\":[1,2,1,-1,-1,-1]},{\"name\":\"E7\",\"baseFret\":1,\"fretArr\":[-1,3,1,0,2,0],\"fingerArr\":[-1,3,1,-1,2,-1]}]},\"name\":\"吉他和弦组\"},{\"id\":10003,\"type\":6,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0},\"name\":\"曲谱全部\"},{\"id\":10004,\"type\":0,\"data\":{\"url\":\"Ukulele 翻译为夏威夷吉他、四弦琴，音译为乌克丽丽、悠可力力、尤克里里、优可乐乐，简称 Uku、Uke……没错，这么多名字都是在说一个玩意。不要纠结到底中文叫那个名字合适，你直接用 Ukulele 一词以蔽之。\"},\"name\":\"Ukulele\"},{\"id\":10005,\"type\":7,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0},\"name\":\"曲谱全部-示范弹奏\"},{\"id\":10006,\"type\":8,\"data\":{\"ralvebexName\":\"songbie.ralvebex\",\"startIndex\":0,\"endIndex\":0,\"videoUrl\":\"show.mp4\"},\"name\":\"曲谱全部-外部示范弹奏\"}]}";
        }
        // ParseEvents fills allResMap from the resources array and returns the events.
        BITEvent[] incomingEventArr = BITParse.BITParse.ParseEvents(jsonStr, out allResMap, false);

        // The local path always plays class.mp4 from StreamingAssets.
        videoPath = Application.streamingAssetsPath + "/mp4/class.mp4";
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoPath);

        // OnVideoEvent supplies the duration once metadata is ready; the timeline bar cannot be
        // sized before that.
        mediaPlayer.Events.AddListener(OnVideoEvent);
        if (isTestIncomingData)
        {
            initEventFromIncomingData(incomingEventArr);
        }

        // Display objects and list items need allResMap, so preloading follows parsing, and
        // listeners are attached last.
        preloadResourceObject();

        initListener();
    }

    /// <summary>
    /// 从已有事件数据进行初始化
    /// </summary>
    /// <param name="incomingEventArr"></param>
    private void initEventFromIncomingData(BITEvent[] incomingEventArr)
    {
        // Rebuilds the linear and decompressed maps from loaded events. Events whose resource is
        // absent from allResMap are skipped, each used resource is registered once in first-seen
        // order, and events sharing an absolute time overwrite each other so the later one in the
        // array wins.
        int time = 0;
        bool isInRes = false;
        BITEvent bitEvent;
        BITEvent[] events, DeCompressedEvents;
        int resId = 0;
        BITResource outBITRes = null;
        int incomingEvenLen = 0;

        if (incomingEventArr == null || incomingEventArr.Length == 0)
        {
            return;
        }
        // The linear, compressed and decompressed maps and the used-resource records start empty;
        // only the linear and decompressed maps are refilled below.
        this.LinearEventsTimeSortedMap.Clear();
        this.CompressedEventsTimeSortedMap.Clear();
        this.DeCompressedEventsTimeSortedMap.Clear();
        this.usedResMap.Clear();
        this.usedResList.Clear();

        incomingEvenLen = incomingEventArr.Length;
        for (int i = 0; i < incomingEvenLen; i++)
        {
            bitEvent = incomingEventArr[i];
            time = bitEvent.absoluteTime;
            resId = bitEvent.resourceId;
            isInRes = false;

            if (allResMap.TryGetValue(resId, out outBITRes)){
                isInRes = true;
            }

            if (!usedResMap.ContainsKey(resId))
            {
                int[] temArr = allResMap.Keys.ToArray();
                if (isInRes)
                {
                    usedResMap[resId] = outBITRes;
                    usedResList.Add(outBITRes);
                }
            }

            if (isInRes)
            {
                this.LinearEventsTimeSortedMap[bitEvent.absoluteTime] = bitEvent;
            }
        }

        // Linear values come out in ascending time. Decompressing splits each folded data event
        // into one event per child, e.g. a scroll at 1000 with child times 0, 100, 150 becomes
        // events at 1000, 1100 and 1250.
        events = this.LinearEventsTimeSortedMap.Values.ToArray();
        DeCompressedEvents = this.deCompressBITEvent(events);

        if(DeCompressedEvents == null || DeCompressedEvents.Length == 0)
        {
            return;
        }

        incomingEvenLen = DeCompressedEvents.Length;

        for (int i = 0; i < incomingEvenLen; i++)
        {
            bitEvent = DeCompressedEvents[i];
            time = bitEvent.absoluteTime;
            // Split events at equal times overwrite, keeping the later one.
            this.DeCompressedEventsTimeSortedMap[time] = bitEvent;
        }
    }

    private void initFromMeterialData()
    {
        // Edit-material path: one stave resource with id 0 is built from router parameters (score
        // file, score name, video path), so allResMap holds a single entry.
        string offset_time = UnityURLRouter.CurrentRouter().GetCurrentParams("offset_time");
        string localRALVEBEXPath = Util.lessonLastFilePath("0",UnityURLRouter.CurrentRouter().GetCurrentParams("ralvebexFilePath"),string.Empty);
        this.videoPath = UnityURLRouter.CurrentRouter().GetCurrentParams("videoFilePath");

        allResMap = new Dictionary<int, BITResource>();

        StaveData stveData = new StaveData();
        stveData.ralvebexName = localRALVEBEXPath;
        stveData.original_url = string.Empty;
        stveData.accompaniment_url = string.Empty;
        stveData.startIndex = 0;
        stveData.endIndex = 0;
        BITResource resource1 = new BITResource();
        resource1.id = 0;
        resource1.name = UnityURLRouter.CurrentRouter().GetCurrentParams("scoreName");
        resource1.type = ResourceType.ResourceType_Stave;
        resource1.data = stveData;
        allResMap[resource1.id] = resource1;

        // From here setup matches the other paths: open the video, listen for its events, preload
        // display objects, attach listeners.
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, this.videoPath);
        mediaPlayer.Events.AddListener(OnVideoEvent);
        preloadResourceObject();
        initListener();
    }

    /// <summary>
    /// 从服务器数据进行初始化
    /// </summary>
    /// <param name="resourcesNode"></param>
    private void initFromAPIData(JSONArray resourcesNode)
    {
        // Maps API material type strings to resource types. Unknown types are skipped and a
        // repeated id overwrites the earlier entry; each entry's data is converted by BITParse
        // with the lesson id.
        allResMap = new Dictionary<int, BITResource>();

        int len = resourcesNode.Count;
        JSONObject item;
        for (int i = 0; i < len; i++)
        {
            item = resourcesNode[i].AsObject;
            switch ((string)resourcesNode[i]["type"])
            {
                case "score":
                    BITResource resource1 = new BITResource();
                    resource1.id = resourcesNode[i]["id"].AsInt;
                    resource1.name = (string)resourcesNode[i]["name"];
                    resource1.type = ResourceType.ResourceType_Stave;
                    resource1.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource1.id] = resource1;
                    break;

                case "demo":
                    BITResource resource2 = new BITResource();
                    resource2.id = resourcesNode[i]["id"].AsInt;
                    resource2.name = (string)resourcesNode[i]["name"];
                    // A demo without a url becomes an internal video stave, whose demo video is
                    // recorded in this editor; one with a url becomes an external video stave.
                    resource2.type = string.IsNullOrEmpty((string)resourcesNode[i]["url"]) ? ResourceType.ResourceType_VideoStaveInternal : ResourceType.ResourceType_VideoStaveExternal;
                    resource2.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource2.id] = resource2;
                    break;
                case "image":
                    BITResource resource3 = new BITResource();
                    resource3.id = resourcesNode[i]["id"].AsInt;
                    resource3.name = (string)resourcesNode[i]["name"];
                    resource3.type = ResourceType.ResourceType_Image;
                    resource3.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource3.id] = resource3;
                    break;

                case "chord_group":
                    BITResource resource5 = new BITResource();
                    resource5.id = resourcesNode[i]["id"].AsInt;
                    resource5.name = (string)resourcesNode[i]["name"];

                    resource5.type = ResourceType.ResourceType_Chord;
                    resource5.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource5.id] = resource5;
                    break;
                case "tuner":
                    BITResource resource6 = new BITResource();
                    resource6.id = resourcesNode[i]["id"].AsInt;
                    resource6.name = (string)resourcesNode[i]["name"];
                    resource6.type = ResourceType.ResourceType_Tuner;
                    resource6.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource6.id] = resource6;
                    break;
                case "video":
                    BITResource resource7 = new BITResource();
                    resource7.id = resourcesNode[i]["id"].AsInt;
                    resource7.name = (string)resourcesNode[i]["name"];
                    resource7.type = ResourceType.ResourceType_Video;
                    resource7.data = BITParse.BITParse.ConvertAPIResourceData(item, lessonId); 
                    allResMap[resource7.id] = resource7;
                    break;
            }
        }

        // videoPath was set by onLessonDataCallback before this call.
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, this.videoPath);

        mediaPlayer.Events.AddListener(OnVideoEvent);
        preloadResourceObject();
        initListener();
    }

    /// <summary>
    /// 视频事件回调
    /// </summary>
    /// <param name="mp"></param>
    /// <param name="et"></param>
    /// <param name="errorCode"></param>
    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        // Only MetaDataReady does work here; every event type reaches the log line at the end.
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:

                break;
            case MediaPlayerEvent.EventType.Started:

                break;
            case MediaPlayerEvent.EventType.FirstFrameReady:

                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:

                break;
            case MediaPlayerEvent.EventType.MetaDataReady:

                // Duration drives the timeline scale, the duration label and the flag positions,
                // so flags are redrawn once it is known; e.g. 125000 ms is passed to setTotalTime
                // and shown after a slash.
                videoDuration = (int)mediaPlayer.Info.GetDurationMs();
                if (timeLineBar != null)
                {
                    timeLineBar.setTotalTime(videoDuration);
                }

                if (videoDurationText != null)
                {
                    videoDurationText.text = "/ " + TimeUtil.TimeUtil.millisSecToStr(videoDuration, 0);
                }

                updateEventLine();
                break;
        }

        Debug.Log("OnVideoEvent: " + et.ToString());
    }

    /// <summary>
    /// 添加基本的UI事件监听
    /// </summary>
    private void initListener()
    {
        // Each init path calls this once. AddListener appends, so a second call would run
        // seekVideo twice per change, while the EventTriggerListener assignments replace earlier
        // handlers.
        videoSeekSlider.onValueChanged.AddListener(seekVideo);
        EventTriggerListener.Get(ResScrollObj).onScrollClick = onResScrollClick;
        EventTriggerListener.Get(PracticeResScrollObj).onScrollClick = onPracticeResScrollClick;

        // Pressing the timeline pauses the video, so seekVideo, which ignores changes during
        // playback, can act on the drag.
        timeLineBar.setOnPointerDownCallback(OnSliderPointerDown);

        EventTriggerListener.Get(addResMenuObj).onClick = onAddResClick;
        EventTriggerListener.Get(practiceMenuObj).onClick = onPracticeClick;
        EventTriggerListener.Get(previewMenuObj).onClick = onGoPreviewClick;
        EventTriggerListener.Get(saveMenuObj).onClick = onSaveMenuClick;

        EventTriggerListener.Get(VideoLayer).onClick = onVideoClick;
        EventTriggerListener.Get(retakeMenuObj).onClick = onRetakeClick; 
        EventTriggerListener.Get(gobackmenuObj).onClick = onGobackClick;
        EventTriggerListener.Get(VideoPlayBtnObj).onClick = onVideoPlayClick;
        EventTriggerListener.Get(demoVideoRecordObj).onClick = onRecordDemoVideoClick;

        // Clicks on the save panel background do nothing.
        EventTriggerListener.Get(saveUIObj).onClick = null;
        EventTriggerListener.Get(restartObj).onClick = onRestartClick;
        EventTriggerListener.Get(saveObj).onClick = onSaveClick;
        EventTriggerListener.Get(quitObj).onClick = onQuitClick;
        EventTriggerListener.Get(closeSaveUIObj).onClick = onCloseSaveUIClick;

        // Each practice dialog reports back into doSubTimeLineEvent through these callbacks, and
        // closing one without confirming ends the editing session through onSettingClose.
        recognizeSettingDialog.setRecognizeCallback(onSetRecognize);
        tunerPracticeSetting.setSettingCallback(onTunerPracticeSettingCallback);
        tunerPracticeSetting.setCloseCallback(onSettingClose);
        stavePracticeSetting.setStavePracticeSettingCallback(onStaveSettingCallback);
        stavePracticeSetting.setCloseCallback(onSettingClose);
        chordPracticeSetting.setCloseCallback(onSettingClose);
        chordPracticeSetting.setChordPracticeSettingCallback(onChordSettingCallback);
        timeLineBar.setEventRemoveCallback(onRemoveEvent);
        CoverBtn.onClick.AddListener(onCoverUIClick);
    }

    /// <summary>
    /// 点击停止解说操作
    /// </summary>
    private void onStopExplain()
    {
        Debug.Log("onStopExplain_________");
        // Closes a practice segment. The end marker is a BranchTimeline with subType Recognize;
        // removeEvent deletes it together with its start, and checkAddResEventValid refuses
        // additions inside the span before it.
        if(voff != null)
        {
            //准备录制稳步练习的停止解说操作
            BITResource curRes = voff.GetBITResource();
            BITEvent_BranchTimeline bitEvent = new BITEvent_BranchTimeline();
            int absTime = 0, timeOff = 0;

            if (curRes == null)
            {
                return;
            }

            // This call also advances lastEventTime, even when the end marker is then rejected.
            timeOff = getAbsTimesAndOffTime(out absTime);
            bitEvent.time = absTime;
            bitEvent.resourceId = curRes.id;
            bitEvent.subType = BITEventType.BITEventType_Recognize;
            bitEvent.type = BITEventType.BITEventType_BranchTimeline;

            // The end is accepted only when checkIsThisTimeEmpty finds no event after
            // practiceBeginShowTime up to the second argument; on success the session stops, the
            // panel hides and -1 marks that no segment is open.
            if (checkIsThisTimeEmpty(this.practiceBeginShowTime, timeOff))
            {
                addToEventList(absTime, timeOff, curRes.id, bitEvent.type, bitEvent, curRes.type);
                this.stopAddEvent();
                voff.Hidden();
                practiceBeginShowTime = -1;
            }
            else
            {
                showToast("无法在该时间点进行该操作，存在冲突！");
            }
        }
    }

    private void hiddenSaveUI()
    {
        if (saveUIObj != null)
        {
            GameObjectPanelExtend.setVisible(saveUIObj, false);
        }
    }

    private void onCloseSaveUIClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        hiddenSaveUI();
    }

    private void restart()
    {
        // Returns the editor to a blank timeline: event stores and flags reset, shown objects
        // hidden without recording Hidden events, the timeline bar cleared and unlocked, and the
        // video paused at 0. allResMap, the display objects and savedDemoVideoDict are kept.
        this.usedResList.Clear();
        this.usedResMap.Clear();
        this.recordingEventList.Clear();
        this.pausedEventList.Clear();
        this.materialInfoList.Clear();

        this.DeCompressedEventsTimeSortedMap.Clear();
        this.LinearEventsTimeSortedMap.Clear();
        this.CompressedEventsTimeSortedMap.Clear();
        this.timeTagSortedEventsTimeMap.Clear();

        this.isSubTimeLine = false;
        this.isDemoVideoRecordMode = false;
        this.isDemoVideoCompleted = false;
        this.isDemoVideoRecording = false;
        this.isBeginRecording = false;
        this.isVideoPlaying = false;

        this.pauseType = PauseType.Normal;
        this.modulesStatus = default(ModuleStatus);

        this.eventLineTimerCount = 0;
        this.lastTimeLine = 0;
        this.lastEventTime = 0;

        this.recognizeMode = 0;
        this.studentRecognizeMode = 0;
        this.currentEditMode = 0;
        this.isAddEventStarting = false;

        this.clearAllItem(0);

        timeLineBar.setMode(0);
        timeLineBar.setLockTime(0);
        timeLineBar.clear();
        PauseVideo();
        seekVideoPos(0);
    }

    private void onRestartClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        restart();
        hiddenSaveUI();
    }

    /// <summary>
    /// 保存按钮点击回调
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    private void onSaveClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // saveRecord runs first so currentSavedJson includes any open editing session; every
        // upload below uses that JSON.
        saveRecord();
        if (!string.IsNullOrEmpty(lessonId))
        {
            // The same JSON goes out twice: as plain text in the event_data field of the lesson
            // update, and base64-encoded through the native SDK. Recorded demo videos go
            // separately through a token request and uploads.
            putEventData();
            if (savedDemoVideoDict != null && savedDemoVideoDict.Count > 0)
            {
                getQiniuTokens();
            }


            // The JSON string is encoded as UTF-8 bytes and then as base64 text, so quotes and
            // non-ASCII names survive the JSON upload payload unchanged.
            string base64EventStr = System.Convert.ToBase64String(
                System.Text.Encoding.UTF8.GetBytes(currentSavedJson));

            var updateEntity = new UpdateLessonInfo();
            updateEntity.event_data = base64EventStr;
            updateEntity.lessonId = lessonId;
            updateEntity.videoPath = string.Empty;
            // Carries the demo video records gathered by gobackMaster.
            updateEntity.items = materialInfoList.ToArray();

            string jsonUpload = JsonMapper.ToJson(updateEntity);
            Debug.Log(jsonUpload);
            NativeInfoSDK.uploadLessonData(jsonUpload);
        }
        else
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none,this.gameObject,"lessonId 为空");
        }

        // Independent of the lesson branch: a material id updates that material's offset, and a
        // missing id of either kind only shows a tip.
        if (!string.IsNullOrEmpty(editMaterialId))
        {
            putMaterialData();
        }
        else
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none,this.gameObject,"editMaterialId 为空");
        }

        hiddenSaveUI();
    }

    /// <summary>
    /// 提交事件数据
    /// </summary>
    void putEventData()
    {
        // Replaces the lesson's event data with currentSavedJson. The result is only reported: a
        // success tip when the error field is 0, a failure tip otherwise, and an error tip on
        // transport failure.
        Dictionary<string, string> postParams = new Dictionary<string, string>();
        postParams["event_data"] = currentSavedJson;

        APIRequest.Create("http://api.lessons.example:2525/v3/")
            .Send(HTTPMethods.Put, "lessons/" + lessonId, postParams,
           (apiRequest1, isSuccess, responseText) =>
           {
               if (isSuccess)
               {
                   JSONNode node = JSON.Parse(responseText);
                   int errorCode = node["error"].AsInt;
                   if (errorCode == 0)
                   {
                       Debug.Log("更新成功！");
                       Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "保存成功!");

                   }
                   else
                   {
                       Debug.Log("更新失败！");
                       Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "保存失败!");
                   }
               }
               else
               {
                   Debug.Log("接口报错！");
                   Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "接口报错!");
               }
           });
    }

    private void putMaterialData()
    {
        // The offset sent is the absolute time of the earliest Play event, since the linear map
        // iterates in ascending time; with no Play event it stays 0.
        var events = LinearEventsTimeSortedMap.Values.ToArray();
        int offsetTime = 0;

        for (int i = 0, size = events.Length; i < size; i++)
        {
            var curEvent = events[i];
            if (curEvent.type == BITEventType.BITEventType_Play)
            {
                offsetTime = curEvent.absoluteTime;
                break;
            }
        }

        Dictionary<string, string> postParams = new Dictionary<string, string>();
        postParams["offset_time"] = offsetTime.ToString();
        postParams["god"] = "admin";

        APIRequest.Create("http://api.lessons.example:2525/v3/")
            .Send(HTTPMethods.Put, "materials/" + editMaterialId, postParams,
           (apiRequest1, isSuccess, responseText) =>
           {
               if (isSuccess)
               {
                   JSONNode node = JSON.Parse(responseText);
                   int errorCode = node["error"].AsInt;
                   if (errorCode == 0)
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
    }

    void getQiniuTokens()
    {
        // Asks for one upload key and token per saved demo video. The response array is read by
        // index up to that count, so it must hold at least as many entries.
        var size = savedDemoVideoDict.Count;
        APIRequest.Create("http://api.lessons.example:2525/v3/")
            .Send(HTTPMethods.Put, "uploads/token?count=" + size, null, (apiRequest1, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode node = JSON.Parse(responseText);
                    int errorCode = node["error"].AsInt;
                    if (errorCode == 0)
                    {
                        string[] keys = new string[size];
                        string[] tokens = new string[size];
                        JSONArray arrItem = node["data"].AsArray;
                        for (int i = 0; i < size; i++)
                        {
                            var key = (string)arrItem[i]["key"];
                            var token = (string)arrItem[i]["token"];
                            keys[i] = key;
                            tokens[i] = token;
                        }
                        // Tokens are paired with videos by position in uploadVideos.
                        uploadVideos(keys, tokens);
                    }
                    else
                    {
                        Debug.Log("获取token失败！");
                    }
                }
                else
                {
                    Debug.Log("接口报错！");
                }
            });
    }

    void uploadVideos(string[] keys, string[] tokens)
    {
        // The i-th entry of savedDemoVideoDict in enumeration order gets the i-th key and token.
        // Stored values are relative, like /12/demoVideo65000.mp4, and are prefixed with
        // persistentDataPath; upload results are only logged.
        int i = 0;
        foreach (var item in savedDemoVideoDict)
        {
            string path = Application.persistentDataPath + item.Value;
            string key = keys[i];
            string token = tokens[i++];

            QiniuHelper.Create()
                .UploadFile(path, key, token, null, (QiniuHelper.ResultCode code,string text) =>
                {
                    Debug.Log("upload video ");
                }, false);
        }
    }

    /// <summary>
    /// 关闭制作页面
    /// </summary>
    private void quitMaker(){
        // Leaves through the scene manager's back navigation.
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

    private void quitNativePage(){
        // Android only: finishes the activity returned by UnityPlayer.currentActivity; on other
        // platforms nothing happens.
        if (PlatformUtil.isAndroid()){
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")){
                    jo.Call("finish");
                }
            }
        }
    }

    private void onQuitClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        this.quitMaker();
        hiddenSaveUI();
    }

    private void onCoverUIClick()
    {
        // Edit mode 2 means the video is playing inside an editing session; only then does the
        // cover toggle the controls.
        if(this.currentEditMode == 2)
        {
            switchVideoControlVisiableStatus();
        }
    }

    private void onRecordDemoVideoClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Toggles the demo take between paused and running; each direction does nothing if the
        // flag already matches.
        if (isDemoVideoRecording)
        {
            pauseDemoVideoRecord();
        }
        else
        {
            resumeDemoVideoRecord();
        }
    }

    private void onEditorClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData){
        switchEditMode();
    }

    private void onGobackClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData){
        gobackMaster();
    }

    /// <summary>
    /// 重新录制回调
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    private void onRetakeClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData){
        reTakeDemoVideo();
    }

    private void onVideoClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData){
        // Also tells the timeline bar that a click landed outside it.
        switchVideoControlVisiableStatus();
        if (timeLineBar != null)
        {
            timeLineBar.onOutSideClick();
        }
    }

    private void switchVideoControlVisiableStatus()
    {
        // Timeline mode 0 leaves the controls as they are; in modes 1 and 2 each call flips their
        // visibility.
        bool isvisible = false;
        if(timeLineBar.getCurrentMode() != 0)
        {
            isvisible = GameObjectPanelExtend.isVisible(VideoControlObj);
            GameObjectPanelExtend.setVisible(VideoControlObj, !isvisible);
        }
    }

    IEnumerator showVideoPlayBtn()
    {
        yield return new WaitForSeconds(2.222f);
        yield return 0;
    }

    /// <summary>
    /// 设置模块关闭回调
    /// </summary>
    private void onSettingClose()
    {
        // Closing a practice dialog ends the editing session that doAddRes started.
        stopAddEvent();
    }

    /// <summary>
    /// 视频slider拖动
    /// </summary>
    private void OnSliderPointerDown()
    {
        // PauseVideo also drops edit mode 2 back to 1.
        PauseVideo();
    }

    /// <summary>
    /// 获取当前视频位置
    /// </summary>
    /// <returns></returns>
    float getCurrentVideoPositon()
    {
        // Returns 0 when the player or its control is missing.
        float outValue = 0;
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
            outValue = mediaPlayer.Control.GetCurrentTimeMs();
        }
        return outValue;
    }

    /// <summary>
    /// 重置视频位置
    /// </summary>
    /// <param name="pos"></param>
    void seekVideoPos(float pos)
    {
        // Needs a nonzero duration; the slider becomes pos over duration, e.g. 30000 of 120000 ms
        // gives 0.25. Setting the slider fires seekVideo, which seeks again only while the video
        // is paused.
        if (mediaPlayer != null && mediaPlayer.Control != null && videoSeekSlider != null && mediaPlayer.Info != null)
        {
            mediaPlayer.Control.Seek(pos);
            videoSeekSlider.value = pos / mediaPlayer.Info.GetDurationMs();
            int offTime = (int)pos;
        } 
    }

    /// <summary>
    /// 从视频滚动条拖动视频位置
    /// </summary>
    void seekVideo(float value)
    {
        // Skipped during playback because Update writes progress into the slider each frame, which
        // fires this listener. When paused, slider value times duration is the target, e.g. 0.5 of
        // 120000 ms seeks to 60000.
        if (!isVideoPlaying)
        {
            if (mediaPlayer != null && mediaPlayer.Control != null && videoSeekSlider != null && mediaPlayer.Info != null)
            {
                mediaPlayer.Control.Seek(videoSeekSlider.value * mediaPlayer.Info.GetDurationMs());
                int offTime = (int)(videoSeekSlider.value * mediaPlayer.Info.GetDurationMs());
            }
        }
    }

    /// <summary>
    /// 视频播放控制
    /// </summary>
    void PlayVideo()
    {
        // The flag is set before playback starts; Update, seekVideo, addToEventList and the data
        // callbacks read it.
        isVideoPlaying = true;
        mediaPlayer.Control.Play();
        if (videoPlayRadioBtn != null) {
            videoPlayRadioBtn.setSelected(true);
        }
    }

    /// <summary>
    /// 视频暂停控制
    /// </summary>
    void PauseVideo()
    {
        // A pause during a playing edit (mode 2) falls back to the paused edit mode 1 on both this
        // class and the timeline bar.
        isVideoPlaying = false;
        mediaPlayer.Control.Pause();
        if(this.currentEditMode == 2)
        {
            this.currentEditMode = 1;
            this.timeLineBar.setMode(1);
        }
        if (videoPlayRadioBtn != null) {
            videoPlayRadioBtn.setSelected(false);
        }
    }

    /// <summary>
    /// 计算当前时间点及与上一事件的偏移时间
    /// </summary>
    public int getAbsTimesAndOffTime(out int timeOff){
        // Shorthand that always advances lastEventTime.
        return getAbsTimesAndOffTime(out timeOff, true);
    }

    /// <summary>
    /// 计算偏移时间并添加事件
    /// </summary>
    public int getAbsTimesAndOffTime(out int timeOff,bool updateLastEventTimeLine){
        // Returns the current timeline time and outputs its distance from the previous event, e.g.
        // lastEventTime 3000 and time 4500 give timeOff 1500. Passing false reads the offset
        // without moving lastEventTime.
        int time = calcTimeLine();
        int lastTime = lastEventTime;
        if (updateLastEventTimeLine)
        {
            lastEventTime = time;
        }
        timeOff = time - lastTime;
        return time;
    }

    /// <summary>
    /// 计算当前时间点
    /// </summary>
    /// <returns></returns>
    private int calcTimeLine(){
        // Two clocks: in demo mode, wall-clock ms since the last resume plus the time already
        // recorded, e.g. 8000 recorded and resumed 2500 ms ago gives 10500; otherwise the main
        // video position. Returns 0 when neither is available.
        int time = 0;
        if(isDemoVideoRecordMode)
        {
           ulong milSecTime = GUtil.GuiUtil.currentMillisecond();
           ulong offTime = milSecTime - lastStartTimeStampDemoVideo;
           // The ulong difference is narrowed to int.
           int resOffTime = (int)offTime;
           time = resOffTime + lastTimeLineDemoVideo;
        }
        else if(mediaPlayer != null && mediaPlayer.Control !=null){
            time = (int)mediaPlayer.Control.GetCurrentTimeMs();   
        }
        return time;
    }

    /// <summary>
    /// 计算时间偏移处理
    /// </summary>
    /// <param name="eventArr"></param>
    public void calcEventsTimeOff(BITEvent[] eventArr){
        // Rewrites each event's time from absolute to an offset from the previous event, the first
        // measured from 0, e.g. absolute 500, 1200, 1200 become 500, 700, 0. The offset is copied
        // into the typed payload too, and each item is written back into the array, so the
        // caller's array changes.
        int beginTime = 0, len = 0, timeOff = 0;
        if(eventArr == null || eventArr.Length == 0){
            return;
        }
        len = eventArr.Length;
        
        for(int i=0;i<len;i++){
            BITEvent item = eventArr[i];
            timeOff = item.absoluteTime - beginTime;
            beginTime = item.absoluteTime;
            item.time = timeOff;
            
            // For each known type the payload is cast, given the offset and stored back into obj;
            // other types keep their payload as it is.
            switch (item.type)
            {
                case BITEventType.BITEventType_Show:
                    BITEvent_Show obj1 = (BITEvent_Show)item.obj;
                    obj1.time = timeOff;
                    item.obj = obj1;
                    break;
                 case BITEventType.BITEventType_Hidden:
                    BITEvent_Hidden obj2 = (BITEvent_Hidden)item.obj;
                    obj2.time = timeOff;
                    item.obj = obj2;
                    break;
                 case BITEventType.BITEventType_Play:
                    BITEvent_Play obj3 = (BITEvent_Play)item.obj;
                    obj3.time = timeOff;
                    item.obj = obj3;
                    break;
                 case BITEventType.BITEventType_Pause:
                    BITEvent_Pause obj4 = (BITEvent_Pause)item.obj;
                    obj4.time = timeOff;
                    item.obj = obj4;
                    break;
                 case BITEventType.BITEventType_Scroll:
                    BITEvent_Scroll obj5 = (BITEvent_Scroll)item.obj;
                    obj5.time = timeOff;
                    item.obj = obj5;
                    break;
                 case BITEventType.BITEventType_Drag:
                    BITEvent_Drag obj6 = (BITEvent_Drag)item.obj;
                    obj6.time = timeOff;
                    item.obj = obj6;
                    break;
                 case BITEventType.BITEventType_SetIndex:
                    BITEvent_SetIndex obj7 = (BITEvent_SetIndex)item.obj;
                    obj7.time = timeOff;
                    item.obj = obj7;
                    break;
                 case BITEventType.BITEventType_TunerData:
                    BITEvent_TunerData obj8 = (BITEvent_TunerData)item.obj;
                    obj8.time = timeOff;
                    item.obj = obj8;
                    break;
                 case BITEventType.BITEventType_ChordData:
                    BITEvent_ChordData obj9 = (BITEvent_ChordData)item.obj;
                    obj9.time = timeOff;
                    item.obj = obj9;
                    break;
                 case BITEventType.BITEventType_StaveData:
                    BITEvent_StaveData obj10 = (BITEvent_StaveData)item.obj;
                    obj10.time = timeOff;
                    item.obj = obj10;
                    break;
                 case BITEventType.BITEventType_Recognize:
                    BITEvent_SetRecognize SetRecognizeItem = (BITEvent_SetRecognize)item.obj;
                    SetRecognizeItem.time = timeOff;
                    item.obj = SetRecognizeItem;
                    break;
                case BITEventType.BITEventType_BranchTimeline:
                    BITEvent_BranchTimeline BranchTimelineItem = (BITEvent_BranchTimeline)item.obj;
                    BranchTimelineItem.time = timeOff;
                    item.obj = BranchTimelineItem;
                    break;
                default:
                    break;
            }
            eventArr[i] = item;
        }
    }

    /// <summary>
    /// 计算数据事件偏移时间
    /// </summary>
    /// <param name="dataEvent"></param>
    private void calcDataEventTimeOff(BITEvent dataEvent){
        // Computes, for each child of a data event, its gap from the previous child's time and
        // assigns it to that child, the first getting 0; children at 1000, 1100, 1250 give 0, 100,
        // 150. Event types without child arrays are left alone.
        int beginTime = 0,timeOff = 0,len=0;
        switch (dataEvent.type)
        {
            case BITEventType.BITEventType_Scroll:
                BITEvent_Scroll scrollItem = (BITEvent_Scroll)dataEvent.obj;
                BITEventData_Move[] scrollChildren = scrollItem.children;
                len = scrollChildren!=null ? scrollChildren.Length : 0 ;
                for (int i = 0; i < len; i++)
                {
                    BITEventData_Move child = scrollChildren[i];
                    if (i == 0)
                    {
                        timeOff = 0;
                    }
                    else
                    {
                        timeOff = child.time - beginTime;
                    }
                    beginTime = child.time;
                    child.time = timeOff;
                }
                break;
            case BITEventType.BITEventType_Drag:
                BITEvent_Drag dragItem = (BITEvent_Drag)dataEvent.obj;
                BITEventData_Move[] dragChildren = dragItem.children;
                len = dragChildren != null ? dragChildren.Length : 0;
                for (int i = 0; i < len; i++)
                {
                    BITEventData_Move child = dragChildren[i];
                    if (i == 0)
                    {
                        timeOff = 0;
                    }
                    else
                    {
                        timeOff = child.time - beginTime;
                    }
                    beginTime = child.time;
                    child.time = timeOff;
                }
                break;
            case BITEventType.BITEventType_TunerData:
                BITEvent_TunerData TunerDataItem = (BITEvent_TunerData)dataEvent.obj;
                BITEventData_TunerData[] TunerChildren = TunerDataItem.children;
                len = TunerChildren != null ? TunerChildren.Length : 0;
                for (int i = 0; i < len; i++)
                {
                    BITEventData_TunerData TunerDataChild = TunerChildren[i];
                    if (i == 0)
                    {
                        timeOff = 0;
                    }
                    else
                    {
                        timeOff = TunerDataChild.time - beginTime;
                    }
                    beginTime = TunerDataChild.time;
                    TunerDataChild.time = timeOff;
                }
                break;
             case BITEventType.BITEventType_ChordData:
                BITEvent_ChordData ChordDataItem = (BITEvent_ChordData)dataEvent.obj;
                BITEventData_ChordData[] ChordChildren = ChordDataItem.children;
                len = ChordChildren != null ? ChordChildren.Length : 0;
                for (int i = 0; i < len; i++)
                {
                    BITEventData_ChordData ChordDataChild = ChordChildren[i];
                    if (i == 0)
                    {
                        timeOff = 0;
                    }
                    else
                    {
                        timeOff = ChordDataChild.time - beginTime;
                    }
                    beginTime = ChordDataChild.time;
                    ChordDataChild.time = timeOff;
                }
                break;
            case BITEventType.BITEventType_StaveData:
                BITEvent_StaveData StaveDataItem = (BITEvent_StaveData)dataEvent.obj;
                BITEventData_StaveData[] StaveChildren = StaveDataItem.children;
                len = StaveChildren != null ? StaveChildren.Length : 0;
                for (int i = 0; i < len; i++)
                {
                    BITEventData_StaveData StaveDataChild = StaveChildren[i];
                    if (i == 0)
                    {
                        timeOff = 0;
                    }
                    else
                    {
                        timeOff = StaveDataChild.time - beginTime;
                    }
                    beginTime = StaveDataChild.time;
                    StaveDataChild.time = timeOff;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 临时存储状态
    /// 记录改变状态
    /// </summary>
    void stashStatus()
    {
        // Stash and restore form a pair: stash records which resource types are visible and pauses
        // the stave, restore applies the recorded visibility and resumes it, both following the
        // current pauseType.
        stashVisibleStatus();
        pauseStave();
    }

    /// <summary>
    /// 从临时存储恢复到之前的状态
    /// 记录改变状态
    /// </summary>
    void restoreStatus()
    {
        restorVisibleStatus();
        resumeStave();
    }

    /// <summary>
    /// 记录可见性状态
    /// </summary>
    void stashVisibleStatus()
    {
        // For each resource that has a display object, records whether its type is showing.
        // Resources of one type share one object, so every resource of that type reports the same
        // state.
        foreach (var item in this.allResMap)
        {
            if(item.Value != null && item.Value.obj != null && item.Value.obj.GetBITResource() != null )
            {
                IBITResourceObject io = item.Value.obj;
                ResourceType rt = io.GetBITResource().type;
                switch (rt)
                {
                    case ResourceType.ResourceType_Image:
                        this.modulesStatus.isImageShowing = io.isShowing();
                        break;
                    case ResourceType.ResourceType_Video:
                        this.modulesStatus.isVideoShowing = io.isShowing ();
                        break;
                    case ResourceType.ResourceType_Audio:
                        this.modulesStatus.isAudioShowing = io.isShowing();
                        break;
                    case ResourceType.ResourceType_Text:
                        this.modulesStatus.isTextShowing = io.isShowing ();
                        break;
                    case ResourceType.ResourceType_Chord:
                        this.modulesStatus.isChordShowing = io.isShowing();
                        break;
                    case ResourceType.ResourceType_Stave:
                        this.modulesStatus.isStaveShowing = io.isShowing();
                        break;
                    case ResourceType.ResourceType_Tuner:
                        this.modulesStatus.isTunerShowing = io.isShowing();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 恢复可见性状态
    /// </summary>
    void restorVisibleStatus()
    {
        // Only objects whose state differs from the stash are switched, by activating or
        // deactivating their GameObject.
        foreach (var item in this.allResMap)
        {
            if(item.Value != null && item.Value.obj != null && item.Value.obj.GetBITResource() != null )
            {
                IBITResourceObject io = item.Value.obj;
                BITResource res = io.GetBITResource();
                ResourceType rt = res.type;
                switch (rt)
                {
                    case ResourceType.ResourceType_Image:
                        if(this.modulesStatus.isImageShowing != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isImageShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Video:
                        if(this.modulesStatus.isVideoShowing != io.isShowing ())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isVideoShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Audio:
                        if(this.modulesStatus.isAudioShowing != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isAudioShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Text:
                        if(this.modulesStatus.isTextShowing != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isTextShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Chord:
                        if(this.modulesStatus.isChordShowing != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isChordShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Stave:
                        if(this.modulesStatus.isStaveShowing != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isStaveShowing);
                        }
                        break;
                    case ResourceType.ResourceType_Tuner:
                        if(this.modulesStatus.isTunerShowing  != io.isShowing())
                        {
                            io.GetGameObject().SetActive(this.modulesStatus.isTunerShowing);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 暂停五线谱
    /// </summary>
    void pauseStave()
    {
        // In Normal mode the ordinary stave is paused only if onPlay marked it playing; in
        // DemoVideo mode the internal video stave is paused regardless. Change mode does neither.
        if(pauseType == PauseType.Normal && this.modulesStatus.isStavePlaying)
        {
            playStave(ResourceType.ResourceType_Stave,false);
        }

        if(pauseType == PauseType.DemoVideo)
        {
            playStave(ResourceType.ResourceType_VideoStaveInternal,false);
        }
    }

    /// <summary>
    /// 继续五线谱
    /// </summary>
    void resumeStave()
    {
        // Mirror of pauseStave with the same conditions.
        if(pauseType == PauseType.Normal && this.modulesStatus.isStavePlaying)
        {
            playStave(ResourceType.ResourceType_Stave,true);
        }

        if(pauseType == PauseType.DemoVideo)
        {
            playStave(ResourceType.ResourceType_VideoStaveInternal,true);
        }
    }

    /// <summary>
    /// 播放或暂停五线谱
    /// </summary>
    /// <param name="resType"></param>
    /// <param name="bPlay"></param>
    void playStave(ResourceType resType,bool bPlay,bool countdownFlag = false){
        // Looks the stave object up by type and casts it, so resType must map to a CCStaveLayer;
        // -1 is passed for position and speed. A type with no object does nothing.
        IBITResourceObject looper;
        if(resObjectsMap.TryGetValue(resType,out looper)){
            if(bPlay){
                ((CCStaveLayer)looper).Play(countdownFlag, -1, -1);
            }else{
                ((CCStaveLayer)looper).Pause();
            }
        }
    }

    /// <summary>
    /// 播放Stave
    /// </summary>
    /// <param name="resType"></param>
    /// <param name="bPlay"></param>
    /// <param name="countdownFlag"></param>
    void playStave(ResourceType resType,bool bPlay,float x,float speed,bool countdownFlag = false){
        // Pausing also moves the stave to progress x.
        IBITResourceObject looper;
        if(resObjectsMap.TryGetValue(resType,out looper)){
            if(bPlay){
                ((CCStaveLayer)looper).Play(countdownFlag, x, speed);
            }else{
                ((CCStaveLayer)looper).Pause();
                ((CCStaveLayer)looper).setPlayProgress(x);
            }
        }
    }

    /// <summary>
    /// 重置Stave
    /// </summary>
    void resetStave(ResourceType resType){
        // Resets the stave object if that type has one.
        IBITResourceObject looper;
        if(resObjectsMap.TryGetValue(resType,out looper)){
            ((CCStaveLayer)looper).Reset();
        }
    }

    /// <summary>
    /// 开始视频录制处理
    /// </summary>
    void beginVideoProcess(int resId)
    {
        // Prepares a demo take for an internal video stave: remembers its id, pauses the main
        // video and swaps the video controls for the demo timer and the recording display.
        // Recording starts when that stave plays, through onPlay and onDemoVideoBegin.
        this.demoResId = resId;
        if (this.savedDemoVideoDict == null)
        {
            this.savedDemoVideoDict = new Dictionary<int, string>();
        }
        PauseVideo();
        GameObjectPanelExtend.setVisible(VideoControlObj, false);
        GameObjectPanelExtend.setVisible(staveVideoTimerObj, true);
        GameObjectPanelExtend.setVisible(videoRecordDisplayNode, true);
    }

    void onDemoVideoBegin(int resId)
    {
        // Runs before demo mode is switched on, so this reads the main video time; it names the
        // file, e.g. 65000 gives demoVideo65000.mp4 under persistentDataPath/lessonId/.
        this.lastTimeLine = this.calcTimeLine();
        Debug.Log("DemoVideoBeginTime_____________________" + lastTimeLine);
        isDemoVideoRecordMode = true;
        isDemoVideoCompleted = false;

        demoVideoName = "demoVideo" + lastTimeLine + ".mp4";
        currentDemoVideoFilePath = Application.persistentDataPath + "/" + lessonId + "/" + demoVideoName;
        // Material record for this take; gobackMaster appends it to materialInfoList.
        this.currentDemoVideoInfo = default(UpdateMaterialInfo);
        this.currentDemoVideoInfo.ResId = resId + string.Empty;
        this.currentDemoVideoInfo.ResType = 0;
        this.currentDemoVideoInfo.filePath = currentDemoVideoFilePath;

        pauseMasterVideo();
        startRecordDemoVideo();
    }

    void onDemoVideoEnd()
    {
        // Called from onEnd when the internal video stave finishes: the take stops, the record
        // button is deselected and hidden, and the paused list is emptied.
        isDemoVideoRecording = false;
        isDemoVideoCompleted = true;
        pauseType = PauseType.Normal;

        stopRecordDemoVideo();
        demoVideoRecordRadioButton.setSelected(false);
        GameObjectPanelExtend.setVisible(demoVideoRecordObj, false);
        lastStartTimeStamp = GUtil.GuiUtil.currentMillisecond();

        pausedEventList.Clear();
        pauseStave();  
    }

    /// <summary>
    /// 开始录视频
    /// </summary>
    void startRecordDemoVideo()
    {
        // Restarts the demo clock at zero: the wall-clock base becomes now and no earlier time is
        // carried over. An old file at the same path is deleted first.
        lastStartTimeStampDemoVideo = GUtil.GuiUtil.currentMillisecond();
        this.lastTimeLineDemoVideo = 0;
        isDemoVideoRecording = true;

        if (File.Exists(currentDemoVideoFilePath))
        {
            File.Delete(currentDemoVideoFilePath);
        }
    }

    void stopRecordDemoVideo()
    {

    }

    /// <summary>
    /// 暂停demo视频录制
    /// </summary>
    public void pauseDemoVideoRecord()
    {
        // Folds the time recorded so far into lastTimeLineDemoVideo, e.g. 5000 ms. The on-screen
        // timer stops because Update refreshes it only while recording.
        if (isDemoVideoRecording)
        {
            isDemoVideoRecording = false;
            this.lastTimeLineDemoVideo = this.calcTimeLine();
            this.pauseStave();
            this.pauseVideoCapture();
        }
    }

    /// <summary>
    /// 恢复暂停
    /// </summary>
    public void resumeDemoVideoRecord()
    {
        // Resetting the wall-clock base on resume leaves the paused interval out, so the clock
        // continues from the value saved at pause.
        if (!isDemoVideoRecording)
        {
            isDemoVideoRecording = true;
            this.resumeStave();
            lastStartTimeStampDemoVideo = GUtil.GuiUtil.currentMillisecond();   
            startVideoCapture();
        }
    }

    /// <summary>
    /// 重新录视频
    /// </summary>
    public void reTakeDemoVideo()
    {
        // Drops the last event if it is stave data, the self-test result of the discarded take,
        // then starts over: recording flags on, capture stopped and file deleted, stave reset and
        // played with a countdown, clock back at zero.
        int len = recordingEventList.Count;
        if (len > 0)
        {
            if (recordingEventList[len - 1].type == BITEventType.BITEventType_StaveData)
            {
                recordingEventList.RemoveAt(len - 1);
            }
        }
        isDemoVideoRecording = true;
        isDemoVideoCompleted = false;

        demoVideoRecordRadioButton.setSelected(true);
        GameObjectPanelExtend.setVisible(demoVideoRecordObj, true);

        stopVideoCapture();
        deleteRecordVideoFile();
        resetStave(ResourceType.ResourceType_VideoStaveInternal);
        playStave(ResourceType.ResourceType_VideoStaveInternal,true,true);
        startRecordDemoVideo();
    }

    /// <summary>
    /// 返回主制作流程
    /// </summary>
    public void gobackMaster()
    {
        // Ends demo mode and returns to the main editor. The relative file path is stored for
        // upload, the display and menus return to normal, the recorded stave data is moved into
        // the resource, and the editing session is stopped.
        if (isDemoVideoRecordMode)
        {
            //录好的示范视频，保存时上传
            savedDemoVideoDict[demoResId] = "/" + lessonId + "/" + demoVideoName;
        }
        this.resetVideoDisplayUI(false, ResourceType.ResourceType_VideoStaveInternal);

        if (isRecording)
        {
            stopVideoCapture();
            deleteRecordVideoFile();
        }

        if (isRecordEnable)
        {
            stopVideoProcess();
        }

        // Demo mode is cleared before dealDemoVideoStaveDataEvent, so the Show event it adds uses
        // main-video time and the normal merge and lock handling in addToEventList.
        isDemoVideoRecordMode = false;

        GameObjectPanelExtend.setVisible(demoVideoMenuObj, false);
        GameObjectPanelExtend.setVisible(staveVideoTimerObj, false);
        GameObjectPanelExtend.setVisible(VideoControlObj, true);
        GameObjectPanelExtend.setVisible(menuObj, true);
        GameObjectPanelExtend.setVisible(CoverUIObj, false);
        GameObjectPanelExtend.setVisible(demoVideoRecordObj, false);
        GameObjectPanelExtend.setVisible(videoRecordDisplayNode, false);

        dealDemoVideoStaveDataEvent();
        materialInfoList.Add(currentDemoVideoInfo);
        this.stopAddEvent();
        isDemoVideoCompleted = false;
    }

    /// <summary>
    /// 缓存自测模式下的五线谱数据
    /// </summary>
    void dealDemoVideoStaveDataEvent()
    {
        // If the last recorded event is stave data, it is removed from the list and its children
        // and the demo file name are written into the resource's VideoStaveData in usedResMap. A
        // BranchTimeline Show event for that resource is then added at the current main-video time
        // with offset 0.
        BITEvent bitEvent;
        BITResource res;
        VideoStaveData vedioStaveData;
        int time = 0, len = 0;

        len = recordingEventList.Count;
        if (len > 0)
        {
            bitEvent = recordingEventList[len - 1];
            if (bitEvent.type == BITEventType.BITEventType_StaveData)
            {
                //从录制事件列表移除StaveData事件
                recordingEventList.RemoveAt(len - 1);
                BITEvent_StaveData eventStave = (BITEvent_StaveData)bitEvent.obj;
                int resId = eventStave.resourceId;
                //将自测课件数据存储到到视频课件数据中
                if (usedResMap.TryGetValue(resId, out res))
                {
                    if (res.data != null)
                    {
                        // The resource data must be VideoStaveData here; the cast throws
                        // otherwise.
                        vedioStaveData = (VideoStaveData)res.data;
                        vedioStaveData.children = eventStave.children;
                        vedioStaveData.videoUrl = this.demoVideoName;
                        res.data = vedioStaveData;
                        usedResMap[resId] = res;

                        //增加一个Show事件
                        time = (int)mediaPlayer.Control.GetCurrentTimeMs();
                        BITEvent_BranchTimeline event2 = new BITEvent_BranchTimeline();
                        event2.limitTime = 0;
                        event2.resourceId = res.id;
                        event2.time = 0;
                        event2.type = BITEventType.BITEventType_BranchTimeline;
                        event2.subType = BITEventType.BITEventType_Show;
                        addToEventList(0,time, res.id, event2.type, event2, res.type);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 暂停主视频
    /// </summary>
    void pauseMasterVideo()
    {
        // Only logs; beginVideoProcess has already paused the main video.
        Debug.Log("pauseMasterVideo________________");
    }

    /// <summary>
    /// 恢复主视频
    /// </summary>
    void resumeMasterVideo()
    {
        
        Debug.Log("resumeMasterVideo________________");
    }

    /// <summary>
    /// 创建录制视频流程
    /// </summary>
    void createVideoProcess()
    {
        // Marks processing enabled and capture idle; gobackMaster checks isRecordEnable to stop
        // processing.
        int needDisPlay = 1;//是否需要渲染
        isRecording = false;
        isRecordEnable = true;

    }

    /// <summary>
    /// 停止录制视频流程
    /// </summary>
    void stopVideoProcess()
    {
        isRecording = false;
        isRecordEnable = false;
        Debug.Log("stopVideoProcess");
    }

    /// <summary>
    /// 开始录制视频
    /// </summary>
    void startVideoCapture()
    {
        // Sets the capture flag and logs the demo file name.
        if (!isRecording)
        {
            isRecording = true;
        }

        Debug.Log("startVideoCapture: " + this.demoVideoName);
    }

    /// <summary>
    /// 暂停录制视频
    /// </summary>
    void pauseVideoCapture()
    {
        Debug.Log("pauseVideoCapture");
    }

    /// <summary>
    /// 停止录制视频
    /// </summary>
    void stopVideoCapture()
    {
        // Clears the capture flag and logs.
        isRecording = false;
        Debug.Log("stopVideoCapture: " + this.demoVideoName);
    }

    void deleteRecordVideoFile()
    {
        if (File.Exists(this.demoVideoName))
        {
            File.Delete(this.demoVideoName);
        }
        Debug.Log("deleteRecordVideoFile: " + this.demoVideoName);
    }

    /// <summary>
    /// 开始录制
    /// </summary>
    public void startRecord()
    {
        // Starts normal recording unless the recording flag is already set: merged paused events
        // are flushed, the stave resumes and the video plays.
        if (!isDemoVideoRecording)
        {
            startRecordEvents();
            PlayVideo();
        }
        else
        {
            Debug.Log("Record already Started_________________");
        }
    }

    /// <summary>
    /// 开始录制事件
    /// </summary>
    void startRecordEvents()
    {
        // Flushing before clearing turns the latest paused state per type into real events ahead
        // of whatever is recorded next. The clock base is taken for whichever mode is active.
        isDemoVideoRecording = true;
        addPausedEventsToRecordEventList();
        clearPausedEventsMergeMaps();
        pausedEventList.Clear();
        this.resumeStave();

        if (this.isDemoVideoRecordMode)
        {
            lastStartTimeStampDemoVideo = GUtil.GuiUtil.currentMillisecond();
        }
        else
        {
            lastStartTimeStamp = GUtil.GuiUtil.currentMillisecond();
        }
    }

    /// <summary>
    /// 暂停录制
    /// </summary>
    public void pauseRecord()
    {
        // Saves the current timeline time into the clock matching the mode, then pauses stave and
        // video; when not recording it only logs.
        if (isDemoVideoRecording)
        {
            Debug.Log("PauseRecording_________________");
            this.pausedEventList.Clear();

            isDemoVideoRecording = false;
            if (this.isDemoVideoRecordMode)
            {
                this.lastTimeLineDemoVideo = this.calcTimeLine();
            }
            else
            {
                this.lastTimeLine = this.calcTimeLine();
            }

            pauseStave();
            PauseVideo();
        }
        else
        {
            Debug.Log("Record already Stop");
        }
    }

    /// <summary>
    /// 保存菜单点击回调
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onSaveMenuClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        showSaveUI();
    }

    /// <summary>
    /// 显示保存界面
    /// </summary>
    private void showSaveUI()
    {
        if(saveUIObj != null)
        {
            GameObjectPanelExtend.setVisible(saveUIObj, true);
        }
    }

    /// <summary>
    /// Builds JSON from the linear map in ascending time; genJson rewrites the time fields of that
    /// array as offsets on the way.
    /// </summary>
    public string getCurrentJson()
    {
        string outPut;

        BITEvent[] eventArr = this.LinearEventsTimeSortedMap.Values.ToArray();
        outPut = genJson(eventArr);
        
        return outPut;
    }

    /// <summary>
    /// 保存录制
    /// </summary>
    public void saveRecord()
    {
        // An open editing session is closed first so its events reach the linear map before
        // serialising.
        if(isAddEventStarting)
        {
            this.stopAddEvent();
        }

        string curJson  =  getCurrentJson();
        currentSavedJson = curJson;
        Debug.LogWarning(curJson);

        isSaved = true;
    }

    /// <summary>
    /// 预览按钮回调
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onGoPreviewClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        goPreview();
    }

    public void goPreview()
    {
        // Unlike saveRecord, an open session is not stopped here, so only events already committed
        // to the linear map are previewed.
        currentSavedJson = getCurrentJson();

        Debug.Log(currentSavedJson);
        Dictionary<string, string> extraParams = new Dictionary<string, string>();
        extraParams["mode"] = "preview";
        extraParams["mainVideoPath"] = videoPath;
        extraParams["eventJSON"] = currentSavedJson;
        extraParams["lessonId"] = lessonId;
        // With a router, the player route receives the JSON, video path and lesson id as
        // parameters. Without one they go through PlayerPrefs (recordPath, bitJSON, preViewMode 1)
        // and the BITPlayer scene is loaded by name, replacing this one.
        if(UnityURLRouter.Exists())
        {
            UnityURLRouter.CurrentRouter().OpenWithParams("unity://class/play",extraParams);
        }
        else
        {
            PlayerPrefs.SetString("recordPath", videoPath);
            PlayerPrefs.SetString("bitJSON", currentSavedJson);
            PlayerPrefs.SetInt("preViewMode", 1);
            if (audioListener != null)
            {
                audioListener.enabled = false;
            }
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("BITPlayer");
        }
    }

    /// <summary>
    /// Empties the five merge maps; callers do this right after each flush so the same paused state
    /// is not appended twice.
    /// </summary>
    private void clearPausedEventsMergeMaps()
    {
        this.ObjsStatusMap.Clear();
        this.SetIndexMap.Clear();
        this.SetRecognizeMap.Clear();
        this.ScollMap.Clear();
        this.PlaybackDataMap.Clear();
    }

    private void addPausedEventToMergeMap(BITEvent bitEvent)
    {
        // The resource id must be a key of allResMap; the indexer throws otherwise. Entries are
        // keyed by resource type, so a later event of the same kind and type replaces the earlier
        // one; Play and Drag events are not kept.
        BITResource res = allResMap[bitEvent.resourceId];
        ResourceType resType = res.type;

        switch (bitEvent.type)
        {
            case BITEventType.BITEventType_Show:
                ObjsStatusMap[resType] = bitEvent;
                break;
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
                PlaybackDataMap[resType] = bitEvent;
                break;
            case BITEventType.BITEventType_ChordData:
                PlaybackDataMap[resType] = bitEvent;
                break;
            case BITEventType.BITEventType_StaveData:
                PlaybackDataMap[resType] = bitEvent;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 把记录的事件按照顺序添加到事件列表
    /// </summary>
    private void addPausedEventsToRecordEventList()
    {
        // Appends the merged paused events, going through resObjectsMap type by type in the order
        // Show, SetIndex, Recognize, Scroll, Hidden. Each gets a growing shift of 10 ms steps
        // counted across all types, e.g. two events at 5000 become 5010 and 5020, so they stay
        // distinct and ordered in maps keyed by time.
        int PerOffTime = 1;
        int AllOffTime = 10;
        BITEvent bitEvent;

        foreach (var item in this.resObjectsMap)
        {
            if (this.ObjsStatusMap.TryGetValue(item.Key,out bitEvent) && bitEvent.type == BITEventType.BITEventType_Show)
            {
                bitEvent.absoluteTime = bitEvent.absoluteTime + PerOffTime * AllOffTime;
                PerOffTime++;
                recordingEventList.Add(bitEvent);
            }
            if (this.SetIndexMap.TryGetValue(item.Key,out bitEvent))
            {
                bitEvent.absoluteTime = bitEvent.absoluteTime + PerOffTime * AllOffTime;
                PerOffTime++;
                recordingEventList.Add(bitEvent);
            }
            if (this.SetRecognizeMap.TryGetValue(item.Key,out bitEvent))
            {
                bitEvent.absoluteTime = bitEvent.absoluteTime + PerOffTime * AllOffTime;
                PerOffTime++;
                recordingEventList.Add(bitEvent);
            }
            if (this.ScollMap.TryGetValue(item.Key,out bitEvent))
            {
                bitEvent.absoluteTime = bitEvent.absoluteTime + PerOffTime * AllOffTime;
                PerOffTime++;
                recordingEventList.Add(bitEvent);
            }
            if (this.ObjsStatusMap.TryGetValue(item.Key,out bitEvent) && bitEvent.type == BITEventType.BITEventType_Hidden)
            {
                bitEvent.absoluteTime = bitEvent.absoluteTime + PerOffTime * AllOffTime;
                PerOffTime++;
                recordingEventList.Add(bitEvent);
            }
        }
    }

    /// <summary>
    /// Serialises each event's typed payload with JsonUtility in array order; a type missing from
    /// the switch contributes an empty string. Null input gives an empty list.
    /// </summary>
    public List<string> eventsToJsonStrList(BITEvent[] eventArr)
    {
        BITEvent ev;
        string tem = string.Empty;
        int len = 0;
        List<string> jsonStrList = new List<string>();

        if (eventArr == null)
        {
            return jsonStrList;
        }
        len = eventArr.Length;

        for (int i = 0; i < len; i++)
        {
            tem = string.Empty;
            ev = eventArr[i];
            switch (ev.type)
            {
                case BITEventType.BITEventType_Show:
                    BITEvent_Show event1 = (BITEvent_Show)ev.obj;
                    tem = JsonUtility.ToJson(event1);
                    break;
                case BITEventType.BITEventType_Hidden:
                    BITEvent_Hidden event2 = (BITEvent_Hidden)ev.obj;
                    tem = JsonUtility.ToJson(event2);
                    break;
                case BITEventType.BITEventType_Play:
                    BITEvent_Play event3 = (BITEvent_Play)ev.obj;
                    tem = JsonUtility.ToJson(event3);
                    break;
                case BITEventType.BITEventType_Pause:
                    BITEvent_Pause event4 = (BITEvent_Pause)ev.obj;
                    tem = JsonUtility.ToJson(event4);
                    break;
                case BITEventType.BITEventType_Scroll:
                    BITEvent_Scroll event5 = (BITEvent_Scroll)ev.obj;
                    tem = JsonUtility.ToJson(event5);
                    break;
                case BITEventType.BITEventType_Drag:
                    BITEvent_Drag event6 = (BITEvent_Drag)ev.obj;
                    tem = JsonUtility.ToJson(event6);
                    break;
                case BITEventType.BITEventType_SetIndex:
                    BITEvent_SetIndex event7 = (BITEvent_SetIndex)ev.obj;
                    tem = JsonUtility.ToJson(event7);
                    break;
                case BITEventType.BITEventType_TunerData:
                    BITEvent_TunerData event8 = (BITEvent_TunerData)ev.obj;
                    tem = JsonUtility.ToJson(event8);
                    break;
                case BITEventType.BITEventType_ChordData:
                    BITEvent_ChordData event9 = (BITEvent_ChordData)ev.obj;
                    tem = JsonUtility.ToJson(event9);
                    break;
                case BITEventType.BITEventType_StaveData:
                    BITEvent_StaveData event10 = (BITEvent_StaveData)ev.obj;
                    tem = JsonUtility.ToJson(event10);
                    break;
                case BITEventType.BITEventType_Recognize:
                    BITEvent_SetRecognize SetRecognizeEvent = (BITEvent_SetRecognize)ev.obj;
                    tem = JsonUtility.ToJson(SetRecognizeEvent);
                    break;
                case BITEventType.BITEventType_BranchTimeline:
                    BITEvent_BranchTimeline BranchTimelineEvent = (BITEvent_BranchTimeline)ev.obj;
                    tem = JsonUtility.ToJson(BranchTimelineEvent);
                    break;
                default:
                    break;
            }
            jsonStrList.Add(tem);
        }
        Debug.Log("PlayEvent Count___________" + recordingEventList.Count);
        return jsonStrList;
    }

    /// <summary>
    /// 资源转化成json数组
    /// </summary>
    /// <param name="resArr"></param>
    /// <returns></returns>
    public List<string> resToJsonStrList(BITResource[] resArr){
        // Wraps each resource in the typed container matching its data class and serialises it.
        // Tuner resources go through LitJson's JsonMapper while the others use JsonUtility, and
        // each cast requires the data to be of the class named for its type.
        BITResource res;
        string tem = string.Empty;
        int len = 0;
        List<string> jsonStrList = new List<string>();
        
        if(resArr == null){
            return jsonStrList;
        }
        len = resArr.Length;
        
        for (int i = 0; i < len; i++)
        {
            res = resArr[i];
            switch (res.type)
            {
                case ResourceType.ResourceType_Text:
                case ResourceType.ResourceType_Image:
                case ResourceType.ResourceType_Audio:
                case ResourceType.ResourceType_Video:
                    ResourceSample event2 = new ResourceSample();
                    SampleData sampleData = (SampleData)res.data;
                    event2.data = sampleData;
                    event2.id = res.id;
                    event2.name = res.name;
                    event2.type = res.type;
                    tem = JsonUtility.ToJson(event2);
                    break;
                case ResourceType.ResourceType_Chord:
                    ChordGroupData chordData = (ChordGroupData)res.data;

                    BITResource_Chord event4 = new BITResource_Chord();
                    event4.data = chordData;
                    event4.id = res.id;
                    event4.name = res.name;
                    event4.type = res.type;
                    tem = JsonUtility.ToJson(event4);
                    break;
                case ResourceType.ResourceType_Tuner:
                    TunerData tunerData = (TunerData)res.data;

                    BITResource_Tuner event5 = new BITResource_Tuner();
                    event5.data = tunerData;
                    event5.id = res.id;
                    event5.name = res.name;
                    event5.type = res.type;
                    tem = JsonMapper.ToJson(event5);
                    break;
                case ResourceType.ResourceType_Stave:
                    StaveData staveData = (StaveData)res.data;

                    BITResource_Stave event6 = new BITResource_Stave();
                    event6.data = staveData;
                    event6.id = res.id;
                    event6.name = res.name;
                    event6.type = res.type;
                    tem = JsonUtility.ToJson(event6);
                    break;
                case ResourceType.ResourceType_VideoStaveInternal:
                    VideoStaveData VedioStaveInternalData = (VideoStaveData)res.data;
                    BITResource_VideoStave VedioStaveInternalRes = new BITResource_VideoStave();
                    VedioStaveInternalRes.data = VedioStaveInternalData;
                    VedioStaveInternalRes.id = res.id;
                    VedioStaveInternalRes.name = res.name;
                    VedioStaveInternalRes.type = res.type;
                    tem = JsonUtility.ToJson(VedioStaveInternalRes);
                    break;
                case ResourceType.ResourceType_VideoStaveExternal:
                    VideoStaveData VedioStaveExternalData = (VideoStaveData)res.data;
                    BITResource_VideoStave VedioStaveExternalRes = new BITResource_VideoStave();
                    VedioStaveExternalRes.data = VedioStaveExternalData;
                    VedioStaveExternalRes.id = res.id;
                    VedioStaveExternalRes.name = res.name;
                    VedioStaveExternalRes.type = res.type;
                    tem = JsonUtility.ToJson(VedioStaveExternalRes);
                    break;
                default:
                    break;
            }
            jsonStrList.Add(tem);
        }
        return jsonStrList;
    }

    /// <summary>
    /// 生成Json文件
    /// </summary>
    /// <param name="eventArr"></param>
    /// <returns></returns>
    public string genJson(BITEvent[] eventArr){
        // Produces {"events":[...],"resources":[...]}. Events first get relative times from
        // calcEventsTimeOff and are then serialised in order; resources come from usedResList.
        // Entries are joined with commas and no trailing comma.
        string result = string.Empty;
        string eventJson = string.Empty;
        string resJson = string.Empty;
        string tem001 = string.Empty;
        System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
        System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
        
        calcEventsTimeOff(eventArr);

        this.eventJsons.Clear();
        this.eventJsons = eventsToJsonStrList(eventArr);

        this.usedResJsons.Clear();
        this.usedResJsons = resToJsonStrList(usedResList.ToArray());

        for (int i = 0; i < this.eventJsons.Count; i++)
        {
            tem001 = eventJsons[i];
            sb1.Append(tem001);
            if(i != this.eventJsons.Count - 1){
                sb1.Append(",");
            }
        }

        for (int i = 0; i < usedResJsons.Count; i++)
        {
            tem001 = this.usedResJsons[i];
            sb2.Append(tem001);
            if(i != usedResJsons.Count - 1){
                sb2.Append(",");
            }
        }
        
        eventJson = EventJsonPrefix + sb1.ToString() + this.JsonArrSuffix;
        resJson = ResJsonPrefix + sb2.ToString() + this.JsonArrSuffix;
        
        // resJson always holds at least its prefix and suffix, so the resources section is always
        // written.
        if(!string.IsNullOrEmpty(resJson)){
            result = "{"+eventJson+ "," + resJson+"}";
        }else{
            result = "{"+eventJson+ "}";
        }

        if(this.writer != null){
            this.writer.Write(result);
        }
        return result;
    }

    /// <summary>
    /// 显示资源的模式选择提示界面回调
    /// 图片分为全屏展示和半屏展示模式
    /// </summary>
    /// <param name="data"></param>
    private void onImageFullDialogCallback(TipsData data)
    {
        // obj0 carries the resource and value0 its key from doAddRes; bRet true selects showMode
        // 1, the full-screen image mode that doShowRes records with x and y of -1.
        if (data.obj0 != null)
        {
            int mode = data.value0;
            int showMode = data.bRet ? 1 : 0;
            BITResource res = (BITResource)data.obj0;
            this.doShowRes(mode, res, showMode);
        }
    }

    /// <summary>
    /// 和弦练习设置回调
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="lockMode"></param>
    /// <param name="times"></param>
    /// <param name="voffMode"></param>
    void onChordSettingCallback(int resKey, int lockMode, int times, int voffMode)
    {
        // Practice rules are packed as [lockMode, times, level]; chords leave level at 0. Whether
        // the session stays open is decided by voffMode inside doSubTimeLineEvent.
        BITResource res = null;
        int[] PracticeruleArr = new int[3];
        
        PracticeruleArr[0] = lockMode;
        PracticeruleArr[1] = times;

        if (this.allResMap.TryGetValue(resKey, out res))
        {
            this.doSubTimeLineEvent(resKey, res, -1, PracticeruleArr, true,voffMode);
        }
    }

    /// <summary>
    /// 设置五线谱
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="lockMode"></param>
    /// <param name="times"></param>
    /// <param name="level"></param>
    /// <param name="voffMode"></param>
    void onStaveSettingCallback(int resKey, int lockMode, int times, int level, int voffMode)
    {
        // Stave settings fill all three rule slots, including level.
        BITResource res = null;
        int[] PracticeruleArr = new int[3];
        
        PracticeruleArr[0] = lockMode;
        PracticeruleArr[1] = times;
        PracticeruleArr[2] = level;

        if(this.allResMap.TryGetValue(resKey,out res))
        {
            this.doSubTimeLineEvent(resKey, res, -1, PracticeruleArr, true,voffMode);
        }
    }

    /// <summary>
    /// 调音器系统回调
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="lockMode"></param>
    /// <param name="PracticeruleArr"></param>
    void onTunerPracticeSettingCallback(int resKey, int lockMode, int[] PracticeruleArr, int voffMode)
    {
        // The tuner dialog supplies its own rule array, and its lockMode becomes the segment's
        // limitTime.
        BITResource res = null;

        if (this.allResMap.TryGetValue(resKey, out res))
        {
            this.doSubTimeLineEvent(resKey, res, lockMode, PracticeruleArr, true, voffMode);
        }
    }
    
    /// <summary>
    /// 添加资源
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="isSubTimeLine"></param>
    private void doAddRes(int resKey,bool isSubTimeLine)
    {
        // Entry point from both resource lists. The resource must pass checkAddResEventValid at
        // the current time, or a conflict toast shows and nothing changes. It is registered as
        // used once, an editing session starts, and then type and list decide the path: images ask
        // about full screen, practice types open their setting dialog, others go straight to
        // doSubTimeLineEvent or doShowRes.
        BITResource res = null;
        bool checkValid = false;
        int absTime = 0;

        this.allResMap.TryGetValue(resKey, out res);
        if (res != null)
        {
            absTime = calcTimeLine();
            checkValid = this.checkAddResEventValid(res, absTime);
            if (!checkValid)
            {
                this.showToast("该时间点无法添加该类型的资源，存在冲突！");
                return;
            }

            if (!usedResMap.ContainsKey(resKey))
            {
                usedResMap[resKey] = res;
                usedResList.Add(res);
            }
        }

        this.startAddEvent();

        if(res.type == ResourceType.ResourceType_Image)
        {
            TipsData tipDatas = new TipsData();
            tipDatas.value0 = resKey;
            tipDatas.obj0 = res;
            Singleton<Tipsmanager>.Instance.ShowMessageBoxWithData(this.gameObject, "提示", "是否需要全屏显示该图片",
                 "否", "是", tipDatas, onImageFullDialogCallback);
        }
        else if (res.type == ResourceType.ResourceType_VideoStaveExternal)
        {
            // An external video stave from the practice list opens the stave settings and arms the
            // stop-explain button with it; from the resource list it becomes a Show-type segment
            // directly.
            if(isSubTimeLine)
            {
                //课外资源，稳步练习
                if (this.stavePracticeSetting != null)
                {
                    this.stavePracticeSetting.show(resKey, res);
                    this.voff.setRes(res);
                }
            }
            else
            {
                this.doSubTimeLineEvent(resKey, res);
            }
        }
        else if(isSubTimeLine)
        {
            // The stop-explain button is armed with the resource before any dialog opens, so
            // onStopExplain knows which segment to close.
            this.voff.setRes(res);

            int timeLimit = -1;
            if(res.type == ResourceType.ResourceType_Tuner)
            {
                if (this.tunerPracticeSetting != null)
                {
                    int TunerType = (int)((TunerData)res.data).type;
                    this.tunerPracticeSetting.show(resKey, res, TunerType);
                }
            }
            else if(res.type == ResourceType.ResourceType_Stave )
            {
                //课内资源，稳步练习
                if (this.stavePracticeSetting != null)
                {
                    this.stavePracticeSetting.show(resKey, res);
                }
            }
            else if (res.type == ResourceType.ResourceType_Chord )
            {
                //课内资源，稳步练习
                if(this.chordPracticeSetting != null)
                {
                    this.chordPracticeSetting.show(resKey, res);
                }
            }
            else
            {
                // Other practice-list types become a segment without a rules dialog; the last
                // argument is false here because external video staves took the earlier branch.
                this.doSubTimeLineEvent(resKey,res, timeLimit, null, isSubTimeLine && res.type == ResourceType.ResourceType_VideoStaveExternal);
            }
        }
        else
        {
            this.doShowRes(resKey, res);
        }
    }

    /// <summary>
    /// 处理稳步练习
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="res"></param>
    /// <param name="ruleArr"></param>
    private void doSubTimeLineEvent(int resKey, BITResource res, int timeLimit = -1, int[] ruleArr = null,bool isSubPractice = false,int voffMode = 0)
    {
        // Records the start of a sub-timeline segment as a BranchTimeline event. Internal video
        // staves never get one here; they go through demo recording.
        if(res.type == ResourceType.ResourceType_VideoStaveInternal)
        {
            return;
        }

        int timeOff = 0, absTime = 0;

        absTime = getAbsTimesAndOffTime(out timeOff);

        BITEvent_BranchTimeline bitEvent = new BITEvent_BranchTimeline();
        bitEvent.limitTime = timeLimit;
        bitEvent.resourceId = resKey;
        bitEvent.time = timeOff;
        // Only practice-capable types carry rules, and only when some were given.
        if(res.type == ResourceType.ResourceType_Tuner
            || res.type == ResourceType.ResourceType_Chord
            || res.type == ResourceType.ResourceType_Stave
            || res.type == ResourceType.ResourceType_VideoStaveExternal)
        {
            if (ruleArr != null)
            {
                bitEvent.ruleArr = ruleArr;
            }
        }
        bitEvent.type = BITEventType.BITEventType_BranchTimeline;

        if(isSubPractice)
        {
            //稳步练习模式 Play事件
            bitEvent.subType = BITEventType.BITEventType_Play;
        }
        else
        {
            //讲解模式Show事件
            bitEvent.subType = BITEventType.BITEventType_Show;
        }
        
        Debug.Log("AddSubTimeLineEvent_________" + bitEvent.type + "  LimitTime  " + bitEvent.limitTime);
        addToEventList(timeOff,absTime, resKey, bitEvent.type, bitEvent, res.type);
        
        // voffMode 0 ends the session at once. Otherwise the session stays open with the menu
        // hidden, the stop-explain panel showing for this resource and the timeline locked at the
        // start time, which onStopExplain later reads as practiceBeginShowTime.
        if (voffMode == 0)
        {
            this.stopAddEvent();
        }
        else
        {
            GameObjectPanelExtend.setVisible(this.menuObj, false);
            this.voff.Show(res);
            this.practiceBeginShowTime = absTime;
            timeLineBar.setLockTime(absTime);
            timeLineBar.setMode(1);
        }
    }

    /// <summary>
    /// Shows the resource in ContentLayer and records a Show event. The type must already be a key
    /// of resObjectsMap, since the indexer throws for a missing key; preloadResourceObject adds
    /// every type in allResMap.
    /// </summary>
    private void doShowRes(int resKey,BITResource res,int mode = 0){
        if(res != null){
            IBITResourceObject looper = resObjectsMap[res.type];
            if(looper == null){
                looper = BITResourceObjectFactory.CreateObject(res.type);
                GameObjectPanelExtend.addChild(this.gameObject,looper.GetGameObject());
                resObjectsMap[res.type] = looper;
                registerAllCallback(looper,res);   
            }

            //图片模式
            if (res.type == ResourceType.ResourceType_Image && mode == 1){
                // Image mode 1 uses the Reserve1 show mode; everything else uses the editor mode.
                looper.Show(ContentLayer,res, BITShowMode.BITShowMode_Reserve1);
            }else{
                looper.Show(ContentLayer,res, BITShowMode.BITShowMode_Editor);
            }

            // Staves shrink the video display to make room below it; other types leave the display
            // as it is.
            resetVideoDisplayUI(true, res.type);
            
            // An internal video stave only prepares demo recording here; its Show event is added
            // later by dealDemoVideoStaveDataEvent together with the recorded data.
            if(res.type == ResourceType.ResourceType_VideoStaveInternal)
            {
                beginVideoProcess(res.id);
                return;
            }

            int timeOff = 0,absTime = 0;
            absTime = getAbsTimesAndOffTime(out timeOff);

            BITEvent_Show event1 = new BITEvent_Show();
            event1.resourceId = resKey;
            event1.time = timeOff;
            event1.type = BITEventType.BITEventType_Show;
            event1.trackIndex = 0;

            // x and y of -1 mark the full-screen image in the saved event.
            if (res.type == ResourceType.ResourceType_Image && mode == 1)
            {
                event1.x = -1;
                event1.y = -1;
            }
            addToEventList(timeOff,absTime,resKey,event1.type,event1,res.type); 
        }
    }

    /// <summary>
    /// 重置视频显示区域
    /// </summary>
    /// <param name="isShowStave"></param>
    private void resetVideoDisplayUI(bool isShowStave, ResourceType bitResourcceType)
    {
        // For the stave and internal video stave: showing sets the video display height to 450
        // with crop scaling, hiding restores the layer's full height with fit scaling.
        if (bitResourcceType == ResourceType.ResourceType_Stave 
            || bitResourcceType == ResourceType.ResourceType_Stave
            || bitResourcceType == ResourceType.ResourceType_VideoStaveInternal)
        {
            if (isShowStave == true)
            {
                GameObjectPanelExtend.setContentSizeY(videoDisplayUGUI.gameObject, 450);
                videoDisplayUGUI._scaleMode = ScaleMode.ScaleAndCrop;
            }
            else
            {
                GameObjectPanelExtend.setContentSizeY(videoDisplayUGUI.gameObject, GameObjectPanelExtend.getContentRectSize(VideoLayer).y);
                videoDisplayUGUI._scaleMode = ScaleMode.ScaleToFit;
            }
        }
    }

    /// <summary>
    /// 将事件依次添加到事件队列，同时添加事件节点到事件流
    /// </summary>
    /// <param name="time"></param>
    /// <param name="resKey"></param>
    /// <param name="type"></param>
    /// <param name="eventObj"></param>
    /// <param name="resType"></param>
    void addToEventList(int time,int absTime,int resKey,BITEventType type,object eventObj,ResourceType resType){
        // Central recorder for events. Outside demo mode, an event made while paused exactly at
        // the locked time, with events already listed, goes into the merge maps instead of the
        // list. Otherwise pending merged events are flushed first, show-type events get a timeline
        // node, the lock moves to this time, and a data sample either extends the last event's
        // children or becomes a new event.
        bool isLast = true;
        bool isSameEventType = false;
        bool isSameResource = false;
        bool isDataEvents = false;
        bool isAddToChildren = false;
        int len = 0;
        BITEvent lastEvent = new BITEvent();

        BITEvent curEvent = new BITEvent();
        curEvent.obj = eventObj;
        curEvent.absoluteTime = absTime;
        curEvent.time = time;
        curEvent.resourceId = resKey;
        curEvent.type = type;

        // isLast first means the list is not empty; for data events it is reused below to mean the
        // sample continues a run.
        isLast = recordingEventList.Count > 0;

        if (!isDemoVideoRecordMode)
        {
            // e.g. paused with the lock at 5000: showing a chord and then scrolling it twice keeps
            // only the Show and the last Scroll for that type until the next flush.
            if (!isVideoPlaying && absTime == this.timeLineBar.getLockTime() && isLast)
            {
                addPausedEventToMergeMap(curEvent);
                if(type == BITEventType.BITEventType_Scroll)
                {
                    BITEvent_Scroll sssi = (BITEvent_Scroll)curEvent.obj;
                }
                return;
            }
            string jsonStr = eventsToJsonStr(recordingEventList.ToArray());
            // Flushing here places the pending paused state ahead of the new event in the list.
            addPausedEventsToRecordEventList();
            clearPausedEventsMergeMaps();

             jsonStr = eventsToJsonStr(recordingEventList.ToArray());
        }

        // Only BranchTimeline and Show events become nodes on the timeline bar.
        if (type == BITEventType.BITEventType_BranchTimeline || type == BITEventType.BITEventType_Show)
        {
            addEventNodeToEventLine(curEvent);
            timeLineBar.setLockStartTime(absTime);
        }

        // Moving the lock to this time is what makes later paused events at the same moment merge
        // instead of being listed.
        if(!isDemoVideoRecordMode && timeLineBar != null)
        {
            this.timeLineBar.setLockTime(absTime);
            this.timeLineBar.showLockStatus();
        }

        len = recordingEventList.Count;
        isDataEvents = type == BITEventType.BITEventType_Scroll ||
            type == BITEventType.BITEventType_ChordData ||
            type == BITEventType.BITEventType_StaveData||
            type == BITEventType.BITEventType_TunerData;

         // A first sample carries child time 0 because its callback found no previous sample; a
         // nonzero time marks a continuation, e.g. a scroll with child time 80 after one for the
         // same resource is appended to that event's children.
         if(isDataEvents)
         {
            switch (type)
            {
                 case BITEventType.BITEventType_Scroll:
                    BITEvent_Scroll ScrollEve = (BITEvent_Scroll)curEvent.obj;
                    if (ScrollEve.children != null && ScrollEve.children.Length > 0)
                    {
                        isLast = ScrollEve.children[0].time != 0;
                    }
                    break;
                 case BITEventType.BITEventType_ChordData:
                    BITEvent_ChordData ChordDataEve = (BITEvent_ChordData)curEvent.obj;
                    if (ChordDataEve.children != null && ChordDataEve.children.Length > 0)
                    {
                        isLast = ChordDataEve.children[0].time != 0;
                    }
                    break;
                 case BITEventType.BITEventType_StaveData:
                    BITEvent_StaveData StaveDataEve = (BITEvent_StaveData)curEvent.obj;
                    if (StaveDataEve.children != null && StaveDataEve.children.Length > 0)
                    {
                        isLast = StaveDataEve.children[0].time != 0;
                    }
                    break;
                case BITEventType.BITEventType_TunerData:
                    BITEvent_TunerData tunerDataEve = (BITEvent_TunerData)curEvent.obj;
                    if (tunerDataEve.children != null && tunerDataEve.children.Length > 0)
                    {
                        isLast = tunerDataEve.children[0].time != 0;
                    }
                    break;
            }

            if(isLast && len > 0)
            {
                 lastEvent = recordingEventList[len-1];
                 isSameEventType = lastEvent.type == type;
                 if(isSameEventType)
                 {
                    isSameResource = lastEvent.resourceId == resKey;
                    if(isSameResource)
                    {
                        isAddToChildren = true;
                    }
                }
            }
        }

        // The merged payload replaces the last entry's obj and the entry is stored back at its
        // index.
        if (isAddToChildren)
        {
            object retObj = addToChildrenArr(time, absTime, resKey, type, eventObj, lastEvent);
            if (retObj != null)
            {
                lastEvent.obj = retObj;
                recordingEventList[len - 1] = lastEvent;
            }
        }
        else
        {
            // A new event ends any run being collected, so the scratch lists restart empty.
            clearChildrenTmpDatas(curEvent.type);
            recordingEventList.Add(curEvent);
        }

        string tem = eventsToJsonStr(recordingEventList.ToArray());
        Debug.Log(tem);

    }

    /// <summary>
    /// 清理临时存储数据
    /// </summary>
    /// <param name="eveType"></param>
    private void clearChildrenTmpDatas(BITEventType eveType)
    {
         // All four scratch lists are emptied, but the last-sample time is kept for the incoming
         // type, because its callback has just set it to this sample's time and the next gap is
         // measured from it.
         scrollDatas.Clear();
         chordDatas.Clear();
         tunerDatas.Clear();
         staveDatas.Clear();
         if (eveType != BITEventType.BITEventType_Scroll)
         {
             this.lastMove = 0;
         }
         if(eveType != BITEventType.BITEventType_TunerData)
         {
             this.lastTuner = 0;
         }
         if(eveType != BITEventType.BITEventType_ChordData)
         {
             this.lastChord = 0;
         }
         if(eveType != BITEventType.BITEventType_StaveData)
         {
             this.lastStave = 0;
         }
    }

    /// <summary>
    /// 添加到子事件队列
    /// </summary>
    /// <param name="time"></param>
    /// <param name="resKey"></param>
    /// <param name="type"></param>
    /// <param name="eventObj"></param>
    /// <param name="resType"></param>
    /// <param name="lastEvent"></param>
    private object addToChildrenArr(int time,int absTime,int resKey,BITEventType type,object eventObj,BITEvent lastEvent){
        // Extends the last event's children with the current sample. When the last event still has
        // one child, that child seeds the scratch list first, so the run becomes [first, current];
        // later samples append and the whole scratch list replaces the children each time. Returns
        // null if the sample has no children or the type is not a data type.
        switch (type)
        {
            case BITEventType.BITEventType_Scroll:
                BITEvent_Scroll curScrollEve = (BITEvent_Scroll)eventObj;
                BITEvent_Scroll lastScrollEve;
                BITEventData_Move curScrollEveData;
                if (curScrollEve.children != null && curScrollEve.children.Length > 0)
                {
                    curScrollEveData = curScrollEve.children[0];
                    lastScrollEve = (BITEvent_Scroll)lastEvent.obj;
                    if (lastScrollEve.children.Length == 1)
                    {
                        scrollDatas.Add(lastScrollEve.children[0]);
                    }
                    scrollDatas.Add(curScrollEveData);
                    lastScrollEve.children = scrollDatas.ToArray();
                    return lastScrollEve;
                }
                break;
            case BITEventType.BITEventType_ChordData:
                BITEvent_ChordData curChordEve = (BITEvent_ChordData)eventObj;
                BITEvent_ChordData lastChordEve;
                BITEventData_ChordData curChordEveData;
                if (curChordEve.children != null && curChordEve.children.Length > 0)
                {
                    curChordEveData = curChordEve.children[0];
                    lastChordEve = (BITEvent_ChordData)lastEvent.obj;
                    if (lastChordEve.children.Length == 1)
                    {
                        chordDatas.Add(lastChordEve.children[0]);
                    }
                    chordDatas.Add(curChordEveData);
                    lastChordEve.children = chordDatas.ToArray();
                    return lastChordEve;
                }
                break;
            case BITEventType.BITEventType_StaveData:
                BITEvent_StaveData curStaveEve = (BITEvent_StaveData)eventObj;
                BITEvent_StaveData lastStaveEve;
                BITEventData_StaveData curStaveEveData;
                if (curStaveEve.children != null && curStaveEve.children.Length > 0)
                {
                    curStaveEveData = curStaveEve.children[0];
                    lastStaveEve = (BITEvent_StaveData)lastEvent.obj;
                    if (lastStaveEve.children.Length == 1)
                    {
                        staveDatas.Add(lastStaveEve.children[0]);
                    }
                    staveDatas.Add(curStaveEveData);
                    lastStaveEve.children = staveDatas.ToArray();
                    return lastStaveEve;
                }
                break;
            case BITEventType.BITEventType_TunerData:
                BITEvent_TunerData curTunerEve = (BITEvent_TunerData)eventObj;
                BITEvent_TunerData lastTunerEve;
                BITEventData_TunerData curTunerEveData;
                if (curTunerEve.children != null && curTunerEve.children.Length > 0)
                {
                    curTunerEveData = curTunerEve.children[0];
                    lastTunerEve = (BITEvent_TunerData)lastEvent.obj;
                    if (lastTunerEve.children.Length == 1)
                    {
                        tunerDatas.Add(lastTunerEve.children[0]);
                    }
                    tunerDatas.Add(curTunerEveData);
                    Debug.Log("AddTuner________________fre " + curTunerEveData.fre + "______TunerDatsSize " + tunerDatas.Count);
                    lastTunerEve.children = tunerDatas.ToArray();
                    return lastTunerEve;
                }
                break;
            default:
                break;
        }
        return null;
    }

    /// <summary>
    /// 为每一个元素添加回调事件
    /// </summary>
    /// <param name="res"></param>
    public void registerAllCallback(IBITResourceObject bitResObj,BITResource res){
        // A new operation overlay is created per call and handed to the object. Every type gets
        // remove handling; audio, video and staves also report play and pause; chord, tuner and
        // staves also open recognition settings. The casts require each type's object to be the
        // matching class.
        itemOperate = ItemOperate.Create();
        itemOprateObj = itemOperate.getGameObject();

        switch(res.type){
            case ResourceType.ResourceType_Text:
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove);
                break;
            case ResourceType.ResourceType_Image:
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove);
                break;
            case ResourceType.ResourceType_Audio:
                ((IBITResourcePlayObject)bitResObj).registerPlayCallback(onPlay);
                ((IBITResourcePlayObject)bitResObj).registerPauseCallback(onPause);
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove);
                break;
            case ResourceType.ResourceType_Video:
                ((BITVideoPlayer)bitResObj).registerPlayCallback(onPlay);
                ((BITVideoPlayer)bitResObj).registerPauseCallback(onPause);
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove);
                break;
            case ResourceType.ResourceType_Chord:
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove,onSetRecognizeClick);
                ((ChordScroll)bitResObj).registerScrollCallback(onScroll);
                ((ChordScroll)bitResObj).registerChordDataCallback(onChordData);
                ((ChordScroll)bitResObj).registerSetIndexCallback(onSetIndex);
                break;
            case ResourceType.ResourceType_Tuner:
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove,onSetRecognizeClick);
                ((GuitarTuner)bitResObj).registerSetIndexCallback(onSetIndex);
                ((GuitarTuner)bitResObj).registerTunerDataCallback(onTunerData);
                break;
            case ResourceType.ResourceType_Stave:
            case ResourceType.ResourceType_VideoStaveInternal:
            case ResourceType.ResourceType_VideoStaveExternal:
                bitResObj.registerOpreateCallback(itemOprateObj,itemOperate,onRemove,onSetRecognizeClick);
                ((CCStaveLayer)bitResObj).registerPlayCallback(onPlay);
                ((CCStaveLayer)bitResObj).registerPauseCallback(onPause);
                ((CCStaveLayer)bitResObj).registerEndCallback(onEnd);
                ((CCStaveLayer)bitResObj).registerScrollCallback(onScroll);
                ((CCStaveLayer)bitResObj).registerSetIndexCallback(onSetIndex);
                ((CCStaveLayer)bitResObj).registerStaveDataCallback(onStaveData);
                break;
        }
    }

    /// <summary>
    /// 同学识谱事件
    /// </summary>
    /// <param name="isTurnOn"></param>
    public void onStudentRecognizeEvent(ResourceType resType,bool isTurnOn)
    {
        // Acts only if that type's object exists and is showing. Turning on sets recognition mode
        // 1 and off sets 2, and a Recognize event with isTurn 1 or 0 is recorded.
        IBITResourceObject looper;
        int timeOff = 0,absTime = 0;
        if(resObjectsMap.TryGetValue(resType,out looper) && looper.isShowing())
        {
             ((IBITResourceRecognizeObject)looper).setRecognizeMode(isTurnOn ? 1 : 2);

            absTime = getAbsTimesAndOffTime(out timeOff);
            int resId = looper.GetBITResource().id;
             BITEvent_SetRecognize event1 = new BITEvent_SetRecognize();
             event1.isTurn = isTurnOn ? 1 : 0;
             event1.resourceId = resId;
             event1.time = timeOff;
             event1.type = BITEventType.BITEventType_Recognize;
             addToEventList(timeOff, absTime, resId,event1.type,event1,resType);
        }
    }
    
    /********************************回调函数********************************/

    /// <summary>
    /// 资源调用play：普通音频，视频，自制谱，稳步练习
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="speed"></param>
    /// <param name="mode"></param>
    /// <param name="xPercent"></param>
    public void onPlay(IBITResourceObject resObject,float speed,int mode,float xPercent,int countdown){
        // Records a Play event for a resource object, except for the internal video stave, which
        // starts a demo take instead. In an editing session, playing a resource also switches to
        // edit mode 2 and starts the main video.
        BITEvent_Play event1 = new BITEvent_Play();
        BITResource thisRes = resObject.GetBITResource();
        int timeOff = 0,absTime = 0;

        if(this.isAddEventStarting && thisRes.type != ResourceType.ResourceType_VideoStaveInternal)
        {
            this.currentEditMode = 2;
            this.timeLineBar.setMode(2);
            this.PlayVideo();
            // The +1 keeps this event off the key of an event recorded at the same paused moment,
            // e.g. a Show at 5000 and this Play at 5001, since the maps are keyed by absolute
            // time.
            absTime = getAbsTimesAndOffTime(out timeOff) + 1;
        }
        else
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
        }

        //视频课件播放直接start
        if(thisRes.type == ResourceType.ResourceType_Stave || thisRes.type == ResourceType.ResourceType_VideoStaveInternal)
        {
            // Marks the stave as playing so pauseStave and resumeStave act on it in Normal mode.
            this.modulesStatus.isStavePlaying = true;
        }

        if (thisRes.type == ResourceType.ResourceType_VideoStaveInternal)
        {
            // Internal video stave: demo menus replace the main menu and the take begins.
            pauseType = PauseType.DemoVideo;
            GameObjectPanelExtend.setVisible(CoverUIObj, true);
            GameObjectPanelExtend.setVisible(menuObj, false);
            GameObjectPanelExtend.setVisible(demoVideoMenuObj, true);
            GameObjectPanelExtend.setVisible(demoVideoRecordObj, true);
            demoVideoRecordRadioButton.setSelected(true);
            onDemoVideoBegin(thisRes.id);
        }
        else
        {
            event1.mode = (BITPlayMode)mode;
            event1.speed = speed;
            event1.x = xPercent;
            event1.countdown = countdown;
            event1.type = BITEventType.BITEventType_Play;
            event1.time = timeOff;
            event1.resourceId = thisRes.id;
            addToEventList(timeOff, absTime, thisRes.id, event1.type, event1, thisRes.type);
        }
    }
    
    /// <summary>
    /// 资源调用pause：普通音视频，自制谱，稳步练习
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="xPercent"></param>
    public void onPause(IBITResourceObject resObject,float xPercent){
        // Records a Pause event with the object's progress x. Inside an editing session the main
        // video is paused too, and PauseVideo leaves edit mode 1 in both branches.
        BITEvent_Pause event1 = new BITEvent_Pause();
        BITResource thisRes = resObject.GetBITResource();
        int timeOff = 0,absTime = 0;

        if(this.isAddEventStarting)
        {
            this.currentEditMode = 1;
        }

        if(this.isAddEventStarting && thisRes.type != ResourceType.ResourceType_VideoStaveInternal)
        {
            this.currentEditMode = 2;
            this.timeLineBar.setMode(2);
            this.PauseVideo();
            absTime = getAbsTimesAndOffTime(out timeOff) + 1;
        }
        absTime = getAbsTimesAndOffTime(out timeOff);


        event1.time = timeOff;
        event1.type = BITEventType.BITEventType_Pause;
        event1.resourceId = thisRes.id;
        event1.x = xPercent;
        addToEventList(timeOff,absTime,thisRes.id,event1.type,event1,thisRes.type);
        Debug.LogWarning("Practice_____________________CalcTime" + absTime + "   VideoTime" + this.mediaPlayer.Control.GetCurrentTimeMs());
    }

    /// <summary>
    /// 事件回调：播放结束回调：普通音频，视频，自制谱，稳步练习
    /// </summary>
    /// <param name="resObject"></param>
    public void onEnd(IBITResourceObject resObject)
    {
        // End of playback: staves are marked as not playing, and the internal video stave also
        // ends the demo take.
        if (resObject != null)
        {
            BITResource res = resObject.GetBITResource();
            if (res.type == ResourceType.ResourceType_Stave || res.type == ResourceType.ResourceType_VideoStaveInternal)
            {
                this.modulesStatus.isStavePlaying = false;
            }
            if (res.type == ResourceType.ResourceType_VideoStaveInternal)
            {
                pauseType = PauseType.Normal;
                onDemoVideoEnd();
            }
        }
    }

    /// <summary>
    /// 小节定位回调
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="index"></param>
    public void onSetIndex(IBITResourceObject resObject,int index,int beatIndex)
    {
        // Records a SetIndex event with bar index and beat index for the object's resource.
        if (resObject != null)
        {
            BITResource res;
            BITEvent_SetIndex event1;
            int timeOff = 0,absTime = 0;
            absTime = getAbsTimesAndOffTime(out timeOff);
            res = resObject.GetBITResource();
            event1 = new BITEvent_SetIndex();

            event1.beatIndex = beatIndex;
            event1.index = index;
            event1.time = timeOff;
            event1.resourceId = res.id;
            event1.type = BITEventType.BITEventType_SetIndex;
            if(res != null){
                Debug.Log("SetIndex_____________"+ res.name);   
            }
            addToEventList(timeOff, absTime, res.id,event1.type,event1,res.type);
        }
    }

    /// <summary>
    /// 和弦滚动条滚动纪录
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public void onScroll(IBITResourceObject resObject,float xPercent,float yPercent){
        // Records one scroll sample as a single-child Scroll event. Ignored during demo recording.
        // In an editing session, the first scroll outside mode 2 only switches to mode 2 and is
        // not recorded.
        BITResource res;
        BITEvent_Scroll event1 = new BITEvent_Scroll();
        BITEventData_Move eventData = new BITEventData_Move();

        BITEventData_Move[] childrenArr = new BITEventData_Move[1];
        int timeOff = 0,absTime = 0;

        if(resObject == null || isDemoVideoRecordMode){
            return;
        }
        
        res = resObject.GetBITResource();

        if (this.isAddEventStarting && this.currentEditMode != 2 && res.type != ResourceType.ResourceType_VideoStaveInternal)
        {
            this.currentEditMode = 2;
            this.timeLineBar.setMode(2);
            return;
        }

        absTime = getAbsTimesAndOffTime(out timeOff);

        // While playing, the child time is the gap since the previous scroll, e.g. 4000 then 4080
        // give 0 and 80, so addToEventList chains them; a paused scroll always starts a new run
        // with time 0.
        if(isVideoPlaying){
            if(this.lastMove == 0){
                eventData.time = 0;
            }else{
                eventData.time = absTime - this.lastMove;
            }
            this.lastMove = absTime;
        }else{
            eventData.time = 0;
            this.lastMove = 0;
        }

        eventData.x = xPercent;
        eventData.y = yPercent;
        childrenArr[0] = eventData;
        event1.children = childrenArr;
        event1.resourceId = res.id;
        event1.time = timeOff;
        event1.type = BITEventType.BITEventType_Scroll;
        // The child gap, not the event offset, is passed as the time.
        addToEventList(eventData.time,absTime,res.id,BITEventType.BITEventType_Scroll, event1,res.type);
    }

    /// <summary>
    /// 调音器数据回调
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="fre"></param>
    public void onTunerData(IBITResourceObject resObject, float fre)
    {
        Debug.Log("onTunerData_______________" + fre);

        // Frequencies for self recognition are collected before the playing check, so they are
        // kept even while paused.
        if (this.recognizeMode == TUNER_REC)
        {
            tunerFres.Add(fre);
        }

        BITResource res;
        BITEvent_TunerData event1 = new BITEvent_TunerData();
        BITEventData_TunerData eventData = new BITEventData_TunerData();

        BITEventData_TunerData[] childrenArr = new BITEventData_TunerData[1];
        int timeOff = 0, absTime = 0;

        // Tuner samples are recorded only while the main video plays; the first of a run gets
        // child time 0 and each later one the gap from the sample before it.
        if (resObject == null || !isVideoPlaying)
        {
            return;
        }

        res = resObject.GetBITResource();
        if (isVideoPlaying)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (this.lastTuner == 0){
                eventData.time = 0;
            }else{
                eventData.time = absTime - this.lastTuner;
            }
            this.lastTuner = absTime;
        }else{
            absTime = this.lastTimeLine;
            eventData.time = 0;
            this.lastTuner = 0;
        }

        eventData.fre = fre;
        childrenArr[0] = eventData;
        event1.children = childrenArr;
        event1.resourceId = res.id;
        event1.time = timeOff;
        event1.type = BITEventType.BITEventType_TunerData;
        addToEventList(event1.time,absTime,res.id,BITEventType.BITEventType_TunerData, event1,res.type);
    }

    /// <summary>
    /// 和弦数据回调
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="statusArr"></param>
    public void onChordData(IBITResourceObject resObject, int[] statusArr)
    {
        if (this.recognizeMode == CHORD_REC){
            Debug.Log("onChordData_______________"+statusArr);
        }

        BITResource res;
        BITEvent_ChordData event1 = new BITEvent_ChordData();
        BITEventData_ChordData eventData = new BITEventData_ChordData();

        BITEventData_ChordData[] childrenArr = new BITEventData_ChordData[1];
        int timeOff = 0, absTime = 0;

        // Chord samples follow the same rule: recorded only during playback, child time 0 for a
        // new run, then gaps.
        if (resObject == null ||!isVideoPlaying){
            return;
        }

        res = resObject.GetBITResource();
        if (isVideoPlaying)
        {
            absTime = getAbsTimesAndOffTime(out timeOff);
            if (this.lastChord == 0){
                eventData.time = 0;
            }else{
                eventData.time = absTime - this.lastChord;
            }
            this.lastChord = absTime;
        }
        else{
            absTime = this.lastTimeLine;
            eventData.time = 0;
            this.lastChord = 0;
        }

        eventData.status = statusArr;
        childrenArr[0] = eventData;
        event1.children = childrenArr;
        event1.resourceId = res.id;
        event1.time = timeOff;
        event1.type = BITEventType.BITEventType_ChordData;
        addToEventList(event1.time,absTime, res.id,BITEventType.BITEventType_ChordData, event1,res.type);
    }
    
    /// <summary>
    /// 五线谱数据回调
    /// </summary>
    /// <param name="resObject"></param>
    /// <param name="beatIndex"></param>
    /// <param name="status"></param>
    /// <param name="gameScore"></param>
    public void onStaveData(IBITResourceObject resObject,int beatIndex,int status,int gameScore){
        if(this.recognizeMode == STAVE_REC){
            Debug.Log("onStaveData_______________beatIndex " + beatIndex +" status " + status +" score " + gameScore);
        }

        BITResource res;
        BITEvent_StaveData event1 = new BITEvent_StaveData();
        BITEventData_StaveData eventData = new BITEventData_StaveData();

        BITEventData_StaveData[] childrenArr = new BITEventData_StaveData[1];
        int timeOff = 0,absTime = 0;

        if(resObject == null){
            return;
        }

        // Stave data is recorded during demo recording even with the main video paused, using the
        // demo clock; otherwise it needs playback.
        if(!this.isDemoVideoRecordMode && !isVideoPlaying){
            return;
        }
        res = resObject.GetBITResource();

        absTime = getAbsTimesAndOffTime(out timeOff);

        // Gap from the previous stave sample, e.g. beats at 12000 and 12500 give 0 and then 500.
        if(lastStave == 0){
            eventData.time = 0;
        }else{
            eventData.time = absTime - lastStave;
        }

        lastStave = absTime;
        eventData.beatIndex = beatIndex;
        eventData.status = status;
        eventData.totalScore = gameScore;

        childrenArr[0] = eventData;
        event1.children = childrenArr;
        event1.resourceId = res.id;
        event1.time = timeOff;
        event1.type = BITEventType.BITEventType_StaveData;
        addToEventList(event1.time,absTime,res.id,BITEventType.BITEventType_StaveData, event1,res.type);
    }

    /// <summary>
    /// 资源调用结束拖拽：查看模式
    /// </summary>
    public void onDrag(){}

    /// <summary>
    /// 资源删除
    /// 资源调用move：视图模式下
    /// </summary>
    public void onRemove(IBITResourceObject resObject){
        // Records a Hidden event when an object is removed and ends the editing session. Removing
        // the internal video stave first leaves demo mode through gobackMaster.
        if(resObject != null){
            BITResource res;
            BITEvent_Hidden event1 = new BITEvent_Hidden();
            int timeOff = 0,absTime = 0;

            res = resObject.GetBITResource();

            if (this.isAddEventStarting)
            {
                // Removing a chord, stave, video or tuner during a session sets edit mode 1.
                if(res.type == ResourceType.ResourceType_Chord
                    || res.type == ResourceType.ResourceType_Stave
                    || res.type == ResourceType.ResourceType_Video
                    || res.type == ResourceType.ResourceType_Tuner)
                {
                    this.currentEditMode = 1;
                }
            }

            //是否屏蔽常规事件，暂时不屏蔽
            if(res.type == ResourceType.ResourceType_VideoStaveInternal){
                this.gobackMaster();
            }
            resetVideoDisplayUI(false, res.type);
            
            absTime = getAbsTimesAndOffTime(out timeOff);

            event1.time = timeOff;
            event1.resourceId = res.id;
            event1.type = BITEventType.BITEventType_Hidden;
            if(res != null){
                Debug.Log("onRemove Resource_____________"+ res.name);   
            }
            addToEventList(timeOff,absTime,res.id,event1.type,event1,res.type);
            this.stopAddEvent();
        }
    }
    /********************************回调函数********************************/

    /// <summary>
    /// 视频控制部分：
    /// 1、播放头
    /// 2、进度条
    /// 3、禁用状态根据当前模式进行显示
    /// </summary>

    /// <summary>
    /// 视频播放按钮点击
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="data"></param>
    public void onVideoPlayClick(GameObject obj,UnityEngine.EventSystems.PointerEventData data)
    { 
        switchVideoPlayStatus();
    }

    public void switchVideoPlayStatus()
    {
        // In a playing edit (mode 2) pausing also pauses the stave; otherwise the button just
        // toggles the video.
        if (this.currentEditMode == 2)
        {
            if (this.isVideoPlaying == true)
            {
                this.pauseStave();
                PauseVideo();
            }
            else
            {
                PlayVideo();
            }
        }
        else
        {
            if (this.isVideoPlaying == true)
            {
                PauseVideo();
            }
            else
            {
                PlayVideo();
            }
        }
    }

    /// <summary>
    /// 查找现有的资源Res用于稳步练习
    /// </summary>
    /// <param name="resType"></param>
    /// <param name="res"></param>
    /// <returns></returns>
    private bool findCurrentRes(ResourceType resType, out BITResource res)
    {
        // Returns true and the displayed resource of that type, or false with a new empty
        // BITResource.
        bool result = false;
        res = new BITResource();
        IBITResourceObject looper;
        if (resObjectsMap.TryGetValue(resType, out looper))
        {
            result = true;
            res = looper.GetBITResource();
        }
        return result;
    }

    /// <summary>
    /// 点击稳布练习按钮
    /// </summary>
    /// <param name="res"></param>
    /// <param name="isFree"></param>
    private void doPractice(BITResource res, bool isFree)
    {
        // Records a Play event at speed 1, starting from the stave's current progress when a stave
        // object exists. Free play only records; student play also starts the stave.
        int timeOff = 0,absTime = 0;
        absTime = getAbsTimesAndOffTime(out timeOff);

        BITEvent_Play event1 = new BITEvent_Play();
        event1.resourceId = res.id;
        event1.time = timeOff;
        event1.speed = 1;
        IBITResourceObject resObj;
        if (resObjectsMap.TryGetValue(ResourceType.ResourceType_Stave, out resObj))
        {
             event1.x = ((CCStaveLayer)resObj).getPlayProgress();
        }
        event1.type = BITEventType.BITEventType_Play;
        if(isFree)
        {
            event1.mode = BITPlayMode.BITPlayMode_FreePlay;
        }
        else
        {
            event1.mode = BITPlayMode.BITPlayMode_StudentPlay;
            this.playStave(ResourceType.ResourceType_Stave,true);
        }
        
        addToEventList(timeOff,absTime,res.id,event1.type,event1, res.type);
        Debug.LogWarning("Practice_____________________CalcTime" + absTime + "   VideoTime" + this.mediaPlayer.Control.GetCurrentTimeMs());
    }
    
    /// <summary>
    /// 资源预加载
    /// </summary>
    private void preloadResourceObject(){
        // Builds both resource lists and one display object per type. Content heights are set up
        // front from the counts, e.g. 3 practice items give 3 * 64 + 3 * 8 = 216 pixels. Serial
        // numbers start at 1 and follow allResMap order.
        int totalOff = 0,totalPracticeOff = 0,perOff = 1,practiceCount = 0;
        GameObject itemObj;
        
        resItemObjs.Clear();
        practiceResItemObjs.Clear();
        resCount = this.allResMap.Count;
        totalOff = resCount * this.perHight + resCount * 8;
        GameObjectPanelExtend.setContentSizeY(ResScrollListContentObj, totalOff);
        foreach(var kv in allResMap)
        {
            BITResource res;
            ResourceType resType;
            int resId = 0;
            res = kv.Value;
            resId = kv.Key;
            resType = res.type;
            //预加载资源的Item
            itemObj = addResItemToScroll(ResScrollListContentObj, resId, res, perOff);
            
            if(resType == ResourceType.ResourceType_Chord
                || resType == ResourceType.ResourceType_Stave
                || resType == ResourceType.ResourceType_Tuner
                || resType == ResourceType.ResourceType_VideoStaveExternal)
            {
                practiceCount++;
                GameObjectPanelExtend.addChild(PracticeResScrollListContentObj, itemObj);
                practiceResItemObjs.Add(itemObj);
            }
            else
            {
                GameObjectPanelExtend.destroy(itemObj);
            }

            perOff++;
            IBITResourceObject looper;
            // Both video stave types share the stave display object, so they are checked under the
            // stave key.
            if(resType == ResourceType.ResourceType_VideoStaveInternal || resType == ResourceType.ResourceType_VideoStaveExternal)
            {
                resType = ResourceType.ResourceType_Stave;
            }

            // The object is created from the resource's own type; for any stave kind it is then
            // stored under all three stave keys, so whichever stave resource comes first decides
            // the object class.
            if (!resObjectsMap.ContainsKey(resType))
            {
                looper = BITResourceObjectFactory.CreateObject(res.type);
                GameObjectPanelExtend.addChild(this.gameObject, looper.GetGameObject());
                registerAllCallback(looper, res);
                resObjectsMap[res.type] = looper;

                if(resType == ResourceType.ResourceType_VideoStaveInternal 
                    || resType == ResourceType.ResourceType_VideoStaveExternal 
                    || resType == ResourceType.ResourceType_Stave)
                {
                    resObjectsMap[ResourceType.ResourceType_Stave] = looper;
                    resObjectsMap[ResourceType.ResourceType_VideoStaveInternal] = looper;
                    resObjectsMap[ResourceType.ResourceType_VideoStaveExternal] = looper;
                }
            }
            // Every resource keeps a reference to its type's shared object, which stash and
            // restore read.
            res.obj = resObjectsMap[res.type];
        }

        totalPracticeOff = practiceCount * this.perHight + practiceCount * 8;
        GameObjectPanelExtend.setContentSizeY(PracticeResScrollListContentObj, totalPracticeOff);

        // Padding 8 on every side and spacing 6 for both lists.
        setResScrollListLayout(8, 8, 8, 8, 6f);
        setPracticeResScrollListLayout(8, 8, 8, 8, 6f);
    }

    /// <summary>
    /// 资源列表添加一个资源Item
    /// </summary>
    /// <param name="resKey"></param>
    /// <param name="bitResource"></param>
    private GameObject addResItemToScroll(GameObject parent, int resKey,BITResource bitResource,int serialNo){
        // Clones the text item prefab, names it after the resource id so a click can parse the id
        // back, labels it with serial number and name, sizes it to the list width and perHight,
        // and adds it to parent. The returned value is a further clone with no parent yet.
        GameObject item;
        GameObject root0,itemObj;
        Text itemText;
        int contentSizeX = 0;
        
        root0 = GameObjectPanelExtend.clone<GameObject>(UnityEngine.Resources.Load<GameObject>("Prefabs/Event/TextItem"), true, string.Empty);
        itemObj  = GameObjectPanelExtend.getChildByName(root0, "NameText");

        root0.name = resKey+"";
        GameObjectPanelExtend.setColor(itemObj, Color.white);
        root0.setAnchorPoint(new Vector2(0, 1));
        root0.setAnchorsPoint(new Vector2(0, 1));
        contentSizeX =(int)ResScrollObj.getContentSize().x;

        itemObj.setText(serialNo + ". " + bitResource.name);
        itemText = itemObj.GetComponent<Text>();
        itemText.font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        
        // Font size is 20 in the Windows editor and 24 elsewhere; the item size is the same on
        // both.
        if(Application.platform != RuntimePlatform.WindowsEditor){
            root0.setContentSize(new Vector2(contentSizeX, this.perHight));
            itemText.fontSize = 24;
        }else{
            root0.setContentSize(new Vector2(contentSizeX, this.perHight));
            itemText.fontSize = 20;
        }
        GameObjectPanelExtend.addChild(parent, root0);

        resItemObjs.Add(root0);
        
        item = GameObjectPanelExtend.clone<GameObject>(root0, false, string.Empty);
        return item;
    }
    
    /// <summary>
    /// 切换为子timeLine模式
    /// </summary>
    public void onToggleSub()
    {
        // Only sets and logs the flag.
        isSubTimeLine = true;
        Debug.Log("SubTimeLine_______Is " + isSubTimeLine);
    }

    /// <summary>
    /// 设置资源识谱模式
    /// </summary>
    /// <param name="isTurnOn"></param>
    public void setMyRecognize(ResourceType resType,bool isTurnOn){
        // Own recognition: on enables it with mode 0, off disables it with mode 2. Only a showing
        // object of that type is affected.
        IBITResourceObject looper;
        if(resObjectsMap.TryGetValue(resType,out looper) && looper.isShowing()){
            ((IBITResourceRecognizeObject)looper).setRecognizeEnable(isTurnOn);
            ((IBITResourceRecognizeObject)looper).setRecognizeMode(isTurnOn ? 0 : 2);
        }
    }

    public void onSetRecognizeClick(IBITResourceObject resObject,ResourceType resType,int currentIndex)
    {
        this.recognizeSettingDialog.show(resType,currentIndex);
    }
    
    /// <summary>
    /// 执行设置识谱
    /// </summary>
    /// <param name="isMine"></param>
    public void onSetRecognize(ResourceType resType,int index,int orginIndex){
        // index 0 turns on the editor's own recognition, 1 records student recognition on, 2 turns
        // both off and clears whichever kind orginIndex names, 0 for own and 1 for student. Types
        // other than tuner, chord and stave map to NONE_REC.
        int RecognModeType = NONE_REC;
        switch(resType)
        {
            case ResourceType.ResourceType_Tuner:
                RecognModeType = TUNER_REC;
                break;
            case ResourceType.ResourceType_Chord:
                RecognModeType = CHORD_REC;
                break;
            case ResourceType.ResourceType_Stave:
                RecognModeType = STAVE_REC;
                break;
            default:
                break;
        }

        // During a session, choosing own recognition starts playback in mode 2; the other choices
        // set mode 1.
        if(this.isAddEventStarting)
        {
            if(index == 0)
            {
                this.currentEditMode = 2;
                this.timeLineBar.setMode(2);
                this.PlayVideo();
            }
            else
            {
                this.currentEditMode = 1;
            }
        }

        if(index == 0)
        {
            //for my self
            this.recognizeMode = RecognModeType;
            setMyRecognize(resType,true);
        }
        else if(index == 1)
        {
            this.studentRecognizeMode = RecognModeType;
            this.onStudentRecognizeEvent(resType,true);
        }
        else if(index == 2)
        {
            //close him
            setMyRecognize(resType,false);
            this.onStudentRecognizeEvent(resType,false);
            if (orginIndex == 0)
            {
                this.recognizeMode = NONE_REC;
            }
            else if (orginIndex == 1)
            {
                this.studentRecognizeMode = NONE_REC;
            }
            else
            {

            }
        }
        
    }

    public void setStaveRecognize(bool recognize){
        setMyRecognize(ResourceType.ResourceType_Stave,recognize);
    }
    
    /// <summary>
    /// 列表滚动控件上的点击回调
    /// 用于选择资源添加
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onResScrollClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // A hit on a listed item hides the list and adds the resource in show mode.
        Vector2 clickPos = eventData.position;
        int resKey = 0;
        int index = findClickItem(clickPos.x, clickPos.y, out resKey);
        if (index >= 0 && index < resCount)
        {
            isResListShow = false;
            resourceRadioButton.setSelected(false);
            GameObjectPanelExtend.setVisible(ResScrollObj, false);
            doAddRes(resKey, false);
        }
    }

    /// <summary>
    /// 列表滚动控件上的点击回调
    /// 用于选择资源添加
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onPracticeResScrollClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Same as the full list but adds in practice mode; the index is still checked against the
        // full resource count.
        Vector2 clickPos = eventData.position;
       
        int resKey = 0;
        int index = findPracticeClickItem(clickPos.x, clickPos.y, out resKey);
        if (index >= 0 && index < resCount)
        {
            isPracticeListShow = false;
            practiceRadioButton.setSelected(false);
            GameObjectPanelExtend.setVisible(PracticeResScrollObj, false);
            doAddRes(resKey, true);
        }
    }


    /// <summary>
    /// 查找点击Item
    /// </summary>
    /// <param name="clickX"></param>
    /// <param name="clickY"></param>
    /// <returns></returns>
    private int findClickItem(float clickX,float clickY,out int resKey)
    {
        // Converts the click Y into list-content space and returns the index of the first item
        // whose vertical span contains it, with the resource id parsed from the item name; -1 and
        // id 0 when nothing matches. Only Y is used.
        GameObject item;
        int index = -1;
        float scrollViewPortPosY = 0;
        float scrollViewPortSizeY = 0;
        float scrollContentPosY = 0;
        float temY;
        float tmpY;
        float itemContentSizeY;
        resKey = 0;

        // The layer size is read on first use while layerH is 0 and reused after.
        if (layerH == 0)
        {
            //控制层的图层大小
            layerH = ControlLayer.getContentRectSize().y;
            layerW = ControlLayer.getContentRectSize().x;
        }
        
        scrollViewPortPosY = ResScrollObj.getPosition().y;
        scrollViewPortSizeY = ResScrollObj.getContentSize().y;
        scrollContentPosY = ResScrollListContentObj.getPosition().y;
        
        //鼠标位置计算
        temY = (clickY - (scrollViewPortPosY + this.layerH) - scrollContentPosY);

        // A hit means itemY - itemHeight < y < itemY, measured downward from each item's top edge.
        for (int i = 0; i < this.resCount; i++)
        {
            item = resItemObjs[i];
            tmpY = item.getPosition().y;
            itemContentSizeY = item.getContentSize().y;

            //查找点击位置逻辑
            if (temY < tmpY && temY > (tmpY - itemContentSizeY))
            {
                index = i;
                var ss = item.name;
                int.TryParse(ss, out resKey);
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// 查找点击Item
    /// </summary>
    /// <param name="clickX"></param>
    /// <param name="clickY"></param>
    /// <returns></returns>
    private int findPracticeClickItem(float clickX, float clickY, out int resKey)
    {
        // Same hit test on the practice list, except each item counts with half its height.
        GameObject item;
        int index = -1;
        int len = 0;
        float scrollViewPortPosY = 0;
        float scrollViewPortSizeY = 0;
        float scrollContentPosY = 0;
        float temY;
        float tmpY;
        float itemContentSizeY;
        resKey = 0;

        if (layerH == 0)
        {
            //控制层的图层大小
            layerH = ControlLayer.getContentRectSize().y;
            layerW = ControlLayer.getContentRectSize().x;
        }

        len = practiceResItemObjs.Count;
        
        scrollViewPortPosY = PracticeResScrollObj.getPosition().y;
        scrollViewPortSizeY = PracticeResScrollObj.getContentSize().y;
        scrollContentPosY = PracticeResScrollListContentObj.getPosition().y;
        
        //鼠标位置计算
        temY = (clickY - (scrollViewPortPosY + this.layerH) - scrollContentPosY);

        for (int i = 0; i < len; i++)
        {
            item = practiceResItemObjs[i];
            tmpY = item.getPosition().y;
            itemContentSizeY = item.getContentSize().y/2;

            //查找点击位置逻辑
            if (temY < tmpY && temY > (tmpY - itemContentSizeY))
            {
                index = i;
                var ss = item.name;
                int.TryParse(ss, out resKey);
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// 设置ResScrollListLayout
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <param name="t"></param>
    /// <param name="b"></param>
    /// <param name="p"></param>
    public void setResScrollListLayout(int l, int r, int t, int b, float p){
        // Applies padding and spacing to the full list's layout group when it exists.
        if(vLayoutGroup != null){
            vLayoutGroup.padding.left = l;
            vLayoutGroup.padding.right = r;
            vLayoutGroup.padding.top = t;
            vLayoutGroup.padding.bottom = b;

            vLayoutGroup.spacing = p;
        }
    }

    /// <summary>
    /// 设置ResScrollListLayout
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <param name="t"></param>
    /// <param name="b"></param>
    /// <param name="p"></param>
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
    /// 稳步练习
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onPracticeClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Each click flips the practice list; opening either list closes the other.
        isPracticeListShow = !isPracticeListShow;
        switchPracticeResListShowMode(isPracticeListShow);
    }

    private void switchPracticeResListShowMode(bool isShow)
    {
        // Always closes the full list and deselects its button, then shows or hides the practice
        // list from isPracticeListShow.
        isResListShow = false;
        resourceRadioButton.setSelected(false);
        GameObjectPanelExtend.setVisible(ResScrollObj, false);
        GameObjectPanelExtend.setVisible(PracticeResScrollObj, isPracticeListShow);
    }

    private void switchResListShowMode(bool isShow)
    {
        // Mirror of the practice switch: closes the practice list and shows or hides the full list
        // from isResListShow.
        isPracticeListShow = false;
        practiceRadioButton.setSelected(false);
        GameObjectPanelExtend.setVisible(PracticeResScrollObj, false);
        GameObjectPanelExtend.setVisible(ResScrollObj, isResListShow);
    }

    /// <summary>
    /// 点击资源添加
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="eventData"></param>
    public void onAddResClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        isResListShow = !isResListShow;
        switchResListShowMode(isResListShow);
    }

    private void Update()
    {
        // In demo mode the demo timer is refreshed only while recording, so it freezes on pause.
        // Otherwise the main timer follows the video every frame, and during playback the slider
        // gets position over duration, e.g. 45000 of 180000 ms gives 0.25.
        if(isDemoVideoRecordMode)
        {
            if(isDemoVideoRecording)
            {
                this.eventLineTimerCount = this.calcTimeLine();
                string timeStr = TimeUtil.TimeUtil.millisSecToStr(this.eventLineTimerCount, 1);
                staveVideoText.text = timeStr;
            }
        }
        else
        {
            this.eventLineTimerCount = this.calcTimeLine();
            string timeStr = TimeUtil.TimeUtil.millisSecToStr(this.eventLineTimerCount, 1);
            TimerText.text = timeStr;

            if (mediaPlayer != null && mediaPlayer.Info != null && mediaPlayer.Control != null && this.isVideoPlaying)
            {
                if (mediaPlayer.Info.GetDurationMs() > 0)
                {
                    float allTime = mediaPlayer.Control.GetCurrentTimeMs();
                    float progress = allTime / mediaPlayer.Info.GetDurationMs();
                    videoSeekSlider.value = progress;
                }
            }
        }
    }

    /// <summary>
    /// Commits one session's events. Each is kept under its absolute time in the compressed map,
    /// and their times are listed under currentTimeTag. Split samples go into the decompressed map,
    /// moved 1 ms later when the time is taken, e.g. a second event at 5000 lands at 5001. The
    /// linear map is then rebuilt by compressing the whole decompressed map.
    /// </summary>
    private void addGroupEventsToEventsMapList(BITEvent[] eventArr)
    {
        if(eventArr != null && eventArr.Length > 0)
        {
            BITEvent cur,de;
            BITEvent[] des;
            List<int> timeList = new List<int>();

            int len;
            int time = 0;

            len = eventArr.Length;
            for(int i = 0; i< len;i++)
            {
                 cur = eventArr[i];
                 this.CompressedEventsTimeSortedMap[cur.absoluteTime] = cur;
                 timeList.Add(cur.absoluteTime);
            }

            this.timeTagSortedEventsTimeMap[this.currentTimeTag] = timeList;
            des = this.deCompressBITEvent(eventArr);
            for (int i = 0; i< des.Length;i++)
            {
                  de =  des[i];
                  time = de.absoluteTime;
                if (this.DeCompressedEventsTimeSortedMap.ContainsKey(time))
                {
                    // Only one shift is tried; if 5001 is also taken, that entry is replaced.
                    time++;
                    de.absoluteTime = time;
                }
                this.DeCompressedEventsTimeSortedMap[time] = de;
            }
            
            this.LinearEventsTimeSortedMap.Clear();
            foreach (var item in compressBITEvent(this.DeCompressedEventsTimeSortedMap.Values.ToArray()))
            {
                this.LinearEventsTimeSortedMap[item.absoluteTime] = item;
            }
        }
    }

    /// <summary>
    /// Removes an event picked on the timeline. A BranchTimeline start also takes the Recognize end
    /// right after it; any other event takes itself and later events of the same resource up to and
    /// including its Hidden, e.g. Show at 2000, Scroll at 2500 and Hidden at 4000 for one image go
    /// while another resource's event at 2600 stays. The decompressed map is then rebuilt.
    /// </summary>
    private void removeEvent(int eventTimeToRemove)
    {
        BITEvent curE,E,DDE;
        BITEvent[] LinearEvents,DeCompressedEvents;
        int ResId = 0;
        BITEventType EventType;
        int[] TimeTags;
        int index = -1;
        int len = 0;
        int time = 0;

        if (this.LinearEventsTimeSortedMap.TryGetValue(eventTimeToRemove, out curE))
        {
            ResId = curE.resourceId;
            TimeTags = this.LinearEventsTimeSortedMap.Keys.ToArray();
            LinearEvents = this.LinearEventsTimeSortedMap.Values.ToArray();
            len = TimeTags.Length;

            // Position of the chosen time among the sorted keys.
            for(int i = 0; i < len; i++)
            {
                time = TimeTags[i];
                if (time == eventTimeToRemove)
                {
                    index = i;
                    break;
                }
            }

            //BranchTimeline类型时需要同时移除其后的识谱结束事件
            if (index >= 0)
            {
                if(curE.type == BITEventType.BITEventType_BranchTimeline)
                {
                    if (index < len - 1)
                    {
                        int nextTime = TimeTags[index + 1];
                        BITEvent nextE = this.LinearEventsTimeSortedMap[nextTime];
                        if(nextE.type == BITEventType.BITEventType_BranchTimeline)
                        {
                          EventType =   ((BITEvent_BranchTimeline)nextE.obj).subType;
                            if(EventType == BITEventType.BITEventType_Recognize)
                            {
                                this.LinearEventsTimeSortedMap.Remove(nextTime);
                            }
                        }
                    }
                    this.LinearEventsTimeSortedMap.Remove(eventTimeToRemove);
                }
                else
                {
                    for (int i = index; i < len; i++)
                    {
                        E = LinearEvents[i];
                        time = TimeTags[i];
                        if (E.resourceId == ResId)
                        {
                            this.LinearEventsTimeSortedMap.Remove(time);
                            if (E.type == BITEventType.BITEventType_Hidden)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            TimeTags = this.LinearEventsTimeSortedMap.Keys.ToArray();
            LinearEvents = this.LinearEventsTimeSortedMap.Values.ToArray();
            Debug.Log("CurrentEventMap Size________________________" + this.LinearEventsTimeSortedMap.Count);
            DeCompressedEvents = this.deCompressBITEvent(LinearEvents);
            this.DeCompressedEventsTimeSortedMap.Clear();
            len = 0;
            if (DeCompressedEvents != null)
            {
                len = DeCompressedEvents.Length;
            }
            for(int i = 0; i < len; i++)
            {
                DDE = DeCompressedEvents[i];
                time = DDE.absoluteTime;
                this.DeCompressedEventsTimeSortedMap[time] = DDE;
            }
        }
    }

    /// <summary>
    /// Removes a whole session: the times stored under timeTag pick its events from the compressed
    /// map, their split samples are removed from the decompressed map, and the linear map is
    /// rebuilt from what remains. The compressed and tag maps keep their entries.
    /// </summary>
    private void removeEventsByTimeTag(int timeTag)
    {
        List<int> timeTagSortedEventsTimeMapList;
        if( this.timeTagSortedEventsTimeMap.TryGetValue(timeTag, out timeTagSortedEventsTimeMapList))
        {
            int tmpTag = -1;

            List<BITEvent> ll = new List<BITEvent>();
            for(int i = 0;i < timeTagSortedEventsTimeMapList.Count; i++)
            {
                tmpTag = timeTagSortedEventsTimeMapList[i];
                BITEvent tmpE;
                if(this.CompressedEventsTimeSortedMap.TryGetValue(tmpTag, out tmpE))
                {
                    ll.Add(tmpE);
                }
            }


            if(ll.Count > 0)
            {
                BITEvent[] des;
                BITEvent DD;
                des = this.deCompressBITEvent(ll.ToArray());
                for(int i = des.Length, k = 0;k < i ;k++)
                {
                     DD =  des[k];
                    this.DeCompressedEventsTimeSortedMap.Remove(DD.absoluteTime);
                }
            }

            this.LinearEventsTimeSortedMap.Clear();
            foreach (var item in compressBITEvent(this.DeCompressedEventsTimeSortedMap.Values.ToArray()))
            {
                this.LinearEventsTimeSortedMap[item.absoluteTime] = item;
            }
            
        }
    }

    private void modifyEventTime(int timeTag)
    {
    }

    /// <summary>
    /// Returns false when any linear event lies after beginAbsTime and at or before eventAbsTime,
    /// e.g. begin 3000, end 6000 and an event at 4500 give false; because events are in time order
    /// the loop stops at the first one past the end.
    /// </summary>
    public bool checkIsThisTimeEmpty(int beginAbsTime,int eventAbsTime)
    {
        bool result = true;
        BITEvent[] LinearEvents;
        BITEvent cur;
        int len = 0;

        LinearEvents = this.LinearEventsTimeSortedMap.Values.ToArray();
        if(LinearEvents == null && LinearEvents.Length == 0)
        {
            return true;
        }
        

        len = LinearEvents.Length;
        for (int i = 0; i < len; i++)
        {
            cur = LinearEvents[i];

            if(cur.absoluteTime <= beginAbsTime)
            {
                continue;
            }

            if(cur.absoluteTime > eventAbsTime)
            {
                break;
            }

            result = false;
        }

        return result;
    }

    /// <summary>
    /// Decides whether a resource may be shown at addResAbsTime by replaying events up to it. A
    /// practice start whose next event is a Recognize end at or after that time blocks everything.
    /// Show and Hidden track whether a stave and whether any of chord, image, text, tuner or video
    /// is on screen; a stave is refused while a stave shows, those five while any of them shows,
    /// and other types pass.
    /// </summary>
    public bool checkAddResEventValid( BITResource res,int addResAbsTime)
    {
        bool result = true;
        bool isPlayStatus =false,isMultiResource = false,isScroll = false;
        BITEvent[] LinearEvents;
        BITEvent cur;
        ResourceType addResType,curEventResType;
        int len = 0;
        
        addResType = res.type;
        LinearEvents = this.LinearEventsTimeSortedMap.Values.ToArray();
        if(LinearEvents == null && LinearEvents.Length == 0)
        {
            return true;
        }
        
        len = LinearEvents.Length;
        for (int i = 0; i < len; i++)
        {
            cur = LinearEvents[i];
            // Events with an unknown resource count as audio, which neither flag tracks.
            curEventResType = this.getEventResourceType(cur);

            if (cur.absoluteTime > addResAbsTime)
            {
                break;
            }

            if (cur.type == BITEventType.BITEventType_BranchTimeline)
            {
                if (i < len - 1)
                {
                    BITEvent nextE = LinearEvents[i+1];
                    int nextTime = nextE.absoluteTime;
                    if (nextTime < addResAbsTime)
                    {

                    }
                    else
                    {
                        if (nextE.type == BITEventType.BITEventType_BranchTimeline)
                        {
                            if (((BITEvent_BranchTimeline)nextE.obj).subType == BITEventType.BITEventType_Recognize)
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {

                }
            }
            else if (cur.type == BITEventType.BITEventType_Show)
            {
                if (curEventResType == ResourceType.ResourceType_Stave)
                {
                    isPlayStatus = true;
                }
                else if (curEventResType == ResourceType.ResourceType_Chord || curEventResType == ResourceType.ResourceType_Image
                    || curEventResType == ResourceType.ResourceType_Text
                    || curEventResType == ResourceType.ResourceType_Tuner
                    || curEventResType == ResourceType.ResourceType_Video)
                {
                    isMultiResource = true;
                }
            }
            else if (cur.type == BITEventType.BITEventType_Hidden)
            {
                if (curEventResType == ResourceType.ResourceType_Stave)
                {
                    isPlayStatus = false;
                }
                else if (curEventResType == ResourceType.ResourceType_Chord || curEventResType == ResourceType.ResourceType_Image
                    || curEventResType == ResourceType.ResourceType_Text
                    || curEventResType == ResourceType.ResourceType_Tuner
                    || curEventResType == ResourceType.ResourceType_Video)
                {
                    isMultiResource = false;
                }
            }
            else if (cur.type == BITEventType.BITEventType_Scroll
                || cur.type ==BITEventType.BITEventType_ChordData
                || cur.type == BITEventType.BITEventType_StaveData
                || cur.type == BITEventType.BITEventType_TunerData)
            {
                //判断插入事件是否恰好位于scroll心得中间，这种情况下需要排除
                switch (cur.type)
                {
                    case BITEventType.BITEventType_Scroll:
                        BITEvent_Scroll scrollItem = (BITEvent_Scroll)cur.obj;
                        if (scrollItem.children != null && scrollItem.children.Length > 0)
                        {
                            BITEventData_Move[] children = scrollItem.children;
                            BITEventData_Move child;
                            int childCount = 0;
                            int sumTime = 0;
                            
                            for (int k = 0; k < childCount; k++)
                            {
                                child = children[k];
                                sumTime += child.time;
                            }
                            if (cur.absoluteTime < addResAbsTime && addResAbsTime < (cur.absoluteTime + sumTime))
                            {
                                isScroll = true;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        if (addResType == ResourceType.ResourceType_Stave)
        {
            if (isPlayStatus)
            {
                result = false;
            }
        }
        else if (addResType == ResourceType.ResourceType_Chord || addResType == ResourceType.ResourceType_Image
                    || addResType == ResourceType.ResourceType_Text
                    || addResType == ResourceType.ResourceType_Tuner
                    || addResType == ResourceType.ResourceType_Video)
        {
            if (isMultiResource)
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Resolves the event's resource type by id, with audio as the fallback for unknown ids.
    /// </summary>
    public ResourceType getEventResourceType(BITEvent bitEvent)
    {
        ResourceType result;
        BITResource res;
        int resId = bitEvent.resourceId;
        result = ResourceType.ResourceType_Audio;

        if (this.allResMap.TryGetValue(resId, out res))
        {
            result = res.type;
        }
        return result;
    }
    
    /// <summary>
    /// 隐藏所有子项的状态或显示时间轴的状态
    /// </summary>
    /// <param name="mode">0是没有时间轴的模式,1是含有时间轴的情况</param>
    public void clearAllItem(int mode){
        // Hides every showing object. In mode 1 a Hidden event is recorded for each at now plus 16
        // ms steps, e.g. two objects at 9000 give 9016 and 9032 with event time 16; mode 0, used
        // by restart and the session methods, only hides.
        int hiddenPerOffTime = 16;
        int perOffTime = 1;
        
        foreach(var kv in resObjectsMap)
        {
            if(kv.Value != null && kv.Value.isShowing()){
                if(mode == 1){
                    int timeOff = 0;
                    BITEvent_Hidden event1 = new BITEvent_Hidden();
                    BITResource res = kv.Value.GetBITResource();
                    
                    timeOff = this.calcTimeLine() + perOffTime * hiddenPerOffTime;
                    event1.time = hiddenPerOffTime;
                    event1.resourceId = res.id;
                    event1.type = BITEventType.BITEventType_Hidden;
                    addToEventList(hiddenPerOffTime,timeOff,res.id,event1.type,event1,res.type);   
                    perOffTime++;
                }
                kv.Value.Hidden();
            }
        }
    }

    public void clearEventList()
    {
        // Empties both session lists.
        recordingEventList.Clear();
        pausedEventList.Clear();
    }

    /// <summary>
    /// 进入编辑模式时隐藏菜单
    /// </summary>
    private void onAddEventStart()
    {
        GameObjectPanelExtend.setVisible(menuObj, false);
    }

    /// <summary>
    /// 退出编辑模式时显示菜单
    /// </summary>
    private void onAddEventStop()
    {
        GameObjectPanelExtend.setVisible(menuObj, true);
    }

    /// <summary>
    /// 切换编辑模式
    /// </summary>
    public void switchEditMode()
    {
        // Flips between starting and stopping an editing session.
        if (isAddEventStarting)
        {
            this.stopAddEvent();
        }
        else
        {
            this.startAddEvent();
        }
    }

    /// <summary>
    /// 停止添加事件
    /// </summary>
    public void stopAddEvent()
    {
        // Closes a session in a fixed order: hide objects, restore the menu, flush merged paused
        // events, commit the lists to the maps, redraw flags, pause, unlock the timeline. The
        // flush must precede the commit or the last paused state is left out, and
        // isAddEventStarting is cleared only afterwards because addEditorEventsToMaps checks it.
        if (isAddEventStarting)
        {
            clearAllItem(0);
            onAddEventStop();
            addPausedEventsToRecordEventList();
            this.clearPausedEventsMergeMaps();
            this.pausedEventList.Clear();
            this.addEditorEventsToMaps();
            updateEventLine();
            this.PauseVideo();
            this.isAddEventStarting = false;
            this.timeLineBar.setMode(0);
            timeLineBar.setLockTime(0);
            GameObjectPanelExtend.setVisible(VideoControlObj, true);
        }
    }

    /// <summary>
    /// 开始添加事件
    /// </summary>
    public void startAddEvent()
    {
        // Opens a session: the current time becomes its tag, the menu hides, objects hide, both
        // event lists are emptied and the timeline enters mode 1. A second call only logs.
        if (!isAddEventStarting)
        {
            isAddEventStarting = true;
            this.currentTimeTag = this.calcTimeLine();
            onAddEventStart();
            clearAllItem(0);
            clearEventList();

            this.timeLineBar.setMode(1);
        }
        else
        {
            Debug.Log("AddEvent Already Started__________________");
        }
    }

    /// <summary>
    /// Joins recordingEventList and pausedEventList in that order and commits them as one group;
    /// outside a session it only logs.
    /// </summary>
    public void addEditorEventsToMaps()
    {
        if (isAddEventStarting)
        {
            List<BITEvent> eventLis = new List<BITEvent>();

            if (recordingEventList.Count > 0)
            {
                eventLis.AddRange(recordingEventList);
            }
            if (this.pausedEventList.Count > 0)
            {
                eventLis.AddRange(this.pausedEventList);
            }

            if (eventLis.Count > 0)
            {
                this.addGroupEventsToEventsMapList(eventLis.ToArray());
            }
        }
        else
        {
            Debug.Log("AddEvent Already Stoped__________________");
        }
    }

    /// <summary>
    /// Folds runs of consecutive data events of the same type and resource into the first event of
    /// the run, whose children then hold every sample, each later child time being the gap from the
    /// previous sample; e.g. scrolls at 1000, 1100 and 1250 whose children start at 0 become one
    /// event at 1000 with child times 0, 100, 150. Other events pass through and end any run. Null
    /// or empty input gives an empty array.
    /// </summary>
    public BITEvent[] compressBITEvent(BITEvent[] events)
    {
        if (events == null || events.Length == 0)
        {
            return new BITEvent[] { };
        }

        BITEvent[] re;
        List<BITEvent> result = new List<BITEvent>();
        List<BITEventData_Move> ScrollTempList = new List<BITEventData_Move>();
        List<BITEventData_ChordData> ChordDataTempList = new List<BITEventData_ChordData>();
        List<BITEventData_TunerData> TunerDataTempList = new List<BITEventData_TunerData>();
        List<BITEventData_StaveData> StaveDataTempList = new List<BITEventData_StaveData>();
        int LastScrollTime = 0,LastTunerTime = 0,LastChordTime = 0,LastStaveTime = 0 ;
        bool isLast = true;
        bool isSameEventType = false;
        bool isDataEvents = false;
        bool isAddToChildren = false;
        BITEvent lastEvent,ev;
        BITEventType eveType;
        object ObjRes, MergedObj;
        
        int len = 0,time = 0;
        int eventCount = events.Length;

        for (int i = 0; i < eventCount; i++)
        {
            ev = events[i];
            len = result.Count;
            eveType = ev.type;

            isAddToChildren = false;
            isDataEvents = eveType == BITEventType.BITEventType_Scroll ||
            eveType == BITEventType.BITEventType_ChordData ||
            eveType == BITEventType.BITEventType_StaveData||
            eveType == BITEventType.BITEventType_TunerData;

            // The first event has nothing to merge into.
            if (len == 0)
            {
                isLast = false;
                lastEvent = ev;
            }
            else
            {
                isLast = true;
                lastEvent = result[len-1];
            }
            
            if (isLast && isDataEvents)
            {
                isSameEventType = lastEvent.type == eveType;

                if(isSameEventType && lastEvent.resourceId == ev.resourceId)
                {
                    isAddToChildren = true;
                }
            }

            if (!isAddToChildren)
            {
                ScrollTempList.Clear();
                ChordDataTempList.Clear();
                TunerDataTempList.Clear();
                StaveDataTempList.Clear();

                if (eveType != BITEventType.BITEventType_Scroll)
                {
                    LastScrollTime = 0;
                }
                if (eveType != BITEventType.BITEventType_TunerData)
                {
                    LastTunerTime = 0;
                }
                if (eveType != BITEventType.BITEventType_ChordData)
                {
                    LastChordTime = 0;
                }
                if (eveType != BITEventType.BITEventType_StaveData)
                {
                    LastStaveTime = 0;
                }

                result.Add(ev);
            }
            else
            {
                ObjRes = ev.obj;
                time = ev.absoluteTime;
                MergedObj = null;
                switch (eveType)
                {
                    case BITEventType.BITEventType_Scroll:
                        BITEvent_Scroll curScrollEve = (BITEvent_Scroll)ObjRes;
                        BITEvent_Scroll lastScrollEve;
                        BITEventData_Move curScrollEveData;
                        if (curScrollEve.children != null && curScrollEve.children.Length > 0)
                        {
                            curScrollEveData = curScrollEve.children[0];
                            lastScrollEve = (BITEvent_Scroll)lastEvent.obj;
                            // A one-child target marks the start of a run: its child seeds the
                            // scratch list and the run's clock starts at that event's time.
                            if (lastScrollEve.children.Length == 1)
                            {
                                ScrollTempList.Add(lastScrollEve.children[0]);
                                LastScrollTime = lastEvent.absoluteTime;
                            }
                            curScrollEveData.time = time - LastScrollTime;
                            LastScrollTime = time;
                            ScrollTempList.Add(curScrollEveData);

                            lastScrollEve.children = ScrollTempList.ToArray();
                            MergedObj = lastScrollEve;
                        }
                        break;
                    case BITEventType.BITEventType_ChordData:
                        BITEvent_ChordData curChordEve = (BITEvent_ChordData)ObjRes;
                        BITEvent_ChordData lastChordEve;
                        BITEventData_ChordData curChordEveData;
                        if (curChordEve.children != null && curChordEve.children.Length > 0)
                        {
                            curChordEveData = curChordEve.children[0];
                            lastChordEve = (BITEvent_ChordData)lastEvent.obj;
                            if (lastChordEve.children.Length == 1)
                            {
                                ChordDataTempList.Add(lastChordEve.children[0]);
                                LastChordTime = lastEvent.absoluteTime;
                            }
                            curChordEveData.time = time - LastChordTime;
                            LastChordTime = time;
                            ChordDataTempList.Add(curChordEveData);

                            lastChordEve.children = ChordDataTempList.ToArray();
                            MergedObj = lastChordEve;
                        }
                        break;
                    case BITEventType.BITEventType_StaveData:
                        BITEvent_StaveData curStaveEve = (BITEvent_StaveData)ObjRes;
                        BITEvent_StaveData lastStaveEve;
                        BITEventData_StaveData curStaveEveData;
                        if (curStaveEve.children != null && curStaveEve.children.Length > 0)
                        {
                            curStaveEveData = curStaveEve.children[0];
                            lastStaveEve = (BITEvent_StaveData)lastEvent.obj;
                            if (lastStaveEve.children.Length == 1)
                            {
                                StaveDataTempList.Add(lastStaveEve.children[0]);
                                LastStaveTime = lastEvent.absoluteTime;
                            }
                            curStaveEveData.time = time - LastStaveTime;
                            LastStaveTime = time;
                            StaveDataTempList.Add(curStaveEveData);

                            lastStaveEve.children = StaveDataTempList.ToArray();
                            MergedObj = lastStaveEve;
                        }
                        break;
                    case BITEventType.BITEventType_TunerData:
                        BITEvent_TunerData curTunerEve = (BITEvent_TunerData)ObjRes;
                        BITEvent_TunerData lastTunerEve;
                        BITEventData_TunerData curTunerEveData;
                        if (curTunerEve.children != null && curTunerEve.children.Length > 0)
                        {
                            curTunerEveData = curTunerEve.children[0];
                            lastTunerEve = (BITEvent_TunerData)lastEvent.obj;
                            if (lastTunerEve.children.Length == 1)
                            {
                                TunerDataTempList.Add(lastTunerEve.children[0]);
                                LastTunerTime = lastEvent.absoluteTime;
                            }
                            curTunerEveData.time = time - LastTunerTime;
                            LastTunerTime = time;
                            TunerDataTempList.Add(curTunerEveData);

                            lastTunerEve.children = TunerDataTempList.ToArray();
                            MergedObj = lastTunerEve;
                        }
                        break;
                    default:
                        MergedObj = null;
                        break;
                }

                // Non-data types and samples without children leave the target unchanged.
                if(MergedObj != null)
                {
                    lastEvent.obj = MergedObj;
                    result[len-1] = lastEvent;
                }
            }
        }

        re = result.ToArray();
        return re;
    }
    

    /// <summary>
    /// Inverse of compressBITEvent: each child of a data event becomes its own single-child event
    /// whose absolute time is the parent's time plus the running sum of gaps, e.g. a scroll at 1000
    /// with child times 0, 100, 150 becomes events at 1000, 1100 and 1250, each with event time
    /// equal to its gap. Child times are set to 0; other events pass through and data events
    /// without children yield nothing.
    /// </summary>
    public BITEvent[] deCompressBITEvent(BITEvent[] events)
    {
        if (events == null || events.Length == 0)
        {
            return new BITEvent[] { };
        }

        BITEvent[] re = new BITEvent[1];
        List<BITEvent> result = new List<BITEvent>();
        bool isDataEvents = false;
        BITEvent ev, lastEvent;
        BITEventType eveType;
        int len = 0;
        object obj;
        int eventCount = events.Length;

        for (int i = 0; i < eventCount; i++)
        {
            ev = events[i];
            len = result.Count;
            eveType = ev.type;

            isDataEvents = eveType == BITEventType.BITEventType_Scroll ||
            eveType == BITEventType.BITEventType_ChordData ||
            eveType == BITEventType.BITEventType_StaveData||
            eveType == BITEventType.BITEventType_TunerData;

            if (len == 0)
            {
                lastEvent = ev;
            }
            else
            {
                lastEvent = result[len-1];
            }

            if (!isDataEvents)
            {
                result.Add(ev);
            }
            else
            {
                int time = ev.absoluteTime;
                int timeTag = 0;
                obj = ev.obj;

                switch (eveType)
                {
                    case BITEventType.BITEventType_Scroll:
                        BITEvent_Scroll eve1 = (BITEvent_Scroll)obj;

                        if (eve1.children != null && eve1.children.Length > 0)
                        {
                            
                            BITEventData_Move child;
                            
                            for (int j = 0; j < eve1.children.Length; j++)
                            {
                                BITEvent_Scroll cur;
                                cur = new BITEvent_Scroll();
                                BITEventData_Move[] childs = new BITEventData_Move[1];
                                child = eve1.children[j];
                                time += child.time;
                                timeTag = child.time;
                                child.time = 0;

                                childs[0] = child;
                                cur.children = childs;
                                cur.resourceId = eve1.resourceId;
                                cur.time = timeTag;
                                cur.type = BITEventType.BITEventType_Scroll;

                                BITEvent eve;
                                eve = new BITEvent();
                                eve.obj = cur;
                                eve.absoluteTime = time;
                                eve.time = cur.time;
                                eve.resourceId = cur.resourceId;
                                eve.type = cur.type;
                                result.Add(eve);
                            }
                        }
                        break;
                    case BITEventType.BITEventType_ChordData:
                        BITEvent_ChordData eve2 = (BITEvent_ChordData)obj;
                        if (eve2.children != null && eve2.children.Length > 0)
                        {
                            
                            BITEventData_ChordData child;
                            
                            for (int j = 0; j < eve2.children.Length; j++)
                            {
                                BITEvent_ChordData cur;
                                cur = new BITEvent_ChordData();
                                BITEventData_ChordData[] childs = new BITEventData_ChordData[1];
                                child = eve2.children[j];
                                time += child.time;
                                timeTag = child.time;
                                child.time = 0;
                                childs[0] = child;
                                cur.children = childs;
                                cur.resourceId = eve2.resourceId;
                                cur.time = timeTag;
                                cur.type = BITEventType.BITEventType_ChordData;

                                BITEvent eve;
                                eve = new BITEvent();
                                eve.obj = cur;
                                eve.absoluteTime = time;
                                eve.time = cur.time;
                                eve.resourceId = cur.resourceId;
                                eve.type = cur.type;
                                result.Add(eve);
                            }
                        }
                        break;
                    case BITEventType.BITEventType_StaveData:
                        BITEvent_StaveData eve3 = (BITEvent_StaveData)obj;
                        if (eve3.children != null && eve3.children.Length > 0)
                        {
                            
                            BITEventData_StaveData child;
                            
                            for (int j = 0; j < eve3. children.Length; j++)
                            {
                                BITEvent_StaveData cur;
                                cur = new BITEvent_StaveData();
                                BITEventData_StaveData[] childs = new BITEventData_StaveData[1];
                                child = eve3.children[j];
                                time += child.time;
                                timeTag = child.time;
                                child.time = 0;
                                childs[0] = child;
                                cur.children = childs;
                                cur.resourceId = eve3.resourceId;
                                cur.time = timeTag;
                                cur.type = BITEventType.BITEventType_StaveData;

                                BITEvent eve;
                                eve = new BITEvent();
                                eve.obj = cur;
                                eve.absoluteTime = time;
                                eve.time = cur.time;
                                eve.resourceId = cur.resourceId;
                                eve.type = cur.type;
                                result.Add(eve);
                            }
                        }
                        break;
                    case BITEventType.BITEventType_TunerData:
                        BITEvent_TunerData eve4 = (BITEvent_TunerData)obj;
                        if (eve4.children != null && eve4.children.Length > 0)
                        {
                            
                            BITEventData_TunerData child;
                            
                            for (int j = 0; j < eve4.children.Length; j++)
                            {
                                BITEvent_TunerData cur;
                                cur = new BITEvent_TunerData();
                                BITEventData_TunerData[] childs = new BITEventData_TunerData[1];
                                child = eve4.children[j];
                                time += child.time;
                                timeTag = child.time;
                                child.time = 0;
                                childs[0] = child;
                                cur.children = childs;
                                cur.resourceId = eve4.resourceId;
                                cur.time = timeTag;
                                cur.type = BITEventType.BITEventType_TunerData;

                                BITEvent eve;
                                eve = new BITEvent();
                                eve.obj = cur;
                                eve.absoluteTime = time;
                                eve.time = cur.time;
                                eve.resourceId = cur.resourceId;
                                eve.type = cur.type;
                                result.Add(eve);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        re = result.ToArray();
        return re;
    }

    /// <summary>
    /// 事件流添加子事件
    /// </summary>
    /// <param name="bitEvent"></param>
    private void addEventNodeToEventLine(BITEvent bitEvent)
    {
         // Adds one flag for a newly recorded Show or BranchTimeline event, labelled with the
         // resource name and subtype; serial number 0 here, while showEventLine numbers flags from
         // 1.
         BITResource res;
         BITEventType subType = BITEventType.BITEventType_Show;
         BITModel.BITEventNodeInfo eventNode = new BITModel.BITEventNodeInfo();
         eventNode.absoluteTime = bitEvent.absoluteTime;
         if(this.allResMap.TryGetValue(bitEvent.resourceId, out res))
         {
            eventNode.resName = res.name;
         }
         if(bitEvent.type == BITEventType.BITEventType_BranchTimeline)
         {
             subType = ((BITEvent_BranchTimeline)bitEvent.obj).subType;
         }
         eventNode.serialNum = 0;
         eventNode.eventSubType = subType;
         eventNode.eventType = bitEvent.type;
         this.timeLineBar.addOneNode(eventNode);
    }

    private void updateEventLine()
    {
        // Nothing to draw for an empty timeline.
        if (this.LinearEventsTimeSortedMap == null || this.LinearEventsTimeSortedMap.Count == 0)
        {
            return;
        }

        BITEvent[] events = this.LinearEventsTimeSortedMap.Values.ToArray();
        this.showEventLine(events);
    }

    /// <summary>
    /// Redraws every flag from the linear map: Show and BranchTimeline events in time order,
    /// numbered from 1, with the BranchTimeline subtype kept so starts and ends can be told apart.
    /// Needs the player for the duration.
    /// </summary>
    private void showEventLine(BITEvent[] eventArr)
    {
        BITEvent bitEvent;
        BITEventType subType = BITEventType.BITEventType_Show;
        BITResource res;
        List<BITModel.BITEventNodeInfo> eventList = new List<BITModel.BITEventNodeInfo>();
        int len = 0,time = 0,allTime = 0, timeSerialNo = 1;
        bool isValid = false;

        if(eventArr == null || eventArr.Length == 0 || this.mediaPlayer == null)
        {
            return;
        }
        allTime = (int)this.mediaPlayer.Info.GetDurationMs();
        eventArr = this.LinearEventsTimeSortedMap.Values.ToArray();
        len = eventArr.Length;

        for (int i = 0; i < len; i++)
        {
            bitEvent = eventArr[i];
            isValid = false;
            subType = BITEventType.BITEventType_Show;
            switch (bitEvent.type)
            {
                case BITEventType.BITEventType_Show:
                    BITEvent_Show event1 = (BITEvent_Show)bitEvent.obj;
                    isValid = true;
                    break;
                case BITEventType.BITEventType_BranchTimeline:
                    subType = ((BITEvent_BranchTimeline)bitEvent.obj).subType;
                    isValid = true;
                    break;
                default:
                    break;
            }

            if (isValid)
            {
                time = bitEvent.absoluteTime;

                BITModel.BITEventNodeInfo eventNode = new BITModel.BITEventNodeInfo();
                eventNode.absoluteTime = time;
                eventNode.serialNum = timeSerialNo;
                eventNode.eventType = bitEvent.type;
                eventNode.eventSubType = subType;
                if (this.allResMap.TryGetValue(bitEvent.resourceId, out res))
                {
                    eventNode.resName = res.name;
                }
                eventList.Add(eventNode);
                timeSerialNo++;
            }
        }

        this.timeLineBar.showEventLineFlag(eventList.ToArray());
    }

    /// <summary>
    /// 事件Item之上，删除事件回调
    /// </summary>
    /// <param name="eventTime"></param>
    private void onRemoveEvent(int eventTime)
    {
        // Delegates to removeEvent with the flag's absolute time.
        removeEvent(eventTime);
        Debug.Log("onRemoveEvent_______________eventTime" + eventTime);
    }

    private void onRemoveGroupEvent(int timeTag)
    {

    }
    
    /**************************************************************自动化测试*****************************************************************/

    /// <summary>
    /// 显示提示
    /// </summary>
    /// <param name="tips"></param>
    void showToast(string tips)
    {
        // Shows the text in the toast and schedules it to hide after 3.601 seconds; empty text is
        // ignored.
        if (!string.IsNullOrEmpty(tips))
        {
            StopCoroutine(hiddenToast());
            GameObjectPanelExtend.setVisible(this.toastObj, true);
            toastText.text = tips;
            StartCoroutine(hiddenToast());
        }
    }

    IEnumerator hiddenToast()
    {
        yield return new WaitForSeconds(3.601f);
        GameObjectPanelExtend.setVisible(this.toastObj, false);
        yield return 0;
    }

    void testListAddRange()
    {
        List<int> result = new List<int>();
        var p1 = new List<int>();
        var p2 = new List<int>();
        for (int i = 0; i < 10; i++)
        {
            p1.Add(i);
            p2.Add(10 - i);
        }


        result.AddRange(p1);
        result.AddRange(p2);
        p1.Clear();
        p2.Clear();
        Debug.Log("ListSize___________________  " + result.Count);
        
    }

    void testEventOps(BITEvent[] events)
    {
        // Test helper: only logs the decompressed map size.
        int perTime = 10;
        Debug.Log("DeCompressedEventsMap Size_____________________" + DeCompressedEventsTimeSortedMap.Count);
    }

    void testCompressAndDecompress(BITEvent[] events)
    {
        // Test helper: logs the events, decompresses and recompresses them with timing, and logs
        // each result to check the round trip.
        if (events != null)
        {
            BITEvent[] tt = events;
            BITEvent[] dd =  events;
            ulong time = 0;
            ulong time2 = 0;
            string s1 = string.Empty;

            s1 = eventsToJsonStr(events);
            Debug.LogWarning(s1);

            time = GUtil.GuiUtil.currentMillisecond();
            dd = this.deCompressBITEvent(tt);
            time2 = GUtil.GuiUtil.currentMillisecond() - time;

            s1 = eventsToJsonStr(dd.ToArray());
            Debug.LogWarning(s1);
            Debug.Log("Compress Count" + dd.Length + "___________Time____  " + time2);

            time = GUtil.GuiUtil.currentMillisecond();
            tt = this.compressBITEvent(dd);
            time2 = GUtil.GuiUtil.currentMillisecond() - time;

            s1 = eventsToJsonStr(tt.ToArray());
            Debug.LogWarning(s1);
            Debug.Log("Compress Count" + tt.Length + "___________________Time_   " + time2);
        }
    }
    
    private void showEventLine()
    {
        BITEvent[] events;
        BITEvent cur;
        BITResource res;
        GameObject parent,eventLine,line,item;
        int len = 0,time=0,totalOff = 0,timeOff = 0;
        float off = 0;
        bool isValid = false ;
        // Older flag drawer: places a FlagMark clone for Show, Play, SetIndex and BranchTimeline
        // events at time * 1000 / duration, e.g. 30000 of 120000 ms lands at x 250. The integer
        // division needs a nonzero duration.
        timeOff = 1000;
        eventLine = Instantiate(Resources.Load("Prefabs/FlagMark")) as GameObject;
        
        if(this.mediaPlayer != null)
        {
            totalOff = (int)mediaPlayer.Info.GetDurationMs();
        }
        
        events = this.LinearEventsTimeSortedMap.Values.ToArray();
        
        if (events != null && events.Length > 0)
        {
            len = events.Length;
            for (int i = 0; i < len; i++)
            {
                cur = events[i];
                
                switch (cur.type)
                {
                    case BITEventType.BITEventType_Show:
                        BITEvent_Show event1 = (BITEvent_Show)cur.obj;
                        isValid = true;
                        break;
                    case BITEventType.BITEventType_Play:
                        BITEvent_Play event2 = (BITEvent_Play)cur.obj;
                        isValid = true;
                        break;
                    case BITEventType.BITEventType_SetIndex:
                        BITEvent_SetIndex event3 = (BITEvent_SetIndex)cur.obj;
                        isValid = true;
                        break;
                    case BITEventType.BITEventType_BranchTimeline:
                        BITEvent_BranchTimeline event4 = (BITEvent_BranchTimeline)cur.obj;
                        isValid = true;
                        break;
                    case BITEventType.BITEventType_Pause:
                        BITEvent_Pause event5 = (BITEvent_Pause)cur.obj;
                        break;
                    case BITEventType.BITEventType_Scroll:
                        BITEvent_Scroll event6 = (BITEvent_Scroll)cur.obj;
                        break;
                    case BITEventType.BITEventType_Drag:
                        BITEvent_Drag event7 = (BITEvent_Drag)cur.obj;
                        break;
                    case BITEventType.BITEventType_Hidden:
                        BITEvent_Hidden event8 = (BITEvent_Hidden)cur.obj;
                        break;
                    case BITEventType.BITEventType_TunerData:
                        BITEvent_TunerData TunerDataItem = (BITEvent_TunerData)cur.obj;
                        break;
                    case BITEventType.BITEventType_ChordData:
                        BITEvent_ChordData ChordDataItem = (BITEvent_ChordData)cur.obj;
                        break;
                    case BITEventType.BITEventType_StaveData:
                        BITEvent_StaveData StaveDataItem = (BITEvent_StaveData)cur.obj;
                        break;
                    case BITEventType.BITEventType_Recognize:
                        BITEvent_SetRecognize SetRecognizeItem = (BITEvent_SetRecognize)cur.obj;
                        break;
                    default:
                        break;
                }
                if (isValid)
                {
                    time = cur.absoluteTime;
                    off =  time*timeOff/totalOff;
                    parent = this.VideoControlObj;
                    line  = GameObjectPanelExtend.clone<GameObject>(eventLine, false);
                    item = GameObjectPanelExtend.getChildByName(line, "NameText");
                    line.setPositionX(off);
                    line.name = time + "";
                    if (this.allResMap.TryGetValue(cur.resourceId, out res))
                    {
                        item.setText(res.name);
                    }
                    line.setParent(parent);
                }
            }
        }
    }

    /// <summary>
    /// Returns only the events fragment, "events":[...], without braces; calcEventsTimeOff rewrites
    /// the times of the given array first. Used for logging.
    /// </summary>
    string eventsToJsonStr( BITEvent[] events)
    {
        int len = 0;
        string result = string.Empty;
        string eventJson = string.Empty;
        string tem001 = string.Empty;
        
        System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
        List<string> eventJsons = new List<string>();

        calcEventsTimeOff(events);

        eventJsons = this.eventsToJsonStrList(events);
        len = eventJsons.Count;

        for (int i = 0; i < len; i++)
        {
            tem001 = eventJsons[i];
            sb1.Append(tem001);
            if(i != len - 1){
                sb1.Append(",");
            }
        }

        eventJson = EventJsonPrefix + sb1.ToString() + this.JsonArrSuffix;
        return eventJson;
    }

    IEnumerator TestCPU()
    {

        yield return 0;
    }

    /// <summary>
    /// Test coroutine: over 250 frames sums deltaTime in microseconds and logs it against the
    /// wall-clock time elapsed.
    /// </summary>
    IEnumerator testIEnum()
    {
        testTim = GUtil.GuiUtil.currentMillisecond();
        Debug.Log("startTime_____________" + testTim);
        int tc = 0;
        for (int i = 0; i < 250; i++)
        {
            tc += (int)(Time.deltaTime * 1000f * 1000f);
            Debug.Log("deltaTime_______________________"+Time.deltaTime);
            yield return 0;
        }
        ulong offTime = GUtil.GuiUtil.currentMillisecond() - testTim;
        Debug.Log("startTime_____________tcount  real - suppose" + tc/1000+"    "+offTime+" - "+ 250*Time.deltaTime*1000+"   "+4000 );
        yield return 0;
    }

    /// <summary>
    /// Shared across instances; HandleLog appends every log message to it.
    /// </summary>
    private static List<string> mWriteTxt = new List<string>();

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        mWriteTxt.Add(logString);
        if (type == LogType.Error || type == LogType.Exception)
        {
            if (this.writer != null)
            {

            }
        }
    }
}
