/*
 * Wraps an AVPro media player as a playable lesson resource. Create instantiates a hidden copy of
 * a prefab, Show attaches it to a parent and opens the resource's local video file, and BITPlay
 * and BITPause drive it from timeline events. Clicks on its play and remove buttons go through
 * onPlay and onClose, which report back through callbacks registered beforehand. Awake hooks the
 * player's events so the end-of-playback callback can fire. Play, Pause, Seek and BITPlay do
 * nothing while the object is inactive, so Show must run before them.
 */
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using System.IO;
using BIT;

public class BITVideoPlayer : MonoBehaviour, IBITResourcePlayObject
{
    public MediaPlayer _mediaPlayer;
    public DisplayUGUI _displayUGUI;

    /// <summary>
    /// Last resource shown; its id decides whether Show reopens a file or just rewinds.
    /// </summary>
    BITResource _curBITResource;
    onResRemoveCallBack removeCallback;
    onPlayCallBack playCallback;
    onPauseCallBack pauseCallback;
    onScrollCallBack scrollCallback;

    // 播放结束
    onEndCallBack endCallback;

    public bool isShowing()
    {
        return gameObject.isVisible();
    }

    public static BITVideoPlayer Create()
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/BITVideoPlayer");

        GameObject clone = GameObject.Instantiate(prefab);
        BITVideoPlayer bitVideoPlayer = clone.GetComponent<BITVideoPlayer>();
        // Starts hidden; Show activates it.
        clone.SetActive(false);

        return bitVideoPlayer;
    }

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        Show(parent, bitResource, mode);

    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        gameObject.setParent(parent);
        gameObject.SetActive(true);
        resetShowMode(mode, parent);

        // Same resource again: rewind to the start instead of reopening the file.
        if (_curBITResource != null && _curBITResource.id == bitResource.id)
        {
            this._mediaPlayer.Control.Seek(0);

            
        }
        else
        {
            // Stored before the file check, so a missing file still counts as shown, and a repeat
            // Show with this id only seeks.
            _curBITResource = bitResource;
            SampleData data = (SampleData)bitResource.data;
            string url = data.url;

            string fileUrl = Util.URLtoLessonPath(url, Singleton<LessonData>.Instance.getCurrentLessonId(), true);
            {
                if (File.Exists(fileUrl))
                {
                    // Opened without autoplay; playback starts only through Play.
                    this._mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, fileUrl, false);
                }
            }

        }


    }

    void resetShowMode(BITShowMode mode, GameObject parent)
    {
        // Record and Master use the same fixed placement, Branch fills the parent, and any other
        // mode keeps the current layout.
        switch (mode)
        {
            case BITShowMode.BITShowMode_Record:
                gameObject.setPosition(-20, -100);
                gameObject.setContentSize(new Vector2(500f, 400f));
                break;
            case BITShowMode.BITShowMode_Master:
                gameObject.setPosition(-20, -100);
                gameObject.setContentSize(new Vector2(500f, 400f));
                break;
            case BITShowMode.BITShowMode_Branch:
                gameObject.setPosition(0, 0);
                gameObject.setContentSize(parent.getContentRectSize());
                break;
        }
    }

    public void Hidden()
    {
        // Pause runs first because it does nothing once the object is inactive.
        this.Pause();

        gameObject.SetActive(false);
    }

    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1)
    {
        if (isActiveAndEnabled)
        {
            // Example: x = 0.25 on a 200000 ms video gives a start of 50000; with curTime 12000
            // and absoluteTime 10000 the delta is 2000, so it seeks to 52000.
            BITEvent_Play data =  (BITEvent_Play)bitEvent.obj;
            float progress = data.x;

            float durationMs = this._mediaPlayer.Info.GetDurationMs();
            float startMs = durationMs * progress;

            float deltaMs = (float)(curTime - bitEvent.absoluteTime);
            float seekMs = startMs + deltaMs;

            this._mediaPlayer.Control.Seek(seekMs);

            if (isPlay)
            {
                this.Play();
            }
        }
    }

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
        // The event and userPaused are ignored; only the player is paused.
        this.Pause();

        // 视频不需要求seek位置
    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {

    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {
    }

    public void DoEvent(BITEvent bitEvent, int curTime)
    {
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            closeObj.setAnchorsPoint(new Vector2(0f, 1f));
            closeObj.setParent(gameObject);

            Button closeBtn = closeObj.GetComponent<Button>();
            if (closeBtn != null)
            {
                closeBtn.onClick.AddListener(() => { onClose(); });
            }
        }

        // The remove callback is stored even when no close object is given.
        this.removeCallback = callback;
    }

    public void registerOpreateCallback(GameObject oprateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(gameObject, BIT.ResourceType.ResourceType_Video, new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f));
            EventTriggerListener.Get(itemOperate.removeObj).onClick = onRemoveClick;

            EventTriggerListener.Get(itemOperate.playObj).onClick = onPlayClick;
        }

        // Overwrites any remove callback set by registerRemoveCallback.
        this.removeCallback = callback;
    }

    public void onPlayClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Toggles: a playing video is paused, anything else is played.
        bool isPlay = false;
        if (_mediaPlayer != null) 
        {
            isPlay = _mediaPlayer.Control.IsPlaying();
        }

        onPlay(!isPlay);
    }

    void onPlay(bool isPlay)
    {
        float progress = 0f;

        // Duration defaults to 1, and progress stays 0 when there is no player or the duration is
        // not positive, which avoids dividing by zero.
        float durationMs = 1f;
        float currentMs = 0f;
        if (_mediaPlayer != null)
        {
            currentMs = _mediaPlayer.Control.GetCurrentTimeMs();
            durationMs = _mediaPlayer.Info.GetDurationMs();
        
            if (durationMs > 0f)
            {
                progress =  currentMs / durationMs;
            }
        }

        if (isPlay)
        {
            // The play callback gets the progress fraction before playback starts, e.g. 30000 ms
            // into 120000 ms reports 0.25.
            playCallback(this, 1f, -1, progress, 0);
            this.Play();
        }
        else
        {
            // Paused before reporting, so the callback sees a stopped player.
            this.Pause();
            pauseCallback(this, progress);
        }
    }

    public void onRemoveClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
    {
        onClose();
    }
    public void onClose()
    {
        if (removeCallback != null)
        {
            // The owner is told before the object is hidden.
            removeCallback(this);
        }

        gameObject.SetActive(false);
    }

    void Awake()
    {
        // Registered once per instance so FinishedPlaying can reach endCallback.
        this._mediaPlayer.Events.AddListener(OnVideoEvent);
    }

    public void Load(string url)
    {
        this._mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, false);
    }
    public void Play()
    {
        
        Debug.Log("BITVideoPlayer Play");
        // Ignored while inactive; call Show first.
        if (isActiveAndEnabled)
        {
            this.Pause();
            this._mediaPlayer.Control.Play();
        }
        
    }

    public void Pause()
    {
        if (isActiveAndEnabled)
        {
            Debug.Log("BITVideoPlayer Pause");
            this._mediaPlayer.Control.Pause();
        }
    }

    public void Seek(float timeMs)
    {
        if (isActiveAndEnabled)
        {
            this._mediaPlayer.Control.Seek(timeMs);

            Debug.Log("BITVideoPlayer seek " + timeMs);
        }
    }

    public void setSpeed(float value)
    {
        // Guarded against a missing player or control, whereas Play, Pause and Seek check only
        // isActiveAndEnabled.
        if (_mediaPlayer != null && _mediaPlayer.Control != null)
        {
            this._mediaPlayer.Control.SetPlaybackRate(value);
        }
    }

    public void setVolume(float value)
    {
        if (_mediaPlayer != null && _mediaPlayer.Control != null)
        {
            this._mediaPlayer.Control.SetVolume(value);
        }
    }

    public void setMuteAudio(bool mute)
    {
        if (_mediaPlayer != null && _mediaPlayer.Control != null)
        {
            this._mediaPlayer.Control.MuteAudio(mute);
        }
    }

    public void setUVRect(Rect rect)
    {
        _displayUGUI.uvRect = rect;
    }

    public void setScaleMode(ScaleMode mode)
    {
        _displayUGUI._scaleMode = mode;
    }

    /// <summary>
    /// Each register method keeps a single callback, so registering again replaces the previous
    /// one.
    /// </summary>
    public void registerPlayCallback(onPlayCallBack callback)
    {
        playCallback = callback;
    }

    public void registerPauseCallback(onPauseCallBack callback)
    {
        pauseCallback = callback;
    }

    public void registerEndCallback(onEndCallBack callback)
    {
        endCallback = callback;
    }

    public void registerScrollCallback(onScrollCallBack callback)
    {
        scrollCallback = callback;
    }

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        Debug.Log("On BITVideoPlayer VideoEvent: " + et.ToString());
        // Only FinishedPlaying is forwarded, and only if an end callback is registered; other
        // events are just logged.
        if (et == MediaPlayerEvent.EventType.FinishedPlaying && endCallback != null)
        {
            endCallback(this);
        }
    }

}
