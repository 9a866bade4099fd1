using System.Collections.Generic;
using System.Linq;
using BIT;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the metronome as a lesson resource and as its own screen
public class MetronomeTests : AppTest
{
    /// <summary>
    /// The field must accept the text, and the object's name labels a failure; one step then lets
    /// the screen act on it before the next check.
    /// </summary>
    static void Type(GameObject go, string text) { Assert.True(UserInput.Type(go, text), go.name); EngineLoop.Step(); }

    // the times (s) at which the metronome's click changes to the sound of the given accent (3 strong, 2 second, 1 weak), over some seconds
    static List<float> ClicksOf(AudioSource source, int accent, float seconds)
    {
        var times = new List<float>();
        string last = null;
        // This is game time, which moves only as the loop steps frames.
        for (float end = Time.time + seconds; Time.time < end;)
        {
            EngineLoop.Step();
            string now = source.clip?.name;
            // Only the frame where the clip turns into the accent's sound counts, so a click held
            // over several frames is counted once.
            if (now != null && now.EndsWith(accent.ToString()) && now != last) times.Add(Time.time);
            last = now;
        }
        return times;
    }

    [Fact]
    public void TheLessonsMetronomeClicksItsBarsAtItsTempo()
    {
        // At 120 beats a minute a beat lasts 0.5 s, so a bar of 3 lasts 1.5 s.
        var resource = new BITResource { id = 3, type = ResourceType.ResourceType_Metronome, data = new MetronomeData { tempo = 120, numerator = 3, denominator = 4, tone = 0 } };
        var metronome = (Metronome)BITResourceObjectFactory.CreateObject(ResourceType.ResourceType_Metronome);
        GameObject parent = new GameObject("Lesson");
        metronome.Show(parent, resource, BITShowMode.BITShowMode_Player);
        EngineLoop.Step();
        Assert.Equal("3/4", metronome.tsInput.text);
        Assert.Equal(3, metronome.contentObj.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf)); // the bar's beats, the first strong
        Assert.Equal(new[] { 3, 1, 1 }, metronome.tempoRuleArr);

        metronome.BITPlay(new BITEvent { obj = new BITEvent_Play() }, 0, true);
        List<float> bars = ClicksOf(metronome.audiosource, 3, 4f); // the strong click: once a bar of 3 beats at 120 a minute
        Assert.Equal(3, bars.Count);
        // A precision of one decimal place leaves room for the frame each click lands in.
        Assert.Equal(1.5f, bars[1] - bars[0], 1);
        Assert.Equal(1.5f, bars[2] - bars[1], 1);

        metronome.BITPause(null, true);
        // Two seconds are longer than a bar, so a metronome that kept running would click strong
        // at least once.
        Assert.Empty(ClicksOf(metronome.audiosource, 3, 2f));
        Assert.Empty(EngineLoop.Errors);
    }

    // the metronome screen keeps tempo, signature, tone, flashing and beat unit for the next time; a tempo past 360 is refused
    [Fact]
    public void TheMetronomesSettingsSurviveAReload()
    {
        SceneManager.LoadScene("Metronome");
        EngineLoop.Step();
        Metronome metronome = Object.FindObjectOfType<Metronome>();
        Assert.Equal("90", metronome.tempoInput.text);
        Type(metronome.tempoInput.gameObject, "150");
        // 400 is past 360, so the field keeps 150.
        Type(metronome.tempoInput.gameObject, "400");
        Assert.Equal("150", metronome.tempoInput.text);
        Click(metronome.tsInput.gameObject);
        Click(metronome.presetTsContentObj.transform.Find("PresetText (8)").gameObject);
        Assert.Equal("6/8", metronome.tsInput.text);
        Assert.Equal(6, metronome.contentObj.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Click(metronome.toneContentObj.transform.Find("ToneItem (2)").gameObject);
        Click(metronome.mutilBlinkingObj);
        Click(metronome.qNoteObj);

        // Loading the scene again builds a new Metronome, so what follows comes from the kept
        // settings.
        SceneManager.LoadScene("Metronome");
        EngineLoop.Step();
        metronome = Object.FindObjectOfType<Metronome>();
        Assert.Equal("150", metronome.tempoInput.text);
        Assert.Equal("6/8", metronome.tsInput.text);
        Assert.Equal("Tone3", metronome.toneModeText.text);
        Assert.Equal("复合方式", metronome.blinkingModeText.text);
        Assert.Equal("每分钟四分音符数", metronome.tempoModeText.text);
        // Six beats in two groups of three, each group led by an accented beat.
        Assert.Equal(new[] { 3, 1, 1, 2, 1, 1 }, metronome.tempoRuleArr);

        Click(metronome.playObj); // a quarter note at 150 a minute: a bar of 6/8 lasts 1.2 s
        // Three seconds hold at least two bars of 1.2 s: a quarter lasts 0.4 s, an eighth 0.2 s,
        // and the bar has 6 × 0.2.
        List<float> bars = ClicksOf(metronome.audiosource, 3, 3f);
        Assert.Equal(1.2f, bars[1] - bars[0], 1);
        Assert.Empty(EngineLoop.Errors);
    }

    // the accents of a bar: strong first, second-strong at each group of two or three beats
    [Theory]
    [InlineData(2, new[] { 3, 1 })]
    [InlineData(4, new[] { 3, 1, 2, 1 })]
    [InlineData(5, new[] { 3, 1, 1, 2, 1 })]
    [InlineData(7, new[] { 3, 1, 2, 1, 2, 1, 1 })]
    [InlineData(9, new[] { 3, 1, 1, 2, 1, 1, 2, 1, 1 })]
    public void AccentsFollowTheSignature(int numerator, int[] accents)
    {
        SceneManager.LoadScene("Metronome");
        EngineLoop.Step();
        Assert.Equal(accents, Object.FindObjectOfType<Metronome>().getTempoRule(numerator));
    }
}
