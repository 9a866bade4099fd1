/*
 * Plays an intro video and shows a skip button once 5 s of playback have passed, or earlier
 * through showSkipButton. Both skipping and the video's FinishedPlaying event close the panel by
 * deactivating it and removing it from its parent.
 */
using UnityEngine;
using Umeng;
using Assets.Scripts.Utils;
using RenderHeads.Media.AVProVideo;
using UtilExtend;

public class IntroPanel : MonoBehaviour
{
	public delegate void StartDelegate ();

	public event StartDelegate getStartCallback;

	public GameObject skipButton;
	public MediaPlayer mediaPlayer;

	private bool buttonShow = false;
	private bool request1 = false;
	private bool request2 = false;

	// Use this for initialization
	void Start ()
	{
		skipButton.SetActive (false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The check runs only until the button is shown, and only once the media reports a
		// positive duration, so it waits for the video to be loaded.
		if (!buttonShow && mediaPlayer != null && mediaPlayer.Info != null && mediaPlayer.Info.GetDurationMs () > 0) {
			float time = mediaPlayer.Control.GetCurrentTimeMs ();
			// The time is in milliseconds, so 5 * 1000 is five seconds.
			if (time >= 5 * 1000) {
				buttonShow = true;
				skipButton.SetActive (true);
			}
		}
	}

	public void showSkipButton ()
	{
		buttonShow = true;
		skipButton.SetActive (true);
	}

	public void skipButtonClick ()
	{
		// The video is stopped and closed before the panel goes away; a natural finish closes the
		// panel without these two calls.
		mediaPlayer.Stop ();
		mediaPlayer.CloseVideo ();
		closePanel ();
	}

	/// <summary>
	/// Every event is logged, but only FinishedPlaying acts.
	/// </summary>
	public void OnVideoEvent (MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
	{
		Debug.Log ("OnVideoEvent: " + et.ToString ());
		switch (et) {
			case MediaPlayerEvent.EventType.ReadyToPlay:
				break;

			case MediaPlayerEvent.EventType.Started:
				break;

			case MediaPlayerEvent.EventType.FirstFrameReady:
				break;

			case MediaPlayerEvent.EventType.FinishedPlaying:
				closePanel ();
				break;
			case MediaPlayerEvent.EventType.Unstalled:
				break;

			case MediaPlayerEvent.EventType.MetaDataReady:
				break;
		}
	}

	private void closePanel ()
	{
		gameObject.SetActive (false);
		gameObject.removeFromParent ();
	}
}
