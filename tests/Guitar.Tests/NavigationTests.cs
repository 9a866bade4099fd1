using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// unity://host?query routes open scenes additively with their parameters; back pops the scene stack
public class NavigationTests : AppTest
{
    // (the stave's sprite set, made while the tuner loads, is kept hidden by the app)
    static bool AllActive(string scene, bool active)
    {
        return SceneManager.GetSceneByName(scene).GetRootGameObjects().Where(go => go.name != "StaveSpriteSet").All(go => go.activeSelf == active);
    }

    // the home screen's tuner button opens unity://tool/tuner with the instrument; back returns to the home screen
    [Fact]
    public void TunerRouteFromHomeThenBack()
    {
        SceneManager.LoadScene("AppLaunchScene");
        Assert.True(RunUntil(() => Active() == "MainUIScene", 20));
        // This is set once the home screen is up, so the tuner opens for the ukulele.
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.ukulele;

        GameObject tunerButton = Object.FindObjectOfType<TabbarNode>().tunerButtonObj;
        Assert.True(UserInput.Click(tunerButton));
        Assert.True(RunUntil(() => Active() == "TunerLand"));
        GameObject tuner = GameObject.Find("TunerLand");
        Assert.Equal("尤克里里调音器", tuner.transform.Find("LeftArea/TitleText").GetComponent<Text>().text);
        // The home screen stays loaded under the tuner, only hidden.
        Assert.True(AllActive("MainUIScene", false));

        UnitySingleton<AISceneManager>.Instance.BackScene(); // what the tuner's Back button does
        Assert.Equal("MainUIScene", Active());
        Assert.True(AllActive("MainUIScene", true));
        Assert.False(SceneManager.GetSceneByName("TunerLand").isLoaded);
        // Unity's == reports a destroyed object as null, so the tuner went with its scene.
        Assert.True(tuner == null);
    }

    // the host picks the scene (an unknown host or a URL that is not unity:// opens none); the query reaches both parameter readers
    [Theory]
    [InlineData("unity://tool/tuner?instrument_type=guitar&redirect=class/practice", "TunerLand")]
    [InlineData("unity://tool/tuners?instrument_type=guitar&redirect=class/practice", "Default")]
    [InlineData("tool/tuner?instrument_type=guitar", "Default")]
    public void UrlHostOpensItsSceneWithTheQuery(string url, string scene)
    {
        Router();
        UnityURLRouter.CurrentRouter().Open(url);
        // The wait is not checked: for the URLs that open nothing it simply runs out.
        RunUntil(() => Active() != "Default", 0.5f);

        Assert.Equal(scene, Active());
        // Scenes open additively, so the tuner joins Default rather than replacing it.
        Assert.Equal(scene == "TunerLand" ? 2 : 1, SceneManager.sceneCount);
        if (url.StartsWith("unity://"))
            Assert.Equal("class/practice", UnityURLRouter.CurrentRouter().GetCurrentParams("redirect"));
        if (scene == "TunerLand")
            Assert.Equal("guitar", UnitySingleton<AISceneManager>.Instance.GetParams("instrument_type"));
    }

    // back at the bottom of the stack: the scene manager has nothing to go back to and stays; the router returns to the first scene
    [Fact]
    public void BackAtTheBottomOfTheStack()
    {
        Router();
        UnityURLRouter.CurrentRouter().Open("unity://tool/tuner");
        Assert.True(RunUntil(() => Active() == "TunerLand"));

        // The scene manager has no scene below TunerLand, so this changes nothing.
        UnitySingleton<AISceneManager>.Instance.BackScene();
        Assert.Equal("TunerLand", Active());
        Assert.True(AllActive("TunerLand", true));

        // The router can go back to the first scene, and it unloads the tuner.
        UnityURLRouter.CurrentRouter().BackScene();
        Assert.Equal("Default", Active());
        Assert.True(AllActive("Default", true));
        Assert.False(SceneManager.GetSceneByName("TunerLand").isLoaded);
    }
}
