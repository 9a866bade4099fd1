/*
 * Runs an Android tuner test screen. Start creates the native audio engine, opens and starts a
 * recorder, switches to tuner mode and registers a static frequency callback. The callback queues
 * each frequency onto the on-screen label through Loom, reaching the component through a static
 * instance set in OnEnable. OnDestroy leaves tuner mode and stops recording, and the back button
 * asks the scene manager to return to the previous scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UtilExtend;
using BestHTTP;
using AudioProcess;
using AndroidAudio;
using AOT;
public class TestAndroidTunerCallback : MonoBehaviour
{
    /// <summary>
    /// Static handle used by tuneCallBack, which must itself be static to be marshalled to native
    /// code under AOT; set in OnEnable.
    /// </summary>
    private static TestAndroidTunerCallback instance;
    private Text textFre;

    private bool isRecording = false;

    private GameObject BackObj;

    // Use this for initialization
    void Awake()
    {
        BackObj = GameObjectPanelExtend.getChildByName(gameObject, "Back");
        textFre = GameObjectPanelExtend.getChildByName(gameObject, "Text").GetComponent<Text>();
    }
    void Start()
    {
        EventTriggerListener.Get(BackObj).onClick = backClick;
        startTuner();
    }

    void backClick(GameObject go, PointerEventData eventData)
    {
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

    void startTuner()
    {
        Debug.Log("Android Tuner start__________________");
        // The flag keeps a second call from creating the engine and recorder again.
        if (!isRecording)
        {
            AndroidAudio_Internal.createEngine();//创建接受引擎
            AndroidAudio_Internal.createAudioRecorder(32000);//打开录音
            AndroidAudio_Internal.startRecording();//开始录音
            AndroidAudio_Internal.setAudioMode(0);//tuner mode

            AndroidAudio.AndroidAudio.registerTunerCallBack<AudioProcess.TuneCallBackDelegate>(tuneCallBack, 0);

            isRecording = true;
        }
    }

    [MonoPInvokeCallback(typeof(AudioProcess.TuneCallBackDelegate))]
    static public void tuneCallBack(float fre, float amp)
    {
        Debug.Log("tuneLandCallBack fre:_____________" + fre);
        if (instance.isRecording)
        {

            // The label change is handed to Loom's main-thread queue, since the native callback
            // may arrive on another thread.
            Loom.QueueOnMainThread(() =>
            {
                instance.textFre.text = "Fre: " + fre;
            }
            );
        }
    }

    void OnDestroy()
    {
        Android_Tune_Stop();

    }
    void Android_Tune_Stop()
    {
        Debug.Log("Android Tuner stop___________________");
        AndroidAudio_Internal.setAudioMode(-1);
        AndroidAudio_Internal.stopRecording();//stop tuner
        // Clearing the flag makes any later callback skip the label update.
        isRecording = false;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Android_Free()
    {
        AndroidAudio_Internal.shutdown();//释放底层逻辑
    }
    void OnEnable()
    {
        instance = this;
    }
    void Update()
    {


    }
}
