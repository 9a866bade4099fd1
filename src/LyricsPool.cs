/*
 * Pool of reusable lyrics items. In Awake it sets the static instance and creates lyricsPoolMaxNum
 * inactive copies of the Resources prefab Prefabs/LyricsItem under this object. GetLyricsObj takes
 * the front item, activates it, removes it from the list, re-parents it and resets its local
 * transform. When the list is empty it clones the template passed in instead. RecycleLyricsObject
 * deactivates an item and appends it to the back of the list. ResetPool adds another full batch
 * without clearing the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LyricsPool : MonoBehaviour
{
    public static LyricsPool lyricsPoolIns;

    GameObject lyricsObj;

    //歌词对象池列表
    public List<GameObject> lyricsPoolList = new List<GameObject>();
    /// <summary>
    /// Read in Awake to pre-create items, with a default of 30; this is not a cap, because
    /// GetLyricsObj instantiates when the list is empty.
    /// </summary>
    public int lyricsPoolMaxNum = 30;

    void Awake()
    {
        lyricsPoolIns = this;
        GameObject lyricsPrefab = Resources.Load("Prefabs/LyricsItem") as GameObject;
        for (int i = 0; i < lyricsPoolMaxNum; i++)
        {
            GameObject lyricsItem = GameObject.Instantiate(lyricsPrefab) as GameObject;
            lyricsItem.transform.SetParent(transform);
            lyricsItem.transform.localPosition = Vector3.zero;
            lyricsItem.transform.localScale = Vector3.one;
            lyricsItem.transform.localRotation = Quaternion.identity;
            RecycleLyricsObject(lyricsItem);
        }
    }

    public GameObject GetLyricsObj(GameObject obj, Transform parentTrans)
    {
        if (lyricsPoolList.Count != 0)
        {
            lyricsObj = lyricsPoolList[0];
            Debug.Log(lyricsObj);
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

    void SetObjectParent(GameObject obj, Transform parentTrans)
    {
        // After re-parenting, the local values are reset so the item sits at the parent's origin
        // with unit scale and no rotation.
        obj.transform.SetParent(parentTrans);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.localRotation = Quaternion.identity;
    }

    public void RecycleLyricsObject(GameObject obj)
    {
        // The item is deactivated before being listed, so pooled items stay hidden until they are
        // reused.
        obj.SetActive(false);
        lyricsPoolList.Add(obj);
    }

    //对象池容器初始化添加所需对象
    public void ResetPool()
    {
        // Awake has already filled the pool, so one call with the default of 30 brings it to 60
        // items.
        GameObject lyricsPrefab = Resources.Load("Prefabs/LyricsItem") as GameObject;
        for (int i = 0; i < lyricsPoolMaxNum; i++)
        {
            lyricsObj = GameObject.Instantiate(lyricsPrefab) as GameObject;
            lyricsObj.transform.SetParent(transform);
            lyricsObj.transform.localPosition = Vector3.zero;
            lyricsObj.transform.localScale = Vector3.one;
            lyricsObj.transform.localRotation = Quaternion.identity;
            RecycleLyricsObject(lyricsObj);
        }
    }
}
