// Stand-in for the common Loom helper: work on the thread pool, and hand-backs to the frame thread.
using System;
using System.Threading.Tasks;
using UnityEngine;

public static class Loom
{
    public static void QueueOnMainThread(Action action) { EngineLoop.Post(action); }

    public static void RunAsync(Action action)
    {
        Task.Run(() =>
        {
            try { action(); }
            catch (Exception e) { EngineLoop.Post(() => EngineLoop.Report(e)); }
        });
    }
}
