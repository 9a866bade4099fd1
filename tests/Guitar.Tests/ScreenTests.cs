using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// the launch sets the landscape design screen and 60 fps; a scene's canvas matches the screen's width or height by its shape
public class ScreenTests : AppTest
{
    [Fact]
    public void LaunchSetsTheScreenAndTheCanvasMatchesIt()
    {
        // The frame rate is reset first so that the 60 asserted below can only come from the
        // launch.
        Application.targetFrameRate = -1;
        // The screen starts at 4:3, so the launch itself has to switch it to 1280×720.
        Screen.SetResolution(1024, 768, true); // a tablet
        SceneManager.LoadScene("AppLaunchScene");

        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainUIScene"));
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(new Vector2(1280, 720), new Vector2(Screen.width, Screen.height));
        Assert.False(Screen.autorotateToPortrait);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

        UnitySingleton<AISceneManager>.Instance.Open("SimulateFingerboardScene");
        Assert.True(RunUntil(() => Object.FindObjectOfType<UIAdaptive>() != null));
        UIAdaptive adaptive = Object.FindObjectOfType<UIAdaptive>();
        Assert.Equal(0f, adaptive.GetComponent<CanvasScaler>().matchWidthOrHeight); // 16:9 is narrower than 1334:750: match the width
        // The canvas matches the width, 1334. Its height is then 1334 × 720 / 1280 = 750.4.
        Assert.Equal(1334f, adaptive.GetRealScaleResolution().x, 1);
        Assert.Equal(750.4f, adaptive.GetRealScaleResolution().y, 1);
    }
}
