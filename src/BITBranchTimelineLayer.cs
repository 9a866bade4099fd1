/*
 * A Unity layer that hosts one sub-resource (tuner, chord practice, video, quiz or AI game
 * practice) inside its contentNode as a branch off a lesson timeline, and reports back whether
 * passing was required and whether it was achieved. Create instantiates it inactive; ShowSubObject
 * (driven by a branch-timeline event) or ShowPractice (no event) then reparents and activates it,
 * resets needPass and passed, picks or lazily creates a cached sub-object for the resource type,
 * wires its callbacks and toggles the left help/next UI. BranchPlay and BranchPause switch
 * recognition through setBranchRecognizeEnable. Completion callbacks set passed and most lead to
 * OnBackButtonClick, which cancels the countdown, pauses and hides the sub-object, deactivates the
 * layer and hands (needPass, passed, timelineClick) to the stored back callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BIT;
using RenderHeads.Media.AVProVideo;


public class BITBranchTimelineLayer : MonoBehaviour
{

    public BITResource _curBITResource;

    /// <summary>
    /// Sub-object currently shown; most cases swap it for the cached instance of that type, and
    /// OnBackButtonClick and Hidden pause and hide whatever it holds.
    /// </summary>
    IBITResourceObjectBase subBITObject;
    /// <summary>
    /// Type of the last shown resource; BranchPlay, BranchPause and setBranchRecognizeEnable
    /// dispatch on it.
    /// </summary>
    ResourceType subResourceType;
    /// <summary>
    /// Receives (needPass, passed, timelineClick) when the branch is left through
    /// OnBackButtonClick; Hidden does not call it.
    /// </summary>
    OnBranchBackCallBack onBranchBackCallBack = null;
    /// <summary>
    /// Set only by ShowSubObject, which reads ruleArr, limitTime and subType from it; ShowPractice
    /// leaves the previous value in place.
    /// </summary>
    BITEvent_BranchTimeline branchEvent = null;

    /// <summary>
    /// True only for an AI game branch whose event subType is Show; it suppresses the start toast
    /// in BranchPlay.
    /// </summary>
    bool isTeacherPlay = false;
    /// <summary>
    /// Sub-objects are created lazily on first use and then reused by every later show of the same
    /// type.
    /// </summary>
    TunerLand tunerLand = null;
    ChordPractice chordPractice = null;
    BITQuiz bitQuiz = null;
    AIGamePractice aiGamePractice = null;

    GameObject contentNode;
    GameObject leftNode;
    GameObject helpNode;
    GameObject rightHelpBtnObj;
    GameObject rightNextBtnObj;

    Image avatarImage;
    Text nicknameText;

    Text nextButtonText;
    Text rightNextButtonText;

    GameObject nextNode;


    /// <summary>
    /// Video surface and player used only for a tuner whose guideType is 1 (video guide).
    /// </summary>
    GameObject tunerVideoDisplayUI;
    MediaPlayer mediaPlayer;

    TunerData tunerData = null;
    /// <summary>
    /// Both flags are reset on each show; needPass is set by the rules of the branch event, passed
    /// by the success callbacks or the A key.
    /// </summary>
    bool needPass = false;
    bool passed = false;

    string testSS = "{\"limit_time\":20,\"limit_type\":1,\"id\":110,\"has_ralvebex\":false,\"ralvebex_url\":\"\",\"question\":[{\"limit_time\":10,\"try_time\":5,\"hasnext\":1,\"from_ralvebex\":false,\"title\":\"这是选选择题的是选择题的题目这是选择题的题目这是选择题的题题的\",\"index\":1,\"bgtindex\":1,\"start\":1,\"end\":9,\"id\":111,\"question_type\":2,\"url\":\"http://audio.lessons.example/audio/czzBQUYBIDCGdRoTJLvMWobAjVOzoSjj\",\"is_uniterming\":1,\"answer_type\":3,\"right_answers\":[1],\"item\":[{\"title\":\"11111111111111111111111111111111111111111111\",\"index\":1,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"field\":\"value\"}]},{\"limit_time\":5,\"try_time\":5,\"hasnext\":1,\"title\":\"这是选择题的题目\",\"from_ralvebex\":false,\"index\":2,\"bgtindex\":2,\"start\":10,\"end\":5,\"question_type\":4,\"id\":112,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"is_uniterming\":1,\"answer_type\":1,\"right_answers\":[1],\"item\":[]},{\"limit_time\":5,\"try_time\":5,\"hasnext\":1,\"title\":\"这是选择题的题目\",\"from_ralvebex\":false,\"index\":3,\"bgtindex\":3,\"start\":15,\"end\":6,\"question_type\":2,\"id\":1123,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"is_uniterming\":1,\"answer_type\":1,\"right_answers\":[1],\"item\":[]},{\"limit_time\":5,\"try_time\":5,\"hasnext\":0,\"title\":\"这是选择题的题目\",\"from_ralvebex\":false,\"index\":4,\"bgtindex\":4,\"start\":21,\"end\":5,\"question_type\":1,\"id\":1124,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"is_uniterming\":1,\"answer_type\":4,\"right_answers\":[1],\"item\":[]}]}";

    string tests = "{\"limit_time\":20,\"limit_type\":1,\"id\":110,\"has_ralvebex\":false,\"ralvebex_url\":\"\",\"question\":[{\"limit_time\":10,\"try_time\":5,\"hasnext\":0,\"from_ralvebex\":false,\"title\":\"这是选选择题的是选择题的题目这是选择题的题目这是选择题的题题的\",\"index\":1,\"bgtindex\":1,\"start\":1,\"end\":9,\"id\":111,\"question_type\":1,\"url\":\"http://audio.lessons.example/audio/czzBQUYBIDCGdRoTJLvMWobAjVOzoSjj\",\"is_uniterming\":1,\"answer_type\":1,\"right_answers\":[1],\"item\":[{\"title\":\"11111111111111111111111111111111111111111111\",\"index\":1,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"field\":\"value\"},{\"title\":\"2222222\",\"index\":2,\"url\":\"https://ss3.bdstatic.com/70cFv8Sh_Q1YnxGkpoWK1HF6hhy/it/u=2563281097,2652478080&fm=27&gp=0.jpg\",\"field\":\"value\"}]}]}";

    // Use this for initialization
    void Awake()
    {
        // Children are resolved by name, so renaming a node in the prefab breaks this lookup;
        // rightNextBtnObj is a direct child also named "nextNode", separate from the one under
        // leftNode.
        contentNode = this.gameObject.getChildByName("contentNode");
        leftNode = this.gameObject.getChildByName("leftNode");
        helpNode = leftNode.getChildByName("helpNode");


        nextNode = leftNode.getChildByName("nextNode");

        rightHelpBtnObj = this.gameObject.getChildByName("HelpButton");
        rightNextBtnObj = this.gameObject.getChildByName("nextNode");

        avatarImage = helpNode.getChildByName("TvImage").getChildByName("Mask").getChildByName("avatarImage").GetComponent<Image>();
        nicknameText = helpNode.getChildByName("nicknameText").GetComponent<Text>();
        // Left and right help buttons both open the help panel; only the left next button gets a
        // click listener here.
        helpNode.getChildByName("Button").GetComponent<Button>().onClick.AddListener(onHelpButtonClick);
        nextNode.getChildByName("Button").GetComponent<Button>().onClick.AddListener(onPlayNextClick);
        rightHelpBtnObj.GetComponent<Button>().onClick.AddListener(onHelpButtonClick);


        nextButtonText = nextNode.getChildByName("Button").getChildByName("Text").GetComponent<Text>();
        rightNextButtonText = rightNextBtnObj.getChildByName("Button").getChildByName("Text").GetComponent<Text>();

        tunerVideoDisplayUI = this.gameObject.getChildByName("tunerVideoDisplayUI");
        mediaPlayer = tunerVideoDisplayUI.GetComponent<MediaPlayer>();
        // Turning off raycasts keeps the video surface from swallowing clicks meant for the
        // buttons around it.
        tunerVideoDisplayUI.GetComponent<DisplayUGUI>().raycastTarget = false;
        mediaPlayer.Events.AddListener(OnVideoEvent);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {


        // Pressing A marks the branch passed and leaves it, the same path as
        // onAIGamePlayNextCallback.
        if (Input.GetKeyDown(KeyCode.A))
        {
            passed = true;
            OnBackButtonClick();
        }
    }

    public TunerLand getTuner()
    {
        return this.tunerLand;
    }
    public ChordPractice getChord()
    {
        return chordPractice;
    }
    public BITQuiz getQuiz()
    {
        return bitQuiz;
    }
    public AIGamePractice getAIGame()
    {
        return aiGamePractice;
    }
    /// <summary>
    /// Null until a tuner branch has been shown at least once.
    /// </summary>
    public GameObject GetTunerLandObj()
    {
        if (tunerLand != null)
        {
            return tunerLand.gameObject;
        }
        return null;
    }

    /// <summary>
    /// The prefab is loaded from Resources and left inactive; ShowSubObject or ShowPractice
    /// reparents and activates it.
    /// </summary>
    public static BITBranchTimelineLayer Create()
    {
        BITBranchTimelineLayer view;
        GameObject g = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/BranchTimelineLayer"));
        view = g.GetComponent<BITBranchTimelineLayer>();
        g.SetActive(false);
        return view;
    }

    /// <summary>
    /// Event-driven show: the branch event's rules decide needPass, and recognition for tuner and
    /// chord starts disabled until BranchPlay.
    /// </summary>
    public void ShowSubObject(GameObject parent, IBITResourceObject subObject, BITResource subResource, BITEvent bitEvent, OnBranchBackCallBack backCallback)
    {
        GameObjectPanelExtend.setParent(this.gameObject, parent);
        this.gameObject.SetActive(true);

        this.subBITObject = subObject;
        this.onBranchBackCallBack = backCallback;
        this.subResourceType = subResource.type;
        // The event's obj must be a BITEvent_BranchTimeline, otherwise this cast throws before any
        // UI is set up.
        this.branchEvent = (BITEvent_BranchTimeline)bitEvent.obj;
        tunerVideoDisplayUI.setVisible(false);
        rightHelpBtnObj.setVisible(false);
        rightNextBtnObj.setVisible(false);
        isTeacherPlay = false;

        needPass = false;
        passed = false;


        switch (subResourceType)
        {
            case ResourceType.ResourceType_Tuner:
                {
                    if (tunerLand == null)
                    {
                        tunerLand = TunerLand.Create();
                    }
                    tunerLand.setSuccessCallback(onTunerOkCallback);


                    // For the tuner the cached TunerLand replaces the subObject argument, so that
                    // argument is not what gets paused and hidden later.
                    subBITObject = tunerLand;
                    tunerLand.ShowEvent(contentNode, subResource, BITShowMode.BITShowMode_Branch, bitEvent);

                    tunerLand.setPracticeRuleArr(branchEvent.ruleArr);


                    tunerData = (TunerData)subResource.data;

                    leftNode.SetActive(true);
                    helpNode.SetActive(true);


                    nextNode.SetActive(false);
                    rightNextBtnObj.SetActive(false);

                    // guideType 1 plays a video guide with the help button on the right; any other
                    // value shows the left help panel, and 2 also plays a tips voice.
                    if (tunerData.guideType == 1)
                    {
                        helpNode.setVisible(false);
                        rightHelpBtnObj.setVisible(true);
                        tunerVideoDisplayUI.setVisible(true);
                        tunerLand.setMediaPlayer(mediaPlayer);
                        tunerLand.playVideoGuide();
                    }
                    else
                    {
                        helpNode.setVisible(true);
                        rightHelpBtnObj.setVisible(false);
                        tunerVideoDisplayUI.setVisible(false);
                        if (tunerData.guideType == 2)
                        {
                            tunerLand.playTipsVoice();
                        }

                    }


                    // A limitTime of 1 makes the tuner branch one that must be passed; any other
                    // value leaves needPass false.
                    if (branchEvent.limitTime == 1)
                    {
                        needPass = true;
                        passed = false;
                    }

                    ImageLoader.Instance.LoadImage(LessonData.Instance.courseData.teacherUserData.avatar_url, avatarImage, false);
                    nicknameText.text = LessonData.Instance.courseData.teacherUserData.nickname;


                    // Recognition stays off here and is turned on by BranchPlay.
                    setBranchRecognizeEnable(false);
                }
                break;
            case ResourceType.ResourceType_Chord:
                {
                    if (chordPractice == null)
                    {
                        chordPractice = (ChordPractice)(ChordPractice.Create());
                    }
                    chordPractice.successCallback = onChordOkCallback;
                    chordPractice.playNextCallback = onChordNextCallback;


                    subBITObject = chordPractice;
                    chordPractice.ShowEvent(contentNode, subResource, BITShowMode.BITShowMode_Branch, bitEvent);

                    chordPractice.setPracticeRuleArr(branchEvent.ruleArr);


                    // The chord branch needs a pass only when the first rule is positive: ruleArr
                    // {3} gives needPass true, while null, an empty array or {0} leave it false.
                    if ((branchEvent.ruleArr != null) && branchEvent.ruleArr.Length > 0 && branchEvent.ruleArr[0] > 0)
                    {
                        needPass = true;
                        passed = false;
                    }


                    leftNode.SetActive(false);

                    setBranchRecognizeEnable(false);
                }
                break;
            case ResourceType.ResourceType_Video:
                {
                    // The video case uses the given subObject directly, which must be a
                    // BITVideoPlayer; it sets no callbacks and needPass stays false.
                    BITVideoPlayer videoPlayer = (BITVideoPlayer)subObject;
                    subObject.ShowEvent(contentNode, subResource, BITShowMode.BITShowMode_Branch, bitEvent);
                    videoPlayer.Play();
                }
                break;
            case ResourceType.ResourceType_Quiz:
                {
                    if (bitQuiz == null)
                    {
                        bitQuiz = BITQuiz.Create();
                    }

                    // A quiz branch always needs a pass; onQuizOKCallback marks it passed and
                    // leaves.
                    needPass = true;
                    passed = false;
                    bitQuiz.registerEndCallback(onQuizOKCallback);
                    bitQuiz.ShowEvent(contentNode, subResource, BITShowMode.BITShowMode_Branch, bitEvent);

                    subBITObject = bitQuiz;
                    break;
                }
            case ResourceType.ResourceType_AIGamePractice:
                {
                    if (aiGamePractice == null)
                    {
                        // subBITObject still holds the subObject argument here, and "as" yields
                        // null if it is not an AIGamePractice; once cached, later calls keep the
                        // first instance regardless of the argument.
                        aiGamePractice = subBITObject as AIGamePractice;
                    }
                    if (((BITEvent_BranchTimeline)bitEvent.obj).subType == BITEventType.BITEventType_Show)
                    {
                        isTeacherPlay = true;
                    }
                    aiGamePractice.ShowAsBranchTimeline(contentNode, subResource, bitEvent, null, false);
                    // Finishing the AI game marks the branch passed and leaves it through
                    // onAIGamePlayNextCallback.
                    aiGamePractice.playNextCallback = onAIGamePlayNextCallback;

                    if ((branchEvent.ruleArr != null) && branchEvent.ruleArr.Length > 0 && branchEvent.ruleArr[0] > 0)
                    {
                        needPass = true;
                        passed = false;
                    }
                    leftNode.SetActive(false);

                }
                break;
            default:
                break;
        }
    }

    void onAIGamePlayNextCallback()
    {
        passed = true;
        OnBackButtonClick();
    }
    /// <summary>
    /// Practice show without an event: sub-objects use Show instead of ShowEvent, no rules are
    /// applied, and no case sets needPass, so the callback always reports needPass false.
    /// </summary>
    public void ShowPractice(GameObject parent, IBITResourceObject subObject, BITResource subResource, OnBranchBackCallBack backCallback)
    {
        GameObjectPanelExtend.setParent(this.gameObject, parent);
        this.gameObject.SetActive(true);

        this.subBITObject = subObject;
        this.onBranchBackCallBack = backCallback;
        this.subResourceType = subResource.type;
        tunerVideoDisplayUI.setVisible(false);
        needPass = false;
        passed = false;


        switch (subResourceType)
        {
            case ResourceType.ResourceType_Tuner:
                {
                    if (tunerLand == null)
                    {
                        tunerLand = TunerLand.Create();
                    }
                    tunerLand.setSuccessCallback(onTunerOkCallback);


                    subBITObject = tunerLand;
                    tunerLand.Show(contentNode, subResource, BITShowMode.BITShowMode_Branch);


                    tunerData = (TunerData)subResource.data;

                    leftNode.SetActive(true);
                    helpNode.SetActive(true);


                    nextNode.SetActive(false);


                    // Unlike ShowSubObject, guideType 2 plays no tips voice here.
                    if (tunerData.guideType == 1)
                    {

                        helpNode.setVisible(false);
                        rightHelpBtnObj.setVisible(true);
                        tunerVideoDisplayUI.setVisible(true);
                        tunerLand.setMediaPlayer(mediaPlayer);
                        tunerLand.playVideoGuide();
                    }
                    else
                    {
                        helpNode.setVisible(true);
                        rightHelpBtnObj.setVisible(false);
                        tunerVideoDisplayUI.setVisible(false);
                    }



                    ImageLoader.Instance.LoadImage(LessonData.Instance.courseData.teacherUserData.avatar_url, avatarImage, false);
                    nicknameText.text = LessonData.Instance.courseData.teacherUserData.nickname;


                    // Recognition starts enabled at once, unlike the event-driven path.
                    setBranchRecognizeEnable(true);
                }
                break;
            case ResourceType.ResourceType_Chord:
                {
                    if (chordPractice == null)
                    {
                        chordPractice = (ChordPractice)(ChordPractice.Create());
                    }
                    chordPractice.successCallback = onChordOkCallback;
                    chordPractice.playNextCallback = onChordNextCallback;


                    subBITObject = chordPractice;
                    chordPractice.Show(contentNode, subResource, BITShowMode.BITShowMode_Branch);


                    leftNode.SetActive(false);


                    setBranchRecognizeEnable(true);
                }
                break;
            case ResourceType.ResourceType_Video:
                {
                    BITVideoPlayer videoPlayer = (BITVideoPlayer)(subObject);
                    subObject.Show(contentNode, subResource, BITShowMode.BITShowMode_Branch);
                    videoPlayer.Play();
                }
                break;
            case ResourceType.ResourceType_Quiz:
                {
                    if (bitQuiz == null)
                    {
                        bitQuiz = BITQuiz.Create();
                    }

                    bitQuiz.registerEndCallback(onQuizOKCallback);
                    bitQuiz.Show(contentNode, subResource, BITShowMode.BITShowMode_Branch);

                    subBITObject = bitQuiz;
                    break;
                }
            case ResourceType.ResourceType_AIGamePractice:
                {
                    if (aiGamePractice == null)
                    {
                        // Without a given subObject a new AIGamePractice is created; otherwise the
                        // given one is cast.
                        if (subBITObject != null)
                        {
                            aiGamePractice = subBITObject as AIGamePractice;
                        }
                        else
                        {
                            aiGamePractice = AIGamePractice.Create();
                        }
                    }
                    isTeacherPlay = false;
                    aiGamePractice.ShowAsBranchTimeline(contentNode, subResource, null, false);
                    leftNode.SetActive(false);
                }
                break;
            default:
                // Other resource types are shown directly through the given subObject.
                subObject.Show(contentNode, subResource, BITShowMode.BITShowMode_Branch);
                break;
        }
    }

    #region 对外接口

    /// <summary>
    /// Enables recognition and shows the start toast, except during teacher play or for a quiz.
    /// </summary>
    public void BranchPlay()
    {
        setBranchRecognizeEnable(true);
        if (!isTeacherPlay && subResourceType != ResourceType.ResourceType_Quiz)
        {
            Singleton<PanelManager>.Instance.ShowToast(Toast_Type.MiddlePlace, "现在你开始吧", gameObject);
        }
    }

    /// <summary>
    /// Beyond disabling recognition, only the tuner has extra pausing: its video guide is paused.
    /// </summary>
    public void BranchPause()
    {
        setBranchRecognizeEnable(false);
        if (subResourceType == ResourceType.ResourceType_Tuner)
        {
            if (tunerLand != null)
            {
                tunerLand.pauseVideo();
            }
        }
    }

    /// <summary>
    /// Tuner and chord return silently if not yet created; the AI game forwards to its own play or
    /// pause; video and quiz are ignored.
    /// </summary>
    public void setBranchRecognizeEnable(bool flag)
    {
        switch (subResourceType)
        {
            case ResourceType.ResourceType_Tuner:
                {
                    if (tunerLand == null)
                    {
                        return;
                    }
                    tunerLand.setRecognizeEnable(flag);
                    break;
                }
            case ResourceType.ResourceType_Chord:
                {
                    if (chordPractice == null)
                    {
                        return;
                    }
                    chordPractice.setRecognizeEnable(flag);
                    break;
                }
            case ResourceType.ResourceType_AIGamePractice:
                if (flag)
                {
                    aiGamePractice.BranchPlay();
                }
                else
                {
                    aiGamePractice.BranchPause();
                }
                break;
        }
    }

    /// <summary>
    /// Leaves the branch; timelineClick is passed through to the callback so the caller can tell a
    /// timeline-driven exit from a button exit.
    /// </summary>
    public void OnBackButtonClick(bool timelineClick = false)
    {
        // Cancels any pending Invoke of this method and the countdown, so the branch is not left a
        // second time after this call.
        CancelInvoke("OnBackButtonClick");
        StopCoroutine("nextButtonCoroutine");

        subBITObject.BITPause();
        subBITObject.Hidden();
        // The layer is deactivated before the callback runs, so the callback may show it again.
        this.gameObject.SetActive(false);
        if (onBranchBackCallBack != null)
        {
            onBranchBackCallBack.Invoke(needPass, passed, timelineClick);
        }

    }

    /// <summary>
    /// Hides the branch without reporting a result; unlike OnBackButtonClick it tolerates a null
    /// sub-object.
    /// </summary>
    public void Hidden()
    {
        if (subBITObject != null)
        {
            subBITObject.BITPause();
            subBITObject.Hidden();
        }
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The next button appears where the guide put the help button: on the right for the video
    /// guide, otherwise in the left panel in place of help.
    /// </summary>
    void onTunerOkCallback()
    {
        if (tunerLand.getGuideType() == 1)
        {
            rightHelpBtnObj.setVisible(false);
            rightNextBtnObj.setVisible(true);
        }
        else
        {
            helpNode.SetActive(false);
            nextNode.SetActive(true);
        }



        // Stopping first keeps a single countdown running if success fires twice; both calls use
        // the string form so they refer to the same routine.
        StopCoroutine("nextButtonCoroutine");
        StartCoroutine("nextButtonCoroutine", 5);

        // The branch counts as passed as soon as the tuner succeeds, before the countdown ends.
        passed = true;
    }

    /// <summary>
    /// With 5 the labels read 5, 4, 3, 2, 1 one second apart, then onPlayNextClick leaves the
    /// branch about five seconds after success.
    /// </summary>
    IEnumerator nextButtonCoroutine(int countTime)
    {
        while (countTime != 0)
        {
            nextButtonText.text = "往下学 (" + countTime + ")";
            rightNextButtonText.text = "往下学 (" + countTime + ")";
            countTime--;

            yield return new WaitForSeconds(1.0f);
        }
        onPlayNextClick();
    }

    /// <summary>
    /// Chord success only marks the pass; leaving happens later through onChordNextCallback.
    /// </summary>
    void onChordOkCallback()
    {
        passed = true;
    }

    /// <summary>
    /// Quiz end both marks the pass and leaves immediately.
    /// </summary>
    void onQuizOKCallback()
    {
        passed = true;
        OnBackButtonClick();
    }

    void onChordNextCallback()
    {
        OnBackButtonClick();
    }

    /// <summary>
    /// Player events are only logged.
    /// </summary>
    private void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        Debug.Log("On BITVideoPlayer VideoEvent: " + et.ToString());
    }


    #endregion

    #region 事件回调
    /// <summary>
    /// The help panel is opened under this layer's parent, with the teacher's user data.
    /// </summary>
    void onHelpButtonClick()
    {
        Singleton<PanelManager>.Instance.ShowPanel("GetHelpPanel", GameObjectPanelExtend.getParent(this.gameObject).transform, LessonData.Instance.courseData.teacherUserData, null);
    }

    /// <summary>
    /// Both a manual next click and the end of the countdown leave the branch here.
    /// </summary>
    void onPlayNextClick()
    {
        OnBackButtonClick();
    }

    /// <summary>
    /// Replaces any current tip with a text tip on this layer.
    /// </summary>
    void GoAsk()
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "去原生提问");
        string tuid = LessonData.Instance.courseData.teacherUserData.uid.ToString();

    }
    void GoBuyAsk()
    {
        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "去原生购买");
    }
    #endregion
}
