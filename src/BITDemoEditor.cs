/*
 * Opens a local video in the media player without autoplay and builds a stave layer in practice
 * mode. A UI slider seeks the video by a fraction of its length. The video length is only known
 * after the player reports metadata, so seeking before then lands at zero. Each time the stave
 * reports a selected beat, that beat's offset time is stored.
 */
using UnityEngine;
using BIT;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using TimeUtil;

public class BITDemoEditor : MonoBehaviour
{
    public MediaPlayer _mediaPlayer;
    public GameObject _staveContentNode;
    public Text _timeText;
    CCStaveLayer _staveLayer;

    /// <summary>
    /// Duration in milliseconds from the player's metadata; stays 0 until MetaDataReady arrives.
    /// </summary>
    float _videoDuration;
    float _beatOffsetTime;
    float _videoOffsetTime;
    // Use this for initialization
    void Start()
    {
        initVideo();
        initStave();
    }


    void initVideo()
    {
        string videoPath = Application.streamingAssetsPath + "/mp4/class.mp4";
        // The listener is registered before the file is opened so that early events such as
        // MetaDataReady are not missed.
        _mediaPlayer.Events.AddListener(OnVideoEvent);
        _mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoPath, false);
    }

    void initStave()
    {
        string gamebgtName = "demo.ralvebex";//游戏用到的bgt文件
        string rightbgtPath = Application.streamingAssetsPath + "/ralvebex/nverqing.ralvebex";//右侧必须显示的bgt文件的路径

        _staveLayer = CCStaveLayer.Create();
        _staveLayer.gameObject.SetActive(true);
        _staveLayer.gameObject.setParent(_staveContentNode);
        _staveLayer.initAudioWarp();
        _staveLayer.initData(gamebgtName, rightbgtPath, ScreenResolution.DefaultRenderInfor);
        _staveLayer.setRecognizeEnable(false);
        _staveLayer.setGameMode(GameMode.GameMode_Practice);
        _staveLayer.enableSelectBeat = true;
        _staveLayer.setBackAudioEnable(false);
        _staveLayer.setStaveShowStyle(StaveShowStyle.BottomHalfScreen);
        _staveLayer.registerSetIndexCallback(onSetIndex);
    }


    // Update is called once per frame
    void Update()
    {

    }

    void onSetIndex(IBITResourceObject resObject, int index, int beatIndex)
    {
        // A beat index of -1 is ignored, so the last stored offset is kept.
        if (beatIndex == -1)
        {
            return;
        }
        _beatOffsetTime = _staveLayer.getBeatIndexOffsetTime(beatIndex);
        Debug.Log("onSetIndex = " + beatIndex + "  ,beatOffsetTime = " + _beatOffsetTime);
    }


    public void OnSliderValueChanged(float value)
    {
        Debug.Log("OnSliderValueChanged = " + value);

        // Slider value times duration gives milliseconds. For example, a 120000 ms video at value
        // 0.25 gives 30000 ms for the label and the seek.
        _videoOffsetTime = _videoDuration * value;
        _timeText.text = TimeUtil.TimeUtil.millisSecToStr((int)_videoOffsetTime, 1, false);
        _mediaPlayer.Control.Seek(_videoOffsetTime);
    }
    public void OnOkButtonClick()
    {

    }

    private void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                break;

            case MediaPlayerEvent.EventType.Started:
                break;

            case MediaPlayerEvent.EventType.FirstFrameReady:
                break;

            case MediaPlayerEvent.EventType.FinishedPlaying:
                break;

            case MediaPlayerEvent.EventType.MetaDataReady:
                // This is the only event that changes state. Others are only logged.
                _videoDuration = mp.Info.GetDurationMs();
                break;
        }

        Debug.Log("OnVideoEvent: " + et.ToString());
    }
}
