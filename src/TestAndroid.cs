/*
 * Runs a video test screen. Awake finds the UI children by name, wires their listeners and opens a
 * video file through the AVPro MediaPlayer without autoplay. Playback starts only when the player
 * raises ReadyToPlay, and MetaDataReady stores the duration that bounds typed seek times and fills
 * the timeline and labels. The seek box, slider and seek button each turn their value into
 * milliseconds and call SeekFast. Update copies the current time into the time label and the seek
 * box during playback, and pressing the slider pauses playback first so Update stops rewriting
 * those fields.
 */
using UnityEngine.UI;
using UnityEngine;
using Assets.Scripts.Utils;
using RenderHeads.Media.AVProVideo;
using UtilExtend;
using TimeLine;
public class TestAndroid : MonoBehaviour {
    
    public MediaPlayer mediaPlayer;
    private GameObject videoLayer;
    private GameObject playObj;
    private Button playBtn;
    private Button seekBtn;
    private Text playText;
    private Text currentTimeText;
    private Text durationText;
    private TimeLineSlider timeLineBar;
    private Slider videoSeekSlider;
    private InputField seekToInput;
    private string videoPath;
    /// <summary>
    /// Duration in milliseconds, set on MetaDataReady; it stays 0 until then, so updateTime accepts
    /// only 0 or 1 before metadata arrives.
    /// </summary>
    private int videoDuration;
	// Use this for initialization
    void Awake() {
        ScreenResolution.SetAppropriateResolution(true);
        videoLayer = GameObjectPanelExtend.getChildByName(gameObject, "VideoLayer");

        playObj = GameObjectPanelExtend.getChildByName(gameObject, "Button");

        playBtn = playObj.GetComponent<Button>();

        playText = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(gameObject, "Button"), "Text").GetComponent<Text>();

        currentTimeText = GameObjectPanelExtend.getChildByName(gameObject, "CurrentTimeText").GetComponent<Text>();

        durationText = GameObjectPanelExtend.getChildByName(gameObject, "DurationText").GetComponent<Text>();

        videoSeekSlider = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(gameObject, "VideoControl"), "VideoSeekSlider").GetComponent<Slider>();

        // Same object as videoSeekSlider: the plain Slider gives the seek value, and the
        // TimeLineSlider supplies the pointer-down callback and takes the total time.
        timeLineBar = GameObjectPanelExtend.getChildByName(GameObjectPanelExtend.getChildByName(gameObject, "VideoControl"), "VideoSeekSlider").GetComponent<TimeLineSlider>();

        seekToInput = GameObjectPanelExtend.getChildByName(gameObject, "SeekToInput").GetComponent<InputField>();

        seekBtn = GameObjectPanelExtend.getChildByName(gameObject, "SeekBtn").GetComponent<Button>();

        playBtn.onClick.AddListener(this.onPlayClick);

        

        videoPath = Application.streamingAssetsPath + "/mp4/" + "class.mp4";

        if (PlatformUtil.isAndroid())
        {
            // On Android the streaming-assets path is replaced by a fixed absolute path on device
            // storage, which the AbsolutePathOrURL location below accepts as it stands.
            videoPath = "/storage/emulated/0/0/test03.mp4";
        }

        // The last argument turns off autoplay; play() is called from OnVideoEvent once
        // ReadyToPlay arrives.
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoPath, false);

        mediaPlayer.Events.AddListener(this.OnVideoEvent);

        mediaPlayer.SetDebugGuiEnabled(true);

        videoSeekSlider.onValueChanged.AddListener(onSlideVideoChanged);
        timeLineBar.setOnPointerDownCallback(this.OnSliderPointerDown);
        
        seekToInput.onEndEdit.AddListener(onInputEnd);

        seekBtn.onClick.AddListener(onSeekClick);
    }

    private void onInputEnd(string str)
    {
        checkInput(str);
    }

    private void reset()
    {
        string str = TimeUtil.TimeUtil.millisSecToStr(0, 1);
        seekToInput.text = str;
    }

    private void updateTime(int time, bool needCallback)
    {
        // Accepts 0 through duration+1 ms; with a 60000 ms video, 60001 is shown and 60002 resets
        // the box to zero.
        if (time >= 0 && time <= this.videoDuration + 1)
        {
            string str = TimeUtil.TimeUtil.millisSecToStr(time, 1);
            seekToInput.text = str;
        }
        else
        {
            reset();
        }
    }

    private void checkInput(string str)
    {

        // Plain integers are taken as milliseconds ("1500" gives 1500); any other text goes
        // through timerStrToMilliSecond, and a negative result or empty input resets the box.
        int time = 0;
        if (string.IsNullOrEmpty(str))
        {
            reset();
        }
        else if (int.TryParse(str, out time))
        {
            updateTime(time, true);
        }
        else
        {

            time = TimeUtil.TimeUtil.timerStrToMilliSecond(str);
            if (time < 0)
            {
                reset();
            }
            else
            {
                updateTime(time, true);
            }

        }
    }

    private void onSeekClick()
    {
        string str = seekToInput.text;
        
        // The box normally holds the formatted string written by checkInput or Update, so parsing
        // it back gives the target in milliseconds.
        int time = TimeUtil.TimeUtil.timerStrToMilliSecond(str);

        seekVideo(time);

    }

    private void OnSliderPointerDown()
    {
        // Pausing here keeps Update, which writes only while playing, from overwriting the labels
        // during a drag.
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
            if (mediaPlayer.Control.IsPlaying())
            {
                mediaPlayer.Control.Pause();
            }


        }
    }

    private void seekVideo(int ms)
    {
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
            mediaPlayer.Control.SeekFast(ms);
            int time = ms;
            if (currentTimeText != null)
            {
                currentTimeText.text = TimeUtil.TimeUtil.millisSecToStr(time, 1);
            }


        }
    }

	private void  onSlideVideoChanged(float value) {
		if (mediaPlayer != null && mediaPlayer.Control != null && videoSeekSlider != null && mediaPlayer.Info!=null) {
			
            // The slider value is used as a fraction of the duration: 0.25 on an 80000 ms video
            // seeks to 20000 ms.
            mediaPlayer.Control.SeekFast(videoSeekSlider.value*mediaPlayer.Info.GetDurationMs()); 
            int time = (int)(videoSeekSlider.value * mediaPlayer.Info.GetDurationMs());
            if (currentTimeText != null)
            {
                currentTimeText.text = TimeUtil.TimeUtil.millisSecToStr(time, 1);
            }
		}
	}
		

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        
        switch (et) {
		case MediaPlayerEvent.EventType.ReadyToPlay:
            play();
			break;
		case MediaPlayerEvent.EventType.Started:break;
		case MediaPlayerEvent.EventType.FirstFrameReady :break;
		case MediaPlayerEvent.EventType.FinishedPlaying:break;
        case MediaPlayerEvent.EventType.MetaDataReady:
                
                
                // Caches the duration for the range check in updateTime and pushes it to the
                // timeline bar and the duration label.
                videoDuration = (int)mediaPlayer.Info.GetDurationMs();
                if (timeLineBar != null) {
                    timeLineBar.setTotalTime(videoDuration);
                }

                if (currentTimeText != null)
                {
                    currentTimeText.text = TimeUtil.TimeUtil.millisSecToStr(0, 1);
                }
                if (durationText != null)
                {
                    durationText.text = TimeUtil.TimeUtil.millisSecToStr(videoDuration, 1);
                }
            
            break;
		}

        Debug.Log("OnVideoEvent: " + et.ToString());
	}

    void play()
    {
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
            mediaPlayer.Control.Play();
            // Sets the button label to the pause text, matching what the next click in onPlayClick
            // will do.
            playText.text = "暂停";
        }
    }

	private void onPlayClick()
	{
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
		    // Toggles by the player's own playing state rather than a local flag, and sets the
		    // label to the opposite action.
		    if (mediaPlayer.Control.IsPlaying()) {
                mediaPlayer.Control.Pause();
				playText.text =  "播放";
			} else {
                mediaPlayer.Control.Play();
				playText.text =  "暂停";
			}
		}
	
	}

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (mediaPlayer != null && mediaPlayer.Control != null)
        {
            if (mediaPlayer.Control.IsPlaying())
            {
                int time = (int)mediaPlayer.Control.GetCurrentTimeMs();
                string str = TimeUtil.TimeUtil.millisSecToStr(time, 1);
                if (currentTimeText != null)
                {
                    currentTimeText.text = str;

                }
                // Writing the seek box every frame while playing replaces anything typed into it
                // until playback is paused.
                if (seekToInput != null)
                {
                    seekToInput.text = str;
                }
            }
        }
	}

}
