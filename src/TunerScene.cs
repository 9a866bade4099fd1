/*
 * Runs the tuner scene. It reads launch parameters, builds guitar and ukulele tuning presets from
 * JSON, fills a dropdown with their names and passes the chosen preset to a TunerLand component.
 * Awake resolves child objects and parses presets. Start sets the instrument, attaches listeners
 * and starts tuning. The back button and OnDestroy both stop and release audio, and guard flags
 * make each happen once. When opened with an "alone" parameter, the scene also drives the native
 * AudioProcess itself, creating it, pausing and resuming it with the app on Android, and freeing
 * it on exit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Scripts.Utils;
using BluetoothLowEnergy;
using AudioProcess;
using BIT;

public class TunerScene : MonoBehaviour {
    GameObject backObj;
    GameObject leftAreaObj;
    GameObject dropDownObj;
    GameObject askObj;
    GameObject askImageObj;
    GameObject askTextObj;
    GameObject testAreaObj;
    GameObject tunerObj;
    GameObject testShareObj;

    Text titleText;
    Image askImage;
    Dropdown dropdown;

    TunerLand tuner;
    int test0 = 0;
    InputField freIF;
    Button swBtn, freBtn, startBtn;

    /// <summary>
    /// 0 for guitar, 1 for ukulele. It selects which preset list onValueChanged indexes and which
    /// rule setInstrument applies.
    /// </summary>
    int instrument = 0;

    /// <summary>
    /// Set only when the scene parameters contain both instrument_type and alone. It gates every
    /// AudioProcess call in this class.
    /// </summary>
    bool alone = false;
    /// <summary>
    /// isStoped and isAudioReleased make stopAudio and freeAudio run at most once, since both the
    /// back button and OnDestroy call them.
    /// </summary>
    bool isStoped = false;
    bool isSpecialTunerMode = false;
    bool isAudioReleased = false;
    bool isPaused=false;
    List<TunerInfo> guitarSpecialTunerList=new List<TunerInfo>();
    List<TunerInfo> ukuleleSpecialTunerList = new List<TunerInfo>();
    
  
    /// <summary>
    /// Fallback guitar presets, used when PlayerPrefs holds no guitarTunerJson. Each entry has six
    /// string names in keys, six note numbers in values and a display name. getSpecialTunerInfo
    /// keeps this order for the dropdown.
    /// </summary>
    private const string DefaultGuitarTunerJson = "[{\"keys\":[\"E\",\"B\",\"G\",\"D\",\"A\",\"E\"],\"values\":[64,59,55,50,45,40],\"name\":\"Standard(E A D G B E)\"},{\"keys\":[\"Eb\",\"Bb\",\"Gb\",\"Db\",\"Ab\",\"Eb\"],\"values\":[63,58,54,49,44,39],\"name\":\"Tune down 1/2 step(Eb Ab Db Gb Bb Eb)\"},{\"keys\":[\"D\",\"A\",\"F\",\"C\",\"G\",\"D\"],\"values\":[62,57,53,48,43,38],\"name\":\"Tune down 1 step(D G C F A D)\"},{\"keys\":[\"C\",\"G\",\"Eb\",\"Bb\",\"F\",\"C\"],\"values\":[60,55,51,46,41,36],\"name\":\"Tune down 2 step(C F Bb Eb G C)\"},{\"keys\":[\"E\",\"B\",\"G\",\"D\",\"A\",\"D\"],\"values\":[64,59,55,50,45,38],\"name\":\"Dropped D(D A D G B E)\"},{\"keys\":[\"E\",\"A\",\"G\",\"D\",\"A\",\"D\"],\"values\":[64,57,55,50,45,38],\"name\":\"Dropped Variant D(D A D G A E)\"},{\"keys\":[\"E\",\"A\",\"G\",\"D\",\"A\",\"D\"],\"values\":[62,59,55,50,45,38],\"name\":\"Double Dropped D(D A D G B D)\"},{\"keys\":[\"D\",\"A\",\"F\",\"C\",\"G\",\"C\"],\"values\":[62,57,53,48,43,36],\"name\":\"Dropped C(C G C F A D)\"},{\"keys\":[\"Gb\",\"Db\",\"A\",\"E\",\"B\",\"E\"],\"values\":[66,61,57,52,47,40],\"name\":\"Dropped E(E B E A Db Gb)\"},{\"keys\":[\"Db\",\"Ab\",\"E\",\"B\",\"Gb\",\"B\"],\"values\":[61,56,52,47,42,35],\"name\":\"Dropped B(B Gb B E Ab Db)\"},{\"keys\":[\"B\",\"Gb\",\"D\",\"A\",\"E\",\"B\"],\"values\":[59,54,50,45,40,35],\"name\":\"Baritone(B E A D Gb B)\"},{\"keys\":[\"E\",\"C\",\"G\",\"C\",\"G\",\"C\"],\"values\":[64,60,55,48,43,36],\"name\":\"Open C(C G C G C E)\"},{\"keys\":[\"Eb\",\"C\",\"G\",\"C\",\"G\",\"C\"],\"values\":[63,60,55,48,43,36],\"name\":\"Open Cm(C G C G C Eb)\"},{\"keys\":[\"E\",\"A\",\"G\",\"C\",\"G\",\"C\"],\"values\":[64,57,55,48,43,36],\"name\":\"Open C6(C G C G A E)\"},{\"keys\":[\"E\",\"B\",\"G\",\"E\",\"G\",\"C\"],\"values\":[64,59,55,52,43,36],\"name\":\"Open CM7(C G E G B E)\"},{\"keys\":[\"D\",\"A\",\"Gb\",\"D\",\"A\",\"D\"],\"values\":[62,57,54,50,45,38],\"name\":\"Open D(D A D Gb A D)\"},{\"keys\":[\"D\",\"A\",\"F\",\"D\",\"A\",\"D\"],\"values\":[62,57,53,50,45,38],\"name\":\"Open Dm(D A D F A D)\"},{\"keys\":[\"D\",\"A\",\"D\",\"D\",\"A\",\"D\"],\"values\":[62,57,50,50,45,38],\"name\":\"Open D5(D A D D A D)\"},{\"keys\":[\"D\",\"B\",\"Gb\",\"D\",\"A\",\"D\"],\"values\":[62,59,54,50,45,38],\"name\":\"Open D6(D A D Gb B D)\"},{\"keys\":[\"D\",\"A\",\"G\",\"D\",\"A\",\"D\"],\"values\":[62,57,55,50,45,38],\"name\":\"Open Dsus4(D A D G A D)\"},{\"keys\":[\"E\",\"B\",\"Ab\",\"E\",\"B\",\"E\"],\"values\":[64,59,56,52,47,40],\"name\":\"Open E(E B E Ab B E)\"},{\"keys\":[\"E\",\"B\",\"G\",\"E\",\"B\",\"E\"],\"values\":[64,59,55,52,47,40],\"name\":\"Open Em(E B E G B E)\"},{\"keys\":[\"E\",\"B\",\"G\",\"E\",\"A\",\"E\"],\"values\":[64,59,55,52,45,40],\"name\":\"Open Esus11(E A E G B E)\"},{\"keys\":[\"F\",\"C\",\"F\",\"C\",\"A\",\"F\"],\"values\":[65,60,53,48,45,41],\"name\":\"Open F(F A C F C F)\"},{\"keys\":[\"D\",\"B\",\"G\",\"D\",\"G\",\"D\"],\"values\":[62,59,55,50,43,38],\"name\":\"Open G(D G D G B D)\"},{\"keys\":[\"D\",\"Bb\",\"G\",\"D\",\"G\",\"D\"],\"values\":[62,58,55,50,43,38],\"name\":\"Open Gm(D G D G Bb D)\"},{\"keys\":[\"D\",\"C\",\"G\",\"D\",\"G\",\"D\"],\"values\":[62,60,55,50,43,38],\"name\":\"Open Gsus4(D G D G C D)\"},{\"keys\":[\"E\",\"B\",\"G\",\"D\",\"G\",\"D\"],\"values\":[64,59,55,50,43,38],\"name\":\"Open G6(D G D G B E)\"},{\"keys\":[\"E\",\"Db\",\"A\",\"E\",\"A\",\"E\"],\"values\":[64,61,57,52,45,40],\"name\":\"Open A(E A E A Db E)\"},{\"keys\":[\"E\",\"C\",\"A\",\"E\",\"A\",\"E\"],\"values\":[64,60,57,52,45,40],\"name\":\"Open Am(E A E A C E)\"},{\"keys\":[\"D\",\"B\",\"G\",\"D\",\"B\",\"G\"],\"values\":[62,59,55,50,47,43],\"name\":\"Dobor Open G(G B D G B D)\"},{\"keys\":[\"E\",\"B\",\"G\",\"D\",\"A\",\"E\"],\"values\":[64,59,67,62,57,52],\"name\":\"Nashville(E A D G B E)\"},{\"keys\":[\"E\",\"B\",\"Gb\",\"D\",\"A\",\"E\"],\"values\":[64,59,54,50,45,40],\"name\":\"Lute or Vihuela(E A D Gb B E)\"}]";
    /// <summary>
    /// Fallback ukulele presets with four keys and four values per entry. They are used the same
    /// way when ukuleleTunerJson is absent.
    /// </summary>
    private const string DefaultUkuleleTunerJson = "[{\"keys\":[\"A\",\"E\",\"C\",\"G\"],\"values\":[69,64,60,67],\"name\":\"C Tuning(G C E A)\"},{\"keys\":[\"B\",\"Gb\",\"D\",\"A\"],\"values\":[71,66,62,69],\"name\":\"D Tuning(A D Gb B)\"},{\"keys\":[\"A\",\"E\",\"C\",\"G\"],\"values\":[69,64,60,55],\"name\":\"Low G(G C E A)\"},{\"keys\":[\"G#\",\"D#\",\"B\",\"F#\"],\"values\":[68,63,59,66],\"name\":\"B Tuning(F# B D# G#)\"},{\"keys\":[\"A#\",\"F\",\"C#\",\"G#\"],\"values\":[70,65,61,68],\"name\":\"C# Tuning(G# C# F A#)\"}]";
    string guitarTunerJson = string.Empty;
    string ukuleleTunerJson = string.Empty;
    /// <summary>
    /// Only in the alone case on Android is native audio paused when the app goes to the background
    /// and started again when it returns. Otherwise only isPaused is recorded.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("APP_________________________OnApplicationPause " + pauseStatus);
        isPaused = pauseStatus;
        if (PlatformUtil.isAndroid() && alone)
        {
            if (isPaused)
            {
                AudioProcess.AudioProcess.pause();
            }
            else
            {
                AudioProcess.AudioProcess.start();
            }
        }
    }

    
    /// <summary>
    /// Page tracking begins and ends with the component's enable and disable, so each visible
    /// period is counted once.
    /// </summary>
    void OnEnable()
    {
        Umeng.Analytics.PageBegin("调音器页");
    }
    

    
    void OnDisable()
    {
        Umeng.Analytics.PageEnd("调音器页");
    }


    /// <summary>
    /// Runs before Start, so instrument, alone and both preset lists are ready when Start calls
    /// initUI. Any instrument_type other than "guitar" selects ukulele. Without instrument_type,
    /// guitar stays the default and alone stays false even if given.
    /// </summary>
    void Awake() {
        ScreenResolution.SetAppropriateResolution(true);
        if (UnitySingleton<AISceneManager>.Instance.currentParamsDict.ContainsKey("instrument_type")) {	
            string result = UnitySingleton<AISceneManager>.Instance.GetParams("instrument_type");
            instrument = result == "guitar" ? 0 : 1;
            if (UnitySingleton<AISceneManager>.Instance.currentParamsDict.ContainsKey("alone")) {
                alone = true;
            }
        }
        leftAreaObj = GameObjectPanelExtend.getChildByName(gameObject, "LeftArea");
        dropDownObj = GameObjectPanelExtend.getChildByName(leftAreaObj, "Dropdown");
        askObj = GameObjectPanelExtend.getChildByName(leftAreaObj, "AskArea");

        tunerObj = GameObjectPanelExtend.getChildByName(gameObject, "TunerH");

        backObj=GameObjectPanelExtend.getChildByName(gameObject, "Back");

        askImageObj = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(askObj, "Mask"), "Image");
        askTextObj = GameObjectPanelExtend.getChildByName(askObj, "Text");

        testAreaObj = GameObjectPanelExtend.getChildByName(leftAreaObj, "TestArea");
        var inputFieldObj = GameObjectPanelExtend.getChildByName(testAreaObj, "InputField");
        var tuneBtnObj = GameObjectPanelExtend.getChildByName(testAreaObj, "Button");
        var tuneBtnObj1 = GameObjectPanelExtend.getChildByName(testAreaObj, "Button1");
        var tuneBtnObj2 = GameObjectPanelExtend.getChildByName(testAreaObj, "Button2");

        titleText = GameObjectPanelExtend.getChildByName(leftAreaObj, "TitleText").GetComponent<Text>();
        tuner = tunerObj.GetComponent<TunerLand>();
        dropdown = dropDownObj.GetComponent<Dropdown>();
        askImage = askImageObj.GetComponent<Image>();

        freIF = inputFieldObj.GetComponent<InputField>();
        swBtn = tuneBtnObj.GetComponent<Button>();
        freBtn = tuneBtnObj1.GetComponent<Button>();
        startBtn = tuneBtnObj2.GetComponent<Button>();

        initSpecialTuner();
    }

   
    /// <summary>
    /// initUI sets the tuning rule and dropdown options, and then the listeners are attached. In
    /// the alone case the guide plays and native audio is set up before tuner.startTune runs.
    /// </summary>
    void Start() {
        BLEHelper.instance.TurnAllLight(false);
        if (PlatformUtil.isiPhoneX())
        {
            GameObjectPanelExtend.setPositionX(tunerObj, -70f);
        }
            initUI();
        initListener();
        if (alone)
        {
            tuner.playGuide();
            initAudio();
        }
        tuner.startTune();
        
    }

    void initAudio() {
            initAudioProcess();

    }

    /// <summary>
    /// stopAudio runs before freeAudio so tuning ends before the native process is released. The
    /// guards make this a no-op if the back button already did both.
    /// </summary>
    void OnDestroy() {
        stopAudio();
        freeAudio();
	}

    void stopAudio()
    {
        if (!isStoped)
        {
            tuner.stopTune();
            isStoped = true;
        }
    }

    void freeAudio()
    {
        if (!isAudioReleased)
        {
            freeAudioProcess();
            isAudioReleased = true;
        }
    }

	/// <summary>
	/// Brings up native audio in a fixed sequence: reset the session, create, initialize and start.
	/// It then begins tuning and sets its options. Nothing happens unless alone is set.
	/// </summary>
	void initAudioProcess() {
		if (alone)
        {
            AudioProcess.AudioProcess.resetAudioSession();
            AudioProcess.AudioProcess.create(32000f, 2, 0);
            AudioProcess.AudioProcess.audioInit();
            AudioProcess.AudioProcess.start();
            AudioProcess.AudioProcess.startTune();
            AudioProcess.AudioProcess.setTuneType(0);
            AudioProcess.AudioProcess.enableTuneCal(1);
            AudioProcess.AudioProcess.debugFree(1);
        }
    }

    /// <summary>
    /// Pauses before freeing. The pair is skipped unless alone is set, but freeAudio still marks
    /// isAudioReleased.
    /// </summary>
    void freeAudioProcess() {
        if (alone)
        {
            AudioProcess.AudioProcess.pause();
            AudioProcess.AudioProcess.free();
        }
    }

    void initListener() {
        EventTriggerListener.Get(askObj).onClick = onTipsClick;
        EventTriggerListener.Get(backObj).onClick = onBackClick;
        dropdown.onValueChanged.AddListener(onValueChanged);
        initTestListener();
    }

    /// <summary>
    /// Parses a JSON array of presets into TunerInfo objects, returning an empty list for null,
    /// empty or non-array input. An entry whose keys or values is not an array is skipped. Each
    /// note number goes into values and PitchUtil.getFreNew of it into freArr at the same index.
    /// For example, the first guitar preset's six keys and values 64 down to 40 yield six entries
    /// in each array. The lengths of keys and values are not compared.
    /// </summary>
    List<TunerInfo> getSpecialTunerInfo( string json) {
        var list = new List<TunerInfo>();
        if (string.IsNullOrEmpty(json))
        {
            return list;
        }
        
        SimpleJSON.JSONArray arr = null;
        SimpleJSON.JSONArray arrVal = null;
        TunerInfo e;
        string str;
        int intVal = 0;
        float floatVal;
        int length0 = 0, length1 = 0;
        arr = SimpleJSON.JSON.Parse(json) as SimpleJSON.JSONArray;
        if (arr == null)
        {
            return list;
        }
        length1 = arr.Count;
        for (int i = 0; i < length1; i++)
        {
            e = new TunerInfo();
            e.name = (string)arr[i]["name"];
            arrVal = arr[i]["keys"] as SimpleJSON.JSONArray;
            if (arrVal == null)
            {
                continue;
            }
            length0 = arrVal.Count;
            e.keys = new string[length0];
            for (int j = 0; j < length0; j++)
            {
                str = (string)arrVal[j];
                e.keys[j] = str;
                
            }
            arrVal = arr[i]["values"] as SimpleJSON.JSONArray;
            if (arrVal == null)
            {
                continue;
            }
            length0 = arrVal.Count;
            e.values = new int[length0];
            e.freArr = new float[length0];
            for (int k = 0; k < length0; k++)
            {
                intVal = arrVal[k].AsInt;
                e.values[k] = intVal;
                floatVal = PitchUtil.getFreNew(intVal);
                e.freArr[k] = floatVal;

            }
            list.Add(e);
        }
        return list;
    }

    /// <summary>
    /// Saved JSON in PlayerPrefs overrides the built-in presets. A missing or empty value falls
    /// back to the constants.
    /// </summary>
    void initSpecialTuner() {
        guitarTunerJson = PlayerPrefs.GetString("guitarTunerJson");
        if (string.IsNullOrEmpty(guitarTunerJson))
        {
            guitarTunerJson = DefaultGuitarTunerJson;
        }
        ukuleleTunerJson = PlayerPrefs.GetString("ukuleleTunerJson");
        if (string.IsNullOrEmpty(ukuleleTunerJson))
        {
            ukuleleTunerJson = DefaultUkuleleTunerJson;
        }
        guitarSpecialTunerList = getSpecialTunerInfo(guitarTunerJson);
        ukuleleSpecialTunerList = getSpecialTunerInfo(ukuleleTunerJson);
    }

    /// <summary>
    /// Options are added in list order, so dropdown index i is preset i, which onValueChanged
    /// relies on. instrumentType 1 uses the ukulele list and any other value uses the guitar list.
    /// </summary>
    void updateSpecialTunerDorpdownList(int instrumentType) {
        int count = 0;
        var list = new List<Dropdown.OptionData>();
        TunerInfo e;
        var tmpList = guitarSpecialTunerList;
        if (instrumentType == 1)
        {
            tmpList = ukuleleSpecialTunerList;
        }

        count = tmpList.Count;
        Dropdown.OptionData option = null;
        // When no preset parsed, one label is shown so the dropdown is never empty. Its index 0
        // then matches no list entry.
        if (count==0)
        {
            option= new Dropdown.OptionData();
            option.text = "标准调弦";
            list.Add(option);
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                e = tmpList[i];
                option = new Dropdown.OptionData();
                option.text = e.name;
                list.Add(option);
            }
        }
        
        dropdown.ClearOptions();
        dropdown.AddOptions(list);
    }

    /// <summary>
    /// Only logged-in users can choose presets. Otherwise the selection is reset to 0 and the login
    /// panel opens. Index 0, the first preset, turns special mode off and any other index turns it
    /// on. In both cases the matching preset is sent to the tuner with auto mode on, if the index
    /// is within the current instrument's list. For example, guitar index 4 selects the Dropped D
    /// entry with special mode on.
    /// </summary>
    void onValueChanged(int value) {
        if (Singleton<UserHelper>.Instance.isLogin)
        {
            Debug.Log("DropDown_________" + value);
            if (value == 0)
            {
                isSpecialTunerMode = false;
            }
            else
            {
                isSpecialTunerMode = true;
            }
            tuner.setSpecialTunerMode(isSpecialTunerMode);
            TunerInfo info;
            if (instrument == 1)
            {
                if (value < ukuleleSpecialTunerList.Count)
                {
                    info = ukuleleSpecialTunerList[value];
                    tuner.setTunerInfo(info);
                    tuner.setAutoMode(true);
                }
            }
            else
            {
                if (value < guitarSpecialTunerList.Count)
                {
                    info = guitarSpecialTunerList[value];
                    tuner.setTunerInfo(info);
                    tuner.setAutoMode(true);
                }
            }
        }
        else
        {
            dropdown.value = 0;
            Singleton<PanelManager>.Instance.ShowPanel("LoginPanel", transform.parent, null, null);
        }
    }

    /// <summary>
    /// Stops and frees audio before leaving the scene, so OnDestroy later finds both flags set and
    /// does nothing.
    /// </summary>
    void onBackClick(GameObject obj,PointerEventData data)
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Close);
        BLEHelper.instance.TurnAllLight(false);
        stopAudio();
        freeAudio();
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

    /// <summary>
    /// The help URL gets the current instrument type string appended.
    /// </summary>
    void onTipsClick(GameObject obj,PointerEventData data) {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        NativeBridgeHelper.OpenURL(ApplicationData.tunerHelpUrl+ Singleton<ApplicationData>.Instance.instrumentTypeString);
    }

    /// <summary>
    /// With a tuner present, this only sets the instrument. Avatar loading runs only when tuner is
    /// null, preferring the course teacher's avatar_url over teacher_avatar.
    /// </summary>
    void initUI()
    {
        if (tuner!=null)
        {
            setInstrument(instrument);
        }
        else
        {
            if (Singleton<LessonData>.Instance != null)
            {
                if (Singleton<LessonData>.Instance.courseData != null && Singleton<LessonData>.Instance.courseData.teacherUserData != null && !string.IsNullOrEmpty(Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url))
                {
                    Singleton<ImageLoader>.Instance.LoadImage(Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url, askImage, false);
                }
                else if (!string.IsNullOrEmpty(Singleton<LessonData>.Instance.teacher_avatar))
                {
                    Singleton<ImageLoader>.Instance.LoadImage(Singleton<LessonData>.Instance.teacher_avatar, askImage, false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the dropdown for the new instrument, then sets the title and the tuner rule: 6
    /// strings for guitar or 4 for ukulele. Any instrumentType other than 0 or 1 rebuilds the
    /// dropdown from the guitar list but leaves instrument, title and rule unchanged.
    /// </summary>
    public void setInstrument(int instrumentType) {
        updateSpecialTunerDorpdownList(instrumentType);
        if (instrumentType == 0)
        {
            instrument = 0;
            titleText.text = "吉他调音器";
            tuner.setTunerRule(0, TunerLand.guitarRules, 6);
        }
        else if (instrumentType == 1)
        {
            instrument = 1;
            titleText.text = "尤克里里调音器";
            tuner.setTunerRule(1, TunerLand.ukuleleRules, 4);
        }
    }

    /// <summary>
    /// Hooks up the manual test area. One button restarts tuning, one switches instrument and one
    /// sends a test frequency.
    /// </summary>
    void initTestListener()
    {
        startBtn.onClick.AddListener(delegate
        {
            tuner.startTune();
        });

        swBtn.onClick.AddListener(onSW);
        freBtn.onClick.AddListener(onTest);
    }

    /// <summary>
    /// Alternates guitar and ukulele on each press, starting with guitar. test0 0 gives guitar, 1
    /// gives ukulele and 2 gives guitar again.
    /// </summary>
    private void onSW()
    {
        if (test0 % 2 == 0)
        {
            setInstrument(0);
        }
        else
        {
            setInstrument(1);
        }
        test0++;
    }
    private void onTest()
    {
        float fre = 444f;
        string str = this.freIF.text;
        // A failed parse leaves fre at 0, not 444, so testChange receives 0.
        float.TryParse(str, out fre);
        tuner.testChange(fre);
    }
}
