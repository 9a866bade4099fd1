using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// the user centre's activation code: the exchange refuses a code it does not know, and the app shows the server's message;
// a code the exchange accepts welcomes the new student to the course it unlocks
public class ActivationTests : AppTest
{
    /// <summary>
    /// Taps the code button, checks the input panel's title, types the code and confirms it. The
    /// frame after OK lets the panel check the code or send it before the caller looks at the
    /// toast.
    /// </summary>
    static void Activate(UserCenterPanel centre, string code)
    {
        Assert.True(UserInput.Click(centre.codeButtonObj));
        EngineLoop.Step();
        InputPanel input = Find<InputPanel>();
        Assert.Equal("输入激活码", input.titleText.text);
        UserInput.Type(input.inputField.gameObject, code);
        input.OnOKClick(); // the panel's OK button
        EngineLoop.Step();
    }

    [Fact]
    public void AnUnknownCodeIsRefusedWithTheServersMessageAndARegisteredOneWelcomesTheStudent()
    {
        Singleton<ApplicationData>.Instance.instrumentType = InstrumentType.guitar;
        // The intro video is marked as seen for this app version, so the main scene opens without
        // it.
        PlayerPrefs.SetInt("IntroVideo" + Application.version, 1);
        Singleton<UserHelper>.Instance.SetLoginData(new UserData { uid = 1001, token = "t" });
        SceneManager.LoadScene("MainUIScene");
        EngineLoop.Step();
        Assert.True(UserInput.Click(Find<HomeScene>().tabbarNode.meButtonObj));
        UserCenterPanel centre = Find<UserCenterPanel>();
        Assert.True(RunUntil(() => centre.codeButtonObj.activeSelf)); // the profile came: no course bought yet

        Activate(centre, "12345");
        // A code of this form is refused by the app itself: the next checks show no request
        // reached the exchange.
        Assert.Equal("激活码格式不正确！", Toast);
        Find<InputPanel>().OnCloseClick();
        Assert.DoesNotContain(server.Requests, r => r.Path.StartsWith("/v3/exchange"));

        Activate(centre, "GUITAR-0001");
        Assert.True(RunUntil(() => Toast == "激活码无效"));
        Assert.Contains(server.Requests, r => r.Method == "POST" && r.Path == "/v3/exchange/" && r.Body.Contains("GUITAR-0001"));
        // Half a second more lets a late answer arrive, so a missing new-student panel is not
        // merely a slow one.
        RunUntil(() => false, 0.5f);
        Assert.Null(Find<NewStudentPanel>());

        server.AcceptCode("GUITAR-2024", "新手入门");
        Activate(centre, "GUITAR-2024");
        Assert.True(RunUntil(() => Toast == "激活成功"));
        Assert.NotNull(Find<NewStudentPanel>());
        Assert.Equal("新手入门", Singleton<GoPayPanelData>.Instance.title);
        // The flag's key starts with the uid given at login, 1001.
        Assert.Equal(1, PlayerPrefs.GetInt("1001-showNewStudent"));
    }
}
