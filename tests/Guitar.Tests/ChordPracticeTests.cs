/*
 * Checks chord practice recognising strummed chords from generated microphone audio along three
 * paths: the practice opened from a course's practice list, the practice shown as a lesson step by
 * the branch timeline layer, and the lesson chord strip that lights a connected device. Chord and
 * Group build a two-chord ukulele set (C and Am) for the lesson paths. The practice-list path uses
 * the chords that come with the practice data instead. The lesson tests start the audio engine
 * themselves through LessonAudio, and Dispose frees it after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BIT;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;

// chord practice, recognised from the microphone (a WAV of strummed chords that the test makes)
public class ChordPracticeTests : MicTest
{
    /// <summary>
    /// Pitches per string, first string first. This is the same order the fret arrays below follow
    /// and the device's fret list repeats.
    /// </summary>
    static readonly int[] Ukulele = { 69, 64, 60, 67 }; // from the first string
    /// <summary>
    /// One fret per string, first string first; 0 is an open string.
    /// </summary>
    static readonly sbyte[] C = { 3, 0, 0, 0 }, Am = { 0, 0, 0, 2 }, F = { 0, 1, 0, 2 }, G = { 2, 3, 2, 0 };

    /// <summary>
    /// Every fretted string gets the same finger and every open one gets -1. So Chord("C", C, 3)
    /// gives fingers {3,-1,-1,-1} and Chord("Am", Am, 2) gives {-1,-1,-1,2}.
    /// </summary>
    static RALVEBEXParse.ChordInfor Chord(string name, sbyte[] frets, int finger) => // -1: no finger (open string)
        new RALVEBEXParse.ChordInfor { name = name, baseFret = 1, fretArr = frets, fingerArr = frets.Select(f => (sbyte)(f > 0 ? finger : -1)).ToArray() };

    /// <summary>
    /// Only C and Am, so one round in the lesson tests is C followed by Am.
    /// </summary>
    static ChordGroupData Group() => new ChordGroupData
    {
        type = 1, stringNum = 4, tunerInfo = new TunerInfo { values = Ukulele }, chordInforArr = new[] { Chord("C", C, 3), Chord("Am", Am, 2) }
    };

    /// <summary>
    /// Reads the Text of a named child under ProgressTextArea. A missing child ends in a
    /// NullReferenceException rather than a failed assertion.
    /// </summary>
    static Text Progress(ChordPractice p, string name) => p.transform.Find("ProgressTextArea/" + name).GetComponent<Text>();

    public override void Dispose()
    {
        // Frees the audio engine so the next test does not inherit a running one.
        AudioProcess.AudioProcess.free();
        base.Dispose();
    }

    [Fact]
    public void ChordPracticeFromThePracticeListMovesOnWithEachChordHeardAndCountsTheRound()
    {
        // After the stray G, C Am F G makes one full round and the last C starts the second.
        Strums(Ukulele, G, C, Am, F, G, C); // G out of turn first
        SceneManager.LoadScene("Default");
        // One frame so the loaded scene is active before the scene manager is initialised and the
        // route opens.
        EngineLoop.Step();
        UnitySingleton<AISceneManager>.Instance.Init();
        new GameObject("UnityURLRouter").AddComponent<UnityURLRouter>().Open("unity://class/practiceList?courseId=43");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<PracticeCellItem>().Length == 2));
        // The chord practice cell is picked by its title, since FindObjectsOfType gives the cells
        // in no set order.
        Click(Object.FindObjectsOfType<PracticeCellItem>().Single(c => c.titleText.text == "2. 四个和弦练习").gameObject);
        Assert.True(RunUntil(() => Find<ChordPractice>() != null));
        ChordPractice practice = Find<ChordPractice>();
        // One more frame so the chord strip is built before it is read.
        EngineLoop.Step();

        Transform strip = practice.transform.Find("ChordScrollFull/Content");
        // These four chords come with the practice list's data, not from Group.
        Assert.Equal(new[] { "C", "Am", "F", "G" }, Enumerable.Range(0, 4).Select(i => strip.Find("Chord" + i).Find("OnlyNameText").GetComponent<Text>().text));
        Assert.Equal(ChordNode.borderW, ((RectTransform)strip.Find("Chord0/chordBorder/finger3")).anchoredPosition.x); // C: third fret of the first string
        Assert.True(strip.Find("Chord0/chordBox").gameObject.activeSelf); // the chord to play
        Assert.Equal(("0", "/10"), (Progress(practice, "CurrentValueText").text, Progress(practice, "TotalValueText").text));
        Assert.True(practice.transform.Find("ActionBar").gameObject.activeSelf);

        Assert.True(RunUntil(() => strip.Find("Chord1/chordBox").gameObject.activeSelf, 6)); // the C heard; the G before it was not its turn
        Assert.True(RunUntil(() => Progress(practice, "CurrentValueText").text == "1", 8)); // C Am F G: one round
        Assert.True(strip.Find("Chord0/chordBox").gameObject.activeSelf); // the next round starts again at C
        Assert.False(practice.transform.Find("resultPanel").gameObject.activeSelf); // ten rounds to pass

        // Back leaves the practice and returns to the practice list.
        Click(practice.transform.Find("ActionBar/Back").gameObject);
        Assert.True(RunUntil(() => Find<ChordPractice>() == null && Find<PracticeList>() != null));
    }

    /// <summary>
    /// The engine calls are made in this order: create, audioInit, start, then startChordTune.
    /// </summary>
    static void LessonAudio()
    {
        AudioProcess.AudioProcess.create(32000, 16 + 2 + 1, 0); // the lesson's audio engine
        AudioProcess.AudioProcess.audioInit();
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startChordTune();
    }

    [Fact]
    public void LessonChordStepCountsTheRoundsHeardAndPassesAtTheLessonsTarget()
    {
        Strums(Ukulele, C, Am, Am, C, Am);
        GameObject lesson = new GameObject("lesson");
        BITBranchTimelineLayer layer = BITBranchTimelineLayer.Create();
        var results = new List<(bool needPass, bool passed)>();
        var step = new BITEvent { obj = new BITEvent_BranchTimeline { ruleArr = new[] { 1, 2, 0 } } }; // locked, twice
        // The callback keeps only whether the step needed a pass and whether it passed; the click
        // argument is ignored.
        layer.ShowSubObject(lesson, null, new BITResource { id = 7, type = ResourceType.ResourceType_Chord, data = Group() }, step,
            (needPass, passed, click) => results.Add((needPass, passed)));
        // The engine is started after the step is shown and before it plays.
        LessonAudio();
        layer.BranchPlay();
        ChordPractice practice = layer.getChord();
        // The total comes from the step's rule, two rounds, not the practice list's ten.
        Assert.Equal(("0", "/2"), (Progress(practice, "CurrentValueText").text, Progress(practice, "TotalValueText").text));

        Assert.True(RunUntil(() => Progress(practice, "CurrentValueText").text == "1", 8)); // C then Am heard
        GameObject result = practice.transform.Find("resultPanel").gameObject;
        Assert.False(result.activeSelf); // the Am alone did not start a round: C again first
        Assert.True(RunUntil(() => result.activeSelf, 8));
        Assert.Equal("2", Progress(practice, "CurrentValueText").text);
        Assert.False(practice.transform.Find("ChordScrollFull").gameObject.activeSelf);
        Click(result.transform.Find("nextButton").gameObject); // "往下学" (else it counts down): the lesson goes on
        // Exactly one report, needing a pass and having passed.
        Assert.Equal((true, true), results.Single());
    }

    [Fact]
    public void LessonChordStripLightsTheChordTheLessonPointsAtAndMarksItWhenHeard()
    {
        // Am comes first to check that a chord other than the one pointed at leaves no mark.
        Strums(Ukulele, Am, C, C);
        LessonAudio();
        // Connects the first device in range so the strip has somewhere to send its light command.
        // The test waits for the connection before going on.
        BLEHelper.instance.ConnectToDevice(BLEHelper.instance.DevicesInRange[0]);
        Assert.True(RunUntil(() => BLEHelper.instance.isConnected));
        var marks = new List<(int index, int status)>();
        var strip = (ChordScroll)BITResourceObjectFactory.CreateObject(ResourceType.ResourceType_Chord);
        // Each call records a chord index and its status: -1 once the lesson points at it, 1 once
        // it is heard.
        strip.registerSetIndexCallback((o, index, status) => marks.Add((index, status)));
        strip.Show(new GameObject("lesson"), new BITResource { id = 8, type = ResourceType.ResourceType_Chord, data = Group() }, BITShowMode.BITShowMode_Branch);
        EngineLoop.Step();
        GameObject c = strip.transform.Find("Viewport/Content/Chord0").gameObject;
        Assert.Equal("chord_c", c.transform.Find("chordNameObj/name0").GetComponent<Image>().sprite.name);

        // Points the lesson at the first chord, C, before recognition is switched on.
        strip.DoEvent(new BITEvent { type = BITEventType.BITEventType_SetIndex, obj = new BITEvent_SetIndex { index = 0, beatIndex = -1 } }, 0);
        strip.setRecognizeEnable(true); // the lesson's recognise event
        // The last command lights C's frets on all four strings, in the same order as the C array.
        Assert.StartsWith("TurnOnLight 4 frets=[3,0,0,0]", BLEHelper.instance.connectedDevice.LedCommands.Last());
        Assert.Equal((0, -1), marks.Last());
        Assert.False(c.transform.Find("matchFlag").gameObject.activeSelf);
        Assert.True(RunUntil(() => marks.Contains((0, 1)), 6)); // the Am first: no mark; then the C
        Assert.DoesNotContain(marks.Take(marks.IndexOf((0, 1))), m => m.status == 1);
        Assert.True(c.transform.Find("matchFlag").gameObject.activeSelf);
        Assert.True(c.transform.Find("chordBorder/string4").gameObject.activeSelf); // every string sounded
        // Disconnecting keeps the connection from carrying over into the next test.
        BLEHelper.instance.DisconnectAll();
    }
}
