using System;
using System.Collections.Generic;
using System.Linq;
using AlveLor;
using AudioProcess;
using UnityEngine;
using Xunit;
using Engine = AudioProcess.AudioProcess;

// the recognition that the chord, stave and game screens rest on: the engine hears the microphone (a WAV the test writes)
// and judges what the app asks for, as the app's classes ask
public class RecognitionTests : MicTest
{
    static readonly int[] C = { 2, 1, 3, 0, 4, 2, 5, 3 };               // (string from 1, fret): C4 G3 E3 C3
    static readonly int[] Few = { 2, 1, 4, 0, 5, 2 };                    // C4 D3 B2: one note of the strum
    static readonly int[] D = { 1, 2, 2, 3, 3, 2, 4, 0 };               // F#4 D4 A3 D3: none of it
    /// <summary>
    /// The callback must be static, so this is static too; each test clears it first.
    /// </summary>
    static readonly Dictionary<int, int> heard = new Dictionary<int, int>();

    [AOT.MonoPInvokeCallback(typeof(CallBackDelegate))]
    static void onBeat(int status, int beatIndex, int isExistEndPoint, int offsetTime)
    {
        // Results are keyed by beat index, so a beat judged twice keeps its last status. With SFFT
        // the status and its offset go through getNewStatus first.
        heard[beatIndex] = Singleton<ApplicationData>.Instance.sfftFlag ? Engine.getNewStatus(status, offsetTime) : status;
    }

    // the C chord strummed at 1 s and held
    void StrumC()
    {
        float[] fres = { 261.63f, 196f, 164.81f, 130.81f };
        // The first second is silent, then the chord holds until 3 s.
        Mic(3f, t => t < 1 ? 0 : fres.Sum(f => Math.Sin(2 * Math.PI * f * t)) / fres.Length);
    }

    // a beat as the games send it (GameManager.SendBeatEvent): its notes, the tuning, and with SFFT the reference and ignorable frequencies
    static void Beat(int index, ulong timeStamp, int[] soundArr)
    {
        // The tuning lists the six strings from the first, as MIDI notes.
        var e = new AudioEvent { timeStamp = timeStamp, beatIndex = index, duration = 0.5, soundArr = soundArr, _tuneArr = new byte[] { 64, 59, 55, 50, 45, 40 } };
        if (Singleton<ApplicationData>.Instance.sfftFlag)
        {
            e.sfftFlag = 1;
            e.sfft_referFreArr = AudioSFFT.convertSoundArrToFreArr(6, soundArr, 0);
            // There are no tied notes.
            e.sfft_tieFreArr = new float[0];
            e.sfft_validFreArr = AudioSFFT.validFreArr(soundArr, 6, 0, e.sfft_referFreArr, e.sfft_tieFreArr);
        }
        Engine.audioDispatch(e);
    }

    // on time 5, early 2, late 3 (all notes), some notes 1, none of its notes or nothing heard 0; with and without the SFFT reference frequencies
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BeatsAreJudgedByTheNotesHeardInTheirTime(bool sfft)
    {
        Singleton<ApplicationData>.Instance.sfftFlag = sfft;
        heard.Clear();
        StrumC();
        Engine.create(32000, 3, 0);
        Engine.audioCallBackWith<CallBackDelegate>(onBeat, 1);
        Engine.start();
        // Time stamps are in ms on the microphone's clock, where the strum starts at 1000.
        Beat(0, 300, C);   // before the strum: silence
        Beat(1, 1000, C);  // the strum
        Beat(2, 1080, C);  // the strum comes 80 ms early
        Beat(3, 700, C);   // the strum comes 300 ms late
        Beat(4, 1000, Few); // one of its notes sounds
        Beat(5, 1000, D);   // the strum sounds, but none of its notes
        // The engine is paused and freed even when the wait fails, so the next test can create its
        // own.
        try { Assert.True(RunUntil(() => heard.Count == 6)); }
        finally { Engine.pause(); Engine.free(); }
        Assert.Equal(new[] { 0, 5, 2, 3, 1, 0 }, Enumerable.Range(0, 6).Select(i => heard[i]));
    }

    // the chord callback as ChordScroll and the chord games read it: each string's strength (above 2: it sounds) and the chord's status
    [Fact]
    public void TheChordNotesSetAreHeardString()
    {
        StrumC();
        ToneData tone = null;
        float[] fres = null;
        // The callback delivers an array, and only its first entry is kept.
        ChordToneCallBackDelegate onTone = (ptr, length) => tone = Engine.convertToneDataArr(ptr, length)[0];
        Engine.create(32000, 19, 0);
        Engine.setChordCallBack(onTone);
        Engine.setChordInfor(new[] { 64, 59, 55, 50, 45, 40 }, 0, 0);
        Engine.start();
        Engine.startChordTune();
        try
        {
            fres = Engine.setChordFreArr(Engine.fretArrToDataArr(new sbyte[] { 0, 1, 0, 2, 3, -1 }, 0, -1)); // C: E4 C4 G3 E3 C3
            Assert.Equal(new[] { 329.6f, 261.6f, 196f, 164.8f, 130.8f }, fres.Select(f => (float)Math.Round(f, 1)));
            // The strum holds C4 G3 E3 C3 but no E4. So four strings rise above 2, the first stays
            // 0, and the chord is not complete.
            Assert.True(RunUntil(() => tone != null && tone.chord_statusArr.Count(s => s > 2) == 4)); // the strum lacks the high E
            Assert.Equal(0, tone.chord_status);
            Assert.Equal(0, tone.chord_statusArr[0]);
            Assert.Equal(fres, tone.chord_freArr);

            // With the first string muted, the chord asks only for the strummed notes, so it is
            // complete.
            Engine.setChordFreArr(Engine.fretArrToDataArr(new sbyte[] { -1, 1, 0, 2, 3, -1 }, 0, -1));
            Assert.True(RunUntil(() => tone.chord_status == 1 && tone.chord_freArr.Length == 4));
        }
        finally { Engine.pause(); Engine.free(); }
    }
}
