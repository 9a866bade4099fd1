/*
 * Drives the app's course screens end to end against the recording test server and the files under
 * dataPath. Covered are the tutorial, advanced and parenting tabs, teacher choice, the
 * beginnerClass route, and lesson downloads with cancelling and cache clearing. It also covers the
 * loader scene for lessons, scores and materials and its failures, the practice list, the music
 * library, the demo panel, latency calibration and the pass-course tool. Most tests start through
 * CourseTab, which boots the launch scene for a chosen instrument and login state. Cards and Cells
 * read the lists sorted by object name, because FindObjectsOfType returns no set order. The checks
 * look at shown text, at the paths and queries the server was asked for, and at the files written
 * to disk.
 */
using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// C: the course tab, lesson lists and downloads, the loader scene, practices, the music library, demo play and the pass-course tool
public class CourseTests : MicTest
{
    /// <summary>
    /// Text of every T in the scene, unsorted, in whatever order FindObjectsOfType returns.
    /// </summary>
    static string[] Texts<T>(Func<T, Text> text) where T : Component { return Object.FindObjectsOfType<T>().Select(i => text(i).text).ToArray(); }
    /// <summary>
    /// Path of one lesson file: dataPath/lessons/&lt;lessonId&gt;/&lt;name&gt;.
    /// </summary>
    string LessonFile(string lessonId, string name) { return Path.Combine(dataPath, "lessons", lessonId, name); }
    /// <summary>
    /// Counts requests by exact path only, whatever their query or method.
    /// </summary>
    int Asked(string path) { return server.Requests.Count(r => r.Path == path); }

    // the app started as on a phone, for a user who chose the instrument and saw the intro before; the course tab open
    internal static HomeScene CourseTab(InstrumentType instrument, bool loggedIn = true, int tab = 1)
    {
        // Set before the launch scene loads so the home scene is built for this instrument.
        Singleton<ApplicationData>.Instance.instrumentType = instrument;
        // The key carries the app version, so the flag is set for the running version.
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        // Skipped when loggedIn is false, leaving no user, so a card tap has to ask for login.
        if (loggedIn) Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        SceneManager.LoadScene("AppLaunchScene");
        Assert.True(RunUntil(() => Find<HomeScene>() != null, 20));
        HomeScene home = Find<HomeScene>();
        // Tab 1 is the tutorial. These tests also open 0, 2 (parenting, on ukulele), 3 (advanced)
        // and 4 (the music library).
        Click(home.tabbarNode.items[tab]);
        return home;
    }

    internal static CourseItem[] Cards(int count)
    {
        // Waits for exactly count cards, so a list still filling in or with extra cards fails
        // here.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<CourseItem>().Length == count));
        // Sorted by object name so an index means the same card in every run.
        return Object.FindObjectsOfType<CourseItem>().OrderBy(c => c.name).ToArray();
    }


    [Fact]
    public void TheTutorialTabShowsTheTeachersLessonsWithTheirStatesAndKeepsTheAnswer()
    {
        HomeScene home = CourseTab(InstrumentType.guitar);
        CourseListPanel panel = home.courseListPanel;
        // The guitar tutorial has four lessons: the first completed, the second open, the last two
        // locked or unpaid.
        CourseItem[] cards = Cards(4);
        Assert.Equal(new[] { "认识吉他", "第一个和弦", "扫弦节奏", "弹唱入门" }, cards.Select(c => c.courceindexTxt.text));
        Assert.Equal(new[] { false, false, true, true }, cards.Select(c => c.blockGo.activeSelf)); // locked and unpaid
        Assert.True(cards[0].level.gameObject.activeSelf); // completed
        Assert.Equal("新手入门", panel.titleTxt.text);
        Assert.Equal("已完成课程1/4", panel.ProgressTxt.text);
        Assert.Equal("Fenratix", panel.teachernameTxt.text);
        // The card after the completed one grows to full size once centred.
        Assert.True(RunUntil(() => cards[1].transform.localScale.x > 0.99f)); // the carousel centres the lesson after the completed ones
        // A card beside the centre stays at 0.78 scale, checked to two decimals.
        Assert.Equal(0.78f, cards[2].transform.localScale.x, 2);
        Assert.False(panel.buyTipsBtn.gameObject.activeSelf); // a guitar tutorial not bought: no practice button
        // Exactly one request, with the teacher's path and the instrument in the query.
        Assert.Equal(1, server.Requests.Count(r => r.Path == "/v3/teachers/102136805/tutorial_course" && r.Query == "instrument_type=guitar"));

        // The drag must be taken by the card's button; the card to its right is then centred.
        Assert.True(UserInput.Drag(cards[1].clickBtn.gameObject, new Vector2(-120, 0))); // a swipe to the left: the next card
        Assert.True(RunUntil(() => cards[2].transform.localScale.x > 0.99f));

        Click(home.tabbarNode.items[0]);
        // Leaving for tab 0 and coming back reuses the answer, so the request count stays at one.
        Click(home.tabbarNode.items[1]); // back to the tab: the kept answer, no new request
        Cards(4);
        Assert.Equal(1, Asked("/v3/teachers/102136805/tutorial_course"));
        // Tapping the tab that is already shown makes a second request.
        Click(home.tabbarNode.items[1]); // the same tab again reloads
        Assert.True(RunUntil(() => Asked("/v3/teachers/102136805/tutorial_course") == 2));
    }

    [Fact]
    public void ALessonCardAsksForLoginAndThenFollowsItsState()
    {
        CourseTab(InstrumentType.guitar, loggedIn: false);
        CourseItem[] cards = Cards(4);
        // With no user, the card opens the login panel before its own state is looked at.
        Open(cards[2]);
        Assert.NotNull(Find<LoginPanel>());

        // Once logged in, the same cards follow their own states: a toast for the locked card, the
        // pay panel for the unpaid one.
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        Open(cards[2]);
        Assert.Equal("未解锁", Toast);
        Open(cards[3]);
        Assert.NotNull(Find<GoPayPanel>());
        // The pay panel carries the goods id, the course id and the course title.
        Assert.Equal(new[] { "101", "11", "新手入门" }, new[] { GoPayPanelData.Instance.goods_id, GoPayPanelData.Instance.course_id, GoPayPanelData.Instance.title });
        // No lesson detail is fetched for an unpaid lesson.
        Assert.Equal(0, Asked("/v3/lessons/15"));
    }

    [Theory]
    [InlineData(InstrumentType.guitar, 3, "level=advanced&instrument_type=guitar", "指弹基础 民谣弹唱进阶")]
    [InlineData(InstrumentType.ukulele, 2, "level=tutorial&type=two&instrument_type=ukulele", "亲子尤克里里")]
    public void TheAdvancedAndParentingTabsListCourses(InstrumentType instrument, int tab, string query, string names)
    {
        // The tab differs by instrument: the advanced tab for guitar, the parenting tab for
        // ukulele.
        CourseTab(instrument, tab: tab);
        Assert.True(RunUntil(() => Texts<HightCourseItem>(i => i.coursenameTxt).Length > 0));
        // names holds the expected titles in object-name order, separated by spaces.
        Assert.Equal(names.Split(' '), Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).Select(c => c.coursenameTxt.text));
        // The query carries the level and the instrument; the parenting case also carries a type.
        Assert.Contains(server.Requests, r => r.Path == "/v3/courses/" && r.Query == query);
    }

    [Fact]
    public void AnAdvancedCourseCardOpensItsLessonsAndReturnGoesBackToTheCourses()
    {
        HomeScene home = CourseTab(InstrumentType.guitar, tab: 3);
        CourseListPanel panel = home.courseListPanel;
        Assert.True(RunUntil(() => Object.FindObjectsOfType<HightCourseItem>().Length == 2));
        HightCourseItem[] courses = Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).ToArray();
        // An unbought course shows its price, a bought one its progress.
        Assert.Equal(new[] { "¥299", "1/3" }, new[] { courses[0].priceTxt, courses[1].curtotalTxt }.Select(t => t.text)); // the price until bought; then progress
        Assert.False(courses[0].curtotalTxt.gameObject.activeSelf);

        // Opening a course swaps the panel to that course's lesson cards and shows a return
        // button.
        Click(courses[0].clickthisBtn.gameObject);
        CourseItem[] lessons = Cards(3);
        Assert.Equal("指弹基础", panel.titleTxt.text);
        Assert.Equal(new[] { "右手拨弦", "分解和弦", "拇指低音" }, lessons.Select(c => c.courceindexTxt.text));
        Assert.True(panel.returnBtn.gameObject.activeSelf);

        // Return restores the course list, removes the lesson cards and hides itself.
        Click(panel.returnBtn.gameObject);
        Assert.Equal("进阶课程", panel.titleTxt.text);
        Assert.Equal(2, Object.FindObjectsOfType<HightCourseItem>().Length);
        Assert.Empty(Object.FindObjectsOfType<CourseItem>());
        Assert.False(panel.returnBtn.gameObject.activeSelf);
    }

    [Fact]
    public void AUkuleleStudentChoosesATeacherAndItsBoughtCourseOffersThePractices()
    {
        // Overrides the server's answer so this teacher's course counts as bought.
        server.Set("v3/teachers/501/tutorial_course", "{\"purchased\":true}"); // bought: only a test's own call says so
        HomeScene home = CourseTab(InstrumentType.ukulele);
        CourseListPanel panel = home.courseListPanel;
        Cards(2);
        Assert.Equal("Dorsavio", panel.teachernameTxt.text); // no teacher chosen yet: the default one, and the choice opens
        Assert.Equal("购买套餐", panel.buyTipsBtn.GetComponentInChildren<Text>().text);
        // The teacher choice panel opens by itself; the test waits until it shows a teacher.
        Assert.True(RunUntil(() => Find<ChooseTeacherPanel>()?.nickname.text == "Teacher Wang"));

        // Choosing saves the teacher's uid and reloads the course for that teacher.
        Click(Find<ChooseTeacherPanel>().transform.Find("chooseButton").gameObject);
        CourseItem[] cards = Cards(3);
        Assert.Equal(501, PlayerPrefs.GetInt("SELECTED_TEACHER_UID"));
        Assert.Equal("Teacher Wang", panel.teachernameTxt.text);
        Assert.Equal("毕业证书", cards[2].courceindexTxt.text); // a completed course ends with the diploma
        // Once the course is bought, the button's label changes and it opens the course's practice
        // list.
        Assert.Equal("课后练习", panel.buyTipsBtn.GetComponentInChildren<Text>().text);

        Click(panel.buyTipsBtn.gameObject);
        Assert.True(RunUntil(() => Active() == "PracticeList"));
        // The route carries the course id of the practice list.
        Assert.Equal("43", UnityURLRouter.CurrentRouter().GetCurrentParams("courseId"));
    }

    // the course scene that a route opens (unity://beginnerClass) with its study type
    [Fact]
    public void TheBeginnerClassRouteListsTheTutorialOrTheAdvancedCourses()
    {
        SceneManager.LoadScene("Default");
        EngineLoop.Step();
        UnitySingleton<AISceneManager>.Instance.Init();
        UnityURLRouter router = new GameObject("UnityURLRouter").AddComponent<UnityURLRouter>();
        // studyType 0 lists the student's own tutorial course.
        router.Open("unity://beginnerClass?instrument_type=guitar&studyType=0&courseid=0");
        Assert.True(RunUntil(() => Active() == "CourseList"));
        NewStudyPanel study = Find<NewStudyPanel>();
        Assert.True(RunUntil(() => study.titleTxt.text == "新手入门"));
        Assert.True(RunUntil(() => Texts<CourseItem>(c => c.courcenameTxt).Last() == "第四课")); // the cards fill in one a frame
        Assert.Equal(new[] { "第一课", "第二课", "第三课", "第四课" }, Object.FindObjectsOfType<CourseItem>().OrderBy(c => c.name).Select(c => c.courcenameTxt.text));
        Assert.Contains(server.Requests, r => r.Path == "/v3/students/my_tutorial_course" && r.Query == "instrument_type=guitar");

        // BackScene leaves the course scene before the route opens again with studyType 1, the
        // advanced courses.
        router.BackScene();
        router.Open("unity://beginnerClass?instrument_type=guitar&studyType=1&courseid=0");
        Assert.True(RunUntil(() => Object.FindObjectsOfType<HightCourseItem>().Length == 2));
        study = Find<NewStudyPanel>();
        Assert.Equal("进阶课程", study.titleTxt.text);
        Click(Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).First().clickthisBtn.gameObject);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<CourseItem>().Length == 3));
        // Opening a course from this route sets enterType to 1.
        Assert.Equal(1, Singleton<StudentData>.Instance.enterType);
        UserInput.Click(study.returnBtn.gameObject);
        // Return empties the lesson cards and shows the courses again.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<CourseItem>().Length == 0));
        Assert.Equal(2, Object.FindObjectsOfType<HightCourseItem>().Length);
    }

    // the guitar tutorial's lesson card tapped, then the download list opened while it downloads
    static DownloadcourseItem StartDownload(CourseItem lesson)
    {
        // Tapping a lesson whose files are not on disk starts its download. The helper waits for
        // that before opening the download list.
        Open(lesson);
        Assert.True(RunUntil(() => LessonDownloadManager.Instance.isDownloading));
        Click(Find<CourseListPanel>().donwlistButton.gameObject);
        // Returns the first download row found, since only one download runs here.
        return Find<DownloadcourseItem>();
    }

    [Fact]
    public void ALessonDownloadsItsMissingFilesWithProgressThenOpensTheLessonPlayer()
    {
        CourseTab(InstrumentType.guitar);
        CourseItem lesson = Cards(4)[1];
        DownloadcourseItem row = StartDownload(lesson);
        // The card shows its download icon while the download runs and hides it afterwards.
        Assert.True(lesson.downloadIcon.activeSelf);
        Assert.Equal("第二课 第一个和弦", row.coursenameTxt.text);
        Assert.True(RunUntil(() => !LessonDownloadManager.Instance.isDownloading));
        Assert.Equal("100%", row.progressTxt.text);
        // The lesson folder holds exactly these five files, compared in ordinal order.
        Assert.Equal(new[] { "board.png", "lesson13.mp4", "little_star.ralvebex", "little_star_original.wav", "main.json" },
            Directory.GetFiles(Path.Combine(dataPath, "lessons", "13")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        Assert.Contains("ralvebex 1", File.ReadAllText(LessonFile("13", "little_star.ralvebex")));
        // downloaded.json is a JSON object keyed by lesson id, and 13 must be one of its keys.
        Assert.True(((System.Collections.IDictionary)JsonMapper.ToObject(File.ReadAllText(Path.Combine(dataPath, "lessons", "downloaded.json")))).Contains("13"));
        Assert.False(lesson.downloadIcon.activeSelf);

        // Number of file downloads so far; opening the lesson again must not add any.
        int downloads = server.Requests.Count(r => r.Path.StartsWith("/files/"));
        Open(lesson); // all there: the lesson player
        // With every file present, the card routes straight to the player for lesson 13.
        Assert.True(RunUntil(() => UnityURLRouter.CurrentRouter().GetCurrentURL() == "unity://class/play?mode=play&lessonId=13"));
        Assert.Equal("/lessons/13/lesson13.mp4", LessonData.Instance.video_url);
        Assert.Equal("第二课 第一个和弦", LessonData.Instance.lessonName);
        Assert.Equal(downloads, server.Requests.Count(r => r.Path.StartsWith("/files/")));
    }

    [Fact]
    public void ADownloadCanBeCancelledAndTheCacheCleared()
    {
        CourseTab(InstrumentType.guitar);
        DownloadcourseItem row = StartDownload(Cards(4)[1]);
        // Cancel stops the manager at once and hides the row.
        Click(row.cancaleBtn.gameObject);
        Assert.False(LessonDownloadManager.Instance.isDownloading);
        Assert.False(row.gameObject.activeSelf);
        // The condition never holds, so this only runs the app for half a second, giving any
        // pending write time to show up.
        RunUntil(() => false, 0.5f);
        // The cancelled download leaves no temporary file and is not recorded as downloaded.
        Assert.Empty(Directory.GetFiles(Path.Combine(dataPath, "lessons", "13"), "*.tmp"));
        Assert.False(File.Exists(Path.Combine(dataPath, "lessons", "downloaded.json")));

        // A made-up cached lesson, so clearing has more to remove than the cancelled one.
        Directory.CreateDirectory(Path.Combine(dataPath, "lessons", "12"));
        File.WriteAllText(LessonFile("12", "cover.png"), "x");
        Click(Find<DownloadlistPanle>().transform.Find("clearCacheButton").gameObject);
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject); // "删除"
        // The whole lessons folder is emptied, subfolders included.
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dataPath, "lessons")));
        Assert.True(RunUntil(() => Toast == "清空完成"));
    }

    // a file missing on the server: the app's failure, the files before it kept whole, nothing half written, the lesson not counted
    [Fact]
    public void AFileMissingOnTheServerFailsTheDownloadAndLeavesNoHalfFile()
    {
        // Lesson 24 is the third lesson of the first advanced course.
        CourseTab(InstrumentType.guitar, tab: 3);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<HightCourseItem>().Length == 2));
        Click(Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).First().clickthisBtn.gameObject);
        Open(Cards(3)[2]);
        // The toast ends with the server's status code.
        Assert.True(RunUntil(() => Toast == "文件下载失败：404"));
        Assert.False(LessonDownloadManager.Instance.isDownloading);
        Assert.True(File.Exists(LessonFile("24", "board.png")));
        // Only the files fetched before the missing one remain, with no partial file of it.
        Assert.Equal(new[] { "board.png", "main.json" }, Directory.GetFiles(Path.Combine(dataPath, "lessons", "24")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        Assert.False(File.Exists(Path.Combine(dataPath, "lessons", "downloaded.json")));
    }

    // the loader as the routes open it (redirect by route host or scene name)
    [Fact]
    public void TheLoaderDownloadsALessonWithItsProgressAndHandsItsFilesOnToThePlayer()
    {
        // redirect names the route to open after loading; the loader scene runs first.
        Router().Open("unity://loadresource?redirect=class/play&mode=play&lessonId=22");
        Assert.True(RunUntil(() => Active() == "LoadResourceScene"));
        LoadResourceScene loader = Find<LoadResourceScene>();
        // downloaded.json appears once the lesson is recorded, so the progress is read after that.
        Assert.True(RunUntil(() => File.Exists(Path.Combine(dataPath, "lessons", "downloaded.json"))));
        Assert.Equal(1f, loader.progressLineImage.fillAmount);
        // Two of two files loaded.
        Assert.Equal("正在加载资源(2/2)...", loader.transform.Find("loadingText").GetComponent<Text>().text);
        Assert.Equal("100%", loader.transform.Find("progressText").GetComponent<Text>().text);
        var routeParams = UnitySingleton<AISceneManager>.Instance.currentParamsDict;
        // The loader hands the player the video path and the text of main.json in the route
        // parameters.
        Assert.Equal(LessonFile("22", "lesson22.mp4"), Path.GetFullPath(routeParams["mainVideoPath"]));
        Assert.True(File.Exists(routeParams["mainVideoPath"]) && File.Exists(LessonFile("22", "board.png")));
        Assert.Contains("\"resources\"", routeParams["eventJSON"]);
        Assert.Equal(routeParams["eventJSON"], File.ReadAllText(LessonFile("22", "main.json")));
        // The lesson data gets the lesson id and its course's name.
        Assert.Equal(new[] { "22", "指弹基础" }, new[] { LessonData.Instance.lessonId, LessonData.Instance.courseData.courseName });
        Assert.Empty(Directory.GetFiles(Path.Combine(dataPath, "lessons", "22"), "*.tmp"));
    }

    [Fact]
    public void TheLoaderDownloadsAScoreAndOpensTheStavePractice()
    {
        Router();
        // Here the loader is opened by scene name with a parameter string instead of a URL.
        UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=StavePractice&scoreId=1002");
        Assert.True(RunUntil(() => Active() == "StavePractice"));
        // The score is saved under dataPath/ralvebex.
        string score = Path.Combine(dataPath, "ralvebex", "childhood.ralvebex");
        Assert.Equal(score, Path.GetFullPath(StavePracticeData.Instance.ralvebex_url));
        Assert.StartsWith("ralvebex 1", File.ReadAllText(score));
        Assert.True(File.Exists(StavePracticeData.Instance.mp3_url1) && File.Exists(StavePracticeData.Instance.mp3_url2));
        Assert.Equal(new[] { "童年", "罗大佑" }, new[] { Singleton<ResultData>.Instance.staveName, Singleton<ResultData>.Instance.singer });
        // Loading a score also posts to that score's endpoint.
        Assert.Contains(server.Requests, r => r.Method == "POST" && r.Path == "/v1/score/1002");
    }

    [Fact]
    public void TheLoaderPutsAMaterialWhereTheEditorReadsIt()
    {
        // A material is saved under lesson folder 0.
        Router().Open("unity://loadresource?redirect=class/edit&materialId=1636");
        Assert.True(RunUntil(() => UnityURLRouter.CurrentRouter().GetCurrentParams("videoFilePath") != null && File.Exists(LessonFile("0", "little_star.ralvebex"))));
        // The result is ignored; this only gives the loader time to move on to the editor.
        RunUntil(() => Active() != "LoadResourceScene", 2);
        Assert.Equal(LessonFile("0", "demo_little_star.mp4"), Path.GetFullPath(UnityURLRouter.CurrentRouter().GetCurrentParams("videoFilePath")));
        Assert.True(File.Exists(LessonFile("0", "demo_little_star.mp4")));
        Assert.Equal("小星星示范", UnityURLRouter.CurrentRouter().GetCurrentParams("scoreName"));
    }

    /// <summary>
    /// Each URL makes the loader fail. message is the start of the expected toast, or null when no
    /// toast is checked.
    /// </summary>
    [Theory]
    [InlineData("unity://loadresource?redirect=class/play&mode=play&lessonId=24", "文件下载失败：404")] // its score is missing on the server
    [InlineData("unity://loadresource?mode=play&lessonId=22", null)] // no redirect ("缺少url参数！", hidden at once by the router's end of loading)
    [InlineData("unity://loadresource?redirect=class/play&mode=play&lessonId=99", "请求报错: ")]
    [InlineData("unity://loadresource?redirect=ScorePractice&scoreId=9999", "数据异常！")] // a score without a guide
    public void TheLoaderShowsAFailureAndGoesBack(string url, string message)
    {
        // Starts from tab 0 so there is a scene for the loader to go back to. When a message is
        // given, the current toast is passed as the failure text, so a wrong toast shows in the
        // output.
        CourseTab(InstrumentType.guitar, tab: 0);
        UnityURLRouter.CurrentRouter().Open(url);
        Assert.True(RunUntil(() => Active() == "LoadResourceScene"));
        if (message != null)
            Assert.True(RunUntil(() => Toast != null && Toast.StartsWith(message)), Toast);
        // After the failure the loader goes back to the main scene within the wait limit of 4.
        Assert.True(RunUntil(() => Active() == "MainUIScene", 4));
        // A failed load is never recorded as downloaded.
        Assert.False(File.Exists(Path.Combine(dataPath, "lessons", "downloaded.json")));
        // For lesson 24 the files fetched before the failure stay, with no partial score file
        // beside them.
        if (url.EndsWith("=24"))
            Assert.Equal(new[] { "lesson24.mp4", "main.json" }, Directory.GetFiles(Path.Combine(dataPath, "lessons", "24")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
    }

    static PracticeCellItem[] Cells()
    {
        // The practice list of course 43 has two cells.
        Assert.True(RunUntil(() => Object.FindObjectsOfType<PracticeCellItem>().Length == 2));
        return Object.FindObjectsOfType<PracticeCellItem>().OrderBy(c => c.name).ToArray();
    }

    [Fact]
    public void ThePracticeListOpensAStavePracticeThroughTheLoader()
    {
        Router().Open("unity://class/practiceList?courseId=43");
        Assert.True(RunUntil(() => Active() == "PracticeList"));
        Assert.Equal(new[] { "1. 《小幸运》弹唱示范", "2. 四个和弦练习" }, Cells().Select(c => c.titleText.text));

        Click(Cells()[0].gameObject);
        Assert.True(RunUntil(() => Active() == "StavePractice"));
        // The practice id reaches the stave practice through the scene manager's parameters.
        Assert.Equal("4601", UnitySingleton<AISceneManager>.Instance.GetParams("practiceId"));
        // The practice files go under lesson folder 46.
        Assert.Equal(LessonFile("46", "little_luck.ralvebex"), Path.GetFullPath(StavePracticeData.Instance.ralvebex_url));
        Assert.Equal(LessonFile("46", "demo_little_luck.mp4"), Path.GetFullPath(StavePracticeData.Instance.video_url));
        Assert.True(File.Exists(StavePracticeData.Instance.ralvebex_url) && File.Exists(StavePracticeData.Instance.mp3_url1));
    }

    [Fact]
    public void ThePracticeListOpensAChordPractice()
    {
        Router().Open("unity://class/practiceList?courseId=43");
        Click(Cells()[1].gameObject);
        Assert.True(RunUntil(() => Active() == "ChordPractice"));
        // practiceData is static, so the loaded chords are read without finding the scene object.
        Assert.Equal(new[] { "C", "Am", "F", "G" }, ChordPractice.practiceData.chordInforArr.Select(c => c.name));
        Assert.Equal(4, ChordPractice.practiceData.stringNum);
    }

    [Fact]
    public void TheMusicLibraryListsSongsByInstrumentAndDifficultyAndASongLoadsItsGame()
    {
        HomeScene home = CourseTab(InstrumentType.guitar, tab: 4);
        // The music library script sits on the home scene's library object.
        MusicLibraryScene library = home.libraryObj.GetComponent<MusicLibraryScene>();
        Assert.True(RunUntil(() => Texts<MusicItem>(i => i.titleText).Length == 3));
        Assert.Equal(new[] { "小星星", "童年", "旅行的意义" }, Object.FindObjectsOfType<MusicItem>().OrderBy(c => c.name).Select(i => i.titleText.text));

        // The hard tab asks again, with diff=3 and the instrument in the request body.
        Click(library.leftTabbarObj.transform.Find("hardTab").gameObject);
        Assert.True(RunUntil(() => Texts<MusicItem>(i => i.titleText).SequenceEqual(new[] { "旅行的意义" })));
        Assert.Contains(server.Requests, r => r.Path == "/v2/music_library" && r.Body.Contains("diff=3") && r.Body.Contains("instrument_type=guitar"));

        Click(Find<MusicItem>().clickButton.gameObject);
        // The song's button routes to the loader, with the game scene as redirect and the song's
        // score id.
        Assert.Equal("unity://loadresource?redirect=GameScene&scoreId=1003", UnityURLRouter.CurrentRouter().GetCurrentURL());
        // The play data is filled only once the score has loaded.
        Assert.True(RunUntil(() => Singleton<PlayData>.Instance.measures_count > 0));
        Assert.Equal("旅行的意义", Singleton<PlayData>.Instance.title);
        // The accompaniment is saved under dataPath/audio.
        Assert.True(File.Exists(Path.Combine(dataPath, "audio", "journey_accompaniment.wav")));
    }

    [Fact]
    public void TheDemoPlayPanelListsItsDemosAndCloses()
    {
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        // Shown on a plain canvas; one frame builds its items.
        DemoPlayPanel.Show(canvas);
        EngineLoop.Step();
        // Five items in object-name order, each showing its price text.
        Assert.Equal(new[] { "免费", "¥10", "¥20", "¥30", "¥40" }, Object.FindObjectsOfType<HightCourseItem>().OrderBy(c => c.name).Select(c => c.priceTxt.text));
        Click(Find<DemoPlayPanel>().transform.Find("CloseButton").gameObject);
        // One frame for the closed panel to be destroyed.
        EngineLoop.Step();
        Assert.Null(Find<DemoPlayPanel>());
    }

    // the latency calibration (opened by no code: by its name) copies its click from the streaming assets, plays it and keeps
    // the delay until the microphone hears it
    [Fact]
    public void TheCalibrationHearsItsClickAndKeepsTheDelay()
    {
        // The signal is a 1000 Hz sine of amplitude 0.5 from t = 1 to t = 1.2, and silence
        // otherwise. That is a single 0.2 s tone for the calibration to hear.
        Mic(5, t => t >= 1 && t < 1.2 ? 0.5 * Math.Sin(2 * Math.PI * 1000 * t) : 0);
        SceneManager.LoadScene("CalibratePanel");
        EngineLoop.Step();
        CalibratePanel panel = Find<CalibratePanel>();
        // The click file is copied out before the button is pressed.
        Assert.True(RunUntil(() => File.Exists(Path.Combine(dataPath, "mp3", "test.mp3"))));
        Click(panel.buttonObj);
        Assert.Equal("正在校准，请稍等片刻...", panel.descText.text);
        // Waits, within the limit of 5, for the message that calibration has finished.
        Assert.True(RunPaced(() => panel.descText.text == "校准完成，正在进入...", 5));
        // The kept delay must fall between 300 and 1000.
        Assert.InRange(Singleton<ApplicationData>.Instance.android_audio_delay, 300f, 1000f);
    }

    [Fact]
    public void PassCourseCompletesEachLessonOfTheTypedCourse()
    {
        SceneManager.LoadScene("PassCourse");
        EngineLoop.Step();
        PassCourse tool = Find<PassCourse>();
        // Course id 99 fails with a network error toast.
        UserInput.Type(tool.idInput.gameObject, "99");
        Click(tool.doPassBtn.gameObject);
        Assert.True(RunUntil(() => Toast != null && Toast.StartsWith("网络错误: ")));

        // Course 21 has lessons 22, 23 and 24; each is completed with its own request.
        UserInput.Type(tool.idInput.gameObject, "21");
        Click(tool.doPassBtn.gameObject);
        // The status log ends with the all-done line, each line ending in CR LF.
        Assert.True(RunUntil(() => tool.statusText.text.EndsWith("已完成所有课程\r\n")));
        Assert.Contains("已找到lesson:第三课ID：24", tool.statusText.text);
        // The requests come in the lessons' order.
        Assert.Equal(new[] { "22", "23", "24" }, server.Requests.Where(r => r.Path.StartsWith("/v3/students/complete_lesson/")).Select(r => r.Path.Split('/').Last()));
    }
}
