/*
 * Shows one image resource inside a given parent, loading the picture from a lesson-local file
 * that is derived from the resource's url. The view switches between a 480x420 box and a
 * full-screen view with a dark backdrop. Show records the mode and the resource and decides
 * whether full screen is forced. Clicks on the image toggle the view unless the mode forbids it.
 * Closing runs the registered remove callback and then deactivates the object. The playback hooks
 * do nothing.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BITImage:MonoBehaviour, BIT.IBITResourceObject
{
    public GameObject imgObj;
    public GameObject closeObj;

    public Image _image;
    /// <summary>
    /// Fully transparent backdrop, used for the boxed view.
    /// </summary>
    private Color32 cTrans = new Color32(0x00, 0x00, 0x00, 0x00);
    /// <summary>
    /// Black with alpha 0xcc, used to dim everything behind the image in full screen.
    /// </summary>
    private Color32 cBg = new Color32(0x00, 0x00, 0x00, 0xcc);
    private BIT.BITResource _curBITResource;

    private BIT.BITShowMode showMode = BIT.BITShowMode.BITShowMode_Player;

    GameObject closeBtnObj;
    Button closeButton;

    //内容外部固定显示还是独立切换非全屏全屏显示
    //保留1,：内容外部设置全屏显示，不可再关闭按钮切换至非全屏显示（即使切换状态BIT知晓，内容不处理）
    bool isNeedFull = false;
    /// <summary>
    /// The current full-screen state. onClick flips it, and Show resets it to isNeedFull.
    /// </summary>
    bool isFull = false;

    /// <summary>
    /// Reparents the close object under this image with anchors at top-left (0,1) and routes its
    /// click to onClose. The callback is stored even when closeObj is null, and it replaces any
    /// earlier one.
    /// </summary>
    public void registerRemoveCallback(GameObject closeObj, BIT.onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            closeBtnObj = closeObj;
            GameObjectPanelExtend.setAnchorsPoint(closeBtnObj, new Vector2(0f, 1f));
            GameObjectPanelExtend.setParent(closeBtnObj, base.gameObject);
            closeButton = closeBtnObj.GetComponent<Button>();
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(() =>
                {
                    this.onClose();
                });
            }
        }
        removeCallback = callback;
    }

    /// <summary>
    /// Attaches the operate item to the right edge of the image and routes its remove click through
    /// onRemoveClick to onClose. The stored callback replaces any callback set by
    /// registerRemoveCallback.
    /// </summary>
    public void registerOpreateCallback(GameObject oprateObj, ItemOperate itemOperate, BIT.onResRemoveCallBack callback, BIT.onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(base.gameObject, BIT.ResourceType.ResourceType_Image, new UnityEngine.Vector2(1f, 0f), new UnityEngine.Vector2(1f, 1f), new Vector2(0f, 0f));
            ClickListener.Get(itemOperate.removeObj).onClick = onRemoveClick;
        }
        removeCallback = callback;
    }
    public void onRemoveClick(GameObject obj)
    {
        onClose();
    }
    BIT.onResRemoveCallBack removeCallback;
    public void onClose()
    {
        // The callback receives this component while the object is still active. Deactivation
        // happens afterwards.
        if (removeCallback != null)
        {
            removeCallback(this);
        }
        base.gameObject.SetActive(false);
    }
    public BIT.BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public bool isShowing()
    {
        return base.gameObject.isVisible();
    }
    // Use this for initialization
    void Start()
    {
        // A click on the body toggles full screen. A click on closeObj follows the same close path
        // as the operate remove button.
        ClickListener.Get(base.gameObject).onClick = this.onClick;
        ClickListener.Get(closeObj).onClick = this.onRemoveClick;
	}

    public static BITImage Create()
    {
        BITImage bitImage;
        // Instantiates the prefab and returns it inactive. Show must be called to parent it and
        // make it visible.
        GameObject curGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/BITPlayer/BITImage"));
        bitImage = curGo.GetComponent<BITImage>();
        curGo.SetActive(false);
        return bitImage;
    }

    /// <summary>
    /// Both ShowEvent overloads just delegate to Show.
    /// </summary>
    public void ShowEvent(GameObject parent, BIT.BITResource bitResource, BIT.BITShowMode mode, BIT.BITEvent showEvent)
    {
        this.Show(parent, bitResource, mode);
    }

    public void ShowEvent(GameObject parent, BIT.BITResource bitResource, BIT.BITShowMode mode)
    {
        this.Show(parent, bitResource, mode);
    }

    public void Show(GameObject parent, BIT.BITResource bitResource, BIT.BITShowMode mode)
    {
        showMode = mode;
        _curBITResource = bitResource;
        
        this.gameObject.setParent(parent);
        base.gameObject.SetActive(true);
        
        // Requires bitResource.data to be a BIT.SampleData, because a different type makes this
        // cast throw. If the file is missing, the image keeps whatever it already displayed.
        string url = ((BIT.SampleData)bitResource.data).url;
        string filePath = Util.URLtoLessonPath(url, Singleton<LessonData>.Instance.getCurrentLessonId(), false);
        if (File.Exists(filePath))
        {
            loadImage(filePath);
        }
        // Reserve0 and Reserve1 force full screen. Reserve1 is also the only mode that shows the
        // close object.
        isNeedFull = (this.showMode == BIT.BITShowMode.BITShowMode_Reserve0||this.showMode == BIT.BITShowMode.BITShowMode_Reserve1);
        this.fullScreenSwitch(isNeedFull);

        if (this.showMode == BIT.BITShowMode.BITShowMode_Reserve1)
        {
            closeObj.SetActive(true);
        }
        else
        {
            closeObj.SetActive(false); 
        }
        isFull = isNeedFull;
    }
    void onClick(GameObject obj)
    {
        // Preview and editor modes, and a forced full screen, ignore clicks. For example, Player
        // mode starts boxed and each click flips between the two views.
        if (showMode != BIT.BITShowMode.BITShowMode_Preview && showMode != BIT.BITShowMode.BITShowMode_Editor && !isNeedFull)
        {
            isFull = !isFull;
            fullScreenSwitch(isFull);
        }
    }

    /// <summary>
    /// The boxed view places a 480x420 root at (-10,-10) with the image pinned top-right. The full
    /// view sizes the root to Screen.width by Screen.height and stretches the image with zero
    /// offsets.
    /// </summary>
    void fullScreenSwitch(bool full)
    {
        if (!full)
        {
            ((RectTransform)base.gameObject.transform).anchoredPosition = new Vector2(-10f, -10f);
            GameObjectPanelExtend.setContentSize(base.gameObject, new Vector2(480f, 420f));
            GameObjectPanelExtend.setColor(base.gameObject, cTrans);
            ((RectTransform)imgObj.transform).anchorMin = new Vector2(1f, 1f);
            ((RectTransform)imgObj.transform).anchorMax = new Vector2(1f, 1f);
            ((RectTransform)imgObj.transform).pivot = new Vector2(1f, 1f);
            GameObjectPanelExtend.setContentSize(imgObj, new Vector2(480f, 420f));
            ((RectTransform)imgObj.transform).anchoredPosition=new Vector2(0f, 0f);
        }
        else
        {
            ((RectTransform)base.gameObject.transform).anchoredPosition = new Vector2(0f, 0f);
            GameObjectPanelExtend.setContentSize(base.gameObject, new Vector2(Screen.width, Screen.height));
            GameObjectPanelExtend.setColor(base.gameObject, cBg);
            ((RectTransform)imgObj.transform).anchorMin = new Vector2(0f, 0f);
            ((RectTransform)imgObj.transform).anchorMax = new Vector2(1f, 1f);
            ((RectTransform)imgObj.transform).pivot = new Vector2(0.5f, 0.5f);
            
            ((RectTransform)imgObj.transform).offsetMax = new Vector2(0f, 0f);
            ((RectTransform)imgObj.transform).offsetMin = new Vector2(0f, 0f);
        }
    }

    void loadImage(string path)
    {
        // Loading is delegated to the shared ImageLoader, which fills _image.
        Singleton<ImageLoader>.Instance.LoadImage(path, _image, false);
    }




    /// <summary>
    /// Hides the object without invoking the remove callback, unlike onClose.
    /// </summary>
    public void Hidden()
    {
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// A still image has no timeline, so the playback and event hooks below perform no work.
    /// </summary>
    public void BITPlay(BIT.BITEvent bitEvent, int curTime, bool isPlay,float bitSpeed = 1)
    {
    }

    public void BITPause(BIT.BITEvent? bitEvent, bool userPaused)
    {
    }

    public void Move(BIT.BITEvent bitEvent, int curTime, bool isPlay)
    {
        return;
    }

    public void PlaybackData(BIT.BITEvent bitEvent, int curTime, bool isPlay)
    {
        return;
    }

    public void DoEvent(BIT.BITEvent bitEvent, int curTime)
    {
        return;
    }

    public GameObject GetGameObject()
    {
        return base.gameObject;
    }

    void Awake()
    {

    }
}
