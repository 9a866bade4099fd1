/*
 * Data comes in through initData or loadResource, which install a MusicScoreRender, create the
 * MIDI player for it and rebuild the nodes of track 0. The clock is _curPlayTime in seconds.
 * Update advances it by frame time times speed, steps curBeatIndex forward and hands each newly
 * reached beat to dispatchBeat. Every jump in time (progress, beat selection, timeline events)
 * goes through updateBeatIndex, which also shifts the nodes. Native recognition results reach a
 * static callback that forwards them to the static instance, so only the layer that last
 * registered it gets beat results. Loading calls Clear first, which stops playback and frees the
 * previous MIDI player and any render this layer parsed itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AOT;
using BIT;
using RALVEBEXParse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// 横向曲谱层：用 CC* 节点画出音轨的小节、节拍、和弦与歌词，按曲谱的节拍时间走播放时钟（倍速、倒计时、循环小节、伴奏音轨、
// MIDI 与节拍器），曲谱随时间左移；评分模式下把每个节拍交给识别，按识别结果计分；播放、暂停、结束、选节拍、点和弦、识别数据回调给课程录制/练习界面
public class CCStaveLayer : MonoBehaviour, IBITResourcePlayObject, IBITResourceRecognizeObject, IDragHandler, IPointerClickHandler
{
    [Serializable]
    public class GameScoreEvent : UnityEvent<GameScore.GameScore> { }

    /// <summary>
    /// Raised from OnGameScoreUpdate each time GameScoreClass recomputes, and from PlaybackData
    /// when recorded totals are replayed.
    /// </summary>
    public GameScoreEvent onGameScoreChanged = new GameScoreEvent();
    public GameScoreEvent onStaveGameOverEvent = new GameScoreEvent();
    public Action<ChordNodeInfor> onChordClickEvent;
    /// <summary>
    /// When false, Pause and startRun do not toggle the engine's calculation and dispatchBeat sends
    /// nothing; initAudioWarp sets it to true.
    /// </summary>
    public bool enableAudioProcess = false;
    /// <summary>
    /// Gates OnPointerClick; beat selection also needs the layer stopped and not counting down.
    /// </summary>
    public bool enableSelectBeat = false;

    //弦线；小节与节拍、和弦、歌词三层随播放一起左移
    public GameObject stringContentNode;
    public GameObject contentNode;
    public GameObject chordNode;
    public GameObject lyricsNode;

    //歌词在弦下方、和弦在弦上方占的高度
    private const float LyricsHeight = 50f;
    private const float ChordSpace = 20f;

    /// <summary>
    /// The native recognition callback is static, so results are routed through this field; the
    /// last layer to call initAudioWarp or setRecognizeEnable receives them.
    /// </summary>
    private static CCStaveLayer instance;

    private MusicScoreRender _musicScoreRender;
    private IntPtr _musicScoreRenderPtr = IntPtr.Zero;
    /// <summary>
    /// True only when this layer parsed the score itself through initData; renders taken from the
    /// BITParse cache are not freed here.
    /// </summary>
    private bool ownRender = false;
    /// <summary>
    /// Needed because the render is a value that cannot be null; totalTime, updateMIDITracks and
    /// Clear check it before touching the render or the MIDI player.
    /// </summary>
    private bool hasRender = false;
    private BITResource _curBITResource;
    private int trackIndex = 0;
    /// <summary>
    /// Beats of the current track, indexed in step with beatNodes; lookups scan it assuming
    /// beatOffsetTime rises with the index.
    /// </summary>
    private BeatRender[] beatRenderArr = new BeatRender[0];
    private int curBeatIndex = 0;
    private float _curPlayTime = 0f;
    private float speed = 1f;
    private bool isRunning = false;
    private bool isGameOver = false;
    /// <summary>
    /// Seconds left in the lead-in; any negative value means no countdown is running, and Update
    /// treats 0 or more as counting.
    /// </summary>
    private float countdownLeft = -1f;
    private bool cycleEnable = false;
    /// <summary>
    /// Cycle bounds in seconds on the same clock as _curPlayTime, set from whole measures by
    /// setCycleSelectFromTo.
    /// </summary>
    private float cycleStartTime = 0f;
    private float cycleEndTime = 0f;
    private GameMode gameMode = GameMode.GameMode_Practice;
    private StaveShowStyle showStyle = StaveShowStyle.FullScreen;
    private bool recognizeEnable = false;
    /// <summary>
    /// Not used for recognition here; it is only handed to recognizeClickCallback when the
    /// recognize button is tapped.
    /// </summary>
    private int recongnizeMode = 2;
    private bool enableBackAudioPlay = false;
    /// <summary>
    /// Set once a backing file that exists has been added and cleared by clearAllTracks; together
    /// with enableBackAudioPlay it decides whether MIDI or the backing tracks sound.
    /// </summary>
    private bool hasBackAudioFile = false;
    private bool isMetronomeOn = false;
    private GameScore.GameScore curGameScore;

    private RenderInfor renderInfor;
    private CCStaveSpriteSet spriteSet;
    private GameObject spriteNode;
    private GameObject cursorNode;
    private Text calLyricsSpanText;
    /// <summary>
    /// Transforms of the beat nodes in the order they were built, so index i here is beat i of
    /// beatRenderArr; OnPointerClick scans their x positions.
    /// </summary>
    private List<Transform> beatNodes = new List<Transform>();
    /// <summary>
    /// A quarter of the view width: the cursor sits there, and every node class receives the same
    /// offset so that position 0 of the score lines up with the cursor.
    /// </summary>
    private float cursorOffsetWidth = 0f;
    //曲谱是片段时（BITParse 截取），MIDI 放的是整首：片段在整首中的开始时间，以及头部小节时长
    private float slicedOffsetTime = 0f;
    private float headTime = 0f;
    /// <summary>
    /// Set by playMIDI while the clock is still inside the head measures of a slice; Update clears
    /// it and jumps MIDI once headTime is reached.
    /// </summary>
    private bool needSkipMIDI = false;

    private onPlayCallBack playCallback;
    private onPlayCallBack playAfterCountdownCallback;
    private onPauseCallBack pauseCallback;
    private onEndCallBack endCallback;
    private onScrollCallBack scrollCallback;
    private onSetIndexCallBack setIndexCallback;
    private onStaveDataCallBack staveDataCallback;
    private onResRemoveCallBack removeCallback;
    private onRecognizeClickCallback recognizeClickCallback;

    public static CCStaveLayer Create()
    {
        // The layer starts inactive; Show parents and activates it.
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/Stave/CCStaveLayer"));
        CCStaveLayer layer = obj.GetComponent<CCStaveLayer>();
        obj.SetActive(false);
        return layer;
    }

    public MusicScoreRender musicScoreRender
    {
        get { return _musicScoreRender; }
    }

    public IntPtr musicScoreRenderPtr
    {
        get { return _musicScoreRenderPtr; }
    }

    //秒
    public float totalTime
    {
        // Zero until a render is installed, which makes getPlayProgress return 0 and clamps
        // setPlayProgress to time 0.
        get { return hasRender ? _musicScoreRender.totalTime : 0f; }
    }

    public float curPlayTime
    {
        get { return _curPlayTime; }
    }

    #region 数据
    public void initData(string ralvebexName, string ralvebexPath, RenderInfor renderInfor)
    {
        Clear();
        this.renderInfor = renderInfor;
        // A path, when given, wins over the bare name for locating the file.
        string path = UtilTools.findRalvebexPath(string.IsNullOrEmpty(ralvebexPath) ? ralvebexName : ralvebexPath);
        // The render is marked as owned, so a later Clear frees the native score with
        // ralvebex_free.
        setMusicScoreRender(RALVEBEXParse.RALVEBEXParse.parse(path, 1, renderInfor, 0, 0), RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr(), true);
    }

    private void setMusicScoreRender(MusicScoreRender render, IntPtr renderPtr, bool own)
    {
        // The fields are set before initMIDIPlayer, which reads the render pointer and, through
        // updateMIDITracks, needs hasRender to be true.
        _musicScoreRender = render;
        _musicScoreRenderPtr = renderPtr;
        hasRender = true;
        ownRender = own;
        initMIDIPlayer();
        // Track 0 is shown first; ChangeTrack builds the nodes and resets time and score.
        ChangeTrack(0);
    }

    //曲谱资源：先用 BITParse 解析课程时缓存的曲谱，没有再读文件
    private void loadResource(BITResource bitResource)
    {
        string name;
        int startIndex, endIndex;
        VideoStaveData videoStave = bitResource.data as VideoStaveData;
        if (videoStave != null)
        {
            name = videoStave.ralvebexName;
            startIndex = videoStave.startIndex;
            endIndex = videoStave.endIndex;
        }
        else
        {
            StaveData stave = (StaveData)bitResource.data;
            name = stave.ralvebexName;
            startIndex = stave.startIndex;
            endIndex = stave.endIndex;
        }
        // The cache key combines the last path segment with the slice's beat range, so the same
        // file with a different range is a different entry.
        string key = BITParse.BITParse.getMusicScoreRenderKeyname(UtilTools.getLastPath(name), startIndex, endIndex);
        if (BITParse.BITParse.hasMusicScoreRender(key))
        {
            Clear();
            renderInfor = BITParse.BITParse.renderInfor;
            // Offset and head time are stored for slices so that playMIDI can line up the
            // whole-piece MIDI with the slice.
            slicedOffsetTime = BITParse.BITParse.getMusicScoreSlicedOffsetTime(key);
            headTime = BITParse.BITParse.getMusicScoreSlicedHeadTime(key);
            setMusicScoreRender(BITParse.BITParse.getMusicScoreRender(key), BITParse.BITParse.getMusicScoreRenderPtr(key), false);
        }
        else
        {
            string lessonId = Singleton<LessonData>.Instance.getCurrentLessonId();
            // Without a cached render the score is parsed from the lesson folder and owned by this
            // layer; slice offsets stay at 0 because initData clears them.
            initData(name, Util.URLtoLessonPath(name, lessonId), BITParse.BITParse.renderInfor);
        }
    }

    public void ChangeTrack(int index)
    {
        trackIndex = index;
        beatRenderArr = new BeatRender[0];
        // An index past the last track leaves beatRenderArr empty, so buildStave only clears the
        // containers and the layer shows no notes.
        if (_musicScoreRender.trackRenderArr != null && index < _musicScoreRender.trackRenderArr.Length)
        {
            TrackRender track = _musicScoreRender.trackRenderArr[index];
            beatRenderArr = track.beatRenderArr ?? new BeatRender[0];
        }
        buildStave();
        // Reset after building returns the clock to 0 or to the cycle start and moves the fresh
        // nodes to that position.
        Reset();
    }

    public int getMeasureCount()
    {
        if (_musicScoreRender.trackRenderArr == null || trackIndex >= _musicScoreRender.trackRenderArr.Length)
        {
            return 0;
        }
        return _musicScoreRender.trackRenderArr[trackIndex].measureRenderLength;
    }

    public float getBeatIndexOffsetTime(int beatIndex)
    {
        // Any index outside the beats maps to time 0, so a bad index from a timeline event jumps
        // to the start.
        if (beatIndex < 0 || beatIndex >= beatRenderArr.Length)
        {
            return 0f;
        }
        return beatRenderArr[beatIndex].beatOffsetTime;
    }

    //释放自己解析的曲谱（BITParse 缓存的由它释放）
    public void Clear()
    {
        // Pause(false) stops MIDI and backing tracks without calling pauseCallback.
        Pause(false);
        clearAllTracks();
        clearStave();
        if (hasRender)
        {
            // The MIDI player exists only once a render was installed, so it is freed only then.
            MidiPlayer.free();
        }
        if (ownRender && _musicScoreRenderPtr != IntPtr.Zero)
        {
            RALVEBEXParse.RALVEBEXParse.ralvebex_free(_musicScoreRenderPtr);
        }
        _musicScoreRender = default(MusicScoreRender);
        hasRender = false;
        _musicScoreRenderPtr = IntPtr.Zero;
        ownRender = false;
        beatRenderArr = new BeatRender[0];
        slicedOffsetTime = 0f;
        headTime = 0f;
    }
    #endregion

    #region 曲谱节点
    //用 CC* 节点画出当前音轨：小节线与符杠、节拍的品位与休止、和弦图、歌词
    private void buildStave()
    {
        // The containers are emptied first, so a track change never leaves old nodes behind.
        clearStave();
        if (beatRenderArr.Length == 0)
        {
            return;
        }
        initNodePools();
        TrackRender track = _musicScoreRender.trackRenderArr[trackIndex];
        int stringNum = track.stringNum;
        // Example: spaceHeight 20 with 6 strings gives a stave 120 high and string lines at y 10,
        // 30, 50, 70, 90 and 110.
        float stringHeight = renderInfor.spaceHeight * stringNum;
        cursorOffsetWidth = renderInfor.viewWidth / 4;
        float[] stringYArr = new float[stringNum];
        for (int i = 0; i < stringNum; i++)
        {
            stringYArr[i] = renderInfor.spaceHeight / 2 + i * renderInfor.spaceHeight;
        }
        // CCCalculationManager keeps these as static fields, so they are set before the Cal*
        // calls, which run on this shared state.
        CCCalculationManager.spaceHeight = renderInfor.spaceHeight;
        CCCalculationManager.stringNum = stringNum;
        CCCalculationManager.stringYArr = stringYArr;
        CCCalculationManager.CalNoteBackNodeUVI(beatRenderArr);
        CCCalculationManager.CalMeasureNodeUVI(track.measureRenderArr, beatRenderArr, renderInfor.baseNoteWidth);

        stringContentNode.setPositionY(LyricsHeight);
        contentNode.setPositionY(LyricsHeight);
        // Chords sit above the strings: with LyricsHeight 50, a stave 120 high and ChordSpace 20,
        // chordNode is at y 190.
        chordNode.setPositionY(LyricsHeight + stringHeight + ChordSpace);
        for (int i = 0; i < stringNum; i++)
        {
            GameObject line = lineNode("string-" + i, new Vector2(renderInfor.viewWidth, 2));
            line.setAnchorPoint(new Vector2(0, 0.5f));
            line.setPosition(new Vector2(0, stringYArr[i]));
            stringContentNode.addChild(line);
        }
        // The cursor is made once and parented beside stringContentNode rather than inside it, so
        // clearStave does not remove it and moveStave does not shift it.
        if (cursorNode == null)
        {
            cursorNode = lineNode("cursorNode", new Vector2(2, stringHeight));
            cursorNode.setParent(stringContentNode.getParent());
        }
        cursorNode.setAnchorPoint(new Vector2(0.5f, 0));
        cursorNode.setPosition(new Vector2(cursorOffsetWidth, LyricsHeight));

        for (int i = 0; i < track.measureRenderLength; i++)
        {
            CCMeasureNode measureNode = new CCMeasureNode();
            measureNode.cursorOffsetWidth = cursorOffsetWidth;
            measureNode.spaceHeight = renderInfor.spaceHeight;
            measureNode.baseNoteWidth = renderInfor.baseNoteWidth;
            measureNode.beatRenderArr = beatRenderArr;
            measureNode.beatCount = beatRenderArr.Length;
            measureNode.measureRenderArr = track.measureRenderArr;
            measureNode.measureRender = track.measureRenderArr[i];
            measureNode.measureCount = track.measureRenderLength;
            measureNode.spriteSet = spriteSet;
            measureNode.stringNum = stringNum;
            measureNode.spriteNode = spriteNode;
            measureNode.yArr = stringYArr;
            measureNode.initMeasureNode();
            measureNode.drawMeasureNode(false, false);
            if (i == 0)
            {
                // Only the first measure draws the capo and tuning marks.
                measureNode.drawCapoTune(track.capo, track.tuneArr, track.instrument, stringNum, 0);
            }
            contentNode.addChild(measureNode.getGameObject());
        }
        for (int i = 0; i < beatRenderArr.Length; i++)
        {
            CCBeatNode beatNode = new CCBeatNode();
            beatNode.cursorOffsetWidth = cursorOffsetWidth;
            beatNode.spaceHeight = renderInfor.spaceHeight;
            beatNode.baseNoteWidth = renderInfor.baseNoteWidth;
            beatNode.measureRenderArr = track.measureRenderArr;
            beatNode.beatRender = beatRenderArr[i];
            beatNode.beatRenderArr = beatRenderArr;
            beatNode.beatCount = beatRenderArr.Length;
            beatNode.spriteSet = spriteSet;
            beatNode.stringNum = stringNum;
            beatNode.spriteNode = spriteNode;
            beatNode.yArr = stringYArr;
            beatNode.initBeatNode();
            beatNode.drawBeatNode(false);
            beatNode.getGameObject().name = "ccNode-b-" + i;
            contentNode.addChild(beatNode.getGameObject());
            // Beat transforms are recorded in the same loop that numbers the beats, which keeps
            // beatNodes aligned with beatRenderArr.
            beatNodes.Add(beatNode.getGameObject().transform);
        }
        ChordRender[] chordRenderArr = track.chordRenderArr ?? new ChordRender[0];
        for (int i = 0; i < chordRenderArr.Length; i++)
        {
            CCChordNode node = new CCChordNode();
            node.cursorOffsetWidth = cursorOffsetWidth;
            node.chordRender = chordRenderArr[i];
            node.chordRenderIndex = chordRenderArr[i].chordRenderIndex;
            node.beatRenderIndex = chordRenderArr[i].beatRenderIndex;
            node.curStringNum = stringNum;
            node.spriteSet = spriteSet;
            node.spriteNode = spriteNode;
            node.initChordNode();
            node.drawChordNode(false);
            // The chord is copied into a local inside the loop so that each click handler keeps
            // its own chord.
            ChordRender chordRender = chordRenderArr[i];
            ClickListener.Get(node.getGameObject().getChildByName("chordClickBg")).onClick = obj => onChordClick(chordRender);
            chordNode.addChild(node.getGameObject());
        }
        LyricsRender[] lyricsRenderArr = track.lyricsRenderArr ?? new LyricsRender[0];
        // Lyric spacing is measured with the off-screen calLyricsSpanText before the lyric nodes
        // read it.
        CCCalculationManager.CalLyricsSpan(calLyricsSpanText, beatRenderArr, lyricsRenderArr);
        for (int i = 0; i < lyricsRenderArr.Length; i++)
        {
            CCLyricsNode node = new CCLyricsNode();
            node.cursorOffsetWidth = cursorOffsetWidth;
            node.lyricsIndex = i;
            node.lyricsRender = lyricsRenderArr[i];
            node.lyricsRenderArr = lyricsRenderArr;
            node.beatRenderArr = beatRenderArr;
            node.spriteSet = spriteSet;
            node.spriteNode = spriteNode;
            node.initLyricsNode();
            node.drawLyricsNode(false);
            lyricsNode.addChild(node.getGameObject());
        }
    }

    private void clearStave()
    {
        beatNodes.Clear();
        foreach (GameObject node in new[] { stringContentNode, contentNode, chordNode, lyricsNode })
        {
            if (node != null)
            {
                // A container that is not assigned is skipped.
                node.removeAllChildren();
            }
        }
    }

    //横线（弦、光标）：拉长的 unitBar
    private GameObject lineNode(string name, Vector2 size)
    {
        GameObject node = spriteNode.clone(true);
        node.name = name;
        node.SetActive(true);
        node.setSprite(spriteSet.unitBarSprite, true);
        // The unit bar sprite is scaled to the size wanted: a bar 4 pixels wide stretched to 800
        // gets x scale 200.
        node.setScale(size.x / spriteSet.unitBarSprite.rect.width, size.y / spriteSet.unitBarSprite.rect.height);
        node.setColor(Color.gray);
        return node;
    }

    //节点对象池（与竖版乐谱同名），横版的和弦多一个点击区
    private void initNodePools()
    {
        // spriteNode doubles as the flag that the pools exist, so pools are created only on the
        // first build.
        if (spriteNode != null)
        {
            return;
        }
        spriteSet = Singleton<CCStaveSpriteSet>.Instance;
        spriteSet.setOnParent(gameObject);
        spriteNode = Resources.Load<GameObject>("Prefabs/Stave/spriteNode").clone();
        spriteNode.setParent(gameObject);
        spriteNode.SetActive(false);
        // Note circles are drawn with a radius of half the note background sprite's width.
        CCCalculationManager.radius = spriteSet.noteBackgroundSprite.rect.width / 2;

        ObjectPool pool = ObjectPool.getInstance();
        pool.createPool("spriteNode", 300, spriteNode);
        Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>
        {
            { "unitBarNode", spriteSet.unitBarSprite }, { "deadNode", spriteSet.deadSprite }, { "dottedNode", spriteSet.dottedSprite },
            { "doubleDottedNode", spriteSet.doubleDottedSprite }, { "backNode1", spriteSet.noteBackgroundSprite }, { "chordClickBg", spriteSet.alphaSprite },
            { "chord_x", spriteSet.chordLetterSpriteMap["x"] }, { "chord_o", spriteSet.chordLetterSpriteMap["o"] }, { "chord_-", spriteSet.chordLetterSpriteMap["-"] },
            { "chordTable6x4", spriteSet.chordTableSpriteMap["6x4"] }, { "chordTable4x4", spriteSet.chordTableSpriteMap["4x4"] }
        };
        for (int i = 0; i < 10; i++)
        {
            sprites["noteNumNode-" + i] = spriteSet.noteNumSpriteMap[i.ToString()];
        }
        // One clone is re-skinned for each entry and passed to createPool under that entry's name,
        // then destroyed after the loop.
        GameObject node = spriteNode.clone(true);
        foreach (KeyValuePair<string, Sprite> item in sprites)
        {
            node.setSprite(item.Value, true);
            pool.createPool(item.Key, 100, node);
        }
        node.destroy();

        pool.createPool("ccNode", 300, textNode(null, 0));
        Font font = (Font)Resources.Load("Font/PingFang", typeof(Font));
        pool.createPool("lyricsNode", 100, textNode(font, CCLyricsNode.LyricsFontSize));
        // A text node kept outside the pools, only for measuring lyrics in CalLyricsSpan.
        calLyricsSpanText = textNode(font, CCLyricsNode.LyricsFontSize).GetComponent<Text>();
        calLyricsSpanText.gameObject.setParent(gameObject);
        GameObject chordName = textNode((Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf"), 30);
        chordName.GetComponent<Text>().alignment = TextAnchor.UpperCenter;
        pool.createPool("chordNameNode", 50, chordName);
        GameObject backNode = Resources.Load<GameObject>("Prefabs/Stave/BackNode").clone();
        backNode.SetActive(false);
        pool.createPool("backNode", 200, backNode);
        GameObject measureNode = Resources.Load<GameObject>("Prefabs/Stave/PointNode").clone();
        measureNode.GetComponent<MeshRenderer>().material.color = UtilTools.hexToColor("0x949494");
        measureNode.SetActive(false);
        pool.createPool("measureNode", 100, measureNode);
    }

    //没有图片的节点，font 不为空时带一个黑色文字
    private GameObject textNode(Font font, int fontSize)
    {
        GameObject node = spriteNode.clone(true);
        // The SpriteRenderer is removed so the node shows no image, only text when a font is
        // given.
        node.GetComponent<SpriteRenderer>().destroy();
        node.SetActive(false);
        if (font != null)
        {
            Text text = node.AddComponent<Text>();
            text.color = Color.black;
            text.font = font;
            text.fontSize = fontSize;
        }
        return node;
    }

    //当前时间在曲谱上的位置：所在节拍的起点加上节拍内走过的比例
    private float playWidth()
    {
        if (beatRenderArr.Length == 0)
        {
            return 0f;
        }
        BeatRender beat = beatRenderArr[curBeatIndex];
        // Example: a beat starting at 2.0 s lasting 0.5 s, with the clock at 2.25 s, gives rate
        // 0.5, so the position is beatOffsetWidth plus half the beat's width; Clamp01 keeps it
        // within the beat.
        float rate = beat.beatTime > 0 ? Mathf.Clamp01((_curPlayTime - beat.beatOffsetTime) / beat.beatTime) : 0f;
        return beat.beatOffsetWidth + rate * beat.beatWidth;
    }

    //曲谱左移，让当前位置停在光标处
    private void moveStave()
    {
        float x = -playWidth();
        // stringContentNode is not shifted, so the strings stay still while notes, chords and
        // lyrics slide under the cursor.
        foreach (GameObject node in new[] { contentNode, chordNode, lyricsNode })
        {
            if (node != null)
            {
                node.setPositionX(x);
            }
        }
    }

    //选节拍：点中曲谱上的位置，跳到该处的节拍并回调 setIndex（小节序号、节拍序号）
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!enableSelectBeat || isRunning || countdownLeft >= 0 || beatRenderArr.Length == 0)
        {
            return;
        }
        // The touch is converted into contentNode's local space, with half a unit of slack so a
        // tap exactly on a node's edge selects that node.
        float x = contentNode.transform.InverseTransformPoint(eventData.position).x + 0.5f;
        int beatIndex = 0;
        // Linear scan for the last beat node at or left of the touch; a tap left of the first beat
        // selects beat 0.
        while (beatIndex + 1 < beatNodes.Count && beatNodes[beatIndex + 1].localPosition.x <= x)
        {
            beatIndex++;
        }
        _curPlayTime = beatRenderArr[beatIndex].beatOffsetTime;
        updateBeatIndex();
        if (setIndexCallback != null)
        {
            setIndexCallback(this, beatRenderArr[beatIndex].measureRenderIndex, beatIndex);
        }
    }

    //点和弦：和弦图的数据交给 onChordClickEvent
    private void onChordClick(ChordRender chordRender)
    {
        ChordNodeInfor infor = new ChordNodeInfor();
        infor.name = chordRender.markName;
        infor.baseFret = chordRender.baseFret;
        infor.fretArr = UtilTools.sbyteArrToIntArr(chordRender.fretArr);
        infor.fingerArr = UtilTools.sbyteArrToIntArr(chordRender.fingerArr);
        if (onChordClickEvent != null)
        {
            onChordClickEvent(infor);
        }
    }
    #endregion

    #region 播放
    //countdown：先倒数一小节再走；x：从该进度开始（<0 不变）；playSpeed：倍速（<=0 不变）
    public void Play(bool countdown, float x = -1f, float playSpeed = -1f)
    {
        // After the end the clock is rewound first, otherwise it would start at totalTime and end
        // again at once.
        if (isGameOver)
        {
            Reset();
        }
        if (x >= 0)
        {
            setPlayProgress(x);
        }
        if (playSpeed > 0)
        {
            setSpeed(playSpeed);
        }
        if (playCallback != null)
        {
            // playCallback fires before any countdown, with 1 as its last argument when a
            // countdown follows; playAfterCountdownCallback reports the real start later.
            playCallback(this, speed, (int)BITPlayMode.BITPlayMode_FreePlay, getPlayProgress(), countdown ? 1 : 0);
        }
        if (countdown)
        {
            // Update counts countdownLeft down and calls startRun when it goes negative.
            countdownLeft = countdownSeconds();
        }
        else
        {
            startRun();
        }
    }

    public void Pause()
    {
        Pause(true);
    }

    private void Pause(bool notify)
    {
        // A running countdown also counts as playing, so cancelling it reports a pause.
        bool wasPlaying = isRunning || countdownLeft >= 0;
        isRunning = false;
        countdownLeft = -1f;
        MidiPlayer.stop();
        if (enableAudioProcess)
        {
            AudioProcess.AudioProcess.enableCal(0);
        }
        if (hasBackAudioFile)
        {
            AudioProcess.AudioProcess.stopAllTracks();
        }
        if (notify && wasPlaying && pauseCallback != null)
        {
            pauseCallback(this, getPlayProgress());
        }
    }

    public void Reset()
    {
        Pause(false);
        isGameOver = false;
        // A cycle makes the start of the loop the rest position instead of 0.
        _curPlayTime = cycleEnable ? cycleStartTime : 0f;
        updateBeatIndex();
        curGameScore.curTotalScore = 0f;
        if (gameMode == GameMode.GameMode_Score)
        {
            GameScore.GameScoreClass.resetData();
            Singleton<PlayData>.Instance.play_beats_status_arr.Clear();
        }
    }

    public void setSpeed(float playSpeed)
    {
        // The speed before the change is compared with the one after it; backing audio is only
        // touched when the speed crosses 1x while running.
        bool wasOriginalSpeed = speed == 1f;
        speed = playSpeed;
        MidiPlayer.setSpeed(playSpeed);
        // Score MIDI tracks are switched on whenever the speed is not 1x, because backing tracks
        // only play at 1x.
        updateMIDITracks();
        if (isRunning && hasBackAudioFile && wasOriginalSpeed != (speed == 1f))
        {
            if (speed == 1f)
            {
                playBackAudio();
            }
            else
            {
                AudioProcess.AudioProcess.stopAllTracks();
            }
        }
    }

    public float getPlayProgress()
    {
        return totalTime > 0 ? _curPlayTime / totalTime : 0f;
    }

    //循环播放时只在循环的小节里
    public void setPlayProgress(float progress)
    {
        _curPlayTime = Mathf.Clamp01(progress) * totalTime;
        // Example: with a cycle of 4 s to 8 s, a progress that maps to 10 s is moved back to 4 s;
        // the end bound itself is also outside.
        if (cycleEnable && (_curPlayTime < cycleStartTime || _curPlayTime >= cycleEndTime))
        {
            _curPlayTime = cycleStartTime;
        }
        updateBeatIndex();
    }

    private float countdownSeconds()
    {
        int tempo = _musicScoreRender.tempo > 0 ? _musicScoreRender.tempo : 60;
        // Four beats of lead-in: tempo 120 gives 2 s, and a tempo of 0 or less is treated as 60,
        // giving 4 s.
        return 4 * 60f / tempo;
    }

    private void startRun()
    {
        // Clearing countdownLeft first keeps Update from starting the run a second time.
        countdownLeft = -1f;
        isRunning = true;
        if (enableAudioProcess)
        {
            AudioProcess.AudioProcess.enableCal(1);
        }
        playBackAudio();
        playMIDI();
        if (beatRenderArr.Length > 0)
        {
            // The beat under the clock is dispatched at once, because the Update loop only
            // dispatches beats reached later.
            dispatchBeat(beatRenderArr[curBeatIndex]);
        }
        if (playAfterCountdownCallback != null)
        {
            playAfterCountdownCallback(this, speed, (int)BITPlayMode.BITPlayMode_FreePlay, getPlayProgress(), 0);
        }
    }

    void Update()
    {
        if (countdownLeft >= 0)
        {
            countdownLeft -= Time.deltaTime;
            // Any time left over in the frame after the countdown reaches zero is not added to the
            // clock.
            if (countdownLeft < 0)
            {
                startRun();
            }
            // The clock does not advance while counting down.
            return;
        }
        if (!isRunning)
        {
            return;
        }
        _curPlayTime += Time.deltaTime * speed;
        if (cycleEnable && _curPlayTime >= cycleEndTime)
        {
            // Wrapping restarts backing audio and MIDI at the cycle start and dispatches its first
            // beat; updateBeatIndex has already moved the nodes, so the frame returns early.
            _curPlayTime = cycleStartTime;
            updateBeatIndex();
            playBackAudio();
            playMIDI();
            if (beatRenderArr.Length > 0)
            {
                dispatchBeat(beatRenderArr[curBeatIndex]);
            }
            return;
        }
        // Several beats can be passed in one long frame; each is dispatched in order so none is
        // skipped for recognition.
        while (curBeatIndex + 1 < beatRenderArr.Length && beatRenderArr[curBeatIndex + 1].beatOffsetTime <= _curPlayTime)
        {
            curBeatIndex++;
            dispatchBeat(beatRenderArr[curBeatIndex]);
        }
        moveStave();
        if (needSkipMIDI && _curPlayTime >= headTime)
        {
            needSkipMIDI = false;
            // The head of the slice has been played, so MIDI jumps to where the slice sits in the
            // whole piece.
            MidiPlayer.startAtTime(slicedOffsetTime);
        }
        // The clock is clamped so the view and progress stop exactly at the end.
        if (_curPlayTime >= totalTime)
        {
            _curPlayTime = totalTime;
            playEnd();
        }
    }

    private void updateBeatIndex()
    {
        // A full scan from beat 0, so it works for jumps backwards as well as forwards.
        curBeatIndex = 0;
        while (curBeatIndex + 1 < beatRenderArr.Length && beatRenderArr[curBeatIndex + 1].beatOffsetTime <= _curPlayTime)
        {
            curBeatIndex++;
        }
        moveStave();
    }

    private void playEnd()
    {
        // Pause(false) is used so that the end reports through endCallback and not pauseCallback.
        Pause(false);
        // isGameOver makes the next Play rewind before starting.
        isGameOver = true;
        if (endCallback != null)
        {
            endCallback(this);
        }
        if (gameMode == GameMode.GameMode_Score || gameMode == GameMode.GameMode_TeacherPlay)
        {
            // The game-over event carries the latest score, and only fires in score and
            // teacher-play modes.
            onStaveGameOverEvent.Invoke(curGameScore);
        }
    }

    //循环播放 fromIndex 到 toIndex 小节
    public void setCycleSelectFromTo(int fromIndex, int toIndex)
    {
        float start = -1f, end = 0f;
        foreach (BeatRender beat in beatRenderArr)
        {
            // Beats are in time order, so the first match gives the start and the last match gives
            // the end. Example: measures 2 to 3, beats starting at 4.0 s, last beat at 7.5 s
            // lasting 0.5 s, gives a cycle of 4.0 s to 8.0 s.
            if (beat.measureRenderIndex >= fromIndex && beat.measureRenderIndex <= toIndex)
            {
                if (start < 0)
                {
                    start = beat.beatOffsetTime;
                }
                end = beat.beatOffsetTime + beat.beatTime;
            }
        }
        if (start < 0)
        {
            // A range with no beats leaves any earlier cycle as it was.
            return;
        }
        cycleEnable = true;
        cycleStartTime = start;
        cycleEndTime = end;
        // Reset moves the clock to the new cycle start.
        Reset();
    }

    public void clearCycleSelect()
    {
        // Only the flag is cleared; the clock stays where it is and the next Reset goes back to 0.
        cycleEnable = false;
    }

    public void setGameMode(GameMode mode)
    {
        gameMode = mode;
        if (mode == GameMode.GameMode_Score)
        {
            // Score mode sets up the weights and rules and hooks the score update before any beat
            // result arrives.
            initGameScore();
        }
    }
    #endregion

    #region 显示
    public void setStaveShowStyle(StaveShowStyle style)
    {
        showStyle = style;
        changeScrollViewSize();
    }

    //全屏或下半屏铺满父节点
    public void changeScrollViewSize()
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        // Full screen fills the parent; any other style fills only its lower half.
        rect.anchorMax = new Vector2(1f, showStyle == StaveShowStyle.FullScreen ? 1f : 0.5f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        Show(parent, bitResource, mode);
    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        gameObject.setParent(parent);
        gameObject.SetActive(true);
        // Showing the same resource again keeps the loaded score, its position and its settings.
        if (_curBITResource == null || _curBITResource.id != bitResource.id || !hasRender)
        {
            _curBITResource = bitResource;
            loadResource(bitResource);
        }
        // Branch mode shows full screen with recognition on; every other mode shows the lower half
        // with recognition off.
        setStaveShowStyle(mode == BITShowMode.BITShowMode_Branch ? StaveShowStyle.FullScreen : StaveShowStyle.BottomHalfScreen);
        setRecognizeEnable(mode == BITShowMode.BITShowMode_Branch);
    }

    public void Hidden()
    {
        Pause(false);
        setRecognizeEnable(false);
        gameObject.SetActive(false);
    }

    public bool isShowing()
    {
        return gameObject.isVisible();
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    //暂停时左右拖动曲谱改变进度（向左拖往后走），回调 scroll
    public void OnDrag(PointerEventData eventData)
    {
        float width = gameObject.GetComponent<RectTransform>().rect.width;
        if (isRunning || countdownLeft >= 0 || width <= 0)
        {
            return;
        }
        // Progress changes by the drag as a fraction of the layer's width: width 1000 and a drag
        // of -100 moves progress forward by 0.1.
        setPlayProgress(getPlayProgress() - eventData.delta.x / width);
        if (scrollCallback != null)
        {
            scrollCallback(this, getPlayProgress(), 0f);
        }
    }
    #endregion

    #region 时间轴回放
    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f)
    {
        if (!(bitEvent.obj is BITEvent_Play playEvent))
        {
            return;
        }
        // A recorded speed of 0 or less falls back to the playback speed alone; otherwise the two
        // multiply.
        setSpeed(playEvent.speed > 0 ? playEvent.speed * bitSpeed : bitSpeed);
        // The time is the recorded start plus the elapsed recording time scaled by speed. Example:
        // x 0.25 of 120 s, event at 10000 ms, curTime 14000 ms, speed 1 gives 30 + 4 = 34 s,
        // capped at totalTime.
        _curPlayTime = Mathf.Min(playEvent.x * totalTime + (curTime - bitEvent.absoluteTime) / 1000f * speed, totalTime);
        updateBeatIndex();
        if (isPlay)
        {
            // The clock starts directly, without countdown, play callbacks or dispatch of the
            // current beat.
            isRunning = true;
            playBackAudio();
            playMIDI();
        }
    }

    public void BITPause(BITEvent? bitEvent = null, bool userPaused = false)
    {
        Pause(false);
        if (bitEvent.HasValue && bitEvent.Value.obj is BITEvent_Pause pauseEvent)
        {
            // A recorded pause also restores the position it was made at.
            setPlayProgress(pauseEvent.x);
        }
    }

    //拖动曲谱：取不晚于当前时间的最后一个位置
    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {
        if (!(bitEvent.obj is BITEvent_Scroll scrollEvent) || scrollEvent.children == null)
        {
            return;
        }
        // Child times are offsets from the previous child, so they add up from the event's start.
        // Example: start 1000 with offsets 200, 300, 500 gives 1200, 1500, 2000; at curTime 1600
        // the first two moves apply and the second one's position remains.
        int time = bitEvent.absoluteTime;
        foreach (BITEventData_Move move in scrollEvent.children)
        {
            time += move.time;
            if (time > curTime)
            {
                break;
            }
            setPlayProgress(move.x);
        }
    }

    //回放老师弹奏的判定结果：把不晚于当前时间的最后一次总分显示出来
    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {
        if (!(bitEvent.obj is BITEvent_StaveData dataEvent) || dataEvent.children == null)
        {
            return;
        }
        int time = bitEvent.absoluteTime;
        foreach (BITEventData_StaveData data in dataEvent.children)
        {
            time += data.time;
            if (time > curTime)
            {
                break;
            }
            // Later entries overwrite earlier ones, leaving the last total not after curTime.
            curGameScore.curTotalScore = data.totalScore;
        }
        // Raised even when no entry was reached, so listeners see the current score.
        onGameScoreChanged.Invoke(curGameScore);
    }

    public void DoEvent(BITEvent bitEvent, int curTime)
    {
        if (bitEvent.type == BITEventType.BITEventType_SetIndex)
        {
            BITEvent_SetIndex setIndexEvent = (BITEvent_SetIndex)bitEvent.obj;
            _curPlayTime = getBeatIndexOffsetTime(setIndexEvent.beatIndex);
            updateBeatIndex();
        }
        if (bitEvent.type == BITEventType.BITEventType_Recognize)
        {
            setRecognizeEnable(((BITEvent_SetRecognize)bitEvent.obj).isTurn == 1);
        }
    }
    #endregion

    #region 回调注册
    public void registerPlayCallback(onPlayCallBack callback)
    {
        playCallback = callback;
    }

    public void registerPlayAfterCountdownCallback(onPlayCallBack callback)
    {
        playAfterCountdownCallback = callback;
    }

    public void registerPauseCallback(onPauseCallBack callback)
    {
        pauseCallback = callback;
    }

    public void registerEndCallback(onEndCallBack callback)
    {
        endCallback = callback;
    }

    public void registerScrollCallback(onScrollCallBack callback)
    {
        scrollCallback = callback;
    }

    public void registerSetIndexCallback(onSetIndexCallBack callback)
    {
        setIndexCallback = callback;
    }

    public void registerStaveDataCallback(onStaveDataCallBack callback)
    {
        staveDataCallback = callback;
    }

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            // The close button is moved under this layer so it shows and hides with it.
            closeObj.setParent(gameObject);
            ClickListener.Get(closeObj).onClick = onRemoveClick;
        }
        removeCallback = callback;
    }

    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1 = null)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(gameObject, ResourceType.ResourceType_Stave, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0));
            ClickListener.Get(itemOperate.removeObj).onClick = onRemoveClick;
            ClickListener.Get(itemOperate.recognizeObj).onClick = onRecognizeClick;
            ClickListener.Get(itemOperate.playObj).onClick = onPlayClick;
        }
        removeCallback = callback;
        recognizeClickCallback = callback1;
    }

    //操作条的播放按钮（编辑器里）：停着就从当前位置走，走着就停
    private void onPlayClick(GameObject obj)
    {
        if (isRunning || countdownLeft >= 0)
        {
            Pause();
        }
        else
        {
            Play(false);
        }
    }

    private void onRemoveClick(GameObject obj)
    {
        if (removeCallback != null)
        {
            // The owner is told before the layer hides itself.
            removeCallback(this);
        }
        Hidden();
    }

    private void onRecognizeClick(GameObject obj)
    {
        if (recognizeClickCallback != null)
        {
            recognizeClickCallback(this, ResourceType.ResourceType_Stave, recongnizeMode);
        }
    }
    #endregion

    #region 识别与计分
    //曲谱层自己建的识别引擎：节拍交给它识别
    public void initAudioWarp()
    {
        instance = this;
        enableAudioProcess = true;
        AudioProcess.AudioProcess.resetAudioSession();
        // Mode 3 combines the rhythm bit 1 and the tuning bit 2 of the engine's mode bits.
        AudioProcess.AudioProcess.create(32000, 3, 0);
        AudioProcess.AudioProcess.audioInit();
        // Results for mode 1, rhythm recognition, come to the static audioCallBack, which forwards
        // to instance set above.
        AudioProcess.AudioProcess.audioCallBackWith(audioCallBack, 1);
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startTune();
        // Tuning runs but its calculation is switched off.
        AudioProcess.AudioProcess.enableTuneCal(0);
    }

    public void setRecognizeEnable(bool enable)
    {
        recognizeEnable = enable;
        // Taking instance here moves beat results to this layer even when another layer created
        // the engine.
        instance = this;
        if (enable)
        {
            //课程里的曲谱用课程的识别引擎：节拍结果回到这一层
            AudioProcess.AudioProcess.audioCallBackWith(audioCallBack, 1);
        }
        AudioProcess.AudioProcess.enableRecognize(enable ? 1 : 0);
    }

    public void setRecognizeMode(int mode)
    {
        recongnizeMode = mode;
    }

    //把进入的节拍交给识别，结果从 audioCallBack 回来
    private void dispatchBeat(BeatRender beatRender)
    {
        // Empty beats are not sent, so no result arrives for them.
        if (!enableAudioProcess || !recognizeEnable || beatRender.isEmpty == 1)
        {
            return;
        }
        TrackRender track = _musicScoreRender.trackRenderArr[trackIndex];
        AudioProcess.AudioEvent audioEvent = new AudioProcess.AudioEvent();
        audioEvent.timeStamp = AudioProcess.AudioProcess.getTimeStamp();
        audioEvent.soundArr = beatRender.soundArr;
        audioEvent.beatIndex = beatRender.beatRenderIndex;
        audioEvent.duration = beatRender.beatTime;
        audioEvent._tuneArr = track.tuneArr;
        audioEvent._adKey = track._adKey;
        // sfftFlag 0 leaves the SFFT arrays null; audioDispatch then sends them with length 0.
        audioEvent.sfftFlag = 0;
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

    [MonoPInvokeCallback(typeof(AudioProcess.CallBackDelegate))]
    static void audioCallBack(int status, int reserve, int isExistEndPoint, int offsetTime)
    {
        if (instance != null)
        {
            // reserve is passed as the beat index.
            instance.dealAudioCallBack(status, reserve);
        }
    }

    //status：0 没有声音，1 准确，2 偏差，3 错误；reserve 为节拍序号
    private void dealAudioCallBack(int status, int beatIndex)
    {
        if (gameMode == GameMode.GameMode_Score)
        {
            // Result values match the weights given to GameScoreClass.init: status 1 gives 20,
            // status 4 gives 40, statuses 2, 3 and 5 give 60, and anything else gives 0.
            int result = status == 1 ? 20 : status == 4 ? 40 : (status == 2 || status == 3 || status == 5) ? 60 : 0;
            GameScore.GameScoreClass.update(result);
            // Each raw status is kept in PlayData in arrival order; Reset clears the list in score
            // mode.
            Singleton<PlayData>.Instance.play_beats_status_arr.Add(status);
        }
        if (staveDataCallback != null)
        {
            // The callback runs in every mode and reports the total score as an integer.
            staveDataCallback(this, beatIndex, status, (int)curGameScore.curTotalScore);
        }
    }

    private void initGameScore()
    {
        float[] weightlist = { 20, 40, 60 };
        float[][] rulelist = {
            new float[]{1f, 5f, 30f, 40f, 70f},
            new float[]{1f, 10f, 35f, 45f, 70f}
        };
        GameScore.GameScoreClass.init(weightlist);
        GameScore.GameScoreClass.addRule(rulelist, 0);
        // Each update from GameScoreClass comes back through OnGameScoreUpdate, which stores and
        // republishes it.
        GameScore.GameScoreClass.OnGameScoreUpdate = OnGameScoreUpdate;
    }

    private void OnGameScoreUpdate(GameScore.GameScore gameScore)
    {
        curGameScore = gameScore;
        onGameScoreChanged.Invoke(gameScore);
    }
    #endregion

    #region 伴奏与节拍器
    public void addAudioTrackName(string audioPath, TrackAudioType trackAudioType)
    {
        // A path that does not exist is ignored and hasBackAudioFile keeps its value.
        if (File.Exists(audioPath))
        {
            hasBackAudioFile = true;
            // Total time is passed as whole seconds, truncated: 95.7 s becomes 95.
            AudioProcess.AudioProcess.addAudioTrackFileName(audioPath, (int)totalTime);
            // With backing enabled at 1x, the score MIDI tracks switch off from now on.
            updateMIDITracks();
        }
    }

    private void clearAllTracks()
    {
        hasBackAudioFile = false;
        // Tracks are stopped before they are cleared.
        AudioProcess.AudioProcess.stopAllTracks();
        AudioProcess.AudioProcess.clearAllTracks();
    }

    public void setBackAudioEnable(bool enable)
    {
        enableBackAudioPlay = enable;
        updateMIDITracks();
        if (isRunning)
        {
            if (enable)
            {
                playBackAudio();
            }
            else if (hasBackAudioFile)
            {
                AudioProcess.AudioProcess.stopAllTracks();
            }
        }
    }

    //伴奏只在原速时播放，从当前时间开始
    private void playBackAudio()
    {
        if (BgMusicOn() && speed == 1f)
        {
            // Only tracks 0 and 1 are positioned at the current time before all tracks start.
            AudioProcess.AudioProcess.setTrackStartTime(0, _curPlayTime);
            AudioProcess.AudioProcess.setTrackStartTime(1, _curPlayTime);
            AudioProcess.AudioProcess.playAllTracks();
        }
    }

    public bool BgMusicOn()
    {
        return enableBackAudioPlay && hasBackAudioFile;
    }

    public void turnOnMetronome()
    {
        isMetronomeOn = true;
        updateMIDITracks();
    }

    public void turnOffMetronome()
    {
        isMetronomeOn = false;
        updateMIDITracks();
    }

    //MIDI：没有伴奏或变速时放乐谱各音轨，节拍器是最后一条音轨
    private void initMIDIPlayer()
    {
        string sf2Path = Application.streamingAssetsPath + "/MIDI/default.sf2";
        // On Android the soundfont is read from the persistent data folder instead of streaming
        // assets.
        if (PlatformUtil.isAndroid())
        {
            sf2Path = Application.persistentDataPath + "/default.sf2";
        }
        MidiPlayer.createWithMSRender(_musicScoreRenderPtr, sf2Path);
        updateMIDITracks();
    }

    private void updateMIDITracks()
    {
        if (!hasRender)
        {
            return;
        }
        // Example: backing enabled and present at 1x gives scoreOn false, so MIDI plays only the
        // metronome when it is on; at 0.5x the score tracks play again.
        bool scoreOn = !BgMusicOn() || speed != 1f;
        for (int i = 0; i < _musicScoreRender.trackNum; i++)
        {
            if (scoreOn)
            {
                MidiPlayer.turnOnTrack(i);
            }
            else
            {
                MidiPlayer.turnOffTrack(i);
            }
        }
        if (isMetronomeOn)
        {
            // The metronome is the track just after the score's last track, at index trackNum.
            MidiPlayer.turnOnTrack(_musicScoreRender.trackNum);
        }
        else
        {
            MidiPlayer.turnOffTrack(_musicScoreRender.trackNum);
        }
    }

    //片段的头部小节放整首的头部，之后跳到片段在整首中的位置
    private void playMIDI()
    {
        // Example: slicedOffsetTime 30 s, headTime 4 s. At clock 2 s MIDI starts at 2 s and Update
        // jumps to 30 s when the clock reaches 4 s; at clock 10 s MIDI starts at 10 - 4 + 30 = 36
        // s. Without a slice offset MIDI starts at the clock time.
        needSkipMIDI = slicedOffsetTime > 0 && _curPlayTime < headTime;
        MidiPlayer.startAtTime(slicedOffsetTime > 0 && !needSkipMIDI ? _curPlayTime - headTime + slicedOffsetTime : _curPlayTime);
    }
    #endregion
}
