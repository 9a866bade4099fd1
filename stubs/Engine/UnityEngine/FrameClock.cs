// Stand-in helper (not Unity API): lets engine objects that advance with time (audio, particles) tick once a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class FrameClock
    {
        static readonly List<System.Func<bool>> ticks = new List<System.Func<bool>>();

        // tick runs once a frame, after Update, until it returns false. Re-subscribes each time, since EngineLoop.Reset clears the event.
        public static void Add(System.Func<bool> tick)
        {
            if (!ticks.Contains(tick)) ticks.Add(tick);
            EngineLoop.Frame -= Run;
            EngineLoop.Frame += Run;
        }

        static void Run()
        {
            for (int i = ticks.Count - 1; i >= 0; i--)
            {
                if (i >= ticks.Count) continue;
                System.Func<bool> tick = ticks[i];
                if (!tick()) ticks.Remove(tick);
            }
        }
    }
}
