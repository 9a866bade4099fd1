/*
 * Runs an AI rhythm-game practice as a branch of a lesson timeline. ShowAsBranchTimeline reads the
 * resource's media paths and pass rules, prepares an optional background video and hands the audio
 * paths to the AIGameManager panel. Show wires the panel's countdown, score and game-over
 * delegates back to this component, so the video starts after the countdown, the score label
 * follows the game, and a finished round arrives in OnAiGameOverEvent. In teacher mode a finished
 * round simply advances. In student mode the status counts become rates and a level, the pass
 * counter is updated, the shared ResultData singleton is filled, the score is posted and the
 * ranking panel is shown, whose buttons replay, advance, or defer to actions registered by the
 * owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using GameScore;
using BIT;
using SimpleJSON;
using RenderHeads.Media.AVProVideo;
using GameLibrary;

public class AIGamePractice : MonoBehaviour, IBITResourceObject
{
    #region Control
    private BITResource _curBITResource = null;

    // private operation
 
    private string lessonId;
    /// <summary>
    /// Copied from the resource id in ShowAsBranchTimeline. OnAiGameOverEvent posts the score only
    /// when this is not -1 and lessonId is non-null.
    /// </summary>
    private int resourceId;
    /// <summary>
    /// Start position for every Seek, including Reset and the media events. It is only assigned for
    /// the three video resource types, so other resources keep the value from an earlier show.
    /// </summary>
    private float videoOffsetTime;
    private bool hasVideo = false;
    private bool hasBgAudio = false;
    #endregion

    /// <summary>
    /// Receives the score and level strings plus the lesson and resource ids. It fires only in
    /// pass-practice mode, just before the score request is sent.
    /// </summary>
    public delegate void StavePracticeResultCallback(string score, string level, string lessonId, string resId);

    /// <summary>
    /// Invoked when a teacher-mode round ends, and when the student presses next while lockMode is
    /// 0 or the practice is passed.
    /// </summary>
    public CallbackDelegate.VoidCallback playNextCallback;

    public AIGameManager _aiGamePanel;
    public GameObject _aiGameObject;
    public BITVideoPlayer _videoPlayer;
    public GameObject _videoPlayerNode;

    public Text _scoreText;
    private string _videoUrl = null;
    /// <summary>
    /// Taken from the branch event: index 0 is lockMode, 1 is the number of qualifying rounds
    /// needed, and 2 is the level threshold. passedTimes counts qualifying rounds since the last
    /// student-mode show.
    /// </summary>
    private int[] ruleArr = null;
    private int lockMode = 0;
    private int passTimes = 0;
    private int passLevel = 0;
    private int passedTimes = 0;

    private bool practicePassed = false;
    private bool isTeacherPlayMode = false;

    private StavePracticeResultCallback resultCallback = null;
    /// <summary>
    /// The prefab comes from Resources and is returned inactive; Show activates it under a parent.
    /// </summary>
    public static AIGamePractice Create()
    {
        GameObject obj =
            GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/AIGame/AIGamePractice"));
        AIGamePractice comp = obj.GetComponent<AIGamePractice>() as AIGamePractice;
        obj.SetActive(false);
        return comp;
    }

    #region Unity Method

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    #endregion
    #region public reset & Play

    /// <summary>
    /// When true, the result-panel buttons hand control to the actions from registerActionCallback
    /// instead of replaying or advancing internally.
    /// </summary>
    private bool bIsPassPractice = false;
    private System.Action goNextPractice = null;
    private System.Action retryPractice = null;
    private System.Action onResultPanelShow = null;

    /// <summary>
    /// Any of the three actions may be null; each is checked before it is invoked.
    /// </summary>
    public void registerActionCallback(System.Action retry, System.Action goNext, System.Action onResultPanle)
    {
        goNextPractice = goNext;
        retryPractice = retry;
        onResultPanelShow = onResultPanle;
    }

    public void registerResultCallback(StavePracticeResultCallback cak)
    {
        resultCallback = cak;
    }

    /// <summary>
    /// 复位
    /// </summary>
    void Reset()
    {
        // Rewinds the video to its offset, clears the score label and restarts the game panel.
        // OnGameResultPlayAgainClick calls Play straight after this.
        _videoPlayer.Seek(videoOffsetTime);
        _scoreText.text = "0";
        _aiGamePanel.Restart();
    }

    /// <summary>
    /// 乐谱的播放
    /// </summary>
    void Play()
    {
        // Starts only the game panel. The video is started later by PlayAfterCountdownCallback,
        // once the panel's countdown ends.
        BranchPlay();
    }

    #endregion

    #region 资源的具体操作
    /// <summary>
    /// Builds a branch-timeline event whose sub type is Play, so the overload below takes the
    /// scored student path.
    /// </summary>
    public void ShowAsBranchTimeline(GameObject parent, BITResource staveResource, OnBranchBackCallBack backCallback, bool isPassPractice = false)
    {
        BITEvent bitEvent = new BITEvent();
        bitEvent.type = BITEventType.BITEventType_BranchTimeline;
        BITEvent_BranchTimeline branchTimeline = new BITEvent_BranchTimeline();
        branchTimeline.type = BITEventType.BITEventType_BranchTimeline;
        branchTimeline.subType = BITEventType.BITEventType_Play;
        bitEvent.obj = branchTimeline;

        ShowAsBranchTimeline(parent, staveResource, bitEvent, backCallback, isPassPractice);
    }
    public void ShowAsBranchTimeline(GameObject parent, BITResource staveResource, BITEvent bitEvent, OnBranchBackCallBack backCallback, bool isPassPractice = false)
    {
        // Show runs first so the panel's delegates are wired before initData gives it the audio.
        this.Show(parent, staveResource, BITShowMode.BITShowMode_Branch);

        bIsPassPractice = isPassPractice;

        BITEvent_BranchTimeline branchTimeline = ((BITEvent_BranchTimeline)bitEvent.obj);
        // A Play sub type means scored, rule-gated student practice. Any other sub type switches
        // to teacher mode, which skips scoring and leaves the video's sound on.
        if (branchTimeline.subType == BITEventType.BITEventType_Play)
        {
            ruleArr = branchTimeline.ruleArr;
            // The pass count restarts on each student-mode show. The three rule fields are only
            // overwritten when ruleArr has at least three entries; otherwise they keep their
            // earlier values, which still matters for lockMode in OnGameResultPlayNextClick.
            passedTimes = 0;
            if (ruleArr != null && ruleArr.Length >= 3)
            {
                lockMode = ruleArr[0];
                passTimes = ruleArr[1];
                passLevel = ruleArr[2];
            }
            isTeacherPlayMode = false;
            _aiGamePanel.isTeacherPlayMode = false;
        }
        else
        {
            _aiGamePanel.isTeacherPlayMode = true;
            isTeacherPlayMode = true;
        }

        lessonId = Singleton<LessonData>.Instance.getCurrentLessonId();
        resourceId = staveResource.id;

        string accompanimentUrl;
        string bgMusicUrl = string.Empty;
        // These three types carry VideoStaveData with a video, offset and background music. Any
        // other type is read as StaveData, which has no video, so bgMusicUrl stays empty.
        if (staveResource.type == ResourceType.ResourceType_AIGamePractice || staveResource.type == ResourceType.ResourceType_VideoStaveInternal || staveResource.type == ResourceType.ResourceType_VideoStaveExternal)
        {
            VideoStaveData videoStaveData = (VideoStaveData)staveResource.data;
            accompanimentUrl = Util.URLtoLessonPath(videoStaveData.accompaniment_url, Singleton<LessonData>.Instance.getCurrentLessonId());
            bgMusicUrl = videoStaveData.ralvebexName;
            bgMusicUrl = Util.URLtoLessonPath(bgMusicUrl,Singleton<LessonData>.Instance.getCurrentLessonId());
            videoOffsetTime = videoStaveData.offsetTime;
            string videoUrl = Util.URLtoLessonPath(videoStaveData.videoUrl, Singleton<LessonData>.Instance.getCurrentLessonId(), true);
            initVideo(videoUrl);
        }
        else
        {
            accompanimentUrl = Util.URLtoLessonPath(((StaveData)staveResource.data).accompaniment_url, Singleton<LessonData>.Instance.getCurrentLessonId());
            initVideo();
        }

        // Only records whether the accompaniment file exists locally; initData still receives the
        // path either way.
        if (!File.Exists(accompanimentUrl))
        {
            hasBgAudio = false;
        }
        else
        {
            hasBgAudio = true;
        }

        _aiGamePanel.initData(bgMusicUrl, accompanimentUrl);
    }

    public void BranchPlay()
    {
        _aiGamePanel.Play();
    }

    public void BranchPause()
    {
        _aiGamePanel.Pause();
        _videoPlayer.Pause();
    }


    /// <summary>
    /// A null or empty url becomes an empty path, and File.Exists on an empty path is false. The
    /// video node is then hidden, but the layout below still runs.
    /// </summary>
    private void initVideo(string videoUrl = null)
    {
        if (!string.IsNullOrEmpty(videoUrl))
        {
            _videoUrl = videoUrl;
        }
        else
        {
            _videoUrl = string.Empty;
            hasVideo = false;
        }

        hasVideo = File.Exists(_videoUrl);

        if (hasVideo)
        {
            _videoPlayer.enabled = true;
            _videoPlayerNode.SetActive(true);

            _videoPlayer.Load(_videoUrl);
            _videoPlayer.Seek(videoOffsetTime);
            // Removing before adding keeps repeated shows from registering OnVideoEvent more than
            // once on the same media player.
            _videoPlayer._mediaPlayer.Events.RemoveListener(OnVideoEvent);
            _videoPlayer._mediaPlayer.Events.AddListener(OnVideoEvent);
        }
        else
        {
            _videoPlayer.enabled = false;
            _videoPlayerNode.SetActive(false);
        }

        Vector2 pSize = GameObjectPanelExtend.getContentRectSize(gameObject);
        // Sibling index 0 draws the video behind the game panel; the top-center anchors make posY
        // measure from the top edge.
        _videoPlayerNode.transform.SetSiblingIndex(0);
        _videoPlayerNode.setAnchorsPoint(new Vector2(0.5f, 1));
        _videoPlayerNode.setAnchorPoint(new Vector2(0.5f, 1));
        // Example: on iOS with a non-guitar instrument, viewHeight 640 and Screen.height 1334,
        // posY = 640 + 0 - (1334 - 750) = 56.
        float videoHeight = PlatformUtil.isIOS() ? 750 : 720;
        float posY = ScreenResolution.HalfScreenRenderInfor.viewHeight + (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.Guitar ? 20f : 0.0f) - (Screen.height - videoHeight);
        _videoPlayerNode.setPosition(new Vector2(0, posY));
        _videoPlayerNode.setContentSize(new Vector2(pSize.x, videoHeight));
        _videoPlayer.setScaleMode(ScaleMode.ScaleAndCrop);

    }

    /// <summary>
    /// Seeks to the offset at several loading stages so that playback begins there. At ReadyToPlay
    /// the video's own audio is muted unless teacher mode is on.
    /// </summary>
    private void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        Debug.Log("OnVideoEvent: " + et.ToString());
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                _videoPlayer.Seek(videoOffsetTime);
                _videoPlayer.Seek(videoOffsetTime);
                
                _videoPlayer.setMuteAudio(!isTeacherPlayMode);
                break;
            case MediaPlayerEvent.EventType.Started:
                break;
            case MediaPlayerEvent.EventType.FirstFrameReady:
                _videoPlayer.Seek(videoOffsetTime);
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                break;
            case MediaPlayerEvent.EventType.MetaDataReady:
                _videoPlayer.Seek(videoOffsetTime);
                break;
        }
    }
    /// <summary>
    /// Assigned to the panel in Show and called when its countdown finishes; all of the parameters
    /// are ignored.
    /// </summary>
    private void PlayAfterCountdownCallback(IBITResourceObject resObject, float speed, int mode, float xPercent, int countdown)
    {
        _videoPlayer.Play();
    }

    private void OnGameScoreChanged(GameScore.GameScore gameScore)
    {
        _scoreText.text = gameScore.curTotalScore.ToString();
    }

    private void OnAiGameOverEvent(GameScore.GameScore gameScore)
    {
        _videoPlayer.Pause();

        if (isTeacherPlayMode)
        {
            practicePassed = true;
            if (playNextCallback != null)
            {
                playNextCallback();
            }
        }
        else
        {
            // Each rate is a share of involveCount. Example: 20 involved, 10 perfect, 4 late and 2
            // early give rate 0.5, laterRate 0.2 and earlyRate 0.1, so passRate is 0.8 and the
            // error rate is 0.2.
            float rate, laterRate, earlyRate;
            float totalCount = (float)gameScore.involveCount;
            rate = (float)gameScore.statusExclusiveCountArr[(int)AIGameStatusType.AI_PERFECT] / totalCount;
            laterRate = (float)gameScore.statusExclusiveCountArr[(int)AIGameStatusType.AI_LATE] / totalCount;
            earlyRate = (float)gameScore.statusExclusiveCountArr[(int)AIGameStatusType.AI_EARLY] / totalCount;

            float passRate = rate + laterRate + earlyRate;
            int levelIndex = 0;
            // Returns the level string and sets levelIndex through the ref argument.
            string level = GameScoreClass.CalGameLevel(passRate, rate, ref levelIndex);

            int finalScore = (int)gameScore.curTotalScore;
            string str = string.Format("onStaveGameOver statusExclusiveCountArr.length={7}, score={6}, levelIndex={0},level={1}, perfect={2},later={3},early={4},totalCount={5}", levelIndex, level, rate, laterRate, earlyRate, totalCount, finalScore, gameScore.statusExclusiveCountArr.Length);
            UnityEngine.Debug.Log(str);

            // rankInt stays -1 until the server replies. resultTypeInt defaults to 1; it becomes 0
            // when pass rules apply, and 3 for a pass practice that has no rules.
            Singleton<ResultData>.Instance.rankInt = -1;
            Singleton<ResultData>.Instance.resultTypeInt = 1;
            Singleton<ResultData>.Instance.leve = levelIndex;
            Singleton<ResultData>.Instance.levelStr = level;
            Singleton<ResultData>.Instance.scoreInt = finalScore;
            // Routes the result panel's buttons back to the handlers below. The send-to-teacher
            // button gets no handler.
            Singleton<ResultData>.Instance.playAgainButtonCallback = new ResultData.ButtonCallback(OnGameResultPlayAgainClick);
            Singleton<ResultData>.Instance.onClosePanelCallback = new ResultData.ButtonCallback(OnGameResultCloseClick);
            Singleton<ResultData>.Instance.sendTeacherButtonCallback = null;
            Singleton<ResultData>.Instance.playNextButtonCallback = new ResultData.ButtonCallback(OnGameResultPlayNextClick);
            Singleton<ResultData>.Instance.earlyRateFloat = earlyRate;
            Singleton<ResultData>.Instance.laterRateFloat = laterRate;
            Singleton<ResultData>.Instance.perfectRateFloat = rate;
            Singleton<ResultData>.Instance.errorRateFloat = 1 - passRate;
            // The wait tip stays up until postGameScoreCallback or showResultPanle hides it.
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在提交成绩！");
            if (ruleArr != null && ruleArr.Length >= 3)
            {
                // A round qualifies when levelIndex is at or below passLevel. Example: with
                // passTimes 3, the third qualifying round sets practicePassed. A later round that
                // does not qualify leaves passedTimes at 3, so the practice stays passed.
                if (passLevel >= levelIndex)
                {
                    passedTimes++;
                }

                if (passedTimes >= passTimes)
                {
                    UnityEngine.Debug.Log("过关了！！！");
                    practicePassed = true;
                }
                else
                {
                    practicePassed = false;
                }
				Singleton<ResultData>.Instance.resultTypeInt = 0;
				// The tip names the required level through GameResultLevelStr indexed by
				// passLevel.
				Singleton<ResultData>.Instance.tipstr = string.Format("通关条件需{0}次达到{1}级，已完成{2}/{3}次", passTimes, GameScoreClass.GameResultLevelStr[passLevel], passedTimes, passTimes);
            }
            else
            {
                // Without rules, every finished student round counts as passed.
                practicePassed = true;
                if (bIsPassPractice)
                {
                    Singleton<ResultData>.Instance.resultTypeInt = 3;
                    Singleton<ResultData>.Instance.tipstr = string.Empty;
                }
            }

            Singleton<ResultData>.Instance.passed = practicePassed;
            // With both ids known, the score is sent as a GET to students/play_score/{resourceId}
            // with a 5-second timeout, and the panel waits for the reply. Otherwise the panel
            // opens after 2 seconds through Invoke, which finds showResultPanle by its name
            // string, so renaming that method breaks this call.
            if (lessonId != null && resourceId != -1)
            {
                Dictionary<string, string> mapParams = new Dictionary<string, string>();
                string score = Singleton<ResultData>.Instance.scoreInt.ToString();
                mapParams.Add("score", score);
                mapParams.Add("score_level", level);
                mapParams.Add("lesson_id",lessonId);

                // Reported before the request is sent, so it fires whether or not the request
                // succeeds.
                if (bIsPassPractice && resultCallback != null)
                {
                    resultCallback(score, level, lessonId, resourceId.ToString());
                }
                APIRequest.Create().SetTimeOut(5)
                    .Send(BestHTTP.HTTPMethods.Get,"students/play_score/"+resourceId, mapParams, postGameScoreCallback);
            }
            else
            {
                Invoke("showResultPanle", 2);
            }
        }
    }
    /// <summary>
    /// Uses data.ranking as the rank only when the response's error field is 0. A failed request or
    /// a non-zero error sets the rank to 0, and the panel opens in every case. onResultPanelShow
    /// then runs only in pass practice.
    /// </summary>
    private void postGameScoreCallback(APIRequest apiRequest,bool isSuccess,string responseText)
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            JSONNode json = JSON.Parse(responseText);
            if (json["error"].AsInt == 0)
            {
                int rank = json["data"]["ranking"].AsInt;
                Singleton<ResultData>.Instance.rankInt = rank;
                showResultPanle();
            }
            else
            {
                Singleton<ResultData>.Instance.rankInt = 0;
                showResultPanle();
            }
        }
        else
        {
            Singleton<ResultData>.Instance.rankInt = 0;
            showResultPanle();
        }

        if(bIsPassPractice && onResultPanelShow != null)
        {
            onResultPanelShow();
        }
    }
    /// <summary>
    /// Does not pop the panel itself. In pass practice it advances through goNextPractice;
    /// otherwise it only records an analytics event.
    /// </summary>
    private void OnGameResultCloseClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
      
        if(bIsPassPractice)
        {
            if(goNextPractice != null)
            {
                goNextPractice();
            }
        }
        else
        {
            Umeng.Analytics.Event("stave-121");
        }
    }
    /// <summary>
    /// Pops the result panel, then either hands the retry to the owner (pass practice) or rewinds
    /// and replays locally.
    /// </summary>
    private void OnGameResultPlayAgainClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        Singleton<PanelManager>.Instance.PopPanel();
        if (bIsPassPractice)
        {
            if(retryPractice != null)
            {
                retryPractice();
            }
        }
        else
        {
            Reset();
            Play();
        }
    }
    /// <summary>
    /// Pass practice always advances. Otherwise next is allowed only when lockMode is 0 or the
    /// practice is passed; if not, the panel stays open and a tip is shown.
    /// </summary>
    private void OnGameResultPlayNextClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        if (bIsPassPractice)
        {
            Singleton<PanelManager>.Instance.PopPanel();
            if (goNextPractice != null)
            {
                goNextPractice();
            }
        }
        else
        {
            if (lockMode == 0 || practicePassed)
            {
                Singleton<PanelManager>.Instance.PopPanel();
                if (playNextCallback != null)
                {
                    playNextCallback();
                }
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "你还没有过关！！");
            }
        }
        
    }
    /// <summary>
    /// Opens the ranking panel under the scene object named "Canvas", after turning off its
    /// recorded-video option.
    /// </summary>
    private void showResultPanle()
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<ResultData>.Instance.hasRecordVideo = false;
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        Singleton<PanelManager>.Instance.ShowPanel("ResultRankPanel", canvasTransform);
    }
    #endregion
    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {

    }

    /// <summary>
    /// Each call replaces the panel's three delegates, so only the most recent practice instance
    /// receives countdown, score and game-over events.
    /// </summary>
    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        gameObject.setParent(parent);
        gameObject.SetActive(true);

        _aiGameObject.SetActive(true);
        _scoreText.text = "0";
        _aiGamePanel.playAfterCountdownCallback = new onPlayCallBack(this.PlayAfterCountdownCallback);
        _aiGamePanel.onGameScoreChanged = new AIGameManager.GameScoreEvent(this.OnGameScoreChanged);
        _aiGamePanel.onAIGameOverEvent = new AIGameManager.GameScoreEvent(this.OnAiGameOverEvent);
    }

    /// <summary>
    /// Deactivating the game object first stops the panel before the whole component is hidden.
    /// </summary>
    public void Hidden()
    {
        _aiGameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }

    #region IBITResourceObject

    /// <summary>
    /// Both timeline calls map straight to the branch pause and play. BITPlay ignores the time,
    /// play flag and speed it is given.
    /// </summary>
    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
        BranchPause();
    }
    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f)
    {

        BranchPlay();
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

    public void onClose()
    {
        Hidden();
    }
    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
    }
    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
    }

    /// <summary>
    /// Uses activeSelf, so an object that is active itself still counts as showing when its parent
    /// is inactive.
    /// </summary>
    public bool isShowing()
    {
        return this.gameObject.activeSelf;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }
    #endregion
}
