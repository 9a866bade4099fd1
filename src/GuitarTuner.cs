/*
 * Drives an on-screen instrument tuner. Pitch readings come from a native audio callback or from
 * recorded tuner events. Live readings pass through a small sliding-window median filter; each
 * reading that gets through is matched to a string rule by frequency range and shown as a coloured
 * cursor offset from that string's target pitch. A reading within 1 Hz of the target instead
 * triggers a match animation and marks that string's button. State shared across methods includes
 * the current rule table (ruleArr, ruleLength, stringNum), auto versus manual string choice,
 * optional practice flags that disable strings, and isShowMatch, which blocks new readings while a
 * match is on screen. Create builds the tuner inactive; Show must follow so that rules and string
 * buttons exist before readings arrive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using AudioProcess;
using Assets.Scripts.Tuner;
using Assets.Scripts.Utils;
using System;
using BIT;

public class GuitarTuner : MonoBehaviour, IBITResourceTunerObject {
    /// <summary>
    /// Set in Start and used by the static native callback and by several instance paths, so only
    /// the most recently started tuner receives live readings.
    /// </summary>
    private static GuitarTuner instance;

    /// <summary>
    /// Number of recent readings kept in the sliding window; filterToneData yields nothing until
    /// the window holds this many.
    /// </summary>
    private int CHECK_MAX_COUNT = 4;
    private int CHECK_MIN_COUNT = 3; // 必须小于CHECK_MAX_COUNT
    /// <summary>
    /// Assigned as the amplitude of every filtered reading that getEffectData accepts.
    /// </summary>
    private int SOUND_MAX = -24;
    /// <summary>
    /// Gap between the cursor and its number label; the label is placed this far beyond the cursor,
    /// on the side it moved to.
    /// </summary>
    private float cursorPadding = 8f;

    private string instrument = "GuitarModel";
    /// <summary>
    /// Prefab names under Prefabs/Tuner, indexed by the instrument number passed to
    /// updateInstrument.
    /// </summary>
    private string[] instruments = new String[]{ "GuitarModel", "UkuleleModel" };
    private List<GameObject> stringNameObjs = new List<GameObject>();
    private List<StringButton> stringNameBtns = new List<StringButton>();

    /// <summary>
    /// Three digit image slots (text0 to text2) filled by showCursorTextByImg; offsets are clamped
    /// to ±999, so three slots are enough.
    /// </summary>
    private List<GameObject> ImageTextObjs = new List<GameObject> ();
    private List<AudioClip> audioClips = new List<AudioClip> (); 

    private GameObject instrumentModelObj;
    private GameObject cursorTextObj;
    private GameObject tunerObj;
    private GameObject matchFlgObj;
    private GameObject cursorObj;
    private AudioSource audioSource;

    public CCStaveSpriteSet spriteSet;

    private AudioClip outClip;
    private Vector2 size;
    /// <summary>
    /// Set when a match is shown and cleared in the final callback of matchAnim; while true,
    /// updateCursor returns at once and dealWithFreData empties the window.
    /// </summary>
    private bool isShowMatch = false;
    private bool isRecording = false;
    /// <summary>
    /// Set just before a fresh reading is shown so that the resetCursorAnmi loop exits; moveCursor
    /// clears it before restarting the reset.
    /// </summary>
    private static bool isShowCursor = false;

    /// <summary>
    /// Guitar defaults; setTunerRule replaces stringNum, ruleArr and ruleLength when an instrument
    /// is chosen.
    /// </summary>
    private int stringNum = 6;
    private bool isAutoMode = true;
    /// <summary>
    /// Open bounds on accepted frequencies in getEffectData and in both getMatchPos overloads.
    /// </summary>
    private float instrumentMaxFre = 2000;
    private float instrumentMinFre = 27;
    private int ruleLength = 6;
    private TunerRule[] ruleArr = guitarRules;
    private int recongnizeMode = 2;
    private int instrumentIndex = 0;

    private float[] floatArr = new float[]{82.4f, 110f, 146.8f, 196f, 246.9f, 329.6f};
    private int currentIndex = 0;
    /// <summary>
    /// Indices of strings matched at least once; cleared whenever the rules or tuner info change.
    /// </summary>
    private List<int> matchStrings = new List<int>();

    /// <summary>
    /// One flag per string, where 0 disables it; null or empty means every string is active.
    /// </summary>
    private int[] practiceRuleArr;
    private Tuner.ToneData toneData;
    private int testTuerPos;
    private bool isTunering;

    static private AudioProcess.TuneCallBackDelegate op;

    /// <summary>
    /// Ordered from the highest string (index 0) to the lowest, with pos equal to the index.
    /// Adjacent ranges meet within 0.01 Hz, so, for example, 200 Hz falls only in G (171.01 to 220)
    /// and maps to index 2.
    /// </summary>
    public static Assets.Scripts.Tuner.TunerRule[] guitarRules = new Assets.Scripts.Tuner.TunerRule[]
    {//音名 音频频率  最小频率 最大频率 光标每毫米所对应的频率
        new TunerRule(0, "E", 329.6f, 288.01f, 440f, 6.0f, "e"),
        new TunerRule(1, "B", 246.9f, 220.01f, 288f, 6.0f, "b"),//246.9是2弦B音频率
        new TunerRule(2, "G", 196f, 171.01f, 220f, 6.0f, "g"),// 196是3弦G音频率
        new TunerRule(3, "D", 146.8f, 129.01f, 171f, 6.0f, "d"),
        new TunerRule(4, "A", 110f, 95.01f, 129f, 6.0f, "a"),
        new TunerRule(5, "E", 82.4f, 27.0f, 95f, 6.0f, "e")
    };

    /// <summary>
    /// Ranges here are not in frequency order: C 162.01–293, E 293.01–358, G 358.01–414, A
    /// 415.01–630. Readings between 414 and 415.01, or outside 162.01–630, match no range, and
    /// getMatchPos then returns 0.
    /// </summary>
    public static Assets.Scripts.Tuner.TunerRule[] ukuleleRules = new Assets.Scripts.Tuner.TunerRule[]
    {
        new TunerRule(0, "A", 440f, 415.01f, 630f, 6.0f, "a"),
        new TunerRule(1, "E", 329.6f, 293.01f, 358f, 6.0f, "e"),
        new TunerRule(2, "C", 261.63f, 162.01f, 293f, 6.0f, "c"),
        new TunerRule(3, "G", 392f, 358.01f, 414f, 6.0f, "g")
    };
    /// <summary>
    /// Static sliding window of raw readings. filterToneData locks it while adding and trimming,
    /// and it is emptied whenever a match is on screen.
    /// </summary>
    private static List<Tuner.ToneData> toneDataQueue = new List<Tuner.ToneData>();

    // Use this for initialization
    void Awake () {
        spriteSet = Singleton<CCStaveSpriteSet>.Instance;
    }
    
    /// <summary>
    /// size, the tuner width that limits cursor travel, is read from the content size only while it
    /// is still zero.
    /// </summary>
    void Start () {
        instance = this;
        initCursor();
        resetCursor(0);
        if(size.Equals(Vector2.zero)) {
            size = tunerObj.getContentSize();
        }
    }

    void OnEnable() {
    }

    void initIOSAudioProcess() {
       
    }

    /// <summary>
    /// The attribute lets this static method be handed to native code under AOT builds. Zero
    /// readings are still passed on so they take a place in the filter window.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(AudioProcess.TuneCallBackDelegate))]
    public static void tuneCallBack(float fre, float amp) {

        if(fre > 0f) {
            Debug.Log("tuneCallBack fre:_______________________" + fre + " ,amp:" + amp);
        }

        Tuner.ToneData toneData = new Tuner.ToneData();
        toneData.fre = fre; toneData.freAmp = amp;
        // Depends on instance having been set in Start; callbacks that arrive before Start have no
        // target.
        instance.dealWithFreData(toneData);
    }

    private void playSound(float fre, int index, bool isOK)  {
    }

    /// <summary>
    /// check=true locks currentIndex to the clicked string (manual mode) and reports its index.
    /// check=false returns to auto mode, reports -1 and turns every light off. Negative indices are
    /// ignored.
    /// </summary>
    public void onStringClick(int index, bool check) {
        if (index >= 0) {
            if (check) {
                playSound(0f, 0, false);
                isAutoMode = false;
                currentIndex = index;
                checkString(index, true);
                if (setIndexCallback != null) {
                    setIndexCallback(this, index, -1);
                }
            } else {
                isAutoMode = true;
                checkString(index, false);
                if (setIndexCallback != null) {
                    setIndexCallback(this, -1, -1);
                }
                BLEHelper.instance.TurnAllLight(false);
            }
        }
    }

    /// <summary>
    /// The filtered result only decides whether to update. The cursor is then driven by the
    /// frequency of the latest raw reading.
    /// </summary>
    private void dealWithFreData(Tuner.ToneData data) {
        Tuner.ToneData _toneData = filterToneData(data);
        if(!isShowMatch) {
            if(checkToneData(_toneData)) {
                isShowCursor = true;
                updateCursor(data.fre);
            }
            else {
            }
        }
        else {
            // Emptying the window here means that after a match animation ends, four new readings
            // are needed before the cursor moves again.
            toneDataQueue.Clear();
        }
    }

    private bool checkToneData(Tuner.ToneData toneData) {
        bool b = false;
        if(toneData.fre > 0)
            b = true;
        return b;
    }

    /// <summary>
    /// Adds the reading and drops the oldest beyond CHECK_MAX_COUNT. It returns an empty
    /// (zero-frequency) result when the new reading is not positive or the window is not yet full,
    /// so the first three live readings never reach the cursor.
    /// </summary>
    private Tuner.ToneData filterToneData(Tuner.ToneData toneData) {
        Tuner.ToneData effectToneData = new Tuner.ToneData();
        lock (toneDataQueue) {
            toneDataQueue.Add(toneData);
            while (toneDataQueue.Count > CHECK_MAX_COUNT) {
                toneDataQueue.RemoveAt(0);
            }
            if (!checkToneData(toneData)) {
                return effectToneData;
            }

            if (toneDataQueue.Count < CHECK_MAX_COUNT) {
                return effectToneData;
            }

            effectToneData = getEffectData(toneDataQueue);
        }

        return effectToneData;
    }

    /// <summary>
    /// Keeps readings inside the instrument bounds, sorts them and takes the median, then averages
    /// the readings within 1 Hz of it. Example: 110.2, 110.4, 110.5, 220 gives a median of 110.45;
    /// three readings lie within 1 Hz, so the result is about 110.37. Fewer than CHECK_MIN_COUNT in
    /// range or near the median yields frequency 0.
    /// </summary>
    private Tuner.ToneData getEffectData(List<Tuner.ToneData> toneDatas) {
        Tuner.ToneData effectToneData = new Tuner.ToneData();
        int count = 0;
        for (int i = 0; i < toneDatas.Count; i++) {
            if (toneDatas[i].fre <= instrumentMaxFre) {
                if (toneDatas[i].fre > instrumentMinFre) {
                    count++;
                }
            }
        }

        if (count < CHECK_MIN_COUNT) {
            return effectToneData;
        }

        Tuner.ToneData[] datas = new Tuner.ToneData[count];
        int index = 0;
        for (int i = 0; i < toneDatas.Count; i++) {
            if (toneDatas[i].fre <= instrumentMaxFre) {
                if (toneDatas[i].fre > instrumentMinFre) {
                    datas[index] = toneDatas[i];
                    index++;
                }
            }
        }
        // Ascending bubble sort, applied to at most CHECK_MAX_COUNT items.
        for (int i = 0; i < datas.Length - 1; i++) {
            for (int j = 0; j < datas.Length - 1 - i; j++) {
                if (datas[j].fre > datas[j + 1].fre) {
                    Tuner.ToneData temp = datas[j];
                    datas[j] = datas[j + 1];
                    datas[j + 1] = temp;
                }
            }
        }
        float middleFre = 0f;
        // For an even count, the median is the mean of the two middle values; for an odd count it
        // is the middle value.
        if (datas.Length % 2 == 0) {
            middleFre = (datas[(datas.Length - 1) / 2 ].fre
                    + datas[datas.Length / 2].fre) / 2;
        } else {
            middleFre = datas[(datas.Length - 1) / 2 ].fre;
        }

        float fre = 0;
        float fraction = 0;
        for (int i = 0; i < datas.Length; i++) {
            if (Mathf.Abs(datas[i].fre - middleFre) < 1) {
                fre += datas[i].fre;
                fraction += 1;
            }
        }

        // Requires CHECK_MIN_COUNT readings to agree within 1 Hz; otherwise the empty result makes
        // checkToneData reject it.
        if (!(fraction < CHECK_MIN_COUNT)) {
            effectToneData.fre = fre / fraction;
            effectToneData.freAmp = SOUND_MAX;
        }
        return effectToneData;
    }

    /// <summary>
    /// Registers tuneCallBack and switches the native processor into standard tuning mode with the
    /// other analyses off; isRecording records that tuning is active.
    /// </summary>
    public void startTune() {
        //设置回调，回调用于显示音高等数据
        AudioProcess.AudioProcess.audioCallBackWith<AudioProcess.TuneCallBackDelegate>(tuneCallBack, 2);
        //关闭和弦识别
        AudioProcess.AudioProcess.enableChordCal(0);
        //开启调音
        AudioProcess.AudioProcess.enableTuneCal(1);
        //关闭情感识别
        AudioProcess.AudioProcess.enableES(0);
        //恢复到标准的模式
        AudioProcess.AudioProcess.setTuneType (0);

        isRecording = true;
    }

    /// <summary>
    /// Stops tuning analysis and snaps the cursor back to the centre at once.
    /// </summary>
    public void stopTune() {
        AudioProcess.AudioProcess.enableTuneCal(0);
        //设置调音UI尺子不动
        resetCursor(0);
        isRecording = false;
    }

    /// <summary>
    /// Caches child objects by name; Start runs it before any cursor method, and cursorTextObj must
    /// contain text0, text1 and text2.
    /// </summary>
    void initCursor()
    {
        tunerObj = this.gameObject;
        cursorTextObj = tunerObj.getChildByName("offsetObj");
        matchFlgObj = tunerObj.getChildByName("match_flag");
        cursorObj = tunerObj.getChildByName("cursor");
        audioSource = tunerObj.GetComponent<AudioSource>();

        ImageTextObjs.Clear ();
        GameObject imgText = cursorTextObj.getChildByName ("text0");
        ImageTextObjs.Add (imgText);
        imgText = cursorTextObj.getChildByName ("text1");
        ImageTextObjs.Add (imgText);
        imgText = cursorTextObj.getChildByName ("text2");
        ImageTextObjs.Add (imgText);
    }

    //设置调音UI尺子位置复位
    void resetCursor(int minisecond)
    {
        // Zero or a negative value resets at once. Any positive value starts the fading coroutine,
        // whose own duration is fixed.
        if (minisecond <= 0) {
            resetCursor ();
        } else {
            instance.StartCoroutine ("resetCursorAnmi");
        }
    }

    /// <summary>
    /// Fades the cursor and label over about 1.6 seconds. The loop stops early if a match or a
    /// fresh reading appears, and afterwards the cursor is always centred, the label is reset to
    /// zero and the label is hidden.
    /// </summary>
    IEnumerator resetCursorAnmi()
    {
        int ms = 1601;
        float ftime = (float) ms / (float)1000;
       
        cursorObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        float currentPos0 = cursorObj.getPosition().x;
        cursorTextObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        float currentPos1 = cursorTextObj.getPosition().x;

        float offset0 = 0f - currentPos0;
        float timePercent = (float)Math.Abs(offset0) / (size.x / 2);
        float reTime = ftime * timePercent;
        float speed0 = offset0 / ftime;
        float respeed = offset0 / reTime;

        float alphaSpeed = 255f / ftime;
        float offset1 = 0f - currentPos1 + (currentPos1 > 0 ? -cursorPadding : cursorPadding);
        float speed1 = offset1 / ftime;

        matchFlgObj.setVisible(false);
        cursorObj.setVisible(true);
        float timeCount = 0.0f; 
        // isShowCursor and isShowMatch are checked each frame so that new readings interrupt the
        // fade.
        while (timeCount < ftime && !isShowMatch && !isShowCursor) {
            cursorObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
            cursorTextObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
            float curPos0 = currentPos0 + speed0 * timeCount;
            float curPos1 = currentPos1 + speed0 * timeCount;
            float rePos0 = currentPos0 + respeed * timeCount * timePercent;

            float alpha = 1f - timeCount / ftime;
            cursorTextObj.setAlphaAll(alpha * 2);
            cursorObj.setAlphaAll(alpha * 2);

            timeCount += Time.deltaTime;

            yield return 0;
        }

        cursorObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        cursorObj.setPositionX(0);
        cursorObj.setAlphaAll(1f);
        cursorObj.setColorAll(Color.white);

        cursorTextObj.setAnchorPoint (new Vector2 (0.5f, 0.5f));
        cursorTextObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        cursorTextObj.setPositionX(cursorPadding + 7f);
        cursorTextObj.setColorAll(Color.white);
        cursorTextObj.setAlphaAll(1f);

        showCursorTextByImg (0f, false);
        cursorTextObj.setVisible(false);

        yield return 0;
    }

    //设置调音UI尺子位置复位
    void resetCursor() {
        // Returns when initCursor has not yet cached the child objects.
        if(matchFlgObj == null)
            return;
        matchFlgObj.setVisible(false);
        cursorObj.setVisible(true);
        cursorObj.setAlphaAll(1f);
        cursorObj.setColorAll(Color.white);
        cursorObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        cursorObj.setPositionX(0);
        cursorTextObj.setVisible(true);
        showCursorTextByImg(0f, false);
        cursorTextObj.setAlphaAll(1f);
        cursorTextObj.setAnchorPoint(new Vector2(0.5f, 0.5f));
        cursorTextObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        cursorTextObj.setPositionX(cursorPadding + 7f);
        cursorTextObj.setVisible(false);
    }

    //初始化吉他模型,寻找模型内部的控制脚本找出鼠标点击事件
    private void initInstumentModel()
    {
        if (instrumentModelObj == null)
        {
            instrumentModelObj = this.gameObject.getChildByName("instrumentModel");
        }
        if (instrumentModelObj != null)
        {
            stringNameBtns.Clear();
            stringNameObjs.Clear();
            for (int i = 0; i < stringNum; i++)
            {
                string objName = "StringName" + (i + 1);
                GameObject obj = instrumentModelObj.getChildByName(objName);
                StringButton btn = obj.GetComponent<StringButton>();
                objName = ruleArr[i].resName.ToLower();
                btn.setStringName(objName);
                btn.index = i;
                btn.clickImpl = onStringClick;

                stringNameObjs.Add(obj);
                stringNameBtns.Add(btn);
            }
        }
    }

    //根据传进来的频率值去更新尺子UI
    private void updateUIForDragPos(float fre) {
        if (fre > 0) {
            if (isAutoMode) {
                int index = getMatchPos(fre);
                if (index >= 0 && index < ruleLength) {
                    currentIndex = index;
                    checkString(index, true);
                }
            } else {
            }

            float matchOffset = getOffset(currentIndex, fre);
            if (Mathf.Abs(matchOffset) < 1) {
                matchOne(currentIndex, false);
            }
        } else {
        }
    }

    //根据传进来的频率值去更新尺子UI
    private void updateCursor(float fre) {
        updateCursor(fre, true);
    }

    // 解除练习规则
    public void removePracticeRule() {
        // Re-enables every button but leaves practiceRuleArr as it is.
        int count = 0;

        count = stringNameBtns.Count;
        for(int i = 0; i < count; i++) {
            StringButton btn = stringNameBtns[i];
            btn.setEnable(true);
        }
    }

    private void updateStringByPracticeRule(int[] practiceRuleArr) {
        int count = 0;
        int enable = 0;

        // Flags apply only when their count equals the number of string objects; otherwise the
        // buttons keep their current state.
        if(practiceRuleArr == null || practiceRuleArr.Length == 0)
            return;
        count = practiceRuleArr.Length;
        if(stringNameObjs != null && count == stringNameObjs.Count) {
            for(int i = 0; i < count; i++) {
                GameObject obj;

                enable = practiceRuleArr[i];
                StringButton btn = stringNameBtns[i];
                if(enable == 0) {
                    btn.setEnable(false);
                } else {
                    btn.setEnable(true);
                }
            }
        }
    }

    //根据传进来的频率值去更新尺子UI
    private void updateCursor(float fre, bool needAnim) {
        if (isShowMatch)
            return;
        if (fre > 0) {
            if (instance != null && instance.tunerDataCallback != null) {
                instance.tunerDataCallback(instance, fre);
            }
            if (isAutoMode) {
                int index = getMatchPos(fre, instance.practiceRuleArr);
                if (index >= 0 && index < ruleLength) {
                    currentIndex = index;
                    checkString(index, true);
                }
            } else {
            }

            float matchOffset = getOffset(currentIndex, fre);
            if (Mathf.Abs(matchOffset) < 1) {
                cursorTextObj.setVisible(false);
                cursorObj.setVisible(false);
                matchFlgObj.setVisible(true);
                isShowMatch = true;
                // Stopping the reset coroutine keeps it from fading or recentring what is about to
                // be shown.
                instance.StopCoroutine("resetCursorAnmi");
                matchOne(currentIndex, needAnim);
            } else {
                cursorTextObj.setVisible(true);
                cursorObj.setVisible(true);
                matchFlgObj.setVisible(false);
                float curOff = getCursorOffset(currentIndex, fre);
                showCursorTextByImg (matchOffset, false);
                instance.StopCoroutine("resetCursorAnmi");

                moveCursor (curOff, needAnim);

            }
        } else {
        }
    }

    private void moveCursor(float curOff) {
        moveCursor(curOff, true);
    }

    /// <summary>
    /// Positive (sharp) offsets are red with the label anchored to its left edge; negative (flat)
    /// offsets are yellow and anchored right. Travel is clamped to half the width minus 36.
    /// Example: width 360 and curOff -200 become -144, with the label at -152.
    /// </summary>
    private void moveCursor(float curOff, bool needAnim) {
        float min = curOff;
        float padding = min;
        bool isOffsetEdge = false;

        cursorTextObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));
        cursorObj.setAnchorsPoint(new Vector2(0.5f, 0.5f));

        Vector2 direct = new Vector2(0f, 0.5f);
        Color color = Color.red;
        if (curOff < 0) {
            color = Color.yellow;
            direct = new Vector2(1f, 0.5f);
        }
        cursorTextObj.setAnchorPoint(direct);

        //设置UI尺子颜色
        cursorObj.setColorAll(color);
        cursorTextObj.setColorAll(color);

        if (Math.Abs(curOff) > size.x / 2 - 36) {
            min = size.x / 2 - 36;
            if (curOff < 0) {
                min *= -1;
            }
            isOffsetEdge = true;
        }
        padding = min;

        cursorObj.setPositionX(min);
        padding += (padding > 0 ? cursorPadding : -cursorPadding);
        cursorTextObj.setPositionX(padding);
        // Clearing the flag lets the reset coroutine run its fade until the next reading sets it
        // again.
        isShowCursor = false;
        // needAnim true starts the fade-back coroutine, and false recentres at once.
        resetCursor(needAnim ? 1601 : 0);
    }

    /// <summary>
    /// Clamps the offset to ±999, truncates it to an integer and shows its digits as sprites at 10
    /// units of width per digit. With adjust false, positive values fill slots from the left and
    /// negative values fill from the right. Example: -37.8 shows "37" in slots 1 and 2, with slot 0
    /// hidden.
    /// </summary>
    private void showCursorTextByImg(float off, bool adjust) {
        if (off > 999) {
            off = 999;
        } else if (off < -999) {
            off = -999;
        }
        int off2 = (int)off;
        string absOff = Math.Abs((int)off) + "";
        int count = absOff.Length;
        int size = ImageTextObjs.Count;
        cursorTextObj.setContentSizeX(10 * count);

        if(!(adjust ^ (off < 0))) {
            int a = 0;
            for (int i = 0; i < size; i++) {
                GameObject child = ImageTextObjs[i];

                if (a < absOff.Length) {
                    string s = absOff.Substring(a, 1);
                    Sprite spr = spriteSet.getChordNameSprite(s).clone(false);
                    child.setVisible(true);
                    child.setSpriteWithoutChangeSize (spr);
                } else {
                    child.setVisible(false);
                }
                a++;
            }
        } else {
            int a = count - 1;
            for (int i = size - 1; i >= 0; i--) {
                GameObject child = ImageTextObjs[i];

                if (a >= 0) {
                    string s = absOff.Substring(a, 1);
                    Sprite spr = spriteSet.getChordNameSprite(s).clone(false);
                    child.setVisible(true);
                    child.setSpriteWithoutChangeSize (spr);
                } else {
                    child.setVisible(false);
                }
                a--;
            }
        }
    }

    /// <summary>
    /// Records the string, selects its button and fires successCallback once every required string
    /// has been selected.
    /// </summary>
    private void matchOne(int index, bool needAnim){
        if(needAnim)
            matchAnim(index);
        playSound(0, 0, true);
        if(!matchStrings.Contains(index))
            matchStrings.Add(index);
        selectString(index, true);
        if (checkTunerSuccess () && instance.successCallback != null) {
            instance.successCallback ();
        }
    }

    /// <summary>
    /// Strings flagged 0 in practiceRuleArr are skipped; with no flags, every button must be
    /// selected. The flag array must not be longer than the button list, because it is indexed in
    /// parallel with it.
    /// </summary>
    private bool checkTunerSuccess() {
        bool isSuccess = false;
        int prArrLength = 0;
        int stLength = 0;
        int[] prArr, temp;

        int prVal = 0;

        stLength = stringNameBtns.Count;

        temp = instance.practiceRuleArr;
        if (temp == null || temp.Length == 0) {
            temp = new int[stLength];
            for (int i = 0; i < stLength; i++) {
                temp[i] = 1;
            }
        } 
        prArrLength = temp.Length;
        prArr = new int[prArrLength];
        isSuccess = true;

        for(int i = 0; i < prArrLength; i++) {
            prVal = temp[i];
            StringButton btn = stringNameBtns[i];
            if(prVal == 0) {
                prArr[i] = -1;
            } else if (!btn.getIsSelected()) {
                isSuccess = false;
                prArr[i] = 0;
            } else {
                prArr[i] = 1;
            }
        }
        return isSuccess;
    }

    private void selectString(int index, bool bSelected) {
        int count = 0;

        count = stringNameBtns.Count;
        if (index >= 0 && index < count) {
            StringButton select = stringNameBtns[index];
            select.setSelect(bSelected);
        }
    }

    /// <summary>
    /// Pops the match flag over 0.5 s, waits 1 s, then fades it over 0.5 s. Only then are
    /// isShowMatch cleared, the cursor reset and the string unchecked, so readings are ignored for
    /// about two seconds.
    /// </summary>
    private void matchAnim(int index) {
        matchFlgObj.setVisible(true);
        cursorObj.setVisible(true);
        cursorObj.setPositionX(0);
        cursorObj.setColorAll(Color.green);
        matchFlgObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        matchFlgObj.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f).SetEase(Ease.OutBounce).SetAutoKill().OnComplete(() => {
            matchFlgObj.GetComponent<Image>().DOFade(0f, 0.5f).SetDelay(1f).SetAutoKill().OnComplete (() =>{
                matchFlgObj.setOpacity(1f);
                matchFlgObj.setVisible (false);
                isShowMatch = false;
                resetCursor();
                checkString(index, false);
            });
        });
    }

    //检查吉他模专播动画
    private void checkString(int index, bool bCheck) {
        // When checking, the chosen button is checked and any other checked button is cleared. An
        // index outside the button list skips the buttons, but the light call still runs when
        // bCheck is true.
        int count = 0;
        count = stringNameBtns.Count;
        if (index >= 0 && index < count) {
            StringButton btn;
            for (int i = 0; i < count; i++) {
                btn = stringNameBtns[i];
                if(btn != null) {
                    if(i == index) {
                        btn.check(bCheck);
                    }
                    else if(bCheck && btn.isCheck) {
                        btn.check(false);
                    }
                }
            }
        }
        if(bCheck) {
            BLEHelper.instance.TurnOnLight(stringNum, index);
        }
    }

    /**
     * 取消左右选中动画/闪烁动画
     */
    private void clearButtonsStatus() {
        foreach (StringButton btn in stringNameBtns) {
            btn.setSelect(false);
            btn.check(false);
        }
    }

    //根据频率取得对应偏移值，返回-9999表示无滑动
    private float getOffset(int matchIndex, float fre) {
        float off = -9999;
        // The -9999 result appears only when matchIndex falls outside 0 to ruleLength-1.
        if (matchIndex >= 0 && matchIndex < ruleLength) {
            float matchFre = ruleArr[matchIndex].fre;
            off = fre - matchFre;
        }
        return off;
    }

    //根据频率取得光标偏移值，返回-9000表示无滑动
    private float getCursorOffset(int matchIndex, float fre) {
        // Scales the Hz offset by the rule's cursorStep, 6 for every built-in rule, so 1 Hz is 6
        // units. The -9999 sentinel from getOffset falls below -9000 and becomes -9000.
        float off = -9000f;
        float matchOffset = 0;

        matchOffset = getOffset(matchIndex, fre);
        if (matchOffset > -9000) {
            off = matchOffset * ruleArr[matchIndex].cursorStep;
        }
        return off;
    }

    //根据频率寻找对应的弦，返回匹配上的弦的index
    private int getMatchPos(float fre, int[] practiceRuleArr) {
        int pos = 0;
        int length = 0;
        int practice = 0;
        float minRange = 1000f;

        length = ruleArr.Length;
        if (practiceRuleArr == null || practiceRuleArr.Length == 0 || practiceRuleArr.Length != length) {
            return getMatchPos(fre);
        }
        if (fre > instrumentMinFre && fre < instrumentMaxFre) {
            for (int i = 0; i < length; i++) {
                TunerRule rule = ruleArr[i];
                practice = practiceRuleArr[i];
                if (practice == 0)
                    continue;

                if (fre <= rule.maxFre && fre >= rule.minFre) {
                    pos = rule.pos;
                    break;
                } else {
                    if (minRange > Math.Abs(rule.fre - fre)) {
                        minRange = Math.Abs(rule.fre - fre);
                        pos = rule.pos;
                    }
                }
            }
        }
        return pos;
    }

    //根据频率寻找对应的弦，返回匹配上的弦的index
    private int getMatchPos(float fre) {
        int pos = 0;
        if (fre > instrumentMinFre && fre < instrumentMaxFre) {
            int length = 0;

            length = ruleArr.Length;

            for (int i = 0; i < length; i++) {
                TunerRule rule = ruleArr[i];
                if (fre <= rule.maxFre && fre >= rule.minFre) {
                    pos = rule.pos;
                    break;
                }
            }
        }
        return pos;
    }

    // Update is called once per frame
    void Update () {
        // Steps recorded playback once per frame.
        _updateTunerDataPlayback();
    }

    //用于测试的callBack方法
    public static void testCallBack() {
        Debug.Log ("CallBack______________________________Suceess!");
    }

    //用于测试传入频率改变光标位置
    public void testChange(float fre) {
        // Skips the filter, so a single value moves the cursor; 0 passes this check but
        // updateCursor ignores values that are not positive.
        if(!isShowMatch) {
            if(fre >= 0) {
                isShowCursor = true;
                updateCursor(fre);
            }
        } else {
            toneDataQueue.Clear();
        }
    }

    void nouserInit(){
        // Loads one clip per guitar string, in guitarRules order, followed by the match sound.
        AudioClip ac = Resources.Load ("Audios/string_e1") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/string_b") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/string_g") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/string_d") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/string_a") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/string_e2") as AudioClip;
        audioClips.Add (ac);
        ac = Resources.Load ("Audios/ok") as AudioClip;
        audioClips.Add (ac);
    }

    // -----------------------------------events----------------------------//

    public void setPracticeRuleArr(int[] tunerRuleArr) {
        // The flags are stored first because getMatchPos and checkTunerSuccess read them later;
        // null re-enables every button.
        practiceRuleArr = tunerRuleArr;
        if (practiceRuleArr == null) {
            removePracticeRule();
        } else {
            updateStringByPracticeRule(practiceRuleArr);
        }
    }

    public void setSuccessCallback(CallbackDelegate.VoidCallback callback) {
        successCallback = callback;
    }

    public bool isShowing() {
        return this.gameObject.isVisible();
    }

    public BITResource GetBITResource() {
        return _curBITResource;
    }


    private BITResource _curBITResource;

    private onResRemoveCallBack removeCallback;
    private onTunerDataCallBack tunerDataCallback;
    private onSetIndexCallBack setIndexCallback;
    private onRecognizeClickCallback recognizeClickCallback;
    private CallbackDelegate.VoidCallback successCallback;

    public void registerTunerDataCallback(onTunerDataCallBack callback) {
        tunerDataCallback = callback;
    }

    public void registerSetIndexCallback(onSetIndexCallBack callback) {
        setIndexCallback = callback;
    }

    // 录制线播放相关的
    private int _bitPlayTime = 0;
    /// <summary>
    /// Playback state: _tunerDataTimes holds absolute times for each recorded sample,
    /// _curTunerDataIndex is the next sample to show, and _bitPlayTime is the playback clock in
    /// milliseconds.
    /// </summary>
    private int _curTunerDataIndex = 0;
    private BITEventData_TunerData[] _tunerPlaybackData = null;
    private int[] _tunerDataTimes = null;
    private bool _doTunerPlaybacking = false;



    /// <summary>
    /// Attaches the item operation overlay when one is given and routes its remove and recognise
    /// clicks here; the callbacks are stored either way.
    /// </summary>
    public void registerOpreateCallback(GameObject oprateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(this.gameObject, ResourceType.ResourceType_Tuner, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0));
            EventTriggerListener.Get(itemOperate.removeObj).onClick = onRemoveClick;
            EventTriggerListener.Get(itemOperate.recognizeObj).onClick = onRecognizeClick;
        }
        removeCallback = callback;
        recognizeClickCallback = callback1;
    }

    public void onRecognizeClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (recognizeClickCallback != null)
        {
            recognizeClickCallback(this, ResourceType.ResourceType_Tuner, recongnizeMode);
        }
    }

    private GameObject closeBtnObj;
    private Button closeButton;

    /// <summary>
    /// Moves the close button under this object at its top-left anchor so that a click closes the
    /// tuner.
    /// </summary>
    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            closeBtnObj = closeObj;
            closeBtnObj.setAnchorsPoint(new Vector2(0, 1));
            closeBtnObj.setParent(this.gameObject);
            closeButton = closeBtnObj.GetComponent<Button>();
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(() =>
                {
                    onClose();
                });
            }

        }
        removeCallback = callback;
    }

    public void onRemoveClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        onClose();
    }

    /// <summary>
    /// Notifies the owner before hiding, so the callback still sees the tuner active.
    /// </summary>
    public void onClose()
    {
        if (removeCallback != null)
        {
            removeCallback(this);
        }
        Hidden();
    }

    /// <summary>
    /// Returns the tuner inactive; Start, and with it instance and the cached children, waits until
    /// Show first activates it.
    /// </summary>
    public static GuitarTuner Create()
    {
        GuitarTuner newObj;
        GameObject prot = Resources.Load<GameObject>("Prefabs/Tuner/Tuner");
        GameObject tunObj = Instantiate(prot);
        newObj = tunObj.GetComponent<GuitarTuner>();
        tunObj.SetActive(false);
        return newObj;
    }

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        Show(parent, bitResource, mode);
    }

    /// <summary>
    /// If the same resource is shown again, only the button state and cursor are cleared and the
    /// rules are kept. Otherwise type 0 loads guitar rules and any other type loads ukulele rules,
    /// and then tunerInfo may override them.
    /// </summary>
    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode) {
        gameObject.setParent(parent);
        gameObject.SetActive(true);
        resetShowMode(mode, parent);
        if (_curBITResource != null && _curBITResource.id == bitResource.id) {
            clearButtonsStatus();
            resetCursor();
            return;
        }

        _curBITResource = bitResource;
        TunerData tunerData = (TunerData)bitResource.data;
        if (tunerData.type == 0) {
            setTunerRule(0, guitarRules, 6);
        } else {
            setTunerRule(1, ukuleleRules, 4);
        }
        setTunerInfo(tunerData.tunerInfo);
    }

    /// <summary>
    /// Record and Master modes use a fixed 360 × 440 size with recognition off; Branch uses three
    /// fifths of the parent width with recognition on. Other modes leave both unchanged.
    /// </summary>
    private void resetShowMode(BITShowMode mode, GameObject parent) {
        switch (mode) {
            case BITShowMode.BITShowMode_Record:
            case BITShowMode.BITShowMode_Master:
                this.gameObject.setContentSize(new Vector2(360, 440));
                setRecognizeEnable(false);
                break;
            case BITShowMode.BITShowMode_Branch:
                var size = parent.getContentRectSize();
                this.gameObject.setContentSize(new Vector2(size.x * 3 / 5, size.y));
                setRecognizeEnable(true);
                break;
        }
    }

    //隐藏界面
    public void Hidden()
    {
        // Runs only while active, so repeated calls do nothing.
        if (isActiveAndEnabled)
        {
            setRecognizeEnable(false);
            clearButtonsStatus();
            removePracticeRule();
            this.gameObject.SetActive(false);
            BLEHelper.instance.TurnOffAllLight();
        }
    }

    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f) {
    }

    public void BITPause(BITEvent? bitEvent, bool userPaused) {
        // Halts per-frame stepping; the data and the current index stay, so the next PlaybackData
        // call rebuilds them.
        _doTunerPlaybacking = false;
    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay) {
    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay) {
        // Playing schedules the child samples from the current time; seeking replays every sample
        // up to the target time at once.
        if (isActiveAndEnabled) {
            BITEvent_TunerData parentEvent = (BITEvent_TunerData)bitEvent.obj;
            // 是一次调音的数据处理
            //进行匹配
            if (isPlay) {
                // 如果是播放的话，预处理子事件
                BITEventData_TunerData[] children = parentEvent.children;
                StartPlaybackData(children, bitEvent.absoluteTime, curTime);
            } else {
                // 是进行移动停止时，获取小于等于停止时间点的最近一次事件值
                palybackDataToTime(parentEvent, bitEvent.absoluteTime, curTime);
            }
        }
    }

    /// <summary>
    /// Each child time is a delta from the previous sample. Example: eventTime 1000 with deltas
    /// 100, 200, 300 gives 1100, 1300, 1600; at curTime 1350 the index starts at 1, so the 1300
    /// sample is shown again first.
    /// </summary>
    private void StartPlaybackData(BITEventData_TunerData[] tunerData, int eventTime, int curTime) {
        _bitPlayTime = curTime;
        _tunerPlaybackData = tunerData;
        _curTunerDataIndex = 0;

        int len = tunerData.Length;
        _tunerDataTimes = new int[len];

        int realTime = eventTime;
        for (int i = 0; i < len; ++i) {
            realTime += _tunerPlaybackData[i].time;
            _tunerDataTimes[i] = realTime;
            if (realTime < curTime) {
                _curTunerDataIndex = i;
            }
        }
        _doTunerPlaybacking = true;

    }

    /// <summary>
    /// Advances the clock by the frame time in milliseconds and shows at most one due sample per
    /// frame, stopping after the last one.
    /// </summary>
    private void _updateTunerDataPlayback() {
        if (_doTunerPlaybacking) {
            _bitPlayTime += (int)(Time.deltaTime * 1000);
            int checkTime = _tunerDataTimes[_curTunerDataIndex];
            if (checkTime <= _bitPlayTime) {
                BITEventData_TunerData curTunerData = _tunerPlaybackData[_curTunerDataIndex];
                updateCursor(curTunerData.fre);
                if (_curTunerDataIndex != (_tunerPlaybackData.Length - 1)) {
                    _curTunerDataIndex++;
                } else {
                    _doTunerPlaybacking = false;
                }
            }
        }
    }

    /// <summary>
    /// Feeds every sample up to curTime, in order, through updateUIForDragPos, so matched strings
    /// build up as they would during play.
    /// </summary>
    private void palybackDataToTime(BITEvent_TunerData finalEvent, int eventTime, int curTime) {
        BITEventData_TunerData[] children = finalEvent.children;
        int len = children.Length;
        float realTime = eventTime;
        float fre = 0;
        for (int i = 0; i < len; ++i) {
            realTime += children[i].time;
            if (realTime <= curTime) {
                fre = children[i].fre;
                updateUIForDragPos(fre);
            } else {
                break;
            }
        }
    }


    public void DoEvent(BITEvent bitEvent, int curTime) {
        // A SetIndex event checks the recorded string only while the tuner is active; a Recognize
        // event switches tuning on or off either way.
        if (bitEvent.type == BITEventType.BITEventType_SetIndex) {
            BITEvent_SetIndex setIndexEvent = (BITEvent_SetIndex)bitEvent.obj;
            if (isActiveAndEnabled) {
                checkString(setIndexEvent.index, true);
            }
        }
            
        if (bitEvent.type == BITEventType.BITEventType_Recognize) {
            BITEvent_SetRecognize effectEvent = (BITEvent_SetRecognize)bitEvent.obj;
            setRecognizeEnable(effectEvent.isTurn == 1);
        }
    }

    public void setRecognizeMode(int mode) {
        recongnizeMode = mode;
    }

    /// <summary>
    /// Enabling starts native tuning; disabling stops it and recentres the cursor.
    /// </summary>
    public void setRecognizeEnable(bool enable)
    {
        Debug.Log("_____GuitarTuner setRecognizeEnable=" + enable);
        if (enable) {
            startTune();
        } else {
            stopTune();
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

	/// <summary>
	/// A non-empty result from PitchUtil.initSpecialTuner replaces ruleArr and relabels the
	/// buttons; ruleLength is left as setTunerRule set it.
	/// </summary>
	public void setTunerInfo(TunerInfo info) {
        string name = info.name;
        matchStrings.Clear();
        
        TunerRule[] _temp = PitchUtil.initSpecialTuner(info, 20);

        if (_temp != null && _temp.Length > 0) {
            ruleArr = _temp;
            updateStringName();
        }
        if (!string.IsNullOrEmpty(name)) {
        }
    }

    /// <summary>
    /// Relabels the first stringNum buttons from ruleArr and clears their check and selection
    /// state.
    /// </summary>
    private void updateStringName() {
            int count = stringNum;
            for (int i = 0; i < count; i++) {
                StringButton objs = stringNameBtns[i];
                string name = ruleArr[i].resName.ToLower();
                objs.setStringName(name);
                objs.check(false);
                objs.setSelect(false);
            }
    }

    /// <summary>
    /// Order matters: updateInstrument replaces the model before initInstumentModel binds buttons,
    /// and it reads the ruleArr set just before. Null data keeps the previous rules but still sets
    /// stringNum.
    /// </summary>
    public void setTunerRule(int instrument, TunerRule[] data, int num) {

        instrumentIndex = instrument; // 0为吉他，1为尤克里里
        
        stringNum = num;
        if(data != null) {
            ruleArr = data;
            ruleLength = ruleArr.Length;
        }
        currentIndex = 0;
        isAutoMode = true;
        matchStrings.Clear();

        updateInstrument(instrumentIndex);
        initInstumentModel();
    }

    /// <summary>
    /// The old child is looked up before the new model is parented and renamed, so the search finds
    /// only the old one. The new model is anchored and positioned at the bottom centre.
    /// </summary>
    private void updateInstrument(int instrument) {
        if (instrument >= 0 && instrument < instruments.Length) {
            string prefabName = instruments[instrument];
			string prefabUrl = "Prefabs/Tuner/" + prefabName;
			instrumentModelObj = Instantiate (Resources.Load(prefabUrl)) as GameObject;

            if (instrumentModelObj != null) {
                GameObject oldView = this.gameObject.getChildByName("instrumentModel");
                if (oldView != null) {
                    oldView.removeFromParent();
                }

                instrumentModelObj.setParent(this.gameObject);
                instrumentModelObj.setAnchorsPoint(new Vector2(0.5f, 0f));
                instrumentModelObj.setAnchorPoint(new Vector2(0.5f, 0f));
                instrumentModelObj.setPosition(Vector2.zero);
                instrumentModelObj.name = "instrumentModel";
            }
        }
    }

    private void initDeflautModel() {
        // Switches to the four-string ukulele rules and model.
        setTunerRule(1, ukuleleRules, 4);
    }
}
