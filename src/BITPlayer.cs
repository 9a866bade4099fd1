/*
 * Runs a lesson off the main video's clock. Start takes the video path and event JSON from the
 * scene parameters, PlayerPrefs preview data, or the downloaded lesson. It then parses events and
 * resources, creates one object per resource and starts the audio engine. Each frame, Update
 * dispatches every event whose absoluteTime has passed, and dispatch routes each one by type to
 * its resource object. A practice event sets branchIndex and pauses the video. While branchIndex
 * is at least 0, Update, playTo, the play button and the slider stay idle until onPracticeFinish
 * clears it. Seek rebuilds resource state by hiding everything and replaying events from the
 * start.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BIT;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 课程播放器（场景 BITPlayer）：播放课时主视频，按视频时间派发课件时间轴上的事件；
/// 分支练习（稳步练习）由过渡界面开始，通过后才继续播放；拖动进度跳过的练习算未通过；播完显示课程结果
/// </summary>
public class BITPlayer : MonoBehaviour
{
    public MediaPlayer mediaPlayer;
    public GameObject contentNode;
    public Button backButton;
    public Button playButton;
    public Slider progressSlider;
    public TransferPanel transferPanel;
    public LessonResultPanel lessonResultPanel;

    /// <summary>
    /// playTo and Seek stop at the first event later than the target time, so events must be in
    /// ascending absoluteTime order.
    /// </summary>
    BITEvent[] events;
    /// <summary>
    /// Keyed by resourceId; dispatch indexes it directly, so every event's resourceId must be
    /// present or the lookup throws.
    /// </summary>
    Dictionary<int, BITResource> resources;
    BITBranchTimelineLayer branchLayer;
    StavePractice stavePractice;
    BITShowMode showMode = BITShowMode.BITShowMode_Player;

    int nextIndex;          // 下一个要派发的事件
    int branchIndex = -1;   // 正在做的练习（分支事件）
    /// <summary>
    /// Toggled by the play button; Seek passes its negation as isPlay, so events replayed while
    /// paused are applied without starting playback.
    /// </summary>
    bool userPaused;
    bool skipped;           // 有练习被拖动进度跳过
    /// <summary>
    /// Set around the slider write in Update so that programmatic progress updates are not taken as
    /// a user drag and sent to Seek.
    /// </summary>
    bool settingProgress;

    void Start()
    {
        AISceneManager scenes = UnitySingleton<AISceneManager>.Instance;
        string videoPath = scenes.GetParams("mainVideoPath");
        string json = scenes.GetParams("eventJSON");
        if (PlayerPrefs.GetInt("preViewMode") == 1)
        {
            // 编辑器预览（没有路由时由 PlayerPrefs 传入）
            videoPath = PlayerPrefs.GetString("recordPath");
            json = PlayerPrefs.GetString("bitJSON");
            // The preview flag is consumed once, so the next normal open of the scene does not
            // reuse stale editor data.
            PlayerPrefs.SetInt("preViewMode", 0);
            showMode = BITShowMode.BITShowMode_Preview;
        }
        else if (json == null && scenes.GetParams("lessonPath") != null)
        {
            // 开发者启动器（MIDITest）打开的本地课时：lessonPath 目录里的 main.json 和 videoPath 的视频
            videoPath = scenes.GetParams("videoPath");
            json = File.ReadAllText(scenes.GetParams("lessonPath") + "/main.json");
        }
        else if (json == null)
        {
            // 课程列表打开的已下载课时：课时目录里的 main.json 和视频
            videoPath = Application.persistentDataPath + Singleton<LessonData>.Instance.video_url;
            json = File.ReadAllText(Util.lessonPath(Singleton<LessonData>.Instance.getCurrentLessonId()) + "main.json");
        }
        // Checked after the source is chosen, so the preview mode parameter applies whichever
        // source supplied the JSON.
        if (scenes.GetParams("mode") == "preview")
        {
            showMode = BITShowMode.BITShowMode_Preview;
        }

        events = BITParse.BITParse.ParseEvents(json, out resources);
        foreach (BITResource res in resources.Values)
        {
            // Each resource gets its own object here; dispatch and Seek later call res.obj without
            // creating it.
            res.obj = BITResourceObjectFactory.CreateObject(res.type);
            if (res.obj is BITExpand)
            {
                ((BITExpand)res.obj).registerPausePlayer(() => { if (!userPaused) onPlayClick(); });
            }
            if (res.obj is BITVideoPlayer)
            {
                ((BITVideoPlayer)res.obj).registerEndCallback(obj => { if (branchIndex >= 0) branchLayer.OnBackButtonClick(); });
            }
        }

        branchLayer = BITBranchTimelineLayer.Create();
        transferPanel.setBranchObj(branchLayer);
        transferPanel.setPracticeBranchCallback(onPracticeBranch);
        transferPanel.setPracticeStaveCallback(onPracticeStave);
        transferPanel.regsiterCallback(onBackClick, onPracticeFinish);

        backButton.onClick.AddListener(onBackClick);
        playButton.onClick.AddListener(onPlayClick);
        // The video opens with autoplay, so the button starts out showing the pause icon.
        GameObjectPanelExtend.setSprite(playButton.gameObject, Singleton<BITSpriteSet>.Instance.bit_pause);
        progressSlider.onValueChanged.AddListener(onProgressChanged);

        // 课程里调音、和弦、曲谱练习听的音频引擎
        AudioProcess.AudioProcess.create(32000f, 16 + 2 + 1, 0);
        AudioProcess.AudioProcess.start();
        AudioProcess.AudioProcess.startTune();
        AudioProcess.AudioProcess.startChordTune();

        // Registered before opening so that FinishedPlaying and Error events from this open are
        // received.
        mediaPlayer.Events.AddListener(OnVideoEvent);
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoPath, true);
    }

    void OnDestroy()
    {
        AudioProcess.AudioProcess.free();
    }

    void Update()
    {
        // During a practice, neither events nor the progress slider advance.
        if (events == null || branchIndex >= 0)
        {
            return;
        }
        int time = (int)mediaPlayer.Control.GetCurrentTimeMs();
        playTo(time);

        float duration = mediaPlayer.Info.GetDurationMs();
        // Skips the division until the duration is known; for example, 30000 ms into a 120000 ms
        // video sets the slider to 0.25.
        if (duration > 0)
        {
            settingProgress = true;
            progressSlider.value = time / duration;
            settingProgress = false;
        }
    }

    void playTo(int time)
    {
        // branchIndex is re-checked on every pass, so a practice dispatched mid-loop stops later
        // events until the practice ends. The post-increment leaves nextIndex past that practice
        // event, so resuming does not fire it again.
        while (branchIndex < 0 && nextIndex < events.Length && events[nextIndex].absoluteTime <= time)
        {
            dispatch(nextIndex++, time, true);
        }
    }

    void dispatch(int index, int time, bool isPlay)
    {
        BITEvent evt = events[index];
        BITResource res = resources[evt.resourceId];
        switch (evt.type)
        {
            case BITEventType.BITEventType_Show:
                res.obj.ShowEvent(contentNode, res, showMode, evt);
                break;
            case BITEventType.BITEventType_Hidden:
                res.obj.Hidden();
                break;
            case BITEventType.BITEventType_Play:
                res.obj.BITPlay(evt, time, isPlay);
                break;
            case BITEventType.BITEventType_Pause:
                res.obj.BITPause(evt);
                break;
            case BITEventType.BITEventType_Scroll:
            case BITEventType.BITEventType_Drag:
                res.obj.Move(evt, time, isPlay);
                break;
            case BITEventType.BITEventType_TunerData:
            case BITEventType.BITEventType_ChordData:
            case BITEventType.BITEventType_StaveData:
                res.obj.PlaybackData(evt, time, isPlay);
                break;
            // Branch events that are not practices (the recognize-type end markers) fall through
            // to break and do nothing.
            case BITEventType.BITEventType_BranchTimeline:
                if (isPractice(evt))
                {
                    startBranch(index);
                }
                break;
            default:
                res.obj.DoEvent(evt, time);
                break;
        }
    }

    // 跳到某一时间：资源回到那时的状态；跳过的练习算未通过
    void Seek(int time)
    {
        // Everything on screen is hidden first, so the replay below rebuilds each resource's state
        // only from events up to the target time.
        foreach (BITResource res in resources.Values)
        {
            if (res.obj != null && res.obj.isShowing())
            {
                res.obj.Hidden();
            }
        }
        // Practices before the old position were already reached in normal play. Only those at or
        // after it and no later than the target are jumped over and marked as skipped. For
        // example, with nextIndex 10 and a practice at index 12, seeking past it sets skipped;
        // seeking back to before index 3 does not.
        int reached = nextIndex;
        // Branch events are never dispatched here, so a seek cannot start a practice. On exit,
        // nextIndex points at the first event after the target time.
        for (nextIndex = 0; nextIndex < events.Length && events[nextIndex].absoluteTime <= time; nextIndex++)
        {
            if (events[nextIndex].type != BITEventType.BITEventType_BranchTimeline)
            {
                dispatch(nextIndex, time, !userPaused);
            }
            else if (nextIndex >= reached && isPractice(events[nextIndex]))
            {
                skipped = true;
            }
        }
        // The video is moved after resource state is rebuilt, so the next Update continues
        // dispatching from the new nextIndex.
        mediaPlayer.Control.Seek(time);
    }

    #region 练习

    // 练习的开始；其后的“讲解结束”标记（subType 为识别）属于同一个练习
    static bool isPractice(BITEvent e)
    {
        // Branch events must carry a BITEvent_BranchTimeline in obj, or this cast throws.
        return e.type == BITEventType.BITEventType_BranchTimeline && ((BITEvent_BranchTimeline)e.obj).subType != BITEventType.BITEventType_Recognize;
    }

    void startBranch(int index)
    {
        branchIndex = index;
        mediaPlayer.Pause();
        // FindLastIndex scans the whole timeline, so isLast is true only for the final practice
        // event in the lesson.
        bool isLast = index == System.Array.FindLastIndex(events, isPractice);
        transferPanel.showResouce(Singleton<ApplicationData>.Instance.instrumentType, resources[events[index].resourceId], isLast);
    }

    // 过渡界面开始（或再来一遍）当前的练习：练习界面出来后（下一帧，它的 Start 已走过）开始
    void onPracticeBranch(BITResource res)
    {
        branchLayer.ShowSubObject(contentNode, res.obj, res, events[branchIndex], onBranchBack);
        StartCoroutine(branchPlay());
    }

    IEnumerator branchPlay()
    {
        yield return null;
        // Called one frame after ShowSubObject, through the yield in branchPlay.
        branchLayer.BranchPlay();
    }

    // 曲谱练习：用课程里的曲谱层，按这一步的过关条件（锁定、次数、评级）评分；再来一遍和往下学都经过渡界面
    void onPracticeStave(BITResource res)
    {
        // Created lazily on the first stave practice and then reused; the transfer panel is given
        // it only once.
        if (stavePractice == null)
        {
            stavePractice = StavePractice.Create();
            transferPanel.setStaveObj(stavePractice);
        }
        // The stave resource's object must be a CCStaveLayer, because the practice reuses the
        // lesson's own stave layer.
        stavePractice.ShowAsBranchTimeline(contentNode, (CCStaveLayer)res.obj, res, events[branchIndex], null, Singleton<LessonData>.Instance.getCurrentLessonId(), true);
        stavePractice.BranchPlay();
    }

    // 练习界面返回：要求通过却没通过的练习重新开始，课程停在这里；别的继续（AI 游戏通过后从这里继续）；
    // 已报成绩的练习由过渡界面接着走（和弦练习通过后自己的"往下学"倒计时也会回到这里）
    void onBranchBack(bool needPass, bool passed, bool timelineClick)
    {
        if (transferPanel.gameObject.activeSelf)
        {
            return;
        }
        if (needPass && !passed)
        {
            // A failed required practice shows the transfer panel again for the same resource;
            // branchIndex stays set, so the lesson stays halted.
            transferPanel.showResouce(Singleton<ApplicationData>.Instance.instrumentType, resources[events[branchIndex].resourceId]);
        }
        else
        {
            onPracticeFinish();
        }
    }

    // 练习通过（过渡界面之后）：继续播放
    void onPracticeFinish()
    {
        // Clearing branchIndex re-enables Update and playTo. nextIndex already sits past the
        // practice event, so playback resumes with the events after it.
        branchIndex = -1;
        mediaPlayer.Play();
    }

    #endregion

    #region 事件回调

    void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        if (et == MediaPlayerEvent.EventType.FinishedPlaying)
        {
            // Dispatches any events left at or after the video's end. If one of them is a
            // practice, branchIndex becomes set and the result panel is not shown here.
            playTo(int.MaxValue);
            if (branchIndex < 0)
            {
                // The lesson counts as passed only if no practice was skipped by seeking.
                lessonResultPanel.Show(!skipped, onBackClick, onNextLessonClick, onRetryClick);
            }
        }
        else if (et == MediaPlayerEvent.EventType.Error)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件视频都没有！");
            // Returns to the previous scene two seconds after the tip is shown.
            Invoke("onBackClick", 2.0f);
        }
    }

    void onPlayClick()
    {
        // Ignored during a practice, so the user cannot resume the video out from under it.
        if (branchIndex >= 0)
        {
            return;
        }
        userPaused = !userPaused;
        if (userPaused)
        {
            mediaPlayer.Pause();
            foreach (BITResource res in resources.Values)
            {
                if (res.obj != null && res.obj.isShowing())
                {
                    // A null event with userPaused true tells each visible resource that this
                    // pause comes from the user rather than from the timeline.
                    res.obj.BITPause(null, true);
                }
            }
        }
        else
        {
            // On resume, resource state is rebuilt at the current time with isPlay true, since
            // userPaused is already false, before the video plays again.
            Seek((int)mediaPlayer.Control.GetCurrentTimeMs());
            mediaPlayer.Play();
        }
        GameObjectPanelExtend.setSprite(playButton.gameObject, userPaused ? Singleton<BITSpriteSet>.Instance.bit_play : Singleton<BITSpriteSet>.Instance.bit_pause);
    }

    void onProgressChanged(float value)
    {
        if (!settingProgress && branchIndex < 0)
        {
            // Maps the slider fraction to milliseconds; for example, 0.5 of a 120000 ms video
            // seeks to 60000 ms.
            Seek((int)(value * mediaPlayer.Info.GetDurationMs()));
        }
    }

    void onBackClick()
    {
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

    void onNextLessonClick()
    {
        BITExpand.goLesson(Singleton<LessonData>.Instance.next_lesson_id);
    }

    void onRetryClick()
    {
        // Cleared before Seek(0), so the next result reflects only practices skipped during the
        // new run.
        skipped = false;
        Seek(0);
        mediaPlayer.Play();
    }

    #endregion
}
