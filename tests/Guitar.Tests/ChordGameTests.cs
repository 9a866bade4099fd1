using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UtilExtend;
using Xunit;
using Object = UnityEngine.Object;

// the 60-second chord game (ChordGameScene) and the scrolling chord row (ChordGame), which no code opens: started by name
public class ChordGameTests : MicTest
{
    // the chord that the game shows, read from its name's glyphs
    static string Chord(GameObject content)
    {
        // Joins the glyph sprite names under chordNameObj with "chord_" and "_l" removed:
        // "chord_a" and "chord_m_l" give "am".
        return string.Concat(content.transform.GetComponentsInChildren<Transform>().Where(t => t.parent.name == "chordNameObj")
            .Select(t => t.GetComponent<Image>().sprite.name.Replace("chord_", "").Replace("_l", "")));
    }

    [Fact]
    public void AChordHeardRightCountsAndTheNextOneComesUntilTheMinuteIsUp()
    {
        // A MIDI note to hertz: 440 * 2^((m - 69) / 12), so 60 gives about 261.6 Hz and 72 twice
        // that.
        double[] c = new double[] { 67, 60, 64, 72 }.Select(m => 440 * Math.Pow(2, (m - 69) / 12)).ToArray(); // the ukulele's C: G4 C4 E4 C5
        // Silent for the first second, then the four tones summed and divided by four to stay
        // within -1..1.
        Mic(7, t => t < 1 ? 0 : c.Sum(f => Math.Sin(2 * Math.PI * f * t)) / c.Length);
        SceneManager.LoadScene("ChordGameScene");
        EngineLoop.Step();
        ChordGameScene game = Object.FindObjectOfType<ChordGameScene>();
        Assert.Equal("c", Chord(game.contentObj));
        Assert.Equal("0", game.progressText.text);

        Assert.True(RunPaced(() => game.progressText.text == "1", 5)); // the C strummed
        Assert.True(RunPaced(() => Chord(game.contentObj) == "am", 2));
        RunPaced(() => false, 1.5f);
        // The microphone still plays the C, and a C never counts for the Am.
        Assert.Equal("1", game.progressText.text); // the C still heard is not the Am

        Assert.True(RunUntil(() => Object.FindObjectOfType<TipsPanle>()?.messageBoxTitleTxt.text == "时间到！", 20));
        TipsPanle dialog = Object.FindObjectOfType<TipsPanle>();
        Assert.Equal("0.0", game.timeText.text);
        Assert.Equal("你总共弹对了1个和弦，继续努力哦！", dialog.messageBoxMessafeTxt.text);
        Click(dialog.messageConfirmBtn.gameObject); // 再弹一次
        Assert.Equal("0", game.progressText.text);
        Assert.True(RunUntil(() => Chord(game.contentObj) == "c"));
        // The timer is parsed as a float. A value above 59 shows the minute began again.
        Assert.True(float.Parse(game.timeText.text) > 59); // a new minute
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheChordRowScrollsWhileTappedOn()
    {
        SceneManager.LoadScene("ChordGame");
        EngineLoop.Step();
        GameObject row = GameObject.Find("ChordGame/ContentNode");
        Assert.Equal(20, row.transform.childCount);
        float x = row.getPosition().x;
        Click(GameObject.Find("ChordGame"));
        EngineLoop.Run(1f);
        float moved = x - row.getPosition().x;
        // 240 a second, with room for the second being a few frames long.
        Assert.InRange(moved, 240, 250); // 240 a second
        Click(GameObject.Find("ChordGame"));
        EngineLoop.Run(1f);
        // Exact equality: after the second tap the row does not move at all.
        Assert.Equal(x - moved, row.getPosition().x); // stopped
    }
}
