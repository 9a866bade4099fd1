/*
 * Drives a vertical, scrolling tablature view and its playback. initData takes parsed score render
 * data, builds one cell per line holding measure, beat, lyric and chord nodes, and then starts an
 * audio-processing engine and a MIDI player for the chosen track. While running, Update advances a
 * judge line across the current beat at that beat's width-per-time speed times speedValue, derives
 * curPlayTime from its position, steps the beat and line indices when beat ends are crossed, and
 * restarts MIDI or backing tracks at sliced-time boundaries. A tap on the view maps its screen
 * point to a line and beat and moves the judge line there. Recognition results come back through a
 * static native callback that recolours that beat's background nodes, and with a connected
 * Bluetooth device on a four-string track each new beat also sends light commands. initData
 * depends on the spriteNode template and the sprite set that Start prepares.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using AudioProcess;
using System.Diagnostics;
using RALVEBEXParse;
using System.IO;
using AOT;


/*竖版的乐谱盘
 * */
 public class StaveVerticalLayer : MonoBehaviour {

	/// <summary>
	/// Template for the "staveVerticalCell" object pool registered in dealObjPool.
	/// </summary>
	public GameObject cellPrefab;
	/// <summary>
	/// Receives the click listener set up in Start; its rect height is used to turn tap positions
	/// into content coordinates.
	/// </summary>
	public GameObject scrollViewObj; 
	/// <summary>
	/// Parent of the line cells and, for lines no wider than the view, of the judge line and the
	/// selection highlight; its anchored Y is what _moveLineToTop tweens.
	/// </summary>
	public GameObject scrollContentObj; 

	public Text titleText;

	public delegate void StaveEvent();
	/// <summary>
	/// Raised when a tap lands on a beat while playback is running and the tap has paused it.
	/// </summary>
	public StaveEvent onStavePauseEvent;
	/// <summary>
	/// Raised once, when the judge line passes the end of the last beat.
	/// </summary>
	public StaveEvent onStavePlayEndEvent;

	/// <summary>
	/// Multiplies the judge line's per-frame movement; at any value other than 1.0, _playBG starts
	/// no backing audio.
	/// </summary>
	private float speedValue = 1.0f;

	//单例
	private static StaveVerticalLayer staveLayer;

	//对象池和回收站
	private Stack<GameObject> reuseCells = new Stack<GameObject>();
    private List<GameObject> willRemoveObjs = new List<GameObject>();

	//渲染对象
	private GameObject spriteNode;
	/// <summary>
	/// Taken from the CCStaveSpriteSet singleton in dealSpriteSetPrefab and set to null in _clear.
	/// </summary>
	private CCStaveSpriteSet spriteSet;

	/// <summary>
	/// The node builders are single shared instances: every create*Node call reconfigures the same
	/// object, so each call's GameObject must be taken before the next call.
	/// </summary>
	private CCMeasureNode ccMeasureNode = new CCMeasureNode();
	private CCBeatNode ccBeatNode = new CCBeatNode();
	private CCChordNode ccChordNode = new CCChordNode();
	private CCLyricsNode ccLyricsNode = new CCLyricsNode();

	//render信息
	private RenderInfor renderInfor;
	/// <summary>
	/// Lines in display order; _lineOfPointY and refreshView read offsetY as the line's distance
	/// from the top of the content.
	/// </summary>
	private LineRender[] lineRenderArr;
	/// <summary>
	/// Maps a beat index to the line that contains it; filled by _spreadBeatOfLineIndexArr and read
	/// by _beatOfIndex.
	/// </summary>
	private int[] beatOfLineIndexArr;

	//music info
	private MusicScoreRender msRender;
	/// <summary>
	/// All tracks of the score; only the entry at curTrackIndex is drawn.
	/// </summary>
	private TrackRender[] trackRenderArr; //多音轨
	private MeasureRender[] measureRenderArr;
	private BeatRender[] beatRenderArr;
    private LyricsRender[] lyricsRenderArr;
	private ChordRender[] chordRenderArr;
	/// <summary>
	/// measureCount and beatCount come from the track's declared render lengths rather than the
	/// array lengths.
	/// </summary>
	private int measureCount;
	private int beatCount;
	private int curTrackIndex;

	private int curInstrument;
	private int curStringNum;
	/// <summary>
	/// Horizontal speed of each beat: its width divided by its duration, used both to move the
	/// judge line and to turn its position back into time.
	/// </summary>
	private float[] beatSpeedArr;
	
	/// <summary>
	/// Glyph source text, chord characters and/or the full lyrics, assigned to allTextStrNode.
	/// </summary>
	private string allTextStr;
	private GameObject allTextStrNode;
    /// <summary>
    /// Inactive Text used only by CCCalculationManager.CalLyricsSpan to measure lyric widths.
    /// </summary>
    private Text calLyricsSpanText;

	/// <summary>
	/// Set to the screen height in Start; used for scroll limits, initial cell building and
	/// visibility checks.
	/// </summary>
	private float scrollViewHeight;
	/// <summary>
	/// Vertical centre of each string within the string area.
	/// </summary>
	private float[] stringYArr; 
	/// <summary>
	/// Height of the string area: spaceHeight times the string count.
	/// </summary>
	private float stringContentHeight;
	/// <summary>
	/// Bottom of the last line, applied as the scroll content's height.
	/// </summary>
	private float staveContentHeight;


	//选中的节拍
	private GameObject selectedNode;
	/// <summary>
	/// Position of the selection highlight, kept in step with the judge line during playback.
	/// </summary>
	private int selectedBeatIndex;
	private int selectedLineIndex;

	//定位线
	private GameObject judgeLineNode;
	/// <summary>
	/// Index of the beat the judge line is in; _moveAndCollision advances it and setJudgeLineNode
	/// and onScrollClick overwrite it.
	/// </summary>
	private int curBeatIndex;
	private int curLineIndex;

	//控制做信息
	private int isRun;
	/// <summary>
	/// Set when playback passes the last beat; the next Play then calls Reset to start from the
	/// top.
	/// </summary>
	private bool isGameOver;
	/// <summary>
	/// Score time at the judge line, recomputed by _updateCurTime; MIDI and backing tracks start
	/// from it.
	/// </summary>
	private float curPlayTime;
	private float totalTime;
	/// <summary>
	/// Chooses in reseuAudioTrackSlient which backing track is muted.
	/// </summary>
	private GameMode curGameMode;

	//音频信息
	private bool enableMIDIPlay = true; //当前是播放midi
	/// <summary>
	/// Set when MIDI was started before the sliced head time, so _skipMIDITime restarts it once
	/// that time is reached.
	/// </summary>
	private bool needSkipMIDI;
	private bool isMetronomeOn;

	//statistic
	private float ralvebexHeadTime;
	/// <summary>
	/// The two sliced times shift the MIDI and backing start positions in _playMIDI, _skipMIDITime,
	/// _playBG and _skipBgAudioTime.
	/// </summary>
	private float ralvebexSlicedHeadTime;
	private float ralvebexSlicedOffsetTime;

    //MP3 backaudio player
    bool enableAudioProcess = false; //是否自带声音分析处理
    private bool enableBackAudioPlay = true; //播放的时候，伴奏是否开启
	private bool hasBackAudioFile; //如果有伴奏，在停止播放伴奏和midi后，会暂停模拟流，即一开始就有音频卡顿。
	/// <summary>
	/// Set when backing audio could not start because curPlayTime was before ralvebexHeadTime;
	/// _skipBgAudioTime starts it later.
	/// </summary>
	private bool needSkipBgAudio;
	/// <summary>
	/// Backing file paths in the order they were added to the audio engine, so a list position is
	/// also that track's engine index.
	/// </summary>
	private List<string> bgAudioPathArr;
	/// <summary>
	/// Maps each backing track type to its position in bgAudioPathArr; only one track per type can
	/// be added.
	/// </summary>
	private Dictionary<TrackAudioType, int> bgAudioTypeIndex;

    //记录没有渲染过的beatIndex对应的chord数据
    private sbyte[] _nextChordData = null;
    /// <summary>
    /// Pending chord frets for the Bluetooth lights: the last beat with fretArr seen ahead of
    /// playback, together with its beat index and measure index.
    /// </summary>
    private int _nextChordIndex = 0;
    private int _nextChordMeasureIndex = 0;
    /// <summary>
    /// Extra string/fret pairs for a beat in the pending chord's measure whose notes differ from
    /// that chord, built by _checkNoteInChord.
    /// </summary>
    private int[] _nextSoundArr = null;

    //AudioEvent
    AudioEvent audioEvent = new AudioEvent();

    /// <summary>
    /// Prepares rendering resources and input; spriteSet and spriteNode must exist before
    /// dealObjPool, because every pool template is cloned from them.
    /// </summary>
    void Start ()
	{
        // Static reference used by the static audioCallBack; only the most recently started
        // instance receives recognition results.
        staveLayer = this;

        // Screen height stands in for the view height in all scroll and visibility arithmetic.
        scrollViewHeight = ScreenResolution.height;

		dealSpriteSetPrefab ();
		dealObjPool ();

        EventTriggerListener.Get(scrollViewObj).onScrollClick = onScrollClick;
	}

	void OnDestroy()
	{
        // Releases native players and parser data when the layer goes away.
        _clear();
	}

    /// <summary>
    /// Shuts down in dependency order: MIDI is stopped before it is freed, audio tracks are stopped
    /// and the engine paused before it is freed, and the parsed score data is freed last.
    /// </summary>
    private void _clear()
    {
        spriteSet = null;

        MidiPlayer.stop();
        MidiPlayer.free();

        AudioProcess.AudioProcess.stopAllTracks();
        AudioProcess.AudioProcess.pause();
        AudioProcess.AudioProcess.free();

        RALVEBEXParse.RALVEBEXParse.ralvebex_free();
    }

	/// <summary>
	/// Registers object pools under this layer's object: one for line cells and one per sprite or
	/// text node kind the node builders draw with. The counts only size the pools; several depend
	/// on whether CCCalculationManager uses its shader paths.
	/// </summary>
	void dealObjPool()
	{
		GameObjectPanelExtend.setParent (ObjectPool.getInstance().getPoolRootObject(), gameObject);

		//cell
		ObjectPool.getInstance ().createPool<GameObject> ("staveVerticalCell", 10, cellPrefab);

		//create spriteNode pool
		//unit slide line
		_createPoolWithSprite ("unitBarNode", CCCalculationManager.useMeasureShader ? 200 : 1000, 
            GameObjectPanelExtend.clone<Sprite> (spriteSet.unitBarSprite, false, string.Empty));


		//dead note node
		_createPoolWithSprite ("deadNode", 300, GameObjectPanelExtend.clone<Sprite> (spriteSet.deadSprite, false, string.Empty));

		//dotted node
		_createPoolWithSprite ("dottedNode", 200, GameObjectPanelExtend.clone<Sprite> (spriteSet.dottedSprite, false, string.Empty));


		//double dotted node
		_createPoolWithSprite ("doubleDottedNode", 50, GameObjectPanelExtend.clone<Sprite> (spriteSet.doubleDottedSprite, false, string.Empty));


        //新的资源生成
        GameObject newSpriteNode = GameObjectPanelExtend.clone<GameObject>(spriteNode);
        // The clone is made inactive before it becomes the "spriteNode" template.
        newSpriteNode.SetActive(false);
        ObjectPool.getInstance().createPool<GameObject>("spriteNode", 300, newSpriteNode);

        // Its SpriteRenderer is then removed and the same object is registered as the "ccNode"
        // template, a node with no sprite.
        SpriteRenderer sprRenderer = newSpriteNode.GetComponent<SpriteRenderer>();
        GameObjectPanelExtend.destroy(sprRenderer);
        ObjectPool.getInstance().createPool<GameObject>("ccNode", 300, newSpriteNode);


		//back node
		if (CCCalculationManager.useBackNodeShader)
		{
            // With the back-node shader the pool uses the BackNode prefab under the key
            // "backNode"; otherwise it uses the note background sprite under "backNode1".
            _creatBackNodeObjPool("backNode", 200);
		}
		else
		{
			_createPoolWithSprite ("backNode1", 1000, 
                GameObjectPanelExtend.clone<Sprite> (spriteSet.noteBackgroundSprite, false, string.Empty));
		}


		//lyrics node
		_createLyricsNodePool ("lyricsNode", 100);
        // Point-node measure pool, needed only when measures are drawn by shader.
        if (CCCalculationManager.useMeasureShader)
        {
            _creatMeasureNodeObjPool("measureNode", 100);
        }


		//chord node
		_createPoolWithSprite ("chord_x", 100, GameObjectPanelExtend.clone<Sprite> (spriteSet.chordLetterSpriteMap ["x"], false, string.Empty));
		// Chord letter pools look up the "x", "o" and "-" keys; a missing key in
		// chordLetterSpriteMap throws KeyNotFoundException here.
		_createPoolWithSprite ("chord_o", 100, GameObjectPanelExtend.clone<Sprite> (spriteSet.chordLetterSpriteMap ["o"], false, string.Empty));
		_createPoolWithSprite ("chord_-", 50, GameObjectPanelExtend.clone<Sprite> (spriteSet.chordLetterSpriteMap ["-"], false, string.Empty));


		// Chord diagram grid pools for the "6x4" and "4x4" layouts.
		_createPoolWithSprite ("chordTable6x4", 30, GameObjectPanelExtend.clone<Sprite> (spriteSet.chordTableSpriteMap["6x4"], false, string.Empty));
		_createPoolWithSprite ("chordTable4x4", 30, GameObjectPanelExtend.clone<Sprite> (spriteSet.chordTableSpriteMap["4x4"], false, string.Empty));


		// Chord name pool of Text nodes; see _createChordNameNodePool.
		_createChordNameNodePool ("chordNameNode", 50);


		//num
		Dictionary<string, Sprite> noteNumSpriteMap = spriteSet.noteNumSpriteMap;
		// One pool per digit, keyed "noteNumNode-0" to "noteNumNode-9", each using the sprite
		// stored under that digit's string.
		for (int i = 0; i < 10; i++) {
			string key = "noteNumNode-" + i.ToString ();
			Sprite spr = GameObjectPanelExtend.clone<Sprite> (noteNumSpriteMap [i.ToString ()], false, string.Empty);
			_createPoolWithSprite (key, 100, spr);
		}
	}

    /// <summary>
    /// Loads the BackNode prefab from Resources, clones it inactive and registers it as the
    /// template for the given pool key.
    /// </summary>
    private void _creatBackNodeObjPool(string name, int num)
    {
        GameObject objCell = GameObjectPanelExtend.clone<GameObject>(Resources.Load<GameObject>("Prefabs/Stave/BackNode"), false, string.Empty);
        objCell.SetActive(false);
        ObjectPool.getInstance().createPool<GameObject>(name, num, objCell);
    }

    /// <summary>
    /// Same as _creatBackNodeObjPool for the PointNode prefab, with its material tinted from a hex
    /// string first.
    /// </summary>
    private void _creatMeasureNodeObjPool(string name, int num)
    {
        GameObject obj2 = GameObjectPanelExtend.clone<GameObject>(Resources.Load<GameObject>("Prefabs/Stave/PointNode"), false, string.Empty);
        MeshRenderer mr = obj2.GetComponent<MeshRenderer>();
        // Reading MeshRenderer.material gives this clone its own material instance, so the tint
        // applies only to this template.
        mr.material.color = UtilTools.hexToColor("0x949494");

        obj2.SetActive(false);
        ObjectPool.getInstance().createPool<GameObject>(name, num, obj2);
    }

    /// <summary>
    /// Pool template from the shared spriteNode: the object is named after the pool key,
    /// deactivated and given the sprite, and its name becomes the key.
    /// </summary>
    void _createPoolWithSprite(string name, int num, Sprite spr)
	{
        GameObject newSpriteNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, string.Empty);
        newSpriteNode.name = name;

        newSpriteNode.SetActive(false);

        GameObjectPanelExtend.setSprite(newSpriteNode, spr, true);    

        ObjectPool.getInstance().createPool<GameObject>(newSpriteNode.name, num, newSpriteNode);
	}

	/// <summary>
	/// Lyric text pool: a spriteNode clone with its SpriteRenderer replaced by a black Text at the
	/// lyric font size; it also creates allTextStrNode on first use.
	/// </summary>
	void _createLyricsNodePool(string name, int num)
    {
        Font font = (Font)Resources.Load("Font/PingFang", typeof(Font));

        GameObject newSpriteNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, string.Empty);
        newSpriteNode.name = name;
        SpriteRenderer sprRenderer = newSpriteNode.GetComponent<SpriteRenderer>();
        GameObjectPanelExtend.destroy(sprRenderer);
        newSpriteNode.SetActive(false);

        Text text = newSpriteNode.AddComponent<Text>();
        text.color = Color.black;
        text.font = font;
        text.fontSize = CCLyricsNode.LyricsFontSize;

        ObjectPool.getInstance().createPool<GameObject>(newSpriteNode.name, num, newSpriteNode);

        // allTextStrNode is shared with _createChordNameNodePool; whichever of the two runs first
        // creates it, and the other skips this block.
        if (allTextStrNode == null)
        {
            allTextStrNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, name);
            allTextStrNode.name = "allTextStrNode";

            Text allTextStrNodeText = allTextStrNode.GetComponent<Text>();
            allTextStrNodeText.font = font;

            GameObjectPanelExtend.setText(allTextStrNode, allTextStr);
            // Kept at 1×1 so it takes no visible space while still carrying allTextStr.
            GameObjectPanelExtend.setContentSize(allTextStrNode, new Vector2(1, 1));
            GameObjectPanelExtend.addChild(gameObject, allTextStrNode);
        }

    }

	/// <summary>
	/// Chord name pool: spriteNode clones whose SpriteRenderer is replaced by black, top-centred
	/// Text in the built-in Arial font at size 30.
	/// </summary>
	void _createChordNameNodePool(string name, int num)
	{
        Font font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");

        GameObject newSpriteNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, string.Empty);
        newSpriteNode.name = name;
        SpriteRenderer sprRenderer = newSpriteNode.GetComponent<SpriteRenderer>();
        GameObjectPanelExtend.destroy(sprRenderer);
        newSpriteNode.SetActive(false);

        Text text = newSpriteNode.AddComponent<Text>();
        text.color = Color.black;
        text.font = font;
        text.fontSize = 30;
        text.alignment = TextAnchor.UpperCenter;

        ObjectPool.getInstance().createPool<GameObject>(newSpriteNode.name, num, newSpriteNode);

        if (allTextStrNode == null)
        {
            allTextStrNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, name);
            allTextStrNode.name = "allTextStrNode";

            GameObjectPanelExtend.setText(allTextStrNode, allTextStr);
            GameObjectPanelExtend.setContentSize(allTextStrNode, new Vector2(1, 1));
            GameObjectPanelExtend.addChild(gameObject, allTextStrNode);
        }

    }

	/// <summary>
	/// Entry point once the score is parsed: stores the render data, measures the head time, draws
	/// the chosen track, then starts the audio engine and afterwards the MIDI player.
	/// </summary>
	public void initData(RenderInfor renderInfo, MusicScoreRender render, LineRender[] lineArr, int trackIndex)
	{
		renderInfor = renderInfo;
		msRender = render;
		lineRenderArr = lineArr;

		trackRenderArr = msRender.trackRenderArr;

		//statistic measure time
		ralvebexHeadTime = RALVEBEXParse.RALVEBEXParse.getHeadMeasureTime(msRender, 1);

		spreadMusicScore (trackIndex);

        initAudioWarp();
        initMIDIPlayer();
	}

	/// <summary>
	/// Switches the view to one track: caches its measure and beat arrays, computes beat speeds and
	/// the beat-to-line map, lays out string positions, collects chord and lyric data, pushes
	/// layout values into CCCalculationManager and builds the visible cells.
	/// </summary>
	void spreadMusicScore(int index)
	{
		// The title comes from the StavePracticeData singleton, not from the render data.
		titleText.text = Singleton<StavePracticeData>.Instance.scoreName;


		TrackRender trackRender = msRender.trackRenderArr [index];
		curTrackIndex = index;
		curInstrument = trackRender.instrument;
		curStringNum = trackRender.stringNum;
		//measure info
		measureRenderArr = trackRender.measureRenderArr;
		measureCount = trackRender.measureRenderLength;
		totalTime = msRender.totalTime;

		//beat info
		beatRenderArr = trackRender.beatRenderArr;
		beatCount = trackRender.beatRenderLength;
		_calBeatSpeedArr ();

		_spreadBeatOfLineIndexArr ();

		// Strings sit one spaceHeight apart, starting half a space from the top; with spaceHeight
		// 20 and 6 strings the centres are 10, 30, 50, 70, 90 and 110, and stringContentHeight is
		// 120.
		stringYArr = new float[curStringNum];
		for (int i = 0; i < curStringNum; i++) {
			stringYArr [i] = renderInfor.spaceHeight / 2 + i * renderInfor.spaceHeight;
		}
		stringContentHeight = renderInfor.spaceHeight * curStringNum;

		// Chords overwrite allTextStr with a fixed glyph set; lyrics are appended. With lyrics but
		// no chords, appending to null leaves just the lyrics text.
		if (trackRender.hasChord != 0) {
			chordRenderArr = trackRender.chordRenderArr;
            allTextStr = "GameScore0123456789AaBbCcDdEeFfGgijMmnsu#()+-";
		}
		if (msRender.lyricsTrackIndex != -1) {
			lyricsRenderArr = trackRender.lyricsRenderArr;
            allTextStr += msRender.lyrics;
		}
		// The measuring Text is created once, parented to this layer and left inactive, then
		// reused for every lyric span calculation.
		if (msRender.lyricsTrackIndex != -1) {
            if (calLyricsSpanText == null)
            {
                Font font = (Font)Resources.Load("Font/PingFang", typeof(Font));

                GameObject NewSpriteNode = GameObjectPanelExtend.clone<GameObject>(spriteNode, true, string.Empty);
                NewSpriteNode.name = this.name;
                SpriteRenderer sprRenderer = NewSpriteNode.GetComponent<SpriteRenderer>();
                GameObjectPanelExtend.destroy(sprRenderer);
                NewSpriteNode.SetActive(false);

                NewSpriteNode.name = "calLyricsSpanText";
                GameObjectPanelExtend.setParent(NewSpriteNode, gameObject);

                calLyricsSpanText = NewSpriteNode.AddComponent<Text>();

                calLyricsSpanText.color = Color.black;
                calLyricsSpanText.font = font;
                calLyricsSpanText.fontSize = CCLyricsNode.LyricsFontSize;
            }


			CCCalculationManager.CalLyricsSpan (calLyricsSpanText, beatRenderArr, lyricsRenderArr);
		}


        // These static layout values are set before the UVI calculations and reloadStaveLayer that
        // follow in this method.
        CCCalculationManager.noteBackgroundSize = new Vector2(30, 30);
		CCCalculationManager.spaceHeight = renderInfor.spaceHeight;
        CCCalculationManager.stringNum = curStringNum;
		CCCalculationManager.stringYArr = stringYArr;
		CCCalculationManager.CalNoteBackNodeUVI (beatRenderArr);
		CCCalculationManager.CalMeasureNodeUVI (measureRenderArr, beatRenderArr, renderInfor.baseNoteWidth, true);
		reloadStaveLayer ();
	}

	/// <summary>
	/// Speed per beat in width per time unit; for example a beat 120 wide lasting 0.5 gives 240.
	/// The array covers beatRenderArr.Length entries, not beatCount.
	/// </summary>
	void _calBeatSpeedArr()
	{
		int len = beatRenderArr.Length;
		beatSpeedArr = new float[len];
		for (int i = 0; i < len; i++) {
			BeatRender beatRender = beatRenderArr [i];
			float speed = beatRender.beatWidth / beatRender.beatTime;
			beatSpeedArr [i] = speed;
		}
	}

	/// <summary>
	/// Each line writes its own index over its inclusive beat range; a beat outside every range
	/// keeps 0, and where ranges overlap the later line wins.
	/// </summary>
	void _spreadBeatOfLineIndexArr()
	{
		beatOfLineIndexArr = new int[beatCount];
		LineRender lineRender;
		int lineLen = lineRenderArr.Length;
		for (int i = 0; i < lineLen; i++) {
			lineRender = lineRenderArr [i];
			int beatStartIndex = lineRender.beatStartIndex;
			int beatEndIndex = lineRender.beatEndIndex;
			for (int j = beatStartIndex; j <= beatEndIndex; j++) {
				beatOfLineIndexArr [j] = i;
			}
		}
		UnityEngine.Debug.Log ("lineCount=" + lineLen);
	}

    /// <summary>
    /// Converts a tap into a line and beat and moves the selection and judge line there; a tap on
    /// no beat does nothing, and a tap during playback also pauses.
    /// </summary>
    void onScrollClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        UnityEngine.Debug.Log(obj.name + " onScrollClick:" + eventData);

		//初始化为true，允许触发OnGameOver事件
		isGameOver = false;

        Vector2 point = eventData.position;
        float scrollViewHeight = GameObjectPanelExtend.getContentRectSize(scrollViewObj).y;
        float clickX = point.x;
        // Screen Y counts up from the bottom, so viewHeight minus Y is the distance from the
        // view's top, and adding the content's scroll offset gives a content Y; for example view
        // 1000, tap at 700 and scroll 500 give 800.
        float clickY = GameObjectPanelExtend.getPosition(scrollContentObj).y + (scrollViewHeight - point.y);

        int lineIndex = _lineOfPointY(clickY);
        int beatIndex = _findBeatIndexOfX(lineIndex, clickX);
        UnityEngine.Debug.Log("lineIndex=" + lineIndex + " beatIndex=" + beatIndex);

        //点击空白无效
        if (beatIndex < 0)
            return;

        curBeatIndex = beatIndex;
        setSelectedBeat(lineIndex, beatIndex);
        setJudgeLineNode(lineIndex, beatIndex);

        // Recomputed so the next Play starts MIDI and backing audio from the tapped beat.
        _updateCurTime();

        if (isRun == 1)
        {
			Pause();
            if(onStavePauseEvent != null)
            {
                onStavePauseEvent();
            }
        }
    }

	//------------------------splay control-------------------------

	public void Play()
	{
        // Turns on audio recognition calculation only while the recognition feature is on.
        if (enableAudioProcess)
            AudioProcess.AudioProcess.enableCal(1);

        if (isGameOver)
			Reset ();

		if (judgeLineNode == null) {
			setJudgeLineNode (0, 0);
		}
			
		_moveLineToTop (curLineIndex);

		// Update advances playback only while isRun is 1.
		isRun = 1;

		// Both audio sources start from the current curPlayTime.
		_playMIDI ();
        _playBG();
	}

	/// <summary>
	/// Stops the judge line and both audio sources; curPlayTime and the indices are kept, so Play
	/// resumes from the same spot.
	/// </summary>
	public void Pause()
	{
        if (enableAudioProcess)
            AudioProcess.AudioProcess.enableCal(0);

        isRun = 0;

		_stopMIDI ();
        _stopBG();
	}

	/// <summary>
	/// Moves the view, judge line and selection back to the first beat and recomputes time; it does
	/// not stop playback itself.
	/// </summary>
	public void Reset()
	{
		//初始化为true，允许触发OnGameOver事件
		isGameOver = false;

		_moveLineToTop (0);
		setJudgeLineNode (0, 0);
		setSelectedBeat (0, 0);
        
		_updateCurTime ();
	}

	/// <summary>
	/// Any speed other than 1.0 turns every score MIDI track on; at exactly 1.0 they are all turned
	/// off and only the metronome track, one index past the score tracks, is turned on.
	/// </summary>
	public void SetSpeed(float speed)
	{
		speedValue  = speed;
		_setMidiSpeed (speed);

		if (speed != 1.0f) {
			_turnOnAllTrack ();
		} else {
			_turnOffAllTrack ();
			_turnMetronomeOn (true);
		}
	}

	//call by Update
	void Update()
	{
		// Time is read from the judge line's position before the move, so the skip checks in this
		// frame use the time from the start of the frame.
		if (isRun == 1) {
			_updateCurTime ();
			_moveAndCollision ();

			_skipMIDITime ();
			_skipBgAudioTime ();
		}
	}

	/// <summary>
	/// Turns the judge line's x back into time: e.g. detMargin 20, line x 320, beatOffsetWidth 250,
	/// speed 200, beatOffsetTime 3.0 give vx 300, moveDis 50 and curPlayTime 3.25.
	/// </summary>
	void _updateCurTime()
	{
		float vx = GameObjectPanelExtend.getPosition (judgeLineNode).x - renderInfor.detMargin;
		BeatRender beatRender = beatRenderArr [curBeatIndex];
		float beatSpeed = beatSpeedArr [curBeatIndex];
		float moveDis = System.Math.Abs (vx) - beatRender.beatOffsetWidth;

		curPlayTime = beatRender.beatOffsetTime + moveDis / beatSpeed;
	}

	/// <summary>
	/// Moves the judge line by beat speed × frame time × speedValue and advances at most one beat
	/// per frame when the new x reaches the current beat's right edge. It also ends playback after
	/// the last beat, sends light and audio events for each new beat, and moves to the next line
	/// once the beat index leaves the current line.
	/// </summary>
	void _moveAndCollision()
	{
		BeatRender beatRender = beatRenderArr [curBeatIndex];
		float speed = beatSpeedArr [curBeatIndex];
		Vector2 pos = GameObjectPanelExtend.getPosition (judgeLineNode);
		float newXPos = pos.x + speed * Time.deltaTime * speedValue;
		float newYPos = pos.y;

		//judgeLine与curNode碰撞
		float testXPos = renderInfor.detMargin + beatRender.beatOffsetWidth + beatRender.beatWidth;
		// With detMargin 20, beatOffsetWidth 250 and beatWidth 100 the edge is at 370; any new x
		// at or past it enters the next beat.
		if (newXPos >= testXPos) {
			curBeatIndex++;

            // Leaving the last beat stops playback and raises the end event; the early return
            // leaves the judge line where it was.
            if (curBeatIndex == beatCount)
            {
                UnityEngine.Debug.Log("game over");
                isRun = 0;
				isGameOver = true;

				//dispatch event
                if (onStavePlayEndEvent != null)
                    onStavePlayEndEvent();
                return;
            }

            // Lights are driven only for a connected device and a four-string track: a non-empty
            // beat lights its notes, and in both cases the next non-empty beat is flashed.
            if (BLEHelper.instance.isConnected && curStringNum == 4)
            {
                if (beatRenderArr[curBeatIndex].isEmpty != 1)
                {
                    _turnOnBeatRenderLight(curBeatIndex, beatRenderArr[curBeatIndex]);

                    //查找下一个节拍，然后点亮闪烁灯
                    _findAndTurnOnNextBeatToFlash(curBeatIndex + 1);
                }
                else
                {
                    //查找下一个节拍，然后点亮闪烁灯
                    _findAndTurnOnNextBeatToFlash(curBeatIndex + 1);
                }
            }

			// This uses the line index from before any line change below; if the beat moved to a
			// new line, the selection is placed again once curLineIndex has been advanced.
			setSelectedBeat (curLineIndex, curBeatIndex);
            _dispatchGameBeatRender(beatRenderArr[curBeatIndex]);
		}
		// On a line change the content scrolls, and the judge line jumps to the start of the new
		// beat rather than taking the computed x.
		if (curBeatIndex > lineRenderArr [curLineIndex].beatEndIndex) {
			curLineIndex++;

			_moveLineToTop (curLineIndex);
			setJudgeLineNode (curLineIndex, curBeatIndex);
			setSelectedBeat (curLineIndex, curBeatIndex);

		} else {
			GameObjectPanelExtend.setPosition (judgeLineNode, new Vector2 (newXPos, newYPos));
		}
	}

    /// <summary>
    /// Chooses what to light, in this order: a pending chord plus extra notes (a flash sends only
    /// the extra notes); a pending chord alone for a different beat in the same measure (a flash
    /// sends nothing); the beat's soundArr when it has no fretArr; otherwise its fretArr with the
    /// track's capo.
    /// </summary>
    void _turnOnBeatRenderLight(int beatIndex, BeatRender beatRender, bool isFlash = false)
    {
        int capo = msRender.trackRenderArr[curTrackIndex].capo;

        //有预处理的chord data
        if (_nextChordData != null && _nextSoundArr != null)
        {
            if(isFlash)
            {
                BLEHelper.instance.TurnOnLight(curStringNum, _nextSoundArr, isFlash, false);
            }
            else
            {
                BLEHelper.instance.TurnOnLight(curStringNum, _nextChordData, _nextSoundArr, isFlash, capo);
            }
        }
        else if (_nextChordData != null && beatRender.measureRenderIndex == _nextChordMeasureIndex && beatIndex != _nextChordIndex)
        {
            if (!isFlash)
                BLEHelper.instance.TurnOnLight(curStringNum, _nextChordData, isFlash, capo);
        }
        else if(beatRender.fretArr == null)
        {
            BLEHelper.instance.TurnOnLight(curStringNum, beatRender.soundArr, isFlash, true);
        }
        else
        {
            BLEHelper.instance.TurnOnLight(curStringNum, beatRender.fretArr, isFlash, capo);
        }
    }

    /// <summary>
    /// 查找下一个节拍，然后点亮
    /// 因为吉他是6根线对应的音色，且一个节拍限制只能压6个音，因此
    /// 每根弦应该只有一个值
    /// </summary>
    /// <param name="nextBeatIndex"></param>
    void _findAndTurnOnNextBeatToFlash(int nextBeatIndex)
    {
        // Looks ahead from the given index, skipping empty beats by recursion, updates the pending
        // chord state from the first non-empty beat and flashes it; past the last beat it returns
        // with the state unchanged.
        if (nextBeatIndex >= beatRenderArr.Length)
            return;

        BeatRender beatRender = beatRenderArr[nextBeatIndex];

        if (beatRender.isEmpty != 1)
        {
            // A beat with fretArr becomes the new pending chord and clears any extra notes.
            if (beatRender.fretArr != null)
            {
                _nextChordData = beatRender.fretArr;
                _nextSoundArr = null;
                _nextChordIndex = nextBeatIndex;
                _nextChordMeasureIndex = beatRender.measureRenderIndex;
            }
            else
            {
                // A beat without frets in a new measure drops the pending chord, so lighting falls
                // back to the beat's own soundArr.
                if(_nextChordMeasureIndex != beatRender.measureRenderIndex)
                {
                    _nextChordData = null;
                    _nextSoundArr = null;
                    _nextChordMeasureIndex = beatRender.measureRenderIndex;
                }
                else
                {
                    // Within the chord's measure, only notes that differ from the chord are kept
                    // as extra notes; a beat whose notes all match sends no extra notes.
                    int[] soundArr;
                    bool isSameChord = _checkNoteInChord(beatRender.noteRenderArr, out soundArr);
                    if (!isSameChord && soundArr != null)
                    {
                        _nextSoundArr = soundArr;
                    }
                    else
                    {
                        _nextSoundArr = null;
                    }
                }
            }
            
            _turnOnBeatRenderLight(nextBeatIndex, beatRender, true);
        }
        else
        {
            _findAndTurnOnNextBeatToFlash(nextBeatIndex + 1);
        }
    }

    /// <summary>
    /// 查找节拍的音是否在上一个和弦节拍内,
    /// 如果不在，需要对当前和弦添加该音，soundArr叠加
    /// </summary>
    /// <param name="noteRenderArr"></param>
    bool _checkNoteInChord(NoteRender[] noteRenderArr, out int[] soundArr)
    {
        //上一个和弦内是否存在这几个音
        bool isSameChord = false;

        // Returns true only when at least one note exists and every note's fret equals the pending
        // chord's fret on its string: the first match sets it, any mismatch clears it, and later
        // matches never set it again.
        sbyte[] prevFrets = _nextChordData;
        soundArr = null;

        if (noteRenderArr != null && prevFrets != null)
        {
            int iCount = noteRenderArr.Length;
            // Room for a (string, fret) pair per note; only mismatched notes are written and the
            // rest stays 0. With an empty note array this is an empty array and the method returns
            // false.
            soundArr = new int[iCount * 2];
            int soundArrPos = 0;
            for (int i = 0; i < iCount; i++)
            {
                NoteRender note = noteRenderArr[i];
                int fret = note.fret;

                //如果上一个和弦的note中，在同一根弦位置，音高和当前节拍的note音高一样，
                //说明可以叠加到该和弦
                if (prevFrets[note.index] == fret)
                {
                    if (i == 0)
                        isSameChord = true;
                }
                else
                {
                    isSameChord = false;

                    // Pairs hold the 1-based string number and the fret; a note on string index 3
                    // at fret 5 adds 4, 5.
                    soundArr[soundArrPos * 2] = note.index + 1;
                    soundArr[soundArrPos * 2 + 1] = fret;
                    soundArrPos++;
                }
            }
        }

        return isSameChord;
    }

	//全乐谱盘将judgeLineNode提到顶端
	void _moveLineToTop(int lineIndex)
	{
		// Scrolls so the given line sits at the top, limited by the scroll range: with view 1000
		// and content 3000 the limit is 2000, so a line at offset 2500 scrolls only to 2000.
		LineRender lineRender = lineRenderArr [lineIndex];

		//计算移动的最大值
		float maxOffset = System.Math.Abs(scrollViewHeight - staveContentHeight);

		//计算出需要移动的高度，整体scrollContent已经是反转的了
		float moveOffset = System.Math.Min(maxOffset, lineRender.offsetY + 1);

		// The scroll is a 0.3 s DOTween tween on the content's anchored Y, killed when it
		// completes.
		scrollContentObj.GetComponent<RectTransform>().DOAnchorPosY (moveOffset, 0.3f).SetAutoKill(true);
	}

    /// <summary>
    /// Sends a non-empty beat to the audio engine as an expected-note event, only while recognition
    /// is on; the single audioEvent object is refilled for every beat.
    /// </summary>
    void _dispatchGameBeatRender(BeatRender beatRender)
    {
        if (beatRender.isEmpty == 1)
            return;

        //dispacht event
        if (enableAudioProcess)
        {
            audioEvent.timeStamp = AudioProcess.AudioProcess.getTimeStamp();
            audioEvent.soundArr = beatRender.soundArr;
            audioEvent.beatIndex = beatRender.beatRenderIndex;
            audioEvent.duration = beatRender.beatTime;

            audioEvent._tuneArr = trackRenderArr[curTrackIndex].tuneArr;
            audioEvent._adKey = trackRenderArr[curTrackIndex]._adKey;
            audioEvent.sfftFlag = 0;
            dispatchGameAudioEvent(audioEvent);

            // In the Windows or macOS editor a result is fed straight back with status 4, which
            // changeBeatNode treats as correct because it is above 0.
            if (enableAudioProcess && Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                int status = new System.Random().Next(5);
                status = 4;
                audioCallBack(status, beatRender.beatRenderIndex, 0, 0);
            }
        }
    }


    //延缓到主线程
    [MonoPInvokeCallback(typeof(CallBackDelegate))]
    static void audioCallBack(int status, int reserve, int isExistEndPoint, int offsetTime)
    {
        if (PlatformUtil.isAndroid())
        {
            // On Android the result is queued onto Unity's main thread through Loom before any
            // scene object is touched; on other platforms it is handled at once.
            Loom.QueueOnMainThread(() => {
                staveLayer.dealAudioCallBack(status, reserve);
            });
        }
        else//其他平台都是直接调用
        {
            staveLayer.dealAudioCallBack(status, reserve);
        }
    }

    private void dealAudioCallBack(int status, int reserve)
    {
        staveLayer.changeBeatNode(staveLayer, status, reserve);
    }

    //改变水滴状态
    private void changeBeatNode(StaveVerticalLayer staveLayer, int status, int reserve)
    {
        GameObject objBeatNode = _beatOfIndex(reserve);
        if (objBeatNode != null)
        {
            int iChildCount = GameObjectPanelExtend.getChildrenCount(objBeatNode);

            for (int iChildIndex = 0; iChildIndex != iChildCount; iChildIndex++)
            {
                Transform tfObjRoot = objBeatNode.transform;
                GameObject obj = tfObjRoot.GetChild(iChildIndex).gameObject;

                if (obj.name == "backNode")
                {
                    // Shader back nodes take colour arrays indexed by beat index from
                    // CCCalculationManager; sprite back nodes become green, red or white.
                    if (CCCalculationManager.useBackNodeShader)
                    {
                        if (status > 0)
                        {
                            GameObjectPanelExtend.setBackMeshColors(tfObjRoot.GetChild(iChildIndex).gameObject, CCCalculationManager.beatBackRightColorArr[reserve]);
                        }
                        else if (status == 0)
                        {
                            GameObjectPanelExtend.setBackMeshColors(tfObjRoot.GetChild(iChildIndex).gameObject, CCCalculationManager.beatBackWrongColorArr[reserve]);
                        }
                        else if (status == -1)
                        {
                            GameObjectPanelExtend.setBackMeshColors(tfObjRoot.GetChild(iChildIndex).gameObject, CCCalculationManager.beatBackColorArr[reserve]);
                        }
                    }
                    else
                    {
                        if (status > 0)
                        {
                            GameObjectPanelExtend.setColor(tfObjRoot.GetChild(iChildIndex).gameObject, Color.green);
                        }
                        else if (status == 0)
                        {
                            GameObjectPanelExtend.setColor(tfObjRoot.GetChild(iChildIndex).gameObject, Color.red);
                        }
                        else if (status == -1)
                        {
                            GameObjectPanelExtend.setColor(tfObjRoot.GetChild(iChildIndex).gameObject, Color.white);
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Finds a beat's node by name: the line comes from beatOfLineIndexArr, and a line wider than
	/// the view keeps its nodes under ScrollView/Content/contentNode instead of contentNode.
	/// Returns null when the line cell is not built.
	/// </summary>
	GameObject _beatOfIndex(int beatIndex)
	{
		GameObject objNeed = null;

		int lineIndex = beatOfLineIndexArr [beatIndex];
		GameObject objLine = cellOfRow (lineIndex);

		if (objLine != null) {

			GameObject objScrollNode;
			if (lineRenderArr [lineIndex].lineWidth > renderInfor.viewWidth) {
				objScrollNode = GameObjectPanelExtend.getChildByName (GameObjectPanelExtend.getChildByName (GameObjectPanelExtend.getChildByName (objLine, "ScrollView"), "Content"), "contentNode");
			} else {
				objScrollNode = GameObjectPanelExtend.getChildByName (objLine, "contentNode");
			}

			// The name matches the one createBeatNode gives each beat node.
			objNeed = GameObjectPanelExtend.getChildByName (objScrollNode, "ccNode-b-" + beatIndex);
		}
		return objNeed;
	}

	/// <summary>
	/// Attaches the shared sprite set to this layer and clones the spriteNode prefab from Resources
	/// as the template for all pools and overlay nodes.
	/// </summary>
	void dealSpriteSetPrefab()
	{
		spriteSet = Singleton<CCStaveSpriteSet>.Instance;
		spriteSet.setOnParent (gameObject);

		//get spriteNode
		GameObject point_basic_node = Resources.Load<GameObject>("Prefabs/Stave/spriteNode");
		spriteNode = GameObjectPanelExtend.clone<GameObject> (point_basic_node);
		GameObjectPanelExtend.setParent (spriteNode, gameObject);

		//半径
		float radius = spriteSet.noteBackgroundSprite.rect.width / 2;
        CCCalculationManager.radius = radius;

	}

	//重新加载popover
	void reloadStaveLayer()
	{
		// Builds cells from the first line down and stops after the first one whose bottom passes
		// the view height, keeping that one; later cells are built by refreshView as the user
		// scrolls.
		int numberOfLines = lineRenderArr.Length;
		for (int i = 0; i < numberOfLines; i++) {
			GameObject cell = cellForRow (i);
			CCStaveCell lineScrollPanel = cell.GetComponent<CCStaveCell>();
			GameObjectPanelExtend.addChild (scrollContentObj, cell);
			if (lineScrollPanel.lineRender.offsetY + lineScrollPanel.lineRender.lineHeight > scrollViewHeight) {
				break;
			}
		}
		// Content height is the bottom of the last line, so lineRenderArr must not be empty.
		staveContentHeight = lineRenderArr[numberOfLines - 1].offsetY + lineRenderArr[numberOfLines - 1].lineHeight;
		GameObjectPanelExtend.setContentSizeY (scrollContentObj, staveContentHeight);

	}

	/// <summary>
	/// Places the translucent green highlight at the start of a beat, creating it once; on lines
	/// wider than the view it also scrolls the line horizontally to keep the beat in sight.
	/// </summary>
	void setSelectedBeat(int lineIndex, int beatIndex)
	{
		selectedLineIndex = lineIndex;
		selectedBeatIndex = beatIndex;
		LineRender lineRender = lineRenderArr [lineIndex];
		BeatRender beatRender = beatRenderArr [beatIndex];

        if (selectedNode == null)
        {
            Vector2 size;
            size = new Vector2();
            size.x = renderInfor.viewWidth;
            size.y = stringContentHeight;

            selectedNode = GameObjectPanelExtend.clone<GameObject>(spriteNode);
            selectedNode.name = "selectedNode";

            GameObjectPanelExtend.setSprite(selectedNode, GameObjectPanelExtend.clone<Sprite>(spriteSet.unitBarSprite, false));
            GameObjectPanelExtend.setAnchorsPoint(selectedNode, new Vector2(0, 1));
            GameObjectPanelExtend.setAnchorPoint(selectedNode, new Vector2(0.5f, 0));
            GameObjectPanelExtend.setColor(selectedNode, Color.green);
            GameObjectPanelExtend.setOpacity(selectedNode, 0.2f);
            // X scale 15 gives the bar its width, and Y scale of half the string area height sets
            // its height.
            GameObjectPanelExtend.setScale(selectedNode, 15, size.y / 2);

            GameObjectPanelExtend.addChild(scrollContentObj, selectedNode);
        }

		Vector2 pos;
		pos= new Vector2();
		pos.x = renderInfor.detMargin + beatRender.beatOffsetWidth;

		if (lineRender.lineWidth > renderInfor.viewWidth) {
			// For a wide line the highlight is parented into that line's scroll content, so Y is
			// measured within the cell: string-area centre above the lyrics and bottom margins.
			pos.y = -lineRender.lineHeight + lineRender.lyricsHeight + lineRender.bottomHeight + stringContentHeight / 2;

			GameObject cell = cellOfRow (lineIndex);
			if (cell != null) {
				GameObject objScrollNode = GameObjectPanelExtend.getChildByName (GameObjectPanelExtend.getChildByName (cell, "ScrollView"), "Content");
				
				GameObjectPanelExtend.setParent (selectedNode, objScrollNode);

				Vector2 nodeOffset = GameObjectPanelExtend.getPosition(objScrollNode);
				//设置x方向移动的效果
				if (pos.x - System.Math.Abs (nodeOffset.x) > renderInfor.viewWidth * 0.8) {
					float xContentOffset = nodeOffset.x - renderInfor.viewWidth * 0.8f;
					xContentOffset = System.Math.Max (xContentOffset, maxCellOffset (lineRender.lineWidth));
					objScrollNode.GetComponent<RectTransform> ().DOAnchorPosX (xContentOffset, 0.3f).SetAutoKill(true);
				}

				//移动回原点
				if (pos.x - System.Math.Abs(nodeOffset.x) <= 0) {
					float xContentOffset = pos.x - renderInfor.detMargin * 2;
					objScrollNode.GetComponent<RectTransform> ().DOAnchorPosX (xContentOffset, 0).SetAutoKill(true);
				}
			}


		} else {
			// On a normal line the highlight lives in the main content, so the line's own offsetY
			// is included in Y.
			pos.y = -lineRender.offsetY - lineRender.lineHeight + lineRender.lyricsHeight + lineRender.bottomHeight + stringContentHeight / 2;

			GameObjectPanelExtend.setParent (selectedNode, scrollContentObj);
		}


        GameObjectPanelExtend.setPosition(selectedNode, pos);
	}

    /// <summary>
    /// Most negative x the line's scroll content may take: the line width beyond the view plus both
    /// margins, negated.
    /// </summary>
    float maxCellOffset(float lineWidth)
	{
		return -(lineWidth - renderInfor.viewWidth + renderInfor.detMargin * 2);
	}

	/// <summary>
	/// Places the black half-opaque judge line at the start of a beat using the same coordinates as
	/// setSelectedBeat, creates it once, and updates curLineIndex and curBeatIndex. It never
	/// scrolls a wide line horizontally, and if that line's cell is not built its parent stays
	/// unchanged.
	/// </summary>
	void setJudgeLineNode(int lineIndex, int beatIndex)
	{
		curLineIndex = lineIndex;
		curBeatIndex = beatIndex;

		LineRender lineRender = lineRenderArr [lineIndex];
		BeatRender beatRender = beatRenderArr [beatIndex];

        if (judgeLineNode == null)
        {
            Vector2 size;
            size = new Vector2();
            size.x = renderInfor.viewWidth;
            size.y = stringContentHeight;

            judgeLineNode = GameObjectPanelExtend.clone<GameObject>(spriteNode);
            judgeLineNode.name = "judgeLineNode";

            GameObjectPanelExtend.setSprite(judgeLineNode, GameObjectPanelExtend.clone<Sprite>(spriteSet.unitBarSprite, false));
            GameObjectPanelExtend.setAnchorsPoint(judgeLineNode, new Vector2(0, 1));
            GameObjectPanelExtend.setAnchorPoint(judgeLineNode, new Vector2(0.5f, 0));
            GameObjectPanelExtend.setColor(judgeLineNode, Color.black);
            GameObjectPanelExtend.setOpacity(judgeLineNode, 0.5f);
            GameObjectPanelExtend.setScale(judgeLineNode, 1, size.y / 2);

            GameObjectPanelExtend.addChild(scrollContentObj, judgeLineNode);
        }


		Vector2 pos;
        pos = new Vector2();
        pos.x = renderInfor.detMargin + beatRender.beatOffsetWidth;

		if (lineRender.lineWidth > renderInfor.viewWidth) {
			pos.y = -lineRender.lineHeight + lineRender.lyricsHeight + lineRender.bottomHeight + stringContentHeight / 2;

			GameObject cell = cellOfRow (lineIndex);
			if (cell != null) {

				GameObject ScrollView = GameObjectPanelExtend.getChildByName (cell, "ScrollView");
				GameObject objScrollNode = GameObjectPanelExtend.getChildByName (ScrollView, "Content");
			
				GameObjectPanelExtend.setParent (judgeLineNode, objScrollNode);
			}

		} else {

			pos.y = -lineRender.offsetY - lineRender.lineHeight + lineRender.lyricsHeight + lineRender.bottomHeight + stringContentHeight / 2;
			GameObjectPanelExtend.setParent (judgeLineNode, scrollContentObj);
		}
        GameObjectPanelExtend.setPosition(judgeLineNode, pos);
	}

    //根据y坐标找到行索引
    private int _lineOfPointY(float y)
    {
        // Returns the last line whose offsetY is at or above y, stopping once the next line starts
        // below it; offsets 0, 200 and 450 with y 300 give 1. A y above the first line gives -1.
        int lineIndex = -1;
        int lineCount = lineRenderArr.Length;
        for (int i = 0; i < lineCount; i++)
        {
            LineRender lineRender = lineRenderArr[i];
            if (lineRender.offsetY <= y)
            {
                lineIndex = i;

                if (i + 1 != lineCount && y < lineRenderArr[i + 1].offsetY)
                {
                    break;
                }
            }
        }
        return lineIndex;
    }

    //根据x坐标找到行对应的节拍索引
    private int _findBeatIndexOfX(int lineIndex, float x)
    {
        // On a wide line the content's horizontal scroll is added back to x before the search,
        // which then mirrors _lineOfPointY over the beats' offset widths; an x left of the first
        // beat gives -1.
        int beatIndex = -1;
        LineRender lineRender = lineRenderArr[lineIndex];

        if (lineRender.lineWidth > renderInfor.viewWidth)
        {
            GameObject objLine = _lineObjectOfLineIndex(lineIndex);
            GameObject Content = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(objLine, "ScrollView"), "Content");
            float nodeOffsetX = GameObjectPanelExtend.getPosition(Content).x;
            x += Mathf.Abs(nodeOffsetX);
        }

        int beatStartIndex = lineRender.beatStartIndex;
        int beatEndIndex = lineRender.beatEndIndex;
        for (int i = beatStartIndex; i <= beatEndIndex; i++)
        {
            BeatRender beatRender = beatRenderArr[i];
            if (beatRender.beatOffsetWidth <= x)
            {
                beatIndex = i;

                if (i != beatEndIndex && x < beatRenderArr[i + 1].beatOffsetWidth)
                {
                    break;
                }
            }
        }

        return beatIndex;
    }

    //获取lineIndex对应的node
    private GameObject _lineObjectOfLineIndex(int lineIndex)
    {
        // Same name lookup as cellOfRow; returns null if that line's cell is not built.
        GameObject objLine = GameObjectPanelExtend.getChildByName(scrollContentObj, "staveVerticalCell-" + lineIndex);
        return objLine;
    }

	/// <summary>
	/// Builds one beat's node with the shared builder; the name "ccNode-b-&lt;index&gt;" is what
	/// _beatOfIndex searches for.
	/// </summary>
	GameObject createBeatNode(int index)
	{
		CCBeatNode ccBeatNode_ = ccBeatNode;
		BeatRender beatRender = beatRenderArr[index];
		ccBeatNode_.beatRender = beatRender;
		ccBeatNode_.beatRenderArr = beatRenderArr;
		ccBeatNode_.beatCount = beatCount;
		ccBeatNode_.spaceHeight = renderInfor.spaceHeight;
		ccBeatNode_.spriteSet = spriteSet;
        ccBeatNode_.stringNum = curStringNum;
        ccBeatNode_.spriteNode = spriteNode;
		ccBeatNode_.measureRenderArr = measureRenderArr;
		ccBeatNode_.baseNoteWidth = renderInfor.baseNoteWidth;
		ccBeatNode_.yArr = stringYArr;
		ccBeatNode_.scaleSizeFlag = true;

		ccBeatNode_.initBeatNode();
		ccBeatNode_.drawBeatNode(true);
		GameObject objBeat = ccBeatNode_.getGameObject();
		objBeat.name = "ccNode-b-" + index;

		return objBeat;
	}

	GameObject createMeasureNode(int index)
	{
		CCMeasureNode ccMeasureNode_ = ccMeasureNode;
		MeasureRender measureRender = measureRenderArr[index];
		ccMeasureNode_.beatRenderArr = beatRenderArr;
		ccMeasureNode_.beatCount = beatCount;
		ccMeasureNode_.measureRenderArr = measureRenderArr;
		ccMeasureNode_.measureRender = measureRender;
		ccMeasureNode_.measureCount = measureCount;
		ccMeasureNode_.spaceHeight = renderInfor.spaceHeight;
		ccMeasureNode_.baseNoteWidth = renderInfor.baseNoteWidth;
		ccMeasureNode_.spriteSet = spriteSet;
        ccMeasureNode_.stringNum = curStringNum;
        ccMeasureNode_.spriteNode = spriteNode;
        ccMeasureNode_.yArr = stringYArr;

		ccMeasureNode_.scaleSizeFlag = false;

		ccMeasureNode_.initMeasureNode();
		ccMeasureNode_.drawMeasureNode(true, false);

		//把capo tune画出来
		if (index == 0) {
			TrackRender trackRenderer = msRender.trackRenderArr [curTrackIndex];
			ccMeasureNode_.drawCapoTune (trackRenderer.capo, trackRenderer.tuneArr, trackRenderer.instrument,trackRenderer.stringNum, 0);
		}

		return ccMeasureNode_.getGameObject ();
	}

    /// <summary>
    /// 歌词中会包含很多空格，因此设置最后一句对齐的位置
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    GameObject createLyricsNode(int index)
	{
		CCLyricsNode ccLyricNode_ = ccLyricsNode;
		LyricsRender lyricsRender = lyricsRenderArr[index];
		ccLyricNode_.lyricsIndex = index;
		ccLyricNode_.lyricsRender = lyricsRender;
		ccLyricNode_.lyricsRenderArr = lyricsRenderArr;
		ccLyricNode_.beatRenderArr = beatRenderArr;
		ccLyricNode_.spriteSet = spriteSet;
        ccLyricNode_.spriteNode = spriteNode;
        ccLyricNode_.cursorOffsetWidth = 0f;

		ccLyricNode_.initLyricsNode();
        ccLyricNode_.drawLyricsNode(false);
		return ccLyricNode_.getGameObject ();
	}

	/// <summary>
	/// Builds one chord's node with the shared builder and shows it at three quarters of its drawn
	/// size.
	/// </summary>
	GameObject createChordNode(int index)
	{
		CCChordNode ccChordNode_ = ccChordNode;
		ChordRender chordRender = chordRenderArr[index];
		ccChordNode_.chordRender = chordRender;
		ccChordNode_.chordRenderIndex = chordRender.chordRenderIndex;
		ccChordNode_.beatRenderIndex = chordRender.beatRenderIndex;
        ccChordNode_.curStringNum = curStringNum;
		ccChordNode_.spriteSet = spriteSet;
        ccChordNode_.spriteNode = spriteNode;
        ccChordNode_.cursorOffsetWidth = 0f;
        ccChordNode_.scaleSizeFlag = true;

		ccChordNode_.initChordNode();
		ccChordNode_.drawChordNode(true);
		GameObject objChord = ccChordNode_.getGameObject ();
		GameObjectPanelExtend.setScale (objChord, 0.75f);
		return objChord;
	}

	//------------------dataSource---------------
	/// <summary>
	/// 分行个数
	/// </summary>
	/// <returns>The number of rows.</returns>
	int numberOfRows()
	{
		return lineRenderArr.Length;
	}


	/// <summary>
	/// 生成指定行的cell
	/// </summary>
	/// <returns>The for row.</returns>
	/// <param name="row">Row.</param>
	GameObject cellForRow(int row)
	{
		// The name "staveVerticalCell-<row>" is how cellOfRow, _lineObjectOfLineIndex and
		// rowOfCell find and read back a line's cell.
		GameObject obj = dequeueReusableCell();
		obj.name = "staveVerticalCell-" + row.ToString();

		LineRender lineRender = lineRenderArr [row];
		CCStaveCell lineScrollPanel = obj.GetComponent<CCStaveCell>();
		lineScrollPanel.lineRender = lineRender;
		lineScrollPanel.renderInfor = renderInfor;

		GameObjectPanelExtend.setContentSizeY (obj, lineRender.lineHeight);
		// Cells are stacked downward by negative offsetY inside the scroll content.
		GameObjectPanelExtend.setPosition (obj, new Vector2(0, -lineRender.offsetY));
		// A line wider than the view gets its own horizontal scrolling; _beatOfIndex,
		// setSelectedBeat and _findBeatIndexOfX depend on this choice.
		lineScrollPanel.setScrollMode (lineRender.lineWidth > renderInfor.viewWidth);

		//measure
		for (int i = lineRender.measureStartIndex; i <= lineRender.measureEndIndex; i++) {
			GameObject objMeasure = createMeasureNode (i);
			// Measure nodes are set to Z 3 and the string area below to Z 10, which sets their
			// depth against the beat nodes.
			GameObjectPanelExtend.setPositionZ (objMeasure, 3);
			GameObjectPanelExtend.addChild (lineScrollPanel.contentNode, objMeasure);
		}

		for (int i = lineRender.beatStartIndex; i <= lineRender.beatEndIndex; i++) {
			GameObject objBeat = createBeatNode (i);
			GameObjectPanelExtend.addChild (lineScrollPanel.contentNode, objBeat);
		}

		//lyric
		if (lineRender.lyricsHeight > 0) {
			GameObjectPanelExtend.setPositionY (lineScrollPanel.stringContentNode, lineRender.bottomHeight + lineRender.lyricsHeight);
			GameObjectPanelExtend.setPositionY (lineScrollPanel.contentNode, lineRender.bottomHeight + lineRender.lyricsHeight);

			for (int i = lineRender.lyricsStartIndex; i <= lineRender.lyricsEndIndex; i++) {
				GameObject objLyric = createLyricsNode (i);
				GameObjectPanelExtend.addChild (lineScrollPanel.lyricsNode, objLyric);
			}
		} else {
			GameObjectPanelExtend.setPositionY (lineScrollPanel.stringContentNode, lineRender.bottomHeight);
			GameObjectPanelExtend.setPositionY (lineScrollPanel.contentNode, lineRender.bottomHeight);

		}
		//chord
		if (lineRender.chordHeight > 0) {
			// The chord row sits above the string area and the line's top margin.
			GameObjectPanelExtend.setPositionY (lineScrollPanel.chordNode, lineRender.lyricsHeight + lineRender.bottomHeight + stringContentHeight + lineRender.topHeight);
			
			for (int i = lineRender.chordStartIndex; i <= lineRender.chordEndIndex; i++) {
				GameObject objChord = createChordNode (i);
				GameObjectPanelExtend.addChild (lineScrollPanel.chordNode, objChord);
			}
		}


		GameObjectPanelExtend.setPositionZ (lineScrollPanel.stringContentNode, 10);
		return obj;
	}

	/// <summary>
	/// 从对象池取对象
	/// </summary>
	/// <returns>The reusable cell.</returns>
	GameObject dequeueReusableCell()
	{
		// The cell comes from GameObjectPanelExtend.clone with spriteNode and the
		// "staveVerticalCell" key; it must carry a CCStaveCell component for cellForRow.
		GameObject obj = GameObjectPanelExtend.clone<GameObject>(spriteNode, false, "staveVerticalCell");
		return obj;
	}

	/// <summary>
	/// 回收对象
	/// </summary>
	/// <param name="obj">Object.</param>
	void recycelCell(GameObject obj)
	{
        // SendMessage uses Unity's default RequireReceiver option, so the cell must have a
        // recycelCell method or Unity logs an error.
        obj.SendMessage("recycelCell");//调用自己的方法，将点击事件取消掉。
	}

	GameObject cellOfRow(int row)
	{
		// Returns null when that row's cell is not built.
		GameObject obj = GameObjectPanelExtend.getChildByName (scrollContentObj, "staveVerticalCell-" + row.ToString());
		return obj;
	}

	int rowOfCell(GameObject obj)
	{
		// Reads the number after the first '-': "staveVerticalCell-12" gives 12; a name without
		// '-' throws IndexOutOfRangeException.
		int index = int.Parse (obj.name.Split(new char[]{'-'})[1]);
		return index;
	}

	//-------------------------delegate-------------------

	//滚动的试图，判断是否在做出滚动显示的标志，不在范围停止以及
	void refreshView()
	{
		// Keeps only lines that overlap the visible band [y, y + viewHeight) built: with y 800 and
		// view 1000, a line from 1700 to 1900 is built, while one ending at 800 is recycled.
		float y = GameObjectPanelExtend.getPosition (scrollContentObj).y;
		int numberOfLines = lineRenderArr.Length;
		for (int i = 0; i < numberOfLines; i++) {
			LineRender lineRender = lineRenderArr [i];
			if (lineRender.offsetY + lineRender.lineHeight > y && lineRender.offsetY < y + scrollViewHeight) {
				if (cellOfRow (i) == null) {
					GameObject obj = cellForRow (i);
					GameObjectPanelExtend.addChild (scrollContentObj, obj);
				}
			} else {
				GameObject obj = cellOfRow (i);
				if (obj != null) {
					recycelCell (obj);
				}
			}
		}
	}

	//scrollView控件
	public void OnScrollViewValueChanged (Vector2 point)
	{
		// The scroll position argument is ignored; refreshView reads the content position itself.
		refreshView ();
	}





	//------------------music driver---------------------
	void initMIDIPlayer()
    {
        // On Android the SoundFont is read from persistentDataPath, since streamingAssets there
        // sits inside the APK rather than being a plain file path.
        string sf2Path = Application.streamingAssetsPath + "/MIDI/default.sf2";
		if(PlatformUtil.isAndroid()) {
			sf2Path = Application.persistentDataPath + "/default.sf2";
		}
        System.IntPtr msRenderPtr = RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr();
        // The MIDI player is built from the parser's current native render data, not from
        // msRender.
        MidiPlayer.createWithMSRender(msRenderPtr, sf2Path);

		//关闭背景轨道,该方法需要提前与节拍器
		_turnOffAllTrack();

		// The metronome is the track at index trackNum, one past the score tracks.
		turnOnMetronome ();
	}

	void _playMIDI()
	{
		// Two cases: before a positive sliced head time, MIDI starts at curPlayTime and is
		// restarted later; otherwise it starts at curPlayTime shifted by the sliced offset minus
		// the head, e.g. 5 + 10 − 2 = 13.
		if (enableMIDIPlay) {

			//片段统计,真正开始播放的时候，头部是从0开始算。

			if (ralvebexSlicedHeadTime > 0 && curPlayTime < ralvebexSlicedHeadTime) {
				MidiPlayer.startAtTime (curPlayTime);
				needSkipMIDI = true;
			} else {
				MidiPlayer.startAtTime (curPlayTime + ralvebexSlicedOffsetTime - ralvebexSlicedHeadTime);
				needSkipMIDI = false;
			}
		}
	}

	//MIDI到达指定时间的音频，会处于不能播放的问题
	void _skipMIDITime()
	{
		// Runs once per play, when curPlayTime first reaches the sliced head time, and restarts
		// MIDI just before the sliced offset.
		if (enableMIDIPlay && needSkipMIDI && curPlayTime >= ralvebexSlicedHeadTime) {
			
			needSkipMIDI = false;
			MidiPlayer.startAtTime (ralvebexSlicedOffsetTime - 0.01f);
		}
	}

	void _stopMIDI()
	{
		MidiPlayer.stop ();
	}

	void _setMidiSpeed(float speed)
	{
		MidiPlayer.setSpeed (speed);
	}

	void _turnOnTrack(int trackIndex)
	{
		MidiPlayer.turnOnTrack (trackIndex);
	}

	void _turnOffTrack(int trackIndex)
	{
		MidiPlayer.turnOffTrack (trackIndex);
	}

	void _turnOnAllTrack()
	{
		// Covers indices 0 to trackNum − 1, so the metronome track at trackNum is never changed
		// here.
		int lenOfTrack = msRender.trackNum;
		for (int i = 0; i < lenOfTrack; i++) {
			_turnOnTrack (i);
		}
	}

	void _turnOffAllTrack()
	{
		int lenOfTrack = msRender.trackNum;
		for (int i = 0; i < lenOfTrack; i++) {
			_turnOffTrack (i);
		}
	}

	void _turnMetronomeOn(bool flag)
	{
		if (flag) {
			turnOnMetronome ();
		} else {
			turnOffMetronome ();
		}
	}

	public void turnOnMetronome()
	{
		int trackIndex = msRender.trackNum;
		_turnOnTrack (trackIndex);
		isMetronomeOn = true;
	}

	public void turnOffMetronome()
	{
		int trackIndex = msRender.trackNum;
		_turnOffTrack (trackIndex);
		isMetronomeOn = false;
	}



	//---------------------------audio------------
    void initAudioWarp()
	{
        // Engine start-up order: reset the session, create, initialise recording, register the
        // result callback, start, then start tuning with tuning calculation off.
        AudioProcess.AudioProcess.resetAudioSession();

		AudioProcess.AudioProcess.create (32000, 3, 0);

		//启动录音音频
		AudioProcess.AudioProcess.audioInit();


		AudioProcess.AudioProcess.audioCallBackWith (audioCallBack, 1); //1为使用java给的回调


		//启动
		AudioProcess.AudioProcess.start ();

		AudioProcess.AudioProcess.startTune ();
		AudioProcess.AudioProcess.enableTuneCal (0);


		//debug
		AudioProcess.AudioProcess.debugFree (1);


        //蓝牙接受到振动后，直接亮灯
        if (BLEHelper.instance.isVolumeCosplaMode)
        {
            AudioProcess.AudioProcess.setRecordVolumeCallback(recordVolumeCallback);
            AudioProcess.AudioProcess.enableRecordVolumeCal(1);
        }


		// The backing track collections are created only once and kept across calls.
		if (bgAudioPathArr == null) {
			bgAudioPathArr = new List<string>();
		}

		if (bgAudioTypeIndex == null) {
			bgAudioTypeIndex = new Dictionary<TrackAudioType, int>();
		}
	}

    [MonoPInvokeCallback(typeof(RecordVolumeDelegate))]
    static void recordVolumeCallback(float data)
    {
        // Static native callback; it passes the volume, less 5, to the Bluetooth helper.
        BLEHelper.instance.doLedBlink(data - 5);
    }

	/// <summary>
	/// Turns on recognition: Play and Pause then toggle engine calculation and each new beat is
	/// dispatched. The callback is registered again, the play type and ES flag follow whether
	/// backing audio exists, and tracks are muted for the current mode.
	/// </summary>
	public void startAudioProcess()
	{
		enableAudioProcess = true;
		AudioProcess.AudioProcess.audioCallBackWith (audioCallBack, 1); //1为使用java给的回调
		AudioProcess.AudioProcess.enableRecognize (1);

        resetAudioES();
		reseuAudioTrackSlient ();
	}

	void stopAudioProcess()
	{
		// Only Android removes the callback and disables recognition; enableAudioProcess stays as
		// it was.
		if (PlatformUtil.isAndroid()) {
			AudioProcess.AudioProcess.setAndroidCallbackNone(); 
			AudioProcess.AudioProcess.enableRecognize (0);
		}
	}

	/// <summary>
	/// Clears the local track bookkeeping and the engine's tracks together, so list positions stay
	/// equal to engine track indices.
	/// </summary>
	void clearAllTracks()
	{
		hasBackAudioFile = false;
		bgAudioTypeIndex.Clear ();
		bgAudioPathArr.Clear ();
		AudioProcess.AudioProcess.stopAllTracks ();
		AudioProcess.AudioProcess.clearAllTracks ();
	}

	/// <summary>
	/// Adds the name of the audio track.
	/// </summary>
	/// <param name="audioPath">伴奏音轨的路径</param>
	/// <param name="trackAudioType">伴奏音轨的类型（伴奏音轨还是当前试弹音轨).</param>
	public void addAudioTrackName(string audioPath, TrackAudioType trackAudioType)
	{
		// An existing file is added as the next engine track along with the score length truncated
		// to whole time units (183.7 becomes 183). Adding a second file of the same type throws
		// ArgumentException from Dictionary.Add.
		if (File.Exists (audioPath)) {

			UnityEngine.Debug.Log ("add backAudioPath = " + audioPath);

			hasBackAudioFile = true;

			bgAudioTypeIndex.Add (trackAudioType, bgAudioPathArr.Count);
			bgAudioPathArr.Add (audioPath);

			AudioProcess.AudioProcess.addAudioTrackFileName (audioPath, (int)totalTime);

			//设置男女比例为伴奏
            _setPlayType (1);
			_enableES (1);

		} else if(bgAudioPathArr.Count == 0) {

			hasBackAudioFile = false;

			_setPlayType (0);
			_enableES (0);
		}
	}

    //背景是否开
    public bool BgMusicOn()
    {
        // True only when the user has backing audio on and at least one file was added.
        return enableBackAudioPlay && hasBackAudioFile;
    }

	//重置ES的标志，0为只做analysis,1为即做playing又做analysis
    void resetAudioES()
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

	void reseuAudioTrackSlient()
	{
		if (!hasBackAudioFile)
			return;

		//音轨准备好之后，开始检查面板的四个播放键的状态
		if (curGameMode == GameMode.GameMode_Listen) {
			if (bgAudioTypeIndex.ContainsKey(TrackAudioType.Accompaniment)) {
				int index = bgAudioTypeIndex [TrackAudioType.Accompaniment];
				AudioProcess.AudioProcess.silentTrack (index);
			}
			if (bgAudioTypeIndex.ContainsKey(TrackAudioType.CurrentPlay)) {
				int index = bgAudioTypeIndex [TrackAudioType.CurrentPlay];
				AudioProcess.AudioProcess.resumeSilentTrack (index);
			}
		} else {
			if (bgAudioTypeIndex.ContainsKey(TrackAudioType.CurrentPlay)) {
				int index = bgAudioTypeIndex [TrackAudioType.CurrentPlay];
				AudioProcess.AudioProcess.silentTrack (index);
			}
			if (bgAudioTypeIndex.ContainsKey(TrackAudioType.Accompaniment)) {
				int index = bgAudioTypeIndex [TrackAudioType.Accompaniment];
				AudioProcess.AudioProcess.resumeSilentTrack (index);
			}
		}
	}

	//每次在播放前设置当前播放的时间，不允许在cell总高度改变
	void setTrackStartTime(float time)
	{
		// Gives every backing track the same start time in seconds of the audio file.
		int lenOfTrack = bgAudioPathArr.Count;
		for (int i = 0; i < lenOfTrack; i++) {
			AudioProcess.AudioProcess.setTrackStartTime (i, time);
		}
	}

	//这里统一controller用户对于背景音的设置
	/// <summary>
	/// Sets the name of the back audios.播放暂停的时候控制backaudio的开关
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void setBackAudioEnable (bool enable) {
        enableBackAudioPlay = enable;

        if (enable && hasBackAudioFile) {
            _setPlayType(1);
            _enableES(1);
        }
        else
        {
            _setPlayType(0);
            _enableES(0);
            // With backing audio off, all score MIDI tracks are turned on so the other parts are
            // still heard.
            _turnOnAllTrack();//播放midi的时候打开其他音轨，
        }
	}
		
	//play backAudioFile
	void _playBG()
	{
		//倍速不播放打击音
		if (speedValue != 1.0) {
			needSkipBgAudio = false;
			return;
		}
		
		if (enableBackAudioPlay && hasBackAudioFile) {
			
			if (curPlayTime >= ralvebexHeadTime) {
				// Maps score time to audio file time: with sliced offset 0, sliced head 0,
				// curPlayTime 12 and head 4, playback starts 8 into the file.
				float startTime = ralvebexSlicedOffsetTime + curPlayTime - ralvebexHeadTime - ralvebexSlicedHeadTime;
				setTrackStartTime (startTime);

				_playAllTracks ();

			} else {
				// Before the head time nothing plays yet; _skipBgAudioTime starts the tracks once
				// curPlayTime passes it.
				needSkipBgAudio = true;
			}
		}
	}
	//->播放或者停止背景音
	void _stopBG()
	{
		if (hasBackAudioFile) {
			_stopAllTracks ();
		}
	}

	//从跳过时间点位开始播放时，立马没有音轨，需要跳过上一段，引擎播放音频为相对时间x
	void _skipBgAudioTime()
	{
		// Deferred start from _playBG, run once with the same time mapping, but it sets the start
		// time of tracks 0 and 1 only.
		if (enableBackAudioPlay && hasBackAudioFile && needSkipBgAudio && curPlayTime >= ralvebexHeadTime) {
			needSkipBgAudio = false;
			float startTime = ralvebexSlicedOffsetTime + curPlayTime - ralvebexHeadTime - ralvebexSlicedHeadTime;
			AudioProcess.AudioProcess.setTrackStartTime (0, startTime);
			AudioProcess.AudioProcess.setTrackStartTime (1, startTime);
			_playAllTracks ();
		}
	}

	void _enableES(int flag)
	{
		AudioProcess.AudioProcess.enableES (flag);

	}
	void _setPlayType(int type)
	{
		AudioProcess.AudioProcess.setPlayType (type);
	}

	void _playAllTracks()
	{
		AudioProcess.AudioProcess.playAllTracks ();
	}

	void _stopAllTracks()
	{
		
		AudioProcess.AudioProcess.stopAllTracks ();
	}

    /// <summary>
    /// Hands the expected-note event to the audio engine; results return through audioCallBack.
    /// </summary>
    void dispatchGameAudioEvent(AudioEvent audioEvent)
    {
        //回调
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

}
