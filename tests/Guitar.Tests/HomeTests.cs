using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// H: the home screen (MainUIScene): start config, banner and cards, tab bars, intro, instrument choice, tips
public class HomeTests : AppTest
{
    static ApplicationData App => Singleton<ApplicationData>.Instance;

    // a user who has chosen the guitar and seen the intro before
    static HomeScene Returning(bool loggedIn, string serverUrl = null, InstrumentType instrument = InstrumentType.guitar)
    {
        App.instrumentType = instrument;
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        if (loggedIn) Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t", avatar_url = "http://img.musicapp.example/files/images/avatar.png" });
        if (serverUrl != null) Environment.SetEnvironmentVariable("GUITAR_SERVER", serverUrl);
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Step();
        return Find<HomeScene>();
    }

    static bool Started(HomeScene home) { return RunUntil(() => home.homePanel.titleText.text == "七天学会吉他弹唱"); }

    // a server stand-in of its own whose /v3/start answers with these fields
    static GuitarServer StartServer(string startFields)
    {
        GuitarServer own = GuitarServer.Start(0);
        own.Set("v3/start", startFields);
        return own;
    }

    [Fact]
    public void FirstRunShowsTheIntroAndTheInstrumentChoiceThenLoadsAndCachesTheStartConfig()
    {
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Step();
        Assert.NotNull(Find<IntroPanel>());
        Assert.True(PlayerPrefs.HasKey("IntroVideo" + Application.version)); // once a version
        InstrumentSelectionPanel choice = Find<InstrumentSelectionPanel>();
        Assert.False(choice.enterButton.activeSelf);

        Click(choice.instObjs[0]);
        Click(choice.enterButton);
        HomeScene home = Find<HomeScene>();
        Assert.True(Started(home));
        Assert.Null(Find<InstrumentSelectionPanel>());
        Assert.Contains(server.Requests, r => r.Path == "/v3/start" && r.Query == "instrument_type=guitar");
        Assert.Equal("http://www.learnapp.example/files/web/shop.html", App.shop_url);
        Assert.Equal("101", App.tutorial_goods_id);
        Assert.Contains("七天学会吉他弹唱", File.ReadAllText(Path.Combine(dataPath, "start.dat")));
    }

    [Fact]
    public void StartConfigComesFromTheCacheWhenTheServerIsDownAndTheFailureIsToasted()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "start.dat"), "{\"error\":0,\"data\":{\"welcome_title\":\"缓存的标题\",\"shop_url\":\"http://shop.example/\",\"cards\":[]}}");
        HomeScene home = Returning(false, "http://127.0.0.1:1");

        Assert.Equal("缓存的标题", home.homePanel.titleText.text);
        Assert.Equal("http://shop.example/", App.shop_url);
        Assert.True(RunUntil(() => Toast != null && Toast.StartsWith("网络错误:")));
        Assert.Equal("缓存的标题", home.homePanel.titleText.text);
    }

    [Fact]
    public void ANewVersionAsksForTheUpdateAndAForcedOneCannotBeClosed()
    {
        GuitarServer own = StartServer("{\"has_new_version\":true,\"force_update\":true,\"update_description\":\"2.0 新功能\"}");
        try
        {
            MainScene main = Returning(false, own.Url).GetComponent<MainScene>();
            Assert.True(RunUntil(() => main.UpdatePanelObj.activeSelf));
            Assert.Equal("2.0 新功能", main.UpdateDescText.text);
            Assert.False(main.UpdateCloseObj.activeSelf);
            Assert.True(RunUntil(() => App.has_new_version && App.force_update)); // the home screen's own /v3/start answer, which may come later

            Click(main.UpdateButton.gameObject);
            Assert.Equal("正在更新...", main.UpdateButtonText.text);
            Assert.False(main.UpdateButton.interactable);
        }
        finally { own.Stop(); }
    }

    [Fact]
    public void ABuyerIsWelcomedAsANewStudentOnce()
    {
        GuitarServer own = StartServer("{\"has_purchased_tutorial\":true}");
        try
        {
            HomeScene home = Returning(true, own.Url);
            Assert.True(RunUntil(() => Find<NewStudentPanel>() != null));
            Assert.Equal(1, PlayerPrefs.GetInt("1001-showNewStudent"));
            PanelManager.Instance.Close(UIName.NewStudentPanel);

            home.homePanel.titleText.text = "";
            Click(home.tabbarNode.items[0]); // home again: the start config is asked for and shown again
            Assert.True(Started(home));
            Assert.Null(Find<NewStudentPanel>());
        }
        finally { own.Stop(); }
    }

    [Fact]
    public void BackTwiceWithinTwoSecondsQuitsOnAPhone()
    {
        Returning(false);
        Application.platform = RuntimePlatform.Android;
        Input.Press(KeyCode.Escape);
        EngineLoop.Run(0.1f);
        Assert.Equal("再按一次退出程序", Toast);
        EngineLoop.Run(2f);
        Input.Press(KeyCode.Escape);
        EngineLoop.Step();
        Assert.False(EngineLoop.QuitRequested);
        EngineLoop.Run(1.5f);
        Input.Press(KeyCode.Escape);
        EngineLoop.Step();
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void TheBannerCardsAndProgressComeFromTheServerAndTheirButtonsSwitchTabs()
    {
        HomeScene home = Returning(true);
        Assert.True(Started(home));
        HomePanel panel = home.homePanel;
        Assert.Equal(new[] { "让兴趣立即成为才华", "新手入门", "1/2课", "去学习", "进阶课程", "指弹基础", "去看看", "已学 1/2 课，继续加油", "50%" },
            new[] { panel.subTitleText, panel.card1TitleText, panel.card1DesText, panel.card1ButtonText, panel.card2TitleText, panel.card2DesText,
                panel.card2ButtonText, panel.bottomText, panel.bottomProgressText }.Select(t => t.text));

        Click(panel.buttonText.gameObject); // "立即开始": the beginner course tab
        Assert.True(home.courseObj.activeSelf);
        Assert.False(home.homeObj.activeSelf);
        CourseTests.Cards(4); // the tab's answer (the tutorial course, 11) is in before the advanced card sets 21
        Click(home.tabbarNode.items[0]);
        Click(panel.card2ButtonText.gameObject); // the advanced course card: course 21 in the advanced tab
        Assert.Equal(21, Singleton<StudentData>.Instance.courseid);
        Assert.True(home.courseObj.activeSelf);
    }

    [Fact]
    public void AScoreCardOpensTheScoreGameAndAGoodsButtonThePayment()
    {
        GuitarServer own = StartServer("{\"welcome_button_type\":4,\"welcome_button_value\":\"{\\\"goods_id\\\":\\\"501\\\",\\\"title\\\":\\\"指弹进阶\\\"}\"," +
            "\"cards\":[{\"card_title\":\"今日曲谱\",\"card_button\":\"去弹奏\",\"card_type\":4,\"card_value\":\"7\"}]}");
        try
        {
            UnityURLRouter router = Router();
            HomeScene home = Returning(true, own.Url);
            Assert.True(RunUntil(() => home.homePanel.card1TitleText.text == "今日曲谱"));
            Assert.False(home.homePanel.card2ButtonText.transform.parent.gameObject.activeSelf); // one card only

            Click(home.homePanel.buttonText.gameObject);
            Assert.NotNull(Find<GoPayPanel>());
            Assert.Equal("501", Singleton<GoPayPanelData>.Instance.goods_id);
            Assert.True(Singleton<GoPayPanelData>.Instance.forHomePromotion);

            Click(home.homePanel.card1ButtonText.gameObject);
            Assert.Equal("unity://loadresource?redirect=GameScene&scoreId=7", router.GetCurrentURL());
        }
        finally { own.Stop(); }
    }

    [Fact]
    public void TheTabBarSwitchesContentAndBackgroundAndOpensUserCentreBluetoothAndTuner()
    {
        UnityURLRouter router = Router();
        HomeScene home = Returning(true, null, InstrumentType.ukulele);
        TabbarNode bar = home.tabbarNode;
        Assert.True(bar.avatarObj.activeSelf);
        Assert.True(bar.items[2].activeSelf && bar.btButtonObj.activeSelf); // the ukulele has a parenting course and a Bluetooth guitar
        Assert.False(bar.badgeObj.activeSelf);

        Click(bar.items[1]);
        Assert.True(home.courseObj.activeSelf && !home.homeObj.activeSelf);
        Assert.Same(home.backgroundImages[1], home.backgroundImage.sprite);
        Click(bar.items[4]);
        Assert.True(home.libraryObj.activeSelf && !home.courseObj.activeSelf);
        Assert.Same(home.backgroundImages[2], home.backgroundImage.sprite);
        Click(bar.meButtonObj);
        Assert.True(home.userCenterObj.activeSelf && !home.libraryObj.activeSelf);
        Assert.False(bar.cursorObj.activeSelf);
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Path == "/v3/me"))); // the user centre asks for the profile

        NativeBridgeHelper.Instance.onGetMessageCount("3");
        Assert.True(bar.badgeObj.activeSelf);
        Click(bar.btButtonObj);
        Assert.True(RunUntil(() => Find<BlueGuitarItem>() != null)); // the Bluetooth panel finds the guitar in range
        Click(Find<BlueGuitarItem>().clickthisBtn.gameObject);
        try { Assert.True(RunUntil(() => bar.bgButtonImage.sprite == bar.bgImages[1])); }
        finally { BLEHelper.instance.DisconnectAll(); }

        Singleton<UserHelper>.Instance.LogOut();
        Assert.False(bar.avatarObj.activeSelf);
        Assert.True(home.homeObj.activeSelf);
        Click(bar.tunerButtonObj);
        Assert.Equal("unity://tool/tuner?instrument_type=ukulele&alone=true", router.GetCurrentURL());
    }

    [Fact]
    public void AGuestIsAskedToLogInInsteadOfOpeningTheUserCentre()
    {
        HomeScene home = Returning(false);
        Click(home.tabbarNode.meButtonObj);
        Assert.NotNull(Find<LoginPanel>());
        Assert.True(home.homeObj.activeSelf);
        Assert.False(home.userCenterObj.activeSelf);
    }

    [Fact]
    public void TheIntroVideoPlaysToItsEndAndTheInstrumentChoiceIsBroadcast()
    {
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Run(4.5f);
        IntroPanel intro = Find<IntroPanel>();
        Assert.False(intro.skipButton.activeSelf);
        EngineLoop.Run(1f);
        Assert.True(intro.skipButton.activeSelf); // after 5 s of the video
        EngineLoop.Run(10f);
        Assert.Null(Find<IntroPanel>()); // closed at the video's end

        InstrumentSelectionPanel choice = Find<InstrumentSelectionPanel>();
        Click(choice.instObjs[1]);
        Click(choice.enterButton);
        HomeScene home = Find<HomeScene>();
        Assert.Equal(InstrumentType.ukulele, App.instrumentType);
        Assert.True(home.tabbarNode.items[2].activeSelf && home.tabbarNode.btButtonObj.activeSelf);
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Path == "/v3/start" && r.Query == "instrument_type=ukulele")));
    }

    [Fact]
    public void ToastsGoAfterTwoSecondsWaitsStayAndMessageBoxesAnswer()
    {
        Returning(false);
        Tipsmanager tips = Singleton<Tipsmanager>.Instance;
        tips.ShowTips(TipType.none, null, "已保存");
        EngineLoop.Run(1f);
        Assert.Equal("已保存", Toast);
        EngineLoop.Run(1.2f);
        Assert.Null(Find<TipsPanle>());

        tips.ShowTips(TipType.wait, null, "正在加载...");
        EngineLoop.Run(3f);
        Assert.Equal("正在加载...", Find<TipsPanle>().waitTxt.text);
        tips.HideTips();
        EngineLoop.Step();
        Assert.Null(Find<TipsPanle>());

        string answer = null;
        tips.ShowMessageBox(null, "提示", "是否退出？", "取消", "退出", () => answer = "yes", () => answer = "no");
        EngineLoop.Step();
        Assert.Equal("是否退出？", Find<TipsPanle>().messageBoxMessafeTxt.text);
        Click(Find<TipsPanle>().messageCancleBtn.gameObject);
        Assert.Equal("no", answer);
        TipsData data = new TipsData();
        tips.ShowMessageBoxWithData(null, "提示", "下载课程？", "取消", "下载", data, d => answer = d.bRet ? "yes" : "no");
        EngineLoop.Step();
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject);
        Assert.Equal("yes", answer);
        Assert.Null(Find<TipsPanle>());
    }

    [Fact]
    public void TheSplashPagerTurnsPagesBySwipesWithinItsThreePages()
    {
        Returning(false);
        PanelManager.Instance.OpenPanle(UIName.SpalshPanel);
        EngineLoop.Step();
        SpalshPanel splash = Find<SpalshPanel>();
        splash.contentNode.AddComponent<Scroll>(); // the pages' scroll view in the panel
        foreach (float dx in new[] { -300f, -300f, -300f, 300f })
        {
            UserInput.Drag(splash.contentNode, new Vector2(dx, 0));
            EngineLoop.Run(0.7f);
        }
        Assert.Equal(-1334f, splash.contentNode.transform.localPosition.x, 1);
        splash.OnEnterClick();
        EngineLoop.Step();
        Assert.Null(Find<SpalshPanel>());
    }
}
