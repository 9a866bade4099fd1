/*
 * Shows the app-update prompt. Each time it is enabled, it rewires its buttons, fills in a
 * fallback iOS URL if none is set, writes the description, and hides the close button when the
 * update is forced. On Android or Windows, the update button starts a native download and listens
 * for progress events that set the fill, the percentage text, and a text colour sampled from the
 * bar's own texture. Elsewhere it opens the download URL. A test button replays fake progress
 * through the same event, and OnDestroy unregisters it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using DG.Tweening;

public class UpdatePanel : MonoBehaviour
{

    public GameObject closeButton;
    public GameObject progressBarObj;

    public Button testBtn;
    public Text titleText;
    public Text descText;
    public Text progressText;
    public Image progressImage;
    public Button UpdateButton;

    /// <summary>
    /// The progress sprite's texture, used to pick a text colour that matches the bar at the
    /// current fill; GetPixelBilinear needs the texture to be readable.
    /// </summary>
    Texture2D tex;

    /// <summary>
    /// Step counter for the test coroutine; it keeps its value between runs.
    /// </summary>
    int iPro = 0;
    void OnEnable()
    {

        tex = progressImage.sprite.texture;

        // Removing each listener before adding it keeps re-enabling the panel from stacking
        // duplicate handlers.
        testBtn.onClick.RemoveListener(test);
        testBtn.onClick.AddListener(test);
        ClickListener.Get(closeButton).onClickAction = OnCloseButtonClick;
        UpdateButton.onClick.RemoveListener(OnUpdateButtonClick);
        UpdateButton.onClick.AddListener(OnUpdateButtonClick);

        if(string.IsNullOrEmpty(Singleton<ApplicationData>.Instance.ios_download_url))
            Singleton<ApplicationData>.Instance.ios_download_url = "http://itunes.apple.com/app/idYOUR_APP_ID";

        ShowUpdatePanel();
    }

    void ShowUpdatePanel()
    {
        if (string.IsNullOrEmpty(Singleton<ApplicationData>.Instance.update_description))
        {
            // The default text puts Application.version and new_version_code into the message.
            descText.text = string.Format("亲，您当前版本{0}太老啦，无法支持新的功能特性，请升级至\n最新版本{1}后享受AI音乐学院给您带来的全新体验!", Application.version, Singleton<ApplicationData>.Instance.new_version_code);
        }
        else
        {
            descText.text = Singleton<ApplicationData>.Instance.update_description;
        }

        // A forced update hides the close button, so the panel cannot be dismissed.
        if (Singleton<ApplicationData>.Instance.force_update)
        {
            closeButton.SetActive(false);
        }
        else
        {
            closeButton.SetActive(true);
        }
    }


    public void OnUpdateButtonClick()
    {
        if (PlatformUtil.isAndroid() || PlatformUtil.isWin())
        {
            GameObjectPanelExtend.setVisible(UpdateButton.gameObject, false);
            GameObjectPanelExtend.setVisible(progressBarObj, true);
            GameObjectPanelExtend.setVisible(progressText.gameObject, true);

            // The handler is registered before the native download starts, so no early progress
            // event is missed.
            Singleton<EventManager>.Instance.Register(AIEventType.OnDownloadAppProgress.ToString(), onGetProgressEvent);

            NativeBridgeHelper.androidUpdate(Singleton<ApplicationData>.Instance.android_download_url);
            progressText.text = "正在后台下载...";

            // Sampling at u = 0 takes the colour at the left edge of the bar, matching an empty
            // bar.
            var textColor = tex.GetPixelBilinear(0f,0.5f);
            progressText.color = textColor;
        }
        else
        {
            NativeBridgeHelper.OpenURL(Singleton<ApplicationData>.Instance.ios_download_url);
        }
    }


    void onGetProgressEvent(params object[] param)
    {
        if (param != null)
        {
            // Expects the first element to be a boxed int; any other type makes the cast throw.
            int iParm = (int)param[0];

            if (iParm >= 0)
            {
                // For example, 45 gives a fill of 0.45, the text shows 45%, and the colour is
                // sampled 45% of the way across the texture.
                float pro = iParm*1.0f/100;

                progressImage.fillAmount = pro;
                progressText.text = "下载进度:" + iParm + "%";

                var textColor = tex.GetPixelBilinear(pro, 0.5f);
                progressText.color = textColor;

                if (iParm == 100)
                {
                    progressText.text = "下载完成";

                    // Scaling to 1 over 0.1 seconds works as a short timer; its callback switches
                    // the text to the install message and hides the bar.
                    progressBarObj.transform.DOScale(1, 0.1f).OnComplete(() =>
                    {
                        progressText.text = "正在启动安装...";
                        GameObjectPanelExtend.setVisible(progressBarObj, false);

                    });
                }

                Debug.LogError("onGetProgressEvent_____________________________" + pro);
            }

        }
    }


    public void OnCloseButtonClick()
    {

        GameObjectPanelExtend.setVisible(this.gameObject, false);
    }

    private void OnDestroy()
    {
        // Removes the handlers under the progress event name when the panel is destroyed.
        Singleton<EventManager>.Instance.UnRegister(AIEventType.OnDownloadAppProgress.ToString());
    }

    /// <summary>
    /// Raises iPro by one, waits 0.1 seconds, then sends it as a progress event, so about 10
    /// seconds pass from 1 to 100; once iPro reaches 100, a later run sends nothing.
    /// </summary>
    IEnumerator updateProgress()
    {
        while (iPro < 100)
        {
            
            iPro++;
            yield return new WaitForSeconds(0.1f);
            Singleton<EventManager>.Instance.Send(AIEventType.OnDownloadAppProgress.ToString(), new object[] { iPro });
        }
        yield return 0;
    }

    void test()
    {
        StartCoroutine(updateProgress());
    }
}
