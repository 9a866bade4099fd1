/*
 * Runs a one-time audio latency calibration panel. Start sets up the native audio processor and
 * makes sure the test mp3 exists under persistentDataPath. If it is missing, a coroutine copies it
 * from StreamingAssets, and copyOk registers it as a track. The calibrate button starts the delay
 * test, whose result comes back through onDelayTimeCallback. On success that callback stores the
 * offset in ApplicationData and, five seconds later, runs okCallback and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using Assets.Scripts.Utils;


public class CalibratePanel : MonoBehaviour
{
	public Callback okCallback;
  public Text descText;
  public GameObject buttonObj;
  string audioPath;

  void Start()
  {
    audioPath = Application.persistentDataPath + "/mp3/test.mp3";
    // The native delay test reports through this hook, so it must be assigned before
    // testDeviceAudioDelay runs.
    AndroidCallbackHelper.instance.delayTimeCallback = onDelayTimeCallback; 
    AudioProcess.AudioProcess.create (32000, 1, 1);
    AudioProcess.AudioProcess.start ();

    if (!File.Exists(audioPath))
    {
      StartCoroutine (copyRalvebexFile("test.mp3"));
    } 
    else
    {
      copyOk ();
    }
  }

  void copyOk()
  {
    AudioProcess.AudioProcess.addAudioTrackFileName (audioPath, AudioProcess.AudioProcess.AudioType.kAudioTypeMIDIMessage);
  }

  void OnDisable()
  {
    AudioProcess.AudioProcess.free ();
  }

  public void OnBackButtonClick()
	{
    PanelManager.Instance.Close(UIName.CalibratePanel);
	}

  public void OnCalibrateButtonClick()
  {
    buttonObj.SetActive (false);
    descText.text = "正在校准，请稍等片刻...";
    AudioProcess.AudioProcess.testDeviceAudioDelay (audioPath);
  }

  void onDelayTimeCallback(float percent, float timeOffset)
  {
    // A percent of 0.1 or less counts as failure and re-shows the button for a retry; for example,
    // 0.05 fails and 0.2 succeeds.
    if (percent > 0.1f)
    {
      descText.text = "校准完成，正在进入...";
      Singleton<ApplicationData>.Instance.android_audio_delay = timeOffset;
      Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "timeOffset="+timeOffset+" ,percent=" + percent); 
      // The five-second delay leaves the completion text and the offset tip on screen before the
      // panel closes.
      Invoke ("callbackAndClose", 5);
    }
    else
    {
      descText.text = "校准失败，请重试...";
      buttonObj.SetActive (true);
    }
  }

  void callbackAndClose()
  {
    // With no callback set, the panel stays open after a successful calibration.
    if (okCallback != null)
    {
      okCallback ();
      PanelManager.Instance.Close(UIName.CalibratePanel);
    }
  }

  public static void OpenPanel(Callback callback)
  {
		PanelManager.Instance.OpenPanle(UIName.CalibratePanel, null);
    // okCallback is assigned after the panel opens; it only has to be in place before
    // callbackAndClose runs.
    PanelManager.Instance.GetGameObject (UIName.CalibratePanel).GetComponent<CalibratePanel> ().okCallback = callback;
	}

  public delegate void Callback();
  public static bool wasCalibrated()
  {
    // A value of -1 marks an uncalibrated Android device; other platforms always count as
    // calibrated.
    if (PlatformUtil.isAndroid () && Singleton<ApplicationData>.Instance.android_audio_delay == -1)
    {
      return false;
    }
    return true;
  }

  IEnumerator copyRalvebexFile(string fileName)
  {
    string src = Application.streamingAssetsPath + "/mp3/" + fileName;

    WWW www = new WWW (src);  
    yield return www;  

    // On a load error nothing is written and copyOk is skipped, so no track is added.
    if (!string.IsNullOrEmpty (www.error))
    {
      Debug.Log ("www.error:" + www.error);
    }
    else
    {
      Debug.Log ("ralvebex www.bytes.Length:"+www.bytes.Length);
      if (!Directory.Exists (Application.persistentDataPath + "/mp3/"))
      {
        Directory.CreateDirectory (Application.persistentDataPath + "/mp3/");
      }
      FileStream fs = File.Create(audioPath);
      fs.Write(www.bytes, 0, www.bytes.Length);
      fs.Flush();
      fs.Close();
      Debug.Log ("move ralvebex to "+audioPath);

      copyOk ();
    }
    // This runs on both the error and the success path.
    www.Dispose();
  }

}
