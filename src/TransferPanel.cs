/*
 * Drives the screen shown between practice exercises in a lesson. A host passes a resource to
 * showResouce, and setupPractice hands it to the stave or branch callback and registers a
 * completion handler on the view that runs it. When a practice reports success, the panel shows a
 * loader, sends the result to students/practice_score and reads from the reply whether a next
 * exercise exists, what it is and how to transition. Retry replays the current resource with
 * is_repeat set. Continue, reached by button, countdown, voice clip or timed loader, starts the
 * next resource or fires onAllPracticeFinish.
 */
using UnityEngine;
using UnityEngine.UI;
using BIT;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;
using BITBranch;
using BITTimelineVideo;

public class TransferPanel : MonoBehaviour
{
    /// <summary>
    /// Receives the resource setupPractice is starting; stave types go to onPracticeStave, all
    /// other types to onPracticeBranch.
    /// </summary>
    public delegate void PracticeCallback(BITResource res);
    /// <summary>
    /// Receives next_practice_id and next_index from the server reply, and is called only when the
    /// id is not -1.
    /// </summary>
    public delegate void UpdatePracticeId(int id, int index);


    public GameObject closeObj;
    public GameObject backListObj;
    public GameObject leftObj;
    public GameObject rightObj;
    public GameObject loadingObj;
    public Text leftText;
    public Text rightText;
    public Text descText;
    public Image bgImg;

    /// <summary>
    /// spU and btnColorU theme the panel for ukulele; spG and btnColorG for every other instrument
    /// type.
    /// </summary>
    public Sprite spU;
    public Sprite spG;

    /// <summary>
    /// Replaced in Start by the Animator on loadingObj.
    /// </summary>
    public Animator anim;

    public BITBranchTimelineLayer branchLayer;
    public StavePractice stavePractice;

    public GameObject objectContentNode;

    public System.Action goBackButtonCallback;
    public System.Action onAllPracticeFinish;

    public System.Action onLoadingFinish;

    public PracticeCallback onPracticeStave;
    public PracticeCallback onPracticeBranch;
    public UpdatePracticeId onUpdateRes;

    Color32 btnColorU = new Color32(132, 144, 250, 255);
    /// <summary>
    /// Alpha 64 of 255 makes the non-ukulele buttons about 25% opaque.
    /// </summary>
    Color32 btnColorG = new Color32(59, 43, 112, 64);

    /// <summary>
    /// Seconds used by the visible countdown and by the timed advance of transition types other
    /// than 0 and 1.
    /// </summary>
    int countDown = 5;

    /// <summary>
    /// Set from has_next in the reply and cleared on a failed or error reply; while true, continue
    /// and back promote nexBITRes to curBITRes.
    /// </summary>
    bool hasNext = false;
    /// <summary>
    /// Sent as is_repeat: retry sets it, continue clears it.
    /// </summary>
    bool isRepeat = false;
    bool isFinish = false;

    /// <summary>
    /// curBITRes is the resource whose result gets reported; nexBITRes holds the one parsed from
    /// next_practice until it is promoted.
    /// </summary>
    BITResource curBITRes = null;
    BITResource nexBITRes = null;

    //transfer
    int transferType = 0;
    /// <summary>
    /// The last reply's transition type, text and voice are kept so the stave view's continue
    /// action can replay the same transition later.
    /// </summary>
    string transferTips = string.Empty;
    string transferVoice = string.Empty;

    // Use this for initialization
    void Start()
    {
        anim = loadingObj.GetComponent<Animator>();

        // Handlers are attached once here; later code only shows, hides or recolors these buttons.
        ClickListener.Get(leftObj).onClickAction = onLeftClick;
		ClickListener.Get(rightObj).onClickAction = onRightClick;
		ClickListener.Get(closeObj).onClickAction = onCloseClick;
        ClickListener.Get(backListObj).onClickAction = onBackClick;
    }

    /// <summary>
    /// Plays the open sound and hides this panel with both practice views; no callback is fired.
    /// </summary>
    void onCloseClick()
    {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        Hidden();
    }

    /// <summary>
    /// If a next exercise exists it becomes curBITRes before goBackButtonCallback runs.
    /// </summary>
    void onBackClick()
    {
        Hidden();

        if (hasNext)
        {
            if (nexBITRes != null)
                curBITRes = nexBITRes;
        }

        if (goBackButtonCallback != null)
            goBackButtonCallback();
    }

    /// <summary>
    /// Completion handler for tuner and chord practices; it reports a pass with no score or
    /// payload.
    /// </summary>
    void voidPracticeBack()
    {
        onPracticeEnd();

        Dictionary<string, string> paramsDict = new Dictionary<string, string>();

        paramsDict.Add("material_id", curBITRes.id +string.Empty);
        paramsDict.Add("material_type", ((int)curBITRes.type) + string.Empty);
        paramsDict.Add("is_pass", "1");
        paramsDict.Add("intersection_id", Singleton<LessonData>.Instance.lessonId);
        // Instrument is encoded as 0 for guitar and 1 otherwise.
        paramsDict.Add("instrument_type", ApplicationData.isGuitar() ? "0" : "1");
        paramsDict.Add("lesson_id", Singleton<LessonData>.Instance.getCurrentLessonId());

        pushResultToServer(paramsDict, curBITRes.id + string.Empty);
    }

    /// <summary>
    /// Completion handler for stave and AI game practices; the score sent is ResultData's scoreInt,
    /// and level goes out as score_level.
    /// </summary>
    public void stavePracticeBack(string score, string level, string lessonId, string resId)
    {
        onPracticeEnd();

        Dictionary<string, string> paramsDict = new Dictionary<string, string>();

        paramsDict.Add("material_id", curBITRes.id + string.Empty);
        paramsDict.Add("material_type", ((int)curBITRes.type) + string.Empty);
        paramsDict.Add("is_pass", "1");
        paramsDict.Add("intersection_id", Singleton<LessonData>.Instance.lessonId);
        paramsDict.Add("instrument_type", ApplicationData.isGuitar() ? "0" : "1");
        paramsDict.Add("lesson_id", Singleton<LessonData>.Instance.getCurrentLessonId());
        paramsDict.Add("score", Singleton<ResultData>.Instance.scoreInt.ToString());
        paramsDict.Add("score_level", level);
        
        pushResultToServer(paramsDict, curBITRes.id + string.Empty);
    }

    /// <summary>
    /// Completion handler for quizzes; the answer JSON is forwarded unchanged as result.
    /// </summary>
    void stringPracticeBack(string json)
    {
        onPracticeEnd();

        Dictionary<string, string> paramsDict = new Dictionary<string, string>();

        paramsDict.Add("material_id", curBITRes.id + string.Empty);
        paramsDict.Add("material_type", ((int)curBITRes.type) + string.Empty);
        paramsDict.Add("is_pass", "1");
        paramsDict.Add("intersection_id", Singleton<LessonData>.Instance.lessonId);
        paramsDict.Add("instrument_type", ApplicationData.isGuitar() ? "0" : "1");
        paramsDict.Add("lesson_id", Singleton<LessonData>.Instance.getCurrentLessonId());
        paramsDict.Add("result", json);

        pushResultToServer(paramsDict, curBITRes.id + string.Empty);
    }

    /// <summary>
    /// Adds the repeat and finish flags shared by all three result paths and sends everything as
    /// parameters of a GET; the reply arrives in onPushResultCallback.
    /// </summary>
    void pushResultToServer(Dictionary<string, string> paramsDict, string resId)
    {
        paramsDict.Add("is_repeat", (isRepeat) ? "1" : "0");
        paramsDict.Add("is_finish", isFinish? "1" : "0");

        APIRequest.Create(string.Empty).Send(
                   BestHTTP.HTTPMethods.Get,
                   "students/practice_score",
                   paramsDict,
                   onPushResultCallback,
                   null);
    }

    /// <summary>
    /// Decides the transition after a result push. Because defaults are set first, a failed request
    /// or nonzero error still shows the stock message with a countdown, after which continue finds
    /// hasNext false and calls onAllPracticeFinish.
    /// </summary>
    void onPushResultCallback(APIRequest apiRequest, bool isSuccess, string responseText)
    {
        transferType = 0;
        transferTips = "太棒了~你出色的完成了这个练习！下面让我们来继续吧！";
        transferVoice = string.Empty;

        if (isSuccess)
        {
            JSONNode jsonObj = JSON.Parse(responseText);

            if (jsonObj["error"].AsInt == 0)
            {
                hasNext = jsonObj["data"]["has_next"].AsBool;

                transferTips = jsonObj["data"]["transfer_tips"];
                transferVoice = jsonObj["data"]["transfer_voice"];
                transferType = jsonObj["data"]["transfer_type"].AsInt;
                // nexBITRes is replaced only when next_practice is present; otherwise it keeps
                // what it held.
                if (jsonObj["data"]["next_practice"]!=null)
                {
                    JSONObject resObj = jsonObj["data"]["next_practice"].AsObject;
                    nexBITRes = new BITResource();
                    nexBITRes.id = resObj["id"].AsInt;
                    nexBITRes.name = resObj["name"];

                    // The converter also fills nexBITRes.type through the out parameter.
                    nexBITRes.data = BITParse.BITParse.ConvertAPIResourceData(resObj, Singleton<LessonData>.Instance.getCurrentLessonId(), out nexBITRes.type);
                }

				int nextPracticeId = jsonObj["data"]["next_practice_id"].AsInt;
				int nextIndex = jsonObj["data"]["next_index"].AsInt;

				// The host is notified only for ids other than -1.
				if (nextPracticeId != -1) {
					onUpdateRes (nextPracticeId, nextIndex);
				}

                GameObjectPanelExtend.setVisible(loadingObj, false);
                GameObjectPanelExtend.setVisible(leftObj, true);
                GameObjectPanelExtend.setVisible(rightObj, true);
                this.leftText.text = "再来一遍";

                // An empty transfer_tips falls back to a stock message chosen by hasNext.
                if(string.IsNullOrEmpty(transferTips))
                {
                    if(hasNext)
                        transferTips = "恭喜你你完成了这个练习！下面让我们来继续下面的练习吧！";
                    else
                        transferTips = "太棒了~你出色的完成了这个练习！继续进行下面的课程学习吧！";
                }
            }
            else
                hasNext = false;
        }
        else
        {
            hasNext = false;
        }

        descText.text = transferTips;

        // Stave, video stave and AI game practices hide the panel here and leave the next step to
        // their result views' actions (onStaveRightClick for staves, onRightClick for the AI
        // game); every other type shows the transition now.
        if (curBITRes.type == ResourceType.ResourceType_Stave || 
            curBITRes.type == ResourceType.ResourceType_VideoStaveExternal||
            curBITRes.type == ResourceType.ResourceType_VideoStaveInternal || 
			curBITRes.type == ResourceType.ResourceType_AIGamePractice)
            GameObjectPanelExtend.setVisible(gameObject, false);
        else
            showTransfer(transferType,transferTips, transferVoice);
    }

    
	//返回过渡界面

	/// <summary>
	/// 跳转过渡界面
	/// </summary>
	/// <param name="type">过渡类型： 0 ：倒计时过渡（默认数据），1：语音过渡，2：倒计时加载界面（练习文件生成需要时间得等到用户下一步的加载内容配置）</param>
	/// <param name="content">过渡text</param>
	/// <param name="voice">过渡音频路径，当且仅当过渡类型为1时有效</param>
	void showTransfer(int type,string content,string voice)
    {
        // Restores the buttons that onPracticeEnd hid and resets the labels before the chosen
        // transition may change them.
        GameObjectPanelExtend.setVisible(gameObject, true);
        GameObjectPanelExtend.setVisible(loadingObj, false);
        GameObjectPanelExtend.setVisible(leftObj, true);
        GameObjectPanelExtend.setVisible(rightObj, true);
        leftText.text = "再来一遍";
        rightText.text = "继续";

        descText.text = content;

        // Type 0 counts down countDown seconds on the continue button, then advances.
        if (type == 0)
        {
            StartCoroutine(nextButtonCoroutine(countDown));
        }
        else if(type == 1)
        {
            // An empty voice path plays nothing and never advances, leaving the buttons to the
            // user.
            playTipsVoice(voice);
        }
        else
        {
            // Any other type hides the buttons and advances by itself after countDown minus 0.1
            // seconds, 4.9 with the default 5.
            GameObjectPanelExtend.setVisible(loadingObj, true);
            GameObjectPanelExtend.setVisible(leftObj, false);
            GameObjectPanelExtend.setVisible(rightObj, false);

            StartCoroutine(startNextAfter(countDown));
        }
    }

    /// <summary>
    /// 简单界面加载
    /// </summary>
    void onPracticeEnd()
    {
        // Each completion handler calls this first, so the branch timeline pauses and the loader
        // shows without buttons while the result push is in flight.
        if (branchLayer != null)
            branchLayer.BranchPause();

        GameObjectPanelExtend.setVisible(gameObject, true);
        GameObjectPanelExtend.setVisible(loadingObj, true);
        GameObjectPanelExtend.setVisible(leftObj, false);
        GameObjectPanelExtend.setVisible(rightObj, false);
        descText.text = "太棒了~你出色的完成了这个练习！下面让我们来挑战更高难度的练习吧！";
    }

    

    public void playTipsVoice(string tipVoice)
    {
        if(!string.IsNullOrEmpty(tipVoice))
        {
            UnitySingleton<AudioManager>.Instance.PlayMp3(tipVoice);
            UnitySingleton<AudioManager>.Instance.OnMp3PlayCall = onAudioPlay;
        }
    }

    void onAudioPlay(AudioClip ac)
    {
        // Cleared first so the callback fires for one clip only.
        UnitySingleton<AudioManager>.Instance.OnMp3PlayCall = null;

        // A null clip leaves the panel waiting on the user's buttons.
        if(ac!=null)
        {
            float length = ac.length;
            StartCoroutine(startNextAfter(length));
        }
    }

    IEnumerator startNextAfter(float dur)
    {
        // Advances 0.1 seconds early: a 3.0 second clip triggers continue at 2.9 seconds.
        yield return new WaitForSeconds(dur - 0.1f);

        onRightClick();
        yield return 0;
    }

    //end

    public void regsiterCallback(System.Action goBack, System.Action onEnd,System.Action onLoaded = null)
    {
        // goBack and onEnd are always replaced; onLoaded only when non-null, so null keeps an
        // earlier loading callback.
        goBackButtonCallback = goBack;
        onAllPracticeFinish = onEnd;

        if (onLoaded != null)
            onLoadingFinish = onLoaded;
    }

    /// <summary>
    /// These setters only store references, read later by the practice, result and hide paths.
    /// </summary>
    public void setUpdateRes(UpdatePracticeId callback)
    {
        onUpdateRes = callback;
    }

    public void setPracticeStaveCallback(PracticeCallback practiceStave)
    {
        onPracticeStave = practiceStave;
    }

    public void setPracticeBranchCallback(PracticeCallback callback)
    {
        onPracticeBranch = callback;
    }

    public void setContentNode(GameObject obj)
    {
        objectContentNode = obj;
    }

    public void setBranchObj(BITBranchTimelineLayer layer)
    {
        branchLayer = layer;
    }

    public void setStaveObj(StavePractice stave)
    {
        stavePractice = stave;
    }

    /// <summary>
    /// Registered with result views; hides only this panel, not the practice views as Hidden would.
    /// </summary>
    void onStaveResultPanelShow()
    {
        GameObjectPanelExtend.setVisible(gameObject, false);
    }

    /// <summary>
    /// Starts a resource by passing it to the host callback for its type, then registers this
    /// panel's completion handler on the view that runs it; a null resource starts nothing.
    /// </summary>
    void setupPractice(BITResource bitResource)
    {
        if (bitResource == null)
            return;

        if (bitResource.type==ResourceType.ResourceType_Stave||
            bitResource.type==ResourceType.ResourceType_VideoStaveExternal||
            bitResource.type==ResourceType.ResourceType_VideoStaveInternal)
        {
            // The stave view's callbacks are registered only when onPracticeStave is set; its
            // continue action replays the cached transition via onStaveRightClick.
            if (onPracticeStave != null)
            {
                onPracticeStave(bitResource);

                stavePractice.registerResultCallback(stavePracticeBack);
                stavePractice.registerActionCallback(onLeftClick, onStaveRightClick, onStaveResultPanelShow);
            }
        }
        else
        {
            var cur = bitResource.type;

            if (onPracticeBranch != null)
                onPracticeBranch(bitResource);

                // Runs whether or not onPracticeBranch is set and needs branchLayer assigned;
                // types without a case get no completion handler here.
                switch (cur)
                {
                    case ResourceType.ResourceType_Tuner:
                        branchLayer.getTuner().setSuccessCallback(voidPracticeBack);
                        break;
                    case ResourceType.ResourceType_Chord:
                        branchLayer.getChord().successCallback = voidPracticeBack;
                        break;
                    case ResourceType.ResourceType_Quiz:
                        branchLayer.getQuiz().registerAnswerCallback(stringPracticeBack);
                        break;
                case ResourceType.ResourceType_AIGamePractice:
                    branchLayer.getAIGame().registerResultCallback(stavePracticeBack);
                    // The AI game's continue goes straight to onRightClick, skipping the
                    // transition screen.
                    branchLayer.getAIGame().registerActionCallback(onLeftClick, onRightClick,onStaveResultPanelShow);
                    break;
                }
        }
    }

    /// <summary>
    /// Deactivating the panel also stops its running coroutines, which cancels any countdown or
    /// timed advance.
    /// </summary>
    public void Hidden()
    {
        gameObject.SetActive(false);

        if (this.stavePractice != null)
            stavePractice.Hidden();

        if (this.branchLayer != null)
            branchLayer.Hidden();
    }

    /// <summary>
    /// Themes the panel for the instrument, records the resource and finish flag, then starts the
    /// practice; the panel itself is not shown here.
    /// </summary>
    public void showResouce(InstrumentType type, BITResource res, bool bFinish = false)
    {

        if(type == InstrumentType.ukulele)
        {
            bgImg.sprite = spU;
            GameObjectPanelExtend.setColor(leftObj, btnColorU);
            GameObjectPanelExtend.setColor(rightObj, btnColorU);
        }
        else
        {
            bgImg.sprite = spG;
            GameObjectPanelExtend.setColor(leftObj, btnColorG);
            GameObjectPanelExtend.setColor(rightObj, btnColorG);
        }

        this.curBITRes = res;
        this.isFinish = bFinish;
        setupPractice(res);
    }

    /// <summary>
    /// Shows only the loader, with no buttons, back or close. A positive delay in whole seconds
    /// hides everything after that time and then calls onLoadingFinish.
    /// </summary>
    public void showLoadingOnly(InstrumentType type,string tips = "" ,int delay = 0, System.Action onLoaded = null)
    {
        GameObjectPanelExtend.setVisible(gameObject, true);

        // A string-based stop matches the string-based start below, so a new call cancels a
        // pending hide and restarts the timer.
        StopCoroutine("delayHidden");

        if (type == InstrumentType.ukulele)
        {
            bgImg.sprite = spU;
            GameObjectPanelExtend.setColor(leftObj, btnColorU);
            GameObjectPanelExtend.setColor(rightObj, btnColorU);
        }
        else
        {
            bgImg.sprite = spG;
            GameObjectPanelExtend.setColor(leftObj, btnColorG);
            GameObjectPanelExtend.setColor(rightObj, btnColorG);
        }

        if (string.IsNullOrEmpty(tips))
            descText.text = "正在加载内容...";
        else
            descText.text = tips;

        GameObjectPanelExtend.setVisible(loadingObj, true);
        GameObjectPanelExtend.setVisible(leftObj, false);
        GameObjectPanelExtend.setVisible(rightObj, false);
        GameObjectPanelExtend.setVisible(backListObj, false);
        GameObjectPanelExtend.setVisible(closeObj,false);

        if (delay > 0)
            StartCoroutine("delayHidden", (float)delay);

        if (onLoaded != null)
            onLoadingFinish = onLoaded;
    }

    /// <summary>
    /// Hides first and then calls onLoadingFinish, so whatever the callback shows is not hidden by
    /// this coroutine.
    /// </summary>
    IEnumerator delayHidden(float delay)
    {
        yield return new WaitForSeconds(delay);
        Hidden();

        if (onLoadingFinish != null)
            onLoadingFinish();
        yield return 0;
    }

    /// <summary>
    /// Empty desc, left or right keep the current texts. With showLoading false every button
    /// appears and the countdown starts, ending in onRightClick unless the panel is hidden first.
    /// </summary>
    public void show(InstrumentType type, string desc, string left, string right, bool showLoading)
    {
        GameObjectPanelExtend.setVisible(gameObject, true);

        if (type == InstrumentType.ukulele)
        {
            bgImg.sprite = spU;
            GameObjectPanelExtend.setColor(leftObj, btnColorU);
            GameObjectPanelExtend.setColor(rightObj, btnColorU);
        }
        else
        {
            bgImg.sprite = spG;
            GameObjectPanelExtend.setColor(leftObj, btnColorG);
            GameObjectPanelExtend.setColor(rightObj, btnColorG);
        }

        if (!string.IsNullOrEmpty(left))
            leftText.text = left;

        if (!string.IsNullOrEmpty(right))
            rightText.text = right;

        if (!string.IsNullOrEmpty(desc))
            descText.text = desc;

        if (showLoading)
        {
            GameObjectPanelExtend.setVisible(loadingObj, true);
            GameObjectPanelExtend.setVisible(leftObj, false);
            GameObjectPanelExtend.setVisible(rightObj, false);
            GameObjectPanelExtend.setVisible(backListObj, false);
            GameObjectPanelExtend.setVisible(closeObj, false);
        }
        else
        {
            GameObjectPanelExtend.setVisible(loadingObj, false);
            GameObjectPanelExtend.setVisible(leftObj, true);
            GameObjectPanelExtend.setVisible(rightObj, true);
            GameObjectPanelExtend.setVisible(backListObj, true);
            GameObjectPanelExtend.setVisible(closeObj, true);
            StartCoroutine(nextButtonCoroutine(countDown));
        }
    }

    /// <summary>
    /// With countTime 5 the label reads (5) down to (1), one second each, and continue fires after
    /// about 5 seconds; a count of 0 continues at once.
    /// </summary>
    IEnumerator nextButtonCoroutine(int countTime)
    {
        while (countTime != 0)
        {
            rightText.text = "继续学习 (" + countTime + ")";
            countTime--;
            yield return new WaitForSeconds(1f);
        }

        onRightClick();
    }

    void OnEnable()
    {

    }

    void onLoaded()
    {

    }

    /// <summary>
    /// Hides everything, marks the next report as a repeat and restarts the same resource; the
    /// cached transition state is kept.
    /// </summary>
    public void onLeftClick()
    {
        Hidden();
        isRepeat = true;
        setupPractice(curBITRes);
    }

    void onStaveRightClick()
    {
        showTransfer(transferType, transferTips, transferVoice);
    }

    /// <summary>
    /// Starts the next resource when one exists, otherwise signals the end of all practices.
    /// </summary>
    public void onRightClick()
    {
        Hidden();
        isRepeat = false;

        if (hasNext)
        {
            // setupPractice runs before curBITRes changes; the registered handlers read curBITRes
            // only when the practice finishes, when it is already the new resource.
            setupPractice(nexBITRes);
            curBITRes = nexBITRes;
            nexBITRes = null;
            hasNext = false;
        }
        else
        {
            if (onAllPracticeFinish != null)
                onAllPracticeFinish();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
