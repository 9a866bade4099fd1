/*
 * Shows the lesson share card and the button row after a lesson. Start wires the handlers and
 * fills the card once from the UserHelper and LessonData singletons. Show, which may run many
 * times, stores the callbacks, recomputes progress and lays out the buttons from the pass and
 * completion flags. Pressing share after a passed lesson briefly swaps the button row for the
 * share card, saves a full-screen PNG and opens SharePanel through PanelManager. The other buttons
 * hide the panel and then invoke whichever callback Show stored.
 */
using UnityEngine;
using LitJson;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using solsania;
using System.IO;
using Umeng;
using XLua;


/// <summary>
///   课程分享页
/// </summary>
public class LessonSharePanel : MonoBehaviour {
    public Text TitleText;
    public Text SubTiltleText;
    public Text UserNameText;
    public Text TeacherNameText;
    public Text ProgressText;
    public Text AppTipsText;
    public Image progressImg;
    public Image teacherAvatarImg;
    public Image userAvatarImg;
    public Sprite unLoginUserAvatarsp;
    public delegate void ButtonCallback();
    public ButtonCallback goBackButtonCallback;
    public ButtonCallback playNextButtonCallback;
    public ButtonCallback retryButtonCallback;

    public GameObject LeftObj;
    public GameObject rightObj;
    public GameObject shareContainerObj;
    public GameObject buttonContainerObj;

    public Button backBtn;
    public Button closeButton;
    public Text leftButtonText;
    public Text rightButtonText;

    private bool hasDiploma;
    private bool allLessoncompleted; // 全部课程是否学完

    string form = "累计已学 <color=\"white\"><size=88>{0}</size></color> 分钟， 已弹 <color=\"white\"><size=88>{1}</size></color> 音符";
    string form2 = "你已学完<color=\"white\"><size=48>{0}</size></color>%，{1}";
    /// <summary>
    /// Starts true, so updateProgress counts the current lesson if show() runs before any Show call
    /// has set the flag.
    /// </summary>
    private bool isLessonPassed = true;
    // Use this for initialization
    void Start () {
        ClickListener.Get(gameObject).onClick = onClick;
        EventTriggerListener.Get(LeftObj).onClick = onLeftClick;
        EventTriggerListener.Get(rightObj).onClick = onRightClick;

        closeButton.onClick.AddListener(onCloseClick);
        backBtn.onClick.AddListener(onBackClick);
        // When Show activates the object for the first time, Start runs after Show returns, so
        // show() sees the passed flag Show stored. The card then stays hidden until share is
        // pressed.
        show();
        shareContainerObj.setVisible(false);
        buttonContainerObj.setVisible(true);
    }

    // 显示领取毕业证
    public void showDiplomaButton(ButtonCallback nextCallback)
    {
        leftButtonText.text = "领取毕业证";
        playNextButtonCallback = nextCallback;
        leftButtonText.gameObject.getParent().SetActive(true);
        leftButtonText.gameObject.getParent().setPositionX(-173);
        rightButtonText.gameObject.getParent().setPositionX(173);
    }

    public void Show(bool passed, ButtonCallback backCallback, ButtonCallback nextCallback, ButtonCallback againCallBack, bool allcompleted = false, bool firstTimeDiploma = false) {
        gameObject.SetActive(true);

        goBackButtonCallback = backCallback;
        isLessonPassed = passed;
        allLessoncompleted = allcompleted;
        // Here the diploma flag comes straight from courseData.diploma.
        hasDiploma = (Singleton<LessonData>.Instance.courseData.diploma);
        // Progress is recomputed on every Show, while the card text filled by show() is set only
        // once, in Start.
        updateProgress(passed);
        if (passed) {
            string next_lesson_id = Singleton<LessonData>.Instance.next_lesson_id;
            rightButtonText.text = "分享";
            // firstTimeDiploma 展示毕业证
            //  全部课程是否学完且下课id为0
            if (firstTimeDiploma || (allLessoncompleted && (string.IsNullOrEmpty(next_lesson_id) || next_lesson_id.Equals("0")))) {
                playNextButtonCallback = nextCallback;
                // Inside this branch allLessoncompleted or firstTimeDiploma already holds, so the
                // outcome rests on hasDiploma.
                if (hasDiploma && (allLessoncompleted || firstTimeDiploma)) {
                    if (firstTimeDiploma) {
                        leftButtonText.text = "领取毕业证";
                    } else {
                        leftButtonText.text = "查看毕业证";
                    }
                    leftButtonText.gameObject.getParent().SetActive(true);
                } else {
                    leftButtonText.gameObject.getParent().SetActive(false);
                    rightButtonText.gameObject.getParent().setPositionX(0);
                }

            }
            else if (!string.IsNullOrEmpty(next_lesson_id) && next_lesson_id != "0") {
                leftButtonText.text = "下一课";
                rightButtonText.text = "分享";
                playNextButtonCallback = nextCallback;
                leftButtonText.gameObject.getParent().SetActive(true);
                leftButtonText.gameObject.getParent().setPositionX(-173);
                rightButtonText.gameObject.getParent().setPositionX(173);
            } else {
                leftButtonText.gameObject.getParent().SetActive(false);
                rightButtonText.gameObject.getParent().setPositionX(0);
            }
        } else {
            rightButtonText.text = "继续挑战";
            leftButtonText.gameObject.getParent().SetActive(false);
            // Only the failed path stores againCallBack; onRightClick reads isLessonPassed to
            // choose between share and retry.
            retryButtonCallback = againCallBack;
        }
    }


    /// <summary>
    /// Counts the current lesson as newly done only when it was not already completed and was
    /// passed. Example: with 3 of 10 done, not yet completed, and passed, 4 / 10 gives a 0.4 fill
    /// and "40%". The int cast truncates, so 2 / 3 shows 66%. With lessons_count 0 the float
    /// division gives NaN or infinity rather than throwing.
    /// </summary>
    private void updateProgress(bool passed = true) {
        float progress = 0;
        int progressNum = 0;
        bool bAlreadyCompleted = Singleton<LessonData>.Instance.completed;
        float completeNum = Singleton<LessonData>.Instance.courseData.completed_lessons_count;
        float courseNum = Singleton<LessonData>.Instance.courseData.lessons_count;
        if (!bAlreadyCompleted && passed) {
            completeNum++;
        }
        progress = completeNum / courseNum;
        progressImg.fillAmount = progress;
        progressNum = (int)(progress * 100);
        ProgressText.text = "已经完成进度: " + progressNum + "%";
    }

    void show() {
        string title = string.Empty;
        string subTitle = string.Empty;
        string LabelText = string.Empty;
        string lessonName = string.Empty;
        string fmt = form2;
        // Without user data, course data or a lesson name, the method returns early and the card
        // keeps its scene text and images.
        if (Singleton<UserHelper>.Instance.myUserData == null || Singleton<LessonData>.Instance.courseData == null || string.IsNullOrEmpty(Singleton<LessonData>.Instance.lessonName))
            return;
        title = Singleton<LessonData>.Instance.sub_share_title;
        subTitle = Singleton<LessonData>.Instance.share_title;
        LabelText = Singleton<LessonData>.Instance.share_slogan;
        lessonName = Singleton<LessonData>.Instance.lessonName;

        updateProgress(isLessonPassed);

        // Each share text falls back to a fixed guitar or ukulele string only when the LessonData
        // value is empty.
        if (ApplicationData.isGuitar())
        {
            if (string.IsNullOrEmpty(LabelText))
                LabelText = "跟我一起七天学会吉他弹唱";
            if (string.IsNullOrEmpty(subTitle))
                subTitle = "耶！我已通过吉他课程学习";
            if (string.IsNullOrEmpty(title))
                title = "继续加油吧";
        }
        else
        {
            if (string.IsNullOrEmpty(LabelText))
                LabelText = "跟我一起七天学会尤克里里";
            if (string.IsNullOrEmpty(subTitle))
                subTitle = "耶！我已通过尤克里里课程";
            if (string.IsNullOrEmpty(title))
                title = "继续加油吧";
        }


        // The headline shows the share_title value held in subTitle, and the subtitle shows the
        // lesson name.
        TitleText.text = subTitle;
        SubTiltleText.text = lessonName;
        AppTipsText.text = LabelText;
        TeacherNameText.text = Singleton<LessonData>.Instance.courseData.teacherUserData.nickname;

        // Logged-in users get their nickname and avatar; otherwise a login prompt and the
        // unLoginUserAvatarsp sprite are shown.
        if (Singleton<UserHelper>.Instance.isLogin) {
            UserNameText.text = Singleton<UserHelper>.Instance.myUserData.nickname;
            Singleton<ImageLoader>.Instance.LoadImage(Singleton<UserHelper>.Instance.myUserData.avatar_url, userAvatarImg, false);
        } else {
            UserNameText.text = "请登陆";
            userAvatarImg.sprite = unLoginUserAvatarsp;
        }

        Singleton<ImageLoader>.Instance.LoadImage(Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url, teacherAvatarImg, false);
    }

    public void onClick(GameObject obj) {

    }

    public void Hidden() {
        gameObject.SetActive(false);
    }

    void onShareClick(GameObject go, PointerEventData eventData) {
        // The share card is made visible and the button row hidden only around saveSnapshot, so
        // the capture taken there shows the card; afterwards the panel returns to its button
        // layout.
        shareContainerObj.setVisible(true);
        buttonContainerObj.setVisible(false);

        saveSnapshot();

        shareContainerObj.setVisible(false);
        buttonContainerObj.setVisible(true);

        // Builds a Lua table with key 1 set to 2 and passes it to PanelManager to open SharePanel
        // under this transform.
        LuaTable InitLuaTable = new XLua.LuaTable(10, UnitySingleton<LuaManager>.Instance.GetLuaEnv());
        InitLuaTable.Set<int, int>(1, 2);
        Singleton<PanelManager>.Instance.ShowPanel("SharePanel", transform, InitLuaTable, null);
    }

    void onCloseClick() {
        // Closing plays the open sound, logs the analytics event and hides; none of the stored
        // callbacks run.
        UnitySingleton<AudioManager>.Instance.PlayOpenSound();
        Umeng.Analytics.Event("home-406");
        Hidden();
    }

    /// <summary>
    /// 返回上一级页面
    /// </summary>
    void onBackClick() {
        // Hiding first lets the callback show the panel again; the callback may be null.
        Hidden();
        if (goBackButtonCallback != null) {
            goBackButtonCallback();
        }
    }

    void onLeftClick(GameObject go, PointerEventData eventData) {
        Hidden();
        if (playNextButtonCallback != null) {
            playNextButtonCallback();
        }
    }

    void onRightClick(GameObject go, PointerEventData eventData) {
        // A passed lesson turns the right button into share; otherwise it hides the panel and runs
        // the retry callback.
        if (isLessonPassed) {
            onShareClick(go, eventData);
        } else {
            Hidden();
            if (retryButtonCallback != null) {
                retryButtonCallback();
            }
        }
    }

    void Update() {

    }

    public void saveSnapshot() {
        // The snapshot always goes to share.png under persistentDataPath, overwriting the previous
        // one.
        string imagepath = Application.persistentDataPath + "/share.png";
        // The capture rect covers the whole screen as rendered by Camera.main.
        Texture2D texture = UtilTools.CaptureCamera(Camera.main, new Rect(0, 0, Screen.width, Screen.height));

        byte[] bytes = texture.EncodeToPNG();

        // If the write throws, the shareType assignment and the panel opening below do not run.
        File.WriteAllBytes(imagepath, bytes);

        Debug.Log(imagepath);
        // The static shareType is set to ShareImg before SharePanel is opened below.
        SharePanel.shareType = ShareType.ShareImg;


        LuaTable InitLuaTable = new XLua.LuaTable(10, UnitySingleton<LuaManager>.Instance.GetLuaEnv());
        InitLuaTable.Set<int, int>(1, 2);
        Singleton<PanelManager>.Instance.ShowPanel("SharePanel", transform, InitLuaTable, null);
    }
}
