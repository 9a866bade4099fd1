using System.Collections.Generic;
using System.Linq;
using RALVEBEXParse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UtilExtend;
using Xunit;

// the stave that CCStaveLayer builds from a parsed score through the CC* nodes (placeholder sprites): measures,
// beats, chords and lyrics that move left with the play time; a tapped beat raises set-index, a tapped chord the chord event
public class StaveTests : AppTest
{
    // as the stave practice screen sets it up, on the screen's stave node
    static CCStaveLayer OpenStave()
    {
        // An EventSystem is created before the layer so that the tap test's UI clicks on stave
        // nodes have something to dispatch them.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject parent = new GameObject("staveContentNode");
        CCStaveLayer layer = CCStaveLayer.Create();
        layer.gameObject.SetActive(true);
        layer.gameObject.setParent(parent);
        layer.initData("demo.ralvebex", Application.streamingAssetsPath + "/ralvebex/demo.ralvebex", ScreenResolution.DefaultRenderInfor);
        layer.setGameMode(GameMode.GameMode_Practice);
        layer.setStaveShowStyle(StaveShowStyle.BottomHalfScreen);
        return layer;
    }

    static List<GameObject> Children(GameObject node, string prefix)
    {
        // This matches on a name prefix, so "ccNode-" also catches the "ccNode-b-" beats. The
        // measure count below subtracts the beats for that reason.
        return Enumerable.Range(0, node.transform.childCount).Select(i => node.transform.GetChild(i).gameObject).Where(g => g.name.StartsWith(prefix)).ToList();
    }

    static GameObject Child(GameObject node, string name)
    {
        // An exact name match after the prefix filter keeps "ccNode-3" apart from any longer name
        // that starts with it. It gives null when there is no such child, which the rest check
        // relies on.
        return Children(node, name).FirstOrDefault(g => g.name == name);
    }

    static string TextOf(GameObject node, string child)
    {
        // A missing child throws here instead of failing an assertion.
        return Child(node, child).GetComponent<Text>().text;
    }

    [Fact]
    public void StaveIsBuiltFromTheScoreAndMovesWithThePlayTime()
    {
        // The cursor sits a quarter of the width in, so the width is set before the stave is
        // built: 1280 / 4 = 320.
        ScreenResolution.width = 1280;
        CCStaveLayer layer = OpenStave();
        TrackRender guitar = layer.musicScoreRender.trackRenderArr[0];
        Assert.Equal(5, layer.getMeasureCount());

        // one node a measure and a beat, at its place on the stave after the cursor (a quarter of the view)
        List<GameObject> beats = Children(layer.contentNode, "ccNode-b-");
        Assert.Equal(20, beats.Count);
        // For example, 25 "ccNode-" children less 20 beats leaves 5 measures.
        Assert.Equal(5, Children(layer.contentNode, "ccNode-").Count - beats.Count);
        Assert.Equal(6, layer.stringContentNode.transform.childCount);
        float cursor = 1280 / 4f;
        // A beat's x is its offset width plus the cursor, so a width of 100 gives 420, checked to
        // two decimals.
        Assert.Equal(guitar.beatRenderArr[11].beatOffsetWidth + cursor, beats[11].getPosition().x, 2);
        Assert.Equal(guitar.measureRenderArr[3].measureOffsetWidth + cursor, Child(layer.contentNode, "ccNode-3").getPosition().x, 2);
        // a note off the chord shows its fret, a chord tone the chord mark, a rest its sign
        Assert.NotNull(Child(beats[10], "noteNumNode-0"));
        Assert.NotNull(Child(beats[5], "deadNode"));
        Assert.Null(Child(beats[16], "backNode"));
        Assert.Equal(Singleton<CCStaveSpriteSet>.Instance.pauseQuarterSprite, Child(beats[16], "spriteNode").getSprite());

        // the chord diagrams over their beats and the lyrics under theirs
        List<GameObject> chords = Children(layer.chordNode, "ccNode-");
        Assert.Equal(new[] { "C", "Am", "F", "G" }, chords.Select(c => TextOf(c, "chordNameNode")));
        Assert.Equal(guitar.chordRenderArr[2].chordOffsetWidth + cursor, chords[2].getPosition().x, 2);
        Assert.Equal("一闪一闪亮晶晶满天都小星星", string.Concat(Children(layer.lyricsNode, "ccNode-").Select(l => TextOf(l, "lyricsNode"))));

        // playing moves the stave left by the width that the time has covered
        layer.Play(false);
        Assert.True(RunUntil(() => layer.curPlayTime >= 3f));
        layer.Pause();
        // Last finds the playing beat only while beatRenderArr is in time order.
        BeatRender beat = guitar.beatRenderArr.Last(b => b.beatOffsetTime <= layer.curPlayTime);
        // Covered width is the beat's offset width plus the elapsed share of that beat. For a beat
        // at 2.9, 0.5 long and 40 wide, offset 300, at time 3.0: 300 + 0.1 / 0.5 × 40 = 308.
        float covered = beat.beatOffsetWidth + (layer.curPlayTime - beat.beatOffsetTime) / beat.beatTime * beat.beatWidth;
        Assert.Equal(-covered, layer.contentNode.getPosition().x, 1);
        // The lyrics scroll by the same width as the beats, so they stay under them.
        Assert.Equal(-covered, layer.lyricsNode.getPosition().x, 1);

        // the ukulele track: four strings, its own beats, the lyrics under its beats that start with them
        layer.ChangeTrack(1);
        Assert.Equal(4, layer.stringContentNode.transform.childCount);
        Assert.Equal(18, Children(layer.contentNode, "ccNode-b-").Count);
        Assert.Equal(12, Children(layer.lyricsNode, "ccNode-").Count);
        // A track change rebuilds the stave from its start, so the scroll is back at zero.
        Assert.Equal(0f, layer.contentNode.getPosition().x);
    }

    // with beat selection on, a tapped beat moves the play time there and raises set-index; a tapped chord raises the chord event
    [Fact]
    public void TappedBeatAndChordRaiseTheirEvents()
    {
        CCStaveLayer layer = OpenStave();
        var indexes = new List<(int index, int beatIndex)>();
        var chords = new List<ChordNodeInfor>();
        layer.registerSetIndexCallback((res, index, beatIndex) => indexes.Add((index, beatIndex)));
        layer.onChordClickEvent = infor => chords.Add(infor);

        GameObject beat = Child(layer.contentNode, "ccNode-b-12");
        Assert.True(UserInput.Click(beat));
        Assert.Empty(indexes); // beat selection is off
        layer.enableSelectBeat = true;
        Assert.True(UserInput.Click(beat));
        // The callback's second value is the tapped beat's index, 12, the same as in its node
        // name.
        Assert.Equal((3, 12), indexes.Single());
        Assert.Equal(layer.getBeatIndexOffsetTime(12), layer.curPlayTime);
        // A tapped lyric raises set-index too, here with (1, 4).
        Assert.True(UserInput.Click(layer.lyricsNode.transform.GetChild(0).gameObject));
        Assert.Equal((1, 4), indexes.Last());

        // Child 2 is F, in the C, Am, F, G order checked in the first test.
        GameObject chordF = layer.chordNode.transform.GetChild(2).gameObject;
        // The tap goes to the chordClickBg child, not to the chord node itself.
        Assert.True(UserInput.Click(Child(chordF, "chordClickBg")));
        ChordNodeInfor f = chords.Single();
        Assert.Equal("F", f.name);
        Assert.Equal(new[] { 1, 1, 2, 3, 3, 1 }, f.fretArr);
        Assert.Equal(new[] { 1, 1, 2, 3, 4, 1 }, f.fingerArr);
    }
}
