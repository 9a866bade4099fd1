/*
 * Drives the account screens from end to end. Each test sets the singletons' state, loads a scene,
 * then clicks and types into the panels. It runs the engine loop until a toast, a text or a server
 * request appears. It then checks the UI, PlayerPrefs and the requests the server recorded.
 * Restart followed by Home checks what a new start keeps.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// logging in from the home screen, the session kept on the phone; the user centre, its profile edits and its settings
public class AccountTests : AppTest
{
    /// <summary>
    /// The text goes in through UserInput on the field's GameObject, as a user would enter it,
    /// rather than being set on the field.
    /// </summary>
    static void Type(InputField field, string text) { UserInput.Type(field.gameObject, text); }
    /// <summary>
    /// This is null when no TipsPanle is open.
    /// </summary>
    static string Message => Find<TipsPanle>()?.messageBoxMessafeTxt.text;

    // the app started as on a phone, for a user who chose the instrument and saw the intro before
    static HomeScene Home(UserData user = null)
    {
        // The intro flag is keyed by app version, so the intro is skipped and the scene opens at
        // home; one Step lets the scene's objects start before Find.
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        if (user != null) Singleton<UserHelper>.Instance.SetLoginData(user);
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Step();
        return Find<HomeScene>();
    }

    static LoginPanel LoginFromTheTabBar(HomeScene home)
    {
        // The same tab button opens the login panel when no one is logged in and the user centre
        // otherwise.
        Click(home.tabbarNode.meButtonObj);
        return Find<LoginPanel>();
    }

    static UserCenterPanel UserCentre(HomeScene home)
    {
        Click(home.tabbarNode.meButtonObj);
        return Find<UserCenterPanel>();
    }

    [Fact]
    public void TheCodeSentToThePhoneLogsItsUserInAndTheNextStartRestoresTheSession()
    {
        HomeScene home = Home();
        LoginPanel login = LoginFromTheTabBar(home);
        Click(login.getCodeButton.gameObject);
        // The empty-number check answers at once, without running the loop.
        Assert.Equal("请输入手机号！", Toast);
        // Ten digits fail the number check.
        Type(login.phoneInputField, "1380000111");
        Click(login.getCodeButton.gameObject);
        Assert.Equal("请输入正确的手机号码！", Toast);
        // Neither bad number reached the server.
        Assert.DoesNotContain(server.Requests, r => r.Path.StartsWith("/v3/ucsms"));

        Type(login.phoneInputField, "13800001111");
        Click(login.getCodeButton.gameObject);
        Assert.True(RunUntil(() => Toast == "发送成功！"));
        Assert.False(login.getCodeButton.interactable); // the countdown runs
        string code = server.SentCode("13800001111");
        // This picks a code that is certain to differ from the one that was sent.
        Type(login.pwdInputField, code == "000000" ? "111111" : "000000");
        Click(login.loginButton);
        Assert.True(RunUntil(() => Toast == "错误：验证码错误"));
        Assert.False(Singleton<UserHelper>.Instance.isLoggedIn);

        Type(login.pwdInputField, code);
        Click(login.loginButton);
        // The panel closes only after the success toast has shown for a while, so the test waits
        // for it to disappear.
        Assert.True(RunUntil(() => Find<LoginPanel>() == null)); // a second after "登录成功！"
        Assert.True(home.tabbarNode.avatarObj.activeSelf); // the login event reached the tab bar
        Assert.Equal("10001", PlayerPrefs.GetString("KEY_UID"));
        Assert.Null(server.SentCode("13800001111")); // a code logs in once

        // Home is called without a user here, so the session can only come from what the first run
        // stored.
        Restart();
        home = Home();
        Assert.True(Singleton<UserHelper>.Instance.isLoggedIn);
        Assert.Equal("Test Student", Singleton<UserHelper>.Instance.myUserData.nickname);
        UserCenterPanel centre = UserCentre(home);
        Assert.True(home.userCenterObj.activeSelf);
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Path == "/v3/me")));
        Assert.Null(Find<LoginPanel>());
    }

    // the second request offers the code by a voice call; a phone without an account gets one of its own
    // numbers of the newer ranges (16x, 19x) get their code too
    [Fact]
    public void ANumberOfTheNewerRangesGetsItsCode()
    {
        // The 199 prefix must pass the same number check as 138.
        LoginPanel login = LoginFromTheTabBar(Home());
        Type(login.phoneInputField, "19900001111");
        Click(login.getCodeButton.gameObject);
        Assert.True(RunUntil(() => Toast == "发送成功！"), Toast);
        Assert.NotNull(server.SentCode("19900001111"));
    }

    [Fact]
    public void ANewPhoneAsksAgainForAVoiceCodeAndGetsAnAccount()
    {
        LoginPanel login = LoginFromTheTabBar(Home());
        Type(login.phoneInputField, "13912345678");
        Click(login.getCodeButton.gameObject);
        // The test waits for both the code and the countdown text, because the button stays
        // disabled until the countdown ends.
        Assert.True(RunUntil(() => server.SentCode("13912345678") != null && login.getCodeText.text.StartsWith("重新发送")));
        // This runs engine time past the countdown so that the button resets.
        EngineLoop.Run(61f);
        Assert.Equal("获取验证码", login.getCodeText.text);

        // A second request after the countdown asks about a voice code instead of sending an SMS.
        Click(login.getCodeButton.gameObject);
        Assert.Equal("未收到短信验证码？是否使用语音验证码登录？", Message);
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject);
        Assert.True(RunUntil(() => Toast == "发送成功,请注意接听语音验证码电话！"));
        // The voice request is form-encoded with only the phone number.
        Assert.Contains(server.Requests, r => r.Path == "/v3/ucsms_voice" && r.Body == "phone=13912345678");

        Type(login.pwdInputField, server.SentCode("13912345678"));
        Click(login.loginButton);
        Assert.True(RunUntil(() => Singleton<UserHelper>.Instance.isLoggedIn));
        // A new account's nickname is "用户" plus the last four digits of the number.
        Assert.Equal("用户5678", Singleton<UserHelper>.Instance.myUserData.nickname);
        Assert.Equal(10003, Singleton<UserHelper>.Instance.myUserData.uid);
    }

    // in review the password logs in: the account's own, not another's
    [Fact]
    public void InReviewThePasswordOfThePhonesAccountLogsIn()
    {
        // The server's start answer puts the app in review mode before the scene loads.
        server.Set("v3/start", "{\"in_review\":true}");
        HomeScene home = Home();
        Assert.True(RunUntil(() => Singleton<ApplicationData>.Instance.in_review));
        LoginPanel login = LoginFromTheTabBar(home);
        // In review the sign-up button switches the panel to password login and hides the code
        // button.
        Click(login.signUpButton);
        Assert.False(login.getCodeButton.gameObject.activeSelf);
        Assert.Equal(InputField.ContentType.Password, login.pwdInputField.contentType);

        Type(login.phoneInputField, "13900002222");
        Type(login.pwdInputField, "guitar123"); // the other account's
        Click(login.loginButton);
        Assert.True(RunUntil(() => Toast == "错误：手机号或密码错误"));
        Type(login.pwdInputField, "ukulele456");
        Click(login.loginButton);
        Assert.True(RunUntil(() => Find<LoginPanel>() == null));
        Assert.Equal("小林", Singleton<UserHelper>.Instance.myUserData.nickname);
        // The password is sent Base64-encoded and then URL-escaped in the form body.
        Assert.Contains(server.Requests, r => r.Path == "/v1/login" && r.Body.Contains("password=" + System.Uri.EscapeDataString(Util.base64String("ukulele456"))));
    }

    [Fact]
    public void TheProfileEditsAreKeptByTheServerAndReadBack()
    {
        // A stored login with uid 10002 is used, so the centre loads that account's profile.
        HomeScene home = Home(new UserData { uid = 10002, token = "t", telphone = "13900002222" });
        UserCenterPanel centre = UserCentre(home);
        Assert.True(RunUntil(() => centre.titleText.text == "小林，你好！"));
        Click(home.tabbarNode.items[0]);
        UserCentre(home); // (again: the stand-in's answer may come before the panel's first Start, which writes "0")
        Assert.True(RunUntil(() => new[] { centre.descText, centre.text1, centre.text2 }.Select(t => t.text).SequenceEqual(new[] { "已坚持学习 3 天", "25", "320" })));

        Click(centre, "editButton");
        Assert.Equal("小林", centre.editNicknameInput.text);
        Type(centre.editNicknameInput, "林");
        // A one-character nickname fails the length check before any request is made.
        Click(centre, "editProfilePanelObj/editProfileAlertObj/submitButton");
        Assert.Equal("昵称字数必须在3-15字以内！", Toast);
        Click(centre.editAvatarImage.gameObject); // the phone's photo library: the Android host hands back the picked picture
        string picture = Path.Combine(dataPath, "picked.png");
        File.WriteAllBytes(picture, new Texture2D(48, 32).EncodeToPNG());
        // The bridge object is sent the path of the picked picture, as the host would send it, and
        // this becomes the new avatar.
        GameObject.Find("NativeBridgeHelper").SendMessage("onImagePicked", picture);
        Type(centre.editNicknameInput, "林小弦");
        Click(centre, "editProfilePanelObj/editProfileAlertObj/submitButton");
        Assert.True(RunUntil(() => Toast == "修改成功。"));
        // The stored avatar URL contains the uid, showing that the server saved the upload.
        Assert.True(RunUntil(() => Singleton<UserHelper>.Instance.myUserData.avatar_url.Contains("/files/avatars/10002-")));
        Assert.True(RunUntil(() => !centre.editProfilePanelObj.activeSelf, 2)); // the edit closes a second later

        Restart(); // the profile comes from the server again
        centre = UserCentre(Home());
        Assert.True(RunUntil(() => centre.titleText.text == "林小弦，你好！"));
        Assert.True(RunUntil(() => centre.avatarImage.sprite.texture.width == 48)); // the uploaded picture, served back
    }

    // settings: the push switch kept by the server, the caches cleared, the instrument switched, and logout
    [Fact]
    public void TheSettingsKeepThePushSwitchClearTheCachesSwitchTheInstrumentAndLogOut()
    {
        HomeScene home = Home(new UserData { uid = 10001, token = "t", telphone = "13800001111" });
        UserCenterPanel centre = UserCentre(home);
        Click(centre, "settingButton");
        SettingPanel settings = centre.settingPanel;
        Assert.Equal("13800001111", settings.valueTextAccount.text);
        Assert.True(RunUntil(() => settings.messageBtnText.text == "已开启"));
        Click(settings.messageObj);
        Assert.Equal("已关闭", settings.messageBtnText.text);
        // Turning the switch off posts push_control=0.
        Assert.True(RunUntil(() => server.Requests.Any(r => r.Method == "POST" && r.Path == "/v3/push_control" && r.Body == "push_control=0")));
        Click(settings, "backButton");
        PlayerPrefs.SetInt("MESSAGE-KEY", 1); // the switch as another phone left it: the server's answer rules
        Click(centre, "settingButton"); // (the server's answer may already come within the tap's frame)
        Assert.True(RunUntil(() => settings.messageBtnText.text == "已关闭"));

        string cached = Path.Combine(dataPath, "audio", "click.wav"), lesson = Path.Combine(dataPath, "lessons", "12", "video.mp4");
        foreach (string f in new[] { cached, lesson }) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, "x"); }
        // The first clean removes only the audio cache and asks before it deletes downloaded
        // lessons.
        Click(settings.cacheObj);
        Assert.True(RunUntil(() => Message == "缓存已清空，是否继续清理已下载课程文件？"));
        Assert.False(File.Exists(cached));
        Assert.True(File.Exists(lesson));
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject);
        Assert.True(RunUntil(() => Toast == "清理完成"));
        Assert.False(File.Exists(lesson));

        Click(settings.switchObj);
        InstrumentSelectionPanel choice = Find<InstrumentSelectionPanel>();
        // The second choice is the ukulele, shown as "尤克里里".
        Click(choice.instObjs[1]);
        Click(choice.enterButton);
        Assert.Equal("尤克里里", settings.instrumentText.text);

        Click(settings.exitObj);
        Assert.Equal("是否退出登录？", Message);
        Click(Find<TipsPanle>().messageConfirmBtn.gameObject);
        // Confirming logout clears the session and returns the tab bar to the home view.
        Assert.False(Singleton<UserHelper>.Instance.isLoggedIn);
        Assert.False(home.tabbarNode.avatarObj.activeSelf);
        Assert.True(home.homeObj.activeSelf);
    }

    // the account info screen (no code of the app opens it: it starts by its name)
    [Fact]
    public void TheAccountInfoShowsThePhoneAndWhetherTheCourseIsUnlocked()
    {
        // The login is set before loading the UserInfoPanel scene by name, because this screen is
        // not reached from home.
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 10001, token = "t", telphone = "13800001111" });
        SceneManager.LoadScene("UserInfoPanel");
        EngineLoop.Step();
        UserInfoPanel info = Find<UserInfoPanel>();
        // This account shows "未解锁" as its course status.
        Assert.Equal(new[] { "13800001111", "未解锁", "Version:" + Application.version }, new[] { info.phoneText, info.statusText, info.versionText }.Select(t => t.text));
        Click(info, "closeButton");
        Assert.False(info.gameObject.activeSelf);

        // The panel is shown again so that its logout button can be tested after closing.
        info.gameObject.SetActive(true);
        Click(info, "logoutButton");
        Assert.False(info.gameObject.activeSelf);
        Assert.False(Singleton<UserHelper>.Instance.isLoggedIn);
    }
}
