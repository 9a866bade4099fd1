/*
 * Shows the end-of-lesson result dialog. Show picks the message, button labels and layout from the
 * pass flag, the completion flags and the LessonData singleton, and stores the caller's callbacks
 * in fields. The click handlers wired in Start later read those fields, hide the panel and run the
 * stored callback, so a callback only fires after Show has stored it. The left button leads to the
 * next lesson or the diploma, and the right button shares or retries depending on isLessonPassed.
 */
using UnityEngine;
using LitJson;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using solsania;
using Umeng;

public class LessonResultPanel : MonoBehaviour {
    public delegate void ButtonCallback();
    public ButtonCallback goBackButtonCallback;
    public ButtonCallback playNextButtonCallback;
    public ButtonCallback retryButtonCallback;

    public GameObject LeftObj;
    public GameObject rightObj;

    public Button backBtn;
    public Image teacherAvatarImage;
    public Text desText;
    public Text contentText;
    public Text leftButtonText;
    public Text rightButtonText;
    public Button closeButton;

    private bool isLessonPassed;
    private bool hasDiploma;
    private bool allLessoncompleted;// 全部课程是否学完

    // Use this for initialization

    void Start () {
        // Start runs once, when the object first becomes active, so these handlers are attached
        // once; later Show calls only swap the callbacks they invoke.
        EventTriggerListener.Get(LeftObj).onClick = onLeftClick;
        EventTriggerListener.Get(rightObj).onClick = onRightClick;
        EventTriggerListener.Get(closeButton.gameObject).onClick = onCloseClick;
        backBtn.onClick.AddListener(onBackClick);
    }

    /// <summary>
    /// Switches the left button to the claim-diploma label and places both buttons side by side at
    /// x -173 and 173; it replaces playNextButtonCallback, so the next left click runs
    /// nextCallback.
    /// </summary>
    public void showDiplomaButton(ButtonCallback nextCallback)
    {
        leftButtonText.text = "领取毕业证";
        playNextButtonCallback = nextCallback;
        leftButtonText.gameObject.getParent().SetActive(true);
        leftButtonText.gameObject.getParent().setPositionX(-173);
        rightButtonText.gameObject.getParent().setPositionX(173);
    }

    // allcompleted 全部课程完成
    // firstTimeDiploma 展示毕业证
	public void Show(bool passed, ButtonCallback backCallback, ButtonCallback nextCallback, ButtonCallback againCallBack, bool allcompleted = false, bool firstTimeDiploma = false) {
        gameObject.SetActive(true);

        goBackButtonCallback = backCallback;
        isLessonPassed = passed;
        allLessoncompleted = allcompleted;
        // 名师课才有毕业证
        hasDiploma = (Singleton<LessonData>.Instance.courseData.level == 0 && Singleton<LessonData>.Instance.courseData.type == "one");
        if (passed) {
            desText.text = "恭喜你通过本课程的学习！";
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
                    }
                    else {
                        leftButtonText.text = "查看毕业证";
                    }
                    leftButtonText.gameObject.getParent().SetActive(true);
                }
                else {
                    desText.text = "恭喜你通过本课的学习！";
                    leftButtonText.gameObject.getParent().SetActive(false);
                    // With the left button hidden, the right button is centred at x 0.
                    rightButtonText.gameObject.getParent().setPositionX(0);
                }

            }
            else if (!string.IsNullOrEmpty(next_lesson_id) && next_lesson_id != "0") {
                desText.text = "恭喜你通过本课的学习，我在下一课等你哦！";
                leftButtonText.text = "下一课";
                rightButtonText.text = "分享";
                playNextButtonCallback = nextCallback;
                leftButtonText.gameObject.getParent().SetActive(true);
                leftButtonText.gameObject.getParent().setPositionX(-173);
                rightButtonText.gameObject.getParent().setPositionX(173);
            }
            else {
                leftButtonText.gameObject.getParent().SetActive(false);
                rightButtonText.gameObject.getParent().setPositionX(0);
            }
        }
        else {
            desText.text = "本节课中你还有未过关的练习哦，努力练习再挑战一次吧！";
            rightButtonText.text = "继续挑战";
            leftButtonText.gameObject.getParent().SetActive(false);
            // Only the failed path stores againCallBack; onRightClick reads isLessonPassed to
            // choose between share and retry.
            retryButtonCallback = againCallBack;
        }

        contentText.text = Singleton<LessonData>.Instance.courseData.courseName + "  " + Singleton<LessonData>.Instance.lessonName;

        Singleton<ImageLoader>.Instance.LoadImage(Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url, teacherAvatarImage, false);

    }

    public void Hidden() {
        gameObject.SetActive(false);
    }

    void onShareClick(GameObject go, PointerEventData eventData) 
    {
        string lessonName = Singleton<LessonData>.Instance.lessonName;
        string courseName = Singleton<LessonData>.Instance.courseData.courseName;
        string uid = Singleton<UserHelper>.Instance.UID;

    }

    void onCloseClick(GameObject go, PointerEventData eventData) {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);
        // Closing plays a sound, logs the analytics event and hides; none of the stored callbacks
        // run.
        Umeng.Analytics.Event("home-406");
        Hidden();
    }

    void onBackClick() {
        // Broadcasts BackCoursePage with an empty argument array before hiding and running the
        // stored back callback, which may be null.
        Singleton<EventManager>.Instance.Send(AIEventType.BackCoursePage.ToString(), new object[0]);
        Hidden();
        if (goBackButtonCallback != null) {
            goBackButtonCallback();
        }
    }

    void onLeftClick(GameObject go, PointerEventData eventData) {
        // Hiding comes before the callback, so a callback that calls Show again leaves the panel
        // visible.
        Hidden();
        if (playNextButtonCallback != null) {
            playNextButtonCallback();
        }
    }

    void onRightClick(GameObject go, PointerEventData eventData) {
        if (isLessonPassed) {
            onShareClick(go, eventData);
        } else {
            Hidden();
            if (retryButtonCallback != null) {
                retryButtonCallback();
            }
        }
    }
}
