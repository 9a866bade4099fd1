/*
 * Keeps named pools of reusable GameObjects under one hidden root. createPool clones a template
 * into a prototype. The indexer's getter pops a stored object or clones the prototype, and its
 * setter returns an object to its pool or destroys it when the pool is full. Every clone is
 * parented to the inactive root, so it stays hidden until a caller reparents it, even after
 * SetActive(true).
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 谱面节点的对象池：createPool 时把模板复制一份留作原型，取对象时优先用回收的，没有就按原型新建；
/// 池里的对象都放在一个隐藏的根节点下
/// </summary>
public class ObjectPool
{
    private class Pool
    {
        public GameObject prototype;
        public int size;
        public Stack<GameObject> objects = new Stack<GameObject>();
    }

    private static ObjectPool instance;

    private readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
    private GameObject root;

    public static ObjectPool getInstance()
    {
        if (instance == null)
            instance = new ObjectPool();
        return instance;
    }

    public GameObject rootObject
    {
        get
        {
            // Unity's == treats a destroyed object as null, so a destroyed root is rebuilt here;
            // prototypes destroyed with it make hasPool report false.
            if (root == null)
            {
                root = new GameObject("ObjectPool");
                root.SetActive(false);
            }
            return root;
        }
    }

    public GameObject getPoolRootObject()
    {
        return rootObject;
    }

    // size：池里最多留多少个回收的对象
    public void createPool<T>(string name, int size, T obj) where T : Object
    {
        Pool old;
        // Recreating a pool under an existing name first destroys its stored objects and old
        // prototype; objects already handed out are left alone.
        if (pools.TryGetValue(name, out old))
        {
            foreach (GameObject go in old.objects)
                if (go != null)
                    Object.Destroy(go);
            if (old.prototype != null)
                Object.Destroy(old.prototype);
        }
        Pool pool = new Pool();
        pool.prototype = Object.Instantiate(obj as GameObject, rootObject.transform);
        pool.prototype.name = name;
        pool.size = size;
        pools[name] = pool;
    }

    public bool hasPool(string name)
    {
        Pool pool;
        return pools.TryGetValue(name, out pool) && pool.prototype != null;
    }

    // 取：返回一个显示状态的对象；存：回收对象（"ccNode-3" 这类改过名的对象回到 "ccNode" 池）
    public GameObject this[string name]
    {
        get
        {
            Pool pool = pools[name];
            GameObject go = null;
            // Pops until it finds a live object, dropping entries that were destroyed while
            // stored; a name with no pool throws from the dictionary lookup.
            while (go == null && pool.objects.Count > 0)
                go = pool.objects.Pop();
            if (go == null)
            {
                go = Object.Instantiate(pool.prototype, rootObject.transform);
                go.name = name;
            }
            go.SetActive(true);
            return go;
        }
        set
        {
            Pool pool;
            // The exact name is tried first, then the part before the first '-', so "ccNode-3"
            // falls back to "ccNode"; with no match or a null value nothing happens. With size 2,
            // a third object returned while two are stored is destroyed.
            if (!pools.TryGetValue(name, out pool) && name.Contains("-"))
                pools.TryGetValue(name.Substring(0, name.IndexOf('-')), out pool);
            if (pool == null || value == null)
                return;
            if (pool.objects.Count < pool.size)
                pool.objects.Push(value);
            else
                Object.Destroy(value);
        }
    }
}
