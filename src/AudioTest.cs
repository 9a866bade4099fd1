/*
 * Unity test component that sets up chord recognition through the AudioProcess wrapper and logs
 * each native chord callback. Start runs the setup chain, then wires the start button to a one-off
 * setChordFreArr call and the stop button to pause, and disabling the component also pauses. A
 * separate test path builds an AudioEvent stamped with a native timestamp and hands it to
 * audioDispatch.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using UnityEngine.UI;
using AndroidAudio;
using AudioProcess;
using AOT;

/// <summary>
/// 测试音频Native接口
/// </summary>
public class AudioTest : MonoBehaviour {
    /// <summary>
    /// 和弦音频源
    /// </summary>
    public AudioSource audioScore;


    void Start() {

        //测试接口
         this.initAudioWarp();

        // GameObject.Find returns null when no object named startButton exists, and GetComponent
        // would then throw here.
        GameObject.Find("startButton").GetComponent<Button>().
            onClick.AddListener(delegate () {
                float[] freArr = AudioProcess.AudioProcess.setChordFreArr(new int[] { 0,3,1,0,2,0,3,0});
                Debug.Log(freArr);
            });


        GameObject.Find("stopButton").GetComponent<Button>().
            onClick.AddListener(delegate () {
                AudioProcess.AudioProcess.pause();
            });
    }


    void Update() {
     
    }

    void OnDisable() {
        AudioProcess.AudioProcess.pause();
    }

    void OnDestory() {
        AudioProcess.AudioProcess.pause();
    }


    #region 测试封装接口
    /// <summary>
    /// 初始化封装接口
    /// </summary>
    private void initAudioWarp() {
        //创建接口
        AudioProcess.AudioProcess.create(32000, 16, 1);
        // Setup is done before the chord callback and chord data are registered, and capture is
        // started before chord recognition begins.
        AudioProcess.AudioProcess.audioInit();
        //注册和弦回调
        AudioProcess.AudioProcess.audioCallBackWith<AudioProcess.ChordCallBackDelegate>(new AudioProcess.ChordCallBackDelegate(AudioTest.audioCallBack), 16);
        int[] tuneArr = { 76, 69, 62, 55 };
        AudioProcess.AudioProcess.setChordInfor(tuneArr, 0, 0);
        //开始音频采
        AudioProcess.AudioProcess.start();
        //开始和弦识别
        AudioProcess.AudioProcess.startChordTune();
    }

    /// <summary>
    /// 音频识别回调
    /// </summary>
    /// <param name="statusArr"></param>
    /// <param name="freArr"></param>
    /// <param name="status"></param>
    [MonoPInvokeCallback(typeof(AudioProcess.ChordCallBackDelegate))]
    public static void audioCallBack(IntPtr statusArr, IntPtr freArr, int status, int length) {
        // The method is static and marked MonoPInvokeCallback because AOT builds such as IL2CPP
        // only let static methods marked this way be called from native code. Both buffers are
        // read as length elements, so status values 1, 0, 2 log as "1,0,2," with a trailing comma.
        int[] statusData = PtrConvert.PtrConvert.convertGenericArr<int, int>(statusArr, length);
        float[] freData = PtrConvert.PtrConvert.convertGenericArr<float, float>(freArr, length);
        string str = string.Empty;
        if (statusData != null) {
            for (int i = 0; i < length; i++) {
                str += (statusData[i] + ",");
            }
        }
      Debug.Log("audioCallBack status:" + status + " ,length:" + length +" ,arr: " + str);
    }

    /// <summary>
    /// 音频事件派发
    /// </summary>
    /// <param name="audioEvent"></param>
    private void gameAudioEvent(AudioEvent audioEvent) {
        AudioProcess.AudioProcess.audioDispatch(audioEvent);
    }

    /// <summary>
    /// 测试派发事件的教程（需要教程提供准确的数据类型）
    /// </summary>
    private void dispatchAudioEvent() {
        AudioEvent audioEvt = new AudioEvent();
        audioEvt.timeStamp = getTimeStamp();        //时间戳
        audioEvt.soundArr = new int[2];             //声音值，需要通知教程当前单元需要几根弦
        audioEvt.beatIndex = 1;                     //拍子，需要知道当前是第几拍事件
        audioEvt.duration = 5;                      //持续时间,当前拍子的持续事件
        gameAudioEvent(audioEvt);
    }

    /// <summary>
    /// Native timestamp source used by dispatchAudioEvent, loaded from the AudioProcess_x86
    /// library.
    /// </summary>
    [DllImport("AudioProcess_x86")]
    private static extern ulong getTimeStamp();
    #endregion
}
