/*
 * A lazily created MonoBehaviour that persists across scenes. It pings an IP address with Unity's
 * Ping inside a coroutine and passes the domain, the ip and the ping time to a callback. SendPing
 * returns without calling back when ip is empty or callback is null. When the device is offline it
 * reports -1 at once instead of starting the coroutine.
 */
using System.Collections;
using System;
using UnityEngine;
using LitJson;

public class UnityPingTool : MonoBehaviour
{
	private static UnityPingTool _instance;

	/// <summary>
	/// The first access creates a GameObject that survives scene loads. Later accesses reuse that
	/// same component.
	/// </summary>
	public static UnityPingTool Instance {
		get {
			if (_instance == null) {
				GameObject go = new GameObject ();
				go.name = "UnityPingTool";
				_instance = go.AddComponent<UnityPingTool> ();
				DontDestroyOnLoad (go);
			}

			return _instance;
		} 
	}

	private static int s_timeout = 3;

	/// <summary>
	/// ping
	/// domain,ip 反馈回来的参数
	/// callback 反馈回来的执行函数
	/// </summary>
	/// <param name="domain">Domain.</param>
	/// <param name="ip">Ip.</param>
	public void SendPing(string domain,string ip,Action<string,string,int> callback)
	{
		if (string.IsNullOrEmpty (ip)) {
			return;
		}
		if (callback == null) {
			return;
		}
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			callback.Invoke(domain,ip,-1);
			return;
		}
		
		StartCoroutine(PingConnect(domain,ip,callback));
	}
	
	private IEnumerator PingConnect(string domain,string ip,Action<string,string,int> callback)
	{
		Ping ping = new Ping(ip);
		int addTime = 0;
		// s_timeout seconds of 0.1 s polls, which is 30. The check runs before the increment, so
		// the timeout fires on the 32nd wait, after about 3.2 s.
		int requestCount = s_timeout * 10;
		
		while(!ping.isDone)
		{
			yield return new WaitForSeconds(0.1f);
			//把监听过期功能改在这里实现，可以使用协程控制，不用跳出协程
			if (addTime > requestCount)
			{
				addTime = 0;
				if (callback != null)
				{
					// On timeout the callback receives whatever ping.time holds while the ping is
					// still unfinished.
					callback.Invoke(domain,ip,ping.time);
				}
				
				yield break;
			}
			addTime++;
		}
		if (ping.isDone)
		{
			if (callback != null)
			{
				callback.Invoke(domain,ip,ping.time);
			}
			
			yield return null; //请求结束
		}
	}
}
