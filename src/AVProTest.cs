/*
 * Loads a bundled mp4 from streaming assets into an AVPro Video MediaPlayer at start with autoplay
 * on, and gives UI handlers to pause, play, jump to 5000 ms or seek by slider; video events are
 * only logged.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;

public class AVProTest : MonoBehaviour {

    public MediaPlayer mediaPlayer;

	// Use this for initialization
	void Start () {
       string videosrcURL = Application.streamingAssetsPath+"/mp4/class.mp4";
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videosrcURL, true);
    }

    // Update is called once per frame
    void Update () {

    }

    public void pause()
    {
        mediaPlayer.Control.Pause();
    }

    public void seek()
    {
        mediaPlayer.Control.Seek(5000);
    }

    public void play()
    {
        mediaPlayer.Control.Play();
    }

    //onSlider回调
    public void onSliderValueChange(float value) {
        // The slider value is a 0–1 fraction of the duration, so 0.5 on a 120000 ms clip seeks to
        // 60000 ms, then pauses.
        float msVideoTimeline = mediaPlayer.Info.GetDurationMs() * value; //msVideoTimeline = 存放在ms单位的播放时间
        mediaPlayer.Control.Seek(msVideoTimeline); //设置ms单位的时间到AVProVideo.Seek()
        mediaPlayer.Control.Pause();
    }

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        Debug.Log("On BITVideoPlayer VideoEvent: " + et.ToString());
    }
}
