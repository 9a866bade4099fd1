/*
 * Keeps reusable GameObjects per string key. CreatePool registers a prefab, GetObj hands back a
 * stored object or clones the prefab, and PushObj deactivates an object and stores it for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoolMgr
{
	
	Dictionary<string, List<GameObject>> poolDic = new Dictionary<string, List<GameObject>>();
	List<GameObject> poolList;
	
	public void CreatePool(string type, GameObject prefab)
	{
		if (!poolDic.ContainsKey(type))
		{
			poolList = new List<GameObject>();
			poolList.Add(prefab);
			poolDic.Add(type, poolList);
		}
	}
	
	public GameObject GetObj(string type)
	{
		if (poolDic.ContainsKey(type)  )
		{
			GameObject go;
			// Index 0 holds the registered prefab, so a count above one means a pushed object is
			// waiting. The prefab itself is only cloned, never handed out.
			if (poolDic[type].Count > 1)
			{
				go = poolDic[type][1];
				poolDic[type].Remove(go);
			}
			else
			{
				go = UnityEngine.Object.Instantiate(poolDic[type][0]);
			}
			go.SetActive(true);
			return go;
		}
		Debug.LogError("请创建");
		return null;
	}
	
	public void PushObj(string type, GameObject go)
	{
		if (poolDic.ContainsKey(type))
		{
			go.SetActive(false);
			poolDic[type].Add(go);
		}
	}
}
