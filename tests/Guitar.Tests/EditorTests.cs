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
    /// <summary>
    /// The editor fills its resource list only after the lesson or material has loaded, so the wait
    /// lasts until the list has rows, for up to 20 s.
    /// </summary>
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
        // Each mark is named by its time in milliseconds. Only active children count, so a mark
        // that is deactivated rather than destroyed is left out.
        return editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/Handle Slide Area").Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => int.Parse(t.name)).OrderBy(t => t).ToArray();
    }
    // the time typed into the timeline's time adjuster (shown by a tap on the timeline): the video goes there
    static void Go(BITMakerL editor, string time)
    {
        Tap(editor, "VideoControl/VideoSeekSlider");
        // Type has to succeed, so the tap on the timeline has to have made the adjuster.
        Assert.True(UnityEngine.EventSystems.UserInput.Type(editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/AdjustTime(Clone)/InputField").gameObject, time));
        // One frame, so that the seek takes effect before Ms reads the time.
        EngineLoop.Step();
    }
    // the lesson's events that the editor last saved to the server
    static JSONNode Saved(string path) { return JSON.Parse(System.Web.HttpUtility.ParseQueryString(server.Requests.Last(r => r.Method == "PUT" && r.Path == path).Body)["event_data"]); }

    [Fact]
    public void EventsRecordedOverTheVideoAreSavedAndComeBackAndThePreviewPlaysThem()
    {
        BITMakerL editor = Editor("lessonId=10001");
        // The server's events come in after the list does, so the check waits for the mark before
        // comparing.
        Assert.True(RunUntil(() => Marks(editor).Length == 1));
        Assert.Equal(new[] { 1000 }, Marks(editor)); // the lesson's image, from the server's events
        // Play and then pause: the clock then stays where Go puts it, so events get the exact
        // typed times.
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton"); // paused
        Go(editor, "00:05:000");
        Assert.Equal(5000, Ms(editor));

        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 102); // the chords, shown at 5 s
        ChordScroll chords = Find<ChordScroll>();
        Assert.True(chords.gameObject.activeInHierarchy);
        Assert.False(editor.transform.Find("ControlLayer/Menu").gameObject.activeSelf);
        Click(chords.transform.Find("ItemOperate(Clone)/recognizeObj").gameObject);
        Tap(editor, "RecognizeSetting/StudentRecognize"); // the student's playing is recognised from here
        Assert.True(editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/LockAreaImg").gameObject.activeSelf); // locked since the show
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Assert.True(RunUntil(() => Ms(editor) >= 7000));
        // The time is read after the tap because the video stops at the hiding. It depends on
        // frame timing, so the later checks use it rather than a fixed 7000.
        Click(chords.transform.Find("ItemOperate(Clone)/removeObj").gameObject); // hidden at 7 s: the video stops
        int hidden = Ms(editor);

        Tap(editor, "Menu/MenuItemAddPractice");
        Pick(editor, "PracticeResScroll", 103); // the tuner practice at the same time
        TunerPracticeSetting setting = Find<TunerPracticeSetting>();
        Assert.Equal("标准调音：Standard(E A D G B E)", setting.transform.Find("NameText").GetComponent<Text>().text);
        Assert.Equal("5弦 A", setting.transform.Find("StringToggle4/Label").GetComponent<Text>().text);
        // All six toggles start on. Tapping every one but toggle 4 leaves only that string, which
        // is why ruleArr has a 1 in position 4 alone.
        foreach (int s in new[] { 0, 1, 2, 3, 5 }) Click(setting.transform.Find("StringToggle" + s).gameObject); // the A string alone
        Click(setting.transform.Find("LockToggle").gameObject); // must pass
        Click(setting.transform.Find("OkButton").gameObject);
        Assert.Equal(new[] { 1000, 5000, hidden + 1 }, Marks(editor)); // (the practice a millisecond after the hidden chords)

        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        Assert.True(RunUntil(() => Toast == "保存成功!"));
        JSONNode saved = Saved("/v3/lessons/10001");
        BITEvent[] events = BITParse.BITParse.ParseEvents(saved.ToString(), out var resources);
        // Substring(13) drops the 13-character "BITEventType_" prefix, so BITEventType_Show
        // becomes Show. Recognize comes 10 ms after the show because events made while paused
        // follow each other by 10 ms.
        Assert.Equal(new[] { "Show 101 1000", "Hidden 101 4000", "Show 102 5000", "Recognize 102 5010", "Hidden 102 " + hidden, "BranchTimeline 103 " + (hidden + 1) },
            events.Select(e => e.type.ToString().Substring(13) + " " + e.resourceId + " " + e.absoluteTime));
        // The StudentRecognize choice is saved as isTurn 1.
        Assert.Equal(1, ((BITEvent_SetRecognize)events[3].obj).isTurn);
        BITEvent_BranchTimeline practice = (BITEvent_BranchTimeline)events[5].obj;
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 0 }, practice.ruleArr);
        // The LockToggle, "must pass", is saved as limitTime 1.
        Assert.Equal(1, practice.limitTime);

        // the saved lesson comes back from the server: the editor opened again shows its marks
        Tap(editor, "Menu/MenuItemSave");
        // Quit leaves the editor, and opening it again loads the events from the PUT that was just
        // made.
        Tap(editor, "SaveUI/Quit");
        editor = Editor("lessonId=10001");
        // The hidings have no marks: only the shows and the practice do.
        Assert.True(RunUntil(() => Marks(editor).Length == 3));
        Assert.Equal(new[] { 1000, 5000, hidden + 1 }, Marks(editor));

        // the preview plays what was recorded: the chords from 5 s to 7 s, then the tuner practice stops the video
        Tap(editor, "Menu/MenuItemPreView");
        Assert.True(RunUntil(() => Find<BITPlayer>() != null));
        BITPlayer player = Find<BITPlayer>();
        // Only chords under the player's content node count, so a ChordScroll anywhere else is
        // left out.
        ChordScroll Shown() { return Object.FindObjectsOfType<ChordScroll>().FirstOrDefault(c => c.transform.IsChildOf(player.contentNode.transform)); }
        Assert.True(RunUntil(() => Shown() != null, 8));
        // The ranges allow 100 ms for frame steps.
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), 5000, 5100);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<TunerLand>().Any(t => t.transform.IsChildOf(player.contentNode.transform)), 5));
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), hidden, hidden + 100);
        // This runs half a second of frames. The result is ignored.
        RunUntil(() => false, 0.5f);
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), hidden, hidden + 100); // stopped at the practice
        Assert.Null(Shown());
    }

    // a resource of a kind already shown is refused where it would be shown too; a practice that stops its explaining
    // where other events lie is refused; a mark removed takes its resource's events up to their hiding, or a practice and its end
    [Fact]
    public void ConflictsAreRefusedAndRemovedMarksTakeTheirEvents()
    {
        BITMakerL editor = Editor("lessonId=10001");
        Text toast = editor.transform.Find("ToastContainer/Text").GetComponent<Text>();
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Go(editor, "00:02:000"); // the image is shown from 1 s to 4 s
        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 102);
        // The image is shown from 1 s to 4 s and the chords are of its kind, so the add at 2 s is
        // refused.
        Assert.Equal("该时间点无法添加该类型的资源，存在冲突！", toast.text);
        Assert.True(editor.transform.Find("ControlLayer/Menu").gameObject.activeSelf); // nothing added

        Go(editor, "00:08:000"); // the chords from 8 s, hidden at once (10 ms later: events while paused follow each other by 10 ms)
        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 102);
        // The removal comes right after the show while paused, so the hiding is saved 10 ms later,
        // at 8010.
        Click(Find<ChordScroll>().transform.Find("ItemOperate(Clone)/removeObj").gameObject);
        Go(editor, "00:05:000"); // the score practice at 5 s: three times at level B, must pass, then the teacher explains on
        Tap(editor, "Menu/MenuItemAddPractice");
        Pick(editor, "PracticeResScroll", 104);
        StavePracticeSetting setting = Find<StavePracticeSetting>();
        Assert.Equal("小星星：little_star.ralvebex", setting.transform.Find("NameText").GetComponent<Text>().text);
        Assert.Equal("S+", setting.transform.Find("LevelStepper/InputField").GetComponent<InputField>().text);
        // Two increases take the times from 1 to 3.
        Click(setting.transform.Find("TimesStepper/IncreaseBtn").gameObject);
        Click(setting.transform.Find("TimesStepper/IncreaseBtn").gameObject);
        Assert.True(UnityEngine.EventSystems.UserInput.Type(setting.transform.Find("LevelStepper/InputField").gameObject, "B"));
        Click(setting.transform.Find("LockToggle").gameObject);
        Click(setting.transform.Find("VoffToggle").gameObject);
        Click(setting.transform.Find("OkButton").gameObject);
        GameObject stop = editor.transform.Find("ControlLayer/Button").gameObject; // stop explaining
        Assert.True(stop.activeInHierarchy);
        // At 9 s the end of the explaining would take in the chords' events at 8000 and 8010.
        Go(editor, "00:09:000"); // past the chords' events: refused
        Click(stop);
        Assert.Equal("无法在该时间点进行该操作，存在冲突！", toast.text);
        Assert.True(stop.activeInHierarchy);
        // At 6 s no other events lie in between, so the end is kept, saved as the second
        // BranchTimeline with subType Recognize.
        Go(editor, "00:06:000");
        Click(stop);
        Assert.False(stop.activeInHierarchy);
        // The end of the explaining has no mark of its own.
        Assert.Equal(new[] { 1000, 5000, 8000 }, Marks(editor));

        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        Assert.True(RunUntil(() => Toast == "保存成功!"));
        BITEvent[] events = BITParse.BITParse.ParseEvents(Saved("/v3/lessons/10001").ToString(), out var resources);
        Assert.Equal(new[] { "Show 101 1000", "Hidden 101 4000", "BranchTimeline 104 5000", "BranchTimeline 104 6000", "Show 102 8000", "Hidden 102 8010" },
            events.Select(e => e.type.ToString().Substring(13) + " " + e.resourceId + " " + e.absoluteTime));
        Assert.Equal(new[] { 1, 3, 4 }, ((BITEvent_BranchTimeline)events[2].obj).ruleArr); // must pass, 3 times, level B
        Assert.Equal(BITEventType.BITEventType_Recognize, ((BITEvent_BranchTimeline)events[3].obj).subType);

        // the practice's mark: its detail, then removed with the end of its explaining; the chords' mark: shown and hidden removed
        Transform marks = editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/Handle Slide Area");
        Click(marks.Find("5000").gameObject);
        // The detail panel is made by the tap on a mark. The same object is used again for the
        // mark at 8000.
        Transform detail = editor.transform.Find("ControlLayer/VideoControl/VideoSeekSlider/EventDetail(Clone)");
        Assert.Equal("2. 小星星", detail.Find("NameText").GetComponent<Text>().text);
        Assert.Equal("00:05:000", detail.Find("TimeText").GetComponent<Text>().text);
        Click(detail.Find("RemoveButton").gameObject);
        Click(marks.Find("8000").gameObject);
        Click(detail.Find("RemoveButton").gameObject);
        // Removing the practice's mark took its end as well, and removing the chords' mark took
        // both their show and their hiding.
        Assert.Equal(new[] { 1000 }, Marks(editor));
        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        // The wait lasts for the second PUT, so Saved reads this save and not the first one.
        Assert.True(RunUntil(() => server.Requests.Count(r => r.Method == "PUT") == 2));
        events = BITParse.BITParse.ParseEvents(Saved("/v3/lessons/10001").ToString(), out resources);
        Assert.Equal(new[] { 101, 101 }, events.Select(e => e.resourceId));
    }

    // the recorder on its own resources (no lesson): events timed by the clock while it records; a practice's mark removed;
    // the recording saved into out.json; its preview without the camera's video
    [Fact]
    public void TheRecorderRecordsOnItsClockAndSavesOutJson()
    {
        Router().Open("unity://class/record");
        // The recorder has seven built-in resources, and the list is complete when all seven rows
        // are there.
        Assert.True(RunUntil(() => Find<BITRecorder>() != null && Find<BITRecorder>().transform.Find("ControlLayer/ResScroll/Viewport/Content").childCount == 7));
        BITRecorder recorder = Find<BITRecorder>();
        Tap(recorder, "RecordRadioButton");
        // 0.2 s between the events gives each a distinct clock time. The checks below want each
        // gap to be 200 to 2000 ms.
        RunUntil(() => false, 0.2f);
        Tap(recorder, "Menu/MenuItemAddRes");
        Pick(recorder, "ResScroll", 10002); // the chords
        RunUntil(() => false, 0.2f);
        Tap(recorder, "Menu/MenuItemAddPractice");
        Pick(recorder, "PracticeResScroll", 10002); // a chord practice, twice
        ChordPracticeSetting chord = Find<ChordPracticeSetting>();
        Assert.Equal("吉他和弦组：A D E7 A D E7", chord.transform.Find("NameText").GetComponent<Text>().text);
        // One increase gives times 2, which is ruleArr[1] at the end.
        Click(chord.transform.Find("TimesStepper/IncreaseBtn").gameObject);
        Click(chord.transform.Find("OkButton").gameObject);
        RunUntil(() => false, 0.2f);
        Tap(recorder, "Menu/MenuItemAddPractice");
        Pick(recorder, "PracticeResScroll", 10001); // a tuner practice, on all strings
        Click(Find<TunerPracticeSetting>().transform.Find("OkButton").gameObject);
        Tap(recorder, "RecordRadioButton"); // paused: the marks can be opened
        Transform bar = recorder.transform.Find("ControlLayer/TimeLineBar");
        // The detail panel is made inside the bar, so it is left out of the marks.
        Transform[] marks = bar.Cast<Transform>().Where(t => t.name != "EventDetail(Clone)").ToArray();
        Assert.Equal(3, marks.Length);
        // The third mark is the tuner practice, numbered "3." in its detail.
        Click(marks[2].gameObject);
        Transform detail = bar.Find("EventDetail(Clone)");
        Assert.Equal("3. 标准吉他调音器", detail.Find("NameText").GetComponent<Text>().text);
        Click(detail.Find("RemoveButton").gameObject);
        // The removed mark stays as an inactive child, so only active children are counted.
        Assert.Equal(2, bar.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.name != "EventDetail(Clone)"));
        // The marks are ordered by the time in their names, and the last one left is the chord
        // practice.
        Click(bar.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name != "EventDetail(Clone)").OrderBy(t => int.Parse(t.name)).Last().gameObject);
        Assert.Equal("2. 吉他和弦组", bar.Find("EventDetail(Clone)/NameText").GetComponent<Text>().text); // the practice keeps its place

        Tap(recorder, "Menu/MenuItemSave");
        Tap(recorder, "SaveUI/Save");
        BITEvent[] events = BITParse.BITParse.ParseEvents(File.ReadAllText(Path.Combine(dataPath, "out.json")), out var resources);
        // No times are in these strings, because the recorder's times follow the clock. The ranges
        // below check them instead.
        Assert.Equal(new[] { "Show 10002", "BranchTimeline 10002" }, events.Select(e => e.type.ToString().Substring(13) + " " + e.resourceId));
        Assert.InRange(events[0].absoluteTime, 200, 2000);
        Assert.InRange(events[1].absoluteTime - events[0].absoluteTime, 200, 2000);
        // The tuner practice is gone, and the chord practice is kept with times 2.
        Assert.Equal(new[] { 0, 2, 0 }, ((BITEvent_BranchTimeline)events[1].obj).ruleArr);

        Tap(recorder, "Menu/MenuItemSave");
        Tap(recorder, "SaveUI/Preview"); // the camera wrote no video: the player says so and goes back
        Assert.True(RunUntil(() => Toast == "课件视频都没有！"));
        Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "BITRecorder"));
    }

    // a recording restarted after a save is saved anew, over the first one
    [Fact]
    public void ARestartedRecordingIsSavedAnew()
    {
        Router().Open("unity://class/record");
        Assert.True(RunUntil(() => Find<BITRecorder>() != null && Find<BITRecorder>().transform.Find("ControlLayer/ResScroll/Viewport/Content").childCount == 7));
        BITRecorder recorder = Find<BITRecorder>();
        void RecordAndSave(int id)
        {
            Tap(recorder, "RecordRadioButton");
            RunUntil(() => false, 0.2f);
            Tap(recorder, "Menu/MenuItemAddRes");
            Pick(recorder, "ResScroll", id);
            // Pause before saving.
            Tap(recorder, "RecordRadioButton");
            Tap(recorder, "Menu/MenuItemSave");
            Tap(recorder, "SaveUI/Save");
        }
        RecordAndSave(10002);
        Tap(recorder, "Menu/MenuItemRestart");
        RecordAndSave(10000);
        BITEvent[] events = BITParse.BITParse.ParseEvents(File.ReadAllText(Path.Combine(dataPath, "out.json")), out var resources);
        // Only the second recording is in the file: the first one's Show 10002 is gone.
        Assert.Equal(new[] { "Show 10000" }, events.Select(e => e.type.ToString().Substring(13) + " " + e.resourceId));
    }

    // a material (demo 1636, its score and video): the video's offset is where the score starts playing; saved to the material
    // (a lesson is not edited: its save is refused with a tip) and handed to the editor when it opens the material again
    [Fact]
    public void AMaterialsOffsetIsWhereItsScoreStarts()
    {
        BITMakerL editor = Editor("materialId=1636");
        Assert.Equal("1. 小星星示范", editor.transform.Find("ControlLayer/ResScroll/Viewport/Content/0/NameText").GetComponent<Text>().text);
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Go(editor, "00:01:500");
        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 0);
        CCStaveLayer stave = Find<CCStaveLayer>();
        Click(stave.transform.Find("ItemOperate(Clone)/playObj").gameObject); // the score starts with the video
        Assert.True(RunUntil(() => Ms(editor) >= 2500));
        Click(stave.transform.Find("ItemOperate(Clone)/playObj").gameObject);
        Click(stave.transform.Find("ItemOperate(Clone)/removeObj").gameObject);
        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        // A save of a material still sends its PUT, even though the lesson part is refused with
        // the toast below.
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Method == "PUT")));
        Assert.Equal("lessonId 为空", Toast);
        // Single also checks that there was exactly one PUT.
        GuitarServer.Request put = server.Requests.Single(r => r.Method == "PUT");
        Assert.Equal("/v3/materials/1636", put.Path);
        Assert.Equal("1501", System.Web.HttpUtility.ParseQueryString(put.Body)["offset_time"]); // the play a millisecond after the show

        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Quit");
        Editor("materialId=1636");
        // The editor that is opened again gets the offset through the router's current parameters.
        Assert.Equal("1501", UnityURLRouter.CurrentRouter().GetCurrentParams("offset_time"));
    }

    // a demo of the score recorded in the editor (the camera writes its video; the stand-in camera writes none, so the test does)
    // is uploaded when the lesson is saved: keys and tokens from the server, the file through the Qiniu uploader in blocks
    [Fact]
    public void ARecordedDemoVideoIsUploadedWhenTheLessonIsSaved()
    {
        var log = new System.Collections.Generic.List<string>();
        // The log lines are collected under a lock. The finally block removes the handler, so
        // later tests do not add to this list.
        Application.LogCallback keep = (text, stack, type) => { lock (log) log.Add(text); };
        Application.logMessageReceived += keep;
        try { Demo(log); }
        finally { Application.logMessageReceived -= keep; }
    }

    void Demo(System.Collections.Generic.List<string> log)
    {
        BITMakerL editor = Editor("lessonId=10001");
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Go(editor, "00:03:000");
        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 105); // the demo to record
        CCStaveLayer stave = Find<CCStaveLayer>();
        Click(stave.transform.Find("ItemOperate(Clone)/playObj").gameObject); // the demo starts: its own clock
        Transform timer = editor.transform.Find("ControlLayer/StaveVideoTimer");
        Assert.True(editor.transform.Find("ControlLayer/DemoVideoMenu").gameObject.activeSelf);
        RunUntil(() => false, 0.3f);
        Assert.NotEqual("00:00:000", timer.GetComponent<Text>().text);
        // The file is named after the lesson, 10001, and the 3000 ms where the demo was placed.
        string video = Path.Combine(dataPath, "10001", "demoVideo3000.mp4");
        Directory.CreateDirectory(Path.GetDirectoryName(video));
        // 12 MB in 4 MB blocks is three blocks, which matches the three block answers counted
        // below.
        File.WriteAllBytes(video, new byte[12 * 1024 * 1024]); // over the uploader's 10 MB: in 4 MB blocks
        Tap(editor, "DemoVideoMenu/MenuItemBack");
        Assert.False(timer.gameObject.activeSelf);

        Tap(editor, "Menu/MenuItemSave");
        Tap(editor, "SaveUI/Save");
        // The uploader logs its final answer as "result.Text=", so that line marks the end of the
        // upload.
        Assert.True(RunUntil(() => { lock (log) return log.Any(l => l.StartsWith("result.Text=")); }));
        // One token is asked for, for the single video.
        Assert.Contains(server.Requests, r => r.Method == "PUT" && r.Path == "/v3/uploads/token" && r.Query == "count=1");
        lock (log)
        {
            Assert.Contains("result.Text={\"hash\":\"lgyN-G0y-rMbIgJL6DNBSmBN5_sp\",\"key\":\"videos/upload_1.mp4\"}", log); // Qiniu's etag of three blocks
            Assert.Equal(3, log.Count(l => l.StartsWith("Deserialize str2 : {\"Ctx\"") && l.Contains("\"Checksum\""))); // each block's answer, as the app's helper reads it
        }
    }

    // the uploader as the editor makes it: a resumable upload reports each block and leaves no record behind; a file that is
    // not there, or an upload without a token, is refused
    [Fact]
    public void TheUploaderReportsItsBlocksAndRefusesMissingFilesAndTokens()
    {
        string file = Path.Combine(dataPath, "demo.mp4");
        Directory.CreateDirectory(dataPath);
        File.WriteAllBytes(file, new byte[9 * 1024 * 1024]);
        var progress = new System.Collections.Generic.List<float>();
        QiniuHelper.ResultCode? code = null;
        string answer = null;
        void Upload(string path, string token, bool resumable)
        {
            // Reset first, so that a result from an earlier upload does not end the wait.
            code = null;
            // The third argument of the progress callback is the share sent. The result callback
            // sets code, which ends the wait.
            QiniuHelper.Create().UploadFile(path, "videos/demo.mp4", token, (sent, total, share) => progress.Add(share), (c, text) => { code = c; answer = text; }, resumable);
            Assert.True(RunUntil(() => code != null));
        }
        Upload(file, "token:demo", true);
        Assert.Equal(QiniuHelper.ResultCode.OK, code);
        Assert.Contains("\"key\":\"videos/demo.mp4\"", answer);
        // 9 MB in 4 MB blocks goes 4 MB, 8 MB, then the last 1 MB: 4/9, 8/9 and 1.
        Assert.Equal(new[] { 4f / 9, 8f / 9, 1f }, progress);
        Assert.False(File.Exists(Path.Combine(dataPath, "qnrecord.tmp")));

        Upload(Path.Combine(dataPath, "none.mp4"), "token:demo", false);
        // A file that is not there is answered with -1.
        Assert.Equal(-1, (int)code);
        Upload(file, "", false);
        Assert.Equal(QiniuHelper.ResultCode.AUTHENTICATION_FAILED, code);
    }

    // the LED panel (opened by no code: by its name) with a guitar connected: each tapped string and fret turns on or off and
    // the guitar lights the ones on; done hides the panel
    [Fact]
    public void TheLedPanelLightsTheTappedFretsOnTheGuitar()
    {
        // The guitar is connected before the scene loads, so the panel starts out showing that it
        // is connected.
        BLEDevice guitar = BLEHelper.instance.DevicesInRange[0];
        BLEHelper.instance.ConnectToDevice(guitar);
        Assert.True(RunUntil(() => BLEHelper.instance.isConnected));
        UnityEngine.SceneManagement.SceneManager.LoadScene("BLEMessageSetting");
        Assert.True(RunUntil(() => Find<BLEMessageSetting>() != null));
        BLEMessageSetting panel = Find<BLEMessageSetting>();
        Assert.Equal("设备已连接", panel.StatusText.text);
        // Commands sent before the panel are skipped.
        int before = guitar.LedCommands.Count;
        foreach (string beat in new[] { "1-2", "3-4", "1-2", "2-1" }) Click(panel.beatContainerObj.transform.Find(beat).gameObject);
        // Only the first three words of each command are compared. The second tap on 1-2 turns it
        // off, so the list goes on without it.
        Assert.Equal(new[] { "TurnOnLight 4 [1,2]", "TurnOnLight 4 [1,2,3,4]", "TurnOnLight 4 [3,4]", "TurnOnLight 4 [3,4,2,1]" },
            guitar.LedCommands.Skip(before).Select(c => string.Join(" ", c.Split(' ').Take(3))));
        Assert.Equal(Color.white, panel.beatContainerObj.transform.Find("3-4").GetComponent<Image>().color);
        // White marks a beat that is on, grey one that is off.
        Assert.Equal(Color.grey, panel.beatContainerObj.transform.Find("1-2").GetComponent<Image>().color);
        Click(panel.confirmObj);
        Assert.False(panel.gameObject.activeSelf);
    }

    // the demo editor (by its name, on a screen size that the app's start has set): the slider takes the video to its time,
    // a tapped beat takes the stave to its own
    [Fact]
    public void TheDemoEditorTakesTheVideoAndTheStaveToTheirTimes()
    {
        // The scene reads this width, which the app's start would otherwise have set.
        ScreenResolution.width = 1280;
        UnityEngine.SceneManagement.SceneManager.LoadScene("BITDemoEditor");
        Assert.True(RunUntil(() => Find<BITDemoEditor>() != null && Find<CCStaveLayer>() != null && Find<BITDemoEditor>()._mediaPlayer.Info.GetDurationMs() > 0));
        BITDemoEditor demo = Find<BITDemoEditor>();
        Slider slider = demo.transform.Find("Slider").GetComponent<Slider>();
        float width = ((RectTransform)slider.transform).rect.width;
        // The handle starts at zero, so dragging by half the slider's width lands at the middle.
        Assert.True(UnityEngine.EventSystems.UserInput.Drag(slider.gameObject, new Vector2(width / 2, 0)));
        EngineLoop.Step();
        Assert.Equal("00:45:000", demo._timeText.text); // half of the 90 s video
        // The check is to one decimal place.
        Assert.Equal(45000, demo._mediaPlayer.Control.GetCurrentTimeMs(), 1);
        CCStaveLayer stave = Find<CCStaveLayer>();
        GameObject beat = stave.contentNode.transform.Cast<Transform>().First(t => t.name == "ccNode-b-12").gameObject;
        Click(beat);
        // Tapping the node of beat 12 sets the stave's play time to that beat's own offset.
        Assert.Equal(stave.getBeatIndexOffsetTime(12), stave.curPlayTime);
    }

    // the editor opened without a route (the camera test's next scene): its built-in resources over the developers' video;
    // its preview hands the lesson player the video and the events through the saved settings, and the player plays them
    [Fact]
    public void WithoutARouteThePreviewGoesThroughTheSettings()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("TestA");
        Assert.True(RunUntil(() => Find<TestA>() != null));
        // GoNextScene opens the editor with no route.
        Click(Find<TestA>(), "GoNextScene");
        Assert.True(RunUntil(() => Find<BITMakerL>() != null && Find<BITMakerL>().transform.Find("ControlLayer/ResScroll/Viewport/Content").childCount == 7));
        BITMakerL editor = Find<BITMakerL>();
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Go(editor, "00:02:000");
        Tap(editor, "Menu/MenuItemAddRes");
        Pick(editor, "ResScroll", 10004); // the text about the ukulele, at 2 s
        ScrollText text = Find<ScrollText>();
        Tap(editor, "VideoControl/VideoPlayRadioButton");
        Assert.True(RunUntil(() => Ms(editor) >= 3000));
        Click(text.transform.Find("ItemOperate(Clone)/removeObj").gameObject);
        Tap(editor, "Menu/MenuItemPreView");

        // The preview leaves the video's path in the saved settings for the player.
        Assert.Equal(Application.streamingAssetsPath + "/mp4/class.mp4", PlayerPrefs.GetString("recordPath"));
        Assert.True(RunUntil(() => Find<BITPlayer>() != null));
        BITPlayer player = Find<BITPlayer>();
        Assert.True(RunUntil(() => Object.FindObjectsOfType<ScrollText>().Any(t => t.transform.IsChildOf(player.contentNode.transform)), 5));
        Assert.InRange(player.mediaPlayer.Control.GetCurrentTimeMs(), 2000, 2100);
        Assert.Equal(0, PlayerPrefs.GetInt("preViewMode")); // taken
    }
}
