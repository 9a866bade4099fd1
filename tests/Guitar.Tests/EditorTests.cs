using System.IO;
using BIT;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// E: the lesson editor (BITMakerL, route class/edit through the loader) on lesson 10001 of the server stand-in (30 s; an image,
// a chord group C and G, a tuner, a score and its demos; the image shown from 1 s to 4 s), and the recorder (BITRecorder, class/record)
public class EditorTests : AppTest
{
    static BITMakerL Editor(string query)
    {
        Router().Open("unity://loadresource?redirect=class/edit&" + query);
        Assert.True(RunUntil(() => Find<BITMakerL>() != null && Find<BITMakerL>().transform.Find("ControlLayer/ResScroll/Viewport/Content").childCount > 0, 20));
        return Find<BITMakerL>();
    }

    static int Ms(BITMakerL editor) { return (int)editor.mediaPlayer.Control.GetCurrentTimeMs(); }
    static void Tap(Component root, string path) { Click(root.transform.Find("ControlLayer/" + path).gameObject); }
    // a row of the resource list or the practice list
    static void Pick(Component root, string list, int id) { Tap(root, list + "/Viewport/Content/" + id + "/NameText"); }
    // the marks on the timeline, by their times
    static int[] Marks(BITMakerL editor)
    {
        return editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/Handle Slide Area").Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => int.Parse(t.name)).OrderBy(t => t).ToArray();
    }
    // the time typed into the timeline's time adjuster (shown by a tap on the timeline): the video goes there
    static void Go(BITMakerL editor, string time)
    {
        Tap(editor, "VideoControl/VideoSeekSlider");
        Assert.True(UnityEngine.EventSystems.UserInput.Type(editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/AdjustTime(Clone)/InputField").gameObject, time));
        EngineLoop.Step();
    }
    static JSONNode Saved(string path) { return JSON.Parse(HttpUtility(server.Requests.Last(r => r.Method == "PUT" && r.Path == path).Body)); }
    static string HttpUtility(string form) { return System.Web.HttpUtility.ParseQueryString(form)["event_data"] ?? System.Web.HttpUtility.ParseQueryString(form)["offset_time"]; }

    [Fact]
    public void E1_E2_EventsRecordedOverTheVideoAreSavedAndComeBackAndThePreviewPlaysThem()
    {
        BITMakerL editor = Editor("lessonId=10001");
        Assert.True(RunUntil(() => Marks(editor).Length == 1));
        Assert.Equal(new[] { 1000 }, Marks(editor)); // the lesson's image, from the server's events
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton"); // paused
        Go(editor, "00:05:000");
        Assert.Equal(5000, Ms(editor));

        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 102); // the chords, shown at 5 s
        ChordScroll chords = Find<ChordScroll>();
        Assert.True(chords.gameObject.activeInHierarchy);
        Assert.False(editor.transform.Find("ControlLayer/Menu").gameObject.activeSelf);
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Assert.True(RunUntil(() => Ms(editor) >= 7000));
        Click(chords.transform.Find("ItemOperate(Clone)/removeObj").gameObject); // hidden at 7 s: the video stops
        int hidden = Ms(editor);

        Tap(editor, "Menu/MenuItemAddPractice");
        Pick(editor, "PracticeResScroll", 103); // the tuner practice at the same time
        TunerPracticeSetting setting = Find<TunerPracticeSetting>();
        Assert.Equal("标准调音：Standard(E A D G B E)", setting.transform.Find("NameText").GetComponent<Text>().text);
        Assert.Equal("5弦 A", setting.transform.Find("StringToggle4/Label").GetComponent<Text>().text);
        foreach (int s in new[] { 0, 1, 2, 3, 5 }) Click(setting.transform.Find("StringToggle" + s).gameObject); // the A string alone
        Click(setting.transform.Find("LockToggle").gameObject); // must pass
        Click(setting.transform.Find("OkButton").gameObject);
        Assert.Equal(new[] { 1000, 5000, hidden + 1 }, Marks(editor)); // (the practice a millisecond after the hidden chords)

        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        Assert.True(RunUntil(() => Toast == "保存成功!"));
        JSONNode saved = Saved("/v3/lessons/10001");
        BITEvent[] events = BITParse.BITParse.ParseEvents(saved.ToString(), out var resources);
        Assert.Equal(new[] { "Show 101 1000", "Hidden 101 4000", "Show 102 5000", "Hidden 102 " + hidden, "BranchTimeline 103 " + (hidden + 1) },
            events.Select(e => e.type.ToString().Substring(13) + " " + e.resourceId + " " + e.absoluteTime));
        BITEvent_BranchTimeline practice = (BITEvent_BranchTimeline)events[4].obj;
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 0 }, practice.ruleArr);
        Assert.Equal(1, practice.limitTime);

        // the saved lesson comes back from the server: the editor opened again shows its marks
        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Quit");
        editor = Editor("lessonId=10001");
        Assert.True(RunUntil(() => Marks(editor).Length == 3));
        Assert.Equal(new[] { 1000, 5000, hidden + 1 }, Marks(editor));

        // the preview plays what was recorded: the chords from 5 s to 7 s, then the tuner practice stops the video
        Tap(editor, "Menu/MenuItemPreView");
        Assert.True(RunUntil(() => Find<BITPlayer>() != null));
        BITPlayer player = Find<BITPlayer>();
        ChordScroll Shown() { return Object.FindObjectsOfType<ChordScroll>().FirstOrDefault(c => c.transform.IsChildOf(player.contentNode.transform)); }
        Assert.True(RunUntil(() => Shown() != null, 8));
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), 5000, 5100);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<TunerLand>().Any(t => t.transform.IsChildOf(player.contentNode.transform)), 5));
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), hidden, hidden + 100);
        RunUntil(() => false, 0.5f);
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), hidden, hidden + 100); // stopped at the practice
        Assert.Null(Shown());
    }
}
