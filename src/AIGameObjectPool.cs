/*
 * Keeps one scene-wide pool of inactive GameObjects in two parts: lists keyed by a type string,
 * and a separate list of lyrics items. GetGameObject activates, removes and returns the first
 * stored object of a type, and passes it to the optional callback. When the list for that type is
 * empty or missing, it instead returns whatever funcs builds from GamePrefabsObjManager.gameObj.
 * StoreObj only accepts a type that already has a key, and that key is first created by
 * GetGameObject, so a type must be requested before its objects can be stored. The lyrics side
 * works the same way: ResetPool pre-fills the list, GetLyricsObj reuses or clones an item and
 * re-parents it, and RecycleLyricsObject puts it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIGameObjectPool : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance, and other code reaches
    /// the pool through it.
    /// </summary>
    public static AIGameObjectPool objPoolInstance;

    /// <summary>
    /// Scratch reference shared by GetLyricsObj and ResetPool, holding the last lyrics item handed
    /// out or created.
    /// </summary>
    GameObject lyricsObj;
    GameObject gameObj;

    Action<GameObject> active;
    Func<GameObject, GameObject> func;
    //歌词对象池列表
    public List<GameObject> lyricsPoolList = new List<GameObject>();
    /// <summary>
    /// Sets how many items each ResetPool call creates, and is not a cap: GetLyricsObj still
    /// instantiates when the list is empty.
    /// </summary>
    public int lyricsPoolMaxNum = 40;

    private GamePrefabsObjManager gamePrefabsObjManager = new GamePrefabsObjManager();

    //游戏对象池字典
    public Dictionary<string, List<GameObject>> gameObjPoolDic = new Dictionary<string, List<GameObject>>();
    
    private void Awake()
    {
        objPoolInstance = this;
    }

    /// <summary>
    /// 统一获取松鼠游戏的对象池中的对象方法
    /// </summary>
    /// <param name="objType">对象类型</param>
    /// <param name="actions">回调方法，初始化通过参数已获取的游戏对象</param>
    public GameObject GetGameObject(string objType, Func<GameObject, GameObject> funcs, Action<GameObject> actions = null) //进入AIGamePanel会调用一次
    {
        //判断游戏对象池字典是否有这个类型的Key值
        if (gameObjPoolDic.ContainsKey(objType))
        {
            //游戏对象池中有对象就取对象
            if (gameObjPoolDic[objType].Count != 0)
            {
                //由于对象池的激活权交给Ai物件管理器，物件在取对象池中的时候，需要进行激活，并移除该对象
                gameObj = gameObjPoolDic[objType][0];
                // The object is activated before the callback runs, so the callback always
                // receives an active object.
                gameObj.SetActive(true);
                // Objects are taken from the front and StoreObj appends to the back, so with [A,
                // B] stored, A is returned first and B follows.
                gameObjPoolDic[objType].RemoveAt(0);
                //判断Action委托是否为null，游戏系统中接收一个Action回调的场景
                if (actions != null)
                {
                    //将对象池中获取的对象准备传给Actionf回调方法
                    actions(gameObj);
                }
                //当对象池中的该类型对象列表不为0的时候，就将已经取出的对象返回
                return gameObj;
            }
            //如果当前类型列表为0（对象池中的对象数量不足，需要在回调方法去进行生成预设物，这里是不进行onEnable的验证）
            return funcs(GamePrefabsObjManager.gameObj);
        }
        //如果当前字典不存在该类型的Key值，就先将该类型加入2（游戏对象池字典）
        gameObjPoolDic.Add(objType, new List<GameObject>());
        //对象池本身不存在对应的对象类型列表时，如gerrdots，chord，glideSixteenths ｜ 对象池设置0个初始化的对象的时候，由于回调方法有预设物生成对象池未存在物件的时候需要调用回调方法生成对象池物件
        return funcs(GamePrefabsObjManager.gameObj);
    }
    /// <summary>
    /// 回收对象进入对象池的方法
    /// </summary>
    /// <param name="objType">对象类型</param>
    /// <param name="obj">游戏对象</param>
    public void StoreObj(string objType, GameObject obj)
    {
        //取物体在对象池容器中存在对应的类型，直接加入游戏对象池列表
        if (gameObjPoolDic.ContainsKey(objType))
        {
            // If GetGameObject has never been called for objType there is no key, and the object
            // is neither stored nor deactivated.
            gameObjPoolDic[objType].Add(obj);
            obj.SetActive(false);
        }
    }
    /// <summary>
    /// 销毁物体对象池
    /// </summary>
    public void DestroyPool(string objType)
    {
        // Only the list is dropped and the pooled objects are left as they are, so the next
        // GetGameObject for this type recreates an empty list and uses funcs.
        if (gameObjPoolDic.ContainsKey(objType))
        {
            gameObjPoolDic.Remove(objType);
        }
    }

    /// <summary>
    /// 获取歌词对象池对象
    /// </summary>
    /// <returns>歌词对象池中的对象</returns>
    /// <param name="obj">传入的游戏对象</param>
    /// <param name="parentTrans">父对象的Transform</param>
    public GameObject GetLyricsObj(GameObject obj,Transform parentTrans)
    {
        if (lyricsPoolList.Count != 0)
        {
            lyricsObj = lyricsPoolList[0];
            lyricsObj.SetActive(true);
            lyricsPoolList.RemoveAt(0);
            SetObjectParent(lyricsObj, parentTrans);
        }
        else
        {
            // With the pool empty, the clone comes from the caller's obj and not from the
            // Resources prefab.
            lyricsObj = GameObject.Instantiate(obj) as GameObject;
            SetObjectParent(lyricsObj, parentTrans);
        }
        return lyricsObj;
    }
    /// <summary>
    /// 设置对象的属性
    /// </summary>
    /// <param name="obj">传入的对象</param>
    /// <param name="parentTrans">该对象的父对象</param>
    void SetObjectParent(GameObject obj, Transform parentTrans)
    {
        // After re-parenting, the local values are reset so the item sits at its new parent's
        // origin with unit scale and no rotation.
        obj.transform.SetParent(parentTrans);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// 回收歌词物件进入歌词对象池
    /// </summary>
    /// <param name="obj">传入的对象</param>
    public void RecycleLyricsObject(GameObject obj)
    {
        // The object is deactivated before being listed, so every pooled item is inactive until
        // GetLyricsObj takes it.
        obj.SetActive(false);
        lyricsPoolList.Add(obj);
    }

    //对象池容器初始化添加所需对象
    public void ResetPool()
    {
        // The existing list is not cleared, so with the default of 40, two calls leave 80 pooled
        // items.
        GameObject lyricsPrefab = Resources.Load("AIGame/Prefabs/LyricsItem") as GameObject;
        for (int i = 0; i < lyricsPoolMaxNum; i++)
        {
            lyricsObj = GameObject.Instantiate(lyricsPrefab) as GameObject;
            lyricsObj.transform.SetParent(this.transform);
            lyricsObj.transform.localPosition = Vector3.zero;
            lyricsObj.transform.localScale = Vector3.one;
            lyricsObj.transform.localRotation = Quaternion.identity;
            // New items go through RecycleLyricsObject so they start inactive like returned ones.
            RecycleLyricsObject(lyricsObj);
        }
    }


}
