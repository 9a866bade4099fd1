/*
 * Matches pitches from the native audio tuner against a rule table and shows the key name and
 * signed offset in two Text fields. setTunerRule installs the table and clears the display;
 * startTune registers the static callback, turns tune calculation on and makes this component the
 * target that the callback forwards to; stopTune turns calculation off and clears the display.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Tuner;

/// <summary>
/// 卡林巴调音器：从麦克风的调音回调中找出正在弹的键和它偏离标准频率的值
/// </summary>
public class KalimbaTuner : MonoBehaviour
{
    /// <summary>
    /// The native callback is static and cannot reach an instance, so the target is stored here.
    /// </summary>
    private static KalimbaTuner instance;

    private TunerRule[] ruleArr;
    private int ruleLength;

    public int currentIndex = -1;   // 当前键在 ruleArr 中的 pos，-1 表示没有识别到
    public float offsetFre;         // 与标准频率之差（Hz），正为偏高
    public bool isRecording;

    public Text keyText;            // 识别到的键名
    public Text offsetText;         // 偏离的赫兹数

    public void setTunerRule(int instrument, TunerRule[] data, int num)
    {
        ruleArr = data;
        // Scanning stops at the shorter of num and the array length, so it never runs past the
        // end.
        ruleLength = Mathf.Min(num, data.Length);
        showTone(-1);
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
        showTone(-1);
    }

    [AOT.MonoPInvokeCallback(typeof(AudioProcess.TuneCallBackDelegate))]
    private static void tuneCallBack(float fre, float amp)
    {
        // A frequency of 0 or less carries no pitch and is ignored.
        if (instance != null && instance.isRecording && fre > 0)
        {
            instance.updateTone(fre);
        }
    }

    private void updateTone(float fre)
    {
        for (int i = 0; i < ruleLength; i++)
        {
            // The first rule whose range holds the frequency wins, so overlapping ranges are
            // resolved by order; with no match, the previous key and offset stay on screen.
            if (fre >= ruleArr[i].minFre && fre <= ruleArr[i].maxFre)
            {
                // Example: standard 261.6 Hz and detected 263.0 Hz give +1.4.
                offsetFre = fre - ruleArr[i].fre;
                // showTone indexes ruleArr with this pos, so each rule's pos must equal its
                // position in the array.
                showTone(ruleArr[i].pos);
                return;
            }
        }
    }

    // 显示当前键与偏移，-1 时清空
    private void showTone(int index)
    {
        currentIndex = index;
        if (index < 0)
        {
            offsetFre = 0;
        }
        keyText.text = index < 0 ? string.Empty : ruleArr[index].name;
        // Positive and negative values get a sign, for example 1.44 shows as +1.4Hz, and exactly 0
        // shows 0.0Hz.
        offsetText.text = index < 0 ? string.Empty : offsetFre.ToString("+0.0;-0.0;0.0") + "Hz";
    }
}
