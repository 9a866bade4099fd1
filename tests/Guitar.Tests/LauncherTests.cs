using System.Linq;
using UnityEngine;
using Xunit;

// the developer launcher (route ralvebexList) lists the scores in the streaming assets and the lessons, and opens their routes
public class LauncherTests : AppTest
{
    [Fact]
    public void LauncherListsTheScoresAndOpensAScoreInTheStavePractice()
    {
        Router().Open("unity://ralvebexList");
        GameObject content = null;
        Assert.True(RunUntil(() => Active() == "MIDITest" && (content = GameObject.Find("mainScrollView/Viewport/Content")) != null && content.transform.childCount > 0));
        string[] scores = content.transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "123.ralvebex", "demo.ralvebex", "nverqing.ralvebex", "songbie.ralvebex", "test2.ralvebex" }, scores);

        Click(content.transform.Find("test2.ralvebex").gameObject);
        Assert.True(RunUntil(() => Active() == "StavePractice"));
        Assert.Equal("test2.ralvebex", UnityURLRouter.CurrentRouter().GetCurrentParams("ralvebexName"));
    }

    // the scene's game toggle, turned on before a score is tapped, opens the score in the tab game; a route typed in the field opens
    [Fact]
    public void LauncherOpensAScoreInTheGameAndATypedRoute()
    {
        Router().Open("unity://ralvebexList");
        Assert.True(RunUntil(() => Active() == "MIDITest" && GameObject.Find("mainScrollView/Viewport/Content/songbie.ralvebex") != null));
        Click(GameObject.Find("gameToggle"));
        Click(GameObject.Find("mainScrollView/Viewport/Content/songbie.ralvebex"));
        Assert.True(RunUntil(() => Active() == "GameScene" && GameManager.Instance != null, 20));

        UnityURLRouter.CurrentRouter().Open("unity://ralvebexList");
        Assert.True(RunUntil(() => Active() == "MIDITest"));
        Assert.True(UnityEngine.EventSystems.UserInput.Type(GameObject.Find("UrlInputField"), "unity://tool/tuner"));
        Click(GameObject.Find("goButton"));
        Assert.True(RunUntil(() => Active() == "TunerLand"));
    }

    // its Stop button opens the lesson list, which lists in its own scene the lesson kept on this machine
    [Fact]
    public void LauncherOpensTheLessonList()
    {
        Router().Open("unity://ralvebexList");
        Assert.True(RunUntil(() => Active() == "MIDITest"));
        Click(GameObject.Find("Stop"));
        Assert.True(RunUntil(() => Active() == "LessonsList"));
        GameObject lesson = GameObject.Find("mainScrollView/Viewport/Content/10019");
        Assert.NotNull(lesson);
        Assert.Equal("LessonsList", lesson.scene.name);
        Assert.Equal("第10课,弹唱《生日快乐歌》", lesson.GetComponent<UnityEngine.UI.Text>().text);

        // the developer's lesson kept in the persistent data plays in the lesson player
        string dir = System.IO.Path.Combine(Application.persistentDataPath, "lessons", "10019");
        System.IO.Directory.CreateDirectory(dir);
        System.IO.File.Copy(System.IO.Path.Combine(Application.streamingAssetsPath, "mp4", "class.mp4"), System.IO.Path.Combine(dir, "lqg7YOtKs83FGEM-K_eBMLxHeF8G.mp4"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "main.json"), "{\"resources\": [{\"id\": 1, \"type\": 11, \"data\": {\"tips_text\": \"生日快乐\", \"tips_color\": \"#FFFFFF\", \"tips_bg_color\": \"#00000080\", \"tips_width\": 400, \"tips_hight\": 80, \"tips_size\": 32, \"tips_posx\": 0.5, \"tips_posy\": 0.2}}], \"events\": [{\"time\": 200, \"type\": 0, \"resourceId\": 1}]}");
        Click(lesson);
        Assert.True(RunUntil(() => Active() == "BITPlayer"));
        Assert.True(RunUntil(() => Object.FindObjectOfType<TipsText>()?.textObj.GetComponent<UnityEngine.UI.Text>().text == "生日快乐"));
    }
}
