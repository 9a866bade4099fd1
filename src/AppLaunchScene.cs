/*
 * Drives the launch screen. Awake sets up logging, platform helpers, orientation, scene routing,
 * analytics and crash reporting, and caches the panel's child widgets. Start then asks
 * AssetBundleManager to initialize in update mode with four callbacks that drive the UI: progress
 * fills the bar, errors offer retry and later repair, a required app update reveals the update
 * panel once, and completion either opens the main scene or offers repair. retry and repair run
 * the same initialization again, with the fields retryTime and repairIng shared between the click
 * handlers and the callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppLaunchScene : MonoBehaviour
{
    GameObject retryObj;
    GameObject repairObj;
    public GameObject progressbarObj;

    public UpdatePanel updatePanel;
    Text loadText;
    Image launchImage;
    Image progressImage;
    bool updateShowed;
    /// <summary>
    /// Counts retry clicks and is checked in onErr: the first failure and the failure after one
    /// retry show the retry button, and failures after two or more retries (retryTime 2 or more)
    /// show the repair button instead.
    /// </summary>
    int retryTime = 0;

    /// <summary>
    /// True while a repair is pending; it is cleared by a negative error code or a failed load, and
    /// while it is set, further repair clicks do nothing.
    /// </summary>
    bool repairIng = false;
    
    void Awake()
    {
        UnityEngine.Debug.logger.logEnabled = true;
        // Logging stays enabled, but the filter lets through only messages of type Error.
        UnityEngine.Debug.logger.filterLogType = LogType.Error;

        {
            ScreenResolution.init();
            AndroidCallbackHelper.instance.init();
            NativeBridgeHelper.Instance.init();

            ScreenResolution.setOrientation(ScreenOrientation.LandscapeLeft, true);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            UnitySingleton<AISceneManager>.Instance.Init();
            new GameObject("UnityURLRouter").AddComponent<UnityURLRouter>();

            retryObj = GameObjectPanelExtend.getChildByName(gameObject, "Panel/RetryButton");
            repairObj = GameObjectPanelExtend.getChildByName(gameObject, "Panel/Repair");
            launchImage = GameObjectPanelExtend.getChildByName(gameObject, "Panel/Background").GetComponent<Image>();
            progressImage = GameObjectPanelExtend.getChildByName(gameObject, "Panel/ProgressBar/Image").GetComponent<Image>();
            loadText = GameObjectPanelExtend.getChildByName(gameObject, "Panel/DescText").GetComponent<Text>();

            // The inspector can assign the panel; otherwise it is looked up under the launch
            // panel.
            if (updatePanel == null)
            {
                updatePanel = GameObjectPanelExtend.getChildByName(gameObject, "Panel/UpdatePanel").GetComponent<UpdatePanel>();
            }

            // All three widgets start hidden until a loader callback reveals one of them.
            GameObjectPanelExtend.setVisible(progressbarObj, false);
            GameObjectPanelExtend.setVisible(retryObj, false);
            GameObjectPanelExtend.setVisible(repairObj, false);

            initUmeng();
            initBugly();
            initUI();
            initListener();
        }
    }

    /// <summary>
    /// Loading starts in Start, after Awake has cached every widget and wired the listeners that
    /// the callbacks rely on.
    /// </summary>
    void Start()
    {
        initResource();
    }

    void initUmeng()
    {
        // These are the iOS defaults; Android replaces both, taking the channel from the native
        // bridge.
        string umeng_key = "UMENG_IOS_APP_KEY";
        string channelid = "App Store";

        if (PlatformUtil.isAndroid())
        {
            umeng_key = "UMENG_ANDROID_APP_KEY";
            channelid = NativeBridgeHelper.getChannelName();
        }

        Umeng.Analytics.StartWithAppKeyAndChannelId(umeng_key, channelid);
        Umeng.Analytics.SetLogEncryptEnabled(true);
    }

    void initBugly()
    {
        BuglyAgent.InitWithAppId("BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler();

        // A user id is attached to crash reports only when a user is already logged in.
        if (Singleton<UserHelper>.Instance.isLoggedIn)
        {
            BuglyAgent.SetUserId( Singleton<UserHelper>.Instance.UID);
        }
    }

    void initListener()
    {
        // Tapping the background opens the main UI scene directly, but only when AppCfg.BundleMode
        // is off.
        ClickListener.Get(launchImage.gameObject).onClickAction = () => 
        {
            if(!AppCfg.BundleMode)
                UnitySingleton<AISceneManager>.Instance.Open("MainUIScene");
        };

        ClickListener.Get(retryObj).onClickAction = retry;
        ClickListener.Get(repairObj).onClickAction = repair;
    }

    void initResource()
    {
        // Uses InitMode.UpdateAsset; repair calls the same Init with InitMode.OnlyLocalAsset.
        UnitySingleton<AssetBundleManager>.Instance.Init(onAssetLoaded, onProgress, onErr, onNeedUpdateApp, InitMode.UpdateAsset);
    }

    void initUI()
    {
        progressImage.fillAmount = 0;
        GameObjectPanelExtend.setVisible(progressbarObj, false);
        loadText.text = string.Empty;
    }

    void onNeedUpdateApp()
    {
        // updateShowed makes sure the update panel is revealed at most once per launch scene,
        // however many times the loader asks.
        if(!updateShowed)
        {
            updateShowed = true;
            GameObjectPanelExtend.setVisible(updatePanel.gameObject, true);
        }
    }

    void onErr(int err, string desc)
    {
        UnityEngine.Debug.Log("LoadAssetError___________" +desc +" code "+err);
        //解压失败（-1）时修复才结束；服务器的错误在修复进行中也会来
        if (err < 0)
            repairIng = false;

        // An error always hides the progress bar and shows the loader's message when it sent one;
        // after that, one of the two buttons is offered.
        GameObjectPanelExtend.setVisible(progressbarObj, false);

        if (!string.IsNullOrEmpty(desc))
            loadText.text = desc;

        if (retryTime > 1)
        {
            loadText.text = "加载资源失败，请点击修复客户端";
            GameObjectPanelExtend.setVisible(repairObj, true);
        }
        else
        {
            GameObjectPanelExtend.setVisible(retryObj, true);
        }
    }

    void onProgress(float progress, string desc)
    {
        GameObjectPanelExtend.setVisible(progressbarObj, true);

        if (!string.IsNullOrEmpty(desc))
            loadText.text = desc;
        else
            loadText.text = "正在加载资源....";

        // A negative progress updates only the text and leaves the fill where it was.
        if(progress >=0)
            progressImage.fillAmount = progress;
    }


    void onAssetLoaded(bool isSuccess)
    {
        if(isSuccess)
        {
            GameObjectPanelExtend.setVisible(progressbarObj, false);

            // AppManager is notified before the main scene is opened.
            UnitySingleton<AppManager>.Instance.ApplicationDidFinishLaunching();
            UnitySingleton<AISceneManager>.Instance.OpenScene("MainUIScene");
        }
        else
        {
            // A failed load ends any repair and offers the repair button, not the retry button.
            repairIng = false;
            loadText.text = "加载资源失败，请点击修复客户端";
            GameObjectPanelExtend.setVisible(progressbarObj, false);
            GameObjectPanelExtend.setVisible(repairObj, true);
        }
    }
    
    void repair()
    {
        if(!repairIng)
        {
            repairIng = true;
            loadText.text = "正在修复...";
            UnitySingleton<AssetBundleManager>.Instance.Init(onAssetLoaded, onProgress, onErr, onNeedUpdateApp, InitMode.OnlyLocalAsset);
        }
    }

    void retry()
    {
        loadText.text = "正在重试...";
        // Each retry flips APIRequest.bUseHttpDNS, so successive attempts alternate between the
        // two request modes.
        bool isNowGoagleDns = APIRequest.bUseHttpDNS;
        APIRequest.bUseHttpDNS = !isNowGoagleDns;

        GameObjectPanelExtend.setVisible(retryObj, false);
        initResource();

        // The counter goes up after the new load has been started.
        retryTime++;
    }

    void testEventManager()
    {
        // Registers three handlers under one event name and then sends two strings; the first two
        // print both arguments and the third prints fixed text.
        Singleton<EventManager>.Instance.Register("TestEvent1", (param)=>{

            UnityEngine.Debug.Log(param[0] +" "+ param[1]);
        });
        Singleton<EventManager>.Instance.Register("TestEvent1", (param)=>{
            
            UnityEngine.Debug.Log(param[0] +" "+ param[1]);
        });

        Singleton<EventManager>.Instance.Register("TestEvent1", (param)=>{
            
            UnityEngine.Debug.Log("Callback");
        });

        Singleton<EventManager>.Instance.Send("TestEvent1", "hahaha", "hehehe");
    }
}
