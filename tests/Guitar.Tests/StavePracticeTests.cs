using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// P1-P3: the stave practice (StavePractice, its chord popup, the sprite set and the camera), the vertical stave, the song guide,
// the first-use guide and the stave quiz; the microphone hears a WAV that the test writes
public class StavePracticeTests : MicTest
{
    static void Click(string path) { Assert.True(UserInput.Click(GameObject.Find(path)), path); EngineLoop.Step(); }
    static Text TextAt(string path) { return GameObject.Find(path).GetComponent<Text>(); }
    static bool Shown(string path) { return GameObject.Find(path) != null && GameObject.Find(path).activeInHierarchy; }
    GuitarServer.Request Sent(string path) { return server.Requests.LastOrDefault(r => r.Path == path); }

    // frames at the phone's pace: the stave's clock and the microphone's (real time) go together
    static bool RunPaced(Func<bool> condition, float seconds = 10f)
    {
        var clock = Stopwatch.StartNew();
        for (int frame = 1; clock.Elapsed.TotalSeconds < seconds; frame++)
        {
            if (condition()) return true;
            EngineLoop.Step();
            int ahead = (int)(frame * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        return condition();
    }

    // a short song at 240 a minute (a quarter: 0.25 s): E4, a rest, C4, A3 and a closing rest, on the guitar's first three strings
    const string Song = "ralvebex 1\ntitle 短歌\ntempo 240\ntrack Guitar\ninstrument 25\nstrings 6\n"
        + "measure 2/4\nbeat 4 1:0\nbeat 4\nmeasure 2/4\nbeat 4 2:1\nbeat 4 3:2\nmeasure 2/4\nbeat 2\n";

    // the microphone when play is tapped at 0.5 s of its time (a bar of countdown and the head bar at 240 a minute: the song's
    // first beat at 1.5 s): each note sounds from 100 to 230 ms into its beat, at the note's frequency times the factor (0: silence)
    void HearSong(double factor)
    {
        var notes = new[] { (at: 2.0, fre: 329.63), (at: 2.5, fre: 261.63), (at: 2.75, fre: 220.0) };
        Mic(4f, t => notes.Where(n => t >= n.at + 0.1 && t < n.at + 0.23).Select(n => Math.Sin(2 * Math.PI * n.fre * factor * t)).FirstOrDefault());
    }

    // the practice screen as the loader leaves it for a downloaded song (LoadResourceScene: StavePracticeData, the scoreId)
    void OpenSong(string ralvebex = Song)
    {
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        string path = Path.Combine(dataPath, "song.ralvebex");
        Directory.CreateDirectory(dataPath);
        File.WriteAllText(path, ralvebex);
        StavePracticeData data = StavePracticeData.Instance;
        data.scoreId = "1001";
        data.scoreName = "短歌";
        data.ralvebex_url = path;
        data.mp3_url1 = data.mp3_url2 = data.video_url = "";
        data.jsonNode = JSON.Parse("{\"_id\":\"1001\",\"type\":0,\"diff\":1,\"parts\":1,\"song\":{\"tempo\":240}}");
        Router();
        UnitySingleton<AISceneManager>.Instance.Open("StavePractice", "scoreId=1001");
        Assert.True(RunUntil(() => Active() == "StavePractice" && TextAt("StavePractice/controlContentNode/topContentNode/titleText").text == "短歌"));
    }

    // P1: the practice list's homework (the route class/practice through the loader): scored, sent to the practice, ranked
    [Fact]
    public void P1_AHomeworkPracticeIsPlayedScoredAndSentToItsPractice()
    {
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Router().Open("unity://class/practiceList?courseId=43");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<PracticeCellItem>().Length == 2));
        Assert.True(UserInput.Click(Object.FindObjectsOfType<PracticeCellItem>().OrderBy(c => c.name).First().gameObject));
        Assert.True(RunUntil(() => Active() == "StavePractice" && Object.FindObjectOfType<StavePractice>() != null, 15));
        EngineLoop.Step();
        Assert.Equal("小幸运", TextAt("StavePractice/controlContentNode/topContentNode/titleText").text);
        Assert.True(Shown("StavePractice/vipVideoNode")); // the teacher's video is for VIP students
        Assert.False(Shown("StavePractice/controlContentNode/settingContentNode/modeSettingPanel/gameButton"));
        Assert.True(Shown("StavePractice/scoreContentNode")); // the score mode first

        Click("StavePractice/playButton"); // nothing played: every beat wrong
        Assert.Equal("bit_stave_pause", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
        Assert.False(Shown("StavePractice/controlContentNode"));
        Assert.True(RunUntil(() => Object.FindObjectOfType<ResultPanle>() != null, 15));
        Assert.Equal("6", Object.FindObjectOfType<ResultPanle>().rankTxt.text); // below the practice's five other scores
        Assert.Equal("score=0&score_level=F&lesson_id=46", Sent("/v3/students/play_score/4601").Query);
        Assert.Equal("0", TextAt("StavePractice/scoreContentNode/scoreText").text);
        Assert.Equal("bit_stave_play", GameObject.Find("StavePractice/playButton").GetComponent<Image>().sprite.name);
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
        Assert.True(RunPaced(() => AudioProcess.AudioProcess.getTimeStamp() >= 500));
        Click("StavePractice/playButton");
        Assert.True(RunPaced(() => Object.FindObjectOfType<ResultPanle>() != null));
        Assert.Equal(score.ToString(), TextAt("StavePractice/scoreContentNode/scoreText").text);
        Assert.Equal(rank, Object.FindObjectOfType<ResultPanle>().rankTxt.text);
        var sent = System.Web.HttpUtility.ParseQueryString(Sent("/v2/score/playresult").Body);
        Assert.Equal(new[] { score.ToString(), level, state, "1001" }, new[] { sent["score"], sent["level"], sent["state"], sent["mid"] });
        Assert.Equal(3, Singleton<PlayData>.Instance.play_beats_status_arr.Count); // three notes judged, the rests not
    }
}
