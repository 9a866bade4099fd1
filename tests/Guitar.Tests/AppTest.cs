using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine with its own persistent data folder, as a freshly installed app,
// with the app's requests going to the server stand-in on this machine, started from its data files.
public abstract class AppTest : IDisposable
{
    /// <summary>
    /// One server is shared by every test, which is why parallel runs are turned off for the
    /// assembly.
    /// </summary>
    protected static readonly GuitarServer server = StartServer();
    /// <summary>
    /// A new folder per test instance, so PlayerPrefs and files never carry over between tests.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "guitar-tests", Guid.NewGuid().ToString("N"));

    static GuitarServer StartServer()
    {
        GuitarServer s = GuitarServer.Start(0);
        // The app finds the server through this variable, so it must be set before any scene asks
        // for data.
        Environment.SetEnvironmentVariable("GUITAR_SERVER", s.Url);
        return s;
    }

    static AppTest() { } // the server starts before the first test, not at the first use of the field
    protected AppTest()
    {
        server.Reset(); // the server's answers come from its data files again
        Restart();
    }

    // the app started afresh on the same phone: a new engine and app over the same persistent data
    protected void Restart()
    {
        // The same dataPath is reused, so a restart keeps what the app saved, as a phone would.
        EngineLoop.Reset(dataPath);
        // Each Singleton<T> closed over a class of the app's assembly has its static Instance
        // cleared through reflection. Abstract classes, open generic classes and classes without a
        // parameterless constructor are skipped.
        foreach (Type t in typeof(Singleton<>).Assembly.GetTypes()) // a fresh app: no singleton left from another test
            if (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                typeof(Singleton<>).MakeGenericType(t).GetProperty("Instance").SetValue(null, null);
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
    protected static void Click(Component c, string path) { Click(c.transform.Find(path).gameObject); } // a tap on the object at that path

    // a course card off centre (scale below 0.9) is tapped to scroll it to the centre first; a tap on the centred card opens it
    protected static void Open(CourseItem card)
    {
        if (card.transform.localScale.x < 0.9f)
        {
            Click(card.clickBtn.gameObject);
            Xunit.Assert.True(RunUntil(() => card.transform.localScale.x >= 0.9f));
        }
        Click(card.clickBtn.gameObject);
    }
    protected static string Active() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    // the router of the app, as the phone's native app starts it, to open scenes by their routes
    protected static UnityURLRouter Router()
    {
        // The Default scene is loaded and stepped once, then the scene manager is initialised
        // before the router exists.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Default");
        EngineLoop.Step();
        UnitySingleton<AISceneManager>.Instance.Init();
        return new GameObject("UnityURLRouter").AddComponent<UnityURLRouter>();
    }
    protected static string Toast => Find<TipsPanle>()?.tipsTxt.text; // the toast on the screen
    /// <summary>
    /// A failed tap reports the object's name. One frame follows, so the tap's effect is on screen
    /// for the next check.
    /// </summary>
    protected static void Click(UnityEngine.GameObject go) { Xunit.Assert.True(UnityEngine.EventSystems.UserInput.Click(go), go.name); EngineLoop.Step(); }

    // runs frames until the condition holds or the (real) time is up; true when it held
    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        // Real time, not engine time: the server's answers arrive on their own threads. Sleep(1)
        // gives them room between frames.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (condition()) return true;
            EngineLoop.Step();
            System.Threading.Thread.Sleep(1);
        }
        // One last check after the time is up, so a condition met during the final frame still
        // counts.
        return condition();
    }

    public virtual void Dispose()
    {
        RunUntil(() => false, 0.3f); // the answers still on their way reach this test's screen, not the next one's
        // Restored in case a test pointed the app elsewhere.
        Environment.SetEnvironmentVariable("GUITAR_SERVER", server.Url);
        EngineLoop.Reset();
        // A file still held open leaves the folder behind rather than failing the test.
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
