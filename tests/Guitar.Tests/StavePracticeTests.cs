using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the stave practice (StavePractice, its chord popup, the sprite set and the camera), the vertical stave, the song guide,
// the first-use guide and the stave quiz; the microphone hears a WAV that the test writes
public class StavePracticeTests : MicTest
{
    /// <summary>
    /// A failed click fails the test and names the path. One step then lets the click take effect.
    /// </summary>
    static void Click(string path) { Assert.True(UserInput.Click(GameObject.Find(path)), path); EngineLoop.Step(); }
    static Text TextAt(string path) { return GameObject.Find(path).GetComponent<Text>(); }
    /// <summary>
    /// GameObject.Find finds only active objects, so a hidden object gives false through the null
    /// check.
    /// </summary>
    static bool Shown(string path) { return GameObject.Find(path) != null && GameObject.Find(path).activeInHierarchy; }
    /// <summary>
    /// This returns the latest request to the path, or null if there is none.
    /// </summary>
    GuitarServer.Request Sent(string path) { return server.Requests.LastOrDefault(r => r.Path == path); }


    // a short song at 240 a minute (a quarter: 0.25 s): E4, a rest, C4, A3 and a closing rest, on the guitar's first three strings
    const string Song = "ralvebex 1\ntitle 短歌\ntempo 240\ntrack Guitar\ninstrument 25\nstrings 6\n"
        + "measure 2/4\nbeat 4 1:0\nbeat 4\nmeasure 2/4\nbeat 4 2:1\nbeat 4 3:2\nmeasure 2/4\nbeat 2\n";

    // the microphone when play is tapped at 0.5 s of its time (a bar of countdown and the head bar at 240 a minute: the song's
    // first beat at 1.5 s): each note sounds from 100 to 230 ms into its beat, at the note's frequency times the factor (0: silence)
    void HearSong(double factor)
    {
        var notes = new[] { (at: 2.0, fre: 329.63), (at: 2.5, fre: 261.63), (at: 2.75, fre: 220.0) };
        // Outside every note's window, FirstOrDefault gives 0. A factor of 0 gives sin 0: silence
        // throughout.
        Mic(4f, t => notes.Where(n => t >= n.at + 0.1 && t < n.at + 0.23).Select(n => Math.Sin(2 * Math.PI * n.fre * factor * t)).FirstOrDefault());
    }

    // the practice screen as the loader leaves it for a downloaded song (LoadResourceScene: StavePracticeData, the scoreId)
    void OpenSong(string ralvebex = Song, int diff = 1)
    {
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        string path = Path.Combine(dataPath, "song.ralvebex");
        Directory.CreateDirectory(dataPath);
        File.WriteAllText(path, ralvebex);
        StavePracticeData data = StavePracticeData.Instance;
        data.scoreId = "1001";
        data.scoreName = "短歌";
        // The score is read from the local file written above.
        data.ralvebex_url = path;
        // The song has no audio or video.
        data.mp3_url1 = data.mp3_url2 = data.video_url = "";
        data.diff = diff;
        // The node's diff and tempo agree with the data fields and the score.
        data.jsonNode = JSON.Parse("{\"_id\":\"1001\",\"type\":0,\"diff\":" + diff + ",\"parts\":1,\"song\":{\"tempo\":240}}");
        Router();
        UnitySingleton<AISceneManager>.Instance.Open("StavePractice", "scoreId=1001");
        // The title shows once the practice has loaded the song's data.
        Assert.True(RunUntil(() => Active() == "StavePractice" && TextAt("StavePractice/controlContentNode/topContentNode/titleText").text == "短歌"));
    }

    // the practice list's homework (the route class/practice through the loader): scored, sent to the practice, ranked
    [Fact]
    public void AHomeworkPracticeIsPlayedScoredAndSentToItsPractice()
    {
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Router().Open("unity://class/practiceList?courseId=43");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<PracticeCellItem>().Length == 2));
        Assert.True(UserInput.Click(Object.FindObjectsOfType<PracticeCellItem>().OrderBy(c => c.name).First().gameObject));
        // The loader gets up to 15 s.
        Assert.True(RunUntil(() => Active() == "StavePractice" && Object.FindObjectOfType<StavePractice>() != null, 15));
        EngineLoop.Step();
        Assert.Equal("小幸运", TextAt("StavePractice/controlContentNode/topContentNode/titleText").text);
        Assert.True(Shown("StavePractice/vipVideoNode")); // the teacher's video is for VIP students
        Assert.False(Shown("StavePractice/controlContentNode/settingContentNode/modeSettingPanel/gameButton"));
        Assert.True(Shown("StavePractice/scoreContentNode")); // the score mode first

        Click("StavePractice/playButton"); // nothing played: every beat wrong
        // The play button shows the pause sprite while playing.
        Assert.Equal("bit_stave_pause", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
        Assert.False(Shown("StavePractice/controlContentNode"));
        // at the phone's pace, so that the audio engine judges every beat: a bar of countdown, the head bar, three bars at 80 a minute
        Assert.True(RunPaced(() => Object.FindObjectOfType<ResultPanle>() != null, 20));
        Assert.Equal("6", Object.FindObjectOfType<ResultPanle>().rankTxt.text); // below the practice's five other scores
        // A score of 0 is level F.
        Assert.Equal("score=0&score_level=F&lesson_id=46", Sent("/v3/students/play_score/4601").Query);
        Assert.Equal("0", TextAt("StavePractice/scoreContentNode/scoreText").text);
        Assert.Equal("bit_stave_play", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
        Assert.True(RunUntil(() => Sent("/v3/data_statistics") != null)); // sent in the same frame as the score
        // The same level is sent in the statistics.
        Assert.Contains("\"play_level\":\"F\"", Sent("/v3/data_statistics").Body);
    }

    // the score of a play: each note heard in its beat scores; a note not played scores nothing; the rests are not judged
    [Theory]
    [InlineData(1.0, 180, "S+", "1", "8")]
    [InlineData(0.0, 0, "F", "0", "8")]
    public void ScoreModeScoresTheNotesHeardInTheirBeats(double factor, int score, string level, string state, string rank)
    {
        HearSong(factor);
        OpenSong();
        // The timestamp is in ms: 500 is the 0.5 s at which HearSong's timeline expects the tap.
        Assert.True(RunPaced(() => AudioProcess.AudioProcess.getTimeStamp() >= 500));
        Click("StavePractice/playButton");
        Assert.True(RunPaced(() => Object.FindObjectOfType<ResultPanle>() != null));
        Assert.Equal(score.ToString(), TextAt("StavePractice/scoreContentNode/scoreText").text);
        Assert.Equal(rank, Object.FindObjectOfType<ResultPanle>().rankTxt.text);
        var sent = System.Web.HttpUtility.ParseQueryString(Sent("/v2/score/playresult").Body);
        // state is 1 or 0 with the score, and mid is the score id.
        Assert.Equal(new[] { score.ToString(), level, state, "1001" }, new[] { sent["score"], sent["level"], sent["state"], sent["mid"] });
        Assert.Equal(3, Singleton<PlayData>.Instance.play_beats_status_arr.Count); // three notes judged, the rests not
    }

    const string Top = "StavePractice/controlContentNode/topContentNode/", Settings = "StavePractice/controlContentNode/settingContentNode/";

    // the score mode refuses another speed and a repeat; the practice mode takes the speed, a repeated range of measures,
    // the metronome and the song's other track
    [Fact]
    public void PracticeModeTakesTheSpeedARepeatedRangeTheMetronomeAndTheOtherTrack()
    {
        // The second track is the melody that is switched to below.
        OpenSong(Song + "track Melody\ninstrument 25\nstrings 6\nmeasure 2/4\nbeat 2 1:3\nmeasure 2/4\nbeat 4 1:5\nbeat 4 1:7\nmeasure 2/4\nbeat 2\n", diff: 0);
        CCStaveLayer stave = Find<CCStaveLayer>();
        Click(Top + "cycleButton");
        // In score mode, repeat is refused with a toast, and its panel stays closed.
        Assert.Equal("评分模式不可开启重复，请切换到练习模式！", Toast);
        Assert.False(Shown(Settings + "cycleSettingPanel"));
        Click(Top + "moreButton");
        Click(Settings + "moreSettingPanel/speedSlider");
        Assert.Equal("评分模式不可调速，请切换到练习模式！", Toast);

        Click(Top + "modeChangeButton");
        Click(Settings + "modeSettingPanel/lianxiButton");
        Assert.False(Shown(Settings + "modeSettingPanel"));
        Assert.False(Shown("StavePractice/scoreContentNode"));
        Click(Top + "moreButton");
        GameObject slider = GameObject.Find(Settings + "moreSettingPanel/speedSlider");
        // Dragging a full width to the left sets the lowest speed, 0.5.
        Assert.True(UserInput.Drag(slider, new Vector2(-((RectTransform)slider.transform).rect.width, 0)));
        Assert.Equal(0.5f, Singleton<PlayData>.Instance.game_speed);
        Click(Settings + "moreSettingPanel/metronomeButton"); // on at first: the song has no accompaniment
        Assert.False(Singleton<PlayData>.Instance.game_metronome_on);
        Click(Settings + "moreSettingPanel/playTrackButton");
        Assert.True(Shown(Settings + "moreSettingPanel/playTrackButton/rightImage"));
        Assert.Equal(6, stave.contentNode.transform.Cast<Transform>().Count(b => b.name.StartsWith("ccNode-b-"))); // the melody's beats

        Click(Top + "cycleButton"); // the melody's second bar, again and again
        // A "-" in the end field becomes "0": a sign is not taken.
        Assert.True(UserInput.Type(GameObject.Find(Settings + "cycleSettingPanel/cycleEndNumberInput/InputField"), "-"));
        Assert.Equal("0", GameObject.Find(Settings + "cycleSettingPanel/cycleEndNumberInput/InputField").GetComponent<UnityEngine.UI.InputField>().text);
        Assert.True(UserInput.Type(GameObject.Find(Settings + "cycleSettingPanel/cycleEndNumberInput/InputField"), "2"));
        // The end is typed before the start, and both are 2.
        Assert.True(UserInput.Type(GameObject.Find(Settings + "cycleSettingPanel/cycleStartNumberInput/InputField"), "2"));
        Click(Settings + "cycleSettingPanel/cycleToggle");
        Assert.True(Singleton<PlayData>.Instance.game_repeat_on);
        // Play jumps to the repeat's start: two 2/4 bars of 0.5 s each, 1.0 s in.
        Assert.Equal(1.0f, stave.curPlayTime, 3);
        Click("StavePractice/playButton");
        EngineLoop.Run(1.5f); // a bar of countdown, then half a second at half speed
        // At half speed the countdown bar takes 1 s, and the 0.5 s after it moves the song 0.25 s:
        // 1.25.
        Assert.Equal(1.25f, stave.curPlayTime, 1);
        EngineLoop.Run(0.6f);
        // 0.6 s more moves it 0.3 s, to 1.55, past the bar's end at 1.5, so play wraps back to 1.0
        // + 0.05.
        Assert.Equal(1.05f, stave.curPlayTime, 1);
    }

    // a chord tapped on the paused stave pops up with its diagram; the camera films the scored play (a device: nothing is written)
    [Fact]
    public void AChordOfThePausedStavePopsUpAndTheCameraFilmsTheScoredPlay()
    {
        // The demo score has chords to tap.
        OpenSong(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "ralvebex", "demo.ralvebex")));
        Assert.False(Shown("StavePractice/_chordAlertPanel"));
        Click("StavePractice/staveContentNode/CCStaveLayer(Clone)/chordNode/ccNode-1/chordClickBg");
        ChordAlertPanel popup = Find<ChordAlertPanel>();
        Assert.True(popup.gameObject.activeInHierarchy);
        Assert.Equal("Am", popup.chordNodeItem.chordNameText.text);
        Assert.True(popup.handObj.activeSelf); // the left hand's shape
        Click("StavePractice/_chordAlertPanel/closeButton");
        Assert.False(popup.gameObject.activeInHierarchy);

        Click(Top + "videoRecordButton");
        RawImage camera = GameObject.Find("StavePractice/videoRecordDispalyNode").GetComponent<RawImage>();
        Assert.True(camera.gameObject.activeInHierarchy && camera.texture != null);
        Assert.Equal("bit_stave_record", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
        Click("StavePractice/playButton");
        Assert.Equal("bit_stave_recording", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
        EngineLoop.Run(3f); // after the countdown the recording runs: its dot blinks
        // The folder for this score's recording exists as soon as recording starts.
        Assert.True(Directory.Exists(Path.Combine(dataPath, "VideoRecord", "1001")));
        Assert.True(RunUntil(() => GameObject.Find("StavePractice/videoRecordDispalyNode/Dot").GetComponent<Image>().color.a < 0.9f));
        Click("StavePractice/playButton");
        // Stopping leaves the dot solid red.
        Assert.Equal(Color.red, GameObject.Find("StavePractice/videoRecordDispalyNode/Dot").GetComponent<Image>().color);
        Click("StavePractice/staveContentNode/CCStaveLayer(Clone)/chordNode/ccNode-2/chordClickBg");
        Assert.Equal("F", popup.chordNodeItem.chordNameText.text);
        Click("StavePractice/_chordAlertPanel/closeButton");

        Click(Top + "videoRecordButton");
        Assert.False(camera.gameObject.activeInHierarchy);
        Assert.Null(camera.texture);
        // The folder stays, but it holds no file.
        Assert.Empty(Directory.GetFiles(Path.Combine(dataPath, "VideoRecord", "1001")));
    }

    // the practice's vertical button opens the song (downloaded again by the loader) as a vertical stave: the judge line goes
    // through the beats with the score's MIDI; a beat not played turns red; a tapped beat is where the play goes on; the speed;
    // the screen is shot for sharing; back to the practice
    [Fact]
    public void TheVerticalStavePlaysJudgesSeeksAndSharesItsScreen()
    {
        OpenSong();
        Singleton<UserHelper>.Instance.LogOut(); // a guest is asked to log in, over the practice
        Click("StavePractice/_verticalModeButton");
        Assert.Equal("登录后才可使用竖版曲谱哦～", Toast);
        // The login panel opens under the practice's own parent, and the practice stays the active
        // scene.
        Assert.Same(Find<StavePractice>().transform.parent, Find<LoginPanel>().transform.parent);
        Assert.Equal("StavePractice", Active());
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Click("StavePractice/_verticalModeButton");
        const string cells = "StaveVertical/_staveLayer/scrollViewObj/scrollContentObj/";
        // The loader downloads the song again, so it gets 15 s.
        Assert.True(RunUntil(() => Active() == "StaveVertical" && GameObject.Find(cells + "staveVerticalCell-0") != null, 15));
        Assert.Equal("小星星", Find<StaveVerticalLayer>().titleText.text);
        Click("StaveVertical/_playButton");
        Assert.False(Shown("StaveVertical/_topPanel"));
        EngineLoop.Run(1f);
        Transform judge = GameObject.Find(cells + "judgeLineNode").transform, beat9 = GameObject.Find(cells + "staveVerticalCell-0/contentNode/ccNode-b-9").transform;
        // The judge line starts 15 to the right of the first beat.
        float pace = judge.localPosition.x - 15; // the judge line's way in a second, from the first beat
        Assert.True(pace > 0);
        EngineLoop.Run(5f);
        Assert.True(judge.localPosition.x > beat9.localPosition.x);
        // Beat 5 was not played, so it turns red once judged.
        Assert.True(RunPaced(() => GameObject.Find(cells + "staveVerticalCell-0/contentNode/ccNode-b-5/backNode").GetComponent<MeshFilter>().mesh.colors[0] == Color.red, 5));

        Click(cells + "staveVerticalCell-0/contentNode/ccNode-b-9"); // the tap pauses there
        Assert.True(Shown("StaveVertical/_topPanel"));
        // A tapped beat puts the judge line at that beat's x plus the same 15.
        Assert.Equal(beat9.localPosition.x + 15, judge.localPosition.x, 1);
        Click("StaveVertical/_topPanel/speedButton");
        Assert.True(UserInput.Drag(GameObject.Find("StaveVertical/_speedSlider"), new Vector2(-((RectTransform)GameObject.Find("StaveVertical/_speedSlider").transform).rect.width, 0)));
        Click("StaveVertical/_playButton");
        EngineLoop.Run(1f);
        // At half speed the line moves pace / 2 in a second.
        Assert.Equal(beat9.localPosition.x + 15 + pace / 2, judge.localPosition.x, 0); // at half speed from the tapped beat
        Click("StaveVertical/_playButton");

        Click("StaveVertical/_topPanel/shareButton");
        // The temporary share panel is hidden again after the shot.
        Assert.True(Shown("StaveVertical/_sharePanel") && Shown("StaveVertical/_topPanel") && !Shown("StaveVertical/_shareTempPannel"));
        Assert.True(File.Exists(Path.Combine(dataPath, "share.png")));
        Assert.True(RunUntil(() => GameObject.Find("StaveVertical/_sharePanel/_shareImage").GetComponent<Image>().sprite.texture.width == Screen.width));
        Click("StaveVertical/_sharePanel/wechatButton");
        Click("StaveVertical/_sharePanel/closeButton");
        Assert.False(Shown("StaveVertical/_sharePanel"));

        Click("StaveVertical/_topPanel/backButton");
        Assert.True(RunUntil(() => Active() == "StavePractice", 15));
    }

    // the song guide that the loader opens with the server's guide (score/guide): the song, its chords; the bookmark, which
    // the server keeps; the jumps through the loader to the stave practice and to the game; a song without chords goes to the game
    [Fact]
    public void TheSongGuideShowsTheChordsBookmarksTheSongAndOpensItsPractices()
    {
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        UnityURLRouter router = Router();
        router.Open("unity://loadresource?redirect=ScorePractice&scoreId=1001");
        const string menu = "ScorePractice/PracticeMenuPanel/";
        Assert.True(RunUntil(() => Active() == "ScorePractice" && GameObject.Find(menu + "top/title").GetComponent<Text>().text == "小星星"));
        // Guitar is sent as instrument_type 0.
        Assert.Equal("score_id=1001&instrument_type=0", Sent("/v3/score/guide").Query);
        Assert.Equal("chord_c", GameObject.Find(menu + "center/currentScrollViewMgr/Viewport/Content/ChordNew0/chordNameObj/name0").GetComponent<Image>().sprite.name);
        Image bookmark = GameObject.Find(menu + "bottom/selectIcon").GetComponent<Image>();
        Assert.Equal("unCollectSp", bookmark.sprite.name);
        Click(menu + "bottom/selectIcon");
        Assert.True(RunUntil(() => bookmark.sprite.name == "collectSp"));
        // The title is sent URL-encoded.
        Assert.Equal("instrument_type=0&score_id=1001&title=%E5%B0%8F%E6%98%9F%E6%98%9F&out_score=0", Sent("/v3/favor/click/").Query);

        Click(menu + "bottom/scoreMD");
        Assert.True(RunUntil(() => Active() == "StavePractice" && TextAt(Top + "titleText").text == "小星星", 15));
        Click(Top + "backButton");
        Assert.True(RunUntil(() => Active() == "ScorePractice"));
        Click(menu + "bottom/gameMD");
        Assert.True(RunUntil(() => UnitySingleton<AISceneManager>.Instance.GetParams("redirect") == "GameScene"));
        // This waits for the game scene before the guide is opened again.
        Assert.True(RunUntil(() => Active() == "GameScene", 15)); // the loader's end, before the guide is opened again

        router.Open("unity://loadresource?redirect=ScorePractice&scoreId=1001"); // the bookmark kept
        Assert.True(RunUntil(() => Active() == "ScorePractice" && GameObject.Find(menu + "bottom/selectIcon").GetComponent<Image>().sprite.name == "collectSp"));
        router.Open("unity://loadresource?redirect=ScorePractice&scoreId=1002"); // no chords to preview: the loader loads the game's song
        // Score 1002 has no chords, so the game's song is fetched and the guide does not open.
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Path == "/v1/score/1002")));
        Assert.Equal("score_id=1002&instrument_type=0", Sent("/v3/score/guide").Query);
        Assert.True(RunUntil(() => Active() == "GameScene", 15));
    }

    // the practice's first-use guide: the vertical stave's button, then the mode, repeat and more buttons, once
    [Fact]
    public void TheFirstUseGuideShowsTheButtonsOnce()
    {
        OpenSong();
        const string guide = "StavePractice/StaveGuide/";
        // The first step shows the vertical tips alone, without the button tips.
        Assert.True(Shown(guide + "verticalTipsObj") && Shown(guide + "verticalBtnCloneObj"));
        Assert.False(Shown(guide + "buttonTipsObj"));
        foreach (string step in new[] { "modeChangeTipsObj", "cycleButtonTipsObj", "moreButtonTipsObj" })
        {
            Click(guide + "guideBtnObj");
            Assert.True(Shown(guide + step) && Shown(guide + "buttonTipsObj"), step);
        }
        Click(guide + "guideBtnObj");
        Assert.False(Shown("StavePractice/StaveGuide"));
        // Both guides are marked done only after the last step.
        Assert.Equal(new[] { 1, 1 }, new[] { PlayerPrefs.GetInt("stave_vertical_guide"), PlayerPrefs.GetInt("stave_button_guide") });
        OpenSong();
        Assert.False(Shown("StavePractice/StaveGuide"));
    }

    // the stave quiz (the scene TestScene, opened by its name): its topics and answers from the text marks of a score's beats;
    // the test button plays the third topic's measures and stops at their end
    [Fact]
    public void TheStaveQuizShowsATopicWithItsAnswersAndPlaysOne()
    {
        SceneManager.LoadScene("TestScene");
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.Equal("题目类型是：Stave, 文字：听一段旋律，选出第一小节", TextAt("TestScene/titleText").text);
        // The question fragment has 16 beats.
        Assert.Equal(16, GameObject.Find("TestScene/_staveFragment/contentNode").transform.Cast<Transform>().Count(b => b.name.StartsWith("ccNode-b-")));
        for (int i = 1; i <= 4; i++) // each answer a measure of four beats
            Assert.Equal(4, GameObject.Find("TestScene/_staveFragment" + i + "/contentNode").transform.Cast<Transform>().Count(b => b.name.StartsWith("ccNode-b-")));
        Click("TestScene/testButton");
        float start = MidiPlayer.curTime();
        // A time above 0 means the MIDI playback has started.
        Assert.True(start > 0);
        RunPaced(() => false, 3);
        float end = MidiPlayer.curTime();
        RunPaced(() => false, 0.3f);
        // The time stays unchanged over 0.3 s, so playback has stopped.
        Assert.Equal(end, MidiPlayer.curTime()); // stopped
        // The range is wide enough to allow for frame pacing.
        Assert.InRange(end - start, 0.5f, 2.9f);
    }
}
