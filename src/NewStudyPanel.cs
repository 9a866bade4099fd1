/*
 * Drives a horizontally scrolling panel that shows either advanced-course cards or the lesson
 * cards of one course. On enable it chooses one of three server requests from typeint, enterType
 * and courseid, parses the JSON into the StudentData and LessonData singletons, then rebuilds the
 * cards and positions the strip. Each card slot is 405 units of the strip's local x; UpdateStae
 * turns that offset into a centred card index and a remainder that sizes the centred card and the
 * next one. Tapping a centred lesson fetches its details and collects the resources not yet on
 * disk, then either starts a download through LessonDownloadManager or opens the play route. The
 * fields firstRefresh, tempCourseId, tempDownloadData and tempClickItem carry state between
 * requests, their callbacks and later enables.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using LitJson;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.IO;
using BIT.SimpleBLE;

public class NewStudyPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened panel; the card click handlers reach
    /// ClickMoveCenter and ClickMoveCenterHigh through it.
    /// </summary>
    public static NewStudyPanel _instance;

    /// <summary>
    /// Lesson data last bound to the cards; OnDownloadProgress walks it, so it is only meaningful
    /// after setcourse or Setcourse has run.
    /// </summary>
    private List<NewCourceData> courdataslist;
    private List<HightCourceData> hightcoursedataList;


    public Text titleTxt;
    public Text ProgressTxt;
    /// <summary>
    /// Pooled card views filled by ResourceManager.LoadItems; entry i displays data entry i, and
    /// the scroll and click code relies on that pairing.
    /// </summary>
    private List<CourseItem> couritemList = new List<CourseItem>();
    private List<HightCourseItem> highcourseList = new List<HightCourseItem>();

    /// <summary>
    /// 0 selects the tutorial request in OnEnable; copied from StudentData.studyType in Awake and
    /// set to 1 when an advanced course is opened or left.
    /// </summary>
    public int typeint;
    public int courseid;
    public Text teachernameTxt;
    public Image blueOpenImage;
    public Image blueCloseImage;

    public Image teacherImag;

    public Transform ScrollParentTra;

    /// <summary>
    /// Holds the strip's local x, not y; refreshed by UpdateStae and SetCenter before any index is
    /// derived from it.
    /// </summary>
    private float curscrolly;
    private int courseindexInt;
    /// <summary>
    /// Remainder of the scroll offset within one 405-unit slot; UpdateCourse and UpdateHighCourse
    /// size the two visible cards from it.
    /// </summary>
    private float courseScale;
    /// <summary>
    /// True while course cards are shown, so UpdateStae animates highcourseList; false while lesson
    /// cards are shown.
    /// </summary>
    private bool iscourse;

    public Button buyBtn;
    public Button returnBtn;
    public Button selectteacherBtn;
    public Button donwlistButton;
    public GameObject TipsGo;
    public GameObject buyTipsLabel;
    public GameObject dimMask;

    /// <summary>
    /// Set from the "level" field of a lesson response. It decides which teacher slot is filled,
    /// whether the diploma card is added and whether a teacher must be chosen first.
    /// </summary>
    private CourseLevel curCourseLevel = CourseLevel.template;

    private string instrument_type;
    private string courseJson;

    private enum CourseLevel
    {
        template = -1,
        tutorial = 0,
        advanced = 1,
    }

    /// <summary>
    /// Resolution, route parameters and button wiring are set up here, before OnEnable issues the
    /// first request. When a router is present, Int32.Parse throws if studyType or courseid is
    /// missing or not numeric.
    /// </summary>
    void Awake()
    {
        ScreenResolution.SetAppropriateResolution();

        _instance = this;

        // Resetting enterType to 0 makes the first OnEnable take the courseid branch rather than
        // reload tempCourseId.
        Singleton<StudentData>.Instance.enterType = 0;
        // When the scene was opened through the URL router, its query parameters replace the
        // stored instrument type, study type and course id.
        if (UnityURLRouter.Exists()) {
            Singleton<StudentData>.Instance.instrument_type = UnityURLRouter.CurrentRouter().GetCurrentParams("instrument_type");
            Singleton<StudentData>.Instance.studyType = Int32.Parse(UnityURLRouter.CurrentRouter().GetCurrentParams("studyType"));
            Singleton<StudentData>.Instance.courseid = Int32.Parse(UnityURLRouter.CurrentRouter().GetCurrentParams("courseid"));
        }
        typeint = Singleton<StudentData>.Instance.studyType;
        courseid = Singleton<StudentData>.Instance.courseid;
        instrument_type = Singleton<StudentData>.Instance.instrument_type;

        EventTriggerListener.Get(buyBtn.gameObject).onClick = ClickBuy;
        EventTriggerListener.Get(returnBtn.gameObject).onClick = ClickReturn;
        EventTriggerListener.Get(blueCloseImage.gameObject).onClick = ClickBlue;
        EventTriggerListener.Get(blueOpenImage.gameObject).onClick = ClickBlueOpen;
        EventTriggerListener.Get(selectteacherBtn.gameObject).onClick = ClickSelectTeacher;
        EventTriggerListener.Get(donwlistButton.gameObject).onClick = ClickDownList;
        // Clears progress to 0 of 0 so no stale count shows before the lesson response arrives.
        Singleton<StudentData>.Instance.SetNewprogress(0, 0);
    }

    /// <summary>
    /// typeint 0 loads the tutorial course. With enterType 0, a courseid of 0 loads the advanced
    /// course list and any other value loads that course's lessons. enterType 1, set by
    /// onHighCourseClick, reloads the course opened last through tempCourseId.
    /// </summary>
    void OnEnable() {
        if (typeint == 0) {
            getTutorialCourseLessonData();
        }
        else if (Singleton<StudentData>.Instance.enterType == 0) {
            if (courseid == 0) {
                getCourseListData();
            } else {
                getLessonListData(courseid);
            }
        }
        else {
            getLessonListData(tempCourseId);
        }
        // Subscribed on every enable and removed in OnDisable, so a disabled panel does not
        // receive download callbacks.
        LessonDownloadManager.Instance.onDownloadProgress += OnDownloadProgress;
        RefreshBlueButtonStatus();
    }

    void OnDisable() {
        LessonDownloadManager.Instance.onDownloadProgress -= OnDownloadProgress;
    }

    void Start()
    {
    }

    /// <summary>
    /// Switches to course-card mode: hides the teacher badge and the progress text, rebuilds the
    /// course cards and keeps the strip at x 0 on a first refresh. Called after the course list is
    /// parsed and when returning from a course.
    /// </summary>
    public void RefreshCouese()
    {
        iscourse = true;
        titleTxt.text = "进阶课程";

        teacherImag.transform.parent.gameObject.SetActive(false);
        teacherImag.transform.parent.parent.FindChild("miaobian").gameObject.SetActive(false);
        ProgressTxt.gameObject.SetActive(false);

        setHighcourse();
        Refresh(false);
    }

    /// <summary>
    /// Switches to lesson-card mode after JsonEncodLessons has refilled StudentData. The first
    /// build runs as a coroutine that refreshes one card per frame; once isDownload is set, later
    /// builds run in a single frame.
    /// </summary>
    public void RefreshLessons()
    {
        iscourse = false;
        ProgressTxt.text = "已完成课程" + Singleton<StudentData>.Instance.progressStr;
        ProgressTxt.gameObject.SetActive(true);

        if (Singleton<StudentData>.Instance.isDownload == false) {
            StartCoroutine(Setcourse());
        } else {
            setcourse();
        }

        // Template and tutorial courses both show the tutorial teacher. With no teacher yet, the
        // selection panel slides in after a delay.
        if (curCourseLevel != CourseLevel.advanced) {
            Teacher myteacher = Singleton<StudentData>.Instance.curteacher;
            if (myteacher != null) {
                teacherImag.transform.parent.gameObject.SetActive(true);
                teacherImag.transform.parent.parent.FindChild("miaobian").gameObject.SetActive(true);
                Singleton<LoadManager>.Instance.LoadImage(myteacher.iconUrlStr, teacherImag);
                teachernameTxt.text = myteacher.teachername;
            }
            else {
                Debug.Log("显示选老师面板");
                teacherImag.transform.parent.gameObject.SetActive(false);
                teacherImag.transform.parent.parent.FindChild("miaobian").gameObject.SetActive(false);
                StartCoroutine(ShowSelectTeacher());
            }
            titleTxt.text = "新手入门";
        }
        else {
            // Advanced courses show the teacher parsed into curHighteacher by JsonEncodLessons and
            // leave the title empty.
            Teacher myteacher = Singleton<StudentData>.Instance.curHighteacher;
            teacherImag.transform.parent.gameObject.SetActive(true);
            teacherImag.transform.parent.parent.FindChild("miaobian").gameObject.SetActive(true);
            Singleton<LoadManager>.Instance.LoadImage(myteacher.iconUrlStr, teacherImag);
            teachernameTxt.text = myteacher.teachername;
            titleTxt.text = "";
        }


        // Runs straight away even when the coroutine is still refreshing cards; the card objects
        // already exist because LoadItems runs before the coroutine's first yield.
        Refresh(true);
    }

    /// <summary>
    /// Waits two seconds of scaled time before the teacher selection panel tweens in.
    /// </summary>
    private IEnumerator ShowSelectTeacher()
    {
        yield return new WaitForSeconds(2f);
        SelectTeacherPanle._instance.SetTween(true);
    }



    /// <summary>
    /// Re-shows the tutorial teacher's badge, avatar and name; nothing changes while curteacher is
    /// null.
    /// </summary>
    public void RefresTeacher()
    {
        Teacher myteacher = Singleton<StudentData>.Instance.curteacher;
        if (myteacher != null) {
            teacherImag.transform.parent.gameObject.SetActive(true);
            teacherImag.transform.parent.parent.FindChild("miaobian").gameObject.SetActive(true);
            Singleton<LoadManager>.Instance.LoadImage(myteacher.iconUrlStr, teacherImag);
            teachernameTxt.text = myteacher.teachername;
        }
    }
    /// <summary>
    /// True until the first Refresh. It gates the initial strip positioning and the loading tip in
    /// the tutorial and lesson requests; ClickReturn sets it again so the course strip restarts at
    /// x 0.
    /// </summary>
    private bool firstRefresh = true;
    /// <summary>
    /// The buy button is visible only while StudentData reports no Bluetooth connection, and the
    /// two Bluetooth images toggle from the same flag.
    /// </summary>
    public void Refresh(bool islesson)
    {
        bool bluestate = Singleton<StudentData>.Instance.isBlueConnect;

        buyBtn.gameObject.SetActive(!bluestate);

        blueOpenImage.gameObject.SetActive(bluestate);
        blueCloseImage.gameObject.SetActive(!bluestate);

        if (firstRefresh) {
            firstRefresh = false;
            // On the first refresh in lesson mode the strip jumps to the lesson in progress. For
            // example, curLearningCourseInt 3 gives x = (3 - 1) * -405 = -810, which centres card
            // index 2.
            int curLearningCourseInt = Singleton<StudentData>.Instance.curLearningCourseInt;
            if (islesson) {
                ScrollParentTra.localPosition = new Vector3((curLearningCourseInt - 1) * -405, ScrollParentTra.localPosition.y);
            } else {
                ScrollParentTra.localPosition = new Vector2(0, ScrollParentTra.localPosition.y);
            }
        }
        UpdateStae();
    }



    /// <summary>
    /// Maps the strip offset to card states. For x = -607.5, -x/405 = 1.5, so index 1 and remainder
    /// 202.5: card 1 gets 405 - 202.5 and card 2 gets 202.5. For x = 100, past the start, the cast
    /// truncates -0.25 to 0 and C# % keeps the sign, so the remainder is -100 and card 0 gets 505.
    /// </summary>
    public void UpdateStae()
    {
        curscrolly = ScrollParentTra.localPosition.x;
        float _courseindexFloat = (-curscrolly / 405);
        courseindexInt = (int)_courseindexFloat;
        courseScale = -curscrolly % 405;
        if (!iscourse)
        {
            UpdateCourse();
        }
        else
        {
            UpdateHighCourse();
        }
    }


    /// <summary>
    /// Snaps the strip to a slot boundary over 0.2 seconds and then recomputes card states.
    /// Truncation rounds toward the lower index: x = -600 gives 1.48, so index 1 and target -405;
    /// with isRight the index becomes 2 and the target -810.
    /// </summary>
    public void SetCenter(bool isRight)
    {
        curscrolly = ScrollParentTra.localPosition.x;
        float _courseindexFloat = (-curscrolly / 405);
        courseindexInt = (int)_courseindexFloat;
        if (isRight)
            courseindexInt++;

        ScrollParentTra.DOLocalMoveX(-courseindexInt * 405, 0.2f).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }

    /// <summary>
    /// Walks the course data count and indexes highcourseList in parallel: the centred card gets
    /// 405 minus the remainder, the next card gets the remainder, and the others are switched off.
    /// </summary>
    void UpdateHighCourse()
    {
        var datalist = Singleton<StudentData>.Instance.hightcourceList;
        for (int i = 0; i < datalist.Count; i++)
        {
            if (i == courseindexInt)
            {
                highcourseList[i].UpdataState(true, 405 - courseScale);
            }
            else if (i == (courseindexInt + 1))
            {
                highcourseList[i].UpdataState(true, courseScale);
            }
            else
            {
                highcourseList[i].UpdataState(false, courseScale);
            }
        }
    }

    /// <summary>
    /// Same scheme as UpdateHighCourse, over the lesson data and couritemList.
    /// </summary>
    void UpdateCourse()
    {
        var datalist = Singleton<StudentData>.Instance.newcourceList;
        for (int i = 0; i < datalist.Count; i++)
        {
            if (i == courseindexInt)
            {
                couritemList[i].UpdateState(true, 405 - courseScale);
            }
            else if (i == (courseindexInt + 1))
            {
                couritemList[i].UpdateState(true, courseScale);
            }
            else
            {
                couritemList[i].UpdateState(false, courseScale);
            }
        }
    }


    /// <summary>
    /// Hides the course cards that share the strip and binds lesson data into pooled cards in one
    /// frame. RemoveAllListeners keeps a reused card from firing several handlers per tap.
    /// </summary>
    void setcourse()
    {
        for (int i = 0; i < highcourseList.Count; i++)
            highcourseList[i].Close();

        courdataslist = Singleton<StudentData>.Instance.newcourceList;
        Singleton<ResourceManager>.Instance.LoadItems<CourseItem, NewCourceData>(couritemList, courdataslist, ScrollParentTra, true);

        for (int i = 0; i < courdataslist.Count; i++)
        {
            couritemList[i].Refresh(courdataslist[i]);
            couritemList[i].clickBtn.onClick.RemoveAllListeners();
            // Copied into a local so each lambda captures its own card; capturing couritemList[i]
            // through the shared loop variable i would read the final i when clicked.
            CourseItem item = couritemList[i];
            couritemList[i].clickBtn.onClick.AddListener(() => { onCourseClick(item); });
        }

        // Adds 870 to the strip's current width on each call, on top of whatever width it already
        // has.
        float x = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.x + 870;
        float y = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.y;
        ScrollParentTra.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
    }

    /// <summary>
    /// Course-card counterpart of setcourse: hides the lesson cards, binds hightcourceList and
    /// wires each card's clickthisBtn to onHighCourseClick.
    /// </summary>
    void setHighcourse()
    {
        for (int i = 0; i < couritemList.Count; i++)
            couritemList[i].Close();

        hightcoursedataList = Singleton<StudentData>.Instance.hightcourceList;
        Singleton<ResourceManager>.Instance.LoadItems<HightCourseItem, HightCourceData>(highcourseList, hightcoursedataList, ScrollParentTra, true);

        for (int i = 0; i < hightcoursedataList.Count; i++)
        {
            highcourseList[i].Refresh(hightcoursedataList[i]);
            highcourseList[i].clickthisBtn.onClick.RemoveAllListeners();
            HightCourseItem item = highcourseList[i];
            highcourseList[i].clickthisBtn.onClick.AddListener(() => { onHighCourseClick(item); });
        }

        float x = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.x + 870;
        float y = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.y;
        ScrollParentTra.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
    }

    /// <summary>
    /// Coroutine form of setcourse that yields one frame before each card's refresh, spreading the
    /// work over frames. Setting isDownload at the end makes later RefreshLessons calls use the
    /// synchronous setcourse.
    /// </summary>
    IEnumerator Setcourse()
    {
        for (int i = 0; i < highcourseList.Count; i++)
            highcourseList[i].Close();

        courdataslist = Singleton<StudentData>.Instance.newcourceList;
        Singleton<ResourceManager>.Instance.LoadItems<CourseItem, NewCourceData>(couritemList, courdataslist, ScrollParentTra, true);
        for (int i = 0; i < courdataslist.Count; i++)
        {
            yield return 0;
            couritemList[i].Refresh(courdataslist[i]);
            couritemList[i].clickBtn.onClick.RemoveAllListeners();
            CourseItem item = couritemList[i];
            couritemList[i].clickBtn.onClick.AddListener(() => { onCourseClick(item); });
        }

        float x = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.x + 870;
        float y = ScrollParentTra.GetComponent<RectTransform>().sizeDelta.y;
        ScrollParentTra.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);

        Singleton<StudentData>.Instance.isDownload = true;
    }

    public void ShowTips()
    {
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, string.Empty);
    }

    /// <summary>
    /// An empty teacherId requests the student's own tutorial course; otherwise it requests the
    /// named teacher's tutorial course. The loading tip shows only before the first refresh, any
    /// response hides it, and only status 200 reaches JsonEncodLessons.
    /// </summary>
    public void getTutorialCourseLessonData(string teacherId = "") {
        string api_url = string.Empty;
        if (teacherId == string.Empty) {
            api_url = "students/my_tutorial_course?instrument_type=" + instrument_type;
        } else {
            api_url = "teachers/" + teacherId + "/tutorial_course?instrument_type=" + instrument_type;
        }
        if (firstRefresh) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");
        }

        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
            "GET",
            api_url,
            null,
            this,
            (APIRequest apiRequest, long responseCode, string responseText) => {
                Singleton<Tipsmanager>.Instance.HideTips();
                if (responseCode == 200) {
                    JsonEncodLessons(responseText);
                }
                else {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误");
                }
            }
        );
    }

    /// <summary>
    /// Requests the advanced courses for the current instrument and always shows the loading tip;
    /// status 200 goes to JsonEncodCourses, anything else shows a network error tip.
    /// </summary>
    private void getCourseListData()
    {
        string api_url = "courses/?level=advanced&instrument_type=" + instrument_type;
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");

        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
            "GET",
            api_url,
            null, 
            this, 
            (APIRequest apiRequest, long responseCode, string responseText) => {
                Singleton<Tipsmanager>.Instance.HideTips();
                if (responseCode == 200) {
                    JsonEncodCourses(responseText);
                } else {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误");
                }
            }
        );
    }

    /// <summary>
    /// Requests one course with its lessons. It is used for the initial courseid, for re-enables
    /// after a course was opened, and for course card taps; the response goes to JsonEncodLessons.
    /// </summary>
    private void getLessonListData(int courseId)
    {
        string api_url = "courses/" + courseId + "?instrument_type=" + instrument_type;
        if (firstRefresh) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");
        }

        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
            "GET",
            api_url,
            null,
            this,
            (APIRequest apiRequest, long responseCode, string responseText) => {
                Singleton<Tipsmanager>.Instance.HideTips();
                if (responseCode == 200) {
                    JsonEncodLessons(responseText);
                }
                else {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误");
                }
            }
        );
    }

    /// <summary>
    /// Sends the request with a null callback, so its response is not processed here.
    /// </summary>
    private void getStudyLesson(string lessonId)
    {
        string api_url = "students/study_lesson/" + lessonId;
        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
            "GET",
            api_url,
            null,
            this,
            null
        );
    }

    /// <summary>
    /// Validates the course-list envelope, replaces StudentData.hightcourceList with one entry per
    /// element of "data", then shows the course cards. Empty input returns without any tip. A parse
    /// failure is logged and then treated like missing data, and an "error" other than "0" shows
    /// the server message.
    /// </summary>
    private void JsonEncodCourses(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        JsonData jsonData = null;
        try
        {
            jsonData = JsonMapper.ToObject(json);
        }
        catch (JsonException e)
        {
            Debug.Log("JsonException " + e.Message);
        }

        if (jsonData == null || jsonData ["data"] == null)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：数据异常！");
            return;
        }

        string error_code = jsonData ["error"].ToString();
        string message = jsonData ["message"].ToString();
        if (error_code != "0") {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：" + message);
            return;
        }

        Singleton<StudentData>.Instance.hightcourceList.Clear();
        for (int i = 0, count = jsonData["data"].Count; i < count; i++) {
            bool _clearance_to_unlock = (bool)jsonData["data"][i]["clearance_to_unlock"];
            string _title = jsonData["data"][i]["name"].ToString();
            int _id = (int)jsonData["data"][i]["id"];
            string _imgurl = jsonData["data"][i]["cover_url"].ToString();
            // Prices arrive in hundredths; "1990" becomes 19.9.
            float _price = float.Parse(jsonData["data"][i]["price"].ToString()) / 100;
            int _studied_count = (int)jsonData["data"][i]["studied_count"];
            int _lessons_count = (int)jsonData["data"][i]["lessons_count"];
            int _completed_lessons_count = (int)jsonData["data"][i]["completed_lessons_count"];
            string teacher_serve_scoreStr = jsonData["data"][i]["user"]["teacher_serve_score"].ToString();
            float _teacher_serve_score = float.Parse(teacher_serve_scoreStr);
            string _teacher_description = jsonData["data"][i]["user"]["teacher_description"].ToString();
            string _nickname = jsonData["data"][i]["user"]["nickname"].ToString();
            string _avatar_urlstr = jsonData["data"][i]["user"]["avatar_url"].ToString();
            int _tuid = (int)jsonData["data"][i]["user"]["id"];
            int _students_count = (int)jsonData["data"][i]["user"]["students_count"];

            HightCourceData newCourceData;
            string _voiceurlA = string.Empty, _voiceurlB = string.Empty, _voiceurlC = string.Empty;
            string _voiceurlD = string.Empty, _voiceurlE = string.Empty, _voiceurlF = string.Empty;
            // Without a "voice" object all six voice URLs stay empty strings.
            if (jsonData["data"][i]["user"]["voice"] != null)
            {
                _voiceurlA = jsonData["data"][i]["user"]["voice"]["voice_a_url"].ToString();
                _voiceurlB = jsonData["data"][i]["user"]["voice"]["voice_b_url"].ToString();
                _voiceurlC = jsonData["data"][i]["user"]["voice"]["voice_c_url"].ToString();
                _voiceurlD = jsonData["data"][i]["user"]["voice"]["voice_d_url"].ToString();
                _voiceurlE = jsonData["data"][i]["user"]["voice"]["voice_e_url"].ToString();
                _voiceurlF = jsonData["data"][i]["user"]["voice"]["voice_f_url"].ToString();
            }

            Teacher _teacher = new Teacher(_teacher_serve_score, _teacher_description, _nickname, _avatar_urlstr, _students_count, _tuid, _voiceurlA, _voiceurlB, _voiceurlC, _voiceurlD, _voiceurlE, _voiceurlF);
            newCourceData = new HightCourceData(_title, _price, _lessons_count, _completed_lessons_count, _studied_count, _clearance_to_unlock, _id, _imgurl, _teacher);
            Singleton<StudentData>.Instance.hightcourceList.Add(newCourceData);
        }

        RefreshCouese();
    }

    /// <summary>
    /// Validates the lesson response like JsonEncodCourses, minus the empty-string check. It then
    /// stores course purchase data in LessonData, rebuilds StudentData.newcourceList, fills the
    /// teacher slot for the course level and sets progress before calling RefreshLessons.
    /// </summary>
    private void JsonEncodLessons(string json)
    {
        JsonData jsonData = null;
        try
        {
            jsonData = JsonMapper.ToObject(json);
        }
        catch (JsonException e)
        {
            Debug.Log("JsonException " + e.Message);
        }

        if (jsonData == null || jsonData ["data"] == null)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：数据异常！");
            return;
        }

        string error_code = jsonData ["error"].ToString();
        string message = jsonData ["message"].ToString();
        if (error_code != "0") {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：" + message);
            return;
        }

        string courseId = jsonData["data"]["id"].ToString();
        // A level outside the three cases leaves curCourseLevel as it was from the previous
        // response.
        switch (jsonData["data"]["level"].ToString())
        {
            case "template":
                curCourseLevel = CourseLevel.template;
                break;
            case "tutorial":
                curCourseLevel = CourseLevel.tutorial;
                break;
            case "advanced":
                curCourseLevel = CourseLevel.advanced;
                break;
        }
        // Package prices are divided by 100 like the course price; the counts are parsed as plain
        // integers.
        Singleton<LessonData>.Instance.courseData.coursePrice = float.Parse(jsonData["data"]["price"].ToString()) / 100;
        Singleton<LessonData>.Instance.courseData.purchase_url = jsonData["data"]["purchase_url"].ToString();
        Singleton<LessonData>.Instance.courseData.goods_id = jsonData["data"]["goods_id"].ToString();
        Singleton<LessonData>.Instance.courseData.courseName = jsonData["data"]["name"].ToString();

        Singleton<LessonData>.Instance.courseData.bought_counseling_left = int.Parse(jsonData["data"]["bought_counseling_left"].ToString());
        Singleton<LessonData>.Instance.courseData.counseling_package_size = int.Parse(jsonData["data"]["counseling_package_size"].ToString());
        Singleton<LessonData>.Instance.courseData.counseling_package_price = float.Parse(jsonData["data"]["counseling_package_price"].ToString()) / 100;
        Singleton<LessonData>.Instance.courseData.bought_comment_left = int.Parse(jsonData["data"]["bought_comment_left"].ToString());
        Singleton<LessonData>.Instance.courseData.comment_package_size = int.Parse(jsonData["data"]["comment_package_size"].ToString());
        Singleton<LessonData>.Instance.courseData.comment_package_price = float.Parse(jsonData["data"]["comment_package_price"].ToString()) / 100;

        // Only a course-level study_status of "completed" adds the diploma card below.
        bool is_course_completed = jsonData["data"]["study_status"].ToString() == "completed";

        Singleton<StudentData>.Instance.newcourceList.Clear();
        if (jsonData["data"]["lessons"] != null)
        {
            int lessonCounts = jsonData["data"]["lessons"].Count;
            for (int i = 0; i < lessonCounts; i++)
            {
                var _title = jsonData["data"]["lessons"][i]["name"].ToString();
                int _id = (int)jsonData["data"]["lessons"][i]["id"];
                var _imgurl = jsonData["data"]["lessons"][i]["cover_url"].ToString();
                var _scorestar = jsonData["data"]["lessons"][i]["score_level"].ToString();

                StudyStatus studyStatus = StudyStatus.None;

                // A status outside these cases leaves the lesson as None.
                switch (jsonData["data"]["lessons"][i]["study_status"].ToString())
                {
                    case "none":
                        studyStatus = StudyStatus.None;
                        break;
                    case "studying":
                        studyStatus = StudyStatus.Studying;
                        break;
                    case "completed":
                        studyStatus = StudyStatus.Completed;
                        break;
                    case "locked":
                        studyStatus = StudyStatus.Locked;
                        break;
                    case "unpaid":
                        studyStatus = StudyStatus.Unpaid;
                        break;
                }

                // The third argument is the lesson's 1-based position, so i = 0 is shown as "1".
                NewCourceData newCourceData = new NewCourceData(studyStatus, _title, (i + 1).ToString(), _scorestar, _id, _imgurl);
                Singleton<StudentData>.Instance.newcourceList.Add(newCourceData);
            }

            // 如果是新手入门，且课程学习完成，增加毕业证数据
            if (curCourseLevel == CourseLevel.tutorial && is_course_completed) {
                var _title = "毕业证书";
                int _id = 0;
                var _imgurl = "http://wx2.sinaimg.cn/large/63485cb6ly1fgmdw2swuxj2028028t8l.jpg";
                var _scorestar = string.Empty;

                // The diploma card carries id 0 and the number lessonCounts, so with 5 lessons
                // both the last lesson and the diploma are numbered "5".
                NewCourceData newCourceData = new NewCourceData(StudyStatus.Diploma, _title, lessonCounts.ToString(), _scorestar, _id, _imgurl);
                Singleton<StudentData>.Instance.newcourceList.Add(newCourceData);
            }
        }

        // 新老师数据
        if (curCourseLevel == CourseLevel.template) {
            // A template course has no teacher of its own; clearing curteacher makes
            // RefreshLessons offer the selection panel and makes onCourseClick hold lessons back
            // until one is chosen.
            Singleton<StudentData>.Instance.curteacher = null;
        }
        else {
            string teacherserveStr = jsonData["data"]["user"]["teacher_serve_score"].ToString();
            float teacherserve = float.Parse(teacherserveStr);
            string teacherdes = jsonData["data"]["user"]["teacher_description"].ToString();
            string nickname = jsonData["data"]["user"]["nickname"].ToString();
            string avatar_urlstr = jsonData["data"]["user"]["avatar_url"].ToString();
            int id = (int)jsonData["data"]["user"]["id"];
            int students_count = (int)jsonData["data"]["user"]["students_count"];

            // The voice object is optional; when it is absent all six voice URLs are empty
            // strings.
            JsonData voice = jsonData["data"]["user"]["voice"];
            string voice_aUrl = voice != null ? voice["voice_a_url"].ToString() : string.Empty;
            string voice_bUrl = voice != null ? voice["voice_b_url"].ToString() : string.Empty;
            string voice_cUrl = voice != null ? voice["voice_c_url"].ToString() : string.Empty;
            string voice_dUrl = voice != null ? voice["voice_d_url"].ToString() : string.Empty;
            string voice_eUrl = voice != null ? voice["voice_e_url"].ToString() : string.Empty;
            string voice_fUrl = voice != null ? voice["voice_f_url"].ToString() : string.Empty;

            Teacher newteacher = new Teacher(teacherserve, teacherdes, nickname, avatar_urlstr, students_count, id, voice_aUrl, voice_bUrl, voice_cUrl, voice_dUrl, voice_eUrl, voice_fUrl);

            // Tutorial teachers go to curteacher; advanced teachers go to curHighteacher, which
            // RefreshLessons reads in its advanced branch.
            if (curCourseLevel == CourseLevel.tutorial) {
                Singleton<StudentData>.Instance.curteacher = newteacher;
            }
            else {
                Singleton<StudentData>.Instance.curHighteacher = newteacher;
            }
        }

        // Completed and total lesson counts feed the progress text; for example, 3 of 10 becomes
        // SetNewprogress(3, 10).
        var finishnum = (int)jsonData["data"]["completed_lessons_count"];
        var max = (int)jsonData["data"]["lessons_count"];
        Singleton<StudentData>.Instance.SetNewprogress(finishnum, max);

        RefreshLessons();
    }

    #region 按钮回调

    /// <summary>
    /// Opens the download list panel with no parent object.
    /// </summary>
    private void ClickDownList(GameObject go, PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        PanelManager.Instance.OpenPanle(UIName.DownloadListPanle, null);
    }

    private void ClickSelectTeacher(GameObject go, PointerEventData eventData)
    {
    }

    /// <summary>
    /// Plays the click sound in any case but opens the shop URL only for a logged-in user.
    /// </summary>
    private void ClickBuy(GameObject go, PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        if (Singleton<UserHelper>.Instance.isLoggedIn)
        {
            NativeBridgeHelper.OpenURL(Singleton<ApplicationData>.Instance.shop_url);
        }
    }

    /// <summary>
    /// Both Bluetooth images open the same Bluetooth panel, passing this panel's object.
    /// </summary>
    private void ClickBlueOpen(GameObject go, PointerEventData eventData)
    {
        PanelManager.Instance.OpenPanle(UIName.BluePanel, gameObject);
    }

    private void ClickBlue(GameObject go, PointerEventData eventData)
    {
        PanelManager.Instance.OpenPanle(UIName.BluePanel, gameObject);
    }

    /// <summary>
    /// Reads the live connection flag from BLEHelper, whereas Refresh reads
    /// StudentData.isBlueConnect.
    /// </summary>
    public void RefreshBlueButtonStatus()
    {
        if (BLEHelper.instance.isConnected) {
            blueOpenImage.gameObject.SetActive(true);
            blueCloseImage.gameObject.SetActive(false);
        }
        else {
            blueOpenImage.gameObject.SetActive(false);
            blueCloseImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// enterType 1 means a course card was opened, so back returns to the cached course cards
    /// without a new request and resets enterType. firstRefresh is set so the strip goes back to x
    /// 0. Otherwise the scene manager leaves this scene.
    /// </summary>
    private void ClickReturn(GameObject go, PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        if (Singleton<StudentData>.Instance.enterType == 1)
        {
            typeint = 1;
            Singleton<StudentData>.Instance.studyType = 1;
            firstRefresh = true;
            RefreshCouese();
            Singleton<StudentData>.Instance.enterType = 0;
        }
        else
        {
            Debug.Log("back");
            UnitySingleton<AISceneManager>.Instance.BackScene();
        }
    }

    #endregion

    #region 课程选择回调事件
    /// <summary>
    /// A card scaled below 0.9 is not the centred one, so the first tap only slides it to the
    /// centre. A tap on the centred card switches to advanced mode and records the course id so a
    /// later re-enable reloads the same lessons.
    /// </summary>
    private void onHighCourseClick(HightCourseItem item) {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        Debug.Log("onHighCourseClick " + item.coursenameTxt.text);
        if (item.gameObject.transform.localScale.x < 0.9f)
        {
            _instance.ClickMoveCenterHigh(item);
            return;
        }

        Singleton<StudentData>.Instance.studyType = 1;
        _instance.typeint = 1;

        Singleton<StudentData>.Instance.enterType = 1;
        tempCourseId = item.courseData.courseid;
        getLessonListData(item.courseData.courseid);
    }
    /// <summary>
    /// Course id of the last opened advanced course; -1 until a course card has been opened.
    /// </summary>
    private int tempCourseId = -1;
    /// <summary>
    /// An off-centre card is centred first. In a template course without a teacher, the selection
    /// panel opens instead. A centred card then routes by state: Diploma opens the certificate,
    /// Locked shows a tip, Unpaid fills the payment panel from LessonData, and other states check
    /// the lesson files.
    /// </summary>
    private void onCourseClick(CourseItem item)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        Debug.Log("onCourseClick " + item.courcenameTxt.text);
        if (item.gameObject.transform.localScale.x < 0.9f)
        {
            _instance.ClickMoveCenter(item);
            return;
        }

        if (curCourseLevel == CourseLevel.template) {
            Teacher myteacher = Singleton<StudentData>.Instance.curteacher;
            if (myteacher == null) {
                SelectTeacherPanle._instance.SetTween(true);
                return;
            }
        }

        if (item.courcedata.state == StudyStatus.Diploma) {
            PanelManager.Instance.OpenPanle(UIName.DiplomaPanel, gameObject);
        }
        else if (item.courcedata.state == StudyStatus.Locked) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "未解锁");
        }
        else if (item.courcedata.state == StudyStatus.Unpaid) {
            Singleton<GoPayPanelData>.Instance.goods_id = Singleton<LessonData>.Instance.courseData.goods_id;
            Singleton<GoPayPanelData>.Instance.title = Singleton<LessonData>.Instance.courseData.courseName;
            // Formats the stored price with a yuan sign, for example 19.9 becomes "￥19.9".
            Singleton<GoPayPanelData>.Instance.price = "￥" + Singleton<LessonData>.Instance.courseData.coursePrice;
            Singleton<GoPayPanelData>.Instance.desc = "包学包会 学不会退款";
            PanelManager.Instance.OpenPanle(UIName.GoPayPanel, gameObject);
        }
        else {
            checkLessonFileStatus(item.courcedata.id.ToString(), item);
        }
    }

    /// <summary>
    /// Starts an Alipay charge for the current course's goods id through PayHelper.
    /// </summary>
    private void onBuyCourseClick() {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        PayHelper.Instance.PayCharge(Singleton<LessonData>.Instance.courseData.goods_id, "alipay", gameObject);
    }

    /// <summary>
    /// Slides the strip so the tapped card's slot is centred; index 3 gives x = -1215. UpdateStae
    /// runs when the tween ends.
    /// </summary>
    public void ClickMoveCenter(CourseItem course)
    {
        int index = couritemList.IndexOf(course);
        ScrollParentTra.DOLocalMoveX(-index * 405, 0.2f).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }

    /// <summary>
    /// Course-card counterpart of ClickMoveCenter, using the index in highcourseList.
    /// </summary>
    public void ClickMoveCenterHigh(HightCourseItem course)
    {
        int index = highcourseList.IndexOf(course);
        ScrollParentTra.DOLocalMoveX(-index * 405, 0.2f).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }
    #endregion

    #region 检查资源文件
    /// <summary>
    /// Acts only when a download finishes; the progress fraction is ignored, and each lesson card
    /// re-reads its download status.
    /// </summary>
    private void OnDownloadProgress(bool complete, float progress) {
        if (complete) {
            for (int i = 0; i < courdataslist.Count; i++) {
                couritemList[i].ResetDownloadStatus();
            }
        }
    }

    /// <summary>
    /// Fetches the lesson with its children; a missing video_url stops here. Non-empty event_data
    /// is written to main.json in the lesson folder. A download record {id, name, cover_url, files}
    /// is built from the video plus event_data resources, keeping only files not yet on disk.
    /// </summary>
    private void checkLessonFileStatus(string lessonId, CourseItem item) {
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在检查资源...");

        string api_url = "lessons/" + lessonId + "?include_children=true";

        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(
            "GET",
            api_url,
            null,
            this,
            (APIRequest apiRequest, long responseCode, string responseText) => {
                Singleton<Tipsmanager>.Instance.HideTips();
                if (responseCode == 200) {
                    SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(responseText);
                    if (jsonNode ["error"].AsInt == 0) {

                        string videoUrl = (string)jsonNode["data"]["video_url"];
                        if (string.IsNullOrEmpty(videoUrl)) {
                            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件视频都没有！");
                            return;
                        }

                        string event_data = (string)jsonNode ["data"]["event_data"];
                        if (!string.IsNullOrEmpty(event_data))
                        {
                            Util.CreateLessonPath(lessonId);
                            string mainFilePath = Util.lessonPath(lessonId) + "main.json";
                            File.WriteAllText(mainFilePath, event_data);
                        }

                        JsonData downloadData = new JsonData();
                        downloadData["id"] = lessonId;
                        downloadData["name"] = (string)jsonNode["data"]["name"];
                        downloadData["cover_url"] = (string)jsonNode["data"]["cover_url"];

                        JsonData fileListData = new JsonData();

                        addFileListData(lessonId, fileListData, videoUrl, DownloadFileType.Video);

                        // 从课件event_data中，添加需要下载的文件
                        dealLessResourceFromEventData(lessonId, event_data, fileListData);

                        downloadData["files"] = fileListData;

                        // A new JsonData has no type until Add turns it into an array, so IsArray
                        // being false means no file was added and the lesson can open immediately.
                        if (fileListData.IsArray == false || fileListData.Count == 0) {
                            Debug.Log("没有需要下载的文件");
                            enterLesson(lessonId, jsonNode);
                        }
                        else {
                            // Only one lesson download runs at a time. On a mobile data connection
                            // the user confirms first; otherwise the download starts at once.
                            if (LessonDownloadManager.Instance.isDownloading) {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "已经有课程正在下载，请稍后再试。");
                            }
                            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
                                // The confirmation callback takes no arguments, so the record and
                                // the card are stashed for onGoDownloadClick.
                                tempDownloadData = downloadData;
                                tempClickItem = item;
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.warning, gameObject, onGoDownloadClick, "提示", "当前在非WIFI网络环境，继续下载课件将消耗流量。", "继续下载", string.Empty);
                            }
                            else {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "开始下载");
                                LessonDownloadManager.Instance.DownloadLessonData(downloadData);
                                item.ResetDownloadStatus();
                            }
                        }
                    }
                    else {
                        string errorText = string.Format("请求报错 error={0},message={1}", jsonNode ["error"], jsonNode ["message"]);
                        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, errorText);
                    }
                }
                else {
                    Debug.Log("请求报错 " + responseCode);
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 " + responseCode);
                }
            }
        );
    }

    private JsonData tempDownloadData;
    private CourseItem tempClickItem;
    /// <summary>
    /// Runs when the mobile-data warning is confirmed and starts the download stashed by
    /// checkLessonFileStatus.
    /// </summary>
    private void onGoDownloadClick() {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "开始下载");
        LessonDownloadManager.Instance.DownloadLessonData(tempDownloadData);
        tempClickItem.ResetDownloadStatus();
    }

    /// <summary>
    /// Maps material entries to files: score adds its notation file and two audio tracks, image one
    /// image, video one video, and demo its video plus the three files of its nested score. Other
    /// types add nothing.
    /// </summary>
    private void dealLessResourceFromMaterials(string lessonId, JsonData materials, JsonData filesData) {
        for (int i = 0, count = materials.Count; i < count; i++) {
            switch (materials[i]["type"].ToString()) {
            case "score":
                addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Ralvebex);
                addFileListData(lessonId, filesData, materials[i]["original_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, materials[i]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                break;
            case "image":
                addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Image);
                break;
            case "video":
                addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Video);
                break;
            case "demo":
                addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Video);
                addFileListData(lessonId, filesData, materials[i]["score"]["url"].ToString(), DownloadFileType.Ralvebex);
                addFileListData(lessonId, filesData, materials[i]["score"]["original_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, materials[i]["score"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                break;
            }
        }
    }

    /// <summary>
    /// Parses event_data and walks its "resources" array, casting each numeric "type" to
    /// BIT.ResourceType. Both video-stave kinds add notation, two audio tracks and a video; a plain
    /// stave adds the first three; image and video add one file; other types are skipped.
    /// </summary>
    private void dealLessResourceFromEventData(string lessonId, string event_data, JsonData filesData) {
        if (string.IsNullOrEmpty(event_data))
            return;

        JsonData main = JsonMapper.ToObject(event_data);
        for (int i = 0, count = main["resources"].Count; i < count; i++) {
            JsonData resourceData = main["resources"][i];
            BIT.ResourceType resourceType = (BIT.ResourceType)int.Parse(resourceData ["type"].ToString());

            switch (resourceType) {
            case BIT.ResourceType.ResourceType_VideoStaveExternal:
                addFileListData(lessonId, filesData, resourceData ["data"]["ralvebexName"].ToString(), DownloadFileType.Ralvebex);
                addFileListData(lessonId, filesData, resourceData ["data"]["original_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, resourceData ["data"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, resourceData ["data"]["videoUrl"].ToString(), DownloadFileType.Video);
                break;
            case BIT.ResourceType.ResourceType_VideoStaveInternal:
                addFileListData(lessonId, filesData, resourceData ["data"]["ralvebexName"].ToString(), DownloadFileType.Ralvebex);
                addFileListData(lessonId, filesData, resourceData ["data"]["original_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, resourceData ["data"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, resourceData ["data"]["videoUrl"].ToString(), DownloadFileType.Video);
                break;
            case BIT.ResourceType.ResourceType_Stave:
                addFileListData(lessonId, filesData, resourceData ["data"]["ralvebexName"].ToString(), DownloadFileType.Ralvebex);
                addFileListData(lessonId, filesData, resourceData ["data"]["original_url"].ToString(), DownloadFileType.Audio);
                addFileListData(lessonId, filesData, resourceData ["data"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                break;
            case BIT.ResourceType.ResourceType_Image:
                addFileListData(lessonId, filesData, resourceData ["data"]["url"].ToString(), DownloadFileType.Image);
                break;
            case BIT.ResourceType.ResourceType_Video:
                addFileListData(lessonId, filesData, resourceData ["data"]["url"].ToString(), DownloadFileType.Video);
                break;
            }
        }
    }

    /// <summary>
    /// Appends {url, type} to filesData unless the URL is empty or its target file already exists.
    /// Util.URLtoLessonPath receives true for video files. Only the disk is checked, so a URL
    /// listed twice is added twice.
    /// </summary>
    private void addFileListData(string lessonId, JsonData filesData, string url, DownloadFileType type) {
        if (string.IsNullOrEmpty(url))
            return;

        string filePath = Util.URLtoLessonPath(url, lessonId, type == DownloadFileType.Video);
        if (File.Exists(filePath))
            return;

        JsonData fileData = new JsonData();
        fileData["url"] = url;
        fileData["type"] = (int)type;
        filesData.Add(fileData);
    }

    /// <summary>
    /// Copies the lesson response into LessonData and then opens the play route for this lesson.
    /// The video path points at the local .mp4 copy, and the course, price and teacher fields
    /// replace what JsonEncodLessons stored.
    /// </summary>
    private void enterLesson(string lessonId, SimpleJSON.JSONNode jsonNode) {
        string videoUrl = (string)jsonNode["data"]["video_url"];
        string playPath = Util.lessonLastFilePath(lessonId, videoUrl, ".mp4");

        Singleton<LessonData>.Instance.lessonId = lessonId;
        Singleton<LessonData>.Instance.lessonName = (string)jsonNode ["data"]["name"];
        Singleton<LessonData>.Instance.instrument_type = (string)jsonNode ["data"]["instrument_type"];
        Singleton<LessonData>.Instance.video_url = playPath;
        Singleton<LessonData>.Instance.event_data = (string)jsonNode ["data"]["event_data"];
        Singleton<LessonData>.Instance.previous_lesson_id = (string)jsonNode ["data"]["previous_lesson_id"];
        Singleton<LessonData>.Instance.next_lesson_id = (string)jsonNode ["data"]["next_lesson_id"];

        Singleton<LessonData>.Instance.courseData.courseId = (string)jsonNode ["data"]["course"]["id"];
        Singleton<LessonData>.Instance.courseData.courseName = (string)jsonNode ["data"]["course"]["name"];
        // Prices are again divided by 100; SimpleJSON's AsFloat and AsInt convert the nodes here
        // instead of parsing strings.
        Singleton<LessonData>.Instance.courseData.coursePrice = jsonNode ["data"]["course"]["price"].AsFloat / 100;
        Singleton<LessonData>.Instance.courseData.purchase_url = (string)jsonNode ["data"]["course"]["purchase_url"];
        Singleton<LessonData>.Instance.courseData.bought_counseling_left = jsonNode ["data"]["course"]["bought_counseling_left"].AsInt;
        Singleton<LessonData>.Instance.courseData.counseling_package_size = jsonNode ["data"]["course"]["counseling_package_size"].AsInt;
        Singleton<LessonData>.Instance.courseData.counseling_package_price = jsonNode ["data"]["course"]["counseling_package_price"].AsFloat / 100;
        Singleton<LessonData>.Instance.courseData.bought_comment_left = jsonNode ["data"]["course"]["bought_comment_left"].AsInt;
        Singleton<LessonData>.Instance.courseData.comment_package_size = jsonNode ["data"]["course"]["comment_package_size"].AsInt;
        Singleton<LessonData>.Instance.courseData.comment_package_price = jsonNode ["data"]["course"]["comment_package_price"].AsFloat / 100;
        Singleton<LessonData>.Instance.courseData.teacherUserData.uid = jsonNode ["data"]["course"]["user"]["id"].AsInt;
        Singleton<LessonData>.Instance.courseData.teacherUserData.username = (string)jsonNode ["data"]["course"]["user"]["username"];
        Singleton<LessonData>.Instance.courseData.teacherUserData.nickname = (string)jsonNode ["data"]["course"]["user"]["nickname"];
        Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url = (string)jsonNode ["data"]["course"]["user"]["avatar_url"];
        // Without a voice object the teacher voice URLs keep their previous values.
        if (jsonNode ["data"]["course"]["user"]["voice"] != null)
        {
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_a_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_b_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_c_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_d_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_e_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F = (string)jsonNode ["data"]["course"]["user"]["voice"]["voice_f_url"];
        }

        UnityURLRouter.CurrentRouter().Open("unity://class/play?mode=play&lessonId=" + lessonId);
    }
    #endregion
}
