using System.Linq;
using System.Net;
using System.Net.Sockets;
using BIT;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// the Bluetooth guitar, the Android host's messages and calls, the developer's proxy panel
public class BridgeTests : AppTest
{

    static HomeScene Home(InstrumentType instrument, bool loggedIn = true)
    {
        Singleton<ApplicationData>.Instance.instrumentType = instrument;
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        if (loggedIn) Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 10001, token = "t", telphone = "13800001111" });
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Step();
        return Find<HomeScene>();
    }

    [Fact]
    public void TheBluetoothPanelListsTheGuitarsConnectsOneShowsItsBatteryLightsItAndDisconnects()
    {
        HomeScene home = Home(InstrumentType.ukulele);
        Click(home.tabbarNode.btButtonObj);
        BluePanel blue = Find<BluePanel>();
        Assert.True(blue.findGo.activeSelf);
        Assert.True(RunUntil(() => Object.FindObjectsOfType<BlueGuitarItem>().Length == 2));
        BlueGuitarItem[] items = Object.FindObjectsOfType<BlueGuitarItem>().OrderBy(i => i.name).ToArray();
        Assert.Equal(new[] { "iGuitar-0001 未连接", "iGuitar-0002 未连接" }, items.Select(i => i.nameTxt.text + " " + i.stateTxt.text));
        Assert.True(blue.connectGo.activeSelf && !blue.findGo.activeSelf);
        Click(items[1].clickthisBtn.gameObject);
        Assert.Equal("连接中", items[1].stateTxt.text);
        Assert.True(RunUntil(() => items[1].stateTxt.text == "已连接"));
        Assert.True(RunUntil(() => Toast == "连接成功！"));
        BLEDevice guitar = BLEHelper.instance.connectedDevice;
        Assert.Equal("iGuitar-0002", guitar.Name);
        Assert.Contains("TurnOnAILight True", guitar.LedCommands);
        Assert.Same(home.tabbarNode.bgImages[1], home.tabbarNode.bgButtonImage.sprite);
        Assert.True(RunUntil(() => blue.ConnectedGo.activeSelf, 3)); // the connected view, two seconds later
        Assert.Equal(0.7f, blue.batteryMaskImage.fillAmount, 3); // 3 of 10

        // a lesson's LED resource lights the guitar (the lesson player makes it through the factory)
        IBITResourceObject led = BITResourceObjectFactory.CreateObject(ResourceType.ResourceType_BlueTooth);
        var resource = new BITResource { type = ResourceType.ResourceType_BlueTooth, data = new BLEData { ins_type = 1, ble_arr = new[] { 1, 5, 9 } } };
        led.ShowEvent(null, resource, BITShowMode.BITShowMode_Player, new BITEvent { obj = new BITEvent_Show() });
        Assert.Equal("TurnOnLight 4 [1,5,9] flash=False mode=False", guitar.LedCommands.Last());

        Click(blue.disconnectBtn.gameObject);
        Assert.False(BLEHelper.instance.isConnected);
        Assert.Null(Find<BluePanel>());
    }

    [Fact]
    public void TheHostsMessagesReachTheirTargetsAndTheAppsCallsReachTheHost()
    {
        Application.platform = RuntimePlatform.Android;
        HomeScene home = Home(InstrumentType.guitar);
        Assert.Contains("loginEaseMob(10001, t, , )", AndroidHost.Calls);
        GameObject bridge = GameObject.Find("NativeBridgeHelper");
        bridge.SendMessage("onGetMessageCount", "2");
        Assert.True(home.tabbarNode.badgeObj.activeSelf);

        bridge.SendMessage("onMessageClick", "0-11"); // a push message of the beginner course
        Assert.True(home.courseObj.activeSelf && !home.homeObj.activeSelf);
        CourseTests.Cards(4); // its lessons, before the next message's course (the answers may come in either order)
        bridge.SendMessage("onMessageClick", "2-21"); // of an advanced course
        Assert.Equal(21, Singleton<StudentData>.Instance.courseid);
        Assert.Equal(2, Singleton<StudentData>.Instance.studyType); // the advanced tab
        Assert.True(RunUntil(() => Object.FindObjectsOfType<CourseItem>().Length == 3)); // its lessons (and its wait tip gone)
        bridge.SendMessage("onMessageClick", "4-http://www.learnapp.example/files/web/shop.html"); // of a web page
        Assert.StartsWith("nativeBridge_openURL(http://www.learnapp.example/files/web/shop.html?t=", AndroidHost.Calls.Last());
        bridge.SendMessage("onMessageClick", "1-31-1"); // of the ukulele's parenting course: asks to switch the instrument first
        EngineLoop.Step();
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject); // "取消": no switch
        Assert.Equal(InstrumentType.guitar, Singleton<ApplicationData>.Instance.instrumentType);
        bridge.SendMessage("onMessageClick", "1-31-1");
        EngineLoop.Step();
        Assert.Equal("是否切换乐器类型？", Find<TipsPanle>().messageBoxMessafeTxt.text);
        Click(Find<TipsPanle>().messageCancleBtn.gameObject); // "确定"
        Assert.Equal(InstrumentType.ukulele, Singleton<ApplicationData>.Instance.instrumentType);
        Assert.True(home.tabbarNode.items[2].activeSelf);
        Assert.Equal(1, Singleton<StudentData>.Instance.studyType); // the parenting tab

        bridge.SendMessage("setEmChatConnectConflictFlag", "true"); // the account logged in on another phone
        Restart();
        home = Home(InstrumentType.guitar, false);
        Assert.False(Singleton<UserHelper>.Instance.isLoggedIn); // the next start ends the session
        Assert.False(home.tabbarNode.avatarObj.activeSelf);
        Click(home.tabbarNode.meButtonObj);
        Assert.Equal("13800001111", Find<LoginPanel>().phoneInputField.text);
    }

    [Fact]
    public void TheProxyTakesTheRequestsUntilItIsTurnedOffAndTheLogSwitchTurnsLoggingOn()
    {
        HomeScene home = Home(InstrumentType.guitar);
        Assert.False(Debug.logger.logEnabled); // the home screen turns the app's logging off
        Click(home.tabbarNode.meButtonObj);
        UserCenterPanel centre = Find<UserCenterPanel>();
        Click(centre, "settingButton");
        Click(centre.settingPanel, "proxyButton");
        ProxyPanel proxy = Find<ProxyPanel>();
        // the screens' own requests (the two starts, the profile and its avatar, the push switch) go out before the proxy is set
        Assert.True(RunUntil(() => server.Requests.Count(r => r.Path == "/v3/start") == 2
            && new[] { "/v3/me", "/files/images/avatar.png", "/v3/push_control" }.All(p => server.Requests.Any(r => r.Path == p))));
        var probe = new TcpListener(IPAddress.Loopback, 0); // a port where no proxy answers
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        try
        {
            UserInput.Type(proxy.addressInput.gameObject, "127.0.0.1");
            UserInput.Type(proxy.portInput.gameObject, port.ToString());
            Click(proxy, "okButton");
            Assert.Equal("开启代理 http://127.0.0.1:" + port, Toast);
            int asked = server.Requests.Count(r => r.Path == "/v3/start");
            Click(home.tabbarNode.items[0]);
            Click(home.tabbarNode.items[0]); // home again: the start data is asked for
            Assert.True(RunUntil(() => Toast != null && Toast.StartsWith("网络错误:")));
            Assert.Equal(asked, server.Requests.Count(r => r.Path == "/v3/start"));

            Click(proxy, "cancelButton");
            Assert.Equal("关闭代理", Toast);
            Click(home.tabbarNode.items[0]);
            Assert.True(RunUntil(() => server.Requests.Count(r => r.Path == "/v3/start") > asked));
        }
        finally { BestHTTP.HTTPManager.Proxy = null; }

        Click(proxy, "logButton");
        Assert.True(Debug.logger.logEnabled);
        Click(proxy, "closeButton");
        Assert.Null(Find<ProxyPanel>());
    }
}
