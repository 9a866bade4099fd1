using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the chord practice levels of the song guide (ScorePractice), which the loader opens with the server's guide
public class PracticeGameTests : MicTest
{
    // the song's chords on the guitar (MIDI notes of the strings that sound)
    static readonly int[][] C_Am_F_G = { new[] { 64, 60, 55, 52, 48 }, new[] { 64, 60, 57, 52, 45 }, new[] { 65, 60, 57, 53, 48, 41 }, new[] { 67, 59, 55, 50, 47, 43 } };
    const string Panel = "ScorePractice/practiceGamePanel/";

    static double Strum(int[] notes, double t) { return notes.Sum(m => Math.Sin(2 * Math.PI * 440 * Math.Pow(2, (m - 69) / 12.0) * t)) / notes.Length; }
    static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    /// <summary>
    /// FindObjectOfType skips inactive objects, so this is null while the panel is hidden. The
    /// tests keep a reference to see the panel hidden and shown again.
    /// </summary>
    static PracticeResultPanel Result => Object.FindObjectOfType<PracticeResultPanel>(); // the shown one

    // the song guide of 小星星 as the loader opens it; its practice button starts the first level
    static void OpenGuide()
    {
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        Router().Open("unity://loadresource?redirect=ScorePractice&scoreId=1001");
        // Waiting for the title as well as the scene makes sure the guide's data has arrived.
        Assert.True(RunUntil(() => Active() == "ScorePractice" && TextAt("ScorePractice/PracticeMenuPanel/top/title") == "小星星"));
        Click(GameObject.Find("ScorePractice/PracticeMenuPanel/right/practiceBtn"));
    }

    // the first level: each chord in turn until a round is played; the next level: as many chords as asked in 30 seconds
    [Fact]
    public void TheChordsPlayedInTurnPassTheFirstLevelAndTheTimedLevelFailsWithoutThem()
    {
        // C sounds through the count-down and the first turn, then Am, F and G for 3 s each.
        // Silence from 16 s means the timed level hears nothing.
        Mic(17, t => t < 7 ? Strum(C_Am_F_G[0], t) : t < 10 ? Strum(C_Am_F_G[1], t) : t < 13 ? Strum(C_Am_F_G[2], t) : t < 16 ? Strum(C_Am_F_G[3], t) : 0);
        OpenGuide();
        Assert.Equal("<size=70>0</size>/1", TextAt(Panel + "top/rankNumPn/Text"));
        // The count-down must show 3 within 2 s.
        Assert.True(RunPaced(() => TextAt(Panel + "cuttimepanel/cutTime") == "3", 2)); // the count-down
        Assert.True(RunPaced(() => Result != null, 20));
        PracticeResultPanel result = Result;
        Assert.Equal("<size=70>1</size>/1", TextAt(Panel + "top/rankNumPn/Text"));
        Assert.Equal("successSp", result.transform.Find("center/simpleResultImg").GetComponent<Image>().sprite.name);
        Assert.Equal("下一关", TextAt("ScorePractice/practiceResultPanel/buttom/again/Text"));
        // The keys are sorted because a dictionary's key order is not promised.
        Assert.Equal(new[] { "Am", "C", "F", "G" }, Singleton<ScorePracticeData>.Instance.chordTrueResultList.Keys.OrderBy(k => k));

        // This wait is paced too, so the microphone's clock keeps up with the game's.
        RunPaced(() => false, 1); // the result read
        Click(result.transform.Find("buttom/again").gameObject); // 下一关
        Assert.False(result.gameObject.activeSelf);
        // 00:29 shows that the 30-second timer has started.
        Assert.True(RunUntil(() => TextAt(Panel + "top/GameCutTimePn/Text") == "00:29", 10)); // 30 seconds for four chords
        Assert.True(RunUntil(() => result.gameObject.activeSelf, 20));
        Assert.Equal("failureSp", result.transform.Find("center/simpleResultImg").GetComponent<Image>().sprite.name);
        Assert.Equal("再弹一次", TextAt("ScorePractice/practiceResultPanel/buttom/again/Text"));

        Click(result.transform.Find("buttom/quit").gameObject);
        Assert.True(GameObject.Find("ScorePractice/PracticeMenuPanel").activeInHierarchy);
        Assert.Empty(EngineLoop.Errors);
    }

    // all the song's chords sounding at once: each level passes up to the last. The exceptions that the first level's code throws
    // in the recognition callbacks as the second level starts are logged while the game goes on: the first level's strip keeps
    // stepping after its result, its last step ends after the second level's start and moves that level's check on to the second
    // chord, whose cell the stand-in's narrow strip has not laid out. The third level judges each chord as it crosses the strip's
    // judge line, which the code measures in world units of 100 pixels
    [Fact]
    public void AllChordsSoundingPassEachLevel()
    {
        // Every note of the four chords sounds at once, so whichever chord is asked for is heard.
        int[] all = C_Am_F_G.SelectMany(c => c).Distinct().ToArray();
        // 75 s outlasts the three levels' waits (10 + 35 + 30 s).
        Mic(75, t => Strum(all, t));
        OpenGuide();
        Assert.True(RunPaced(() => Result != null, 10));
        Assert.Equal("successSp", Result.transform.Find("center/simpleResultImg").GetComponent<Image>().sprite.name);
        PracticeResultPanel result = Result;
        Click(result.transform.Find("buttom/again").gameObject); // 下一关
        Assert.True(RunPaced(() => result.gameObject.activeSelf, 35));
        Assert.Equal("successSp", result.transform.Find("center/simpleResultImg").GetComponent<Image>().sprite.name);

        Click(result.transform.Find("buttom/again").gameObject); // 下一关: the chords scroll by at the song's tempo
        Assert.True(RunPaced(() => result.gameObject.activeSelf, 30));
        // The third level's result uses another layout, with its title image under normalResult.
        Assert.Equal("successSp", result.transform.Find("center/normalResult/titleImg").GetComponent<Image>().sprite.name);
        string[] rows = result.GetComponentsInChildren<Text>().Where(t => t.name == "leftLb").Select(t => t.text).ToArray();
        Assert.Contains(rows, r => r == "F 和弦准确率" || r == "G 和弦准确率"); // judged past the first two (one can be lost: a judgement
        // that comes back after its chord's time counts for the next chord)
        Click(result.transform.Find("buttom/again").gameObject); // 下一关
        // The fourth level's title shows as soon as the button is clicked.
        Assert.Equal("第四关", TextAt(Panel + "cuttimepanel/title"));
    }
}
