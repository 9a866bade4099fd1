using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BIT;
using RALVEBEXParse;
using UnityEngine;
using Xunit;

// a .ralvebex score (the stand-in text form, README) parsed by the native library into tracks, measures, beats,
// notes, chords and lyrics with their layout; BITParse slices and caches it for the lesson's stave resources
public class ScoreTests : AppTest
{
    /// <summary>
    /// The lesson folder, the copied score and the lesson data's id all use this one id.
    /// </summary>
    const string Lesson = "7";

    // the lesson's score downloaded into its folder, and the lesson's .bit resources naming it whole and in part
    static Dictionary<int, BITResource> LoadLesson(string scoreFile, string name = "xiaoxingxing.ralvebex")
    {
        // The lesson id is set before the folder is created, and the score is copied into the
        // folder under the name the resources point at.
        Singleton<LessonData>.Instance.lessonId = Lesson;
        Util.CreateLessonPath(Lesson);
        // A null file copies nothing, so the name is missing from the lesson folder. The copy
        // overwrites any earlier file of the same name.
        if (scoreFile != null) File.Copy(scoreFile, Util.lessonPath(Lesson) + name, true);
        string url = "http://files.example/ralvebex/" + name;
        // Resource 1 spans indexes 0 to 0, which the keys below use for the whole score. Resource
        // 2 spans measures 2 to 3.
        string json = "{\"events\":[],\"resources\":["
            + "{\"id\":1,\"type\":6,\"name\":\"score\",\"data\":{\"ralvebexName\":\"" + url + "\",\"startIndex\":0,\"endIndex\":0}},"
            + "{\"id\":2,\"type\":6,\"name\":\"part\",\"data\":{\"ralvebexName\":\"" + url + "\",\"startIndex\":2,\"endIndex\":3}}]}";
        Dictionary<int, BITResource> resources;
        BITParse.BITParse.ParseEvents(json, out resources);
        return resources;
    }

    static string Demo { get { return Application.streamingAssetsPath + "/ralvebex/demo.ralvebex"; } }

    [Fact]
    public void LessonScoreIsParsedWithItsLayoutSlicedAndCached()
    {
        LoadLesson(Demo);
        // A key is built from the file name and the slice's indexes, exactly as the resources give
        // them.
        string whole = BITParse.BITParse.getMusicScoreRenderKeyname("xiaoxingxing.ralvebex", 0, 0);
        string part = BITParse.BITParse.getMusicScoreRenderKeyname("xiaoxingxing.ralvebex", 2, 3);
        Assert.True(BITParse.BITParse.hasMusicScoreRender(whole) && BITParse.BITParse.hasMusicScoreRender(part));
        Assert.NotEqual(IntPtr.Zero, BITParse.BITParse.getMusicScoreRenderPtr(whole));

        // 4 measures at 90 a minute after one head measure of rests: 5 measures of 4 quarters, 2.67 s each
        MusicScoreRender ms = BITParse.BITParse.getMusicScoreRender(whole);
        Assert.Equal("小星星", ms.title);
        Assert.Equal(2, ms.trackNum);
        Assert.Equal(5, ms.measureRenderLength);
        // A quarter at 90 a minute lasts 60 / 90 = 0.667 s, so a measure of 4 quarters lasts 2.667
        // s, and 5 measures last 13.333 s.
        Assert.Equal(13.333f, ms.totalTime, 2);
        // The head time is the one measure of rests: 2.667 s.
        Assert.Equal(2.667f, BITParse.BITParse.getMusicScoreSlicedHeadTime(whole), 2);
        Assert.Equal(0, ms.lyricsTrackIndex);

        TrackRender guitar = ms.trackRenderArr[0], ukulele = ms.trackRenderArr[1];
        Assert.Equal(new byte[] { 64, 59, 55, 50, 45, 40 }, guitar.tuneArr);
        Assert.Equal(4, ukulele.stringNum);
        Assert.Equal(106, ukulele.instrument);
        // These measure lengths add up to 4 + 4 + 3 + 6 + 3 = 20 beats, the count checked on the
        // next line.
        Assert.Equal(new[] { 4, 4, 3, 6, 3 }, guitar.measureRenderArr.Select(m => m.length));
        Assert.Equal(20, guitar.beatRenderLength);
        // The first four beats are the head measure's rests.
        Assert.All(guitar.beatRenderArr.Take(4), b => Assert.Equal(1, b.isEmpty));

        // the beat's notes as string and fret, its time from the tempo and its width from the caller's baseNoteWidth
        float quarter = BITParse.BITParse.renderInfor.baseNoteWidth;
        BeatRender first = guitar.beatRenderArr[4], eighth = guitar.beatRenderArr[11], chordBeat = guitar.beatRenderArr[19];
        Assert.Equal(new[] { 5, 3 }, first.soundArr);
        // The first played beat starts after the head measure: 2.667 s and 4 quarters' width in.
        Assert.Equal(2.667f, first.beatOffsetTime, 2);
        // Its beat time is one quarter at 90 a minute: 0.667 s.
        Assert.Equal(0.667f, first.beatTime, 2);
        Assert.Equal(4 * quarter, first.beatOffsetWidth, 2);
        Assert.Equal(8, eighth.duration);
        // Duration 8 is an eighth, so its width is half a quarter's.
        Assert.Equal(quarter / 2, eighth.beatWidth, 2);
        Assert.Equal(new[] { 2, 1, 2, 1 }, guitar.measureRenderArr[3].parseInfor.groupArr); // two beamed eighths, a quarter, two eighths, a rest
        Assert.Equal(1, guitar.beatRenderArr[16].isEmpty);
        // There are six string and fret pairs, one for each of the guitar's strings.
        Assert.Equal(new[] { 1, 3, 2, 0, 3, 0, 4, 0, 5, 2, 6, 3 }, chordBeat.soundArr);
        Assert.Equal(32, chordBeat.downStroke);
        Assert.Single(guitar.beatRenderArr[9].noteRenderArr);
        Assert.Equal(1, guitar.beatRenderArr[13].noteRenderArr[0].isHammerOnOrPullOff);

        // chords over their beats with the frets of string 1 first; lyrics under the beats of both tracks that start with them
        Assert.Equal(new[] { "C", "Am", "F", "G" }, guitar.chordRenderArr.Select(c => c.markName));
        Assert.Equal(new sbyte[] { 3, 0, 0, 0, 2, 3 }, guitar.chordRenderArr[3].fretArr);
        Assert.Equal(17, guitar.chordRenderArr[3].beatRenderIndex);
        Assert.Equal("一闪一闪亮晶晶满天都小星星", string.Concat(guitar.lyricsRenderArr.Select(l => l.data)));
        Assert.Equal("一闪一闪亮晶晶满都小星星", string.Concat(ukulele.lyricsRenderArr.Select(l => l.data)));
        // A lyric is placed at the same width offset as the beat it starts with.
        Assert.Equal(guitar.beatRenderArr[guitar.lyricsRenderArr[4].beatRenderIndex].beatOffsetWidth, guitar.lyricsRenderArr[4].lyricsOffsetWidth);

        // the part (measures 2 and 3 of the file) follows the head measure; its offset is where it starts in the whole
        MusicScoreRender sliced = BITParse.BITParse.getMusicScoreRender(part);
        TrackRender slicedGuitar = sliced.trackRenderArr[0];
        Assert.Equal(3, sliced.measureRenderLength);
        // The sliced part has the head measure's 4 beats, then file measure 2 with 3 beats and
        // file measure 3 with 6.
        Assert.Equal(4 + 3 + 6, slicedGuitar.beatRenderLength);
        // The part has 3 measures of 2.667 s each, so it lasts 8 s.
        Assert.Equal(8f, sliced.totalTime, 2);
        // The part starts after the head measure and file measure 1 of the whole score: 2 × 2.667
        // = 5.333 s.
        Assert.Equal(5.333f, BITParse.BITParse.getMusicScoreSlicedOffsetTime(part), 2);
        Assert.Equal(2.667f, BITParse.BITParse.getMusicScoreSlicedHeadTime(part), 2);
        Assert.Equal(new[] { 3, 2 }, slicedGuitar.beatRenderArr[4].soundArr);
        // In the part, the first played beat again follows its own head measure.
        Assert.Equal(2.667f, slicedGuitar.beatRenderArr[4].beatOffsetTime, 2);
        Assert.Equal(new[] { "Am", "F" }, slicedGuitar.chordRenderArr.Select(c => c.markName));
        BITParse.BITParse.freeAllRalvebex();
    }

    // a score that the lesson lacks is looked up in the app's own files, then the demo score stands in;
    // a file that is not a score parses to an empty render and no native score
    [Fact]
    public void MissingScoreFallsBackToTheDemoAndMalformedOneParsesToNothing()
    {
        // With no file, the lookup has to go past the lesson folder.
        LoadLesson(null, "missing.ralvebex");
        string key = BITParse.BITParse.getMusicScoreRenderKeyname("missing.ralvebex", 0, 0);
        Assert.Equal("小星星", BITParse.BITParse.getMusicScoreRender(key).title);
        Assert.Equal(Demo, UtilTools.findRalvebexPath("missing.ralvebex"));

        string broken = Path.Combine(dataPath, "broken.ralvebex");
        // None of the three texts may yield tracks or a native score.
        foreach (string text in new[] { "<html>404</html>", "ralvebex 1\ntrack Guitar\nmeasure 4/4\nbeat 4 7:0\n", "ralvebex 1\ntempo 90\n" })
        {
            // The same file name is rewritten on each pass, and LoadLesson copies it over the
            // previous one.
            File.WriteAllText(broken, text);
            LoadLesson(broken, "broken.ralvebex");
            key = BITParse.BITParse.getMusicScoreRenderKeyname("broken.ralvebex", 0, 0);
            Assert.Null(BITParse.BITParse.getMusicScoreRender(key).trackRenderArr);
            Assert.Equal(IntPtr.Zero, BITParse.BITParse.getMusicScoreRenderPtr(key));
        }
    }
}
