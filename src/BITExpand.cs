/*
 * Shows a row of expandable extra-media items for a BIT resource and plays or opens whichever one
 * is clicked. Show casts the resource data to ExpandData, and setUI then rebuilds one cloned
 * ExpandItem row per entry. A click is mapped back to its entry through the clone's name, and
 * onItemClick dispatches on infoType to image display, the shared AudioManager, the AVPro
 * MediaPlayer, or a scene change. Video playback is deferred through the readyToPlay delegate,
 * which OnVideoEvent runs once when the player reports it is ready. The close button and taps on
 * either display pane hide that pane again.
 */
using System;
using System.IO;
using BIT;
using TimeUtil;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

public class BITExpand : MonoBehaviour, IBITResourceObject
{    private const int Default = 0;
    private const int Image = 1;
    private const int Audio = 2;
    private const int Video = 3;
    private const int Stave = 4;
    private const int Lesson = 5;
    private const int Url = 6;

    public GameObject scrollObj;
    public GameObject contentObj;
    public GameObject closeObj;
    public GameObject expandItemObj;

    public MediaPlayer mediaPlayer;
    public Image displayImg;
    public DisplayUGUI displayUI;

    public Sprite spImg;
    public Sprite spAudio;
    public Sprite spWeb;
    public Sprite spVideo;
    public Sprite spStave;
    public Sprite spLesson;

    /// <summary>
    /// Set in Show and returned by GetBITResource; it is the resource this panel currently
    /// represents.
    /// </summary>
    private BITResource _curBITResource;
    /// <summary>
    /// Stored by registerOpreateCallback and invoked by onClose so the owner can drop this object
    /// before it is deactivated.
    /// </summary>
    onResRemoveCallBack removeCallback;
    /// <summary>
    /// Optional hook that onItemClick calls before handling any item, so the main player is paused
    /// first.
    /// </summary>
    System.Action onPausePlayer;
    /// <summary>
    /// Kept from Show so onItemClick can look up the clicked entry by index in the same array that
    /// setUI used to build the rows.
    /// </summary>
    ExpandData expandData;
    /// <summary>
    /// Pending play action, set only when a different video is opened, and cleared after it runs
    /// once in OnVideoEvent.
    /// </summary>
    System.Action readyToPlay;

    

    /// <summary>
    /// Local toggle for the shared AudioManager; it is flipped by audio clicks and cleared when a
    /// video starts.
    /// </summary>
    private bool isAudioPlaying = false;

    /// <summary>
    /// Replaces any earlier action, so only one pause hook is kept.
    /// </summary>
    public void registerPausePlayer(System.Action action)
    {
        onPausePlayer = action;
    }

    /// <summary>
    /// Instantiates the prefab from Resources and returns it inactive; it only becomes visible when
    /// Show runs.
    /// </summary>
    public static BITExpand Create()
    {
        GameObject bitExpState = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Event/BITExpand")) as GameObject;
        BITExpand be = bitExpState.GetComponent<BITExpand>();
        bitExpState.SetActive(false);
        return be;
    }



    // Use this for initialization
    void Start()
    {
        // Wires the close button and taps on the image and video panes; the video event listener
        // is added only when a MediaPlayer is assigned.
        ClickListener.Get(closeObj).onClickAction = onDisplayClose;
        ClickListener.Get(displayImg.gameObject).onClickAction = onImageClick;
        ClickListener.Get(displayUI.gameObject).onClickAction = onVideoClick;
        if (mediaPlayer != null)
        {
            mediaPlayer.Events.AddListener(OnVideoEvent);
        }

    }

    /// <summary>
    /// Pauses rather than stops, so the loaded path stays in m_VideoPath, and playVideo's same-path
    /// branch can call Play on it again.
    /// </summary>
    void onVideoClick()
    {
        GameObjectPanelExtend.setVisible(closeObj, false);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, false);
        if (mediaPlayer != null)
        {
            mediaPlayer.Control.Pause();
        }
    }

    void onImageClick()
    {
        GameObjectPanelExtend.setVisible(closeObj, false);
        GameObjectPanelExtend.setVisible(displayImg.gameObject, false);
    }

    /// <summary>
    /// Clears previous rows before rebuilding, so repeated Show calls do not stack items; a null
    /// extendInfoArr leaves the list empty.
    /// </summary>
    void setUI(ExpandData ex)
    {
        int size = 0;
        ExpandInfo info;
        ExpandItem eItem;
        GameObject lvItem = null;
        GameObjectPanelExtend.removeAllChildren(contentObj);
        if (ex.extendInfoArr != null)
        {
            size = ex.extendInfoArr.Length;
            // Sizes the scroll content to 200 per item, e.g. 3 entries give a width of 600.
            GameObjectPanelExtend.setContentSizeX(scrollObj, 200 * size);
            for (int i = 0; i < size; i++)
            {
                eItem = new ExpandItem(spImg, spAudio, spWeb, spVideo, spStave, spLesson);
                lvItem = GameObjectPanelExtend.clone(expandItemObj);
                info = ex.extendInfoArr[i];
                eItem.setObj(lvItem);
                eItem.setUI(info);

                // The index suffix is the only link back to the data; onItemClick parses it, so
                // this naming must stay in step with that parse.
                lvItem.name = "ExpandItem" + i;
                GameObjectPanelExtend.setParent(lvItem, contentObj);
                GameObjectPanelExtend.setVisible(lvItem, true);
                ClickListener.Get(lvItem).onClick = onItemClick;
            }
        }
    }

    /// <summary>
    /// Recovers the entry index from the clone name, e.g. "ExpandItem3" becomes "3", which parses
    /// to index 3 in expandData.extendInfoArr.
    /// </summary>
    private void onItemClick(GameObject obj)
    {
        string name = obj.name;
        name = name.Replace("ExpandItem", string.Empty);
        int index = int.Parse(name);
        ExpandInfo info = expandData.extendInfoArr[index];

        //pause main Player
        if (onPausePlayer != null)
        {
            onPausePlayer();
        }

        // Types 1 to 5 are handled; type 6 and any other value reach default and do nothing,
        // although ExpandItem still gives type 6 its web icon.
        switch (info.infoType)
        {
            case 1:
                showImage(info.content);
                break;
            case 2:
                // The flag is not tied to a particular item: a click on any audio entry while the
                // flag is set stops playback instead of starting the clicked file.
                if (!isAudioPlaying)
                {
                    playAudio(info.content);
                    isAudioPlaying = true;
                }
                else
                {
                
                    UnitySingleton<AudioManager>.Instance.StopMp3();
                    isAudioPlaying = false;
                }
                break;
            case 3:
                playVideo(info.content);
                // Starting a video also stops any audio from this panel and resets the flag, so
                // the next audio click plays again.
                if (isAudioPlaying)
                {

                    UnitySingleton<AudioManager>.Instance.StopMp3();
                    isAudioPlaying = false;
                }
                break;
            case 4:
                goStave(info.content);
                break;
            case 5:
                //lesson
                goLesson(info.content);
                break;

            default:
                break;
        }
    }

    private void playAudio(string audio)
    {
        UnitySingleton<AudioManager>.Instance.PlayMp3(audio);
    }

    /// <summary>
    /// Shows the video pane and a loading tip, which OnVideoEvent hides on ReadyToPlay, Started or
    /// FirstFrameReady.
    /// </summary>
    private void playVideo(string videoPath)
    {
        GameObjectPanelExtend.setVisible(closeObj, true);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, true);
        GameObjectPanelExtend.setVisible(displayImg.gameObject, false);
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "正在加载...");
        string playingVideoPath = mediaPlayer.m_VideoPath;
        // Same non-empty path: the media is already loaded, so Play resumes it directly without
        // reopening.
        if (!string.IsNullOrEmpty(playingVideoPath) && string.Equals(playingVideoPath, videoPath))
        {
            mediaPlayer.Play();
        }
        else
        {
            mediaPlayer.Stop();
            // Otherwise the current media is stopped and the new path is opened with auto-play,
            // and readyToPlay is queued to call Play once the player reports it is ready.
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoPath, true);
            readyToPlay = delegate { mediaPlayer.Play(); };
        }
    }



    /// <summary>
    /// Prefers a local copy resolved for the current lesson id and falls back to loading the given
    /// path as is.
    /// </summary>
    private void showImage(string imagePath)
    {
        GameObjectPanelExtend.setVisible(closeObj, true);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, false);
        GameObjectPanelExtend.setVisible(displayImg.gameObject, true);
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "正在加载...");
        string imagePathFinal = Util.URLtoLessonPath(imagePath, Singleton<LessonData>.Instance.getCurrentLessonId());
        if (File.Exists(imagePathFinal))
        {
            Singleton<ImageLoader>.Instance.LoadImage(imagePathFinal, displayImg);
        }
        else
        {
            Singleton<ImageLoader>.Instance.LoadImage(imagePath, displayImg);
        }
    }

    /// <summary>
    /// Leaves the current scene first, then opens the loader with a redirect query, e.g. scoreId
    /// "42" gives "redirect=StavePractice&amp;scoreId=42".
    /// </summary>
    private void goStave(string scoreId)
    {
        UnitySingleton<AISceneManager>.Instance.BackScene();
        UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=StavePractice&scoreId=" + scoreId);
    }

    /// <summary>
    /// Static, so it can be called without an instance; it builds the lesson query in the same way,
    /// e.g. "redirect=BITPlayer&amp;mode=play&amp;lessonId=" followed by the id.
    /// </summary>
    public static void goLesson(string lessonId)
    {
        UnitySingleton<AISceneManager>.Instance.BackScene();
        UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=BITPlayer&mode=play&lessonId=" + lessonId);
    }


    /// <summary>
    /// Hides both panes and the close button, and stops the player.
    /// </summary>
    void onDisplayClose()
    {
        GameObjectPanelExtend.setVisible(displayImg.gameObject, false);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, false);
        GameObjectPanelExtend.setVisible(closeObj, false);

        if (mediaPlayer != null)
        {
            mediaPlayer.Stop();
        }
    }

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
    }

    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1)
    {
    }
    public void DoEvent(BITEvent bitEvent, int curTime)
    {
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// Hides the root and both display panes but leaves the item list and any audio as they are.
    /// </summary>
    public void Hidden()
    {
        GameObjectPanelExtend.setVisible(this.gameObject, false);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, false);
        GameObjectPanelExtend.setVisible(displayImg.gameObject, false);
    }

    public bool isShowing()
    {
        return GameObjectPanelExtend.isVisible(this.gameObject);
    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {
    }

    /// <summary>
    /// Notifies the owner before deactivating, so the callback still receives an active object.
    /// </summary>
    public void onClose()
    {
        if (removeCallback != null)
        {
            removeCallback(this);
        }
        this.gameObject.SetActive(false);
    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {
    }

    /// <summary>
    /// Attaches this object to the operate item only when one is given and routes its remove button
    /// to onClose; the remove callback is stored in either case.
    /// </summary>
    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(this.gameObject, ResourceType.ResourceType_Image, new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0, 0));
            ClickListener.Get(itemOperate.removeObj).onClickAction = onClose;
        }
        removeCallback = callback;
    }

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {

    }

    /// <summary>
    /// Casts the resource data to ExpandData; the list is built before the object is reparented and
    /// shown, and both display panes start hidden.
    /// </summary>
    public void Show(GameObject parent,BITResource bitResource, BITShowMode mode)
    {
        this._curBITResource =bitResource;
        expandData = (ExpandData)bitResource.data;
        setUI(expandData);
        GameObjectPanelExtend.setParent(this.gameObject, parent);
        GameObjectPanelExtend.setVisible(this.gameObject, true);
        GameObjectPanelExtend.setVisible(displayUI.gameObject, false);
        GameObjectPanelExtend.setVisible(displayImg.gameObject, false);
    }

    public void ShowEvent(GameObject parent,BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        Show(parent,bitResource, mode);
    }

    /// <summary>
    /// ReadyToPlay and FirstFrameReady both run the pending play action, and nulling it after the
    /// first call keeps Play from being issued twice for one open.
    /// </summary>
    void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                Singleton<Tipsmanager>.Instance.HideTips();
                if (readyToPlay != null)
                {
                    readyToPlay();
                    readyToPlay = null;
                }
                break;
            case MediaPlayerEvent.EventType.Started:
                Singleton<Tipsmanager>.Instance.HideTips();
                break;
            case MediaPlayerEvent.EventType.FirstFrameReady:
                Singleton<Tipsmanager>.Instance.HideTips();
                if (readyToPlay != null)
                {
                    readyToPlay();
                    readyToPlay = null;
                }
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                break;
            case MediaPlayerEvent.EventType.MetaDataReady:
                break;
            case MediaPlayerEvent.EventType.Closing:
                break;
            case MediaPlayerEvent.EventType.Error:
                break;
        }

        Debug.Log("OnVideoEvent: " + et.ToString());
    }

    // Update is called once per frame
    void Update()
    {

    }



    /// <summary>
    /// Binds one cloned row to one ExpandInfo; setObj must be called before setUI, because setUI
    /// writes to the child components that setObj looks up.
    /// </summary>
    public class ExpandItem
    {
        GameObject obj;

        Image thumbImg;
        Image iconImg;

        Text nameText;
        Text durText;

        Sprite spImg;
        Sprite spAudio;
        Sprite spWeb;
        Sprite spVideo;
        Sprite spStave;
        Sprite spLesson;

        public ExpandItem(Sprite img, Sprite audio, Sprite web, Sprite video, Sprite stave,Sprite lesson)
        {
            spImg = img;
            spAudio = audio;
            spWeb = web;
            spVideo = video;
            spStave = stave;
            spLesson = lesson;
        }

        public void setObj(GameObject obj)
        {
            this.obj = obj;
            initObjs();
        }

        /// <summary>
        /// Finds the children by their exact names; a renamed child in the template would leave the
        /// field unset.
        /// </summary>
        void initObjs()
        {
            if (obj != null)
            {
                thumbImg = GameObjectPanelExtend.getChildByName(obj, "ThumbImage").GetComponent<Image>();
                iconImg = GameObjectPanelExtend.getChildByName(obj, "IconImage").GetComponent<Image>();
                nameText = GameObjectPanelExtend.getChildByName(obj, "NameText").GetComponent<Text>();
                durText = GameObjectPanelExtend.getChildByName(obj, "DurText").GetComponent<Text>();
            }
        }

        public void setUI(ExpandInfo info)
        {

            string imgUrl = info.coverUrl;
            nameText.text = info.title;

            // Same local-first lookup as showImage: the cover is loaded from the lesson's local
            // path when that file exists, and from coverUrl otherwise.
            string localImgUrl = Util.URLtoLessonPath(imgUrl, Singleton<LessonData>.Instance.getCurrentLessonId());
            if (File.Exists(localImgUrl))
            {
                Singleton<ImageLoader>.Instance.LoadImage(localImgUrl, thumbImg);
            }
            else
            {
                Singleton<ImageLoader>.Instance.LoadImage(imgUrl, thumbImg);
            }



            // A duration of zero or less hides the duration label; a positive value is formatted
            // by TimeUtil.secToMmSs.
            if (info.duration > 0)
            {
                durText.text = TimeUtil.TimeUtil.secToMmSs(info.duration);
                GameObjectPanelExtend.setVisible(durText.gameObject, true);
            }
            else
                GameObjectPanelExtend.setVisible(durText.gameObject, false);

            // Picks the icon by type number; unknown types keep whatever sprite the cloned
            // template already had.
            switch (info.infoType)
            {
                case 1:
                    iconImg.sprite = spImg;
                    break;
                case 2:
                    iconImg.sprite = spAudio;
                    break;
                case 3:
                    iconImg.sprite = spVideo;
                    break;
                case 6:
                    iconImg.sprite = spWeb;
                    break;
                case 4:
                    iconImg.sprite = spStave;
                    break;
                case 5:
                    iconImg.sprite = spLesson;
                    break;
                default:
                    break;
            }
        }




    }

}
