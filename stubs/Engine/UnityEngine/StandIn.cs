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
        public static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]>
        {
            ["MainUIScene"] = new[] { "HomeScene", "MainScene" },
            ["TunerLand"] = new[] { "TunerScene" },
        };

        // inspector lists and arrays ("Class.field") that a scene fills with that many objects, which the code indexes
        public static readonly Dictionary<string, int> ListSizes = new Dictionary<string, int>
        {
            ["TabbarNode.items"] = 5, ["TabbarNode.bgImages"] = 2, ["HomeScene.backgroundImages"] = 3, ["InstrumentSelectionPanel.instObjs"] = 2,
        };

        // the inspector's persistent calls ("Class.field" = method): a click on the field's object (a list element passes its index),
        // or the field component's own event, calls the owner's method
        public static readonly Dictionary<string, string> Calls = new Dictionary<string, string>
        {
            ["TabbarNode.items"] = "OnItemClick", ["TabbarNode.tunerButtonObj"] = "OnTunerClick", ["TabbarNode.btButtonObj"] = "OnBluetoothClick",
            ["TabbarNode.meButtonObj"] = "OnUserCenterClick", ["HomePanel.buttonText"] = "OnStartButtonClick", ["HomePanel.card1ButtonText"] = "OnCard1ButtonClick",
            ["HomePanel.card2ButtonText"] = "OnCard2ButtonClick", ["HomePanel.exitAppButton"] = "OnExitAppButtonClick", ["MainScene.UpdateButton"] = "OnUpdateClick",
            ["MainScene.UpdateCloseObj"] = "OnUpdateCloseClick", ["IntroPanel.skipButton"] = "skipButtonClick", ["IntroPanel.mediaPlayer"] = "OnVideoEvent",
            ["InstrumentSelectionPanel.instObjs"] = "OnInstrumentButtonClick", ["InstrumentSelectionPanel.enterButton"] = "OnEnterButtonClick",
        };

        // where fields' objects lie under their owner's object when the code relies on it ("Class.field" = parent path)
        public static readonly Dictionary<string, string> Layout = new (string owner, string parent, string fields)[]
        {
            ("HomeScene", "homeObj", "homePanel"), ("HomeScene", "courseObj", "courseListPanel"), ("HomePanel", "startButton", "buttonText"),
            ("HomePanel", "card1Obj/card1Button", "card1ButtonText"), ("HomePanel", "card2Obj/card2Button", "card2ButtonText"),
            ("MainScene", "UpdatePanelObj", "UpdateCloseObj UpdateButton UpdateDescText"), ("MainScene", "UpdatePanelObj/UpdateButton", "UpdateButtonText"),
            ("TipsPanle", "messageGo", "tipsImage tipsTxt waitImage waitTxt"),
            ("TipsPanle", "messageBoxGo", "messageBoxTitleTxt messageBoxMessafeTxt messageConfirmBtn messageCancleBtn"),
            ("TipsPanle", "commonGo", "btnImage confirmBtn closeBtn confirmnameTxt"),
            ("TipsPanle", "commonGo/tipGo1", "titleTxt1 TipdesTxt1 stateiconImage1 teacherIconImage"),
            ("TipsPanle", "commonGo/tipGo2", "titleTxt2 TipdesTxt2 stateiconImage3"),
            ("TipsPanle", "commonGo/QAGo", "buyQaTitleTxt buyQanumTxt buyQapriceTxt"), ("TipsPanle", "commonGo/overQAGo", "QaovernumTxt QaovertimeTxt"),
            ("TipsPanle", "commonGo/buycourseGo", "good1Btn good2Btn good1confirmImage good2confirmImage good1des good2des good1price good2price buycoursetotalTxt"),
        }.SelectMany(e => e.fields.Split(' ').Select(f => (key: e.owner + "." + f, e.parent))).ToDictionary(p => p.key, p => p.parent);

        // fields' objects that carry an app class which no code wires ("Class.field" = class)
        public static readonly Dictionary<string, string> Carries = new Dictionary<string, string>
        {
            ["HomeScene.userCenterObj"] = "UserCenterPanel",
        };

        // fields' objects that wait hidden in the scene until the code shows them
        public static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "HomeScene.courseObj", "HomeScene.libraryObj", "HomeScene.userCenterObj", "MainScene.LoginPanelObj", "MainScene.UpdatePanelObj",
        };

        // inspector settings of a field's component ("Class.field.member" = value)
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            ["IntroPanel.mediaPlayer.m_VideoPath"] = System.IO.Path.Combine(Application.streamingAssetsPath, "Video", "intro.mp4"),
        };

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
                        string key = t.Name + "." + f.Name;
                        int count = wire && ListSizes.TryGetValue(key, out int n) ? n : 0;
                        object value = DefaultFor(f.FieldType, f.Name, c, wire, count);
                        if (value == null) continue;
                        f.SetValue(c, value);
                        if (!wire) continue;
                        foreach (var v in Values.Where(v => v.Key.StartsWith(key + ".")))
                            value.GetType().GetField(v.Key.Substring(key.Length + 1)).SetValue(value, v.Value);
                    }
            }
            finally { fillDepth--; }
            if (wire) WireCalls(c);
        }

        // made objects and their clones get the scene's persistent calls
        internal static void WireCalls(Component c)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var call in Calls.Where(k => k.Key.StartsWith(t.Name + ".")))
                {
                    object value = t.GetField(call.Key.Substring(t.Name.Length + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(c);
                    if (value != null) Call(c, value, call.Value);
                }
        }

        static object DefaultFor(Type ft, string fieldName, Component owner, bool wire, int count = 0)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                IList list = ft.IsArray ? Array.CreateInstance(et, count) : (IList)Activator.CreateInstance(ft);
                for (int i = 0; i < count; i++)
                {
                    object item = DefaultFor(et, fieldName + i, owner, wire);
                    if (ft.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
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

        static void Call(Component owner, object value, string method)
        {
            MethodInfo m = owner.GetType().GetMethod(method);
            IList items = value as IList ?? new[] { value };
            for (int i = 0; i < items.Count; i++)
            {
                Component target = items[i] as Component;
                object evt = target?.GetType().GetProperties().FirstOrDefault(p => typeof(Events.UnityEventBase).IsAssignableFrom(p.PropertyType))?.GetValue(target);
                if (evt == null) evt = (target != null ? target.gameObject : (GameObject)items[i]).GetComponent<UI.Button>().onClick;
                int index = i;
                if (evt is Events.UnityEvent click && m.GetParameters().Length == 1)
                {
                    var withIndex = (Action<int>)Delegate.CreateDelegate(typeof(Action<int>), owner, m);
                    click.AddListener(() => withIndex(index));
                }
                else
                {
                    MethodInfo add = evt.GetType().GetMethod("AddListener");
                    add.Invoke(evt, new object[] { Delegate.CreateDelegate(add.GetParameters()[0].ParameterType, owner, m) });
                }
            }
        }

        static Transform ChildFor(Component owner, string fieldName)
        {
            string key = owner.GetType().Name + "." + fieldName;
            foreach (GameObject go in owner.gameObject.Walk(true))
                if (go != owner.gameObject && go.name == fieldName) return Hide(go.transform, owner, fieldName);
            Transform made = MakeChild(Layout.TryGetValue(key, out string parent) ? owner.transform.Find(parent) : owner.transform, fieldName);
            if (Carries.TryGetValue(key, out string carried)) made.gameObject.AddComponent(ScriptType(carried));
            return Hide(made, owner, fieldName);
        }

        // (a path part made before its own field is wired is hidden when that field is)
        static Transform Hide(Transform t, Component owner, string fieldName)
        {
            if (Hidden.Contains(owner.GetType().Name + "." + fieldName) || ShownLater(owner.GetType()).Contains(fieldName)) t.gameObject.SetActive(false);
            return t;
        }

        // a component that the scene's object would hold, its art a blank placeholder
        internal static Component SceneComponent(GameObject go, Type type)
        {
            Component c = go.AddComponent(type);
            if (c is UI.Image image) image.sprite = new Sprite();
            return c;
        }

        static readonly Dictionary<Type, HashSet<string>> shownLater = new Dictionary<Type, HashSet<string>>();

        // Fields whose object the class's own code shows (x.SetActive(true), setVisible(x, true)) and never hides:
        // in the scene such an object waits hidden until the code shows it.
        static HashSet<string> ShownLater(Type type)
        {
            if (shownLater.TryGetValue(type, out HashSet<string> names)) return names;
            var shown = new HashSet<string>();
            var hidden = new HashSet<string>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var classes = new List<Type>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) { classes.Add(t); classes.AddRange(t.GetNestedTypes(all)); }
            foreach (MethodBase m in classes.SelectMany(t => t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all))))
            {
                byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                for (int i = 0; il != null && i + 11 < il.Length; i++)
                {
                    if (il[i] != 0x7B) continue; // ldfld <field>, [call get_gameObject], ldc.i4.1|0, call SetActive|setVisible
                    FieldInfo f = Resolve(() => m.Module.ResolveField(BitConverter.ToInt32(il, i + 1), TypeArgs(m.DeclaringType), null));
                    if (f == null || !f.DeclaringType.IsAssignableFrom(type)) continue;
                    int j = i + 5;
                    if ((il[j] == 0x28 || il[j] == 0x6F) && CalledName(m, il, j) == "get_gameObject") j += 5;
                    if (j + 5 >= il.Length || (il[j] != 0x16 && il[j] != 0x17) || (il[j + 1] != 0x28 && il[j + 1] != 0x6F)) continue;
                    string called = CalledName(m, il, j + 1);
                    if (called == "SetActive" || called == "setVisible") (il[j] == 0x17 ? shown : hidden).Add(f.Name);
                }
            }
            shown.ExceptWith(hidden);
            shownLater[type] = shown;
            return shown;
        }

        static string CalledName(MethodBase m, byte[] il, int at)
        {
            return Resolve(() => m.Module.ResolveMethod(BitConverter.ToInt32(il, at + 1), TypeArgs(m.DeclaringType), null))?.Name;
        }

        static Type[] TypeArgs(Type t) { return t != null && t.IsGenericType ? t.GetGenericArguments() : null; }

        static T Resolve<T>(Func<T> resolve) where T : class
        {
            try { return resolve(); } catch (Exception) { return null; }
        }
    }
}
