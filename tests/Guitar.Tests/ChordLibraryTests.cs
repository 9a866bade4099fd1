using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// the chord library (ChordLibraryScene, which no code opens: started by its name as the editor would);
// the ChordNode diagrams in their modes, guitar and ukulele (the diagram test scene, also started by its name)
public class ChordLibraryTests : AppTest
{

    static ChordLibraryScene Open(InstrumentType instrument)
    {
        Singleton<ApplicationData>.Instance.instrumentType = instrument;
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        SceneManager.LoadScene("ChordLibraryScene");
        EngineLoop.Step();
        return Find<ChordLibraryScene>();
    }

    // the diagram at that place of the list: its frets from the first string, as the item draws them
    static int[] Diagram(ChordLibraryScene scene, int index)
    {
        // Single throws unless the list currently holds one item for that index.
        UIWarpContentItem item = scene.uiWrapContent.GetListItem.Single(i => i.Index == index);
        // fretArr is private and read by reflection: renaming the field breaks this helper.
        return (int[])typeof(ChordNodeItem).GetField("fretArr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item.GetComponent<ChordNodeItem>());
    }

    static string[] Fingers(ChordLibraryScene scene, int index)
    {
        UIWarpContentItem item = scene.uiWrapContent.GetListItem.Single(i => i.Index == index);
        // Only finger labels in the active hierarchy count. Hidden dots are left out.
        return item.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy && t.transform.parent.name == "chordFingerDotObj")
            .Select(t => t.text).ToArray();
    }

    static GameObject Cell(GameObject content, string name) => content.transform.Find(name).gameObject;

    [Fact]
    public void PickRootTypeAndExtensionsShowsTheComputedVoicingsAndSelectsTheTappedOne()
    {
        ChordLibraryScene scene = Open(InstrumentType.guitar);
        ChordLibraryGuide guide = Find<ChordLibraryGuide>();
        Assert.True(guide.gameObject.activeInHierarchy); // first use
        Click(guide.guideBtnObj);
        Assert.False(guide.gameObject.activeInHierarchy);
        // The guide is shown once: this flag keeps it closed at later visits.
        Assert.Equal(1, PlayerPrefs.GetInt("chord_libary_guide_0"));

        Assert.Equal("C", scene.chordNameText.text); // C major chosen at the start
        // Frets run from the first string: -1 is a muted string, 0 an open one. x32010 reversed
        // gives 0,1,0,2,3,-1.
        Assert.Equal(new[] { 0, 1, 0, 2, 3, -1 }, Diagram(scene, 0)); // x32010, from the first string
        Assert.Equal(new[] { "1", "2", "3" }, Fingers(scene, 0));

        Click(Cell(scene.scrollContent1, "4"));
        Click(Cell(scene.scrollContent2, "1"));
        Assert.Equal("Em", scene.chordNameText.text);
        // 022000 written from the first string.
        Assert.Equal(new[] { 0, 0, 0, 2, 2, 0 }, Diagram(scene, 0)); // the app's own pick for the first Em
        Assert.True(scene.chordLibraryHandCtr.handObj.activeSelf); // the hand shows the chosen voicing
        Assert.True(scene.uiWrapContent.GetListItem.Single(i => i.Index == 0).GetComponent<ChordNodeItem>().outLine.enabled);

        Click(Cell(scene.scrollContent2, "8"));
        Click(Cell(scene.scrollContent3, "add"));
        Click(Cell(scene.scrollContent3, "9+")); // a seventh takes no added ninth here: nothing changes
        Assert.Equal("E7", scene.chordNameText.text);
        Click(Cell(scene.scrollContent3, "11+"));
        Assert.Equal("E7add#11", scene.chordNameText.text);
        // Standard tuning as MIDI notes from the first string: E4 B3 G3 D3 A2 E2.
        int[] tune = { 64, 59, 55, 50, 45, 40 };
        int[] shown = Diagram(scene, 0);
        // The pitch class of each sounded string. The sixth string open gives 40 % 12 = 4, an E.
        var tones = Enumerable.Range(0, 6).Where(s => shown[s] >= 0).Select(s => (tune[s] + shown[s]) % 12).ToHashSet();
        // Every sounded tone must be in the chord, but not every chord tone has to sound.
        Assert.Superset(new System.Collections.Generic.HashSet<int> { 4, 8, 2, 10 }, tones); // E G# D A#

        UIWarpContentItem second = scene.uiWrapContent.GetListItem.Single(i => i.Index == 1);
        Click(second.gameObject);
        Assert.True(second.GetComponent<ChordNodeItem>().outLine.enabled);
        // Only one voicing is outlined at a time: tapping the second takes the outline off the
        // first.
        Assert.False(scene.uiWrapContent.GetListItem.Single(i => i.Index == 0).GetComponent<ChordNodeItem>().outLine.enabled);
    }

    [Fact]
    public void UkuleleLibraryLightsTheChosenVoicingOnTheConnectedGuitarAndAsksGuestsToLogIn()
    {
        // Connected before the library opens, so the library finds the guitar already there.
        BLEHelper.instance.ConnectToDevice(BLEHelper.instance.DevicesInRange[0]);
        Assert.True(RunUntil(() => BLEHelper.instance.isConnected));
        BLEDevice guitar = BLEHelper.instance.connectedDevice;
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.ukulele;
        SceneManager.LoadScene("ChordLibraryScene");
        EngineLoop.Step();
        ChordLibraryScene scene = Find<ChordLibraryScene>();

        // Ukulele C, 0003 from the fourth string, is 3,0,0,0 written from the first.
        Assert.Equal(new[] { 3, 0, 0, 0 }, Diagram(scene, 0)); // C: 0003 from the fourth string, written from the first
        Click(scene.uiWrapContent.GetListItem.Single(i => i.Index == 1).gameObject);
        // The lit frets are exactly those of the tapped voicing's diagram.
        Assert.StartsWith("TurnOnLight 4 frets=[" + string.Join(",", Diagram(scene, 1)) + "]", guitar.LedCommands.Last());

        Click(Cell(scene.scrollContent1, "5"));
        Click(Cell(scene.scrollContent2, "1"));
        Assert.Equal("Fm", scene.chordNameText.text);
        // 1013 from the fourth string, written from the first, is 3,1,0,1.
        Assert.StartsWith("TurnOnLight 4 frets=[3,1,0,1]", guitar.LedCommands.Last()); // the app's first Fm, 1013, is chosen and lit

        Assert.True(scene.checkLoginMask.activeSelf); // a guest
        Click(scene.checkLoginMask);
        Assert.True(RunUntil(() => scene.loginPanelParent.transform.childCount > 0));
        Object.Destroy(scene.gameObject);
        // One frame, so the library's destruction runs before the light is checked.
        EngineLoop.Step();
        Assert.Contains("TurnOnAILight False", guitar.LedCommands); // leaving the library turns the guitar's own light off
        // Disconnected so that later tests start without a guitar.
        BLEHelper.instance.DisconnectAll();
    }

    static string Art(GameObject diagram, string path) => diagram.transform.Find(path).GetComponent<UnityEngine.UI.Image>().sprite.name;

    /// <summary>
    /// Each point as "parent name:label". An empty label leaves the name and colon, as in
    /// "finger1:".
    /// </summary>
    static string[] Points(GameObject diagram) => diagram.transform.Find("chordBorder").GetComponentsInChildren<UnityEngine.UI.Text>()
        .Where(t => t.transform.parent.name.StartsWith("finger")).Select(t => t.transform.parent.name + ":" + t.text).ToArray();

    [Fact]
    public void DiagramsDrawGuitarAndUkuleleChordsWithFingersBarresAndMarksInEachMode()
    {
        SceneManager.LoadScene("TestAssetBundle");
        EngineLoop.Step();
        TestAssetBundle scene = Find<TestAssetBundle>();
        GameObject guitar = scene.guObj, ukulele = scene.ukObj;

        // guitar #Dm from the sixth fret: a barre of the first finger, four coloured finger points, the first string muted
        Assert.Equal(new[] { "finger1:1", "finger2:2", "finger3:3", "finger4:4", "finger1:1" }, Points(guitar));
        Assert.NotNull(guitar.transform.Find("chordBorder/barre1"));
        Assert.Equal("fret_6", Art(guitar, "fretBase1"));
        Assert.Equal("chord_x", Art(guitar, "OXContainer/chordOX_1"));
        Assert.Equal(new[] { "chord_#", "chord_d", "chord_m_l" }, new[] { 0, 1, 2 }.Select(i => Art(guitar, "chordNameObj/name" + i)));
        Assert.Equal("chord_new_6_4", Art(guitar, "chordBorder"));
        // ukulele C: three open strings, the ring finger on the first string's third fret
        Assert.Equal(new[] { "finger3:3" }, Points(ukulele));
        // borderW is the x of the first string on the diagram.
        Assert.Equal(ChordNode.borderW, ((RectTransform)ukulele.transform.Find("chordBorder/finger3")).anchoredPosition.x); // on the first string
        Assert.Equal("chord_o", Art(ukulele, "OXContainer/chordOX_2"));
        Assert.Equal("chord_new_4_4", Art(ukulele, "chordBorder"));

        // btn1 cycles the modes in order: no fingers, then the name alone, then full again.
        Click(scene.btn1.gameObject); // no fingers: grey points without numbers
        Assert.All(Points(guitar).Concat(Points(ukulele)), p => Assert.EndsWith(":", p));
        Click(scene.btn1.gameObject); // the name alone
        Assert.Equal("#Dm", guitar.transform.Find("OnlyNameText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(guitar.transform.Find("chordBorder").gameObject.activeInHierarchy);
        Assert.True(ukulele.transform.Find("OnlyNameText").gameObject.activeInHierarchy);
        Click(scene.btn1.gameObject); // full again
        Assert.True(guitar.transform.Find("chordBorder").gameObject.activeInHierarchy);

        // btn moves both diagrams on to their next chords.
        Click(scene.btn.gameObject); // the next chords: ukulele B7 with a barre on the second fret
        Assert.NotNull(ukulele.transform.Find("chordBorder/barre1"));
        Assert.Equal(new[] { "chord_b", "chord_7" }, new[] { 0, 1 }.Select(i => Art(ukulele, "chordNameObj/name" + i)));
    }
}
