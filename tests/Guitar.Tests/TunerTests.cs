/*
 * Drives the guitar, ukulele and kalimba tuners end to end. Each test first writes a microphone
 * tone, then opens a tuner scene and polls its UI until the heard string, key or offset shows. The
 * helpers find the tuner's objects by scene path. Logging in through UserHelper decides whether a
 * changed tuning or kalimba size is taken, or whether a login panel opens and the old choice
 * stays.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the tuners hear the microphone (a WAV that the test writes) through the audio engine
public class TunerTests : MicTest
{
    /// <summary>
    /// An eight-second pure sine at fre; a fre of 0 gives sin(0) throughout, which is silence.
    /// </summary>
    void Mic(float fre) { Mic(8f, t => Math.Sin(2 * Math.PI * fre * t)); }

    static GameObject At(string path) { return GameObject.Find(path); }
    static StringButton String(int n) { return At("TunerLand/TunerH/instrumentModel/StringName" + n).GetComponent<StringButton>(); }
    static bool Shown(string path) { return At(path) != null && At(path).activeInHierarchy; }
    /// <summary>
    /// Both are needed: the match flag is shared by all strings, so only string n's own selection
    /// says which string matched.
    /// </summary>
    static bool InTune(int n) { return Shown("TunerLand/TunerH/match_flag") && String(n).getIsSelected(); }
    static RectTransform Cursor => (RectTransform)At("TunerLand/TunerH/cursor").transform;

    // the tuner opened by its route, as the home screen's tuner button opens it
    static void OpenTuner(string instrument)
    {
        // Default is loaded and stepped once so the scene manager can be initialised and a router
        // made before the route is opened.
        SceneManager.LoadScene("Default");
        EngineLoop.Step();
        UnitySingleton<AISceneManager>.Instance.Init();
        new GameObject("UnityURLRouter").AddComponent<UnityURLRouter>();
        UnityURLRouter.CurrentRouter().Open("unity://tool/tuner?instrument_type=" + instrument + "&alone=true");
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "TunerLand"));
    }

    [Fact]
    public void TheTunerFromTheHomeScreenTunesTheAStringHeardAndGoesBack()
    {
        // 110 Hz is A2, the guitar's fifth string in standard tuning.
        Mic(110);
        SceneManager.LoadScene("AppLaunchScene");
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainUIScene", 20));
        Click(Object.FindObjectOfType<TabbarNode>().tunerButtonObj);
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "TunerLand"));
        Assert.Equal("吉他调音器", At("TunerLand/LeftArea/TitleText").GetComponent<Text>().text);

        Assert.True(RunUntil(() => InTune(5)));
        Assert.True(String(5).isCheck);
        Assert.False(String(6).getIsSelected() || String(4).getIsSelected());

        Click(At("TunerLand/Back"));
        // Checked right after the click, so going back takes effect within the click's own step,
        // with TunerLand no longer loaded.
        Assert.Equal("MainUIScene", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("TunerLand").isLoaded);
        Assert.Empty(EngineLoop.Errors);
    }

    // flat: the cursor goes left with the Hz below it; sharp: right; silence: nothing moves
    [Theory]
    [InlineData(105f, -1)]
    [InlineData(115f, 1)]
    [InlineData(0f, 0)]
    public void TheCursorShowsHowFarTheStringIsFromItsNote(float fre, int side)
    {
        Mic(fre);
        OpenTuner("guitar");
        if (side == 0)
        {
            // Runs the full 1.5 s whatever happens and ignores the result, so the tuner has time
            // to react to the silence.
            RunUntil(() => false, 1.5f);
            Assert.Equal(0f, Cursor.anchoredPosition.x);
            Assert.False(Shown("TunerLand/TunerH/offsetObj") || Shown("TunerLand/TunerH/match_flag"));
            Assert.DoesNotContain(Enumerable.Range(1, 6), n => String(n).isCheck);
            return;
        }
        // 105 and 115 Hz are 5 Hz either side of 110, so string 5 is still picked but not matched.
        Assert.True(RunUntil(() => Shown("TunerLand/TunerH/offsetObj")));
        Assert.True(String(5).isCheck);
        Assert.False(Shown("TunerLand/TunerH/match_flag"));
        Assert.Equal(side, Math.Sign(Cursor.anchoredPosition.x));
        // A flat reading shows its digit in text2, a sharp one in text0.
        string digit = At("TunerLand/TunerH/offsetObj/" + (side < 0 ? "text2" : "text0")).GetComponent<Image>().sprite.name;
        Assert.Contains(digit, new[] { "chord_4", "chord_5" }); // 5 Hz off, cut to a whole number
    }

    [Fact]
    public void TheUkuleleTunerTunesItsFourStrings()
    {
        // 440 Hz is A4, the ukulele's first string in standard tuning.
        Mic(440);
        OpenTuner("ukulele");
        Assert.Equal("尤克里里调音器", At("TunerLand/LeftArea/TitleText").GetComponent<Text>().text);
        Assert.True(RunUntil(() => InTune(1)));
        Assert.Equal(4, At("TunerLand/TunerH/instrumentModel").GetComponentsInChildren<StringButton>().Length);
    }

    // a logged-in user picks Dropped D: the low D is the sixth string in tune, not a flat E; a guest is asked to log in first
    [Fact]
    public void ANonStandardTuningTakesEffect()
    {
        // 73.42 Hz is D2, a whole tone below the standard low E of 82.41 Hz.
        Mic(73.42f);
        OpenTuner("guitar");
        Dropdown tunings = At("TunerLand/LeftArea/Dropdown").GetComponent<Dropdown>();
        Click(tunings.gameObject);
        Click(tunings.transform.Find("Dropdown List").GetChild(4).gameObject);
        // As a guest the pick is refused: the value stays 0 and a login panel opens.
        Assert.Equal(0, tunings.value);
        Assert.NotNull(Object.FindObjectOfType<LoginPanel>());

        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Click(tunings.gameObject);
        Click(tunings.transform.Find("Dropdown List").GetChild(4).gameObject);
        // Logged in, the same item is taken, so the dropdown's value follows the item's index.
        Assert.Equal(4, tunings.value);
        Assert.True(RunUntil(() => InTune(6)));
    }

    [Fact]
    public void TheKalimbaTunerShowsTheKeyHeardAndItsOffset()
    {
        Mic(444);
        SceneManager.LoadScene("KalimbaTunerScene");
        KalimbaTuner tuner = null;
        // The tuner is looked up inside the poll because a scene loaded by name appears on a later
        // frame; 444 Hz reads as A4 plus 4 Hz.
        Assert.True(RunUntil(() => (tuner = Object.FindObjectOfType<KalimbaTuner>()) != null && tuner.offsetText.text == "+4.0Hz"));
        Assert.Equal("A4", tuner.keyText.text);
        Assert.Empty(EngineLoop.Errors);
    }

    // the high E6 is a key of the 17-key kalimba only; a guest who picks 10 keys is asked to log in
    [Fact]
    public void TheKalimbaTunerHearsOnlyTheKeysOfTheChosenKalimba()
    {
        // 1318.5 Hz is E6.
        Mic(1318.5f);
        SceneManager.LoadScene("KalimbaTunerScene");
        EngineLoop.Step();
        KalimbaTuner tuner = Object.FindObjectOfType<KalimbaTuner>();
        Assert.True(RunUntil(() => tuner.keyText.text == "E6"));
        Dropdown keys = Object.FindObjectOfType<KalimbaTunerScene>().dropdown;
        Click(keys.gameObject);
        Click(keys.transform.Find("Dropdown List").GetChild(1).gameObject);
        Assert.NotNull(Object.FindObjectOfType<LoginPanel>());
        // The refused pick leaves the key shown unchanged.
        Assert.Equal("E6", tuner.keyText.text);

        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Click(keys.gameObject);
        Click(keys.transform.Find("Dropdown List").GetChild(1).gameObject);
        // Once the choice is taken the key clears at once, and it is still empty a second later,
        // so the tone matches no key of the chosen kalimba.
        Assert.Equal("", tuner.keyText.text);
        RunUntil(() => false, 1f);
        Assert.Equal("", tuner.keyText.text);
    }
}
