/*
 * Returns the cached T, otherwise the first T that FindObjectOfType finds, otherwise a new
 * GameObject with T added. Only a newly created object is marked DontDestroyOnLoad; a found one
 * stays with its scene.
 */
using UnityEngine;

// MonoBehaviour 单例基类：先找场景里已有的组件，没有就建一个以 T 命名的 GameObject 挂上它，切场景不销毁
public class UnitySingleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    _instance = obj.AddComponent<T>();
                    DontDestroyOnLoad(obj);
                }
            }
            return _instance;
        }
    }
}
