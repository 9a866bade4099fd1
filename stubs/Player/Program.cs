// The stand-in for the Unity player (the program's start): loads AppLaunchScene, runs frames and takes the user's touches as typed commands.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // the app's server: the stand-in on this machine unless GUITAR_SERVER names one
        GuitarServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GUITAR_SERVER")))
        {
            server = GuitarServer.Start();
            Environment.SetEnvironmentVariable("GUITAR_SERVER", server.Url);
        }
        AppDomain.CurrentDomain.FirstChanceException += (sender, e) => { if (FromApp(e.Exception)) Print(e.Exception); };
        string start = args.Length > 0 ? args[0] : "AppLaunchScene";
        // a route is what the phone's native app opens in the running app (UnityURLRouter), once the start has reached the home screen
        route = start.StartsWith("unity://") ? start : null;
        SceneManager.LoadScene(route != null ? "AppLaunchScene" : start);
        Step();
        string line;
        while ((line = Console.ReadLine()) != null && !EngineLoop.QuitRequested)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try { Command(line); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        if (!EngineLoop.QuitRequested) Run(5f);
        server?.Stop();
        return 0;
    }

    // frames at the phone's pace (60 a second), so that the network and the clock agree
    static void Run(float seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int frame = 1; frame <= (int)Math.Round(seconds / EngineLoop.FrameTime) && !EngineLoop.QuitRequested; frame++)
        {
            Step();
            int ahead = (int)(frame * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) System.Threading.Thread.Sleep(ahead);
        }
    }

    static void Command(string line)
    {
        string[] words = line.Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "wait": Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "scene": Console.WriteLine("scene: " + SceneManager.GetActiveScene().name); break;
            case "dump": Dump(rest); break;
            case "click": Act(rest, go => UserInput.Click(go)); break;
            case "hold": Act(rest, go => UserInput.Hold(go)); break;
            case "lift": Act(rest, go => UserInput.Lift(go)); break;
            case "type":
                {
                    string[] p = rest.Split(new[] { ' ' }, 2);
                    Act(p[0], go => UserInput.Type(go, p.Length > 1 ? p[1] : ""));
                    break;
                }
            case "drag":
                {
                    string[] p = rest.Split(' ');
                    Vector2 delta = new Vector2(float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture));
                    Act(p[0], go => UserInput.Drag(go, delta));
                    break;
                }
            case "send":
                {
                    string[] p = rest.Split(new[] { ' ' }, 3);
                    Act(p[0], go => { go.SendMessage(p[1], p.Length > 2 ? p[2] : null); return true; });
                    break;
                }
            default: Console.WriteLine("! unknown command: " + words[0]); break;
        }
    }

    static void Act(string path, Func<GameObject, bool> action)
    {
        GameObject go = Lookup(path);
        if (go == null) { Console.WriteLine("! no active object " + path); return; }
        if (!action(go)) Console.WriteLine("! nothing took the input on " + path);
        Step();
    }

    // The app switches its logging off: each exception that its code throws is printed as it happens ("! " with the message
    // and its place), and so is each other one that reaches the frame loop from the app's calls.
    static readonly System.Reflection.Assembly app = typeof(AppLaunchScene).Assembly;
    static int errorsSeen;

    static bool FromApp(Exception e) { return e.TargetSite?.Module.Assembly == app; }

    static string route;

    static void Step()
    {
        EngineLoop.Step();
        if (route != null && SceneManager.GetActiveScene().name == "MainUIScene" && UnityURLRouter.Exists())
        {
            UnityURLRouter.CurrentRouter().Open(route);
            route = null;
        }
        for (; errorsSeen < EngineLoop.Errors.Count; errorsSeen++)
            if (!FromApp(EngineLoop.Errors[errorsSeen])) Print(EngineLoop.Errors[errorsSeen]);
    }

    static void Print(Exception e)
    {
        var frame = new System.Diagnostics.StackTrace(e, true).GetFrames().FirstOrDefault(f => f.GetMethod()?.Module.Assembly == app);
        string place = "";
        if (frame != null)
        {
            Type type = frame.GetMethod().DeclaringType;
            string method = frame.GetMethod().Name;
            for (; type.DeclaringType != null && type.Name.StartsWith("<"); type = type.DeclaringType) if (method == "MoveNext") method = type.Name;
            if (method.StartsWith("<")) method = method.Substring(1, method.IndexOf('>') - 1); // a lambda's or coroutine's method
            string file = frame.GetFileName();
            place = " at " + type.Name + "." + method + (file != null ? " (" + System.IO.Path.GetFileName(file) + ":" + frame.GetFileLineNumber() + ")" : "");
        }
        Console.WriteLine("! " + e.GetType().Name + ": " + e.Message + place);
    }

    // an active object by its path from a root ("Root/Child/Grandchild"); the last path part alone also matches anywhere
    static GameObject Lookup(string path)
    {
        string[] parts = path.Split('/');
        foreach (GameObject root in Roots())
        {
            Transform t = Match(root.transform, parts, 0);
            if (t != null) return t.gameObject;
        }
        return Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => Match(t, parts, 0)).FirstOrDefault(t => t != null)?.gameObject;
    }

    // a part "name[n]": the n-th (from 0) of the active objects of that name beside each other
    static Transform Match(Transform t, string[] parts, int i)
    {
        string[] indexed = parts[i].TrimEnd(']').Split('[');
        if (!t.gameObject.activeInHierarchy || t.name != indexed[0]) return null;
        if (indexed.Length > 1 && (t.parent == null ? 0 : t.parent.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy && c.name == t.name).ToList().IndexOf(t))
            != int.Parse(indexed[1])) return null;
        if (i == parts.Length - 1) return t;
        foreach (Transform c in t) { Transform found = Match(c, parts, i + 1); if (found != null) return found; }
        return null;
    }

    // the active roots of every loaded scene, DontDestroyOnLoad ones included
    static GameObject[] Roots()
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject).Distinct().ToArray();
    }

    // the screen: active objects with what they show
    static void Dump(string path)
    {
        GameObject[] roots = path.Length > 0 ? new[] { Lookup(path) } : Roots();
        foreach (GameObject root in roots.Where(r => r != null)) Dump(root.transform, 0);
    }

    static void Dump(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        string shown = "";
        if (t.TryGetComponent(out Text text) && text.enabled && !string.IsNullOrEmpty(text.text)) shown += " \"" + text.text.Replace("\n", "\\n") + "\"";
        if (t.TryGetComponent(out InputField input)) shown += " [input: " + input.text + "]";
        if (t.TryGetComponent(out Toggle toggle)) shown += toggle.isOn ? " [on]" : " [off]";
        if (t.TryGetComponent(out Button _)) shown += " [button]";
        if (t.TryGetComponent(out Image image) && image.enabled && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) shown += " <" + image.sprite.name + ">";
        Console.WriteLine(new string(' ', depth * 2) + t.name + shown);
        foreach (Transform c in t) Dump(c, depth + 1);
    }
}
