/*
 * Presents a BLE data resource: it shows the resource's integer array as comma-separated text and
 * turns on lights through BLEHelper. Create builds a hidden instance from a prefab, and Show then
 * binds the resource, fills the text and attaches the object to a parent. ShowEvent lights LEDs
 * for a show event. The close button and the item remove button both go through onClose, which
 * notifies the registered callback and then hides the object and turns the lights off.
 */
using BIT;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BLEInfo : MonoBehaviour, IBITResourceObject
{
    public Text text;
    /// <summary>
    /// Set by Show and returned by GetBITResource; null until Show runs.
    /// </summary>
    private BITResource _curBITResource;
    /// <summary>
    /// Both register methods overwrite this, so only the last registered callback is called.
    /// </summary>
    onResRemoveCallBack removeCallback;
    public static BLEInfo Create()
    {
        GameObject beObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Event/BLEInfo")) as GameObject;
        BLEInfo be = beObj.GetComponent<BLEInfo>();
        // The instance starts hidden; Show makes it visible.
        GameObjectPanelExtend.setVisible(beObj, false);
        return be;
    }

    public void ShowEvent(GameObject parent,BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        //播放指定灯
        BITEvent_Show bitEvent = (BITEvent_Show)showEvent.obj;
        BLEData bd = (BLEData)bitResource.data;
        int[] ledArr = bitEvent.ledData;

        // LED data on the event takes priority over the resource's own array; if both are null,
        // nothing is sent.
        if (ledArr==null)
        {
            ledArr = bd.ble_arr;
        }

        if (ledArr != null)
        {
            // ins_type 1 selects first argument 4 and any other value selects 6; BLEMessageSetting
            // always stores ins_type 1.
            if (bd.ins_type == 1)
            {
                BLEHelper.instance.TurnOnLight(4, ledArr,false,false);
            }
            else
            {
                BLEHelper.instance.TurnOnLight(6, ledArr, false, false);
            }
        }
    }

    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        int size = 0;
        string str = string.Empty;
        this._curBITResource = bitResource;
        BLEData ble = (BLEData)bitResource.data;
        if (ble.ble_arr != null)
        {
            size = ble.ble_arr.Length;
            // For example, ble_arr {3,1,5,2} gives "3,1,5,2," with a trailing comma; a null array
            // leaves the text empty.
            foreach (int t in ble.ble_arr)
            {
                str += t + ",";
            }
        }
        text.text = str;

        GameObjectPanelExtend.setParent(this.gameObject, parent);
        this.gameObject.SetActive(true);
    }


    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        if (closeObj != null)
        {
            // The close button is anchored at the top-left (0,1) and parented under this object,
            // so it moves and hides with it.
            GameObjectPanelExtend.setAnchorsPoint(closeObj, new Vector2(0f, 1f));
            GameObjectPanelExtend.setParent(closeObj, this.gameObject);
            Button btn = closeObj.GetComponent<Button>();
            if (btn != null)
            {
                // AddListener appends, so registering the same button twice makes onClose run
                // twice per click.
                btn.onClick.AddListener(onClose);
            }
        }
        removeCallback = callback;
    }

    public void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            itemOperate.addToItem(this.gameObject, ResourceType.ResourceType_TipsText, new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0, 0));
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
            // The callback runs before Hidden, so the object is still active when it is notified.
            removeCallback(this);
        }
        Hidden();
    }

    public bool isShowing()
    {
        return GameObjectPanelExtend.isVisible(this.gameObject);
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }

    public void Hidden()
    {
        this.gameObject.SetActive(false);
        // TurnOffAllLight clears every light on the device, not only the ones this instance turned
        // on.
        BLEHelper.instance.TurnOffAllLight();
    }


    /// <summary>
    /// BITPlay, Move, PlaybackData, DoEvent and BITPause have empty bodies, so timeline playback
    /// only affects this resource through ShowEvent.
    /// </summary>
    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f)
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

    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {
    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
