/*
 * Runs the phone-number login panel. On enable it resets its fields, animates itself in and offers
 * SMS-code login, with signUpButton as a toggle to password login that is shown only while
 * ApplicationData reports in_review. Code requests go through sendValidCode and start a 60-second
 * countdown that disables the get-code button. Login requests post either the base64-encoded
 * password or the code, store the returned user through UserHelper, and call LoginSuccess one
 * second later. isPwdLogin is the shared flag that decides the input type, the placeholder, the
 * button text and which endpoint is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJSON;
using UtilExtend;

public class LoginPanel : MonoBehaviour
{
    public GameObject loginNode;
    public InputField phoneInputField;
    public InputField pwdInputField;
    public Button getCodeButton;
    public Text getCodeText;
    public GameObject loginButton;
    public GameObject signUpButton;
    /// <summary>
    /// True while the password field takes a password instead of an SMS code; it flips on each
    /// signUpButton click and is cleared on every enable.
    /// </summary>
    private bool isPwdLogin = false;
	/// <summary>
	/// Counts get-code presses since the panel was last enabled; the first press sends an SMS
	/// directly, later ones ask the user to pick SMS or voice.
	/// </summary>
	private int smsSendTimes = 0;
    
    private void show()
    {
        if (loginNode != null)
        {
            // Starts at one tenth size so the 0.5 second OutBounce tween grows the node to full
            // size with a bounce.
            loginNode.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            loginNode.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetEase(Ease.OutBounce);
        }
    }

    private void hidden()
    {
        if (loginNode != null)
        {
            loginNode.transform.localScale = new Vector3(1f, 1f, 1f);
            // The panel is hidden and closed through PanelManager only when the 0.2 second shrink
            // finishes, so the close animation stays visible.
            loginNode.transform.DOScale(new Vector3(0f, 0f, 0f), 0.2f).OnComplete(()=>{ 
                this.gameObject.setVisible(false); 
                PanelManager.Instance.Close(UIName.LoginPanel);
				});
        }
    }

    void OnEnable()
    {
		// Every enable returns the panel to code-login mode with an empty code field and an idle
		// get-code button, whatever state it was closed in.
		smsSendTimes = 0;
        isPwdLogin = false;
        pwdInputField.text = string.Empty;
        signUpButton.setButtonText("使用密码登录");
        resetGetCodeButtonStatus();
        changeToReviewStatus(false);
        // The password/code toggle is hidden by default and shown only while in_review is true, a
        // flag that MainScene's start-data request sets.
        signUpButton.SetActive(false);
        if(ApplicationData.Instance.in_review)
        {
            signUpButton.SetActive(true);
        }
        // When UserHelper reports a conflict, the saved phone number is filled in so the user only
        // has to enter the code or password.
        if (UserHelper.Instance.checkEmchatConflict())
        {
            string phoneString = string.Empty;
                phoneString = UserHelper.Instance.getSavedPhone();
            if(!string.IsNullOrEmpty(phoneString))
            {
                phoneInputField.text = phoneString;
            }
        }
        this.show();
    }

    /// <summary>
    /// True switches the second field to masked password entry and hides the get-code button. False
    /// switches it to numeric entry for the SMS code.
    /// </summary>
    private void changeToReviewStatus(bool inReview)
    {
        if(inReview)
        {
            getCodeButton.gameObject.SetActive(false);
            pwdInputField.contentType = InputField.ContentType.Password;
            pwdInputField.gameObject.getChildByName("Placeholder").GetComponent<Text>().text = "请输入密码";
        }
        else
        {
            getCodeButton.gameObject.SetActive(true);
            pwdInputField.contentType = InputField.ContentType.DecimalNumber;
            pwdInputField.gameObject.getChildByName("Placeholder").GetComponent<Text>().text = "请输入验证码";
        }
    }

    //login with pwd
    public void OnSignUpButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // Each click flips the mode, and the button text is set to name the other mode, the one
        // the next click switches to.
        isPwdLogin = !isPwdLogin;
        if (isPwdLogin)
        {
            changeToReviewStatus(true);
            signUpButton.setButtonText("使用验证码登录");
        }
        else
        {
            changeToReviewStatus(false);
            signUpButton.setButtonText("使用密码登录");
        }
    }

    public void OnCloseButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);
        this.hidden();
    }
    
    //获取验证码
    public void OnGetCodeButtonClick()
    {
        string telephoneNum = phoneInputField.text;
        if (!checkPhoneNumber(telephoneNum))
            return;
		
			// Only presses that pass phone validation are counted, so an invalid number never
			// moves the user on to the SMS-or-voice dialog.
			smsSendTimes++;
			if(smsSendTimes <= 1)
			{
				sendValidCode(telephoneNum, false);
			}
			else
			{
				// The dialog's two callbacks both resend to the same number, one by voice and one
				// by SMS.
				Tipsmanager.Instance.ShowMessageBox(this.gameObject, "提示", "未收到短信验证码？是否使用语音验证码登录？", "短信验证码", "语音验证码", delegate 
				{
					sendValidCode(telephoneNum, true);
				}
				, delegate 
				{
					sendValidCode(telephoneNum, false);
				}
				);
			}
    }
	
	void sendValidCode(string telephoneNum, bool useVoice)
	{
        Tipsmanager.Instance.ShowTips(TipType.wait, this.gameObject, "正在发送验证码...");
        Dictionary<string, string> paramDict = new Dictionary<string, string>();
        paramDict["phone"] = telephoneNum;
		// The same parameters go to one of two endpoints, with useVoice choosing the voice-call
		// route over the SMS route.
		string api=useVoice ? "ucsms_voice" : "ucsms";
        APIRequest.Create("https://api.iguitar.example:2525/v3/").Send(BestHTTP.HTTPMethods.Post, api, paramDict, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            Tipsmanager.Instance.HideTips();
            if (isSuccess)
            {
                JSONNode jsonNodes = JSON.Parse(responseText);
                if (jsonNodes == null || jsonNodes.IsNull)
                {
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "数据异常！");
                    return;
                }
                //请求成功，查看是否返回错误信息
                if (jsonNodes["error"].AsInt != 0)
                {
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + (string)jsonNodes["msg"]);
                    LogTracker.Log(telephoneNum + " ：" + (string)jsonNodes["msg"], LogTrackerType.LoginError);
                    return;
                }
                //没有错误，返回请求结果数据
                Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "发送成功！");
				if(useVoice)
				{
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "发送成功,请注意接听语音验证码电话！");
				}
                // Started by method name, so the string must match countdownCodeText exactly; 60
                // means a 60-second lockout.
                StartCoroutine("countdownCodeText", 60);
            }
            else
                Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "网络错误");
        });
	}

    /// <summary>
    /// Disables and greys the button, then shows the remaining seconds once per second. With 60 the
    /// label reads 60 down to 1, and the button is reset after about 60 seconds. A count of 0 skips
    /// the loop and resets at once.
    /// </summary>
    IEnumerator countdownCodeText(int countTime)
    {
        getCodeButton.interactable = false;
        getCodeButton.gameObject.setColor(Color.gray);
        while (countTime != 0)
        {
            getCodeText.text = "重新发送 (" + countTime + ")";
            countTime--;
            yield return new WaitForSeconds(1);
        }
        resetGetCodeButtonStatus();
    }

    void resetGetCodeButtonStatus()
    {
        getCodeText.text = "获取验证码";
        getCodeButton.interactable = true;
        getCodeButton.gameObject.setColor(Util.hexToColor("0x8490FA"));
    }

    #region 登录
	public delegate void VoidDelegate ();
	public event VoidDelegate onLoginSuccess;

    /// <summary>
    /// Shows a tip and returns false for an empty string or a number the regex rejects, so callers
    /// only need to check the result.
    /// </summary>
    bool checkPhoneNumber(string telephoneNum) 
    {
        if (telephoneNum == string.Empty)
        {
            Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "请输入手机号！");
            return false;
        }

        if (!validPhoneNumber(telephoneNum))
        {
            Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "请输入正确的手机号码！");
            return false;
        }
        return true;
    }

    public void OnLoginButtonClick()
    {
        string telephoneNum = phoneInputField.text;
        string pwdNum = pwdInputField.text;
        if (!checkPhoneNumber(telephoneNum))
            return;
        // An empty second field is rejected before any request, with the tip naming a password or
        // a code according to isPwdLogin.
        if (pwdNum == string.Empty)
        {
            Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, isPwdLogin? "请输入密码！" : "请输入验证码！");
            return;
        }
        Tipsmanager.Instance.ShowTips(TipType.wait, this.gameObject, "正在登录...");
        if (isPwdLogin)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict["tel"] = telephoneNum;
            // The password endpoint takes a fixed zone of 86 and an empty username. The password
            // is sent base64-encoded, not as typed.
            paramDict["zone"] = "86";
            paramDict["username"] = string.Empty;
            paramDict["password"] = Util.base64String(pwdNum);
            APIRequest.Create("https://api.iguitar.example/v1/").Send(BestHTTP.HTTPMethods.Post, "login", paramDict, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                Tipsmanager.Instance.HideTips();
                if (isSuccess)
                {
                    JSONNode jsonNodes = JSON.Parse(responseText);
                    // The password endpoint treats result == 0 as failure and puts its message in
                    // desc, unlike the code endpoint, which uses error and msg.
                    if (jsonNodes == null || jsonNodes["data"].IsNull)
                    {
                        Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "数据异常！");
                        return;
                    }
                    //请求成功，查看是否返回错误信息
                    if (jsonNodes["result"].AsInt == 0)
                    {
                        Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + (string)jsonNodes["desc"]);
                        LogTracker.Log(telephoneNum + " ：" + (string)jsonNodes["desc"], LogTrackerType.LoginError);
                        return;
                    }
                    //没有错误，返回请求结果数据
                    JSONNode data = jsonNodes["data"];
                    UserData userData = new UserData();
                    userData.uid = data["uid"];
                    userData.token = data["token"];
                    userData.telphone = telephoneNum;
                    userData.avatar_url = (string)data["avatar"];
                    userData.nickname = (string)data["nickname"];
                    UserHelper.Instance.SetLoginData(userData, true);
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "登录成功！");
					// A one-second delay lets the success tip show before LoginSuccess hides it
					// and closes the panel.
					Invoke("LoginSuccess", 1);
                }
                else
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "网络错误");
            });
        }
        else
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict["phone"] = telephoneNum;
            paramDict["verify"] = pwdNum;
            // The code login posts to the base URL with an empty path, sending the phone and the
            // entered code as verify.
            APIRequest.Create("https://api.iguitar.example/shop_login").Send(BestHTTP.HTTPMethods.Post, string.Empty, paramDict, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                Tipsmanager.Instance.HideTips();
                if (isSuccess)
                {
                    JSONNode jsonNodes = JSON.Parse(responseText);
                    if (jsonNodes == null || jsonNodes["data"].IsNull)
                    {
                        Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "数据异常！");
                        return;
                    }
                    //请求成功，查看是否返回错误信息
                    if (jsonNodes["error"].AsInt != 0)
                    {
                        Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + (string)jsonNodes["msg"]);
                        LogTracker.Log(telephoneNum + " ：" + (string)jsonNodes["msg"], LogTrackerType.LoginError);
                        return;
                    }
                    //没有错误，返回请求结果数据
                    JSONNode data = jsonNodes["data"];
                    UserData userData = new UserData();
                    userData.uid = data["uid"];
                    userData.token = data["token"];
                    userData.telphone = telephoneNum;
                    userData.avatar_url = (string)data["avatar"];
                    userData.nickname = (string)data["nickname"];
                    UserHelper.Instance.SetLoginData(userData, true);
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "登录成功！");
					Invoke("LoginSuccess", 1);
                }
                else
                    Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject, "网络错误");
            });
        }
    }

    /// <summary>
    /// Closes the panel directly through PanelManager without the shrink animation, then notifies
    /// local subscribers before the global EventManager login event.
    /// </summary>
    void LoginSuccess()
    {
		Tipsmanager.Instance.HideTips();
        PanelManager.Instance.Close(UIName.LoginPanel);
		// Cancels every pending Invoke on this component, including any further LoginSuccess calls
		// still queued.
		CancelInvoke();
		if (onLoginSuccess != null)
			onLoginSuccess();
		EventManager.Instance.LoginSuccess ();
    }
    #endregion

    //验证手机号
    private bool validPhoneNumber(string phoneNumber)
    {
        // Accepts exactly 11 digits whose first two are 1 followed by 3 to 9. For example,
        // 13812345678 passes, while 12812345678 and 1381234567 fail.
        return Regex.IsMatch(phoneNumber, @"^(1[3-9])\d{9}$");
    }
	
	//隐藏登陆注册按钮
	public void ShowHiddenLoginButton()
	{
		// Flips the toggle's current active state, so it can show or hide the button regardless of
		// the in_review check made in OnEnable.
		signUpButton.SetActive (!signUpButton.activeSelf);
	}
}
