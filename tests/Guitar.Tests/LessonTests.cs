using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// L: the lesson player (scene BITPlayer): lesson 27 on the server stand-in (video, image, tip, metronome, a tuner practice on
// the A string at 7 s, a quiz at 11 s, 15 s long), the practices' scores, the result and the next lesson
public class LessonTests : MicTest
{
    static float Ms(BITPlayer player) { return player.mediaPlayer.Control.GetCurrentTimeMs(); }
    // a resource (or practice) on the lesson's screen
    static T On<T>() where T : Component
    {
        BITPlayer player = Find<BITPlayer>();
        return player == null ? null : Object.FindObjectsOfType<T>().FirstOrDefault(c => c.transform.IsChildOf(player.contentNode.transform));
    }
    static bool Shown<T>() where T : Component { return On<T>() != null; }
    // an object of the quiz that the Lua module shows
    static GameObject Quiz(string path) { LuaBehaviour quiz = Find<LuaBehaviour>(); return quiz == null ? null : quiz.transform.Find(path)?.gameObject; }
    List<GuitarServer.Request> Scores() { return server.Requests.Where(r => r.Path == "/v3/students/practice_score").ToList(); }

    // the lesson downloaded by the loader, as a route opens it
    internal static BITPlayer Load(string lessonId, bool started = false)
    {
        if (!started) Router();
        UnityURLRouter.CurrentRouter().Open("unity://loadresource?redirect=class/play&mode=play&lessonId=" + lessonId);
        Assert.True(RunUntil(() => Find<BITPlayer>() != null, 20));
        return Find<BITPlayer>();
    }

    // the user drags the progress bar to that share of the video
    internal static void Seek(BITPlayer player, float share)
    {
        float width = ((RectTransform)player.progressSlider.transform).rect.width;
        Assert.True(UserInput.Drag(player.progressSlider.gameObject, new Vector2((share - player.progressSlider.value) * width, 0)));
        EngineLoop.Step();
    }

    [Fact]
    public void ALessonFromTheCourseListPlaysItsVideoAndItsResourcesFollowTheTimeline()
    {
        CourseTests.CourseTab(InstrumentType.guitar, tab: 3);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<HightCourseItem>().Length == 2));
        HightCourseItem course = Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).Last(); // 民谣弹唱进阶
        Click(course.clickthisBtn.gameObject);
        RunUntil(() => course.transform.localScale.x >= 0.9f, 2);
        Click(course.clickthisBtn.gameObject);
        CourseItem lesson = CourseTests.Cards(3)[1];
        Assert.Equal("击弦", lesson.courceindexTxt.text);
        Assert.True(RunUntil(() => lesson.transform.localScale.x > 0.99f)); // centred: a tap opens it
        Click(lesson.clickBtn.gameObject);
        Assert.True(RunUntil(() => LessonDownloadManager.Instance.isDownloading));
        Assert.True(RunUntil(() => !LessonDownloadManager.Instance.isDownloading));
        Click(lesson.clickBtn.gameObject);
        Assert.True(RunUntil(() => Find<BITPlayer>() != null));
        BITPlayer player = Find<BITPlayer>();

        Assert.True(RunUntil(() => Shown<BITImage>()));
        Assert.InRange(Ms(player), 1000, 1100);
        Assert.True(RunUntil(() => On<BITImage>()._image.sprite.rect.width == 16)); // the downloaded picture
        Assert.Same(player.contentNode.transform, On<BITImage>().transform.parent);

        Assert.True(RunUntil(() => Shown<TipsText>()));
        Assert.Equal("跟着节拍器练习击弦", On<TipsText>().textObj.GetComponent<Text>().text);
        Assert.True(RunUntil(() => Shown<Metronome>()));
        Metronome metronome = On<Metronome>();
        Assert.True(RunUntil(() => metronome.tempoInput.text == "80")); // the lesson's tempo
        Assert.True(metronome.pauseImgObj.activeSelf); // playing from 4 s
        Assert.True(RunUntil(() => !Shown<TipsText>()));
        Assert.InRange(Ms(player), 6000, 6100);
        Assert.True(metronome.playImgObj.activeSelf && !metronome.pauseImgObj.activeSelf); // paused at 6 s
        Assert.True(Shown<BITImage>());

        Assert.True(RunUntil(() => Shown<TunerLand>())); // the tuner practice at 7 s stops the video
        Assert.False(player.mediaPlayer.Control.IsPlaying());
        Assert.InRange(Ms(player), 7000, 7100);
        Assert.Empty(EngineLoop.Errors);
    }

    // the microphone hears nothing: the tuner practice is not passed and the lesson waits at it
    [Fact]
    public void APracticeNotPassedHoldsTheLesson()
    {
        BITPlayer player = Load("27");
        Assert.True(RunUntil(() => Shown<TunerLand>()));
        float at = Ms(player);
        RunUntil(() => false, 3);
        Assert.Equal(at, Ms(player));
        Assert.True(Shown<TunerLand>());
        Assert.False(player.transferPanel.gameObject.activeSelf || player.lessonResultPanel.gameObject.activeSelf);
        Assert.Empty(Scores());

        Click(player.playButton.gameObject); // the play button does not skip the practice
        RunUntil(() => false, 0.5f);
        Assert.Equal(at, Ms(player));
    }

    // the A string heard: the tuner practice passes and its score is posted; the quiz (Lua) takes a wrong answer, then the right
    // ones, and posts its answers; the lesson goes on to its result, which offers the next lesson
    [Fact]
    public void ThePracticesPassPostTheirScoresAndTheLessonEndsPassed()
    {
        Mic(60f, t => Math.Sin(2 * Math.PI * 110 * t));
        CourseTests.CourseTab(InstrumentType.guitar, tab: 3);
        BITPlayer player = Load("27", started: true);

        Assert.True(RunUntil(() => Scores().Count == 1, 15));
        Assert.Equal("material_id=4&material_type=5&is_pass=1&intersection_id=27&instrument_type=0&lesson_id=27&is_repeat=0&is_finish=0", Scores()[0].Query);
        Assert.True(RunUntil(() => player.transferPanel.descText.text == "做得好，接着往下学吧！"));
        Assert.True(player.transferPanel.gameObject.activeSelf);
        Assert.True(RunUntil(() => player.transferPanel.rightText.text == "继续学习 (3)"));
        Assert.True(RunUntil(() => !player.transferPanel.gameObject.activeSelf));
        Assert.True(RunUntil(() => Ms(player) > 7500)); // on with the lesson

        Assert.True(RunUntil(() => Quiz("question1/item1") != null, 15));
        Assert.InRange(Ms(player), 11000, 11100);
        Func<string, string> text = path => Quiz(path).GetComponent<Text>().text;
        Assert.Equal("击弦时右手拍击的是哪里？", text("question1/title"));
        Assert.Equal(new[] { "琴头", "琴弦", "琴桥" }, new[] { 1, 2, 3 }.Select(i => text("question1/item" + i)));
        Click(Quiz("question1/item1"));
        Assert.Equal("答错了，再想一想", text("tip"));
        RunUntil(() => false, 1.5f);
        Assert.NotNull(Quiz("question1/item1"));
        Click(Quiz("question1/item2"));
        Assert.Equal("回答正确", text("tip"));
        Assert.True(RunUntil(() => Quiz("question2/item3") != null));
        Assert.Equal("4/4拍每小节有几拍？", text("question2/title"));
        Assert.Equal(11000, Ms(player), 100f); // the lesson waits for the quiz
        Click(Quiz("question2/item3"));

        Assert.True(RunUntil(() => Scores().Count == 2));
        Assert.False(player.mediaPlayer.Control.IsPlaying()); // the transfer panel goes on, not the quiz's own end
        Assert.Equal("material_id=5&material_type=15&is_pass=1&intersection_id=27&instrument_type=0&lesson_id=27"
            + "&result={\"id\":2701,\"answers\":[{\"id\":1,\"answer\":2,\"tries\":2},{\"id\":2,\"answer\":3,\"tries\":1}]}&is_repeat=0&is_finish=1",
            Uri.UnescapeDataString(Scores()[1].Query));
        Assert.Null(Find<LuaBehaviour>());

        LessonResultPanel result = player.lessonResultPanel;
        Assert.True(RunUntil(() => result.gameObject.activeSelf, 15));
        Assert.Equal("恭喜你通过本课的学习，我在下一课等你哦！", result.desText.text);
        Assert.Equal("民谣弹唱进阶  第二课 击弦", result.contentText.text);
        Assert.Equal(new[] { "下一课", "分享" }, new[] { result.leftButtonText.text, result.rightButtonText.text });
        Assert.Empty(EngineLoop.Errors);
    }

    // a lesson's result opens the next lesson through the loader
    [Fact]
    public void TheNextLessonOpensFromTheResult()
    {
        BITPlayer player = Load("12");
        Assert.True(RunUntil(() => Ms(player) > 500));
        Seek(player, 0.95f);
        LessonResultPanel result = player.lessonResultPanel;
        Assert.True(RunUntil(() => result.gameObject.activeSelf));
        Assert.Equal("恭喜你通过本课的学习，我在下一课等你哦！", result.desText.text);
        EngineLoop.Step();

        Click(result.LeftObj); // 下一课
        Assert.True(RunUntil(() => Find<BITPlayer>() != null && Find<BITPlayer>() != player, 20));
        Assert.Equal("13", LessonData.Instance.lessonId);
        Assert.Equal("第二课 第一个和弦", LessonData.Instance.lessonName);
        Assert.True(RunUntil(() => Shown<TipsText>()));
        Assert.Contains(server.Requests, r => r.Path == "/v3/lessons/13");
        Assert.Empty(EngineLoop.Errors); // the lesson left behind goes without a fault
    }

    // the progress bar dragged across events: each resource as the timeline leaves it at that time; a practice dragged over
    // counts as not passed, and the result asks for another go, which plays the lesson again
    [Fact]
    public void ASeekAcrossEventsSetsTheResourcesAndSkippedPracticesFailTheLesson()
    {
        BITPlayer player = Load("27");
        Assert.True(RunUntil(() => Shown<BITImage>()));

        Seek(player, 12.5f / 15);
        Assert.Equal(12500, Ms(player), 50f);
        Assert.True(Shown<BITImage>());
        Assert.False(Shown<TipsText>() || Shown<Metronome>() || Shown<TunerLand>()); // shown and hidden again before 12.5 s
        Assert.False(player.mediaPlayer.Control.IsPlaying() && Ms(player) < 12500);

        Seek(player, 3.5f / 15); // back: the tip again, the metronome not yet
        Assert.True(Shown<TipsText>() && Shown<BITImage>());
        Assert.False(Shown<Metronome>());
        Assert.True(RunUntil(() => Shown<Metronome>()));

        Seek(player, 14.5f / 15);
        LessonResultPanel result = player.lessonResultPanel;
        Assert.True(RunUntil(() => result.gameObject.activeSelf));
        Assert.False(Shown<BITImage>());
        Assert.Equal("本节课中你还有未过关的练习哦，努力练习再挑战一次吧！", result.desText.text);
        Assert.Equal("继续挑战", result.rightButtonText.text);
        Assert.False(result.LeftObj.activeSelf);
        EngineLoop.Step();
        Assert.Empty(Scores());

        Click(result.rightObj); // another go: from the start
        Assert.False(result.gameObject.activeSelf);
        Assert.True(Ms(player) < 500);
        Assert.True(RunUntil(() => Shown<TunerLand>()));
        Assert.InRange(Ms(player), 7000, 7100);
    }

    // the lesson editor's preview: the lesson's JSON and video as the route hands them on, or in PlayerPrefs when
    // there is no router; an extension list, the Bluetooth guitar's lights, and an image whose file is missing
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThePreviewPlaysTheEditorsLessonWithItsExtensionsAndLights(bool router)
    {
        string video = Path.Combine(AppContext.BaseDirectory, "ServerData", "files", "lessons", "27", "lesson27");
        string json = "{\"resources\":[{\"id\":1,\"name\":\"图\",\"type\":1,\"data\":{\"url\":\"http://files.musicapp.example/files/lessons/27/missing.png\"}},"
            + "{\"id\":2,\"name\":\"扩展\",\"type\":12,\"data\":{\"extendInfoArr\":[{\"infoType\":1,\"title\":\"指板图\",\"content\":\"http://files.musicapp.example/files/lessons/27/board.png\"},"
            + "{\"infoType\":6,\"title\":\"课程主页\",\"content\":\"http://www.learnapp.example/\"}]}},"
            + "{\"id\":3,\"name\":\"灯\",\"type\":9,\"data\":{\"ins_type\":0,\"ble_arr\":[1,0,0,0,0,1]}}],"
            + "\"events\":[{\"time\":500,\"type\":0,\"resourceId\":1},{\"time\":0,\"type\":0,\"resourceId\":2},{\"time\":0,\"type\":0,\"resourceId\":3,\"ledData\":[0,1,1,0,0,0]},"
            + "{\"time\":1000,\"type\":1,\"resourceId\":2}]}";
        BLEHelper.instance.ConnectToDevice(BLEHelper.instance.DevicesInRange[0]);
        if (router)
            Router().OpenWithParams("unity://class/play", new Dictionary<string, string> { ["mode"] = "preview", ["mainVideoPath"] = video, ["eventJSON"] = json });
        else
        {
            PlayerPrefs.SetString("recordPath", video);
            PlayerPrefs.SetString("bitJSON", json);
            PlayerPrefs.SetInt("preViewMode", 1);
            SceneManager.LoadSceneAsync("BITPlayer");
        }
        Assert.True(RunUntil(() => Shown<BITExpand>()));
        BITPlayer player = Find<BITPlayer>();
        Assert.Equal(new[] { "ExpandItem0", "ExpandItem1" }, On<BITExpand>().contentObj.transform.Cast<Transform>().Select(t => t.name));
        Assert.True(Shown<BITImage>()); // its file is missing: the placeholder, and the lesson goes on
        Assert.NotEqual(16, On<BITImage>()._image.sprite.rect.width);
        Assert.Contains("TurnOnLight 6 [0,1,1,0,0,0] flash=False mode=False", BLEHelper.instance.connectedDevice.LedCommands);

        Click(On<BITExpand>().contentObj.transform.Find("ExpandItem0").gameObject); // the extension's picture pauses the lesson
        Assert.False(player.mediaPlayer.Control.IsPlaying());
        Assert.True(On<BITExpand>().displayImg.gameObject.activeSelf);
        float at = Ms(player);
        RunUntil(() => false, 0.5f);
        Assert.Equal(at, Ms(player));
        Assert.Equal("bit_play", player.playButton.GetComponent<Image>().sprite.name);

        Click(player.playButton.gameObject);
        Assert.True(RunUntil(() => !Shown<BITExpand>())); // hidden at 1.5 s
        Assert.Equal(0, PlayerPrefs.GetInt("preViewMode"));
        Assert.Empty(EngineLoop.Errors);
    }

    // lesson 28: a score step at 2 s (the open A string, palm-muted; passed once at level A), a chord step at 6 s (C and G, twice in
    // turn), the teacher's video at 8 s (5 s long) and an AI game step at 11 s (once at level E); the microphone as the test writes it
    static ResultPanle Result() => Find<ResultPanle>();
    static readonly int[] Guitar = { 64, 59, 55, 50, 45, 40 };
    void OpenA(float seconds) => Mic(seconds, t => 0.5 * Math.Sin(2 * Math.PI * 110 * t)); // the open A string, on and on

    // nothing played: the score's result offers no going on, and another go plays the score again; the lesson waits at the step
    [Fact]
    public void AScoreStepNotPassedHoldsTheLessonAndPlaysAgain()
    {
        BITPlayer player = Load("28");
        Assert.True(RunPaced(() => Result() != null, 20));
        Assert.Equal("通关条件需1次达到A级，已完成0/1次", Result().tipTxt.text);
        Assert.False(Result().nextBtn.gameObject.activeSelf);
        Assert.Contains(server.Requests, r => r.Path == "/v3/students/play_score/2801" && r.Query == "score=0&score_level=F&lesson_id=28");
        Assert.Contains("material_id=2801&material_type=6", Scores().Single().Query);
        Assert.False(player.transferPanel.gameObject.activeSelf);

        Click(Result().againBtn.gameObject);
        Assert.Null(Result());
        Assert.True(RunPaced(() => On<CCStaveLayer>().curPlayTime > 1, 5)); // the score again, after its countdown
        Assert.Equal(2000, Ms(player), 50f);
        Assert.False(player.lessonResultPanel.gameObject.activeSelf);
    }

    [Fact]
    public void AScoreStepPlayedRightPassesAndTheLessonGoesOn()
    {
        OpenA(30);
        BITPlayer player = Load("28");
        Assert.True(RunPaced(() => Result() != null, 20));
        Assert.Equal("通关条件需1次达到A级，已完成1/1次", Result().tipTxt.text);
        Assert.Equal("5", Result().rankTxt.text); // among the step's other players
        Assert.Contains("&score_level=S%2B&is_repeat=0&is_finish=0", Scores().Single().Query);

        Click(Result().nextBtn.gameObject); // 往下学
        Assert.False(Shown<StavePractice>());
        Assert.Equal("做得好，接着往下学吧！", player.transferPanel.descText.text);
        Assert.True(RunPaced(() => Ms(player) > 2500, 8)); // after the transfer's countdown
        Assert.False(player.transferPanel.gameObject.activeSelf);
    }

    // the chord step heard (C, G, C, G) posts its score; the lesson goes on to the teacher's video, which plays to its end, and on
    [Fact]
    public void AChordStepPassedAndTheTeachersVideoStepGoOn()
    {
        sbyte[] c = { 0, 1, 0, 2, 3, -1 }, g = { 3, 0, 0, 0, 2, 3 };
        Strums(Guitar, c, g, c, g, c, g, c, g, c, g);
        BITPlayer player = Load("28");
        Assert.True(RunPaced(() => Ms(player) > 100, 5));
        Seek(player, 5f / 15); // past the score step
        Assert.True(RunPaced(() => Shown<ChordPractice>(), 5));
        Assert.Equal(6000, Ms(player), 50f);

        Assert.True(RunPaced(() => Scores().Count == 1, 15));
        Assert.Equal("material_id=2802&material_type=4&is_pass=1&intersection_id=28&instrument_type=1&lesson_id=28&is_repeat=0&is_finish=0", Scores()[0].Query);
        Assert.True(RunPaced(() => Shown<BITVideoPlayer>(), 10));
        Assert.Equal(8000, Ms(player), 50f);
        BITVideoPlayer video = On<BITVideoPlayer>();
        Assert.False(Shown<ChordPractice>() || player.transferPanel.gameObject.activeSelf);
        Assert.True(RunPaced(() => !video.isShowing(), 6));
        Assert.True(RunPaced(() => Shown<AIGamePractice>(), 5)); // the next step, at 11 s
        Assert.Equal(11000, Ms(player), 50f);
    }

    // the AI game step played right passes, and the lesson goes on to its end (the steps dragged over count as not passed)
    [Fact]
    public void AnAIGameStepPassedGoesOnToTheLessonsEnd()
    {
        OpenA(40);
        BITPlayer player = Load("28");
        Assert.True(RunPaced(() => Ms(player) > 100, 5));
        Seek(player, 10.5f / 15);
        Assert.True(RunPaced(() => Shown<AIGamePractice>(), 5));
        Assert.True(RunPaced(() => Result() != null, 30));
        Assert.Equal("通关条件需1次达到E级，已完成1/1次", Result().tipTxt.text);

        Click(Result().nextBtn.gameObject);
        Assert.False(Shown<AIGamePractice>());
        LessonResultPanel result = player.lessonResultPanel;
        Assert.True(RunPaced(() => result.gameObject.activeSelf, 8));
        Assert.Equal("本节课中你还有未过关的练习哦，努力练习再挑战一次吧！", result.desText.text);
        Assert.Empty(EngineLoop.Errors);
    }
}
