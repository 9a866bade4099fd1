// Stand-in for Unity's UnityEngine.SceneManagement: scenes are not written; loading scene X makes a root object X carrying the app's class of that name (see StandIn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handleValue;
        public int handle { get { return handleValue; } }
        internal SceneManager.SceneData Data { get { return SceneManager.Find(handleValue); } }
        public string name { get { return Data?.name; } }
        /// <summary>
        /// Unlike Unity, which gives the scene asset's real path, this stub builds the path from
        /// the name under Assets/Scenes.
        /// </summary>
        public string path { get { return Data == null ? null : "Assets/Scenes/" + Data.name + ".unity"; } }
        public bool isLoaded { get { return Data != null && Data.loaded; } }
        public int buildIndex { get { return Data == null ? -1 : Data.buildIndex; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return Data != null; }
        public GameObject[] GetRootGameObjects()
        {
            int h = handleValue;
            return GameObject.all.Where(go => !go.destroyed && !go.isAsset && go.transform.parent == null && go.sceneHandle.handleValue == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }
        public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }
        public override bool Equals(object other) { return other is Scene s && s.handleValue == handleValue; }
        public override int GetHashCode() { return handleValue; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData { internal string name; internal int handle; internal bool loaded; internal int buildIndex; }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>> pending = new List<KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>>();
        static int nextHandle = 1;
        static SceneData active;
        static SceneData dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData Find(int handle) { return scenes.FirstOrDefault(s => s.handle == handle); }
        static Scene Of(SceneData d) { return new Scene { handleValue = d == null ? 0 : d.handle }; }

        static SceneData NewScene(string name)
        {
            // The build index is the count of scenes made so far, so a name loaded twice gets two
            // indexes; Unity takes it from the build settings.
            var d = new SceneData { name = name, handle = nextHandle++, loaded = true, buildIndex = scenes.Count };
            scenes.Add(d);
            return d;
        }

        internal static Scene DontDestroyScene
        {
            get { if (dontDestroy == null) dontDestroy = NewScene("DontDestroyOnLoad"); return Of(dontDestroy); }
        }

        public static int sceneCount { get { return scenes.Count(s => s.loaded && s != dontDestroy); } }
        /// <summary>
        /// Counts every scene ever made, unloaded and DontDestroyOnLoad ones included, where Unity
        /// counts the build settings' list.
        /// </summary>
        public static int sceneCountInBuildSettings { get { return scenes.Count; } }

        public static Scene GetActiveScene()
        {
            if (active == null) active = NewScene("Untitled");
            return Of(active);
        }
        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.loaded) return false;
            Scene old = Of(active);
            active = d;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { return Of(scenes.Where(s => s.loaded && s != dontDestroy).ElementAtOrDefault(index)); }
        public static Scene GetSceneByName(string name) { return Of(scenes.FirstOrDefault(s => s.loaded && s.name == name)); }

        // loading happens at the start of the next frame, as in Unity
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(scenes[sceneBuildIndex].name); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>(op, new KeyValuePair<string, LoadSceneMode>(sceneName, mode)));
            return op;
        }

        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.Key.allowSceneActivation) { p.Key.progressValue = 0.9f; continue; }
                pending.Remove(p);
                Load(p.Value.Key, p.Value.Value);
                p.Key.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData d in scenes.Where(s => s.loaded && s != dontDestroy).ToArray()) Unload(d);
            SceneData scene = NewScene(name);
            // Unlike Unity, a change of active scene here raises no activeSceneChanged.
            if (mode == LoadSceneMode.Single || active == null || !active.loaded) active = scene;
            Time.LevelLoaded();
            StandIn.MakeSceneRoot(name, Of(scene));
            sceneLoaded?.Invoke(Of(scene), mode);
        }

        static void Unload(SceneData d)
        {
            foreach (GameObject go in Of(d).GetRootGameObjects()) go.DestroyNow();
            d.loaded = false;
            sceneUnloaded?.Invoke(Of(d));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            // Unloads at once, even the last loaded scene, which Unity refuses to unload; the
            // active scene then changes without activeSceneChanged.
            if (scene.Data != null && scene.Data.loaded) Unload(scene.Data);
            if (active == scene.Data) active = scenes.LastOrDefault(s => s.loaded && s != dontDestroy);
            op.Complete();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        /// <summary>
        /// Always returns true in this stub.
        /// </summary>
        public static bool UnloadScene(Scene scene) { UnloadSceneAsync(scene); return true; }
        public static bool UnloadScene(string sceneName) { return UnloadScene(GetSceneByName(sceneName)); }

        internal static void ResetScenes()
        {
            scenes.Clear();
            pending.Clear();
            active = null;
            dontDestroy = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        static readonly List<string> buildScenes = new List<string>();

        // a scene is in the build when the stand-in can make it: the app has its root class, or the table names it
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            // The index follows the order in which names are first asked for, not Unity's build
            // settings.
            if (!StandIn.SceneRoots.ContainsKey(name) && StandIn.ScriptType(name) == null) return -1;
            if (!buildScenes.Contains(name)) buildScenes.Add(name);
            return buildScenes.IndexOf(name);
        }
    }
}
