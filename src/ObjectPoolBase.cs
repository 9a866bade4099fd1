/*
 * Keeps named pools of reusable objects in one shared instance returned by getInstance, created
 * eagerly with the class. createPool fills a pool with instances made by reflection through T's
 * parameterless constructor, and stores one more so the type can be rebuilt later; a T without
 * such a constructor makes it throw. The indexer's getter hands objects out and its setter takes
 * them back, both keyed by pool name, with the creation size capping how many are kept.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class ObjectPoolBase
{
    private static readonly ObjectPoolBase _instance1 = new ObjectPoolBase();
    private static volatile ObjectPoolBase _instance2;  
    private static object _lock = new object();

    public delegate T CreateDelegate<T>();

    private Dictionary<string, Stack<object>> stackDict;
    private Dictionary<string, object> objDict;
    private Dictionary<string, int> sizeDict;

    private ObjectPoolBase()
    {
        stackDict = new Dictionary<string, Stack<object>>();
        objDict = new Dictionary<string, object>();
        sizeDict = new Dictionary<string, int>();
    }

    private static ObjectPoolBase getInstance1()
    {
        return _instance1;
    }

    private static ObjectPoolBase getInstance2()
    {
        //DCL双进锁
        if (_instance2 == null)
        {
            lock (_lock)
            {
                if (_instance2 == null)
                {
                    _instance2 = new ObjectPoolBase();
                }
            }
        }

        return _instance2;
    }

    public static ObjectPoolBase getInstance()
    {
        return getInstance1();//饿汉模式
    }

    public void createPool<T>(string name, int size, T obj)  //池的名字，池中默认对象的个数
    {
        Type t = typeof(T);
        ConstructorInfo cons = t.GetConstructor(Type.EmptyTypes);

        // Calling createPool again with an existing name replaces that pool's stack, size and type
        // entry.
        stackDict[name] = new Stack<object>(size);
        sizeDict[name] = size;
        objDict[name] = (T)cons.Invoke(null);

        for (int i = 0; i < size; ++i)
        {
            object obj1 = (T)cons.Invoke(null);
            stackDict[name].Push(obj1);
        }
    }

    public object this[string name]
    {
        get
        {
            object obj = null;
            int leftCount = 0;

            if (stackDict.ContainsKey(name))
            {

                Stack<object> stack = stackDict[name];
                leftCount = stack.Count;
                if (leftCount != 0)
                {
                    obj = stack.Pop();
                }
                else
                {
                    // When the stack is empty, a new object of the stored instance's type is built
                    // instead, so a get on a known name still returns an object; unknown names
                    // yield null.
                    UnityEngine.Debug.Log(string.Format("ObjectPoolBase get [{0}] left count {1} / {2}", name, leftCount, sizeDict[name]));
                    Type t = objDict[name].GetType();
                    ConstructorInfo cons = t.GetConstructor(Type.EmptyTypes);
                    obj = cons.Invoke(null);
                }
            }
            return obj;
        }
        set
        {
            int leftCount = 0;
            if (stackDict.ContainsKey(name))
            {
                Stack<object> stack = stackDict[name];
                leftCount = stack.Count;

                // Returns beyond the pool size are dropped: with size 3 and 3 objects already
                // back, a fourth set leaves the stack at 3.
                if (leftCount < sizeDict[name])
                {
                    stack.Push(value);
                }
            }
        }
    }


    public void clear()
    {

    }
}
