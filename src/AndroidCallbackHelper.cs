/*
 * A singleton MonoBehaviour, created when first needed, that passes the native audio-delay
 * calibration result to the delayTimeCallback set by the UI. AudioProcess.onDelayTime queues the
 * call to onDelayTime on the main thread.
 */
using UnityEngine;

/// <summary>
/// 接收原生端（安卓音频引擎）的回调并转给界面；目前回调的是音频延迟校准的结果
/// </summary>
public class AndroidCallbackHelper : MonoBehaviour
{
    public delegate void DelayTimeCallback(float percent, float delayTime);

    private static AndroidCallbackHelper _instance;
    public static AndroidCallbackHelper instance
    {
        get
        {
            // Creates a new GameObject whenever none exists or the previous one was destroyed;
            // init keeps it across scene loads.
            if (_instance == null)
            {
                GameObject go = new GameObject("AndroidCallbackHelper");
                _instance = go.AddComponent<AndroidCallbackHelper>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 校准结果：percent 为可信度，delayTime 为测得的延迟
    /// </summary>
    public DelayTimeCallback delayTimeCallback;

    // 接收对象要跨场景存在
    public void init()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void onDelayTime(float percent, float delayTime)
    {
        if (delayTimeCallback != null)
        {
            delayTimeCallback(percent, delayTime);
        }
    }
}
