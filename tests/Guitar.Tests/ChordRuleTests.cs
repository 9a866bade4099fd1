using System.Collections.Generic;
using System.Linq;
using ChordLibrary;
using Xunit;

// the rules under the chord screens: the ChordLibrary replacement through the app's wrappers (ChordUtils,
// ChordFretboard, ChordClassify). Fret arrays run from the lowest string up, as ChordLibraryScene reads them; -1 = not played.
public class ChordRuleTests : AppTest
{
    /// <summary>
    /// MIDI note numbers, lowest string first (E A D G B E). Frets and fingers come back in this
    /// same string order.
    /// </summary>
    static readonly int[] Guitar = { 40, 45, 50, 55, 59, 64 };
    /// <summary>
    /// The first entry is higher than the second: this is a re-entrant tuning, so the first string
    /// is not the lowest note.
    /// </summary>
    static readonly int[] Ukulele = { 67, 60, 64, 69 };

    /// <summary>
    /// Frets and fingers hold Shape strings. As these tests read them, transform is the inversion
    /// row (0 = root in the bass) and coef counts the chord tones the voicing leaves out.
    /// </summary>
    class Voicing { public string frets, fingers; public int transform, coef; }

    /// <summary>
    /// The root is a pitch class (0 = C, 5 = F). The rule lists intervals above it, so 4, 7 is a
    /// major triad. Inversions are always switched on here; a test that wants none calls
    /// enableTransform(0) after this and before exec.
    /// </summary>
    static void Fretboard(int[] tune, int root, params int[] rule)
    {
        ChordFretboard.create();
        ChordFretboard.setTune(tune);
        ChordFretboard.setRule(root, rule);
        ChordFretboard.enableTransform(1);
    }

    static List<Voicing> Result()
    {
        // All output arrays are indexed by voicing, up to count. The names are not read here.
        int count = ChordFretboard.getChordData(ChordFretboard.getStringNum(), out int[][] frets, out int[][] fingers,
            out string[][] names, out int[] coefs, out int[] transforms);
        // The list order matches ChordFretboard's own indices, which ChordClassify returns.
        // Classes depends on that.
        return Enumerable.Range(0, count).Select(i => new Voicing
        {
            frets = Shape(frets[i]), fingers = Shape(fingers[i]), transform = transforms[i], coef = coefs[i]
        }).ToList();
    }

    static List<Voicing> All(int[] tune, int root, params int[] rule)
    {
        Fretboard(tune, root, rule);
        ChordFretboard.exec();
        return Result();
    }

    /// <summary>
    /// Frets above 9 are bracketed so two-digit frets stay apart: { -1, 10, 12, 0 } gives
    /// "x(10)(12)0".
    /// </summary>
    static string Shape(int[] arr) => string.Concat(arr.Select(f => f < 0 ? "x" : f > 9 ? "(" + f + ")" : f.ToString()));

    // the classes as ChordLibraryScene reads them: simple, middle, high, complex, each over all rows (inversions)
    static List<string>[] Classes(List<Voicing> voicings)
    {
        ChordClassify.create();
        // Classify reads the fretboard's current result. Its indices only match voicings from the
        // same latest exec, which is why the callers run All or exec just before this.
        ChordClassify.exec(ChordFretboard.chordFretboardPtr);
        int rows = ChordClassify.getClassifyData(out int[][] s, out int[] sl, out int[][] m, out int[] ml, out int[][] h, out int[] hl, out int[][] c, out int[] cl);
        // For each row (inversion), only the first len[r] entries of that row's index array count.
        // Each index is mapped to its voicing's frets.
        List<string> Take(int[][] idx, int[] len) => Enumerable.Range(0, rows).SelectMany(r => idx[r].Take(len[r])).Select(i => voicings[i].frets).ToList();
        return new[] { Take(s, sl), Take(m, ml), Take(h, hl), Take(c, cl) };
    }

    [Fact]
    public void SearchFromTheOpenPositionFindsOpenAndBarreShapesWithTheirFingers()
    {
        List<Voicing> c = All(Guitar, 0, 4, 7);
        Voicing open = Assert.Single(c, v => v.frets == "x32010");
        Assert.Equal(("x32010", 0, 0), (open.fingers, open.transform, open.coef));
        Assert.Equal(1, Assert.Single(c, v => v.frets == "032010").transform); // E in the bass: the first inversion
        Assert.Equal("x12341", Assert.Single(c, v => v.frets == "x35553").fingers); // index finger across the third fret
        Assert.Equal(3, ChordFretboard.getMusicalLength());

        // The last argument is the hand position as a fret. Each call replaces the previous result
        // with a single voicing.
        ChordFretboard.execFirst(0, 0, 0);
        Assert.Equal("x32010", Assert.Single(Result()).frets);
        ChordFretboard.execFirst(0, 0, 3);
        Assert.Equal("x35553", Assert.Single(Result()).frets);

        List<string>[] classes = Classes(All(Guitar, 0, 4, 7));
        Assert.Contains("x32010", classes[0]);
        Assert.Contains("x35553", classes[1]);
        Assert.Contains("x3x010", classes[3]); // a muted string between played ones: no strum

        List<Voicing> f = All(Guitar, 5, 4, 7);
        Assert.Equal("134211", Assert.Single(f, v => v.frets == "133211").fingers);
        Assert.Contains("133211", Classes(f)[1]);
        Assert.DoesNotContain(f, v => v.frets.StartsWith("1") && v.frets.Contains('0')); // a barre can't lie over an open string
    }

    [Fact]
    public void ToneLeftOutCountsAndRanksBelowTheFullVoicings()
    {
        List<Voicing> c7 = All(Guitar, 0, 4, 7, 10);
        Assert.Equal(1, Assert.Single(c7, v => v.frets == "x32310").coef); // C E Bb C E: no G
        Assert.Equal("x32410", Assert.Single(c7, v => v.frets == "x32310").fingers);
        List<string>[] classes = Classes(c7);
        Assert.Contains("x32310", classes[2]);
        Assert.All(classes[0].Concat(classes[1]), s => Assert.Equal(0, c7.Single(v => v.frets == s).coef));

        Fretboard(Guitar, 0, 4, 7);
        ChordFretboard.enableTransform(0);
        ChordFretboard.exec();
        Assert.All(Result(), v => Assert.Equal(0, v.transform));
        Classes(Result());
        // The return value is the number of rows: one per inversion, or only the root-position row
        // with transforms off.
        Assert.Equal(1, ChordClassify.getClassifyData(out _, out _, out _, out _, out _, out _, out _, out _)); // one row: no inversions
    }

    [Fact]
    public void AChordWithNoVoicingInTheSpanGivesNone()
    {
        Fretboard(Ukulele, 0, 4, 7, 10, 2, 5, 9); // C13: seven tones, four strings
        ChordFretboard.execFirst(0, 0, 0);
        Assert.Empty(Result());
        ChordFretboard.exec();
        List<Voicing> all = Result();
        Assert.NotEmpty(all);
        // Seven tones on four strings leave at least three out, so no voicing can have a coef
        // below 3.
        Assert.All(all, v => Assert.True(v.coef >= 3));

        Fretboard(Guitar, 0, 4, 7);
        ChordFretboard.execFirst(0, 0, 6); // no C in the bass with the hand at the sixth fret
        Assert.Empty(Result());
        Assert.Empty(Classes(Result())[0]);
    }

    [Fact]
    public void UkuleleTuningTakesTheLowestNoteAsTheBass()
    {
        List<Voicing> c = All(Ukulele, 0, 4, 7);
        Assert.Equal(4, ChordFretboard.getStringNum());
        Voicing open = Assert.Single(c, v => v.frets == "0003"); // G C E C: the re-entrant G is not the bass
        Assert.Equal((0, "0001"), (open.transform, open.fingers));
        Assert.All(c, v => Assert.DoesNotContain('x', v.frets)); // all four strings sound
        Assert.Contains(All(Ukulele, 4, 4, 7), v => v.frets == "4442" && v.transform == 0);
        Assert.Contains(All(Ukulele, 5, 4, 7), v => v.frets == "2010");
    }

    [Fact]
    public void HelpersNameInversionsCheckStrumsAndAssignFingers()
    {
        ChordUtils.calTransformNameArr("Cm7", 0, new[] { 3, 7, 10 }, out string[] names, 0);
        Assert.Equal(new[] { "Cm7", "Cm7/D#", "Cm7/G", "Cm7/A#" }, names);
        ChordUtils.calTransformNameArr("F#", 6, new[] { 4, 7 }, out names, 1);
        Assert.Equal(new[] { "F#", "F#/Bb", "F#/Db" }, names);

        Assert.Equal(1, ChordUtils.isStroke(new[] { -1, 3, 2, 0, 1, 0 }));
        Assert.Equal(0, ChordUtils.isStroke(new[] { -1, 3, -1, 0, 1, 0 }));
        Assert.Equal(0, ChordUtils.isStroke(new[] { -1, -1, -1, -1, -1, 3 }));

        // The same shape as on the next line: calFinger gives one finger per fretted string, while
        // calFinger1 lays one finger across the fret.
        Assert.Equal(new[] { -1, 0, 1, 2, 3, 0 }, ChordUtils.calFinger(new[] { -1, 0, 2, 2, 2, 0 }));
        Assert.Equal(new[] { -1, 0, 1, 1, 1, 0 }, ChordUtils.calFinger1(new[] { -1, 0, 2, 2, 2, 0 })); // the barre first
        Assert.Equal(new[] { -1, 1, 3, 4, 2, 1 }, ChordUtils.calFinger(new[] { -1, 2, 4, 4, 3, 2 })); // Bm needs the barre
        Assert.Equal(new[] { -1, 3, 2, 4, 1, 0 }, ChordUtils.calFinger(new[] { -1, 3, 2, 3, 1, 0 }));
        // Frets 1 to 6 span more than one hand can reach, and every finger comes back 0.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, ChordUtils.calFinger(new[] { 1, 6, 3, 4, 2, 5 })); // beyond one hand
    }
}
