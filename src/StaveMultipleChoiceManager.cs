/*
 * Parses a score file into render data, turns marked measures into multiple-choice topics with
 * their answers, builds the object pools used to draw the stave, and plays a topic's or answer's
 * span of beats through MidiPlayer. The constructor must run first, because the pools clone
 * spriteNode and read sprites from the shared sprite set. parseRalvebex must then run before any
 * other call, since the track properties, setTopicIndex, chord lookup and playback all read
 * msRender and the native pointer it sets. Parsed topics are kept both in a list and in a
 * dictionary keyed by topic index, and free() releases the player and the native score when done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StaveMultipleChoiceManager
{
    private RALVEBEXParse.RenderInfor renderInfo;
    public RALVEBEXParse.MusicScoreRender msRender;
    /// <summary>
    /// Native handle of the parsed score, taken right after parsing; the MIDI player is built from
    /// it and free() releases it.
    /// </summary>
    private System.IntPtr msPtr;

    /// <summary>
    /// Half the pixel width of the note background sprite, set in the constructor and copied to
    /// CCCalculationManager.radius.
    /// </summary>
    public float radius;
    public int trackIndex = 0;
    /// <summary>
    /// Vertical offset of each string line of the current track, filled by parseRalvebex.
    /// </summary>
    public  float[] stringYArr;

    private List<TopicInfor> topicInforArr;
    /// <summary>
    /// Same TopicInfor objects as topicInforArr, keyed by topic index for getTopicInfor.
    /// </summary>
    private Dictionary<int, TopicInfor> topicInforDict;

    public GameObject parentObj;
    /// <summary>
    /// Instance of the spriteNode prefab under parentObj; the template that most pools below clone.
    /// </summary>
    public GameObject spriteNode;
    CCStaveSpriteSet spriteSet;

    /// <summary>
    /// Set by playAtBeatIndex and cleared by stopMIDI.
    /// </summary>
    public bool isPlaying = false;

    #region 构造析构

    /// <summary>
    /// The sprite set and spriteNode are created first because dealObjPool clones spriteNode and
    /// reads the set's sprites.
    /// </summary>
    public StaveMultipleChoiceManager (GameObject parent)
    {
        this.parentObj = parent;
        topicInforArr = new List<TopicInfor> ();
        topicInforDict = new Dictionary<int, TopicInfor> ();
        dealSpriteSetPrefab ();

        dealObjPool ();
    }

    /// <summary>
    /// This and the following track properties index trackRenderArr by trackIndex and are valid
    /// only once parseRalvebex has set msRender.
    /// </summary>
    public RALVEBEXParse.BeatRender[] beatRenderArr{
        get{ return msRender.trackRenderArr[trackIndex].beatRenderArr;}
    }

    public RALVEBEXParse.MeasureRender[] measureRenderArr{
        get{ return msRender.trackRenderArr[trackIndex].measureRenderArr;}
    }

    public RALVEBEXParse.ChordRender[] chordRenderArr{
        get{ return msRender.trackRenderArr[trackIndex].chordRenderArr;}
    }

    public RALVEBEXParse.RenderInfor renderInfor { 
        get {return renderInfo;}
    }

    public int curStringNum {
        get {return msRender.trackRenderArr[trackIndex].stringNum;}
    }

    /// <summary>
    /// The player is stopped and freed before the native score it was created from is released.
    /// </summary>
    public void free()
    {
        MidiPlayer.stop();
        MidiPlayer.free();
        RALVEBEXParse.RALVEBEXParse.ralvebex_free(msPtr);
    }

    #endregion

    #region 题目解析逻辑

    public void parseRalvebex(string ralvebexPath)
    {
        renderInfo = new RALVEBEXParse.RenderInfor();
        // These sizes are passed to the parser; spaceHeight also sets the string spacing below.
        renderInfo.baseNoteWidth = 30;
        renderInfo.spaceHeight = 25;

        msRender = RALVEBEXParse.RALVEBEXParse.parse(ralvebexPath, 0, renderInfo, 0, 1);
        // Read right after parse so the handle belongs to the score just parsed.
        msPtr = RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr();

        stringYArr = new float[curStringNum];
        for (int i = 0; i < curStringNum; i++) {
            // Each string sits half a space below its slot: string i lies at spaceHeight/2 + i *
            // spaceHeight.
            stringYArr[i] = renderInfor.spaceHeight/2 + i * renderInfor.spaceHeight;
        }

        // The MIDI player needs msPtr, so it is set up only after parsing.
        initMIDIPlayer();
    }

    public void setTopicIndex(int topicIndex, int measureIndex, int measureLength)
    {
        // A measure's beatOffsetLength is used as the index of its first beat in beatRenderArr,
        // and that beat carries the topic text.
        int beatOffsetIndex = msRender.trackRenderArr[trackIndex].measureRenderArr[measureIndex].beatOffsetLength;
        int topicLength = 0;
        int beatLength = 0;
        TopicType topicType = TopicType.Unknow;
        TopicType topicAnserType = TopicType.Unknow;
        string titleText = String.Empty;

        RALVEBEXParse.BeatRender beatRender = msRender.trackRenderArr[trackIndex].beatRenderArr[beatOffsetIndex];
        if (!string.IsNullOrEmpty(beatRender.text))
        {
            UnityEngine.Debug.Log("beatOffsetIndex=" + beatOffsetIndex + " ,beatRender.text=" + beatRender.text);

            string text = beatRender.text;
            // Text without a ';' is skipped entirely, so a lone pair such as "Q:1" leaves the
            // topic type Unknow. Example: "Q:1;T:STAVE;AT:TEXT;TEXT:Pick one" gives length 1, type
            // Stave, answer type Text and that title.
            if(text.Contains(";"))
            {
                string[] strArr = text.Split(';');
                foreach(var temp in strArr)
                {
                    if (temp.Contains(":"))
                    {
                        string key = temp.Split(':')[0];
                        // Only the part between the first and second colon is kept, so a value
                        // that itself contains ':' is cut short.
                        string value = temp.Split(':')[1];

                        if (key.Equals("Q")) {
                            // int.Parse throws on a value that is not a number.
                            topicLength = int.Parse(value);
                            UnityEngine.Debug.Log("这是题目，长度：" + topicLength);
                        }

                        if (key.Equals("T")) {
                            // A value other than these four leaves the type Unknow, which aborts
                            // the parse below.
                            if (value.Equals("STAVE"))
                            {
                                topicType = TopicType.Stave;
                            }
                            else if (value.Equals("CHORD"))
                            {
                                topicType = TopicType.Chord;
                            }
                            else if (value.Equals("TEXT"))
                            {
                                topicType = TopicType.Text;
                            }
                            else if (value.Equals("MIDI"))
                            {
                                topicType = TopicType.Midi;
                            }
                            UnityEngine.Debug.Log("类型是：" + topicType.ToString());
                        }

                        if (key.Equals("AT")) {
                            if (value.Equals("STAVE"))
                            {
                                topicAnserType = TopicType.Stave;
                            }
                            else if (value.Equals("CHORD"))
                            {
                                topicAnserType = TopicType.Chord;
                            }
                            else if (value.Equals("TEXT"))
                            {
                                topicAnserType = TopicType.Text;
                            }
                            else if (value.Equals("MIDI"))
                            {
                                topicAnserType = TopicType.Midi;
                            }
                            UnityEngine.Debug.Log("答案类型是：" + topicAnserType.ToString());
                        }

                        if(key.Equals("TEXT")){
                            titleText = value;
                            UnityEngine.Debug.Log("标题是：" + titleText);
                        }

                    }
                }
            }
        }

        // A missing or unrecognized T pair stops here, and nothing is stored for this topic index.
        if (topicType == TopicType.Unknow) {
            UnityEngine.Debug.LogError("题目位置不正确！");
            return;
        }

        // Sums the beat counts of the topic's measures; with Q:2 over measures of 4 and 3 beats,
        // beatLength is 7.
        for (int i = measureIndex; i < measureIndex + topicLength; i++) {
            beatLength += msRender.trackRenderArr[trackIndex].measureRenderArr[i].length;
        }

        TopicInfor topicInfor = new TopicInfor();
        topicInfor.index = topicIndex;
        topicInfor.measureIndex = measureIndex;
        topicInfor.measureLength = measureLength;
        topicInfor.topicLength = topicLength;
        topicInfor.beatIndex = beatOffsetIndex;
        topicInfor.beatLength = beatLength;
        topicInfor.text = titleText;
        topicInfor.type = topicType;
        topicInfor.anserType = topicAnserType;

        List<AnserInfor> answerList = new List<AnserInfor>();
        int index = 0;
        // Answers are looked for from the first measure after the topic up to measureIndex +
        // measureLength - 1, so measureLength counts the topic and its answers together.
        for (int i = measureIndex + topicLength; i < measureIndex + measureLength; i++) {
            int beatOffIndex = msRender.trackRenderArr[trackIndex].measureRenderArr[i].beatOffsetLength;
            RALVEBEXParse.BeatRender tempBeatRender = msRender.trackRenderArr[trackIndex].beatRenderArr[beatOffIndex];

            // A measure counts as an answer only if its first beat's text begins with "A:";
            // answers are numbered in the order found.
            if (!string.IsNullOrEmpty(tempBeatRender.text) && tempBeatRender.text.StartsWith("A:"))
            {
                AnserInfor anserInfor = new AnserInfor();
                anserInfor.index = index++;
                anserInfor.measureIndex = i;
                anserInfor.beatIndex = beatOffIndex;

                UnityEngine.Debug.Log("measureIndex=" + i + " ,beatOffsetIndex=" + beatOffIndex + " ,beatRender.text=" + tempBeatRender.text);

                List<string> kvList = new List<string>();

                if (tempBeatRender.text.Contains(";"))
                {
                    kvList.AddRange(tempBeatRender.text.Split(';'));
                }
                else
                {
                    kvList.Add(tempBeatRender.text);
                }

                foreach (var kv in kvList)
                {
                    // Unlike the topic parse, there is no colon check here, so a segment without
                    // ':' makes the [1] index throw.
                    string key = kv.Split(':')[0];
                    string value = kv.Split(':')[1];

                    if (key.Equals("A")) {
                        int anLength = int.Parse(value);
                        anserInfor.measureLength = anLength;

                        int an_beatLength = 0;
                        // Same beat sum as for the topic, over the answer's own measures starting
                        // at measure i.
                        for (int mei = i; mei < i + anLength; mei++) {
                            an_beatLength += msRender.trackRenderArr[trackIndex].measureRenderArr[mei].length;
                        }

                        anserInfor.beatLength = an_beatLength;

                        UnityEngine.Debug.Log("这是答案，小节长度：" + anLength + " ,beatCount=" + an_beatLength);
                    }

                    if(key.Equals("TEXT")){
                        anserInfor.text = value;
                    }
                }
                answerList.Add(anserInfor);
            }

            // Reassigned on every pass, so after the loop it holds all answers found; if the range
            // is empty it is never set.
            topicInfor.ansers = answerList.ToArray();
        }

        topicInforArr.Add(topicInfor);
        // Dictionary.Add throws ArgumentException when the same topic index is parsed twice.
        topicInforDict.Add(topicIndex,topicInfor);
        UnityEngine.Debug.Log("题目解析完成");
    }

    public TopicInfor getTopicInfor(int topicIndex)
    {
        // Throws KeyNotFoundException for a topic index that setTopicIndex never stored.
        return topicInforDict[topicIndex];
    }

    public ChordNodeInfor getChordNodeInfor(TopicInfor topicInfor)
    {
        return getChordNodeInfor(topicInfor.beatIndex);
    }

    public ChordNodeInfor getChordNodeInfor(AnserInfor anserInfor)
    {
        return getChordNodeInfor(anserInfor.beatIndex);
    }
    
    /// <summary>
    /// Scans every chord of the track for one anchored on the given beat; chords without a fret
    /// array are skipped. If several match, the last one wins, and if none does, a ChordNodeInfor
    /// with default fields is returned.
    /// </summary>
    private ChordNodeInfor getChordNodeInfor(int beatIndex)
    {
        ChordNodeInfor nodeInfo = new ChordNodeInfor();

        int chordRenderLength = msRender.trackRenderArr[trackIndex].chordRenderArr.Length;

        for (int i = 0; i < chordRenderLength; i++)
        {
            RALVEBEXParse.ChordRender chordRender = msRender.trackRenderArr[trackIndex].chordRenderArr[i];

            if (chordRender.fretArr != null && chordRender.beatRenderIndex == beatIndex)
            {
                nodeInfo.name = chordRender.markName;
                nodeInfo.baseFret = chordRender.baseFret;
                nodeInfo.fretArr = UtilTools.sbyteArrToIntArr(chordRender.fretArr);
                nodeInfo.fingerArr = UtilTools.sbyteArrToIntArr(chordRender.fingerArr);
            }
        }

        return nodeInfo;

    }

    #endregion

    #region 视图逻辑

    private void dealSpriteSetPrefab()
    {
        spriteSet = Singleton<CCStaveSpriteSet>.Instance;

        GameObject temp = Resources.Load<GameObject>("Prefabs/Stave/spriteNode");
        spriteNode = temp.clone(true);
        spriteNode.setParent(parentObj);

        // Published to CCCalculationManager so layout code there uses the same note radius.
        this.radius = spriteSet.noteBackgroundSprite.rect.width / 2f;
        CCCalculationManager.radius = this.radius;
    }

    private void dealObjPool()
    {
        // The bar-line pool holds 200 nodes when CCCalculationManager.useMeasureShader is set,
        // otherwise 1000.
        this._createPoolWithSprite("unitBarNode", CCCalculationManager.useMeasureShader ? 200 : 1000, spriteSet.unitBarSprite.clone());
        this._createPoolWithSprite("deadNode", 300, spriteSet.deadSprite.clone());
        this._createPoolWithSprite("dottedNode", 200, spriteSet.dottedSprite.clone());
        this._createPoolWithSprite("doubleDottedNode", 50, spriteSet.doubleDottedSprite.clone());

        // One inactive copy first serves as the template for the spriteNode pool, then, with its
        // SpriteRenderer destroyed, for the ccNode pool.
        GameObject commonNode = spriteNode.clone(true);
        commonNode.SetActive(false);
        ObjectPool.getInstance().createPool<GameObject>("spriteNode", 300, commonNode);
        commonNode.GetComponent<SpriteRenderer>().destroy();
        ObjectPool.getInstance().createPool<GameObject>("ccNode", 300, commonNode);

        this._createPoolWithSprite("backNode1", 500, spriteSet.noteBackgroundSprite.clone());
        this._createLyricsNodePool("lyricsNode", 100);

        // These lookups throw if the sprite set has no entry for the key.
        this._createPoolWithSprite("chord_x", 100, spriteSet.chordLetterSpriteMap["x"].clone());
        this._createPoolWithSprite("chord_o", 100, spriteSet.chordLetterSpriteMap["o"].clone());
        this._createPoolWithSprite("chord_-", 50, spriteSet.chordLetterSpriteMap["-"].clone());

        this._createPoolWithSprite("chordTable6x4", 30, spriteSet.chordTableSpriteMap["6x4"].clone());
        this._createPoolWithSprite("chordTable4x4", 30, spriteSet.chordTableSpriteMap["4x4"].clone());

        this._createChordNameNodePool("chordNameNode", 50);
        Dictionary<string, Sprite> noteNumSpriteMap = spriteSet.noteNumSpriteMap;
        // Creates ten pools, "noteNumNode-0" to "noteNumNode-9", each using the digit's sprite
        // from noteNumSpriteMap.
        for (int i = 0; i < 10; i++)
        {
            string key = "noteNumNode-" + i.ToString();
            Sprite sprite = noteNumSpriteMap[i.ToString()].clone();
            this._createPoolWithSprite(key, 100, sprite);
        }
    }

    /// <summary>
    /// The pool is registered under name; its template is an inactive clone of spriteNode showing
    /// spr.
    /// </summary>
    private void _createPoolWithSprite(string name, int num, Sprite spr)
    {
        GameObject cloneNode2 = this.spriteNode.clone(true);
        cloneNode2.name = name;
        cloneNode2.SetActive(false);
        cloneNode2.setSprite(spr, true);
        ObjectPool.getInstance().createPool<GameObject>(cloneNode2.name, num, cloneNode2);
    }

    private void _creatBackNodeObjPool(string name, int num)
    {
        // Pool template loaded from the BackNode prefab and kept inactive.
        var tempObj = Resources.Load<GameObject>("Prefabs/Stave/BackNode").clone();
        tempObj.SetActive(false);
        ObjectPool.getInstance().createPool(name, num, tempObj);
    }

    private void _creatMeasureNodeObjPool(string name, int num)
    {
        GameObject tempObj = Resources.Load<GameObject>("Prefabs/Stave/PointNode").clone();
        MeshRenderer itemSprite = tempObj.GetComponent<MeshRenderer>();
        // The template's material takes the given hex color before pooling.
        itemSprite.material.color = UtilTools.hexToColor("0x949494");
        tempObj.SetActive(false);
        ObjectPool.getInstance().createPool(name, num, tempObj);
    }

    private void _createLyricsNodePool(string name, int num)
    {
        // Lyrics use the PingFang font from Resources at CCLyricsNode's lyrics size, in a Text
        // that replaces the SpriteRenderer.
        Font ArialFont = (Font)Resources.Load("Font/PingFang", typeof(Font));

        GameObject cloneNode = this.spriteNode.clone(true);
        cloneNode.name = name;
        cloneNode.GetComponent<SpriteRenderer>().destroy();
        cloneNode.SetActive(false);
        Text tempText = cloneNode.AddComponent<Text>();
        tempText.color = Color.black;
        tempText.font = ArialFont;
        tempText.fontSize = CCLyricsNode.LyricsFontSize;
        ObjectPool.getInstance().createPool<GameObject>(cloneNode.name, num, cloneNode);
    }

    private void _createChordNameNodePool(string name, int num)
    {
        // Chord names use Unity's built-in Arial at size 30, centred at the top.
        Font ArialFont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");

        GameObject cloneNode = this.spriteNode.clone(true);
        cloneNode.name = name;
        cloneNode.GetComponent<SpriteRenderer>().destroy();
        cloneNode.SetActive(false);

        Text tempText = cloneNode.AddComponent<Text>();
        tempText.color = Color.black;
        tempText.font = ArialFont;
        tempText.fontSize = 30;
        tempText.alignment = TextAnchor.UpperCenter;
        
        ObjectPool.getInstance().createPool<GameObject>(cloneNode.name, num, cloneNode);
    }

    #endregion

    #region 解析工具

    /// <summary>
    /// 从字符串中解析出指定参数
    /// </summary>
    /// <param name="text">字符串</param>
    /// <param name="key">参数</param>
    public static string getParam(string text, string key)
    {
        // Returned when no segment has the key. Each ';' segment must contain ':', or the [1]
        // index throws.
        string value = String.Empty;

        List<string> kvList = new List<string>();

        if (text.Contains(";"))
        {
            kvList.AddRange(text.Split(';'));
        }
        else
        {
            kvList.Add(text);
        }

        foreach (var kv in kvList)
        {
            string ikey = kv.Split(':')[0];
            string ivalue = kv.Split(':')[1];

            if (ikey.Equals(key))
            {
                return ivalue;
            }
        }

        return value;
    }

    #endregion

    #region MIDI播放与暂停

    private void initMIDIPlayer()
    {
        string sfPath = Application.streamingAssetsPath + "/MIDI/default.sf2";
        // On Android the soundfont is read from persistentDataPath instead of streaming assets.
        if (PlatformUtil.isAndroid()){sfPath = Application.persistentDataPath + "/default.sf2";}
        MidiPlayer.createWithMSRender(this.msPtr, sfPath);

        // Silences every score track and the metronome, then unmutes only the track at trackIndex
        // as it is at this point.
        this._turnOffAllTrack();
        this._turnOffMetronome();
        this._turnOnTrack (this.trackIndex);
    }

    public float playMidi(TopicInfor infor)
    {
        return this.playAtBeatIndex(infor.beatIndex, infor.beatLength);
    }

    public float playMidi(AnserInfor infor)
    {
        return this.playAtBeatIndex(infor.beatIndex, infor.beatLength);
    }

    /// <summary>
    /// Returns the span's length in beatOffsetTime units while playback runs. Example: a first beat
    /// at 2.0 and the beat after the span at 4.0 give start 1.99, end 3.95 and a result of 1.96.
    /// </summary>
    private float playAtBeatIndex(int beatIndex, int beatLength)
    {
        float startTime = beatRenderArr[beatIndex].beatOffsetTime - 0.01f;
        int endIndex = beatIndex + beatLength;
        // When the span reaches the last beat, the end is that beat's offset plus its beatTime.
        float endTime = (endIndex < beatRenderArr.Length ? beatRenderArr[endIndex].beatOffsetTime
            : beatRenderArr[beatRenderArr.Length - 1].beatOffsetTime + beatRenderArr[beatRenderArr.Length - 1].beatTime) - 0.05f;
        isPlaying = true;
        this._playMIDI(startTime);
        float playLength = endTime - startTime;
        return playLength;
    }

    private void _playMIDI(float time)
    {
        MidiPlayer.startAtTime(time);
        UnityEngine.Debug.Log("play midi at time " + time);
    }

    public void stopMIDI()
    {
        UnityEngine.Debug.Log("stop midi at time " + getCurPlayTime());
        isPlaying = false;
        MidiPlayer.stop();
    }

    public float getCurPlayTime()
    {
        float time = MidiPlayer.curTime();
        return time;
    }

    private void _turnOnAllTrack()
    {
        // Turns on score tracks 0 to trackNum - 1; the metronome, at index trackNum, is not among
        // them.
        int trackNum = msRender.trackNum;
        for (int index = 0; index < trackNum; index++)
        {
            this._turnOnTrack(index);
        }
    }

    private void _turnOffAllTrack()
    {
        int trackNum = msRender.trackNum;
        for (int index = 0; index < trackNum; index++)
        {
            this._turnOffTrack(index);
        }
    }

    private void _turnOnTrack(int trackIndex)
    {
        MidiPlayer.turnOnTrack (trackIndex);
    }

    private void _turnOffTrack(int trackIndex)
    {
        MidiPlayer.turnOffTrack (trackIndex);
    }

    /// <summary>
    /// The metronome is addressed as the track one past the last score track.
    /// </summary>
    private void _turnOnMetronome() {
        int trackNum = msRender.trackNum;
        this._turnOnTrack (trackNum);
    }

    private void _turnOffMetronome() {
        int trackNum = msRender.trackNum;
        this._turnOffTrack (trackNum);
    }

    #endregion
}
