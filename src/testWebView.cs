using UnityEngine;

/// <summary>
/// 测试WebView
/// </summary>
public class testWebView : MonoBehaviour {

	/// <summary>
	/// 空物体
	/// </summary>
	GameObject obj1;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start () {
    }
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update () {
	}
}
