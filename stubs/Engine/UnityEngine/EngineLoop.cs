// The stand-in's frame driver (not Unity API): runs the MonoBehaviour life cycle, coroutines, Invoke and scene loads at a fixed time step.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        public static event Action Frame;
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested { get; internal set; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner; internal readonly string methodName; internal float time; internal readonly float repeat;
            internal Invocation(MonoBehaviour owner, string methodName, float time, float repeat) { this.owner = owner; this.methodName = methodName; this.time = time; this.repeat = repeat; }
        }

        public static void Post(Action action) { posted.Enqueue(action); }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>
        /// One frame in Unity's order of Start, Update, yield null, LateUpdate and
        /// WaitForEndOfFrame, but FixedUpdate, OnGUI and physics messages are never sent.
        /// </summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            // the scripts enabled since the last frame start before the hand-backs to the frame thread (Loom, the network's
            // callbacks) run in the update; the scripts that those enable start before the updates too
            StartNew();
            while (posted.TryDequeue(out Action a)) Guard(a);
            SceneManagement.SceneManager.ProcessPending();
            StartNew();
            MonoBehaviour[] list = behaviours.ToArray();
            foreach (MonoBehaviour mb in list)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) CallMessage(mb, "Update");
            foreach (MonoBehaviour mb in list)
            {
                if (mb.destroyed || mb.invokes.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (Invocation inv in mb.invokes.ToArray())
                {
                    if (inv.time > Time.time || !mb.invokes.Contains(inv)) continue;
                    if (inv.repeat > 0) inv.time += inv.repeat; else mb.invokes.Remove(inv);
                    MethodInfo m = FindMethod(mb.GetType(), inv.methodName);
                    if (m != null) Call(mb, m, null);
                }
            }
            RunCoroutines(false);
            if (Frame != null) Guard(Frame);
            foreach (MonoBehaviour mb in list)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");
            RunCoroutines(true);
            DestroyDue();
        }

        static void StartNew()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                CallMessage(mb, "Start");
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.Ready(endOfFrame)) c.Advance();
                if (c.done) coroutines.Remove(c);
            }
        }

        static void DestroyDue()
        {
            if (toDestroy.Count == 0) return;
            var due = toDestroy.FindAll(p => p.Value <= Time.time);
            toDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) p.Key.DestroyNow();
        }

        internal static void ScheduleDestroy(Object obj, float delay) { toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb) { behaviours.Remove(mb); }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
            methods[key] = m;
            return m;
        }

        // a life-cycle message (Awake, Start, Update, ...): a Start or message that returns IEnumerator runs as a coroutine
        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            Call(mb, m, null);
        }

        internal static void Call(Component target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (Exception e) { Report(e); }
        }

        internal static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }

        // an exception in the app's code is logged and the frame goes on, as in Unity
        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        public static void Reset(string persistentDataPath = null)
        {
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            foreach (GameObject go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            while (posted.TryDequeue(out _)) { }
            Errors.Clear();
            Frame = null;
            QuitRequested = false;
            Time.ResetClock();
            SceneManagement.SceneManager.ResetScenes();
            StandIn.ResetCaches();
            PlayerPrefs.Reload();
            Screen.ResetState();
            Input.ResetState();
            Application.platform = RuntimePlatform.WindowsEditor;
            AndroidHost.Reset();
            BLEHelper.instance.Reset();
        }
    }
}
