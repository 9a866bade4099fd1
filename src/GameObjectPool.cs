/*
 * Keeps named stacks of instances for the 3D chart game, plus tables from each instance to
 * children and components it uses often. createPool stores the prefab and parent under a name and
 * pre-fills a stack; the indexer getter pops a live instance or makes a new one, and its setter
 * pushes one back. Make instantiates under the stored parent, renames the copy to the pool name
 * and, for three known pool names, records children in the public dictionaries so callers can look
 * them up instead of searching the hierarchy. The pool object itself is created on the first
 * getInstance call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 3D 谱面游戏的对象池：createPool 预先生成 count 个对象（名字即池名）放在 parent 下，
/// 同时把 GameManager 要频繁访问的子物体和组件记到查找表里
/// </summary>
public class GameObjectPool
{
    private static GameObjectPool instance;

    private readonly Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();
    private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    private readonly Dictionary<string, Transform> parents = new Dictionary<string, Transform>();

    // 音块：网格渲染器、品数图片、早 / 晚 / 准的判定图标
    public Dictionary<GameObject, SkinnedMeshRenderer> gosmrDic = new Dictionary<GameObject, SkinnedMeshRenderer>();
    public Dictionary<GameObject, SpriteRenderer> gosrDic = new Dictionary<GameObject, SpriteRenderer>();
    /// <summary>
    /// Keyed by the pooled root object; an entry exists only when the child was found.
    /// </summary>
    public Dictionary<GameObject, GameObject> nodeeaDic = new Dictionary<GameObject, GameObject>();
    public Dictionary<GameObject, GameObject> nodelDic = new Dictionary<GameObject, GameObject>();
    public Dictionary<GameObject, GameObject> nodepDic = new Dictionary<GameObject, GameObject>();
    // 击中特效
    public Dictionary<GameObject, ParticleSystem> nodeParticDic = new Dictionary<GameObject, ParticleSystem>();
    // 和弦牌：各子物体的图片和文字
    public Dictionary<GameObject, SpriteRenderer> chordRenderSR = new Dictionary<GameObject, SpriteRenderer>();
    /// <summary>
    /// Only children that carry a TextMesh get an entry.
    /// </summary>
    public Dictionary<GameObject, TextMesh> chordTMDic = new Dictionary<GameObject, TextMesh>();

    public static GameObjectPool getInstance()
    {
        if (instance == null)
            instance = new GameObjectPool();
        return instance;
    }

    public void createPool<T>(string name, int count, T prefab, Transform parent) where T : Object
    {
        // Only a GameObject prefab works here; any other Object type becomes null through the as
        // cast, and Make then has nothing to instantiate.
        prefabs[name] = prefab as GameObject;
        parents[name] = parent;
        Stack<GameObject> stack = new Stack<GameObject>();
        // Calling createPool again with the same name replaces the stack, and instances in the old
        // one are no longer handed out.
        pools[name] = stack;
        // A count of zero or less leaves the stack empty, and the getter then makes instances on
        // demand.
        for (int i = 0; i < count; i++)
            stack.Push(Make(name));
    }

    // 取：池空了就再生成一个；存：放回池中（调用方自己挂回池的父节点）
    public GameObject this[string name]
    {
        get
        {
            // A name never passed to createPool throws KeyNotFoundException here.
            Stack<GameObject> stack = pools[name];
            GameObject go = null;
            // Objects destroyed while pooled compare equal to null in Unity and are skipped; for
            // example, with a destroyed object on top of a live one, the first pop is discarded
            // and the second returned.
            while (go == null && stack.Count > 0)
                go = stack.Pop();
            // When the stack runs dry the pool grows by one new instance.
            return go != null ? go : Make(name);
        }
        set
        {
            // The setter neither deactivates nor reparents the object and does not check for
            // duplicates, so pushing the same object twice hands it out twice.
            pools[name].Push(value);
        }
    }

    private GameObject Make(string name)
    {
        GameObject go = Object.Instantiate(prefabs[name], parents[name]);
        // Instantiate names copies with a clone suffix; this restores the plain pool name.
        go.name = name;
        Transform t;
        switch (name)
        {
            // Missing child paths just leave no entry, so readers must check whether a key exists.
            case "nodeRenderPrefab":
                t = go.transform.Find("NodeGameObject/SkinnedMeshRenderer");
                if (t != null)
                    gosmrDic[go] = t.GetComponent<SkinnedMeshRenderer>();
                t = go.transform.Find("num");
                if (t != null)
                    gosrDic[go] = t.GetComponent<SpriteRenderer>();
                t = go.transform.Find("ea");
                if (t != null)
                    nodeeaDic[go] = t.gameObject;
                t = go.transform.Find("l");
                if (t != null)
                    nodelDic[go] = t.gameObject;
                t = go.transform.Find("p");
                if (t != null)
                    nodepDic[go] = t.gameObject;
                break;
            case "nodeEffectParticlePrefab":
                ParticleSystem particle = go.GetComponent<ParticleSystem>();
                if (particle != null)
                    nodeParticDic[go] = particle;
                break;
            case "chordRenderPrefab":
                // 有子物体的（如指法圆点）图片在第一个子物体上，否则在自身
                foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
                {
                    SpriteRenderer sr;
                    // For example, a dot transform with a child image child gets that child's
                    // SpriteRenderer recorded under the dot.
                    Transform imageTrans = child.childCount > 0 ? child.GetChild(0) : child;
                    chordRenderSR[child.gameObject] = imageTrans.TryGetComponent(out sr) ? sr : null;
                    TextMesh tm;
                    if (child.TryGetComponent(out tm))
                        chordTMDic[child.gameObject] = tm;
                }
                break;
        }
        return go;
    }
}
