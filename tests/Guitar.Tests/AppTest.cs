using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine with its own persistent data folder, as a freshly installed app.
public abstract class AppTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "guitar-tests", Guid.NewGuid().ToString("N"));

    protected AppTest() { EngineLoop.Reset(dataPath); }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
