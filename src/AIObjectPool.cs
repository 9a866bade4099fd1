/*
 * Keeps a pool of inactive beat-item objects for reuse. Awake stores the static instance and
 * creates maxPoolNum copies of the BeatItem prefab under the pool, each deactivated and queued
 * through RecycleObject. GetObj hands out the front object, reparented to the requested transform,
 * and creates a new copy of the given prefab only when the pool is empty. Callers return objects
 * with RecycleObject, which deactivates them and appends them to the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIObjectPool : MonoBehaviour {

    public static AIObjectPool objectPoolinstance;

    public GameObject beatObj;

    public List<GameObject> objPool = new List<GameObject>();

    public bool isMove = true;

    /// <summary>
    /// Read by Awake and ResetPool; changing it after Awake only affects later ResetPool calls.
    /// </summary>
    public int maxPoolNum = 40;

    void Awake()
    {
        objectPoolinstance = this;
    
        beatObj = Resources.Load("AIGame/Prefabs/BeatItem") as GameObject;
        for (int i = 0; i < maxPoolNum; i++)
        {
            //去创建对象
            GameObject instance = GameObject.Instantiate(beatObj) as GameObject;
            //让创建的对象作为当前对象池的子对象(左边是自己右边是对象脚本)
            instance.transform.SetParent(transform);
            //设置相对于本地坐标的xyz都为0
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            //把物体设置为false
            RecycleObject(instance);
        }
    }

    public static AIObjectPool GetInstance { get { return objectPoolinstance; } set { objectPoolinstance = value; } }

    /// <summary>
    /// The obj argument is used only when the pool is empty. Pooled items are always BeatItem
    /// copies, whatever prefab is passed.
    /// </summary>
    public GameObject GetObj(GameObject obj, Transform parentTrans)
    {
        GameObject instance;
        if (objPool.Count == 0)//如果对象池中没有对象
        {
            instance = GameObject.Instantiate(obj) as GameObject;
            SetObjectParent(instance, parentTrans);
            return instance;
        }
      
            instance = objPool[0];
            instance.SetActive(true);
            SetObjectParent(instance, parentTrans);
            // Taking index 0 hands out the oldest recycled object first; new recycles go to the
            // end.
            objPool.RemoveAt(0);
                return instance;
    }

    /// <summary>
    /// The object keeps its current parent while it sits inactive in the pool; GetObj reparents it
    /// when it is reused.
    /// </summary>
    public void RecycleObject(GameObject obj)
    {
        //取消显示
        obj.SetActive(false);
        //将obj放到这个容器中
    	objPool.Add(obj);
    }

    void SetObjectParent(GameObject obj,Transform parentTrans)
    {
        obj.transform.SetParent(parentTrans);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.localRotation = Quaternion.identity;
    }

    //对象池容器初始化添加所需对象
    public void ResetPool()
    {
        // Appends another maxPoolNum new items to whatever the pool already holds; existing
        // entries are not removed.
        beatObj = Resources.Load("AIGame/Prefabs/BeatItem") as GameObject;
        for (int i = 0; i < maxPoolNum; i++)
        {
            //去创建对象
            GameObject instance = GameObject.Instantiate(beatObj) as GameObject;
            //让创建的对象作为当前对象池的子对象(左边是自己右边是对象脚本)
            instance.transform.SetParent(transform);
            //设置相对于本地坐标的xyz都为0
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            //把物体设置为false
            RecycleObject(instance);
        }
    }
}
