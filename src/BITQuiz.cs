/*
 * Presents a quiz resource by handing it to the shared AnswerModule singleton and passing its
 * results back out. Show casts the resource data to SampleData, takes its url, points the module's
 * answer-over and end hooks at this object, and then calls Init under the parent's transform. The
 * forwarding methods read the registered callbacks at call time, so the callbacks may be
 * registered before or after Show, as long as this happens before the module fires. Hidden closes
 * the module and hides this object.
 */
using System;
using BIT;
using UnityEngine;
using UnityEngine.UI;

public class BITQuiz : MonoBehaviour, IBITResourceObject
{
    private BITResource _curBITResource;
    AnswerModule.OnAnswerOverDel resultCallback;
    System.Action endCallback;
    /// <summary>
    /// Loads and instantiates the prefab and returns it inactive.
    /// </summary>
    public static BITQuiz Create()
    {
        GameObject bitExpState = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Event/BITQuiz")) as GameObject;
        BITQuiz be = bitExpState.GetComponent<BITQuiz>();
        bitExpState.SetActive(false);
        return be;
    }

    public void registerAnswerCallback(AnswerModule.OnAnswerOverDel cak)
    {
        resultCallback = cak;
    }

    public void registerEndCallback(System.Action cak)
    {
        endCallback = cak;
    }

    /// <summary>
    /// The JSON string from the module is passed on unchanged; with no callback registered, it is
    /// dropped.
    /// </summary>
    void onResultCallback(string json)
    {
        if (resultCallback != null)
            resultCallback(json);
    }

    void onEndCallback()
    {
        if (endCallback != null)
        {
            endCallback();
        }
    }

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
    }

    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1)
    {
    }

    public void DoEvent(BITEvent bitEvent, int curTime)
    {
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public void Hidden()
    {
        // Closes the shared module first, so the quiz UI built under the parent goes away as well
        // as this object.
        Singleton<AnswerModule>.Instance.Close();
        if (this.gameObject != null)
        {
            GameObjectPanelExtend.setVisible(this.gameObject, false);
        }
    }

    public bool isShowing()
    {
        return GameObjectPanelExtend.isVisible(this.gameObject);
    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {

    }

    public void onClose()
    {
    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {

    }

    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {

    }

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {

    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        _curBITResource = bitResource;
        SampleData data = (SampleData)bitResource.data;
        string url = data.url;
        // The hooks are set before Init, so any callback raised during initialisation already
        // reaches this object.
        Singleton<AnswerModule>.Instance.onAnswerOverCall = onResultCallback;
        Singleton<AnswerModule>.Instance.onEndCallback = onEndCallback;
        Singleton<AnswerModule>.Instance.Init(parent.transform,url);
    }

    public void ShowEvent(GameObject parent,BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        Show(parent,bitResource, mode);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
