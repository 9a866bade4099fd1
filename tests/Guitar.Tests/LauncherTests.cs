using System.Linq;
using UnityEngine;
using Xunit;

// T1: the developer launcher (route ralvebexList) lists the scores in the streaming assets and the lessons, and opens their routes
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
    }
}
