using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine with its own persistent data folder, as a freshly installed app,
// with the app's requests going to the server stand-in on this machine.
public abstract class AppTest : IDisposable
{
    protected static readonly GuitarServer server = StartServer();
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "guitar-tests", Guid.NewGuid().ToString("N"));

    static GuitarServer StartServer()
    {
        GuitarServer s = GuitarServer.Start(0);
        Environment.SetEnvironmentVariable("GUITAR_SERVER", s.Url);
        return s;
    }

    protected AppTest() { EngineLoop.Reset(dataPath); }

    // runs frames until the condition holds or the (real) time is up; true when it held
    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (condition()) return true;
            EngineLoop.Step();
            System.Threading.Thread.Sleep(1);
        }
        return condition();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
