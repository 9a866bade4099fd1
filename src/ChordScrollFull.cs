/*
 * Builds a row of chord nodes, highlights one as current, and hands its fret pattern to the native
 * chord recognizer. A static instance pointer lets the static native callback reach the active
 * strip. Matches go to onChordRight only while recognition is enabled. The expected order is
 * initAudioWarp, then addChords, then setRecognizeEnable(true) and Play. The running flag gates
 * both scoring and the rhythm timer.
 */
using System;
using System.Collections.Generic;
using AOT;
using UnityEngine;

// 和弦练习的全屏和弦条：按顺序弹对当前和弦就前进一个；
// 练习模式弹完一轮回调 onPlayEndCallback，节奏模式每个和弦限时 chordTime 秒，弹对回调 onGetScoreCallback，走完一轮回调 onPlayEndCallback
public class ChordScrollFull : MonoBehaviour
{
    public ChordGameMode gameMode = ChordGameMode.Practice;
    public bool inBranchTimeline = false;
    /// <summary>
    /// Only RestartGame clears this here; while it is true, matches and the rhythm timer are
    /// ignored.
    /// </summary>
    public bool isGamePlayEnd = false;
    public CallbackDelegate.VoidCallback onGetScoreCallback;
    public CallbackDelegate.VoidCallback onPlayEndCallback;

    public float chordTime = 2f;

    /// <summary>
    /// The strip that last called initAudioWarp; recognition results reach only this one.
    /// </summary>
    private static ChordScrollFull instance;
    private GameObject contentObj;
    private List<ChordNode> chordNodes = new List<ChordNode>();
    private int currentIndex = 0;
    /// <summary>
    /// Keeps repeated matches of the same chord from scoring more than once.
    /// </summary>
    private bool currentScored = false;
    private float chordTimer = 0f;
    private bool running = false;
    /// <summary>
    /// Mirrors the native detection switch and is also checked in the callback, so results arriving
    /// after disabling are dropped.
    /// </summary>
    private bool recognizeEnable = false;

    public bool isGameRunning
    {
        get { return running; }
    }

    /// <summary>
    /// Falls back to this object as the container when it has no child named Content.
    /// </summary>
    void Awake()
    {
        contentObj = gameObject.getChildByName("Content");
        if (contentObj == null)
        {
            contentObj = gameObject;
        }
    }

    public void initAudioWarp(int[] turnArr, int capo, int key)
    {
        instance = this;
        AudioProcess.AudioProcess.setChordCallBack(audioCallBackWithValid);
        AudioProcess.AudioProcess.setChordInfor(turnArr, capo, key);
        // Detection starts off and stays off until setRecognizeEnable(true).
        AudioProcess.AudioProcess.enableChordCal(0);
    }

    public void setRecognizeEnable(bool enable)
    {
        recognizeEnable = enable;
        AudioProcess.AudioProcess.enableChordCal(enable ? 1 : 0);
    }

    public void addChords(int type, RALVEBEXParse.ChordInfor[] chordArr)
    {
        // Lets addChords work when it is called before Awake has run.
        if (contentObj == null)
        {
            Awake();
        }
        contentObj.removeAllChildren();
        chordNodes.Clear();
        // With null data the strip is left empty and setCurrent is not called, so the recognizer
        // keeps whatever pattern it had before.
        if (chordArr == null)
        {
            return;
        }
        string prefab = type == 0 ? "Prefabs/Chords/ChordNew" : "Prefabs/Chords/UkuleleChordNew";
        // The template is instantiated once, cloned for each chord, then destroyed.
        GameObject template = Instantiate(Resources.Load(prefab)) as GameObject;
        for (int i = 0; i < chordArr.Length; i++)
        {
            GameObject obj = template.clone(false, string.Empty);
            obj.name = "Chord" + i;
            // Type 0 builds guitar nodes; any other type builds ukulele nodes, matching the prefab
            // choice above.
            ChordNode node = type == 0 ? new ChordNode(obj, CCStaveSpriteSet.Instance, chordArr[i], type, 1f)
                : new UkuleleChordNode(obj, CCStaveSpriteSet.Instance, chordArr[i], type, 1f);
            node.drawChordUI();
            contentObj.addChild(obj);
            chordNodes.Add(node);
        }
        template.destroy();
        setCurrent(0);
    }

    public void Play()
    {
        running = true;
    }

    public void Pause()
    {
        running = false;
    }

    public void RestartGame()
    {
        isGamePlayEnd = false;
        setCurrent(0);
        running = true;
    }

    /// <summary>
    /// Resets every node's status and the per-chord timer, highlights only the given index, and
    /// sends that chord's frets to the recognizer. An out-of-range index just clears all
    /// highlights.
    /// </summary>
    private void setCurrent(int index)
    {
        currentIndex = index;
        currentScored = false;
        chordTimer = 0f;
        for (int i = 0; i < chordNodes.Count; i++)
        {
            chordNodes[i].setHighLight(i == index);
            chordNodes[i].updateChordStatus(0);
        }
        if (index >= 0 && index < chordNodes.Count)
        {
            int[] dataArr = AudioProcess.AudioProcess.fretArrToDataArr(chordNodes[index].fretArr, 0, -1);
            AudioProcess.AudioProcess.setChordFreArr(dataArr);
        }
    }

    //当前和弦弹对
    private void onChordRight()
    {
        // Each chord scores at most once, and only while the game is running and not ended.
        if (!running || isGamePlayEnd || currentScored || currentIndex >= chordNodes.Count)
        {
            return;
        }
        currentScored = true;
        chordNodes[currentIndex].updateChordStatus(1);
        // In rhythm mode a match only scores; the timer in Update decides when to move on.
        if (gameMode == ChordGameMode.Rhythm)
        {
            if (onGetScoreCallback != null)
            {
                onGetScoreCallback();
            }
        }
        else
        {
            nextChord();
        }
    }

    /// <summary>
    /// Past the last chord, rhythm mode stops running while practice mode wraps to the first chord.
    /// Both then fire onPlayEndCallback, so with four chords and currentIndex 3, practice restarts
    /// at 0 before the callback runs.
    /// </summary>
    private void nextChord()
    {
        if (currentIndex + 1 < chordNodes.Count)
        {
            setCurrent(currentIndex + 1);
            return;
        }
        if (gameMode == ChordGameMode.Rhythm)
        {
            running = false;
        }
        else
        {
            setCurrent(0);
        }
        if (onPlayEndCallback != null)
        {
            onPlayEndCallback();
        }
    }

    void Update()
    {
        // Rhythm mode moves on every chordTime seconds whether or not the chord was hit. With the
        // default of 2, four chords make a round of about 8 seconds.
        if (running && !isGamePlayEnd && gameMode == ChordGameMode.Rhythm && chordNodes.Count > 0)
        {
            chordTimer += Time.deltaTime;
            // setCurrent zeroes the timer, so at most one chord advance happens per frame.
            if (chordTimer >= chordTime)
            {
                nextChord();
            }
        }
    }

    /// <summary>
    /// Static, with the attribute the AOT runtime needs for native callbacks, so it reaches the
    /// strip through instance.
    /// </summary>
    [MonoPInvokeCallback(typeof(AudioProcess.ChordToneCallBackDelegate))]
    public static void audioCallBackWithValid(IntPtr toneDataArrPtr, int length)
    {
        if (instance == null || !instance.recognizeEnable)
        {
            return;
        }
        AudioProcess.ToneData[] toneDataArr = AudioProcess.AudioProcess.convertToneDataArr(toneDataArrPtr, length);
        // Only the first entry's chord_status of 1 counts as a match.
        if (toneDataArr != null && toneDataArr.Length > 0 && toneDataArr[0].chord_status == 1)
        {
            instance.onChordRight();
        }
    }
}
