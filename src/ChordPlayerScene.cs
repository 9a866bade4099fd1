/*
 * Drives a test scene that wires UI controls for audio playback, a seek slider, random chord lists
 * and a native library call, and records slider drags for replay. Start begins loading a clip into
 * ac through a WWW coroutine, then registers button, slider and pointer listeners. Pressing the
 * slider pauses audio and sets bUserChange; while set, Update appends a move event every frame,
 * and release seeks the clip and appends moveEnd. The stop button pauses audio and hands the
 * recorded evets list to DoPlayBack, which re-enacts the pauses, seeks and resumes in order. All
 * event times share startTime as their origin.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using GUtil;
using AndroidAudio;
using System.Collections.Generic;
using PlayBack;
using System.Collections;
using System.Security.Cryptography;
using UtilExtend;
using UnityEngine.SceneManagement;
using AudioEditor;
using UnityEngine.EventSystems;
using AOT;

/// <summary>
/// 和弦姿势练习场景
/// </summary>
public class ChordPlayerScene : MonoBehaviour {

    /// <summary>
    /// 和弦滚动条对象
    /// </summary>
    GameObject scrollObj;
    /// <summary>
    /// 细个和弦对象
    /// </summary>
    GameObject ukuleleChordObj;

    /// <summary>
    /// 和弦测试对象
    /// </summary>
    GameObject ChordTestUpdateObj;


    /// <summary>
    /// 谱子游戏视图
    /// </summary>
    GameObject sliderOBJ;
    /// <summary>
    /// 和弦scroll
    /// </summary>
    ChordScroll chordScroll;
    /// <summary>
    /// 测试音调调性
    /// </summary>
    private InputField pitch;
    /// <summary>
    /// 滚动条文本
    /// </summary>
    GameObject scrollTextObj;
    /// <summary>
    /// 内容文本
    /// </summary>
    Text contentText;

    /// <summary>
    /// 按钮测试对象
    /// </summary>
    public AudioClip buttonAudioClip;

    //-----------------回放  测试-------------------
    [DllImport("testUnityDll")]
    public static extern int add(int a,int b);

    [DllImport("AudioProcess")]
    public static extern int unity_add(int a,int b);

    /// <summary>
    /// Takes a pointer to a UTF-16 string, as built by Marshal.StringToHGlobalUni in OnTestNdkAdd,
    /// and returns a status code that is shown in TextRet.
    /// </summary>
    [DllImport("bgtandroid")]
    public static extern int testOpenFile(IntPtr name);

    [DllImport("bgtandroid")]
    public static extern IntPtr testFileName(IntPtr name);
    
    /// <summary>
    /// Millisecond time of the last logged slider change, so OnSliderChange can log the gap between
    /// changes during a drag.
    /// </summary>
    private ulong asbtime;
    /// <summary>
    /// True from pointer down to pointer up on the slider; gates move recording in Update and
    /// logging in OnSliderChange.
    /// </summary>
    private bool bUserChange = false;

    /// <summary>
    /// Grows by moveStart, then zero or more move, then moveEnd for each drag; absTimeOff holds
    /// milliseconds since startTime as a string.
    /// </summary>
    List<PlayBackEvent> evets = new List<PlayBackEvent>();

    //------------UnityLoadSound 测试-------------

    private ulong startTime;
    /// <summary>
    /// Set by testDownload; while it is unfinished Update mirrors its progress onto the slider.
    /// </summary>
    private WWW www;

    private AudioSource as0;
    private AudioClip ac;

    private Slider slider;
    /// <summary>
    /// Six-entry arrays for six-string shapes and four-entry arrays for the ukulele shape;
    /// AddChords reads only the D and Uk pairs.
    /// </summary>
    private sbyte[] DFretrArr = { 2, 3, 2, 0, -1, -1 };
    private sbyte[] DFingerArr = { 1, 2, 1, -1, -1, -1 };

    private sbyte[] BtFretrArr = { -1, 4, 0, 6, 7, 5 };
    private sbyte[] BtFingerArr = { -1, 1, 2, 3, 4,0 };

    private sbyte[] UkFretrArr = { 4, 5, 6,6 };
    private sbyte[] UkFingerArr = { 1,2,4,3 };

    private sbyte[] AFretrArr = { 0, 2, 2, 2, 0, -1 };
    private sbyte[] AFingerArr = { -1, 3, 2, 1, -1, -1 };
    // Use this for initialization
    void Awake() {
        //设置后台运行
        Application.runInBackground = true;
    }

    void Start () {

        //Unity 播放器
       as0 = gameObject.GetComponent<AudioSource>();      
        // Keeps this source audible even while AudioListener.pause is set.
        as0.ignoreListenerPause = true;
        //下载
        StartCoroutine(testPlayMp3());
        
        //匹配一个歌曲音乐
        slider = GameObjectPanelExtend.getChildByName(gameObject, "Slider").GetComponent<Slider>();
        // Fires for code changes too, such as download progress in Update and replay in
        // DoPlayBack; OnSliderChange logs only while bUserChange is set.
        slider.onValueChanged.AddListener(value =>
        {
            OnSliderChange(value);
        });
        sliderOBJ = GameObjectPanelExtend.getChildByName(gameObject, "Slider");
        // Pointer entries are added only when the slider already carries an EventTrigger; without
        // one no drag is recorded and onClickUp never seeks.
        EventTrigger et = slider.GetComponent<EventTrigger>();
        if (et != null)
        {
            EventTrigger.Entry onTouchDown = new EventTrigger.Entry();
            onTouchDown.eventID = EventTriggerType.PointerDown;
            onTouchDown.callback.AddListener((data) =>
            { onClickDown(sliderOBJ); }
            );
            et.triggers.Add(onTouchDown);

            EventTrigger.Entry onTouchUp = new EventTrigger.Entry();
            onTouchUp.eventID = EventTriggerType.PointerUp;
            onTouchUp.callback.AddListener((data) =>
            { onClickUp(sliderOBJ); }
           );

            et.triggers.Add(onTouchUp);
        }
      scrollObj = GameObjectPanelExtend.getChildByName(gameObject, "ChordScroll");
      chordScroll = scrollObj.GetComponent<ChordScroll>();

      ukuleleChordObj = GameObject.Find("ChordUkulele");
      ChordTestUpdateObj = GameObject.Find("ChordTestUpdate");
        //设置速度
        pitch = GameObjectPanelExtend.getChildByName(gameObject, "pitch").GetComponent<InputField>();
        //添加和弦
        GameObject.Find("addSome").GetComponent<Button>().
            onClick.AddListener(delegate () {
                AddChords(10);
            });
        GameObject.Find("speed").GetComponent<Button>().
            onClick.AddListener(delegate ()
            {
                string speed = pitch.text;
                float speef;
                // On unparsable text TryParse leaves speef at 0, so setSpeed then sets pitch 0.
                float.TryParse(speed, out speef);
                setSpeed(speef);
            });
        GameObject.Find("BtnTest").GetComponent<Button>().
         onClick.AddListener(delegate ()
         {
             playUsingUnity();
         });
        GameObject.Find("stop").GetComponent<Button>().
          onClick.AddListener(delegate ()
          {
              stop();
          });

        /// <summary>
        /// 测试DLL
        /// </summary>
        input0 = GameObject.Find("input0").GetComponent<InputField>();
        input1 = GameObject.Find("input1").GetComponent<InputField>();
        buttonTestDll = GameObject.Find("BtnTestDll").GetComponent<Button>();
        buttonTestDll.onClick.AddListener(delegate ()
        {
            OnTestNdkAdd();
        });

        // Replaces the source clip with buttonAudioClip; playUsingUnity puts ac back.
        GameObject.Find("ButtonAudio").GetComponent<Button>().onClick.AddListener(delegate()
        {
            as0.clip = buttonAudioClip;
            as0.Play();
        });
    }

    private void OnSliderChange(float value) {
        if (bUserChange) {
            Debug.Log("OnSliderValueChange___________" + value + "_____________________" + (GuiUtil.currentMillisecond() - asbtime));
            asbtime = GuiUtil.currentMillisecond();
        }
    }
    #region UnityLoadSound
    /// <summary>
    /// 播放当前加载器的东西
    /// </summary>
    public void playUsingUnity() {
        as0.clip = ac;
        as0.loop = true;
        as0.Play();
        // Resets the time origin, so events recorded afterwards are timed from this press;
        // onClickDown sets it only while it is still 0.
        startTime = GuiUtil.currentMillisecond();
    }

    /// <summary>
    /// 设置速度
    /// </summary>
    /// <param name="speed"></param>
    public void setSpeed(float speed) {
        float speedV = speed;
        Debug.Log("Set Speed______________________________" + speedV);
        // AudioSource.pitch scales speed and pitch together, e.g. 2 plays twice as fast and 1 is
        // normal.
        as0.pitch = speed;
    }
    #endregion

    /// <summary>
    /// 测试样例
    /// </summary>
    public void test() {
        int[] st = { 0, 1, -1, 1, 1, 1 };
        string localUriAndroid = "file:///storage/emulated/0/yq.mp3";
        string localUriAndroidP = "/storage/emulated/0/yq.mp3";
        if (Application.platform == RuntimePlatform.Android)
        {
        }
        string httpUrl = "http://audio.musicapp.example/audio/69de280d05d219133dcea289cceb669e";
        // Naming the file by the URL's MD5 digest maps the same URL to the same file under
        // persistentDataPath.
        string name = getMd5(httpUrl);
        string saveFilePath = Application.persistentDataPath + "/" + name + ".mp3";
        StartCoroutine(testDownload(httpUrl, saveFilePath));

    }

    /// <summary>
    /// Returns 32 lowercase hex digits of the MD5 of the UTF-8 bytes, or an empty string for null
    /// or empty input. Each of the 16 hash bytes adds two digits through x2, e.g. 0x0A adds 0a.
    /// </summary>
    private string getMd5(string str) {
        String cacheKey = String.Empty;
        if (!String.IsNullOrEmpty(str)) {
            byte[] data = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(str);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] md5Data = md5.ComputeHash(data);
            for (int i=0; i < md5Data.Length; i++) {
                cacheKey += md5Data[i].ToString("x2");
            }
            cacheKey = cacheKey.ToLower();
        }
        return cacheKey;
    }

    /// <summary>
    /// The attribute lets this static method be handed to native code as a callback under AOT
    /// compilation such as IL2CPP.
    /// </summary>
    [MonoPInvokeCallback(typeof(AudioProcess.PCMConvertCallBackDelegate))]
    public static void pcmCallback(int status) {
        Debug.Log("PCM Converted_______________________" + status);
    }
    /// <summary>
    /// 按下
    /// </summary>
    /// <param name="obj"></param>
    public void onClickDown(GameObject obj) {
        Debug.Log("click_________________start");
        as0.Pause();
        bUserChange = true;
        // If neither playUsingUnity nor an earlier press has set startTime, this press becomes the
        // origin and gets offset 0.
        if (startTime == 0) startTime = GuiUtil.currentMillisecond();
        PlayBackEvent evnt = new PlayBackEvent();
        evnt.targetName = "slider";
        evnt.dataValue = slider.value + string.Empty;
        // The ulong difference is stored as text; DoPlayBack parses it back with ulong.TryParse.
        evnt.absTimeOff = GuiUtil.currentMillisecond() - startTime + string.Empty;
        evnt.action = "moveStart";
        evets.Add(evnt);
        Debug.Log("AddEvent________________moveStart");
    }

    /// <summary>
    /// 尖起
    /// </summary>
    /// <param name="obj"></param>
    public void onClickUp(GameObject obj) {
        Debug.Log("click_________________UP");
        float percent = slider.value;

        //根据播放器的长度和位置确定当前的下载比例
        double seekTime = 0;
        // Slider fraction times clip length gives seconds, e.g. 0.25 on a 200 s clip seeks to 50
        // s; with no clip loaded it seeks to 0.
        seekTime = ac != null ? ac.length * percent : 0;
        as0.time = (float)seekTime;
        bUserChange = false;
        float ff =  (percent - 0.5f) / (0.5f/3);

        PlayBackEvent evnt = new PlayBackEvent();
        evnt.dataValue = slider.value + string.Empty;
        evnt.targetName = "slider";
        evnt.absTimeOff = GuiUtil.currentMillisecond() - startTime + string.Empty;
        evnt.action = "moveEnd";
        evets.Add(evnt);
        Debug.Log("AddEvent________________moveEnd");
        as0.Play();
        //Android 进行先关处理
        if (Application.platform == RuntimePlatform.Android)
        {
            // Moves the Android URI player to the same spot in whole milliseconds, e.g. 50 s
            // becomes 50000.
            AndroidAudio.AndroidAudio.seekUriPlayerToMs((int)(seekTime * 1000));
        }
        
    }

    void Update() {
        // One move event per frame while dragging, so the number recorded depends on frame rate.
        if (bUserChange) {
            PlayBackEvent evnt = new PlayBackEvent();
            evnt.dataValue = slider.value + string.Empty;
            evnt.targetName = "slider";
            evnt.absTimeOff = GuiUtil.currentMillisecond() - startTime + string.Empty;
            evnt.action = "move";
            evets.Add(evnt);
            Debug.Log("AddEvent________________move" + slider.value);
        }

        if (as0 != null && ac != null && as0.isPlaying)
        {
            float percent = as0.time / ac.length;
        }

        if (www != null && www.isDone == false)
        {
            float percent = www.progress;
            slider.value = percent;
            Debug.Log("Download_____________________Percent  " + percent);
        }
        
    }

    public void stop() {
        as0.Pause();
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidAudio.AndroidAudio.setUriAudioPlaying(false);
        }
        //开始进行播放回放
        playBack();
    }

    /// <summary>
    /// 播放回放
    /// </summary>
    private void playBack() {
        // Replay starts only when something was recorded; DoPlayBack restarts the clip from time 0
        // with the first event.
        if (evets.Count > 0)
        {
            StartCoroutine(DoPlayBack(0));
        }
    }

    /// <summary>
    /// For moveStart it waits until the recorded offset, measured from when replay began, then
    /// pauses; e.g. offset 3000 with 1200 ms elapsed waits 1.8 s. Move events seek and set the
    /// slider right away, one per frame, and moveEnd resumes playback.
    /// </summary>
    private IEnumerator DoPlayBack(ulong atTimeMs) {
        int evnt_Index = 0;
        //从0开始进行播放                                                                                                                                        
        //播放器
       
        as0.Play();
        as0.time = 0;
             
        ulong pbTime = GuiUtil.currentMillisecond();
        while (evnt_Index < evets.Count) {
            PlayBackEvent evnt = evets[evnt_Index];
            if (evnt.action.Equals("moveStart")) {
                ulong sTime = GuiUtil.currentMillisecond() - pbTime;
                ulong absTimeOff = 0;
                ulong.TryParse(evnt.absTimeOff, out absTimeOff);
                // Clamps to 0 when replay is already past the offset, because subtracting the
                // larger ulong would wrap around.
                sTime = absTimeOff > sTime ? absTimeOff - sTime : 0;
                yield return new WaitForSeconds((float)sTime / 1000);
                as0.Pause();
            }
            else if (evnt.action.Equals("move")) {
                float dataFloat = 0;
                float.TryParse(evnt.dataValue, out dataFloat);
                // Needs ac loaded; same fraction-to-seconds mapping as onClickUp.
                double seekTime = ac.length * dataFloat;
                as0.time = (float)seekTime;
                slider.value = dataFloat;
                Debug.Log("move__________________" + evnt_Index + "_____________" + GuiUtil.currentMillisecond());
            }
            else if (evnt.action.Equals("moveEnd")) {
                as0.Play();          
            }
            evnt_Index++;
            // Yields one frame after each event, so recorded moves play out frame by frame.
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// 拖动
    /// </summary>
    public void seek() {
        float seekTime = 0;
        // Same mapping as onClickUp, but records no event and does not move the Android player.
        seekTime = ac.length * slider.value;
        as0.time = seekTime;
    }

    private IEnumerator testDownload(string httpUrl, string savefilepath) {
        // Stored in the field so Update can show progress; once done, the whole response body is
        // written to savefilepath.
        www = new WWW(httpUrl);
        yield return www;
        byte[] bArr = www.bytes;
        System.IO.File.WriteAllBytes(savefilepath, bArr);
        Debug.LogWarning(savefilepath);
        yield return 0;
    }

    private IEnumerator testPlayMp3() {
        string url = "file://C:\\Users\\devuser\\Documents\\iGuitar_Unity\\bp.mp3";
        string urlOGG = "file://C:\\Users\\devuser\\Documents\\iGuitar_Unity\\chenyuan2012.ogg";
        string urlWAV = "file://C:\\Users\\devuser\\Documents\\iGuitar_Unity\\cd.wav";
        string androidUlr = "file:///storage/emulated/0/yq.mp3";
        string httpUrl = "http://audio.musicapp.example/audio/69de280d05d219133dcea289cceb669e";
        string cnWin = "file://D:\\KuGou\\往事只能回味.mp3";
        // Android reads a file on external storage, the Windows editor and player read a local
        // file, and any other platform uses the HTTP URL.
        string realUrl = cnWin;
        //根据平台进行判断
        if (Application.platform == RuntimePlatform.Android)
        {
            realUrl = androidUlr;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
            realUrl = cnWin;
        }
        else
        {
            realUrl = httpUrl;
        }
        
        // This local request hides the www field, so this load does not drive the progress display
        // in Update.
        WWW www = new WWW(realUrl);
        yield return www;
       
       // Non-3D, non-streaming clip; ac stays null until this completes, and onClickUp treats a
       // null ac as seek 0.
       ac = www.GetAudioClip(false, false);
        as0.clip = ac;
        yield return 0;
    }
    /// <summary>
    /// 切换场景
    /// </summary>
    /// <param name="scene"></param>
    private void switchSence(string scene) {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// 和弦测试
    /// </summary>
    /// <param name="chord"></param>
    private void testUpdateChord(ChordNode chord)
    {
        // Fills the node with its built-in test data, then redraws it.
        chord.makeTestDataBT();
        chord.UpdateChordUI();
    }

    /// <summary>
    /// 测试缩放
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="scaleSize"></param>
    private void testScale(GameObject obj,float scaleSize) {
        // A null object is ignored.
        if (obj != null) {
            obj.setScale(scaleSize);
        }
    }

    /// <summary>
    /// 添加和弦
    /// </summary>
    /// <param name="num"></param>
    private void AddChords(int num) {
        // rd.Next(2) yields 0 or 1: 0 fills every entry with D at base fret 1 and the six-entry
        // arrays, 1 with #Fm at base fret 4 and the four-entry arrays. The same value goes to
        // chordScroll.addChords. All entries share the same array instances.
        RALVEBEXParse.ChordInfor[] chordInfor = new RALVEBEXParse.ChordInfor[num];

        int instrumentType = 1;
        var rd =  new System.Random();
        instrumentType = rd.Next(2);
        if (instrumentType == 0) {
            for (int i = 0; i < chordInfor.Length; i++)
            {
                chordInfor[i].name = "D";
                chordInfor[i].baseFret = 1;
                chordInfor[i].fretArr = DFretrArr;
                chordInfor[i].fingerArr = DFingerArr;
            }
        }
        else
        {
            for (int i = 0; i < chordInfor.Length; i++)
            {
                chordInfor[i].name = "#Fm";
                chordInfor[i].baseFret = 4;
                chordInfor[i].fretArr = UkFretrArr;
                chordInfor[i].fingerArr = UkFingerArr;
            }
        }
       
        chordScroll.addChords(instrumentType, chordInfor);
        chordScroll.setLayout(10, 10,6,6,10);
    }

    private void _addChord() {
        // Loads the chord prefab from Resources, names it G, parents it under this object and
        // places it 68 units along local x.
        GameObject objSF = Instantiate(Resources.Load("Prefabs/Chords/Chord")) as GameObject;
        objSF.GetComponent<ChordNode>().chordname = "G";
        objSF.transform.SetParent(transform);
        Vector3 v3 = new Vector3(68, 0, 0);
        objSF.transform.localPosition = v3;
    }


    #region Test_Dll
    private InputField input0;
    private InputField input1;
    private Button buttonTestDll;
    public void OnTestNdkAdd() {
        // An empty first input runs the native file test: the path is copied into unmanaged UTF-16
        // memory and its status code is shown.
        if (String.IsNullOrEmpty(input0.text))
        {
            int ret = 0;
            string str = Application.streamingAssetsPath + "/" + "ralvebex" + "/" + "123" + ".ralvebex";
            IntPtr pStr = Marshal.StringToHGlobalUni(str);
            ret = testOpenFile(pStr);
            Debug.Log("Code is_______________________________" + ret);
            GameObject.Find("TextRet").GetComponent<Text>().text = "Code" + ret;
            return;
        }
        int a = 10;
        int b = 4;
        // A failed TryParse overwrites the defaults 10 and 4 with 0, so inputs 7 and x give 7; the
        // sum is computed in C#.
        int.TryParse(input0.text, out a);
        int.TryParse(input1.text,out b);
        int ret2 = 0;
        ret2 = a + b;
        Debug.Log("Android Add ________________________________" + ret2);
        GameObject.Find("TextRet").GetComponent<Text>().text =  ret2 + string.Empty;
    }
    #endregion
}
