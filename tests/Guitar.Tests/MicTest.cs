using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

// Tests whose microphone (the audio engine's stand-in) hears a WAV file that the test writes.
public abstract class MicTest : AppTest
{
    // the native environment, which the engine reads (Environment.SetEnvironmentVariable does not reach it)
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    // the microphone hears the signal (-1..1 at t seconds) for some seconds
    protected void Mic(float seconds, Func<double, double> signal)
    {
        string path = Path.Combine(dataPath, "mic.wav");
        Directory.CreateDirectory(dataPath);
        const int rate = 44100;
        int n = (int)(rate * seconds);
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // The tags are written as char arrays because Write(string) would put a length before
            // them. The RIFF size is the 36 header bytes after it plus 2 bytes per 16-bit sample.
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk holds 16 bytes: PCM, mono, then byte rate and block align for 2-byte
            // samples, at 16 bits.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            // The factor 16000 keeps a signal of -1..1 well inside a short.
            for (int i = 0; i < n; i++) w.Write((short)(16000 * signal((double)i / rate)));
        }
        setenv("GUITAR_MIC_WAV", path, 1);
    }

    // the microphone hears each chord strummed (its strings' notes under the tuning, from the first string) for 0.7 s of every second
    protected void Strums(int[] tuning, params sbyte[][] chords)
    {
        // A negative fret mutes its string, which drops out. A note m sounds at 440·2^((m−69)/12)
        // Hz, so 64 gives about 329.6 Hz.
        double[][] fres = chords.Select(frets => frets.Select((f, s) => f < 0 ? 0 : 440 * Math.Pow(2, (tuning[s] + f - 69) / 12.0)).Where(f => f > 0).ToArray()).ToArray();
        // Second t plays chord fres[(int)t]. The last 0.3 s of each second are silent so the
        // strums stand apart.
        Mic(chords.Length, t => t % 1 >= 0.7 ? 0 : 0.375 * fres[(int)t].Sum(f => Math.Sin(2 * Math.PI * f * t)) / fres[(int)t].Length);
    }

    // frames at the phone's pace, so that the game's clock and the microphone's (real time) agree
    protected static bool RunPaced(Func<bool> condition, float seconds = 10f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int frame = 1; frame * UnityEngine.EngineLoop.FrameTime < seconds; frame++)
        {
            if (condition()) return true;
            UnityEngine.EngineLoop.Step();
            // Sleeps only when the game clock is ahead of real time.
            int ahead = (int)(frame * UnityEngine.EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) System.Threading.Thread.Sleep(ahead);
        }
        return condition();
    }

    /// <summary>
    /// Unsetting the variable keeps a later test from hearing this file.
    /// </summary>
    public override void Dispose() { base.Dispose(); unsetenv("GUITAR_MIC_WAV"); }
}
