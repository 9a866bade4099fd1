/*
 * Shows a pop-in panel with the user's phone number, tutorial unlock state and app version, and
 * handles its buttons. Each enable replays the scale-in and reloads the text from shared
 * singletons. Logout and close both deactivate the panel, so the next enable refreshes it.
 */
using UnityEngine;
using BestHTTP;
using DG.Tweening;
using SimpleJSON;
using UnityEngine.UI;


public class UserInfoPanel : MonoBehaviour
{
    public Text phoneText;
    public Text statusText;
    public Text versionText;
    public HomePanel homePanel;

    void OnEnable()
    {
        // Scale starts at 0.01 and tweens to full size over 0.5 seconds on every open.
        gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        gameObject.transform.DOScale(new Vector3(1, 1f, 1f), 0.5f).SetEase(Ease.InOutQuint);
        phoneText.text = Singleton<UserHelper>.Instance.TELPHONE;
        statusText.text = Singleton<ApplicationData>.Instance.has_purchased_tutorial ? "已解锁" : "未解锁";
        versionText.text = "Version:" + Application.version;
    }

    public void OnLogoutClick()
    {
        Singleton<UserHelper>.Instance.LogOut();
        // Reusing the close handler plays the close sound after logging out.
        OnCloseClick();
    }

    public void OnAboutClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // The link buttons leave the panel open.
        NativeBridgeHelper.OpenURL("http://www.learnapp.example/about");
    }

    public void OnPolicyClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        NativeBridgeHelper.OpenURL("http://static.learnapp.example/static/web/privacy.html");
    }

    public void OnCloseClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);
        gameObject.SetActive(false);
    }
}
