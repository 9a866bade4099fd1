using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// developer scenes opened by name, as the editor's Play opens them
public class DevSceneTests : AppTest
{
    // the video test's seek field: a time or a number of milliseconds within the video is kept and seeks; anything else resets it
    [Fact]
    public void VideoTestSeeksToTheTypedTimeAndResetsAWrongOne()
    {
        SceneManager.LoadScene("TestAndroid");
        Transform scene = null;
        // The assignment inside the lambda keeps the scene's transform for the later lines, and
        // the wait lasts until the button shows the label it has while the video plays.
        Assert.True(RunUntil(() => (scene = Find<TestAndroid>()?.transform) != null && scene.Find("Button/Text").GetComponent<Text>().text == "暂停")); // playing
        Assert.Equal("01:30:000", scene.Find("DurationText").GetComponent<Text>().text);
        GameObject input = scene.Find("SeekToInput").gameObject;
        Text current = scene.Find("CurrentTimeText").GetComponent<Text>();
        Click(scene.Find("Button").gameObject); // pause, so that the clock leaves the field alone

        UserInput.Type(input, "00:45:500");
        Click(scene.Find("SeekBtn").gameObject);
        Assert.Equal("00:45:500", current.text);
        UserInput.Type(input, "2000");
        // A bare number counts as milliseconds: 2000 ms is shown as 00:02:000, that is minutes,
        // seconds and milliseconds.
        Assert.Equal("00:02:000", input.GetComponent<InputField>().text);
        UserInput.Type(input, "abc");
        Assert.Equal("00:00:000", input.GetComponent<InputField>().text);
        UserInput.Type(input, "95:00:000"); // past the video's end
        Assert.Equal("00:00:000", input.GetComponent<InputField>().text);
    }

    // the splash pager moves a page a drag, and stays within its three pages
    [Fact]
    public void SplashPagerStaysWithinItsPages()
    {
        SceneManager.LoadScene("SpalshPanel");
        EngineLoop.Step();
        SpalshPanel panel = Find<SpalshPanel>();
        // Each drag gets 0.7 s of frames so the page can settle before the next drag starts.
        for (int i = 0; i < 3; i++) { UserInput.Drag(panel.gameObject, new Vector2(-200, 0)); EngineLoop.Run(0.7f); }
        // There are three drags but only three pages, so the third drag is held at the last page:
        // 2 × -1334 = -2668. The check is to one decimal place.
        Assert.Equal(-2668f, panel.contentNode.transform.localPosition.x, 1);
        UserInput.Drag(panel.gameObject, new Vector2(200, 0));
        EngineLoop.Run(0.7f);
        Assert.Equal(-1334f, panel.contentNode.transform.localPosition.x, 1);
    }
}
