/*
 * Create instantiates the prefab inactive. Show attaches it to a parent, activates it and puts the
 * SampleData url into the label. Removal goes through onClose, reached from a registered close
 * button or the operate menu's remove object; onClose reports to the stored callback and then
 * hides the object. The timeline methods of IBITResourceObject are empty here, so playback,
 * pausing and seeking leave the text unchanged.
 */
using BIT;
using UnityEngine;
using UnityEngine.UI;

// 文字资源：可滚动的一段文字（SampleData.url 即文字内容），也用作普通的多行状态文字
public class ScrollText : MonoBehaviour, IBITResourceObject
{
    private Text _label;
    private BITResource _curBITResource;
    private onResRemoveCallBack removeCallback;

    public static ScrollText Create()
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/Event/ScrollText"));
        ScrollText scrollText = obj.GetComponent<ScrollText>();
        obj.SetActive(false);
        return scrollText;
    }

    /// <summary>
    /// Looks for a Text on a child named Text and falls back to this object, adding a Text
    /// component when none exists. The result is cached.
    /// </summary>
    private Text label
    {
        get
        {
            if (_label == null)
            {
                GameObject child = gameObject.getChildByName("Text");
                GameObject owner = child != null ? child : gameObject;
                _label = owner.GetComponent<Text>();
                if (_label == null)
                {
                    _label = owner.AddComponent<Text>();
                }
            }
            return _label;
        }
    }

    public string text
    {
        get { return label.text; }
        set { label.text = value; }
    }

    public void setText(string str)
    {
        text = str;
    }

    public string getText()
    {
        return text;
    }

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        // The event is ignored, so showing from an event behaves exactly like Show.
        Show(parent, bitResource, mode);
    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        _curBITResource = bitResource;
        gameObject.setParent(parent);
        gameObject.SetActive(true);
        SampleData data = bitResource.data as SampleData;
        // Any data that is not SampleData, including null, leaves the label empty.
        text = data != null ? data.url : string.Empty;
    }

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            closeObj.setParent(gameObject);
            Button button = closeObj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(onClose);
            }
        }
        // Both register methods store into the same field, so the later registration's callback
        // replaces the earlier one.
        removeCallback = callback;
    }

    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1 = null)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(gameObject, ResourceType.ResourceType_Text, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0));
            ClickListener.Get(itemOperate.removeObj).onClick = onRemoveClick;
        }
        removeCallback = callback;
    }

    public void onRemoveClick(GameObject obj)
    {
        onClose();
    }

    public void onClose()
    {
        // The callback runs before Hidden, so it sees the object still active.
        if (removeCallback != null)
        {
            removeCallback(this);
        }
        Hidden();
    }

    public bool isShowing()
    {
        return gameObject.isVisible();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public void Hidden()
    {
        gameObject.SetActive(false);
    }

    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f)
    {
    }

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {
    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {
    }

    public void DoEvent(BITEvent bitEvent, int curTime)
    {
    }
}
