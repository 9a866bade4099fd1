/*
 * drives the screens behind the course tab as a student would, by clicks and typed text, and
 * checks each step three ways: the texts the panels show, the requests the test server records in
 * server.Requests, and the calls the Android host records in AndroidHost.Calls and
 * AndroidHost.Clipboard. Tab sets the platform, instrument and login before it loads MainUIScene,
 * because the scene reads them as it starts; the tests that load a scene themselves set the same
 * singletons first. RunUntil waits on what comes over the network or by animation, while plain
 * asserts check what a click changes at once.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the teachers, the course offer and its payment, the diploma and the lesson's share card, reached from the course tab
public class ServiceTests : AppTest
{
    /// <summary>
    /// sorted by GameObject name, so an index such as [0] or [2] in the tests picks an item by its
    /// name, not by the order the find returns them in.
    /// </summary>
    static T[] All<T>() where T : Component { return Object.FindObjectsOfType<T>().OrderBy(c => c.name).ToArray(); }

    // the home screen of a logged-in user on an Android phone (whose host keeps the clipboard and takes the payments), a tab open
    static HomeScene Tab(InstrumentType instrument, int tab)
    {
        Application.platform = RuntimePlatform.Android;
        Singleton<ApplicationData>.Instance.instrumentType = instrument;
        // the key is built from Application.version, so the flag set here holds for this build's
        // version only.
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 10001, token = "t", nickname = "Test Student" });
        SceneManager.LoadScene("MainUIScene");
        // a scene loaded with SceneManager.LoadScene is only in place from the next frame, so one
        // step is needed before Find can see HomeScene.
        EngineLoop.Step();
        HomeScene home = Find<HomeScene>();
        // the tests use 1 for the teacher and course tab and 3 for the list of the courses for
        // sale.
        Click(home.tabbarNode.items[tab]);
        return home;
    }


    [Fact]
    public void TheStudentWatchesATeachersVideoChoosesTheTeacherAndCopiesTheHelpersWeChatId()
    {
        HomeScene home = Tab(InstrumentType.ukulele, 1);
        Assert.True(RunUntil(() => All<TeacherItem>().Length == 2)); // no teacher chosen yet: the ukulele's teachers
        ChooseTeacherPanel choose = Find<ChooseTeacherPanel>();
        // the query carries the ukulele because Tab set that instrument in ApplicationData.
        Assert.Contains(server.Requests, r => r.Path == "/v3/teachers" && r.Query.Contains("instrument_type=ukulele"));
        TeacherItem dorsavio = All<TeacherItem>().Single(t => t.nameTxt.text == "Dorsavio");
        Click(dorsavio.gameObject);
        Assert.Equal(new[] { "Dorsavio", "已有1024人选择", "尤克里里老师，亲子课与入门课。" }, new[] { choose.nickname, choose.peopleNumText, choose.descText }.Select(t => t.text));
        Assert.True(dorsavio.selectedGo.activeSelf);

        Assert.False(choose.morePanel.activeSelf);
        Click(choose, "moreButton");
        Assert.True(choose.morePanel.activeSelf);
        // the more panel's player is given the server's intro video; it starts playing some frames
        // later, hence the wait.
        Assert.EndsWith("/files/videos/teacher_intro.mp4", choose.mediaPlayer.m_VideoPath);
        Assert.True(RunUntil(() => choose.mediaPlayer.Control.IsPlaying()));
        Click(choose, "morePanel/backButton");
        // the back button stops the video in the same click, with no wait.
        Assert.False(choose.mediaPlayer.Control.IsPlaying());

        Click(choose, "chooseButton");
        // choosing stores the teacher's uid, the same number the course request then carries in
        // its path.
        Assert.Equal(1009561, PlayerPrefs.GetInt("SELECTED_TEACHER_UID"));
        Assert.True(RunUntil(() => home.courseListPanel.teachernameTxt.text == "Dorsavio")); // the course of the chosen teacher
        Assert.Contains(server.Requests, r => r.Path == "/v3/teachers/1009561/tutorial_course");

        Click(home.courseListPanel.selectteacherBtn.gameObject);
        GetHelpPanel help = Find<GetHelpPanel>();
        Assert.Equal("guitar_helper", help.wechatID.text); // the course is not bought: the service's helper
        Click(help.wechatQrImage.gameObject);
        // tapping the QR image copies the helper's id through the Android host's clipboard.
        Assert.Equal("guitar_helper", AndroidHost.Clipboard);
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject);
        // confirming the tip opens WeChat through the host bridge, which is the last call the host
        // records.
        Assert.StartsWith("nativeBridge_openURL(weixin://?t=", AndroidHost.Calls.Last());
    }

    // in the beginner class a student without a teacher (a template course) is offered the tutorials' teachers; the confirmed
    // teacher's course loads
    [Fact]
    public void ANewStudentConfirmsATeacherInTheBeginnerClass()
    {
        // with this answer the beginner class treats the student as one without a teacher and
        // opens the teacher picker.
        server.Set("v3/students/my_tutorial_course", "{\"level\":\"template\"}");
        // this screen reads the instrument from StudentData, not ApplicationData, as the guitar in
        // the query below shows.
        Singleton<StudentData>.Instance.instrument_type = "guitar";
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 10001, token = "t" });
        SceneManager.LoadScene("CourseList");
        EngineLoop.Step();
        SelectTeacherPanle select = Find<SelectTeacherPanle>();
        Assert.True(RunUntil(() => select.tweenGo.localPosition.y == 0)); // it slides in
        // the query is compared whole, so a change in its parameters or their order fails here.
        Assert.Contains(server.Requests, r => r.Path == "/v3/teachers" && r.Query == "has_tutorials=true&instrument_type=guitar");
        // the names are sorted before comparing, so the order the items are built in does not
        // matter.
        Assert.True(RunUntil(() => All<TeacherItem>().Select(t => t.nameTxt.text).OrderBy(n => n).SequenceEqual(new[] { "Fenratix", "Teacher Wang" })));
        // the big name already shows a teacher before any click.
        Assert.Equal("Teacher Wang", select.bignameTxt.text);

        Click(select.Confirm.gameObject);
        // the confirm slides the panel back out, from 0 down to -800.
        Assert.True(RunUntil(() => select.tweenGo.localPosition.y == -800));
        Assert.True(RunUntil(() => Find<NewStudyPanel>().teachernameTxt.text == "Teacher Wang"));
        Assert.Contains(server.Requests, r => r.Path == "/v3/teachers/501/tutorial_course");
    }

    [Fact]
    public void TheDiscountCodeLowersTheOfferAndTheUnpaidPaymentLeavesTheCourseLocked()
    {
        // an invalid code leaves the price at ￥299; FINGER50 takes 50 off, so ￥299 becomes ￥249
        // and the charge below asks for 24900, the price in fen. The host answers the charge as
        // unpaid, since this test never calls AnswerPaid.
        HomeScene home = Tab(InstrumentType.guitar, 3);
        Assert.True(RunUntil(() => All<HightCourseItem>().Length == 2));
        Click(All<HightCourseItem>()[0].clickthisBtn.gameObject); // 指弹基础, not bought
        Assert.True(RunUntil(() => All<CourseItem>().Length == 3));
        Open(All<CourseItem>()[1]);
        GoPayPanel pay = Find<GoPayPanel>();
        Assert.Equal(new[] { "指弹基础", "￥299", "￥399" }, new[] { pay.titleText, pay.priceText, pay.oldPriceText }.Select(t => t.text));
        Assert.Equal(new[] { "三节指弹课", "老师点评作业" }, pay.contentPanelObj.GetComponentsInChildren<Text>().Select(t => t.text));
        // opening the offer asks the shop for the item's information.
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Path == "/shop/info" && r.Query == "_id=201")));

        Click(pay.codeButtonObj);
        Assert.Equal("输入优惠码", Find<InputPanel>().titleText.text);
        UserInput.Type(Find<InputPanel>().inputField.gameObject, "FINGER40");
        Click(Find<InputPanel>(), "panelObj/okButton");
        // the test server rejects FINGER40, and the price stays as it was.
        Assert.True(RunUntil(() => Toast == "优惠码无效"));
        Assert.Equal("￥299", pay.priceText.text);
        Click(pay.codeButtonObj);
        UserInput.Type(Find<InputPanel>().inputField.gameObject, "FINGER50");
        Click(Find<InputPanel>(), "panelObj/okButton");
        Assert.True(RunUntil(() => Toast == "已抵扣50元"));
        Assert.True(RunUntil(() => pay.priceText.text == "￥249"));
        // the code is checked against course 21 with a form body.
        Assert.Contains(server.Requests, r => r.Path == "/v3/check_valid" && r.Body == "course_id=21&code=FINGER50");

        Click(pay, "wxpayButton");
        Assert.True(RunUntil(() => Toast != null && Toast.StartsWith("支付失败：")));
        // the WeChat button charges through the host with the wx channel and the discounted
        // amount.
        Assert.Contains(AndroidHost.Calls, c => c.StartsWith("nativeInfo_payWithCharge(") && c.Contains("\"amount\":24900") && c.Contains("\"channel\":\"wx\""));
        Assert.Contains(server.Requests, r => r.Path == "/api/payment" && r.Body.Contains("code=FINGER50"));
        Assert.NotNull(Find<GoPayPanel>()); // the offer stays open
        // the condition is never true, so this only lets half a second of frames pass for any late
        // reaction to show; its result is ignored.
        RunUntil(() => false, 0.5f);
        Assert.Null(Find<NewStudentPanel>());
        // one request for course 21 is made while the course opens; a second would mean the app
        // reloaded it.
        Assert.Equal(1, server.Requests.Count(r => r.Path == "/v3/courses/21")); // nothing reloads the course as bought
    }

    // the payment answers paid only when a test says so: then the app welcomes the student and refreshes
    [Fact]
    public void APaymentTheHostReportsPaidWelcomesTheStudent()
    {
        // set before the tab opens, so the host answers this test's charge as paid.
        AndroidHost.AnswerPaid();
        Tab(InstrumentType.guitar, 3);
        Assert.True(RunUntil(() => All<HightCourseItem>().Length == 2));
        Click(All<HightCourseItem>()[0].clickthisBtn.gameObject);
        Assert.True(RunUntil(() => All<CourseItem>().Length == 3));
        Open(All<CourseItem>()[1]);
        Click(Find<GoPayPanel>(), "alipayButton");
        // a paid answer closes the offer.
        Assert.True(RunUntil(() => Find<GoPayPanel>() == null));
        // with no discount code the full ￥299 is charged, 29900 in fen, through the alipay
        // channel.
        Assert.Contains(AndroidHost.Calls, c => c.Contains("\"amount\":29900") && c.Contains("\"channel\":\"alipay\""));
        Assert.True(RunUntil(() => server.Requests.Count(r => r.Path == "/v3/start") >= 2)); // the pay callback asks for the start data again
    }

    [Fact]
    public void TheLessonShareCardSharesItsScreenshotAndShowsTheAvatars()
    {
        Application.platform = RuntimePlatform.Android;
        // the avatar and nickname set here are what the card shows for the student.
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 10001, token = "t", nickname = "Test Student", avatar_url = "http://img.musicapp.example/files/images/avatar.png" });
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        LessonData lesson = Singleton<LessonData>.Instance; // as the lesson player leaves it
        lesson.lessonName = "第二课 分解和弦";
        lesson.courseData.lessons_count = 4;
        lesson.courseData.completed_lessons_count = 1;
        lesson.courseData.teacherUserData.nickname = "Fenratix";
        lesson.courseData.teacherUserData.avatar_url = "http://img.musicapp.example/files/images/teacher.png";
        SceneManager.LoadScene("LessonSharePanel");
        EngineLoop.Step();
        LessonSharePanel card = Find<LessonSharePanel>();
        // the card is shown by hand, with null for its three other arguments, since no lesson
        // player opens it here.
        card.Show(true, null, null, null);
        Assert.Equal(new[] { "耶！我已通过吉他课程学习", "第二课 分解和弦", "Test Student", "Fenratix", "已经完成进度: 50%" },
            new[] { card.TitleText, card.SubTiltleText, card.UserNameText, card.TeacherNameText, card.ProgressText }.Select(t => t.text));
        Assert.True(RunUntil(() => card.userAvatarImg.sprite.texture.width > 1 && card.teacherAvatarImg.sprite.texture.width > 1)); // the server's pictures

        Click(card.rightObj); // "分享"
        // the share button writes a screenshot to share.png under the app's data path.
        string shot = Path.Combine(dataPath, "share.png");
        Assert.True(File.Exists(shot));
        SharePanel share = Find<SharePanel>();
        Assert.Equal(new[] { false, true, false, false, false }, share.platformButtons.Select(b => b.activeSelf)); // the card offers the WeChat moments
        // the share panel shows the screenshot, so its width equals the screen's.
        Assert.True(RunUntil(() => share.shareImage.sprite.texture.width == Screen.width));
        Click(share.platformButtons[1]);
        // the host gets the screenshot's path and the ShareSDK platform type as an int.
        Assert.Equal("ShareImage(" + shot + ", " + (int)SSDKPlatformType.SSDKPlatformSubTypeWechatTimeline + ")", AndroidHost.Calls.Last());
    }

    // the diploma of a finished course: the student's name, the course and its dates, shared as a screenshot
    [Fact]
    public void TheDiplomaOfAFinishedCourseIsSharedAsAScreenshot()
    {
        Tab(InstrumentType.ukulele, 1);
        // on this ukulele tab Teacher Wang is the teacher the panel shows first.
        Assert.True(RunUntil(() => Find<ChooseTeacherPanel>()?.nickname.text == "Teacher Wang"));
        Click(Find<ChooseTeacherPanel>(), "chooseButton");
        Assert.True(RunUntil(() => All<CourseItem>().Length == 3));
        Open(All<CourseItem>()[2]); // "毕业证书"
        DiplomaPanel diploma = Find<DiplomaPanel>();
        // turns the server's Unix seconds into local dates in the year, month and day pattern the
        // diploma prints.
        string Day(long seconds) { return System.DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("yyyy年MM月dd日"); }
        Assert.Equal(new[] { "Test Student", "尤克里里弹唱入门", Day(1500000000) + " - " + Day(1510000000) },
            new[] { diploma.NameText, diploma.ClassText, diploma.DateText }.Select(t => t.text));

        Click(diploma.shareButton);
        Assert.True(File.Exists(Path.Combine(dataPath, "share.png")));
        // the back and share buttons are active once the screenshot is taken.
        Assert.True(diploma.backButton.activeSelf && diploma.shareButton.activeSelf);
        SharePanel share = Find<SharePanel>();
        Assert.All(share.platformButtons, b => Assert.True(b.activeSelf)); // opened without a list: every platform
        // the first platform button shares to a WeChat session.
        Click(share.platformButtons[0]);
        Assert.Equal("ShareImage(" + Path.Combine(dataPath, "share.png") + ", " + (int)SSDKPlatformType.SSDKPlatformSubTypeWechatSession + ")", AndroidHost.Calls.Last());
    }
}
