using System;
using System.IO;
using System.Linq;
using BIT;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// G2: the AI game step of a lesson, as the lesson player's branch layer shows it with the lesson's resource
public class AIGameTests : MicTest
{
    // a lesson's AI game step (resource type 16): its score (downloaded with the lesson) and the step's rule: locked, once at level E
    const string LessonEvents = "{\"resources\":[{\"id\":4701,\"name\":\"小幸运\",\"type\":16,\"data\":{\"ralvebexName\":"
        + "\"http://files.musicapp.example/files/ralvebex/little_luck.ralvebex\",\"accompaniment_url\":\"\",\"videoUrl\":\"\",\"offsetTime\":0}}],"
        + "\"events\":[{\"time\":1000,\"type\":11,\"resourceId\":4701,\"subType\":2,\"ruleArr\":[1,1,7]}]}";

    AIGamePractice game;
    bool? stepPassed; // what the branch layer hands back to the lesson when the step closes

    // the lesson (downloaded as the loader stores it) reaches its AI game step, which the branch layer shows and starts
    void OpenStep()
    {
        Singleton<LessonData>.Instance.lessonId = "26";
        Util.CreateLessonPath("26");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ServerData", "files", "ralvebex", "little_luck.ralvebex"), Util.lessonPath("26") + "little_luck.ralvebex");
        BITEvent[] events = BITParse.BITParse.ParseEvents(LessonEvents, out var resources);
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        BITBranchTimelineLayer layer = BITBranchTimelineLayer.Create();
        game = (AIGamePractice)BITResourceObjectFactory.CreateObject(resources[4701].type);
        layer.ShowSubObject(canvas, game, resources[4701], events[0], (needPass, passed, timelineClick) => stepPassed = passed);
        EngineLoop.Step();
        layer.BranchPlay();
    }

    static int Beats => GameObject.Find("BeatParent").transform.Cast<Transform>().Count(b => b.gameObject.activeSelf && b.name.StartsWith("Beat"));

    [Fact]
    public void G2_TheStepsGameMissedShowsTheRuleAndRankAndPlaysAgain()
    {
        OpenStep();
        Assert.Equal("0", game._scoreText.text);
        Assert.True(Beats > 0); // the note highway
        Assert.True(RunUntil(() => Object.FindObjectOfType<ResultPanle>() != null, 30));
        ResultPanle result = Object.FindObjectOfType<ResultPanle>();
        Assert.True(RunUntil(() => result.rankTxt.text == "5")); // below the four other students
        Assert.Equal("通关条件需1次达到E级，已完成0/1次", result.tipTxt.text);
        Assert.False(result.nextBtn.gameObject.activeSelf); // not passed: no going on
        Assert.Contains(server.Requests, r => r.Path == "/v3/students/play_score/4701" && r.Query.Contains("score=0") && r.Query.Contains("score_level=F")
            && r.Query.Contains("lesson_id=26"));

        Click(result.againBtn.gameObject);
        Assert.Null(Object.FindObjectOfType<ResultPanle>());
        Assert.True(RunUntil(() => Object.FindObjectOfType<ResultPanle>() != null, 30)); // the game played again
        Assert.Equal(2, server.Requests.Count(r => r.Path == "/v3/students/play_score/4701"));
        Assert.Null(stepPassed);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void G2_TheStepsGamePlayedRightPassesTheStep()
    {
        double[] notes = new double[] { 60, 62, 64, 65, 67, 69, 71, 72 }.Select(m => 440 * Math.Pow(2, (m - 69) / 12)).ToArray(); // the song's notes
        Mic(40, t => notes.Sum(f => Math.Sin(2 * Math.PI * f * t)) / notes.Length);
        OpenStep();
        Assert.True(RunPaced(() => int.Parse(game._scoreText.text) > 0, 15));
        Assert.True(RunPaced(() => Object.FindObjectOfType<ResultPanle>() != null, 20));
        ResultPanle result = Object.FindObjectOfType<ResultPanle>();
        Assert.Equal("通关条件需1次达到E级，已完成1/1次", result.tipTxt.text);
        Assert.Contains(server.Requests, r => r.Path == "/v3/students/play_score/4701" && r.Query.Contains("score_level=E"));
        Assert.True(result.nextBtn.gameObject.activeSelf);
        Assert.Equal("往下学", result.playNextText.text);

        Click(result.nextBtn.gameObject);
        Assert.True(stepPassed);
        Assert.False(game.isShowing());
    }
}
