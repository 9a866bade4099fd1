using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the simulated fingerboard from the chord library: the chord group edited in the strip, the fingers held on the free and timed fingerboards
public class FingerboardTests : AppTest
{
    static ChordLibraryScene Library => Object.FindObjectOfType<ChordLibraryScene>();
    static SimulateFingerboardEntranceCtr Strip => Object.FindObjectOfType<SimulateFingerboardEntranceCtr>();

    // the chord library of a guitar player, opened as the app opens scenes, with the chord group strip shown
    static void OpenStrip()
    {
        // The library is opened as it would be for a guitar player.
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        // Router() is called only for what it sets up. Its result is not used.
        Router();
        UnitySingleton<AISceneManager>.Instance.Open("ChordLibraryScene");
        // The wrap list fills after the scene is active, and Add picks voicings by their index.
        Assert.True(RunUntil(() => Active() == "ChordLibraryScene" && Library.uiWrapContent.GetListItem.Count > 1));
        Click(GameObject.Find("ChordLibraryScene/simulateButton"));
    }

    // a root's voicing added to the group by a tap
    static void Add(string root, int voicing)
    {
        Click(Library.scrollContent1.transform.Find(root).gameObject);
        // Single fails the test unless exactly one item has that index.
        Click(Library.uiWrapContent.GetListItem.Single(i => i.Index == voicing).gameObject);
    }

    static string[] Group => UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList().Select(c => c.name).ToArray();
    static GameObject[] Fingers => Object.FindObjectOfType<SimulateFingerboardScene>().pointParent.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).Select(t => t.gameObject).ToArray();
    static string[] FingerNumbers => Fingers.Select(f => f.GetComponentInChildren<Text>().text).ToArray();
    static string[] FingersOf(int chord) => UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList()[chord].fingerArr.Where(f => f > 0).Select(f => f.ToString()).ToArray();
    static string[] Strings => Enumerable.Range(0, 6).Select(i => GameObject.Find("SimulateFingerboardScene/stringImgArr" + i).GetComponent<Image>().sprite.name).ToArray();

    // the group: none (a toast), C and G added, an A taken out again; the free fingerboard: each chord's fingers held in turn
    [Fact]
    public void TheChordGroupIsEditedAndItsChordsHeldInTurn()
    {
        OpenStrip();
        Click(Strip.okButtonObj);
        Assert.True(RunUntil(() => Toast == "请添加和弦组～"));
        // Root "0" voicing 1 gives C, "9" voicing 0 gives A, and "7" voicing 0 gives G, as the
        // next check shows.
        Add("0", 1);
        Add("9", 0);
        Add("7", 0);
        Assert.Equal(new[] { "C", "A", "G" }, Group);
        // This closes the item at index 1, the A. The group shrinks only after a wait.
        Click(Strip.warp.GetListItem.Single(i => i.Index == 1).transform.Find("close").gameObject);
        Assert.True(RunUntil(() => Group.Length == 2));
        Assert.Equal(new[] { "C", "G" }, Group);

        Click(Strip.okButtonObj);
        Click(Strip.selectModePanel.transform.Find("freedomButton").gameObject);
        Assert.True(RunUntil(() => Active() == "SimulateFingerboardScene"));
        // One frame, so the chord list gets its texts.
        EngineLoop.Step();
        Assert.Equal(new[] { "C", "G" }, Object.FindObjectOfType<SimulateFingerboardScene>().pbContentTrans.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.True(RunUntil(() => Fingers.Length > 0));
        Assert.Equal(FingersOf(0), FingerNumbers); // C's fingers, each on its string and fret
        // Every finger but the first is held.
        foreach (GameObject finger in Fingers.Skip(1)) Assert.True(UserInput.Hold(finger));
        Assert.DoesNotContain("gt_stringArr1", Strings); // a finger short: not yet
        Assert.True(UserInput.Hold(Fingers[0]));
        Assert.Equal(Fingers.Length, Strings.Count(s => s == "gt_stringArr1")); // the chord held right: its strings light up
        // Lifting the fingers lets the board go on to the next chord.
        foreach (GameObject finger in Fingers) UserInput.Lift(finger);

        Assert.True(RunUntil(() => FingerNumbers.SequenceEqual(FingersOf(1)))); // then G's
        Assert.Empty(EngineLoop.Errors);
    }

    // the timed fingerboard: after the count-down the chords (the group repeated to six) pass at the metronome's pace; each one whose
    // fingers are all down in time scores, the grade and each chord's share come at the end; again starts over
    [Theory]
    [InlineData(true, "B", "300", "100%")]
    [InlineData(false, "F", "0", "0%")]
    public void TheTimedFingerboardGradesTheChordsHeldInTime(bool held, string grade, string score, string share)
    {
        OpenStrip();
        Add("0", 1);
        Add("7", 0);
        Click(Strip.okButtonObj);
        Click(Strip.selectModePanel.transform.Find("fixationButton").gameObject);
        Assert.True(RunUntil(() => Active() == "SimulateFingerboardScene"));
        SimulateFingerboardScene scene = Object.FindObjectOfType<SimulateFingerboardScene>();
        // The two chords are repeated to six.
        Assert.Equal(6, scene.chordObjList.Count);

        Click(scene.playBtn.gameObject);
        Assert.Equal("3", scene.cutTimeLb.text);
        Assert.True(RunUntil(() => scene.isPlaying));
        Assert.True(RunUntil(() =>
        {
            // Hold is called on every step, so the fingers of each new chord are put down too.
            if (held) foreach (GameObject finger in Fingers) UserInput.Hold(finger); // each chord's fingers put down as it comes
            return scene.resultPanel.gameObject.activeSelf;
        }, 60));
        EngineLoop.Step();
        Assert.Equal(grade, scene.resultPanel.levelImg.sprite.name);
        // The score text carries a size-tag spacer, which is removed before comparing.
        Assert.Equal(score, scene.resultPanel.scoreLb.text.Replace("<size=10> </size>", ""));
        Assert.Equal(new[] { "C和弦:" + share, "G和弦:" + share }, scene.resultPanel.warp.GetListItem.OrderBy(i => i.Index)
            .Select(i => i.transform.Find("name").GetComponent<Text>().text + i.transform.Find("percent").GetComponent<Text>().text));

        Click(scene.resultPanel.againBtn.gameObject);
        Assert.False(scene.resultPanel.gameObject.activeSelf);
        // Again clears each chord's score and correct flag.
        Assert.True(scene.chordObjList.All(c => c.score == 0 && !c.correct));
        Assert.Empty(EngineLoop.Errors);
    }
}
