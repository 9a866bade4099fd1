using UnityEngine;
using Assets.Scripts.Tuner;

/// <summary>
/// 卡林巴调音器：从麦克风的调音回调中找出正在弹的键和它偏离标准频率的值
/// </summary>
public class KalimbaTuner : MonoBehaviour
{
    private static KalimbaTuner instance;

    private TunerRule[] ruleArr;
    private int ruleLength;

    public int currentIndex = -1;   // 当前键在 ruleArr 中的 pos，-1 表示没有识别到
    public float offsetFre;         // 与标准频率之差（Hz），正为偏高
    public bool isRecording;

    public void setTunerRule(int instrument, TunerRule[] data, int num)
    {
        ruleArr = data;
        ruleLength = Mathf.Min(num, data.Length);
        currentIndex = -1;
        offsetFre = 0;
    }

    public void startTune()
    {
        instance = this;
        AudioProcess.AudioProcess.audioCallBackWith<AudioProcess.TuneCallBackDelegate>(tuneCallBack, 2);
        AudioProcess.AudioProcess.enableTuneCal(1);
        isRecording = true;
    }

    public void stopTune()
    {
        AudioProcess.AudioProcess.enableTuneCal(0);
        isRecording = false;
        currentIndex = -1;
        offsetFre = 0;
    }

    [AOT.MonoPInvokeCallback(typeof(AudioProcess.TuneCallBackDelegate))]
    private static void tuneCallBack(float fre, float amp)
    {
        if (instance != null && instance.isRecording && fre > 0)
        {
            instance.updateTone(fre);
        }
    }

    private void updateTone(float fre)
    {
        for (int i = 0; i < ruleLength; i++)
        {
            if (fre >= ruleArr[i].minFre && fre <= ruleArr[i].maxFre)
            {
                currentIndex = ruleArr[i].pos;
                offsetFre = fre - ruleArr[i].fre;
                return;
            }
        }
    }
}
