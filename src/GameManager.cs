using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using RALVEBEXParse;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using AlveLor;
using AudioProcess;
using GameScore;
using DG.Tweening;
using SimpleJSON;

/// <summary>
/// Scene-wide singleton component. Instance is only valid after Awake has run, and many methods
/// call UIManager.Instance without a null check, so UIManager must exist by the time Start runs.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and never cleared, so Instance refers to the most recent GameManager that woke.
    /// The static audioCallBack routes native callbacks through it.
    /// </summary>
    private static GameManager _instance;

    /// <summary>
    /// Lazily filled by StreamimgAssetPath so Application.streamingAssetsPath is read only once.
    /// </summary>
    private string _streamingAssetPath;

    /// <summary>
    /// Chooses between Pingfen, which enables the recorder hooks, scoring and result posting, and
    /// Lianxi, which skips them. It is toggled by ChangeModel.
    /// </summary>
    public ModelType modelType;

    /// <summary>
    /// Blend presets applied by SetMaterialRenderingMode.
    /// </summary>
    public enum RenderingMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent,
    }

    public Button changeTruckBtn;

    public GameObject truckParentGo;

    public Image topImage;

    public Image sliderPreImage;
    /// <summary>
    /// Scrolling root for notes, paths and chord labels. Its local x is minus the distance played
    /// so far, so GetCurTime, the slider and every recycle threshold are derived from it.
    /// </summary>
    public Transform prefabRootTran;

    public Transform beatRenderPrefabRootTran;
    public Transform measureRenderPrefabRootTran;
    public Transform chordRenderPrefabRootTran;
    public Transform NodeRenderPrefabEffectRootTran;
    /// <summary>
    /// Parent that pooled objects are moved under when they are handed back to objectPool.
    /// </summary>
    public Transform objectPoolTran;
    public Transform cameraTran;
    public Transform ballTran;
    public Transform particleSystemRootTran;

    /// <summary>
    /// Replaced in Start by the object named GameCamera. Chord labels copy its rotation so they
    /// face the camera.
    /// </summary>
    public Transform mainCameraTransforn;

    public GameObject beatPrefabGameObject;
    public GameObject nodePrefabGameObject;
    public GameObject linePrefabGameObject;
    public GameObject measurePrefabGameObject;
    public GameObject measureBackgroundPrefabGameObject;
    public GameObject chordPrefabGameObject;
    public GameObject arrowPrefabGameObject;
    public GameObject arpeggioPrefabGameObject;
    public GameObject textPrefabGameObject;
    public GameObject nodeEffectPrefabGameObject;

    /// <summary>
    /// Only one of the four-string and six-string fretboard backgrounds is active; _InitInfo picks
    /// it from stringNum.
    /// </summary>
    public GameObject stringnum4Go;
    public GameObject stringnum6Go;
    public GameObject capoParentGo;
    public SpriteRenderer bgSpriteRender;
    public MeshRenderer ballMeshRender;

    /// <summary>
    /// Last total reported by the score library. SetScore shows it and _resetGameScore sets it back
    /// to zero.
    /// </summary>
    public int totalScore;

    public Text timeText;
    public Text tuneTxt;
    public Text lyricsTxt;
    public Text whiteLyricsTxt;

    /// <summary>
    /// Vertical scale applied to each step of one jump in _CaculAllBallPath. It stays 1 unless the
    /// arc would rise above 2 units, in which case it shrinks the arc down to 2.
    /// </summary>
    private float ballJumpFactor = 1;

    /// <summary>
    /// Sizes of the recycled windows. Only this many beat, chord, measure and effect prefabs exist
    /// at once, however long the song is.
    /// </summary>
    private int beatPrefabCount = 80;
    private int chordPrefabCount = 20;
    private int measurePrefabCount = 10;
    /// <summary>
    /// A lyric line covers this many measures, so the line key is measureRenderIndex / 2; for
    /// example, measures 4 and 5 both map to key 2.
    /// </summary>
    private int oneLyricContainMeasureCount = 2;
    private int nodeEffectPrefabCount = 30;

    /// <summary>
    /// Native score pointer set by StartGame. CreatMIDI hands it to MidiPlayer.
    /// </summary>
    public IntPtr intpr;
    public string[] m_musicurlArr;
    private int balllineIndex;
    private int drawpathindex;
    public ParticleSystem[] lightParticleArr;
    public ParticleSystem BgParticleSystem;

    /// <summary>
    /// Lyric state shared by _ChangeLyricsOnBallJump, _ChangeLyrics and
    /// _RecoverHightLightLyricsMaskImgRect. lyricsRenderOfBeatRenderIndex doubles as the cursor for
    /// the next beat that collision will trigger.
    /// </summary>
    private string notHightLightLyricsStr;
    private string hightLightLyricsStr;
    private string nextLyricsStr;
    private int lyricsRenderIndex;
    private int lyricsRenderOfBeatRenderIndex;
    private int lyricsRenderOfMeasureIndex;
    private float curLyricsWidth;
    private float curHightLightLyricsWith;
    private float curHightLightMaskWidth;
    private float maskFromWidth;
    private float maskToWidth;
    private float maskNeedTime;
    private Vector2 maskRectDelta;
    /// <summary>
    /// Starts at -1, so the first beat reached always loads a lyric line; _ClearDataInfo sets it
    /// back to -1 on every track change.
    /// </summary>
    private int curLyricsKey = -1;

    /// <summary>
    /// World x of the camera plus 3. Prefabs whose right edge falls about 15 units left of this
    /// point are recycled.
    /// </summary>
    private float cameraOffsetWidth;
    private float backgroundParticlSpeed;
    private int stringNum;
    /// <summary>
    /// Gap between string lanes along z. _InitInfo replaces this default with 6.05 / stringNum, for
    /// example about 1.008 for six strings.
    /// </summary>
    private float spaceHeight = 1.4f;
    /// <summary>
    /// Height of note blocks. It is also the y of every ball landing point, so the ball lands on
    /// top of a block.
    /// </summary>
    private float nodeHeight = 0.6f;
    private string nodeSkinnedMeshRendererName = "NodeGameObject/SkinnedMeshRenderer";
    /// <summary>
    /// Starts at -1 so that StartGame's same-track guard lets track 0 through the first time.
    /// </summary>
    private int trackindex = -1;

    /// <summary>
    /// Parsed score for the current track. StartGame fills it through GetMusic and _ChangeTrack
    /// through GetRenderInfo.
    /// </summary>
    public DataInfo dataInfo;
    private GameObjectPool objectPool;
    private RectTransform path;

    private ChordRender curChordRender;
    private int chordRenderArryLength;
    private int chordRenderIndex;
    /// <summary>
    /// Largest fret and smallest positive fret of the chord last passed to _CaculMaxChordFret and
    /// _CaculMinChordFret. A value of 127 in minChordFret means the chord has no positive fret.
    /// </summary>
    private sbyte minChordFret;
    private sbyte maxChordFret;

    private GameObject curNodeRenderPrefab;
    private SkinnedMeshRenderer nodeSkinnedMeshRenderer;
    /// <summary>
    /// Highest and lowest string index of the beat last measured. They are byte fields that the
    /// _Cacul helpers overwrite and later code reads back.
    /// </summary>
    private byte maxNodeIndex;
    private byte minNodeIndex;
    private int nodeArrLength;
    /// <summary>
    /// Scratch values for the note being built in _SetNodeRenderPrefabValue; nextNodeFret holds the
    /// fret of the following beat's first note.
    /// </summary>
    private int nodeIndex;
    private int nodeFret;
    private int nextNodeFret;

    /// <summary>
    /// Each *Index here is the next score item to assign to a recycled prefab, not the one on
    /// screen. Each *Length caps it.
    /// </summary>
    private int beatRenderArryLength;
    private int beatRenderIndex;
    private int measureRenderArryLength;
    private int measureRenderIndex;
    private GameObject curArrowPrefab;
    /// <summary>
    /// Index into ballPathList of the ball's current sample. GetBallpathIndex only scans forward
    /// from it, and _ChangeBallTranPos searches from the start after a drag.
    /// </summary>
    private int ballPathIndex;

    private string[] musicurls;
    /// <summary>
    /// True only after AddAudioTrackFileName has registered a non-empty music file. It gates
    /// background music and the enableES flag.
    /// </summary>
    private bool hasMusic;
    private Slider progressslider;
    /// <summary>
    /// Static paths shared by the static Mp3EncodeSuccess callback and the recorder helpers.
    /// </summary>
    private static string recordFileId;
    private static string recordFileDirectory;
    private static string wavFilePath;
    private static string mp3FilePath;
    private bool isAudioRecording;
    /// <summary>
    /// Time step, set to 0.005 s in Awake, between consecutive ball path samples; at speed 4 units
    /// per second that is 0.02 units of x per sample.
    /// </summary>
    private float pathDetTime;
    public GameObject chordFingerTip;
    private GameScore.GameScore gameScore;
    private AudioEvent audioEvent;
    private int midiNum;
    public Camera raycm;
    public ChordAlertPanel chordAlertPanel;
    private float preVolume;
    /// <summary>
    /// Remembers whether the previous beat event enabled end-point detection. SendBeatEvent only
    /// disables it for a repeat when this is true.
    /// </summary>
    private bool _lastDetect;
    /// <summary>
    /// Next chord or off-chord notes queued by _findAndTurnOnNextBeatToFlash and read by
    /// _turnOnBeatRenderLight.
    /// </summary>
    private sbyte[] _nextChordData;
    private int _nextChordIndex;
    private int _nextChordMeasureIndex;
    private int[] _nextSoundArr;
    /// <summary>
    /// Thread id of the main thread. Start captures it again.
    /// </summary>
    private static int mainId = Thread.CurrentThread.ManagedThreadId;

    /// <summary>
    /// Full-resolution ball path: one starting point, then one point per pathDetTime step. The ball
    /// is always snapped to one of these entries.
    /// </summary>
    List<Vector3> ballPathList = new List<Vector3>();

    /// <summary>
    /// ballPathList thinned to every fourth point and then split into chunks for drawing.
    /// </summary>
    List<Vector3> ballPathList1 = new List<Vector3>();

    /// <summary>
    /// Overlapping chunks of ballPathList1. Each becomes one VectorLine object named Path plus its
    /// index.
    /// </summary>
    List<List<Vector3>> ballPathLists = new List<List<Vector3>>();

    /// <summary>
    /// Centre of each beat prefab: x at the middle of the beat's width, z at the middle of the
    /// string lanes.
    /// </summary>
    List<Vector3> beatPrefabPosList = new List<Vector3>();

    /// <summary>
    /// Points the ball jumps between. Landing points sit at nodeHeight over each untied note beat,
    /// and grounded points at y 0 are used before the first note and after the last.
    /// </summary>
    List<Vector3> ballJumpToBeatPosList = new List<Vector3>();

    /// <summary>
    /// Per-beat note positions: the first list holds one position per stroked beat at its highest
    /// string, the second one position per note.
    /// </summary>
    List<List<Vector3>> nodeRenderposzList = new List<List<Vector3>>();
    List<List<Vector3>> nodeRenderpossList = new List<List<Vector3>>();

    Dictionary<string, Color> beatnodeColorDic = new Dictionary<string, Color>();
    /// <summary>
    /// Number sprites created per chord note block by SetChordNumber. They are kept across reuse so
    /// later beats on the same pooled block reuse them.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> beatnumsDic = new Dictionary<GameObject, List<GameObject>>();

    int poscountInt = 320;
    /// <summary>
    /// Divided by speed to give the chunk size used on ballPathList1; for example, speed 4 gives
    /// chunks of 250 points.
    /// </summary>
    float ballPatScreenFactor = 1000;
    /// <summary>
    /// Live windows of recycled prefabs, ordered left to right. The reuse methods move the first
    /// entry to the end.
    /// </summary>
    List<GameObject> beatRenderPrefabList = new List<GameObject>();
    List<GameObject> measurePrefabList = new List<GameObject>();
    List<GameObject> chordPrefabList = new List<GameObject>();
    public List<GameObject> ballPathListGo = new List<GameObject>();
    List<ParticleSystem> nodeEffectPrefabList = new List<ParticleSystem>();
    /// <summary>
    /// Measure numbers that contain at least one beat with chord frets. _IsShowNodeRenderPrefabNum
    /// uses it for a quick exit.
    /// </summary>
    List<int> chordFretMeasureList = new List<int>();
    List<ChordRender> chordFretList = new List<ChordRender>();
    /// <summary>
    /// Lyric text per line key, measureRenderIndex / 2, built by _CaculAllLyricsInfo from every
    /// beat's lyrics.
    /// </summary>
    Dictionary<int, StringBuilder> allLyricsDic = new Dictionary<int, StringBuilder>();

    StringBuilder notHightLightLyricsStrB = new StringBuilder();
    StringBuilder hightLightLyricsStrB = new StringBuilder();
    StringBuilder curLyricsStrB = new StringBuilder();

    public Image StartImage;
    public Image stopImage;
    public Image LachuImage;

    /// <summary>
    /// UI images and texts recoloured to the theme's depth colour by InitSprite.
    /// </summary>
    public Image[] needChangeImageArr;
    public Text[] needChangeTxtArr;

    /// <summary>
    /// Glyph per string index 0 to 9, used as the prefix of each tuning label in InitTune.
    /// </summary>
    string[] tuneint = { "\u2460", "\u2461", "\u2462", "\u2463", "\u2464", "\u2465", "\u2466", "\u2467", "\u2468", "\u2469" };
    /// <summary>
    /// Entries 0 to 4 are finger colours picked for fretted single notes. Entry 5 is used for fret
    /// 0 notes.
    /// </summary>
    Color[] fingerColorArr = {new Color32(73, 220 , 234,255), new Color32(159, 26, 206, 255), new Color32(0, 168, 255, 255)
        , new Color32(255, 87, 38, 255), new Color32(255, 38, 150, 255), new Color32(94, 159, 149, 219)};

    /// <summary>
    /// Entry 0 or 1 is chosen for stroked chords from chordStatus. Entry 1 also marks single notes
    /// that repeat the current chord's fret.
    /// </summary>
    Color[] chordColorArr = {new Color32(38, 93, 255,255), new Color32(0, 168, 255, 255)};

    /// <summary>
    /// Theme tables indexed by InitSprite's index. Each has four entries, so only indices 0 to 3
    /// can be used.
    /// </summary>
    Color[] bgColorArr = {new Color32(235, 179, 138,255), new Color32(208, 136, 193, 255), new Color32(82, 203, 119, 255)
        , new Color32(189, 125, 97, 255)};

    Color[] ballColorArr = {new Color32(255, 192, 124, 255), new Color32(208, 136, 193, 255), new Color32(142, 255, 157, 255)
        , new Color32(232, 149, 96, 255)};

    /// <summary>
    /// Local z of chord-number sprites per lane, used by SetChordNumber on four-string and
    /// six-string tracks.
    /// </summary>
    float[] stringnum4zArr = {5.2f, 3.65f, 2.1f, 0.65f};

    float[] stringnum6zArr = {5.4f, 4.5f, 3.5f, 2.45f, 1.4f, 0.45f};

    Color[] spritedpthcolor = { new Color32(233, 156, 103, 255), new Color32(208, 136, 193, 255), new Color32(66, 176, 100, 255)
        , new Color32(156, 94, 66, 255)};

    Color[] lyriccolorArr = { new Color32(195, 123, 73, 255), new Color32(208, 136, 193, 255), new Color32(81, 255, 133, 255)
        , new Color32(133, 68, 39, 255)};

    /// <summary>
    /// Entry 0 marks a hit and entry 1 a miss. Error and Succeed compare a note's colour against
    /// both to skip notes already judged.
    /// </summary>
    private Color[] rightOrWrongClolorArr = { new Color32(171, 255, 38, 255), new Color32(204, 29, 29, 255) };

    /// <summary>
    /// Read at 0 to 2 for six-string tracks and at 3 to 5 otherwise, chosen by SetChordBackGround's
    /// result.
    /// </summary>
    public Sprite[] chordBgSpriteArr = new Sprite[3];
    public Sprite[] fingerNumArr;
    public Sprite[] lachuIconArr;
    /// <summary>
    /// Entry 0 is used when the next fret is higher, entry 1 when it is lower, and entry 2 for
    /// slides.
    /// </summary>
    public Sprite[] hpsArr = new Sprite[3];
    /// <summary>
    /// Sprites for digits 0 to 9, with entry 10 drawn for "x".
    /// </summary>
    public Sprite[] nodeNumArr = new Sprite[11];
    public Sprite[] stopBtnArr;
    public Sprite[] startBtnArr;
    public Color curColor;

    /// <summary>
    /// Scratch buffer reused by _ChangeNodeRenderPrefabScale for the eight named corner points of a
    /// note block.
    /// </summary>
    Transform[] points = new Transform[8];
    string[] pointsName = {"NodeGameObject/Point0", "NodeGameObject/Point1", "NodeGameObject/Point2", "NodeGameObject/Point3",
        "NodeGameObject/Point4", "NodeGameObject/Point5", "NodeGameObject/Point6", "NodeGameObject/Point7"};

    /// <summary>
    /// Cleared only by yaoshanchu when its files are still being copied. Start and Update stop
    /// early while it is false.
    /// </summary>
    bool hasFile = true;
    /// <summary>
    /// Makes the first sfft beat event of the session carry sfft_isFirst = 1. It is never set back
    /// to true.
    /// </summary>
    bool _isFirst = true;

    public static GameManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Returns the cached streaming assets path, reading it from Application on first use.
    /// </summary>
    public string StreamimgAssetPath
    {
        get
        {
            if (string.IsNullOrEmpty(_streamingAssetPath))
            {
                _streamingAssetPath = Application.streamingAssetsPath;
            }
            return _streamingAssetPath;
        }
    }

    /// <summary>
    /// Sets up everything that does not need UIManager: the singleton, the 60 fps target, the pools
    /// and theme 1. The score itself is loaded later in Start.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        Application.targetFrameRate = 60;
        pathDetTime = 0.005f;
        dataInfo = new DataInfo();
        objectPool = GameObjectPool.getInstance();
        // The lyric font and its size must match what the lyric Text shows, because GetTextLength
        // measures widths with this font.
        lyricFontSize = 28;
        LyricFont = Resources.Load<Font>("Font/Exclude/FZCQJW");
        // The pools must exist before Start reaches StartGame, which pulls beat, note, measure and
        // chord prefabs from them.
        _InitObjectPool();
        InitSprite(1);

        changeTruckBtn.onClick.AddListener(() => { ClickChangeTrack(); });
        // The track list starts hidden; ClickChangeTrack toggles it.
        truckParentGo.SetActive(false);
    }

    /// <summary>
    /// Every session starts in Pingfen mode with the UI showing the stopped state.
    /// </summary>
    private void InitModelType()
    {
        modelType = ModelType.Pingfen;
        UIManager.Instance.InitPlayTypeViewStatus();
        UIManager.Instance.SetModelType(modelType);
        UIManager.Instance.OnClickStopButtonHandler();
    }

    /// <summary>
    /// Flips between the two modes, switching theme 2 for Lianxi and theme 1 for Pingfen, then
    /// rebuilds the run from the start and stops background music.
    /// </summary>
    public void ChangeModel()
    {
        if (modelType == ModelType.Pingfen)
        {
            modelType = ModelType.Lianxi;
            ChangeBackgroundColor(2);
            Umeng.Analytics.Event("game-202");
        }
        else if (modelType == ModelType.Lianxi)
        {
            modelType = ModelType.Pingfen;
            ChangeBackgroundColor(1);
            Umeng.Analytics.Event("game-201");
        }
        UIManager.Instance.SetModelType(modelType);
        // Restart rewinds slider, lyrics, score and paths, so a mode switch never carries progress
        // over.
        Restart();

        Instance.StopBgMusic();
    }

    private void ChangeBackgroundColor(int index)
    {
        InitSprite(index);
    }

    private void ClickChangeTrack()
    {
        truckParentGo.SetActive(!truckParentGo.activeSelf);
    }

    /// <summary>
    /// Applies colour theme index to the background, UI tints, lyric text, ball and button sprites.
    /// For example, index 2 tweens the background to the third bgColorArr entry.
    /// </summary>
    private void InitSprite(int index)
    {
        int i = index;
        // The background fades to the new colour over 2 seconds instead of switching at once; the
        // other colours below change immediately.
        bgSpriteRender.DOColor(bgColorArr[i], 2).SetEase(Ease.OutCirc).SetAutoKill();
        
        curColor = bgColorArr[i];

        for (int j = 0; j < needChangeImageArr.Length; j++)
        {
            needChangeImageArr[j].color = spritedpthcolor[i];
        }

        for (int j = 0; j < needChangeTxtArr.Length; j++)
        {
            needChangeTxtArr[j].color = spritedpthcolor[i];
        }

        sliderPreImage.color = spritedpthcolor[i];

        lyricsTxt.color = lyriccolorArr[i];

        ballMeshRender.material.color = ballColorArr[i];

        LachuImage.sprite = lachuIconArr[i];

        StartImage.sprite = startBtnArr[i];
        stopImage.sprite = stopBtnArr[i];

        // When called from Awake, UIManager may not exist yet; the stop button then stays hidden
        // until the UI shows it.
        if(UIManager.Instance == null)
        {
            stopImage.gameObject.SetActive(false);
        }

        // 刷新button状态相关颜色
        if (UIManager.Instance != null)
        {
            // A non-interactable play-type button gets its two images greyed out again, because
            // the theme change above does not touch them.
            if (!UIManager.Instance.PlayTypeButton.interactable)
            {
                UIManager.Instance.PlayTypeLeftImage.color = UtilTools.hexToColor("8080807F");
                UIManager.Instance.PlayTypeRightImage.color = UtilTools.hexToColor("8080807F");
            }
        }
    }
    
    /// <summary>
    /// Builds a sprite with a centred pivot from a texture in Resources. Resources.Load returns
    /// null for a missing path, and reading width then throws.
    /// </summary>
    private void SetSprite(SpriteRenderer sr, string url)
    {

        var ttt = Resources.Load(url) as Texture2D;
        Rect rect = new Rect(Vector2.zero, new Vector2(ttt.width, ttt.height));
        Sprite sprite = Sprite.Create(ttt, rect, new Vector2(0.5f, 0.5f));

        sr.sprite = sprite;


    }

    /// <summary>
    /// Passes 1 or 0 to the engine; Start sends 1 only when a background music file was registered.
    /// </summary>
    public void enableES(int flag)
    {
        AudioProcess.AudioProcess.enableES (flag);
    }

    /// <summary>
    /// Startup that needs the UI: caches the slider and camera, builds the audio engine, loads the
    /// score through InitGame, then sets the mode and creates the MIDI player.
    /// </summary>
    void Start()
    {

        progressslider = UIManager.Instance.progressControlSlider;

        mainCameraTransforn = GameObject.Find("GameCamera").transform;

        // The main thread id is captured again here in addition to the static initializer.
        mainId = Thread.CurrentThread.ManagedThreadId;
        if (!hasFile)
        {
            return;
        }
        // The native engine must exist before InitGame, because StartGame registers the music file
        // with it through AddAudioTrackFileName.
        CreatAudioProcess();

        InitGame();
        // Runs after InitGame because hasMusic is only known once StartGame has looked at the
        // music URLs.
        enableES(hasMusic ? 1 : 0);

        InitModelType();
        // The pointer argument is not read; CreatMIDI uses intpr, which StartGame has just set
        // from the same MusicData pointer.
        CreatMIDI(MusicData.Instance.intptr);

        Umeng.Analytics.Event("game-200");
        BLEHelper.instance.TurnOffAllLight();
    }

    /// <summary>
    /// Coroutine that downloads srcFilePath through WWW and writes the bytes to desFilePath. On a
    /// WWW error it only logs and leaves the destination untouched.
    /// </summary>
    IEnumerator copyFile(string srcFilePath, string desFilePath)
    {

        string src = srcFilePath;
        string des = desFilePath;
        Debug.Log("des:" + des);
        Debug.Log("src:" + src);
        WWW www = new WWW(src);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("www.error:" + www.error);
        }
        else
        {
            // An existing destination is deleted first, so File.Create always starts from an empty
            // file.
            if (File.Exists(des))
            {
                File.Delete(des);
            }
            Debug.Log("ralvebex www.bytes.Length:" + www.bytes.Length);

            FileStream fs = File.Create(des);
            fs.Write(www.bytes, 0, www.bytes.Length);
            fs.Flush();
            fs.Close();
        }

        www.Dispose();
    }

    /// <summary>
    /// Loads track 0 from MusicData, then prepares scoring, the track buttons and the head time.
    /// </summary>
    private void InitGame()
    {
        StartGame(0, MusicData.Instance.msRender, MusicData.Instance.musicurlArr, MusicData.Instance.intptr);
        initGameScore();
        InitChangeTrackBnt();
        // Read after StartGame because it needs dataInfo.msRender. Until this time, Update and
        // PlayBgMusicAtTime keep background music off.
        ralvebexHeadTime = RALVEBEXParse.RALVEBEXParse.getHeadMeasureTime(dataInfo.msRender, 1);
    }

    /// <summary>
    /// Clones changeTruckBtn once per track under truckParentGo, labelled with the track name and
    /// stacked 30 units apart; the third button sits at y -90.
    /// </summary>
    private void InitChangeTrackBnt()
    {
        int count = dataInfo.msRender.trackNum;
        for (int i = 0; i < count; i++)
        {
            GameObject go = Instantiate(changeTruckBtn.gameObject);
            if (go != null)
            {
                // The clone's name holds its track index, and the click handler parses it back, so
                // renaming these objects would break track selection.
                go.name = i.ToString();
                go.GetComponentInChildren<Text>().text = dataInfo.msRender.trackRenderArr[i].name;
                go.GetComponent<Button>().onClick.AddListener(() => {
                    Restart();
                    // Restart runs first so the slider and score are back at zero; StartGame then
                    // returns at once if this track is already loaded.
                    StartGame(int.Parse(go.name), dataInfo.msRender, m_musicurlArr, intpr);
                });
                go.transform.SetParent(truckParentGo.transform);
                go.transform.localPosition = new Vector3(0, -30 * (i + 1));
            }
        }
        
    }

    /// <summary>
    /// Formats seconds as "MM: SS". For example, 125.7 gives min 2 and sec 5, so "02: 05". Negative
    /// input gives 0 minutes and -5 seconds for -5, which both show as "00".
    /// </summary>
    private string GetTime(float time)
    {
        string minutes = string.Empty;
        int min = (int)(time / 60);
        if(min < 0)
        {
            minutes = "00";
        }
        else if(min < 10)
        {
            minutes = "0" + min;
        }
        else
        {
            minutes = min.ToString();
        }

        string seconds = string.Empty;
        int sec = (int)(time % 60);
        if(sec < 0)
        {
            seconds = "00";
        }
        else if(sec < 10)
        {
            seconds = "0" + sec;
        }
        else
        {
            seconds = sec.ToString();
        }
        return minutes + ": " + seconds;
    }

    /// <summary>
    /// Total x length of the score: end of the last beat's offset plus its width. Both the slider
    /// and the end check compare against it.
    /// </summary>
    public float sumLength;

    private float sumTime;
    private float speed;
    /// <summary>
    /// speed is units of x per second of score time, so root x = -speed * m_curtimeFloat.
    /// </summary>
    private float centerX;
    private float sliderControllBeatLength;

    private float sliderControllBallLength;
    private float beatPrefabRootPosX;

    /// <summary>
    /// Score time before background music starts. PlayBgMusicAtTime subtracts it from the play
    /// position.
    /// </summary>
    public float ralvebexHeadTime;
    /// <summary>
    /// Score time played so far, scaled by speedValue as it grows. Drags set it directly to sumTime
    /// * slider value.
    /// </summary>
    private float m_curtimeFloat;
    /// <summary>
    /// True once background music has been started for the current pass past the head time. It
    /// resets whenever the position goes back before that time.
    /// </summary>
    private bool isheadtime = false;

    /// <summary>
    /// Opens the chord diagram for a chord label clicked while the game is stopped. The hit
    /// collider's parent must be a chord prefab; its x gives the chord index.
    /// </summary>
    private void OnChordRayClick()
    {
        Ray ray = raycm.ScreenPointToRay(Input.mousePosition);
        RaycastHit rayHit;
        if (Physics.Raycast(ray, out rayHit))
        {
            if(rayHit.collider.transform.parent.gameObject.name == "chordRenderPrefab")
            {
                // A chord prefab's local x equals its chordOffsetWidth, so searching by that x
                // finds the chord the prefab shows, within the window clamp of
                // _GetChordRenderIndex.
                int chordRenderIndex = _GetChordRenderIndex(rayHit.collider.transform.parent.localPosition.x);
                if (chordRenderIndex <= dataInfo.chordRenderArr.Length)
                {
                    ChordNodeInfor chordNodeInfor = new ChordNodeInfor();
                    ChordRender chordRender = dataInfo.chordRenderArr[chordRenderIndex];
                    chordNodeInfor.name = chordRender.markName;
                    chordNodeInfor.baseFret = chordRender.baseFret;
                    chordNodeInfor.fretArr = intArrFromByteArr(chordRender.fretArr);
                    chordNodeInfor.fingerArr = intArrFromByteArr(chordRender.fingerArr);
                    chordAlertPanel.ShowChord(chordNodeInfor);
                    // Setting this key stops _SetChordRenderPrefabValue from showing the chord
                    // finger tip again.
                    PlayerPrefs.SetInt("GameSceneTipShow", 1);
                }
            }
        }
    }

    /// <summary>
    /// Widens the first N entries of arr to int, where N is the current track's tuning length; for
    /// example, a four-string track copies 4 entries.
    /// </summary>
    private int[] intArrFromByteArr(sbyte[] arr)
    {
        int count = dataInfo.msRender.trackRenderArr[trackindex].tuneArr.Length;
        int[] newArr = new int[count];
        for (int i = 0; i < count; i++)
        {
            newArr[i] = (int)arr[i];
        }
        return newArr;
    }

    /// <summary>
    /// Per-frame loop: chord clicks while stopped, clock text, slider follow, background music
    /// start, then scrolling and beat triggering while playing.
    /// </summary>
    void Update()
    {
        // Chord clicks are only taken while stopped and when no UI element is selected, so button
        // presses do not also raycast into the scene.
        if(UIManager.Instance.isGameStop)
        {
            if(Input.GetMouseButtonDown(0))
            {
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
                {
                    OnChordRayClick();
                }
            }
        }

        if(!hasFile)
        {
            return;
        }
        // Moves the capo graphics with the scrolling root, scaled by 71 to its own coordinate
        // space.
        capoParentGo.transform.localPosition = prefabRootTran.localPosition * 71;
        float time = GetCurTime();
        timeText.text = GetTime(time) + " / " + GetTime(dataInfo.msRender.totalTime);

        // While playing and not dragging, the slider tracks the ball's x as a share of sumLength;
        // for example, x 50 of 200 gives 0.25.
        if(!UIManager.Instance.isGameStop && !isDragSlider)
        {
            _SetSliderValue(ballTran.localPosition.x / sliderControllBallLength);
        }

        // Being back before the head time re-arms the music start, so a rewind followed by play
        // starts the music again.
        if(hasMusic && GetCurTime() < ralvebexHeadTime)
        {
            isheadtime = false;
        }

        // Music starts once per crossing of the head time, and only while unpaused and with
        // background music switched on.
        if (hasMusic && !isheadtime)
        {
            if(GetCurTime() >= ralvebexHeadTime)
            {
                if (!UIManager.Instance.isGameStop)
                {
                    if (UIManager.Instance.isBackgroundMusic == 1)
                    {
                        PlayBgMusicAtTime(GetCurTime());
                    }
                    isheadtime = true;
                }
            }
            else if(GetCurTime() < ralvebexHeadTime)
            {
                isheadtime = false;
            }
        }

        if(!UIManager.Instance.isGameStop)
        {
            if (!isDragSlider)
            {
                // Scrolling continues until the root has moved sumLength to the left; after that
                // the end path below runs once.
                if (-prefabRootTran.localPosition.x <= sumLength)
                {
                    // Time advances by frame time times the play speed, and the root follows at
                    // speed units per score second.
                    m_curtimeFloat += Time.deltaTime * UIManager.Instance.speedValue;
                    prefabRootTran.localPosition = new Vector3(-speed * m_curtimeFloat, 0);
                    // The three recycle passes run after the move so the new positions decide what
                    // has left the screen.
                    _ReuseBeatRenderPrefab();
                    _ReuseMeasurePrefab();
                    _ReuseChordRenderPrefab();
                    
                    // The ball index is updated before collision, which places the ball at that
                    // index and triggers any beat whose time has come.
                    GetBallpathIndex(-prefabRootTran.localPosition.x);
                    collision();
                    SetBallLine();
                }
                else if(!isDragSlider && !isEnd)
                {
                    isEnd = true;
                    SendEnd();
                }
            }
            
        }
    }

    /// <summary>
    /// Waits one frame, then looks up Path0 by name if the list entry has gone null, reparents it
    /// under the scrolling root and hides it if the game is stopped.
    /// </summary>
    IEnumerator SetPathgo1()
    {
        // The one-frame wait lets objects created this frame exist before GameObject.Find is used.
        yield return 0;
        if (ballPathListGo[0] == null)
        {
            GameObject temppath = GameObject.Find("Path0");
            if (temppath != null)
            {
                ballPathListGo.RemoveAt(0);
                ballPathListGo.Insert(0, temppath);
                ballPathListGo[0].transform.SetParent(prefabRootTran);
                ballPathListGo[0].transform.localPosition = Vector3.zero;
                ballPathListGo[0].layer = LayerMask.NameToLayer("Path");
                if (UIManager.Instance.isGameStop)
                    ballPathListGo[0].SetActive(false);
            }
        }
    }
    /// <summary>
    /// The three recorder wrappers act only in Pingfen mode; in Lianxi mode they do nothing.
    /// </summary>
    public void PauseRecord()
    {
        if (modelType == ModelType.Pingfen)
        {
            pauseAudioRecorder();
        }
    }

    private void StopRecord()
    {
        if (modelType == ModelType.Pingfen)
        {
            stopAudioRecorder();
        }
    }

    public void StartRecord()
    {
        if (modelType == ModelType.Pingfen)
        {
            startAudioRecorder();
        }
    }

    /// <summary>
    /// Converts the root's x back to score seconds. For example, sumLength 200, sumTime 100 and
    /// root x -50 give 25 seconds.
    /// </summary>
    public float GetCurTime()
    {
        float time = -prefabRootTran.localPosition.x / sumLength * sumTime;
        return time;
    }
    public bool isEnd = false;
    private bool isSearchPath;
    /// <summary>
    /// End of a run. In Pingfen mode it fills ResultData from the score counters, posts the result
    /// and shows a wait tip; in both modes it stops the game, records play data and restarts.
    /// </summary>
    private void SendEnd()
    {
        if (modelType == ModelType.Pingfen)
        {
            float rato1 = 0;
            float rato2 = 0;
            float rato3 = 0;
            float totalCount = 0;
            totalCount = gameScore.involveCount;
            // Each rate is a count divided by involveCount, the number of beats the score library
            // has judged.
            if (gameScore.statusExclusiveCountArr != null)
            {
                // Counter 2 is reported as the perfect rate, counter 1 as the late rate and
                // counter 0 as the early rate. The error rate is whatever the three leave out of
                // 1.
                rato2 = gameScore.statusExclusiveCountArr[2] / totalCount;
                rato3 = gameScore.statusExclusiveCountArr[1] / totalCount;
                rato1 = gameScore.statusExclusiveCountArr[0] / totalCount;
            }
            float totalRato = rato2 + rato3 + rato1;

            int level = 0;
            // The score library turns the total and perfect rates into a level string and fills
            // level through the ref argument.
            string levelName = GameScoreClass.CalGameLevel(totalRato, rato2, ref level);
            
            Singleton<ResultData>.Instance.hasRecordVideo = false;
            Singleton<ResultData>.Instance.rankInt = -1;
            Singleton<ResultData>.Instance.resultTypeInt = 1;
            Singleton<ResultData>.Instance.leve = level;
            Singleton<ResultData>.Instance.levelStr = levelName;
            Singleton<ResultData>.Instance.scoreInt = (int)gameScore.curTotalScore;
            Singleton<ResultData>.Instance.playAgainButtonCallback = OnGameResultPlayAgainClick;
            Singleton<ResultData>.Instance.onClosePanelCallback = OnGameResultCloseClick;
            Singleton<ResultData>.Instance.sendTeacherButtonCallback = OnSubmitWorkClick;
            Singleton<ResultData>.Instance.earlyRateFloat = rato1;
            Singleton<ResultData>.Instance.laterRateFloat = rato3;
            Singleton<ResultData>.Instance.perfectRateFloat = rato2;
            Singleton<ResultData>.Instance.errorRateFloat = 1 - totalRato;

            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, this.gameObject, "正在提交成绩！");

            // Song metadata for the request comes from the practice JSON held in
            // StavePracticeData.
            JSONNode stavePracticeObj = Singleton<StavePracticeData>.Instance.jsonNode;

            Dictionary<string, string> postParam = new Dictionary<string, string>();
            postParam["pattern"] = "0";
            postParam["mid"] = stavePracticeObj["_id"];
            postParam["type"] = stavePracticeObj["type"];
            postParam["diff"] = stavePracticeObj["diff"];
            postParam["mid"] = stavePracticeObj["_id"];
            postParam["tempo"] = stavePracticeObj["song"]["tempo"];
            postParam["parts"] = stavePracticeObj["parts"];
            postParam["part"] = "0";
            // aids is only sent when the practice JSON carries it.
            if (stavePracticeObj["aids"] != null)
            {
                postParam["aids"] = stavePracticeObj["aids"];
            }
            postParam["score"] = Singleton<ResultData>.Instance.scoreInt.ToString();
            postParam["level"] = levelName;
            // A level containing E or F is posted with state 0; any other level is posted with
            // state 1.
            Boolean hasHincluded = levelName.Contains("E") || levelName.Contains("F");
            postParam["state"] = (!hasHincluded) ? "1" : "0";
            postParam["duration"] = "0";
            postParam["points"] = "0";

            // Posts the form to the play result endpoint. postPlayResultCallback hides the wait
            // tip and opens the rank panel.
            APIRequest.Create("http://api.example/v2/").Send(BestHTTP.HTTPMethods.Post, "score/playresult", postParam,
                postPlayResultCallback);
        }
        // Forces the stopped state through the UI handler before rewinding, so the run ends paused
        // at the start.
        UIManager.Instance.isGameStop = false;
        UIManager.Instance.OnClickStopButtonHandler();

        collectPlayData();
        Restart();
    }

    /// <summary>
    /// Copies this run's settings and result into PlayData and sends it as raw JSON. It does
    /// nothing unless a user is logged in.
    /// </summary>
    private void collectPlayData()
    {
        if (!Singleton<UserHelper>.Instance.isLoggedIn)
        {
            return;
        }

        Singleton<PlayData>.Instance.game_music_on = hasMusic;
        Singleton<PlayData>.Instance.game_speed = UIManager.Instance.speedValue;
        Singleton<PlayData>.Instance.game_repeat_on = false;
        // Mode code 2 is used for Pingfen and 1 for Lianxi.
        Singleton<PlayData>.Instance.game_mode = (Instance.modelType == ModelType.Pingfen) ? 2 : 1;
        Singleton<PlayData>.Instance.play_duration = Singleton<PlayData>.Instance.total_time;
        Singleton<PlayData>.Instance.play_score = Singleton<ResultData>.Instance.scoreInt;
        Singleton<PlayData>.Instance.play_level = Singleton<ResultData>.Instance.levelStr;

        Singleton<PlayData>.Instance.track_index = 0;
        Singleton<PlayData>.Instance.play_measure_start_index = 0;
        Singleton<PlayData>.Instance.play_beat_in_measure_index = 0;
        Singleton<PlayData>.Instance.play_beat_start = 0;
        // The whole score range is reported as played, from beat 0 to the last beat.
        Singleton<PlayData>.Instance.play_beat_end = Singleton<PlayData>.Instance.beats_count - 1;
        Singleton<PlayData>.Instance.play_beats_count = Singleton<PlayData>.Instance.play_beats_status_arr.Count;
        string json = Singleton<PlayData>.Instance.toJson();

        APIRequest.Create(string.Empty).SendRawData("data_statistics", json, null);
    }

    /****
     * 结果页面按钮回调
     */
    private void OnGameResultPlayAgainClick()
    {
        // Closes the result panel and sets the game stopped, ready for another run from the
        // rewound start.
        Singleton<PanelManager>.Instance.PopPanel();
        UIManager.Instance.isGameStop = true;
        UIManager.Instance.OnClickStopButtonHandler();
        Umeng.Analytics.Event("game-211");
    }

    private void OnGameResultCloseClick()
    {
        Umeng.Analytics.Event("game-212");
    }

    /// <summary>
    /// Handles the result post: on errorcode 0 it stores the total rank and schedules a coupon view
    /// when has_coupon is true; otherwise it shows an error tip. The rank panel opens in every
    /// case.
    /// </summary>
    private void postPlayResultCallback(APIRequest apiRequest, bool isSuccess, string responseText)
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            JSONNode json = JSON.Parse(responseText);
            if (json["errorcode"].AsInt == 0)
            {
                int rank = json["data"]["totrank"].AsInt;
                Singleton<ResultData>.Instance.rankInt = rank;
                // The coupon table is passed on as its JSON text, for CouponManager to show when
                // the scene returns.
                if (json["data"]["has_coupon"].AsBool)
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data["showType"] = "0";
                    data["couponTable"] = json["data"]["coupon"].ToString();
                    data["fromOtherScene"] = "1";
                    Singleton<CouponManager>.Instance.SetOnBackSceneCall(data);
                }
            }
            else
            {
                string msg = string.Format("请求报错 error={0},message={1}", json["error"], json["message"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, msg);
            }
        }
        else
        {
            Debug.Log("请求报错 ,msg=" + responseText);
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "请求报错 ");
        }
        // The tip is hidden again after any error tip shown above, then the rank panel is opened
        // under the scene's Canvas.
        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<PanelManager>.Instance.ShowPanel("ResultRankPanel", GameObject.Find("Canvas").transform);
    }

    private void OnSubmitWorkClick()
    {
        
    }

    /// <summary>
    /// Returns the default tuning table for an instrument code and string count, or a one-element
    /// zero array when no case matches. needShowTuneArr compares against it.
    /// </summary>
    private byte[] getStandardTuneArr(int instrument,int stringNum)
    {
        if (instrument >= 24 && instrument <= 31) //吉他
        {
            if(stringNum == 6)
                return new Byte[]{ 64, 59, 55, 50, 45, 40 };
            if(stringNum == 7)
                return new Byte[]{ 64, 59, 55, 50, 45, 40, 35 };
            if(stringNum == 8)
                return new Byte[]{ 64, 59, 55, 50, 45, 40, 35, 30 };
        }
        if (instrument == 105) //班卓
        {
            if(stringNum == 4)
                return new Byte[]{ 64, 57, 50, 43 };
            if(stringNum == 5)
                return new Byte[]{ 62, 59, 55, 48, 67 };
            if(stringNum == 6)
                return new Byte[]{ 64, 59, 55, 50, 45, 40 };
        }
        if (instrument == 106)
        {
            return new Byte[]{ 69, 64, 60, 67 };
        }
        // Code 25 also falls in the first range, so this table is reached only for string counts
        // other than 6, 7 and 8.
        if(instrument == 25)
        {
            return new Byte[] { 76, 69, 62, 55 };
        }
        if (instrument >= 32 && instrument <=39) //贝斯
        {
            if (stringNum == 4)
                return new Byte[] { 43, 38, 33, 28 };
            if (stringNum == 5)
                return new Byte[] { 43, 38, 33, 28, 23 };
            if (stringNum == 6)
                return new Byte[] { 48, 43, 38, 33, 28, 23 };
            if (stringNum == 7)
                return new Byte[] { 48, 43, 38, 33, 28, 23, 17 };
        }
       
        if(instrument == 40)
        {
            return new Byte[]{ 76, 69, 62, 55}; 
        }
        if(instrument == 41)
        {
            return new Byte[]{ 69, 62, 55, 48}; 
        }
        if(instrument == 42)
        {
            return new Byte[]{ 57, 50, 43, 36}; 
        }
        if(instrument == 43)
        {
            return new Byte[]{43, 38, 33, 28}; 
        }
        return new Byte[1];
    }
    /// <summary>
    /// Names a tuning value as a note plus octave digit. For example, 64 gives 64 - 24 = 40, so
    /// octave 40 / 12 + 1 = 4 and note 40 % 12 = 4, "E4". For 20, the value -4 becomes 8 with
    /// octave 0, "Ab0".
    /// </summary>
    private string _calTuneName(int tuneValue)
    {
        string[] noteName = new string[] { "C", "Db", "D", "Eb", "E", "F",
            "Gb", "G", "Ab", "A", "Bb", "B" };
        string tuneName = null;
        int tempNoteValue = tuneValue - 20 - 4;
        int num = tempNoteValue / 12 + 1;
        int mod = tempNoteValue % 12;
        if (tempNoteValue < 0)
        {
            tempNoteValue += 12;
            num = 0;
            mod = tempNoteValue;
        }
        tuneName = noteName[mod];
        // The digit is added only for octaves 0 to 9, as character 48 + num, so larger octaves
        // leave the bare note name.
        if (num >= 0 && num < 10)
        {
            tuneName = tuneName + (char)(48 + num);
        }
        return tuneName;
    }

    /// <summary>
    /// True only when every tuning value is non-zero, the length matches the standard table, and at
    /// least one entry differs. For example, 64,59,55,50,45,38 against the six-string table differs
    /// at the last entry.
    /// </summary>
    bool needShowTuneArr(byte[] tuneArr,int instrument,int stringNum)
    {
        if(tuneArr == null)
        {
            return false;
        }
        for(int i = 0, count = tuneArr.Length; i < count; i++)
        {
            if(tuneArr[i] == 0)
            {
                return false;
            }
        }
        byte[] standTuneArr = getStandardTuneArr(instrument,stringNum);
        
        // A length mismatch, including the one-element default, returns false, so no labels are
        // shown.
        if (tuneArr.Length == standTuneArr.Length)
        {
            for (int i = 0, count = tuneArr.Length; i < count; i++)
            {
                if (tuneArr[i] != standTuneArr[i])
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void createAudioRecorder()
    {
        Debug.Log("createAudioRecorder");
    }

    private void startAudioRecorder()
    {
    }

    private void pauseAudioRecorder()
    {
        Debug.Log("pauseAudioRecorder");
    }

    private void stopAudioRecorder()
    {
        Debug.Log("stopAudioRecorder");
        isAudioRecording = false;
    }

    private double getAudioRecordTime()
    {
        return 0;
    }

    /// <summary>
    /// Deletes the file when it exists; a missing path is a no-op.
    /// </summary>
    private static void deleteAudioRecordFile(string filePath)
    {
        Debug.Log("deleteAudioRecordFile: " + filePath);

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    private void encodeAudioWavToMp3()
    {
        Debug.Log("encodeAudioWavToMp3");

        // The mp3 path is the recording id in the record directory with an .mp3 extension.
        mp3FilePath = recordFileDirectory + recordFileId + ".mp3";
    }

    private static void Mp3EncodeSuccess()
    {
        Debug.Log("Mp3EncodeSuccess " + mp3FilePath);
        deleteAudioRecordFile(wavFilePath);
    }

    private void freeAudioRecorder()
    {
        Debug.Log("freeAudioRecorder");

    }

    /// <summary>
    /// Rewinds to the start without reloading the score: slider to 0, lyrics cleared, score reset
    /// in Pingfen mode, path chunk 0 shown, lights off and play data reset.
    /// </summary>
    public void Restart()
    {
        m_curtimeFloat = 0;
        
        // Going through the drag handlers repositions every prefab, the ball and lyrics exactly as
        // a user drag to 0 would, including clearing isEnd.
        OnSliderDragHandler(0);
        UIManager.Instance.progressControlSlider.value = 0;
        OnSliderEndDragHandler();
        if (isAudioRecording)
        {
            stopAudioRecorder();
            deleteAudioRecordFile(wavFilePath);
        }

        whiteLyricsTxt.text = string.Empty;
        lyricsTxt.text = string.Empty;
        if (modelType == ModelType.Pingfen)
        {

            _resetGameScore();
        }
        drawpathindex = 0;
        // drawpathindex is reset before showing chunk 0 so SetBallLine advances from the first
        // chunk again.
        SetDrawPathForIndex(0);

        BLEHelper.instance.TurnOffAllLight();
        Singleton<PlayData>.Instance.resetPlayInfo();
    }
    /// <summary>
    /// Counts enables so the first OnEnable, which runs before Start has created the engine, does
    /// not register callbacks.
    /// </summary>
    int androidEnableCount = 0;
    /// <summary>
    /// On Android, each later enable registers the audio callback and recognition again.
    /// </summary>
    void OnEnable()
    {
        //Android下需要手动激活
        if (Application.platform == RuntimePlatform.Android && androidEnableCount != 0)
        {
            AudioProcess.AudioProcess.audioCallBackWith<CallBackDelegate>(audioCallBack, 1);
            AudioProcess.AudioProcess.enableRecognize(1);
        }
        androidEnableCount++;
    }

    /// <summary>
    /// Recognition stops whenever this component is disabled; OnEnable turns it back on only on
    /// Android.
    /// </summary>
    void OnDisable()
    {
        AudioProcess.AudioProcess.enableRecognize(0);
    }

    /// <summary>
    /// Builds and starts the native engine in a fixed order: reset, create, init, callback
    /// registration, then start, tuning and recognition. The callback must be registered before
    /// start so no result is lost.
    /// </summary>
    private void CreatAudioProcess()
    {
        AudioProcess.AudioProcess.resetAudioSession();
        AudioProcess.AudioProcess.create(32000, 3, 0);
        AudioProcess.AudioProcess.audioInit();

        AudioProcess.AudioProcess.audioCallBackWith<CallBackDelegate>(audioCallBack, 1);

        AudioProcess.AudioProcess.enableCal(1);
        AudioProcess.AudioProcess.setPlayType(1);
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startTune();
        AudioProcess.AudioProcess.debugFree(1);
        AudioProcess.AudioProcess.enableRecognize(1);    //因为切换场景的时候父场景是关闭的,所以此处开启一次,启动页面的时候关闭;

        // In BLEHelper's volume mode, recorded volume is forwarded to the LED blink through
        // recordVolumeCallback.
        if (BLEHelper.instance.isVolumeCosplaMode)
        {
            AudioProcess.AudioProcess.setRecordVolumeCallback(recordVolumeCallback);
            AudioProcess.AudioProcess.enableRecordVolumeCal(1);
        }
    }

    /// <summary>
    /// Static and marked for AOT so native code can call it. It passes the level minus 5 to
    /// doLedBlink.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(RecordVolumeDelegate))]
    static void recordVolumeCallback(float data)
    {
        BLEHelper.instance.doLedBlink(data - 5);
    }

    private void dispatchGameAudioEvent(AudioEvent audioEvent)
    {
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

    /// <summary>
    /// Registers one background music file with the engine: the only URL when the array has one
    /// entry, otherwise the second. An empty chosen URL sets hasMusic false and registers nothing.
    /// </summary>
    private void AddAudioTrackFileName(string[] musicurlArr)
    {
        m_musicurlArr = musicurlArr;
		if (m_musicurlArr != null && musicurlArr.Length > 0) 
		{
			int num = 0;
			if (musicurlArr.Length == 1) 
			{
				num = 0;
			}
			else 
			{
				num = 1;
			}
			string musicUrl = musicurlArr[num];
			if(string.IsNullOrEmpty(musicUrl))
			{
				hasMusic =false;
				return;
			}
            hasMusic=true;
            // The track length is passed as the score's total time truncated to whole seconds.
            AudioProcess.AudioProcess.addAudioTrackFileName(musicUrl, (int)dataInfo.msRender.totalTime);
		}

    }

    /// <summary>
    /// Starts all engine tracks at time minus the head time; for example, time 12 with head 2
    /// starts at 10 s. It does nothing before the head time or when the speed is outside 0.95 to
    /// 1.05.
    /// </summary>
    public void PlayBgMusicAtTime(float time)
    {
        if (m_musicurlArr != null && hasMusic && m_musicurlArr.Length != 0)
        {
            if(time < ralvebexHeadTime)
            {
                return;
            }
            time -= ralvebexHeadTime;
            // Only near-normal speed plays music, so slowed or sped-up practice runs silent.
            if (UIManager.Instance.speedValue < 0.95f || UIManager.Instance.speedValue > 1.05f)
            {
                return;
            }
            AudioProcess.AudioProcess.setTrackStartTime(0, time);
            AudioProcess.AudioProcess.playAllTracks();
        }
    }

    public void StopBgMusic()
    {
        AudioProcess.AudioProcess.stopAllTracks();
    }

    /// <summary>
    /// Colours the notes of beat index as missed, unless they already carry the hit or miss colour.
    /// </summary>
    private void Error(int index)
    {
        // Beats are found by their "beat" + index name, so only beats currently assigned to a
        // pooled prefab can be marked; others only log.
        Transform beat = beatRenderPrefabRootTran.Find("beat" + index);
        if (beat != null)
        {
            int count = beat.childCount;
            string name;
            for (int i = 0; i < count; i++)
            {
                name = beat.GetChild(i).name;
                if (name == "nodeRenderPrefab")//音块
                {
                    nodeSkinnedMeshRenderer = objectPool.gosmrDic[beat.GetChild(i).gameObject];
                    if(nodeSkinnedMeshRenderer.material.color == rightOrWrongClolorArr[0] || nodeSkinnedMeshRenderer.material.color == rightOrWrongClolorArr[1])
                    {
                        continue;
                    }
                    nodeSkinnedMeshRenderer.material.color = rightOrWrongClolorArr[1];
                }
                
            }
        }
        else
        {
            Debug.Log("beat == null");
        }
    }
    /// <summary>
    /// Marks the notes of beat index as hit: hides the number and extra children, colours and fades
    /// the block, and for the first two children floats a result sprite chosen by score.
    /// </summary>
    private void Succeed(int index, int score)
    {
        Transform beat = beatRenderPrefabRootTran.Find("beat" + index);
        if (beat != null)
        {
            int count = beat.childCount;
            string name;
            float moveTime = 0.8f;
            float alphaTime = 0.2f;
            for (int i = 0; i < count; i++)
            {
                name = beat.GetChild(i).name;
                if (name == "nodeRenderPrefab")
                {
                    nodeSkinnedMeshRenderer = objectPool.gosmrDic[beat.GetChild(i).gameObject];
                    // Child 0 holds the fret number and children from index 6 are the extra chord
                    // numbers; both are hidden once the note is hit.
                    beat.GetChild(i).GetChild(0).gameObject.SetActive(false);
                    int count2 = beat.GetChild(i).childCount;
                    if (count2 > 6)
                    {
                        for (int j = 6; j < count2; j++)
                        {
                            beat.GetChild(i).GetChild(j).gameObject.SetActive(false);
                        }
                    }
                    // A note already coloured as hit or miss keeps its state, so a repeat callback
                    // neither fades it again nor replays the sprite.
                    if (nodeSkinnedMeshRenderer.material.color == rightOrWrongClolorArr[0] || nodeSkinnedMeshRenderer.material.color == rightOrWrongClolorArr[1])
                    {
                        continue;
                    }
                    nodeSkinnedMeshRenderer.material.color = rightOrWrongClolorArr[0];
                    nodeSkinnedMeshRenderer.material.DOFade(0, 1);
                    if (i < 2)
                    {
                        GameObject numGo = null;
                        // Score 1 and score 4 each pick their own sprite dictionary; every other
                        // non-zero score uses nodepDic.
                        if (score == 1)
                        {
                            numGo = objectPool.nodeeaDic[beat.GetChild(i).gameObject];
                        }
                        else if (score == 4)
                        {
                            numGo = objectPool.nodelDic[beat.GetChild(i).gameObject];
                        }
                        else
                        {
                            numGo = objectPool.nodepDic[beat.GetChild(i).gameObject];
                        }
                        
                        if(numGo != null)
                        {
                            numGo.SetActive(true);
                        }
                        
                        // The sprite rises to y 2.5 over 0.8 s while fading out from 0.2 s in,
                        // then snaps back to y 2 so it is ready for reuse.
                        Sequence s = DOTween.Sequence();
                        s.Append(numGo.transform.DOLocalMoveY(2.5f, moveTime).SetEase(Ease.OutCubic).OnComplete(()=> { numGo.transform.localPosition = new Vector3(0, 2.0f, 1); }));
                        s.Insert(alphaTime, numGo.GetComponent<SpriteRenderer>().material.DOFade(0, moveTime - alphaTime).SetEase(Ease.OutCubic));
                        s.Play();
                    }
                }
                else if(name == "arrowRenderPrefab")
                {
                    beat.GetChild(i).gameObject.SetActive(false);
                }
                else if(name == "arpeggioRenderPrefab")
                {
                    beat.GetChild(i).gameObject.SetActive(false);
                }
                else if (name == "HpsPrefab")
                {
                    beat.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
        else
        {
            Debug.Log("beat == null");
        }
    }

    /// <summary>
    /// Common handler for engine results: scores first in Pingfen mode, then shows status 0 as a
    /// miss and any other status as a hit, then logs the status in PlayData.
    /// </summary>
    private void _audioCallBack(int status, int index)
    {
        
        if (Instance.modelType == ModelType.Pingfen) //打分模式
        {
            Instance.updateGameScore(status);
        }

        int temindex = Thread.CurrentThread.ManagedThreadId;
        switch (status)
        {
            case 0:
                Instance.Error(index);
                break;
            default:
                Instance.Succeed(index, status);
                break;
        }
        Singleton<PlayData>.Instance.play_beats_status_arr.Add(status);
    }

    /// <summary>
    /// Entry point for results passed as "status-index" text; for example "4-17" gives status 4 for
    /// beat 17. A part that fails to parse stays 0.
    /// </summary>
    public void callFromJava(string str)
    {
        if (string.IsNullOrEmpty(str))
		{
            return;
		}
        var strs = str.Split('-');
        Debug.Log("CallFromJava__________________"+str);
        if (strs != null)
        {
            int status = 0;
            int index = 0;
            int.TryParse(strs[0], out status);
            int.TryParse(strs[1], out index);
            _audioCallBack(status, index);
        }
    }

    /// <summary>
    /// Static native callback marked for AOT. It optionally recomputes the status from the timing
    /// offset when sfftFlag is on, then hands status and beat index to the instance handler.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(CallBackDelegate))]
    static public void audioCallBack(int status, int index, int isExistEndPoint, int offsetTime)
    {
        Debug.LogFormat("audioCallBack status={0} index={1} isExistEndPoint={2} offsetTime={3}", status, index, isExistEndPoint, offsetTime);
        if (Singleton<ApplicationData>.Instance.sfftFlag)
        {
            status = AudioProcess.AudioProcess.getNewStatus(status, offsetTime);
        }

        if (Application.platform == RuntimePlatform.Android)    //如果是安卓
        {
            Instance._audioCallBack(status, index);
        }
        else
        {
            Instance._audioCallBack(status, index);
        }
    }

    //发送引擎识别参数
    private void SendBeatEvent(BeatRender beatRender)
    {
        // Fills the shared audioEvent for this beat and dispatches it to the engine. When sfftFlag
        // is on, it also adds reference, tie and valid frequency data, then updates BLEHelper
        // lights for four-string tracks.
        int i = beatRender.beatRenderIndex;
        audioEvent.timeStamp = AudioProcess.AudioProcess.getTimeStamp();
        audioEvent.soundArr = beatRender.soundArr;
        audioEvent.beatIndex = beatRender.beatRenderIndex;
        audioEvent.duration = (double)beatRender.beatTime;
        // When the next beat's first note is tied, its time is added. For example, 0.5 + 0.25 =
        // 0.75 s, which at speed 0.5 becomes 1.5 s after the division below.
        if (i + 1 < dataInfo.beatRenderArr.Length &&
            dataInfo.beatRenderArr[i + 1].noteRenderArr != null &&
            dataInfo.beatRenderArr[i + 1].noteRenderArr[0].isTied == 1)
        {
            audioEvent.duration += dataInfo.beatRenderArr[i + 1].beatTime;
        }
        audioEvent.duration /= UIManager.Instance.speedValue;
        audioEvent._tuneArr = dataInfo.mTrackRender.tuneArr;
        audioEvent._adKey = dataInfo.mTrackRender._adKey;
        audioEvent.sfftFlag = 0;
        if (Singleton<ApplicationData>.Instance.sfftFlag)
        {
            audioEvent.sfftFlag = 1;
            // Only the first sfft event of the session is flagged as first.
            if (_isFirst)
            {
                _isFirst = false;
                audioEvent.sfft_isFirst = 1;
            }
            else
            {
                audioEvent.sfft_isFirst = 0;
            }

            int capo = dataInfo.msRender.trackRenderArr[trackindex].capo;
            int strNum = dataInfo.msRender.trackRenderArr[trackindex].stringNum;
            int[] soundArr = beatRender.soundArr;
            // soundArr holds pairs of string number, counting from 1, and fret, so its length over
            // two is the note count.
            int soundNum = soundArr.Length / 2;
            audioEvent.sfft_referFreArr = AudioSFFT.convertSoundArrToFreArr(strNum, beatRender.soundArr, capo);
            // Compares with the previous beat's sound to flag a repeat; this reads index i - 1 of
            // the beat array.
            audioEvent.sfft_isBeforeSame = AudioProcess.AudioProcess.isSameBeatSound(dataInfo.beatRenderArr[i - 1].soundArr, beatRender.soundArr) ? 1 : 0;
            audioEvent.sfft_enableDetectEndPoint = 1;

            // For a repeat of two short stroked beats (each under 0.2 s) right after a beat that
            // had detection on, end-point detection is turned off for this one.
            if (audioEvent.sfft_isBeforeSame == 1 && _lastDetect && dataInfo.beatRenderArr[i - 1].beatTime < 0.2 && beatRender.beatTime < 0.2)
            {
                if (dataInfo.beatRenderArr[i - 1].upStroke != 0 || dataInfo.beatRenderArr[i - 1].downStroke != 0)
                {
                    if (beatRender.upStroke != 0 || beatRender.downStroke != 0)
                    {
                        audioEvent.sfft_enableDetectEndPoint = 0;
                    }
                }
            }
            // Stored so that in a run of short repeated strokes, detection is turned off for at
            // most every other beat.
            _lastDetect = audioEvent.sfft_enableDetectEndPoint == 1;
            //计算连音
            int backOffsetIndex = beatRender.beatRenderIndex;
            // backTieArr has one slot per string: -1 means no earlier note found, -2 means the
            // current beat plays that string, and any other value is a ringing fret from an
            // earlier beat.
            int[] backTieArr = new int[strNum];
            //先填充为-1
            for(int j = 0;j<strNum;j++)
            {
                // Every string starts as empty before the current beat's strings are marked.
                backTieArr[j] = -1;
            }
            //修补当前拍子第一音为-2
            for (int j = 0; j < soundNum; j++)
            {
                // String numbers in soundArr start at 1, so subtracting 1 gives the slot.
                int strDex = soundArr[j*2] -1;
                backTieArr[strDex] = -2;
            }
            // Walks back through earlier beats. Beat 0 is never examined, because the loop breaks
            // once the index reaches 0.
            while(backOffsetIndex!=0)
            {
                backOffsetIndex--;
                if(backOffsetIndex <= 0)
                {
                    break;
                }
                BeatRender backBeatRender = dataInfo.beatRenderArr[backOffsetIndex];
                // Empty beats and beats with the same sound as the current one are skipped without
                // stopping the walk.
                if(backBeatRender.isEmpty==1)
                {
                    continue;
                }
                //相同的时候跳过继续计算
                if (AudioProcess.AudioProcess.isSameBeatSound(backBeatRender.soundArr, beatRender.soundArr))
                {
                    continue;
                }
                //距离不相同就终止
                float distanceTime = beatRender.beatOffsetTime - (backBeatRender.beatOffsetTime);
                float distanceTime2 = beatRender.beatOffsetTime - (backBeatRender.beatOffsetTime + backBeatRender.beatTime);
                // Long beats (over 0.25 s) accept earlier beats that started less than 0.75 s
                // before; short beats accept ones that ended less than 1 - beatTime before. For
                // example, a 0.5 s beat at 2.0 accepts one starting at 1.5; the first beat outside
                // the window ends the walk.
                if ((beatRender.beatTime > 0.25 && distanceTime < 0.75) || (beatRender.beatTime <= 0.25 && distanceTime2 < (1-beatRender.beatTime)))
                {
                    int[] backSoundArr = backBeatRender.soundArr;
                    int backSoundNum = backSoundArr.Length / 2;
                    for (int j = 0; j < backSoundNum; j++)
                    {
                        int strDexbackF = backSoundArr[j * 2] - 1;
                        int strFretBackF = backSoundArr[j * 2+1];
                        // The nearest earlier beat wins per string, because a slot is only filled
                        // while it is still -1.
                        if (backTieArr[strDexbackF] == -1)
                        {
                            backTieArr[strDexbackF] = strFretBackF;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            // Only strings with a found earlier fret are kept, packed again as string number and
            // fret pairs.
            List<int> backTieArrList = new List<int>();
            for (int j = 0; j < strNum; j++)
            {
                if (backTieArr[j] != -1 && backTieArr[j] != -2)
                {
                    backTieArrList.Add(j + 1);
                    backTieArrList.Add(backTieArr[j]);
                }
            }
            backTieArr = backTieArrList.ToArray();



            audioEvent.sfft_tieFreArr = AudioSFFT.convertSoundArrToFreArr(strNum, backTieArr, capo);
            audioEvent.sfft_validFreArr = AudioSFFT.validFreArr(soundArr, strNum, capo, audioEvent.sfft_referFreArr, audioEvent.sfft_tieFreArr);
        }
        // The event goes out whether or not sfft data was added.
        dispatchGameAudioEvent(audioEvent);

        // Lights follow the music only for a connected four-string track outside volume mode: the
        // current beat lights steadily and the next sounding beat is queued to flash.
        if (BLEHelper.instance.isConnected && stringNum == 4 && !BLEHelper.instance.isVolumeCosplaMode)
        {
            _turnOnBeatRenderLight(i, beatRender, false);
            _findAndTurnOnNextBeatToFlash(i + 1);
        }
    }

    /// <summary>
    /// Lights one beat. Queued off-chord notes take priority, then the queued chord, unless this is
    /// that chord's own beat; otherwise the beat's chord frets or single notes are used.
    /// </summary>
    private void _turnOnBeatRenderLight(int beatIndex, BeatRender beatRender, bool isFlash = false)
    {
        if (_nextChordData != null && _nextSoundArr != null)
        {
            if (isFlash)
            {
                BLEHelper.instance.TurnOnLight(stringNum, _nextSoundArr, isFlash, false);
            }
            else
            {
                BLEHelper.instance.TurnOnLight(stringNum, _nextChordData, _nextSoundArr, isFlash, dataInfo.mTrackRender.capo);
            }
        }
        else if (_nextChordData != null && (beatRender.measureRenderIndex == _nextChordMeasureIndex && beatIndex != _nextChordIndex))
        {
            if (!isFlash)
            {
                BLEHelper.instance.TurnOnLight(stringNum, _nextChordData, isFlash, dataInfo.mTrackRender.capo);
            }
        }
        else
        {
            if (beatRender.fretArr == null)
            {
                BLEHelper.instance.TurnOnLight(stringNum, beatRender.soundArr, isFlash, true);
            }
            else
            {
                BLEHelper.instance.TurnOnLight(stringNum, beatRender.fretArr, isFlash, dataInfo.mTrackRender.capo);
            }
        }
    }

    /// <summary>
    /// Finds the next non-empty beat from nextBeatIndex, updates the queued chord or notes for it,
    /// and flashes it. Empty beats are skipped by recursion until the end of the array.
    /// </summary>
    private void _findAndTurnOnNextBeatToFlash(int nextBeatIndex)
    {
        if (nextBeatIndex >= dataInfo.beatRenderArr.Length)
        {
            return;
        }
        BeatRender nextBeatRender = dataInfo.beatRenderArr[nextBeatIndex];
        if (nextBeatRender.isEmpty != 1)
        {
            // A beat with its own chord frets becomes the new queued chord, and any off-chord
            // notes are cleared.
            if (nextBeatRender.fretArr != null)
            {
                _nextChordData = nextBeatRender.fretArr;
                _nextSoundArr = null;
                _nextChordIndex = nextBeatIndex;
                _nextChordMeasureIndex = nextBeatRender.measureRenderIndex;
            }
            else if (_nextChordMeasureIndex != nextBeatRender.measureRenderIndex)
            {
                _nextChordData = null;
                _nextSoundArr = null;
                _nextChordMeasureIndex = nextBeatRender.measureRenderIndex;
            }
            else
            {
                // Within the chord's measure, notes that leave the chord shape are queued to light
                // on top of it.
                int[] soundArr;
                bool isInChord = _checkNoteInChord(nextBeatRender.noteRenderArr, out soundArr);
                if (!isInChord && soundArr != null)
                {
                    _nextSoundArr = soundArr;    
                }
                else
                {
                    _nextSoundArr = null;
                }
            }
            _turnOnBeatRenderLight(nextBeatIndex, nextBeatRender, true);
        }
        else
        {
            _findAndTurnOnNextBeatToFlash(nextBeatIndex + 1);
        }
    }

    /// <summary>
    /// Compares each note with the queued chord's fret on its string. Off-chord notes are packed
    /// into soundArr as string number and fret, with unused slots left 0.
    /// </summary>
    private bool _checkNoteInChord(NoteRender[] noteRenderArr, out int[] soundArr)
    {
        bool isInChord = false;
        sbyte[] chordData = _nextChordData;
        soundArr = null;
        if (noteRenderArr != null && chordData != null)
        {
            int count = noteRenderArr.Length;
            soundArr = new int[count * 2];
            int noInChordNum = 0;

            for (int j = 0; j < count; j++)
            {
                NoteRender noteRender = noteRenderArr[j];
                int fret = noteRender.fret;
                // isInChord is overwritten for every note, so the result reflects only the last
                // note compared.
                if (chordData[noteRender.index] == fret)
                {
                    isInChord = true;
                }
                else
                {
                    isInChord = false;
                    soundArr[noInChordNum * 2] = noteRender.index + 1;
                    soundArr[noInChordNum * 2 + 1] = fret;
                    ++noInChordNum;
                }
            }
        }
        return isInChord;
    }


    private void CreatMIDI(IntPtr ptr)
    {
        //添加 Default.sf2文件
        string path = Application.streamingAssetsPath + "/MIDI/default.sf2";
        // On Android the sound font is read from persistent data instead of streaming assets.
        if (PlatformUtil.isAndroid())
        {
            path = Application.persistentDataPath + "/default.sf2";
        }

        MidiPlayer.createWithMSRender(intpr, path);
        // All score tracks start muted, and only the extra track one past the last score track is
        // turned on.
        _turnOffAllTrack();
        turnOnMetronome();
    }

    /// <summary>
    /// Thin wrappers over MidiPlayer, which works in score time.
    /// </summary>
    public void _PlayMIDI(float time)
    {
        MidiPlayer.startAtTime(time);
    }

    public void _stopMIDI()
    {
        MidiPlayer.stop();
    }

    public void _setMidiSpeed(float speed)
    {
        MidiPlayer.setSpeed(speed);
    }

    /// <summary>
    /// Teardown: MIDI and music stop before the score library and MIDI player are freed, and the
    /// engine is paused before it is freed.
    /// </summary>
    void OnDestroy()
    {
        _stopMIDI();
        StopBgMusic();
        GameScoreClass.free();
        MidiPlayer.stop();
        MidiPlayer.free();
        AudioProcess.AudioProcess.pause();
        AudioProcess.AudioProcess.free();
    }

    private bool isPaused = false;
    /// <summary>
    /// On Android the native engine is paused with the app and restarted on resume; other platforms
    /// only record isPaused.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("APP_________________________OnApplicationPause " + pauseStatus);
        isPaused = pauseStatus;
        if (Application.platform == RuntimePlatform.Android)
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

    private void _turnOnTrack(int trackIndex)
    {
        MidiPlayer.turnOnTrack(trackIndex);
    }

    private void _turnOffTrack(int trackIndex)
    {
        MidiPlayer.turnOffTrack(trackIndex);
    }

    /// <summary>
    /// MIDI track indices match dataInfo.msRender track indices from 0 to trackNum - 1.
    /// </summary>
    private void _turnOnAllTrack()
    {
        int count = dataInfo.msRender.trackNum;
        for (int i = 0; i < count ; i++)
        {
            _turnOnTrack(i); 
        }
    }

    private void _turnOffAllTrack()
    {
        int count = dataInfo.msRender.trackNum;
        for (int i = 0; i < count; i++)
        {
            _turnOffTrack(i);
        }
    }

    /// <summary>
    /// The metronome is the MIDI track at index trackNum, one past the last score track. Its state
    /// is mirrored into PlayData.
    /// </summary>
    public void turnOnMetronome()
    {
        int trackIndex = dataInfo.msRender.trackNum;
        _turnOnTrack(trackIndex);
        Singleton<PlayData>.Instance.game_metronome_on = true;
    }

    public void turnOffMetronome()
    {
        int trackIndex = dataInfo.msRender.trackNum;
        _turnOffTrack(trackIndex);
        Singleton<PlayData>.Instance.game_metronome_on = false;
    }

    /// <summary>
    /// Sets up the score library with the three accuracy values that updateGameScore emits, adds
    /// the rule tables and hooks the update callback.
    /// </summary>
    private void initGameScore()
    {
        float[] accuracies = { 20, 40, 60 };
        float[][] oneAccuracyRules = {
            new float[]{ 1, 5, 30, 40, 70 },
            new float[]{ 1, 10, 35, 45, 70 },
        };
        GameScoreClass.init(accuracies);
        GameScoreClass.addRule(oneAccuracyRules);
        GameScoreClass.OnGameScoreUpdate = OnGameScoreUpdate;
        SetScore(0);
    }

    /// <summary>
    /// Maps an engine status to an accuracy: 1 to 20, 4 to 40, and 2, 3 or 5 to 60. A miss (0) and
    /// any other status give 0.
    /// </summary>
    private void updateGameScore(int status)
    {
        int accuracy = 0;
        if (status == 1)
        {
            accuracy = 20;
        }
        else if (status == 4)
        {
            accuracy = 40;
        }
        else if (status == 5 || status == 2 || status == 3)
        {
            accuracy = 60;
        }
        GameScoreClass.update(accuracy);
    }

    /// <summary>
    /// Keeps the latest GameScore so SendEnd can read its counters, and shows the rounded total.
    /// </summary>
    private void OnGameScoreUpdate(GameScore.GameScore gameScore)
    {
        this.gameScore = gameScore;
        totalScore = (int)gameScore.curTotalScore;
        SetScore(totalScore);
    }

    private void SetScore(int score)
    {
        UIManager.Instance.scoreTxt.text = score.ToString();
    }

    /// <summary>
    /// Clears the displayed total and the library's counters.
    /// </summary>
    public void _resetGameScore()
    {
        totalScore = 0;
        GameScoreClass.resetData();
        SetScore(totalScore);
    }

    /// <summary>
    /// Looks up the object named Path, moves it to the Path layer and reparents it under the
    /// scrolling root at the origin.
    /// </summary>
    private void _SearchPathAndResetParent()
    {
        isSearchPath = false;
        if (!isSearchPath)
        {
            // GameObject.Find returns null when no object has that name, and the exception
            // GetComponent then throws is swallowed, leaving path at its previous value.
            try
            {
                path = GameObject.Find("Path").GetComponent<RectTransform>();

                path.gameObject.layer = LayerMask.NameToLayer("Path");
            }catch
            {

            }
            if (path != null)
            {
                isSearchPath = true;
                path.SetParent(prefabRootTran);
                path.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Pools are sized from the window counts: 80 beats, 400 notes, 500 beat lines, 10 measures, 60
    /// chords, 80 arrows and arpeggios, and 30 particle effects.
    /// </summary>
    void _InitObjectPool()
    {
        objectPool.createPool<GameObject>("beatRenderPrefab", beatPrefabCount, beatPrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("nodeRenderPrefab", beatPrefabCount * 5, nodePrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("linePrefab", measurePrefabCount * 50, linePrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("measureRenderPrefab", measurePrefabCount, measurePrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("chordRenderPrefab", chordPrefabCount * 3, chordPrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("arrowRenderPrefab", beatPrefabCount, arrowPrefabGameObject, objectPoolTran);
        objectPool.createPool<GameObject>("arpeggioRenderPrefab", beatPrefabCount, arpeggioPrefabGameObject, objectPoolTran );
        objectPool.createPool<GameObject>("nodeEffectParticlePrefab", nodeEffectPrefabCount, nodeEffectPrefabGameObject, particleSystemRootTran);
    }

    /// <summary>
    /// Rebuilds every position list for the current track. The order matters: parameters first,
    /// then spacing, beat and landing positions, chords, lyrics, and the ball path, which needs the
    /// landing points and speed.
    /// </summary>
    void _InitInfo()
    {
        _CaculNeedParameter();

        // Lanes always span 6.05 units in total; for example, four strings give 1.5125 per lane.
        spaceHeight = 6.05f / stringNum;

        _CaculBeatRenderPositionInfo();
        _CaculBeatRenderFirstNodePosInfo();
        _CaculAllChordFretInfo();
        _CaculAllLyricsInfo();
        _CaculAllBallPath();
        // The path is thinned to every fourth point, then cut into chunks of 1000 / speed points
        // for drawing.
        ballPathList1 = calDrawPathArr(ballPathList, 4);
        ballPathLists = calDrawPathArrs(ballPathList1, (int)(ballPatScreenFactor / (float)speed));
        InitBallPathGo();
        if (stringNum == 6)
        {
            stringnum4Go.SetActive(false);
            stringnum6Go.SetActive(true);
        }
        else
        {
            stringnum4Go.SetActive(true);
            stringnum6Go.SetActive(false);
        }
        // Tuning labels are built from the track read by _CaculNeedParameter.
        InitTune();

        drawpathindex = 0;

        initParticleSpeed();
    }

    /// <summary>
    /// Draws each path chunk as a translucent VectorLine and puts its object, found by name, under
    /// the scrolling root on the Path layer. Only chunk 0 starts visible, and only while playing.
    /// </summary>
    void InitBallPathGo()
    {
        int count = ballPathLists.Count;
        for (int i = 0; i < count; i++)
        {
            VectorLine line = new VectorLine("Path" + i, ballPathLists[i], 2, LineType.Points);
            line.points3 = ballPathLists[i];
            line.color = new Color(0, 0, 0, 0.4f);
            line.Draw3D();
            string name = "Path" + i;
            GameObject go = GameObject.Find(name);
            if (go != null)
            {
                ballPathListGo.Add(go);
                go.transform.SetParent(prefabRootTran);
                go.transform.localPosition = Vector3.zero;
                go.layer = LayerMask.NameToLayer("Path");
            }

            if(i != 0 && go != null)
            {
                go.SetActive(false);
            }
            else if(i == 0 && go != null && UIManager.Instance.isGameStop)
            {
                go.SetActive(false);
            }
        }
        // The coroutine fixes up Path0 one frame later if its list entry has gone null.
        Instance.StartCoroutine(SetPathgo1());
    }

    /// <summary>
    /// Scales the background particles' simulation speed from the score tempo. This local speed
    /// does not change the scroll speed field.
    /// </summary>
    void initParticleSpeed()
    {
        int tempo = dataInfo.msRender.tempo;//对于背景粒子运动的速度(暂定等于音符速度)

        float speed = calBackgroundParticleSpeed(tempo);
        ParticleSystem.MainModule main = BgParticleSystem.main;
        main.simulationSpeed = speed;
    }

    /// <summary>
    /// Maps tempo to a particle speed: over 160 gives 0.8, over 120 gives 0.6, over 80 gives 0.4,
    /// otherwise 0.2; for example, tempo 140 gives 0.6.
    /// </summary>
    float calBackgroundParticleSpeed(int tempo)
    {
        float speed = 0.4f;
        if (tempo > 160)
        {
            speed = 0.8f;
        }
        else if(tempo > 120)
        {
            speed = 0.6f;
        }
        else if(tempo > 80)
        {
            speed = 0.4f;
        }
        else
        {
            speed = 0.2f;
        }
        return speed;
    }
    /// <summary>
    /// Shows a label per string when the tuning differs from the standard, laid out in columns of
    /// three, and puts the capo text in the column after the last; with no capo, the capo text is
    /// hidden.
    /// </summary>
    void InitTune()
    {
        TrackRender trackRender = dataInfo.mTrackRender;
        if (needShowTuneArr(trackRender.tuneArr, trackRender.instrument, trackRender.stringNum))
        {
            for (int i = 0; i < trackRender.tuneArr.Length; i++)
            {
                Text tunt = Instantiate(tuneTxt);
                tunt.transform.SetParent(tuneTxt.transform.parent);
                // Three labels per column: label 4 lands in column 1, row 1, at (80, -35).
                float columnIndex = i / 3;
                float rowIndex = i % 3;
                tunt.transform.localPosition = new Vector3(columnIndex * 80, rowIndex * -35);
                string tunestr = _calTuneName(trackRender.tuneArr[i]);
                tunt.text = tuneint[i] + "=" + tunestr;
            }
        }
        int capo = trackRender.capo;
        if (capo > 0)
        {
            int maxcolumn = 0;
            int count = trackRender.tuneArr.Length;
            // The capo column is the number of tuning columns rounded up; for example, six strings
            // give 2 columns, so the capo text sits at x 160.
            int remainder = count % 3;
            if (remainder > 0)
            {
                maxcolumn = count / 3 + 1;
            }
            else
            {
                maxcolumn = count / 3;
            }
            tuneTxt.text = "变调夹=" + trackRender.capo;
            tuneTxt.transform.localPosition = new Vector3(maxcolumn * 80, -70);
        }
        else
        {
            tuneTxt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Note positions must be computed before the beat prefabs, because _SetNodeRenderPrefabValue
    /// reads both position lists.
    /// </summary>
    void _InitRenderPrefab()
    {
        _InitnodePosandscale();
        _InitBeatRenderPrefab();
        _InitMeasureRenderPrefab();
        _InitChordRenderPrefab();
    }

    void _InitnodePosandscale()
    {        
        _Initnodescale(nodeRenderposzList);
        _Initnodescale(nodeRenderpossList);
    }

    /// <summary>
    /// Fills one entry per beat. The z list holds a single position at the beat's highest string,
    /// and the other list holds one position per note; note-less beats get an empty list.
    /// </summary>
    void _Initnodescale(List<List<Vector3>> v3list)
    {
        v3list.Clear();
        if (v3list == nodeRenderposzList)
        {
            for (int i = 0; i < dataInfo.beatWidthArr.Length; i++)
            {
                _CaculBeatRenderMaxNodeIndex(dataInfo.beatRenderArr[i].noteRenderArr);
                // Higher string indices sit nearer z 0; for example, six strings with index 2 give
                // 3 lanes of height.
                float nodeposz = (stringNum - 1 - maxNodeIndex) * spaceHeight;
                List<Vector3> temppos = new List<Vector3>();
                if (dataInfo.beatRenderArr[i].noteRenderArr != null)
                {
                    temppos.Add(new Vector3(dataInfo.beatWidthOffsetArr[i], 0, nodeposz));
                    v3list.Add(temppos);
                }
                else
                {
                    v3list.Add(temppos);
                }
            }
        }
        else
        {
            for (int i = 0; i < dataInfo.beatWidthArr.Length; i++)
            {
                if (dataInfo.beatRenderArr[i].noteRenderArr != null)
                {
                    List<Vector3> temppos = new List<Vector3>();
                    
                    for (int j = 0; j < dataInfo.beatRenderArr[i].noteRenderArr.Length; j++)//i块有几个组成就有改多少个v3;
                    {
                        nodeIndex = dataInfo.beatRenderArr[i].noteRenderArr[j].index;
                        float nodeposz = (stringNum - 1 - nodeIndex) * spaceHeight;
                        Vector3 pos = new Vector3(dataInfo.beatWidthOffsetArr[i], 0, nodeposz);
                        temppos.Add(pos);//位置信息等于nodeArrLength，（即有几个值）
                    }
                    v3list.Add(temppos);
                }
                else
                {
                    List<Vector3> temppos = new List<Vector3>();
                    v3list.Add(temppos);
                }
            }
        }
    }

    /// <summary>
    /// Writes the eight corners of a box with the given origin and size into v3Arr, trimmed by 0.01
    /// in x and z. Slot 3 is never written.
    /// </summary>
    void SaveNodeScaleInfo(Vector3 nodeposition, Vector3 scale, ref Vector3[] v3Arr)
    {
        scale -= Vector3.right * 0.01f;
        scale -= Vector3.forward * 0.01f;
        for (int i = 0; i < 8; i++)
        {
            switch (i)
            {
                case 0:
                    v3Arr[i] = new Vector3(nodeposition.x + scale.x, nodeposition.y, nodeposition.z);
                        break;
                case 1:
                    v3Arr[i] = new Vector3(nodeposition.x + scale.x, nodeposition.y, nodeposition.z + scale.z);
                    break;
                case 2:
                    v3Arr[i] = new Vector3(nodeposition.x, nodeposition.y, nodeposition.z + scale.z);
                    break;
                case 3:
                    break;
                case 4:
                    v3Arr[i] = new Vector3(nodeposition.x + scale.x, nodeposition.y + scale.y, nodeposition.z);
                    break;
                case 5:
                    v3Arr[i] = new Vector3(nodeposition.x + scale.x, nodeposition.y + scale.y, nodeposition.z + scale.z);
                    break;
                case 6:
                    v3Arr[i] = new Vector3(nodeposition.x, nodeposition.y + scale.y, nodeposition.z + scale.z);
                    break;
                case 7:
                    v3Arr[i] = new Vector3(nodeposition.x, nodeposition.y + scale.y, nodeposition.z);
                    break;
            }
        }
        
    }

    #region slider滑动控制方法
    /// <summary>
    /// sliderValue 滑动块的值，范围为0~1
    /// </summary>
    /// <param name="sliderValue"></param>
    private void _SetSliderValue(float sliderValue)
    {
        // Passes a 0 to 1 value on to the UI slider handler.
        UIManager.Instance.SetSliderValueHander(sliderValue);
    }
    #endregion

    #region 计算需要的参数
    /// <summary>
    /// Derives the track-wide values: array lengths, total length and time from the last beat, lane
    /// count, speed and the recycle threshold. The score must have at least one beat.
    /// </summary>
    private void _CaculNeedParameter()
    {
        beatRenderArryLength = dataInfo.beatRenderArr == null ? 0 : dataInfo.beatRenderArr.Length;

        chordRenderArryLength = dataInfo.chordRenderArr == null ? 0 : dataInfo.chordRenderArr.Length;

        measureRenderArryLength = dataInfo.measureRenderArr == null ? 0 : dataInfo.measureRenderArr.Length;

        sumLength = dataInfo.beatWidthOffsetArr[beatRenderArryLength - 1] + dataInfo.beatWidthArr[beatRenderArryLength - 1];

        sumTime = dataInfo.beatTimeOffsetArr[beatRenderArryLength - 1] + dataInfo.beatTimeArr[beatRenderArryLength - 1];

        stringNum = dataInfo.mTrackRender.stringNum;

        // For example, 200 units over 100 seconds gives 2 units per second.
        speed = sumLength / sumTime;

        sliderControllBeatLength = sumLength;

        sliderControllBallLength = sumLength;

        cameraOffsetWidth = cameraTran.position.x + 3;
    }
    #endregion

    #region 滑动事件处理方法
    /// <summary>
    /// slider 拖动时候
    /// </summary>
    /// <param name="sliderValue"></param>
    /// 

    private bool isDragSlider;

    /// <summary>
    /// Called while the slider moves and by Restart with 0. It repositions the scene and sets the
    /// clock to the same share of sumTime, so root x and time stay in step.
    /// </summary>
    public void OnSliderDragHandler(float sliderValue)
    {
        isDragSlider = true;
        _ChangingSliderValue(sliderValue);
        m_curtimeFloat = (sumTime) * sliderValue;

        // Dragging clears isEnd so a run that has already ended can finish again.
        if (isEnd)
        {
            isEnd = false;
        }
    }

    /// <summary>
    /// Jumps the scene to a slider value: moves the root, refills each prefab window from the
    /// matching score indices, then moves the ball and lyrics and rebuilds visibility and the path
    /// chunk.
    /// </summary>
    private void _ChangingSliderValue(float sliderValue)
    {
        beatPrefabRootPosX = sliderControllBeatLength * sliderValue;
        prefabRootTran.localPosition = Vector3.left * beatPrefabRootPosX;
        // Windows are filled from 10 units before the visible start so beats just left of the ball
        // are present; positions within 10 of the start fill from 0.
        if (prefabRootTran.localPosition.x > -10)
        {
            beatPrefabRootPosX = 0;
        }
        else
        {
            beatPrefabRootPosX = beatPrefabRootPosX - 10;
        }
        //场景往左移
        beatRenderIndex = _CaculFirstBeatRenderIndex(beatPrefabRootPosX);
        // The beat window is refilled from the first beat at that position, one prefab per beat,
        // until the window or the score runs out.
        for (int i = 0; i < beatPrefabCount && beatRenderIndex < beatRenderArryLength; i++)
        {
            _SetBeatRenderPrefabValue(beatRenderPrefabList[i].transform, beatRenderIndex);
            _SetNodeRenderPrefabValue(beatRenderPrefabList[i].transform, beatRenderIndex);
            beatRenderIndex++;
        }
        measureRenderIndex = _CaculMeasureRenderIndex(beatPrefabRootPosX);
        for (int i = 0; i < measurePrefabCount && measureRenderIndex < measureRenderArryLength; i++)
        {
            // Old subdivision lines are returned before a measure prefab is given new values.
            _ResetMeasureRenderPrefab(measurePrefabList[i]);
            _SetMeasureRenderPrefabValue(measurePrefabList[i].transform, measureRenderIndex);
            measureRenderIndex++;
        }

        chordRenderIndex = _GetChordRenderIndex(beatPrefabRootPosX);
        for (int i = 0; i < chordPrefabCount && chordRenderIndex < chordRenderArryLength; i++)
        {
            _SetChordRenderPrefabValue(chordPrefabList[i].transform, chordRenderIndex);
            chordRenderIndex++;
        }

        // The ball snaps with a full search because a drag can move backwards, which
        // GetBallpathIndex's forward scan cannot handle.
        _ChangeBallTranPos(-prefabRootTran.localPosition.x);
        _ChangeLyrics();
        SetBeatActive();
        GetBallPathListIndex();
    }

    /// <summary>
    /// Shows the finger tip graphic at a chord label's place by sharing its parent and local
    /// position.
    /// </summary>
    private void SetChordTip(Transform trans)
    {
        chordFingerTip.gameObject.SetActive(true);
        chordFingerTip.transform.parent = trans.parent;
        chordFingerTip.transform.localPosition = trans.localPosition;
    }

    /// <summary>
    /// slider 拖动结束时候
    /// </summary>
    public void OnSliderEndDragHandler()
    {
        // Ends dragging so Update resumes scrolling, resets the lyric mask and picks the path
        // chunk for the new position.
        isDragSlider = false;
        _ChangedSliderValue();
        GetBallPathListIndex();
    }

    /// <summary>
    /// Steps the beat cursor one past the beat found during the drag, unless already at the last
    /// beat, so collision does not replay it.
    /// </summary>
    private void _ChangedSliderValue()
    {
        if (lyricsRenderOfBeatRenderIndex < beatRenderArryLength - 1)
        {
            lyricsRenderOfBeatRenderIndex++;
        }
        _RecoverHightLightLyricsMaskImgRect();
    }

    #endregion

    #region 节拍线处理

    /// <summary>
    /// Centre of each beat prefab. For example, offset 10 and width 2 on four lanes of 1.5125 give
    /// (11, 0, 3.025).
    /// </summary>
    private void _CaculBeatRenderPositionInfo()
    {
        int count = beatRenderArryLength;
        Vector3 v3;
        for (int i = 0; i < count; i++)
        {
            v3 = new Vector3(dataInfo.beatWidthOffsetArr[i] + dataInfo.beatWidthArr[i] * 0.5f, 0, stringNum * 0.5f * spaceHeight);
            beatPrefabPosList.Add(v3);
        }
    }

    /// <summary>
    /// Fills the initial beat window from beatRenderIndex, which _ClearDataInfo has reset to 0,
    /// building each beat's notes as it goes.
    /// </summary>
    private void _InitBeatRenderPrefab()
    {
        int count = beatPrefabCount < beatRenderArryLength ? beatPrefabCount : beatRenderArryLength;
        for (int i = 0; i < count; i++)
        {
            GameObject beatPrefab = objectPool["beatRenderPrefab"];
            beatPrefab.transform.SetParent(beatRenderPrefabRootTran);
            _SetBeatRenderPrefabValue(beatPrefab.transform, beatRenderIndex);
            _SetNodeRenderPrefabValue(beatPrefab.transform, beatRenderIndex);
            beatRenderPrefabList.Add(beatPrefab);
            SetBeatActive();
            beatRenderIndex++;
        }
    }

    /// <summary>
    /// Names beats "beat" + index; Error, Succeed, collision and debugcolor find beats by this
    /// name.
    /// </summary>
    private void _SetBeatRenderPrefabValue(Transform beatRenderPrefabTransform, int index)
    {
        beatRenderPrefabTransform.localPosition = beatPrefabPosList[index];
        beatRenderPrefabTransform.localScale = new Vector3(dataInfo.beatWidthArr[index], 1 * spaceHeight, 1);
        beatRenderPrefabTransform.name = "beat" + index;
    }

    GameObject firstBeatRenderPrefab;
    /// <summary>
    /// Recycles the leftmost beat prefab once its right edge is over 15 units left of the camera
    /// mark and score beats remain, moving it to the end of the window with the next beat.
    /// </summary>
    private void _ReuseBeatRenderPrefab()
    {
        if (beatRenderPrefabList.Count == 0)
        {
            return;
        }
        firstBeatRenderPrefab = beatRenderPrefabList[0];
        float x = firstBeatRenderPrefab.transform.position.x + firstBeatRenderPrefab.transform.localScale.x * 0.5f;
        if (x < cameraOffsetWidth - 15 && beatRenderIndex < beatRenderArryLength)
        {
            beatRenderPrefabList.Remove(firstBeatRenderPrefab);
            beatRenderPrefabList.Add(firstBeatRenderPrefab);
            _SetBeatRenderPrefabValue(firstBeatRenderPrefab.transform, beatRenderIndex);
            _SetNodeRenderPrefabValue(firstBeatRenderPrefab.transform, beatRenderIndex);

            // The recycled beat starts inactive, and SetBeatActive shows it once it comes within
            // 20 units of the view.
            firstBeatRenderPrefab.SetActive(false);
            beatRenderIndex++;

            // Restores full alpha on the note materials of the beat eight behind the new window
            // end, if it still has a prefab.
            debugcolor(beatRenderIndex - 8);
        }

        SetBeatActive();
    }

    /// <summary>
    /// Shows beats whose position relative to the scrolled root is under 20 and hides those whose
    /// right edge has passed 14 units left of the camera mark; everything else stays hidden.
    /// </summary>
    void SetBeatActive()
    {
        for(int i = 0; i < beatRenderPrefabList.Count; i++)
        {
            if (beatRenderPrefabList[i].transform.localPosition.x + beatRenderPrefabRootTran.parent.localPosition.x < 20)
            {
                if (!beatRenderPrefabList[i].activeSelf)
                {
                    beatRenderPrefabList[i].SetActive(true);
                }

                float x2 = beatRenderPrefabList[i].transform.position.x + beatRenderPrefabList[i].transform.localScale.x * 0.5f;
                
                if(x2 < cameraOffsetWidth - 14 && beatRenderPrefabList[i].activeSelf)
                {
                    beatRenderPrefabList[i].SetActive(false);
                }
            }
            else
            {
                if(beatRenderPrefabList[i].activeSelf)
                {
                    beatRenderPrefabList[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Sets alpha back to 1 on any faded note material under the named beat, leaving its colour
    /// channels unchanged.
    /// </summary>
    private void debugcolor(int index)
    {
        Transform beat = beatRenderPrefabRootTran.Find("beat" + index);
        if (beat != null)
        {
            int count = beat.childCount;
            string name;
            for (int i = 0; i < count; i++)
            {
                name = beat.GetChild(i).name;
                if (name == "nodeRenderPrefab")
                {
                    Color tempColor = objectPool.gosmrDic[beat.GetChild(i).gameObject].material.color;
                    if(tempColor.a < 1)
                    {
                        objectPool.gosmrDic[beat.GetChild(i).gameObject].material.color = new Color(tempColor.r,tempColor.g,tempColor.b,1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first beat index for a window starting at widthOffset, clamped so the window of
    /// beatPrefabCount still fits. It reads offset index 1, so the score needs at least two beats.
    /// </summary>
    private int _CaculFirstBeatRenderIndex(float widthOffset)
    {
        int result = 0;
        if (widthOffset < dataInfo.beatWidthOffsetArr[1])
        {
            return 0;
        }
        if (beatRenderArryLength - beatPrefabCount < 0)
        {
            result = 0;
        }
        else
        {
            // When nothing matches inside the clamped range, the result stays beatRenderArryLength
            // - beatPrefabCount; for example, 300 beats give 220.
            for (int i = 0; i < beatRenderArryLength - beatPrefabCount; i++)
            {
                if (widthOffset >= dataInfo.beatWidthOffsetArr[i + 1] && widthOffset < dataInfo.beatWidthOffsetArr[i + 2])
                {
                    result = i;
                    break;
                }
                else
                {
                    result = beatRenderArryLength - beatPrefabCount;
                }
            }
        }
        return result;
    }
    #endregion

    #region 节点渲染器
    /// <summary>
    /// Builds the ball's landing points: grounded points before the first note, one raised point
    /// per untied note beat over its lanes, and grounded points after the last note ending at
    /// sumLength.
    /// </summary>
    private void _CaculBeatRenderFirstNodePosInfo()
    {
        ballJumpToBeatPosList.Clear();
        int firstNodeBeatIndex = 0;
        int lastNodeBeatIndex = 0;
        int firstNoteIndex = 0;
        float width = 0;
        float widthoffset = 0;
        Vector3 pos;
        float startPosZ = stringNum * 0.5f * spaceHeight;
        // The first beat with notes marks where landings start. A score with no notes keeps index
        // 0.
        for (int i = 0; i < beatRenderArryLength; i++)
        {
            if (dataInfo.beatRenderArr[i].noteRenderArr != null)
            {
                firstNodeBeatIndex = i;
                break;
            }
        }


        pos = new Vector3(dataInfo.beatWidthOffsetArr[firstNodeBeatIndex], 0, startPosZ);

        for (int i = 0; i < firstNodeBeatIndex; i++)
        {
            widthoffset = dataInfo.beatWidthOffsetArr[i];
            ballJumpToBeatPosList.Add(new Vector3(widthoffset, 0, startPosZ));
        }
        for (int i = firstNodeBeatIndex; i < beatRenderArryLength; i++)
        {
            if (dataInfo.beatRenderArr[i].noteRenderArr != null)
            {
                // Tied beats get no landing, so the ball carries over them.
                if (dataInfo.beatRenderArr[i].noteRenderArr[0].isTied == 0)
                {
                    if (dataInfo.beatRenderArr[i].upStroke != 0 || dataInfo.beatRenderArr[i].downStroke != 0)
                    {
                        _CaculBeatRenderMaxNodeIndex(dataInfo.beatRenderArr[i].noteRenderArr);
                        _CaculBeatRenderMinNodeIndex(dataInfo.beatRenderArr[i].noteRenderArr);
                        // Strokes land at the middle of the lanes from min to max; for example,
                        // six lanes with min 0 and max 5 give 1.008 * (6 - 3) = 3.025.
                        width = spaceHeight * (stringNum - (minNodeIndex + maxNodeIndex + 1) * 0.5f);
                        pos = new Vector3(dataInfo.beatWidthOffsetArr[i], nodeHeight, width);
                        ballJumpToBeatPosList.Add(pos);
                    }
                    else
                    {
                        firstNoteIndex = dataInfo.beatRenderArr[i].noteRenderArr[0].index;
                        // A single note lands in the middle of its own lane; for example, index 5
                        // of six gives 0 + 0.504 = 0.504.
                        width = (stringNum - 1 - firstNoteIndex) * spaceHeight + spaceHeight * 0.5f;
                        pos = new Vector3(dataInfo.beatWidthOffsetArr[i], nodeHeight, width);
                        ballJumpToBeatPosList.Add(pos);
                    }
                    lastNodeBeatIndex = i;
                }
            }

        }
        // If notes end before the last beat, grounded points continue along beat offsets and a
        // final point sits at sumLength.
        if (lastNodeBeatIndex != beatRenderArryLength - 1)
        {
            for (int i = lastNodeBeatIndex; i < measureRenderArryLength; i++)
            {
                widthoffset = dataInfo.beatRenderArr[i].beatOffsetWidth;
                ballJumpToBeatPosList.Add(new Vector3(widthoffset, 0, startPosZ));
            }
            pos = new Vector3(sumLength, 0, startPosZ);
            ballJumpToBeatPosList.Add(pos);
        }
        else
        {
            // If the last beat has notes, the final point is one beat width beyond its landing, so
            // the last jump has a target.
            pos = ballJumpToBeatPosList[ballJumpToBeatPosList.Count - 1] + dataInfo.beatWidthArr[lastNodeBeatIndex] * Vector3.right;
            ballJumpToBeatPosList.Add(pos);
        }
    }

    /// <summary>
    /// Rebuilds the notes under one beat prefab for score beat index: returns old children to the
    /// pool, then adds a single block with a stroke arrow for stroked beats, or one block per note
    /// with fret numbers and markers.
    /// </summary>
    private void _SetNodeRenderPrefabValue(Transform beatRenderPrefabTransform, int index)
    {
        // Old children are cleared first, so a reused prefab never keeps notes from its previous
        // beat.
        _CollectionNodeRenderPrefab(beatRenderPrefabTransform);
        // Tied beats show no new block; the beat itself is just made active.
        if (dataInfo.beatRenderArr[index].noteRenderArr != null && dataInfo.beatRenderArr[index].noteRenderArr[0].isTied == 1)
        {
            beatRenderPrefabTransform.gameObject.SetActive(true);
        }
        else
        {
            BeatRender tempBeatRender = dataInfo.beatRenderArr[index];
            if (dataInfo.beatRenderArr[index].noteRenderArr != null)
            {
                int nodeArrLength = tempBeatRender.noteRenderArr.Length;
                // A stroke on the beat draws one block over all its strings instead of one block
                // per note.
                if (dataInfo.beatRenderArr[index].upStroke != 0 || dataInfo.beatRenderArr[index].downStroke != 0)
                {
                    //和弦产生
                    _CaculBeatRenderMaxNodeIndex(dataInfo.beatRenderArr[index].noteRenderArr);
                    _CaculBeatRenderMinNodeIndex(dataInfo.beatRenderArr[index].noteRenderArr);
                    curNodeRenderPrefab = objectPool["nodeRenderPrefab"];
                    if (objectPool.gosmrDic.ContainsKey(curNodeRenderPrefab))
                    {
                        nodeSkinnedMeshRenderer = objectPool.gosmrDic[curNodeRenderPrefab];
                    }
                    else
                    {
                        nodeSkinnedMeshRenderer = curNodeRenderPrefab.transform.Find(nodeSkinnedMeshRendererName).GetComponent<SkinnedMeshRenderer>();
                    }
                    // Blocks may come back from the pool faded by Succeed, so alpha is reset at
                    // once, as are the three result sprites below.
                    nodeSkinnedMeshRenderer.material.DOFade(1, 0);

                    objectPool.nodeeaDic[curNodeRenderPrefab].SetActive(false);
                    objectPool.nodeeaDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                    objectPool.nodelDic[curNodeRenderPrefab].SetActive(false);
                    objectPool.nodelDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                    objectPool.nodepDic[curNodeRenderPrefab].SetActive(false);
                    objectPool.nodepDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);

                    // The block is placed under the unscaled root first so its corner points are
                    // set in world space; it is moved under the scaled beat prefab afterwards,
                    // keeping its world pose.
                    curNodeRenderPrefab.transform.SetParent(prefabRootTran);

                    curNodeRenderPrefab.transform.localScale = Vector3.one;
                    // chordStatus in the hundreds picks the colour: 150 gives index 0 and 250
                    // gives index 1. Anything outside falls back to index 0.
                    int colorIndex = dataInfo.beatRenderArr[index].chordStatus/100 - 1;
                    if(colorIndex >= 0 && colorIndex <= 1)
                    {
                        nodeSkinnedMeshRenderer.material.color = chordColorArr[colorIndex];
                    }
                    else
                    {
                        nodeSkinnedMeshRenderer.material.color = chordColorArr[0];
                    }

                    float width = (stringNum - 1 - maxNodeIndex) * spaceHeight;
                    curNodeRenderPrefab.transform.localPosition = nodeRenderposzList[index][0];
                    float length = (maxNodeIndex - minNodeIndex + 1) * spaceHeight;          
                    // The block spans the beat width and max - min + 1 lanes; for example, strings
                    // 1 to 4 at 1.5125 give 6.05.
                    _ChangeNodeRenderPrefabScale(curNodeRenderPrefab.transform, new Vector3(dataInfo.beatWidthArr[index], nodeHeight, length));
                    curNodeRenderPrefab.transform.SetParent(beatRenderPrefabTransform);
                    curNodeRenderPrefab.transform.GetChild(0).gameObject.SetActive(false);
                    int count = curNodeRenderPrefab.transform.childCount;
                    if (count > 6)
                    {
                        for (int i = 6; i < count; i++)
                        {
                            curNodeRenderPrefab.transform.GetChild(i).gameObject.SetActive(false);
                        }
                    }

                    bool needShowNumber = false;
                    sbyte[] findFretArr = null;
                    // Numbers are drawn when no chord governs the beat or when any note's fret
                    // differs from the chord's fret on that string.
                    _findPreChord(dataInfo.beatRenderArr[index], ref findFretArr);
                    if(findFretArr == null)
                    {
                        needShowNumber = true;
                    }
                    if (findFretArr != null)
                    {
                        for (int i = 0; i < findFretArr.Length; i++)
                        {
                            if (i < dataInfo.beatRenderArr[index].noteRenderArr.Length)
                            {
                                int nodeIndexTemp = dataInfo.beatRenderArr[index].noteRenderArr[i].index;
                                if (nodeIndexTemp < findFretArr.Length && findFretArr[nodeIndexTemp] != dataInfo.beatRenderArr[index].noteRenderArr[i].fret)
                                {
                                    needShowNumber = true;
                                }
                            }
                        }
                    }
                    if(needShowNumber)
                    {
                        SetChordNumber(curNodeRenderPrefab, dataInfo.beatRenderArr[index], index);
                    }

                    int arrowOrArpeggio = 1;//1 arrow 2 arpeggio
                    // Stroke values from 1 to 16 on a multi-note beat draw an arpeggio; any other
                    // stroke draws a plain arrow.
                    if (tempBeatRender.upStroke != 0 && tempBeatRender.upStroke <= 16
                        || tempBeatRender.downStroke != 0 && tempBeatRender.downStroke <= 16)
                    {
                        if (nodeArrLength > 1)
                        {
                            curArrowPrefab = objectPool["arpeggioRenderPrefab"];
                            arrowOrArpeggio = 2;
                        }
                        else
                        {
                            curArrowPrefab = objectPool["arrowRenderPrefab"];
                        }
                    }
                    else
                    {
                        curArrowPrefab = objectPool["arrowRenderPrefab"];
                    }

                    // Arrow length in lanes. For example, 4 strings at 1.5125 give (4 - 2) *
                    // 1.5125 + 0.6 = 3.625, halved for arpeggios.
                    int strLength = maxNodeIndex - minNodeIndex + 1;
                    float nodeArrHeight = 0;
                    if (strLength > 2)
                    {
                        nodeArrHeight = (maxNodeIndex - minNodeIndex + 1 - 2) * spaceHeight + 0.6f;
                    }
                    else
                    {
                        nodeArrHeight = (maxNodeIndex - minNodeIndex + 1) * 0.5f * spaceHeight + 0.6f;
                    }

                    if (arrowOrArpeggio == 2)
                    {
                        nodeArrHeight /= 2;
                    }

                    curArrowPrefab.transform.localScale = new Vector3(0.6f, nodeArrHeight, 1);
                    // The head child gets the inverse y scale so it keeps its shape while the
                    // shaft stretches.
                    nodeArrHeight = 1 / nodeArrHeight;
                    curArrowPrefab.transform.GetChild(0).localScale = new Vector3(1, nodeArrHeight, 1);
                    curArrowPrefab.transform.SetParent(beatRenderPrefabTransform);
                    float arrowPosY = 0;
                    // Arrow y is set from the end the stroke starts at, with extra lift for
                    // arpeggios and very wide spans.
                    if (strLength > 2)
                    {
                        if (dataInfo.beatRenderArr[index].upStroke != 0)
                        {
                            arrowPosY = -(maxNodeIndex - stringNum * 0.5f);
                        }
                        else
                        {
                            arrowPosY = stringNum * 0.5f - (minNodeIndex + 1);
                        }
                        if (arrowOrArpeggio == 2)
                        {
                            arrowPosY += 1.2f;
                        }

                        if (arrowOrArpeggio == 2 && strLength > 4)
                        {
                            arrowPosY += 0.6f;
                        }
                    }
                    else
                    {
                        if (dataInfo.beatRenderArr[index].upStroke != 0)
                        {
                            arrowPosY = -(maxNodeIndex - stringNum * 0.5f) - strLength * 0.5f *0.5f;
                        }
                        else
                        {
                            arrowPosY = stringNum * 0.5f - (minNodeIndex + 1) + strLength * 0.5f * 0.5f;
                        }
                    }

                    // Upward and downward strokes get opposite rotations and a 0.4 shift toward
                    // the stroke's start.
                    if (dataInfo.beatRenderArr[index].upStroke != 0)
                    {
                        curArrowPrefab.transform.localRotation = Quaternion.Euler(180f, 180f, 180f);
                        arrowPosY -= 0.4f;
                    }
                    if (dataInfo.beatRenderArr[index].downStroke != 0)
                    {
                        curArrowPrefab.transform.localRotation = Quaternion.Euler(180f, 180f, 0);
                        arrowPosY += 0.4f;
                    }
                    curArrowPrefab.transform.localPosition = new Vector3(0, arrowPosY, -nodeHeight - 0.05f);
                    curArrowPrefab.GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                    curArrowPrefab.transform.GetChild(0).GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                    // When numbers are shown on a beat narrower than 0.8, the arrow drops to half
                    // alpha so the numbers stay readable.
                    if (needShowNumber && dataInfo.beatRenderArr[index].beatWidth < 0.8f)
                    {
                        curArrowPrefab.GetComponent<SpriteRenderer>().material.DOFade(0.5f, 0);
                        curArrowPrefab.transform.GetChild(0).GetComponent<SpriteRenderer>().material.DOFade(0.5f, 0);
                    }
                }
                else
                {
                    // Single-note path: one block per note in its own lane, coloured by finger,
                    // with hammer-on and slide markers linking to the next beat.
                    sbyte[] findFingerArr = null;
                    nodeArrLength = dataInfo.beatRenderArr[index].noteRenderArr.Length;
                    findFingerArr = dataInfo.beatRenderArr[index].fingerArr;
                    // A missing finger array is created filled with -2 and stored on the beat, so
                    // colours picked below persist when the beat is drawn again.
                    if (findFingerArr == null)
                    {
                        findFingerArr = new sbyte[nodeArrLength];
                        dataInfo.beatRenderArr[index].fingerArr = findFingerArr;
                        for (int i = 0; i < nodeArrLength; i++)
                        {
                            findFingerArr[i] = -2;
                        }
                    }

                    //单音替换 
                    for (int j = 0; j < nodeArrLength; j++)
                    {
                        nodeFret = dataInfo.beatRenderArr[index].noteRenderArr[j].fret;
                        nodeIndex = dataInfo.beatRenderArr[index].noteRenderArr[j].index;
                        curNodeRenderPrefab = objectPool["nodeRenderPrefab"];
                        if (objectPool.gosmrDic.ContainsKey(curNodeRenderPrefab))
                        {
                            nodeSkinnedMeshRenderer = objectPool.gosmrDic[curNodeRenderPrefab];
                        }
                        else
                        {
                            nodeSkinnedMeshRenderer = curNodeRenderPrefab.transform.Find(nodeSkinnedMeshRendererName).GetComponent<SkinnedMeshRenderer>();
                        }
                        nodeSkinnedMeshRenderer.material.DOFade(1, 0);

                        if (objectPool.nodeeaDic.ContainsKey(curNodeRenderPrefab))
                        {
                            objectPool.nodeeaDic[curNodeRenderPrefab].SetActive(false);
                            objectPool.nodeeaDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                        }

                        if (objectPool.nodelDic.ContainsKey(curNodeRenderPrefab))
                        {
                            objectPool.nodelDic[curNodeRenderPrefab].SetActive(false);
                            objectPool.nodelDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                        }

                        if (objectPool.nodepDic.ContainsKey(curNodeRenderPrefab))
                        {
                            objectPool.nodepDic[curNodeRenderPrefab].SetActive(false);
                            objectPool.nodepDic[curNodeRenderPrefab].GetComponent<SpriteRenderer>().material.DOFade(1, 0);
                        }

                        curNodeRenderPrefab.transform.SetParent(prefabRootTran);
                        curNodeRenderPrefab.transform.localScale = Vector3.one;
                        curNodeRenderPrefab.transform.GetChild(0).GetChild(0).localPosition = new Vector3(0.34f, 0, 0);
                        float width = (stringNum - 1 - nodeIndex) * spaceHeight;
                        curNodeRenderPrefab.transform.localPosition = nodeRenderpossList[index][j];
                        _ChangeNodeRenderPrefabScale(curNodeRenderPrefab.transform, new Vector3(dataInfo.beatWidthArr[index],nodeHeight, spaceHeight));

                        sbyte[] fingerArr = null;
                        // A note that repeats the governing chord's fret shows "x" in the chord
                        // colour instead of its number.
                        if (_IsShowNodeRenderPrefabNum(index, nodeIndex, nodeFret, ref fingerArr))//需要隐藏数字
                        {
                            _SetNodeRenderPrefabFret(objectPool.gosrDic[curNodeRenderPrefab], dataInfo.beatWidthArr[index], "x");
                            nodeSkinnedMeshRenderer.material.color = chordColorArr[1];
                        }
                        else
                        {
                            _SetNodeRenderPrefabFret(objectPool.gosrDic[curNodeRenderPrefab], dataInfo.beatWidthArr[index], nodeFret.ToString());
                            // Fretted notes take the stored finger colour, picking a random one
                            // from 0 to 4 the first time and saving it; fret 0 uses colour 5.
                            if (nodeFret > 0)
                            {
                                int indextemp = 0;
                                if (findFingerArr[j] >= 0)
                                {
                                    indextemp = findFingerArr[j];
                                }
                                else
                                {
                                    indextemp = UnityEngine.Random.Range(0, 5);
                                    findFingerArr[j] = (sbyte)indextemp;
                                }
                                nodeSkinnedMeshRenderer.material.color = fingerColorArr[indextemp];
                            }
                            else
                            {
                                nodeSkinnedMeshRenderer.material.color = fingerColorArr[5];
                            }
                        }

                        Transform numtran = curNodeRenderPrefab.transform.Find("num");
                        // The number is placed by lane count and beat width; beats under 0.3 wide
                        // also get a narrower number.
                        if (stringNum == 4)
                        {
                            numtran.localPosition = new Vector3(0.1f, 0.65f, 0.65f);
                        }
                        else if(dataInfo.mTrackRender.beatWidthArr[index] < 0.3f)
                        {
                            numtran.localPosition = new Vector3(0.0f, 0.61f, 0.45f);
                            numtran.localScale = new Vector3(0.6f, 0.9f);
                        }
                        else if(dataInfo.mTrackRender.beatWidthArr[index] < 0.4f && dataInfo.mTrackRender.beatWidthArr[index] >= 0.3f)
                        {
                            numtran.localPosition = new Vector3(0.0f, 0.61f, 0.45f);
                            numtran.localScale = new Vector3(0.9f, 0.9f);
                        }
                        else
                        {
                            numtran.localPosition = new Vector3(0.1f, 0.61f, 0.45f);
                            numtran.localScale = new Vector3(0.9f, 0.9f);
                        }
                        int count = curNodeRenderPrefab.transform.childCount;
                        if (count > 6)
                        {
                            for (int i = 6; i < count; i++)
                            {
                                curNodeRenderPrefab.transform.GetChild(i).gameObject.SetActive(false);
                            }
                        }
                        //每个音符的连线与下个音符同位置的连线
                        if (dataInfo.beatRenderArr[index].noteRenderArr[j].isHammerOnOrPullOff != 0 && index + 1 < dataInfo.beatRenderArr.Length)
                        {
                            // A hammer-on marker is added only when the next beat's first note is
                            // on the same string at a different fret. It is placed at the next
                            // beat's start, half a lane above this block.
                            if (dataInfo.beatRenderArr[index + 1].noteRenderArr != null && dataInfo.beatRenderArr[index + 1].noteRenderArr[0].index == dataInfo.beatRenderArr[index].noteRenderArr[j].index &&
                                dataInfo.beatRenderArr[index + 1].noteRenderArr[0].fret != dataInfo.beatRenderArr[index].noteRenderArr[j].fret)
                            {
                                nextNodeFret = dataInfo.beatRenderArr[index + 1].noteRenderArr[0].fret;
                                // Markers are created with Instantiate rather than taken from a
                                // pool, and _CollectionNodeRenderPrefab destroys them on reuse.
                                GameObject temphpsPrefabGameObject = Instantiate(textPrefabGameObject);
                                temphpsPrefabGameObject.name = "HpsPrefab";
                                temphpsPrefabGameObject.transform.SetParent(beatRenderPrefabRootTran);
                                Vector3 pos1 = new Vector3(dataInfo.beatRenderArr[index + 1].beatOffsetWidth, nodeHeight, curNodeRenderPrefab.transform.localPosition.z + spaceHeight * 0.5f);
                                temphpsPrefabGameObject.transform.localPosition = pos1;
                                temphpsPrefabGameObject.transform.SetParent(beatRenderPrefabTransform);

                                if (nodeFret < nextNodeFret)
                                {
                                    temphpsPrefabGameObject.transform.GetComponent<SpriteRenderer>().sprite = hpsArr[0];
                                }
                                else
                                {
                                    temphpsPrefabGameObject.transform.GetComponent<SpriteRenderer>().sprite = hpsArr[1];
                                }
                            }

                        }

                        // Slides use the same placement with the slide sprite.
                        if (dataInfo.beatRenderArr[index].noteRenderArr[j].slide != 0 && index + 1 < dataInfo.beatRenderArr.Length)
                        {
                            if (dataInfo.beatRenderArr[index + 1].noteRenderArr != null && dataInfo.beatRenderArr[index + 1].noteRenderArr[0].index == dataInfo.beatRenderArr[index].noteRenderArr[j].index &&
                                dataInfo.beatRenderArr[index + 1].noteRenderArr[0].fret != dataInfo.beatRenderArr[index].noteRenderArr[j].fret)
                            {
                                nextNodeFret = dataInfo.beatRenderArr[index + 1].noteRenderArr[0].fret;
                                GameObject temphpsPrefabGameObject = Instantiate(textPrefabGameObject);
                                temphpsPrefabGameObject.name = "HpsPrefab";
                                temphpsPrefabGameObject.transform.SetParent(beatRenderPrefabRootTran);
                                Vector3 pos2 = new Vector3(dataInfo.beatRenderArr[index + 1].beatOffsetWidth, nodeHeight, curNodeRenderPrefab.transform.localPosition.z + spaceHeight * 0.5f);
                                temphpsPrefabGameObject.transform.localPosition = pos2;
                                temphpsPrefabGameObject.transform.SetParent(beatRenderPrefabTransform);

                                temphpsPrefabGameObject.transform.GetComponent<SpriteRenderer>().sprite = hpsArr[2];
                                if (nodeFret == nextNodeFret)
                                {
                                    _ChangeNodeRenderPrefabScale(curNodeRenderPrefab.transform, new Vector3(dataInfo.beatWidthArr[index] + dataInfo.beatWidthArr[index + 1], nodeHeight, 1));
                                }

                            }

                        }
                        // The block joins the beat prefab only after its corners are set, so the
                        // beat's scale does not distort them.
                        curNodeRenderPrefab.transform.SetParent(beatRenderPrefabTransform);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Shows one fret number per note of a stroked chord block, creating number objects as needed
    /// and caching them in beatnumsDic. Each number sits at its lane's z from the four or six lane
    /// tables.
    /// </summary>
    void SetChordNumber(GameObject nodego, BeatRender beat, int index)
    {
        int nodeCount = nodego.transform.childCount;
        int length = beat.noteRenderArr.Length;
        if (nodeCount > 6)
        {
            for (int i = 6; i < nodeCount; i++)
            {
                nodego.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        GameObject temp = nodego.transform.GetChild(0).gameObject;
        // A cached block short of numbers gains one extra per call.
        if (beatnumsDic.ContainsKey(nodego))
        {
            List<GameObject> obj = beatnumsDic[nodego];
            if (obj.Count < length)
            {
                GameObject temgo = Instantiate(temp);
                temgo.transform.SetParent(nodego.transform);
                obj.Add(temgo);
            }
        }
        else
        {
            List<GameObject> obj = new List<GameObject>();
            for (int i = 0; i < length; i++)
            {
                if (i == 0)
                {
                    obj.Add(temp);
                }
                else
                {
                    GameObject temgo = Instantiate(temp);
                    temgo.transform.SetParent(nodego.transform);
                    obj.Add(temgo);
                }
            }
            beatnumsDic.Add(nodego, obj);
        }
        // Offset from note index to table slot. For example, four strings with notes on indices 1
        // and 2 give 4 - 1 - 1 = 2, so index 1 reads slot 3.
        int replacenum = stringNum - (beat.noteRenderArr[length - 1].index - beat.noteRenderArr[0].index) - 1;
        if(beatnumsDic.ContainsKey(nodego))
        {
            if (stringNum == 4)
            {
                for (int i = 0; i < length; i++)
                {
                    if(i < beatnumsDic[nodego].Count && beat.noteRenderArr[i].index + replacenum < stringnum4zArr.Length)
                    {
                        beatnumsDic[nodego][i].SetActive(true);

                        sbyte[] fingerArr = null;
                        if (_IsShowNodeRenderPrefabNum(index, i,beat.noteRenderArr[i].fret, ref fingerArr))//需要隐藏数字
                        {
                            _SetNodeRenderPrefabFret(beatnumsDic[nodego][i].GetComponent<SpriteRenderer>(), dataInfo.beatWidthArr[index], "x");
                        }
                        else
                        {
                            _SetNodeRenderPrefabFret(beatnumsDic[nodego][i].GetComponent<SpriteRenderer>(), dataInfo.beatWidthArr[index], beat.noteRenderArr[i].fret.ToString());
                        }

                        beatnumsDic[nodego][i].transform.localPosition = new Vector3(0.1f, 0.65f, stringnum4zArr[beat.noteRenderArr[i].index + replacenum]);
                    }
                    
                }
                
            }
            else if (stringNum == 6)
            {
                for (int i = 0; i < length; i++)
                {
                    if (i < beatnumsDic[nodego].Count && beat.noteRenderArr[i].index + replacenum < stringnum6zArr.Length)
                    {
                        beatnumsDic[nodego][i].SetActive(true);
                        sbyte[] fingerArr = null;
                        if (_IsShowNodeRenderPrefabNum(index, i, beat.noteRenderArr[i].fret, ref fingerArr))//需要隐藏数字
                        {
                            _SetNodeRenderPrefabFret(beatnumsDic[nodego][i].GetComponent<SpriteRenderer>(), dataInfo.beatWidthArr[index], "x");
                        }
                        else
                        {
                            _SetNodeRenderPrefabFret(beatnumsDic[nodego][i].GetComponent<SpriteRenderer>(), dataInfo.beatWidthArr[index], beat.noteRenderArr[i].fret.ToString());
                        }

                        beatnumsDic[nodego][i].transform.localPosition = new Vector3(0.1f, 0.65f, stringnum6zArr[beat.noteRenderArr[i].index + replacenum]);
                        beatnumsDic[nodego][i].transform.localScale = new Vector3(0.9f,0.9f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the chord frets governing a beat: its own, or the nearest earlier beat in the same
    /// measure that has frets. The frets come back through findFretArr and the matching fingers are
    /// returned.
    /// </summary>
    private sbyte[] _findPreChord(BeatRender beatRender, ref sbyte[] findFretArr)
    {
        sbyte[] findFingerArr = null;
        int beatIndex = beatRender.beatInMeasureIndex;
        int i = beatRender.beatRenderIndex;
        findFretArr = beatRender.fretArr;
        findFingerArr = beatRender.fingerArr;
        // The walk stops at the measure's first beat, whose beatInMeasureIndex is 0, so a chord
        // never carries over from a previous measure.
        while(beatIndex!=0)
        {
            if (beatRender.fretArr != null)
            {
                break;
            }
            BeatRender findBeatRender = dataInfo.beatRenderArr[--i];
            if (findBeatRender.fretArr != null)
            {
                findFretArr = findBeatRender.fretArr;
                findFingerArr = findBeatRender.fingerArr;
                break;
            }
            if (beatIndex == 0)
            {
                break;
            }
            beatIndex = findBeatRender.beatInMeasureIndex;
        }

        return findFingerArr;
    }

    /// <summary>
    /// Shows the next path chunk once the ball is more than 7 units past that chunk's start; while
    /// dragging it searches for the right chunk instead.
    /// </summary>
    private void SetBallLine()
    {
        if (drawpathindex < ballPathLists.Count && ballPathLists[drawpathindex] != null)
        {
            if ((ballPathList[ballPathIndex].x - 7) > ballPathLists[drawpathindex][0].x)
            {
                SetDrawPathForIndex(drawpathindex);

                drawpathindex++;
            }
            else if(isDragSlider)
            {
                GetBallPathListIndex();
                SetDrawPathForIndex(drawpathindex);
            }

        }
    }

    /// <summary>
    /// Picks the first chunk after chunk 0 whose start lies ahead of the ball's x - 7, and leaves
    /// drawpathindex unchanged when there is none.
    /// </summary>
    private void GetBallPathListIndex()
    {
        int count = ballPathLists.Count;
        for (int i = 0; i < count; i++)
        {
            if ((ballPathLists[i][0].x > (ballPathList[ballPathIndex].x - 7)) && i > 0)
            {
                drawpathindex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Stopping hides every chunk, looking them up again by name if any were lost; resuming shows
    /// the chunk before drawpathindex.
    /// </summary>
    public void ShowOrHidePath(bool isGameStop)
    {
        if(isGameStop == true)
        {
            for (int i = 0; i < ballPathListGo.Count; i++)
            {
                if (ballPathListGo[i] == null)
                {
                    GameObject temppath = GameObject.Find("Path" + i);
                    if (temppath != null)
                    {
                        ballPathListGo.RemoveAt(i);
                        ballPathListGo.Insert(i, temppath);
                        ballPathListGo[i].transform.SetParent(prefabRootTran);
                        ballPathListGo[i].transform.localPosition = Vector3.zero;
                        ballPathListGo[i].layer = LayerMask.NameToLayer("Path");
                    }
                }
                if (ballPathListGo[i] != null)
                {
                    ballPathListGo[i].SetActive(false);
                }
            }
        }
        else
        {
            SetDrawPathForIndex(drawpathindex - 1);
        }

    }

    /// <summary>
    /// Shows only chunk index and hides the rest, doing nothing while the game is stopped. Past the
    /// last chunk's start, it shows the last chunk; negative indices become 0.
    /// </summary>
    private void SetDrawPathForIndex(int index)
    {
        if(UIManager.Instance.isGameStop)
        {
            return;
        }

        int count = ballPathListGo.Count;
        if (ballPathLists[count - 1][0].x < (ballPathList[ballPathIndex].x - 7))
        {
            index = count - 1;
        }
        if (index < 0)
        {
            index = 0;
        }

        for (int i = 0; i < count; i++)
        {
            if (i == index)
            {
                // Entries that have gone null are found again by their Path name and reparented
                // before use.
                if (ballPathListGo[i] == null)
                {
                    GameObject temppath = GameObject.Find("Path" + i);
                    if (temppath != null)
                    {
                        ballPathListGo.RemoveAt(i);
                        ballPathListGo.Insert(i, temppath);
                        ballPathListGo[i].transform.SetParent(prefabRootTran);
                        ballPathListGo[i].transform.localPosition = Vector3.zero;
                        ballPathListGo[i].layer = LayerMask.NameToLayer("Path");
                    }
                }
                if (ballPathListGo[i] != null)
                {
                    ballPathListGo[i].SetActive(true);
                }
            }
            else
            {
                if (ballPathListGo[i] == null)
                {
                    GameObject temppath = GameObject.Find("Path" + i);
                    if (temppath != null)
                    {
                        ballPathListGo.RemoveAt(i);
                        ballPathListGo.Insert(i, temppath);
                        ballPathListGo[i].transform.SetParent(prefabRootTran);
                        ballPathListGo[i].transform.localPosition = Vector3.zero;
                        ballPathListGo[i].layer = LayerMask.NameToLayer("Path");
                    }
                }
                if (ballPathListGo[i] != null && ballPathListGo[i].activeSelf)
                {
                    ballPathListGo[i].SetActive(false);
                }
            }
        }

    }

    /// <summary>
    /// Shows a fret as sprites: "x" uses entry 10 and 0 to 9 a single digit. Two digits split into
    /// tens and ones; for example, 12 shows 1 then 2, shifted right by the ones sprite's width.
    /// </summary>
    private void _SetNodeRenderPrefabFret(SpriteRenderer numSpriteRender, float nodeRenderPrefabWidth, string nodeRenderPrefabFret)
    {
        if (nodeRenderPrefabFret == "x")
        {
            numSpriteRender.sprite = nodeNumArr[10];
            numSpriteRender.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            int nodeRenderFret = Convert.ToInt32(nodeRenderPrefabFret);
            if (nodeRenderFret < 10)
            {
                numSpriteRender.sprite = nodeNumArr[nodeRenderFret];
                numSpriteRender.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                int high = nodeRenderFret / 10;
                int low = nodeRenderFret % 10;
                numSpriteRender.sprite = nodeNumArr[high];
                SpriteRenderer child = numSpriteRender.transform.GetChild(0).GetComponent<SpriteRenderer>();
                child.gameObject.SetActive(true);
                child.sprite = nodeNumArr[low];
                // Pixel width divided by 100 gives world units.
                numSpriteRender.transform.localPosition = Vector3.right * child.sprite.rect.width / 100;
            }

        }
        _SetNodeRenderNumTransform(numSpriteRender, nodeRenderPrefabWidth, nodeRenderPrefabFret);
    }

    /// <summary>
    /// Picks number placement and scale by whether the sprite fits the block width; for example, a
    /// sprite 40 pixels wide needs 0.5 units against the beat width.
    /// </summary>
    private void _SetNodeRenderNumTransform(SpriteRenderer numSpriteRender, float nodeRenderPrefabWidth, string nodeRenderPrefabFret)
    {
        if (nodeRenderPrefabFret == "x" || Convert.ToInt32(nodeRenderPrefabFret) < 10)
        {

            int index = nodeRenderPrefabFret == "x" ? 10 : Convert.ToInt32(nodeRenderPrefabFret);
            if (nodeNumArr[index].rect.width / 100 + 0.1f > nodeRenderPrefabWidth)
            {
                numSpriteRender.transform.localPosition = new Vector3(0f, nodeHeight+0.01f, 0.65f);
                numSpriteRender.transform.localScale = Vector3.one;
            }
            else
            {
                numSpriteRender.transform.localPosition = new Vector3(0.10f, nodeHeight+0.01f, 0.65f);
                numSpriteRender.transform.localScale = new Vector3(0.9f, 1.2f, 1f);
            }
        }
        else
        {
            int nodeRenderFret = Convert.ToInt32(nodeRenderPrefabFret);
            int high = nodeRenderFret / 10;
            int low = nodeRenderFret % 10;
            if (nodeNumArr[high].rect.width + nodeNumArr[low].rect.width + 0.1f > nodeRenderPrefabWidth)
            {
                numSpriteRender.transform.localPosition = new Vector3(0f, nodeHeight+0.01f, 0.65f);
                numSpriteRender.transform.localScale = Vector3.one;
            }
            else
            {
                numSpriteRender.transform.localPosition = new Vector3(0.10f, nodeHeight+0.01f, 0.65f);
                numSpriteRender.transform.localScale = new Vector3(0.9f, 1.2f, 1f);
            }
        }
    }

    /// <summary>
    /// Leaves the highest string index of arry in maxNodeIndex, or 0 for a null array.
    /// </summary>
    private void _CaculBeatRenderMaxNodeIndex(NoteRender[] arry)
    {
        maxNodeIndex = 0;
        if (arry == null)
        {
            return;
        }
        for (int i = 0; i < arry.Length; i++)
        {
            if (maxNodeIndex < arry[i].index)
            {
                maxNodeIndex = arry[i].index;
            }
        }
    }

    /// <summary>
    /// Leaves the lowest string index in minNodeIndex, starting from 255.
    /// </summary>
    private void _CaculBeatRenderMinNodeIndex(NoteRender[] arry)
    {
        minNodeIndex = 255;
        for (int i = 0; i < arry.Length; i++)
        {
            if (minNodeIndex > arry[i].index)
            {
                minNodeIndex = arry[i].index;
            }
        }
    }

    /// <summary>
    /// True when the note's fret equals the governing chord's fret on that string; callers then
    /// draw "x". Measures listed without chord frets return false at once.
    /// </summary>
    private bool _IsShowNodeRenderPrefabNum(int beatPrefabIndex, int nodeIndex, int nodeFret, ref sbyte[] fingerArr)
    {
        if (!chordFretMeasureList.Contains(dataInfo.beatRenderArr[beatPrefabIndex].measureInforIndex))
        {
            return false;
        }
        sbyte[] findFretArr = null;
        fingerArr = _findPreChord(dataInfo.beatRenderArr[beatPrefabIndex], ref findFretArr);
        if (findFretArr != null && nodeIndex < findFretArr.Length && findFretArr[nodeIndex] == nodeFret)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stretches a note block by moving its eight named corner points in world space to a box of
    /// the given size, trimmed by 0.01 in x and z. Point 3 stays at the block's origin.
    /// </summary>
    private void _ChangeNodeRenderPrefabScale(Transform nodeRenderPrefab, Vector3 scale)
    {
        scale -= Vector3.right * 0.01f;
        scale -= Vector3.forward * 0.01f;
        for (int i = 0; i < 8; i++)
        {
            // The points are found again on every call, because each call can receive a different
            // pooled block.
            points[i] = nodeRenderPrefab.Find(pointsName[i]);
        }

        for (int i = 0; i < 8; i++)
        {
            switch (i)
            {
                case 0:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x + scale.x, nodeRenderPrefab.position.y, nodeRenderPrefab.position.z);
                    break;
                case 1:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x + scale.x, nodeRenderPrefab.position.y, nodeRenderPrefab.position.z + scale.z);
                    break;
                case 2:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x, nodeRenderPrefab.position.y, nodeRenderPrefab.position.z + scale.z);
                    break;
                case 3:
                    break;
                case 4:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x + scale.x, nodeRenderPrefab.position.y + scale.y, nodeRenderPrefab.position.z);
                    break;
                case 5:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x + scale.x, nodeRenderPrefab.position.y + scale.y, nodeRenderPrefab.position.z + scale.z);
                    break;
                case 6:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x, nodeRenderPrefab.position.y + scale.y, nodeRenderPrefab.position.z + scale.z);
                    break;
                case 7:
                    points[i].transform.position = new Vector3(nodeRenderPrefab.position.x, nodeRenderPrefab.position.y + scale.y, nodeRenderPrefab.position.z);
                    break;
            }
        }
    }

    /// <summary>
    /// Empties a beat prefab except its first child: blocks, arrows and arpeggios are assigned back
    /// into the pool and reparented, and markers are destroyed.
    /// </summary>
    private void _CollectionNodeRenderPrefab(Transform beatRenderPrefabTransform)
    {
        // Each pass takes child 1. Reparenting removes it from the beat, so childCount shrinks and
        // the loop ends.
        while (beatRenderPrefabTransform.childCount > 1)
        {
            curNodeRenderPrefab = beatRenderPrefabTransform.GetChild(1).gameObject;//只获取第一个,下面会移除
            if (curNodeRenderPrefab.name == "nodeRenderPrefab")
            {
                objectPool["nodeRenderPrefab"] = curNodeRenderPrefab;
                curNodeRenderPrefab.transform.GetChild(0).gameObject.SetActive(true);
            }
            if (curNodeRenderPrefab.name == "arrowRenderPrefab")
            {
                objectPool["arrowRenderPrefab"] = curNodeRenderPrefab;
            }
            if (curNodeRenderPrefab.name == "arpeggioRenderPrefab")
            {
                objectPool["arpeggioRenderPrefab"] = curNodeRenderPrefab;
            }
            curNodeRenderPrefab.transform.SetParent(objectPoolTran);
            if (curNodeRenderPrefab.name == "HpsPrefab")
            {
                DestroyImmediate(curNodeRenderPrefab);
            }
        }
    }

    /// <summary>
    /// Plays a pooled particle burst at a position in a colour, then returns every stopped burst to
    /// the pool. An empty pool skips the effect.
    /// </summary>
    private void _ControlNodeParticleSystemPlay(Vector3 positon, Color particleColor)
    {
        GameObject nodeEffect = objectPool["nodeEffectParticlePrefab"];
        if (nodeEffect == null)
        {
            return;
        }
        if (objectPool.nodeParticDic.ContainsKey(nodeEffect))
        {

            ParticleSystem nodeParticleSys = objectPool.nodeParticDic[nodeEffect];
            nodeEffectPrefabList.Add(nodeParticleSys);
            nodeParticleSys.transform.position = positon;
            ParticleSystem.MainModule main = nodeParticleSys.main;
            main.startColor = particleColor;
            nodeEffect.transform.SetParent(NodeRenderPrefabEffectRootTran);
            nodeParticleSys.Play();

            int count = nodeEffectPrefabList.Count;
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = count - 1; i >= 0; i--)
            {
                if (nodeEffectPrefabList[i] != null && nodeEffectPrefabList[i].isStopped)
                {
                    objectPool["nodeEffectParticlePrefab"] = nodeEffectPrefabList[i].gameObject;
                    if (nodeEffectPrefabList[i] != null)
                    {
                        nodeEffectPrefabList[i].transform.SetParent(particleSystemRootTran);
                        nodeEffectPrefabList.RemoveAt(i);
                    }
                }
            }
        }
    }
    #endregion

    #region 球体控制事件
    /// <summary>
    /// Samples the ball's hopping path between consecutive landing points every pathDetTime
    /// seconds. Each hop is a parabola that reaches the next point after dx / speed seconds, so the
    /// ball keeps pace with the scroll.
    /// </summary>
    private void _CaculAllBallPath()
    {
        ballPathList.Clear();
        ballPathLists.Clear();
        int count_tempObj = ballJumpToBeatPosList.Count - 1;
        int countTime = 0;
        float time = 0;
        float dodeltaTime = 0;
        float a_temp = 0f;
        float height = 0;
        float overTime = 0;
        // The path starts at x 0 in the middle of the lanes.
        ballPathList.Add(Vector3.forward * spaceHeight * (float)stringNum * 0.5f);
        Vector3 fromPos, toPos, aspeed, jumpSpeed, perPos;
        List<List<Vector3>> ball_lists = new List<List<Vector3>>();
        for (int i = 0; i < count_tempObj; i++)
        {
            // Hop time is the x gap over scroll speed; for example, a gap of 2 at speed 4 gives
            // 0.5 s.
            time = (ballJumpToBeatPosList[i + 1].x - ballJumpToBeatPosList[i].x) / speed;
            fromPos = ballJumpToBeatPosList[i];
            toPos = ballJumpToBeatPosList[i + 1];
            // Steep hops, where the height change exceeds the x gap, base their gravity on the x
            // gap; other hops base it on the full distance, which makes the peak about a quarter
            // of that distance.
            if (Mathf.Abs(fromPos.x - toPos.x) < Mathf.Abs(fromPos.y - toPos.y))
            {
                a_temp = (-(toPos.x - fromPos.x) / (0.5f * time * time) * Mathf.Sqrt(2));
            }
            else
            {
                a_temp = -(Vector3.Distance(fromPos, toPos) / (0.5f * time * time));//设高为1
            }
            // The starting vertical speed is chosen so gravity returns the ball to the target
            // height at the end of the hop.
            jumpSpeed = new Vector3((toPos.x - fromPos.x) / time, (toPos.y - fromPos.y) / time - 0.5f * a_temp * time, (toPos.z - fromPos.z) / time);
            aspeed = Vector3.zero;
            dodeltaTime = 0f;
            perPos = fromPos;

            // Time left over from the previous hop is carried in. For example, 0.5012 s gives 100
            // samples and carries 0.0012 s.
            time += overTime;
            countTime = (int)(time / pathDetTime);
            overTime = time % pathDetTime;
            // Arcs peaking above 2 units get their vertical steps scaled by 2 / height.
            height = -0.5f * a_temp * Mathf.Pow(0.5f * time, 2);
            if (height > 2)
            {
                ballJumpFactor = 2f / height;
            }
            else
            {
                ballJumpFactor = 1;
            }

            List<Vector3> tempPathList = new List<Vector3>();
            for (int z = 0; z < countTime; z++)
            {
                dodeltaTime = z * pathDetTime;
                aspeed.y = a_temp * dodeltaTime;
                if (ballJumpFactor != 1f)
                {
                    Vector3 result = (jumpSpeed * pathDetTime + aspeed * pathDetTime);
                    perPos = new Vector3(result.x + perPos.x, result.y * ballJumpFactor + perPos.y, result.z + perPos.z);
                }
                else
                {
                    perPos = (jumpSpeed * pathDetTime + aspeed * pathDetTime) + perPos;
                }
                ballPathList.Add(perPos);
                tempPathList.Add(perPos);
            }
            ball_lists.Add(tempPathList);
        }
    }

    /// <summary>
    /// Keeps every sample-th point starting at 0; for example, 10 points with sample 4 keep indices
    /// 0, 4 and 8.
    /// </summary>
    private List<Vector3> calDrawPathArr(List<Vector3> pathArr, int sample)
    {
        int count = pathArr.Count;
        int resultCount = (count / sample) + 1;
        List<Vector3> result = new List<Vector3>(resultCount);
        for (int i = 0; i < count; i++)
        {
            if (i % sample == 0)
            {
                result.Add(pathArr[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Cuts the path into count / sample + 1 chunks, each holding indices from (j - 1) * sample up
    /// to (j + 1) * sample, so neighbours overlap by one sample. Index 0 is never included; for
    /// example, 250 points with 100 give chunks 1 to 99, 1 to 199 and 100 to 249.
    /// </summary>
    private List<List<Vector3>> calDrawPathArrs(List<Vector3> pathArr, int sample)
    {
        int count = pathArr.Count;
        int resultCount = (count / sample) + 1;
        List<List<Vector3>> results = new List<List<Vector3>>(resultCount);
        for (int j = 0; j < resultCount; j++)
        {
            List<Vector3> result = new List<Vector3>();
            for (int i = j * sample - sample; i < j * sample + sample; i++)
            {
                if (i > 0 && i < count)
                {
                    result.Add(pathArr[i]);
                }
            }
            results.Add(result);
        }
        return results;
    }
    /// <summary>
    /// 球位置更改 
    /// Path_prefab  0 ---------------jumpScreenWidth ------ 球跳到与beat的连接处 ------sumScreenWidth
    /// Path         0---------------jumpScreenWidth------- 跳到beat过程----------sumWidth  
    /// </summary>
    /// <param name="curPos"></param>
    /// 
    private void _ChangeBallTranPos(float curPos)
    {
        // Searches from the start for the sample whose x range contains curPos and snaps the ball
        // there. If nothing matches earlier, it ends at the last sample.
        for (int i = 0; i < ballPathList.Count; i++)
        {
            if (i == ballPathList.Count - 1)
            {
                ballTran.localPosition = ballPathList[i]; //The end
                ballPathIndex = i;
                break;
            }
            if (curPos >= ballPathList[i].x)
            {
                if (curPos < ballPathList[i + 1].x)
                {
                    ballTran.localPosition = ballPathList[i];
                    ballPathIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Per-frame forward search from the current sample, snapping to whichever neighbour is closer
    /// in x; for example, at 10.3 between 10.0 and 10.5 it picks 10.5.
    /// </summary>
    private void GetBallpathIndex(float curPos)
    {
        if (ballPathIndex < ballPathList.Count)
        {
            int loopIndex = ballPathIndex;
            for (int i = loopIndex; i < ballPathList.Count; i++)
            {
                if (i == ballPathList.Count - 1)
                {
                    ballTran.localPosition = ballPathList[i]; //The end
                    ballPathIndex = i;
                    break;
                }
                if (curPos >= ballPathList[i].x)
                {
                    if (curPos < ballPathList[i + 1].x)
                    {
                        float distance1 = curPos - ballPathList[i].x;
                        float distance2 = ballPathList[i + 1].x - curPos;
                        if (distance1 < distance2)
                        {
                            ballTran.localPosition = ballPathList[i];
                            ballPathIndex = i;
                        }
                        else
                        {
                            ballTran.localPosition = ballPathList[i + 1];
                            ballPathIndex = i + 1;
                            break;
                        }
                        break;
                    }
                }
                // Samples already behind the position are skipped, and a position before the
                // current sample keeps the ball there.
                if (curPos > ballPathList[i + 1].x)
                {
                    continue;
                }
                if (curPos < ballPathList[i].x)
                {
                    ballTran.localPosition = ballPathList[i];
                    ballPathIndex = i;
                    break;
                }
            }
        }
    }

    public void StopControl()
    {
    }

    /// <summary>
    /// Set once the end measure line has been cloned for this track; _ChangeTrack clears it.
    /// </summary>
    bool issetfinalMesure = false;

    /// <summary>
    /// Per-frame beat trigger: places the ball, then when the clock reaches the next beat's start
    /// it updates lyrics, bounces and reports sounding beats, and advances the cursor by one beat.
    /// </summary>
    private void collision()
    {
        if (ballPathIndex < ballPathList.Count)
        {
            ballTran.localPosition = ballPathList[ballPathIndex];
        }
        if (lyricsRenderOfBeatRenderIndex < dataInfo.beatRenderArr.Length)
        {
            // At most one beat is triggered per frame, so beats closer together than a frame are
            // handled over the next frames.
            if (m_curtimeFloat >= dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].beatOffsetTime)
            {
                _ChangeLyricsOnBallJump();
                Transform beatPrefab = beatRenderPrefabRootTran.Find("beat" + lyricsRenderOfBeatRenderIndex);
                // Only untied note beats whose prefab has children beyond the first are bounced
                // and sent to the engine.
                if (dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].isEmpty != 1)
                {
                    if (dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].noteRenderArr != null &&
                        dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].noteRenderArr[0].isTied == 0
                        && beatPrefab.childCount >= 2)
                    {
                        float time = 0.3f;
                        // The beat prefab dips 0.2 down and back over 0.3 s as the ball lands.
                        ShortcutExtensions.DOPunchPosition(beatPrefab, Vector3.down * 0.2f, time, 0);

                        _ChangeBeatRenderPrefabNodePrefabAlpha(beatPrefab, lyricsRenderOfBeatRenderIndex);
                    }
                }
                else if(BLEHelper.instance.isConnected && stringNum == 4 && !BLEHelper.instance.isVolumeCosplaMode)
                {
                    _findAndTurnOnNextBeatToFlash(lyricsRenderOfBeatRenderIndex + 1);
                }

                lyricsRenderOfBeatRenderIndex++;
            }     
        }
    }

    private void BallJumpToNodePrefab()
    {
        if (ballPathIndex < ballPathList.Count)
        {
            ballTran.localPosition = ballPathList[ballPathIndex];
        }
    }
    /// <summary>
    /// Sends the beat to the audio engine, then plays a particle burst per note block in the
    /// block's colour: at the ball for strokes, or at the middle of the note's lane otherwise.
    /// </summary>
    private void _ChangeBeatRenderPrefabNodePrefabAlpha(Transform beatRenderPrefab, int index)
    {
        int count = beatRenderPrefab.childCount;
        SendBeatEvent(dataInfo.beatRenderArr[index]);
        string name;
        for (int i = 0; i < count; i++)
        {
            name = beatRenderPrefab.GetChild(i).name;
            if (name == "nodeRenderPrefab" )
            {
                nodeSkinnedMeshRenderer = objectPool.gosmrDic[beatRenderPrefab.GetChild(i).gameObject];
                if (dataInfo.beatRenderArr[index].upStroke != 0 || dataInfo.beatRenderArr[index].downStroke != 0)
                {
                    _ControlNodeParticleSystemPlay(ballTran.position, nodeSkinnedMeshRenderer.material.color);
                }
                else
                {
                    _ControlNodeParticleSystemPlay(nodeSkinnedMeshRenderer.transform.position + Vector3.forward * spaceHeight * 0.5f, nodeSkinnedMeshRenderer.material.color);
                }
            }
        }
    }

    #endregion

    #region 小节线处理
    /// <summary>
    /// 和计算小节线位置信息不同,直接计算小节线Prefab的位置.不在单独关联beat与MeasureIndex
    /// </summary>

    private void _InitMeasureRenderPrefab()
    {
        // Fills the initial measure window from measureRenderIndex, which _ClearDataInfo has reset
        // to 0.
        int count = measurePrefabCount < measureRenderArryLength ? measurePrefabCount : measureRenderArryLength;
        for (int i = 0; i < count; i++)
        {
            GameObject measureRenderPrefab = objectPool["measureRenderPrefab"];
            measureRenderPrefab.transform.SetParent(measureRenderPrefabRootTran);
            _SetMeasureRenderPrefabValue(measureRenderPrefab.transform, measureRenderIndex);
            measurePrefabList.Add(measureRenderPrefab);
            measureRenderIndex++;
        }
    }

    /// <summary>
    /// Places a measure line at the measure's start, tall enough for all lanes, hides its number,
    /// adds subdivision lines and, the first time after a track change, clones an end line.
    /// </summary>
    void _SetMeasureRenderPrefabValue(Transform measureRenderPrefabTransform, int index)
    {
        measureRenderPrefabTransform.localPosition = new Vector3(dataInfo.measureRenderArr[index].measureOffsetWidth, 0, stringNum * 0.5f * spaceHeight);
        measureRenderPrefabTransform.localScale = new Vector3(0.4f, spaceHeight * stringNum * 25, 1);
        GameObject numGo = measureRenderPrefabTransform.Find("MeasureRenderPrefabNum").gameObject;
        numGo.SetActive(false);
        _InsertMeasureRender(measureRenderPrefabTransform, index);

        if (!issetfinalMesure)
        {
            SetFinalMeasure(measureRenderPrefabTransform.gameObject);
        }
    }

    /// <summary>
    /// Clones a measure line at sumLength with all children hidden as the score's end line. The
    /// flag stops it being made twice per track.
    /// </summary>
    private void SetFinalMeasure(GameObject go)
    {
        
        GameObject tempGo = Instantiate(go);
        tempGo.transform.SetParent(go.transform.parent);
        tempGo.transform.localPosition = new Vector3(sumLength, 0, stringNum * 0.5f * spaceHeight);
        int count = tempGo.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            tempGo.transform.GetChild(i).gameObject.SetActive(false);
        }
        issetfinalMesure = true;
    }

    /// <summary>
    /// Writes the measure's number into its text child.
    /// </summary>
    void _SetMeasureRenderPrefabNum(Transform measureRenderPrefabTransform, int index)
    {
        measureRenderPrefabTransform.GetComponentInChildren<TextMesh>().text = dataInfo.measureRenderArr[index].measureInforIndex.ToString();
    }

    /// <summary>
    /// 细分节奏线
    /// </summary>
    /// <param name="measureRenderLineTransform"></param>
    /// <param name="index"></param>
    private void _InsertMeasureRender(Transform measureRenderLineTransform, int index)
    {
        // Adds numerator - 1 inner lines, one per beat division of the measure.
        if (dataInfo.measureRenderArr[index].numerator > 1)
        {
            float innerMeasure = dataInfo.measureRenderArr[index].measureWidth / dataInfo.measureRenderArr[index].numerator;
            //measureRenderPrefab 缩放比例的x值
            float ratio = measureRenderLineTransform.transform.localScale.x;
            // Positions are divided by the parent's x scale because the lines are its children.
            // For example, width 8 over 4 gives lines at 2 / 0.4 = 5, then 10 and 15.
            for (int j = 0; j < dataInfo.measureRenderArr[index].numerator - 1; j++)
            {
                GameObject tempLine = objectPool["linePrefab"];

                tempLine.transform.localScale = new Vector3(0.5f, spaceHeight * stringNum * 25, 1);
                tempLine.transform.parent = measureRenderLineTransform;
                tempLine.transform.localPosition = Vector3.right * (innerMeasure * (j + 1)) / ratio;
            }
        }
    }

    GameObject firstMeasurePrefab;
    /// <summary>
    /// Recycles the first measure prefab once the second has passed 15 units left of the camera
    /// mark, keeping a measure prefab for the one being played.
    /// </summary>
    private void _ReuseMeasurePrefab()
    {
        if (measurePrefabList.Count == 0)
        {
            return;
        }

        if (measureRenderIndex < measureRenderArryLength - 1)
        {
            if (measurePrefabList[1].transform.position.x < cameraOffsetWidth - 15)
            {
                firstMeasurePrefab = measurePrefabList[0];
                _ResetMeasureRenderPrefab(firstMeasurePrefab);
                measurePrefabList.Remove(firstMeasurePrefab);
                measurePrefabList.Add(firstMeasurePrefab);
                _SetMeasureRenderPrefabValue(firstMeasurePrefab.transform, measureRenderIndex);
                measureRenderIndex++;
            }
            
        }
    }

    /// <summary>
    /// Hands every child after the first, which are the subdivision lines, back to the line pool.
    /// </summary>
    private void _ResetMeasureRenderPrefab(GameObject measurePrefab)
    {
        while (measurePrefab.transform.childCount > 1)
        {
            objectPool["linePrefab"] = measurePrefab.transform.GetChild(1).gameObject;
            measurePrefab.transform.GetChild(1).SetParent(objectPoolTran);
        }
    }

    /// <summary>
    /// Finds the measure containing posX, clamped to measureRenderArryLength - measurePrefabCount
    /// so a full window fits; for example, 30 measures give at most 20.
    /// </summary>
    private int _CaculMeasureRenderIndex(float posX)
    {
        int result = 0;
        if (measureRenderArryLength - measurePrefabCount < 0)
        {
            result = 0;
        }
        else
        {
            for (int i = 0; i < measureRenderArryLength - measurePrefabCount; i++)
            {
                if (posX >= dataInfo.measureRenderArr[i].measureOffsetWidth && posX < dataInfo.measureRenderArr[i + 1].measureOffsetWidth)
                {
                    result = i;
                    break;
                }
                else
                {
                    result = measureRenderArryLength - measurePrefabCount;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns every linePrefab child to the pool. The children are collected first so reparenting
    /// does not upset the loop.
    /// </summary>
    private void _PushLinePrefabToPool(GameObject beatPrefab)
    {
        List<Transform> tempLinePrefabList = new List<Transform>(); ;
        for (int i = 0; i < beatPrefab.transform.childCount; i++)
        {
            if (beatPrefab.transform.GetChild(i).name == "linePrefab")
            {
                objectPool["linePrefab"] = beatPrefab.transform.GetChild(i).gameObject;
                tempLinePrefabList.Add(beatPrefab.transform.GetChild(i));
            }
        }
        tempLinePrefabList.ForEach(element =>
        {
            element.SetParent(objectPoolTran);
        });
    }
    #endregion

    #region 歌词处理
    /// <summary>
    /// Finds the beat under the ball's x. If none matches, the cursor keeps its previous value.
    /// </summary>
    private void _CaculLyricsRenderInBeatRenderIndex()
    {
        for (int i = 0; i < beatRenderArryLength - 1; i++)
        {
            if (dataInfo.beatWidthOffsetArr[i] <= ballTran.localPosition.x && ballTran.localPosition.x < dataInfo.beatWidthOffsetArr[i + 1])
            {
                lyricsRenderOfBeatRenderIndex = i;
                break;
            }
        }
    }
    /// <summary>
    /// 球体到节点时候更改歌词
    /// </summary>
    private void _ChangeLyricsOnBallJump()
    {
        //拿到当前Beat所在小节,lyricsRenderIndex
        lyricsRenderIndex = dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].measureRenderIndex / oneLyricContainMeasureCount;

        // A new line key shows that line and the next non-empty one, and sets the mask to show the
        // line in its normal colour.
        if (lyricsRenderIndex != curLyricsKey)
        {
            curLyricsKey = lyricsRenderIndex;
            if (!string.IsNullOrEmpty(allLyricsDic[curLyricsKey].ToString()))
            {
                int allLyricsCount = allLyricsDic.Count;

                notHightLightLyricsStr = allLyricsDic[curLyricsKey].ToString();
                hightLightLyricsStr = notHightLightLyricsStr;
                // The next line is only looked up for keys below Count - 2; nearer the end it is
                // empty.
                if (lyricsRenderIndex < allLyricsDic.Count - 2)
                {
                    for (int i = curLyricsKey + 1; i < allLyricsCount; i++)
                    {
                        if (allLyricsDic[i].ToString() != string.Empty)
                        {
                            nextLyricsStr = allLyricsDic[i].ToString();
                            break;
                        }
                    }
                }
                else
                {
                    nextLyricsStr = string.Empty;
                }

                UIManager.Instance.SetLyricsTextOnSliderDragHandler(hightLightLyricsStr, notHightLightLyricsStr, nextLyricsStr);

                curHightLightLyricsWith = GetTextLength(hightLightLyricsStr);
                // Mask width is 420 plus half the line width; a 200-wide line gives 520.
                curHightLightMaskWidth = 420 + (curHightLightLyricsWith) / 2;
                maskRectDelta = new Vector2(curHightLightMaskWidth, 50);
                UIManager.Instance.SetHightLightLyricsMaskImgSizeDeltaHandler(false, maskRectDelta, 0.0f);
                
            }
        }

        // Beats with lyrics sweep the highlight across their syllable over the beat's time.
        if (!string.IsNullOrEmpty(dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].lyrics))
        {
            curLyricsStrB.Length = 0;
            for (int i = 0; i < beatRenderArryLength; i++)
            {
                if (dataInfo.beatRenderArr[i].measureRenderIndex / oneLyricContainMeasureCount == lyricsRenderIndex)
                {
                    lyricsRenderOfMeasureIndex = i;
                    break;
                }
            }
            // Lyrics of earlier beats in this line are joined to measure how much is already sung.
            for (int i = lyricsRenderOfMeasureIndex; i < lyricsRenderOfBeatRenderIndex; i++)
            {
                if (dataInfo.beatRenderArr[i].lyrics != null)
                {
                    curLyricsStrB.Append(dataInfo.beatRenderArr[i].lyrics);
                }
            }
            // For example, line width 200, sung 60 and syllable 20 sweep the mask from 460 to 440.
            curHightLightMaskWidth = 420 + (curHightLightLyricsWith) / 2 - GetTextLength(curLyricsStrB.ToString());
            curLyricsWidth = GetTextLength(dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].lyrics);
            maskFromWidth = curHightLightMaskWidth;
            maskToWidth = curHightLightMaskWidth - curLyricsWidth;

            // The sweep ends 0.04 s before the beat does.
            maskNeedTime = dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].beatTime - 0.04f;

            maskRectDelta = new Vector2(maskToWidth, 50);

            UIManager.Instance.SetHightLightLyricsMaskImgSizeDeltaHandler(true, maskRectDelta, maskNeedTime);
        }

    }

    /// <summary>
    /// Font and size must match the lyric text for widths to be right.
    /// </summary>
    private Font LyricFont;
    private CharacterInfo characterInfo;
    private int lyricFontSize;
    private string fileName;

    private void _RecoverHightLightLyricsMaskImgRect()
    {
        float maskRectWidth = 480 + GetTextLength(hightLightLyricsStrB.ToString() + notHightLightLyricsStrB.ToString()) / 2 - GetTextLength(hightLightLyricsStrB.ToString());
        maskRectDelta = new Vector2(maskRectWidth, 50);
        if (lyricsRenderIndex == 0)//为了上面的歌词能在左边显示所以这样写,不然大概17多的宽度,上面的会在中间显示
        {
            UIManager.Instance.SetHightLightLyricsMaskImgSizeDeltaHandler(false, new Vector2(840, 50), 0.0f);
        }
        else
        {
            UIManager.Instance.SetHightLightLyricsMaskImgSizeDeltaHandler(false, maskRectDelta, 0.0f);
        }
    }

    /// <summary>
    /// Sums glyph advances for text in the lyric font, requesting glyphs first so their info is
    /// valid. It also overwrites curLyricsWidth.
    /// </summary>
    private float GetTextLength(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }
        curLyricsWidth = 0;
        LyricFont.RequestCharactersInTexture(text, lyricFontSize, FontStyle.Normal);
        for (int i = 0; i < text.Length; i++)
        {
            LyricFont.GetCharacterInfo(text[i], out characterInfo, lyricFontSize);
            curLyricsWidth += characterInfo.advance;
        }
        return curLyricsWidth;
    }

    /// <summary>
    /// 歌词显示正常只需管理该方法  没有该歌词false动态图片
    /// </summary>
    private void _ChangeLyrics()
    {
        // After a jump, finds the beat under the ball, then splits its line into the part already
        // sung (coloured) and the rest.
        _CaculLyricsRenderInBeatRenderIndex();
        //拿到当前Beat所在小节,lyricsRenderIndex
        lyricsRenderIndex = dataInfo.beatRenderArr[lyricsRenderOfBeatRenderIndex].measureRenderIndex / oneLyricContainMeasureCount;
        hightLightLyricsStrB.Length = 0;
        notHightLightLyricsStrB.Length = 0;

        if (allLyricsDic.ContainsKey(lyricsRenderIndex))
        {
            notHightLightLyricsStrB.Append(allLyricsDic[lyricsRenderIndex].ToString());
        }
        // Every earlier beat in the same line adds its lyrics to the sung part.
        for (int i = 0; i < lyricsRenderOfBeatRenderIndex; i++)
        {
            if (dataInfo.beatRenderArr[i].measureRenderIndex / oneLyricContainMeasureCount == lyricsRenderIndex)
            {
                hightLightLyricsStrB.Append( dataInfo.beatRenderArr[i].lyrics);
            }
        }

        if (!string.IsNullOrEmpty(hightLightLyricsStrB.ToString()))
        {
            // Replace removes every copy of the sung text from the rest, not just the first.
            notHightLightLyricsStrB.Replace(hightLightLyricsStrB.ToString(), null);
        }
        UIManager.Instance.SetLyricsTextOnSliderDragHandler("<color=C9C9C9FF>" + hightLightLyricsStrB.ToString() + "</color>" +
            notHightLightLyricsStrB.ToString());
    }

    /// <summary>
    /// 计算出所有歌词并封装,
    /// 高亮部分1==hightLightLyricsStr(显示有颜色),非高亮部分0==notHightLightLyricsStr(正常显示),下一句歌词3==nextLyricsStr
    /// 然后计算当前歌词的遮罩块大小
    /// 最后通过两个值来实现扫描效果
    /// </summary>
    private void _CaculAllLyricsInfo()
    {
        for (int i = 0; i < beatRenderArryLength; i++)
        {
            // Line key is measure index over 2; for example, measure 7 goes to key 3.
            int lyricsIndex = dataInfo.beatRenderArr[i].measureRenderIndex / oneLyricContainMeasureCount;
            if (!allLyricsDic.ContainsKey(lyricsIndex))
            {
                StringBuilder tempSb = new StringBuilder();
                tempSb.Append(dataInfo.beatRenderArr[i].lyrics);
                allLyricsDic.Add(lyricsIndex, tempSb);
            }
            else
            {
                allLyricsDic[lyricsIndex].Append(dataInfo.beatRenderArr[i].lyrics);
            }
        }
        // At the start, the first non-empty line is shown at once.
        if (lyricsRenderIndex == 0)
        {
            for (int i = 0; i < allLyricsDic.Count; i++)
            {
                if (!string.IsNullOrEmpty(allLyricsDic[i].ToString()))
                {
                    notHightLightLyricsStr = allLyricsDic[i].ToString();
                    hightLightLyricsStr = notHightLightLyricsStr;
                    UIManager.Instance.SetLyricsTextOnSliderDragHandler(hightLightLyricsStr, notHightLightLyricsStr, nextLyricsStr);
                    break;
                }
            }
        }
    }
    #endregion

    #region 和弦渲染器
    /// <summary>
    /// Fills the initial chord window from chordRenderIndex, which _ClearDataInfo has reset to 0.
    /// </summary>
    private void _InitChordRenderPrefab()
    {
        int count = chordPrefabCount > chordRenderArryLength ? chordRenderArryLength : chordPrefabCount;
        for (int i = 0; i < count; i++)
        {
            GameObject chordPrefabTransform = objectPool["chordRenderPrefab"];
            chordPrefabTransform.transform.SetParent(chordRenderPrefabRootTran);
            _SetChordRenderPrefabValue(chordPrefabTransform.transform, chordRenderIndex);
            chordPrefabList.Add(chordPrefabTransform);
            chordRenderIndex++;
        }
    }

    //设置和弦的背景效果
    private sbyte SetChordBackGround(int index)
    {
        // Picks a diagram size from the fret spread: under 3 gives 3, exactly 3 gives 4, otherwise
        // 5. Chords with no positive fret give 3; for example, frets 0,3,2,0,1,0 give max 3, min
        // 1, spread 2, so 3.
        _CaculMaxChordFret(dataInfo.chordRenderArr[index].fretArr);
        _CaculMinChordFret(dataInfo.chordRenderArr[index].fretArr);
        if (minChordFret != 127)
        {
            if (maxChordFret - minChordFret < 3)
            {
                return 3;
            }
            else if (maxChordFret - minChordFret == 3)
            {
                return 4;
            }
            return 5;
        }
        return 3;
    }

    /// <summary>
    /// Largest fret in arr, left in maxChordFret.
    /// </summary>
    private sbyte _CaculMaxChordFret(sbyte[] arr)
    {
        maxChordFret = SByte.MinValue;
        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i] > maxChordFret)
            {
                maxChordFret = arr[i];
            }
        }
        return maxChordFret;
    }

    /// <summary>
    /// Smallest fret above 0, left in minChordFret, or 127 when there is none.
    /// </summary>
    private sbyte _CaculMinChordFret(sbyte[] arr)
    {
        minChordFret = SByte.MaxValue;
        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i] < minChordFret && arr[i] > 0)
            {
                minChordFret = arr[i];
            }
        }
        return minChordFret;
    }

    /// <summary>
    /// Reactivates the prefab and all its children, undoing any hiding from an earlier chord.
    /// </summary>
    void _RecoverChordRenderPrefab(Transform chordRenderPrefab )
    {
        if (!chordRenderPrefab.gameObject.activeSelf)
        {
            chordRenderPrefab.gameObject.SetActive(true);
        }
        for (int i = 0; i < chordRenderPrefab.childCount; i++)
        {
            if (!chordRenderPrefab.GetChild(i).gameObject.activeSelf)
            {
                chordRenderPrefab.GetChild(i).gameObject.SetActive(true);
            }
        }

    }
    /// <summary>
    /// Fills a chord label: background by spread, open and muted marks above each string, start
    /// fret, finger dots and name. Every caller passes chordRenderIndex as index, so the field
    /// checks here and the parameter agree.
    /// </summary>
    private void _SetChordRenderPrefabValue(Transform chordPrefabTran, int index)
    {
        if (dataInfo.chordRenderArr[chordRenderIndex].baseFret != 0)
        {
            _RecoverChordRenderPrefab(chordPrefabTran);
            curChordRender = dataInfo.chordRenderArr[index];
            // Labels float at y 1, z 12, at the chord's start along x.
            chordPrefabTran.localPosition = new Vector3(dataInfo.chordRenderArr[index].chordOffsetWidth, 1, 12);
            // The finger tip appears on the second chord until a chord click sets the flag.
            if (chordRenderIndex == 1 && !PlayerPrefs.HasKey("GameSceneTipShow"))
            {
                SetChordTip(chordPrefabTran);
            }

            // Copying the camera's rotation turns the label to face it.
            chordPrefabTran.localRotation = mainCameraTransforn.rotation;
            chordPrefabTran.localScale = new Vector3(1.4f, 1.4f);
            if (chordPrefabTran.GetChild(0).name == "BackGround")
            {
                switch (SetChordBackGround(index))
                {
                    case 3:
                        if (objectPool.chordRenderSR.ContainsKey(chordPrefabTran.GetChild(0).gameObject))
                        {
                            if(stringNum == 6)
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[0];
                            }
                            else
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[3];
                            }
                            
                        }

                        break;
                    case 4:
                        if (objectPool.chordRenderSR.ContainsKey(chordPrefabTran.GetChild(0).gameObject))
                        { 
                            if(stringNum == 6)
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[1];
                            }
                            else
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[4];
                            }                 
                        }
                        break;
                    default:
                        if (objectPool.chordRenderSR.ContainsKey(chordPrefabTran.GetChild(0).gameObject))
                        {
                            if(stringNum == 6)
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[2];
                            }
                            else
                            {
                                objectPool.chordRenderSR[chordPrefabTran.GetChild(0).gameObject].sprite = chordBgSpriteArr[5];
                            }                            
                        }
                        break;
                }
            }
            // Children 1 to 6 are the upText marks; marks 4 and 5 show only on six-string tracks.
            for (int i = 0; i < 6; i++)
            {
                if (chordPrefabTran.GetChild(i + 1).name == "upText_" + i)
                {
                    if(i > 3)
                    {
                        chordPrefabTran.GetChild(i + 1).gameObject.SetActive(stringNum == 6);
                    }
                    if (stringNum == 4)
                    {
                        chordPrefabTran.GetChild(i + 1).localPosition = new Vector3(1 - i * 0.333f, 0.15f, 0);
                    }
                    else
                    {
                        chordPrefabTran.GetChild(i + 1).localPosition = new Vector3(1 - i * 0.2f, 0.15f, 0);
                    }
                    // Fret 0 shows the open mark, -1 shows the muted mark, and other frets hide
                    // both.
                    if (curChordRender.fretArr[i] == 0)
                    {
                        chordPrefabTran.GetChild(i + 1).GetChild(0).gameObject.SetActive(true);
                        chordPrefabTran.GetChild(i + 1).GetChild(1).gameObject.SetActive(false);
                    }
                    else if (curChordRender.fretArr[i] == -1)
                    {
                        chordPrefabTran.GetChild(i + 1).GetChild(0).gameObject.SetActive(false);
                        chordPrefabTran.GetChild(i + 1).GetChild(1).gameObject.SetActive(true);
                    }
                    else
                    {
                        chordPrefabTran.GetChild(i + 1).GetChild(0).gameObject.SetActive(false);
                        chordPrefabTran.GetChild(i + 1).GetChild(1).gameObject.SetActive(false);
                    }
                }
            }

            Transform leftText = chordPrefabTran.GetChild(7);
            if (leftText.name == "leftText")
            {
                // The start fret label is shown when the lowest fret is above 1 and the highest
                // above 3.
                if(minChordFret != 127 && minChordFret > 1 && maxChordFret > 3)
                {
                    objectPool.chordTMDic[leftText.gameObject].text = minChordFret.ToString();
                }
                else if(minChordFret > 1 && maxChordFret > 3 && dataInfo.chordRenderArr[index].baseFret == 1 && minChordFret != maxChordFret)
                {
                    objectPool.chordTMDic[leftText.gameObject].text = minChordFret.ToString();
                }
                else
                {
                    objectPool.chordTMDic[leftText.gameObject].text = string.Empty;
                }
                
            }
            // Children 8 to 13 are finger dots; open and muted strings have none.
            for (int i = 0; i < 6; i++)
            {
                Transform circleTran = chordPrefabTran.GetChild(i + 8);
                if (circleTran.name == "circle_" + i)
                {
                    if (dataInfo.chordRenderArr[index].fretArr[i] == -1 || dataInfo.chordRenderArr[index].fretArr[i] == 0)
                    {
                        circleTran.gameObject.SetActive(false);
                    }
                    else
                    {
                        float result = 0;
                        // Dot y is the fret's row scaled by diagram size. For example, size 3 with
                        // max 3 and fret 2 gives -1 / 3 / 2 * 3 = -0.5; wider chords count rows
                        // from the lowest fret.
                        if (SetChordBackGround(index)  < maxChordFret)
                        {
                            //((-1 / 4 / 2)* ( 2n - 1))
                            result = (-1 / (float)SetChordBackGround(index) / 2) * ((dataInfo.chordRenderArr[index].fretArr[i] - minChordFret + 1) * 2 - 1);
                        }
                        else
                        {
                            //((-1 / 4 / 2)* ( 2n - 1))
                            result = (-1 / (float)SetChordBackGround(index) / 2) * (dataInfo.chordRenderArr[index].fretArr[i] * 2 - 1);
                        }
                        
                        if (stringNum == 6)
                        {
                            circleTran.localPosition = new Vector3(1 - 0.2f * i, result, 0);
                        }
                        else
                        {
                            circleTran.localPosition = new Vector3(1 - 0.333f * i, result, 0);
                        }
                        // The dot shows the finger's sprite, or the last sprite when the chord has
                        // no fingering.
                        if(objectPool.chordRenderSR[circleTran.gameObject] != null)
                        {
                            if (dataInfo.chordRenderArr[index].fingerArr != null)
                            {
                                objectPool.chordRenderSR[circleTran.gameObject].sprite = fingerNumArr[dataInfo.chordRenderArr[index].fingerArr[i]];
                            }
                            else
                            {
                                objectPool.chordRenderSR[circleTran.gameObject].sprite = fingerNumArr[fingerNumArr.Length - 1];
                            }
                            
                        }
                        else
                        {
                            circleTran.GetChild(0).GetComponent<SpriteRenderer>().sprite = fingerNumArr[dataInfo.chordRenderArr[index].fingerArr[i]];
                        }
                    }
                }
            }

            // Child 14 holds the chord name, left blank when there is none.
            Transform markName = chordPrefabTran.GetChild(14);
            if (markName.name == "markName")
            {
                if (dataInfo.chordRenderArr[index].markName != null)
                {
                    objectPool.chordTMDic[markName.gameObject].text = dataInfo.chordRenderArr[index].markName;
                }
                else
                {
                    objectPool.chordTMDic[markName.gameObject].text = string.Empty;
                }
            }
        }
        // Chords with base fret 0 stay hidden, but are still positioned so the window order holds.
        if (dataInfo.chordRenderArr[chordRenderIndex].baseFret == 0)
        {
            chordPrefabTran.gameObject.SetActive(false);
            chordPrefabTran.localPosition = new Vector3(dataInfo.chordRenderArr[index].chordOffsetWidth, 1, 12);
        }
    }

    GameObject firstChordPrefab;
    /// <summary>
    /// Recycles the first chord prefab once it passes 15 units left of the camera mark and more
    /// chords remain.
    /// </summary>
    private void _ReuseChordRenderPrefab()
    {
        if (chordPrefabList.Count == 0)
        {
            return;
        }
        firstChordPrefab = chordPrefabList[0];
        if (firstChordPrefab.transform.position.x < cameraOffsetWidth - 15 && chordRenderIndex < chordRenderArryLength)
        {
            chordPrefabList.Remove(firstChordPrefab);
            chordPrefabList.Add(firstChordPrefab);
            _SetChordRenderPrefabValue(firstChordPrefab.transform, chordRenderIndex);
            chordRenderIndex++;
        }
    }

    /// <summary>
    /// Finds the chord starting at or before posX, clamped so a full window fits. Scores with no
    /// more chords than the window return 0.
    /// </summary>
    private int _GetChordRenderIndex(float posX)
    {
        int result = 0;
        if (chordRenderArryLength - chordPrefabCount <= 0)
        {
            result = 0;
        }
        else
        {
            for (int i = 0; i < chordRenderArryLength - chordPrefabCount; i++)
            {
                if (posX >= dataInfo.chordRenderArr[i].chordOffsetWidth && posX < dataInfo.chordRenderArr[i + 1].chordOffsetWidth)
                {
                    result = i;
                    break;
                }
                else
                {
                    result = chordRenderArryLength - chordPrefabCount;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Lists measure numbers that hold chord frets, and the chords with a non-zero base fret.
    /// </summary>
    private void _CaculAllChordFretInfo()
    {
        for (int i = 0; i < beatRenderArryLength; i++)
        {
            if (!chordFretMeasureList.Contains(dataInfo.beatRenderArr[i].measureInforIndex) && dataInfo.beatRenderArr[i].fretArr != null)
            {
                chordFretMeasureList.Add(dataInfo.beatRenderArr[i].measureInforIndex);
            }
        }
        for (int i = 0; i < chordRenderArryLength; i++)
        {
            if (dataInfo.chordRenderArr[i].baseFret != 0)
            {
                chordFretList.Add(dataInfo.chordRenderArr[i]);
            }
        }
    }

    #endregion
    /// <summary>
    /// Switches to another track from the start, or shows a tip when the score has only one track.
    /// </summary>
    public void ChangeTrack(int trackIndex)
    {
        if (MusicData.Instance.msRender.trackNum == 1)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "只有一个轨道");
            return;
        }
        Restart();
        StartGame(trackIndex, MusicData.Instance.msRender, MusicData.Instance.musicurlArr, MusicData.Instance.intptr);
    }

    /// <summary>
    /// Loads trackIndex, rebuilding the scene and registering music only when the URL array
    /// changes. A missing array switches the UI to MIDI.
    /// </summary>
    public void StartGame(int trackIndex, MusicScoreRender MSRender, string[] musicurlArr, IntPtr ptr)
    {
        // Loading the current track again does nothing.
        if (trackIndex == trackindex) { return; }
        intpr = ptr;
        dataInfo.GetMusic(MSRender);
        _ChangeTrack(trackIndex, 0);
        if (musicurlArr != null)
        {
            if (musicurlArr != musicurls)
            {
                AddAudioTrackFileName(musicurlArr);
                musicurls = musicurlArr;
            }
            UIManager.Instance.isMIDI = false;
        }
        else
        {
            UIManager.Instance.isMIDI = true;
        }
        isEnd = false;
        UIManager.Instance.startgame();
    }

    /// <summary>
    /// Tears down the current track's prefabs and paths, loads trackIndex's render data, rebuilds
    /// everything and jumps to sliderValue.
    /// </summary>
    public void _ChangeTrack(int trackIndex, float sliderValue)
    {
        trackindex = trackIndex;
        // Path objects are destroyed because InitBallPathGo draws fresh ones for the new track.
        for(int i = ballPathListGo.Count, j = 0; j < i; j++)
        {
            Destroy(ballPathListGo[j]);
        }
        ballPathListGo.Clear();
        // Every beat, measure and chord prefab is returned to its pool with its children cleared,
        // so the rebuild starts from clean objects.
        while (beatRenderPrefabList.Count != 0)
        {
            objectPool["beatRenderPrefab"] = beatRenderPrefabList[0];
            _CollectionNodeRenderPrefab(beatRenderPrefabList[0].transform);
            beatRenderPrefabList[0].transform.SetParent(objectPoolTran);
            beatRenderPrefabList[0].transform.localPosition = Vector3.zero;
            beatRenderPrefabList[0].transform.localScale = Vector3.one;
            beatRenderPrefabList.RemoveAt(0);
        }
        while (measurePrefabList.Count != 0)
        {
            objectPool["measureRenderPrefab"] = measurePrefabList[0];
            _ResetMeasureRenderPrefab(measurePrefabList[0]);
            measurePrefabList[0].transform.SetParent(objectPoolTran);
            measurePrefabList[0].transform.localPosition = Vector3.zero;
            measurePrefabList.RemoveAt(0);
        }
        while (chordPrefabList.Count != 0)
        {
            _RecoverChordRenderPrefab(chordPrefabList[0].transform);
            objectPool["chordRenderPrefab"] = chordPrefabList[0];
            chordPrefabList[0].transform.SetParent(objectPoolTran);
            chordPrefabList[0].transform.localPosition = Vector3.zero; 
            chordPrefabList.RemoveAt(0);

        }
        DrawPath.Instance.StartDrawPath(new List<Vector3>() { Vector3.zero });
        UIManager.Instance.ClearLyricsOnChangeMusic();
        // Lists are cleared before _InitInfo because its builders append.
        _ClearDataInfo();
        dataInfo.GetRenderInfo(trackIndex);
        _InitInfo();
        // Cleared before the prefabs are placed, so the first measure setup adds the new end line.
        issetfinalMesure = false;
        _InitRenderPrefab();
        SetDrawPathForIndex(0);
        _SearchPathAndResetParent();
        // The jump fills the windows; the follow-up step moves the beat cursor one beat past the
        // found beat.
        _ChangingSliderValue(sliderValue);
        _ChangedSliderValue();
    }

    /// <summary>
    /// Resets every window cursor and list that the init builders append to, so a rebuild does not
    /// mix tracks.
    /// </summary>
    private void _ClearDataInfo()
    {
        beatRenderIndex = 0;
        measureRenderIndex = 0;
        chordRenderIndex = 0;
        ballPathIndex = 0;
        curLyricsKey = -1;
        lyricsRenderIndex = 0;
        ballPathList.Clear();
        beatRenderPrefabList.Clear();
        ballJumpToBeatPosList.Clear();
        beatRenderPrefabList.Clear();
        measurePrefabList.Clear();
        chordPrefabList.Clear();
        chordFretMeasureList.Clear();
        chordFretList.Clear();
        allLyricsDic.Clear();
        beatPrefabPosList.Clear();
    }

    /// <summary>
    /// Sets the blend mode, depth write, keywords and render queue on a Standard-shader material to
    /// match a rendering mode.
    /// </summary>
    public void SetMaterialRenderingMode(Material material, RenderingMode renderingMode)
    {
        switch (renderingMode)
        {
            case RenderingMode.Opaque:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // -1 leaves the queue to the shader; cutout uses 2450 and both transparent modes
                // use 3000.
                material.renderQueue = -1;
                break;
            case RenderingMode.Cutout:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 2450;
                break;
            case RenderingMode.Fade:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case RenderingMode.Transparent:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }

    /// <summary>
    /// Copies three bundled files to persistent data when any are missing and stops, leaving
    /// hasFile false; otherwise it parses the score and stores it with both music paths in
    /// MusicData.
    /// </summary>
    void yaoshanchu()
    {
        RenderInfor renderInfo;
        renderInfo = new RenderInfor();
        renderInfo.baseNoteWidth = 60f;
        renderInfo.spaceHeight = 32f;
         
        string musicurl = Instance.StreamimgAssetPath + "/audio4.mp3";
        string musicurl1 = Instance.StreamimgAssetPath + "/audio3.mp3";
        fileName = Instance.StreamimgAssetPath + "/nverqing.ralvebex";
        fileName = Instance.StreamimgAssetPath + "/nverqing.ralvebex";
        string filePath = "/storage/emulated/0/nverqing.ralvebex";
        filePath = Application.persistentDataPath + "/nverqing.ralvebex";
        string muslc = "/storage/emulated/0/audio4.mp3";
        muslc = Application.persistentDataPath + "/audio4.mp3";
        string muslc1 = "/storage/emulated/0/audio3.mp3";
        muslc1 = Application.persistentDataPath + "/audio3.mp3";

        // The copies run as coroutines, so the files are only usable on a later call, after the
        // copies finish.
        if (!File.Exists(filePath) || !File.Exists(muslc) || !File.Exists(muslc1))
        {
            hasFile = false;
            if (!File.Exists(filePath))
            {
                StartCoroutine(copyFile(fileName, filePath));
            }
            if (!File.Exists(muslc))
            {
                StartCoroutine(copyFile(musicurl, muslc));
            }
            if(!File.Exists(muslc1))
            {
                StartCoroutine(copyFile(musicurl1, muslc1));
            }
            return;
        }

        // The persistent copies replace the bundled paths before parsing.
        fileName = filePath;
        musicurl = muslc;
        musicurl1 = muslc1;

        MusicScoreRender MSRender = RALVEBEXParse.RALVEBEXParse.parse(fileName, 1, renderInfo, 0, 1);
        string[] musicurlArr={ musicurl, musicurl1};
        IntPtr intpr = RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr();

        MusicData.Instance.SetData(MSRender, musicurlArr, intpr);
    }
}
