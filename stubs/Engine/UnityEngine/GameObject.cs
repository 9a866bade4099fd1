// Stand-in for Unity's UnityEngine.GameObject: the object tree, active state, components, tags, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool standIn;      // made by the stand-in for a scene or prefab: missing children and components are made on demand
        internal bool isAsset;      // a prefab loaded from Resources: outside every scene, no life cycle
        internal Scene sceneHandle;
        bool activeSelfValue = true;
        RectTransform transformValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object here gets a RectTransform, while Unity gives a plain GameObject a
            // Transform, so code that looks for a RectTransform finds one on any object.
            transformValue = new RectTransform();
            transformValue.gameObject = this;
            this.components.Add(transformValue);
            sceneHandle = StandIn.Making ?? SceneManager.GetActiveScene(); // made while a scene loads (its scripts wake up): that scene's
            all.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted, whereas Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Scene scene { get { return transform.root.gameObject.sceneHandle; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                Transform p = transformValue.parent;
                if (p == null) return !isAsset;
                return p.gameObject.activeInHierarchy;
            }
        }
        public bool CompareTag(string t) { return tag == t; }
        internal void SetActiveRaw(bool value) { activeSelfValue = value; }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) ActiveChanged(!was);
        }

        internal void ActiveChanged(bool nowActive)
        {
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (nowActive) mb.Activate();
                else mb.Deactivate();
            }
            foreach (Transform child in transformValue.children.ToArray())
                if (child.gameObject.activeSelfValue) child.gameObject.ActiveChanged(nowActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transformValue;
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponentNoCreate(t) == null && !t.IsAbstract) AddComponent(t);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            StandIn.Fill(c, standIn);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.Register(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return c;
        }

        internal Component GetComponentNoCreate(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            Component c = GetComponentNoCreate(type);
            if (c == null && standIn && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && StandIn.CouldHold(this, type))
                c = StandIn.SceneComponent(this, type);
            return c;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = (T)(object)GetComponentNoCreate(typeof(T)); return component != null; }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in Walk(includeInactive))
            {
                Component c = go.GetComponentNoCreate(type);
                if (c != null) return c;
            }
            // a stand-in object holds what the prefab would have held, on a child when it cannot hold it itself (a second Graphic)
            if (!standIn || !activeInHierarchy) return null;
            return GetComponent(type) ?? StandIn.MakeChild(transform, type.Name).gameObject.GetComponent(type);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Walk(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponentNoCreate(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = transformValue; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // this object and its descendants, depth first
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transformValue.children.ToArray())
                foreach (GameObject go in child.gameObject.Walk(includeInactive)) yield return go;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo m = EngineLoop.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                EngineLoop.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// The options argument is ignored and each object is sent DontRequireReceiver, so no error
        /// is logged when nothing receives the message, whereas Unity's default RequireReceiver
        /// logs one.
        /// </summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (GameObject go in Walk(false)) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // objects that live in a loaded scene (not prefab assets)
        internal static IEnumerable<GameObject> AllInScenes()
        {
            return all.ToArray().Where(go => !go.destroyed && !go.transform.root.gameObject.isAsset && go.scene.isLoaded);
        }

        /// <summary>
        /// Unity returns null when no active object matches, but this stub can return a newly made
        /// object, so a non-null result does not show that the object was placed in a scene.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            bool rootOnly = name.StartsWith("/");
            foreach (GameObject go in AllInScenes())
            {
                if (!go.activeInHierarchy || go.name != parts[0] || StandIn.OfAnotherScene(go)) continue;
                if (rootOnly && go.transform.parent != null) continue;
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.FindActiveChild(parts[i]);
                if (t != null) return t.gameObject;
            }
            // a scene object that the code expects: the stand-in makes it, unless the app makes it itself
            return StandIn.AppMade(parts) ? null : StandIn.MakeSceneObject(parts);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// An undefined tag gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return AllInScenes().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }

        /// <summary>
        /// Only a bare object with its transform is made, whereas Unity also adds a MeshFilter, a
        /// MeshRenderer and a matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            return go;
        }

        // A copy of this tree (Instantiate): new objects and components, with the serialized state copied over.
        internal GameObject CloneTree(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneNode(parent, map, pairs);
            clone.name = name + "(Clone)";
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            foreach (var pair in pairs) if (standIn) StandIn.WireCalls(pair.Value);
            foreach (var pair in pairs) if (pair.Value is MonoBehaviour mb) EngineLoop.Register(mb);
            if (clone.activeInHierarchy) clone.ActiveChanged(true);
            return clone;
        }

        GameObject CloneNode(Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(name);
            copy.activeSelfValue = false;
            copy.standIn = standIn;
            copy.tag = tag;
            copy.layer = layer;
            if (parent != null) copy.transformValue.SetParentRaw(parent);
            map[this] = copy;
            map[transformValue] = copy.transformValue;
            pairs.Add(new KeyValuePair<Component, Component>(transformValue, copy.transformValue));
            foreach (Component c in components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).enabledValue = b.enabledValue;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in transformValue.children)
                child.gameObject.CloneNode(copy.transformValue, map, pairs);
            copy.activeSelfValue = activeSelfValue;
            return copy;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (Transform child in transformValue.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            transformValue.SetParentRaw(null);
            destroyed = true;
            transformValue.destroyed = true;
            all.Remove(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
