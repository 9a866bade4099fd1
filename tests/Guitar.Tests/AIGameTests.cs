using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// the AI game step of lesson 28 (at 11 s; the open A string palm-muted; locked until played once at level E), which the lesson
// player shows through its branch layer; played right it passes and the lesson goes on (LessonTests), missed it holds the lesson
public class AIGameTests : MicTest
{
    static ResultPanle Result => Object.FindObjectOfType<ResultPanle>();

    [Fact]
    public void TheStepsGameMissedShowsTheRuleAndRankAndPlaysAgain()
    {
        BITPlayer player = LessonTests.Load("28");
        // Seeks only once the video has played past 100 ms of its own time.
        Assert.True(RunUntil(() => player.mediaPlayer.Control.GetCurrentTimeMs() > 100));
        LessonTests.Seek(player, 10.5f / 15);
        Assert.True(RunUntil(() => Object.FindObjectOfType<AIGamePractice>() != null));
        AIGamePractice game = Object.FindObjectOfType<AIGamePractice>();
        Assert.Equal("0", game._scoreText.text);
        Assert.True(RunUntil(() => GameObject.Find("BeatParent").transform.Cast<Transform>().Any(b => b.gameObject.activeSelf))); // the note highway
        Assert.True(RunUntil(() => Result != null, 30));
        Assert.True(RunUntil(() => Result.rankTxt.text == "5")); // below the four other students
        // The tip counts the E-level plays that are needed (1) and done so far (0).
        Assert.Equal("通关条件需1次达到E级，已完成0/1次", Result.tipTxt.text);
        Assert.False(Result.nextBtn.gameObject.activeSelf); // not passed: no going on
        // The play_score handler answers any id, so only this assert checks the id that the app
        // sends.
        Assert.Contains(server.Requests, r => r.Path == "/v3/students/play_score/2803" && r.Query == "score=0&score_level=F&lesson_id=28");

        Click(Result.againBtn.gameObject);
        // The click removes the result panel within its own step, with no waiting.
        Assert.Null(Result);
        Assert.True(RunUntil(() => Result != null, 30)); // the game played again
        // Each play sends its own score.
        Assert.Equal(2, server.Requests.Count(r => r.Path == "/v3/students/play_score/2803"));
        Assert.True(game.isShowing());
        Assert.False(player.lessonResultPanel.gameObject.activeSelf); // the lesson waits at the step
        Assert.Empty(EngineLoop.Errors);
    }
}
