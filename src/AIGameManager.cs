/*
 * Runs a scrolling guitar play-along in Unity. It loads a parsed score into musicScoreRender,
 * draws one line per string, and moves a strip of pooled beat objects leftwards by a displacement
 * that grows at a constant pixels-per-second speed. Each Update spawns beats and chord diagrams
 * just ahead of the right edge and recycles those well past the left. When the next beat reaches
 * the collision point, it sends an AudioProcess recognition event and lights the guitar over BLE.
 * Results come back through the static audioCallBack, which reaches this instance through
 * panelManager to update GameScore and recolour the beat. Background audio is seeked from
 * curPlayTime, which is worked out from the beat under the cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using RALVEBEXParse;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
using AudioProcess;
using AOT;
using System;
using FrameConfigDefine;
using GameScore;
using BITParse;

/// <summary>
/// Scene controller for one play-along session. Start stores it in the static panelManager, so the
/// last instance to run Start receives every recognition callback. Every layout step reads
/// musicScoreRender and renderInfor, so initData must have loaded a score before initUI runs.
/// </summary>
public class AIGameManager : MonoBehaviour
{
    /// <summary>
    /// When true, beats skip recognition and are reported straight away as status 5, which scores
    /// 60 and shows tip sprite 0.
    /// </summary>
    public bool isTeacherPlayMode = false;

    /// <summary>
    /// Latest score received from GameScoreClass. It is handed to onAIGameOverEvent at the end, and
    /// Restart zeroes its total.
    /// </summary>
    private GameScore.GameScore _curGameScore;

    /// <summary>
    /// Maps a beat index to its on-screen beat object. It holds only beats between creation
    /// (CreateBeat or Update) and RecycleBeatObj, so changeBeatNode ignores results for beats that
    /// are no longer present.
    /// </summary>
    public Dictionary<int, GameObject> beatDic = new Dictionary<int, GameObject>();

    /// <summary>
    /// Maps a beat index to its shade objects: one per note, or a single one for stroke or arpeggio
    /// beats. CreateNote reads these to place the shades, so CreateNoteShade must fill the entry
    /// first.
    /// </summary>
    public Dictionary<int, List<GameObject>> noteShadeDic = new Dictionary<int, List<GameObject>>();

    /// <summary>
    /// Maps a beat index to the hit-feedback image made for the beat's first note. ShowTips
    /// animates it and RecycleBeatObj drops the entry.
    /// </summary>
    private Dictionary<int, GameObject> textEffectDic = new Dictionary<int, GameObject>();

    private Dictionary<int, GameObject> lyricsDic = new Dictionary<int, GameObject>();

    /// <summary>
    /// Maps a beat index to the fret badges drawn on a stroke beat whose frets match the current
    /// chord. They are returned to the "fret" pool when the beat is recycled.
    /// </summary>
    private Dictionary<int, List<GameObject>> StrokeOrArrpeggioDic = new Dictionary<int, List<GameObject>>();

    /// <summary>
    /// Keyed by position in chordRenderArr (createChoreIndex), not by chordRenderIndex. Holds chord
    /// diagrams until RecycleBeatObj returns them to the "chore" pool.
    /// </summary>
    private Dictionary<int, GameObject> choreDic = new Dictionary<int, GameObject>();

    /// <summary>
    /// Open and muted markers per chord, keyed by createChoreXOIndex. Each list has one slot per
    /// drawn string, with null where the fret is neither 0 nor -1, so slot j always matches string
    /// j.
    /// </summary>
    private Dictionary<int, List<GameObject>> choreXODic = new Dictionary<int, List<GameObject>>();

    /// <summary>
    /// Finger or fret number images per chord, keyed by the chord's position in chordRenderArr;
    /// only chords with fretArr get an entry.
    /// </summary>
    private Dictionary<int, List<GameObject>> fingerNumDic = new Dictionary<int, List<GameObject>>();

    // beatIndex -> (colors)
    private Dictionary<int, List<int>> noteColorIDDic = new Dictionary<int, List<int>>();

    /// <summary>
    /// Container of all beat objects. Update moves it left so the whole score scrolls as one, and
    /// initUI sizes it to the track's total width.
    /// </summary>
    private GameObject beatParent;

    /// <summary>
    /// Found by path and hidden at start; nothing else in this class shows it again.
    /// </summary>
    private GameObject EffectBGObj;

    private GameObject textObj;

    /// <summary>
    /// 音符的宽度和高度信息
    /// </summary>
    private RALVEBEXParse.RenderInfor renderInfor;

    /// <summary>
    /// 销毁的小节的索引
    /// </summary>
    private int recycleIndex = 0;

    private int recycleLycirsIndex = 0;

    /// <summary>
    /// 创建的小节的索引
    /// </summary>
    private int createIndex = 0;

    //谱面的位移
    public float displacement = 0;

    //谱面的速度
    private float speed;

    //创建音符和销毁音符的开始点
    private GameObject leftPoint;

    /// <summary>
    /// Its world x plus a margin (1000 for beats, 1100 for chords) is the spawn horizon, compared
    /// against a beat's offset minus displacement.
    /// </summary>
    private GameObject rightPoint;

    //碰撞点
    private GameObject collisionPoint;

    //碰撞Index
    private int collisionIndex = 0;

    /// <summary>
    /// Local x of beatParent's origin when displacement is 0, so a beat at offset o is drawn at o -
    /// displacement + 400. The cursor is placed 60 to the left of this.
    /// </summary>
    private float collisionPointX = 400;

    /// <summary>
    /// Hit-feedback sprites chosen through ShowTips: index 1 for statuses 1 and 2, index 2 for
    /// statuses 3 and 4, and index 0 for status 5.
    /// </summary>
    public Sprite[] sprites;

    /// <summary>
    /// Digit sprites indexed by fret value. ShowFret uses the fret itself for frets below 10, and
    /// fret - 10 for the second digit of frets 10 and above.
    /// </summary>
    public Sprite[] fretSprite;

    /// <summary>
    /// Arrow body sprites for stroke beats: index 0 when upStroke or downStroke is positive, index
    /// 1 for the later branches in StrokeOrArrpeggioArrow.
    /// </summary>
    public Sprite[] strokeOrArrpeggioBodySprite;

    /// <summary>
    /// Chord diagram markers: index 0 for an open string (fret 0) and index 1 for a muted string
    /// (fret -1).
    /// </summary>
    public Sprite[] XOSprite;

    /// <summary>
    /// Number sprites on chord diagrams. They are indexed either by finger number minus 1 or by a
    /// fret relative to the chord's first fret entry.
    /// </summary>
    public Sprite[] fretNumSprite;

    /// <summary>
    /// Scratch reference to the fret badge most recently taken from the pool in
    /// StrokeOrArrpeggioArrow.
    /// </summary>
    private GameObject fretObj;

    /// <summary>
    /// Seconds left in the start countdown. Timer counts it 3, 2, 1 and sets it back to 3 when play
    /// begins; Pause does the same when it cancels a countdown.
    /// </summary>
    private int curTime = 3;
    private float cursorYvalue;

    /// <summary>
    /// Despite the name, this is the y coordinate of the first string; string k sits at xValue - k
    /// * spaceHeight. initUI sets it to (stringNum - 1) * spaceHeight / 2. With 6 strings and
    /// spaceHeight 50 it is 125, so the strings fall at 125, 75, 25, -25, -75 and -125, centred on
    /// 0.
    /// </summary>
    public float xValue = 0;
    //轨道即创建谱面的画线
    private GameObject LineParent;

    private GameObject cursorObj;

    private GameObject buttonParent;

    private GameObject lyricsParent;

    private GameObject choreParent;

    private int trackIndex = 0;

    private int CreatelyricsIndex;

    /// <summary>
    /// chordRenderIndex of the chord most recently created by CreateChore.
    /// ShowStrokeOrArrpeggioFret uses it as an index into chordRenderArr to decide whether a stroke
    /// beat plays that chord.
    /// </summary>
    private int choreIndex = 0;
    /// <summary>
    /// 创建和弦的索引
    /// </summary>
    private int createChoreIndex = 0;

    /// <summary>
    /// 销毁和弦的索引
    /// </summary>
    private int recycleChoreIndex = 0;

    /// <summary>
    /// createChoreXOIndex and recycleChoreXOIndex advance once per chord even when a chord has no
    /// fretArr, so they stay equal to createChoreIndex and recycleChoreIndex.
    /// </summary>
    private int createChoreXOIndex = 0;

    private int recycleChoreXOIndex = 0;


    private bool enableAudioProcess = true;

    private bool enableBackAudioPlay = true;

    /// <summary>
    /// 是否运动
    /// </summary>
    private bool isRun;

    /// <summary>
    /// Countdown panel created from a prefab. Its ShowTime child displays curTime.
    /// </summary>
    private GameObject showTime;

    /// <summary>
    /// 1 while the countdown runs and 0 otherwise. Play sets it and Timer clears it when the
    /// countdown ends.
    /// </summary>
    private int isTimer = 0;

    /// <summary>
    /// Seconds gathered towards the next countdown step. It is reset to 0 at each step, which drops
    /// any fraction past one second.
    /// </summary>
    private float currentTime;

    /// <summary>
    /// Parsed score. Every layout and timing step reads trackRenderArr[trackIndex] from it.
    /// </summary>
    private MusicScoreRender musicScoreRender;

    /// <summary>
    /// Playback rate. _playBG only starts background audio when this is exactly 1.
    /// </summary>
    private float speedValue = 1.0f;

    /// <summary>
    /// Pixels per second of each beat (beatWidth / beatTime). UpdateCurTime uses it to turn
    /// scrolled pixels back into score time.
    /// </summary>
    private float[] beatSpeedArr;

    public delegate void GameScoreEvent(GameScore.GameScore gameScore);
    /// <summary>
    /// Raised by OnGameScoreUpdate on every score change. It is invoked without a null check, so a
    /// subscriber must be attached before the first recognition result arrives.
    /// </summary>
    public GameScoreEvent onGameScoreChanged; //通知UI更新AIGame分数
    /// <summary>
    /// Raised from Update when scrolling has carried the last beat past the end margin, with the
    /// latest score.
    /// </summary>
    public GameScoreEvent onAIGameOverEvent;  //AIGame结束
    
    /// <summary>
    /// Invoked when the countdown reaches zero, with the fixed arguments (null, 1f, 1, 1f, 1), just
    /// before background audio starts.
    /// </summary>
    public BIT.onPlayCallBack playAfterCountdownCallback;

    /// <summary>
    /// Chord block backgrounds. CreateNote picks index chordStatus / 100 - 1 when that is 0 or 1,
    /// and index 0 otherwise.
    /// </summary>
    Color[] colorArr = {
                        new Color(38f/255, 93f/255, 1f),
                        new Color(0, 168f/255, 1f)
                        };

    /// <summary>
    /// Five note colours, indexed by the finger number from fingerArr or by a random value from 0
    /// to 4. Finger values used here must therefore be 1 to 4.
    /// </summary>
    Color[] fingerColorArr = {  new Color(73f/255, 220f/255, 234f/255),
                                new Color(238f/255, 47f/255, 213f/255),
                                new Color(133f/255, 80f/255, 213f/255),
                                new Color(249f/255, 97f/255, 121f/255),
                                new Color(255f/255, 38f/255, 121f/255)
                              };

    private GameObject soundholeObj;

    /// <summary>
    /// One event struct reused for every beat; _dispatchGameBeatRender overwrites its fields before
    /// each dispatch.
    /// </summary>
    private AudioProcess.AudioEvent audioEvent = default(AudioProcess.AudioEvent);

    /// <summary>
    /// Static handle to the instance, so that the static native callback audioCallBack can reach
    /// instance state. It is set in Start.
    /// </summary>
    private static AIGameManager panelManager;

    private bool isMetronomeOn;

    /// <summary>
    /// True only after addAudioTrackName found the background file on disk. It gates every play,
    /// stop and seek of background audio.
    /// </summary>
    private bool hasBackAudioFile = false; // 背景音乐

    /// <summary>
    /// Set when play begins before the score's head time. _skipBgAudioTime then starts the tracks
    /// once curPlayTime reaches that time.
    /// </summary>
    private bool needSkipBgAudio = false;

    /// <summary>
    /// Set by ShowStrokeOrArrpeggioFret when a stroke beat's frets equal the current chord's frets.
    /// StrokeOrArrpeggioArrow clears it after drawing the fret badges.
    /// </summary>
    private bool isChore;

    /// <summary>
    /// Score time in seconds at the current displacement. UpdateCurTime recomputes it each frame
    /// and Restart resets it to 0.
    /// </summary>
    private float curPlayTime;

    /// <summary>
    /// Time from the score start to the point where the background track begins. It is subtracted
    /// from curPlayTime before the track is seeked.
    /// </summary>
    private float ralvebexHeadTime;

    /// <summary>
    /// Marks the first beat sent with sfft data so that its event carries sfft_isFirst = 1. Restart
    /// never resets it.
    /// </summary>
    private bool _isFirst = true;

    private bool enableMIDIPlay;

    /// <summary>
    /// Light state for the upcoming beat, kept one beat ahead of play.
    /// _findAndTurnOnNextBeatToFlash fills these when a beat becomes next, and
    /// _turnOnBeatRenderLight reads them when that beat is hit. _nextChordData holds a chord's
    /// frets per string.
    /// </summary>
    private sbyte[] _nextChordData;

    private int _nextChordIndex;

    private int _nextChordMeasureIndex;

    /// <summary>
    /// Pairs of (string number from 1, fret) for the next beat's notes that differ from the stored
    /// chord, or null.
    /// </summary>
    private int[] _nextSoundArr;

    /// <summary>
    /// Whether the previous sfft event had endpoint detection on. It is part of the rule that turns
    /// detection off for fast repeated strokes.
    /// </summary>
    private bool _lastDetect;

    

    /// <summary>
    /// Sets up scene references and builds the view. initUI reads musicScoreRender, so initData
    /// must already have run. If initData runs after Start instead, it builds the view itself,
    /// because beatParent is set by then.
    /// </summary>
    private void Start()
    {
        Application.targetFrameRate = 60;
        // Registered first, because audioCallBack and dealAudioCallBack go through this static
        // reference.
        panelManager = this;
        BLEHelper.instance.TurnOffAllLight();
        initGameScore();
        AccessGameObject();
        initUI();
    }
    /// <summary>
    /// Finds scene objects by exact name or path, so renaming any of them in the scene breaks this
    /// lookup. It also creates the countdown and the cursor from Resources prefabs.
    /// </summary>
    private void AccessGameObject()
    {
        beatParent = GameObject.Find("BeatParent");
        leftPoint = GameObject.Find("LeftPoint");
        rightPoint = GameObject.Find("RightPoint");
        collisionPoint = GameObject.Find("CollisionPoint");
        EffectBGObj = GameObject.Find("EffectParent/EffectBGImage");
        textObj = GameObject.Find("EffectParent/TextImage");
        buttonParent = GameObject.Find("ButtonParent");
        lyricsParent = GameObject.Find("LyricsParent");
        choreParent = GameObject.Find("ChoreParent");
        soundholeObj = GameObject.Find("SoundHole");
        // The soundhole's height is the panel height and its width is a fixed multiple of that
        // height. (int)(72 * 3.25 / 2) is 117, and 117 / 2 is integer division giving 58, before
        // the float factors apply.
        soundholeObj.GetComponent<RectTransform>().sizeDelta = new Vector2(((int)(72 * 3.25 / 2)) / 2 * 2.25f / 1.6f / 1.536475942f * GetComponent<RectTransform>().rect.height, GetComponent<RectTransform>().rect.height);


        showTime = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/ShowTimeBG"));
        showTime.transform.SetParent(this.transform);
        // Centred vertically at x 667, and hidden until Play or Restart shows it.
        showTime.transform.localPosition = new Vector3(667, GetComponent<RectTransform>().rect.height / 2, 0);
        showTime.transform.localScale = Vector3.one;
        showTime.transform.localRotation = Quaternion.identity;
        showTime.SetActive(false);

        cursorObj = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/CursorImage"));
        cursorObj.transform.SetParent(this.transform);
        cursorObj.transform.localScale = Vector3.one;
        cursorObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // Placed 60 units left of collisionPointX at cursorYvalue, and stretched to the panel
        // height.
        cursorObj.transform.localPosition = new Vector3(collisionPointX - 60, cursorYvalue, 0);
        cursorObj.GetComponent<RectTransform>().sizeDelta = new Vector2(77, GetComponent<RectTransform>().rect.height);

        EffectBGObj.SetActive(false);
    }

    /// <summary>
    /// Order matters here. The score must be parsed first, because the head time, the background
    /// track (which needs totalTime) and the UI are all derived from it. The native audio engine is
    /// set up and recognition enabled before any beat can be dispatched.
    /// </summary>
    public void initData(string ralvebexPath, string bgMusicPth)
    {
        AnalysisData(ralvebexPath);
        // The head time feeds _playBG and _skipBgAudioTime, which align background audio with
        // score time.
        ralvebexHeadTime = RALVEBEXParse.RALVEBEXParse.getHeadMeasureTime(musicScoreRender, 1);
        audioEvent = default(AudioProcess.AudioEvent);
        initAudioWarp();
        startAudioProcess();
        // Runs after startAudioProcess and sets the play type and ES flag again, now that it is
        // known whether the file exists.
        addAudioTrackName(bgMusicPth);

        // beatParent is only set after Start has run AccessGameObject; before that, Start builds
        // the UI itself.
        if (beatParent != null)
        {
            initUI();
        }

        GameScore.GameScoreClass.OnGameScoreUpdate = OnGameScoreUpdate;
    }

    /// <summary>
    /// Lays out the track for the loaded score. It sizes beatParent, derives the speed and string
    /// positions, clears every per-beat map, draws the string lines and creates the first beats. It
    /// then calls Restart, which tears those beats down and recreates them from beat 0.
    /// noteColorIDDic is cleared here but not in Restart, so the random colours chosen by the first
    /// CreateBeat survive the rebuild.
    /// </summary>
    private void initUI()
    {
        beatParent.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].totalWidth, GetComponent<RectTransform>().rect.height); ;
        // Constant scroll speed in pixels per second, so displacement covers the whole track width
        // in totalTime seconds. For example, a 6000-pixel track lasting 120 seconds gives 50.
        speed = musicScoreRender.trackRenderArr[trackIndex].totalWidth / musicScoreRender.totalTime;
        // The panel height cancels out, leaving (stringNum - 1) * spaceHeight / 2: the y of the
        // first string that centres all strings on 0.
        xValue = GetComponent<RectTransform>().rect.height / 2 - (GetComponent<RectTransform>().rect.height - (musicScoreRender.trackRenderArr[trackIndex].stringNum - 1) * renderInfor.spaceHeight) / 2;

        beatDic.Clear();
        noteShadeDic.Clear();
        textEffectDic.Clear();
        lyricsDic.Clear();
        StrokeOrArrpeggioDic.Clear();
        choreDic.Clear();
        choreXODic.Clear();
        fingerNumDic.Clear();
        noteColorIDDic.Clear();

        CreateLiner();
        CreateBeat();

        // Restart puts displacement, indices and pools back to the start and rebuilds the beats,
        // so initUI ends in the stopped start state.
        Restart();
    }


    /// <summary>
    /// While running, each frame moves the score, spawns at most one beat and one chord, hit-tests
    /// one beat, recycles at most one beat, and updates timing and background audio. Timer runs
    /// regardless, so the countdown advances while scrolling is stopped.
    /// </summary>
    void Update()
    {

        if (isRun)
        {
            // Positioned from displacement before it advances, so each frame's layout uses the
            // previous frame's displacement.
            beatParent.transform.localPosition = new Vector3(-(displacement - collisionPointX), GetComponent<RectTransform>().rect.height / 2, 0);
            // Chord diagrams scroll with the same displacement, but from x 464 instead of
            // collisionPointX.
            choreParent.transform.localPosition = new Vector3(-(displacement - (464)), GetComponent<RectTransform>().rect.height / 2, 0);

            // Speed is constant, so displacement tracks elapsed running time; stopping simply
            // stops it growing.
            displacement += speed * Time.deltaTime;
            //创建和弦
            if(musicScoreRender.trackRenderArr[trackIndex].chordRenderArr != null)
            {
                // The same Length - 1 bound is used when RecycleBeatObj retires chords, which
                // keeps chord creation and recycling in step.
                if (createChoreIndex < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr.Length - 1)
                {
                    // A chord is created once its offset, minus the current displacement, is
                    // within 1100 of the right point's world x.
                    if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].chordOffsetWidth - displacement < (rightPoint.transform.position.x + 1100))
                    {
                        CreateChore();
                    }
                }
            }
            //创建音符
            if (createIndex < musicScoreRender.trackRenderArr[trackIndex].beatRenderLength - 1)
            {
                // createIndex is the last beat already created, so its offset decides when another
                // is needed. The new beat is then built with the incremented index.
                if (musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[createIndex] - displacement < (rightPoint.transform.position.x + 1000))
                {
                    createIndex++;
                    GameObject beat = AIObjectPool.GetInstance.GetObj(Resources.Load("AIGame/Prefabs/BeatItem") as GameObject, beatParent.transform);
                    beat.name = "Beat"+createIndex;
                    beat.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[createIndex], 100);
                    beat.transform.localPosition = new Vector3(musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[createIndex], 0, 0);
                    beat.transform.localScale = Vector3.one;
                    beat.transform.localRotation = Quaternion.identity;

                    beatDic.Add(createIndex, beat);
                    CreateNoteShade(createIndex);
                    CreateNote(createIndex, beat);
                }
            }else{ //音符全部走完，停止
                //有的谱子音符结束，过了一段时间，主弦才会结束播放，所以这里要判断收集倒最后一个节奏后面的时间一段时间后，再关闭
                if (displacement - musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[createIndex] - 464 > musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[createIndex])
                {
                    // Game over is raised once, because isRun stays false until the player starts
                    // again.
                    isRun = false;
                    Debug.Log("Game Over");
                    BLEHelper.instance.TurnOffAllLight();
                    if (onAIGameOverEvent != null)
                    {
                        onAIGameOverEvent(_curGameScore);
                    }
                }
            }

            // collisionIndex is the next beat to reach the cursor; each frame tests only that
            // beat.
            if (collisionIndex < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr.Length)
            {
                //碰撞
                if (musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[collisionIndex] - displacement <= collisionPoint.transform.position.x)
                {
                    // The event is dispatched whenever this beat's offset has reached the
                    // collision point. collisionIndex advances only inside the beatDic branch
                    // below.
                    _dispatchGameBeatRender(musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[collisionIndex]);

                    if (beatDic.ContainsKey(collisionIndex))
                    {
                        // Dips the beat 12 units, then springs it back after 0.3 seconds as hit
                        // feedback.
                        beatDic[collisionIndex].transform.DOLocalMoveY(-12, 0.3f).SetEase(Ease.OutBack);
                        beatDic[collisionIndex].transform.DOLocalMoveY(0, 0.4f).SetEase(Ease.OutBack).SetDelay(0.3f);
                        collisionIndex++;
                    }

                    int stringNum = musicScoreRender.trackRenderArr[trackIndex].stringNum;


                    //允许发灯且是智能吉他，且只有4根弦，因为发光功能只对4根弦有效
                    if (BLEHelper.instance.isConnected && stringNum == 4 && !BLEHelper.instance.isVolumeCosplaMode)
                    {
                        // collisionIndex has already moved past the hit beat, so the hit beat is
                        // collisionIndex - 1 and collisionIndex is the one to preview.
                        BeatRender beatRender = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[collisionIndex - 1];
                        if (beatRender.isEmpty != 1)
                        {

                            // Lights the beat just hit steadily, from state prepared when it was
                            // the next beat. It then flashes the following non-empty beat.
                            _turnOnBeatRenderLight(stringNum, collisionIndex - 1, beatRender);
                            _findAndTurnOnNextBeatToFlash(collisionIndex);
                        }
                        else
                        {

                            _findAndTurnOnNextBeatToFlash(collisionIndex);
                        }
                    }
                }
            }

            // BeatSpeedArr must run before UpdateCurTime, which reads beatSpeedArr. UpdateCurTime
            // must run before _skipBgAudioTime, which reads curPlayTime.
            RecycleBeatObj();
            BeatSpeedArr();
            UpdateCurTime();
            _skipBgAudioTime();
        }
        // Kept outside the isRun block so the countdown advances while the score is stopped.
        Timer();
    }


    /// <summary>
    /// 显示对应stringNum,beatRender的指法光
    /// </summary>
    private void _turnOnBeatRenderLight(int stringNum, int beatIndex, BeatRender beatRender, bool isFlash = false)
    {
      
        // Picks what to light in three cases. With both a stored chord and extra notes, a flash
        // shows only the extra notes, and a steady light shows the chord plus the extra notes with
        // capo. With only a chord, later beats in the chord's measure show the chord steadily and
        // get no flash. Otherwise the beat's own fretArr is lit, or its soundArr when it has no
        // fretArr.
        if (_nextChordData != null && _nextSoundArr != null)
        {
            if (isFlash)
            {
                BLEHelper.instance.TurnOnLight(stringNum, _nextSoundArr, isFlash, false);
            }
            else
            {
                BLEHelper.instance.TurnOnLight(stringNum, _nextChordData, _nextSoundArr, isFlash,(int)musicScoreRender.trackRenderArr[trackIndex].capo);
               
            }
        }
        else if (_nextChordData != null && beatRender.measureRenderIndex == _nextChordMeasureIndex && beatIndex != _nextChordIndex)
        {
            if (!isFlash)
                BLEHelper.instance.TurnOnLight(stringNum, _nextChordData, isFlash,(int)musicScoreRender.trackRenderArr[trackIndex].capo);
        }
        else
        {

            // Reached for the chord beat itself, for beats in another measure, and when no chord
            // is stored.
            if(beatRender.fretArr==null)
            {
                BLEHelper.instance.TurnOnLight(stringNum, beatRender.soundArr, isFlash, true);
            }else
            {
                BLEHelper.instance.TurnOnLight(stringNum, beatRender.fretArr, isFlash,(int)musicScoreRender.trackRenderArr[trackIndex].capo);
            }
        }
    }
    /// <summary>
    /// 获取下一拍取样音符，同时点亮下一拍的指法吸灯
    /// </summary>
    private void _findAndTurnOnNextBeatToFlash(int nextBeatIndex)
    {
        // Past the last beat nothing is lit, and the stored next-beat state is left as it was.
        if (nextBeatIndex >= musicScoreRender.trackRenderArr[trackIndex].beatRenderArr.Length)
        {
            return;
        }
        BeatRender nextBeatRender = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[nextBeatIndex];
        // Empty beats are skipped by recursing to the following index, so the preview lands on the
        // next beat that has notes.
        if (nextBeatRender.isEmpty != 1)
        {
            // A beat with its own fretArr becomes the stored chord. Its beat index and measure are
            // kept so that later beats in that measure can reuse it.
            if (nextBeatRender.fretArr != null)
            {
                _nextChordData = nextBeatRender.fretArr;
                _nextSoundArr = null;
                _nextChordIndex = nextBeatIndex;
                _nextChordMeasureIndex = nextBeatRender.measureRenderIndex;
            }
            else
            {

                // A single-note beat in a new measure drops the stored chord, so it is lit from
                // its own soundArr; the new measure is still recorded.
                if (_nextChordMeasureIndex != nextBeatRender.measureRenderIndex)
                {
                    _nextChordData = null;
                    _nextSoundArr = null;
                    _nextChordMeasureIndex = nextBeatRender.measureRenderIndex;
                }
                else
                {

                    int[] newSoundArr;
                    // In the chord's measure, notes that differ from the chord become extra sound
                    // pairs. When the check ends on a matching note, they are dropped and only the
                    // chord is shown.
                    bool isNoteInChord = _checkNoteInChord(nextBeatRender.noteRenderArr, out newSoundArr);
                    if (!isNoteInChord && newSoundArr != null)
                    {
                        _nextSoundArr = newSoundArr;
                    }
                    else
                    {
                        _nextSoundArr = null;
                    }
                }
            }
            // Lit as a flash. A beat that only repeats the stored chord gets no flash, because the
            // chord-only case lights nothing when isFlash is true.
            _turnOnBeatRenderLight(musicScoreRender.trackRenderArr[trackIndex].stringNum, nextBeatIndex, nextBeatRender, true);
        }
        else
        {
            _findAndTurnOnNextBeatToFlash(nextBeatIndex + 1);
        }
    }

    /// <summary>
    /// Compares each note's fret with the stored chord's fret on the same string (note.index,
    /// counted from 0). Non-matching notes are collected as (string number from 1, fret) pairs. The
    /// array has room for every note, so unused slots stay 0, and the return value reflects only
    /// the last note. Example: chord frets 3, 2, 0 and notes (string 0, fret 3), (string 1, fret 5)
    /// give soundArr [2, 5, 0, 0] and false.
    /// </summary>
    private bool _checkNoteInChord(RALVEBEXParse.NoteRender[] noteRenderArr, out int[] soundArr)
    {
        bool isNoteInChord = false;
        sbyte[] _chordData = _nextChordData;
        soundArr = null;
        if (noteRenderArr != null && _chordData != null)
        {
            int noteRenderOutputArrLength = noteRenderArr.Length;
            soundArr = new int[noteRenderOutputArrLength * 2];
            int soundArrIndex = 0;
            // _nextChordData [fret1, fret2, fret3....]
            for (int i = 0; i < noteRenderOutputArrLength; i++)
            {
                RALVEBEXParse.NoteRender note = noteRenderArr[i];
                int noteFret = note.fret;

                // note.index must lie within the chord data's length.
                if (_chordData[(int)note.index] == noteFret)
                {
                    isNoteInChord = true;
                }
                else
                {
                    isNoteInChord = false;
                    soundArr[soundArrIndex * 2] = note.index + 1;
                    soundArr[soundArrIndex * 2 + 1] = noteFret;
                    soundArrIndex++;
                }
            }
        }
        return isNoteInChord;
    }

    /// <summary>
    /// 解析数据
    /// </summary>
    public void AnalysisData(string path)
    {
        // Layout units passed to the parser: 50 between strings and 60 as the base note width.
        // Later y positions and heights in this class are multiples of spaceHeight.
        renderInfor = default(RALVEBEXParse.RenderInfor);
        renderInfor.spaceHeight = 50;
        renderInfor.baseNoteWidth = 60;
        MusicScoreRender musicScoreRender;
        System.IntPtr musicScoreRenderPtr;
        float headTime;
        float slicedOffsetTime;
        string lastPath = Util.getLastPath(path);
        //判断有没有该musicScore，有的话直接获取
        string keyName = BITParse.BITParse.getMusicScoreRenderKeyname(lastPath, 0, 0);
        
        // A score already parsed under the same key is taken from BITParse instead of being parsed
        // again. The key is built from Util.getLastPath(path) with both extra arguments 0.
        if (BITParse.BITParse.hasMusicScoreRender(keyName))
        {
            musicScoreRender = BITParse.BITParse.getMusicScoreRender(keyName);
            musicScoreRenderPtr = BITParse.BITParse.getMusicScoreRenderPtr(keyName);
            headTime = BITParse.BITParse.getMusicScoreSlicedHeadTime(keyName);
            slicedOffsetTime = BITParse.BITParse.getMusicScoreSlicedOffsetTime(keyName);
        }
        else
        {
            int enableSlice = 0;
            int convertType = 0;
            musicScoreRender = RALVEBEXParse.RALVEBEXParse.parse(path, 1, renderInfor, enableSlice, convertType);
            musicScoreRenderPtr = RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr();
            headTime = RALVEBEXParse.RALVEBEXParse.headTime;
            slicedOffsetTime = RALVEBEXParse.RALVEBEXParse.slicedOffsetTime;
        }

        // Only the render object is kept; the pointer and timing values read above are not stored.
        this.musicScoreRender = musicScoreRender;

    }

    /// <summary>
    /// Rebuilds the whole per-beat speed array; Update calls it every running frame. A beat 60 wide
    /// lasting 0.5 seconds gives 120 pixels per second.
    /// </summary>
    private void BeatSpeedArr()
    {
        beatSpeedArr = new float[musicScoreRender.trackRenderArr[trackIndex].beatRenderLength];
        for (int i = 0; i < beatSpeedArr.Length; i++)
        {
            float beatSpeed = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[i].beatWidth / musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[i].beatTime;
            beatSpeedArr[i] = beatSpeed;
        }
    }
    /// <summary>
    /// Hooks the start/pause and restart buttons found by name under parent. The start/pause
    /// handler looks its button up again on each click.
    /// </summary>
    private void BtnAddListener(GameObject parent)
    {
        parent.transform.Find("StartOrPauseBtn").GetComponent<Button>().onClick.AddListener(() => { PauseOrStart(parent.transform.Find("StartOrPauseBtn").gameObject); });
        parent.transform.Find("Restart").GetComponent<Button>().onClick.AddListener(() => { Restart(); });
    }

    /// <summary>
    /// The label text itself holds the state. The start label switches to the pause label and
    /// begins the countdown; any other label switches back to start and pauses.
    /// </summary>
    public void PauseOrStart(GameObject obj)
    {
        if (obj.GetComponentInChildren<Text>().text == "开始")
        {
            obj.GetComponentInChildren<Text>().text = "暂停";
            Play();
        }
        else
        {
            obj.GetComponentInChildren<Text>().text = "开始";
            Pause();
        }
    }

    //计时器
    private void Timer()
    {
        // Counts down in whole seconds, so play starts after three steps of at least one second
        // each. Each step resets currentTime to 0, discarding any time beyond a full second.
        if (isTimer == 1)
        {
            currentTime += Time.deltaTime;

            if (currentTime >= 1)
            {
                curTime--;
                // Reaching 0 starts scrolling, rearms the counter at 3, hides the countdown, runs
                // the callback and starts background audio.
                if (curTime == 0)
                {
                    isTimer = 0;
                    curTime = 3;
                    isRun = true;
                    showTime.SetActive(false);
                    if(playAfterCountdownCallback!=null)
                    {
                        playAfterCountdownCallback(null, 1f, 1, 1f, 1);
                    }
                    _playBG();
                }
                // After the last step this writes 3 into the hidden label, ready for the next
                // countdown.
                showTime.transform.Find("ShowTime").GetComponent<Text>().text = curTime.ToString();
                currentTime = 0;
            }
        }
    }
    /// <summary>
    /// 计时器开始计时
    /// </summary>
    public void Play()
    {
        // Only starts the countdown; isRun becomes true when Timer reaches 0.
        isTimer = 1;
        showTime.SetActive(true);
        showTime.transform.Find("ShowTime").GetComponent<Text>().text = curTime.ToString();

       
    }

    /// <summary>
    /// Converts displacement back to score time using the next beat to hit: its start time plus the
    /// pixels past its start, divided by its own speed. A beat at offset 600 px and time 10 s, with
    /// speed 120 px/s and displacement 660, gives 10.5 s. Before the beat is reached the difference
    /// is negative, so the time falls before its start. After the last beat, curPlayTime is no
    /// longer updated.
    /// </summary>
    private void UpdateCurTime()
    {
        if (collisionIndex < musicScoreRender.trackRenderArr[trackIndex].beatRenderLength)
        {
            BeatRender beatRender = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[collisionIndex];
            float beatSpeed = beatSpeedArr[collisionIndex];
            float diffWidth = displacement - beatRender.beatOffsetWidth;
            curPlayTime = beatRender.beatOffsetTime + diffWidth / beatSpeed;
        }
    }

    //暂停
    public void Pause()
    {
        //计时中点击暂停->重置计时器
        if (1 <= isTimer || isTimer >= 3)
        {
            // True for any isTimer of 1 or more, so a running countdown is cancelled and rearmed
            // at 3.
            isTimer = 0;
            showTime.SetActive(false);
            curTime = 3;
        }
        // Stops background audio and scrolling; native recognition stays enabled.
        _stopBG();
       
        isRun = false;
    }

    //创建音符
    private void CreateBeat()
    {
        // Creates the first beats up front: up to maxPoolNum - 30 of them, or all of them when the
        // track is shorter. With maxPoolNum 100 and 500 beats, beats 0 to 69 are made and
        // createIndex ends at 69, from where Update continues.
        GameObject beatItem = Resources.Load("AIGame/Prefabs/BeatItem") as GameObject;
        int beatLength = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr.Length;
        for (int i = 0; i < AIObjectPool.objectPoolinstance.maxPoolNum - 30 && i < beatLength; i++)
        {
            GameObject beat = AIObjectPool.GetInstance.GetObj(beatItem, beatParent.transform);
            beat.name = "Beat"+i;
            beat.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[i], 100);
            beat.transform.localPosition = new Vector3(musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[i], 0, 0);
            beat.transform.localScale = Vector3.one;
            beat.transform.localRotation = Quaternion.identity;
            beatDic.Add(i, beat);
            // createIndex ends as the last index created, which Update treats as already spawned.
            createIndex = i;

            CreateNoteShade(i);
            CreateNote(i, beat);
        }
    }

    /// <summary>
    /// Builds the note objects for one beat under its beat object. Single notes get one object each
    /// at their string's y. A beat with a stroke or arpeggio gets one tall block for all its notes,
    /// after which the loop stops. Colours come from fingerArr, else from colours cached per beat
    /// in noteColorIDDic, else at random; open strings override all of these. CreateNoteShade must
    /// already have filled noteShadeDic for this index.
    /// </summary>
    private void CreateNote(int index, GameObject obj)
    {
        List<int> colorIDs = new List<int>();
        if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr != null)
        {
            for (int i = 0; i < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr.Length; i++)
            {
                float tempNote = 0;
                GameObject noteObj = null;
                // GameObject.Find returns only active objects, so a note is reused only if an
                // active object exists at this exact path; otherwise a new NoteItem is made.
                string curBeatName = "BeatParent/Beat" + index + "/NoteItem" + i;
                noteObj = GameObject.Find(curBeatName);
                if (noteObj != null)
                {
                    noteObj.SetActive(true);
                }
                else
                {
                    noteObj = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/NoteItem"));
                    noteObj.name = "NoteItem" + i;
                }
                ShowFret(index, noteObj, i);
                int randomColor = 0;
                noteObj.GetComponent<Image>().enabled = true;
                // When fingerArr is present, a finger value of 0 leaves the note's current colour
                // unchanged.
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].fingerArr != null)
                {
                    if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].fingerArr[i] > 0)
                    {
                        noteObj.GetComponent<Image>().color = fingerColorArr[musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].fingerArr[i]];
                    }
                }
                else
                {
                    // Cached colours keep a beat's random colours the same when it is rebuilt, for
                    // example after Restart. Random.Range with int arguments excludes 5, giving 0
                    // to 4.
                    if (noteColorIDDic.ContainsKey(index))
                    {
                        randomColor = noteColorIDDic[index][i];
                    }
                    else
                    {
                        randomColor = UnityEngine.Random.Range(0, 5);
                    }
                    noteObj.GetComponent<Image>().color = fingerColorArr[randomColor];
                    colorIDs.Add(randomColor);
                }
                // Fret 0 (an open string) gets this fixed colour, replacing any finger or random
                // colour set above.
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr[i].fret == 0)
                {
                    noteObj.GetComponent<Image>().color = new Color(94f / 255, 159f / 255, 149f / 255, 255f / 255);
                }

                noteObj.transform.SetParent(obj.transform);
                noteObj.transform.localScale = Vector3.one;
                noteObj.transform.localRotation = Quaternion.identity;
                noteObj.transform.localPosition = Vector3.zero;
                noteObj.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index], 34);
                ShowFret(index, noteObj, i);
                CreateTextEffect(index, noteObj, i);
                // A tied note continues the previous beat's note, whose object is widened to cover
                // it, so it is hidden here.
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr[i].isTied == 1)
                {
                    noteObj.SetActive(false);
                }
                //是延音线，宽度要合并
                if (index + 1 < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index + 1].noteRenderArr != null && i < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index + 1].noteRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index + 1].noteRenderArr[i].isTied == 1)
                {
                    // If the same note slot in the next beat is tied, this note spans both beats'
                    // widths, matching the widened shade from CreateNoteShade.
                    noteObj.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index] + musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index + 1], 34);
                }
                //非和弦情况
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].upStroke == 0 && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].upArpeggio == 0 && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].downStroke == 0 && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].downArpeggio == 0)
                {
                    // Hides the arrow left on a reused note object, since plain notes have none.
                    if (noteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.activeInHierarchy)
                    {
                        noteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.SetActive(false);
                    }
                    // Only string indices 0 to 5 are placed; any other index leaves the note at y
                    // 0. Each shade sits 5 below its note.
                    switch (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr[i].index)
                    {
                        case 0:
                           
                            tempNote = xValue - (0) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        case 1:
                            tempNote = xValue - (1) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        case 2:
                          
                            tempNote = xValue - (2) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        case 3:
                    
                            tempNote = xValue - (3) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        case 4:
                         
                            tempNote = xValue - (4) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        case 5:
                          
                            tempNote = xValue - (5) * renderInfor.spaceHeight;
                            noteObj.transform.localPosition = new Vector3(0, tempNote, 0);
                            noteShadeDic[index][i].transform.localPosition = new Vector3(0, tempNote - 5, 0);
                            break;
                        default:
                            break;
                    }
                }//和弦情况
                else
                {
                    float minNote = 0;
                    float averageY = 0;
                    // The block starts at the first note's string and reaches down
                    // noteRenderArr.Length - 1 strings, centred at averageY. With xValue 125,
                    // spaceHeight 50, the first note on string 0 and 6 notes: top 125, bottom
                    // -125, centre 0, height (6 - 1) * 50 + 40 = 290.
                    tempNote = xValue - (int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr[0].index * renderInfor.spaceHeight;
                    minNote = tempNote - (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr.Length - 1) * renderInfor.spaceHeight;
                    averageY = (minNote + tempNote) / 2;
                    if (index + 1 < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index + 1].noteRenderArr != null && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index + 1].noteRenderArr[i].isTied == 1)
                    {
                        noteObj.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index] + musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index + 1], (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr.Length - 1) * renderInfor.spaceHeight + 40);
                    }
                    else
                    {
                        noteObj.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[index], (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].noteRenderArr.Length - 1) * renderInfor.spaceHeight + 40);
                    }
                    noteObj.transform.localPosition = new Vector3(0, averageY, 0);
                    noteShadeDic[index][0].transform.localPosition = new Vector3(0, averageY - 5, 0);
                    //设置和弦的背景颜色
                    int colorId = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[index].chordStatus / 100 - 1;
                    // chordStatus 100 to 199 gives colour 0 and 200 to 299 gives colour 1; any
                    // other value falls back to colour 0.
                    if (colorId >= 0 && colorId <= 1)
                    {
                        noteObj.GetComponent<Image>().color = colorArr[colorId];
                    }
                    else
                    {
                        noteObj.GetComponent<Image>().color = colorArr[0];
                    }
                    // Here i is 0, so StrokeOrArrpeggioArrow reads the first note.
                    StrokeOrArrpeggioArrow(index, noteObj, i);
                    // One block stands for the whole stroke beat, so later notes get no objects of
                    // their own and only one colour ID is recorded.
                    break;
                }
            }
            // Only the first layout of a beat records colours; later layouts reuse them.
            if (!noteColorIDDic.ContainsKey(index))
            {
                noteColorIDDic.Add(index, colorIDs);
            }

        }
    }

    /// <summary>
    /// 上扫下扫的实现
    /// </summary>
    /// <param name="beatsIndex"></param>
    /// <param name="NoteObj"></param>
    /// <param name="notesIndex"></param>
    private void StrokeOrArrpeggioArrow(int beatsIndex, GameObject NoteObj, int notesIndex)
    {
        // Draws the direction arrow on a stroke beat's block. If the beat's notes match the
        // current chord, it replaces the arrow with one fret badge per note. The arrow body is 7
        // wide and half the block's height.
        float tempNote = 0;
        int strokeOrArrId = 0;
        var arrowBodyObj = NoteObj.transform.Find("StrokeOrArrpeggioImage/ArrowBody").gameObject;
        var arrowTopObj = NoteObj.transform.Find("StrokeOrArrpeggioImage/ArrowTop").gameObject;
        arrowTopObj.transform.localRotation = Quaternion.identity;
        arrowBodyObj.transform.localRotation = Quaternion.identity;
        arrowBodyObj.GetComponent<RectTransform>().sizeDelta = new Vector2(7, NoteObj.GetComponent<RectTransform>().rect.height / 2);
        List<GameObject> strokeOrArrpeggioFret = new List<GameObject>();

        // The first two branches catch any positive upStroke or downStroke, so the later two take
        // only negative values. A beat with only an arpeggio set matches none of them and keeps
        // sprite 0 at identity rotation.
        if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].upStroke > 0)
        {
            arrowBodyObj.transform.localPosition = new Vector3(0, -3, 0);
            arrowTopObj.transform.localPosition = new Vector3(0, arrowBodyObj.GetComponent<RectTransform>().rect.height / 2, 0);
            strokeOrArrId = 0;
        }
        else if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].downStroke > 0)
        {
            // Down strokes use the same parts turned 180 degrees, with the tip below the body.
            arrowBodyObj.transform.localPosition = new Vector3(0, 3, 0);
            arrowTopObj.transform.localPosition = new Vector3(0, -arrowBodyObj.GetComponent<RectTransform>().rect.height / 2, 0);
            arrowTopObj.transform.localRotation = Quaternion.Euler(0, 0, 180);
            arrowBodyObj.transform.localRotation = Quaternion.Euler(0, 0, 180);
            strokeOrArrId = 0;

        }
        else if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].upStroke != 0 && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].upStroke <= 16)
        {
            arrowBodyObj.transform.localPosition = new Vector3(0, -3, 0);
            arrowTopObj.transform.localPosition = new Vector3(0, arrowBodyObj.GetComponent<RectTransform>().rect.height / 2, 0);
            strokeOrArrId = 1;

        }

        else if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].downStroke != 0 && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].downStroke <= 16)
        {
            arrowBodyObj.transform.localPosition = new Vector3(0, 3, 0);
            arrowTopObj.transform.localPosition = new Vector3(0, -arrowBodyObj.GetComponent<RectTransform>().rect.height / 2, 0);
            arrowTopObj.transform.localRotation = Quaternion.Euler(0, 0, 180);
            arrowBodyObj.transform.localRotation = Quaternion.Euler(0, 0, 180);
            strokeOrArrId = 1;
        }
        NoteObj.transform.Find("StrokeOrArrpeggioImage/ArrowBody").GetComponent<Image>().sprite = strokeOrArrpeggioBodySprite[strokeOrArrId];
        if (!NoteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.activeInHierarchy)
        {
            NoteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.SetActive(true);
        }
        // Sets isChore for this beat before the badges are decided.
        ShowStrokeOrArrpeggioFret(beatsIndex);
        //有和弦品的情况
        int tempFretPoint = 0;
        //获取和弦指法的prefab
        if (isChore)
        {
            // The prefab choice follows the first note only. It is placed in
            // GamePrefabsObjManager.gameObj before the pool request, as every pooled request in
            // this class does.
            if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr[notesIndex].fret < 10)
            {
                GamePrefabsObjManager.gameObj = Resources.Load("AIGame/Prefabs/FretOne") as GameObject;
            }
            else
            {
                GamePrefabsObjManager.gameObj = Resources.Load("AIGame/Prefabs/FretTwo") as GameObject;
            }

            for (int o = 0; o < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr.Length; o++)
            {
                fretObj = AIGameObjectPool.objPoolInstance.GetGameObject("fret", CreateGameObject);
                fretObj.transform.SetParent(NoteObj.transform);
                fretObj.transform.localScale = Vector3.one;
                fretObj.transform.localRotation = Quaternion.identity;
                // Two-digit badges carry the digit image on child 1.
                if (fretObj.name.Contains("FretTwo"))
                {
                    fretObj.transform.GetChild(1).GetComponent<Image>().sprite = fretSprite[(int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr[o].fret];
                }
                else
                {
                    fretObj.GetComponent<Image>().sprite = fretSprite[(int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr[o].fret];
                }
                tempFretPoint = (int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr[o].index;
                tempNote = xValue - renderInfor.spaceHeight * tempFretPoint;
                // Badge y is the note's string y, shifted down by half the spacing of the strings
                // not in the beat. With 6 strings, spaceHeight 50, xValue 125 and 4 notes, a note
                // on string 2 gives 125 - 100 - 50 = -25.
                fretObj.transform.localPosition = new Vector3(25, tempNote - (musicScoreRender.trackRenderArr[trackIndex].stringNum - musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatsIndex].noteRenderArr.Length) * renderInfor.spaceHeight / 2, 0);
                strokeOrArrpeggioFret.Add(fretObj);
            }

            // Dictionary.Add throws on an existing key, so this beat must not already have badges;
            // initUI and Restart clear the map.
            StrokeOrArrpeggioDic.Add(beatsIndex, strokeOrArrpeggioFret);
            // Clearing the flag makes the next stroke beat be tested afresh. The arrow is hidden
            // because the badges replace it.
            isChore = false;
            if (NoteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.activeInHierarchy)
            {
                NoteObj.transform.Find("StrokeOrArrpeggioImage").gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// 扫弦中指法和弦的显示隐藏
    /// </summary>
    /// <param name="beatIndex"></param>
    private void ShowStrokeOrArrpeggioFret(int beatIndex)
    {
        //扫弦中点击点和一拍中某一个note重合
        int flag = 0;
        // Without fret data for chord choreIndex, isChore is left unchanged.
        if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr != null && choreIndex < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[choreIndex].fretArr != null)
        {
            // Compares frets position by position, not by string index, up to the shorter of the
            // two arrays. The first mismatch returns and leaves isChore unchanged.
            for (int i = 0; i < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].noteRenderArr.Length && i < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[choreIndex].fretArr.Length; i++)
            {
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].noteRenderArr[i].fret == musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[choreIndex].fretArr[i])
                {
                    flag++;
                }
                else
                {
                    return;
                }
            }

            // Every note must have been compared and matched; a chord shorter than the note list
            // sets false.
            if (flag == musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].noteRenderArr.Length)
            {
                isChore = true;
            }
            else
            {
                isChore = false;
            }
        }
    }

    /// <summary>
    /// 创建和弦和表格
    /// </summary>
    private void CreateChore()
    {
        GameObject choreObj = null;
        // Set before the pool request, which is given CreateGameObject as its factory.
        GamePrefabsObjManager.gameObj = Resources.Load("AIGame/Prefabs/ChorePic") as GameObject;
        choreObj = AIGameObjectPool.objPoolInstance.GetGameObject("chore", CreateGameObject);
        choreObj.name = "ChorePic" + musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].chordRenderIndex;
        // Remembered for ShowStrokeOrArrpeggioFret while later beats are laid out.
        choreIndex = musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].chordRenderIndex;
        Debug.Log(choreObj);
        choreObj.transform.SetParent(choreParent.transform);
        // Local to choreParent, which Update scrolls by displacement from x 464, so the chord
        // moves in step with the beats.
        choreObj.transform.localPosition = new Vector3(musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].chordOffsetWidth, 300, 0);
        choreObj.transform.localRotation = Quaternion.identity;
        choreObj.transform.localScale = Vector3.one;
        choreObj.transform.Find("MarkName").GetComponent<Text>().text = musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].markName;
        // A chord without fretArr is still stored and counted, only hidden, so the indices stay
        // aligned with chordRenderArr.
        if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[createChoreIndex].fretArr == null)
        {
            choreObj.SetActive(false);
        }
        
        // createChoreIndex keys both maps. createChoreXOIndex always equals it, because
        // CreateFretXO advances it once per call.
        choreDic.Add(createChoreIndex, choreObj);
        CreateFingerNum(createChoreIndex, choreObj);
        CreateFretXO(createChoreXOIndex, choreObj);
        createChoreIndex++;
        Debug.Log(createChoreIndex + "创建和弦的索引");
    }
    /// <summary>
    /// 对品为0和-1的情况特殊处理
    /// </summary>
    private void CreateFretXO(int ceIndex, GameObject ceObj)
    {
        int i = 0;
        List<GameObject> xosObj = new List<GameObject>();
        // Marks open (0) and muted (-1) strings on a chord diagram for every fret entry except the
        // last two, storing one list slot per drawn string.
        if (ceIndex < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr.Length)
        {
            GameObject XoObj = null;
            GamePrefabsObjManager.gameObj = Resources.Load("AIGame/Prefabs/FretXO") as GameObject;
            if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[ceIndex].fretArr == null)
            {
                createChoreXOIndex++;
            }
            else
            {
                for (i = 0; i < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[ceIndex].fretArr.Length - 2; i++)
                {
                    if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[ceIndex].fretArr[i] == -1)
                    {
                        XoObj = AIGameObjectPool.objPoolInstance.GetGameObject("choreXO", CreateGameObject);
                        XoObj.GetComponent<Image>().sprite = XOSprite[1];
                        JudgeXOLiner(XoObj, ceObj, i);
                    }
                    else if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[ceIndex].fretArr[i] == 0)
                    {
                        XoObj = AIGameObjectPool.objPoolInstance.GetGameObject("choreXO", CreateGameObject);
                        XoObj.GetComponent<Image>().sprite = XOSprite[0];
                        JudgeXOLiner(XoObj, ceObj, i);
                    }
                    else
                    {
                        // The null placeholder keeps slot j matched to string j for
                        // RecycleBeatObj.
                        XoObj = null;
                    }
                    xosObj.Add(XoObj);
                }
                choreXODic.Add(createChoreXOIndex, xosObj);
                createChoreXOIndex++;
            }
        }

    }
    /// <summary>
    /// Places a marker above string i. x falls by 100/3 per string from 100, so strings 0 to 3 sit
    /// at 100, 66.7, 33.3 and 0, all at y 60.
    /// </summary>
    private void JudgeXOLiner(GameObject XoObj, GameObject XOParent, int i)
    {
        XoObj.transform.SetParent(XOParent.transform);
        XoObj.transform.localScale = Vector3.one;
        XoObj.transform.localRotation = Quaternion.identity;
        XoObj.transform.localPosition = new Vector3(100 - 100f / 3 * i, 60, 0);
    }

    /// <summary>
    /// 创建和弦上的数字
    /// </summary>
    private void CreateFingerNum(int fingerIndex, GameObject choreObjs)
    {
        // Draws number images on a chord diagram for each fretted string (fret above 0) among all
        // but the last two entries. If any entry, including the last two, is 4 or more, the
        // numbers show frets relative to the first entry and the base fret appears in FretText.
        // Otherwise each number sits on its fret's row and shows the finger.
        bool aboveFour = false;
        if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr != null)
        {
            List<GameObject> fingerObj = new List<GameObject>();
            GameObject fingerNumObj = null;
            GamePrefabsObjManager.gameObj = Resources.Load("AIGame/Prefabs/FretNumber") as GameObject;
            for (int m = 0; m < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr.Length; m++)
            {
                if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[m] >= 4)
                {
                    aboveFour = true;
                }
            }
            for (int j = 0; j < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr.Length - 2; j++)
            {
                //五个弦
                if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[j] > 0)
                {
                    fingerNumObj = AIGameObjectPool.objPoolInstance.GetGameObject("fingerNum", CreateGameObject);
                    fingerNumObj.transform.SetParent(choreObjs.transform);
                    //新图标的2-5弦
                    fingerNumObj.transform.localPosition = new Vector3(0, 33, 0);
                    fingerNumObj.transform.localRotation = Quaternion.identity;
                    fingerNumObj.transform.localScale = Vector3.one;

                    //大于等于4的情况
                    if (aboveFour)
                    {
                        // In this layout the row follows the string index (33 - 33 * j), and the
                        // sprite is the fret minus fretArr[0]; frets 5, 7, 7 use sprites 0, 2, 2.
                        fingerNumObj.transform.localPosition = new Vector3(100 - 100f / 3 * j, 33 - 33 * j, 0);
                        Debug.Log(musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[j] - musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[0] + "========================" + j + "----------" + fingerIndex);
                        fingerNumObj.GetComponent<Image>().sprite = fretNumSprite[musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[j] - musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[0]];
                        //为了避免对象池重复分配对象，先检测原来有没有，没有添加上去
                        if (!choreObjs.transform.Find("FretText").gameObject.activeInHierarchy)
                        {
                            choreObjs.transform.Find("FretText").gameObject.SetActive(true);
                        }
                        choreObjs.transform.Find("FretText").GetComponent<Text>().text = musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[0].ToString();
                    }
                    else//小于4.
                    {
                        // The row follows the fret: fret 1 at y 33, fret 2 at 0, fret 3 at -33.
                        fingerNumObj.transform.localPosition = new Vector3(100 - 100f / 3 * j, 33 - 33 * (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fretArr[j] - 1), 0);
                        // fingerArr[j] must be at least 1 here, because 1 is subtracted to get the
                        // sprite index.
                        fingerNumObj.GetComponent<Image>().sprite = fretNumSprite[musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[fingerIndex].fingerArr[j] - 1];
                        if (choreObjs.transform.Find("FretText").gameObject.activeInHierarchy)
                        {
                            choreObjs.transform.Find("FretText").gameObject.SetActive(false);
                        }
                    }
                    fingerObj.Add(fingerNumObj);
                }
            }

            // The entry exists only for chords with fretArr; RecycleBeatObj checks ContainsKey
            // before returning these images to the pool.
            fingerNumDic.Add(fingerIndex, fingerObj);
        }
    }
    /// <summary>
    /// Factory handed to AIGameObjectPool. It instantiates the given prefab with a neutral
    /// transform, and callers then reparent and place it.
    /// </summary>
    public GameObject CreateGameObject(GameObject fretGameObj)
    {

        GameObject fretGameObject = Instantiate(fretGameObj);
        fretGameObject.transform.localPosition = new Vector3(0, 0, 0);
        fretGameObject.transform.localRotation = Quaternion.identity;
        fretGameObject.transform.localScale = Vector3.one;

        return fretGameObject;
    }
    private void ResetGameObject(GameObject obj)
    {

    }
    /// <summary>
    /// 回收音符
    /// </summary>
    private void RecycleBeatObj()
    {
        // Retires at most one beat per frame: the oldest still on screen, once it is far enough
        // left. It then frees the beat's stroke badges and, if a chord belongs to that beat, the
        // chord diagram with its numbers and markers.
        if (recycleIndex < musicScoreRender.trackRenderArr[trackIndex].beatRenderLength)
        {
            float beatWidth = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[recycleIndex];

            if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].noteRenderArr != null)
            {
                // If the next beat's first note is tied, this beat's visible note spans both
                // beats, so it stays until both widths have passed.
                if (recycleIndex + 1 < musicScoreRender.trackRenderArr[trackIndex].beatRenderLength && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex + 1].noteRenderArr != null && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex + 1].noteRenderArr[0].isTied == 1)
                {
                    beatWidth = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[recycleIndex] + musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[recycleIndex + 1];
                }
            }
            else
            {
                beatWidth = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[recycleIndex];
            }
            // Recycles once displacement - offset - 464 > width; a beat at offset 1000 with width
            // 60 goes once displacement exceeds 1524.
            if (displacement - musicScoreRender.trackRenderArr[trackIndex].beatWidthOffsetArr[recycleIndex] - 464 > beatWidth)
            {
                // The beat goes back to the pool first; its transform is still used below to hide
                // its children.
                AIObjectPool.GetInstance.RecycleObject(beatDic[recycleIndex]);

                Transform beatTrans = beatDic[recycleIndex].gameObject.transform;
                // Only stroke or arpeggio beats can have badges; badge i is the one made for note
                // i.
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].upStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].upArpeggio != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].downStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].downArpeggio != 0)
                {
                    for (int i = 0; i < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[recycleIndex].noteRenderArr.Length; i++)
                    {
                        if (StrokeOrArrpeggioDic.ContainsKey(recycleIndex))
                        {
                            AIGameObjectPool.objPoolInstance.StoreObj("fret", StrokeOrArrpeggioDic[recycleIndex][i]);
                        }
                    }
                    if (StrokeOrArrpeggioDic.ContainsKey(recycleIndex))
                    {
                        for (int j = 0; j < StrokeOrArrpeggioDic[recycleIndex].Count; j++)
                        {
                            StrokeOrArrpeggioDic[recycleIndex].RemoveAt(j);
                        }
                    }
                    StrokeOrArrpeggioDic.Remove(recycleIndex);
                }
                // Every child is hidden, and note images get a fixed colour with the same values
                // as fingerColorArr[1]. A reused beat therefore starts hidden until CreateNote and
                // CreateNoteShade turn parts back on.
                for (int i = 0; i < beatTrans.childCount; i++)
                {
                    beatTrans.GetChild(i).gameObject.SetActive(false);
                    if (beatTrans.GetChild(i).gameObject.name.Contains("NoteItem"))
                    {
                        beatTrans.GetChild(i).GetComponent<Image>().color = new Color(238f / 255, 47f / 255, 213f / 255);
                    }
                }

                // Removing the beat turns later recognition results for it into no-ops in
                // changeBeatNode.
                beatDic.Remove(recycleIndex);
                if (textEffectDic.ContainsKey(recycleIndex))
                {
                    textEffectDic.Remove(recycleIndex);
                }
                // Chord recycling uses the same Length - 1 bound as creation. Only the chord at
                // recycleChoreIndex is checked, matched by the beat it belongs to.
                if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr != null && recycleChoreIndex < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr.Length - 1)
                {
                    if (recycleIndex == musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[recycleChoreIndex].beatRenderIndex)
                    {
                        Debug.Log(recycleChoreIndex + "回收和弦的索引");
                        AIGameObjectPool.objPoolInstance.StoreObj("chore", choreDic[recycleChoreIndex]);
                        choreDic.Remove(recycleChoreIndex);
                        if (fingerNumDic.ContainsKey(recycleChoreIndex))
                        {

                            for (int i = 0; i < fingerNumDic[recycleChoreIndex].Count; i++)
                            {
                                //销毁和弦表格
                                AIGameObjectPool.objPoolInstance.StoreObj("fingerNum", fingerNumDic[recycleChoreIndex][i]);
                            }
                            for (int i = 0; i < fingerNumDic[recycleChoreIndex].Count; i++)
                            {
                                fingerNumDic[recycleChoreIndex].RemoveAt(i);
                            }
                            fingerNumDic.Remove(recycleChoreIndex);
                        }
                        //和弦X和和弦品的起始位置为0和-1时区分开来
                        recycleChoreIndex++;
                        // A chord without fretArr got no marker list, so the marker index simply
                        // moves on.
                        if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[recycleChoreXOIndex].fretArr == null)
                        {
                            recycleChoreXOIndex++;
                        }
                        else
                        {
                            // Slots for fret 0 or -1 hold markers; the other slots are null
                            // placeholders.
                            for (int j = 0; j < musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[recycleChoreXOIndex].fretArr.Length - 2; j++)
                            {
                                if (musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[recycleChoreXOIndex].fretArr[j] == -1 || musicScoreRender.trackRenderArr[trackIndex].chordRenderArr[recycleChoreXOIndex].fretArr[j] == 0)
                                {
                                    if (choreXODic.ContainsKey(recycleChoreXOIndex))
                                    {
                                        AIGameObjectPool.objPoolInstance.StoreObj("choreXO", choreXODic[recycleChoreXOIndex][j]);
                                    }
                                }
                            }
                            if (choreXODic[recycleChoreXOIndex].Count > 0)
                            {
                                for (int j = 0; j < choreXODic[recycleChoreXOIndex].Count; j++)
                                {
                                    choreXODic[recycleChoreXOIndex].RemoveAt(j);
                                }
                            }

                            choreXODic.Remove(recycleChoreXOIndex);
                            recycleChoreXOIndex++;
                        }

                    }

                }
                // recycleIndex advances only when a beat has actually been recycled.
                recycleIndex++;
            }
        }
    }
    /// <summary>
    /// 创建阴影
    /// </summary>
    /// <param name="shadeIndex"></param>
    private void CreateNoteShade(int shadeIndex)
    {
        GameObject shadeObj = null;
        float shadeHeight = 0;
        int noteLength = 0;
        List<GameObject> shadeLists = new List<GameObject>();
        // Needs beatDic[shadeIndex] to be added already, since the shades are parented to its
        // NoteShadeParent. Beats without notes get no entry.
        if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].noteRenderArr != null)
        {
            // Stroke or arpeggio beats get one shade sized for the whole block; other beats get
            // one shade per note.
            if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].upStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].upArpeggio != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].downStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].downArpeggio != 0)
            {
                noteLength = 1;
            }
            else
            {
                noteLength = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].noteRenderArr.Length;
            }
            for (int i = 0; i < noteLength; i++)
            {
                // On the first pass for a reused beat, the shade parent is reactivated and all but
                // its last child are hidden. shadeLists is still empty at this point, so the
                // Remove calls have no effect.
                if (!beatDic[shadeIndex].transform.Find("NoteShadeParent").gameObject.activeInHierarchy)
                {
                    beatDic[shadeIndex].transform.Find("NoteShadeParent").gameObject.SetActive(true);
                    for (int j = 0; j < beatDic[shadeIndex].transform.Find("NoteShadeParent").transform.childCount - 1; j++)
                    {
                        beatDic[shadeIndex].transform.Find("NoteShadeParent").transform.GetChild(j).gameObject.SetActive(false);
                        shadeLists.Remove(beatDic[shadeIndex].transform.Find("NoteShadeParent").transform.GetChild(j).gameObject);
                    }
                }
                // Reuses an active shade at this exact path, otherwise creates one.
                string shadeName = "BeatParent/Beat" + shadeIndex + "/NoteShadeParent/NoteShadeItem" + i;
                shadeObj = GameObject.Find(shadeName);
                if (shadeObj != null)
                {
                    shadeObj.SetActive(true);
                    shadeObj.transform.SetParent(beatDic[shadeIndex].transform.Find("NoteShadeParent").transform);
                }
                else
                {
                    shadeObj = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/NoteShadeItem"));
                    shadeObj.name = "NoteShadeItem" + i;
                    shadeObj.transform.SetParent(beatDic[shadeIndex].transform.Find("NoteShadeParent").transform);
                }
                shadeObj.transform.localScale = Vector3.one;
                shadeObj.transform.localRotation = Quaternion.identity;
                shadeObj.transform.localPosition = Vector3.zero;
                // The shade of a tied continuation is hidden, as its note is.
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].noteRenderArr[i].isTied == 1)
                {
                    shadeObj.SetActive(false);
                }
                float noteShadeLength = 0;
                // Extends across the next beat when the same note slot there is tied, matching the
                // note width set in CreateNote.
                if (shadeIndex + 1 < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex + 1].noteRenderArr != null && i < musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex + 1].noteRenderArr.Length && musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex + 1].noteRenderArr[i].isTied == 1)
                {
                    noteShadeLength = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[shadeIndex] + musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[shadeIndex + 1];
                }
                else
                {
                    noteShadeLength = musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[shadeIndex];
                }
                //根据和弦的高种类改变
                if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].upStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].upArpeggio != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].downStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].downArpeggio != 0)
                {
                    // Same height as the chord block in CreateNote, (notes - 1) * spaceHeight +
                    // 40, so 290 for six notes.
                    shadeHeight = (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[shadeIndex].noteRenderArr.Length - 1) * renderInfor.spaceHeight + 40;
                    shadeObj.GetComponent<RectTransform>().sizeDelta = new Vector2(noteShadeLength, shadeHeight);
                }
                else
                {
                    shadeObj.GetComponent<RectTransform>().sizeDelta = new Vector2(noteShadeLength, 34);
                }

                shadeLists.Add(shadeObj);
            }
            // Dictionary.Add throws if this beat already has shades; initUI and Restart clear the
            // map.
            noteShadeDic.Add(shadeIndex, shadeLists);
        }

    }



    /// <summary>
    /// 创建歌词
    /// </summary>
    /// <param name="Lyindex"></param>
    private void CreateLyrics(int Lyindex)
    {
        //CreatelyricsIndex如果音符多歌词少的话会越界。所以在这边判断控制歌词的长度
        if (CreatelyricsIndex >= musicScoreRender.trackRenderArr[trackIndex].lyricsRenderLength)
        {
            return;
        }
        // Places at most one lyric per call, and only when Lyindex is the beat the next lyric
        // belongs to, so callers must pass beats in order.
        GameObject lyricsItem = Resources.Load("AIGame/Prefabs/LyricsItem") as GameObject;
        if (Lyindex == musicScoreRender.trackRenderArr[trackIndex].lyricsRenderArr[CreatelyricsIndex].beatRenderIndex)
        {
            GameObject lyriceObj = LyricsPool.lyricsPoolIns.GetLyricsObj(lyricsItem, lyricsParent.transform);
            lyriceObj.name = "LyricsItem" + CreatelyricsIndex;
            lyriceObj.transform.localPosition = new Vector3(musicScoreRender.trackRenderArr[trackIndex].lyricsWidthOffsetArr[CreatelyricsIndex], -133, 0);
            lyriceObj.GetComponent<RectTransform>().sizeDelta = new Vector2(musicScoreRender.trackRenderArr[trackIndex].lyricsWidthArr[CreatelyricsIndex], 53);
            lyriceObj.GetComponent<Text>().text = musicScoreRender.trackRenderArr[trackIndex].lyricsRenderArr[CreatelyricsIndex].data;
            lyricsDic.Add(CreatelyricsIndex, lyriceObj);
            CreatelyricsIndex++;
        }
    }

    /// <summary>
    /// 创建效果
    /// </summary>
    /// <param name="effectIndex"></param>
    /// <param name="obj"></param>
    /// <param name="i"></param>
    private void CreateTextEffect(int effectIndex, GameObject obj, int i)
    {
        GameObject effectObj = null;
        // One feedback image per beat, attached to the first note; calls for other notes do
        // nothing.
        if (i == 0)
        {
            // A fresh note gets a new image. A reused note keeps its old one, whose alpha is faded
            // back to 1 over 0.1 seconds because ShowTips leaves it transparent.
            if (obj.transform.Find("EffectParent").childCount == 0)
            {
                effectObj = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/TextEffectObj"));
                effectObj.transform.SetParent(obj.transform.Find("EffectParent"));
                effectObj.transform.localPosition = new Vector3(0, 25, 0);
                effectObj.transform.localRotation = Quaternion.identity;
                effectObj.transform.localScale = Vector3.one;
            }
            else
            {
                effectObj = obj.transform.Find("EffectParent").GetChild(0).gameObject;
                DOTween.ToAlpha(() => effectObj.GetComponent<Image>().color,
                       x => effectObj.GetComponent<Image>().color = x, 1, 0.1f);
                effectObj.transform.localPosition = new Vector3(0, 25, 0);
                textEffectDic.Remove(0);
            }

            // Hidden until ShowTips shows it. ShowTips raises it from 25, so its y is reset here.
            effectObj.SetActive(false);
            // Add throws on a duplicate beat index; RecycleBeatObj removes the entry when the beat
            // is retired.
            textEffectDic.Add(effectIndex, effectObj);
        }
        else
        {
            return;
        }


    }

    /// <summary>
    /// 显示tips
    /// </summary>
    /// <param name="index"></param>
    private void ShowTips(int beatIndex, int index)
    {
        // Indexes textEffectDic before the ContainsKey test, so callers must check the key first,
        // as changeBeatNode does.
        if (!textEffectDic[beatIndex].activeInHierarchy)
        {
            textEffectDic[beatIndex].SetActive(true);
        }
        if (textEffectDic.ContainsKey(beatIndex))
        {
            textEffectDic[beatIndex].GetComponent<Image>().sprite = sprites[index];
            float tempNoteLength = 0;
            if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].upStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].upArpeggio != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].downStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].downArpeggio != 0)
            {
                // For a stroke block the tip rises to half the block's height plus 60, so 290 / 2
                // + 60 = 205 for six notes; plain notes rise to 60.
                tempNoteLength = ((musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[beatIndex].noteRenderArr.Length - 1) * renderInfor.spaceHeight + 40) / 2 + 60;
            }
            else
            {
                tempNoteLength = 60;
            }
            // Rises over 0.3 seconds, then fades to transparent over 0.4 seconds. changeBeatNode
            // calls this once per note child, so a multi-note beat starts the same tween several
            // times.
            textEffectDic[beatIndex].transform.DOLocalMoveY(tempNoteLength, 0.3f).OnComplete(() =>
            {
                DOTween.ToAlpha(() => textEffectDic[beatIndex].GetComponent<Image>().color,
                x => textEffectDic[beatIndex].GetComponent<Image>().color = x, 0, 0.4f);
            });
        }
    }

    /// <summary>
    /// 是否显示品数
    /// </summary>
    private void ShowFret(int Beatindex, GameObject obj, int noteIndex)
    {

        Transform fretObj = null;
        // Frets below 10 use the one-digit Fret1 child. Others use Fret2 and set its child 1 to
        // fret - 10, so fret 12 shows sprite 2 there. The unused child is hidden by sibling index
        // (1 or 0), so the prefab must keep Fret1 first and Fret2 second.
        if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].noteRenderArr[noteIndex].fret < 10)
        {
            fretObj = obj.transform.Find("Fret1");
            obj.transform.GetChild(1).gameObject.SetActive(false);
            fretObj.GetComponent<Image>().sprite = fretSprite[(int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].noteRenderArr[noteIndex].fret];
        }
        else
        {
            fretObj = obj.transform.Find("Fret2");
            fretObj.transform.GetChild(1).GetComponent<Image>().sprite = fretSprite[(int)musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].noteRenderArr[noteIndex].fret - 10];
            obj.transform.GetChild(0).gameObject.SetActive(false);
        }

        if (!fretObj.gameObject.activeInHierarchy)
        {
            fretObj.gameObject.SetActive(true);
        }
        // If the note is exactly one beat wide, the digit sits at x 20. A widened note shifts it
        // by half the extra width minus 10 from where it already is.
        if (Mathf.Abs(obj.GetComponent<RectTransform>().rect.width - musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[Beatindex]) < 0.00001f)
        {
            fretObj.localPosition = new Vector3(20, 0, 0);
        }
        else
        {
            fretObj.localPosition = new Vector3(obj.GetComponent<RectTransform>().rect.width / 2 - musicScoreRender.trackRenderArr[trackIndex].beatWidthArr[Beatindex] / 2 - 10 + fretObj.localPosition.x, 0, 0);
        }
        //如果是扫弦，则不显示数字品
        if (musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].upStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].upArpeggio != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].downStroke != 0 || musicScoreRender.trackRenderArr[trackIndex].beatRenderArr[Beatindex].downArpeggio != 0)
        {
            fretObj.gameObject.SetActive(false);
            Debug.Log("不显示品" + fretObj.gameObject.name);
        }
    }
    /// <summary>
    /// Puts every creation, recycle and hit cursor back to 0. It must be paired with clearing the
    /// per-beat maps, as Restart does, because the creation methods use Dictionary.Add, which
    /// throws on keys that are still present.
    /// </summary>
    public void ResetIndex()
    {
        createIndex = 0;
        recycleIndex = 0;
        collisionIndex = 0;
        CreatelyricsIndex = 0;
        recycleLycirsIndex = 0;
        choreIndex = 0;
        createChoreIndex = 0;
        recycleChoreIndex = 0;
        createChoreXOIndex = 0;
        recycleChoreXOIndex = 0;
    }

    /// <summary>
    /// 指定弦数和品数创建网格图
    /// </summary>
    private void CreateLiner()
    {
        // Draws one line per string, at the same y as that string's notes and as wide as this
        // panel. Each call adds a new set under LineParent without removing earlier lines.
        LineParent = GameObject.Find("LineParent");
        // Both handled string counts set cursorYvalue to 0, and other counts leave it unchanged.
        // This switch reads track 0, while the loop reads trackIndex.
        switch (musicScoreRender.trackRenderArr[0].stringNum)
        {
            case 4:
                cursorYvalue = 0;
                break;
            case 6:
                cursorYvalue = 0;
                break;
            default:
                break;
        }
        for (int i = 0; i < musicScoreRender.trackRenderArr[trackIndex].stringNum; i++)
        {
            float tempNote = 0;
            tempNote = xValue - (i) * (renderInfor.spaceHeight);

            GameObject line = Instantiate((GameObject)Resources.Load("AIGame/Prefabs/ChoreItem"));
            line.name = "ChoreItem" + (i + 1);
            line.transform.SetParent(LineParent.transform);
            line.transform.localPosition = new Vector3(0, tempNote, 0);
            line.transform.localScale = Vector3.one;
            line.transform.localRotation = Quaternion.identity;
            line.setContentSizeX(gameObject.getContentRectSize().x);
        }
    }

    /// <summary>
    /// 重新开始
    /// </summary>
    public void Restart()
    {
        // Returns to the start state. It clears lights and score, moves the strip back to
        // displacement 0, and destroys every beat, pooled and chord object. It then resets cursors
        // and maps, rebuilds the first beats and leaves scrolling stopped. Destroy takes effect at
        // the end of the frame.
        BLEHelper.instance.TurnOffAllLight();
        _resetGameScore();
        displacement = 0;
        beatParent.transform.localPosition = new Vector3(collisionPointX, GetComponent<RectTransform>().rect.height / 2, 0);

        foreach (Transform child in beatParent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        // Pooled beat objects are destroyed as well and the list emptied, so CreateBeat starts
        // from fresh instances.
        for (int i = 0; i < AIObjectPool.GetInstance.objPool.Count; i++)
        {
            GameObject.Destroy(AIObjectPool.GetInstance.objPool[i]);
        }
        ResetIndex();
        AIObjectPool.GetInstance.objPool.Clear();

        // noteColorIDDic and lyricsDic are not cleared here, so each beat keeps its first random
        // colours.
        beatDic.Clear();
        noteShadeDic.Clear();
        textEffectDic.Clear();
        choreDic.Clear();
        StrokeOrArrpeggioDic.Clear();
        fingerNumDic.Clear();
        choreXODic.Clear();
        // This chain empties only the first key it finds; gameObjPoolDic.Clear below then drops
        // all the pool lists.
        if (AIGameObjectPool.objPoolInstance.gameObjPoolDic.ContainsKey("fret"))
        {
            AIGameObjectPool.objPoolInstance.gameObjPoolDic["fret"].Clear();
        }
        else if (AIGameObjectPool.objPoolInstance.gameObjPoolDic.ContainsKey("chore"))
        {
            AIGameObjectPool.objPoolInstance.gameObjPoolDic["chore"].Clear();
        }
        else if (AIGameObjectPool.objPoolInstance.gameObjPoolDic.ContainsKey("choreXO"))
        {
            AIGameObjectPool.objPoolInstance.gameObjPoolDic["choreXO"].Clear();
        }
        else if (AIGameObjectPool.objPoolInstance.gameObjPoolDic.ContainsKey("fingerNum"))
        {
            AIGameObjectPool.objPoolInstance.gameObjPoolDic["fingerNum"].Clear();
        }
        for (int i = 0; i < choreParent.transform.childCount; i++)
        {
            GameObject.Destroy(choreParent.transform.GetChild(i).gameObject);
        }
        AIGameObjectPool.objPoolInstance.gameObjPoolDic.Clear();
        AIObjectPool.GetInstance.ResetPool();
        textEffectDic.Clear();
        // Rebuilds beats from index 0, with the cursors just reset.
        CreateBeat();
        // A running game stops without a countdown; a stopped one shows the countdown label, ready
        // for Play.
        if (isRun)
        {
            isTimer = 0;
            showTime.SetActive(false);
            isRun = false;
        }
        else
        {
            //重设界面到开始状态
            showTime.SetActive(true);
            showTime.transform.Find("ShowTime").GetComponent<Text>().text = curTime.ToString();
        }

        // With curPlayTime at 0, _playBG defers the track when ralvebexHeadTime is positive
        // (setting needSkipBgAudio), and starts it at 0 when the head time is 0.
        _stopBG();
        curPlayTime = 0;
        _playBG();
    }

    /// <summary>
    /// Sends one beat to recognition or, in teacher mode or with audio processing off, reports
    /// status 5 at once. Empty beats send nothing.
    /// </summary>
    private void _dispatchGameBeatRender(BeatRender beatRender)
    {
        if (beatRender.isEmpty == 1)
        {
            return;
        }
        if (enableAudioProcess && !isTeacherPlayMode)
        {
            audioEvent.timeStamp = AudioProcess.AudioProcess.getTimeStamp();
            audioEvent.soundArr = beatRender.soundArr;
            audioEvent.beatIndex = beatRender.beatRenderIndex;
            audioEvent.duration = beatRender.beatTime;
            audioEvent._tuneArr = musicScoreRender.trackRenderArr[trackIndex].tuneArr;
            audioEvent._adKey = musicScoreRender.trackRenderArr[trackIndex]._adKey;
            audioEvent.sfftFlag = 0;

            // With sfftFlag the event also carries the beat's reference frequencies, the
            // frequencies of recent earlier notes that may still ring, and a valid set built from
            // both.
            if (Singleton<ApplicationData>.Instance.sfftFlag)
            {
                audioEvent.sfftFlag = 1;

                // 创建吉他弦品数据
                int stringNum = musicScoreRender.trackRenderArr[trackIndex].stringNum;
                RALVEBEXParse.BeatRender[] beatRenders = musicScoreRender.trackRenderArr[trackIndex].beatRenderArr;
                int beatIndex = audioEvent.beatIndex;

                if (_isFirst)
                {
                    _isFirst = false;
                    audioEvent.sfft_isFirst = 1;
                }
                else
                {
                    audioEvent.sfft_isFirst = 0;
                }

                int capo = musicScoreRender.trackRenderArr[trackIndex].capo;

                int[] noteSoundArr = beatRender.soundArr;
                // soundArr holds (string number from 1, fret) pairs, so the note count is half its
                // length.
                int noteSoundArrLength = noteSoundArr.Length / 2;

                audioEvent.sfft_referFreArr = AlveLor.AudioSFFT.convertSoundArrToFreArr(stringNum, beatRender.soundArr, capo);
                
                // 设置isBeforeSame标识

                audioEvent.sfft_isBeforeSame = beatIndex > 0 && AudioProcess.AudioProcess.isSameBeatSound(beatRenders[beatIndex - 1].soundArr, beatRender.soundArr) ? 1 : 0;
                // 设置enableDetectEndPoint标识
                audioEvent.sfft_enableDetectEndPoint = 1;
                // Endpoint detection is turned off only when all of these hold: this beat repeats
                // the previous sound, the previous event had detection on, both beats are shorter
                // than 0.2 seconds, and both are strokes. sfft_isBeforeSame being 1 guarantees
                // beatIndex > 0, so beatRenders[beatIndex - 1] is valid.
                if (audioEvent.sfft_isBeforeSame == 1 && _lastDetect &&
                   beatRenders[beatIndex - 1].beatTime < 0.2 && beatRender.beatTime < 0.2)
                {
                    // 如果beat 拍值过短，即使需要检测断点也会出现有些字段检测不出来的情况，须将enableDetectEndPoint设为 0 
                    if (beatRenders[beatIndex - 1].upStroke != 0 || beatRenders[beatIndex - 1].downStroke != 0)
                    {
                        if (beatRender.upStroke != 0 || beatRender.downStroke != 0)
                        {
                            audioEvent.sfft_enableDetectEndPoint = 0;
                        }
                    }
                }
                _lastDetect = audioEvent.sfft_enableDetectEndPoint == 1;

                int findIndex = beatRender.beatRenderIndex;
                // Per-string table: -1 means nothing is known, -2 means the string is played in
                // this beat, and any other value is a ringing fret from an earlier beat.
                int[] soundArr = new int[stringNum];
                for (int i = 0; i < stringNum; i++)
                {
                    soundArr[i] = -1;
                }
                for (int i = 0; i < noteSoundArrLength; i++)
                {
                    int sound = noteSoundArr[i * 2] - 1;
                    soundArr[sound] = -2;
                }
                // Walks back from the previous beat, skipping empty beats and beats with the same
                // sound. The break at index 0 means beat 0 is never examined.
                while (findIndex != 0)
                {
                    --findIndex;

                    if (findIndex <= 0)
                    {
                        break;
                    }

                    RALVEBEXParse.BeatRender curBeatRender = beatRenders[findIndex];
                    if (curBeatRender.isEmpty == 1 ||
                       AudioProcess.AudioProcess.isSameBeatSound(curBeatRender.soundArr, beatRender.soundArr))
                    {
                        continue;
                    }

                    // An earlier beat counts as still ringing if, for a beat longer than 0.25 s,
                    // it started under 0.75 s earlier. For shorter beats it counts if the gap from
                    // its end is under 1 - beatTime: a 0.2 s beat at 5.0 s and an earlier beat at
                    // 4.3 s lasting 0.1 s leave a 0.6 s gap, under 0.8. The first beat that fails
                    // ends the walk.
                    if ((beatRender.beatTime > 0.25 &&
                            (beatRender.beatOffsetTime - curBeatRender.beatOffsetTime) < 0.75)
                       || (beatRender.beatTime <= 0.25 && (beatRender.beatOffsetTime - (curBeatRender.beatOffsetTime + curBeatRender.beatTime)) < (1 - beatRender.beatTime)))
                    {
                        int[] curSoundArr = curBeatRender.soundArr;
                        int curLength = curSoundArr.Length / 2;
                        for (int i = 0; i < curLength; ++i)
                        {
                            int sound = curSoundArr[i * 2] - 1;
                            int fret = curSoundArr[i * 2 + 1];
                            // The nearest earlier beat wins for each string, and strings played
                            // now (-2) are never overwritten.
                            if (soundArr[sound] == -1)
                            {
                                soundArr[sound] = fret;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Rebuilds the pairs format, keeping only strings with a ringing fret.
                List<int> soundLst = new List<int>();
                for (int i = 0; i < stringNum; i++)
                {
                    if (soundArr[i] != -1 && soundArr[i] != -2)
                    {
                        soundLst.Add(i + 1);
                        soundLst.Add(soundArr[i]);
                    }
                }
                soundArr = soundLst.ToArray();

                audioEvent.sfft_tieFreArr = AlveLor.AudioSFFT.convertSoundArrToFreArr(stringNum, soundArr, capo);
                audioEvent.sfft_validFreArr = AlveLor.AudioSFFT.validFreArr(noteSoundArr, stringNum, capo, audioEvent.sfft_referFreArr, audioEvent.sfft_tieFreArr);
            }
            dispatchGameAudioEvent(audioEvent);
            // In the Windows or macOS editor a result is reported immediately; the random draw is
            // overwritten with 0, so each beat reports status 0.
            if (enableAudioProcess &&
                (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor))
            {
                System.Random rd = new System.Random();
                int i = rd.Next(5);
                i = 0;
                audioCallBack(i, beatRender.beatRenderIndex, 0, 0);
            }
        }
        else
        {
            // Status 5 scores 60 and shows tip sprite 0, with the same green as the other non-zero
            // statuses.
            audioCallBack(5, beatRender.beatRenderIndex, 0, 0);

        }

    }

    /// <summary>
    /// 识别结果回调
    /// </summary>
    /// <param name="status"> 0，没有声音，1，准确的声音，2，偏差声音，3,错误的声音</param>
    /// <param name="reserve">返回该节奏的索引</param>
    /// <param name="isExistEndPoint">paramenter 为 1 ，则代表播放的节奏自动停止播放，状态为下个节奏的播放
    /// paramenter 为 2 ，则代表检测到下一个节奏，该节奏结束</param>
    /// <param name="offsetTime">再延迟结束某个节奏的时间，例如offsetTime为 150 时，则代表偏离状态后，150ms再某个节奏结束播放状态，修改为下个节奏的播放</param>
    [MonoPInvokeCallback(typeof(AudioProcess.CallBackDelegate))]
    private static void audioCallBack(int status, int reserve, int isExistEndPoint, int offsetTime)
    {
        // Static because it is registered with native code; it forwards through panelManager.
        // reserve is the beat index.
        Debug.Log("audioCallBack status:" + status + " ,reserve:" + reserve);
        // With sfftFlag the raw status is remapped using offsetTime before it is used.
        if (Singleton<ApplicationData>.Instance.sfftFlag)
        {
            status = AudioProcess.AudioProcess.getNewStatus(status, offsetTime);
        }
        // On Android the result is queued to the main thread with Loom, so that Unity objects are
        // touched only there; on other platforms it is handled immediately.
        if (PlatformUtil.isAndroid())
        {
           
            Loom.QueueOnMainThread(() => { panelManager.dealAudioCallBack(status, reserve); });
        }
        else
        {
            panelManager.dealAudioCallBack(status, reserve);
        }

    }
    /// <summary>
    /// Scores the result first, then recolours the beat if it is still on screen.
    /// </summary>
    private void dealAudioCallBack(int status, int reserve)
    {
        //全局刷新
        updateGameScore(status);
        //局部刷新
        panelManager.changeBeatNode(panelManager, status, reserve);

    }
    /// <summary>
    /// Does nothing for beats already recycled or never given a feedback image. Otherwise every
    /// note child of the beat is recoloured: red for status 0, green with a tip for statuses 1 to
    /// 5. Statuses outside 0 to 5 change nothing.
    /// </summary>
    private void changeBeatNode(AIGameManager panelManagerIns, int status, int reserve)
    {
        GameObject obj = null;
        if (beatDic.ContainsKey(reserve))
        {
            obj = beatDic[reserve];
        }
        else
        {
            return;
        }
        if (obj != null && textEffectDic.ContainsKey(reserve))
        {
            for (int i = 0; i < beatDic[reserve].transform.childCount; i++)
            {
                if (beatDic[reserve].transform.GetChild(i).name.Contains("NoteItem"))
                {
                    switch (status)
                    {
                        case 0:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(187f / 255, 65f / 255, 70f / 255);
                            break;
                        case 1:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(121f / 255, 144f / 255, 98f / 255);
                            ShowTips(reserve, 1);
                            break;
                        case 2:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(121f / 255, 144f / 255, 98f / 255);
                            ShowTips(reserve, 1);
                            break;
                        case 3:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(121f / 255, 144f / 255, 98f / 255);
                            ShowTips(reserve, 2);
                            break;
                        case 4:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(121f / 255, 144f / 255, 98f / 255);
                            ShowTips(reserve, 2);
                            break;
                        case 5:
                            beatDic[reserve].transform.GetChild(i).GetComponent<Image>().color = new Color(121f / 255, 144f / 255, 98f / 255);
                            ShowTips(reserve, 0);
                            break;
                        default:
                            break;
                    }

                }

            }

        }
    }

    #region Sound
    /// <summary>
    /// Brings up the native engine in a fixed order: reset the session, create, initialise,
    /// register audioCallBack, start the engine and tuning, then set the tuning calculation and
    /// debug flags.
    /// </summary>
    private void initAudioWarp()
    {
        AudioProcess.AudioProcess.resetAudioSession();
        AudioProcess.AudioProcess.create(32000, 3, 0);
        AudioProcess.AudioProcess.audioInit();
        AudioProcess.AudioProcess.audioCallBackWith(audioCallBack, 1);
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startTune();
        AudioProcess.AudioProcess.enableTuneCal(0);
        AudioProcess.AudioProcess.debugFree(1);

    }

    /// <summary>
    /// Registers the callback again and enables recognition. resetAudioES then sets the play type
    /// and ES from whether a background file has been found so far.
    /// </summary>
    public void startAudioProcess()
    {
        AudioProcess.AudioProcess.audioCallBackWith(audioCallBack, 1);
        AudioProcess.AudioProcess.enableRecognize(1);
        resetAudioES();
    }

    /// <summary>
    /// Only on Android are the callback and recognition switched off.
    /// </summary>
    private void stopAudioProcess()
    {
        if (PlatformUtil.isAndroid())
        {
            AudioProcess.AudioProcess.setAndroidCallbackNone();
            AudioProcess.AudioProcess.enableRecognize(0);
        }
    }

    #endregion

    #region Control BgMusic

    /// <summary>
    /// Stops and removes every track and forgets the background file.
    /// </summary>
    private void clearAllTracks()
    {
        hasBackAudioFile = false;
        AudioProcess.AudioProcess.stopAllTracks();
        AudioProcess.AudioProcess.clearAllTracks();
    }

    /// <summary>
    /// Replaces all tracks with the file at audioPath when it exists. File.Exists returns false for
    /// a missing, null or empty path, and in that case play type and ES are turned off.
    /// </summary>
    public void addAudioTrackName(String audioPath)
    {
        clearAllTracks();
        if (System.IO.File.Exists(audioPath))
        {
            Debug.Log("add backAudioPath = " + audioPath);
            hasBackAudioFile = true;
            // The track length is the score's totalTime truncated to a whole number, so 123.9
            // gives 123.
            AudioProcess.AudioProcess.addAudioTrackFileName(audioPath, (int)musicScoreRender.totalTime);
            _setPlayType(1);
            _enableES(1);
            Debug.Log("背景音乐1");
        }
        else
        {
            Debug.Log("背景音乐2");
            hasBackAudioFile = false;
            _setPlayType(0);
            _enableES(0);
        }
    }

    /// <summary>
    /// True only when both the user setting and a found file allow background audio.
    /// </summary>
    public bool BgMusicOn()
    {
        return enableBackAudioPlay && hasBackAudioFile;
    }

    /// <summary>
    /// Unlike setBackAudioEnable, this ignores enableBackAudioPlay and looks only at
    /// hasBackAudioFile.
    /// </summary>
    private void resetAudioES()
    {
        if (hasBackAudioFile)
        {
            _setPlayType(1);
            _enableES(1);
        }
        else
        {
            _setPlayType(0);
            _enableES(0);
        }
    }

    /// <summary>
    /// Seeks track 0 only; _skipBgAudioTime seeks tracks 0 and 1.
    /// </summary>
    private void setTrackStartTime(float time)
    {
        AudioProcess.AudioProcess.setTrackStartTime(0, time);
    }

    /// <summary>
    /// Play type and ES are on only when audio is enabled and a file exists.
    /// </summary>
    public void setBackAudioEnable(bool enable)
    {
        enableBackAudioPlay = enable;
        if (enable && hasBackAudioFile)
        {
            _setPlayType(1);
            _enableES(1);
        }
        else
        {
            _setPlayType(0);
            _enableES(0);
        }
    }

    /// <summary>
    /// Starts background audio at the point matching curPlayTime. With a head time of 2.0 s and
    /// curPlayTime of 5.0 s, the track is seeked to 3.0 s. With curPlayTime 0 the start is
    /// deferred, and _skipBgAudioTime starts it once curPlayTime reaches 2.0.
    /// </summary>
    private void _playBG()
    {
        // At any other rate the track is not started, and any deferred start is cancelled.
        if (speedValue != 1)
        {
            // 暂时不需要播放
            needSkipBgAudio = false;
            return;
        }

        if (enableBackAudioPlay && hasBackAudioFile)
        {
            if (curPlayTime >= ralvebexHeadTime)
            {
                float playTime = curPlayTime - ralvebexHeadTime;
                setTrackStartTime(playTime);
                _playAllTracks();
            }
            else
            {
                needSkipBgAudio = true;
            }
        }
    }

    /// <summary>
    /// Stops only when a file was loaded; needSkipBgAudio is left as it was.
    /// </summary>
    private void _stopBG()
    {
        if (hasBackAudioFile)
        {
            _stopAllTracks();
        }
    }

    /// <summary>
    /// Called every running frame. It starts a deferred track at most once, because it clears
    /// needSkipBgAudio first.
    /// </summary>
    private void _skipBgAudioTime()
    {
        if (enableBackAudioPlay && hasBackAudioFile)
        {
            if (needSkipBgAudio && curPlayTime >= ralvebexHeadTime)
            {
                needSkipBgAudio = false;
                float playTime = curPlayTime - ralvebexHeadTime;
                AudioProcess.AudioProcess.setTrackStartTime(0, playTime);
                AudioProcess.AudioProcess.setTrackStartTime(1, playTime);
                _playAllTracks();
            }
        }
    }

    private void _enableES(int flag)
    {
        AudioProcess.AudioProcess.enableES(flag);
    }

    private void _setPlayType(int type)
    {
        AudioProcess.AudioProcess.setPlayType(type);
    }

    //播放后台音轨，和谱面同步
    private void _playAllTracks()
    {
        AudioProcess.AudioProcess.playAllTracks();
    }

    private void _stopAllTracks()
    {
        AudioProcess.AudioProcess.stopAllTracks();
    }

    /// <summary>
    /// Hands the filled event to the native engine.
    /// </summary>
    private void dispatchGameAudioEvent(AudioProcess.AudioEvent audioEvent)
    {
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

    #endregion

    #region gameScore
    /// <summary>
    /// Sets up scoring with weights 20, 40 and 60, which updateGameScore reuses as result values,
    /// plus two rule rows, then registers OnGameScoreUpdate. initData registers the same handler
    /// again.
    /// </summary>
    private void initGameScore()
    {
        float[] weightlist = { 20, 40, 60 };
        float[][] rulelist = {
            new float[]{1f, 5f, 30f, 40f, 70f},
            new float[]{1f, 10f, 35f, 45f, 70f}
        };
        GameScore.GameScoreClass.init(weightlist);
        //添加规则是可以添加权重，权重值要和前面设置weightlist一致。
        GameScore.GameScoreClass.addRule(rulelist, 0);
        GameScore.GameScoreClass.OnGameScoreUpdate = OnGameScoreUpdate;
    }
    /// <summary>
    /// Maps a status to a weight: 1 gives 20; 4 gives 40; 2, 3 and 5 give 60; 0 or any other status
    /// gives 0, which matches none of the weights.
    /// </summary>
    private void updateGameScore(int status)
    {
        int result = 0;
        //0，没有声音，1，准确的声音，2，偏差声音，3,错误的声音
        if (status == 1)
        {
            result = 20;
        }
        else if (status == 4)
        {
            result = 40;
        }
        else if (status == 5 || status == 2 || status == 3)
        {
            result = 60;
        }
        GameScore.GameScoreClass.update(result);
    }
    /// <summary>
    /// Keeps the latest score so it can be passed to the game-over event.
    /// </summary>
    private void OnGameScoreUpdate(GameScore.GameScore gameScore)
    {
        _curGameScore = gameScore;
        Debug.Log("OnGameScoreUpdate " + gameScore.curTotalScore);
        //发送给面板的分数信息
        onGameScoreChanged(_curGameScore);
    }
    /// <summary>
    /// Zeroes the stored total and resets the library's data; Restart calls this.
    /// </summary>
    private void _resetGameScore()
    {
        _curGameScore.curTotalScore = 0f;
        GameScore.GameScoreClass.resetData();
    }
    #endregion
}
