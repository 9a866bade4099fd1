/*
 * Runs a chord-fingering practice scene. It lays out a horizontal queue of chord boxes from the
 * chord list in SimulateFingerboardData, shows the current chord's finger positions as pooled
 * point objects on a fingerboard, and judges the player's presses and strum drags. In FIXATION
 * mode a three-second countdown starts play; Update then scrolls the queue by the metronome clock
 * curTime, grades each correct press as early, perfect or late, and scores the run once the
 * content has scrolled past its end. In FREEDOM mode a correct press tweens the queue on to the
 * next chord. Start runs Init before InitChordQueue and StartInit because they read the pools,
 * resolution, colors and string spacing that Init sets.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vectrosity;

public class SimulateFingerboardScene : MonoBehaviour
{
    /// <summary>
    /// Registered in the pool under CHORDOBJ.
    /// </summary>
    [SerializeField] private GameObject fbChordPrefab;

    /// <summary>
    /// Registered under FINGERBOARD. ShowFingerBoard takes one instance per fingered string, and
    /// HideFingerBoard pushes it back after its fade.
    /// </summary>
    [SerializeField] private GameObject fingerBoardPrefab;

    /// <summary>
    /// Registered under CIRCLEFADE. PlayCircleAnim takes one instance per plucked fretted string
    /// and returns it when its last ring finishes.
    /// </summary>
    [SerializeField] private GameObject circleFadePrefab;

    /// <summary>
    /// 6 for guitar and 4 otherwise. The strum drag handler uses it to turn a pointer height into a
    /// 1-based string number.
    /// </summary>
    private int stringNum;

    public SimulateResultPanel resultPanel;

    /// <summary>
    /// Static, so each Init replaces it with a fresh manager and fresh pools.
    /// </summary>
    public static PoolMgr poolMgr;

    /// <summary>
    /// Prefix that GetResourcesSprite puts before each sprite name in the image region below.
    /// </summary>
    private string rootPath = "UI/SimulateFB/";

    public static string CHORDOBJ = "CHORDOBJ";
    public static string FINGERBOARD = "FINGERBOARD";
    public static string CIRCLEFADE = "CIRCLEFADE";

    // 和弦起点坐标，目前取第一个格子中心点
    private float startPos = 10;
    /// <summary>
    /// Gap between chord boxes. InitChordQueue overwrites it, and startPos, before any layout
    /// happens.
    /// </summary>
    private float spacing = 20;
    /// <summary>
    /// Half the vertical distance between adjacent strings. Points sit at 2 * i * stringDisY below
    /// the top padding, and the drag handler divides by 2 * stringDisY.
    /// </summary>
    private float stringDisY;

    /// <summary>
    /// Speed multiplier for the metronome clock. The slider listener sets it to value + 0.5, so the
    /// initial slider value of 0.5 gives 1.
    /// </summary>
    private float currentMul = 1;
    /// <summary>
    /// Width of one fret in UI units. It starts from the guitar or ukulele constant and is scaled
    /// down on wide screens in Init.
    /// </summary>
    private float fretDis;
    float guitarFretDis = 380;
    float ukuleleFretDis = 235;

    float moveSpeed = 50;
    
    // 和弦框宽度
    float chordWight = 260;
    // 节拍器每一拍
    float curTime = 1;
    /// <summary>
    /// curTime grows by deltaTime * currentMul / 4, so at multiplier 1 one whole unit takes 4
    /// seconds, and AutoMove moves the queue one chord slot (chordWight + spacing) per unit. curT1
    /// to curT4 hold the last floor of curTime, curTime - 0.25, curTime - 0.5 and curTime - 0.75; a
    /// change in a floor fires that quarter's click.
    /// </summary>
    int curT1 = -1;
    int curT2 = -1;
    int curT3 = -1;
    int curT4 = -1;
    /// <summary>
    /// StartInit resets it. The drag handler in InitEvent declares its own local of the same name.
    /// </summary>
    private int curT5;
    // 节拍器音频
    public AudioClip[] acArr = new AudioClip[3];

    /// <summary>
    /// Screen size in inches (original pixels / original dpi). It is reused for both the height
    /// check and the width check.
    /// </summary>
    private float curInch;

    /// <summary>
    /// Seconds each ring of the circle effect takes to grow and fade.
    /// </summary>
    double durationtime = 1f;
    /// <summary>
    /// One ChordObj per entry of inforList, ordered by posX. Its list position equals its index
    /// field.
    /// </summary>
    public List<ChordObj> chordObjList = new List<ChordObj>();
    /// <summary>
    /// X is the visible width used for culling chord boxes; y is the height shared out among the
    /// strings.
    /// </summary>
    public Vector2 realResolution;

    private ChordObj currentChordObj;
    // 当前显示区域最左方按钮下标，最右方按钮下标
    private int left = -1, right = -1;
    /// <summary>
    /// left and right (declared above) bound the chord boxes currently shown; the pair -1, -1 makes
    /// OnScrollRectValueChange rescan from the start. lastVec2 is the content position at the
    /// previous call and tells the scroll direction.
    /// </summary>
    private Vector2 lastVec2;
    /// <summary>
    /// Running right edge during layout. After InitChordQueue it is the content width.
    /// </summary>
    private float x;
    
    /// <summary>
    /// Scaled horizontally together with fretDis on screens wider than 4.1 inches.
    /// </summary>
    public RectTransform scalePTrans;

    #region 状态数据

    [Header("状态数据")] public bool isPlaying;
    public bool isShowSet;
    public bool isShowSpeed;
    public bool isCanPizz;

    /// <summary>
    /// The four autorotation flags as they were before Start changed them; OnDestroy writes them
    /// back.
    /// </summary>
    private bool[] SCrots;

    #endregion

    #region 图片素材或路径
    [Header("图片素材或路径")]
    private string ac_path = "Audios/Metronome/drum";

    private string gt_bg = "gt_bg";
    private string uk_bg_rt = "uk_rightbg";
    private string uk_bg = "uk_bg";
    private string gt_ts_bg = "tiaosu_bg";
    private string uk_ts_bg = "tiaosu_bg1";
    private string gt_play = "gt_bofang";
    private string uk_play = "uk_toolbar_button_play";
    private string gt_set = "gt_sehzhi";
    private string uk_set = "uk_toolbar_button_setting";
    private string gt_arrow = "gt_arrow";
    private string uk_arrow = "uk_icon_arrow";
    private string gt_stop = "gt_stop";
    private string uk_stop = "uk_stop";
    #endregion

    #region 进度条相关

    [Header("进度条相关")]public GameObject progressBarPanelObj;

    public Image checkImg;

    public Text cutTimeLb;
    /// <summary>
    /// Non-null only while the countdown coroutine runs. The play button uses it to cancel the
    /// countdown instead of starting or stopping the game.
    /// </summary>
    private Coroutine startCorou;

    public Text checkResultLb;

    public Image pbBgImg;

    public ScrollRect pbScrollRect;
    public RectTransform pbContentTrans;

    #endregion

    #region 设置面板相关

    [Header("设置面板相关")]public GameObject settingPanelObj;

    public AudioSource audioSource;

    public Image againImg;

    public Image quitImg;

    public Image stBgImg;

    public Image setBtn;

    /// <summary>
    /// 200 wide in FIXATION and 80 otherwise, tinted like the progress bar background.
    /// </summary>
    public RectTransform shieldTrans;

    private RectTransform stBgImgTrans;

    #endregion

    #region 速度控制相关

    [Header("速度控制相关")]public GameObject speedcontrolPanelObj;

    public Image playBtn;

    public Slider speedSlider;

    public Image speedBgImg;

    public Image spHandleImg;

    public Text spTiaosuLb, spTiaosuLLb, spTiaosuRLb;

    private RectTransform spBgImgTrans;

    #endregion
    
    #region 游戏主界面相关

    [Header("游戏主界面相关")]public GameObject gamePanelObj;
    public Image gameBgImg;
    public Image uk_rightBg;
    public GameObject gameArrowImg;
    public Image[] stringImgArr;
    public VerticalLayoutGroup stringVerticalLayoutGroup;
    public RectTransform pointParent;

    public Sprite[] gt_stringArr;
    public Sprite[] uk_stringArr;
    /// <summary>
    /// Sprites by index as used here: 0 idle, 1 whole chord correct, 2 string held or plucked
    /// correctly, 3 wrong pluck.
    /// </summary>
    private Sprite[] stringSpArr;

    public Color32[] gt_PointColor, uk_PointColor;
    /// <summary>
    /// Point colors by index: 0 idle, 1 held, 2 correct, 3 wrong or missed.
    /// </summary>
    private Color32[] currentPointColorArr;
    
    public Color32[] uk_SFChordColors, gt_SFChordColors;
    public Color32[] cur_SFChordColors;
    
    public Color32[] checkLightColors;
    public Color32[] checkResultColors;
    private Color purple = UtilTools.hexToColor("B59BEEFF");
    private Color gtPbBgColor = UtilTools.hexToColor("28242EFF");
    private Color ukPbBgColor = UtilTools.hexToColor("F3F7FFFF");
    private Sprite playSp;
    private Sprite setSp;
    private Sprite stopSp;
    /// <summary>
    /// Reused for every single-string sound. PlayAuInfor rebuilds its fret array so only one string
    /// carries a fret.
    /// </summary>
    private ChordNodeInfor playAuInfor;
    /// <summary>
    /// Sequence for the success flash. Each correct press completes the old one and builds a new
    /// one, so flashes never overlap.
    /// </summary>
    private Sequence ukRque = DOTween.Sequence();
    #endregion
    
    /// <summary>
    /// The chord sequence being practised. In FIXATION it holds repeated copies when the source
    /// list has fewer than 6 chords.
    /// </summary>
    private List<ChordNodeInfor> inforList = new List<ChordNodeInfor>();
    /// <summary>
    /// Index into chordObjList of the chord being checked. AutoMove can push it to count after the
    /// last chord, which ends further advancing.
    /// </summary>
    private int currentCheckIndex;
    private int count;
    private bool isAutoMove;
    /// <summary>
    /// Number of points currently held down. When it falls to zero on a wrong chord, OnPointUp
    /// resets every point and string.
    /// </summary>
    private int touchCount;

    private void Start()
    {
        // Order matters: Init creates pools and layout values, InitChordQueue lays out and culls
        // the boxes with them, and StartInit resets the run and selects chord 0.
        Init();
        InitEvent();
        StopGame();
        HideSetPanel();
        // Passing true hides the speed panel at once with no slide tween.
        HideSetSpeedPanel(true);
        InitChordQueue();
        StartInit();
        // Saves all four flags before turning off landscape autorotation, so OnDestroy can restore
        // the device's previous behaviour.
        SCrots = new bool[4];
        SCrots[0] = Screen.autorotateToLandscapeLeft;
        SCrots[1] = Screen.autorotateToLandscapeRight;
        SCrots[2] = Screen.autorotateToPortrait;
        SCrots[3] = Screen.autorotateToPortraitUpsideDown;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
    }

    private void OnDestroy()
    {
        // Puts back the flags captured at the end of Start.
        Screen.autorotateToLandscapeLeft = SCrots[0];
        Screen.autorotateToLandscapeRight = SCrots[1];
        Screen.autorotateToPortrait = SCrots[2];
        Screen.autorotateToPortraitUpsideDown = SCrots[3];
    }

    private void Update()
    {
        // Keyboard shortcut that advances to the next chord with the default tween (2000 units per
        // second after a one-second delay).
        if (Input.GetKeyDown(KeyCode.A))
        {
            MoveNextChord();
        }

        if (isPlaying)
        {
            // AutoMove reads curTime before PlayMetronome advances it, so the scroll position
            // trails the clock by one frame.
            AutoMove();
        }
        if (isPlaying && UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
        {
            PlayMetronome();
        }
    }

    private void Clear()
    {
    }

    private void Init()
    {
        playAuInfor = new ChordNodeInfor();
        poolMgr = new PoolMgr();
        poolMgr.CreatePool(FINGERBOARD, fingerBoardPrefab);
        poolMgr.CreatePool(CHORDOBJ, fbChordPrefab);
        poolMgr.CreatePool(CIRCLEFADE, circleFadePrefab);
        // Any instrument type other than Guitar is laid out as a four-string ukulele.
        stringNum = Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar ? 6 : 4;

        // The user cannot drag the queue; only AutoMove and the MoveNextChord tweens move the
        // content.
        pbScrollRect.horizontal = false;

        // Set directly because the slider listener is added later in InitEvent, so this assignment
        // cannot update currentMul.
        speedSlider.value = 0.5f;
        currentMul = 1;
        realResolution = GetComponent<UIAdaptive>().GetRealScaleResolution();
        // && binds tighter than ||, so this matches Android, or iOS that is not macOS.
        if (PlatformUtil.isAndroid() || PlatformUtil.isIOS() && !PlatformUtil.isMacOS())
        {
            curInch = ScreenResolution.originalHeight / ScreenResolution.originalDpi;
            // 判断当前屏幕尺寸，正常手机的宽应该还有2.3英寸
            var scaleOne = 2.3f / curInch;
            // On a screen taller than 2.3 inches, the strings are squeezed into a band about 2.3
            // inches high. For example, curInch 2.875 gives scaleOne 0.8; with a UI height of 750
            // that sets bottom padding to 150 and top padding to 64.
            if (scaleOne < 1)
            {
                stringVerticalLayoutGroup.padding.bottom = (int) ((realResolution.y - (realResolution.y * scaleOne)));
                stringVerticalLayoutGroup.padding.top = (int) (80 * scaleOne);
            }
        }
        
        // The height left after 120 units and both paddings is split into 2 * stringNum parts. For
        // example, 750 high with top 80, bottom 0 and six strings gives (750 - 120 - 80) / 12 =
        // 45.8, so strings are about 91.7 apart.
        stringDisY = (realResolution.y - 120 - stringVerticalLayoutGroup.padding.top - stringVerticalLayoutGroup.padding.bottom) / (stringNum * 2);

        stBgImgTrans = stBgImg.GetComponent<RectTransform>();
        spBgImgTrans = speedBgImg.GetComponent<RectTransform>();

        if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar)
        {
            // 设置UI
            gameBgImg.sprite = GetResourcesSprite(gt_bg);
            // Guitar theme: loads the guitar sprites and colors. Strings 4 and 5 stay visible, so
            // stringImgArr needs at least six entries.
            gameArrowImg.transform.Find("arrow").GetComponentInChildren<Image>().sprite = GetResourcesSprite(gt_arrow); 
            speedBgImg.sprite = GetResourcesSprite(gt_ts_bg);
            playSp = GetResourcesSprite(gt_play);
            setSp = GetResourcesSprite(gt_set);
            stopSp = GetResourcesSprite(gt_stop);
            spHandleImg.color = Color.white;
            spTiaosuLb.color = Color.white;
            spTiaosuLLb.color = Color.white;
            spTiaosuRLb.color = Color.white;
            pbBgImg.color = gtPbBgColor;
            stringImgArr[4].gameObject.SetActive(true);
            stringImgArr[5].gameObject.SetActive(true);

            currentPointColorArr = gt_PointColor;
            fretDis = guitarFretDis;
            stringSpArr = gt_stringArr;
            cur_SFChordColors = gt_SFChordColors;
            shieldTrans.GetComponent<Image>().color = gtPbBgColor;
        }
        else
        {
            // Ukulele theme: the last two string images are hidden to leave four.
            gameBgImg.sprite = GetResourcesSprite(uk_bg);
            gameArrowImg.transform.Find("arrow").GetComponentInChildren<Image>().sprite = GetResourcesSprite(uk_arrow); 
            speedBgImg.sprite = GetResourcesSprite(uk_ts_bg);
            playSp = GetResourcesSprite(uk_play);
            setSp = GetResourcesSprite(uk_set);
            stopSp = GetResourcesSprite(uk_stop);
            spHandleImg.color = purple;
            spTiaosuLb.color = purple;
            spTiaosuLLb.color = purple;
            spTiaosuRLb.color = purple;
            pbBgImg.color = ukPbBgColor;
            stringImgArr[4].gameObject.SetActive(false);
            stringImgArr[5].gameObject.SetActive(false);
            currentPointColorArr = uk_PointColor;
            fretDis = ukuleleFretDis;
            stringSpArr = uk_stringArr;
            cur_SFChordColors = uk_SFChordColors;
            shieldTrans.GetComponent<Image>().color = ukPbBgColor;
        }

        for (int i = 0; i < stringImgArr.Length; i++)
        {
            // Every string starts on the idle sprite.
            stringImgArr[i].sprite = stringSpArr[0];
        }
        if (PlatformUtil.isAndroid() || PlatformUtil.isIOS() && !PlatformUtil.isMacOS())
        {
            curInch = ScreenResolution.originalWidth / ScreenResolution.originalDpi;
            // 判断当前屏幕尺寸，正常手机的宽应该还有4英寸
            var scaleOne = 4.1f / curInch;
            // On a screen wider than 4.1 inches, the fingerboard container and the fret width
            // shrink by the same factor. For example, 5.125 inches gives 0.8, turning the guitar
            // fret width of 380 into 304.
            if (scaleOne < 1)
            {
                scalePTrans.localScale = new Vector3(scaleOne, 1, 1);
                fretDis *= scaleOne;
            }
        }

        if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
        {
            playBtn.gameObject.SetActive(true);
            // Loads the three metronome clips into acArr[0..2] only for FIXATION mode, which alone
            // plays the metronome.
            for (int i = 1; i < 4; i++)
            {
                acArr[i-1] = Resources.Load(ac_path+i, typeof(AudioClip)) as AudioClip;
            }
            shieldTrans.sizeDelta = new Vector2(200,shieldTrans.sizeDelta.y);
        }
        else
        {
            playBtn.gameObject.SetActive(false);
            shieldTrans.sizeDelta =new Vector2(80, shieldTrans.sizeDelta.y);
        }

        setBtn.sprite = setSp;
        playBtn.sprite = playSp;
    }

    private void InitChordQueue()
    {
        // FIXATION places the first box one full slot (260 + 100 = 360) to the right. Since
        // AutoMove starts at offset 0 and moves 360 per clock unit, the first chord reaches the
        // left edge after one unit, giving a lead-in of four clicks at multiplier 1.
        if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
        {
            spacing = 100;
            chordWight = 260;
            startPos = chordWight + spacing;
        }
        else
        {
            spacing = 20;
            chordWight = 260;
            startPos = 10;
        }
         
        // Short FIXATION lists are repeated 5 / n + 1 times with integer division, so 2 chords
        // become 6 entries, 4 become 8, and 5 become 10.
        if (UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList().Count < 6 && 
            UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
        {
            inforList = new List<ChordNodeInfor>();
            for (int i = 0; i < 5 / UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList().Count + 1; i++)
            {
                inforList.AddRange(UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList());
            }
        }
        else
        {
            inforList = UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList();
        }
        count = inforList.Count;
        x = startPos;
        // Each box starts at the previous box's right edge plus spacing. In FIXATION that gives
        // posX 360, 720, 1080; in FREEDOM it gives 10, 290, 570.
        for (int i = 0; i < count; i++)
        {
            ChordObj chordObj = new ChordObj();
            chordObj.index = i;
            chordObj.posX = x;
            chordObj.infor = inforList[i];
            chordObj.sizeDeltaX = chordWight;
            x = chordObj.sizeDeltaX + chordObj.posX + spacing;
            chordObjList.Add(chordObj);
        }
        // Content width equals the last box's right edge plus one gap. AutoMove ends the run when
        // the scroll offset reaches it.
        pbContentTrans.sizeDelta = new Vector2(x, pbContentTrans.sizeDelta.y);
        // left and right are still -1 here, so this runs the full initial scan that shows the
        // first screenful of boxes.
        OnScrollRectValueChange(Vector2.zero);
    }

    void SetCurrentChordObj(ChordObj chordObj)
    {
        // obj is null while the box is culled off-screen. In that case only the chord state
        // changes, not the tint.
        if (chordObj.obj != null)
        {
            Image checkImg = chordObj.obj.GetComponentInChildren<Image>();
            checkImg.color = cur_SFChordColors[4];
        }
        currentChordObj = chordObj;
        ShowFingerBoard(currentChordObj);
    }

    // return w : 是否要循环到第一个BTN
    bool MoveNextChord(int index=-1, bool moveLeft= false,float moveSpeed=-1)
    {
        // Picks the chord to show next; index -1 means the one after currentCheckIndex, and an
        // index past the end wraps to 0 and sets the return flag. With moveLeft the switch is
        // immediate and the content jumps to position 0. Otherwise the content tweens so the
        // chord's left edge meets the viewport's left edge, starting after one second; the old
        // chord is hidden and the new one shown when the tween completes. While the tween runs,
        // isMove on the current chord blocks another FREEDOM advance.
        bool w = false;
        if (index == -1)
        {
            index = currentCheckIndex + 1;
        }

        if (index >= chordObjList.Count)
        {
            index = 0;
            w = true;
        }

        ChordObj chordObj = chordObjList[index];
        // Target offset puts the box's left edge at the viewport's left edge. For example, posX
        // 570 gives -570, which takes 0.285 s from 0 at 2000 units per second.
        float pos = chordObj.posX * -1f;
        
        // Jumps any tween still running on the content to its end, so two moves never run at once.
        pbContentTrans.DOComplete();
        if (moveLeft)
        {
            if (currentChordObj != null)
            {
                HideFingerBoard(currentChordObj);
            }

            SetCurrentChordObj(chordObj);
            currentCheckIndex = index;
            pbContentTrans.anchoredPosition = new Vector2(0, pbContentTrans.anchoredPosition.y);
            Clear();
            OnScrollRectValueChange(Vector2.zero);
        }
        else if (w)
        {
            // Wrapping back uses a fixed 5000 units per second, so long queues rewind quickly.
            var l = Mathf.Abs(pbContentTrans.anchoredPosition.x - pos) / 5000f;
            // Set before the tween as well as in its callback, so a second call during the wrap
            // delay continues from index 0.
            currentCheckIndex = index;
            if (currentChordObj != null)
            {
                currentChordObj.isMove = true;
            }

            pbContentTrans.DOAnchorPosX(pos, l).SetAutoKill().SetDelay(1).OnComplete(() =>
            {
                if (currentChordObj != null)
                {
                    currentChordObj.isMove = false;
                    HideFingerBoard(currentChordObj);
                }

                SetCurrentChordObj(chordObj);
                currentCheckIndex = index;
            });
        }
        else
        {
            if (moveSpeed < 0)
            {
                // No speed given means 2000 units per second. FREEDOM presses pass 200 for a
                // slower glide.
                moveSpeed = 2000;
            }

            if (currentChordObj != null)
            {
                currentChordObj.isMove = true;
            }
            var l = Mathf.Abs(pbContentTrans.anchoredPosition.x - pos) / moveSpeed;
            pbContentTrans.DOAnchorPosX(pos, l).SetAutoKill().SetDelay(1).OnComplete(() =>
            {
                if (currentChordObj != null)
                {
                    currentChordObj.isMove = false;
                    HideFingerBoard(currentChordObj);
                }

                SetCurrentChordObj(chordObj);
                currentCheckIndex = index;
            });
        }

        return w;
    }

    // 播放节拍器
    private void PlayMetronome()
    {
        // Each quarter of a clock unit plays one click on the shared audio source: acArr[2] on the
        // whole, acArr[1] on the half, acArr[0] on the two odd quarters. The timing bar pulses on
        // the whole and the half. For example, at multiplier 1 curTime goes from 1.0 to 1.25 in
        // one second; crossing 1.25 moves floor(curTime - 0.25) from 0 to 1 and plays acArr[0].
        // StartInit sets the counters to 0 and curTime to 1, so the whole-beat click sounds on the
        // first playing frame.
        curTime += Time.deltaTime * currentMul/4f;
        if ((int)(curTime) != curT1)
        {
            CheckImgSizeDelta();
            audioSource.clip = acArr[2];
            audioSource.Play();
            curT1 = (int)(curTime);
        }

        if ((int)(curTime - 0.25f) != curT2)
        {
            audioSource.clip = acArr[0];
            audioSource.Play();
            curT2 = (int)(curTime - 0.25f);
        }

        if ((int)(curTime - 0.5f) != curT3)
        {
            audioSource.clip = acArr[1];
            audioSource.Play();
            CheckImgSizeDelta();
            curT3 = (int)(curTime - 0.5f);
        }

        if ((int)(curTime - 0.75f) != curT4)
        {
            audioSource.clip = acArr[0];
            audioSource.Play();
            curT4 = (int)(curTime - 0.75f);
        }
    }

    // 改变时间轴颜色
    private void ChangeCheckLColor(int index)
    {
        // Flashes the timing bar to the given color for 0.5 s, then back to color 0. Index 1 is
        // used for a correct chord and 2 for a missed one.
        var q = DOTween.Sequence();
        checkImg.DOComplete();
        q.Append(checkImg.DOColor(checkLightColors[index], 0.5f).SetAutoKill());
        q.Append(checkImg.DOColor(checkLightColors[0], 0.5f).SetAutoKill());
        q.Play();
    }

    // 进度条时间提示字幕变色
    private void ShowCheckResult(string st, Color cr)
    {
        // Sets the text and both gradient ends, slides the label in to -15 over 0.2 s, holds 0.5
        // s, then slides it out to -180.
        checkResultLb.text = st;
        checkResultLb.GetComponent<Gradient>().TopColor = cr;
        checkResultLb.GetComponent<Gradient>().BottomColor = cr;
        var q = DOTween.Sequence();
        q.Append(checkResultLb.rectTransform.DOAnchorPosX(-15f, 0.2f).SetAutoKill());
        q.Append(checkResultLb.rectTransform.DOAnchorPosX(-180f, 0.2f).SetAutoKill().SetDelay(0.5f));
    }

    // 节拍器变大变小
    private void CheckImgSizeDelta()
    {
        // Finishes any running pulse first, so each pulse widens from the resting 186 to 350 in
        // 0.1 s and eases back over 0.5 s.
        var q = DOTween.Sequence();
        checkImg.rectTransform.DOComplete();
        q.Append(checkImg.rectTransform
            .DOSizeDelta(new Vector2(350, checkImg.rectTransform.sizeDelta.y), 0.1f)
            .SetAutoKill());
        q.Append(checkImg.rectTransform
            .DOSizeDelta(new Vector2(186, checkImg.rectTransform.sizeDelta.y), 0.5f)
            .SetAutoKill());
        q.Play();
    }

    private void AutoMove()
    {
        // Offset is (curTime - 1) chord slots. For example, in FIXATION (slot 360) curTime 3.5
        // gives anchoredPosition.x = -900, so the viewport's left edge is at 900 in content space.
        pbContentTrans.anchoredPosition = -1f * new Vector2((curTime - 1f) * (spacing + chordWight),
            pbContentTrans.anchoredPosition.y);
        // When the current box's right edge has scrolled past the left edge, the chord is hidden
        // and the next becomes current. After the last chord currentCheckIndex passes count, the
        // index test fails, and the last chord stays current.
        if (currentChordObj.posX + currentChordObj.sizeDeltaX < pbContentTrans.anchoredPosition.x * -1 &&
            currentChordObj.index == currentCheckIndex)
        {
            HideFingerBoard(currentChordObj);
            currentCheckIndex++;
            if (currentCheckIndex < count)
            {
                currentChordObj = chordObjList[currentCheckIndex];
                SetCurrentChordObj(currentChordObj);
            }
        }
        if (currentChordObj.isCheck)
        {
            // Grading against the scroll offset s while s is before the box's midpoint: late past
            // posX + 0.2w, early before posX - 0.2w, perfect between posX and posX + 0.2w. Between
            // posX - 0.2w and posX the value is left as is. For example, w 260 and posX 720 give
            // perfect for 720 to 772 and late for 772 to 850.
            if (currentChordObj.posX + currentChordObj.sizeDeltaX * .5f >
                pbContentTrans.anchoredPosition.x * -1)
            {
                if (currentChordObj.posX + currentChordObj.sizeDeltaX * .2f <
                    pbContentTrans.anchoredPosition.x * -1) {
                    currentChordObj.checkType = 2;
                } 
                else if (currentChordObj.posX - currentChordObj.sizeDeltaX * .2f >
                         pbContentTrans.anchoredPosition.x * -1) {
                    currentChordObj.checkType = 0;
                }
                else if (currentChordObj.posX + currentChordObj.sizeDeltaX * .2f >
                         pbContentTrans.anchoredPosition.x * -1 && 
                         currentChordObj.posX < pbContentTrans.anchoredPosition.x * -1) {
                    currentChordObj.checkType = 1;
                }
            }
            else if (currentChordObj.posX + currentChordObj.sizeDeltaX * .5f <
                     pbContentTrans.anchoredPosition.x * -1)
            {
                // Past the midpoint the chord can no longer be pressed. If it is not correct,
                // every point turns to the missed color and the timing bar flashes once per point;
                // the listeners are removed either way.
                currentChordObj.isCheck = false;
                if (currentChordObj.chordPointDic != null)
                {
                    foreach (var chordPoint in currentChordObj.chordPointDic)
                    {
                        if (!currentChordObj.correct)
                        {
                            chordPoint.Key.GetComponent<Image>().color = currentPointColorArr[3];
                            ChangeCheckLColor(2);
                        }
                        
                        EventTriggerListener.Get(chordPoint.Key).onPointerDown = null;
                        EventTriggerListener.Get(chordPoint.Key).onPointerUp = null;
                    }
                }
                
                if (currentChordObj.obj != null && !currentChordObj.correct)
                {
                    Image checkImg = currentChordObj.obj.GetComponentInChildren<Image>();
                    checkImg.color = cur_SFChordColors[2];
                }
            }
        }

        // The run ends when the offset reaches the content width, that is, after the last box and
        // its trailing gap have scrolled off.
        if (pbContentTrans.anchoredPosition.x * -1 >= pbContentTrans.sizeDelta.x && isPlaying)
        {
            StopGame();
            ShowResultPanel();
        }
    }

    // 在pbScrolllRect练习中左右移动的时候被调用，将当前处于显示区域之外的按钮隐藏
    private void OnScrollRectValueChange(Vector2 vec2)
    {
        // The argument is ignored; the content position is read directly. The viewport spans
        // offsets -x to -x + realResolution.x. After the first full scan, each call shows or hides
        // at most one box at each end, chosen by the direction of movement since lastVec2. A drop
        // in x means the view is advancing toward later chords.
        vec2 = pbContentTrans.anchoredPosition;
        if (left == -1 && right == -1)
        {
            // Shows boxes from the first until one whose right edge lies past the viewport's right
            // edge, records it as right, and stops there.
            left = right = 0;
            for (int i = 0; i < chordObjList.Count; i++)
            {
                chordObjList[i].Show(pbContentTrans,cur_SFChordColors);
                if (chordObjList[i].posX + chordObjList[i].sizeDeltaX > vec2.x * -1 + realResolution.x)
                {
                    right = i;
                    lastVec2 = vec2;
                    return;
                }
            }
        }
        else
        {
            // Recovers a left bound that went below zero once the first box has scrolled out on
            // the left.
            if (left < 0)
            {
                if (chordObjList[0].posX + chordObjList[0].sizeDeltaX < vec2.x * -1)
                {
                    left++;
                }
            }

            // Recovers a right bound that went past the end once the last box is beyond the right
            // edge.
            if (right >= count)
            {
                if (chordObjList[count - 1].posX > vec2.x * -1 + realResolution.x)
                {
                    right--;
                }
            }
            
            if (left < count && left >= 0 && right < count && right >= 0)
            {
                if (lastVec2.x - vec2.x > 0) // 向右
                {
                    if (chordObjList[left].posX + chordObjList[left].sizeDeltaX < vec2.x * -1)
                    {
                        chordObjList[left].Hide(cur_SFChordColors);
                        left++;
                    }
                    if (chordObjList[right].posX < vec2.x * -1 + realResolution.x)
                    {
                        chordObjList[right].Show(pbContentTrans,cur_SFChordColors);
                        right++;
                    }
                }
                else // 向左
                {
                    if (chordObjList[left].posX + chordObjList[left].sizeDeltaX > vec2.x * -1)
                    {
                        chordObjList[left].Show(pbContentTrans,cur_SFChordColors);
                        left--;
                    }
                
                    if (chordObjList[right].posX > vec2.x * -1 + realResolution.x)
                    {
                        chordObjList[right].Hide(cur_SFChordColors);
                        right--;
                    }
                }
            }
            lastVec2 = vec2;
        }
    }
    #region 指板点击逻辑

    private void ShowFingerBoard(ChordObj obj)
    {
        // ParseChordNodeInfor must run first; it refills fretArrDict and fingerInFretNumDic, which
        // the loop below reads.
        ChordNodeInfor infor = obj.infor;
        int[,] arr = ParseChordNodeInfor(infor);
        obj.fretObjDic = new Dictionary<int, GameObject>();
        obj.chordPointDic = new Dictionary<GameObject, int>();
        obj.correspondingString = new Dictionary<GameObject, int>();
        // Resets the grading state. checkType 0 (early) stays until AutoMove sees the box reach a
        // later window.
        obj.correct = false;
        obj.isCheck = true;
        obj.checkType = 0;

        for (int i = 0; i < infor.fretArr.Length; i++)
        {
            // 有手指的必须练
            if (fretArrDict.ContainsKey(i) && fretArrDict[i] > 0)
            {
                // Only strings with a finger number above 0 get a point; the label shows that
                // finger number.
                GameObject gameObj = poolMgr.GetObj(FINGERBOARD);
                gameObj.GetComponent<Image>().color = currentPointColorArr[0];
                gameObj.GetComponentInChildren<Text>().text = arr[i, 1].ToString();
                gameObj.transform.parent = pointParent.transform;
                gameObj.transform.localScale = Vector3.one;
                gameObj.transform.localPosition = Vector3.zero;
                // 必须得要先定义int
                int j = i;
                // j is a per-iteration copy (declared above), so each handler gets its own string
                // index. A C# for-loop variable is shared by all closures made in the loop.
                gameObj.GetComponentInChildren<Text>().DOFade(1, 0.1f).SetAutoKill();
                EventTriggerListener.Get(gameObj).onPointerDown = (go, eventData) => OnPointDown(go, eventData, obj, j);
                EventTriggerListener.Get(gameObj).onPointerUp = (go, eventData) => OnPointUp(go, eventData, obj, j);
                gameObj.GetComponent<RectTransform>().DOComplete();
                int curFretNum = 0;
                if (PlatformUtil.isAndroid() || PlatformUtil.isIOS() && !PlatformUtil.isMacOS())
                {
                    curInch = ScreenResolution.originalHeight / ScreenResolution.originalDpi;
                    // 判断当前屏幕尺寸，正常手机的宽应该还有2.3英寸
                    var scaleOne = 2.3f / curInch;
                    // On tall screens the point is shrunk by the same factor used for the string
                    // band; otherwise the prefab size is kept.
                    if (scaleOne < 1)
                    {
                        gameObj.GetComponent<RectTransform>().sizeDelta = Vector2.one * 130 * scaleOne;
                    }
                }
                
                RectTransform check = gameObj.transform.Find("check").GetComponent<RectTransform>();
                // When more strings share this fret, the fret is split into equal slots ordered by
                // sorted finger number. This counts every string on that fret, including those
                // with finger 0. For example, fingers 1 and 3 on fret base + 1 with fretDis 380
                // land at 380 + 95 = 475 and 380 + 285 = 665.
                if (fingerInFretNumDic.ContainsKey(infor.fretArr[i]) && fingerInFretNumDic[infor.fretArr[i]].Count > 1)
                {
                    for (int n = 0; n < fingerInFretNumDic[infor.fretArr[i]].Count; n++)
                    {

                        if (fingerInFretNumDic[infor.fretArr[i]][n] == infor.fingerArr[i])
                        {
                            curFretNum = n + 1;
                            break;
                        }
                    }

                    check.sizeDelta = new Vector2(0, check.sizeDelta.y);
                    gameObj.GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(fretDis * (arr[i, 0] - infor.baseFret) +
                                    curFretNum * 1f / fingerInFretNumDic[infor.fretArr[i]].Count * fretDis -
                                    0.5f / fingerInFretNumDic[infor.fretArr[i]].Count * fretDis,
                            -stringVerticalLayoutGroup.padding.top - stringDisY * (i * 2) - 7.5f);
                }
                else
                {
                    // A lone point sits at 63 percent of its fret and shows a check bar 20 percent
                    // of a fret wide. For example, fret base + 1 at width 380 gives x = 619.4.
                    check.sizeDelta = new Vector2(fretDis * 0.2f, check.sizeDelta.y);
                    gameObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                        fretDis * (arr[i, 0] - infor.baseFret) + 0.63f * fretDis,
                        -stringVerticalLayoutGroup.padding.top - stringDisY * (i * 2) - 7.5f);
                }

                // Keyed by string index for plucking, by point object for pressed state (0 or 1),
                // and by point object for the string it belongs to.
                obj.fretObjDic.Add(i, gameObj);
                obj.chordPointDic.Add(gameObj, 0);
                obj.correspondingString.Add(gameObj, i);
            }
        }

        for (int i = 0; i < stringImgArr.Length; i++)
        {
            stringImgArr[i].sprite = stringSpArr[0];
        }

        touchCount = 0;
        // Strumming is allowed from now until HideFingerBoard turns it off.
        isCanPizz = true;
    }

    void PlayAuInfor(int stringNum, int fretNum)
    {
        if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar)
        {
            // Every string except the chosen one gets -1, so only that string carries a fret. The
            // parameter stringNum hides the field and is a 0-based string index.
            playAuInfor.fretArr = new[] {-1, -1, -1, -1, -1, -1};
        }
        else
        {
            playAuInfor.fretArr = new[] {-1, -1, -1, -1};
        }
        playAuInfor.fretArr[stringNum] = fretNum;
        ChordUtil.PlayChordSound(playAuInfor);
    }
    
    private void OnPizz(int fretNum)
    {
        // fretNum here is the 1-based string number from the drag handler, and index fretNum - 1
        // selects the string. Values below 1 come from drags above the top string and are ignored.
        if (fretNum < 1)
        {
            return;
        }
        // Each string sounds at most once per drag, because hasPizzList is renewed in OnPizzBegin.
        // A held point plays the chord's fret with the correct color; an unheld point plays the
        // open string with the wrong color.
        if (currentChordObj.fretObjDic.ContainsKey(fretNum - 1) && !currentChordObj.hasPizzList.Contains(fretNum - 1))
        {
            currentChordObj.hasPizzList.Add(fretNum - 1);
            var fretObj = currentChordObj.fretObjDic[fretNum - 1];
            if (fretObj != null && currentChordObj.chordPointDic[fretObj] == 1)
            {
                PlayCircleAnim(currentChordObj, fretNum - 1, currentPointColorArr[2]);
                fretObj.GetComponent<Image>().color = currentPointColorArr[2];
                stringImgArr[fretNum - 1].sprite = stringSpArr[2];
                PlayAuInfor(fretNum - 1, currentChordObj.infor.fretArr[fretNum - 1]);
            }
            else
            {
                PlayCircleAnim(currentChordObj, fretNum - 1, currentPointColorArr[3]);
                fretObj.GetComponent<Image>().color = currentPointColorArr[3];
                stringImgArr[fretNum - 1].sprite = stringSpArr[3];
                PlayAuInfor(fretNum - 1, 0);
            }
        }
        else if (!currentChordObj.hasPizzList.Contains(fretNum - 1))
        {
            // A string with no point in this chord plays open and shows the plucked sprite.
            PlayAuInfor(fretNum - 1, 0);
            stringImgArr[fretNum - 1].sprite = stringSpArr[2];
            currentChordObj.hasPizzList.Add(fretNum - 1);
        }
    }

    private void OnPizzBegin()
    {
        if (currentChordObj != null)
        {
            // A new list per drag lets every string sound again on the next strum.
            currentChordObj.hasPizzList = new List<int>();
        }
    }

    private void OnPizzEnd()
    {
    }

    private void PlayCircleAnim(ChordObj objClass,int fretNum,Color32 color)
    {
        // Three rings start at the point and are drawn behind the points. Each grows to 8x and
        // fades over durationtime: c3 at once, c2 after one third, c1 after two thirds. The effect
        // lasts 5/3 of durationtime, and c1 finishes last, so its callback returns the object to
        // the pool. The callbacks reset scale and alpha so a pooled instance starts clean.
        if (objClass.fretObjDic.ContainsKey(fretNum))
        {
            var circleObj = poolMgr.GetObj(CIRCLEFADE);
            RectTransform circleFade = circleObj.GetComponent<RectTransform>();
            circleFade.parent = pointParent;
            circleFade.SetAsFirstSibling();
            circleFade.localScale = Vector3.one;
            circleFade.localPosition = Vector3.zero;
            circleFade.anchoredPosition = objClass.fretObjDic[fretNum].GetComponent<RectTransform>().anchoredPosition;
            var c1 = circleFade.Find("c1").GetComponent<Image>();
            c1.color = color;
            var c2 = circleFade.Find("c2").GetComponent<Image>();
            c2.color = color;
            var c3 = circleFade.Find("c3").GetComponent<Image>();
            c3.color = color;
            c1.transform.DOScale(Vector3.one * 8f, (float) (durationtime)).SetEase(Ease.Linear)
                .SetDelay((float)(durationtime / 3 * 2)).OnComplete(() =>
                {
                    c1.transform.localScale = Vector3.one;
                    poolMgr.PushObj(CIRCLEFADE, circleObj);
                });
            c2.transform.DOScale(Vector3.one * 8f, (float) (durationtime)).SetEase(Ease.Linear)
                .SetDelay((float) (durationtime / 3)).OnKill(() =>
                {
                    c2.transform.localScale = Vector3.one;
                });
            c3.transform.DOScale(Vector3.one * 8f, (float) (durationtime)).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    c3.transform.localScale = Vector3.one;
                });
            c1.DOFade(0, (float)(durationtime)).SetEase(Ease.Linear).SetDelay((float)(durationtime/3*2))
                .OnComplete(() =>
                {
                    c1.color = new Color(c1.color.r, c1.color.g, c1.color.b, 1f);
                });
            c2.DOFade(0, (float)(durationtime)).SetEase(Ease.Linear).SetDelay((float)durationtime/3)
                .OnComplete(() =>
                {
                    c2.color = new Color(c2.color.r, c2.color.g, c2.color.b, 1f);
                });
            c3.DOFade(0, (float)(durationtime)).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    c3.color = new Color(c3.color.r, c3.color.g, c3.color.b, 1f);
                });
        }
    }

    private void OnPointDown(GameObject go, PointerEventData eventData, ChordObj objclass, int fretNum)
    {
        // In FIXATION, presses count only while the game is playing, not during the countdown or
        // while paused.
        if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION && !isPlaying)
        {
            return;
        }

        touchCount++;
        go.GetComponent<Image>().color = currentPointColorArr[1];
        stringImgArr[fretNum].sprite = stringSpArr[2];
        if (objclass.chordPointDic != null && objclass.chordPointDic.ContainsKey(go))
        {
            objclass.chordPointDic[go] = 1;
        }
        // Marks this point held, then asks the chord whether all of its points are now correct.
        bool b = objclass.CheckCorrect();
        if (b)
        {
            ChangeCheckLColor(1);
            Image checkImg = objclass.obj.GetComponentInChildren<Image>();
            checkImg.color = cur_SFChordColors[1];
            // Success flash: fades in to half opacity over 0.5 s, holds 0.7 s, fades out over 0.5
            // s, then deactivates. A previous flash is completed first.
            uk_rightBg.gameObject.SetActive(true);
            uk_rightBg.color = new Color32(255, 255, 255, 0);
            uk_rightBg.DOComplete();
            if (ukRque != null)
            {
                ukRque.Complete();
                ukRque = DOTween.Sequence();
            }
            ukRque.Append(uk_rightBg.DOFade(0.5f, 0.5f));
            ukRque.Append(uk_rightBg.DOFade(0f, 0.5f).SetDelay(0.7f).OnComplete(() =>
            {
                uk_rightBg.gameObject.SetActive(false);
            }));
            ukRque.Play();
            if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
            {
                // checkType was set by AutoMove from the box's position at the moment of the
                // press.
                if (objclass.checkType == 0)
                {
                    ShowCheckResult("early", checkResultColors[0]);
                }
                else if (objclass.checkType == 1)
                {
                    ShowCheckResult("perfect", checkResultColors[1]);
                }
                else
                {
                    ShowCheckResult("later", checkResultColors[2]);
                }
            }

            if (objclass.chordPointDic != null)
            {
                foreach (var chordPoint in objclass.chordPointDic)
                {
                    chordPoint.Key.GetComponent<Image>().color = currentPointColorArr[2];
                    stringImgArr[objclass.correspondingString[chordPoint.Key]].sprite = stringSpArr[1];
                    if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
                    {
                        // In FIXATION the chord is graded once; removing the listeners stops
                        // further presses changing it.
                        EventTriggerListener.Get(chordPoint.Key).onPointerDown = null;
                        EventTriggerListener.Get(chordPoint.Key).onPointerUp = null;
                    }
                }
            }

            // In FREEDOM a correct chord glides to the next one at 200 units per second after the
            // usual one-second delay. isMove stops a second press from queuing another move.
            if (!objclass.isMove && UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FREEDOM)
            {
                MoveNextChord(-1,false,200f);
            }
        }
    }

    private void OnPointUp(GameObject go, PointerEventData eventData, ChordObj objclass, int fretNum)
    {
        if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION && !isPlaying)
        {
            return;
        }
        // The chord's correct flag decides the look on release. A solved chord keeps its correct
        // colors; otherwise this point returns to idle, and everything resets once no finger is
        // down.
        touchCount--;
        if (objclass.chordPointDic != null && objclass.chordPointDic.ContainsKey(go))
        {
            objclass.chordPointDic[go] = 0;
        }
        if (objclass.correct)
        {
            stringImgArr[fretNum].sprite = stringSpArr[2];
            go.GetComponent<Image>().color = currentPointColorArr[2];
        }
        else
        {
            stringImgArr[fretNum].sprite = stringSpArr[0];
            go.GetComponent<Image>().color = currentPointColorArr[0];

            if (touchCount <= 0)
            {
                foreach (var chordPoint in objclass.chordPointDic)
                {
                    chordPoint.Key.GetComponent<Image>().color = currentPointColorArr[0];
                    stringImgArr[objclass.correspondingString[chordPoint.Key]].sprite = stringSpArr[0];
                }
            }
        }
    }

    void HideFingerBoard(ChordObj obj,bool hideOnly = false)
    {
        // Stops strumming at once, so drags between chords sound nothing.
        isCanPizz = false;
        if (obj.obj != null)
        {
            obj.obj.GetComponentInChildren<Image>().color = cur_SFChordColors[0];
        }
        // A null dictionary means the points are already hidden, so a second call does nothing.
        if (obj.chordPointDic == null)
        {
            return;
        }
        foreach (var chordPoint in obj.chordPointDic)
        {
            Image img = chordPoint.Key.GetComponent<Image>();
            // Points still not held on an unsolved chord turn to the missed color before fading,
            // unless hideOnly is set.
            if (chordPoint.Value == 0 && !hideOnly && !obj.correct)
            {
                img.color = currentPointColorArr[3];
            }

            EventTriggerListener.Get(chordPoint.Key).onPointerDown = null;
            EventTriggerListener.Get(chordPoint.Key).onPointerUp = null;
            chordPoint.Key.GetComponentInChildren<Text>().DOFade(0, 0.5f).SetAutoKill();
            // After the 0.5 s fade, full alpha is restored before the point goes back to the pool,
            // so a reused point is visible again.
            img.DOFade(0, 0.5f).SetAutoKill().OnComplete(() =>
            {
                Color32 newColor = img.color;
                newColor.a = 255;
                img.color = newColor;
                poolMgr.PushObj(FINGERBOARD, chordPoint.Key);
            });
        }

        // Marks the chord as having no live points for later checks in AutoMove, OnPointDown and
        // OnPointUp.
        obj.chordPointDic = null;
    }

    private Dictionary<int, List<int>> fingerInFretNumDic;
    private Dictionary<int, int> fretArrDict;

    int[,] ParseChordNodeInfor(ChordNodeInfor infor)
    {
        // Returns a 6-by-2 array of fret and finger per string, enough for both instruments.
        // fretArrDict maps each string with a finger above 0 to 1. fingerInFretNumDic maps each
        // fret value to the sorted finger numbers of all strings on it. For example, frets
        // {0,2,2,1,0,0} with fingers {0,2,3,1,0,0} give {0:[0,0,0], 2:[2,3], 1:[1]} and strings 1,
        // 2 and 3 in fretArrDict.
        fingerInFretNumDic = new Dictionary<int, List<int>>();
        fretArrDict = new Dictionary<int, int>();
        int[,] arr = new int[6, 2];

        for (int i = 0; i < infor.fretArr.Length; i++)
        {
            arr[i, 0] = infor.fretArr[i];
            arr[i, 1] = infor.fingerArr[i];

            if (infor.fingerArr[i] > 0)
            {
                if (fretArrDict.ContainsKey(i))
                {
                    fretArrDict[i]++;
                }
                else
                {
                    fretArrDict.Add(i, 1);
                }
            }

            if (fingerInFretNumDic.ContainsKey(infor.fretArr[i]))
            {
                fingerInFretNumDic[infor.fretArr[i]].Add(infor.fingerArr[i]);
                // Only lists that gain a second entry are sorted, which keeps every list in
                // ascending order.
                fingerInFretNumDic[infor.fretArr[i]].Sort();
            }
            else
            {
                fingerInFretNumDic.Add(infor.fretArr[i], new List<int>());
                fingerInFretNumDic[infor.fretArr[i]].Add(infor.fingerArr[i]);
            }
        }

        return arr;
    }

    #endregion

    void StartInit()
    {
        isCanPizz = false;
        StopGame();
        // Both bounds at -1 means nothing has been laid out yet, so there is nothing to hide or
        // reset.
        if (left < 0 && right < 0)
        {
            return;
        }
        // Clamps the shown range into the list before hiding each visible box.
        if (left < 0)
        {
            left = 0;
        }

        if (right >= count)
        {
            right = count - 1;
        }
        for (int i = left; i < right+1; i++)
        {
            chordObjList[i].Hide(cur_SFChordColors);
        }
        // Culls again from the content position at this moment, before MoveNextChord moves it.
        left = right = -1;
        OnScrollRectValueChange(Vector2.zero);
        for (int i = 0; i < chordObjList.Count; i++)
        {
            chordObjList[i].score = 0;
            chordObjList[i].correct = false;
        }

        // FIXATION restarts the clock at 1 and all click counters at 0, then jumps straight to
        // chord 0. FREEDOM tweens back to chord 0.
        if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
        {
            curTime = 1;
            curT1 = 0;
            curT2 = 0;
            curT3 = 0;
            curT4 = 0;
            curT5 = 0;
            MoveNextChord(0,true); // 清除残留
        }
        else
        {
            MoveNextChord(0);
        }
    }

    private void InitEvent()
    {
        ClickListener.Get(setBtn.gameObject).onClick = go =>
        {
            UnitySingleton<AudioManager>.Instance.PlayOpenSound();
            SetBtnClick();
        };
        // value + 0.5, so slider values 0.5 and 1 give multipliers 1 and 1.5. The clock step is
        // currentMul / 4, so 1.5 shortens each chord slot from 4 s to about 2.7 s.
        speedSlider.onValueChanged.AddListener((f) => { currentMul = 1.5f + (f - 1); });

        ClickListener.Get(quitImg.gameObject).onClick = a =>
        {
            UnitySingleton<AISceneManager>.Instance.BackScene();
        };

        ClickListener.Get(againImg.gameObject).onClick = a =>
        {
            UnitySingleton<AudioManager>.Instance.PlayOpenSound();
            StartInit();
        };
        
        EventTriggerListener.Get(gameArrowImg).onDrag = (go, eventData) =>
        {
            // Turns the pointer height into a 1-based string number counted from the top. For
            // example, six strings, stringDisY 45, bottom padding 0: y = 200 gives (200 - 120 -
            // 45) / 90 = 0.39, truncated to 0, which is string 6; y = 300 gives 1.5, which is
            // string 5. Heights near the top give 0 or less, which OnPizz ignores.
            if (eventData.position.y > 120 + stringVerticalLayoutGroup.padding.bottom && isCanPizz)
            {
                int curT5 = stringNum - (int) ((eventData.position.y - 120 - stringDisY - stringVerticalLayoutGroup.padding.bottom) / stringDisY / 2f);
                OnPizz(curT5);
            }
        };

        EventTriggerListener.Get(gameArrowImg).onBeginDrag = (go, eventData) =>
        {
            OnPizzBegin();
        };

        EventTriggerListener.Get(gameArrowImg).onEndDrag = (go, eventData) =>
        {
            OnPizzEnd();
        };
        
        pbScrollRect.onValueChanged.AddListener(OnScrollRectValueChange);

        // Three cases: a running countdown is cancelled, a running game is stopped, and an idle
        // game starts the countdown.
        ClickListener.Get(playBtn.gameObject).onClick = a =>
        {
            UnitySingleton<AudioManager>.Instance.PlayOpenSound();
            if (startCorou != null)
            {
                playBtn.sprite = playSp;
                StopCoroutine(startCorou);
                startCorou = null;
                cutTimeLb.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                if (isPlaying)
                {
                    StopGame();
                    cutTimeLb.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    startCorou = StartCoroutine(BeginGameCutTime());
                    playBtn.sprite = stopSp;
                }
            }
        };
    }

    private IEnumerator BeginGameCutTime()
    {
        // The label shows 3, 2 and 1 for one second each. It is hidden in the same frame it
        // reaches 0, then play begins.
        int total = 3;
        cutTimeLb.text = total.ToString();
        cutTimeLb.transform.parent.gameObject.SetActive(true);
        while (total >= 1)
        {
            yield return new WaitForSeconds(1);
            total--;
            cutTimeLb.text = total.ToString();
        }
        cutTimeLb.transform.parent.gameObject.SetActive(false);
        startCorou = null;
        PlayGame();
        // If settings were opened during the countdown, SetBtnClick closes them because play has
        // now started.
        if (isShowSet)
        {
            SetBtnClick();
        }
    }

    void SetBtnClick()
    {
        // Opening settings always pauses the game, and in FIXATION it also brings up the speed
        // panel. Closing does not resume play.
        if (!isShowSet)
        {
            StopGame();
            ShowSetPanel();
            if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
            {
                ShowSetSpeedPanel();
            }
        }
        else
        {
            HideSetPanel();
            if (UnitySingleton<SimulateFingerboardData>.Instance.currentType == SimulateFingerboardType.FIXATION)
            {
                HideSetSpeedPanel();
            }
        }
    }

    void HideSetPanel()
    {
        stBgImgTrans.DOComplete();
        stBgImgTrans.DOAnchorPosY(-320, 0.5f).SetAutoKill();
        isShowSet = false;
    }

    void ShowSetPanel()
    {
        stBgImgTrans.DOComplete();
        stBgImgTrans.DOAnchorPosY(-35, 0.5f).SetAutoKill();
        isShowSet = true;
    }

    void HideSetSpeedPanel(bool likeyincang = false)
    {
        // True snaps the panel into place and deactivates it at once, as Start needs. Otherwise it
        // slides up and deactivates when the slide ends.
        if (likeyincang)
        {
            spBgImgTrans.anchoredPosition = new Vector2(0, 40);
            speedcontrolPanelObj.SetActive(false);
        }
        else
        {
            spBgImgTrans.DOComplete();
            spBgImgTrans.DOAnchorPosY(40, 0.5f).SetAutoKill().OnComplete(() =>
            {
                speedcontrolPanelObj.SetActive(false);
            });
        }

        isShowSpeed = false;
    }

    void ShowSetSpeedPanel()
    {
        spBgImgTrans.DOComplete();
        // Activated before the slide so the tween plays on a visible object.
        speedcontrolPanelObj.SetActive(true);
        spBgImgTrans.DOAnchorPosY(-40, 0.5f).SetAutoKill();
        isShowSpeed = true;
    }

    public void StopGame()
    {
        playBtn.sprite = playSp;
        // Only the flag and button sprite change; curTime is kept, so play resumes where it
        // stopped.
        isPlaying = false;
    }

    public void PlayGame()
    {
        playBtn.sprite = stopSp;
        isPlaying = true;
    }

    Sprite GetResourcesSprite(string path)
    {
        // Loads from Resources under rootPath. Resources.Load gives null when no sprite exists at
        // that path.
        return Resources.Load<Sprite>(rootPath + path);
    }

    private void ShowResultPanel()
    {
        ResultInit();
        // Registers StartInit as the retry action for the result panel.
        UnitySingleton<SimulateFingerboardData>.Instance.onAgainClick = () =>
        {
            StartInit();
        };
        resultPanel.gameObject.SetActive(true);
        resultPanel.Show();
    }

    private void ResultInit()
    {
        UnitySingleton<SimulateFingerboardData>.Instance.resultDicList = new List<ResultST>(); 
        // This local count sums chord scores; this.count below is the number of chords.
        float count = 0;
        Dictionary<string, List<ChordObj>> chordPairDic = new Dictionary<string, List<ChordObj>>();
        foreach (var chordObj in chordObjList)
        {
            if (!chordPairDic.ContainsKey(chordObj.infor.name))
            {
                chordPairDic.Add(chordObj.infor.name, new List<ChordObj>());
            }
            chordPairDic[chordObj.infor.name].Add(chordObj);
            count += chordObj.score;
        }
        // For each chord name, the share of its boxes that were solved. For example, three C boxes
        // with two solved give 0.667.
        foreach (var chordPairObj in chordPairDic)
        {
            var total = chordPairObj.Value.Count;
            var current = 0;
            foreach (var chordObj in chordPairObj.Value)
            {
                if (chordObj.correct) current++;
            }
            UnitySingleton<SimulateFingerboardData>.Instance.resultDicList.Add(
                new ResultST(chordPairObj.Key, (float)current/(float)total));
        }

        // Average score as a share of 60 per chord. For example, 6 chords totalling 300 give 300 /
        // 360 = 0.83, which is level 3; level 0 is best and level 8 is below half.
        float c = count / (60 * this.count); // 60分 * 和弦数
        if (c >= 0.95f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 0;
        }
        else if (c >= 0.9f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 1;
        }
        else if (c >= 0.85f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 2;
        }
        else if (c >= 0.8f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 3;
        }
        else if (c >= 0.75f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 4;
        }
        else if (c >= 0.7f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 5;
        }
        else if (c >= 0.6f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 6;
        }
        else if (c >= 0.5f)
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 7;
        }
        else
        {
            UnitySingleton<SimulateFingerboardData>.Instance.resultLevel = 8;
        }

        UnitySingleton<SimulateFingerboardData>.Instance.resultScores = count;
    }
}
