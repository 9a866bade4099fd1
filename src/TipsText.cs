/*
 * Builds and shows a tip overlay whose colors, position, size, text and font size come from a
 * TipsTextData record. Create makes a hidden instance from the prefab, and Show (or ShowEvent)
 * parents it, activates it and applies the data through showView. Closing runs onClose, from
 * either the close button or the remove object of an ItemOperate. onClose reports this component
 * to the stored removal callback and then deactivates the object. Both register methods write the
 * same callback field, so whichever is called last wins.
 */
using BIT;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class TipsText: MonoBehaviour, IBITResourceObject
{
    public GameObject textObj;
    public GameObject imgObj;
    public Image img;
    public Text text;
	private BITResource _curBITResource;
    private TipsTextData tipsTextData;
    onResRemoveCallBack removeCallback;

    public static TipsText Create()
    {
        TipsText tips;
        // The prefab is loaded from the Resources folder by path, so it must exist at that path or
        // the load yields no object to instantiate.
        GameObject obj = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Event/TipsText"));
        tips = obj.GetComponent<TipsText>();
        // The new instance starts hidden and stays so until Show activates it.
        obj.setVisible(false);
        return tips;
    }

    void Start ()
    {

	}

    //用于非事件方式的展示
    public void showView(BIT.TipsTextData data)
    {
        tipsTextData = data;
        Color fontColor = UtilTools.hexToColor(tipsTextData.tips_color);
        Color bgColor = UtilTools.hexToColor(tipsTextData.tips_bg_color);
        Vector2 contentSize = new Vector2(tipsTextData.tips_width, tipsTextData.tips_hight);
        Vector2 pos = UtilTools.convertAbsPos(new Vector2(tipsTextData.tips_posx, tipsTextData.tips_posy));
        textObj.setColor(fontColor);
        imgObj.setColor(bgColor);
        gameObject.setPosition(pos);
        gameObject.setContentSize(contentSize);
        textObj.setText(tipsTextData.tips_text);
        text.fontSize = tipsTextData.tips_size;
    }

    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode,BIT.BITEvent showEvent)
    {
        Show(parent, bitResource, mode);
    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
		_curBITResource = bitResource;
        // The cast throws InvalidCastException if the resource data is not a TipsTextData.
        TipsTextData tips = (TipsTextData)bitResource.data;
        gameObject.setParent(parent);
        gameObject.SetActive(true);
        showView(tips);
        
    }

    private void showAnim()
    {
        img.DOFade(1, 1);
        text.DOFade(1, 1);
    }
    
    public void registerRemoveCallback(GameObject closeObj,onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            // Anchor (0,1) pins the close button to its parent's top-left corner in Unity UI
            // coordinates.
            closeObj.setAnchorsPoint(new Vector2(0, 1));
            closeObj.setParent(gameObject);
            Button button = closeObj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(onClose);
            }
        }

        // A null callback is accepted, since onClose checks it before calling.
        removeCallback = callback;

    }

    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(gameObject, ResourceType.ResourceType_TipsText, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0));
            // Assigning onClick replaces any earlier handler on the remove object rather than
            // adding one.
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
        if (removeCallback != null)
        {
            // The callback runs before Hidden, so the receiver still sees the object active.
            removeCallback(this);
        }
        this.Hidden();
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

    /// <summary>
    /// The object is only deactivated, not destroyed, so a later Show can reuse it.
    /// </summary>
    public void Hidden()
    {
        gameObject.SetActive(false);
    }

	public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1)
	{
		
	}

	public void Move(BITEvent bitEvent, int curTime, bool isPlay)
	{
		//not need implement
	}

	public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
	{
		//not need implement
	}

	public void DoEvent(BITEvent bitEvent, int curTime)
	{
		//not need implement
	}

	public void BITPause(BITEvent? bitEvent, bool userPaused)
	{

	}

    void Update ()
    {
	
	}
}
