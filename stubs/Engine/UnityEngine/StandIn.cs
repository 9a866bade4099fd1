// The stand-in for the scenes and prefabs (not Unity API): loading scene or prefab X makes a root object X carrying the app's
// MonoBehaviour of that class name; objects, components and inspector-wired fields that the code expects are made on demand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        // scenes whose root classes have other names than the scene
        public static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]>();

        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static int fillDepth;

        internal static void ResetCaches() { prefabs.Clear(); }

        // the app's class of that name (a MonoBehaviour), if there is one
        public static Type ScriptType(string className)
        {
            if (types.TryGetValue(className, out Type found)) return found;
            try { Assembly.Load("Guitar"); } catch (Exception) { }
            found = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == className && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .OrderBy(t => t.Namespace == null ? 0 : 1).FirstOrDefault();
            types[className] = found;
            return found;
        }

        internal static void MakeSceneRoot(string sceneName, Scene scene)
        {
            string[] classes = SceneRoots.TryGetValue(sceneName, out string[] names) ? names : new[] { sceneName };
            GameObject root = new GameObject(sceneName) { standIn = true, sceneHandle = scene };
            root.SetActiveRaw(false);
            foreach (string c in classes)
            {
                Type t = ScriptType(c);
                if (t != null) root.AddComponent(t);
            }
            root.SetActive(true);
        }

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab) && prefab) return prefab;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            prefab = new GameObject(name) { standIn = true, isAsset = true };
            Type t = ScriptType(name);
            if (t != null) prefab.AddComponent(t);
            prefabs[path] = prefab;
            return prefab;
        }

        internal static Transform MakeChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name) { standIn = true, sceneHandle = parent.gameObject.sceneHandle };
            go.transform.SetParentRaw(parent);
            if (go.activeInHierarchy) go.ActiveChanged(true);
            return go.transform;
        }

        internal static GameObject MakeSceneObject(string[] path)
        {
            GameObject root = GameObject.AllInScenes().FirstOrDefault(g => g.transform.parent == null && g.name == path[0] && g.activeInHierarchy);
            if (root == null) root = new GameObject(path[0]) { standIn = true };
            root.standIn = true;
            return path.Length == 1 ? root : root.transform.Find(string.Join("/", path.Skip(1))).gameObject;
        }

        public static Object Placeholder(Type type, string name)
        {
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        // before Awake: serialized fields get what Unity's deserialization gives (empty arrays, lists and strings, serializable objects);
        // in a stand-in scene or prefab, fields of engine object types are wired to objects made for them
        internal static void Fill(Component c, bool wire)
        {
            Type type = c.GetType();
            if (!(c is MonoBehaviour) || type.Assembly == typeof(StandIn).Assembly) return;
            if (fillDepth > 12) return;
            fillDepth++;
            try
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!Serialized(f) || f.GetValue(c) != null) continue;
                        object value = DefaultFor(f.FieldType, f.Name, c, wire);
                        if (value != null) f.SetValue(c, value);
                    }
            }
            finally { fillDepth--; }
        }

        static object DefaultFor(Type ft, string fieldName, Component owner, bool wire)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (!wire) return null;
                if (ft == typeof(GameObject)) return ChildFor(owner, fieldName).gameObject;
                if (typeof(Transform).IsAssignableFrom(ft)) return ChildFor(owner, fieldName);
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    if (ft.IsAbstract) return null;
                    // a scene wires its own instance of an app class where it holds one
                    if (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly != typeof(StandIn).Assembly)
                    {
                        Component existing = owner.transform.root.gameObject.GetComponentInChildren(ft, true)
                            ?? GameObject.AllInScenes().Select(g => g.GetComponentNoCreate(ft)).FirstOrDefault(x => x != null);
                        if (existing != null) return existing;
                    }
                    return ChildFor(owner, fieldName).gameObject.GetComponent(ft);
                }
                return Placeholder(ft, fieldName);
            }
            if (ft.IsClass && !ft.IsAbstract && ft.GetCustomAttribute<SerializableAttribute>() != null && ft.GetConstructor(Type.EmptyTypes) != null
                && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(IEnumerable).IsAssignableFrom(ft))
                return Activator.CreateInstance(ft);
            return null;
        }

        static Transform ChildFor(Component owner, string fieldName)
        {
            foreach (GameObject go in owner.gameObject.Walk(true))
                if (go != owner.gameObject && go.name == fieldName) return go.transform;
            return MakeChild(owner.transform, fieldName);
        }
    }
}
