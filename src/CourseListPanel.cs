/*
 * Fetches course and lesson lists from a REST API and shows them as a horizontal carousel of
 * cards. Cards sit 405 units apart with a -190 offset on ScrollParentTra. Which request
 * refreshData sends depends on StudentData.enterType and studyType, which setShowType and the
 * advanced-course card clicks set. JSON responses are parsed with LitJson into the StudentData and
 * LessonData singletons, then RefreshLessons or RefreshCouese rebuilds the cards and RefreshView
 * places the scroll. Tapping a centered lesson card asks for that lesson's files, queues any
 * missing ones with LessonDownloadManager, and opens the lesson through the URL router once
 * nothing is left to download. Raw list responses are cached per tab and dropped on login, logout,
 * instrument change, payment success and teacher selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
using System.IO;
using UtilExtend;
using SimpleJSON;

public class CourseListPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened panel; the card click handlers center cards
    /// through it.
    /// </summary>
    public static CourseListPanel _instance  = null;
    /// <summary>
    /// Lesson data last bound to couritemList by setCourseItem; OnDownloadProgress loops over it,
    /// so it is null until a lesson list has been shown.
    /// </summary>
    private List<NewCourceData> courdataslist;
	private List<HightCourceData> hightcoursedataList;
    /// <summary>
    /// Card views reused across refreshes; after setCourseItem, card i shows data entry i, which
    /// UpdateCourse and ClickMoveCenter's IndexOf rely on.
    /// </summary>
    private List<CourseItem> couritemList = new List<CourseItem>();
    private List<HightCourseItem> highcourseList = new List<HightCourseItem>();
    /// <summary>
    /// PlayerPrefs key for the teacher uid picked in ChooseTeacherPanel; if it is absent on the
    /// ukulele tutorial tab, RefreshLessons schedules the chooser.
    /// </summary>
    private const string SELECTED_TEACHER_UID = "SELECTED_TEACHER_UID";
    /// <summary>
    /// Teacher uid passed to getTutorialCourseLessonData; a value of zero would select the
    /// student's own tutorial endpoint instead of a teacher's.
    /// </summary>
    private int teacherId;
    public Text titleTxt;
    public Text ProgressTxt;
    public Text teachernameTxt;
    public Image teacherImag;
    public Image bottomImage;
    public Transform ScrollParentTra;
    public Button returnBtn;
    public Button selectteacherBtn;
    public Button donwlistButton;
    public GameObject changeTeacherObj;

    public GameObject buyTipsLabel;
    public Button buyTipsBtn;

    /// <summary>
    /// Fixed uids: the first is used for every guitar tutorial tab, the second when no teacher has
    /// been saved.
    /// </summary>
    private int UID_FENRATIX = 102136805;
    private int UID_DORSAVIO = 1009561;

    /// <summary>
    /// Mapped from the "level" string of a single-course response; template blocks lesson taps and
    /// hides the teacher, tutorial enables the practice button and the diploma card.
    /// </summary>
    private enum CourseLevel
    {
        template = -1,
        tutorial = 0,
        advanced = 1,
    }

    /// <summary>
    /// Written only by JsonEncodLessons; an unknown level string leaves the previous value because
    /// its switch has no default.
    /// </summary>
    private CourseLevel curCourseLevel;
    /// <summary>
    /// True when the course response reports study_status "completed"; one of the conditions for
    /// adding the diploma card.
    /// </summary>
    private bool allcompleted;
    /// <summary>
    /// Number of carousel pages; setIndex and SetCenter clamp to it, and on a completed ukulele
    /// tutorial course it counts the diploma card too.
    /// </summary>
    private int lessons_count;
    /// <summary>
    /// Page that setIndex scrolls to on the first refresh; for course lists it is 1 when there are
    /// more than two courses and 0 otherwise, and ClickReturn overwrites it with tempCourseIndex.
    /// </summary>
    private int completed_lessons_count;
    /// <summary>
    /// Position of the advanced course card that was opened, so returning to the list can recenter
    /// on it.
    /// </summary>
    private int tempCourseIndex;
    /// <summary>
    /// Current tab; it is the key into cachedResponse.
    /// </summary>
    private TabbarNode.TabbarType curShowType;

    /// <summary>
    /// Runs before OnEnable, so cachedResponse must be created here before OnEnable's refreshData
    /// reads it.
    /// </summary>
    void Awake()
	{
        bottomImage.color = new Color(255,255,255,0);
        _instance = this;
        cachedResponse = new Dictionary<TabbarNode.TabbarType, string>();
        // Starting at 0 makes the first refresh load the tab's list rather than a single course's
        // lessons.
        Singleton<StudentData>.Instance.enterType = 0;
        EventTriggerListener.Get(buyTipsBtn.gameObject).onClick = ClickBuy;
		EventTriggerListener.Get (selectteacherBtn.gameObject).onClick = ClickSelectTeacher;
        EventTriggerListener.Get (donwlistButton.gameObject).onClick = ClickDownList;
        EventTriggerListener.Get(changeTeacherObj).onClick = ClickChangeTeacherButton;

        Singleton<StudentData>.Instance.SetNewprogress(0, 0);

        // Login and logout share one handler: either one clears every cached tab and refetches the
        // current one.
        Singleton<EventManager>.Instance.LoginEvent += onLoginSuccess;
        Singleton<EventManager>.Instance.LogoutEvent += onLoginSuccess;
        Singleton<EventManager>.Instance.InstrumentChangedEvent += onInstrumentChanged;
    }

    /// <summary>
    /// Removes the same three handlers so the EventManager singleton no longer calls into a
    /// destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        Singleton<EventManager>.Instance.LoginEvent -= onLoginSuccess;
        Singleton<EventManager>.Instance.LogoutEvent -= onLoginSuccess;
        Singleton<EventManager>.Instance.InstrumentChangedEvent -= onInstrumentChanged;
    }
    
    void onLoginSuccess(object sender, EventArgs e) {
        // Drops every tab, not only the current one, because all cached lists belong to the
        // previous user state.
        cachedResponse.Clear();
        refreshData(clearCache: true);
    }

    /// <summary>
    /// Only drops the cache; the refetch waits for the next refreshData, for example from OnEnable.
    /// </summary>
    void onInstrumentChanged(object sender, EventArgs e) {
        cachedResponse.Clear();
    }

    bool firstRefresh = true;

    /// <summary>
    /// Records which tab the next refreshData will load, sets studyType to 0, 1 or 2 and shows or
    /// hides the teacher header. Choosing the tab that is already current drops its cached response
    /// so it is fetched again; switching to another tab keeps the cache. No request is sent here.
    /// </summary>
    public void setShowType(TabbarNode.TabbarType type)
    {
        if (curShowType == type && cachedResponse != null)
        {
            cachedResponse.Remove(type);
        }
        curShowType = type;
        Singleton<StudentData>.Instance.enterType = 0;
        switch(type)
        {
            case TabbarNode.TabbarType.Tutorial:
                Singleton<StudentData>.Instance.studyType = 0;

                // Teacher order: guitar always uses the fixed uid; otherwise a saved choice wins,
                // then the default uid.
                if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.guitar) {
                    teacherId = UID_FENRATIX;
                } else if (PlayerPrefs.HasKey(SELECTED_TEACHER_UID)) {
                    teacherId = PlayerPrefs.GetInt(SELECTED_TEACHER_UID);
                } else {
                    teacherId = UID_DORSAVIO;
                }

                teacherImag.transform.parent.gameObject.SetActive(true);
                // The "miaobian" object next to the teacher image's parent is always toggled
                // together with the header.
                teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(true);
                ProgressTxt.gameObject.SetActive(true);

                // Only ukulele users can change the teacher.
                changeTeacherObj.SetActive(Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele);
                break;
            case TabbarNode.TabbarType.Parenting:
                Singleton<StudentData>.Instance.studyType = 1;
                teacherImag.transform.parent.gameObject.SetActive(false);
                teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(false);
                ProgressTxt.gameObject.SetActive(false);

                changeTeacherObj.SetActive(false);
                break;
            case TabbarNode.TabbarType.Advance:
                Singleton<StudentData>.Instance.studyType = 2;
                teacherImag.transform.parent.gameObject.SetActive(false);
                teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(false);
                ProgressTxt.gameObject.SetActive(false);

                changeTeacherObj.SetActive(false);
                break;
        }

        // Makes the next RefreshView reposition the carousel and makes the tutorial and lesson
        // loaders show the wait tip.
        firstRefresh = true;
        // Switching tabs leaves any single-course view, whose back button no longer applies.
        returnBtn.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Closes a chooser left open and cancels a chooser that RefreshLessons scheduled, so it
        // cannot pop up over a fresh load.
        PanelManager.Instance.Close(UIName.ChooseTeacherPanel);
        CancelInvoke("showChooseTeacherPanle");

        refreshData();
        // Finishes any fade still running, snaps alpha to 0, then fades to 0.05 over 2 seconds
        // after a 0.3 second delay.
        bottomImage.DOComplete();
        bottomImage.DOFade(0, 0);
        bottomImage.DOFade(0.05f,2).SetDelay(0.3f).SetAutoKill();

        // Subscribed only while enabled; OnDisable removes both with the same delegates.
        LessonDownloadManager.Instance.onDownloadProgress += OnDownloadProgress;
        PayHelper.Instance.onPayCallback += OnPayCallback;

        // Page-time analytics start; OnDisable ends it with the same label.
        Umeng.Analytics.PageBegin("教程列页");
    }

    /// <summary>
    /// Called by name through Invoke and CancelInvoke, so the method name and those strings must
    /// stay in step.
    /// </summary>
    void showChooseTeacherPanle()
    {
        PanelManager.Instance.OpenPanle(UIName.ChooseTeacherPanel, gameObject);
        ChooseTeacherPanel panel = PanelManager.Instance.GetGameObject(UIName.ChooseTeacherPanel).GetComponent<ChooseTeacherPanel>();
        // The chooser reports the picked uid back through OnTeacherSelected.
        panel.onSelectedTeacher = OnTeacherSelected;
    }

    /// <summary>
    /// The uid is always saved, but the list reloads only when the tutorial list is showing
    /// (enterType 0, studyType 0). The cache entry is removed because it is keyed by tab, not by
    /// teacher, and would otherwise return the old teacher's course.
    /// </summary>
    void OnTeacherSelected(int uid)
    {
        PlayerPrefs.SetInt(SELECTED_TEACHER_UID, uid);
        if (Singleton<StudentData>.Instance.enterType == 0 && Singleton<StudentData>.Instance.studyType == 0) {
            teacherId = uid;
            cachedResponse.Remove(curShowType);
            refreshData();
        }
    }

    /// <summary>
    /// Pairs with the subscriptions and analytics start in OnEnable.
    /// </summary>
    void OnDisable()
    {
        LessonDownloadManager.Instance.onDownloadProgress -= OnDownloadProgress;
        PayHelper.Instance.onPayCallback -= OnPayCallback;
        Umeng.Analytics.PageEnd("教程列页");
    }

    /// <summary>
    /// Maps each tab to the raw response text of its list request; getLessonListData neither reads
    /// nor writes it, so single-course views are always fetched.
    /// </summary>
    private Dictionary<TabbarNode.TabbarType, string> cachedResponse; //缓存上次课程界面的返回数据
    /// <summary>
    /// The last list or lesson request; refreshData cancels it so a late reply from an earlier tab
    /// cannot redraw the panel.
    /// </summary>
    private APIRequest curRequest;

    /// <summary>
    /// Routing: with enterType 0, studyType 0 loads the tutorial course for teacherId, 1 loads the
    /// parenting course list, and 2 loads the advanced list, or the lessons of StudentData.courseid
    /// when that id is non-zero. enterType 1 always loads the lessons of courseid. Any other value
    /// sends nothing. Because JsonEncodLessons stores courseid, a studyType 2 refresh after opening
    /// any course goes to that course's lessons.
    /// </summary>
    private void refreshData(bool clearCache = false)
    {
        if (curRequest != null) {
            // The callbacks skip the error tip when the response text is "Aborted".
            curRequest.Cancel();
        }
        if (clearCache) {
            // Only the current tab is dropped; other tabs keep their cached text.
            cachedResponse.Remove(curShowType);
        }
        if (Singleton<StudentData>.Instance.enterType == 0) {
            switch(Singleton<StudentData>.Instance.studyType) {
                case 0:
                getTutorialCourseLessonData(teacherId);
                break;
                case 1:
                getCourseListData();
                break;
                case 2:
                if(Singleton<StudentData>.Instance.courseid==0) {
                    getCourseListData();
                } else {
                    getLessonListData(Singleton<StudentData>.Instance.courseid);
                }
                
                break;
            }
        } else if (Singleton<StudentData>.Instance.enterType == 1) {
            getLessonListData(Singleton<StudentData>.Instance.courseid);
        }
    }
    
    /// <summary>
    /// 显示课程详情
    /// </summary>
    /// <param name="islesson">If set to <c>true</c> islesson.</param>
    public void RefreshView(bool islesson)
    {
        if (!iscourse && Singleton<LessonData>.Instance.courseData.purchased && curCourseLevel == CourseLevel.tutorial) {
            buyTipsLabel.SetActive(false);
            (buyTipsBtn.gameObject).getChildByName("Text").setText("课后练习");
            buyTipsBtn.gameObject.SetActive(true);
        } else if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele) {
            buyTipsLabel.SetActive(true);
            (buyTipsBtn.gameObject).getChildByName("Text").setText("购买套餐");
            buyTipsBtn.gameObject.SetActive(true);
        } else {
            buyTipsLabel.SetActive(false);
            buyTipsBtn.gameObject.SetActive(false);
        }
        if (firstRefresh)
        {
            firstRefresh = false;
            int curcourse = Singleton<StudentData>.Instance.curLearningCourseInt;
            if (islesson)
            {
                // Puts the current learning course in the center: for curcourse 3 the x is
                // (3-1)*-405-190 = -1000; the curcourse value does not change this formula for
                // courses.
                ScrollParentTra.localPosition = new Vector3((curcourse - 1) * -405 - 190, ScrollParentTra.localPosition.y);
            }
            else
            {
                ScrollParentTra.localPosition = new Vector2(-190, ScrollParentTra.localPosition.y);
            }
			// setIndex then moves to the completed-count page. For example, a ukulele tutorial
			// with 10 lessons all completed has lessons_count 11 with the diploma card, so
			// setIndex(10) lands on the diploma card.
			setIndex (completed_lessons_count);
        }
    }
    
    /// <summary>
    /// 刷新高级课程
    /// </summary>
    public void RefreshCouese()
    {
        iscourse = true;
        titleTxt.text = "进阶课程";
        teacherImag.transform.parent.gameObject.SetActive(false);
        teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(false);
        ProgressTxt.gameObject.SetActive(false);
        setHighCourseItem();
        RefreshView(false);
    }

    /// <summary>
    /// 刷新初学课程
    /// </summary>
    public void RefreshLessons()
    {
        iscourse = false;
        // progressStr comes from the SetNewprogress call made in JsonEncodLessons before this
        // runs.
        ProgressTxt.text = "已完成课程" + Singleton<StudentData>.Instance.progressStr;
        ProgressTxt.gameObject.SetActive(true);
        setCourseItem();
        RefresTeacher();
        RefreshView(true);

        // Ukulele users on the tutorial list who have never chosen a teacher get the chooser after
        // one second; OnEnable cancels it if the panel is re-enabled first.
        if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele 
            && Singleton<StudentData>.Instance.enterType == 0
            && Singleton<StudentData>.Instance.studyType == 0
            && !PlayerPrefs.HasKey(SELECTED_TEACHER_UID)) {
            Invoke("showChooseTeacherPanle", 1);
        }
    }

    /// <summary>
    /// curteacher is null for template courses, so their header stays hidden.
    /// </summary>
    public void RefresTeacher()
    {
        Teacher teach=Singleton<StudentData>.Instance.curteacher;
        if (teach != null)
        {
            teacherImag.transform.parent.gameObject.SetActive(true);
            teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(true);
            Singleton<LoadManager>.Instance.LoadImage(teach.iconUrlStr, teacherImag);
            teachernameTxt.text = teach.teachername;
        }
        else
        {
            teacherImag.transform.parent.gameObject.SetActive(false);
            teacherImag.transform.parent.parent.Find("miaobian").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 更新刷新状态
    /// </summary>
    public void UpdateStae()
    {
        curscrolly = ScrollParentTra.localPosition.x + 190;
        float curcourse = -curscrolly / 405;
        courseindexInt = (int)curcourse;
        courseScale = -curscrolly % 405;
        if (iscourse == false)
        {
            UpdateCourse();
        }
        else
        {
            UpdateHighCourse();
        }
    }
    /// <summary>
    /// 设置中点
    /// </summary>
    public void SetCenter(bool isRight)
    {
        curscrolly = ScrollParentTra.localPosition.x + 190;
        float curcourse = -curscrolly / 405;
        courseindexInt = (int)curcourse;
        if (isRight)
        {
            courseindexInt++;
        }
        courseindexInt = Math.Min(courseindexInt, lessons_count-1);
        ScrollParentTra.DOLocalMoveX(-courseindexInt * 405 - 190, 0.2f, false).OnComplete(() =>
        {
           UpdateStae();
        }).SetAutoKill();
    }
    /// <summary>
    /// 设置到哪页
    /// </summary>
    private void setIndex(int index)
    {
        if (index == lessons_count) {
            index--;
        }
        ScrollParentTra.DOComplete();
        ScrollParentTra.DOLocalMoveX(-index * 405 - 190, 0, false).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }

	/// <summary>
	/// Written by UpdateStae and SetCenter and read by UpdateCourse and UpdateHighCourse for the
	/// card states.
	/// </summary>
	private int courseindexInt;
	private float courseScale;
    /// <summary>
    /// 刷新高级课
    /// </summary>
    void UpdateHighCourse()
    {
        List<HightCourceData> hightcoursedataList = Singleton<StudentData>.Instance.hightcourceList;
        for (int reindex = 0; reindex < hightcoursedataList.Count; reindex++)
		{
			if (reindex == courseindexInt)
			{
				// The current card gets the distance still left to the next card, the next card
				// gets the part already scrolled, so the two values always add up to 405.
				highcourseList[reindex].UpdataState(true, 405 - courseScale);
			}
			else if (reindex == courseindexInt + 1)
			{
				highcourseList[reindex].UpdataState(true, courseScale);
			}
			else
			{
				highcourseList[reindex].UpdataState(false, courseScale);
			}
        }
    }

    /// <summary>
    /// 刷新初级课
    /// </summary>
    void UpdateCourse()
    {
        // Same layout as UpdateHighCourse, using the lesson list and lesson cards.
        List<NewCourceData> courdataslist = Singleton<StudentData>.Instance.newcourceList;
        for (int reindex = 0; reindex < courdataslist.Count; reindex++)
		{
			if (reindex == courseindexInt)
			{
				couritemList[reindex].UpdateState(true, 405 - courseScale);
			}
			else if (reindex == courseindexInt + 1)
			{
				couritemList[reindex].UpdateState(true, courseScale);
			}
			else
			{
				couritemList[reindex].UpdateState(false, courseScale);
			}
        }
    }

    /// <summary>
    /// True while course cards are shown and false for lesson cards; it chooses the branch in
    /// UpdateStae and the button logic in RefreshView and ClickBuy.
    /// </summary>
    bool iscourse;
    /// <summary>
    /// Scroll x plus 190, the distance from the position that centers the first card.
    /// </summary>
    float curscrolly;
    /// <summary>
    /// Does not set lessons_count; JsonEncodLessons sets it before RefreshLessons calls this.
    /// </summary>
    void setCourseItem()
    {
        // Both card kinds live under ScrollParentTra, so the course cards are closed before the
        // lesson cards are shown.
        for (int i = 0; i < highcourseList.Count; i++) {
            highcourseList[i].Close();
        }
        courdataslist = Singleton<StudentData>.Instance.newcourceList;
        Singleton<ResourceManager>.Instance.LoadItems<CourseItem, NewCourceData>(couritemList, courdataslist, ScrollParentTra, true);
        for (int i = 0; i < courdataslist.Count; i++)
        {
            couritemList[i].Refresh(courdataslist[i]);
            // Cards are reused, so old listeners are removed first; otherwise one tap would fire
            // once for every past refresh.
            couritemList[i].clickBtn.onClick.RemoveAllListeners();          
            // A copy of the loop card for the lambda, so each listener opens its own card.
            CourseItem course = couritemList[i];
			couritemList[i].clickBtn.onClick.AddListener(() =>
            {
                onCourseClick(course);
            });
        }
        RectTransform rt = ScrollParentTra.GetComponent<RectTransform>();
		float cwidth = rt.sizeDelta.x;
        float theight = rt.sizeDelta.y;
        rt.sizeDelta = new Vector2(cwidth, theight);
    }

    /// <summary>
    /// Mirror of setCourseItem for courses; it closes the lesson cards and sets lessons_count to
    /// the number of courses.
    /// </summary>
    void setHighCourseItem()
    {
        for (int i = 0; i < couritemList.Count; i++) {
            couritemList[i].Close();
        }
        hightcoursedataList = Singleton<StudentData>.Instance.hightcourceList;
        Singleton<ResourceManager>.Instance.LoadItems<HightCourseItem, HightCourceData>(highcourseList, hightcoursedataList, ScrollParentTra, true);
        lessons_count = hightcoursedataList.Count;
        for (int i = 0; i < hightcoursedataList.Count; i++)
        {
            highcourseList[i].Refresh(hightcoursedataList[i]);
            highcourseList[i].clickthisBtn.onClick.RemoveAllListeners();
            HightCourseItem course = highcourseList[i];
			highcourseList[i].clickthisBtn.onClick.AddListener(() =>
            {
                onHighCourseClick(course);
            });
        }
        RectTransform rt = ScrollParentTra.GetComponent<RectTransform>();
        float cwidth = rt.sizeDelta.x;
        float theight = rt.sizeDelta.y;
        rt.sizeDelta = new Vector2(cwidth, theight);
    }

    // 教程详情
    public void getTutorialCourseLessonData(int teacherId = 0)
    {
        if (cachedResponse.ContainsKey(curShowType)) {
            var json = cachedResponse[curShowType];
            JsonEncodLessons(json);
            return;
        }
        string apiurl = String.Empty;
        if (teacherId == 0) {
            apiurl = "students/my_tutorial_course?instrument_type="+Singleton<ApplicationData>.Instance.instrumentTypeString;    
        } else {
            apiurl = "teachers/" + teacherId.ToString() + "/tutorial_course?instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString;
        }
        if (firstRefresh)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");
        }
        // The tab is captured at send time so the reply is cached under the tab that asked for it,
        // even if curShowType changes before it arrives.
        var cacheType = curShowType;
        curRequest = APIRequest.Create("http://api.lessons.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, apiurl, null, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            // Called on every reply, even when the wait tip was skipped because this was not the
            // first refresh.
            Singleton<Tipsmanager>.Instance.HideTips();
            if (isSuccess)
            {
                cachedResponse[cacheType] = responseText;
                JsonEncodLessons(responseText);
            }
            else
            {
                if (responseText != "Aborted") {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误: " + responseText);
                }
            }
        });
    }

    // 高级课程
    private void getCourseListData()
    {
        if (cachedResponse.ContainsKey(curShowType)) {
            var json = cachedResponse[curShowType];
            JsonEncodCourses(json);
            return;
        }
        string apiurl = "courses/?level=advanced&instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString;
        if (Singleton<StudentData>.Instance.studyType == 1) {
            apiurl = "courses/?level=tutorial&type=two&instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString;
        }
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");
        var cacheType = curShowType;
        curRequest = APIRequest.Create("http://api.lessons.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, apiurl, null, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            Singleton<Tipsmanager>.Instance.HideTips();
            if (isSuccess)
            {
                cachedResponse[cacheType] = responseText;
                JsonEncodCourses(responseText);
            }
            else
            {
                if (responseText != "Aborted") {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误: " + responseText);
                }
            }
        });
    }

    /// <summary>
    /// Loads one course with its lessons; no cache is used, and the wait tip is shown and hidden
    /// only while firstRefresh is true.
    /// </summary>
    void getLessonListData(int courseId)
    {
        string apiurl = "courses/" + courseId + "?instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString;
        if (firstRefresh)
        { 
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "加载中...");
        }
        curRequest = APIRequest.Create("http://api.lessons.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, apiurl, null, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (firstRefresh)
            { 
                Singleton<Tipsmanager>.Instance.HideTips();
            }
            if (isSuccess)
            {
                JsonEncodLessons(responseText);
            }
            else
            {
                if (responseText != "Aborted") {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误: " + responseText);
                }
            }
        });
    }

    /// <summary>
    /// Sends a GET for the lesson with no callback, so nothing here reads its result.
    /// </summary>
    private void getStudyLesson(string lessonId) {
        string apiurl = "students/study_lesson/" + lessonId;
        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, apiurl, null);
    }

	/// <summary>
	/// Rebuilds StudentData.hightcourceList from a course-list response and shows it. Empty text
	/// returns without a tip. A parse error is logged and leaves jsonData null, which leads to the
	/// "data error" tip. The error field is compared as the string "0".
	/// </summary>
	void JsonEncodCourses(string json)
	{
        if (string.IsNullOrEmpty(json)) {
            return;
        }
        LitJson.JsonData jsonData = null;
		try{
            jsonData = JsonMapper.ToObject(json);
		}catch(JsonException e){
			Debug.Log("JsonException " + e.Message);
        }

        if (jsonData == null || jsonData["data"] == null) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：数据异常！");
            return;
        }

        if (jsonData["error"].ToString() != "0") {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：" + jsonData["message"].ToString());
            return;
        }
        
        Singleton<StudentData>.Instance.hightcourceList.Clear();
        int length = jsonData["data"].Count;
        lessons_count = length;
        // Starting page: five courses open on page 1, two or fewer on page 0.
        completed_lessons_count = length>2?1:0;
		for (int i = 0; i < length; i++)
		{
            bool ispublish = true;
            // "purchased" is optional; courses without it count as purchased.
            if(((IDictionary)jsonData["data"][i]).Contains("purchased"))
            {
                ispublish = (bool)jsonData["data"][i]["purchased"];
            }
            string name = jsonData["data"][i]["name"].ToString();
			int id = (int)jsonData["data"][i]["id"];
            string cover_url = jsonData["data"][i]["cover_url"].ToString();
            // Prices arrive in hundredths: 1990 becomes 19.9.
            float price= float.Parse((jsonData["data"][i]["price"]).ToString()) / 100.0f;
            int studied_count = (int)jsonData["data"][i]["studied_count"];
            // These locals hide the fields of the same names; the fields keep the values set
            // above.
            int lessons_count = (int)jsonData["data"][i]["lessons_count"];
            int completed_lessons_count = (int)jsonData["data"][i]["completed_lessons_count"];

            string teacher_serve_score = jsonData["data"][i]["user"]["teacher_serve_score"].ToString();
            float serviceScore = float.Parse(teacher_serve_score);
            string teacher_description = jsonData["data"][i]["user"]["teacher_description"].ToString();
            string nickname = jsonData["data"][i]["user"]["nickname"].ToString();
            string avatar_url = jsonData["data"][i]["user"]["avatar_url"].ToString();
            int userid = (int)jsonData["data"][i]["user"]["id"];
            int userStuCount= (int)jsonData["data"][i]["user"]["students_count"];

            string voice_a_url = string.Empty, voice_b_url = string.Empty, voice_c_url = string.Empty;
            string voice_d_url = string.Empty, voice_e_url = string.Empty, voice_f_url = string.Empty;
            // Voice links are optional; when missing, all six stay empty strings.
            if (jsonData["data"][i]["user"]["voice"] != null)
            {
                voice_a_url = jsonData["data"][i]["user"]["voice"]["voice_a_url"].ToString();
                voice_b_url = jsonData["data"][i]["user"]["voice"]["voice_b_url"].ToString();
                voice_c_url = jsonData["data"][i]["user"]["voice"]["voice_c_url"].ToString();
                voice_d_url = jsonData["data"][i]["user"]["voice"]["voice_d_url"].ToString();
                voice_e_url = jsonData["data"][i]["user"]["voice"]["voice_e_url"].ToString();
                voice_f_url = jsonData["data"][i]["user"]["voice"]["voice_f_url"].ToString();
            }
            Teacher teacher = new Teacher(serviceScore, teacher_description, nickname, avatar_url, userStuCount,
                            userid, voice_a_url, voice_b_url, voice_c_url, voice_d_url, voice_e_url, voice_f_url);
            HightCourceData courceData = new HightCourceData(name, price, lessons_count, completed_lessons_count, studied_count, ispublish, id, cover_url, teacher);
            Singleton<StudentData>.Instance.hightcourceList.Add(courceData);
            

		}
		RefreshCouese();
        
    }
    
	/// <summary>
	/// Parses a single-course response into LessonData.courseData, the lesson cards, the current
	/// teacher and the progress counters, then calls RefreshLessons. Parse errors and a non-"0"
	/// error field show a tip and stop before any state changes.
	/// </summary>
	void JsonEncodLessons(string json)
	{
        JsonData jsonData = null;
		try{
			jsonData = JsonMapper.ToObject(json);
		}
		catch(JsonException e){
			Debug.Log("JsonException " + e.Message);
        }

        if (jsonData == null || jsonData["data"] == null) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：数据异常！");
            return;
        }

        if (jsonData["error"].ToString() != "0") {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：" + jsonData["message"].ToString());
            return;
        }

        // Stored in StudentData as well, which later steers studyType 2 refreshes to this course.
        Singleton<StudentData>.Instance.courseid = Int32.Parse(jsonData["data"]["id"].ToString());
        switch(jsonData["data"]["level"].ToString()) {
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
        Singleton<LessonData>.Instance.courseData.courseId = jsonData["data"]["id"].ToString();
        // The price and the package prices below are all divided by 100.
        Singleton<LessonData>.Instance.courseData.coursePrice = float.Parse(jsonData["data"]["price"].ToString()) / 100.0f;
        Singleton<LessonData>.Instance.courseData.purchase_url = jsonData["data"]["purchase_url"].ToString();

        Singleton<LessonData>.Instance.courseData.goods_id = jsonData["data"]["goods_id"].ToString();
        Singleton<LessonData>.Instance.courseData.courseName = jsonData["data"]["name"].ToString();
        Singleton<LessonData>.Instance.courseData.teacherUserData.uid = Int32.Parse(jsonData["data"]["user"]["id"].ToString());
        Singleton<LessonData>.Instance.courseData.started_at = Int64.Parse(jsonData["data"]["started_at"].ToString());
        Singleton<LessonData>.Instance.courseData.graduated_at = Int64.Parse(jsonData["data"]["graduated_at"].ToString());
        Singleton<LessonData>.Instance.courseData.purchased = Boolean.Parse(jsonData["data"]["purchased"].ToString());
        

        Singleton<LessonData>.Instance.buyInfoJSON = jsonData["data"]["description"].ToString();
        Singleton<LessonData>.Instance.courseData.bought_counseling_left = Int32.Parse(jsonData["data"]["bought_counseling_left"].ToString());
        Singleton<LessonData>.Instance.courseData.counseling_package_size = Int32.Parse(jsonData["data"]["counseling_package_size"].ToString());
        Singleton<LessonData>.Instance.courseData.counseling_package_price = float.Parse(jsonData["data"]["counseling_package_price"].ToString()) / 100.0f;
        Singleton<LessonData>.Instance.courseData.bought_comment_left = Int32.Parse(jsonData["data"]["bought_comment_left"].ToString());
        Singleton<LessonData>.Instance.courseData.comment_package_size = Int32.Parse(jsonData["data"]["comment_package_size"].ToString());
        Singleton<LessonData>.Instance.courseData.comment_package_price = float.Parse(jsonData["data"]["comment_package_price"].ToString()) / 100.0f;

        allcompleted = jsonData["data"]["study_status"].ToString() == "completed";

        // The list is cleared even when the response has no "lessons", leaving no lesson cards.
        Singleton<StudentData>.Instance.newcourceList.Clear();
        if (jsonData["data"]["lessons"] != null) {
            int length = jsonData["data"]["lessons"].Count;
            for (int i = 0; i < length; i++)
            {
                // An unknown status string leaves the card at None.
                StudyStatus state = StudyStatus.None;
                string name = jsonData["data"]["lessons"][i]["name"].ToString();
                string subname = jsonData["data"]["lessons"][i]["sub_name"].ToString();
                int id = (int)jsonData["data"]["lessons"][i]["id"];
                string iconUrl = jsonData["data"]["lessons"][i]["cover_url"].ToString();
                string scorelevel = jsonData["data"]["lessons"][i]["score_level"].ToString();
                switch (jsonData["data"]["lessons"][i]["study_status"].ToString())
                {
                    case "none": state = StudyStatus.None; break;
                    case "studying": state = StudyStatus.Studying; break;
                    case "completed": state = StudyStatus.Completed; break;
                    case "locked": state = StudyStatus.Locked; break;
                    case "unpaid": state = StudyStatus.Unpaid; break;
                }
                NewCourceData courceData = new NewCourceData(state, name, subname, scorelevel, id, iconUrl);
                Singleton<StudentData>.Instance.newcourceList.Add(courceData);
            }
            //毕业生证
            if (curCourseLevel == CourseLevel.tutorial && allcompleted && Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele)
            {
                string name = "毕业证书";
                int id = 0;
                string iconUrl = "http://s.lessons.example/static/images/diplomaCover.png";
                string scorelevel = string.Empty;
                NewCourceData courceData = new NewCourceData(StudyStatus.Diploma, name, length.ToString(), scorelevel, id, iconUrl);
                Singleton<StudentData>.Instance.newcourceList.Add(courceData);
            }
        }
            
        // Template courses have no teacher, so RefresTeacher hides the header.
        if (curCourseLevel == CourseLevel.template) {
            Singleton<StudentData>.Instance.curteacher = null;
        } else {
            string teacher_serve_score = jsonData["data"]["user"]["teacher_serve_score"].ToString();
            float serviceScore = float.Parse(teacher_serve_score);
            string teacher_description = jsonData["data"]["user"]["teacher_description"].ToString();
            string nickname = jsonData["data"]["user"]["nickname"].ToString();
            string avatar_url = jsonData["data"]["user"]["avatar_url"].ToString();
            int userid = (int)jsonData["data"]["user"]["id"];
            int userStuCount = (int)jsonData["data"]["user"]["students_count"];
            string voice_a_url = string.Empty, voice_b_url = string.Empty, voice_c_url = string.Empty;
            string voice_d_url = string.Empty, voice_e_url = string.Empty, voice_f_url = string.Empty;
            if (jsonData["data"]["user"]["voice"] != null) {
                voice_a_url = jsonData["data"]["user"]["voice"]["voice_a_url"].ToString();
                voice_b_url = jsonData["data"]["user"]["voice"]["voice_b_url"].ToString();
                voice_c_url = jsonData["data"]["user"]["voice"]["voice_c_url"].ToString();
                voice_d_url = jsonData["data"]["user"]["voice"]["voice_d_url"].ToString();
                voice_e_url = jsonData["data"]["user"]["voice"]["voice_e_url"].ToString();
                voice_f_url = jsonData["data"]["user"]["voice"]["voice_f_url"].ToString();
            }
            string wechatID = jsonData["data"]["user"]["wechat_id"].ToString();
            string wechatQRCodeUrl = jsonData["data"]["user"]["wechat_qrcode_url"].ToString();
            Teacher teacher = new Teacher(serviceScore, teacher_description, nickname, avatar_url, userStuCount, userid, voice_a_url,voice_b_url, voice_c_url, voice_d_url, voice_e_url, voice_f_url);
		    teacher.wechat_id = wechatID; teacher.wechat_qrcode_url = wechatQRCodeUrl;
		    Singleton<StudentData>.Instance.curteacher = teacher;
        }  	        
        completed_lessons_count = (int)jsonData["data"]["completed_lessons_count"];
        lessons_count = (int)jsonData["data"]["lessons_count"];
        // Progress is set before the diploma increment, so the diploma card is not counted as a
        // lesson.
        Singleton<StudentData>.Instance.SetNewprogress(completed_lessons_count, lessons_count);

        // Same condition as the diploma card, so setIndex and SetCenter can reach it as the last
        // page.
        if (curCourseLevel == CourseLevel.tutorial && allcompleted && Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele) {
            lessons_count++;
        }
        titleTxt.text = jsonData["data"]["name"].ToString();
        RefreshLessons();
    }

    /// <summary>
    /// Kept between the mobile-data warning and onGoDownloadClick, which starts that saved
    /// download.
    /// </summary>
    private JsonData tempDownloadData;
    private CourseItem tempClickItem;
 
    /// <summary>
    /// Opens the chooser right away, without the one-second delay used by RefreshLessons.
    /// </summary>
    void ClickChangeTeacherButton(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        showChooseTeacherPanle();
    }

    void ClickDownList(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        PanelManager.Instance.OpenPanle(UIName.DownloadListPanle);
    }

    void ClickSelectTeacher(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
		//课程教师入口
		PanelManager.Instance.OpenPanle(UIName.GetHelpPanel);
        Umeng.Analytics.Event("course-402");
    }
    
    /// <summary>
    /// Uses the same condition as RefreshView so the action matches the button's label. The
    /// practice route needs a logged-in user; the purchase branch opens the shop link.
    /// </summary>
    void ClickBuy(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        if (!iscourse && Singleton<LessonData>.Instance.courseData.purchased && curCourseLevel == CourseLevel.tutorial) {
            if (Singleton<UserHelper>.Instance.needShowLogin) {
                return;
            }
            UnityURLRouter.CurrentRouter().Open("unity://class/practiceList?courseId=" + Singleton<StudentData>.Instance.courseid);
            Umeng.Analytics.Event("course-410");
            // Keeps the carousel where it is when the panel next refreshes.
            firstRefresh = false;
        } else {
            NativeBridgeHelper.OpenURL(Singleton<ApplicationData>.Instance.shop_url);
            Umeng.Analytics.Event("course-401");  
        }
    }


    #region buttonEvent

    /// <summary>
    /// From a single course, goes back to the course list saved in StudentData without a request,
    /// recentering on the card that was opened. firstRefresh must be true before RefreshCouese so
    /// that RefreshView runs setIndex. Outside a course it leaves the scene.
    /// </summary>
    public void ClickReturn()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        if(Singleton<StudentData>.Instance.enterType== 1) {
            completed_lessons_count = tempCourseIndex;
            firstRefresh = true;
            RefreshCouese();
            Singleton<StudentData>.Instance.enterType = 0;
            returnBtn.gameObject.SetActive(false);
        } else {
            Debug.Log("back");
            UnitySingleton<AISceneManager>.Instance.BackScene();
        }

        
    }

    /// <summary>
    /// A card scaled below 0.9 is treated as off-center and is only scrolled to the middle. A
    /// centered card opens its course: enterType 1 makes later refreshes load that course, and its
    /// index is saved for ClickReturn.
    /// </summary>
    void onHighCourseClick(HightCourseItem item)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        Debug.Log("onHighCourseClick " + item.coursenameTxt.text);
        if (item.gameObject.transform.localScale.x < 0.9f) {
            _instance.ClickMoveCenterHigh(item);
        } else {
            returnBtn.gameObject.SetActive(true);
            Singleton<StudentData>.Instance.enterType = 1;
            tempCourseIndex = highcourseList.IndexOf(item);
            Singleton<StudentData>.Instance.courseid = item.courseData.courseid;
            firstRefresh = true;
            getLessonListData(item.courseData.courseid);
        }
    }



    /// <summary>
    /// Order of checks for a centered lesson card: template courses only show a tip, then nothing
    /// happens without login, then diploma, locked, unpaid and finally a playable lesson. Unpaid
    /// copies the current course's purchase fields into GoPayPanelData before opening the pay
    /// panel.
    /// </summary>
    void onCourseClick(CourseItem item)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        Debug.Log("onCourseClick " + item.courcenameTxt.text);
        if (item.gameObject.transform.localScale.x < 0.9f) {
            _instance.ClickMoveCenter(item);
        } else {
            if (curCourseLevel == CourseLevel.template) {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "template");
            } else if(!Singleton<UserHelper>.Instance.needShowLogin) {
                if(item.courcedata.state == StudyStatus.Diploma) {
                    PanelManager.Instance.OpenPanle(UIName.DiplomaPanel);
                } else if (item.courcedata.state == StudyStatus.Locked) {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "未解锁");
                } else if (item.courcedata.state == StudyStatus.Unpaid) {
                    Singleton<GoPayPanelData>.Instance.forHomePromotion = false;
                    Singleton<GoPayPanelData>.Instance.course_id = Singleton<LessonData>.Instance.courseData.courseId;
                    Singleton<GoPayPanelData>.Instance.goods_id = Singleton<LessonData>.Instance.courseData.goods_id;
                    Singleton<GoPayPanelData>.Instance.title = Singleton<LessonData>.Instance.courseData.courseName;
                    Singleton<GoPayPanelData>.Instance.buyInfoJSON = Singleton<LessonData>.Instance.buyInfoJSON;
                    PanelManager.Instance.OpenPanle(UIName.GoPayPanel);
                } else {
                    checkLessonFileStatus(item.courcedata.id.ToString(), item);
                }
            }
        }
    }

    /// <summary>
    /// After a successful payment the current tab is fetched again, ignoring its cache, so unlocked
    /// lessons appear.
    /// </summary>
    void OnPayCallback(bool payScucess) {
        if (payScucess) {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "解锁成功！");
            refreshData(clearCache : true);
        }
    }

    void onBuyCourseClick()
    {
    }

    #endregion

    #region 课程数据

    // 点击课程移动到中间
    public void ClickMoveCenter(CourseItem course)
    {
        int Index = couritemList.IndexOf(course);
        float tragetX = -Index * 405 - 190;
        ScrollParentTra.DOLocalMoveX(tragetX, 0.2f, false).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }
    // 点击课程移动到中间
    public void ClickMoveCenterHigh(HightCourseItem course)
    {
        int Index = highcourseList.IndexOf(course);
        ScrollParentTra.DOLocalMoveX(-Index * 405 - 190, 0.2f, false).OnComplete(() =>
        {
            UpdateStae();
        }).SetAutoKill();
    }

    #endregion

    /// <summary>
    /// The progress value is ignored; when a download ends, every lesson card resets its download
    /// state.
    /// </summary>
    private void OnDownloadProgress(bool complete, float progress)
    {
        if (complete) {
            for (int i = 0; i < courdataslist.Count; i++)
            {
                couritemList[i].ResetDownloadStatus();
            }
        }
    }
    /// <summary>
    /// 下载资源
    /// </summary>
    /// <param name="lessonId"></param>
    private void checkLessonFileStatus(string lessonId, CourseItem item) {
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在检查资源...");
        string apiurl = "lessons/" + lessonId + "?include_children=true";
        APIRequest.Create("http://api.lessons.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get,
            apiurl, null,
            (APIRequest apiRequest, bool isSuccess, string responseText) =>
            {
                Singleton<Tipsmanager>.Instance.HideTips();
                if (isSuccess)
                {
                    var jsonData = SimpleJSON.JSON.Parse(responseText);
                    if (jsonData["error"].AsInt == 0) {
                        string video_url = (string)jsonData["data"]["video_url"];
                        // A lesson without a main video stops here with a tip.
                        if (string.IsNullOrEmpty(video_url)) {
                            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件视频都没有！");
                            return;
                        }
                        string event_data = (string)jsonData["data"]["event_data"];
                        //创建出课程目录，和event_data.json文件
                        if (!string.IsNullOrEmpty(event_data)) {
                            // event_data is saved as main.json in the lesson folder before its
                            // resources are listed.
                            Util.CreateLessonPath(lessonId);
                            string json_file_path = Util.lessonPath(lessonId) + "main.json";
                            File.WriteAllText(json_file_path, event_data);
                        }
                        //字段和下面的JSONDataToLesson()方法对应起来
                        JsonData lesson = new JsonData();
                        lesson["id"] = lessonId;
                        lesson["name"] = (string)jsonData["data"]["name"];
                        lesson["cover_url"] = (string)jsonData["data"]["cover_url"];

                        JsonData filesData = new JsonData();
                        dealLessResourceFromEventData(lessonId, event_data, filesData);
                        addFileListData(lessonId, filesData, video_url, DownloadFileType.Video);
                        lesson["files"] = filesData;

                        // A new JsonData only becomes an array when addFileListData adds an entry,
                        // so IsArray being false means every file is already on disk.
                        if (!filesData.IsArray || filesData.Count == 0)
                        {
                            Debug.Log("没有需要下载的文件");
                            enterLesson(lessonId, jsonData);
                        }
                        else
                        {
                            // Only one lesson downloads at a time. On a mobile data network the
                            // user must confirm first; otherwise the download starts at once.
                            if (LessonDownloadManager.Instance.isDownloading) {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "已经有课程正在下载，请稍后再试。");  
                            } else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
                                tempDownloadData = lesson;
                                this.tempClickItem = item;
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.warning, gameObject, onGoDownloadClick, "提示", "当前在非WIFI网络环境，继续下载课件将消耗流量。", "继续下载");
                            }
                            else {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "开始下载");
                                LessonDownloadManager.Instance.DownloadLessonData(lesson);
                                item.ResetDownloadStatus();
                            }
                        }
                    } else {
                        string responseMessage = string.Format("请求报错 error={0},message={1}",jsonData["error"], jsonData["message"]);
                        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, responseMessage);
                    }
                }
                else {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 " + responseText);
                }
            });
    }

    void onGoDownloadClick() {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        Singleton<Tipsmanager>.Instance.HideTips();
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "开始下载");
        LessonDownloadManager.Instance.DownloadLessonData(tempDownloadData);
        tempClickItem.ResetDownloadStatus();
    }

    /// <summary>
    /// Maps material types to files: score adds the score file and two audio tracks, image and
    /// video add one file each, demo adds its video plus its score's three files, and other types
    /// add nothing.
    /// </summary>
    void dealLessResourceFromMaterials(string lessonId, JsonData materials, JsonData filesData) {
        int length = materials.Count;
        for (int i = 0; i < length; i++) {
            switch (materials[i]["type"].ToString()) {
                case "score" :
                    addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Ralvebex);
                    addFileListData(lessonId, filesData, materials[i]["original_url"].ToString(), DownloadFileType.Audio);
                    addFileListData(lessonId, filesData, materials[i]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                    break;
                case "image" :
                    addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Image);
                    break;
                case "video" :
                    addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Video);
                    break;
                case "demo" :
                    addFileListData(lessonId, filesData, materials[i]["url"].ToString(), DownloadFileType.Video);
                    addFileListData(lessonId, filesData, materials[i]["score"]["url"].ToString(), DownloadFileType.Ralvebex);
                    addFileListData(lessonId, filesData, materials[i]["score"]["original_url"].ToString(), DownloadFileType.Audio);
                    addFileListData(lessonId, filesData, materials[i]["score"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                    break;
            }
        }
    }
    /// <summary>
    /// Lists the files named by each resource in event_data. The numeric type is cast to
    /// BIT.ResourceType; types not listed add nothing. Video stave resources add four files and
    /// plain staves three. Empty event_data adds nothing.
    /// </summary>
    void dealLessResourceFromEventData(string lessonId, string event_data, JsonData filesData) {
        if (string.IsNullOrEmpty(event_data)) {
            return;
        }
        JsonData data = LitJson.JsonMapper.ToObject(event_data);
        int length = data["resources"].Count;
        for (int i = 0; i < length; i++) {
            JsonData resource = data["resources"][i];
            BIT.ResourceType type = (BIT.ResourceType)int.Parse(resource["type"].ToString());
            switch (type) {
                case BIT.ResourceType.ResourceType_VideoStaveExternal:
                case BIT.ResourceType.ResourceType_VideoStaveInternal:
                    addFileListData(lessonId, filesData, resource["data"]["ralvebexName"].ToString(), DownloadFileType.Ralvebex);
                    addFileListData(lessonId, filesData, resource["data"]["original_url"].ToString(), DownloadFileType.Audio);
                    addFileListData(lessonId, filesData, resource["data"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                    addFileListData(lessonId, filesData, resource["data"]["videoUrl"].ToString(), DownloadFileType.Video);
                    break;
                case BIT.ResourceType.ResourceType_Stave:
                    addFileListData(lessonId, filesData, resource["data"]["ralvebexName"].ToString(), DownloadFileType.Ralvebex);
                    addFileListData(lessonId, filesData, resource["data"]["original_url"].ToString(), DownloadFileType.Audio);
                    addFileListData(lessonId, filesData, resource["data"]["accompaniment_url"].ToString(), DownloadFileType.Audio);
                    break;
                case BIT.ResourceType.ResourceType_Image:
                    addFileListData(lessonId, filesData, resource["data"]["url"].ToString(), DownloadFileType.Image);
                    break;
                case BIT.ResourceType.ResourceType_Video:
                    addFileListData(lessonId, filesData, resource["data"]["url"].ToString(), DownloadFileType.Video);
                    break;
            }
        }
    }

    /// <summary>
    /// Skips empty URLs and any file already at the local path Util.URLtoLessonPath gives for this
    /// lesson (the video flag can change that path). Otherwise it appends {url, type} with the type
    /// stored as an int.
    /// </summary>
    void addFileListData(string lessonId, JsonData filesData, string url, DownloadFileType type) {
        if (string.IsNullOrEmpty(url)) {
            return;
        }
        string file = Util.URLtoLessonPath(url, lessonId, type == DownloadFileType.Video);
        if (File.Exists(file)) {
            return;
        }
        JsonData data = new JsonData();
        data["url"] = url;
        data["type"] = (int)type;
        filesData.Add(data);
    }

    /// <summary>
    /// Copies the lesson and course fields from the lesson response into LessonData, then opens the
    /// play route. The cached list is dropped so that progress is fetched again on return. The
    /// video is read from the local .mp4 path. If the device is not calibrated, the native delay
    /// calibration runs first and its one-shot callback opens the lesson and then clears itself.
    /// </summary>
    private void enterLesson(string lessonId, SimpleJSON.JSONNode jsonNode) {
        cachedResponse.Remove(curShowType);
        string video_url = (string)jsonNode["data"]["video_url"];
        string video_path = Util.lessonLastFilePath(lessonId, video_url, ".mp4");
        Singleton<LessonData>.Instance.lessonId = lessonId;
        Singleton<LessonData>.Instance.lessonName = (string)jsonNode["data"]["name"];
        Singleton<LessonData>.Instance.instrument_type = (string)jsonNode["data"]["instrument_type"];
        Singleton<LessonData>.Instance.video_url = video_path;
        Singleton<LessonData>.Instance.event_data = (string)jsonNode["data"]["event_data"];
        Singleton<LessonData>.Instance.previous_lesson_id = (string)jsonNode["data"]["previous_lesson_id"];
        Singleton<LessonData>.Instance.next_lesson_id = (string)jsonNode["data"]["next_lesson_id"];
        Singleton<LessonData>.Instance.buyInfoJSON = (string)jsonNode["data"]["course"]["description"];

        Singleton<LessonData>.Instance.courseData.courseId = (string)jsonNode["data"]["course"]["id"];
        Singleton<LessonData>.Instance.courseData.courseName = (string)jsonNode["data"]["course"]["name"];
        // Prices are divided by 100 here as in JsonEncodLessons.
        Singleton<LessonData>.Instance.courseData.coursePrice =  jsonNode["data"]["course"]["price"].AsFloat / 100f;
        Singleton<LessonData>.Instance.courseData.purchase_url = (string)jsonNode["data"]["course"]["purchase_url"];
        Singleton<LessonData>.Instance.courseData.bought_counseling_left = jsonNode["data"]["course"]["bought_counseling_left"].AsInt;
        Singleton<LessonData>.Instance.courseData.counseling_package_size = jsonNode["data"]["course"]["counseling_package_size"].AsInt;
        Singleton<LessonData>.Instance.courseData.counseling_package_price = jsonNode["data"]["course"]["counseling_package_price"].AsFloat / 100f;
        Singleton<LessonData>.Instance.courseData.bought_comment_left = jsonNode["data"]["course"]["bought_comment_left"].AsInt;
        Singleton<LessonData>.Instance.courseData.comment_package_size = jsonNode["data"]["course"]["comment_package_size"].AsInt;
        Singleton<LessonData>.Instance.courseData.comment_package_price = jsonNode["data"]["course"]["comment_package_price"].AsFloat / 100f;

        Singleton<LessonData>.Instance.courseData.teacherUserData.uid = jsonNode["data"]["course"]["user"]["id"].AsInt;
        Singleton<LessonData>.Instance.courseData.teacherUserData.username = (string)jsonNode["data"]["course"]["user"]["username"];
        Singleton<LessonData>.Instance.courseData.teacherUserData.nickname = (string)jsonNode["data"]["course"]["user"]["nickname"];
        Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url = (string)jsonNode["data"]["course"]["user"]["avatar_url"];
        if (jsonNode["data"]["course"]["user"]["voice"] != null) {
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_a_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_b_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_c_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_d_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_e_url"];
            Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F = (string)jsonNode["data"]["course"]["user"]["voice"]["voice_f_url"];
        }
        if (CalibratePanel.wasCalibrated()) {
            UnityURLRouter.CurrentRouter().Open("unity://class/play?mode=play&lessonId=" + lessonId);
        } else {
            NativeBridgeHelper.OpenDelayCal();
            AndroidCallbackHelper.instance.delayTimeCallback = (percent, delayTime) => {
                UnityURLRouter.CurrentRouter().Open("unity://class/play?mode=play&lessonId=" + lessonId);
                AndroidCallbackHelper.instance.delayTimeCallback = null;
            };
        }
        // Keeps the carousel where it is when the panel next refreshes.
        firstRefresh = false;
    }
}
